/*
 * Builds one row of a vertical list under a clipped panel, for either a skill or an inventory
 * item. Each row has a root object holding an icon and a two-line left-pivoted label. Rows stack
 * downward by index, one box height apart. Destroy removes the icon through its own method, then
 * the root together with its label children.
 */
using UnityEngine;

class CListItem
{
    public CIcon m_Icon;
    public GameObject m_rootObject;

    UILabel m_label;
    float realScaleX = (Screen.width / 240f)/2;
	float realScaleY = (Screen.height / 160f)/2;

    /// <summary>
    /// Skill row: the label shows the skill name, and below it the current level out of the maximum
    /// level.
    /// </summary>
    internal CListItem(CUI_SkillsPage skillsPage,CSkill skill, GameObject panel, int index, UIFont font, float BOX_SIZE)
    {
        m_rootObject = new GameObject("skill_" + skill.GetTemplate().m_name);
        m_rootObject.transform.parent = panel.transform;
        m_rootObject.layer = panel.layer;
        m_rootObject.transform.localScale = new Vector3(1, 1, 1);
        string iconFilename = skillsPage.m_game.GetSkillTemplateManager().getSkillIconFilenameForSkillID(skill.GetTemplate().GetSkillID());
        // A missing filename becomes empty, so the length check below cannot throw.
        if (iconFilename == null)
        {
            iconFilename = string.Empty;
        }
        // The last four characters are dropped, e.g. "sword.png" becomes "sword"; names of four or
        // fewer characters are kept unchanged.
        if (iconFilename.Length > 4)
        {
            iconFilename = iconFilename.Substring(0, iconFilename.Length - 4);
        }
        m_Icon = new CIcon(skillsPage, iconFilename, m_rootObject, "inv_rightboxiconbg", index, 0, skill.GetTemplate().GetSkillID(), ICON_TYPE.SKILL, BOX_SIZE, font, false);
        // x sits 0.6 boxes inside the panel's right half-width; y = BOX_SIZE − index·BOX_SIZE, so
        // with BOX_SIZE 40 indexes 0, 1 and 2 land at 40, 0 and −40; z −1 draws in front of the
        // panel.
        m_rootObject.transform.localPosition = new Vector3(panel.transform.localPosition.x + (panel.transform.localScale.x / 2) - (BOX_SIZE * 0.6f), (BOX_SIZE - (index * BOX_SIZE)), -1);

        GameObject labelContainerObject = new GameObject("labelContainer");
        labelContainerObject.transform.parent = m_rootObject.transform;
        labelContainerObject.layer = m_rootObject.layer;
        // The container carries the UI scaling, so the label's width and height below are divided
        // by it to keep the same on-screen size.
        labelContainerObject.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, 1);
        labelContainerObject.transform.localPosition = new Vector3(0.7f * BOX_SIZE, 0, 0);


        GameObject labelObject = new GameObject("labelObject");
        labelObject.transform.parent = labelContainerObject.transform;
        labelObject.layer = m_rootObject.layer;
        labelObject.transform.localScale = new Vector3(1, 1, 1);


        m_label = labelObject.AddComponent<UILabel>();
        m_label.bitmapFont = font;
        // Levels are stored zero-based and shown one-based: compiled level 2 with max 4 reads
        // "3/5".
        m_label.text = skill.GetTemplate().m_name + "\n" + (skill.GetCompiledLevel()+1) + "/" + (skill.GetMaxLevel()+1);
        m_label.pivot = UIWidget.Pivot.Left;
        m_label.transform.localPosition = new Vector3(0, 0, 0);
        m_label.transform.localScale = new Vector3(0.666f, 0.666f, 1);
        // This is the clip width minus 1.2 boxes, times 1.5 to undo the 0.666 label scale. With
        // clip 300, box 40 and scaling 1, that gives 378, which draws about 252 wide.
        m_label.width = (int)(((panel.GetComponent<UIPanel>().baseClipRegion.z) - (BOX_SIZE * 1.2f)) * 1.5f / CController.m_uiScaling);
        m_label.height = (int)((BOX_SIZE * 1.5f) / CController.m_uiScaling);
        m_label.gameObject.layer = m_rootObject.layer;
    }
	
    /// <summary>
    /// Item row: the icon is keyed by server inventory ID, and its image is chosen by the player's
    /// gender.
    /// </summary>
    internal CListItem(CUI_SkillsPage skillsPage, CItem item, GameObject panel, int index, UIFont font, float BOX_SIZE)
    {
        m_rootObject = new GameObject("item_" + item.m_itemTemplate.getName());
        m_rootObject.transform.parent = panel.transform;
        m_rootObject.layer = panel.layer;
        m_rootObject.transform.localScale = new Vector3(1, 1, 1);
        // Unlike the skill row, this filename is used as returned, with no null check or trimming.
        string iconFilename = item.m_itemTemplate.getIconImage(skillsPage.m_game.m_thePlayer.CharacterData.GetAppearance().GetGender());

        m_Icon = new CIcon(skillsPage, iconFilename, m_rootObject, "inv_rightboxiconbg", index, 0, item.m_ServerInventoryID, ICON_TYPE.CONSUMABLE, BOX_SIZE, font, false);
        m_rootObject.transform.localPosition = new Vector3((panel.transform.localPosition.x + (panel.transform.localScale.x / 2) - (BOX_SIZE * 0.6f)), (BOX_SIZE - (index * BOX_SIZE)), -1);



        GameObject labelContainerObject = new GameObject("labelContainer");
        labelContainerObject.transform.parent = m_rootObject.transform;
        labelContainerObject.layer = m_rootObject.layer;
        labelContainerObject.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, 1);
        labelContainerObject.transform.localPosition = new Vector3(0.7f * BOX_SIZE, 0, 0);


        GameObject labelObject = new GameObject("labelObject");
        labelObject.transform.parent = labelContainerObject.transform;
        labelObject.layer = m_rootObject.layer;
        labelObject.transform.localScale = new Vector3(1, 1, 1);


        m_label = labelObject.AddComponent<UILabel>();
        m_label.bitmapFont = font;
        m_label.text = item.m_itemTemplate.getName() + "\n" + item.m_number;
        m_label.pivot = UIWidget.Pivot.Left;
        m_label.transform.localPosition = new Vector3(0, 0, 0);
        m_label.transform.localScale = new Vector3(0.666f, 0.666f, 1);
        m_label.width = (int)(((panel.GetComponent<UIPanel>().baseClipRegion.z) - (BOX_SIZE * 1.2f)) * 1.5f / CController.m_uiScaling);
        m_label.height = (int)((BOX_SIZE * 1.5f) / CController.m_uiScaling);
        m_label.gameObject.layer = m_rootObject.layer;
    }
	
    /// <summary>
    /// Unity's Object.Destroy on the root also removes the label container and label at the end of
    /// the current frame.
    /// </summary>
    internal void Destroy()
    {
        m_Icon.Destroy();
        Object.Destroy(m_rootObject);
    }
}
