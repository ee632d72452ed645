/*
 * Runs a shop screen: the player's bag, filtered by slot type, is drawn as a grid of CIcon cells,
 * and the shop's stock as a scrolling list of ShopItem rows. Awake finds the widgets by name,
 * sizes both panels from the screen, requests shop data and calls layout(), which rebuilds the
 * coin labels, rows and grid while reusing entries whose item still matches. Dragging an inventory
 * icon or a shop row moves a floating icon, and IconUp picks a sale, a purchase, a slot swap or a
 * return from where it lands. Sales and purchases go through confirm popups or number boxes before
 * ShopNetworkHandler requests are sent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Passes itself as owner or handler to the icons, number boxes, item popup, important-item popup
/// and button manager it creates, so their events come back to the public methods below.
/// </summary>
class ShopPage : MonoBehaviour, IImportantItemPopupHandler, iItemPopupHandler, INumBoxOwner, IButtonHandler, IIconProcessor
{
    /// <summary>
    /// Chooses which bag items the grid shows, by equip slot. WEAPONS takes main and off hand.
    /// ARMOUR takes legs, torso, head, feet and hands. OTHER takes the unequipable slot and
    /// anything from SLOT_MIN_NON_EQUIPABLE up. An item whose slot matches none of these is shown
    /// under no filter.
    /// </summary>
    internal enum FILTER_TYPE
    {
        ARMOUR = 0,
        WEAPONS,
        OTHER
    }

    /// <summary>
    /// Gates only the start and end log lines of FillAtlasManager; the other debug logging in the
    /// class ignores it.
    /// </summary>
    private static bool DebugShop = true;

    #region FIELD-VARS
    CInventory m_shopInvent = new CInventory();
    /// <summary>
    /// Rows in stock order, rebuilt by RefreshShopStock. ShopDragged and ShopItemPressed find the
    /// touched row by comparing its m_chkItemBack object with the event's object.
    /// </summary>
    List<ShopItem> m_shopStockIcons = new List<ShopItem>();
    /// <summary>
    /// Grid cells in slot order: entry i is drawn at column i % m_numColumns and row i /
    /// m_numColumns, and each icon's m_index is expected to match its position here. Blank filler
    /// cells carry server id -1.
    /// </summary>
    List<CIcon> m_inventoryIcons = new List<CIcon>();

    //-------------------------
    //Private Vars
    //-------------------------
    Camera m_shopCamera;

        UIPanel m_pnlInventory;
            UIPanel m_pnlMain;
                UIPanel m_pnlShop;
                UIPanel m_pnlDragItemLayer;
            UIPanel m_pnlShopScroller;

        UILabel m_lblPlat;
        UILabel m_lblGold;

        GameObject m_imgBackground;

        GameObject m_btnBack;

        GameObject m_chkArmour;
        GameObject m_chkWeapon;
        GameObject m_chkOther;

        GameObject m_objInvButtonContainer;
            GameObject m_objLblGold;
            GameObject m_objLblPlat;

        GameObject m_objScrollInvent;
            UIScrollBar m_scrollInventory;

        GameObject m_objShopInvent;
            UIScrollBar m_scrollShop;

    /// <summary>
    /// Inventory icon lifted by IconPressed. While it is lifted, its slot in m_inventoryIcons holds
    /// a blank placeholder instead, and IconUp clears this field.
    /// </summary>
    CIcon m_draggingIcon;
    /// <summary>
    /// Floating icon made by ShopDragged when a shop row is pulled sideways. It is built with index
    /// -1, which IconUp uses to tell a purchase drag from an inventory drag.
    /// </summary>
    CIcon m_dragShopIcon;
    /// <summary>
    /// Panel the lifted icon sat on before IconPressed moved it to the drag layer. IconDragged
    /// treats it as a one-shot flag and nulls it on the first drag event.
    /// </summary>
    UIPanel m_dragIconOldPanel;

    /// <summary>
    /// Two separate number boxes, one for the sale quantity and one for the purchase quantity;
    /// NumBox_ConfirmPressed tells them apart by reference.
    /// </summary>
    UI_NumBox m_sellNumbox;
    UI_NumBox m_buyNumbox;

    /// <summary>
    /// At most one item popup exists, because setupPopup destroys the previous one before making
    /// another.
    /// </summary>
    CItemPopup m_itemPopup;

    //Is this needed? Why not just use boundaries?
    Vector2 m_screenSize = new Vector2(1, 1);

    //Atlas for lazy-loading icons
    Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();

    CGame m_game;
    NetworkManager m_networkManager;

    /// <summary>
    /// Current grid filter; setInventoryFilter changes it and rebuilds the grid.
    /// </summary>
    FILTER_TYPE m_currentInventFilter = FILTER_TYPE.ARMOUR;

    GameObject m_shopItemTemplate;
    /// <summary>
    /// Holds the same reference as m_game.m_playersInvent. RefreshInventory reassigns it on every
    /// rebuild, so sale lookups use the current inventory.
    /// </summary>
    CInventory m_bagInventory;

    /// <summary>
    /// Created on the first read of BackgroundMaterial and kept for later reads.
    /// </summary>
    Material m_iconBackground;
    /// <summary>
    /// Taken from the player's appearance in Awake and passed to getIconImage, so icons match the
    /// character's gender. It keeps its default when no player is found.
    /// </summary>
    global::GENDER m_currentGender;

    /// <summary>
    /// Set by RefreshShopStock to false when the stock list is shorter than the shop clip height.
    /// This stops ShopDragged from both scrolling the list and lifting rows.
    /// </summary>
    bool m_dragEnabled = true;
    /// <summary>
    /// Starts at 3. Resize raises it to 4 when a fourth column fits, and nothing shown lowers it
    /// again.
    /// </summary>
    int m_numColumns = 3;
    int m_scrollbarHeight;
    /// <summary>
    /// Grid origin in pixels from the screen's top-left. Resize overwrites it as 60% of the width
    /// plus half a cell: an 800-pixel screen at scaling 1 gives 480 + 30 = 510.
    /// </summary>
    float INVENTORY_DRAW_STARTX = 510; //for screen size 800
    /// <summary>
    /// Resize overwrites it as 22% of the height plus half a cell: a 480-pixel screen at scaling 1
    /// gives 105.6 + 30 = 135.6.
    /// </summary>
    float INVENTORY_DRAW_STARTY = 170; //for screen size 480
    /// <summary>
    /// Unscaled cell edge. Every use multiplies it by CController.m_uiScaling, except the size
    /// handed to CItemPopup.
    /// </summary>
    float BOX_SIZE = 48.0f;
    float BOX_SEPARATION = 12.0f;
    /// <summary>
    /// Cell pitch, box plus gap times the UI scaling: (48 + 12) * 1.5 = 90 at scaling 1.5. Grid
    /// placement and CheckDragInv both divide positions by it, so they must use the same value.
    /// </summary>
    float SCALED_BOX_SEPARATION = 1.0f;
    /// <summary>
    /// Top-left of the shop list. Resize recomputes it as 1% of the width and 12% of the height,
    /// each plus half a cell.
    /// </summary>
    float BANK_DRAW_STARTX = 490;
    float BANK_DRAW_STARTY = 190;

    UIFont m_iconFont;


    /// <summary>
    /// Depth of inventory icons in their slots; a lifted icon goes to -15 so it draws in front.
    /// </summary>
    float m_iconDepth = -2;

    /// <summary>
    /// Sum of absolute drag deltas since the last press on a shop row, kept per axis; ShopPressed
    /// resets it.
    /// </summary>
    Vector2 m_totalDrag = new Vector2(0, 0);
    /// <summary>
    /// A shop-row drag is classified once. More than 30 horizontal with under 30 vertical lifts the
    /// item for buying, while more than 30 vertical first makes the drag a scroll.
    /// </summary>
    float m_dragThresholdX = 30;
    float m_dragThresholdY = 30;
    /// <summary>
    /// Shop clip width divided by the UI scaling. Resize sets it, and each new row receives it
    /// through SetShopWidth.
    /// </summary>
    float m_shopBaseWidth = 214.0f;
    /// <summary>
    /// True once the current shop-row gesture has been classified as a scroll or a lift.
    /// ShopItemPressed ignores the click that ends such a gesture and clears this flag.
    /// </summary>
    bool m_dragging = false;

    /// <summary>
    /// True until the first Update. Until then the refresh methods skip resetting scroll views, and
    /// RefreshInventory skips refitting its collider.
    /// </summary>
    bool m_bFirstUpdate = true;

    /// <summary>
    /// Highlighted shop row. The purchase paths check the requested template ID against it before
    /// sending anything.
    /// </summary>
    ShopItem m_selectedShopItem = null;

    ImportantItemPopup m_importantPop;

    #endregion


#region LOAD_AND_INIT
    /// <summary>
    /// Wires the screen up in a fixed order: widget lookups, layout sizing, game references, the
    /// first content load, then the number boxes. Resize has to run before any content is drawn,
    /// because icon and row positions come from the values it computes.
    /// </summary>
    void Awake()
    {
        m_shopCamera = CUtilities.RecursiveFind(this.gameObject, "ShopCamera").GetComponent<Camera>();

        GameObject currentGameObject;

        currentGameObject = CUtilities.RecursiveFind(this.gameObject, "pnlInventory");
        m_pnlInventory = currentGameObject.GetComponent<UIPanel>();

        currentGameObject = CUtilities.RecursiveFind(this.gameObject, "pnlMain");
        m_pnlMain = currentGameObject.GetComponent<UIPanel>();

        currentGameObject = CUtilities.RecursiveFind(this.gameObject, "pnlShop");
        m_pnlShop = currentGameObject.GetComponent<UIPanel>();

        currentGameObject = CUtilities.RecursiveFind(this.gameObject, "pnlShopScroller");

        currentGameObject = CUtilities.RecursiveFind(this.gameObject, "pnlDragItemLayer");
        m_pnlDragItemLayer = currentGameObject.GetComponent<UIPanel>();

        m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btnQuit");
        m_chkArmour = CUtilities.RecursiveFind(this.gameObject, "chkArmour");
        m_chkWeapon = CUtilities.RecursiveFind(this.gameObject, "chkWeapons");
        m_chkOther = CUtilities.RecursiveFind(this.gameObject, "chkOther");

        GameObject currentSlider;
        currentSlider = CUtilities.RecursiveFind(this.gameObject, "scrollInvent");

        m_scrollInventory = currentSlider.GetComponent<UIScrollBar>();

        currentSlider = CUtilities.RecursiveFind(this.gameObject, "scrollShop");
        m_scrollShop = currentSlider.GetComponent<UIScrollBar>();

        currentGameObject = CUtilities.RecursiveFind(this.gameObject, "lblPlat");
        m_lblPlat = currentGameObject.GetComponent<UILabel>();

        currentGameObject = CUtilities.RecursiveFind(this.gameObject, "lblGold");
        m_lblGold = currentGameObject.GetComponent<UILabel>();

        m_objInvButtonContainer = CUtilities.RecursiveFind(this.gameObject, "objInvButtonContainer");
        m_objLblGold = CUtilities.RecursiveFind(this.gameObject, "objLblGold");
        m_objLblPlat = CUtilities.RecursiveFind(this.gameObject, "objLblPlat");
        m_objScrollInvent = CUtilities.RecursiveFind(this.gameObject, "objScrollInvent");
        m_objShopInvent = CUtilities.RecursiveFind(this.gameObject, "objShopInvent");

        // Template that RefreshShopStock instantiates for each new stock row.
        m_shopItemTemplate = (GameObject)Resources.Load("Prefabs/objShopItem");
        m_imgBackground = CUtilities.RecursiveFind(this.gameObject, "imgBackground");

        m_screenSize.x = Screen.width;
        m_screenSize.y = Screen.height;

        // m_game is still unassigned here, so this call stops at its null check; the atlas is
        // filled when layout() runs below.
        FillAtlasManager();
        Resize();
        // Sets the Armour toggle and the scroll value. With m_game still null, the grid rebuild
        // inside returns at once, so the grid is first filled by layout().
        setInventoryFilter(FILTER_TYPE.ARMOUR);

        // Any exception while reaching the GameController and its members is logged. When the
        // lookup itself fails, m_game stays null and the placeholder content below is loaded.
        try
        {
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_UI_Shop = this;
            m_bagInventory = m_game.m_playersInvent;
            m_networkManager = m_game.m_controller.m_networkManager;
            CPlayableCharacter player = m_game.GetPlayer();
            if(player != null)
            {
                m_currentGender = player.CharacterData.GetAppearance().GetGender();
            }
            m_iconFont = m_game.m_NumberFont;

        }
        catch(Exception e)
        {
            CUtilities.logDebug(e.Message + e.StackTrace);
        }

        if(m_game != null)
        {
            //Ask for the shop data from the server
            m_networkManager.ShopNetworkHandler.SendShopRequest(m_game.CurrentShopData);
            // Draws from whatever CurrentShopData holds at this moment, independent of the reply
            // to the request just sent.
            layout();
        }
        else
        {
            // Placeholder content: 20 dummy rows and 30 blank cells. LoadDefaultInvent changes the
            // global UI scaling to 1.5, but the stock rows are placed first, with the scaling in
            // effect before that.
            LoadDefaultStock();
            LoadDefaultInvent();
        }

        CUtilities.SetUpButtonManager(this);

        // The same prefab is instantiated twice, giving separate sell and buy boxes. Each sits
        // under pnlMain at z -50, in front of the panels, and each is given this as owner.
        GameObject pnlNumBox = (GameObject)Resources.Load("Prefabs/pnlNumBox");
        GameObject temp = (GameObject)Instantiate(pnlNumBox);
        m_sellNumbox = temp.GetComponent<UI_NumBox>();

        if(m_pnlMain != null)
        {
            m_sellNumbox.transform.parent = m_pnlMain.transform;
        }

        m_sellNumbox.transform.localPosition = new Vector3(0, 0, -50);
        m_sellNumbox.transform.localScale = new Vector3(1, 1, 1);
        m_sellNumbox.name = "pnlNumBox";
        m_sellNumbox.SetUp(this);


        temp = (GameObject)Instantiate(pnlNumBox);
        m_buyNumbox = temp.GetComponent<UI_NumBox>();
        
        if(m_pnlMain != null)
        {
            m_buyNumbox.transform.parent = m_pnlMain.transform;
        }

        m_buyNumbox.transform.localPosition = new Vector3(0, 0, -50);
        m_buyNumbox.transform.localScale = new Vector3(1, 1, 1);
        m_buyNumbox.name = "pnlNumBox";
        m_buyNumbox.SetUp(this);

        m_game.m_hud.m_SwitchHud.setChatSwitchMenuToActive(true);

    }

    /// <summary>
    /// Called only from the first Update, so the shop camera starts rendering after Awake's setup
    /// and the first shop scroll reset.
    /// </summary>
    void EnableCameras()
    {
        m_shopCamera.enabled = true;
    }

    /// <summary>
    /// Queues an icon texture for each bag item that falls into one of the three filter groups and
    /// for each stock item, then builds the atlas with the 'Unlit/Transparent Colored' shader.
    /// Items without a template are logged and skipped. Bag items whose slot fits no filter group
    /// get no texture queued. It does nothing while m_game is null.
    /// </summary>
    void FillAtlasManager()
    {
        if(m_game == null)
        {
            return;
        }

        if(DebugShop)
        {
            CUtilities.logDebug("FillAtlasManager");
        }

        List<string> armourItems = new List<string>();
        List<string> weaponItems = new List<string>();
        List<string> otherItems = new List<string>();
        List<string> shopItems = new List<string>();
        for(int i = 0; i < m_game.m_playersInvent.m_InventoryItems.Count; i++)
        {
            CItem currentItem = m_game.m_playersInvent.m_InventoryItems[i];
            CItemTemplate temp = currentItem.m_itemTemplate;
            if(temp == null)
            {
                CUtilities.logDebug("can't find template " + currentItem.m_ServerInventoryID);
                continue;
            }
            // Same slot groups as RefreshInventory uses; keep the two in step so every icon the
            // grid can show has a queued texture.
            if(temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_OFFHAND || temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_MAINHAND)
            {
                weaponItems.Add(currentItem.m_itemTemplate.getIconImage(m_currentGender));
            }
            else if(temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_LEGS || temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_TORSO || temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HEAD || temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_FEET || temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HANDS)
            {
                armourItems.Add(currentItem.m_itemTemplate.getIconImage(m_currentGender));
            }
            else if(temp.m_EquipSlot >= CInventory.EQUIP_SLOT.SLOT_MIN_NON_EQUIPABLE || temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
            {
                otherItems.Add(currentItem.m_itemTemplate.getIconImage(m_currentGender));
            }
        }

        List<CItem> stockList = m_game.CurrentShopData.ShopItems;
        for(int i = 0; i < stockList.Count; i++)
        {
            CItem currentItem = stockList[i];
            CItemTemplate temp = currentItem.m_itemTemplate;
            if(temp == null)
            {
                CUtilities.logDebug("can't find template " + currentItem.m_ServerInventoryID);
                continue;
            }
            shopItems.Add(currentItem.m_itemTemplate.getIconImage(m_currentGender));
        }

        // The load list puts stock icons first, then armour, weapons and other; each name gets the
        // 'Icons/' resource prefix.
        List<string> allItems = new List<string>();
        allItems.AddRange(shopItems);
        allItems.AddRange(armourItems);
        allItems.AddRange(weaponItems);
        allItems.AddRange(otherItems);
        for(int i = 0; i < allItems.Count; i++)
        {
            m_iconAtlasManager.AddTextureNameToLoadList("Icons/" + allItems[i]);
        }
        m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");

        if(DebugShop)
        {
            CUtilities.logDebug("AtlasFilled");
        }
    }

    /// <summary>
    /// Recomputes only the cell pitch, with the same formula Resize uses, leaving clip areas,
    /// origins and column count as they are.
    /// </summary>
    void resize()
    {
        SCALED_BOX_SEPARATION = (BOX_SIZE + BOX_SEPARATION) * CController.m_uiScaling;
    }

    /// <summary>
    /// Derives every layout value from the Screen size and CController.m_uiScaling. It applies them
    /// to the inventory clip, the shop clip and collider, and both scroll bars. Draw origins are
    /// measured from the top-left with y growing downward, while clip ranges are centred on the
    /// screen with y upward, hence the half-screen offsets and sign flips. Worked at 800x480 with
    /// scaling 1: pitch 60, inventory origin (510, 135.6), 4 columns, clip width 228, height 310.8,
    /// centre (200, -27).
    /// </summary>
    void Resize()
    {
        // Scales the fixed widgets by the UI scaling before the computed areas are applied.
        CController.resizeObject(m_objInvButtonContainer);
        CController.resizeObject(m_objLblGold);
        CController.resizeObject(m_objLblPlat);

        CController.resizeObject(m_objScrollInvent);
        CController.resizeObject(m_objShopInvent);

        CController.resizeObject(m_btnBack);
        SCALED_BOX_SEPARATION = (BOX_SIZE + BOX_SEPARATION) * CController.m_uiScaling;

        INVENTORY_DRAW_STARTX = (0.6f) * Screen.width + SCALED_BOX_SEPARATION / 2.0f;
        // Tests the room left to the right of the current column count. At 800 wide, 800 - (510 +
        // 3 * 60) = 110 exceeds one 60-pixel pitch, so a fourth column is added.
        if((Screen.width - (INVENTORY_DRAW_STARTX + (m_numColumns * SCALED_BOX_SEPARATION))) > SCALED_BOX_SEPARATION)
        {
            m_numColumns = 4;
        }

        INVENTORY_DRAW_STARTY = (0.22f) * Screen.height + SCALED_BOX_SEPARATION / 2.0f;

        // Width spans the pitches between the first and last column plus one box. Height runs from
        // the grid origin to 12% above the bottom edge, extended by half a box because the origins
        // are box centres.
        float widthOfClipArea = (m_numColumns - 1) * SCALED_BOX_SEPARATION + (BOX_SIZE * CController.m_uiScaling);
        float heightOfClipArea = Screen.height - INVENTORY_DRAW_STARTY + (BOX_SIZE * CController.m_uiScaling / 2) - 0.12f * Screen.height;

        // Converts to a centre point. The clip's left edge is the first box's left side, startX
        // minus half a box, shifted so the screen centre is zero. At 800x480: 510 - 400 + 114 - 24
        // = 200 and 240 - 135.6 - 155.4 + 24 = -27.
        float xPosOfClipArea = INVENTORY_DRAW_STARTX - Screen.width / 2 + widthOfClipArea / 2 - (BOX_SIZE * CController.m_uiScaling / 2);
        float yPosOfClipArea = Screen.height / 2 - INVENTORY_DRAW_STARTY - heightOfClipArea / 2 + (BOX_SIZE * CController.m_uiScaling / 2);

        m_pnlInventory.GetComponent<UIPanel>().clipRange = new Vector4(xPosOfClipArea, yPosOfClipArea, widthOfClipArea, heightOfClipArea);

        // Scroll bar widgets are sized in unscaled units, so the clip height is divided by the
        // scaling first.
        SetHeightOfInvScrollBar(heightOfClipArea / CController.m_uiScaling);

        // Shop list area: origin at 1% of the width and 12% of the height, width 45% of the
        // screen, height running to 3% above the bottom. At 800x480 with scaling 1 this gives
        // origin (38, 87.6) and a 360 by 402 clip centred at (-206, -24.6).
        BANK_DRAW_STARTX = (0.01f) * Screen.width + SCALED_BOX_SEPARATION / 2.0f;
        BANK_DRAW_STARTY = (0.12f) * Screen.height + SCALED_BOX_SEPARATION / 2.0f;

        widthOfClipArea = Screen.width * 0.45f;
        heightOfClipArea = Screen.height - BANK_DRAW_STARTY + (BOX_SIZE * CController.m_uiScaling / 2) - 0.03f * Screen.height;

        xPosOfClipArea = BANK_DRAW_STARTX - Screen.width / 2 + widthOfClipArea / 2 - (BOX_SIZE * CController.m_uiScaling / 2);
        yPosOfClipArea = Screen.height / 2 - BANK_DRAW_STARTY - heightOfClipArea / 2 + (BOX_SIZE * CController.m_uiScaling / 2);

        m_pnlShop.clipRange = new Vector4(xPosOfClipArea, yPosOfClipArea, widthOfClipArea, heightOfClipArea);

        // The panel's BoxCollider is matched to the clip area so its hit area covers the visible
        // list; its z centre and depth are left as they were.
        BoxCollider tempCollider = m_pnlShop.GetComponent<BoxCollider>();
        if(tempCollider != null)
        {
            tempCollider.center = new Vector3(xPosOfClipArea , yPosOfClipArea, tempCollider.center.z);
            tempCollider.size = new Vector3(widthOfClipArea, heightOfClipArea, tempCollider.size.z);
        }

        m_shopBaseWidth = widthOfClipArea / CController.m_uiScaling;

        SetHeightOfShopScrollBar(heightOfClipArea / CController.m_uiScaling);
    }


    /// <summary>
    /// Sets the backdrop sprite to the given height and both scroll bar widgets to that height
    /// minus the original gap between backdrop and bar, so the gap is kept. With a 300 backdrop and
    /// a 280 bar, a height of 310 gives a 310 backdrop and a 290 bar. Without a sprite, the bar
    /// takes the full height.
    /// </summary>
    private void SetHeightOfShopScrollBar(float height)
    {
        //Set the scroll bar initial height
        GameObject currentGameObject = CUtilities.RecursiveFind(m_objShopInvent, "imgScrollShopBack");
        UISprite currentSprite = currentGameObject.GetComponent<UISprite>();
        float totalDiff = 0;
        if(currentSprite != null)
        {
            Vector3 newScale = currentSprite.transform.localScale;
            newScale.y = height;
            totalDiff = currentSprite.height - m_scrollShop.backgroundWidget.height;
            currentSprite.height = (int)newScale.y;
        }

        Vector3 newScale2 = m_scrollShop.backgroundWidget.transform.localScale;
        newScale2.y = height - totalDiff;
        m_scrollShop.backgroundWidget.height = (int)newScale2.y;
        m_scrollShop.foregroundWidget.height = (int)newScale2.y;
    }

    /// <summary>
    /// Same sizing as SetHeightOfShopScrollBar, applied to the inventory scroll bar and its
    /// backdrop.
    /// </summary>
    private void SetHeightOfInvScrollBar(float height)
    {
        //Set the scroll bar initial height
        GameObject currentGameObject = CUtilities.RecursiveFind(m_objScrollInvent, "imgScrollInventBack");
        UISprite currentSprite = currentGameObject.GetComponent<UISprite>();
        float totalDiff = 0;
        if(currentSprite != null)
        {
            Vector3 newScale = currentSprite.transform.localScale;
            newScale.y = height;
            totalDiff = currentSprite.height - m_scrollInventory.backgroundWidget.height;
            currentSprite.height = (int)newScale.y;
        }

        Vector3 newScale2 = m_scrollInventory.backgroundWidget.transform.localScale;
        newScale2.y = height - totalDiff;
        m_scrollInventory.backgroundWidget.height = (int)newScale2.y;
        m_scrollInventory.foregroundWidget.height = (int)newScale2.y;
    }

    // Update is called once per frame
    void Update()
    {
        // Work deferred to the first frame. It resets the shop scroll view to its start and clears
        // the first-update flag so later refreshes may reset scroll views. It then turns on the
        // shop camera and reports the Shop screen as loaded.
        if(m_bFirstUpdate)
        {
            m_pnlShop.GetComponent<UIScrollView>().ResetPosition();

            m_bFirstUpdate = false;
            EnableCameras();

            m_game.screenFinishedLoading(CGame.GameScreen.Shop);
        }
    }

    /// <summary>
    /// Placeholder grid used when no game was found: 30 blank cells in rows of m_numColumns. It
    /// overwrites the global UI scaling with 1.5 and recomputes the pitch, but the origins and clip
    /// areas keep the values Resize computed before the change.
    /// </summary>
    private void LoadDefaultInvent()
    {
        CController.m_uiScaling = 1.5f;

        SCALED_BOX_SEPARATION = (BOX_SIZE + BOX_SEPARATION) * CController.m_uiScaling;

        for(int i = 0; i < 30; i++)
        {
            CIcon newIcon = new CIcon(this, "inv_rightboxiconbg", m_pnlInventory.gameObject, "inv_rightboxiconbg", i, 1, -1, ICON_TYPE.NONE, BOX_SIZE * CController.m_uiScaling, m_iconFont, true);

            Vector3 newPos = new Vector3(INVENTORY_DRAW_STARTX + (i % m_numColumns) * SCALED_BOX_SEPARATION, INVENTORY_DRAW_STARTY + (i / m_numColumns) * SCALED_BOX_SEPARATION, -2.0f);
            newIcon.setPosition(newPos);
            CUtilities.logDebug("i = " + i + "      :     newPos = " + newPos.ToString("F"));
            m_inventoryIcons.Add(newIcon);
        }
    }

    /// <summary>
    /// Placeholder stock used when no game was found: 20 rows of test data spaced 70 scaled units
    /// apart. Each row gets the same press, drag and click handlers as real rows, then the panel
    /// collider is fitted to the scroll view's content bounds.
    /// </summary>
    private void LoadDefaultStock()
    {
        int numIcons = 20;
        Vector3 startingPos = new Vector3(10, 10, -1);
        startingPos *= CController.m_uiScaling;
        float distBetween = 70 * CController.m_uiScaling;
        for(int i = 0; i < numIcons; i++)
        {
            GameObject shopItemObj = (GameObject)Resources.Load("Prefabs/objShopItem");
            GameObject temp = (GameObject)Instantiate(shopItemObj);
            ShopItem newIcon = temp.GetComponent<ShopItem>();
            if(m_pnlShop != null)
            {
                newIcon.transform.parent = m_pnlShop.transform;
            }
            newIcon.SetPos(new Vector3(startingPos.x, startingPos.y + i * distBetween, startingPos.z));
            newIcon.transform.localScale = new Vector3(1, 1, 1);

            newIcon.SetData("blue_glowstone", i + "new Name to test this is working", 5678, this);

            // Rows whose prefab has a background checkbox receive events through a UIEventListener
            // on it; otherwise the handlers are stored on the row's own delegate fields.
            if(newIcon.m_chkItemBack != null && newIcon.m_chkItemBack.gameObject != null)
            {
                UIEventListener.Get(newIcon.m_chkItemBack.gameObject).onDrag += ShopDragged;
                UIEventListener.Get(newIcon.m_chkItemBack.gameObject).onPress += ShopPressed;
                UIEventListener.Get(newIcon.m_chkItemBack.gameObject).onClick += ShopItemPressed;
            }
            else
            {
                newIcon.DragFunction = ShopDragged;
                newIcon.ClickFunction = ShopItemPressed;
                newIcon.PressFunction = ShopPressed;
            }

            newIcon.gameObject.layer = m_pnlShop.gameObject.layer;
            CController.resizeObject(newIcon.gameObject);
            m_shopStockIcons.Add(newIcon);
        }

        UIScrollView pnlScroll = m_pnlShop.GetComponent<UIScrollView>();
        if(pnlScroll != null)
        {
            pnlScroll.ResetPosition();
        }
        BoxCollider pnlCollider = m_pnlShop.GetComponent<BoxCollider>();

        if(pnlCollider != null && pnlScroll != null)
        {
            // The collider takes the content bounds, with its centre offset 40 units in z and its
            // z size set to 1.
            Bounds pnlBounds = pnlScroll.bounds;
            Vector3 pnlCenter = pnlBounds.center;
            pnlCenter.z += 40;
            Vector3 pnlSize = pnlBounds.size;
            CUtilities.logDebug("shopSize = " + pnlSize.ToString("F"));
            pnlSize.z = 1;
            pnlCollider.center = pnlCenter;
            pnlCollider.size = pnlSize;
        }
    }

    /// <summary>
    /// Destroys the GameObject of every stock row and empties the list.
    /// </summary>
    private void ClearShopItems()
    {
        for(int i = 0; i < m_shopStockIcons.Count; i++)
        {
            Destroy(m_shopStockIcons[i].gameObject);
            m_shopStockIcons[i] = null;
        }
        m_shopStockIcons.Clear();
    }

    /// <summary>
    /// Rebuilds the stock rows from CurrentShopData, keeping rows whose template ID is still
    /// stocked and destroying the rest. Matching takes the first unused old row with the same ID,
    /// so two stock entries with one ID reuse two rows or create a second one. Rows are placed by
    /// stock index, so an entry skipped for a missing template leaves an empty slot one spacing
    /// high. The selection survives only when the new entry uses the very same template instance.
    /// </summary>
    private void RefreshShopStock()
    {
        if(m_game == null)
        {
            return;
        }
        // Remembers the selected template, because the selection is cleared and rows may be
        // replaced during the rebuild.
        CItemTemplate selectedItem = null;
        if(m_selectedShopItem != null)
        {
            selectedItem = m_selectedShopItem.ItemTemplate;
        }
        m_selectedShopItem = null;

        // Copy of the previous rows. Matches are taken out of it as they are reused, so whatever
        // remains at the end is destroyed.
        List<ShopItem> oldItems = new List<ShopItem>(m_shopStockIcons);
        m_shopStockIcons.Clear();


        ShopData shopData = m_game.CurrentShopData;


        List<CItem> stockList = shopData.ShopItems;
        Vector3 startingPos = new Vector3(10, 10, -10);
        startingPos *= CController.m_uiScaling;
        float distBetween = 70 * CController.m_uiScaling;

        for(int i = 0; i < stockList.Count; i++)
        {
            CItem currentItem = stockList[i];
            CItemTemplate temp = currentItem.m_itemTemplate;
            if(temp == null)
            {
                continue;
            }
            bool useExisting = false;
            GameObject shopItemObj = null;
            ShopItem newIcon = null;
            for(int j = 0; j < oldItems.Count && shopItemObj == null; j++)
            {
                ShopItem oldItem = oldItems[j];

                if(oldItem.ItemTemplate != null && oldItem.ItemTemplate.GetID() == temp.GetID())
                {
                    shopItemObj = oldItem.gameObject;
                    newIcon = oldItem;
                    oldItems.Remove(oldItem);
                    useExisting = true;
                }
            }
            if(shopItemObj == null)
            {
                shopItemObj = (GameObject)Instantiate(m_shopItemTemplate);
            }
            
            // Only new rows need parenting, scaling and their template; a reused row already has a
            // template with the same ID.
            if(newIcon == null)
            {
                newIcon = shopItemObj.GetComponent<ShopItem>();
                if(m_pnlShop != null)
                {
                    newIcon.transform.parent = m_pnlShop.transform;
                }
                newIcon.transform.localScale = new Vector3(1, 1, 1);

                newIcon.SetTemplate(temp);
            }
            global::GENDER currentGender = m_currentGender;
         
            // Position and display data are refreshed on every row, reused or new, so price, name
            // and order follow the latest stock.
            newIcon.SetPos(new Vector3(startingPos.x, startingPos.y + i * distBetween, startingPos.z));
            newIcon.SetData(temp.getIconImage(currentGender), temp.getName(), temp.m_currentShopSellPrice, this);
            
            // Handlers are attached only to new rows. A reused row already has them, and adding
            // them again with += would make each event run twice.
            if(!useExisting)
            {
                if(newIcon.m_chkItemBack != null && newIcon.m_chkItemBack.gameObject != null)
                {
                    UIEventListener.Get(newIcon.m_chkItemBack.gameObject).onDrag += ShopDragged;
                    UIEventListener.Get(newIcon.m_chkItemBack.gameObject).onPress += ShopPressed;
                    UIEventListener.Get(newIcon.m_chkItemBack.gameObject).onClick += ShopItemPressed;
                }
                else
                {
                    newIcon.DragFunction = ShopDragged;
                    newIcon.ClickFunction = ShopItemPressed;
                    newIcon.PressFunction = ShopPressed;
                }
            

                newIcon.SetShopWidth(m_shopBaseWidth);
                newIcon.gameObject.layer = m_pnlShop.gameObject.layer;
                CController.resizeObject(newIcon.gameObject);
            }
            // Compares template references, not IDs.
            if((object)selectedItem == (object)temp)
            {
                m_selectedShopItem = newIcon;
            }

            m_shopStockIcons.Add(newIcon);
        }

        for(int i = 0; i < oldItems.Count; i++)
        {
            ShopItem oldItem = oldItems[i];
            Destroy(oldItem.gameObject);
            oldItems[i] = null;
        }
        oldItems.Clear();

        // Resetting the scroll view recalculates it for the new content but moves it to the start.
        // The saved scrollValue is written back so the list stays where the player left it. Before
        // the first Update, the reset is left to Update.
        UIScrollView pnlScroll = m_pnlShop.GetComponent<UIScrollView>();
        if(pnlScroll != null)
        {
            float scrollval = m_scrollShop.scrollValue;
            if(!m_bFirstUpdate)
            {
                pnlScroll.ResetPosition();
            }
            m_scrollShop.scrollValue = scrollval;
        }
        BoxCollider pnlCollider = m_pnlShop.GetComponent<BoxCollider>();

        // Dragging is disabled when the content is shorter than the clip height (the clip's w),
        // since there is nothing to scroll. The same flag also blocks lifting rows for a drag
        // purchase.
        if(pnlCollider != null && pnlScroll != null)
        {
            Bounds pnlBounds = pnlScroll.bounds;
            Vector3 pnlCenter = pnlBounds.center;
            pnlCenter.z += 40;
            Vector3 pnlSize = pnlBounds.size;
            CUtilities.logDebug("shopSize = " + pnlSize.ToString("F"));
            pnlSize.z = 1;
            pnlCollider.center = pnlCenter;
            pnlCollider.size = pnlSize;

            if(pnlSize.y < m_pnlShop.clipRange.w)
            {
                m_dragEnabled = false;
            }
            else
            {
                m_dragEnabled = true;
            }
        }

        // Reapplies the highlights: the surviving row is marked, or every row is cleared when
        // nothing matched.
        SelectShopItem(m_selectedShopItem);
    }

    /// <summary>
    /// Rebuilds the grid from the bag for the current filter, packing matching items into
    /// consecutive slots so items of other categories leave no gaps. An existing icon is reused
    /// when it has the same server id and the same texture name, so a changed icon image produces a
    /// fresh icon. Filler blanks then complete the grid, and old icons that were not reused are
    /// destroyed.
    /// </summary>
    private void RefreshInventory()
    {
        if(m_game == null)
        {
            return;
        }
        List<CIcon> oldIcons = new List<CIcon>(m_inventoryIcons);
        m_inventoryIcons.Clear();

        FILTER_TYPE filter = m_currentInventFilter;

        int counter = 0;

        m_bagInventory = m_game.m_playersInvent;

        for(int i = 0; i < m_bagInventory.m_InventoryItems.Count; i++)
        {
            CItem currentItem = m_bagInventory.m_InventoryItems[i];
            CItemTemplate temp = currentItem.m_itemTemplate;
            if(temp == null)
            {
                CUtilities.logDebug("can't find template " + currentItem.m_ServerInventoryID);
                continue;
            }
            bool addItem = false;
            if(filter == FILTER_TYPE.WEAPONS)
            {
                if(temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_OFFHAND || temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_MAINHAND)
                {
                    addItem = true;
                }
            }
            else if(filter == FILTER_TYPE.ARMOUR)
            {
                if(temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_LEGS || temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_TORSO || temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HEAD || temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_FEET || temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HANDS)
                {
                    addItem = true;
                }
            }
            else if(filter == FILTER_TYPE.OTHER)
            {
                if(temp.m_EquipSlot >= CInventory.EQUIP_SLOT.SLOT_MIN_NON_EQUIPABLE || temp.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
                {
                    addItem = true;
                }
            }

            if(addItem)
            {
                // futureRemove is the same list object as oldIcons, so removing from it keeps the
                // reused icon out of the destroy pass below.
                List<CIcon> futureRemove = oldIcons;
                CIcon newIcon = CIcon.GetIconForServerID(currentItem.m_ServerInventoryID, oldIcons);
                if(newIcon != null)
                {
                    string newTexName = currentItem.m_itemTemplate.getIconImage(m_currentGender);
                    if(newIcon.m_textureName == newTexName)
                    {
                        futureRemove.Remove(newIcon);

                        newIcon.SetNumber(currentItem.m_number);
                        // A reused icon gets its new slot index and stack count; its position is
                        // set just below, like a new icon's.
                        newIcon.m_index = counter;
                    }
                    else
                    {
                        newIcon = null;
                    }
                }

                if(newIcon == null)
                {
                    newIcon = new CIcon(this, currentItem.m_itemTemplate.getIconImage(m_currentGender), m_pnlInventory.gameObject, "inv_rightboxiconbg", counter, currentItem.m_number, currentItem.m_ServerInventoryID, ICON_TYPE.INVENTORY, BOX_SIZE * CController.m_uiScaling, m_iconFont, true);
                }

                newIcon.setPosition(new Vector3(INVENTORY_DRAW_STARTX + (counter % m_numColumns) * SCALED_BOX_SEPARATION, INVENTORY_DRAW_STARTY + (counter / m_numColumns) * SCALED_BOX_SEPARATION, m_iconDepth));
                counter++;
                m_inventoryIcons.Add(newIcon);
            }
        }

        // Pads with blank cells until there are at least four rows and the last row is full. With
        // 4 columns, 6 items pad to 16 cells and 17 items pad to 20.
        while(counter < (4 * m_numColumns) || (counter % m_numColumns != 0))
        {
            string blankbg = "inv_rightboxiconbg";
            List<CIcon> futureRemove = oldIcons;
            // Blanks carry server id -1, so old blanks are found and reused the same way as item
            // icons.
            CIcon newIcon = CIcon.GetIconForServerID(-1, oldIcons);
            if(newIcon != null)
            {
                if(newIcon.m_textureName == blankbg)
                {
                    futureRemove.Remove(newIcon);

                    newIcon.m_index = counter;
                }
                else
                {
                    newIcon = null;
                }
            }
            
            if(newIcon == null)
            {
                newIcon = new CIcon(this, "", m_pnlInventory.gameObject, blankbg, counter, 1, -1, ICON_TYPE.NONE, BOX_SIZE * CController.m_uiScaling, m_game.m_NumberFont, true);
            }
            newIcon.setPosition(new Vector3(INVENTORY_DRAW_STARTX + (counter % m_numColumns) * SCALED_BOX_SEPARATION, INVENTORY_DRAW_STARTY + (counter / m_numColumns) * SCALED_BOX_SEPARATION, -2.0f));
            counter++;
            m_inventoryIcons.Add(newIcon);
        }

        for(int i = 0; i < oldIcons.Count; i++)
        {
            oldIcons[i].Destroy();
        }

        // Same scroll restore as in RefreshShopStock: reset for the new content, then put the
        // saved scroll value back.
        UIScrollView pnlScroll = m_pnlInventory.GetComponent<UIScrollView>();
        if(pnlScroll != null)
        {
            float scrollval = m_scrollInventory.scrollValue;
            if(!m_bFirstUpdate)
            {
                pnlScroll.ResetPosition();
            }
            m_scrollInventory.scrollValue = scrollval;
        }
        BoxCollider pnlCollider = m_pnlInventory.GetComponent<BoxCollider>();

        // Unlike the shop panel's collider, this collider is left alone before the first Update.
        if(!m_bFirstUpdate && pnlCollider != null && pnlScroll != null)
        {
            Bounds pnlBounds = pnlScroll.bounds;
            Vector3 pnlCenter = pnlBounds.center;
            pnlCenter.z += 40;
            Vector3 pnlSize = pnlBounds.size;
            CUtilities.logDebug("invSize = " + pnlSize.ToString("F"));
            pnlSize.z = 1;
            pnlCollider.center = pnlCenter;
            pnlCollider.size = pnlSize;
        }
    }

    /// <summary>
    /// Full refresh of the screen. It refills the atlas so newly appearing icons have textures and
    /// updates the gold and platinum labels. It then rebuilds the stock rows and the grid.
    /// </summary>
    internal void layout()
    {
        FillAtlasManager();

        if(m_game != null)
        {
            if(m_lblGold != null)
            {
                m_lblGold.text = m_game.m_playersInvent.m_coins.ToString();

            }
            if(m_lblPlat != null)
            {
                m_lblPlat.text = m_game.m_playersInvent.m_platCoins.ToString();
            }
        }

        RefreshShopStock();
        RefreshInventory();
    }

    void SetNewShopStock(List<CItem> m_newStock)
    {

    }

    

    //These three functions are hacked together to work around
    //the limitations of all icon's being attached to one outer
    //object.
    void ShopPressed(GameObject go, bool down)
    {
        // A press starts a new gesture by clearing the drag tally and flag. A release hands any
        // floating shop icon to IconUp, which starts a purchase when it landed on the inventory.
        // Either way, the floating icon is then destroyed here.
        if(down)
        {
            CUtilities.logDebug("down == true");
            m_totalDrag = new Vector2(0, 0);
            m_dragging = false;
        }
        else
        {
            if(m_dragShopIcon != null)
            {
                if(m_dragShopIcon.m_iconHandler != null)
                {
                    IconUp(m_dragShopIcon.m_iconHandler.gameObject);
                    CUtilities.logDebug("down == IconUp");
                }
            }
            CUtilities.logDebug("down == false");
        }

        if(m_dragShopIcon != null)
        {
            m_dragShopIcon.Destroy();
            m_dragShopIcon = null;
        }
    }
    /// <summary>
    /// Turns drag events on a shop row into list scrolling or a purchase drag. While no floating
    /// icon exists, vertical motion scrolls the list, and the gesture is classified the first time
    /// a tally crosses a threshold. Example: deltas (12,2), (10,3) and (11,1) total 33 across and 6
    /// down, so on the third event the row is selected and a floating icon is made. Once that icon
    /// exists, further deltas move it through IconDragged.
    /// </summary>
    void ShopDragged(GameObject go, Vector2 delta)
    {
        UIScrollView pnlScroll = m_pnlShop.GetComponent<UIScrollView>();

        m_totalDrag.x += Math.Abs(delta.x);
        m_totalDrag.y += Math.Abs(delta.y);



        if(pnlScroll != null && m_dragShopIcon == null && m_dragEnabled)
        {
            // Horizontal motion is dropped so the list scrolls only vertically, normalised by the
            // screen height.
            Vector2 newDrag = delta;
            newDrag.x = 0;
            CUtilities.ManualDrag(pnlScroll, newDrag / m_screenSize.y);

            
            if(!m_dragging)
            {
                if(m_totalDrag.x > m_dragThresholdX && m_totalDrag.y < m_dragThresholdY)
                {
                    ShopItem newIcon = null;
                    for(int i = 0; i < m_shopStockIcons.Count && newIcon == null; i++)
                    {
                        ShopItem currentIcon = m_shopStockIcons[i];
                        if(currentIcon.m_chkItemBack.gameObject == go)
                        {
                            newIcon = currentIcon;
                            if(newIcon.ItemTemplate != null)
                            {
                                CUtilities.logDebug(newIcon.ItemTemplate.getName() + " shop item pressed");
                            }
                        }
                    }

                    if(newIcon != null)
                    {
                        SelectShopItem(newIcon);
                        m_dragging = true;
                        CItemTemplate temp = newIcon.ItemTemplate;

                        CIcon dragIcon = null;

                        // Rows without a template still get a floating icon, shown with the blank
                        // cell texture.
                        if(temp != null)
                        {
                            dragIcon = new CIcon(this, temp.getIconImage(m_currentGender), m_pnlDragItemLayer.gameObject, "", -1, 1, -1, ICON_TYPE.NONE, BOX_SIZE * CController.m_uiScaling, m_iconFont, true);
                        }
                        else
                        {
                            dragIcon = new CIcon(this, "inv_rightboxiconbg", m_pnlDragItemLayer.gameObject, "", -1, 1, -1, ICON_TYPE.NONE, BOX_SIZE * CController.m_uiScaling, m_iconFont, true);
                        }
                        Vector3 currentLocalPos = newIcon.gameObject.transform.localPosition;

                        // The pointer y is flipped to a top-left origin, matching how the grid
                        // positions are measured, and z -15 puts the icon in front.
                        Vector3 curPointerPos = CGame.getPointerPos();
                        curPointerPos.z = -15;
                        curPointerPos.y = Screen.height - curPointerPos.y;

                        Vector3 iconPos = curPointerPos;

                        m_dragShopIcon = dragIcon;
                        dragIcon.setPosition(iconPos);

                        CUtilities.logDebug("creating m_dragShopIcon pos:" + currentLocalPos.ToString("F"));
                    }

                }
                else if(m_totalDrag.y > m_dragThresholdY)
                {
                    m_dragging = true;
                }
            }
            
        }
        else if(m_dragShopIcon != null)
        {
            IconDragged(m_dragShopIcon.m_iconHandler.gameObject, delta);
        }
    }
    /// <summary>
    /// A plain click, with no floating icon and no classified drag, selects the touched row and
    /// opens the buy popup for it. The temporary CItem carries the template ID as its server id,
    /// which is what the buy handlers expect. A click that ends a drag only clears m_dragging and
    /// keeps the current selection. If no row matches the clicked object, every row is deselected.
    /// </summary>
    void ShopItemPressed(GameObject button)
    {
        CUtilities.logDebug("ShopItemPressed");
        ShopItem newIcon = null;
        if((m_dragShopIcon == null) && !m_dragging)
        {
            for(int i = 0; i < m_shopStockIcons.Count && newIcon == null; i++)
            {
                ShopItem currentIcon = m_shopStockIcons[i];
                if(currentIcon.m_chkItemBack.gameObject == button)
                {
                    newIcon = currentIcon;
                    if(newIcon.ItemTemplate != null)
                    {
                        CUtilities.logDebug(newIcon.ItemTemplate.getName() + " shop item pressed");
                        CItem item = new CItem(newIcon.ItemTemplate);
                        item.m_ServerInventoryID = newIcon.ItemTemplate.GetID();
                        setupPopup(item, false, true);
                    }
                }
            }
        }
        else
        {
            m_dragging = false;

            newIcon = m_selectedShopItem;
        }

        SelectShopItem(newIcon);
    }
    /// <summary>
    /// Marks only the given row as Selected; passing null clears every highlight.
    /// </summary>
    private void SelectShopItem(ShopItem selectedItem)
    {
        m_selectedShopItem = selectedItem;

        for(int i = 0; i < m_shopStockIcons.Count; i++)
        {
            ShopItem currentIcon = m_shopStockIcons[i];

            if(currentIcon != null)
            {
                if(currentIcon == m_selectedShopItem)
                {
                    currentIcon.Selected = true;
                }
                else
                {
                    currentIcon.Selected = false;
                }
            }
            else
            {
                CUtilities.logDebug("null shop item, waaaaaat");
            }
        }
     }

    /// <summary>
    /// Sets the three toggles so only the chosen one is on, scrolls the grid to the top and
    /// rebuilds it.
    /// </summary>
    internal void setInventoryFilter(FILTER_TYPE newFilter)
    {
        CUtilities.logDebug("setInventoryFilter:" + newFilter.ToString() + " check");

        if(newFilter == FILTER_TYPE.WEAPONS)
        {
            m_chkWeapon.GetComponent<UIToggle>().value = true;
            m_chkArmour.GetComponent<UIToggle>().value = false;
            m_chkOther.GetComponent<UIToggle>().value = false;
        }
        else if(newFilter == FILTER_TYPE.ARMOUR)
        {
            m_chkWeapon.GetComponent<UIToggle>().value = false;
            m_chkArmour.GetComponent<UIToggle>().value = true;
            m_chkOther.GetComponent<UIToggle>().value = false;
        }
        else if(newFilter == FILTER_TYPE.OTHER)
        {
            m_chkWeapon.GetComponent<UIToggle>().value = false;
            m_chkArmour.GetComponent<UIToggle>().value = false;
            m_chkOther.GetComponent<UIToggle>().value = true;
        }
        m_scrollInventory.scrollValue = 0;
        m_currentInventFilter = newFilter;
        RefreshInventory();
    }

    /// <summary>
    /// The lifted icon is checked first, because IconPressed has swapped it out of m_inventoryIcons
    /// for a placeholder. Returns null when the object belongs to no known icon.
    /// </summary>
    internal CIcon getIcon(GameObject gameObject)
    {
        if(m_draggingIcon != null && gameObject == m_draggingIcon.m_ImageObject)
            return m_draggingIcon;

        for(int i = 0; i < m_inventoryIcons.Count; i++)
        {
            if(m_inventoryIcons[i].m_ImageObject == gameObject)
            {
                return m_inventoryIcons[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Puts a dropped inventory icon back in its slot, discarding the placeholder, when the bag
    /// still holds its item. If no bag item has its server id, the icon is destroyed instead.
    /// </summary>
    private void ReturnIconToStartPos(CIcon icon)
    {
        CUtilities.logDebug("ReturnIconToStartPos");
        int server_id = icon.m_server_id;
        int oldIndex = icon.m_index;
        if(m_bagInventory != null && m_bagInventory.getItemFromServerID(server_id) != null)
        {
            CIcon temp = ReplaceIconInInventoryAtIndex(icon, oldIndex);
            temp.Destroy();
        }
        else
        {//null only happens when the item is sold
            icon.Destroy();
            icon = null;
        }        
    }

    /// <summary>
    /// Puts the icon back into the slot named by its own m_index, at that slot's current position
    /// and on the inventory panel. It returns the icon it displaced so the caller can destroy it.
    /// Nothing changes, and null is returned, when the list has no more than index entries.
    /// </summary>
    internal CIcon ReplaceIconInInventoryAtIndex(CIcon icon, int index)
    {
        CIcon retVal = null;
        if(m_inventoryIcons.Count > index)
        {
            int server_id = icon.m_server_id;
            int oldIndex = icon.m_index;

            icon.deSelect(m_pnlInventory.gameObject);
            
            Vector3 newPos = m_inventoryIcons[oldIndex].GetPosition();
            icon.setPosition(newPos);

            retVal = m_inventoryIcons[oldIndex];

            m_inventoryIcons[oldIndex] = icon;
        }

        return retVal;
    }

    /// <summary>
    /// Reports the shop's own GameObject as the object holding its buttons.
    /// </summary>
    public GameObject ButtonContainingObject
    {
        get { return this.gameObject; }
    }


    /// <summary>
    /// Back returns to the game screen and each filter toggle switches the grid filter; other
    /// buttons are ignored.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        if(button == m_btnBack)
        {
            if(m_game != null)
            {
                m_game.setNextScreen(CGame.GameScreen.Game);
            }
        }
        else if(button == m_chkArmour)
        {
            setInventoryFilter(FILTER_TYPE.ARMOUR);
        }
        else if(button == m_chkWeapon)
        {
            setInventoryFilter(FILTER_TYPE.WEAPONS);
        }
        else if(button == m_chkOther)
        {
            setInventoryFilter(FILTER_TYPE.OTHER);
        }
    }

    /// <summary>
    /// Requests one unit, and only when the ID matches the selected row, so a request for any other
    /// item sends nothing.
    /// </summary>
    internal void BuyItem(int itemID)
    {
        if(m_game != null && m_selectedShopItem != null && m_selectedShopItem.ItemTemplate.GetID() == itemID)
        {
            m_game.m_controller.m_networkManager.ShopNetworkHandler.requestBuyItem(m_selectedShopItem.ItemTemplate.GetID(),
                m_game.CurrentShopData.NpcID,
                m_game.CurrentShopData.ShopID, 1);
        }
    }

    /// <summary>
    /// Sells one unit by server id. An important item instead opens the warning popup with a
    /// one-unit copy, and the request waits for the Yes answer.
    /// </summary>
    internal void SellItem(int itemID)
    {
        if(m_game != null)
        {
            CItem theItem = m_bagInventory.getItemFromServerID(itemID);
            if(theItem != null)
            {
                if(!theItem.m_itemTemplate.m_importantItem)
                {
                    m_game.m_controller.m_networkManager.ShopNetworkHandler.requestSellItem(theItem,
                        m_game.CurrentShopData.NpcID,
                        m_game.CurrentShopData.ShopID,
                        1);
                }
                else
                {
                    CItem itemVersion = new CItem(theItem);
                    itemVersion.m_number = 1;
                    ShowImportantItemPopup(true, itemVersion);
                }
            }
        }
    }

    internal void CancelActionOnItem(int itemID)
    {
    }

    /// <summary>
    /// Maps a dropped icon's position to a grid slot and acts on it. Example at pitch 60, origin
    /// (510, 135.6), 4 columns and no scroll offset: a drop at (575, 200) gives column (575 - 510 +
    /// 30) / 60 = 1 and row (200 - 135.6 + 30) / 60 = 1, so slot 5. Returns -1 when the drop is
    /// left of or above the grid, so the caller returns the icon; any other value means this method
    /// has handled it.
    /// </summary>
    private int CheckDragInv(CIcon icon)
    {
        int retVal = -1;
        Vector3 pos = icon.GetPosition();
        // convert to local coords...
        float yOff = m_pnlInventory.gameObject.transform.localPosition.y;

        CUtilities.logDebug("CheckDragInv:");
        if(pos.x > INVENTORY_DRAW_STARTX - SCALED_BOX_SEPARATION / 2.0f && pos.y > INVENTORY_DRAW_STARTY - SCALED_BOX_SEPARATION / 2.0f)
        {

            int xCol = (int)((pos.x - INVENTORY_DRAW_STARTX + SCALED_BOX_SEPARATION / 2.0f) / SCALED_BOX_SEPARATION);
            int yCol = (int)((pos.y - INVENTORY_DRAW_STARTY + SCALED_BOX_SEPARATION / 2.0f + yOff) / SCALED_BOX_SEPARATION);

            retVal = xCol + yCol * m_numColumns;
            CUtilities.logDebug("row=" + yCol + ",column=" + xCol);
            // Dropping on its own slot, or past the last cell, restores the lifted icon into its
            // slot in place of the placeholder. Only a drop on its own slot counts as a click and
            // opens the sell popup for that item.
            if(retVal == icon.m_index || retVal >= m_inventoryIcons.Count)
            {
                CUtilities.logDebug("hasn't moved");
                m_inventoryIcons[icon.m_index].Destroy();
                m_inventoryIcons[icon.m_index] = m_draggingIcon;
                m_draggingIcon.deSelect(m_pnlInventory.gameObject);
                m_draggingIcon.setPosition(new Vector3(INVENTORY_DRAW_STARTX + (icon.m_index % m_numColumns) * SCALED_BOX_SEPARATION, INVENTORY_DRAW_STARTY + (icon.m_index / m_numColumns) * SCALED_BOX_SEPARATION, m_iconDepth));

                //This was just a click not a drag. Tell it to open a popup
                if(retVal == icon.m_index && m_game != null)
                {
                    CInventory masterInv = m_game.m_playersInvent;
                    CItem toShowItem = masterInv.getItemFromServerID(icon.m_server_id);
                    setupPopup(toShowItem, true, false);
                }
                m_draggingIcon = null;
            }
            else
            {
                // A drop on another slot swaps through the inventory by server ids, and the grid
                // is then rebuilt from the updated inventory instead of icons being moved here.
                CUtilities.logDebug("swapped with index " + retVal);

                int server_id = m_draggingIcon.m_server_id;
                m_draggingIcon.deSelect(m_pnlInventory.gameObject);

                //I'm fairly certain it's okay to just delegate to the m_playersInvent
                m_game.m_playersInvent.swapSlotsWithServerIDs(m_game.m_controller, server_id, m_inventoryIcons[retVal].m_server_id);

                m_draggingIcon.Destroy();
                m_draggingIcon = null;

                RefreshInventory();
            }
        }
        return retVal;
    }
    /// <summary>
    /// Replaces any open item popup with one for the given item, anchored to the 'shopAnchor'
    /// object, with use, drop, equip and unequip hidden. A sell popup shows m_currentShopBuyPrice,
    /// and a buy popup shows m_currentShopSellPrice, the price ShowBuyNumItem charges. Does nothing
    /// for a null item.
    /// </summary>
    void setupPopup(CItem item, bool canSell, bool canBuy)
    {
        if(item == null)
        {
            return;
        }
        if(m_itemPopup != null)
        {
            m_itemPopup.Destroy();
            m_itemPopup = null;
        }
        m_itemPopup = new CItemPopup(m_game, this, GameObject.Find("shopAnchor"), item.m_itemTemplate, 0, 0, item.m_ServerInventoryID, BOX_SIZE);
        m_itemPopup.showUse(false);
        m_itemPopup.showDrop(false);
        m_itemPopup.showBuy(canBuy);
        m_itemPopup.showSell(canSell);
        if(canSell)
        {
            m_itemPopup.SetPrice(item.m_itemTemplate.m_currentShopBuyPrice);
            m_itemPopup.showPrice(true);
        }
        else if(canBuy)
        {
            m_itemPopup.SetPrice(item.m_itemTemplate.m_currentShopSellPrice);
            m_itemPopup.showPrice(true);
        }
        else
        {
            m_itemPopup.showPrice(false);
        }
        m_itemPopup.showEquip(false);
        m_itemPopup.showUnequip(false);
        m_itemPopup.setLayer(10);
    }

    /// <summary>
    /// Closes the item popup and the important-item popup, then asks for a sale count from 1 to the
    /// stack size. The box is tagged with the item's server id for NumBox_ConfirmPressed.
    /// </summary>
    private void ShowSellNumItem(bool in_bool, CItem theItem)
    {

        if(m_itemPopup != null)
        {
            closePopup();
        }
        int max = 0;
        if(in_bool)
        {
            ShowImportantItemPopup(false, null);
            CUtilities.logDebug("ShowNumItem attempting to open");
            max = theItem.m_number;
            m_sellNumbox.Open(1, max, "How many of this item do you with to sell?", 1, theItem.m_ServerInventoryID);
        }
        else
        {
            m_sellNumbox.Close();
        }
    }

    /// <summary>
    /// Closes the item popup and asks for a purchase count capped by what the player can afford:
    /// floor(coins / price), so 250 coins at 60 each allow 4. A price of 0 or less leaves the cap
    /// at 1, and a player short of one unit gets 0. The box is tagged with the template ID, which
    /// NumBox_ConfirmPressed compares with the selected row.
    /// </summary>
    private void ShowBuyNumItem(bool in_bool, CItemTemplate itemTemplate)
    {
        if(m_itemPopup != null)
        {
            closePopup();
        }
        int max = 0;
        if(in_bool)
        {
            max = 1;
            int playerCoins = 0;
            int itemCost = 1;
            if(m_game != null && itemTemplate != null)
            {
                playerCoins = m_game.m_playersInvent.getCoins();
                itemCost = itemTemplate.m_currentShopSellPrice;
            }

            if(itemCost > 0)
            {
                max = (int)Math.Floor((float)playerCoins / (float)itemCost);
            }

            m_buyNumbox.Open(1, max, "How many of this item do you with to buy?", 1, itemTemplate.GetID());

            if(m_itemPopup != null)
            {
                closePopup();
            }
        }
        else
        {
            m_buyNumbox.Close();
        }
    }

    public void NumBox_NumberChanged(ref int newNumber, UI_NumBox numBox)
    {

    }

    /// <summary>
    /// For the sell box, the item is looked up again by the box's id, and the sale goes ahead only
    /// if the stack still holds the chosen count. An important item is routed to the warning popup
    /// with a copy of that count. For the buy box, the id must still match the selected row, and
    /// the count is checked again against current coins, so no request is sent for more than the
    /// coins now cover.
    /// </summary>
    public void NumBox_ConfirmPressed(int finalValue, UI_NumBox numBox)
    {
        if(numBox == m_sellNumbox)
        {
            if(m_game != null)
            {
                CItem toSell = m_bagInventory.getItemFromServerID(numBox.InfoID);
                if(toSell != null && toSell.m_number >= finalValue)
                {
                    if(!toSell.m_itemTemplate.m_importantItem)
                    {
                        m_game.m_controller.m_networkManager.ShopNetworkHandler.requestSellItem(toSell,
                            m_game.CurrentShopData.NpcID,
                            m_game.CurrentShopData.ShopID,
                            finalValue);
                    }
                    else
                    {
                        CItem itemVersion = new CItem(toSell);
                        itemVersion.m_number = finalValue;
                        ShowImportantItemPopup(true, itemVersion);
                    }
                }
            }
        }
        else if(numBox == m_buyNumbox)
        {
            if(m_selectedShopItem != null && m_selectedShopItem.ItemTemplate != null && numBox.InfoID == m_selectedShopItem.ItemTemplate.GetID())
            {
                CItemTemplate itemTemplate = m_selectedShopItem.ItemTemplate;
                int max = 1;
                int playerCoins = 0;
                int itemCost = 1;
                if(m_game != null && itemTemplate != null)
                {
                    playerCoins = m_game.m_playersInvent.getCoins();
                    itemCost = itemTemplate.m_currentShopSellPrice;
                }

                if(itemCost > 0)
                {
                    max = (int)Math.Floor((float)playerCoins / (float)itemCost);
                }

                if(finalValue <= max)
                {
                    if(m_game != null)
                    {
                        m_game.m_controller.m_networkManager.ShopNetworkHandler.requestBuyItem(
                            m_selectedShopItem.ItemTemplate.GetID(),
                            m_game.CurrentShopData.NpcID,
                            m_game.CurrentShopData.ShopID,
                            finalValue);
                    }
                }
            }
        }
    }

    public void NumBox_CancelPressed(UI_NumBox numBox)
    {
    }

    public void NumBox_BoxClosed(UI_NumBox numBox)
    {
    }

    /// <summary>
    /// Lifts an inventory icon: it moves to the drag layer at z -15, and a blank placeholder (index
    /// -1, count 0) takes its slot so the grid keeps its shape. The old panel is saved before
    /// select() moves the icon, so IconDragged can skip the first delta. For an object that is no
    /// known icon, m_draggingIcon becomes null.
    /// </summary>
    public void IconPressed(GameObject gameObject)
    {
        
        CIcon icon = getIcon(gameObject);       

        m_draggingIcon = icon;
        if(icon != null)
        {
            m_dragIconOldPanel = icon.m_uiTexture.panel;
            Vector3 startPos = icon.m_pos;
            icon.select(m_pnlDragItemLayer.gameObject);
            if(m_inventoryIcons.Contains(icon))
            {
                CIcon tempIcon = new CIcon(this, "", m_dragIconOldPanel.gameObject, "inv_rightboxiconbg", -1, 0, -1, ICON_TYPE.NONE, BOX_SIZE * CController.m_uiScaling, m_iconFont, true);
                tempIcon.setPosition(startPos);
                m_draggingIcon = icon;

                m_inventoryIcons[icon.m_index] = tempIcon;
                Vector3 pos = m_draggingIcon.GetPosition();
                m_draggingIcon.setPosition(new Vector3(pos.x, pos.y, -15.0f));
            }
        }
    }

    /// <summary>
    /// Decides what a drop means from which panel's clip area contains the icon, testing the shop
    /// panel first. An inventory icon (index 0 or more) on the shop starts a sale and goes back to
    /// its slot. The floating shop icon (index -1) on the inventory starts buying the selected row.
    /// An inventory icon on the inventory goes to CheckDragInv, and an icon outside both panels is
    /// returned.
    /// </summary>
    public void IconUp(GameObject gameObject)
    {
        CIcon icon = m_draggingIcon;
        if(m_dragShopIcon != null)
        {
            icon = m_dragShopIcon;
        }
        if(icon != null)
        {
            Vector3 pos = icon.getLocalPosition();
            float iconSize = ((BOX_SIZE) * CController.m_uiScaling);
            UIPanel oldPanel = null;
            float panelLeft = 0;
            float panelRight = 0;
            float panelBottom = 0;
            float panelTop = 0;
            if(m_pnlShop != null)
            {
                Vector4 shopClip = m_pnlShop.finalClipRegion;
                Vector3 shopPanelPos = m_pnlShop.transform.localPosition;
                // Clip regions are offset by their panel's local position to share the icon's
                // coordinates.
                shopClip.x += shopPanelPos.x;
                shopClip.y += shopPanelPos.y;
                Debug.Log("shopClip area=" + shopClip.ToString() + " ||| iconPos=" + pos.ToString());
                // The left test allows half an icon of overlap. With the shop clip at (-206,
                // -24.6, 360, 402) and the panel at the origin, the edges are -386, -26, -225.6
                // and 176.4. An icon centred at (-400, 0) passes, because -400 + 24 > -386.
                panelLeft = shopClip.x - (shopClip.z / 2);
                panelRight = shopClip.x + (shopClip.z / 2);
                panelBottom = shopClip.y - (shopClip.w / 2);
                panelTop = shopClip.y + (shopClip.w / 2);
                if(pos.x + iconSize / 2 > panelLeft && pos.y > panelBottom && pos.x < panelRight && pos.y < panelTop)
                {
                    oldPanel = m_pnlShop;
                }
            }
            if(m_pnlInventory != null && oldPanel == null)
            {
                Vector4 invClip = m_pnlInventory.GetComponent<UIPanel>().finalClipRegion;
                Vector3 invPanelPos = m_pnlInventory.transform.localPosition;
                invClip.x += invPanelPos.x;
                invClip.y += invPanelPos.y;
                Debug.Log("invClip area=" + invClip.ToString() + " ||| iconPos=" + pos.ToString());
                panelLeft = invClip.x - (invClip.z / 2);
                panelRight = invClip.x + (invClip.z / 2);
                panelBottom = invClip.y - (invClip.w / 2);
                panelTop = invClip.y + (invClip.w / 2);
                if(pos.x + iconSize / 2 > panelLeft && pos.y > panelBottom && pos.x < panelRight && pos.y < panelTop)
                {
                    oldPanel = m_pnlInventory;
                }
            }
            if(oldPanel != null)
            {
                // A floating shop icon released over the shop matches no branch here, and
                // ShopPressed destroys it afterwards.
                if(oldPanel == m_pnlShop && icon.m_index >= 0)
                {
                    CUtilities.logDebug("AttemptingToSell");
                    sellSelectedItem(icon.m_server_id);
                    ReturnIconToStartPos(icon);
                }
                else if(oldPanel == m_pnlInventory && icon.m_index < 0)
                {
                    if(m_selectedShopItem != null && m_selectedShopItem.ItemTemplate != null)
                    {
                        CUtilities.logDebug("AttemptingToBuy");
                        buySelectedItem(m_selectedShopItem.ItemTemplate.GetID());
                    }
                }
                else if(icon.m_index >= 0)
                {
                    int newIndex = -1;
                    if(oldPanel == m_pnlInventory)
                    {
                        newIndex = CheckDragInv(icon);
                    }
                    if(newIndex < 0)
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

        // Cleared on every path; the floating shop icon is left for ShopPressed to destroy.
        m_draggingIcon = null;
    }

    public void IconDragged(GameObject gameObject)
    {
        // do nothing...
    }

    /// <summary>
    /// Moves the dragged icon by the raw delta in local coordinates, with the floating shop icon
    /// taking priority. The first call after IconPressed only clears m_dragIconOldPanel and skips
    /// its delta.
    /// </summary>
    public void IconDragged(GameObject gameObject, Vector2 dragAmount)
    {
        CIcon icon = m_draggingIcon;
        if(m_dragShopIcon != null)
        {
            icon = m_dragShopIcon;
        }
        if(icon != null)
        {
            if(m_dragIconOldPanel != null)
            {
                m_dragIconOldPanel = null;
            }
            else
            {
                Vector3 pos = icon.getLocalPosition();
                Vector3 drag = new Vector3(dragAmount.x, dragAmount.y, 0.0f);
                Vector3 newpos = pos + drag;
                icon.setLocalPosition(newpos);
            }
        }
    }

    public void IconClicked(GameObject gameObject)
    {
        // do nothing...
    }

    /// <summary>
    /// On the first read, builds the cell background material from the 'Icons/inv_rightboxiconbg'
    /// texture with the 'Unlit/Transparent Colored' shader; later reads return the cached material.
    /// </summary>
    public Material BackgroundMaterial
    {
        get
        {
            Texture2D texture = null;
            if(m_iconBackground == null)
            {
                CUtilities.logDebug("Invent Loading inv_rightboxiconbg");
                texture = (Texture2D)Resources.Load("Icons/" + "inv_rightboxiconbg");
                m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));
                m_iconBackground.SetTexture("_MainTex", texture);
            }

            return m_iconBackground;
        }
    }

    /// <summary>
    /// Every texture name maps to the same atlas, the one FillAtlasManager builds.
    /// </summary>
    public Texture2DAtlasManager GetAtlasForSprite(string texName)
    {
        return m_iconAtlasManager;
    }

    public void equipSelectedItem(int serverID)
    {
    }

    public void unEquipSelectedItem(int serverID)
    {
    }

    /// <summary>
    /// A single unit with a template goes to the game's confirm popup of type POPUP_SELL_ITEM,
    /// carrying the server id. Any other case opens the sale number box.
    /// </summary>
    public void sellSelectedItem(int serverID)
    {
        CUtilities.logDebug("sellSelectedItem");

        if(m_game != null)
        {
            CItem theItem = m_game.m_playersInvent.getItemFromServerID(serverID);
            if(theItem != null)
            {
                if(theItem.m_number == 1 && theItem.m_itemTemplate != null)
                {
                    m_game.m_controller.AddConfirmPopup("Are you sure you want to sell " + theItem.getItemName(), PopupDataContainer.POPUP_TYPE.POPUP_SELL_ITEM, HW_SOUND_EFFECT_ID.INVALID_SOUND_ID, serverID, 0, theItem.m_number);
                }
                else
                {
                    ShowSellNumItem(true, theItem);
                }
            }
        }
    }

    /// <summary>
    /// The argument is a template ID, looked up in the master items manager. A non-stackable item
    /// asks for confirmation of one unit, and a stackable one opens the purchase number box.
    /// </summary>
    public void buySelectedItem(int serverID)
    {
        CUtilities.logDebug("buySelectedItem");

        if(m_game != null)
        {
            CItemTemplate itemTemplate = m_game.m_controller.m_masterItemsManager.GetItemTemplateForID(serverID);
            if(itemTemplate != null)
            {
                if(!itemTemplate.m_stackable)
                {
                    m_game.m_controller.AddConfirmPopup("Are you sure you want to buy " + itemTemplate.getName(), PopupDataContainer.POPUP_TYPE.POPUP_BUY_ITEM, HW_SOUND_EFFECT_ID.INVALID_SOUND_ID, serverID, 0, 1);
                }
                else
                {
                    ShowBuyNumItem(true, itemTemplate);
                }
            }
        }
    }

    public void useSelectedItem(int serverID)
    {
    }

    public void dropSelectedItem(int serverID)
    {
    }

    /// <summary>
    /// Destroys the item popup if one is open, and does nothing when none is.
    /// </summary>
    public void closePopup()
    {
        if(m_itemPopup != null)
        {
            m_itemPopup.Destroy();
            m_itemPopup = null;
        }
    }

    public void backToPremiumPopup(int serverID)
    {
    }

    /// <summary>
    /// Sends the sale for the copy prepared in SellItem or NumBox_ConfirmPressed, using that copy's
    /// m_number as the quantity, then closes the warning popup.
    /// </summary>
    public void ImportantItemPopup_YesPressed(CItem theItem)
    {
        if(m_game != null)
        {
            CItem itemPlayerIsTryingToSell = theItem;
            if(itemPlayerIsTryingToSell != null)
            {
                m_game.m_controller.m_networkManager.ShopNetworkHandler.requestSellItem(itemPlayerIsTryingToSell,
                    m_game.CurrentShopData.NpcID,
                    m_game.CurrentShopData.ShopID,
                    itemPlayerIsTryingToSell.m_number);
            }
        }
        ShowImportantItemPopup(false, null);

    }

    public void ImportantItemPopup_NoPressed(CItem theItem)
    {
        ShowImportantItemPopup(false, null);
    }

    /// <summary>
    /// With show true, shows the warning popup for an important item, closing the item popup first
    /// and replacing any previous warning; with show false, destroys the warning. A null item is
    /// logged and nothing is shown, though the item popup has already been closed.
    /// </summary>
    private void ShowImportantItemPopup(bool show, CItem item)
    {
        if(show)
        {
            closePopup();
            if(item == null)
            {
                CUtilities.logDebug("ShowImportantItemPopup item == null");
                return;
            }
            if(m_importantPop != null)
            {
                m_importantPop.Destroy();
                m_importantPop = null;
            }
            // Instantiated under pnlMain at z -50, like the number boxes, and given the sale
            // header and body string ids and the player's gender. It is then moved to pnlMain's
            // layer and scaled.
            GameObject importantItemPopupObj = (GameObject)Resources.Load("Prefabs/objImportantItemPopup");
            GameObject temp = (GameObject)Instantiate(importantItemPopupObj);
            ImportantItemPopup popup = temp.GetComponent<ImportantItemPopup>();
            m_importantPop = popup;
            if(m_pnlMain != null)
            {
                popup.transform.parent = m_pnlMain.transform;
            }
            popup.transform.localPosition = new Vector3(0, 0, -50);
            popup.transform.localScale = new Vector3(1, 1, 1);

            global::GENDER currentGender = m_currentGender;

            popup.SetData(this, 
                m_game.m_controller.m_masterItemsManager, item, 
                CItemManager.STRING_IDS.STRING_ID_SALE_IMPORTANT_ITEM_HEADER, 
                CItemManager.STRING_IDS.STRING_ID_SALE_IMPORTANT_ITEM_BODY, currentGender);

            popup.gameObject.layer = m_pnlMain.gameObject.layer;
            CController.resizeObject(popup.gameObject);
        }
        else
        {
            if(m_importantPop != null)
            {
                m_importantPop.Destroy();
                m_importantPop = null;
            }
        }
    }
    #endregion
};
