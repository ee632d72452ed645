#pragma warning disable 618
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Script class for social screen buttons and UI updates.
/// </summary>
class CUI_Social : MonoBehaviour, INumBoxOwner, IButtonHandler
{
    #region Private | Set upon initiation
    // To keep track of current page of social list
    private int m_currentPage = 1;
    private int m_totalPages = 1;

    // List of players in specific list to be displayed on page
    private List<CSocialPlayerCharacter> m_AllPlayersInSpecificList = new List<CSocialPlayerCharacter>();
    private List<CSocialPlayerCharacter> m_SearchedPlayers = new List<CSocialPlayerCharacter>();

    // page player list;
    private List<CSocialPlayerCharacter> m_playerPageObjects = new List<CSocialPlayerCharacter>();

    // pool of gameObjects for the social list
    private const double MIN_LIST_REQUEST_TIME = 15.0;
    private List<GameObject> m_poolGameObjects = new List<GameObject>();
    const int m_numberPerPage = 25;
    private const int m_kPoolObjects = 9;

    private UnityEngine.Camera m_socialCamera;

    // E | Buttons
    private GameObject m_btnAddFriend;
    private GameObject m_btnBack;
    private GameObject m_btnBlock;
    private GameObject m_btnCreateClan;
    private GameObject m_btnInviteClan;
    private GameObject m_btnDemote;
    private GameObject m_btnInviteGroup;
    private GameObject m_btnLeaveClan;
    private GameObject m_btnLeaveGroup;
    private GameObject m_btnPromote;
    private GameObject m_btnRemoveFriend;
    private GameObject m_btnTrade;
    private GameObject m_btnWhisper;
    private GameObject m_btnUnblock;

    private GameObject m_objScrolling;
    private UIPanel m_pnlScrolling;

    private GameObject m_pnlMain;

    private UISprite m_imgBannerFriends;
    private UISprite m_imgBannerGroup;
    private UISprite m_imgBannerArea;
    private UISprite m_imgBannerClan;

    private GameObject m_btnClanMessage;

    private GameObject m_lblClanName;
    private GameObject m_lblClanOnline;

    private GameObject m_tmpSocialItem;

    private UILabel m_lblInsertClanName;
    private UIInput m_inputInsertClanName;

    private GameObject m_pnlCreateClanInput;

    /// <summary>Set when the clan name input should be shown on the next update.</summary>
    internal bool bConfirmCreateClan = false;

    // buttons we are not creating objects for the the buttonmanager
    private GameObject m_buttonHolder;

    private bool m_bIsOnClanPage = false;

    private GameObject m_pnlClanMessage;
    private GameObject m_clanMessageBackground;

    private GameObject m_scrollMessage;

    private GameObject m_lblTitle;

    private GameObject m_lblMessage;

    private Vector3 m_lblEmptyPositionNormal;
    private Vector3 m_lblEmptyPositionClan;

    private GameObject m_btnConfirm;
    private GameObject m_btnWriteMessage;
    private GameObject m_inputMessage;
    private Vector4 m_V4PnlScrollingOriginalPositionNormalPage = new Vector4(-135, -5, 500, 345);
    private Vector4 m_V4PnlScrollingOriginalPositionGroupPage = new Vector4(-135, -25, 500, 390);

    private float originalScreenHeight = 480.0f;
    private float originalScreenWidth = 800.0f;

    private bool m_isWritingMessage = false;

    private CGame m_game;
    private CController m_controller;
    private bool m_disbanding = false;
    private int m_confirmState = 0;

    private bool m_hasRequiredToken = false;
    private GameObject m_objScrollBar;
    private UIScrollBar m_scrollSocial;
    private int m_scrollbarHeight;
    private bool m_bRequiresUpdate = false;

    private GameObject m_btnNextPage;
    private GameObject m_btnBackPage;
    private GameObject m_btnNoOfPages;
    private UILabel m_lblNoOfPages;
    private float m_yScrollingPanelOffset = 0;

    private bool m_bSearching = false;
    private GameObject m_inptSearch;
    private GameObject m_btnCancelSearch;

    private GameObject m_lblEmpty;

    private UISprite m_imgBackground;
    private GameObject m_bottomObject;

    private UI_NumBox m_numBox;
    private int m_selectedPlayer = -1;

    private bool m_bFirstUpdate = true;
    public UIFont m_labelFont;

    #endregion

    #region Public | Set up upon initiation
    #endregion

    #region INumBox methods
    void INumBoxOwner.NumBox_NumberChanged(ref int newNumber, UI_NumBox numBox)
    {
    }

    void INumBoxOwner.NumBox_ConfirmPressed(int finalValue, UI_NumBox numBox)
    {
        m_currentPage = finalValue;
        updateForPage(m_currentPage, m_bSearching);
        ShowNumPage(false);
    }

    void INumBoxOwner.NumBox_CancelPressed(UI_NumBox numBox)
    {
    }

    void INumBoxOwner.NumBox_BoxClosed(UI_NumBox numBox)
    {
    }
    #endregion

    #region Variables
    internal float xPos = ((Screen.width / 3) - (Screen.width / 2));
    internal float yPos = (Screen.height / 5.1f);

    private double m_lastUpdateRequestTime;

    private bool m_globalListChanged = false;

    internal bool GlobalListChanged
    {
        get { return m_globalListChanged; }
        set { m_globalListChanged = value; }
    }
    #endregion

