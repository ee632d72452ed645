/*
 * Builds and manages a UI icon as a small hierarchy of Unity objects under one root: an optional
 * background texture, an optional clickable image with collider, button and IconHandler, an
 * optional number label, and a filled sprite created on demand. Textures are resolved in a fixed
 * order: a processor-supplied background material whose main texture name matches, then an atlas
 * from the processor, then a file loaded from the Icons folder. Layering is kept both by depth
 * (background 0, image 1, filled sprite 2, number 3) and by local z offsets. select and deSelect
 * move the image widget between NGUI panels while hiding or showing the background and number. The
 * position helpers convert between a top-left, y-down screen space and the parent's centered local
 * space.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class CIcon
{
    internal bool m_enabled = true;
    private GameObject m_rootObject = null;
    private GameObject m_backgroundObject = null;
    private GameObject m_FilledSpriteObject = null;
    private GameObject m_NumberObject = null;
    private UILabel m_NumberLabel = null;
    private UISprite m_FilledSprite = null;
    
    internal GameObject m_ImageObject = null;
    /// <summary>
    /// Name of the image currently shown; SetTexture compares against it so that it can skip
    /// reloading the same file.
    /// </summary>
    internal string m_textureName = null;
    internal String m_backgroundFileName = null;
    internal UITexture m_uiTexture = null;
    private UIButton m_button = null;
    private BoxCollider m_collider = null;
    internal bool m_selected = false;
    internal int m_index;
    internal int m_number;
    /// <summary>
    /// Matched by GetIconForServerID.
    /// </summary>
    internal int m_server_id;
    /// <summary>
    /// Last value passed to setPosition or copied from a source icon; setLocalPosition and direct
    /// moves of the root do not update it.
    /// </summary>
    internal Vector3 m_pos = Vector3.zero;
    internal ICON_TYPE m_iconType;
    internal IconHandler m_iconHandler = null;
    /// <summary>
    /// Holds the last SetActive value; IsActive returns this flag rather than asking the root
    /// object.
    /// </summary>
    private bool m_active = true;
    private float m_iconsize;
    private InventoryContainer m_inventoryLink = null;
    private UIFont m_font = null;
    /// <summary>
    /// Scaled in x and y by the icon size to place the number label relative to the root. For a
    /// size of 64 the label sits at (-28.8, -32, -12), which is in front of the image at z -11.
    /// </summary>
    private static Vector3 ICON_NUMBER_POS = new Vector3(-0.45f,-0.5f,-12.0f);

    internal UISprite FilledSprite
    {
          get
            { return m_FilledSprite; }
    }

    internal InventoryContainer InventoryLink
    {
        get { return m_inventoryLink; }
    }

    internal GameObject RootObject
    {
        get { return m_rootObject; }
    }

    internal UIButton ButtonObject
    {
        get { return m_button; }
    }

    /// <summary>
    /// Creates the root under parent on the parent's layer and adds only the parts the arguments
    /// call for: a background when backgroundFilename is non-empty, a clickable image when filename
    /// is non-empty, and a number label when number exceeds 1. iconProcessor may be null; in that
    /// case materials and atlases are skipped and textures are loaded from files.
    /// </summary>
    public CIcon(IIconProcessor iconProcessor, string filename,GameObject parent , string backgroundFilename, int index, int number, int server_id, ICON_TYPE iconType, float iconsize,UIFont font , bool prescaled)
    {
        m_rootObject = new GameObject();
        m_rootObject.transform.parent = parent.transform;
        m_rootObject.layer = parent.layer;
        m_iconsize = iconsize;
        m_rootObject.transform.localScale = new Vector3(1, 1, 1);
      
        // The root is named after the image, or else after the background, or else gets a fixed
        // blank name.
        if (filename != string.Empty)
        {
            m_rootObject.name = filename;
        }
        else if (backgroundFilename != string.Empty)
        {
            m_rootObject.name = backgroundFilename;
        }
        else
        {
           
            m_rootObject.name = "Blank icon";
        }

        m_number = number;
        m_server_id = server_id;
        m_index = index;
        m_iconType = iconType;
        m_font = font;


        m_backgroundFileName = backgroundFilename;
        // Background image
        if (m_backgroundFileName != string.Empty)
        {
            m_backgroundObject = new GameObject();
            m_backgroundObject.name = "BackgroundObject";
            m_backgroundObject.layer = parent.layer;
            m_backgroundObject.transform.parent = m_rootObject.transform;

            UITexture backgroundTexture = m_backgroundObject.AddComponent<UITexture>();
            backgroundTexture.width = (int)m_iconsize;
            backgroundTexture.height = (int)m_iconsize;
            Material backgroungMaterial = null;
            if (iconProcessor != null )
            {
               backgroungMaterial = iconProcessor.BackgroundMaterial;
            }
            Material foundMaterial = null;
            // The processor's shared background material is reused only if its main texture has
            // the same name as the requested background. Otherwise the code tries the atlas and
            // then a file.
            if (backgroungMaterial != null)
            {
                Texture texture = backgroungMaterial.GetTexture("_MainTex");
                if (texture.name == m_backgroundFileName)
                {
                    foundMaterial = backgroungMaterial;
                }
            }
            if (foundMaterial != null)
            {
                backgroundTexture.material = backgroungMaterial;
            }
            else
            {
                // look up in atlas
                Texture2DAtlasManager atlas = null;
                if (iconProcessor != null)
                {
                    atlas = iconProcessor.GetAtlasForSprite(m_backgroundFileName);
                }
                bool atlassucceeded = false;
                if (atlas != null)
                {
                   atlassucceeded = atlas.LoadTexture(backgroundTexture, m_backgroundFileName);
                }
                // Last resort: the background is loaded from the Icons folder with an unlit
                // transparent shader.
                if (!atlassucceeded)
                {
                    backgroundTexture.shader = Shader.Find("Unlit/Transparent Colored");
                   
                    CUtilities.logDebug("Icon Loading " + backgroundFilename);
                    backgroundTexture.mainTexture = CController.LoadTextureForFilename("Icons/" + m_backgroundFileName);
                }
            }
            if (backgroundTexture != null)
            {
                backgroundTexture.depth = 0;
            }
            m_backgroundObject.transform.localScale = new Vector3(1, 1, 1);
            
            // The background at z -10.1 is placed behind the filled sprite (-10), the image (-11)
            // and the number (-12).
            m_backgroundObject.transform.localPosition = new Vector3(0, 0, -10.1f);
        }

        // Image
        if (filename != string.Empty)
        {
            m_ImageObject = new GameObject();
            m_ImageObject.layer = parent.layer;
            m_ImageObject.transform.parent = m_rootObject.transform;
            m_ImageObject.name = "ImageObject";

            m_uiTexture = m_ImageObject.AddComponent<UITexture>();
            m_uiTexture.width = (int)iconsize;
            m_uiTexture.height = (int)iconsize;
            
            //checkif we can find an atlas for this texture.
            
           
            Texture2DAtlasManager atlas = null;
            if (iconProcessor != null)
            {
                atlas = iconProcessor.GetAtlasForSprite(filename);
            }
            bool atlassucceeded =false;
            if (atlas != null)
            {
                atlassucceeded = atlas.LoadTexture(m_uiTexture, filename);
            }
            // When no atlas holds the image, SetTexture loads it from the Icons folder.
            // m_textureName is still null at this point, so its equality check cannot skip this
            // first load.
            if (!atlassucceeded)
            {
                CUtilities.logDebug("failed To set with atlas:"+filename);
                m_uiTexture.shader = Shader.Find("Unlit/Transparent Colored");
                SetTexture(filename);
            }

            m_textureName = filename;
            
            m_ImageObject.transform.localScale = new Vector3(1, 1, 1);
            m_ImageObject.transform.localPosition = new Vector3(0, 0, -11);
            m_uiTexture.depth = 1;
            // The collider is a flat square of the icon size, with its centre pushed to z -2 and
            // its x and y kept, so the image can receive clicks.
            m_collider = m_ImageObject.AddComponent<BoxCollider>();
            m_collider.size = new Vector3(m_iconsize, m_iconsize, 0);
            m_collider.center = new Vector3(m_collider.center.x, m_collider.center.y, -2);

            m_button = m_ImageObject.AddComponent<UIButton>();
            
                // The disabled tint is a semi-transparent light grey; setEnabled relies on it to
                // show a disabled icon.
                m_button.hover = new Color(1, 1, 1, 1);
                m_button.disabledColor = new Color(0.9f, 0.9f, 0.9f, 0.5f);
            

            // The handler receives the same processor, which may be null.
            m_iconHandler = m_ImageObject.AddComponent<IconHandler>();
            m_iconHandler.setProcessor(iconProcessor);
        }

        // Number
        if (m_number > 1)
        {
            // A label is only built for numbers above 1; SetNumber creates one later if it is
            // needed.
            m_NumberObject = new GameObject();
            m_NumberObject.layer = parent.layer;
            m_NumberObject.transform.parent = m_rootObject.transform;
            m_NumberObject.name = "NumberObject";
            // A prescaled icon multiplies the label scale by CController.m_uiScaling; otherwise
            // the label scale is a flat 0.66.
            if (prescaled)
            {
                m_NumberObject.transform.localScale = new Vector3(0.66f * CController.m_uiScaling, 0.66f * CController.m_uiScaling, 0.66f * CController.m_uiScaling);  
            }
            else
            {
                m_NumberObject.transform.localScale = new Vector3(0.66f, 0.66f, 0.66f);
            }
            m_NumberLabel = m_NumberObject.AddComponent("UILabel") as UILabel;

            
            m_NumberLabel.font = font;
            m_NumberLabel.pivot = UIWidget.Pivot.BottomLeft;
            m_NumberLabel.depth = 3;
            m_NumberLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
            m_NumberLabel.text = m_number.ToString();
            m_NumberObject.transform.localPosition = new Vector3(ICON_NUMBER_POS.x * m_iconsize, ICON_NUMBER_POS.y * m_iconsize , ICON_NUMBER_POS.z);
        }
    }
    /// <summary>
    /// Builds a second icon beside sourceIcon. It takes the same parent, layer, size, number, ids,
    /// texture names and world position, and adds " 1" to the name. The processor comes from the
    /// source's IconHandler, so a source without an image gets its background loaded through the
    /// atlas-free file path. Unlike the main constructor, the number label here is scaled to 0.25
    /// whatever the UI scaling, and it gets no ResizeFreely overflow.
    /// </summary>
    public CIcon(CIcon sourceIcon)
    {
        m_rootObject = new GameObject();
        m_rootObject.layer = sourceIcon.m_rootObject.layer;
        m_rootObject.transform.parent = sourceIcon.m_rootObject.transform.parent;
        m_iconsize = sourceIcon.m_iconsize;
        m_rootObject.transform.localScale = new Vector3(1, 1, 1);
        m_rootObject.name = sourceIcon.m_rootObject.name + " 1";

        m_number = sourceIcon.m_number;
        m_server_id = sourceIcon.m_server_id;
        m_index = sourceIcon.m_index;
        m_iconType = sourceIcon.m_iconType;
        IIconProcessor iconProcessor = null;
        if (sourceIcon.m_iconHandler != null)
        {
            iconProcessor = sourceIcon.m_iconHandler.m_IconProcessor;
        }
        // Background image
        if (sourceIcon.m_backgroundObject != null)
        {
            m_backgroundObject = new GameObject();
            m_backgroundObject.name = "BackgroundObject";
            m_backgroundObject.layer = sourceIcon.m_rootObject.layer;
            m_backgroundObject.transform.parent = m_rootObject.transform;

            UITexture backgroundTexture = m_backgroundObject.AddComponent<UITexture>();
            Material foundMaterial = null;
            Material backgroungMaterial = null;
            m_backgroundFileName = sourceIcon.m_backgroundFileName;
            if (iconProcessor != null)
            {
                backgroungMaterial = iconProcessor.BackgroundMaterial;
            }
            if (backgroungMaterial != null)
            {
                Texture texture = backgroungMaterial.GetTexture("_MainTex");
                if (texture.name == m_backgroundFileName)
                {
                    foundMaterial = backgroungMaterial;
                }
            }
            if (foundMaterial != null)
            {
               
                backgroundTexture.material = backgroungMaterial;
            }
            else
            {
                 // look up in atlas
                Texture2DAtlasManager atlas = null;
                if (iconProcessor != null)
                {
                    atlas = iconProcessor.GetAtlasForSprite(m_backgroundFileName);
                }
                bool atlassucceeded = false;
                if (atlas != null)
                {
                    atlassucceeded = atlas.LoadTexture(backgroundTexture, m_backgroundFileName);
                }
                if (!atlassucceeded)
                {
                    backgroundTexture.shader = Shader.Find("Unlit/Transparent Colored");
                    CUtilities.logDebug("CIcon(CIcon sourceIcon) Icon Loading " + m_backgroundFileName);
                    backgroundTexture.mainTexture = CController.LoadTextureForFilename("Icons/" + m_backgroundFileName);
                }
            }
            m_backgroundObject.transform.localScale = new Vector3(1, 1, 1);
            
            m_backgroundObject.transform.localPosition = new Vector3(0, 0, -10.1f);
            backgroundTexture.width = (int)m_iconsize;
            backgroundTexture.height = (int)m_iconsize;
            
        }

        // Image
        if (sourceIcon.m_ImageObject != null)
        {
            m_ImageObject = new GameObject();
            m_ImageObject.layer = sourceIcon.m_rootObject.layer;
            m_ImageObject.transform.parent = m_rootObject.transform;
            m_ImageObject.name = "ImageObject";

            m_uiTexture = m_ImageObject.AddComponent<UITexture>();
            m_uiTexture.shader = Shader.Find("Unlit/Transparent Colored");
           
           string textureName = sourceIcon.m_textureName;
           
            
            m_uiTexture.width = (int)m_iconsize;
            m_uiTexture.height = (int)m_iconsize;

            // look up in atlas
            Texture2DAtlasManager atlas = null;
            if (iconProcessor != null)
            {
                atlas = iconProcessor.GetAtlasForSprite(textureName);
            }
            bool atlassucceeded = false;
            if (atlas != null)
            {
                atlassucceeded = atlas.LoadTexture(m_uiTexture, textureName);
            }
            if (!atlassucceeded)
            {
                CUtilities.logDebug("CIcon(CIcon sourceIcon) failed To set with atlas");
                m_uiTexture.shader = Shader.Find("Unlit/Transparent Colored");
                // m_textureName is still null here, so SetTexture always loads the file.
                SetTexture(textureName);
            }
            m_textureName = sourceIcon.m_textureName;
            
            m_ImageObject.transform.localScale = new Vector3(1, 1, 1);
            m_ImageObject.transform.localPosition = new Vector3(0, 0, -11);
            m_uiTexture.depth = 1;
            m_collider = m_ImageObject.AddComponent<BoxCollider>();
            m_collider.size = new Vector3(m_iconsize, m_iconsize, 0);
            m_collider.center = new Vector3(m_collider.center.x, m_collider.center.y, -2);
            
            m_button = m_ImageObject.AddComponent<UIButton>();

                m_button.hover = new Color(1, 1, 1, 1);
                m_button.disabledColor = new Color(0.9f, 0.9f, 0.9f, 0.5f);
            

            m_iconHandler = m_ImageObject.AddComponent<IconHandler>();
            m_iconHandler.setProcessor(sourceIcon.m_iconHandler.m_IconProcessor);
        }

        // Number
        if (m_number > 1)
        {
            m_NumberObject = new GameObject();
            m_NumberObject.layer = m_rootObject.layer;
            m_NumberObject.transform.parent = m_rootObject.transform;
            m_NumberObject.name = "NumberObject";
            m_NumberObject.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
            m_NumberLabel = m_NumberObject.AddComponent<UILabel>();
            // The label takes the source label's bitmap font rather than m_font, which is only
            // copied further down.
            m_NumberLabel.bitmapFont = sourceIcon.m_NumberLabel.bitmapFont;
            m_NumberLabel.pivot = UIWidget.Pivot.BottomLeft;
            m_NumberLabel.text = m_number.ToString();
            m_NumberLabel.depth = 3;
            m_NumberLabel.GetComponent<UIWidget>().depth = 3;
            m_NumberObject.transform.localPosition = new Vector3(ICON_NUMBER_POS.x * m_iconsize, ICON_NUMBER_POS.y * m_iconsize, ICON_NUMBER_POS.z);
        }
        m_font = sourceIcon.m_font;
        m_pos = sourceIcon.m_pos;
        // The world position is copied last, after the parent is set, so the copy lands exactly
        // where the source is.
        m_rootObject.transform.position = sourceIcon.m_rootObject.transform.position;
    }


    /// <summary>
    /// Updates the stored number and the label text. The label is created on first use even for a
    /// value of 1 or less, scaled like a prescaled icon. Values of 1 or less then show an empty
    /// string, so a label, once made, stays in place but goes blank. Example: 5 shows "5", and a
    /// later 1 shows nothing.
    /// </summary>
    internal void SetNumber(int newVal)
    {
        m_number = newVal;
        if (m_NumberLabel == null)
        {
            m_NumberObject = new GameObject();
            m_NumberObject.layer = m_rootObject.layer;
            m_NumberObject.transform.parent = m_rootObject.transform;
            m_NumberObject.name = "NumberObject";
            m_NumberObject.transform.localScale = new Vector3(0.66f * CController.m_uiScaling, 0.66f * CController.m_uiScaling, 0.66f * CController.m_uiScaling);
            m_NumberLabel = m_NumberObject.AddComponent("UILabel") as UILabel;
            m_NumberLabel.bitmapFont = m_font;
            m_NumberLabel.pivot = UIWidget.Pivot.BottomLeft;
            m_NumberLabel.depth = 3;
            m_NumberLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
            m_NumberLabel.text = newVal.ToString();
            m_NumberObject.transform.localPosition = new Vector3(ICON_NUMBER_POS.x * m_iconsize, ICON_NUMBER_POS.y * m_iconsize, ICON_NUMBER_POS.z);
        }
        if (m_number > 1)
        {
            m_NumberLabel.text = newVal.ToString();
        }
        else
        {
            m_NumberLabel.text = string.Empty;
        }
    }

    /// <summary>
    /// Loads from the Icons folder only when the name differs from m_textureName, so repeated calls
    /// with the same name do nothing. An image must exist first.
    /// </summary>
    public void SetTexture(string filename)
    {
        if (m_textureName != filename)
        {
            m_uiTexture.mainTexture = CController.LoadTextureForFilename("Icons/" + filename);
            m_textureName = filename;
        }
    }

    /// <summary>
    /// Takes screen-style coordinates, with the origin at the top-left and y growing downward, and
    /// converts them to local coordinates centered on the screen. Example on a 1024x768 screen:
    /// (100, 50, 0) becomes (-412, 334, 0). Screen.width / 2 is integer division, so a width of
    /// 1025 halves to 512.
    /// </summary>
    public void setPosition(Vector3 newPos)
    {
        m_pos = newPos;
        m_rootObject.transform.localPosition = new Vector3(newPos.x - (Screen.width / 2), (Screen.height / 2) - newPos.y, newPos.z);
    }
    /// <summary>
    /// Stores and applies the coordinates as they are, with z set to 0; no screen conversion
    /// happens here.
    /// </summary>
    public void setPosition(Vector2 newPos)
    {
        m_pos = newPos;
        m_rootObject.transform.localPosition = new Vector3(newPos.x, newPos.y, 0);
    }

    /// <summary>
    /// Inverse of the Vector3 setPosition: (-412, 334) on a 1024x768 screen returns (100, 50). It
    /// always applies the conversion, even when the position was set by the Vector2 overload or by
    /// setLocalPosition.
    /// </summary>
    public Vector3 GetPosition()
    {
        Vector3 mypos = m_rootObject.transform.localPosition;
        Vector3 newPos = new Vector3(mypos.x + (Screen.width / 2), (Screen.height / 2) - mypos.y, mypos.z);
        return newPos;
    }

    /// <summary>
    /// Moves the root without updating m_pos.
    /// </summary>
    public void setLocalPosition(Vector3 newPos)
    {
        m_rootObject.transform.localPosition = newPos;
    }

    /// <summary>
    /// Rebases the layering on depth while keeping the order background, image, number. For
    /// example, depth 10 gives 10, 11 and 12. The filled sprite keeps its own depth.
    /// </summary>
    public void setDepth(int depth)
    {
        if (m_NumberObject != null)
        {
            m_NumberObject.GetComponent<UILabel>().depth = depth + 2;
        }
        if (m_ImageObject != null)
        {
            m_ImageObject.GetComponent<UITexture>().depth = depth + 1;
        }
        if (m_backgroundObject != null)
        {
            m_backgroundObject.GetComponent<UITexture>().depth = depth;
        }
    }
    public Vector3 getLocalPosition()
    {
        return m_rootObject.transform.localPosition;
    }
    /// <summary>
    /// Needs a background to exist; none is created when the background filename was empty.
    /// </summary>
    public void showBackground(bool show)
    {
        m_backgroundObject.SetActive(show);
    }
    // Select the icon - moves it to a higher level
    public void select(GameObject panel)
    {
        m_selected = true;

        UIPanel toPanel = panel.GetComponent<UIPanel>();

        // Only the image widget is moved between UIPanels. The root is reparented so that
        // background and number follow in the hierarchy, but they are hidden below. panel must
        // carry a UIPanel, and the image must exist.
        m_uiTexture.panel.RemoveWidget(m_uiTexture);	// remove from existing panel
        m_rootObject.transform.parent = panel.transform;
        toPanel.AddWidget(m_uiTexture);
        m_uiTexture.panel = toPanel;
        if (m_backgroundObject != null)
        {
            m_backgroundObject.SetActive(false);
        }
        if (m_NumberObject != null)
        {
            m_NumberObject.SetActive(false);
        }
        // The material is saved before ParentHasChanged and put back if the call leaves it null,
        // but only when a material was set before.
        Material m = m_uiTexture.material;

        m_uiTexture.ParentHasChanged();

        if (m_uiTexture.material == null && m != null)
        {
            m_uiTexture.material = m;
        }

    }
    // Select the icon - moves it to a higher level
    public void select(GameObject owner, GameObject panel)
    {
        // The widget stays registered with panel. When owner is a different object, the root moves
        // under owner in the transform hierarchy.
        select(panel);
        if (owner != panel)
        {
            m_rootObject.transform.parent = owner.transform;
        }
    }

    /// <summary>
    /// Sets the button's isEnabled to the flag but always keeps the component itself enabled, then
    /// refreshes its tint for the new state. Only an icon with an image has a button, so this needs
    /// one.
    /// </summary>
    public void setEnabled(bool enable)
    {
        m_enabled = enable;
        m_button.isEnabled = enable;
        {
            m_button.enabled = true;
            m_button.UpdateColor(enable, true);
        }
    }

    // Deselect the icon - moves it back to a low level
    public void deSelect(GameObject panel)
    {
        CUtilities.logDebug("Deselect object " + m_textureName);

        m_selected = false;
        UIPanel fromPanel = m_uiTexture.panel;
        fromPanel.RemoveWidget(m_uiTexture);	// remove from existing panel

        m_rootObject.transform.parent = panel.transform;

        // If panel has no UIPanel, the widget is added back to the panel it came from and its
        // panel reference stays unchanged, yet the root has already been reparented under panel.
        UIPanel toPanel = panel.GetComponent<UIPanel>();
        if (toPanel != null)
        {
            toPanel.AddWidget(m_uiTexture);
        }
        else
        {
            fromPanel.AddWidget(m_uiTexture);	// add back to old panel
        }
        if (toPanel != null)
        {
            m_uiTexture.panel = toPanel;
        }
       

        // Shows the background and number again after select hid them.
        if (m_backgroundObject != null)
        {
            m_backgroundObject.SetActive(true);
        }
        if (m_NumberObject != null)
        {
            m_NumberObject.SetActive(true);
        }
        // Unlike select, the saved material is put back whenever ParentHasChanged leaves it null,
        // even when it was null before.
        Material m = m_uiTexture.material;
        m_uiTexture.ParentHasChanged();
        if (m_uiTexture.material == null)
        {
            m_uiTexture.material = m;
        }
    }
    // Deselect the icon - moves it back to a low level
    public void deSelect(GameObject owner, GameObject panel)
    {
        // Unlike the select overload, the root always moves under owner, even when owner is panel.
        deSelect(panel);
        m_rootObject.transform.parent = owner.transform;
    }

    /// <summary>
    /// Destroying the root also removes its children: background, image, number label and filled
    /// sprite.
    /// </summary>
    public void Destroy()
    {
        CUtilities.logDebug("Destroy object " + m_textureName);
        GameObject.Destroy(m_rootObject);
    }

    /// <summary>
    /// Switches the whole hierarchy on or off. The flag is stored even when the root is null.
    /// </summary>
    public void SetActive(bool newActive)
    {
        if (m_rootObject != null)
        {
            
            CUtilities.SetActiveRecursively(m_rootObject, newActive);
        }
        m_active = newActive;
    }

    public bool IsActive()
    {
        return m_active;
    }
    /// <summary>
    /// Creates the filled sprite on the first call, sized to the icon, at depth 2 and at z -10
    /// between background and image. On every call it swaps the atlas and the sprite name only when
    /// they differ, and sets the fill from amount cast to float. MarkAsChanged runs only when the
    /// sprite name changes.
    /// </summary>
    public void setFilledSprite(UIAtlas atlas, string filename, double amount)
    {
        if (m_FilledSpriteObject == null)
        {
            m_FilledSpriteObject = new GameObject("filledSpriteObject");
            m_FilledSpriteObject.transform.parent = m_rootObject.transform;
            m_FilledSpriteObject.layer = m_rootObject.layer;
            m_FilledSpriteObject.transform.localScale = new Vector3(1, 1, 1);
            m_FilledSpriteObject.transform.localPosition = new Vector3(0, 0, -10);
            m_FilledSprite = m_FilledSpriteObject.AddComponent("UISprite") as UISprite;
            m_FilledSprite.type = UISprite.Type.Filled;
            m_FilledSprite.depth = 2;
            m_FilledSprite.atlas = atlas;
            m_FilledSprite.width = (int)m_iconsize;
           m_FilledSprite.height  = (int)m_iconsize;
         
        }
        if (m_FilledSprite.atlas != atlas)
        {
            m_FilledSprite.atlas = atlas;
        }
        if (filename != m_FilledSprite.spriteName)
        {
            m_FilledSprite.spriteName = filename;
            m_FilledSprite.MarkAsChanged();

        }
        m_FilledSprite.fillAmount = (float)amount;
        
    }
    /// <summary>
    /// Returns the first icon in list order whose m_server_id matches, skipping null entries. It
    /// returns null when nothing matches or the list is empty; the loop condition stops at the
    /// first match.
    /// </summary>
    internal static CIcon GetIconForServerID(int serverID, List<CIcon> theList)
    {
        CIcon result = null;
        for (int i = 0; i < theList.Count && result == null; i++)
        {
            CIcon icon = theList[i];
            if (icon != null && icon.m_server_id == serverID)
            {
                result = theList[i];
            }
        }
        return result;
    }
}
