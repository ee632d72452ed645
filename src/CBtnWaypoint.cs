using UnityEngine;

/// <summary>
/// This class renders a simple, GUI button using NGUI.
/// </summary>
public class CBtnWaypoint
{
    internal GameObject m_rootObject;
    internal bool m_freeTravel;
    internal int m_linkID;
    internal string m_label = string.Empty;

    /// <summary>
    /// Create a new GUI element.
    /// The GUI element is automatically instantiated from template and activated.
    /// It is the responsibility of the caller to keep track of the new object to call Destroy later on if required.
    /// </summary>
    public CBtnWaypoint(GameObject template, GameObject parent, int linkID, float xpos, float ypos, string labelText, bool freeTravel, CSRetroMapLayout.MapLinkOrientation orientation)
    {
        m_linkID = linkID;
        m_label = labelText;
        m_freeTravel = freeTravel;
        m_rootObject = NGUITools.AddChild(parent, template);
        // Same depth of -20 as the zone links, so both kinds of button stack alike over the map.
        m_rootObject.transform.localPosition = new Vector3(xpos, ypos, -20f);

        GameObject backgroundObject = m_rootObject.transform.FindChild("Background").gameObject;
        UISprite backgroundSprite = backgroundObject.GetComponent<UISprite>();
        GameObject labelObject = backgroundObject.transform.FindChild("Label").gameObject;
        UILabel label = labelObject.GetComponent<UILabel>();
        label.text = labelText;

        // The collider is recomputed after the label text is set, so its bounds follow the label.
        NGUITools.UpdateWidgetCollider(m_rootObject.GetComponent<BoxCollider>(), true);
    }

    /// <summary>
    /// Free memory and destroy GameObjects.
    /// </summary>
    public void Destroy()
    {
        // The Background is looked up again by name, so the template must keep a child called
        // Background.
        Object.Destroy(m_rootObject.transform.FindChild("Background").GetComponent<UISprite>());
        Object.Destroy(m_rootObject.transform.FindChild("Background").gameObject);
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