    /// <summary>
    /// Finds objects that are connected to this script.
    /// </summary>
    private void Awake()
    {

        CUtilities.SetUpButtonManager(this);
        // camera
        m_socialCamera = CUtilities.RecursiveFind(gameObject, "SocialCamera").GetComponent<UnityEngine.Camera>();

        // buttons
        m_btnAddFriend = CUtilities.RecursiveFind(gameObject, "btnAddFriend");
        m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
        m_btnBlock = CUtilities.RecursiveFind(gameObject, "btnBlock");
        m_btnCreateClan = CUtilities.RecursiveFind(gameObject, "btnCreateClan");
        m_btnInviteClan = CUtilities.RecursiveFind(gameObject, "btnInviteClan");
        m_btnDemote = CUtilities.RecursiveFind(gameObject, "btnDemote");
        m_btnInviteGroup = CUtilities.RecursiveFind(gameObject, "btnInviteGroup");
        m_btnLeaveClan = CUtilities.RecursiveFind(gameObject, "btnLeaveClan");
        m_btnLeaveGroup = CUtilities.RecursiveFind(gameObject, "btnLeaveGroup");
        m_btnPromote = CUtilities.RecursiveFind(gameObject, "btnPromote");
        m_btnRemoveFriend = CUtilities.RecursiveFind(gameObject, "btnRemoveFriend");
        m_btnTrade = CUtilities.RecursiveFind(gameObject, "btnTrade");
        m_btnWhisper = CUtilities.RecursiveFind(gameObject, "btnWhisper");
        m_btnUnblock = CUtilities.RecursiveFind(gameObject, "btnUnblock");

        m_objScrolling = CUtilities.RecursiveFind(gameObject, "pnlScrolling");
        m_pnlScrolling = m_objScrolling.GetComponent<UIPanel>();

        m_pnlMain = GameObject.Find("pnlMain");

        m_imgBannerFriends = GameObject.Find("imgBannerFriends").GetComponent<UISprite>();
        m_imgBannerArea = GameObject.Find("imgBannerArea").GetComponent<UISprite>();
        m_imgBannerClan = GameObject.Find("imgBannerClan").GetComponent<UISprite>();
        m_imgBannerGroup = GameObject.Find("imgBannerGroup").GetComponent<UISprite>();

        m_btnClanMessage = CUtilities.RecursiveFind(gameObject, "btnClanMessage");

        m_lblClanName = CUtilities.RecursiveFind(gameObject, "lblClanName");
        m_lblClanOnline = CUtilities.RecursiveFind(gameObject, "lblClanOnline");

        m_lblInsertClanName = CUtilities.RecursiveFind(gameObject, "lblInsertClan").GetComponent<UILabel>();
        m_inputInsertClanName = CUtilities.RecursiveFind(gameObject, "inputInsertClan").GetComponent<UIInput>();

        m_buttonHolder = GameObject.Find("ButtonHolder");

        m_pnlClanMessage = CUtilities.RecursiveFind(gameObject, "pnlClanMessage");
        m_clanMessageBackground = CUtilities.RecursiveFind(gameObject, "imgClanBg");

        m_lblTitle = CUtilities.RecursiveFind(gameObject, "lblTitle");
        m_lblMessage = CUtilities.RecursiveFind(gameObject, "lblMessage");

        m_btnConfirm = CUtilities.RecursiveFind(gameObject, "btnConfirm");
        m_btnWriteMessage = CUtilities.RecursiveFind(gameObject, "btnWriteMessage");
        m_scrollMessage = CUtilities.RecursiveFind(gameObject, "scrollMessage");
        m_inputMessage = CUtilities.RecursiveFind(gameObject, "inputMessage");

        m_btnNextPage = CUtilities.RecursiveFind(gameObject, "btnForwardAPage");
        m_btnBackPage = CUtilities.RecursiveFind(gameObject, "btnBackAPage");
        m_btnNoOfPages = CUtilities.RecursiveFind(gameObject, "btnNoOfPages");
        m_lblNoOfPages = m_btnNoOfPages.GetComponentInChildren<UILabel>();
        m_bottomObject = CUtilities.RecursiveFind(gameObject, "BottomObject");

        m_inptSearch = CUtilities.RecursiveFind(gameObject, "inptSearch");
        m_inptSearch.GetComponent<UIInput>().onSubmit.Add(new EventDelegate(SearchForName));

        m_btnCancelSearch = CUtilities.RecursiveFind(gameObject, "btnCancelSearch");
        m_btnCancelSearch.GetComponent<UIButton>().isEnabled = false;
        m_btnCancelSearch.GetComponent<UIButton>().UpdateColor(false, true);

        m_lblEmpty = CUtilities.RecursiveFind(gameObject, "lblEmpty");
        m_lblEmpty.SetActive(false);

        m_imgBackground = CUtilities.RecursiveFind(gameObject, "imgBackground").GetComponent<UISprite>();
        m_yScrollingPanelOffset = (Screen.height / 5.1f);

        m_objScrollBar = CUtilities.RecursiveFind(gameObject, "objScrollBar");
        GameObject scrollObj = CUtilities.RecursiveFind(gameObject, "scrollSocial");
        m_scrollSocial = scrollObj.GetComponent<UIScrollBar>();
        if (m_inputInsertClanName != null)
        {
            m_inputInsertClanName.onSubmit.Add(new EventDelegate(clanNameEntered));
        }

        if (m_inputMessage != null)
        {
            m_inputMessage.GetComponent<UIInput>().onSubmit.Add(new EventDelegate(clanMessageEntered));
        }

        if (m_pnlClanMessage != null)
        {
            m_pnlClanMessage.SetActive(false);
        }

        if ((m_pnlClanMessage == null) && (m_inputMessage != null))
        {
            m_inputMessage.SetActive(false);
        }

        m_pnlCreateClanInput = CUtilities.RecursiveFind(gameObject, "pnlCreateClanInput");

        m_selectedPlayer = -1;

        // social list item
        m_tmpSocialItem = (GameObject)Resources.Load("prefabs/tmpSocialItem");

        // number popup
        GameObject numBox = (GameObject)Resources.Load("prefabs/pnlNumBox");
        GameObject pnlNum = (GameObject)Instantiate(numBox);
        m_numBox = pnlNum.GetComponent<UI_NumBox>();
        if (m_pnlMain != null)
        {
            m_numBox.transform.parent = m_pnlMain.transform;
        }
        m_numBox.transform.localPosition = new Vector3(0f, 0f, -25);
        m_numBox.transform.localScale = new Vector3(1f, 1f, 1f);
        m_numBox.name = "pnlNumBox";
        m_numBox.SetUp(this);

        // resizing
        resize();

        // handle to the game object
        try
        {
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_UI_Social = this;
            m_controller = m_game.m_controller;
        }
        catch (System.Exception e)
        {
            CUtilities.logDebug(e.Message + e.StackTrace);
        }

        changeTitle();

        // buttons
        setButtons();

        // 3D objects camera - so it doesn't show up in the beginning screens
        EnableCameras();

        m_game.screenFinishedLoading(CGame.GameScreen.Social);

        m_game.m_hud.m_SwitchHud.setSwitchMenuToActive(true);

        if (m_game.m_lastSocial == SOCIAL_LIST.Clan)
        {
            m_bIsOnClanPage = true;
            resetScrollingPanelToClan();
        }
        else if (m_game.m_lastSocial == SOCIAL_LIST.Group)
        {
            resetScrollingPanelToGroup();
            m_bIsOnClanPage = false;
        }
        else
        {
            resetScrollingPanelPosition();
            m_bIsOnClanPage = false;
        }
    }

    /// <summary>
    /// Implement the properties on the main button normally found using ButtonStateMachineForUnscaledRect
    /// </summary>
    public GameObject ButtonContainingObject
    {
        get
        {
            return gameObject;
        }
    }
    /// <summary>
    /// Enables 3D rendering camera.
    /// </summary>
    private void EnableCameras()
    {
        m_socialCamera.enabled = true;
    }

    /// <summary>
    /// Resizes all the assets for the scaled window.
    /// </summary>
    private void resize()
    {
        CController.resizeObject(m_btnBack);
        CController.resizeObject(m_btnClanMessage);
        CController.resizeObject(m_btnConfirm);
        CController.resizeObject(m_btnWriteMessage);
        CController.resizeObject(m_objScrollBar);
        Vector3 labelTemp = m_inputInsertClanName.transform.localScale;
        m_inputInsertClanName.transform.localScale = new Vector3(labelTemp.x * CController.m_uiScaling, labelTemp.y * CController.m_uiScaling, labelTemp.z * CController.m_uiScaling);
        CController.resizeObject(m_imgBannerArea.gameObject);
        CController.resizeObject(m_imgBannerClan.gameObject);
        CController.resizeObject(m_btnWriteMessage.gameObject);
        CController.resizeObject(m_imgBannerGroup.gameObject);
        CController.resizeObject(m_imgBannerFriends.gameObject);

        CController.resizeObject(m_btnBackPage);
        CController.resizeObject(m_btnNextPage);
        CController.resizeObject(m_btnNoOfPages);
        CController.resizeObject(m_btnCancelSearch);
        CController.resizeObject(m_inptSearch);

        labelTemp = m_lblEmpty.transform.localScale;
        m_lblEmpty.transform.localScale = new Vector3(labelTemp.x * CController.m_uiScaling, labelTemp.y * CController.m_uiScaling, labelTemp.z * CController.m_uiScaling);

        labelTemp = m_lblClanName.transform.localScale;
        m_lblClanName.transform.localScale = new Vector3(labelTemp.x * CController.m_uiScaling, labelTemp.y * CController.m_uiScaling, labelTemp.z * CController.m_uiScaling);

        labelTemp = m_lblClanOnline.transform.localScale;
        m_lblClanOnline.transform.localScale = new Vector3(labelTemp.x * CController.m_uiScaling, labelTemp.y * CController.m_uiScaling, labelTemp.z * CController.m_uiScaling);

        labelTemp = m_lblMessage.transform.localScale;
        m_lblMessage.transform.localScale = new Vector3(labelTemp.x * CController.m_uiScaling, labelTemp.y * CController.m_uiScaling, labelTemp.z * CController.m_uiScaling);

        labelTemp = m_inputMessage.transform.localScale;
        m_inputMessage.transform.localScale = new Vector3(labelTemp.x * CController.m_uiScaling, labelTemp.y * CController.m_uiScaling, labelTemp.z * CController.m_uiScaling);

        labelTemp = m_lblTitle.transform.localScale;
        m_lblTitle.transform.localScale = new Vector3(labelTemp.x * CController.m_uiScaling, labelTemp.y * CController.m_uiScaling, labelTemp.z * CController.m_uiScaling);

        // Perser Position
        Vector4 originalPanelPosition = m_V4PnlScrollingOriginalPositionNormalPage;

        float panelWidth = originalPanelPosition.z / originalScreenWidth;
        float panelHeight = originalPanelPosition.w / originalScreenHeight;

        float panelX = originalPanelPosition.x / originalScreenWidth;
        float panelY = originalPanelPosition.y / originalScreenHeight;

        float finalPanelWidth = panelWidth * Screen.width;
        float finalPanelHeight = panelHeight * Screen.height;

        float finalPanelX = panelX * Screen.width;
        float finalPanelY = panelY * Screen.height;

        SetHeightOfScrollBar(finalPanelHeight / CController.m_uiScaling);

        m_pnlScrolling.clipRange = new Vector4(finalPanelX, finalPanelY, finalPanelWidth, finalPanelHeight);

        m_V4PnlScrollingOriginalPositionNormalPage = m_pnlScrolling.clipRange;

        originalPanelPosition = m_V4PnlScrollingOriginalPositionGroupPage;

        panelWidth = originalPanelPosition.z / originalScreenWidth;
        panelHeight = originalPanelPosition.w / originalScreenHeight;

        panelX = originalPanelPosition.x / originalScreenWidth;
        panelY = originalPanelPosition.y / originalScreenHeight;

        finalPanelWidth = panelWidth * Screen.width;
        finalPanelHeight = panelHeight * Screen.height;

        finalPanelX = panelX * Screen.width;
        finalPanelY = panelY * Screen.height;

        m_V4PnlScrollingOriginalPositionGroupPage = new Vector4(finalPanelX, finalPanelY, finalPanelWidth, finalPanelHeight);

        m_clanMessageBackground.GetComponent<BoxCollider>().size = new Vector3(Screen.width, Screen.height, 0f);

        // Perser Position
        originalPanelPosition = m_clanMessageBackground.transform.localScale;

        panelWidth = originalPanelPosition.x / originalScreenWidth;
        panelHeight = originalPanelPosition.y / originalScreenHeight;

        finalPanelWidth = panelWidth * Screen.width;
        finalPanelHeight = panelHeight * Screen.height;

        m_clanMessageBackground.transform.localScale = new Vector3(finalPanelWidth, finalPanelHeight, 0f);

        // Perser Position
        originalPanelPosition = m_scrollMessage.GetComponent<UIPanel>().clipRange;

        panelWidth = originalPanelPosition.z / originalScreenWidth;
        panelHeight = originalPanelPosition.w / originalScreenHeight;

        panelX = originalPanelPosition.x / originalScreenWidth;
        panelY = originalPanelPosition.y / originalScreenHeight;

        finalPanelWidth = panelWidth * Screen.width;
        finalPanelHeight = panelHeight * Screen.height;

        finalPanelX = panelX * Screen.width;
        finalPanelY = panelY * Screen.height;

        m_scrollMessage.GetComponent<UIPanel>().clipRange = new Vector4(finalPanelX, finalPanelY, finalPanelWidth, finalPanelHeight);

        m_lblMessage.transform.localPosition = new Vector3(-finalPanelWidth / 2.0f, finalPanelHeight / 2.0f);

        m_lblEmptyPositionNormal = new Vector3(-(m_pnlScrolling.clipRange.z / 2) + (m_pnlScrolling.clipRange.x) + 50, (m_pnlScrolling.clipRange.w / 2) - (m_pnlScrolling.clipRange.y) - 30, 0);
        m_lblEmptyPositionClan = new Vector3(-(m_pnlScrolling.clipRange.z / 2) + (m_pnlScrolling.clipRange.x) + 50, (m_pnlScrolling.clipRange.w / 2) - (m_pnlScrolling.clipRange.y) - 60, 0);
        m_lblEmpty.transform.localPosition = new Vector3(-(m_pnlScrolling.clipRange.z / 2) + (m_pnlScrolling.clipRange.x) + 50, (m_pnlScrolling.clipRange.w / 2) - (m_pnlScrolling.clipRange.y) - 30, 0);

        CController.resizeObject(m_buttonHolder);
    }

