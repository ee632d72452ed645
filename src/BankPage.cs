/*
 * Runs a bank screen where the player moves items between their bag and a bank by dragging icons
 * between two InventoryContainer panels. Awake finds the UI, sends an opening bank message, sets
 * up both containers, sizes the layout and fills the bag panel through the armour filter. While a
 * drag is under way, m_draggingIcon holds the icon. IconPressed detaches it, IconDragged moves it,
 * and IconUp picks the target panel. A drop on the other panel runs AttemptTransaction (which goes
 * through the number box for stacks), and a drop on the same panel reorders. layout() rebuilds the
 * icon atlas and both panels after each change.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Acts as the icon processor, button handler, number-box owner and item-popup handler for its own
/// UI, so every container, button and popup callback comes back into this one object.
/// </summary>
class BankPage : MonoBehaviour, iItemPopupHandler, INumBoxOwner, IButtonHandler, IIconProcessor
{
    Camera m_bankCamera;
    /// <summary>
    /// Created empty with the page, so refreshes and slot counts work before any bank items are
    /// present. It can be replaced through BankInventory.
    /// </summary>
    CInventory m_bankInventory = new CInventory();
    /// <summary>
    /// Assigned in RefreshInventory: the game's live player inventory when m_game exists, otherwise
    /// a single empty inventory created on first use.
    /// </summary>
    CInventory m_bagInventory;
    GameObject m_pnlInventory;
    GameObject m_pnlBankItems;
    GameObject m_pnlMain;
    GameObject m_pnlSelection;
    GameObject m_btnBuySlots;
    GameObject m_btnArmor;
    GameObject m_btnWeapon;
    GameObject m_btnOther;
    GameObject m_btnBack;
    GameObject m_chkArmour;
    GameObject m_chkWeapon;
    GameObject m_chkOther;
    GameObject m_objLabelContainer;
    GameObject m_lblSlots;
    GameObject m_imgTitle;
    GameObject m_objScrollBank;
    GameObject m_objScrollInventory;
    UISprite m_imgBankScrollBack;
    UISprite m_imgInventoryScrollBack;
    UIScrollBar m_scrollInventory;
    UIScrollBar m_scrollBank;
    UI_NumBox m_numbox;
    CItemPopup m_itemPopup;
    CGame m_game;
    /// <summary>
    /// A single atlas holds every icon texture for both panels. FillAtlasManager fills it, and
    /// GetAtlasForSprite hands it to the containers.
    /// </summary>
    Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();
    public int m_scrollbarHeight;
    
    /// <summary>
    /// Icon size and gap in unscaled units. Resize multiplies them by CController.m_uiScaling, so
    /// at scaling 1.5 the spacing is (48 + 12) * 1.5 = 90.
    /// </summary>
    float BOX_SIZE = (48);
    float BOX_SEPARATION = (12);
    float SCALED_BOX_SEPARATION = 1;
   
    /// <summary>
    /// Defaults only. Resize recomputes the inventory start position from the screen size.
    /// </summary>
    float INVENTORY_DRAW_STARTX = 490;
    float INVENTORY_DRAW_STARTY = 190;

    float BANK_DRAW_STARTX = 490;
    float BANK_DRAW_STARTY = 190;
    /// <summary>
    /// Number of bag-panel columns. Resize uses it to size the inventory clip width.
    /// </summary>
    int m_numColumns = 3;
   
    int m_numBankColumns = 4;

    List<CIcon> m_inventoryIcons = new List<CIcon>();
    
    List<CIcon> m_inventoryInactiveIcons = new List<CIcon>();
    InventoryContainer m_bankItemContainer = new InventoryContainer();
    InventoryContainer m_inventoryItemContainer = new InventoryContainer();
    
    FILTER_TYPE m_currentInventFilter;
    /// <summary>
    /// The icon currently held between IconPressed and IconUp. It is cleared at the end of IconUp,
    /// and earlier when a swap or layout() destroys it, so code after those calls must not read it.
    /// </summary>
    CIcon m_draggingIcon = null;
    /// <summary>
    /// The panel the held icon belonged to when it was pressed.
    /// </summary>
    UIPanel m_dragIconOldPanel = null;
    GENDER m_currentGender = GENDER.GENDER_MALE;
    Material m_iconBackground;
    internal CInventory BankInventory
    {
        get { return m_bankInventory; }
        set { m_bankInventory = value; }
    }

    /// <summary>
    /// Makes the first Update run its one-time camera and screen-loaded work exactly once.
    /// </summary>
    bool m_bFirstUpdate = true;


    void Awake()
    {
        // If no "GameController" object exists, Find returns null and GetComponent throws. The
        // exception is logged and the page carries on with m_game null, using male gender and no
        // number font below.
        try
        {
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_UI_Bank = this;
        }
        catch (System.Exception e)
        {
            CUtilities.logDebug(e.Message + e.StackTrace);
        }
        if (m_game != null)
        {
            // The atlas is filled before the containers are set up, so it already exists when they
            // ask this page for sprites.
            FillAtlasManager();
        }

        // Objects are looked up by name anywhere under this page, so these names must match the
        // prefab hierarchy. The scroll bars and panels are used without null checks. Only the two
        // scroll backdrops are optional.
        m_bankCamera            = CUtilities.RecursiveFind(gameObject, "BankPageCamera").GetComponent<Camera>();
        m_pnlInventory          = CUtilities.RecursiveFind(gameObject, "pnlInventoryItems");
        m_pnlMain               = CUtilities.RecursiveFind(gameObject, "pnlMain");
        m_pnlBankItems          = CUtilities.RecursiveFind(gameObject, "pnlBankItems");
        m_pnlSelection          = CUtilities.RecursiveFind(gameObject, "pnlSelection");
        m_btnBuySlots           = CUtilities.RecursiveFind(gameObject, "btnBuySlots");
        m_btnBack               = CUtilities.RecursiveFind(gameObject, "btnBack");
        m_chkArmour             = CUtilities.RecursiveFind(gameObject, "chkArmour");
        m_chkWeapon             = CUtilities.RecursiveFind(gameObject, "chkWeapon");
        m_chkOther              = CUtilities.RecursiveFind(gameObject, "chkOther");
        m_objLabelContainer     = CUtilities.RecursiveFind(gameObject, "objLabelContainer");
        m_lblSlots              = CUtilities.RecursiveFind(gameObject, "lblSlots");
        m_imgTitle              = CUtilities.RecursiveFind(gameObject, "imgTitle");
        m_objScrollBank         = CUtilities.RecursiveFind(gameObject, "objScrollBank");
        m_objScrollInventory    = CUtilities.RecursiveFind(gameObject, "objScrollInventory");

        GameObject scrollinventory  =  CUtilities.RecursiveFind(gameObject, "scrollInventory");
        m_scrollInventory           = scrollinventory.GetComponent<UIScrollBar>();

        GameObject scrollbank       = CUtilities.RecursiveFind(gameObject, "scrollBank");
        m_scrollBank                = scrollbank.GetComponent<UIScrollBar>();

        GameObject imgBack          = CUtilities.RecursiveFind(gameObject, "imgBankScrollBack");
        if (imgBack != null) m_imgBankScrollBack = imgBack.GetComponent<UISprite>();
        imgBack = CUtilities.RecursiveFind(gameObject, "imgInventoryScrollBack");
        if (imgBack != null) m_imgInventoryScrollBack = imgBack.GetComponent<UISprite>();

        if (m_game != null)
        {
            // Unlike the transfer calls further down, which pass true as the first flag, this call
            // passes false for both flags and zero for the ids and count.
            m_game.m_controller.m_networkManager.sendBankMessage(false, false, 0, 0, 0);
            m_bankItemContainer.SetUp(m_pnlBankItems, m_pnlBankItems.GetComponent<UIPanel>(), this, m_game.GetPlayer().GetGender(), m_game.m_NumberFont);
            m_inventoryItemContainer.SetUp(m_pnlInventory, m_pnlInventory.GetComponent<UIPanel>(), this, m_game.GetPlayer().GetGender(), m_game.m_NumberFont);
        }
        else
        {
            m_bankItemContainer.SetUp(m_pnlBankItems, m_pnlBankItems.GetComponent<UIPanel>(), this, GENDER.GENDER_MALE, null);
            m_inventoryItemContainer.SetUp(m_pnlInventory, m_pnlInventory.GetComponent<UIPanel>(), this, GENDER.GENDER_MALE, null);
        }
        // Resize runs before the first refresh, so the clip ranges and scroll-bar heights are set
        // before any icons are placed.
        Resize();

        CUtilities.logDebug("Still Compiling test 1");
        // Sets the armour toggle and, through RefreshInventory, fills the bag panel for the first
        // time. The bank panel is filled only through layout().
        setInventoryFilter(FILTER_TYPE.ARMOUR);

        CUtilities.SetUpButtonManager(this);

        // The number box is made from a Resources prefab and parented under the main panel.
        // SetUp(this) routes its confirm callback back to NumBox_ConfirmPressed.
        GameObject numboxresource = (GameObject)Resources.Load("Prefabs/pnlNumBox");
        GameObject numboxObject = (GameObject)Object.Instantiate(numboxresource);
        m_numbox = numboxObject.GetComponent<UI_NumBox>();

        if (m_pnlMain != null)
        {
            m_numbox.transform.parent = m_pnlMain.transform;
        }
        m_numbox.transform.localPosition = new Vector3(0, 0, -25); ;
        m_numbox.transform.localScale = new Vector3(1, 1, 1); ;
        m_numbox.name = "pnlNumBox";
        m_numbox.SetUp(this);

        m_pnlBankItems.GetComponent<UIPanel>().Refresh();
        if (m_bankInventory != null)
        {
            // Marks the bank inventory's type with a fixed code.
            m_bankInventory.m_inventoryType = '\u0002';
        }
    }


    void EnableCameras()
    {
        // The camera is switched on from the first Update rather than from Awake, which keeps it
        // in a separate tick.
        m_bankCamera.enabled = true;
    }

    void FillAtlasManager()
    {
        // Gathers icon names for the bag and the bank, adds each one to the atlas load list with
        // an "Icons/" prefix, then builds the atlas with the unlit transparent shader.
        CUtilities.logDebug("FillAtlasManager");
        List<string> weapons = new List<string>();
        List<string> armour = new List<string>();
        List<string> wearable = new List<string>();
        List<string> bankweapons = new List<string>();

        // Bag items are sorted by equip slot: weapon or offhand, the five armour slots, then ring
        // slots and above or unequipable. An item whose slot matches none of these adds no icon,
        // and an item without a template is logged and skipped.
        for (int i = 0; i < m_game.m_playersInvent.m_InventoryItems.Count; i++)
        {      
            CItem anitem = m_game.m_playersInvent.m_InventoryItems[i];

            CItemTemplate itemtemp = anitem.m_itemTemplate;

            if (itemtemp == null)
            {
                CUtilities.logDebug("can't find template " + anitem.m_ServerInventoryID);
                continue;
            }

            if ((itemtemp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_WEAPON || itemtemp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_OFFHAND))
            {
                // Icons are looked up for m_currentGender, which this class sets only in its
                // declaration.
                weapons.Add(anitem.m_itemTemplate.getIconImage(m_currentGender));
            }
            else if (itemtemp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_LEGS ||
                     itemtemp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_TORSO ||
                     itemtemp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HEAD ||
                     itemtemp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_FEET ||
                     itemtemp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HANDS)
            {
                armour.Add(anitem.m_itemTemplate.getIconImage(m_currentGender));
            }
            else if ((int)itemtemp.m_EquipSlot >= (int)CInventory.EQUIP_SLOT.SLOT_RING1 ||
                itemtemp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
            {
                wearable.Add(anitem.m_itemTemplate.getIconImage(m_currentGender));
            }
        }

        // Bank items are all added whatever their slot, skipping only those without a template.
        for (int i = 0; i < m_bankInventory.m_InventoryItems.Count; i++)
        {
            CItem anitem = m_bankInventory.m_InventoryItems[i];

            CItemTemplate itemtemp = anitem.m_itemTemplate;
            if (itemtemp == null)
            {

                CUtilities.logDebug("can't find template " + anitem.m_ServerInventoryID);
                continue;
            }
            bankweapons.Add(anitem.m_itemTemplate.getIconImage(m_currentGender));
        }

        // The final load order is bank, weapons, armour, wearable. One name is added for each
        // item, so two items with the same icon add that name twice.
        List<string> all = new List<string>();
        all.AddRange(bankweapons);
        all.AddRange(weapons);
        all.AddRange(armour);
        all.AddRange(wearable);

        for (int i = 0; i < all.Count; i++)
        {
            m_iconAtlasManager.AddTextureNameToLoadList("Icons/" + all[i]);
        }

        m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");


    }
    void Update()
    {
        if (m_bFirstUpdate)
        {//The repeated enabling and disabling of cameras must Happen in seperate ticks
            EnableCameras();

            if (m_game != null)
            {
                // Runs on the first frame only: it turns the chat switch menu on and tells the
                // game the bank screen has finished loading.
                m_game.m_hud.m_SwitchHud.setChatSwitchMenuToActive(true);
                m_game.screenFinishedLoading(CGame.GameScreen.Bank);
            }

            m_bFirstUpdate = false;
        }
    }

    void Resize()
    {
        // Lays out the bag panel's clip from the screen size. For example, at 1280x720 and scaling
        // 1: spacing 60, start x = 768 + 30 = 798, start y = 158.4 + 30 = 188.4.
        SCALED_BOX_SEPARATION = (BOX_SIZE + BOX_SEPARATION) * CController.m_uiScaling;
        INVENTORY_DRAW_STARTX = (Screen.width * 0.6f) + (SCALED_BOX_SEPARATION / 2.0f);
        INVENTORY_DRAW_STARTY = (Screen.height * 0.22f) + (SCALED_BOX_SEPARATION / 2.0f);

        CController.resizeObject(m_btnBuySlots);
        CController.resizeObject(m_chkArmour);
        CController.resizeObject(m_chkWeapon);
        CController.resizeObject(m_chkOther);
        CController.resizeObject(m_objLabelContainer);
        CController.resizeObject(m_objScrollInventory);
        CController.resizeObject(m_objScrollBank);
        CController.resizeObject(m_btnBack);

        // Continuing the 1280x720 example: width = 2 * 60 + 48 = 168, and height = 720 - 188.4 +
        // 24 = 555.6, so the clip runs to the bottom of the screen plus half a box.
        float newWidth = ((m_numColumns - 1) * SCALED_BOX_SEPARATION) + (BOX_SIZE * CController.m_uiScaling);
        float newHeight = (Screen.height - INVENTORY_DRAW_STARTY) + (BOX_SIZE * CController.m_uiScaling / 2.0f);


        // The offsets centre the clip relative to the screen centre. In the example, x = 798 - 640
        // + 84 - 24 = 218 and y = (360 - 188.4) - 277.8 + 24 = -82.2.
        float newXoffset = INVENTORY_DRAW_STARTX - (int)(Screen.width / 2.0f) + (newWidth / 2.0f) - (BOX_SIZE * CController.m_uiScaling / 2.0f);
        float newYoffset = ((int)(Screen.height / 2.0f) - INVENTORY_DRAW_STARTY) - newHeight / 2.0f + (BOX_SIZE * CController.m_uiScaling / 2.0f);


        m_pnlInventory.GetComponent<UIPanel>().clipRange = new Vector4(newXoffset, newYoffset, newWidth, newHeight);

        m_inventoryItemContainer.Resize(0.585f, 0.215f, 0.376f, 0.77f);
       
        Vector4 cliprange = m_pnlInventory.GetComponent<UIPanel>().clipRange;
        // Both scroll bars get 73% of the screen height in unscaled units. At 720 pixels that is
        // 525.6 at scaling 1, or 262.8 at scaling 2.
        float pixelHeight = Screen.height * 0.73f;
        float unityHeight = pixelHeight / CController.m_uiScaling;
        SetHeightOfInvScrollBar(unityHeight);

        m_bankItemContainer.Resize(0.010f, 0.215f, 0.5f, 0.77f);
        pixelHeight = Screen.height * 0.73f;
        unityHeight = pixelHeight / CController.m_uiScaling;
        SetHeightOfBankScrollBar(unityHeight);


    }

    void SetHeightOfInvScrollBar(float height)
    {
        // The backdrop-to-bar height difference is measured before the backdrop is resized, so the
        // bar keeps the same margin. For example, a backdrop of 500 and a bar of 480 give a
        // difference of 20, so a height of 525.6 makes the backdrop 525 and the bar 505. Without a
        // backdrop the difference is 0 and the bar takes the full height.
        float widgetDiff=0;
        if (m_imgInventoryScrollBack != null)
        {
            // localScale is only a copy used to carry the new value. Its y becomes the backdrop's
            // pixel height, and the transform itself is not changed.
            Vector3 localScale = m_imgInventoryScrollBack.transform.localScale;
            localScale.y = height;
            widgetDiff = m_imgInventoryScrollBack.height - m_scrollInventory.backgroundWidget.height;
            m_imgInventoryScrollBack.height = (int)localScale.y;
        }
        int newheight = m_scrollInventory.backgroundWidget.height;
        newheight = (int)(height - widgetDiff);

        m_scrollInventory.foregroundWidget.height = newheight;
        m_scrollInventory.backgroundWidget.height = newheight;

    }

    void SetHeightOfBankScrollBar(float height)
    {
        // Works the same way as SetHeightOfInvScrollBar, but on the bank's backdrop and scroll
        // bar.
        float widgetDiff = 0;
        if (m_imgBankScrollBack != null)
        {
            Vector3 localScale = m_imgBankScrollBack.transform.localScale;
            localScale.y = height;
            widgetDiff = m_imgBankScrollBack.height - m_scrollBank.backgroundWidget.height;
            m_imgBankScrollBack.height = (int)localScale.y;
        }
        int newheight = m_scrollBank.backgroundWidget.height;
        newheight = (int)(height - widgetDiff);

        m_scrollBank.foregroundWidget.height = newheight;
        m_scrollBank.backgroundWidget.height = newheight;
    }

    /// <summary>
    /// Finds the icon for a touched object: first in the bag container, then in the bank container.
    /// The held icon takes priority whenever the object is its image.
    /// </summary>
    internal CIcon getIcon(GameObject gameObject)
    {
        CIcon icon = null;

        if (icon == null)
        {
            icon = m_inventoryItemContainer.GetIconForGameObject(gameObject);
        }
        if (icon == null)
        {
            icon = m_bankItemContainer.GetIconForGameObject(gameObject);
        }
        if (m_draggingIcon != null && gameObject == m_draggingIcon.m_ImageObject)
        {
            return m_draggingIcon;
        }

        return icon;
    }
    internal void setInventoryFilter(FILTER_TYPE newFilter)
    {
        CUtilities.logDebug("setInventoryFilter:" + newFilter.ToString() + " check");
        // Sets the three toggles so only the chosen one is on. Any other filter value leaves the
        // toggles as they are but is still applied.
        if (newFilter == FILTER_TYPE.WEAPONS)
        {
            m_chkWeapon.GetComponent<UIToggle>().value = true;
            m_chkArmour.GetComponent<UIToggle>().value = false;
            m_chkOther.GetComponent<UIToggle>().value = false;
        }
        else if (newFilter == FILTER_TYPE.ARMOUR)
        {
            m_chkWeapon.GetComponent<UIToggle>().value = false;
            m_chkArmour.GetComponent<UIToggle>().value = true;
            m_chkOther.GetComponent<UIToggle>().value = false;
        }
        else if (newFilter == FILTER_TYPE.OTHER)
        {
            m_chkWeapon.GetComponent<UIToggle>().value = false;
            m_chkArmour.GetComponent<UIToggle>().value = false;
            m_chkOther.GetComponent<UIToggle>().value = true;
        }

        // Resets the bag scroll to 0 before refreshing, so a new filter starts from the beginning
        // of the list.
        m_scrollInventory.value = 0;
        m_currentInventFilter = newFilter;
        m_inventoryItemContainer.InventFilter = m_currentInventFilter;
        RefreshInventory();
    }

    internal void destroyIcons()
    {
        // Clears the icons of both containers and the held icon, leaving no icon objects behind.
        m_inventoryItemContainer.DestroyIcons();
        m_bankItemContainer.DestroyIcons();
        if(m_draggingIcon != null)
        {
            m_draggingIcon.Destroy();
            m_draggingIcon = null;
        }
    }

    /// <summary>
    /// Performs a full rebuild after a transfer or a bank swap: it drops any held icon, refills the
    /// atlas so icons for newly moved items can load, then refreshes the bank panel followed by the
    /// bag panel.
    /// </summary>
    internal void layout()
    {
        // Clear Previous Icons
        if (m_draggingIcon != null)
        {
            m_draggingIcon.Destroy();
            m_draggingIcon = null;
        }
        if (m_game != null)
        {
            FillAtlasManager();
            
        }
        RefreshBankItems();
        RefreshInventory();
    }
    void RefreshInventory()
    {
        if (m_game != null)
        {
            // The bag is fetched from the game on every refresh, so it always shows the game's
            // current inventory list.
            m_bagInventory = m_game.m_playersInvent;
        }
        else if(m_bagInventory == null)
        {
            m_bagInventory = new CInventory();
        }

        m_inventoryItemContainer.RefreshInventory(m_bagInventory.m_InventoryItems);

        // The scroll bar's collider is resized after the contents change, so its touch area
        // matches the new scroll range.
        m_scrollInventory.foregroundWidget.ResizeCollider();
      
    }
    void RefreshInventoryNew()
    {
        m_inventoryItemContainer.RefreshInventory(m_bagInventory.m_InventoryItems);
    }

    void RefreshBankItems()
    {
        // Redraws the bank icons and writes the slot label, for example "Slots Used 12/40" for 12
        // items with a limit of 40. Reading the limit needs m_game to be non-null whenever the
        // label exists.
        m_bankItemContainer.RefreshInventory(m_bankInventory.m_InventoryItems);

        if (m_lblSlots != null)
        {
            UILabel slotslabel = m_lblSlots.GetComponent<UILabel>();
            int maxBankCount = m_game.m_thePlayer.CharacterData.CharacterDetails.GetSoloBankItemLimit();

            if (slotslabel != null)
            {
                slotslabel.text = "Slots Used " + m_bankInventory.m_InventoryItems.Count + "/" + maxBankCount;
            }
        }
        m_scrollBank.foregroundWidget.ResizeCollider();
        
    }
    void RefreshInventoryItemsOnly()
    {

        m_inventoryItemContainer.DestroyIcons();
        OrderInventoryItems();
    }
    /// <summary>
    /// Clears the bank icons before rebuilding them and refreshing the slot label.
    /// </summary>
    void RefreshBankItemsOnly()
    {

        m_bankItemContainer.DestroyIcons();
        OrderBankItems();
    }
    void OrderInventoryItems()
    {
        m_inventoryItemContainer.RefreshInventory(m_bankInventory.m_InventoryItems);
    }
    void OrderBankItems()
    {
        m_bankItemContainer.RefreshInventory(m_bankInventory.m_InventoryItems);

        if (m_lblSlots != null)
        {
            UILabel slotslabel = m_lblSlots.GetComponent<UILabel>();
            int maxBankCount = m_game.m_thePlayer.CharacterData.CharacterDetails.GetSoloBankItemLimit();

            if (slotslabel != null)
            {
                slotslabel.text = "Slots Used " + m_bankInventory.m_InventoryItems.Count + "/" + maxBankCount;
            }
        }
    }

    #region iconProcessorMethods
    /// <summary>
    /// Starts a drag. The icon is detached from whichever container owns it into the selection
    /// panel: if the bag container's list holds it, the bag container detaches it, and any other
    /// icon is treated as a bank icon.
    /// </summary>
    public void IconPressed(GameObject gameObject)
    {
        CIcon icon = getIcon(gameObject);
        m_draggingIcon = icon;

        if (icon != null)
        {
            m_dragIconOldPanel = m_draggingIcon.m_uiTexture.panel;
            if (m_inventoryItemContainer.IconList.Contains(icon))
            {
                m_draggingIcon = icon;
                m_inventoryItemContainer.DetatchIcon(icon, m_pnlSelection.GetComponent<UIPanel>(), m_pnlSelection);
            }
            else
            {
                m_draggingIcon = icon;
                m_bankItemContainer.DetatchIcon(icon, m_pnlSelection.GetComponent<UIPanel>(), m_pnlSelection);
            }
        }
    }
    public void IconUp(GameObject gameObject)
    {
        // Ends a drag. The origin panel is the bank if the bank inventory holds the item's server
        // id, and the bag otherwise. The drop target is the bank if the bank container reports the
        // icon inside it, otherwise the bag if the icon is inside the bag clip.
        CIcon icon = m_draggingIcon;
        if (icon != null)
        {
            
            GameObject outconObj = m_pnlInventory;
            if (m_bankInventory.getItemFromServerID(icon.m_server_id) != null)
            {
                outconObj = m_pnlBankItems;
            }
            Vector3 _pos = icon.getLocalPosition();
            float _size = BOX_SIZE * CController.m_uiScaling;
            GameObject anchorCon = null;
            float left = 0;
            float right = 0;
            float bottom = 0;
            float top = 0;
            if (m_bankItemContainer.IconWithinInventory(icon))
            {
                anchorCon = m_pnlBankItems;
            }
            else if (m_pnlInventory != null && anchorCon==null)
            {
                // The clip centre is offset by the panel's local position, so the test runs in the
                // same space as the icon's local position.
                Vector4 invClip = m_pnlInventory.GetComponent<UIPanel>().finalClipRegion;
                Vector3 invLocalPosition = m_pnlInventory.transform.localPosition;
                invClip.x += invLocalPosition.x;
                invClip.y += invLocalPosition.y;
                CUtilities.logDebug("invClip area=" + invClip.ToString() + " ||| iconPos=" + _pos.ToString());

                left = invClip.x - invClip.z/2;
                right = invClip.x + invClip.z / 2;
                bottom = invClip.y - invClip.w / 2;
                top = invClip.y + invClip.w / 2;

                // Only the left edge allows for half the icon size; the other edges test the
                // icon's centre. With the example clip (218, -82.2, 168, 555.6) the left edge is
                // 134, so an icon centred at x = 115 with size 48 counts (115 + 24 > 134) and one
                // at x = 110 does not.
                if (_pos.x + _size / 2 > left && _pos.y > bottom && _pos.x < right && _pos.y < top)
                {
                    anchorCon = m_pnlInventory;
                }

            }
            if (anchorCon != null)
            {
                icon.deSelect(anchorCon);

                // A drop on the other panel is a transfer. A drop on the same panel is a reorder,
                // and an invalid reorder index puts the icon back.
                if (anchorCon != outconObj)
                {
                    CUtilities.logDebug("AttemptingTransaction");
                    // AttemptTransaction reads m_draggingIcon, so it must run before the field is
                    // cleared below.
                    AttemptTransaction();
                }
                else
                {
                    int index = -1;
                    if (anchorCon == m_pnlInventory)
                    {
                        index = CheckDragInv(icon);
                    }
                    else
                    {
                        index = CheckDragBank(icon);
                    }
                    if (index < 0)
                    {
                        ReturnIconToStartPos(icon);
                    }
                }
            }
            else
            {
                ReturnIconToStartPos(icon);
            }
        }
        // Cleared in every case, so the next press starts from no held icon.
        m_draggingIcon = null;
    }

    /// <summary>
    /// Returns the bag slot index under the dropped icon, or -1 if the icon is outside the bag
    /// panel. The current scroll value is passed with the position. For example, an icon from slot
    /// 3 dropped on slot 3 opens its popup, and one dropped on slot 7 of 10 swaps slots 3 and 7.
    /// </summary>
    int CheckDragInv(CIcon icon)
    {
        int index = -1;
        Vector3 _pos = icon.getLocalPosition();

        float loc = m_scrollInventory.value ;
        Vector3 pos2 = icon.GetPosition();
        
        if (m_inventoryItemContainer.IconWithinInventory(icon))
        {
            index = m_inventoryItemContainer.GetIndexAtScreenPosition(pos2,loc);

            // The icon goes back to its own slot when dropped on itself or on an index past the
            // icon list. ReplaceIconAtIndex returns another icon, which is destroyed here.
            if (index == icon.m_index || index >= m_inventoryItemContainer.IconList.Count || index < 0)
            {
                CIcon newicon = m_inventoryItemContainer.ReplaceIconAtIndex(icon, icon.m_index);
                if (newicon != null)
                {
                    newicon.Destroy();
                }
                // Dropping back on the same slot counts as a tap and shows the item's details.
                if (index == icon.m_index)
                {
                    CInventory inventory = m_game.m_playersInvent;
                    CItem item = inventory.getItemFromServerID(icon.m_server_id);
                    
                    setupPopup(item);
                }
            }
            else
            {
                // The server id is read before the icon is destroyed, because the swap is done by
                // server ids and the refresh rebuilds every icon.
                int dragserver = m_draggingIcon.m_server_id;
                CIcon swapIcon = m_inventoryItemContainer.GetIconAtIndex(index);
                m_draggingIcon.Destroy();
                m_draggingIcon = null;
                if (swapIcon != null)
                {
                    m_game.m_playersInvent.swapSlotsWithServerIDs(m_game.m_controller, dragserver, swapIcon.m_server_id);//as new icons destroyed old arent valid
                }
                RefreshInventory();
            }
        }
        return index;
    }

    /// <summary>
    /// Bank version of CheckDragInv. Here the upper bound is the bank's item count rather than the
    /// icon count, and a swap is followed by a full layout() instead of a bag-only refresh.
    /// </summary>
    int CheckDragBank(CIcon icon)
    {
        int index = -1;
        

        float loc = m_scrollBank.value;


        Vector3 pos2 = icon.GetPosition();

        if (m_bankItemContainer.IconWithinInventory(icon))
        {

            index = m_bankItemContainer.GetIndexAtScreenPosition(pos2,loc);
            CUtilities.logDebug("current index" + icon.m_index + ",x=" + pos2.x + ",top=" + 0 + ",y=" + pos2.y + ",left=" + 0 + ",bottom=" + 0 + ",new=" + index);
            if (index == icon.m_index || index >= m_bankInventory.m_InventoryItems.Count || index < 0)
            {
                
                CIcon newicon = m_bankItemContainer.ReplaceIconAtIndex(icon, icon.m_index);
                if (newicon != null)
                {
                    newicon.Destroy();
                }
                if (index == icon.m_index)
                {
                    CInventory inventory = m_bankInventory;
                    CItem item = inventory.getItemFromServerID(icon.m_server_id);
                    setupPopup(item);
                }
            }
            else
            {
                int dragServer = m_draggingIcon.m_server_id;
                CIcon swapIcon = m_bankItemContainer.GetIconAtIndex(index);
                m_draggingIcon.Destroy();
                m_draggingIcon = null;
                if (swapIcon != null)
                {
                    m_bankInventory.swapSlotsWithServerIDs(m_game.m_controller, dragServer, swapIcon.m_server_id);//as new icons destroyed old arent valid
                }
                layout();
            }

        }
       
        return index;
    }

    
    /// <summary>
    /// Puts an icon back at its original index in whichever container's inventory holds its server
    /// id. The bag is checked first, and an id found in neither inventory is left alone.
    /// </summary>
    void ReturnIconToStartPos(CIcon icon)
    {
        CUtilities.logDebug("ReturnIconToStartPos");
        int sid = icon.m_server_id;
        int iconIndex = icon.m_index;
        
        if (m_bagInventory.getItemFromServerID(sid) != null)
        {
            CIcon newicon = m_inventoryItemContainer.ReplaceIconAtIndex(icon, iconIndex);
            newicon.Destroy();
        }
        else if (m_bankInventory.getItemFromServerID(sid) != null)
        {
            CIcon newicon = m_bankItemContainer.ReplaceIconAtIndex(icon, iconIndex);
            newicon.Destroy();
        }
    }

    /// <summary>
    /// Below the bank limit any item can be added, and an id with no template is also allowed. At
    /// or over the limit, only a stackable item already in the bank is allowed. For example, with
    /// 40 of 40 slots used, a stackable item with 3 in the bank passes and a sword is refused.
    /// </summary>
    bool CanAddItem(int templateID)
    {
        bool canAdd=true;
        int maxBankCount = m_game.m_thePlayer.CharacterData.CharacterDetails.GetSoloBankItemLimit();
        if (m_bankInventory.m_InventoryItems.Count >= maxBankCount)
        {
            CItemTemplate template = m_game.m_controller.m_masterItemsManager.GetItemTemplateForID(templateID);
            if (template != null)
            {
                if (template.m_stackable)
                {
                    //see if we have one
                    if (m_bankInventory.getInventoryCount(templateID) > 0)
                    {
                        canAdd = true;
                    }
                    else
                    {
                        canAdd = false;
                    }
                }
                else
                {
                    canAdd = false;
                }
            }
        }
        return canAdd;
    }
    void AttemptTransaction()
    {
        if (m_draggingIcon == null)
        {
            return;
        }
        // The source is found by server id, bag first. An id found in neither inventory ends the
        // transfer without changes.
        CItem item = m_bagInventory.getItemFromServerID(m_draggingIcon.m_server_id);
        bool fromBank = false;
        if (item == null)
        {
            item = m_bankInventory.getItemFromServerID(m_draggingIcon.m_server_id);
            fromBank = true;
        }
        if (item == null)
        {
            return;
        }
        CItemTemplate iproperties = item.m_itemTemplate;

        // A stackable item with a count of 1 takes the single-item path with no number box.
        bool stackable = iproperties.m_stackable && item.getNumber() > 1;

        bool canadd = true;
        
        // Only moves from the bag into the bank are checked against capacity; taking items out of
        // the bank is not limited here.
        if (!fromBank)//can always Remove
        {
            
            //check to see if bank full and we can add it
            canadd = CanAddItem(iproperties.GetID());
            if (!canadd)
            {
                m_game.m_controller.CreateAlert("Bank Full", "your bank is full");
                       
            }
        }
        if (canadd)
        {
            if (stackable)//if it is stackable numbox
            {
                // Stacks of more than one open the number box. The actual transfer happens in
                // NumBox_ConfirmPressed.
                ShowNumItem(true, item);
            }
            else if (fromBank)
            {
                // Single items are removed from the source list at once. The second flag is false
                // when moving out of the bank and true when moving out of the bag, and the count
                // sent is the whole stack.
                m_bankInventory.m_InventoryItems.Remove(item);
                m_game.m_controller.m_networkManager.sendBankMessage(true, false, m_draggingIcon.m_server_id, iproperties.GetID(), item.getNumber());
            }
            else
            {
                m_bagInventory.m_InventoryItems.Remove(item);
                m_game.m_controller.m_networkManager.sendBankMessage(true, true, m_draggingIcon.m_server_id, iproperties.GetID(), item.getNumber());
            }
        }
        // Runs even when the bank is full or the number box is still open, so the dropped icon is
        // always rebuilt into its panel.
        layout();
    }
    public void IconDragged(GameObject gameObject)
    {
    }
    public void IconDragged(GameObject g, Vector2 dragAmount)
    {
        // Moves the held icon by the drag delta added to its local position, so it follows the
        // finger or pointer.
        CIcon icon = m_draggingIcon;
        if (icon != null)
        {
            Vector3 _pos = icon.getLocalPosition();
            Vector3 mousePos = new Vector3(dragAmount.x, dragAmount.y, 0);
            Vector3 newPos = _pos + mousePos;
            icon.setLocalPosition(newPos);
        }
    }
    public void IconClicked(GameObject gameObject)
    {
    }
    #endregion

    #region IIconProcessor implementation

    public Material BackgroundMaterial
    {
       // The background material is created once on first access and cached for every later icon.
       get 
        {
            
            Texture2D icontexture = null;
            if (m_iconBackground == null)
            {
                CUtilities.logDebug("Invent Loading inv_rightboxiconbg");
                icontexture = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");
                m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));
                m_iconBackground.SetTexture("_MainTex", icontexture);
            }

            return m_iconBackground;
        }
    }

    /// <summary>
    /// Every sprite name gets the same atlas; texName does not affect the result.
    /// </summary>
    public Texture2DAtlasManager GetAtlasForSprite(string texName)
    {
        CUtilities.logDebug("****************bank GetAtlasForSprite*****************");
        return m_iconAtlasManager;
    }

    #endregion

    void BankTouchUp(GameObject g)
    {
        if (m_draggingIcon != null)
        {
        }
    }

    void InvTouchUp(GameObject g)
    {
        if (m_draggingIcon != null)
        {
        }
    }

    #region IButtonHandler implementation

    public GameObject ButtonContainingObject
    {
        get { return gameObject; }
    }

    public void ButtonPressed(GameObject button)
    {
        // Back switches to the game screen only when m_game exists. The three toggles change the
        // bag filter.
        if (button == m_btnBack)
        {
            if (m_game != null)
            {
                m_game.setNextScreen(CGame.GameScreen.Game);
            }
        }
        else if (button == m_chkArmour)
        {
            setInventoryFilter(FILTER_TYPE.ARMOUR);
        }
        else if (button == m_chkWeapon)
        {
            setInventoryFilter(FILTER_TYPE.WEAPONS);
        }
        else if (button == m_chkOther)
        {
            setInventoryFilter(FILTER_TYPE.OTHER);
        }
        
    }
    #endregion
    void ShowNumItem(bool in_bool, CItem theItem)
    {
        // Any open item popup is closed first, so the popup and the number box are never open
        // together.
        if (m_itemPopup != null)
        {
            closePopup();
        }
        int _currentNum = 0;
        if (in_bool)
        {
            CUtilities.logDebug("ShowNumItem attempting to open");
            _currentNum = theItem.m_number;
            // Passes 1 and the stack size, with the item's server id as the box's info id.
            // NumBox_ConfirmPressed reads that id back through InfoID to find the item again.
            m_numbox.Open(1, _currentNum, "Select number of items", 1, theItem.m_ServerInventoryID);
        }
        else
        {
            m_numbox.Close();
        }
    
    }
    #region Item popup methods

    /// <summary>
    /// Replaces any open popup with a view-only one anchored to the "bankAnchor" object, with all
    /// action buttons hidden. A null item opens nothing.
    /// </summary>
    void setupPopup(CItem item)
    {
        if (item == null)
        {
            return;
        }
        if (m_itemPopup != null)
        {
            m_itemPopup.Destroy();
            m_itemPopup = null;
        }
        m_itemPopup = new CItemPopup(m_game, this, GameObject.Find("bankAnchor"), item.m_itemTemplate, 0.0f, 0.0f, item.m_ServerInventoryID, BOX_SIZE);
        m_itemPopup.showUse(false);
        m_itemPopup.showDrop(false);
        m_itemPopup.showBuy(false);
        m_itemPopup.showPrice(false);
        m_itemPopup.showSell(false);
        m_itemPopup.showEquip(false);
        m_itemPopup.showUnequip(false);
        m_itemPopup.setLayer(10);
        
        
    }
    /// <summary>
    /// Expects a popup to be open. ShowNumItem checks for one before calling this.
    /// </summary>
    public void closePopup()
    {
        m_itemPopup.Destroy();
        m_itemPopup = null;
    }

    #endregion

    #region INumBoxOwner implementation

    public void NumBox_NumberChanged(ref int newNumber, UI_NumBox numBox)
    {
        
    }

    public void NumBox_ConfirmPressed(int finalValue, UI_NumBox numBox)
    {
        // The item is looked up again by the box's info id, bag first and then bank, which sets
        // the transfer direction the same way AttemptTransaction does.
        CItem item = m_bagInventory.getItemFromServerID(numBox.InfoID);
        bool fromBank = false;
        if (item == null)
        {
            item = m_bankInventory.getItemFromServerID(numBox.InfoID);
            fromBank = true;
        }
        if (item == null)
        {
            return;
        }
        if (fromBank)
        {
            // The item leaves the local list only when its whole stack moves. For example,
            // confirming 10 of a stack of 10 removes it, while confirming 4 keeps it listed with
            // its local count unchanged and sends 4.
            if (item.m_number == finalValue)
            {//all of this stack have been removed
                m_bankInventory.m_InventoryItems.Remove(item);
            }
            m_game.m_controller.m_networkManager.sendBankMessage(true,false, item.m_ServerInventoryID, item.m_itemTemplate.GetID(), finalValue);
        }
        else
        {
            if (item.m_number == finalValue)
            {//all of this stack have been removed
                m_bagInventory.m_InventoryItems.Remove(item);
            }
            m_game.m_controller.m_networkManager.sendBankMessage(true, true, item.m_ServerInventoryID, item.m_itemTemplate.GetID(), finalValue);
        }
        layout();
    }

    public void NumBox_CancelPressed(UI_NumBox numBox)
    {
    }

    public void NumBox_BoxClosed(UI_NumBox numBox)
    {
        
    }

    #endregion
    #region iItemPopupHandler Members

    /// <summary>
    /// setupPopup hides the use, drop, buy, sell, equip and unequip buttons, and these handlers do
    /// nothing on this page.
    /// </summary>
    public void equipSelectedItem(int serverID)
    {
    }

    public void unEquipSelectedItem(int serverID)
    {
    }

    public void sellSelectedItem(int serverID)
    {

    }

    public void buySelectedItem(int serverID)
    {

    }

    public void useSelectedItem(int serverID)
    {
    }

    public void dropSelectedItem(int serverID)
    {
    }

    public void backToPremiumPopup(int serverID)
    {
    }

    #endregion
}
