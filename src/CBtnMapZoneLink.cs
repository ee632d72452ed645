using UnityEngine;

/// <summary>
/// This class renders a simple, tappable arrow with a text label.
/// Render a text-label on top of an arrow.
/// </summary>
public class CBtnMapZoneLink
{
    internal GameObject m_rootObject;
    internal GameObject m_arrowObject;
    internal int m_linkID;

    /// <summary>
    /// Create a new map-zone (vs. "zone-dot") link GUI widget.
    /// The widget is automatically instantiated and activated.
    /// </summary>
    public CBtnMapZoneLink(GameObject template, GameObject parent, int linkID, float xpos, float ypos, string labelText, CSRetroMapLayout.MapLinkOrientation orientation)
    {
        m_linkID = linkID;
        m_rootObject = NGUITools.AddChild(parent, template);
        // All map buttons are placed at z -20, in front of the parent map.
        m_rootObject.transform.localPosition = new Vector3(xpos, ypos, -20f);
        m_arrowObject = m_rootObject.transform.FindChild("arrow").gameObject;

        GameObject middleObject = m_arrowObject.transform.FindChild("middle").gameObject;
        GameObject labelObject = m_arrowObject.transform.FindChild("Label").gameObject;
        UISprite middleSprite = middleObject.GetComponent<UISprite>();
        UISprite arrowSprite = m_arrowObject.GetComponent<UISprite>();
        UILabel label = labelObject.GetComponent<UILabel>();
        label.text = labelText;

        // Stretch the middle part of the arrow to fit the label.
        float labelWidth = (label.printedSize.x + 0.5f) * labelObject.transform.localScale.x;
        // Width is the scaled label width plus one and a half times the combined left and right
        // borders, so the caps never overlap the text. A 100-unit label with borders of 8 and 8
        // gives 124.
        middleSprite.width = (int)(labelWidth + (middleSprite.border.x + middleSprite.border.z) * 1.5f);

        // Orientations not listed, such as straight up or down, keep the middle and label centred
        // at zero.
        float offsetX = 0f;
        if (orientation == CSRetroMapLayout.MapLinkOrientation.LEFT || orientation == CSRetroMapLayout.MapLinkOrientation.BOTTOM_LEFT || orientation == CSRetroMapLayout.MapLinkOrientation.TOP_LEFT)
        {
            // Left-facing arrows shift the middle and label left by half the amount the label is
            // wider than the arrow sprite. Label 120 and arrow 40 gives -40; a narrower label
            // shifts them right instead.
            offsetX = -(labelWidth - arrowSprite.width) / 2f;
        }
        else if (orientation == CSRetroMapLayout.MapLinkOrientation.RIGHT || orientation == CSRetroMapLayout.MapLinkOrientation.BOTTOM_RIGHT || orientation == CSRetroMapLayout.MapLinkOrientation.TOP_RIGHT)
        {
            offsetX = (labelWidth - arrowSprite.width) / 2f;
        }

        middleObject.transform.localPosition = new Vector3(offsetX, middleObject.transform.localPosition.y, 0f);
        // The label sits at z -1, in front of the middle sprite at z 0, so the text draws over it.
        labelObject.transform.localPosition = new Vector3(offsetX, labelObject.transform.localPosition.y, -1f);

        // This runs last, after resizing and shifting, so the collider covers the final widget
        // bounds.
        NGUITools.UpdateWidgetCollider(m_rootObject.GetComponent<BoxCollider>(), true);
    }

    /// <summary>
    /// Free memory and destroy GameObjects.
    /// </summary>
    public void Destroy()
    {
        // Children are destroyed before the root; each lookup by name needs the hierarchy to still
        // be intact.
        Object.Destroy(m_arrowObject.transform.FindChild("middle").GetComponent<UISprite>());
        Object.Destroy(m_arrowObject.transform.FindChild("middle").gameObject);
        Object.Destroy(m_arrowObject.GetComponent<UISprite>());
        Object.Destroy(m_arrowObject);
        Object.Destroy(m_rootObject);
    }

    /// <summary>
    /// Change the rendering scale of the GUI element.
    /// </summary>
    public void setScale(float scale)
    {
        m_rootObject.transform.localScale = new Vector3(scale, scale, scale);
    }
}