    private void SetHeightOfScrollBar(float height)
    {
        UISprite bgSprite = GameObject.Find("imgScrollBack").GetComponent<UISprite>();
        float heightDifference = 0.0f;


        if (bgSprite != null)
        {
            Vector3 bgSpriteTemp = bgSprite.transform.localScale;
            bgSpriteTemp.y = height;
            heightDifference = bgSprite.height - m_scrollSocial.backgroundWidget.height;
            bgSprite.height = (int)bgSpriteTemp.y;
        }

        Vector3 tempScrollArea = m_scrollSocial.backgroundWidget.transform.localScale;
        tempScrollArea.y = height - heightDifference;
        m_scrollSocial.backgroundWidget.height = (int)tempScrollArea.y;
        m_scrollSocial.foregroundWidget.height = (int)tempScrollArea.y;
    }

    /// <summary>
    /// Create a pool of GameObjects so that nothing is created during normal play
    /// </summary>
    private void createPool()
    {
        for (int i = 0; i < m_kPoolObjects; i++)
        {
            Vector3 originalPrefabSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
            Vector3 actualPrefabSize = originalPrefabSize * CController.m_uiScaling;

            GameObject newGameObject = createGameObject(m_controller, m_tmpSocialItem, m_objScrolling, xPos, yPos);
            newGameObject.SetActive(false);
            m_poolGameObjects.Add(newGameObject);

            yPos -= actualPrefabSize.y;
        }
    }

    /// <summary>
    /// create a single game object based off the template. Also sets up the references so that it can be
    /// interacted with.
    /// </summary>
    /// <param name="controller">Controller.</param>
    /// <param name="template">Template.</param>
    /// <param name="parent">Parent.</param>
    /// <param name="xpos">Xpos.</param>
    /// <param name="ypos">Ypos.</param>
    internal GameObject createGameObject(CController controller, GameObject template, GameObject parent, float xpos, float ypos)
    {
        m_controller = controller;
        GameObject socialRow = (GameObject)Instantiate(template);

        // Parent to the selected panel
        Vector4 temp = parent.GetComponent<UIPanel>().clipRange; // store the panel clipRegion
        socialRow.transform.parent = parent.transform;
        socialRow.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        // Resize
        CController.resizeObject(socialRow);

        // Position
        socialRow.transform.localPosition = new Vector3(xpos, ypos, -2);


        // Record information about the social item
        tmpSocialItem theItem = socialRow.GetComponent<tmpSocialItem>();
        float length = temp.z;
        theItem.ItemLength = length;

        // Change the width of the item to the correct size
        socialRow.GetComponent<UIWidget>().width = (int)((length) / CController.m_uiScaling);

        UIToggle theToggle = socialRow.GetComponent<UIToggle>();
        theToggle.isChecked = false;

        // connect it up to the button system
        UIEventListener.Get(socialRow).onClick += controller.m_game.m_UI_Social.ButtonPressed;

        socialRow.GetComponent<UIDragScrollView>().scrollView = parent.GetComponent<UIScrollView>();

        return socialRow;
    }

    /// <summary>
    /// Checks for updates.
    /// </summary>
    private void Update()
    {
        if (bConfirmCreateClan)
        {
            bConfirmCreateClan = false;
            if (m_pnlCreateClanInput != null) CUtilities.SetActiveRecursively(m_pnlCreateClanInput, true);
            if ((m_pnlCreateClanInput == null) && (m_inputInsertClanName != null)) m_inputInsertClanName.enabled = false;
            m_inputInsertClanName.isSelected = true;
        }

        if (m_pnlClanMessage.activeSelf)
        {
            m_lblMessage.GetComponent<UILabel>().text = m_game.GetClan().GetClanMessage();

            // Use label instead of text to get correct height
            updateClanMessageBoxCollider();
        }
        
        if (m_bFirstUpdate)
        {
            createPool();
            pageChanged();
            m_bFirstUpdate = false;
        }
        if (m_globalListChanged && m_game.m_lastSocial == SOCIAL_LIST.Clan)
        {
            float temp = m_scrollSocial.value;
            m_globalListChanged = false;
            listUpdated();
            m_scrollSocial.value = temp;

        }

        if (m_bRequiresUpdate)
        {
            m_bRequiresUpdate = false;
            updateForPage(m_currentPage, m_bSearching);
        }
    }

    /// <summary>Player has pressed enter or similar on the clan name. Use it.</summary>
    internal void clanNameEntered()
    {
        string str = m_lblInsertClanName.text;
        int iLen = m_lblInsertClanName.text.Length;
        if (iLen > 0)
        {
            if (str[iLen - 1] == '|')
            {
                str = str.Substring(0, iLen - 1);
            }

            bConfirmCreateClan = false;
            m_game.m_controller.m_networkManager.ClanNetworkHandler.sendCreateClanRequest(str);

            if (m_pnlCreateClanInput != null) CUtilities.SetActiveRecursively(m_pnlCreateClanInput, false);
            if ((m_pnlCreateClanInput == null) && (m_inputInsertClanName != null)) m_inputInsertClanName.enabled = false;
        }
    }

    /// <summary>Player has pressed enter or similar on the message box. Use it.</summary>
    internal void clanMessageEntered()
    {
        string str = m_inputMessage.GetComponent<UIInput>().value;
        int iLen = str.Length;
        if (iLen > 0)
        {

            if (str[iLen - 1] == '|')
            {
                str = str.Substring(0, iLen - 1);
            }
            m_game.m_controller.m_networkManager.ClanNetworkHandler.SendChangeClanMessage(str);

            if (m_inputMessage != null) m_inputMessage.SetActive(false);
        }
        if (CController.useOnScreenKeyboard)
        {
            if (CController.onScreenKeyboard.GetKeyboardObject() != null && CController.onScreenKeyboard.IsDone())
            {
                CController.onScreenKeyboard.Close();
            }
        }
    }

    internal void SearchForName()
    {
        string value = m_inptSearch.GetComponent<UIInput>().value;

        if (value == null || value == string.Empty)
        {
            // If no search string, revert
            resetSearch();
        }
        else
        {
            m_bSearching = true;
            value = value.ToLower();

            string name = string.Empty;

            m_SearchedPlayers.Clear();
            for (int i = 0; i < m_AllPlayersInSpecificList.Count; i++)
            {
                name = m_AllPlayersInSpecificList[i].m_name.ToLower();
                if (name.Contains(value))
                {
                    m_SearchedPlayers.Add(m_AllPlayersInSpecificList[i]);
                }
            }

            setUpInitialValues(m_SearchedPlayers);

            m_scrollSocial.value = 0.0f;

            updateForPage(1, m_bSearching);

            m_btnCancelSearch.GetComponent<UIButton>().isEnabled = true;
            m_btnCancelSearch.GetComponent<UIButton>().UpdateColor(true, true);
        }

    }

