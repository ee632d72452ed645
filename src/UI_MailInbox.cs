/*
 * Builds the inbox screen. Awake finds CGame, registers itself as the game's inbox and asks the
 * mail network handler for the mailbox; with no game, it loads test data into a local CMailbox. It
 * then finds and sizes its widgets, loads its string table and creates one stub per message. Stubs
 * stack downward from the top of the clipped panel and report clicks through NewMailSelected,
 * which keeps at most one selected. Layout rebuilds all stubs from the mailbox. The first Update
 * enables the camera and reports the screen as loaded.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UI_MailInbox: MonoBehaviour, IButtonHandler {

#region Helper_Classes and Enums


    /// <summary>
    /// Ids looked up in m_strings through CStringsForID.GetStringForID; of these, this file reads
    /// only SID_STR_NO_STAMPS_POPUP.
    /// </summary>
    private enum STRING_ID
    {
        SID_IMG_BACKGROUND = 1,
        SID_IMG_PLAYERMAIL_BACK = 2,
        SID_IMG_PLAYERMAIL_BACK_SEL = 3,
        SID_IMG_ITEM_EMPTY = 4,
        SID_IMG_ITEM_FULL = 5,
        SID_IMG_COINS_EMPTY = 6,
        SID_IMG_COINS_FULL = 7,
        SID_IMG_PLAYERMAIL_BACK_UNREAD = 8,
        SID_IMG_SCROLLER_BACK = 9,
        SID_IMG_SCROLLER_BAR = 10,

        SID_STR_DAYS_REMAINING_PLURAL = 50,
        SID_STR_DAYS_REMAINING_SINGLE = 51,
        SID_STR_UNREAD_SENDER = 52,
        SID_STR_UNREAD_SUBJECT = 53,
        SID_STR_READ_SENDER = 54,
        SID_STR_READ_SUBJECT = 55,
        SID_STR_NO_STAMPS_POPUP = 56,
        
        SID_IMG_BTN_BACK = 100,
        SID_IMG_BTN_BACK_DOWN = 101,
        SID_IMG_BTN_COMPOSE = 102,
        SID_IMG_BTN_COMPOSE_DOWN = 103,
        SID_IMG_BTN_OPEN = 104,
        SID_IMG_BTN_OPEN_DOWN = 105
    }
    

#endregion

#region Member_Variables

    private Camera    m_mailInboxCamera;
    private GameObject m_stubTemplate;
    private GameObject m_objInboxContents;

    private UIPanel m_pnlInboxItems;
    private UIScrollView m_mailDragPanel;

    /// <summary>
    /// Stubs in display order: index i holds the stub for message i, placed i rows below the first.
    /// </summary>
    private List<UI_MailStub> m_mailStubList = new List<UI_MailStub>();
    /// <summary>
    /// Panel size as fractions of the screen; Resize writes the clip range from these.
    /// </summary>
    private float m_panelWidthToScreen = 0.9f;
    private float m_panelHeightToScreen = 0.701f;
    /// <summary>
    /// Resize replaces the item width before any stub is built; the item height is the fixed
    /// vertical gap between stubs, in scaled units.
    /// </summary>
    private float m_itemWidth = 428;
    private float m_itemHeight = 54;    
    
    /// <summary>
    /// Stub last passed to NewMailSelected; null until the first selection.
    /// </summary>
    private UI_MailStub m_currentSelected;                    
    
    private GameObject m_objScrollInventory;
    private UISprite m_imgInventoryScrollBack;
    private UIScrollBar m_scrollInventory;
    private GameObject m_btnWriteMail;
    private GameObject m_btnBack;
    
    private CMailbox		m_playersMail;
    private CGame        m_game;

    List<CStringsForID>   m_strings = new List<CStringsForID>();
    private int counter = 0;
    
    private bool m_bFirstUpdate = true;

#endregion

#region IButtonHandler functions

    public GameObject ButtonContainingObject { get { return gameObject; } }

    public void ButtonPressed(GameObject button)
    {
        // Back tells the server the mailbox was closed, returns to the game screen and refreshes
        // the HUD mail notification.
        if(button == m_btnBack){
            if(m_game != null){
                m_game.m_controller.m_networkManager.MailNetworkHandler.SendClosedMailBox();
                m_game.setNextScreen(CGame.GameScreen.Game);
                m_game.m_hud.m_SwitchHud.MailNotification();
            }
        }else if(button == m_btnWriteMail){
            if(m_game != null){                        
                // Defaults to zero stamps when the inventory is missing, which leads to the
                // no-stamps popup.
                int playerStamps = 0;
                if(m_game.m_playersInvent != null)
                {
                    playerStamps = m_game.m_playersInvent.getInventoryCount(HWInventoryItem_ID.ID_MAIL_STAMP);
                }            

                if(playerStamps > 0 ){
                    m_game.setNextScreen(CGame.GameScreen.ComposeMail);                    
                    if(m_playersMail != null){
                        // Clears the open mail id to -1 and drops any draft before composing.
                        m_playersMail.SetOpenMailID(-1);
                        m_playersMail.SetDraftMail(null);
                    }
                }else{
                    string postagePopup = CStringsForID.GetStringForID(m_strings,(int)STRING_ID.SID_STR_NO_STAMPS_POPUP);
                    m_game.m_controller.AddConfirmPopup(postagePopup
                        ,PopupDataContainer.POPUP_TYPE.POPUP_DELETE_MAIL,HW_SOUND_EFFECT_ID.HW_SEI_POPUP);
                }
            }
        }
    }

#endregion

    // Use this for initialization
	private void Awake () {        
        CUtilities.SetUpButtonManager(this);		
        // GameObject.Find returns null when there is no GameController, so GetComponent throws.
        // That is caught and logged, leaving m_game null and taking the test-data branch.
        try{
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_UI_MailInbox = this;
        }catch(Exception e){
            CUtilities.logDebug(e.Message + e.StackTrace);
        }
        if(m_game != null){
            m_playersMail = m_game.GetPlayerMail();
            m_game.m_controller.m_networkManager.MailNetworkHandler.SendRequestMailbox();
        }else{
            m_playersMail = new CMailbox(null);
            m_playersMail.LoadUpTestData();
        }

        GameObject pnlInbox = CUtilities.RecursiveFind(gameObject,"pnlInboxItems");
        m_pnlInboxItems = pnlInbox.GetComponent<UIPanel>();
        m_mailDragPanel = pnlInbox.GetComponent<UIScrollView>();
        m_stubTemplate = (GameObject) Resources.Load("Prefabs/objMailStub");
        m_objInboxContents = CUtilities.RecursiveFind(gameObject,"objInboxContents");
        m_objScrollInventory = CUtilities.RecursiveFind(gameObject,"objScrollInbox");
        GameObject scroll = CUtilities.RecursiveFind(gameObject,"scrollInbox");
        m_scrollInventory = scroll.GetComponent<UIScrollBar>();
        GameObject imgInventoryScrollBack = CUtilities.RecursiveFind(gameObject,"imgInboxScrollBack");
        if(imgInventoryScrollBack != null){
            m_imgInventoryScrollBack = imgInventoryScrollBack.GetComponent<UISprite>();            
        }

        m_btnWriteMail = CUtilities.RecursiveFind(gameObject,"btnWriteMail");
        m_btnBack = CUtilities.RecursiveFind(gameObject,"btnBack");
        
        m_mailInboxCamera = CUtilities.RecursiveFind(gameObject,"UI_MailInboxCamera").GetComponent<Camera>();

        // Resize has to run before SetUpStubsForMail because it sets m_itemWidth, which is given
        // to each stub.
        Resize();
        CUtilities.logDebug("Back Button scale after resize function: " + m_btnBack.transform.localScale);

        CStringsForID.ReadStringIDsIntoVector(m_strings,"ui_mailbox_strings");
     
        SetUpStubsForMail();
        m_game.m_hud.m_SwitchHud.setChatSwitchMenuToActive(true);
        CUtilities.logDebug("Back Button scale leaving awake(): " + m_btnBack.transform.localScale);   

    }

   	private void EnableCameras() 
    {
        m_mailInboxCamera.enabled = true;
    }
    
    /// <summary>
    /// The first stub sits half an item below the panel's top edge, in scaled units. For example,
    /// with a 640-high screen and scaling 1: 640 * 0.701 / 2 = 224.32, minus 27 gives 197.32. Stub
    /// i goes at y = 197.32 - 54i, with z at -25.
    /// </summary>
    private void SetUpStubsForMail()
    {        
        //Set the first y value to be near the topmost portion of the panel
        float yInitial = ((Screen.height * m_panelHeightToScreen) / (2 * CController.m_uiScaling)); 
        yInitial -= m_itemHeight/2;
        
        List<CPlayerMail> inboxMessages = m_playersMail.GetPlayerMail();        
        for(int i = 0; i < inboxMessages.Count; ++i){
            CPlayerMail playerMail = inboxMessages[i];            
            GameObject newStub = (GameObject)Instantiate(m_stubTemplate);
            UI_MailStub mailStub = newStub.GetComponent<UI_MailStub>();

            if(m_objInboxContents != null){
                mailStub.transform.parent = m_objInboxContents.transform;
            }
            
            mailStub.transform.localPosition = new Vector3(0,yInitial - (i*m_itemHeight),-25);
            mailStub.transform.localScale = new Vector3(1,1,1);
            // Naming each stub by mail id lets the objects be matched to their messages in the
            // hierarchy.
            mailStub.name = "mailStubID" + playerMail.GetMailID();

            mailStub.SetUpData(playerMail,m_game);
            mailStub.gameObject.SetActive(true);
            
            // Each stub reports its selection back here, so selection state is kept in one place.
            mailStub.SelectedCallback = new UI_MailStub.MailStubSelectedDelegate(NewMailSelected);
            mailStub.ItemLength = m_itemWidth; 
            m_mailStubList.Add(mailStub);
        }
        
        // Returns the scroll view to its starting position now that it holds every stub.
        m_mailDragPanel.ResetPosition();
    }
    
    private void Resize()
    {
        CController.resizeObject(m_objScrollInventory);
        CController.resizeObject(m_objInboxContents);
        CController.resizeObject(m_btnWriteMail);
        CUtilities.logDebug("Back Button scale before resize: " + m_btnBack.transform.localScale);
        CController.resizeObject(m_btnBack);
        CUtilities.logDebug("Back Button scale after: " + m_btnBack.transform.localScale);
        
        m_panelWidthToScreen = 0.9f;        
        
        // Clip range is centre x, centre y, width, height; an 800x480 screen gives (0, 4.8, 720,
        // 336.48).
        m_pnlInboxItems.GetComponent<UIPanel>().clipRange = new Vector4(0,
                                                                        Screen.height*0.01f,
                                                                        Screen.width*m_panelWidthToScreen,
                                                                        Screen.height*m_panelHeightToScreen);

        // Panel width converted to scaled units; 720 pixels at scaling 1.5 gives 480.
        m_itemWidth = ((m_panelWidthToScreen*(float)Screen.width) / CController.m_uiScaling );

        float regularHeight = ((float)Screen.height*0.75f) / CController.m_uiScaling;
        SetHeightOfInvScrollBar(regularHeight);
    }
    
    /// <summary>
    /// Keeps the existing gap between the backing sprite and the bar's background. With the backing
    /// at 300, the bar at 280 and height 360, diff is 20, so the backing becomes 360 and the bar
    /// 340. The bar's foreground and collider height follow the bar. Without a backing sprite, diff
    /// stays 0 and the bar takes the full height.
    /// </summary>
    void SetHeightOfInvScrollBar(float height)
    {        
        float diff = 0;
        if(m_imgInventoryScrollBack != null)
        {
            int newHeight = m_imgInventoryScrollBack.height;
            newHeight = (int)height;
            diff = (m_imgInventoryScrollBack.height - m_scrollInventory.backgroundWidget.height);
            m_imgInventoryScrollBack.height = newHeight;
        }
        int newWidgetHeight = m_scrollInventory.backgroundWidget.height;
        newWidgetHeight = (int)(height-diff);
        m_scrollInventory.backgroundWidget.height = newWidgetHeight;
        m_scrollInventory.foregroundWidget.height = newWidgetHeight;
        
        BoxCollider boxCollider = m_scrollInventory.GetComponentInChildren<BoxCollider>();
        boxCollider.size = new Vector3(boxCollider.size.x,newWidgetHeight, boxCollider.size.z);
        
    }
    
    private void NewMailSelected(UI_MailStub mailStub)
    {
        // Clicking the already selected stub changes nothing. Passing null deselects the current
        // stub and leaves no selection.
        if(m_currentSelected != mailStub){
            if(m_currentSelected != null){
                m_currentSelected.Deselect();
            }
            if(mailStub != null){
                mailStub.Select();
            }
        }
        
        m_currentSelected = mailStub;
    }
    
	// Update is called once per frame
	private void Update () 
    {
        if(m_bFirstUpdate){
            EnableCameras();
            // The game is told the inbox has loaded only once, together with the camera switch.
            m_game.screenFinishedLoading(CGame.GameScreen.MailInbox);
            m_bFirstUpdate = false;
        }
	}

    /// <summary>
    /// Destroys every stub through its own Destroy, empties the list and builds it again from the
    /// mailbox's current messages.
    /// </summary>
    internal void Layout(){
        for(int i = 0; i < m_mailStubList.Count; i++){
            UI_MailStub mailStub = m_mailStubList[i];
            mailStub.Destroy();
            m_mailStubList[i] = null;
        }

        m_mailStubList.Clear();
        SetUpStubsForMail();
    }
    
    internal void Destroy(){
        // Looks the object up by name, so it destroys whatever object is called "UI_MailInbox",
        // not necessarily this one.
        Destroy(GameObject.Find("UI_MailInbox"));

    }
}
