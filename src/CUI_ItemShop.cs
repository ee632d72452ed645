/*
 * Runs the item shop screen. Start finds the UI objects, builds a reusable number box and a pool
 * of 64 row objects, sizes the shop panel to the screen, and sends the shop request. Items arrive
 * one at a time through AddItem into a master list. Because AddItem, emptyShop and SetCategory
 * only set the m_listInvalid flag, Update does the actual rebuild on the next frame: it filters
 * the master list by the current category and lays the matching items onto pooled rows. Clicking a
 * row opens a premium popup, and buying sends either one unit or a number-box quantity to the
 * server. The Platinum category shows six real-money bundle buttons whose prices come from the
 * controller's store SKU list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CUI_ItemShop : MonoBehaviour, iItemPopupHandler, iPremiumItemPopupHandler, INumBoxOwner, IButtonHandler, IIconProcessor
{
    /// <summary>
    /// Categories are stored as ints in m_currentCategory and compared with
    /// CPremiumShopItem.GetCategory(). Platinum is the highest value, and SetCategory rejects
    /// anything above it.
    /// </summary>
    private enum eItemShopFilterCategories
    {
        Gold,
        ItemsAndUpgrades,
        PotionsAndScrolls,
        Elixirs,
        Platinum,
    };

    /// <summary>
    /// createPool instantiates this many rows at start. setUpShopItemObject instantiates and
    /// appends more only when a category holds more items than the list already has.
    /// </summary>
    private const int m_kPoolObjects = 64;

    private Camera m_itemShopCamera;

    /// <summary>
    /// Passed as the box size to both kinds of popup.
    /// </summary>
    private float BOX_SIZE = 48.0f;

    private GameObject m_pnlMain;

    private GameObject m_btnBack;

    private UILabel m_lblGold;

    private UILabel m_lblPlat;

    private GameObject m_buttonContainer;

    private GameObject m_chkGold;

    private GameObject m_chkItemsUpgrades;

    private GameObject m_chkPotionsScrolls;

    private GameObject m_chkElixirs;

    private GameObject m_chkPlatinum;

    private GameObject m_platContainer;
    private GameObject m_btnHandful;
    private GameObject m_btnPile;
    private GameObject m_btnBag;
    private GameObject m_btnSack;
    private GameObject m_btnBox;
    private GameObject m_btnChest;

    private GameObject m_shopContainer;
    private GameObject m_pnlShop;
    private GameObject m_objScrollInventory;
    private UISprite m_imgInventoryScrollBack;
    private UIScrollBar m_scrollInventory;

    private CController m_controller;
    private CGame m_game;

    /// <summary>
    /// Row i displays m_currentCategoryItems[i]. Start replaces this list with a new, empty one
    /// before createPool fills it.
    /// </summary>
    private List<ShopItem> m_shopItemObjects = new List<ShopItem>(64);

    /// <summary>
    /// resize recomputes this as 45% of the screen width divided by the UI scale. For example, a
    /// 1280-wide screen at scale 2 gives 576 / 2 = 288. Each row receives it through SetShopWidth.
    /// </summary>
    private float m_shopBaseWidth = 214.0f;
    /// <summary>
    /// Reference resolution that the shop panel's clip range is authored against. resize scales the
    /// clip range by Screen size divided by these values.
    /// </summary>
    private float originalScreenHeight = 320;
    private float originalScreenWidth = 480;

    private float realScaleX = Screen.width / 240f / 2f;
    private float realScaleY = Screen.height / 160f / 2f;

    private UI_NumBox m_buyNumbox;

    private CItemPopup m_itemPopup;
    private CPremiumItemPopup m_premiumItemPopup;

    /// <summary>
    /// Items from m_premiumItemShopList whose category equals m_currentCategory, in received order.
    /// SetUpCurrentCategoryList rebuilds it.
    /// </summary>
    private List<CPremiumShopItem> m_currentCategoryItems;

    private Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();
    /// <summary>
    /// Every item received through AddItem, across all categories. Duplicates are not filtered, and
    /// emptyShop clears the list.
    /// </summary>
    private List<CPremiumShopItem> m_premiumItemShopList;
    /// <summary>
    /// The premium item that BuyItem and NumBox_ConfirmPressed purchase and that Update scrolls to.
    /// It is set by ShopDataReceived and buySelectedPremiumItem, and BuyItem clears it after
    /// sending.
    /// </summary>
    private CPremiumShopItem m_selectedItem;

    private ShopItem m_selectedShopItem;

    /// <summary>
    /// Set by ShopDataReceived. Update retries every frame until a row with the selected stock ID
    /// exists, then selects it and scrolls to it.
    /// </summary>
    private bool m_bSelectItemNeeded = false;

    /// <summary>
    /// Dirty flag. Deferring the rebuild to Update means many AddItem calls in one frame cost a
    /// single rebuild.
    /// </summary>
    private bool m_listInvalid = false;

    /// <summary>
    /// Matches the Gold toggle being the only one left on in Start. SetCategory flags a rebuild
    /// only when the value actually changes.
    /// </summary>
    private int m_currentCategory = (int)eItemShopFilterCategories.Gold; //default

    private int m_maxCategories;

    /// <summary>
    /// Set after the shop request is sent in Start. Update clears it once the network status
    /// becomes Accepted or Rejected.
    /// </summary>
    private bool m_waitingforShopStart;

    /// <summary>
    /// Created lazily, on first read, by BackgroundMaterial.
    /// </summary>
    private Material m_iconBackground;

    /// <summary>
    /// Becomes true only after the bundle labels are written. While it is false, Update calls
    /// setPlatinumBundlePrices every frame.
    /// </summary>
    private bool m_platiumButtonsSet;

    // Use this for initialization
    private void Start()
    {
        // Registers this component so button clicks are routed to ButtonPressed.
        CUtilities.SetUpButtonManager(this);

        m_itemShopCamera = gameObject.RecursiveFind("ItemShopCamera").GetComponent<Camera>();

        m_pnlMain = GameObject.Find("UIItemShopPanel");
        m_pnlShop = GameObject.Find("pnlShop");

        m_lblGold = GameObject.Find("lblGold").GetComponent<UILabel>();
        m_lblPlat = GameObject.Find("lblPlat").GetComponent<UILabel>();

        GameObject goldIconAndText = GameObject.Find("objGold");
        GameObject platIconAndText = GameObject.Find("objPlat");

        float scaleFactor = CController.m_uiScaling;

        goldIconAndText.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
        platIconAndText.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);

        m_btnBack = gameObject.RecursiveFind("btnBack");

        m_buttonContainer = GameObject.Find("buttonContainer");
        m_chkGold = GameObject.Find("chkGold");
        m_chkItemsUpgrades = GameObject.Find("chkItemsUpgrades");
        // Every category toggle except Gold starts off, so the UI agrees with the default
        // category.
        m_chkItemsUpgrades.GetComponent<UIToggle>().value = false;
        m_chkPotionsScrolls = GameObject.Find("chkPotionsScrolls");
        m_chkPotionsScrolls.GetComponent<UIToggle>().value = false;
        m_chkElixirs = GameObject.Find("chkElixirs");
        m_chkElixirs.GetComponent<UIToggle>().value = false;
        m_chkPlatinum = GameObject.Find("chkPlatinum");
        m_chkPlatinum.GetComponent<UIToggle>().value = false;

        m_platContainer = gameObject.RecursiveFind("platContainer");
        m_btnHandful = gameObject.RecursiveFind("btnHandful");
        m_btnPile = gameObject.RecursiveFind("btnPile");
        m_btnBag = gameObject.RecursiveFind("btnBag");
        m_btnSack = gameObject.RecursiveFind("btnSack");
        m_btnBox = gameObject.RecursiveFind("btnBox");
        m_btnChest = gameObject.RecursiveFind("btnChest");

        m_shopContainer = GameObject.Find("shopContainer");

        m_objScrollInventory = gameObject.RecursiveFind("objScrollInventory");
        GameObject scrollInventory = gameObject.RecursiveFind("scrollInventory");
        m_scrollInventory = scrollInventory.GetComponent<UIScrollBar>();

        GameObject imgScrollBack = gameObject.RecursiveFind("imgInventoryScrollBack");
        // The scroll back image is optional; SetHeightOfInvScrollBar also checks it for null.
        if (imgScrollBack != null)
        {
            m_imgInventoryScrollBack = imgScrollBack.GetComponent<UISprite>();
        }

        // Any exception from this lookup is swallowed, leaving m_game and m_controller null.
        // layout, AddItem, BuyItem, setUpShopItemObject and FillAtlasManager check m_game before
        // use.
        try
        {
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            // Hands the game a reference to this screen.
            m_game.m_UI_ItemShop = this;

            m_controller = m_game.m_controller;
        }
        catch
        {
        }

        m_currentCategoryItems = new List<CPremiumShopItem>();
        m_premiumItemShopList = new List<CPremiumShopItem>();

        // Replaces the list created by the field initializer, so createPool starts from an empty
        // list.
        m_shopItemObjects = new List<ShopItem>();

        m_lblGold.text = m_game.m_playersInvent.m_coins.ToString();
        m_lblPlat.text = m_game.m_playersInvent.m_platCoins.ToString();

        // One number box is instantiated and reused for every stackable purchase. It sits under
        // the main panel at local z -25 with unit scale.
        GameObject goBuyNumbox = Resources.Load("Prefabs/pnlNumBox") as GameObject;
        GameObject goBuyNumboxInstance = (GameObject)(Instantiate(goBuyNumbox));
        m_buyNumbox = (UI_NumBox)goBuyNumboxInstance.GetComponent("UI_NumBox");
        if (m_pnlMain != null)
            goBuyNumboxInstance.transform.parent = m_pnlMain.transform;

        goBuyNumboxInstance.transform.localPosition = new Vector3(0, 0, -25);
        goBuyNumboxInstance.transform.localScale = new Vector3(1, 1, 1);

        goBuyNumboxInstance.name = "pnlNumBox";

        // Registers this component as the owner, so confirming the box calls
        // NumBox_ConfirmPressed.
        m_buyNumbox.SetUp(this);


        // The reply is not awaited here. Update polls the network manager's command status and
        // calls layout once it resolves.
        m_game.m_controller.m_networkManager.ItemShopNetworkHandler.sendItemShopRequest();
        m_waitingforShopStart = true;

        // createPool runs before resize, so pooled rows start with the default width and the
        // unscaled clip range. setUpShopItemObject reapplies both when rows are shown.
        createPool();

        resize();
        EnableCameras();

        m_game.screenFinishedLoading(CGame.GameScreen.ItemShop);
        m_game.m_hud.m_SwitchHud.setSwitchMenuToActive(true);

        // First attempt at the bundle prices. If the bundles are not loaded yet, Update keeps
        // retrying.
        setPlatinumBundlePrices();
    }

    /// <summary>
    /// Copies store prices into the platinum bundles by matching each SKU's productId with the
    /// bundle identifier, then writes price and bundle text onto the six buttons. An empty bundle
    /// list blanks the price labels and leaves m_platiumButtonsSet false, so the method runs again
    /// on the next frame.
    /// </summary>
    private void setPlatinumBundlePrices()
    {
        // Grab the platinum bundles from the controller class.
        List<CPlatinumBundleInfo> platBundles = m_controller.GetPlatinumBundles();

        // A bundle count of zero means loading the bundles failed.
        if (platBundles.Count == 0)
        {
            // If it's 0. there's been an error loading them.
            // Simply display the no-content text for the price.
            m_btnHandful.RecursiveFind("Label").GetComponent<UILabel>().text = string.Empty;
            m_btnPile.RecursiveFind("Label").GetComponent<UILabel>().text = string.Empty;
            m_btnBag.RecursiveFind("Label").GetComponent<UILabel>().text = string.Empty;
            m_btnSack.RecursiveFind("Label").GetComponent<UILabel>().text = string.Empty;
            m_btnBox.RecursiveFind("Label").GetComponent<UILabel>().text = string.Empty;
            m_btnChest.RecursiveFind("Label").GetComponent<UILabel>().text = string.Empty;
        }
        else
        {
            // Otherwise we retrieved them properly from the online merchant.

            // Loop through Google prices.
            CUtilities.logDebug("Skus count = " + m_controller.m_googleSkus.Count + " | Bundle list count = " + platBundles.Count);
            // Every SKU is compared with every bundle. A bundle takes the price of each SKU that
            // matches it, so with duplicate SKU IDs the last one wins. A bundle with no matching
            // SKU keeps whatever GetPrice already returned.
            for (int i = 0; i < m_controller.m_googleSkus.Count; i++)
            {
                // Loop through bundle packages.
                for (int j = 0; j < platBundles.Count; j++)
                {
                    CUtilities.logDebug("Product ID = " + m_controller.m_googleSkus[i].productId + " | Price = " + m_controller.m_googleSkus[i].price + " | Title = " + m_controller.m_googleSkus[i].title);
                    CUtilities.logDebug("Bundle Indentifier = " + platBundles[j].GetBundleIdentifier());
                    if (m_controller.m_googleSkus[i].productId == platBundles[j].GetBundleIdentifier())
                    {
                        CUtilities.logDebug("Found Matching ID");
                        platBundles[j].SetPrice(m_controller.m_googleSkus[i].price);
                    }
                }
            }

            // Set the price labels.
            m_btnHandful.RecursiveFind("Label").GetComponent<UILabel>().text = platBundles[0].GetPrice();
            // Each button reads the bundle at its fixed list position, from handful 0 through
            // chest 5, so a non-empty list needs at least six entries. StartPurchase instead looks
            // bundles up by GetBundleID.
            m_btnPile.RecursiveFind("Label").GetComponent<UILabel>().text = platBundles[1].GetPrice();
            m_btnBag.RecursiveFind("Label").GetComponent<UILabel>().text = platBundles[2].GetPrice();
            m_btnSack.RecursiveFind("Label").GetComponent<UILabel>().text = platBundles[3].GetPrice();
            m_btnBox.RecursiveFind("Label").GetComponent<UILabel>().text = platBundles[4].GetPrice();
            m_btnChest.RecursiveFind("Label").GetComponent<UILabel>().text = platBundles[5].GetPrice();

            //Set the Plat Value Above Buttons
            m_btnHandful.RecursiveFind("LabelPlat").GetComponent<UILabel>().text = platBundles[0].GetBundleText();
            m_btnPile.RecursiveFind("LabelPlat").GetComponent<UILabel>().text = platBundles[1].GetBundleText();
            m_btnBag.RecursiveFind("LabelPlat").GetComponent<UILabel>().text = platBundles[2].GetBundleText();
            m_btnSack.RecursiveFind("LabelPlat").GetComponent<UILabel>().text = platBundles[3].GetBundleText();
            m_btnBox.RecursiveFind("LabelPlat").GetComponent<UILabel>().text = platBundles[4].GetBundleText();
            m_btnChest.RecursiveFind("LabelPlat").GetComponent<UILabel>().text = platBundles[5].GetBundleText();

            m_platiumButtonsSet = true;
        }
    }

    private void EnableCameras()
    {
        m_itemShopCamera.enabled = true;
    }

    /// <summary>
    /// Fits the shop to the current screen. It rescales the panel clip proportionally from the
    /// 480x320 reference, then sizes the scroll bar to 78% of the screen height divided by the UI
    /// scale. For example, a clip width of 200 on a 960-wide screen becomes 200 / 480 * 960 = 400.
    /// </summary>
    private void resize()
    {
        //Budge the width so it doesn't go off the screen.
        float shopWidth = Screen.width * 0.45f;
        // This first value of shopWidth only feeds m_shopBaseWidth. It is overwritten below with
        // the scaled clip width.
        m_shopBaseWidth = shopWidth / CController.m_uiScaling;

        CController.resizeObject(m_btnBack);
        CController.resizeObject(m_buttonContainer);
        CController.resizeObject(m_platContainer);

        // The panel is moved back to the origin before its clip range is rescaled.
        m_pnlShop.transform.localPosition = new Vector3(0, 0, 0);

        Vector4 clip2 = m_pnlShop.GetComponent<UIPanel>().clipRange;

        float pwidth2 = clip2.z / originalScreenWidth;
        float pheight2 = clip2.w / originalScreenHeight;
        float px2 = clip2.x / originalScreenWidth;
        float py2 = clip2.y / originalScreenHeight;

        shopWidth = pwidth2 * Screen.width;
        float shopHeight2 = pheight2 * Screen.height;
        float x2 = px2 * Screen.width;
        float y2 = py2 * Screen.height;

        m_pnlShop.GetComponent<UIPanel>().clipRange = new Vector4(x2, y2, shopWidth, shopHeight2);

        CController.resizeObject(m_objScrollInventory);
        // On a 640-high screen at scale 2 this gives 499.2 / 2 = 249.6.
        float scrollHeight = Screen.height * 0.78f;
        float scaleFactor = (float)scrollHeight / CController.m_uiScaling;

        SetHeightOfInvScrollBar(scaleFactor);
    }

    /// <summary>
    /// Runs after the shop request resolves. It builds the icon atlas from every received item and
    /// refreshes the gold and platinum labels from the player's inventory.
    /// </summary>
    internal void layout()
    {
        FillAtlasManager();
        if (m_game != null)
        {
            if (m_lblGold != null)
            {
                m_lblGold.text = m_game.m_playersInvent.m_coins.ToString();
            }
            if (m_lblPlat != null)
            {
                m_lblPlat.text = m_game.m_playersInvent.m_platCoins.ToString();
            }
        }
    }

    /// <summary>
    /// Sizes the inventory scroll bar. The border is measured as the back sprite's height minus the
    /// bar's height before either is changed. The bar is set to the requested height minus that
    /// border, and the back to the new bar height plus 30. For example, back 300 and bar 270 give a
    /// border of 30, so a height of 249.6 yields a bar of 219 (truncated) and a back of 249.
    /// </summary>
    private void SetHeightOfInvScrollBar(float height)
    {
        float borderHeight = 0;

        if (m_imgInventoryScrollBack != null)
        {
            Vector3 invScrollRopesVec = m_imgInventoryScrollBack.transform.localScale;
            invScrollRopesVec.y = height;

            borderHeight = m_imgInventoryScrollBack.height - m_scrollInventory.backgroundWidget.height;
        }

        int barHeight = m_scrollInventory.backgroundWidget.height;
        barHeight = (int)(height - borderHeight);
        m_scrollInventory.backgroundWidget.height = barHeight;
        m_scrollInventory.foregroundWidget.height = barHeight;

        if (m_imgInventoryScrollBack != null)
        {
            m_imgInventoryScrollBack.height = m_scrollInventory.backgroundWidget.height + 30;
        }
    }

    private void Update()
    {
        // Rebuilding the filtered list must come before laying out rows, because the rows index
        // into it.
        if (m_listInvalid == true)
        {
            SetUpCurrentCategoryList();
            setUpShopItemObject();

            m_listInvalid = false;
        }

        // If no row matches yet, for example because rows have not been rebuilt, the flag stays
        // set and the search runs again next frame.
        if (m_bSelectItemNeeded == true)
        {
            bool foundIndex = false;

            if (m_shopItemObjects.Count > 0)
            {
                for (int i = 0; i < m_currentCategoryItems.Count && foundIndex == false; ++i)
                {
                    if (m_shopItemObjects[i].GetPremiumStockID() == m_selectedItem.GetStockID())
                    {
                        SelectShopItem(m_shopItemObjects[i]);
                        foundIndex = true;
                        m_bSelectItemNeeded = false;

                        // When the match is among the last three entries of m_shopItemObjects, the
                        // bar goes straight to the end (value 1).
                        if (i >= m_shopItemObjects.Count - 3)
                        {
                            m_scrollInventory.value = 1;
                        }
                        else
                        {
                            Vector3 firstItemPos = m_shopItemObjects[0].transform.localPosition;
                            Vector3 mainPanelPos = m_pnlShop.transform.localPosition;

                            // The scroll value is the row's offset divided by the full list
                            // height. With scale 1, i = 2, first row y -65, panel y 0 and 10
                            // items: (130 - 65) / 650 = 0.1.
                            float selItemYPos = (i * 65 * CController.m_uiScaling) + firstItemPos.y + mainPanelPos.y;

                            float itemMaxY = m_currentCategoryItems.Count * 65 * CController.m_uiScaling;

                            float finalPosition = selItemYPos / itemMaxY;

                            m_scrollInventory.value = finalPosition;
                        }
                    }
                }
            }
        }

        // Accepted and Rejected both end the wait and run layout. Rejected also raises an alert
        // showing the server's reply string.
        if (m_waitingforShopStart == true)
        {
            if (m_game.m_controller.m_networkManager.m_currentCommandStatus ==
                NetworkManager.NetworkCommandStatus.Accepted)
            {
                m_waitingforShopStart = false;
                layout();
            }
            else if (m_game.m_controller.m_networkManager.m_currentCommandStatus ==
                     NetworkManager.NetworkCommandStatus.Rejected)
            {
                m_waitingforShopStart = false;
                layout();
                m_game.m_controller.CreateAlert("Error", m_game.m_controller.m_networkManager.m_currentNetworkCommandReplyString);
            }
        }

        // Keeps retrying until setPlatinumBundlePrices finds bundles and writes the labels.
        if (m_platiumButtonsSet == false)
        {
            setPlatinumBundlePrices();
        }
    }

    /// <summary>
    /// Exposes this GameObject as the object whose buttons ButtonPressed handles.
    /// </summary>
    public GameObject ButtonContainingObject { get { return gameObject; } }

    /// <summary>
    /// Identifies the clicked button by reference. It either leaves to the game screen, switches
    /// category, or starts one of the six bundle purchases.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        if (button == m_btnBack)
        {
            if (m_game != null)
            {
                m_game.setNextScreen(CGame.GameScreen.Game);
            }
        }
        else if (button == m_chkGold)
        {
            changeSelected(eItemShopFilterCategories.Gold);
        }
        else if (button == m_chkItemsUpgrades)
        {
            changeSelected(eItemShopFilterCategories.ItemsAndUpgrades);
        }
        else if (button == m_chkPotionsScrolls)
        {
            changeSelected(eItemShopFilterCategories.PotionsAndScrolls);
        }
        else if (button == m_chkElixirs)
        {
            changeSelected(eItemShopFilterCategories.Elixirs);
        }
        else if (button == m_chkPlatinum)
        {
            changeSelected(eItemShopFilterCategories.Platinum);
        }
        else if (button == m_btnHandful)
        {
            // Bundle IDs 0 to 5 are matched against GetBundleID in StartPurchase, not against list
            // positions.
            StartPurchase(0); //purchase ID is 0-based index
        }
        else if (button == m_btnPile)
        {
            StartPurchase(1);
        }
        else if (button == m_btnBag)
        {
            StartPurchase(2);
        }
        else if (button == m_btnSack)
        {
            StartPurchase(3);
        }
        else if (button == m_btnBox)
        {
            StartPurchase(4);
        }
        else if (button == m_btnChest)
        {
            StartPurchase(5);
        }
    }

    /// <summary>
    /// Acts as a radio group by hand: every toggle is cleared and the platinum buttons hidden, then
    /// only the chosen toggle is set. A value outside the switch leaves everything off and leaves
    /// the category unchanged.
    /// </summary>
    private void changeSelected(eItemShopFilterCategories changeSelectedTo)
    {
        m_chkGold.GetComponent<UIToggle>().value = false;
        m_chkItemsUpgrades.GetComponent<UIToggle>().value = false;
        m_chkPotionsScrolls.GetComponent<UIToggle>().value = false;
        m_chkElixirs.GetComponent<UIToggle>().value = false;
        m_chkPlatinum.GetComponent<UIToggle>().value = false;

        showPlatinumButtons(false);

        switch (changeSelectedTo)
        {
            case eItemShopFilterCategories.Gold:
                m_chkGold.GetComponent<UIToggle>().value = true;
                SetCategory((int)(eItemShopFilterCategories.Gold));
                break;
            case eItemShopFilterCategories.ItemsAndUpgrades:
                m_chkItemsUpgrades.GetComponent<UIToggle>().value = true;
                SetCategory((int)(eItemShopFilterCategories.ItemsAndUpgrades));
                break;
            case eItemShopFilterCategories.PotionsAndScrolls:
                m_chkPotionsScrolls.GetComponent<UIToggle>().value = true;
                SetCategory((int)(eItemShopFilterCategories.PotionsAndScrolls));
                break;
            case eItemShopFilterCategories.Elixirs:
                m_chkElixirs.GetComponent<UIToggle>().value = true;
                SetCategory((int)(eItemShopFilterCategories.Elixirs));
                break;
            case eItemShopFilterCategories.Platinum:
                m_chkPlatinum.GetComponent<UIToggle>().value = true;
                SetCategory((int)(eItemShopFilterCategories.Platinum));
                showPlatinumButtons(true);
                break;
        }
    }

    /// <summary>
    /// Finds the row whose chkItemBack is the clicked object and opens the premium popup for its
    /// stock ID. SelectShopItem runs on every pass, with null until the match is found. The loop
    /// stops once item is set, so the last call selects the clicked row, or null (deselecting all
    /// rows) when nothing matches.
    /// </summary>
    private void ShopItemPressed(GameObject button)
    {
        CUtilities.logDebug("ShopItemPressed");
        ShopItem item = null;
        for (int i = 0; i < m_shopItemObjects.Count && item == null; i++)
        {
            ShopItem o = m_shopItemObjects[i];
            // check to see if the clicked gameobject matches the chkItemBack we added with SetUpButton
            if (o.m_chkItemBack.gameObject == button)
            {
                item = o;
                // If several category items share the stock ID, the popup is rebuilt for each one,
                // and the last one stays open.
                for (int j = 0; j < m_currentCategoryItems.Count; ++j)
                {
                    if (m_currentCategoryItems[j].GetStockID() == item.GetPremiumStockID())
                    {
                        setUpPremiumPopup(m_currentCategoryItems[j],o);
                    }
                }
            }

            SelectShopItem(item);
        }
    }

    /// <summary>
    /// Marks only the given row as selected and every other row as unselected; passing null clears
    /// the selection. Null entries in the list are only logged.
    /// </summary>
    private void SelectShopItem(ShopItem selectedItem)
    {
        m_selectedShopItem = selectedItem;

        for (int i = 0; i < m_shopItemObjects.Count; ++i)
        {
            ShopItem o = (ShopItem)m_shopItemObjects[i];
            if (o != null)
            {
                if (o == m_selectedShopItem)
                {
                    o.Selected = true;
                }
                else
                {
                    o.Selected = false;
                }
            }
            else
            {
                CUtilities.logDebug("null shop item, waaaaaat");
            }
        }
    }

    /// <summary>
    /// Shows or hides the six real-money bundle buttons together with their container.
    /// </summary>
    private void showPlatinumButtons(bool show)
    {
        CUtilities.SetActiveRecursively(m_platContainer, show);
    }

    /// <summary>
    /// Clears both item lists and flags a rebuild, so the next Update hides every row.
    /// </summary>
    internal void emptyShop()
    {
        m_currentCategoryItems.Clear();
        m_premiumItemShopList.Clear();
        m_listInvalid = true;
    }

    /// <summary>
    /// Destroys every row GameObject and empties the list. After this, setUpShopItemObject has to
    /// instantiate fresh rows.
    /// </summary>
    private void clearShopItemObjects()
    {
        if (m_shopItemObjects != null)
        {
            for (int i = 0; i < m_shopItemObjects.Count; i++)
            {
                Destroy(m_shopItemObjects[i].gameObject);
                m_shopItemObjects[i] = null;
            }

            m_shopItemObjects.Clear();
        }
    }

    /// <summary>
    /// Only removes references from the filtered list; the items remain in m_premiumItemShopList.
    /// </summary>
    private void clearCategoryList()
    {
        if (m_currentCategoryItems != null)
        {
            for (int i = 0; i < m_currentCategoryItems.Count; ++i)
            {
                m_currentCategoryItems[i] = null;
            }

            m_currentCategoryItems.Clear();
        }
    }

    /// <summary>
    /// Wraps one server shop entry in a CPremiumShopItem and appends it to the master list, then
    /// flags a rebuild. Nothing happens when m_game is null.
    /// </summary>
    internal void AddItem(int stockID, int itemTemplateID, int quantity, int price, string name, string description, int category)
    {
        if (m_game != null)
        {
            CPremiumShopItem premiumItem = new CPremiumShopItem(m_game, stockID, itemTemplateID, quantity, price, name, description, category);
            m_premiumItemShopList.Add(premiumItem);

            m_listInvalid = true;
        }
    }

    /// <summary>
    /// Sends a buy request for quantity 1, but only when itemID equals the selected item's stock
    /// ID. Clearing the selection afterwards makes repeat calls do nothing until an item is
    /// selected again.
    /// </summary>
    internal void BuyItem(int itemID)
    {
        if (m_game != null)
        {
            if (m_selectedItem != null)
            {
                if (m_selectedItem.GetStockID() == itemID)
                {
                    m_game.m_controller.m_networkManager.ItemShopNetworkHandler.requestBuyItemShopItem(m_selectedItem.GetStockID(), 1);
                    m_selectedItem = null;
                }
            }
        }
    }

    /// <summary>
    /// Consumes a pending open-page request. Up to three action IDs are read, but only the first is
    /// used, as an item template ID to find in the master list. The page ID is reset to -1 and the
    /// IDs are cleared, so the request is handled once. A found item switches to its category and
    /// becomes m_selectedItem for Update to scroll to.
    /// </summary>
    internal void ShopDataReceived()
    {
        bool found = false;

        int itemIndex = -1;
        int indexType = -1;
        int indexGroup = -1;
        COpenPageInfo currentPage = m_game.GetOpeningPageData();
        List<int> actionIDs = currentPage.GetActionIDs();

        // Only opening pages with ID 8 are handled here.
        if (currentPage.GetOpenPageID() == 8)
        {
            if (actionIDs.Count > 0)
            {
                itemIndex = actionIDs[0];
            }
            if (actionIDs.Count > 1)
            {
                indexType = actionIDs[1];
            }
            if (actionIDs.Count > 2)
            {
                indexGroup = actionIDs[2];
            }

            currentPage.SetOpenPageID(-1);
            actionIDs.Clear();

            CPremiumShopItem selectMe = null;
            int selectIndex = -1;

            if (itemIndex >= 0)
            {
                for (int i = 0; i < m_premiumItemShopList.Count && !found; ++i)
                {
                    CPremiumShopItem item = m_premiumItemShopList[i];
                    if ((item != null) && (item.GetItemTemplate() != null))
                    {
                        if (item.GetItemTemplate().GetID() == itemIndex)
                        {
                            selectMe = item;
                            selectIndex = i;
                            found = true;
                        }
                    }
                }
            }

            if (selectMe != null)
            {
                changeSelected((eItemShopFilterCategories)selectMe.GetCategory());
                m_selectedItem = selectMe;
            }

            // Also fires when no item was found but m_selectedItem was already set earlier.
            if (m_selectedItem != null)
            {
                m_bSelectItemNeeded = true;
            }
        }
    }

    /// <summary>
    /// Values above Platinum are ignored, and negative values are not checked. A rebuild is flagged
    /// only on an actual change, so reselecting the current category does nothing.
    /// </summary>
    private void SetCategory(int newCategory)
    {
        if (newCategory > (int)eItemShopFilterCategories.Platinum)
        {
            return;
        }

        if (m_currentCategory != newCategory)
        {
            m_currentCategory = newCategory;

            m_listInvalid = true;
        }
    }

    /// <summary>
    /// Refills m_currentCategoryItems with the master-list items of the current category, keeping
    /// their order.
    /// </summary>
    private void SetUpCurrentCategoryList()
    {
        clearCategoryList();

        for (int i = 0; i < m_premiumItemShopList.Count; i++)
        {
            if (m_premiumItemShopList[i].GetCategory() == m_currentCategory)
            {
                m_currentCategoryItems.Add(m_premiumItemShopList[i]);
            }
        }
    }

	/// <summary>
	/// Instantiates m_kPoolObjects rows under the shop panel and stacks them 65 scaled units apart,
	/// each placed i * 65 * scale from the first. Each row gets placeholder data and the platinum
	/// coin overlay, and a UIDragScrollView so dragging a row scrolls the panel. A click handler is
	/// wired, and the row is left inactive until setUpShopItemObject uses it.
	/// </summary>
	private void createPool()
	{
        float fYOffset = 65 * CController.m_uiScaling;

        for (int i = 0; i < m_kPoolObjects; i++)
        {
            GameObject goShopItem = Resources.Load("Prefabs/objShopItem") as GameObject;
            GameObject goShopItemInstance = (GameObject)(Instantiate(goShopItem));
            ShopItem objShopItem = (ShopItem)goShopItemInstance.GetComponent("ShopItem");

            if (m_pnlShop != null)
                objShopItem.transform.parent = m_pnlShop.transform;

            if (m_pnlShop != null)
            {
                objShopItem.transform.parent = m_pnlShop.transform;
                Vector4 clip = m_pnlShop.GetComponent<UIPanel>().clipRange;

                float halfX;

                // halfX takes the sign of clip.x. For example, clip x -20 and width 200 give halfX
                // -100 and a row x of -20 - 100 - 50 = -170.
                if (clip.x < 0)
                {
                    halfX = -(clip.z / 2);
                }
                else
                {
                    halfX = (clip.z / 2);
                }

                float halfY = clip.w / 2;

                objShopItem.transform.localPosition = new Vector3(clip.x + halfX - 50, -fYOffset, m_pnlShop.transform.localPosition.z);
            }

            objShopItem.transform.localScale = new Vector3(1f, 1f, 1f);

            objShopItem.SetShopWidth(m_shopBaseWidth);

            objShopItem.gameObject.layer = m_pnlShop.gameObject.layer;

            CController.resizeObject(objShopItem.gameObject);

            objShopItem.SetPos(new Vector3(objShopItem.transform.localPosition.x, objShopItem.transform.localPosition.y + (i * fYOffset), objShopItem.transform.localPosition.z));
            objShopItem.SetData("blue_glowstone", "" + i + "pool of objects", 5678, this);

            GameObject chkItemBackOnItem = objShopItem.transform.Find("chkItemBack").gameObject;
            chkItemBackOnItem.AddComponent<UIDragScrollView>();
            chkItemBackOnItem.GetComponent<UIDragScrollView>().scrollView = m_pnlShop.GetComponent<UIScrollView>();

            UISprite plano = objShopItem.transform.Find("imgShopItemCoins").GetComponent<UISprite>();

            plano.spriteName = "icon_overlay_coins_plat";

            // Clicks arrive through a UIEventListener on chkItemBack when it exists, otherwise
            // through ClickFunction. ShopItemPressed matches on chkItemBack either way.
            if (objShopItem.m_chkItemBack != null && objShopItem.m_chkItemBack.gameObject != null)
                UIEventListener.Get(objShopItem.m_chkItemBack.gameObject).onClick += ShopItemPressed;
            else
                objShopItem.ClickFunction = ShopItemPressed;

            objShopItem.gameObject.active = false;
            m_shopItemObjects.Add(objShopItem);
        }
    }

    /// <summary>
    /// Hides every row, then assigns category item i to row i, reusing pooled rows and
    /// instantiating extras beyond the list. It sets template, position, icon, name, price, stock
    /// ID and stack count, and finally resets the scroll view.
    /// </summary>
    private void setUpShopItemObject()
    {
        if (m_game == null)
        {
            return;
        }
		
        Vector3 offScreenVec = new Vector3(10, 10, -10);
        offScreenVec *= CController.m_uiScaling;
        float fYOffset = 65 * CController.m_uiScaling;

        for (int i = 0; i < m_shopItemObjects.Count; i++)
        {
			m_shopItemObjects[i].gameObject.SetActive(false);
		}

        for (int i = 0; i < m_currentCategoryItems.Count; i++)
        {
            GameObject goShopItemInstance = null;
            ShopItem objShopItem = null;
            CItem invItem = m_currentCategoryItems[i].GetItem();
            CItemTemplate item = invItem.m_itemTemplate;

            // An item without a template is skipped, yet i still advances, so its row stays hidden
            // and leaves a gap in the list.
            if (item == null)
            {
                continue;
            }

            bool gotObjectFromPool = false;

            if (i < m_shopItemObjects.Count)
            {
                ShopItem shopItem = m_shopItemObjects[i];

                if (shopItem != null)
                {
                    goShopItemInstance = shopItem.gameObject;
                    objShopItem = shopItem;
                    objShopItem.gameObject.active = true;
                    gotObjectFromPool = true;
                }
            }

            if (goShopItemInstance == null)
            {
                GameObject goShopItem = Resources.Load("Prefabs/objShopItem") as GameObject;
                goShopItemInstance = (GameObject)(Instantiate(goShopItem));
            }

            // Only freshly instantiated rows need the platinum coin overlay; pooled rows received
            // it in createPool.
            if (objShopItem == null)
            {
                objShopItem = (ShopItem) goShopItemInstance.GetComponent("ShopItem");

				UISprite plano = objShopItem.transform.Find("imgShopItemCoins").GetComponent<UISprite>();
				plano.spriteName = "icon_overlay_coins_plat";
			}

            GENDER playerGender = m_game.GetPlayer().GetGender();

            if (m_pnlShop != null)
            {
                objShopItem.SetTemplate(item);
                objShopItem.transform.parent = m_pnlShop.transform;
                Vector4 clip = m_pnlShop.GetComponent<UIPanel>().clipRange;

                float halfX;

                if (clip.x < 0)
                {
                    halfX = -(clip.z / 2);
                }
                else
                {
                    halfX = (clip.z / 2);
                }

                float halfY = clip.w / 2;

                objShopItem.transform.localPosition = new Vector3(clip.x + halfX, -fYOffset, m_pnlShop.transform.localPosition.z);
            }

            objShopItem.transform.localScale = new Vector3(1f, 1f, 1f);

            objShopItem.SetShopWidth(m_shopBaseWidth);

            objShopItem.gameObject.layer = m_pnlShop.gameObject.layer;

            CController.resizeObject(objShopItem.gameObject);

            objShopItem.SetPos(new Vector3((float)(objShopItem.transform.localPosition.x), (float)(objShopItem.transform.localPosition.y + (i * fYOffset)), objShopItem.transform.localPosition.z));
            objShopItem.SetData(item.getIconImage(playerGender), m_currentCategoryItems[i].GetName(), m_currentCategoryItems[i].GetPrice(), this, m_currentCategoryItems[i].GetStockID());

            GameObject lblItemStack = objShopItem.gameObject.RecursiveFind("lblItemStack");
            UILabel itemCount = lblItemStack != null ? lblItemStack.GetComponent<UILabel>() : null;
            // Quantities above 1 are shown at two-thirds scale. Otherwise the label is set to "0"
            // and hidden.
            if (lblItemStack != null && itemCount != null)
            {
                if (m_currentCategoryItems[i].GetItem().getNumber() > 1)
                {
                    itemCount.active = true;
                    lblItemStack.transform.localScale = new Vector3(.666f, .666f, .666f);
                    itemCount.text = m_currentCategoryItems[i].GetItem().getNumber().ToString();
                }
                else
                {
                    itemCount.text = "0";
                    itemCount.active = false;
                }
            }
            

            // Pooled rows were already subscribed in createPool. Subscribing them again here would
            // make one click call ShopItemPressed twice.
            if (gotObjectFromPool == false)
            {
                if (objShopItem.m_chkItemBack != null && objShopItem.m_chkItemBack.gameObject != null)
                    UIEventListener.Get(objShopItem.m_chkItemBack.gameObject).onClick += ShopItemPressed;
                else
                    objShopItem.ClickFunction = ShopItemPressed;

                m_shopItemObjects.Add(objShopItem);
            }
        }

       
        // Returns the scroll view to its start after the content changes.
        m_pnlShop.GetComponent<UIScrollView>().ResetPosition();
    }

    /// <summary>
    /// Queues the gender-specific icon of every received item under "Icons/" and builds the atlas
    /// that GetAtlasForSprite returns. Items without a template are logged and skipped, and
    /// duplicate icon names are passed on as they are.
    /// </summary>
    private void FillAtlasManager()
    {
        if (m_game == null)
        {
            return;
        }

        List<string> icons = new List<string>();

        for (int i = 0; i < m_premiumItemShopList.Count; i++)
        {
            CItem item = m_premiumItemShopList[i].GetItem();

            CItemTemplate invItem = item.m_itemTemplate;
            if (invItem == null)
            {
                CUtilities.logDebug("can't find template " + item.m_ServerInventoryID);
                continue;
            }

            icons.Add(item.m_itemTemplate.getIconImage(m_game.GetPlayer().GetGender()));
        }

        List<string> texToLoad = new List<string>();
        texToLoad.AddRange(icons);
        for (int i = 0; i < texToLoad.Count; ++i)
        {
            m_iconAtlasManager.AddTextureNameToLoadList("Icons/" + texToLoad[i]);
        }

        m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");
    }

    /// <summary>
    /// Looks the bundle up by its bundle ID rather than its list position, starts the store
    /// purchase with its identifier, and marks an in-app purchase as in progress. Find returns null
    /// when no bundle has that ID.
    /// </summary>
    private void StartPurchase(int realPurchaseId)
    {
        CUtilities.logDebug("Beginning Real Money Transaction...");

        CPlatinumBundleInfo platBundle = m_controller.GetPlatinumBundles().Find(x => x.GetBundleID() == realPurchaseId);

        CUtilities.logDebug("Purchasing plat bundle: " + platBundle.GetBundleID() + " : " + platBundle.GetBundleIdentifier() + " : " + platBundle.GetBundleText());

        m_controller.m_purchaseManager.BeginPurchase(platBundle.GetBundleIdentifier());
        m_controller.InAppPurchaseInProgress = true;
    }

    /// <summary>
    /// Any open item popup is closed first. The allowed count is the player's platinum divided by
    /// the price, using integer division: 250 platinum at price 60 gives 4, and a free item is
    /// capped at 1. maxItems is passed to Open along with the stock ID.
    /// </summary>
    private void ShowNumItem(bool in_bool, CPremiumShopItem thePremiumItem)
    {
        if (m_itemPopup != null)
        {
            closePopup();
        }

        int maxItems = 0;
        if (in_bool == true)
        {
            CUtilities.logDebug("ShowNumItem attempting to open");
            if (thePremiumItem.GetPrice() == 0)
            {
                maxItems = 1; 
            }
            else
            {
                maxItems = m_game.m_playersInvent.m_platCoins / thePremiumItem.GetPrice();
            }

            m_buyNumbox.Open(1, maxItems, "Select number of items", 1, thePremiumItem.GetStockID());
        }
        else
        {
            m_buyNumbox.Close();
        }
    }

    #region Implementation of InumBoxOwner
    public void NumBox_NumberChanged(ref int newNumber, UI_NumBox numBox)
    {
    }

    /// <summary>
    /// Buys the chosen quantity of m_selectedItem, which buySelectedPremiumItem set before opening
    /// the box.
    /// </summary>
    public void NumBox_ConfirmPressed(int finalValue, UI_NumBox numBox)
    {
        m_game.m_controller.m_networkManager.ItemShopNetworkHandler.requestBuyItemShopItem(m_selectedItem.GetStockID(), finalValue);
    }

    public void NumBox_CancelPressed(UI_NumBox numBox)
    {
    }

    public void NumBox_BoxClosed(UI_NumBox numBox)
    {
    }

    #endregion Implementation of InumBoxOwner

    /// <summary>
    /// Replaces any existing premium popup with one for this item, placed on the main panel. The
    /// buy button appears only when the price is no more than the player's platinum; the price and
    /// view-item button are always shown, and the popup goes on layer 10.
    /// </summary>
    private void setUpPremiumPopup(CPremiumShopItem premiumShopItem, ShopItem shopItem)
    {
        if (premiumShopItem == null || shopItem == null)
        {
            return;
        }

        if (m_premiumItemPopup != null)
        {
            m_premiumItemPopup.Destroy();
            m_premiumItemPopup = null;
        }

        m_premiumItemPopup = new CPremiumItemPopup(m_game, this, m_pnlMain, premiumShopItem, shopItem, 0.0f, 0.0f, premiumShopItem.GetStockID(), BOX_SIZE);
        m_premiumItemPopup.show(true);
        m_premiumItemPopup.showPrice(true);

        int currentPlatValue = premiumShopItem.GetPrice();

        m_premiumItemPopup.SetPrice(currentPlatValue);

        if (currentPlatValue <= m_game.m_playersInvent.m_platCoins)
        {
            m_premiumItemPopup.showBuy(true);
        }
        else
        {
            m_premiumItemPopup.showBuy(false);
        }

        m_premiumItemPopup.showViewItem(true);
        m_premiumItemPopup.setLayer(10);
    }

    /// <summary>
    /// Shows or hides the premium popup without rebuilding it. On each call, buy availability is
    /// checked again against the player's current platinum.
    /// </summary>
    private void showPremiumPopup(bool show) //had to add this for view item back button
    {
        if(m_premiumItemPopup != null)
        {
            m_premiumItemPopup.show(show);
            int currentPlatValue = m_premiumItemPopup.GetPremiumShopItem().GetPrice();

            if (currentPlatValue <= m_game.m_playersInvent.m_platCoins)
            {
                m_premiumItemPopup.showBuy(true);
            }
            else
            {
                m_premiumItemPopup.showBuy(false);
            }
        }
    }

    /// <summary>
    /// Opens a read-only detail popup in which only the back button is visible. Any previous detail
    /// popup is destroyed first.
    /// </summary>
    private void setupPopup(CItem item)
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

        m_itemPopup = new CItemPopup(m_game, this, m_pnlMain, item.m_itemTemplate, 0, 0, item.m_ServerInventoryID, BOX_SIZE);
        m_itemPopup.showUse(false);
        m_itemPopup.showDrop(false);
        m_itemPopup.showBuy(false);
        m_itemPopup.showSell(false);
        m_itemPopup.showBack(true);
        m_itemPopup.showPrice(false);
        m_itemPopup.showEquip(false);
        m_itemPopup.showUnequip(false);


        m_itemPopup.setLayer(10);
    }

    /// <summary>
    /// These item-popup callbacks do nothing on this screen; buying goes through
    /// buySelectedPremiumItem instead.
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

    /// <summary>
    /// Back from the detail view: the hidden premium popup is shown again and the detail popup is
    /// destroyed.
    /// </summary>
    public void backToPremiumPopup(int serverID)
    {
        showPremiumPopup(true);
        closePopup();
    }

    public void closePopup()
    {
        if (m_itemPopup != null)
        {
            m_itemPopup.Destroy();
            m_itemPopup = null;
        }
    }

    /// <summary>
    /// The icon callbacks here are empty.
    /// </summary>
    public void IconPressed(GameObject gameObject)
    {
    }

    public void IconUp(GameObject gameObject)
    {
    }

    public void IconDragged(GameObject gameObject)
    {
    }

    public void IconDragged(GameObject gameObject, Vector2 dragAmount)
    {
    }

    public void IconClicked(GameObject gameObject)
    {
    }

    /// <summary>
    /// Loads the icon background texture once and wraps it in a material using the same shader as
    /// the icon atlas. Later reads return the cached material.
    /// </summary>
    public UnityEngine.Material BackgroundMaterial
    {
        get
        {
            Texture2D template = null;

            if (m_iconBackground == null)
            {
                CUtilities.logDebug("Invent Loading inv_rightboxiconbg");
                template = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");
                m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));

                m_iconBackground.SetTexture("_MainTex", template);
            }

            return m_iconBackground;
        }
    }

    /// <summary>
    /// A single atlas serves every icon, so texName is not consulted.
    /// </summary>
    public Texture2DAtlasManager GetAtlasForSprite(string texName)
    {
        return m_iconAtlasManager;
    }

    /// <summary>
    /// Makes the popup's item the purchase target. Stackable items open the number box, and
    /// NumBox_ConfirmPressed then sends the chosen quantity. Other items go to BuyItem, which sends
    /// a single unit only if serverID equals the item's stock ID.
    /// </summary>
    public void buySelectedPremiumItem(int serverID)
    {
        m_selectedItem = m_premiumItemPopup.GetPremiumShopItem();

        if (m_selectedItem.GetItem().getIsStackable())
        {
            ShowNumItem(true, m_selectedItem);
        }
        else
        {
            BuyItem(serverID);
        }
    }

    /// <summary>
    /// Builds a display item from the row's template, opens the detail popup for it, and hides the
    /// premium popup without destroying it, so backToPremiumPopup can bring it back.
    /// </summary>
    public void viewItem(int serverID)
    {
        ShopItem item = m_premiumItemPopup.GetShopItem(); 
        if(item != null)
        {
            CItem displayItem = new CItem(item.ItemTemplate);

            if (displayItem != null)
            {
                // The template ID stands in as the server inventory ID that the detail popup is
                // created with.
                displayItem.m_ServerInventoryID = item.ItemTemplate.GetID();
                
                setupPopup(displayItem);
                showPremiumPopup(false);
            }
        }
    }

    /// <summary>
    /// Destroys the premium popup if one exists and clears the reference.
    /// </summary>
    public void closePremiumPopup()
    {
        if (m_premiumItemPopup != null)
        {
            m_premiumItemPopup.Destroy();
            m_premiumItemPopup = null;
        }
    }
}