    private void resetSearch()
    {
        m_bSearching = false;
        m_inptSearch.GetComponent<UIInput>().value = string.Empty;
        setUpInitialValues(m_AllPlayersInSpecificList);
        updateForPage(1, m_bSearching);
        m_btnCancelSearch.GetComponent<UIButton>().isEnabled = false;
        m_btnCancelSearch.GetComponent<UIButton>().UpdateColor(false, true);
    }

    internal void resetScrollingPanelPosition()
    {
        resetScrollingPanelLocalPosition();
        m_pnlScrolling.baseClipRegion = m_V4PnlScrollingOriginalPositionNormalPage;
        resetScrollingPanelLocalPosition();
    }

    internal void resetScrollingPanelLocalPosition()
    {
        m_objScrolling.transform.localPosition = new Vector3(0.0f, 0.0f);
        m_pnlScrolling.clipOffset = new Vector2(0f, 0f);
    }

    internal void resetScrollingPanelToClan()
    {
        resetScrollingPanelLocalPosition();
        m_pnlScrolling.clipOffset = new Vector2(0.000f, (-0.034f * Screen.height));
        Vector4 rect = m_V4PnlScrollingOriginalPositionNormalPage;
        m_pnlScrolling.baseClipRegion = new Vector4(rect.x, rect.y, rect.z, rect.w - rect.w / 10);
        m_objScrolling.transform.localPosition = new Vector3(0.0f, 0.0f);
    }

    internal void resetScrollingPanelToGroup()
    {
        resetScrollingPanelLocalPosition();
        m_pnlScrolling.baseClipRegion = m_V4PnlScrollingOriginalPositionGroupPage;
        resetScrollingPanelLocalPosition();
    }

    internal void pageChanged()
    {
        double now = m_controller.SystemcurrentTimeSeconds();
        if ((m_controller != null) && (m_lastUpdateRequestTime + MIN_LIST_REQUEST_TIME < now))
        {
            m_controller.m_networkManager.FriendNetworkHandler.sendSocialListRequest();
            m_lastUpdateRequestTime = now;
        }

        m_pnlClanMessage.SetActive(false);
        m_selectedPlayer = -1;

        if (!m_bFirstUpdate)
        {
            resetSearch();
        }

        listUpdated();
    }

