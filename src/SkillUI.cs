using UnityEngine;
using System;

public class SkillUI : MonoBehaviour
{
    UIPanel m_panel = null;

    const float TOP_INDENT = 3.0f; //first element starts at far left
    const float SPACING = 5.0f;
    const float SIDE_INDENT = 10.0f; //keep the element far left from far left part of panel
    const float SPEND_BUTTON_INDENT = -5.0f;
    const float CONTENT_TOP_INDENT = 5.0f;
    const float ITEM_SCROLLBAR_SPACING = 10.0f;

    const float TOOLTIP_HEIGHT = 320;
    const float TOOLTIP_WIDTH = 300;

    public TipViewStandard ToolTip;

    // Use this for initialization
    public void Start()
    {
        if (m_panel == null) //set it if needed
            m_panel = GetComponent<UIPanel>();

        ShowTooltip(new PaperDollInfo("Archer", "blahbalh"), new Vector3(1,1,1));
    }

    //shows a new tool tip
    public void ShowTooltip(PaperDollInfo slotInfo, Vector3 selectedSlotPos)
    {
        bool show = true;

        // A "Type" attribute of "This" hides the tooltip. Positioning still runs.
        if (slotInfo.tryGetAttribute("Type") == "This")
        {
            show = false;
        }

        if (show)
        {
            ToolTip.gameObject.SetActive(true);
            ToolTip.UpdatePaperDoll(slotInfo);
            Debug.Log(slotInfo.tryGetAttribute("Type"));
        }
        else if (ToolTip.gameObject.activeInHierarchy)
        {
            ToolTip.gameObject.SetActive(false);
        }

        // A slot at x 100 puts the tooltip at 415. Past the screen width it moves back 327 to
        // x-12, so it sits left of the slot instead.
        float xpos = selectedSlotPos.x + 15 + TOOLTIP_WIDTH;
        if (xpos > Screen.width)
        {
            xpos -= (TOOLTIP_WIDTH + 27f);
        }

        // A slot at y 100 gives 420. Past the screen height it moves back 347 to y-7.
        float ypos = selectedSlotPos.y + TOOLTIP_HEIGHT;
        if (ypos > Screen.height)
        {
            //it is going too far off the bottom, make it go up instead
            ypos -= (TOOLTIP_HEIGHT + 27f);
        }

        // Only x and y move. The existing depth is kept.
        ToolTip.transform.localPosition = new Vector3(xpos, ypos, ToolTip.transform.localPosition.z);
    }


}
