/*
 * Represents one HUD icon as a root GameObject placed under a given UI parent on the parent's
 * layer, with an optional child sprite used for the target reticle. Position setters either
 * convert screen-style coordinates (origin top-left, y growing downward) into local coordinates
 * centred on the parent, or write the local position directly. Size is a uniform scale on the
 * root, so it multiplies the child's normalised scale. Icons are found by their NPC's server ID
 * and removed by destroying the root.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CHUDIcon{
    //what is to be displayed on the HUD as an icon
    private GameObject m_rootObject; //master (parent) GameObject for the icon
    private UISprite m_sprite;
    private GameObject m_backgroundObject; //box to contain things
    internal CBasicNPC m_basicNPC; //what the icon represents
    internal CBasicPC m_basicPC;
    internal Vector3 m_pos = Vector3.zero;
    internal SII_TYPE m_iconType;
    internal float m_iconsize;
    private UIFont m_font;
    private bool m_active=true;
    
    internal bool m_enabled= true;

    /// <summary>
    /// Builds the root and a child sprite with the same name, which is used both as the GameObject
    /// name and as the atlas sprite name, so it must match a sprite in the atlas. The iconsize
    /// argument is not stored here; setIconSize applies a size later.
    /// </summary>
    internal CHUDIcon(string filename, GameObject parent, CBasicPC basicPC, CBasicNPC basicNPC, SII_TYPE iconType, float iconsize, UIAtlas atlas, int depth) {//for the target reticle			
        string name =  filename;
        m_rootObject = new GameObject(name);
        m_backgroundObject = new GameObject(name, typeof(UISprite));
        m_basicPC = basicPC;
        m_basicNPC = basicNPC;
        m_iconType = iconType;

        m_rootObject.name = name;
        m_rootObject.gameObject.layer = parent.gameObject.layer;
        m_rootObject.transform.parent = parent.transform;
        m_rootObject.transform.localScale = new Vector3(1,1,1);

        m_backgroundObject.gameObject.layer = m_rootObject.layer;
        m_backgroundObject.transform.parent = m_rootObject.transform;
        m_backgroundObject.transform.localPosition = new Vector3(0f,0f,0f);
        m_backgroundObject.transform.localScale = new Vector3(1,1,1);
        //ICON
        UISprite sprite = m_backgroundObject.GetComponent<UISprite>();
        sprite.spriteName = name;
        sprite.pivot = UIWidget.Pivot.Center;
        sprite.atlas = atlas;
        sprite.type = UISprite.Type.Simple;
        sprite.depth = depth;
        sprite.MakePixelPerfect();
        // Dividing by the pixel-perfect height makes the sprite one local unit tall whatever its
        // artwork size, so the root's scale alone sets its size; e.g. a 64-pixel sprite gets 1/64,
        // and setIconSize(32) then shows it 32 units tall.
        m_backgroundObject.transform.localScale = new Vector3(1f/sprite.height,1f/sprite.height,1);
        m_sprite = sprite;
        
    }
    /// <summary>
    /// Creates only the root: background and sprite stay null, so showBackground, SetIconImage,
    /// SetIconImageTo and IconSprite need an icon built by the other constructor.
    /// </summary>
    internal CHUDIcon(string filename, GameObject parent, CBasicPC basicPC, SII_TYPE iconType, float iconsize, UIAtlas atlas, int depth){ //used by target indicator
        string name =   filename;
        
        m_rootObject = new GameObject(name);
        m_basicPC = basicPC;
        m_iconType = iconType;
        
        m_rootObject.name = name;
        m_rootObject.gameObject.layer = parent.gameObject.layer;
        m_rootObject.transform.parent = parent.transform;
        m_rootObject.transform.localScale = new Vector3(1,1,1);
    }
    //object getter methods
    internal GameObject RootObject{
            get{
                return m_rootObject;
            }
    }
    internal GameObject BackgroundObject{
        get{
            return m_backgroundObject;
        }
    }
    internal UISprite IconSprite{
        get{
            return m_sprite;
        }
    }
    public void setIconSize(float newSize){ //how big changing it will be m_iconSize in runtime
        m_iconsize = newSize;
        m_rootObject.transform.localScale = new Vector3(m_iconsize,m_iconsize,1);
    }
    public void setPosition(Vector3 newPos) //sets position from 0+x,0+y ------- to screen.width, screen.width (ish)
    {
        m_pos = newPos;
        // Moves the origin to the screen centre and flips y; on an 800x600 screen, (400,300) maps
        // to (0,0) and (0,0) maps to (-400,300). Screen.width/2 is integer division, so odd sizes
        // round down.
        m_rootObject.transform.localPosition = new Vector3(newPos.x-Screen.width/2,Screen.height/2-newPos.y,newPos.z);
    }
    public Vector3 GetPosition()    {
        Vector3 localPos = m_rootObject.transform.localPosition;
        // Inverts setPosition from the live transform rather than m_pos, so it also reflects
        // positions set by setLiteralPosition or setLocalPosition.
        Vector3 pos = new Vector3(localPos.x+(Screen.width/2),Screen.height/2-localPos.y,localPos.z);
        return pos;
    }
    public void  setLiteralPosition(Vector3 newPos) 
    {		
        // m_pos keeps the raw argument in whichever coordinate system the last setter used;
        // setLocalPosition leaves it unchanged.
        m_pos = newPos;
        m_rootObject.transform.localPosition = new Vector3(newPos.x,newPos.y,newPos.z);
    }
    public void setLocalPosition(Vector3 newPos) //just uses the local position vector
    {		
        m_rootObject.transform.localPosition = newPos;
    }
    public void setScale(float scale) { //does the scale thing
        m_rootObject.transform.localScale = new Vector3(scale, scale, scale);
    }
    public Vector3 getLocalPosition()
    {
        return m_rootObject.transform.localPosition;
    }
    public void showBackground(bool show)
    {
        m_backgroundObject.SetActive(show);
    }
    public void setEnabled(bool enable)//whether it is usable
    {
        if(enable != m_enabled)
        {
            m_enabled = enable;
        }
    }
    //Destructor
    public void Destroy() {
        GameObject.Destroy(m_rootObject);
    }
    public void SetActive(bool newActive)
    {
        if(m_rootObject != null)
        {
            CUtilities.SetActiveRecursively(m_rootObject,newActive);
        }
        // The flag is recorded even when the root is missing, so IsActive reports the last request
        // rather than the object's real state.
        m_active = newActive;
    }
    public bool IsActive()
    {
        return m_active;
    }
    internal static CHUDIcon GetIconForServerID(int serverID, List<CHUDIcon> theList){
        CHUDIcon icon = null;
        // Stops at the first icon whose NPC has the ID and returns null when none matches.
        for (int i = 0; i < theList.Count && icon == null; i++) {
            CHUDIcon icon1 = theList[i];
            if (icon1 != null && icon1.m_basicNPC.m_serverID == serverID) {
                icon = theList[i];
            }
        }
        return icon;
    }
    internal void SetIconImage(string iconImage){
        m_rootObject.name = iconImage;
        UITexture texture = m_backgroundObject.AddComponent<UITexture>();
        CUtilities.logDebug("Icon Loading " +iconImage);
        // Loads from the Resources folder under Icons/, and the cast needs the asset to be a
        // Texture2D; the root is renamed to the image name as well.
        texture.mainTexture = (Texture2D)Resources.Load("Icons/"+iconImage);
    }
    
    internal void SetIconImageTo(string iconImage){
        m_rootObject.name = iconImage;
        m_sprite.spriteName = iconImage;
    }
}   //CHUDIcon
