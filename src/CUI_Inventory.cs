/*
 * Runs the inventory screen: a rotatable, zoomable preview of the player character, an equipment
 * side showing one page of slot icons (equipment, jewellery or fashion) and a filtered, scrolling
 * grid of carried items. Awake builds the preview, finds the UI objects, sizes everything and
 * calls layout(), which refills the icon atlas and rebuilds the grid and slot icons from
 * m_game.m_playersInvent. A drag starts in IconPressed, moves through the two IconDragged
 * overloads and ends in IconUp, which reads the release point to swap, equip, unequip or open a
 * popup, with m_draggedIcon shared across those calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Acts as the handler for the item popup, the delete popup, the button manager and the icons; the
/// public methods further down are those callbacks.
/// </summary>
class CUI_Inventory : MonoBehaviour, IItemDeletePopupHandler, iItemPopupHandler, IButtonHandler, IIconProcessor
{
    /// <summary>
    /// Draw depths: resting equipment and grid icons share depth 2, and an icon being dragged is
    /// raised to 3 so it draws above them.
    /// </summary>
    internal static int EQUIPMENT_DEPTH = 2;
    internal static int INVENT_DEPTH = 2;
    internal static int DRAG_DEPTH = 3;

    private GameObject m_pnlMainButton;
    private GameObject m_pnlInventory;

    private GameObject m_btnArmour;
    private GameObject m_btnBack;
    private GameObject m_btnEquipment;
    private GameObject m_btnFashion;
    private GameObject m_btnJewelry;
    private GameObject m_btnOther;
    private GameObject m_btnWeapons;

    private GameObject m_btnZoomIn;
    private GameObject m_btnZoomOut;
    private UIToggle m_chkHideEquip;
    private UIToggle m_chkShowHelmet;

    /// <summary>
    /// Local z and y of the preview model at the two zoom levels. Going between them moves z by 1.5
    /// and y by 0.6; at the rates in m_zoomZPerSec (3.0) and m_zoomYPerSec (about 1.2) both take
    /// ZOOM_TIME, 0.5 s.
    /// </summary>
    private const float ZOOM_OUT_Z = 2.5f;
    private const float ZOOM_OUT_Y = -0.8f;
    private const float ZOOM_IN_Z = 1f;
    private const float ZOOM_IN_Y = -1.4f;
    private const float ZOOM_TIME = 0.5f;
    /// <summary>
    /// Limits for m_offsetY, the extra vertical shift that dragging can add while fully zoomed in.
    /// </summary>
    private const float MAX_OFFSET_Y = 1.1f;
    private const float MIN_OFFSET_Y = -0.1f;
    

    /// <summary>
    /// Animated zoom state: m_current_* is where the model sits now and m_target_* is where
    /// UpdatePage moves it; the zoom buttons only change the targets.
    /// </summary>
    private float m_current_zoom_z = ZOOM_OUT_Z;
    private float m_current_zoom_y = ZOOM_OUT_Y;
    /// <summary>
    /// Rate at which zooming out eases m_offsetY back to zero. The zoom buttons reset it to
    /// |m_offsetY| / ZOOM_TIME, so the offset reaches zero in the same 0.5 s as the zoom.
    /// </summary>
    private float m_offsetChangePerSec = 2.4f;
    private float m_target_zoom_z = ZOOM_OUT_Z;
    private float m_target_zoom_y = ZOOM_OUT_Y;
    private float m_zoomZPerSec = 3.0f;
    private float m_zoomYPerSec = 1.1999999f;

    private Camera m_characterCam;
    private GameObject m_equipmentAnchor;
   
    private UIScrollBar m_scrollBar;
    private UISprite m_EquipmentOverlay;
    
    /// <summary>
    /// Pitch of one icon cell (box plus gap) after UI scaling, set in Awake. It is the hit-box size
    /// for equipment slots and the half-cell margin in the drop-region tests in IconUp.
    /// </summary>
    private float SCALED_BOX_SEPARATION;
    
    private Vector2 m_dragAmount = new Vector2(0, 0);
    /// <summary>
    /// On-screen size of the drag overlay, used to turn drag pixels into rotation and pan; it stays
    /// (1, 1) when the overlay has no BoxCollider.
    /// </summary>
    private Vector2 m_characterDraggableSpace = new Vector2(1.0f, 1.0f);

    private float BOX_SIZE = 48;
    private float BOX_SEPARATION = 12;
    /// <summary>
    /// Controller for the preview copy built in Awake, separate from the player's own model
    /// controller; DestroyObjects releases it.
    /// </summary>
    internal CMD5_ModelController m_pcModel;

    /// <summary>
    /// Local x of each slot icon relative to EquipmentAnchor, indexed by equipment-slot number. The
    /// groups hold 7, 8 and 5 entries, matching the page ranges from GetStartOfSection and
    /// GetEndOfSection. GetSlotSuitableForItem reads every index below SLOT_MAX, so both arrays
    /// need an entry for each slot. Positive x is the right column and negative x the left.
    /// </summary>
    private readonly int[] SLOTS_X = {
                                                    //equipment
                                                    100,
                                                    -100,
                                                    -100,
                                                    100,
                                                    -100,
                                                    -100,
                                                    100,

                                                    //jewellery
                                                    100,
                                                    -100,
                                                    -100,
                                                    100,
                                                    100,
                                                    -100,
                                                    100,
                                                    -100,

                                                    //fashion
                                                    -100,
                                                    -100,
                                                    100,
                                                    -100,
                                                    100,
                                                };

    /// <summary>
    /// Local y for the same slot indices. More negative values sit lower on screen, because
    /// getScreenCoordsFromEquipmentCoords subtracts them from a downward-counting y.
    /// </summary>
    private readonly int[] SLOTS_Y = {  
                                                    //equipment
                                                    -190,
                                                    -69,
                                                    -128,
                                                    -251,
                                                    -251,
                                                    -190,
                                                    -128,

                                                    //jewellery
                                                    -69,
                                                    -190,
                                                    -251,
                                                    -190,
                                                    -251,
                                                    -128,
                                                    -128,
                                                    -69,

                                                    //fashion
                                                    -83,
                                                    -155,
                                                    -235,
                                                    -235,
                                                    -155
    };


    /// <summary>
    /// The icon being dragged, from the grid or from a slot. IconPressed sets it, and IconUp clears
    /// or destroys it once the drop is settled.
    /// </summary>
    private CIcon m_draggedIcon;


    private CGame m_game;

    private List<CIcon> m_InventoryIcons = new List<CIcon>();
    
    /// <summary>
    /// Grid column count; Awake raises it from 3 to 4 when the screen has room for one more cell.
    /// </summary>
    private int m_numColumns = 3;
    /// <summary>
    /// scrollbarUpdated resets this to 0; when a drop is resolved, the grid's scroll position comes
    /// from m_scrollBar.value.
    /// </summary>
    private int m_Scrolloffset = 0;
    public int m_scrollbarHeight = 0;


    /// <summary>
    /// Vertical model shift added by dragging while zoomed in. It is kept within
    /// MIN_OFFSET_Y..MAX_OFFSET_Y and eased back to 0 when zooming out.
    /// </summary>
    private float m_offsetY = 0;

    /// <summary>
    /// Character camera viewport as authored. Awake captures it before resize() scales the camera,
    /// so the resize math always starts from the original rect.
    /// </summary>
    private float m_characterCamDefaultX = 0;
    private float m_characterCamDefaultY = 0;
    private float m_characterCamDefaultWidth = 1;
    private float m_characterCamDefaultHeight = 1;
    private float m_characterAngle = 0;

    /// <summary>
    /// Icons for the slots of the current equipment page only, in slot order; layoutEquipment
    /// rebuilds them.
    /// </summary>
    private List<CIcon> m_EquipmentIcons = new List<CIcon>();

    private CItemPopup m_itemPopup;
    private GameObject m_deletePopupTemp = null; 
    private ItemDeletePopup m_deletepopup = null;

    /// <summary>
    /// Pointer position at the previous drag step of an equipment icon, so IconDragged can move the
    /// icon by the difference.
    /// </summary>
    private Vector3 m_lastMousePos;


    /// <summary>
    /// Top-left corner of the inventory grid in screen pixels, with y counted downward. Each value
    /// sits half a cell in from the 60% and 22% screen marks, and IconUp compares release points
    /// against these minus half a cell.
    /// </summary>
    private float INVENTORY_DRAW_STARTX;
    private float INVENTORY_DRAW_STARTY;
    

    /// <summary>
    /// Background material for icons, created the first time BackgroundMaterial is read.
    /// </summary>
    private Material m_iconBackground;
    /// <summary>
    /// Gender used to pick icon images in FillAtlasManager; Awake takes it from the player.
    /// </summary>
    private GENDER m_currentGender = GENDER.GENDER_MALE;

    /// <summary>
    /// UpdatePage sets this once, when the equipped weapon's template has subtype 11 and no offhand
    /// is equipped; nothing in this class sets it back to false.
    /// </summary>
    bool m_showDefaultArrows = false;

    private Camera m_backgroundCam;
    private Camera m_foregroundCam;

    /// <summary>
    /// Which slice of slots the equipment side shows. It drives the slot range used by
    /// layoutEquipment and by the drop hit test.
    /// </summary>
    private EQUIPMENT_PAGE m_currentEquipmentPage = EQUIPMENT_PAGE.EQUIPMENT;

    /// <summary>
    /// One atlas for every icon on this screen: FillAtlasManager queues its textures and
    /// GetAtlasForSprite returns it for any sprite name.
    /// </summary>
    Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();

    /// <summary>
    /// Owns the grid icons: refreshing them from the item list, mapping a screen position to a cell
    /// index, and detaching or reattaching an icon during a drag.
    /// </summary>
    private InventoryContainer m_inventoryItemContainer = new InventoryContainer();

    bool m_fSecondUpdate = false;
    
    /// <summary>
    /// Builds the screen in an order later steps depend on: first the preview model and character
    /// camera, so resize() sees the authored camera rect, then the UI lookups, resize(), the drag
    /// overlay and scrollbar, and finally layout() to create the icons.
    /// </summary>
    private void Awake()
    {
        // With m_uiScaling 2 the cell pitch is (48 + 12) * 2 = 120 px. On a 1920-wide screen the
        // grid starts at 0.6 * 1920 + 60 = 1212. Three columns end at 1212 + 360 = 1572, which
        // leaves 348 px, more than one cell, so a fourth column is used.
        SCALED_BOX_SEPARATION = (BOX_SIZE + BOX_SEPARATION) * CController.m_uiScaling;
        INVENTORY_DRAW_STARTX = 0.6f * Screen.width + SCALED_BOX_SEPARATION / 2f;
        if (Screen.width - (INVENTORY_DRAW_STARTX + m_numColumns * SCALED_BOX_SEPARATION) > SCALED_BOX_SEPARATION)
        {
            m_numColumns = 4;
        }
        // On a 1080-high screen at scaling 2 the grid top is 237.6 + 60 = 297.6 px from the top
        // edge.
        INVENTORY_DRAW_STARTY = 0.22f * Screen.height + SCALED_BOX_SEPARATION / 2f;

        // If the preview model fails to load, the screen still opens without it; code that uses
        // m_pcModel or m_characterCam checks them for null.
        try
        {
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_UI_Inventory = this;
            CPlayableCharacter player = m_game.GetPlayer();
            if ((player.GetModelBase() != null) && (player.GetModelController() != null))
            {
                CMD5_ModelController originalController = player.GetModelController();
                // A new model is built from the player's character data with Immediate loading
                // priority, rather than reusing the in-world model.
                CMD5_Model theModel = new CMD5_Model(m_game.m_controller.m_resourceManager,
                                                                    m_game.m_controller, 
                                                                    player.CharacterData,
                                                                    player.GetCharacterType(), 
                                                                    "inventory model", 
                                                                    CBGLoadingTask.Priority.Immediate);
                
                theModel.setLabel("inventory model");
                theModel.HasShadows(false);



                // The model is parented under the object named Character Camera and takes that
                // object's layer.
                GameObject lightRoot = CUtilities.RecursiveFind(this.gameObject, "Character Camera");
                m_characterCam = lightRoot.GetComponent<Camera>();



                theModel.m_rootObject.transform.parent = lightRoot.transform;
                theModel.setLayer(lightRoot.layer);

                m_characterCamDefaultHeight = m_characterCam.rect.height;
                m_characterCamDefaultWidth = m_characterCam.rect.width;
                m_characterCamDefaultX = m_characterCam.rect.x;
                m_characterCamDefaultY = m_characterCam.rect.y;

                // Rotated 180 degrees about the up axis and placed at the zoomed-out position,
                // which matches the starting m_current_zoom_* values.
                theModel.m_rootObject.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
                theModel.m_rootObject.transform.localPosition = new Vector3(0, ZOOM_OUT_Y, ZOOM_OUT_Z);

                m_pcModel = new CMD5_ModelController(m_game.m_controller, theModel, 1.0f);
                // Offhand visibility is copied from the player's own controller; refreshModel
                // copies it again after a rebuild.
                m_pcModel.SetHideOffhandOutOfCombat(originalController.GetHideOffhandOutOfCombat());
                m_pcModel.SetOffhandHidden(originalController.GetOffhandHidden());
                m_pcModel.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_UI_SCREEN_IDLE, player.GetSubType());
                m_pcModel.playAnimation(false, true);
            }
        }
        catch (Exception e)
        {
            //Dont kill it if we cant load the character as needed
            CUtilities.logDebug("Inventory model load failed: " + e);
        }


		m_backgroundCam = GameObject.Find("backgroundCamera").GetComponent<Camera>();
		m_foregroundCam = GameObject.Find("foregroundCamera").GetComponent<Camera>();
        
        m_pnlMainButton = GameObject.Find("pnlMainButton");
        m_pnlInventory = GameObject.Find("pnlInventory");

        m_btnArmour = GameObject.Find("btnArmour");
        m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btnBack");
		m_btnEquipment = GameObject.Find("btnEquipment");
		m_btnFashion = GameObject.Find("btnFashion");
        // The jewellery and fashion tabs start unchecked, and the equipment page is the default
        // m_currentEquipmentPage.
        m_btnFashion.GetComponent<UIToggle>().value = false;
        m_btnJewelry = GameObject.Find("btnJewelry");
        m_btnJewelry.GetComponent<UIToggle>().value = false;
        m_btnOther = GameObject.Find("btnOther");
        m_btnWeapons = GameObject.Find("btnWeapons");
        m_btnZoomIn = GameObject.Find("btnZoomIn");
        m_btnZoomOut = GameObject.Find("btnZoomOut");
        

        m_equipmentAnchor = GameObject.Find("EquipmentAnchor");

        GameObject itemObj = CUtilities.RecursiveFind(this.gameObject, "chkHideEquip");
        m_chkHideEquip = itemObj.GetComponent<UIToggle>();
        itemObj = CUtilities.RecursiveFind(this.gameObject, "chkShowHelmet");
        m_chkShowHelmet = itemObj.GetComponent<UIToggle>();

        // With a game present, the checkboxes mirror the saved appearance and the grid reopens on
        // the last filter used, which setInventoryFilter stores in m_game.m_lastInventoryButton.
        if (m_game != null)
        {
            m_chkHideEquip.value = m_game.GetPlayer().CharacterData.GetAppearance().GetShowFashion();
            m_chkShowHelmet.value = m_game.GetPlayer().CharacterData.GetAppearance().GetShowHeadGear();
            m_currentGender = m_game.GetPlayer().GetGender();
            m_inventoryItemContainer.SetUp(m_pnlInventory, m_pnlInventory.GetComponent<UIPanel>(), this, m_game.GetPlayer().GetGender(), m_game.m_NumberFont);
            m_inventoryItemContainer.InventFilter = m_game.m_lastInventoryButton;
        }
        else
        {
            m_inventoryItemContainer.SetUp(m_pnlInventory, m_pnlInventory.GetComponent<UIPanel>(), this, GENDER.GENDER_MALE, null);
            m_inventoryItemContainer.InventFilter = FILTER_TYPE.ARMOUR;
        }

        // Runs after the buttons are found, because it resizes them, and after the camera defaults
        // are captured.
        resize();

        m_EquipmentOverlay = GameObject.Find("EquipmentOverlay").GetComponent<UISprite>();
        // Pressing and dragging on the overlay sprite rotates the preview. The collider's scaled
        // size becomes the drag span: a 200-unit collider at local scale 1 and UI scaling 2 gives
        // 400 px, so a 400 px horizontal drag turns the model 180 degrees.
        UIEventListener.Get(m_EquipmentOverlay.gameObject).onPress += equipmentPressed;
        UIEventListener.Get(m_EquipmentOverlay.gameObject).onDrag += equipmentDragged;
        BoxCollider draggableObject = m_EquipmentOverlay.gameObject.GetComponent<BoxCollider>();
        if (draggableObject != null)
        {
            float width = m_EquipmentOverlay.transform.localScale.x * CController.m_uiScaling * draggableObject.size.x;
            float height = m_EquipmentOverlay.transform.localScale.y * CController.m_uiScaling * draggableObject.size.y;
            m_characterDraggableSpace = new Vector2(width, height);
        }

        m_scrollBar = GameObject.Find("sbMainInventory").GetComponent<UIScrollBar>();
        // scrollbarUpdated runs on every scrollbar change; the value then starts at the top.
        m_scrollBar.onChange.Add(new EventDelegate(scrollbarUpdated));
        m_scrollBar.value = 0;

        // The atlas is filled here and filled again in layout(). SetUpButtonManager receives this
        // screen, which implements ButtonContainingObject and ButtonPressed.
        FillAtlasManager();
        CUtilities.SetUpButtonManager(this);
        // Prefab for the delete popup, loaded once here and instantiated for each request in
        // dropSelectedItem.
        m_deletePopupTemp = (GameObject)Resources.Load("prefabs/pnlItemDeletePopup");
        if (m_game != null)
        {
            layout();
        }

        // This runs outside the null check on m_game, so m_game must be set by the try block
        // above.
        if (m_characterCam != null)
        {
            m_characterCam.enabled = true;
        }
        m_game.m_hud.m_SwitchHud.setSwitchMenuToActive(true);
        // Armour is the starting toggle of the filter group. For a saved Weapons or Other filter,
        // that toggle is made the starting one so the tab bar matches the grid filter.
        if (m_inventoryItemContainer.InventFilter == FILTER_TYPE.WEAPONS) {
            m_btnArmour.GetComponent<UIToggle>().startsActive = false;
            m_btnWeapons.GetComponent<UIToggle>().startsActive = true;
            m_btnWeapons.GetComponent<UIToggle>().value = true;
        }
        else if (m_inventoryItemContainer.InventFilter == FILTER_TYPE.OTHER) {
            m_btnArmour.GetComponent<UIToggle>().startsActive = false;
            m_btnOther.GetComponent<UIToggle>().startsActive = true;
            m_btnOther.GetComponent<UIToggle>().value = true;
        }
        
    }
    /// <summary>
    /// Called only on the first Update, so the foreground camera starts drawing after Awake has
    /// built the screen.
    /// </summary>
    private void EnableCameras() {
        m_foregroundCam.enabled = true;
    }
    
    /// <summary>
    /// Queues every icon texture this screen may draw into m_iconAtlasManager, then builds the
    /// atlas with the Unlit/Transparent Colored shader. Names go into three groups loaded in order
    /// with the Icons/ prefix: weapon and offhand first, then armour slots, then slots from
    /// SLOT_RING_R1 upward (jewellery and fashion) together with unequipable items. Items with no
    /// template are only logged. A slot that none of the three tests matches is not queued.
    /// </summary>
    private void FillAtlasManager()
    {
        CUtilities.logDebug("FillAtlasManager");
        List<string> first = new List<string>();
        List<string> second = new List<string>();
        List<string> third = new List<string>();
        for (int i = 0; i < m_game.m_playersInvent.m_InventoryItems.Count; i++)
        {
            CItem item = (CItem)m_game.m_playersInvent.m_InventoryItems[i];
            CItemTemplate itemTemplate = item.m_itemTemplate;
            if (itemTemplate == null)
            {
                CUtilities.logDebug("can't find template " + item.m_ServerInventoryID);
            }
            else if (itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_OFFHAND || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_WEAPON)
            {
                first.Add(item.m_itemTemplate.getIconImage(m_currentGender));
            }
            else if (itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_LEGS || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_TORSO || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HEAD || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_FEET || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HANDS)
            {
                second.Add(item.m_itemTemplate.getIconImage(m_currentGender));
            }
            else if (itemTemplate.m_EquipSlot >= CInventory.EQUIP_SLOT.SLOT_RING_R1 || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
            {
                third.Add(item.m_itemTemplate.getIconImage(m_currentGender));
            }
        }
        // For each equipped slot index, the empty-slot placeholder is queued whether or not the
        // slot is occupied. For an occupied slot, the item image and the placeholder are queued
        // first, so that placeholder name appears twice.
        CItem[] eq = m_game.m_playersInvent.m_EquipedItems;
        for (int i = 0; i < eq.Length; i++)
        {
            CItem item = eq[i];
            if (item != null)
            {
                CItemTemplate itemTemplate = item.m_itemTemplate;
                if (itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_OFFHAND || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_WEAPON)
                {
                    first.Add(item.m_itemTemplate.getIconImage(m_currentGender));
                    first.Add(getEmptyEquipmentIconName(i));
                }
                else if (itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_LEGS || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_TORSO || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HEAD || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_FEET || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HANDS)
                {
                    second.Add(item.m_itemTemplate.getIconImage(m_currentGender));
                    second.Add(getEmptyEquipmentIconName(i));
                }
                else if (itemTemplate.m_EquipSlot >= CInventory.EQUIP_SLOT.SLOT_RING_R1 || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
                {
                    third.Add(item.m_itemTemplate.getIconImage(m_currentGender));
                    third.Add(getEmptyEquipmentIconName(i));
                }
            }
            //Find ensuring this is fill all sprites
            if (i == (int)CInventory.EQUIP_SLOT.SLOT_OFFHAND || i == (int)CInventory.EQUIP_SLOT.SLOT_WEAPON) {
                first.Add(getEmptyEquipmentIconName(i));
            }
            else if (i == (int)CInventory.EQUIP_SLOT.SLOT_LEGS || i == (int)CInventory.EQUIP_SLOT.SLOT_TORSO || i == (int)CInventory.EQUIP_SLOT.SLOT_HEAD || i == (int)CInventory.EQUIP_SLOT.SLOT_FEET || i == (int)CInventory.EQUIP_SLOT.SLOT_HANDS)
            {
                second.Add(getEmptyEquipmentIconName(i));
            }
            else if (i >= (int)CInventory.EQUIP_SLOT.SLOT_RING_R1 || i == (int)CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
            {
                third.Add(getEmptyEquipmentIconName(i));
            }
        }
        List<string> combo = new List<string>();
        combo.AddRange(first);
        combo.AddRange(second);
        combo.AddRange(third);
        for (int i = 0; i < combo.Count; i++)
        {
            m_iconAtlasManager.AddTextureNameToLoadList("Icons/" + combo[i]);
        }
        m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");
    }
    
    
    /// <summary>
    /// Rescales the anchors and tab buttons with CController.resizeObject, sizes the grid to fixed
    /// fractions of the screen, then scales the character camera viewport to the UI scaling.
    /// </summary>
    private void resize()
    {
        CController.resizeObject(GameObject.Find("EquipmentAnchor"));
        CController.resizeObject(GameObject.Find("anchorCharBack"));
        CController.resizeObject(GameObject.Find("scrollbarAnchor"));
        CController.resizeObject(m_btnBack);
        CController.resizeObject(m_btnEquipment);
        CController.resizeObject(m_btnFashion);
        CController.resizeObject(m_btnJewelry);
        CController.resizeObject(m_btnOther);
        CController.resizeObject(m_btnArmour);
        CController.resizeObject(m_btnWeapons);

        m_inventoryItemContainer.Resize(0.585f, 0.215f, 0.376f, 0.77f);
        
        if (m_characterCam != null)
        {
            // x_width is how many times wider the screen is than 480, and y_width how many times
            // taller than 320. Example at 960x640 and scaling 1: both are 2, so the viewport
            // becomes half its default size. newX moves right by half the lost width to stay
            // centred, and newY rises by the whole lost height, which keeps the top edge in place
            // because viewport y counts from the bottom.
            float x_width = (float)Screen.width / (480.0f / 2f) / 2f;
            float y_width = (float)Screen.height / (320.0f / 2f) / 2f;
            float x_percentageChange = CController.m_uiScaling / x_width;
            float y_percentageChange = CController.m_uiScaling / y_width;
            float newWidth = m_characterCamDefaultWidth * x_percentageChange;
            float newHeight = m_characterCamDefaultHeight * y_percentageChange;
            float heightDifference = m_characterCamDefaultHeight - newHeight;
            float widthDifference = m_characterCamDefaultWidth - newWidth;
            float newX = m_characterCamDefaultX + widthDifference / 2;
            float newY = m_characterCamDefaultY + heightDifference;

            m_characterCam.rect = new Rect(newX, newY, newWidth, newHeight);
        }
    }
	
    /// <summary>
    /// Rebuilds the preview from the current character data while keeping the user's rotation and
    /// zoom: the transform is read before RefreshModel, setScale and loadParticleAttachments and
    /// written back afterwards. It does nothing without a preview, or when the player lacks a model
    /// base or controller.
    /// </summary>
    internal void refreshModel()
    {
        CPlayableCharacter player = m_game.GetPlayer();
        if (m_pcModel != null && player.GetModelBase() != null && player.GetModelController() != null)
        {
            Vector3 localPos = m_pcModel.m_currentModel.m_rootObject.transform.localPosition;
            Quaternion localRot = m_pcModel.m_currentModel.m_rootObject.transform.localRotation;
            m_pcModel.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_UI_SCREEN_IDLE, player.GetSubType());
            m_pcModel.m_currentModel.RefreshModel(player.CharacterData, CBGLoadingTask.Priority.Immediate);
            m_pcModel.m_currentModel.setScale(1.0f);
            m_pcModel.loadParticleAttachments();
            m_pcModel.m_currentModel.m_rootObject.transform.localRotation = localRot;
            m_pcModel.m_currentModel.m_rootObject.transform.localPosition = localPos;
            m_pcModel.SetHideOffhandOutOfCombat(player.GetModelController().GetHideOffhandOutOfCombat());
            m_pcModel.SetOffhandHidden(player.GetModelController().GetOffhandHidden());
            m_pcModel.m_currentModel.HasShadows(false);
        }
    }



    private bool m_bFirstUpdate = true;
    /// <summary>
    /// Time of the previous UpdatePage call; the zoom step uses wall-clock seconds since then. The
    /// value is set when the object is created, so the first step can be large, and the clamps turn
    /// that into a jump straight to the target.
    /// </summary>
    private DateTime m_lastInventUpdateTime = DateTime.Now;
    /// <summary>
    /// The cameras are enabled and loading is reported on the first frame only. m_pcModel.update
    /// runs every frame while the preview model exists.
    /// </summary>
    private void Update()
    {
		if (m_bFirstUpdate)
        {
            EnableCameras();
            m_game.screenFinishedLoading(CGame.GameScreen.Inventory);
            m_bFirstUpdate = false;
		}
        if (m_pcModel != null)
        {
            m_pcModel.update();
        }
    }

    /// <summary>
    /// Advances the zoom animation. Then, when an inventory exists, it updates m_showDefaultArrows,
    /// brings the two appearance checkboxes in line with the character data (rebuilding the preview
    /// if either changed) and, on the fashion page, shows the hide-equipment checkbox only while
    /// fashion items are equipped.
    /// </summary>
    internal void UpdatePage()
    {
        DateTime dt = DateTime.Now;
        float timeSinceLastUpdate = (float)(dt - m_lastInventUpdateTime).TotalSeconds;
        m_lastInventUpdateTime = dt;

        Vector3 currentTranslation = m_pcModel != null ? m_pcModel.m_currentModel.m_rootObject.transform.localPosition : Vector3.zero;


        // Zooming in lowers both z and y. The branch runs while either axis is still above its
        // target, and each axis is clamped so it stops exactly on the target. Without a preview
        // model nothing moves.
        if (m_pcModel != null && (m_current_zoom_z > m_target_zoom_z || m_current_zoom_y > m_target_zoom_y))
        {
            Vector3 newModelPosition = currentTranslation;
            // Example with 0.1 s between calls while zooming in from z 2.5, y -0.8: z drops 0.3
            // and y drops 0.12 on each call, so both reach 1 and -1.4 after five calls.
            m_current_zoom_z -= (timeSinceLastUpdate * m_zoomZPerSec);
            if (m_current_zoom_z < m_target_zoom_z)
            {
                m_current_zoom_z = m_target_zoom_z;
            }

            m_current_zoom_y -= (timeSinceLastUpdate * m_zoomYPerSec);
            if (m_current_zoom_y < m_target_zoom_y)
            {
                m_current_zoom_y = m_target_zoom_y;
            }
            
            newModelPosition.z = m_current_zoom_z;
            // The drag offset is added on top of the zoom height, but zooming in leaves the offset
            // itself unchanged.
            newModelPosition.y = m_current_zoom_y + m_offsetY;
            
            m_pcModel.m_currentModel.m_rootObject.transform.localPosition = newModelPosition;
        }
        else if (m_pcModel != null && (m_current_zoom_z < m_target_zoom_z || m_current_zoom_y < m_target_zoom_y))
        {
            Vector3 newModelPosition = currentTranslation;
            m_current_zoom_z += (timeSinceLastUpdate * m_zoomZPerSec);
            if (m_current_zoom_z > m_target_zoom_z)
            {
                m_current_zoom_z = m_target_zoom_z;
            }
            m_current_zoom_y += (timeSinceLastUpdate * m_zoomYPerSec);
            if (m_current_zoom_y > m_target_zoom_y)
            {
                m_current_zoom_y = m_target_zoom_y;
            }

            // Zooming out also eases the drag offset toward 0 from either side, clamped so it
            // stops at 0 instead of crossing it.
            if (m_offsetY > 0)
            {
                m_offsetY -= (timeSinceLastUpdate * m_offsetChangePerSec);
                if (m_offsetY < 0)
                {
                    m_offsetY = 0;
                }
            }
            else if (m_offsetY < 0)
            {
                m_offsetY += (timeSinceLastUpdate * m_offsetChangePerSec);
                if (m_offsetY > 0)
                {
                    m_offsetY = 0;
                }
            }

            newModelPosition.z = m_current_zoom_z;
            newModelPosition.y = m_current_zoom_y + m_offsetY;

            m_pcModel.m_currentModel.m_rootObject.transform.localPosition = newModelPosition;
        }

        CInventory inventory = null;


        if (m_game != null)
        {
            inventory = m_game.m_playersInvent;
        }

        if (inventory == null)
        {
            return;
        }
        
        // hasFashionItems becomes true when any slot from SLOT_FASH_HEAD through SLOT_FASH_FEET,
        // inclusive, holds an item.
        bool hasFashionItems = false;
        if (m_showDefaultArrows == false)
        {
            CItem weapon = inventory.m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_WEAPON];
            if(weapon != null && weapon.m_itemTemplate != null && weapon.m_itemTemplate.m_subtype == 11 
                && inventory.m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_OFFHAND] == null)
            {
                m_showDefaultArrows = true;
            }
        }

        for (int i = (int)CInventory.EQUIP_SLOT.SLOT_FASH_HEAD; i <= (int)CInventory.EQUIP_SLOT.SLOT_FASH_FEET; i++)
        {
            if (inventory.m_EquipedItems[i] != null)
            {
                hasFashionItems = true;
            }
        }

        CPlayableCharacter player = m_game.GetPlayer();
        if (player != null)
        {
            bool needsRefresh = false;
            bool showHelmet = player.CharacterData.GetAppearance().GetShowHeadGear();
            bool showFashion = player.CharacterData.GetAppearance().GetShowFashion();
            // The checkboxes follow the stored appearance. ButtonPressed only sends the change to
            // the server; when the appearance later changes, this code moves the checkbox and
            // rebuilds the preview.
            if(showHelmet != m_chkShowHelmet.value)
            {
                m_chkShowHelmet.value = showHelmet;
                needsRefresh = true;
            }

            if (showFashion != m_chkHideEquip.value )
            {
                m_chkHideEquip.value = showFashion;
                needsRefresh = true;
            }

            if (needsRefresh)
            {
                refreshModel();
            }

            // Only the fashion page is handled here: SetEquipmentPage shows the hide-equipment
            // checkbox on entry, and this hides it again while nothing fashion is equipped.
            if (m_currentEquipmentPage == EQUIPMENT_PAGE.FASHION)
            {
                if (m_chkHideEquip.gameObject.activeSelf == false)
                {
                    if (hasFashionItems)
                    {
                        m_chkHideEquip.gameObject.SetActive(true);
                    }
                }
                else if (hasFashionItems == false)
                {
                    m_chkHideEquip.gameObject.SetActive(false);
                }
            }
        }
    }
    
    /// <summary>
    /// Dispatches the tab, back and zoom buttons by comparing the object against the stored
    /// references; any other object is ignored.
    /// </summary>
    internal void buttonPressed(GameObject gameObject)
    {
        if (gameObject == m_btnArmour) {
            setInventoryFilter(FILTER_TYPE.ARMOUR);
        }
        else if(gameObject == m_btnBack) {
            m_game.setNextScreen(CGame.GameScreen.Game);
        }
        else if (gameObject == m_btnEquipment) {
            SetEquipmentPage(EQUIPMENT_PAGE.EQUIPMENT);
        }
        else if (gameObject == m_btnFashion) {
            SetEquipmentPage(EQUIPMENT_PAGE.FASHION);
        }
        else if (gameObject == m_btnJewelry) {
            SetEquipmentPage(EQUIPMENT_PAGE.JEWELLERY);
        }
        else if (gameObject == m_btnOther) {
            setInventoryFilter(FILTER_TYPE.OTHER);
        }
        else if (gameObject == m_btnWeapons) {
            setInventoryFilter(FILTER_TYPE.WEAPONS);
        }
        else if (gameObject == m_btnZoomIn) {
            // The zoom buttons only set targets, and UpdatePage does the motion. The offset rate
            // makes the current offset drain over ZOOM_TIME: an offset of 0.6 drains at 1.2 per
            // second and ends with the 0.5 s zoom.
            m_target_zoom_z = ZOOM_IN_Z;
            m_target_zoom_y = ZOOM_IN_Y;
            m_offsetChangePerSec = Mathf.Abs(m_offsetY) / ZOOM_TIME;
        }
        else if (gameObject == m_btnZoomOut) {
            m_target_zoom_z = ZOOM_OUT_Z;
            m_target_zoom_y = ZOOM_OUT_Y;
            m_offsetChangePerSec = Mathf.Abs(m_offsetY) / ZOOM_TIME;
        }
    }

    /// <summary>
    /// Page slot ranges are half-open [start, end): equipment runs from 0 to SLOT_RING_R1,
    /// jewellery from SLOT_RING_R1 to SLOT_FASH_HEAD, and fashion from SLOT_FASH_HEAD to SLOT_MAX.
    /// An unknown page starts at 0.
    /// </summary>
    private int GetStartOfSection(EQUIPMENT_PAGE currentPage)
    {
        switch(currentPage)
        {
            case EQUIPMENT_PAGE.EQUIPMENT:
                return 0;
            case EQUIPMENT_PAGE.JEWELLERY:
                return (int)CInventory.EQUIP_SLOT.SLOT_RING_R1;
            case EQUIPMENT_PAGE.FASHION:
                return (int)CInventory.EQUIP_SLOT.SLOT_FASH_HEAD;
            default:
                return 0;
        }
    }

    /// <summary>
    /// End of the half-open range. An unknown page gives 0, which together with its start of 0 is
    /// an empty range.
    /// </summary>
    private int GetEndOfSection(EQUIPMENT_PAGE currentPage)
    {
        switch (currentPage)
        {
            case EQUIPMENT_PAGE.EQUIPMENT:
                return (int)CInventory.EQUIP_SLOT.SLOT_RING_R1;
            case EQUIPMENT_PAGE.JEWELLERY:
                return (int)CInventory.EQUIP_SLOT.SLOT_FASH_HEAD;
            case EQUIPMENT_PAGE.FASHION:
                return (int)CInventory.EQUIP_SLOT.SLOT_MAX;
            default:
                return 0;
        }
    }
     
    /// <summary>
    /// Switches the grid between the Weapons, Armour and Other filters and keeps exactly one of the
    /// three toggles checked.
    /// </summary>
    internal void setInventoryFilter(FILTER_TYPE newFilter)
    {
        if (m_game.m_lastInventoryButton != newFilter)
        {
            if (newFilter == FILTER_TYPE.WEAPONS)
            {
                m_btnWeapons.GetComponent<UIToggle>().value = true;
                m_btnArmour.GetComponent<UIToggle>().value = false;
                m_btnOther.GetComponent<UIToggle>().value = false;
            }
            else if (newFilter == FILTER_TYPE.ARMOUR)
            {
                m_btnWeapons.GetComponent<UIToggle>().value = false;
                m_btnArmour.GetComponent<UIToggle>().value = true;
                m_btnOther.GetComponent<UIToggle>().value = false;
            }
            else if (newFilter == FILTER_TYPE.OTHER)
            {
                m_btnWeapons.GetComponent<UIToggle>().value = false;
                m_btnArmour.GetComponent<UIToggle>().value = false;
                m_btnOther.GetComponent<UIToggle>().value = true;
            }
            // The filter is stored on the game object so Awake restores it next time the screen
            // opens. The scrollbar returns to the top before the grid is rebuilt.
            m_game.m_lastInventoryButton = newFilter;
            m_scrollBar.value = 0;
            m_inventoryItemContainer.InventFilter = newFilter;
            layout();
        }
        else
        {
            // Pressing the filter that is already active only forces its toggle back on; nothing
            // is rebuilt.
            if (newFilter == FILTER_TYPE.WEAPONS)
            {
                m_btnWeapons.GetComponent<UIToggle>().value = true;
            }
            else if (newFilter == FILTER_TYPE.ARMOUR)
            {
                m_btnArmour.GetComponent<UIToggle>().value = true;
            }
            else if (newFilter == FILTER_TYPE.OTHER)
            {
                m_btnOther.GetComponent<UIToggle>().value = true;
            }
        }
    }

    /// <summary>
    /// Destroys the grid icons, every slot icon and any icon mid-drag. It then disables and
    /// re-enables the main button panel, which dragged icons are moved under, to refresh it.
    /// </summary>
    internal void destroyIcons()
    {
        m_inventoryItemContainer.DestroyIcons();
        for (int i = 0; i < m_EquipmentIcons.Count; i++)
        {
            m_EquipmentIcons[i].Destroy();
        }
        m_EquipmentIcons.Clear();
        if (m_draggedIcon != null)
        {
            m_draggedIcon.Destroy();
            m_draggedIcon = null;
        }

        UIPanel panel = m_pnlMainButton.GetComponent<UIPanel>();
        panel.enabled = false;
        panel.enabled = true;
    }

    /// <summary>
    /// Full rebuild in a fixed order: the atlas is refilled first so every texture the new icons
    /// name is queued before they are created, then the grid, the scroll offset reset and the slot
    /// icons.
    /// </summary>
    internal void layout()
    {
        FillAtlasManager();
        layoutInventory();
        scrollbarUpdated();
        layoutEquipment();
        
    }

    /// <summary>
    /// Passes the player's item list to the grid container, or an empty CInventory's list when
    /// there is no game, then forces the scrollbar to update for the new list.
    /// </summary>
    private void layoutInventory()
    {

        CInventory inventory = null;
        if (m_game != null)
        {
            inventory = m_game.m_playersInvent;
        }
        else if (inventory == null)
        {
            inventory = new CInventory();
        }

        m_inventoryItemContainer.RefreshInventory(inventory.m_InventoryItems);
        m_scrollBar.ForceUpdate();
    }

    /// <summary>
    /// Destroys the previous slot icons and creates one per slot of the current page. A filled slot
    /// gets an EQUIPMENT icon with the item image for the player's gender, its count and its server
    /// id. An empty slot gets the placeholder sprite, count and id of -1 and type NONE, so drag
    /// code that checks for EQUIPMENT or for an id above -1 ignores it.
    /// </summary>
    internal void layoutEquipment()
    {
        for (int i = 0; i < m_EquipmentIcons.Count; i++)
        {
            m_EquipmentIcons[i].Destroy();
        }
        m_EquipmentIcons.Clear();
        for (int i = GetStartOfSection(m_currentEquipmentPage); i < GetEndOfSection(m_currentEquipmentPage); i++)
        {
            CItem theItem = m_game.m_playersInvent.m_EquipedItems[i];
            CIcon aIcon = null;
            if (theItem != null)
            {
                aIcon = new CIcon(this, theItem.m_itemTemplate.getIconImage(m_game.m_thePlayer.CharacterData.GetAppearance().GetGender()), m_equipmentAnchor, string.Empty, i, theItem.m_number, theItem.m_ServerInventoryID, ICON_TYPE.EQUIPMENT, BOX_SIZE, m_game.m_NumberFont, false);
                // setPosition receives the local slot coordinates unchanged, because
                // screenToEquipmentCoords returns its input as is; setLocalPosition then places
                // the icon relative to EquipmentAnchor at z -2.
                aIcon.setPosition(screenToEquipmentCoords(new Vector3(SLOTS_X[i], SLOTS_Y[i], -2)));
                aIcon.setLocalPosition(new Vector3(SLOTS_X[i], SLOTS_Y[i], -2));
                aIcon.setDepth(EQUIPMENT_DEPTH);
            }
            else
            {                
                aIcon = new CIcon(this, string.Empty, m_equipmentAnchor, getEmptyEquipmentIconName(i), i, -1, -1, ICON_TYPE.NONE, BOX_SIZE, m_game.m_NumberFont, false);
                aIcon.setPosition(screenToEquipmentCoords(new Vector3(SLOTS_X[i], SLOTS_Y[i], -2)));
                aIcon.setLocalPosition(new Vector3(SLOTS_X[i], SLOTS_Y[i], -2));
                aIcon.setDepth(EQUIPMENT_DEPTH);
            }
            m_EquipmentIcons.Add(aIcon);
        }
    }




    /// <summary>
    /// Returns a new vector with the same x, y and z as the input.
    /// </summary>
    internal Vector3 screenToEquipmentCoords(Vector3 inCoords)
    {
        float x = inCoords.x;
        float y = inCoords.y;
        float z = inCoords.z;
        return new Vector3(x, y, z);
    }
    /// <summary>
    /// Starts a drag. A grid icon is detached from the grid container and placed under
    /// pnlMainButton. An equipment icon is selected onto that panel, moved to its slot's screen
    /// position, and the pointer is recorded for delta dragging. Both are raised to DRAG_DEPTH.
    /// Placeholder icons (type NONE) and unknown objects start nothing.
    /// </summary>
    public void IconPressed(GameObject gameObject)
    {
        CIcon theIcon = getIcon(gameObject);
        if (theIcon != null)
        {
            if (m_inventoryItemContainer.IconList.Contains(theIcon))
            {
                m_draggedIcon = theIcon;
                m_inventoryItemContainer.DetatchIcon(theIcon, m_pnlMainButton.GetComponent<UIPanel>(), m_pnlMainButton);
                m_draggedIcon.setDepth(DRAG_DEPTH);
            }

            if (theIcon.m_iconType == ICON_TYPE.EQUIPMENT)
            {
                m_draggedIcon = theIcon;

                Vector3 position = getScreenCoordsFromEquipmentCoords(theIcon.getLocalPosition());
                m_draggedIcon.select(m_pnlMainButton);
                m_draggedIcon.setPosition(position);
                m_lastMousePos = CGame.getPointerPos();
                m_draggedIcon.setDepth(DRAG_DEPTH);
            }
        }

    }


    /// <summary>
    /// Converts anchor-local slot coordinates to screen pixels with the origin at the top-left,
    /// treating the anchor's local position as an offset from screen centre. Example at scaling 1
    /// on 960x640 with the anchor at (-300, 200): slot (100, -190) maps to x = 100 - 300 + 480 =
    /// 280 and y = 320 - 200 + 190 = 310. Screen.width / 2 and Screen.height / 2 are integer
    /// divisions.
    /// </summary>
    internal Vector3 getScreenCoordsFromEquipmentCoords(Vector3 localPosition)
    {
        Vector3 position = new Vector3();
        position.x = localPosition.x * CController.m_uiScaling + m_equipmentAnchor.transform.localPosition.x + Screen.width / 2;
        position.y = +Screen.height / 2 - m_equipmentAnchor.transform.localPosition.y - localPosition.y * CController.m_uiScaling;
        position.z = localPosition.z;
        return position;
    }

    
    /// <summary>
    /// Placeholder sprite name for an empty slot; any slot value not listed returns an empty
    /// string.
    /// </summary>
    internal string getEmptyEquipmentIconName(int slot)
    {
        
        switch ((CInventory.EQUIP_SLOT)slot)
        {
            case CInventory.EQUIP_SLOT.SLOT_HEAD:
                return "inv_leftoverlay_01";
            case CInventory.EQUIP_SLOT.SLOT_TORSO:
                return "inv_leftoverlay_02";
            case CInventory.EQUIP_SLOT.SLOT_LEGS:
                return "inv_rightoverlay_04";
            case CInventory.EQUIP_SLOT.SLOT_HANDS:
                return "inv_rightoverlay_02";
            case CInventory.EQUIP_SLOT.SLOT_OFFHAND:
                return "inv_leftoverlay_03";
            case CInventory.EQUIP_SLOT.SLOT_FEET:
                return "inv_leftoverlay_04";
            case CInventory.EQUIP_SLOT.SLOT_MISC:
                return "inv_rightoverlay_01";
            case CInventory.EQUIP_SLOT.SLOT_WEAPON:
                return "inv_rightoverlay_03";
            case CInventory.EQUIP_SLOT.SLOT_FASH_HEAD:
                return "inv_fash_head";
            case CInventory.EQUIP_SLOT.SLOT_FASH_TORSO:
                return "inv_fash_body";
            case CInventory.EQUIP_SLOT.SLOT_FASH_HANDS:
                return "inv_fash_hands";
            case CInventory.EQUIP_SLOT.SLOT_FASH_LEGS:
                return "inv_fash_legs";
            case CInventory.EQUIP_SLOT.SLOT_FASH_FEET:
                return "inv_fash_feet";
            case CInventory.EQUIP_SLOT.SLOT_RING_R1:
                return "inv_right_ring_1";
            case CInventory.EQUIP_SLOT.SLOT_RING_R2:
                return "inv_right_ring_2";
            case CInventory.EQUIP_SLOT.SLOT_RING_L1:
                return "inv_left_ring_1";
            case CInventory.EQUIP_SLOT.SLOT_RING_L2:
                return "inv_left_ring_2";
            case CInventory.EQUIP_SLOT.SLOT_BANGLE_L:
                return "inv_left_bracelet";
            case CInventory.EQUIP_SLOT.SLOT_BANGLE_R:
                return "inv_right_bracelet";
            case CInventory.EQUIP_SLOT.SLOT_NECK:
                return "inv_neck_slot";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Only logs; clicks and drops are both resolved in IconUp.
    /// </summary>
    public void IconClicked(GameObject gameObject)
    {        
        CIcon theIcon = getIcon(gameObject);
        CUtilities.logDebug("Clicked");
    }

    /// <summary>
    /// Ends a drag and works out what it meant from where the pointer was released.
    /// </summary>
    public void IconUp(GameObject gameObject)
    {
        CIcon theIcon = getIcon(gameObject);

        if (theIcon == null)
        {
            return;
        }
        CUtilities.logDebug("icon up");

        // Pointer y is flipped to count from the top, the same convention as INVENTORY_DRAW_START*
        // and getScreenCoordsFromEquipmentCoords. Below the top band, x right of the grid edge is
        // the inventory side and x left of it is the equipment side. Anything in the top band, or
        // exactly on the edge, is neither.
        Vector3 pointerPos = new Vector3(CGame.getPointerPos().x, Screen.height - CGame.getPointerPos().y, -5f);

        // Grid icon case: only real items (server id above -1) that are still marked selected.
        if (theIcon.m_iconType == ICON_TYPE.INVENTORY && theIcon.m_server_id > -1 && theIcon.m_selected)
        {
            theIcon.setDepth(INVENT_DEPTH);

            //position checks
            CUtilities.logDebug("is selected and valid " + pointerPos + " , " + INVENTORY_DRAW_STARTX + "," + INVENTORY_DRAW_STARTY);


            if (pointerPos.x > INVENTORY_DRAW_STARTX - SCALED_BOX_SEPARATION / 2f && pointerPos.y > INVENTORY_DRAW_STARTY - SCALED_BOX_SEPARATION / 2f)
            {
                theIcon.deSelect(m_pnlInventory);
                // The target cell is found from where the icon now sits, not from the pointer,
                // with the scrollbar value as the vertical offset.
                pointerPos = theIcon.GetPosition();

                float verticalOffset = m_scrollBar.value;
                int newIndex = m_inventoryItemContainer.GetIndexAtScreenPosition(pointerPos, verticalOffset);
                // The same index, or no valid index, puts the icon back. Only the same index
                // counts as a click and opens the popup with Equip available.
                if (newIndex == theIcon.m_index || newIndex < 0)
                {
                    //if icon hasnt moved we've clicked on it
                    CUtilities.logDebug("hasn't moved");
                    m_inventoryItemContainer.ReplaceIconAtIndex(theIcon, theIcon.m_index);
                    if (newIndex == theIcon.m_index)
                    {
                        CInventory inventory = m_game.m_playersInvent;
                        CItem item = inventory.getItemFromServerID(theIcon.m_server_id);
                        if (item != null)
                        {
                            setupPopup(item, true);
                        }
                    }
                    m_draggedIcon = null;
                }
                else
                {                    
                    // Dropped on another cell: the dragged icon is destroyed, and when that cell
                    // holds an item the two server ids are swapped. layout() then rebuilds the
                    // grid in both cases.
                    CIcon oldIcon = m_inventoryItemContainer.GetIconAtIndex(newIndex);

                    int old_id = m_draggedIcon.m_server_id;
                    m_draggedIcon.Destroy();
                    m_draggedIcon = null;
                    if (oldIcon != null)
                    {
                        //old icons position is his index
                        m_game.m_playersInvent.swapSlotsWithServerIDs(m_game.m_controller, old_id, oldIcon.m_server_id);
                    }
                    layout();
                }
            }
            else if (pointerPos.x < INVENTORY_DRAW_STARTX - SCALED_BOX_SEPARATION / 2f && pointerPos.y > INVENTORY_DRAW_STARTY - SCALED_BOX_SEPARATION / 2f)
            {
                CInventory inventory = m_game.m_playersInvent;
                CItem candidateItem = inventory.getItemFromServerID(theIcon.m_server_id);
                if (candidateItem == null)
                {
                    return;
                }
                //position of equipped object
                int newSlot = GetSlotSuitableForItem(candidateItem, (int)pointerPos.x, (int)pointerPos.y, m_currentEquipmentPage);
                if (newSlot < 0)
                {
                    newSlot = inventory.GetFirstFreeSlotForSlotType(candidateItem.m_itemTemplate.m_EquipSlot);
                }
                if (newSlot < 0)
                {
                    newSlot = (int)candidateItem.m_itemTemplate.m_EquipSlot;
                }
                // Unequipable items go back to their grid cell.
                if (candidateItem.m_itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
                {
                    ReplaceInventoryIcon(theIcon.m_index, theIcon);
                }
                else
                {
                    // An item that binds on equip and is not yet bound needs confirmation, so
                    // ShowBindPopup asks first. In this case the icon is an inventory icon, so the
                    // else path returns it to its cell. Any other item has its dragged icon
                    // discarded and equipItem sends the request.
                    if (!candidateItem.m_itemTemplate.m_bindOnEquip || candidateItem.m_bound)
                    {
                        m_draggedIcon.m_selected = false;
                        m_draggedIcon.Destroy();
                        m_draggedIcon = null;
                        equipItem(candidateItem.m_ServerInventoryID, newSlot);
                    }
                    else
                    {
                        ShowBindPopup(candidateItem.m_ServerInventoryID, newSlot);                      
                        if (theIcon.m_iconType != ICON_TYPE.INVENTORY)
                        {
                            ResetEquipmentIconToSlot(newSlot, theIcon);
                            m_draggedIcon.m_selected = false;
                            m_draggedIcon.Destroy();
                            m_draggedIcon = null;
                        }
                        else
                        {
                            theIcon.deSelect(m_pnlInventory);
                            m_inventoryItemContainer.ReplaceIconAtIndex(theIcon, theIcon.m_index);
                        }
                    }
                }
            }
            else
            {
                CUtilities.logDebug("illegal pos");
                ReplaceInventoryIcon(theIcon.m_index, theIcon);
                m_draggedIcon = null;
            }
        }
        else if (theIcon.m_iconType == ICON_TYPE.EQUIPMENT && theIcon.m_selected)
        {
            // Equipment icon case: the equipped item is looked up by server id, and if it is gone
            // the whole layout is rebuilt instead.
            theIcon.setDepth(EQUIPMENT_DEPTH);
            CInventory playersInventory = m_game.m_playersInvent;

            CItem candidateItem = playersInventory.getItemFromServerID(theIcon.m_server_id);
            if (candidateItem == null)
            {
                layout();
                return;
            }
            // Released over the grid: unequip the item from the slot it currently occupies.
            if (pointerPos.x > INVENTORY_DRAW_STARTX - SCALED_BOX_SEPARATION / 2f && pointerPos.y > INVENTORY_DRAW_STARTY - SCALED_BOX_SEPARATION / 2f)
            {
                unequipItem(candidateItem.m_ServerInventoryID, playersInventory.GetEquipmentSlotForID(candidateItem.m_ServerInventoryID));
            }
            else if (pointerPos.x < INVENTORY_DRAW_STARTX - SCALED_BOX_SEPARATION / 2f && pointerPos.y > INVENTORY_DRAW_STARTY - SCALED_BOX_SEPARATION / 2f)
            {//position in main part of equipped screen

                int newSlot = GetSlotSuitableForItem(candidateItem, (int)pointerPos.x, (int)pointerPos.y, m_currentEquipmentPage);
                if (newSlot < 0)
                {
                    newSlot = playersInventory.GetFirstFreeSlotForSlotType(candidateItem.m_itemTemplate.m_EquipSlot);
                }
                if (newSlot < 0)
                {
                    newSlot = (int)candidateItem.m_itemTemplate.m_EquipSlot;
                }
                // A different slot moves the item, or asks to bind first. Releasing on the same
                // slot counts as a click: it shows the popup with Unequip and snaps the icon back.
                if (newSlot != playersInventory.GetEquipmentSlotForID(candidateItem.m_ServerInventoryID))
                {

                    if (!candidateItem.m_itemTemplate.m_bindOnEquip || candidateItem.m_bound)
                    {
                        equipItem(candidateItem.m_ServerInventoryID, newSlot);
                    }
                    else
                    {
                        ShowBindPopup(candidateItem.m_ServerInventoryID, newSlot);                     
                        // The icon here is an equipment icon, so the first path runs: the icon
                        // goes to newSlot's position and the dragged copy is destroyed.
                        if (theIcon.m_iconType != ICON_TYPE.INVENTORY)
                        {
                            ResetEquipmentIconToSlot(newSlot, theIcon);
                            m_draggedIcon.m_selected = false;
                            m_draggedIcon.Destroy();
                            m_draggedIcon = null;
                        }
                        else
                        {
                            theIcon.deSelect(m_pnlInventory);
                            m_inventoryItemContainer.ReplaceIconAtIndex(theIcon, theIcon.m_index);
                        }
                    }
                }
                else
                {
                    setupPopup(candidateItem, false);
                    ResetEquipmentIconToSlot(newSlot, theIcon);

                }
            }
            else
            {
                // Released in the top band or on the edge: the icon snaps back to the slot that
                // holds the item.
                int oldSlot = playersInventory.GetEquipmentSlotForID(candidateItem.m_ServerInventoryID);
                ResetEquipmentIconToSlot(oldSlot, theIcon);
            }
        }           
    }

    /// <summary>
    /// Queues a bind-type confirm popup that carries the item id and the target slot; no equip
    /// request is sent here.
    /// </summary>
    private void ShowBindPopup(int itemID, int slotID)
    {
        string bindText = m_game.m_controller.m_masterItemsManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_BIND_CONFIRM);
        m_game.m_controller.AddConfirmPopup(bindText, PopupDataContainer.POPUP_TYPE.POPUP_BIND, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, itemID, 0, slotID);
    }

    /// <summary>
    /// Returns the dragged icon to a slot's place under EquipmentAnchor. deSelect acts on
    /// m_draggedIcon rather than on the icon argument, so m_draggedIcon must be non-null when this
    /// runs.
    /// </summary>
    public void ResetEquipmentIconToSlot(int slot, CIcon icon)
    {
        Vector3 desPos = getScreenCoordsFromEquipmentCoords(new Vector3(SLOTS_X[slot], SLOTS_Y[slot], -2));

        // reset parent 
        m_draggedIcon.deSelect(m_equipmentAnchor, m_pnlMainButton);
        icon.setPosition(desPos);
        icon.setLocalPosition(new Vector3(SLOTS_X[slot], SLOTS_Y[slot], -2));
    }

    /// <summary>
    /// Creates one material from Icons/inv_rightboxiconbg on first read and returns the same
    /// material afterwards.
    /// </summary>
    public Material BackgroundMaterial
    {
        get
        {
            Texture2D itemTexture = null;
            if (m_iconBackground == null)
            {
                CUtilities.logDebug("Invent Loading inv_rightboxiconbg");
                itemTexture = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");
                m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));
                m_iconBackground.SetTexture("_MainTex", itemTexture);
            }
            return m_iconBackground;
        }
    }

    /// <summary>
    /// Every sprite uses the single screen atlas; texName is not consulted.
    /// </summary>
    public Texture2DAtlasManager GetAtlasForSprite(string texName)
    {
        return m_iconAtlasManager;
    }

    /// <summary>
    /// Opens a fresh item popup at Inventory Anchor. Any open delete popup and any earlier item
    /// popup are closed first, so only one of them is up at a time.
    /// </summary>
    private void setupPopup(CItem item, bool showEquip)
    {
        CloseDeletePopup();

        if (m_itemPopup != null)
        {
            m_itemPopup.Destroy();
            m_itemPopup = null;
        }

        m_itemPopup = new CItemPopup(m_game, this, GameObject.Find("Inventory Anchor"), item.m_itemTemplate, 0, 0, item.m_ServerInventoryID, BOX_SIZE);
        m_itemPopup.showUse(item.m_itemTemplate.isUsable());
        m_itemPopup.showDrop(true);
        m_itemPopup.showBuy(false);
        m_itemPopup.showPrice(false);
        m_itemPopup.showSell(false);
        if (showEquip)
        {
            // Equip is offered for usable or equippable items, and equipped items (showEquip
            // false) get Unequip instead. Drop is always offered; buy, sell and price never are.
            if (item.m_itemTemplate.isUsable() || item.m_itemTemplate.m_EquipSlot != CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
            {
                m_itemPopup.showEquip(true);
            }
            else
            {
                m_itemPopup.showEquip(false);
            }
            m_itemPopup.showUnequip(false);
        }
        else
        {
            m_itemPopup.showEquip(false);
            m_itemPopup.showUnequip(true);
        }
    }

    private void ReplaceInventoryIcon(int iconIndex, CIcon icon)
    {
        m_inventoryItemContainer.ReplaceIconAtIndex(icon, iconIndex);        
    }
    /// <summary>
    /// Sends the equip request, then removes the item from the local inventory list by server id
    /// through dropItemWithServerID with false as its last argument. A slot of -1 sends nothing,
    /// sets bEquipItemPressed and moves to the SkillTree screen. An unknown server id does nothing.
    /// </summary>
    private void equipItem(Int32 in_item, int slot)
    {
        CItem item = m_game.m_playersInvent.getItemFromServerID(in_item);
        if(item == null){
            return;
        }
        if(slot != -1){
            m_game.m_controller.m_networkManager.equipItem(item, slot);
            m_game.m_playersInvent.dropItemWithServerID(m_game, item.m_ServerInventoryID, false);
        }
        if (slot == -1)
        {
            m_game.bEquipItemPressed = true;
            m_game.setNextScreen(CGame.GameScreen.SkillTree); // Move to the character screen
        }
        
    }

    /// <summary>
    /// Sends the unequip request for the given slot and removes the item from the local inventory
    /// list by server id; an unknown server id does nothing.
    /// </summary>
    private void unequipItem(Int32 in_item, int slot)
    {
        CItem item = m_game.m_playersInvent.getItemFromServerID(in_item);
        if (item != null)
        {
            m_game.m_controller.m_networkManager.unEquipItem(item, slot);
            m_game.m_playersInvent.dropItemWithServerID(m_game, item.m_ServerInventoryID, false);
        }
    }
    /// <summary>
    /// Moves non-grid icons by pointer delta: on each call the icon moves by how far the pointer
    /// went since the previous call, with the y change negated to match the top-down y of icon
    /// positions. Only selected icons with a server id above -1 move.
    /// </summary>
    public void IconDragged(GameObject gameObject)
    {
        CIcon theIcon = getIcon(gameObject);
        if (theIcon != null && theIcon.m_iconType != ICON_TYPE.INVENTORY)
        {
            if (theIcon != null && theIcon.m_server_id > -1 && theIcon.m_selected)
            {
                Vector3 position = theIcon.m_pos + new Vector3(CGame.getPointerPos().x - m_lastMousePos.x, -
                            (CGame.getPointerPos().y - m_lastMousePos.y), 0);
                theIcon.setPosition(position);
                m_lastMousePos = CGame.getPointerPos();
            }
        }
    }

    /// <summary>
    /// Grid icons move by the drag delta in local units instead. This overload ignores g and always
    /// moves m_draggedIcon.
    /// </summary>
    public void IconDragged(GameObject g, Vector2 dragAmount)
    {
        CIcon theIcon = m_draggedIcon;
        
        if (theIcon != null && theIcon.m_iconType == ICON_TYPE.INVENTORY)
        {
            if (theIcon != null)
            {
                Vector3 position = theIcon.getLocalPosition();
                Vector3 difference = new Vector3(dragAmount.x, dragAmount.y, 0);
                Vector3 newposition = position + difference;
                theIcon.setLocalPosition(newposition);
            }
        }
    }

    /// <summary>
    /// Finds the CIcon for a UI object by searching the grid, then the current slot icons, then the
    /// dragged icon; it returns null when none match.
    /// </summary>
    internal CIcon getIcon(GameObject gameObject)
    {
        CIcon returnIcon = null;
        if (returnIcon == null)
        {
            returnIcon = m_inventoryItemContainer.GetIconForGameObject(gameObject);
            if (returnIcon != null)
            {
                return returnIcon;
            }
        }

        for (int i = 0; i < m_EquipmentIcons.Count; i++)
        {
            if (m_EquipmentIcons[i].m_ImageObject == gameObject)
            {
                return m_EquipmentIcons[i];
            }
        }
        if(m_draggedIcon != null && gameObject == m_draggedIcon.m_ImageObject)
        {
            return m_draggedIcon;
        }
        return null;
    }

    

    /// <summary>
    /// Only resets m_Scrolloffset; where drop resolution needs the scroll position, it reads
    /// m_scrollBar.value directly.
    /// </summary>
    internal void scrollbarUpdated()
    {
        m_Scrolloffset = 0;          
    }

    /// <summary>
    /// Switches the equipment side to another page. Both checkboxes are hidden first, and each page
    /// re-shows at most one of them: the helmet checkbox on the equipment page, hide-equipment on
    /// the fashion page. The overlay sprite is changed and the slot icons are rebuilt.
    /// </summary>
    private void SetEquipmentPage(EQUIPMENT_PAGE newPage)
    {
        m_chkHideEquip.gameObject.SetActive(false);
        m_chkShowHelmet.gameObject.SetActive(false);
        switch (newPage)
        {
            case EQUIPMENT_PAGE.EQUIPMENT:
                m_btnEquipment.GetComponent<UIToggle>().value = true;
                m_btnJewelry.GetComponent<UIToggle>().value = false;
                m_btnFashion.GetComponent<UIToggle>().value = false;
                m_EquipmentOverlay.spriteName = "inv_equipment_overlay";
                m_chkShowHelmet.gameObject.SetActive(true);
                break;
            case EQUIPMENT_PAGE.JEWELLERY:
                m_btnEquipment.GetComponent<UIToggle>().value = false;
                m_btnJewelry.GetComponent<UIToggle>().value = true;
                m_btnFashion.GetComponent<UIToggle>().value = false;
                m_EquipmentOverlay.spriteName = "inv_jewellery_overlay";
                break;
            case EQUIPMENT_PAGE.FASHION:
                m_btnEquipment.GetComponent<UIToggle>().value = false;
                m_btnJewelry.GetComponent<UIToggle>().value = false;
                m_btnFashion.GetComponent<UIToggle>().value = true;
                m_EquipmentOverlay.spriteName = "inv_fashion_overlay";
                m_chkHideEquip.gameObject.SetActive(true);
                break;
            default:
                break;
        }
        m_currentEquipmentPage = newPage;
        layoutEquipment();
    }

    /// <summary>
    /// Returns the slot under a release point, in top-down screen pixels, that the item may go
    /// into, or -1. It also returns -1 when the item's own slot type lies outside the current
    /// page's range; for example, a ring dropped while the equipment page shows gets -1 here and
    /// falls back in the caller. Each slot's hit box is one cell pitch square around its screen
    /// position.
    /// </summary>
    private int GetSlotSuitableForItem(CItem theItem, int touchUpX, int touchUpY, EQUIPMENT_PAGE currentPage)
    {
        int candidateSlot = -1;
        if (theItem == null || theItem.m_itemTemplate == null)
        {
            return candidateSlot;
        }
        CItemTemplate itemTemplate = theItem.m_itemTemplate;
        int loopStart = 0;
        int loopEnd = (int)CInventory.EQUIP_SLOT.SLOT_MAX;
        if (itemTemplate.m_EquipSlot < (CInventory.EQUIP_SLOT)GetStartOfSection(currentPage) || itemTemplate.m_EquipSlot >= (CInventory.EQUIP_SLOT)GetEndOfSection(currentPage))
        {
            return candidateSlot;
        }
        CInventory inv = m_game.m_playersInvent;
        if (inv == null)
        {
            return candidateSlot;
        }
        bool foundEmptySlot = false;
        for (int i = loopStart; i < loopEnd; i++)
        {
            Vector3 localPos = new Vector3(SLOTS_X[i], SLOTS_Y[i], 0);
            Vector3 slotPos = getScreenCoordsFromEquipmentCoords(localPos);
            int slotMinX = (int)(slotPos.x - SCALED_BOX_SEPARATION / 2);
            int slotMinY = (int)(slotPos.y - SCALED_BOX_SEPARATION / 2);
            int slotMaxX = (int)(slotMinX + SCALED_BOX_SEPARATION);
            int slotMaxY = (int)(slotMinY + SCALED_BOX_SEPARATION);

            // Boxes touching the top or left screen edge (minimum at 0 or below) are skipped. For
            // the same reason a point at (0, 0) never matches, so the call in equipSelectedItem
            // always gets -1 and falls back to the first free slot.
            if (slotMinX > 0 && slotMinY > 0
                && touchUpX >= slotMinX && touchUpX <= slotMaxX
                && touchUpY >= slotMinY && touchUpY <= slotMaxY)
            {
                bool isEmptySlot = inv.m_EquipedItems[i] == null;
                // The first matching slot the item may use is kept unless a later match is empty,
                // and once an empty slot is kept it is final. Example: slots 7 (filled) and 10
                // (empty) both contain the point and accept the item, so slot 10 is returned.
                if (candidateSlot < 0 || (!foundEmptySlot && isEmptySlot))
                {
                    if (itemTemplate.CanBeEquippedInSlot((CInventory.EQUIP_SLOT)i))
                    {

                        candidateSlot = i;
                        foundEmptySlot = isEmptySlot;
                    }
                }
            }
        }
        return candidateSlot;
    }
    /// <summary>
    /// Destroys the item popup; m_itemPopup must be set when this is called.
    /// </summary>
    public void closePopup()
    {

        m_itemPopup.Destroy();
        m_itemPopup = null;
    }

    /// <summary>
    /// Equip action from the popup: the same slot fallback and bind check as dragging onto the
    /// equipment side, without a pointer position.
    /// </summary>
    public void equipSelectedItem(int serverID)
    {
        CInventory inventory = m_game.m_playersInvent;
        CItem candidateItem = inventory.getItemFromServerID(serverID);
        int newSlot = GetSlotSuitableForItem(candidateItem, 0, 0, m_currentEquipmentPage);
        if (newSlot < 0)
        {
            newSlot = inventory.GetFirstFreeSlotForSlotType(candidateItem.m_itemTemplate.m_EquipSlot);
        }
        if (newSlot < 0)
        {
            newSlot = (int)candidateItem.m_itemTemplate.m_EquipSlot;
        }
        if (!candidateItem.m_itemTemplate.m_bindOnEquip || candidateItem.m_bound)
        {
            equipItem(candidateItem.m_ServerInventoryID, newSlot);
        }
        else
        {
            ShowBindPopup(candidateItem.m_ServerInventoryID, newSlot);
        }
    }

    /// <summary>
    /// Unequips from whichever slot currently holds that server id.
    /// </summary>
    public void unEquipSelectedItem(int serverID)
    {
        CInventory inventory = m_game.m_playersInvent;
        int oldSlot = inventory.GetEquipmentSlotForID(serverID);
        unequipItem(serverID, oldSlot);
    }

    /// <summary>
    /// Does nothing on this screen.
    /// </summary>
    public void sellSelectedItem(int serverID)
    {
    }

    /// <summary>
    /// Does nothing on this screen.
    /// </summary>
    public void buySelectedItem(int serverID)
    {
    }

    /// <summary>
    /// Uses the item on the player's current target through the player's UseItem; nothing happens
    /// without a game, a player or a matching item.
    /// </summary>
    public void useSelectedItem(int serverID)
    {
        if ( m_game != null)
        {
            CCharacter targetCharacter = null;
            CPlayableCharacter player = m_game.GetPlayer();
            CItem useItem;
            useItem = m_game.m_playersInvent.getItemFromServerID(serverID);
            if (player != null && useItem != null)
            {
                targetCharacter = m_game.m_thePlayer.GetCharacterTarget();
                m_game.m_thePlayer.UseItem(targetCharacter, useItem);
            }
               
        }
    }

    /// <summary>
    /// Opens a delete confirmation for the item, one at a time: a request while m_deletepopup is
    /// set is ignored. The popup is parented to Inventory Anchor at z -50 and scale 1, with panel
    /// depth 5, and moved to layer 10.
    /// </summary>
    public void dropSelectedItem(int serverID)
    {
        CInventory inventory = m_game.m_playersInvent;
        CItem candidateItem = inventory.getItemFromServerID(serverID);
        if (m_deletepopup == null && candidateItem != null)
        {
            GameObject obj = (GameObject)GameObject.Instantiate(m_deletePopupTemp);
            m_deletepopup = obj.GetComponent<ItemDeletePopup>();
            m_deletepopup.SetUpData(candidateItem.m_itemTemplate, serverID, m_game, this);
            GameObject anchor = GameObject.Find("Inventory Anchor");
            m_deletepopup.transform.parent = anchor.transform;
            m_deletepopup.transform.localPosition = new Vector3(0, 0, -50);
            m_deletepopup.transform.localScale = new Vector3(1, 1, 1);
            m_deletepopup.GetComponent<UIPanel>().depth = 5;
            CUtilities.SetLayerRecursively(m_deletepopup.gameObject, 10);
        }
    }

    /// <summary>
    /// Called before a new item popup opens, so a delete popup is never left open behind it.
    /// </summary>
    private void CloseDeletePopup()
    {
        if (m_deletepopup != null)
        {
            m_deletepopup.Destroy();
            m_deletepopup = null;
        }
    }

    /// <summary>
    /// Resets the accumulated drag on both press and release; the press state is only logged.
    /// </summary>
    private void equipmentPressed(GameObject go, bool state)
    {
        m_dragAmount = new Vector2(0f, 0f);
        if (!state)
        {
            CUtilities.logDebug("equipmentPressed state == false");
        }
        else
        {
            CUtilities.logDebug("equipmentPressed state == true");
        }

    }
    /// <summary>
    /// Turns drags on the overlay into preview rotation and, when fully zoomed in, a vertical pan;
    /// it does nothing without a preview model.
    /// </summary>
    private void equipmentDragged(GameObject go, Vector2 drag)
    {
        if (m_pcModel == null)
        {
            return;
        }
        float xAmount = -drag.x / m_characterDraggableSpace.x;
        float yAmount = drag.y / m_characterDraggableSpace.y;
        // A horizontal drag across the full overlay width turns the model 180 degrees: drag
        // divided by width, times 180, converted to radians for RotateAroundLocal. Example: a 100
        // px drag on a 400 px overlay gives -0.25 * 180 = -45 degrees.
        float ActualRotation = xAmount * 180 * Mathf.Deg2Rad;
        m_pcModel.m_currentModel.m_rootObject.transform.RotateAroundLocal(new Vector3(0, 1, 0), ActualRotation);
        // Vertical drag pans only once fully zoomed in, with both target and current y at
        // ZOOM_IN_Y. Each full overlay height adds 1.2 to the offset, clamped to
        // MIN_OFFSET_Y..MAX_OFFSET_Y. The position is written here directly because UpdatePage
        // moves nothing once the zoom has settled.
        if (m_target_zoom_y == ZOOM_IN_Y && m_current_zoom_y == m_target_zoom_y)
        {
            m_offsetY += yAmount * 1.2f;
            if (m_offsetY > MAX_OFFSET_Y)
            {
                m_offsetY = MAX_OFFSET_Y;
            }else if (m_offsetY < MIN_OFFSET_Y)
            {
                m_offsetY = MIN_OFFSET_Y;
            }

            Vector3 newModelPos = m_pcModel.m_currentModel.m_rootObject.transform.localPosition;
            newModelPos.z = m_current_zoom_z;
            newModelPos.y = m_current_zoom_y + m_offsetY;
            m_pcModel.m_currentModel.m_rootObject.transform.localPosition = newModelPos;
        }
    }



    /// <summary>
    /// Part of the button-handler contract; returns this screen's own GameObject.
    /// </summary>
    public GameObject ButtonContainingObject
    {
        get { return this.gameObject; }
    }

    /// <summary>
    /// Checkbox presses are not applied locally. When a player exists, both checkboxes are reset to
    /// the stored appearance, and the server is sent the stored values with the pressed one
    /// inverted. Example: with helmet and fashion both shown, pressing Show Helmet sends (false,
    /// true). UpdatePage moves the checkboxes once the appearance actually changes.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        CUtilities.logDebug("Inventory ButtonPressed : " + button.name);
        if (button == m_chkHideEquip.gameObject)
        {
            CUtilities.logDebug("in m_chkHideEquip ");
            CPlayableCharacter player = m_game.GetPlayer();

            if (player != null)
            {
                m_chkShowHelmet.value = player.CharacterData.GetAppearance().GetShowHeadGear();
                m_chkHideEquip.value = player.CharacterData.GetAppearance().GetShowFashion();
            }
            m_game.m_controller.m_networkManager.SendUpdateCharacterOptions(m_chkShowHelmet.value, !m_chkHideEquip.value);
        }
        else if (button == m_chkShowHelmet.gameObject)
        {
            CUtilities.logDebug("in m_chkShowHelmet ");
            CPlayableCharacter player = m_game.GetPlayer();

            if (player != null)
            {
                m_chkShowHelmet.value = player.CharacterData.GetAppearance().GetShowHeadGear();
                m_chkHideEquip.value = player.CharacterData.GetAppearance().GetShowFashion();
            }
            m_game.m_controller.m_networkManager.SendUpdateCharacterOptions(!m_chkShowHelmet.value, m_chkHideEquip.value);
        }
    }

    /// <summary>
    /// Clears the reference only when the closing popup is the one this screen holds, which lets
    /// dropSelectedItem open a new one.
    /// </summary>
    public void DeletePopupClosed(ItemDeletePopup closedPopup)
    {
        if (m_deletepopup == closedPopup)
        {
            m_deletepopup = null;
        }
    }

    /// <summary>
    /// Releases the preview model if one was built; nothing else is torn down here.
    /// </summary>
    internal void DestroyObjects()
    {
        if (m_pcModel != null)
        {
            m_pcModel.DestroyModel();
        }
    }

    /// <summary>
    /// Does nothing on this screen.
    /// </summary>
    public void backToPremiumPopup(int serverID){
    }


}