    private void changeTitle()
    {
        switch (m_game.m_lastSocial)
        {
            case SOCIAL_LIST.All:
                CUtilities.SetActiveRecursively(m_btnClanMessage, false);
                CUtilities.SetActiveRecursively(m_lblClanName, false);
                CUtilities.SetActiveRecursively(m_lblClanOnline, false);

                m_imgBannerArea.active = true;
                m_imgBannerClan.active = false;
                m_imgBannerFriends.active = false;
                m_imgBannerGroup.active = false;

                m_imgBackground.spriteName = "social_bg";

                m_bottomObject.SetActive(true);

                break;
            case SOCIAL_LIST.Clan:
                if (m_game.GetClan().GetClanID() != -1)
                {
                    CUtilities.SetActiveRecursively(m_btnClanMessage, true);
                    CUtilities.SetActiveRecursively(m_lblClanOnline, true);
                    CUtilities.SetActiveRecursively(m_lblClanName, true);
                }
                else
                {
                    CUtilities.SetActiveRecursively(m_lblClanOnline, false);
                    CUtilities.SetActiveRecursively(m_btnClanMessage, false);
                    CUtilities.SetActiveRecursively(m_lblClanName, false);
                }
                m_imgBannerArea.active = false;
                m_imgBannerClan.active = true;
                m_imgBannerFriends.active = false;
                m_imgBannerGroup.active = false;

                m_imgBackground.spriteName = "social_bg";

                m_bottomObject.SetActive(true);

                break;
            case SOCIAL_LIST.Friends:
                CUtilities.SetActiveRecursively(m_btnClanMessage, false);
                CUtilities.SetActiveRecursively(m_lblClanOnline, false);
                CUtilities.SetActiveRecursively(m_lblClanName, false);
                m_imgBannerArea.active = false;
                m_imgBannerClan.active = false;
                m_imgBannerFriends.active = true;
                m_imgBannerGroup.active = false;

                m_bottomObject.SetActive(true);

                m_imgBackground.spriteName = "social_bg";

                break;
            case SOCIAL_LIST.Group:
                CUtilities.SetActiveRecursively(m_lblClanOnline, false);
                CUtilities.SetActiveRecursively(m_btnClanMessage, false);
                CUtilities.SetActiveRecursively(m_lblClanName, false);
                m_imgBannerArea.active = false;
                m_imgBannerClan.active = false;
                m_imgBannerFriends.active = false;
                m_imgBannerGroup.active = true;
                m_imgBackground.spriteName = "social_bg_group";
                m_bottomObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Update the scroll list. Note: Must not create or destroy gameObjects in here, this function
    /// gets called when friends or clan members log in and out, and that exposes bugs in the game engine
    /// when done rapidly.
    /// </summary>
    internal void listUpdated()
    {
        m_playerPageObjects.Clear();
        for (int i = 0; i < m_poolGameObjects.Count; i++)
        {
            m_poolGameObjects[i].SetActive(false);
        }

        m_AllPlayersInSpecificList.Clear();
        bool bEmptyList = false;

        changeTitle();

        switch (m_game.m_lastSocial)
        {
            case SOCIAL_LIST.Clan:
                m_bIsOnClanPage = true;

                if (m_game.GetClan().GetClanID() != -1)
                {
                    UILabel temp = m_lblClanName.GetComponent<UILabel>();
                    temp.text = "Clan " + m_game.GetClan().GetClanName();

                    // count online
                    temp = m_lblClanOnline.GetComponent<UILabel>();

                    IEnumerable<CSocialPlayerCharacter> clanList = null;
                    m_yScrollingPanelOffset = (Screen.height / 5.0f);

                    clanList = m_game.GetGlobalSocialList().Where(p => p.ClanMember == true).OrderByDescending(p => p.Online).ThenByDescending(p => (int)p.m_clanRank);

                    m_AllPlayersInSpecificList = clanList.ToList<CSocialPlayerCharacter>();

                    int numberOnline = 0;
                    for (int i = 0; i < m_AllPlayersInSpecificList.Count; i++)
                    {
                        if (m_AllPlayersInSpecificList[i].Online == true)
                        {
                            numberOnline += 1;
                        }
                    }

                    temp.text = "Online: " + numberOnline;

                    if (!m_bSearching)
                    {
                        setUpInitialValues(m_AllPlayersInSpecificList);
                    }
                    updateForPage(m_currentPage, m_bSearching);
                }
                else
                {
                    m_lblEmpty.transform.localPosition = m_lblEmptyPositionNormal;
                    m_lblEmpty.GetComponent<UILabel>().text = "You are not in a clan.";
                    m_lblEmpty.SetActive(true);
                    bEmptyList = true;
                }
                break;
            case SOCIAL_LIST.All:
                m_bIsOnClanPage = false;
                m_yScrollingPanelOffset = (Screen.height / 3.8f);
                List<CSocialPlayerCharacter> allList = m_game.GetGlobalSocialList().FindAll(x => x.Regional && x.Online == true).ToList();
                m_AllPlayersInSpecificList = allList.ToList<CSocialPlayerCharacter>();

                m_lblEmpty.GetComponent<UILabel>().text = "No results for this area.";

                if (!m_bSearching)
                {
                    setUpInitialValues(m_AllPlayersInSpecificList);
                }
                updateForPage(m_currentPage, m_bSearching);
                break;
            case SOCIAL_LIST.Friends:
                m_bIsOnClanPage = false;

                IEnumerable<CSocialPlayerCharacter> friendsList = null;
                m_yScrollingPanelOffset = (Screen.height / 3.8f);

                friendsList = m_game.GetGlobalSocialList().Where(p => p.Friend == true).OrderByDescending(p => p.Online).ThenBy(p => p.m_name);


                m_AllPlayersInSpecificList = friendsList.ToList<CSocialPlayerCharacter>();

                m_lblEmpty.GetComponent<UILabel>().text = "You have not added any friends yet.";

                if (!m_bSearching)
                {
                    setUpInitialValues(m_AllPlayersInSpecificList);
                }
                updateForPage(m_currentPage, m_bSearching);
                break;
            case SOCIAL_LIST.Group:
                m_bIsOnClanPage = false;

                IEnumerable<CSocialPlayerCharacter> groupList = null;
                m_yScrollingPanelOffset = (Screen.height / 3.8f);

                groupList = m_game.GetGlobalSocialList().Where(p => p.Grouped == true).OrderBy(p => p.m_name);


                m_AllPlayersInSpecificList = groupList.ToList<CSocialPlayerCharacter>();

                m_lblEmpty.GetComponent<UILabel>().text = "You are not in a group.";

                if (!m_bSearching)
                {
                    setUpInitialValues(m_AllPlayersInSpecificList);
                }
                updateForPage(m_currentPage, m_bSearching);
                break;
        }

        if (!m_bFirstUpdate)
        {
            m_objScrolling.GetComponent<UIScrollView>().ResetPosition();
        }

        if (m_game.m_lastSocial == SOCIAL_LIST.Clan)
        {
            if (!bEmptyList)
            {
                resetScrollingPanelToClan();
            }
            else
            {
                resetScrollingPanelPosition();
            }
        }
        else if (m_game.m_lastSocial == SOCIAL_LIST.Group)
        {
            resetScrollingPanelToGroup();
        }
        else
        {
            resetScrollingPanelPosition();
        }

        // buttons
        setButtons();
    }

    /// <summary>
    /// Create the rest of the game objects for the pool.
    /// </summary>
    /// <returns>The rest of game objects.</returns>
    /// <param name="listOfPlayers">List of players.</param>
    IEnumerator createRestOfGameObjects(List<CSocialPlayerCharacter> listOfPlayers)
    {
        // Hack to work around game engine weirdness
        int blockCount = 0;

        bool createdSomething = false;


        Vector3 originalPrefabSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
        Vector3 actualPrefabSize = originalPrefabSize * CController.m_uiScaling;

        foreach (CSocialPlayerCharacter character in listOfPlayers)
        {
            if (character == null)
            {

            }
            else
            {

                // Need to create a new one?
                if (character.gameObject == null)
                {
                    float yOffSet = (m_yScrollingPanelOffset) - (actualPrefabSize.y) * (m_poolGameObjects.Count);
                    GameObject newGameObject = createGameObject(m_controller, m_tmpSocialItem, m_objScrolling, ((Screen.width / 3) - (Screen.width / 2)), yOffSet);
                    m_poolGameObjects.Add(newGameObject);
                    character.setupGameObject(m_controller, newGameObject, yOffSet, false, true);
                    character.gameObject.SetActive(false);

                    createdSomething = true;
                    blockCount += 1;
                    if (blockCount == 2)
                    {
                        yield return new WaitForSeconds(2);
                        blockCount = 0;
                    }
                }

                if (createdSomething)
                {
                    m_bRequiresUpdate = true;
                }

            }
        }
    }

    /// <summary>
    /// Sets up initial values for the page number and total pages.
    /// </summary>
    /// <param name="playerList">The list we will use to decide how many pages spread over two.</param>
    private void setUpInitialValues(List<CSocialPlayerCharacter> playerList)
    {

        m_totalPages = playerList.Count() / m_numberPerPage;

        if (playerList.Count() % m_numberPerPage != 0)
        {
            m_totalPages++;
        }

        m_currentPage = 1;

        if (m_totalPages == 0)
        {
            m_totalPages = 1;
        }

        m_lblNoOfPages.text = m_currentPage.ToString() + "/" + m_totalPages.ToString();
    }

    private void enablePageButtons(bool LeftButtonToEnable, bool RightButtonToEnable)
    {
        m_btnNextPage.GetComponent<UIImageButton>().isEnabled = RightButtonToEnable;
        m_btnBackPage.GetComponent<UIImageButton>().isEnabled = LeftButtonToEnable;
    }

    /// <summary>
    /// Update the page number and display the right player.
    /// </summary>
    /// <param name="currentPage"></param>
    /// <param name="SearchList"></param>
    private void updateForPage(int currentPage, bool SearchList)
    {

        m_playerPageObjects.Clear();

        m_lblNoOfPages.text = currentPage.ToString() + "/" + m_totalPages.ToString();

        Vector3 originalPrefabSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
        Vector3 actualPrefabSize = originalPrefabSize * CController.m_uiScaling;

        float yOffSet = m_yScrollingPanelOffset;

        int m_endOfList = m_numberPerPage * currentPage;
        int m_beginningOfList = m_endOfList - m_numberPerPage;

        if (m_beginningOfList < 0)
        {
            m_beginningOfList = 0;
        }

        List<GameObject> socialObjectsToBeRecycled = new List<GameObject>(m_poolGameObjects);

        if (!SearchList)
        {
            int socialObjectIndex = 0;

            if (m_AllPlayersInSpecificList.Count > 0)
            {
                for (int i = m_beginningOfList; i < m_endOfList; i++)
                {
                    if (i >= m_AllPlayersInSpecificList.Count)
                    {
                        break;
                    }

                    if (m_AllPlayersInSpecificList[i] == null)
                    {
                        continue;
                    }

                    socialObjectIndex = i - m_beginningOfList;

                    if (socialObjectIndex < m_poolGameObjects.Count)
                    {
                        m_AllPlayersInSpecificList[i].setupGameObject(m_controller, m_poolGameObjects[socialObjectIndex], yOffSet, !m_bIsOnClanPage, true);
                        socialObjectsToBeRecycled.Remove(m_poolGameObjects[socialObjectIndex]);
                    }

                    m_playerPageObjects.Add(m_AllPlayersInSpecificList[i]);
                    yOffSet -= (actualPrefabSize.y);
                }
                m_lblEmpty.SetActive(false);
            }
            else
            {
                m_lblEmpty.transform.localPosition = m_lblEmptyPositionNormal;
                m_lblEmpty.SetActive(true);
            }

        }
        else
        {
            int socialObjectIndex = 0;

            if (m_SearchedPlayers.Count > 0)
            {
                for (int i = m_beginningOfList; i < m_endOfList; i++)
                {
                    if (i >= m_SearchedPlayers.Count)
                    {
                        break;
                    }

                    if (m_SearchedPlayers[i] == null)
                    {
                        continue;
                    }

                    socialObjectIndex = i - m_beginningOfList;

                    if (socialObjectIndex < m_poolGameObjects.Count)
                    {
                        m_SearchedPlayers[i].setupGameObject(m_controller, m_poolGameObjects[socialObjectIndex], yOffSet, !m_bIsOnClanPage, true);
                        socialObjectsToBeRecycled.Remove(m_poolGameObjects[socialObjectIndex]);
                    }

                    m_playerPageObjects.Add(m_SearchedPlayers[i]);
                    yOffSet -= (actualPrefabSize.y);
                }
                m_lblEmpty.SetActive(false);
            }
            else
            {
                m_lblEmpty.transform.localPosition = m_lblEmptyPositionClan;
                m_lblEmpty.GetComponent<UILabel>().text = "No search results.";
                m_lblEmpty.SetActive(true);
            }
        }

        // Disable the ones left over
        for (int i = 0; i < socialObjectsToBeRecycled.Count; i++)
        {
            socialObjectsToBeRecycled[i].SetActive(false);
        }


        // Disable the buttons if so
        if (m_totalPages == 1)
        {
            enablePageButtons(false, false);
        }
        else if (m_currentPage == 1 && m_totalPages > 1)
        {
            enablePageButtons(false, true);
        }
        else if (m_currentPage == m_totalPages)
        {
            enablePageButtons(true, false);
        }
        else
        {
            enablePageButtons(true, true);
        }

        StartCoroutine(createRestOfGameObjects(new List<CSocialPlayerCharacter>(m_playerPageObjects)));
    }

    /// <summary>
    /// Destroys the entire script and all objects attached.
    /// </summary>
    internal void Destroy()
    {
        // Destroy List of players
        for (int i = 0; i < m_playerPageObjects.Count; i++)
        {
            m_playerPageObjects[i].DestroyGameObject();
            m_playerPageObjects[i] = null;
        }

        m_playerPageObjects.Clear();

        for (int i = 0; i < (m_poolGameObjects.Count); i++)
        {
            Destroy(m_poolGameObjects[i]);
            Destroy(m_poolGameObjects[i]);
            m_poolGameObjects[i] = null;
        }
        m_poolGameObjects.Clear();

        m_AllPlayersInSpecificList.Clear();
        for (int i = 0; i < m_SearchedPlayers.Count; i++)
        {
            Destroy(m_SearchedPlayers[i].gameObject);
            Destroy(m_SearchedPlayers[i].gameObject);
            m_SearchedPlayers[i] = null;
        }
        m_SearchedPlayers.Clear();

        // buttons
        Destroy(m_btnAddFriend);
        Destroy(m_btnBack);
        Destroy(m_btnBlock);
        Destroy(m_btnCreateClan);
        Destroy(m_btnInviteClan);
        Destroy(m_btnDemote);
        Destroy(m_btnInviteGroup);
        Destroy(m_btnLeaveClan);
        Destroy(m_btnLeaveGroup);
        Destroy(m_btnPromote);
        Destroy(m_btnRemoveFriend);
        Destroy(m_btnTrade);
        Destroy(m_btnWhisper);
        Destroy(m_btnUnblock);

        Destroy(m_objScrolling);
        Destroy(m_pnlScrolling);

        Destroy(m_pnlMain);

        Destroy(m_imgBannerFriends.gameObject);
        Destroy(m_imgBannerGroup.gameObject);
        Destroy(m_imgBannerArea.gameObject);
        Destroy(m_imgBannerClan.gameObject);

        Destroy(m_btnClanMessage);

        Destroy(m_lblClanName);

        Destroy(m_lblClanOnline);

        Destroy(m_lblInsertClanName.gameObject);
        Destroy(m_inputInsertClanName.gameObject);

        Destroy(m_pnlCreateClanInput);

        Destroy(m_buttonHolder);

        Destroy(m_pnlClanMessage);
        Destroy(m_clanMessageBackground);

        Destroy(m_scrollMessage);

        Destroy(m_lblTitle);

        Destroy(m_lblMessage);

        Destroy(m_btnConfirm);
        Destroy(m_btnWriteMessage);
        Destroy(m_objScrollBar);
        Destroy(m_scrollSocial);

        Destroy(m_btnNextPage);
        Destroy(m_btnBackPage);
        Destroy(m_btnNoOfPages);

        Destroy(m_inptSearch);
        Destroy(m_btnCancelSearch);
        Destroy(m_lblEmpty);

        Destroy(m_imgBackground.gameObject);
        Destroy(m_bottomObject);
    }

    /// <summary>
    /// This function is activated upon button press.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {

        // switch back to main game screen
        if (button == m_btnBack)
        {
            m_game.setNextScreen(CGame.GameScreen.Game);
        }
        else if (button == m_btnBackPage)
        {
            if (m_currentPage == 1)
            {
                return;
            }
            m_currentPage--;
            updateForPage(m_currentPage, m_bSearching);
        }
        else if (button == m_btnNextPage)
        {
            if (m_currentPage == m_totalPages)
            {
                return;
            }
            m_currentPage++;
            updateForPage(m_currentPage, m_bSearching);

        }
        else if (button == m_btnNoOfPages)
        {
            if (m_totalPages > 1)
            {
                ShowNumPage(true);
            }
        }
        else if (button == m_btnCancelSearch)
        {
            if (m_bSearching)
            {
                resetSearch();
            }
        }
        else if (button == m_btnAddFriend)
        {

            for (int i = 0; i < m_playerPageObjects.Count; i++)
            {
                if (m_playerPageObjects[i].Selected == true)
                {
                    CBasicPC m_theFriend = m_playerPageObjects[i].m_basicPCLink;

                    CSocialPlayerCharacter player = m_playerPageObjects[i];

                    if (m_game != null && player != null && isFriend(player.m_serverID) == false)
                    {
                        bool success = m_game.m_controller.m_networkManager.FriendNetworkHandler.sendFriendRequest(player.m_serverID);
                        if (success)
                        {
                            string returnedString = "Friend request sent to " + player.m_name;
                            m_controller.m_game.AddLine(returnedString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                        }
                    }
                }
            }
        }
        else if (button == m_btnRemoveFriend)
        {
            for (int i = 0; i < m_playerPageObjects.Count; i++)
            {
                if (m_playerPageObjects[i].Selected == true)
                {
                    CBasicPC m_theFriend = m_playerPageObjects[i].m_basicPCLink;

                    CSocialPlayerCharacter player = m_playerPageObjects[i];

                    if (m_game != null && player != null && isFriend(player.m_serverID) == true)
                    {
                        m_game.m_controller.m_networkManager.FriendNetworkHandler.sendRemoveFriend(player.m_serverID);
                    }
                }
            }
        }
        else if (button == m_btnInviteGroup)
        {
            if (m_game != null)
            {
                int longID = -1;

                CSocialPlayerCharacter player = null;

                if (m_selectedPlayer != -1)
                {
                    player = getSocialPlayerFromListWithServerID(m_selectedPlayer);
                }

                if (player != null)
                {
                    longID = player.m_serverID;
                }

                if (!isGrouped(longID))
                {
                    player = null;
                    if (m_selectedPlayer != -1)
                    {
                        player = getSocialPlayerFromListWithServerID(m_selectedPlayer);

                    }

                    if (player != null)
                    {
                        if (m_game.m_controller.m_networkManager.PartyNetworkHandler.SendPartyRequest(player.m_serverID))
                        {
                            string name = player.m_name;
                            m_game.AddLine("Group request sent to " + name, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                        }
                    }
                }
            }
        }
        else if (button == m_btnLeaveGroup)
        {
            if (m_game != null)
            {

                int longID = -1;

                CSocialPlayerCharacter player = null;

                if (m_selectedPlayer != -1)
                {
                    player = getSocialPlayerFromListWithServerID(m_selectedPlayer);
                }

                if (player != null)
                {
                    longID = player.m_serverID;
                }
                else if (player == null)
                {
                    longID = (int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id;
                }

                if (isGrouped(longID))
                {
                    m_game.m_controller.m_networkManager.PartyNetworkHandler.sendLeaveParty();
                }
                else if (isPlayerGrouped())
                {
                    m_game.m_controller.m_networkManager.PartyNetworkHandler.sendLeaveParty();
                }
            }
        }
        else if (button == m_btnCreateClan)
        {
            if (m_game.GetClan().GetClanID() == -1)
            {
                if (m_game != null && m_game.m_playersInvent != null)
                {
                    if (m_game.m_playersInvent.GetItemOfInventoryIDType(6) != null)
                    {
                        m_hasRequiredToken = true;
                    }
                    else
                    {
                        m_hasRequiredToken = false;
                    }
                }


                if (m_hasRequiredToken)
                {
                    m_confirmState = 3;
                    m_controller.AddConfirmPopup("Use a clan banner to create a clan?", PopupDataContainer.POPUP_TYPE.POPUP_CLAN_CREATE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 30, -1);
                }
                else
                {
                    CItemTemplate templateItem = m_game.m_controller.m_masterItemsManager.GetItemTemplateForID(6);
                    string bannerName = string.Empty;
                    if (templateItem != null)
                    {
                        bannerName = templateItem.getName();
                    }
                    m_controller.AddConfirmPopup("You do not have a " + bannerName + ".\n Go to the item shop?", PopupDataContainer.POPUP_TYPE.POPUP_TO_ITEM_SHOP, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, (int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id, 30, 6);
                }
            }
        }
        else if (button == m_btnLeaveClan)
        {
            if (m_game.GetClan().GetClanID() != -1)
            {
                int playerRank = m_game.GetClanRankFromID((int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id);

                if (playerRank <= 0)
                {
                    m_disbanding = false;
                    m_confirmState = 2;
                    m_controller.AddConfirmPopup("You will leave this clan and be unable to return without an invite. Are you sure?", PopupDataContainer.POPUP_TYPE.POPUP_CLAN_LEAVE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, (int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id, 30, playerRank);
                }
                else
                {
                    if (m_game.GetClan().GetNumClanMembers() <= 1)
                    {
                        m_disbanding = true;
                        m_confirmState = 2;
                        m_controller.AddConfirmPopup("Are you sure you wish to disband the clan?", PopupDataContainer.POPUP_TYPE.POPUP_CLAN_DISBAND, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 30, -1);
                    }
                    else
                    {
                        string returnedString = "Clan Chieftans and Guardians must first demote themselves to leave a clan";
                        if (returnedString != null)
                        {
                            m_game.AddLine(returnedString, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                        }
                    }
                }
            }
        }

        // For invite button
        if (button == m_btnInviteClan)
        {
            if (m_game != null)
            {
                CSocialPlayerCharacter player = null;

                if (m_selectedPlayer != -1)
                {
                    player = getSocialPlayerFromListWithServerID(m_selectedPlayer);
                    if (player != null)
                    {
                        m_game.m_controller.m_networkManager.ClanNetworkHandler.SendClanOrganisationMessage(player.m_serverID, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_REQUEST);
                        m_game.m_pending[2] = true;
                    }
                }
            }
        }
        // For promote button
        else if (button == m_btnPromote)
        {
            if (m_game != null)
            {
                CSocialPlayerCharacter player = null;
                player = getSocialPlayerFromListWithServerID(m_selectedPlayer);


                if (player != null)
                {
                    // get the selected player's rank first
                    int playerRank = m_game.GetClanRankFromID(player.m_serverID);
                    int yourRank = m_game.GetClanRankFromID((int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id);
                    if (yourRank == 4 && playerRank + 1 >= 4)
                    {
                        m_confirmState = 0;
                        m_controller.AddConfirmPopup("This will promote " + player.m_name + " to Chieftain and demote you to General. Are you Sure?", PopupDataContainer.POPUP_TYPE.POPUP_CLAN_PROMOTE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, player.m_serverID, 30, player.m_clanRank);
                    }
                    else
                    {
                        m_game.m_controller.m_networkManager.ClanNetworkHandler.SendClanChangeRankMessage(player.m_serverID, playerRank, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_PROMOTE_MEMBER);

                    }
                }
            }
        }
        // For demote button
        else if (button == m_btnDemote)
        {
            if (m_game != null)
            {
                CSocialPlayerCharacter player = null;
                player = getSocialPlayerFromListWithServerID(m_selectedPlayer);


                if (player != null)
                {
                    // get the selected player's rank first
                    int playerRank = m_game.GetClanRankFromID(player.m_serverID);
                    if (getClanRank(player.m_serverID) > 0)
                    {
                        m_game.m_controller.m_networkManager.ClanNetworkHandler.SendClanChangeRankMessage(player.m_serverID, playerRank, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_DEMOTE_MEMBER);
                    }
                    else
                    {
                        m_confirmState = 1;
                        m_controller.AddConfirmPopup("Are you sure you want to kick " + player.m_name + " from the clan?", PopupDataContainer.POPUP_TYPE.POPUP_CLAN_DEMOTE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, player.m_serverID, 30, player.m_clanRank);
                    }
                }
                else
                {
                    CPlayableCharacter thePlayer = m_game.GetPlayer();
                    int playerRank = m_game.GetClanRankFromID((int)thePlayer.CharacterData.m_ServerCharacter_id);
                    if (getClanRank((int)thePlayer.CharacterData.m_ServerCharacter_id) > 0)
                    {
                        m_game.m_controller.m_networkManager.ClanNetworkHandler.SendClanChangeRankMessage((int)thePlayer.CharacterData.m_ServerCharacter_id, playerRank, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_DEMOTE_MEMBER);
                    }
                    else
                    {
                        m_confirmState = 2;
                        m_controller.AddConfirmPopup("Are you sure you want to leave the clan?", PopupDataContainer.POPUP_TYPE.POPUP_CLAN_LEAVE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, (int)thePlayer.CharacterData.m_ServerCharacter_id, 30, playerRank);
                    }
                }

            }
        }
        else if (button == m_btnTrade)
        {
            CSocialPlayerCharacter player = null;
            player = getSocialPlayerFromListWithServerID(m_selectedPlayer);

            if (player != null)
            {
                bool success = m_game.m_controller.m_networkManager.TradeNetworkHandler.initiateTrade(player.m_serverID, false);
                if (success)
                {
                    m_game.AddLine("Trade request sent to " + player.m_name, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                }
            }
        }
        else if (button == m_btnWhisper)
        {

            CSocialPlayerCharacter player = null;
            if (m_selectedPlayer != -1)
            {
                player = getSocialPlayerFromListWithServerID(m_selectedPlayer);
                if (player == null) return;
                m_game.m_hud.m_SwitchHud.m_playerToPlayerConversation.SetWhisperTarget(player.m_name);
                m_game.m_hud.m_SwitchHud.m_playerToPlayerConversation.showChatWindow(true);
                m_game.m_hud.m_SwitchHud.m_playerToPlayerConversation.showEntryWindow("w " + player.m_name + ", ");
                m_game.m_hud.m_SwitchHud.m_btnChatToggle.GetComponent<UIToggle>().value = true;
            }
        }
        else if (button == m_btnBlock)
        {
            int longID = -1;

            CSocialPlayerCharacter player = null;

            if (m_game == null)
            {
                return;
            }

            if (m_selectedPlayer != -1)
            {
                player = getSocialPlayerFromListWithServerID(m_selectedPlayer);
            }

            if (player != null)
            {
                longID = player.m_serverID;
            }

            if (player != null && isBlocked(m_selectedPlayer) == false)
            {
                m_controller.AddConfirmPopup("Are you sure you want to block " + player.m_name + "?", PopupDataContainer.POPUP_TYPE.POPUP_BLOCK, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, player.m_serverID, 30, -1);
            }

        }
        else if (button == m_btnUnblock)
        {
            int longID = -1;

            CSocialPlayerCharacter player = null;

            if (m_game == null)
            {
                return;
            }

            if (m_selectedPlayer != -1)
            {
                player = getSocialPlayerFromListWithServerID(m_selectedPlayer);
            }

            if (player != null)
            {
                longID = player.m_serverID;
            }

            if (player != null && isBlocked(m_selectedPlayer) == true)
            {
                m_game.m_controller.m_networkManager.FriendNetworkHandler.sendUnblockCharacter(player.m_serverID);
            }

        }
        else if (button == m_btnClanMessage)
        {

            m_pnlClanMessage.SetActive(true);

            if (m_game.GetClanRankFromID((int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id) < 3)
            {
                m_btnWriteMessage.SetActive(false);
            }


            m_lblMessage.GetComponent<UILabel>().text = m_game.GetClan().GetClanMessage();
            updateClanMessageBoxCollider();

        }
        else if (button == m_btnConfirm)
        {
            m_pnlClanMessage.SetActive(false);
        }
        else if (button == m_btnWriteMessage)
        {

            m_inputMessage.SetActive(true);
            m_inputMessage.GetComponent<UIInput>().value = string.Empty;
            m_inputMessage.GetComponent<UIInput>().isSelected = true;

            if (CController.useOnScreenKeyboard)
            {
                CController.onScreenKeyboard.Open(string.Empty);
                CController.onScreenKeyboard.CreateLabelIfNeeded(m_inputMessage.GetComponent<UIInput>());
            }
            else
            {
#if UNITY_ANDROID || UNITY_IPHONE
				TouchScreenKeyboard.hideInput = false;
				m_inputMessage.GetComponent<UIInput>().SetKeyboard(TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default, false, false, false));
#endif
            }
        }
        else
        {
            m_selectedPlayer = -1;

            for (int i = 0; i < m_playerPageObjects.Count; i++)
            {
                if (m_playerPageObjects[i].m_GameObject == button)
                {
                    m_selectedPlayer = m_playerPageObjects[i].m_serverID;
                    m_playerPageObjects[i].Selected = true;
                }
                else
                {
                    m_playerPageObjects[i].Selected = false;
                }
            }

            setButtons();
        }
    }

    void updateClanMessageBoxCollider()
    {
        BoxCollider originalBoxCollider = m_lblMessage.GetComponent<BoxCollider>();
        Vector3 tempSize = m_lblMessage.GetComponent<BoxCollider>().size;
        float height = m_lblMessage.GetComponent<UILabel>().height;
        m_lblMessage.GetComponent<BoxCollider>().size = new Vector3(tempSize.x, height, tempSize.z);
        tempSize = m_lblMessage.GetComponent<BoxCollider>().center;
        m_lblMessage.GetComponent<BoxCollider>().center = new Vector3(tempSize.x, (-height / 2.0f), tempSize.z);
    }

    /// <summary>
    /// Enables and disables buttons
    /// </summary>
    internal void setButtons()
    {
        CSocialPlayerCharacter player = getSocialPlayerFromListWithServerID(m_selectedPlayer);

        if (player != null && player.m_serverID != m_game.GetPlayer().CharacterData.m_ServerCharacter_id)
        {

            if (player.Friend)
            {
                CUtilities.SetActiveRecursively(m_btnRemoveFriend, true);
                CUtilities.SetActiveRecursively(m_btnAddFriend, false);
                m_btnRemoveFriend.GetComponent<UIImageButton>().isEnabled = true;
            }
            else
            {
                CUtilities.SetActiveRecursively(m_btnRemoveFriend, false);
                CUtilities.SetActiveRecursively(m_btnAddFriend, true);
                m_btnAddFriend.GetComponent<UIImageButton>().isEnabled = true;
            }

            if (player.Grouped)
            {
                CUtilities.SetActiveRecursively(m_btnLeaveGroup, true);
                CUtilities.SetActiveRecursively(m_btnInviteGroup, false);
                m_btnLeaveGroup.GetComponent<UIImageButton>().isEnabled = true;
            }
            else
            {
                CUtilities.SetActiveRecursively(m_btnLeaveGroup, false);
                CUtilities.SetActiveRecursively(m_btnInviteGroup, true);
                m_btnInviteGroup.GetComponent<UIImageButton>().isEnabled = true;
            }

            if (player.Blocked)
            {
                CUtilities.SetActiveRecursively(m_btnUnblock, true);
                CUtilities.SetActiveRecursively(m_btnBlock, false);
                m_btnUnblock.GetComponent<UIImageButton>().isEnabled = true;
            }
            else
            {
                CUtilities.SetActiveRecursively(m_btnUnblock, false);
                CUtilities.SetActiveRecursively(m_btnBlock, true);
                m_btnBlock.GetComponent<UIImageButton>().isEnabled = true;
            }
            m_btnWhisper.GetComponent<UIImageButton>().isEnabled = true;

            if (player.m_zoneID == m_game.m_thePlayer.CharacterData.m_zone_id)
            {
                m_btnTrade.GetComponent<UIImageButton>().isEnabled = true;
            }
            else
            {
                m_btnTrade.GetComponent<UIImageButton>().isEnabled = false;
            }


            if (m_game.GetClan().GetClanID() != -1)
            {
                if (player.ClanMember)
                {
                    m_btnPromote.SetActiveRecursively(true);
                    m_btnDemote.SetActiveRecursively(true);
                    m_btnInviteClan.SetActiveRecursively(false);
                    m_btnDemote.GetComponent<UIImageButton>().isEnabled = true;
                    m_btnPromote.GetComponent<UIImageButton>().isEnabled = true;
                    m_btnInviteClan.GetComponent<UIImageButton>().isEnabled = false;
                }
                else
                {
                    m_btnPromote.SetActiveRecursively(false);
                    m_btnDemote.SetActiveRecursively(false);
                    m_btnInviteClan.SetActiveRecursively(true);

                    m_btnPromote.GetComponent<UIImageButton>().isEnabled = false;
                    m_btnDemote.GetComponent<UIImageButton>().isEnabled = false;
                    m_btnInviteClan.GetComponent<UIImageButton>().isEnabled = true;
                }

                CUtilities.SetActiveRecursively(m_btnCreateClan, false);
            }

            if (m_pnlCreateClanInput != null) CUtilities.SetActiveRecursively(m_pnlCreateClanInput, false);
            if ((m_pnlCreateClanInput == null) && (m_inputInsertClanName != null)) m_inputInsertClanName.enabled = false;

            if (!player.m_online)
            {
                m_btnAddFriend.GetComponent<UIImageButton>().isEnabled = false;
                m_btnTrade.GetComponent<UIImageButton>().isEnabled = false;
                m_btnWhisper.GetComponent<UIImageButton>().isEnabled = false;
                m_btnInviteGroup.GetComponent<UIImageButton>().isEnabled = false;
            }
        }
        else if (player != null && player.m_serverID == m_game.GetPlayer().CharacterData.m_ServerCharacter_id)
        {
            if (player.m_clanRank != 4)
            {
                m_btnDemote.GetComponent<UIImageButton>().isEnabled = true;
            }
            else
            {
                m_btnDemote.GetComponent<UIImageButton>().isEnabled = false;
            }
            CUtilities.SetActiveRecursively(m_btnPromote, false);

            CUtilities.SetActiveRecursively(m_btnCreateClan, false);
            CUtilities.SetActiveRecursively(m_btnInviteClan, false);
            CUtilities.SetActiveRecursively(m_btnRemoveFriend, false);
            CUtilities.SetActiveRecursively(m_btnAddFriend, true);
            CUtilities.SetActiveRecursively(m_btnLeaveGroup, false);
            CUtilities.SetActiveRecursively(m_btnUnblock, false);
            m_btnLeaveClan.GetComponent<UIImageButton>().isEnabled = true;
            m_btnAddFriend.GetComponent<UIImageButton>().isEnabled = false;
            m_btnInviteGroup.GetComponent<UIImageButton>().isEnabled = false;
            m_btnTrade.GetComponent<UIImageButton>().isEnabled = false;
            m_btnBlock.GetComponent<UIImageButton>().isEnabled = false;
            m_btnWhisper.GetComponent<UIImageButton>().isEnabled = false;

            if (m_pnlCreateClanInput != null) CUtilities.SetActiveRecursively(m_pnlCreateClanInput, false);
            if ((m_pnlCreateClanInput == null) && (m_inputInsertClanName != null)) m_inputInsertClanName.enabled = false;
        }
        else
        {

            if (m_game.GetClan().GetClanID() != -1)
            {
                CUtilities.SetActiveRecursively(m_btnLeaveClan, true);
                m_btnLeaveClan.GetComponent<UIImageButton>().isEnabled = false;
            }

            if (m_pnlCreateClanInput != null) CUtilities.SetActiveRecursively(m_pnlCreateClanInput, false);
            if ((m_pnlCreateClanInput == null) && (m_inputInsertClanName != null)) m_inputInsertClanName.enabled = false;
            CUtilities.SetActiveRecursively(m_btnPromote, false);
            CUtilities.SetActiveRecursively(m_btnDemote, false);
            CUtilities.SetActiveRecursively(m_btnLeaveClan, false);
            CUtilities.SetActiveRecursively(m_btnCreateClan, false);
            CUtilities.SetActiveRecursively(m_btnInviteClan, false);
            CUtilities.SetActiveRecursively(m_btnRemoveFriend, false);
            CUtilities.SetActiveRecursively(m_btnLeaveGroup, false);
            CUtilities.SetActiveRecursively(m_btnUnblock, false);
            m_btnAddFriend.GetComponent<UIImageButton>().isEnabled = false;
            m_btnInviteGroup.GetComponent<UIImageButton>().isEnabled = false;
            m_btnTrade.GetComponent<UIImageButton>().isEnabled = false;
            m_btnBlock.GetComponent<UIImageButton>().isEnabled = false;
            m_btnWhisper.GetComponent<UIImageButton>().isEnabled = false;




            switch (m_game.m_lastSocial)
            {
                case SOCIAL_LIST.All:
                    break;
                case SOCIAL_LIST.Friends:
                    break;
                case SOCIAL_LIST.Group:
                    if (isPlayerGrouped())
                    {
                        m_btnLeaveGroup.SetActiveRecursively(true);
                    }
                    else
                    {
                        m_btnLeaveGroup.SetActiveRecursively(false);
                    }
                    break;
                case SOCIAL_LIST.Clan:
                    if (m_game.GetClan().GetClanID() != -1)
                    {
                        CUtilities.SetActiveRecursively(m_btnLeaveClan, true);
                        m_btnLeaveClan.GetComponent<UIImageButton>().isEnabled = true;
                        CUtilities.SetActiveRecursively(m_btnDemote, true);
                        m_btnDemote.GetComponent<UIImageButton>().isEnabled = true;
                    }
                    else
                    {
                        CUtilities.SetActiveRecursively(m_btnCreateClan, true);
                        m_btnCreateClan.GetComponent<UIImageButton>().isEnabled = true;
                    }

                    break;
            }
        }

    }

    /// <summary>
    /// Determines whether player is friend or not
    /// </summary>
    /// <returns><c>true</c> if this instance is friend the specified in_ID; otherwise, <c>false</c>.</returns>
    /// <param name="in_ID">In I.</param>
    private bool isFriend(int in_ID)
    {
        for (int i = 0; i < m_game.GetFriendsList().Count; i++)
        {
            if (in_ID == m_game.GetFriendsList()[i].m_serverID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Determines whether player is blocked or not.
    /// </summary>
    /// <returns><c>true</c> if this instance is blocked the specified in_ID; otherwise, <c>false</c>.</returns>
    /// <param name="in_ID">In I.</param>
    private bool isBlocked(int in_ID)
    {
        for (int i = 0; i < m_game.GetBlockedList().Count; i++)
        {
            if (in_ID == m_game.GetBlockedList()[i].m_serverID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Determines whether player is grouped or not.
    /// </summary>
    /// <returns><c>true</c> if this instance is grouped the specified in_ID; otherwise, <c>false</c>.</returns>
    /// <param name="in_ID">In I.</param>
    private bool isGrouped(int in_ID)
    {
        for (int i = 0; i < m_game.GetPartyMembers().Count; i++)
        {
            if (in_ID == m_game.GetPartyMembers()[i].m_serverID)
            {
                return true;
            }
        }

        return false;
    }

    private bool isPlayerGrouped()
    {
        if (m_game.GetPartyMembers().Count > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the clan rank of the specified player
    /// </summary>
    /// <returns>The clan rank.</returns>
    /// <param name="in_ID">In I.</param>
    internal int getClanRank(int in_ID)
    {
        CClan c = m_game.GetClan();

        if (c.GetClanID() == -1)
        {
            return -1;
        }
        CSocialPlayerCharacter temp = c.GetLinkForID(in_ID);
        if (temp != null)
        {
            return temp.m_clanRank;
        }

        return -1;
    }

    /// <summary>
    /// Gets the social player from list with server ID.
    /// </summary>
    /// <returns>The social player from list with server I.</returns>
    /// <param name="serverID">Server I.</param>
    private CSocialPlayerCharacter getSocialPlayerFromListWithServerID(int serverID)
    {

        for (int i = 0; i < m_playerPageObjects.Count; i++)
        {
            if (m_playerPageObjects[i].m_serverID == serverID)
            {
                return m_playerPageObjects[i];
            }
        }
        return null;
    }

    private void ShowNumPage(bool in_bool)
    {
        if (in_bool == true)
        {
            CUtilities.logDebug("ShowNumPage attempting to open");
            int totalPages = m_totalPages;
            m_numBox.Open(m_currentPage, totalPages, "Select a page number", 1, 0);
        }
        else
        {
            m_numBox.Close();
        }
    }
}
