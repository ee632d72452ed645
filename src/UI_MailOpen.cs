/*
 * Drives the screen that shows one opened mail. Awake finds the game controller and the child
 * widgets, loads the string table, sets up the attachment grid and resizes everything. It then
 * fills the screen from the mailbox's open mail and asks the network for the message text when it
 * is missing. Layout repeats the fill later and switches to the inbox if the mail is gone.
 * ButtonPressed handles the five buttons, and the icon handlers open an item popup for a tapped
 * attachment, with m_mailID shared across all of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * MailOpen screen controller.
 * Handles the MailOpen screen of playerMail interface, delete, reply or
 * take the attachments, go back to the inbox.
 ***************************************************************/

class UI_MailOpen : MonoBehaviour, iItemPopupHandler, IButtonHandler, IIconProcessor
{
    /// <summary>
    /// Icon grid for the mail's attached items; Awake must call SetUp on it before Resize and
    /// RefreshInventory use it.
    /// </summary>
    private InventoryContainer m_inventContainer = new InventoryContainer();

    /// <summary>
    /// The new modifier hides the inherited Component camera member; this one is found by name in
    /// Awake and is only ever enabled here.
    /// </summary>
    private new Camera camera;

    private GameObject m_btnDelete;
    private GameObject m_btnReply;
    private GameObject m_btnReturn;
    private GameObject m_btnTake;
    private GameObject m_btnBack;

    private GameObject m_objGoldAttached;
    private GameObject m_pnlMessage;
    private GameObject m_messageBackground;
    private GameObject m_objMessage;
    private UILabel m_lblMessage;

    private GameObject m_objSender;
    private UILabel m_lblSender;

    private GameObject m_objSubject;
    private UILabel m_lblSubject;

    private UILabel m_lblGoldAmount;
    private UISprite m_imgGoldAttached;
    private UIPanel m_pnlAttachedInvent;

    /// <summary>
    /// Attached inventory of the mail on screen, kept so IconUp can turn an icon's server id back
    /// into a CItem; it is null when the mail returns none.
    /// </summary>
    private CInventory m_mailInvent;

    private UIScrollBar m_scrollInventory;
    private UISprite m_imgInventoryScrollBack;
    private GameObject m_objScrollInventory;

    private UIScrollBar m_scrollMessage;
    private UISprite m_imgMessageScrollBack;
    private GameObject m_objScrollMessage;

    private CGame m_game;

    private CItemPopup m_itemPopup;

    /// <summary>
    /// Sprite names swapped onto m_imgGoldAttached by SetUpForMail, depending on whether the
    /// attached gold is above zero.
    /// </summary>
    private string m_goldAttachedImage = "btn_mail_add_gold";
    private string m_goldEmptyImage = "btn_mail_empty_gold";

    /// <summary>
    /// Box size passed to every CItemPopup that setupPopup builds.
    /// </summary>
    private float BOX_SIZE = 48f;
    private int originalScreenWidth = 800;
    private int originalScreenHeight = 480;
    /// <summary>
    /// Id of the mail on screen; it stays -1 until Awake or Layout reads the mailbox's open id, and
    /// it is passed to every network request and confirm popup.
    /// </summary>
    private int m_mailID = -1;

    /// <summary>
    /// Keys into m_strings. Explicit values (1, 51, 100, 104) start each block and the members
    /// after them count up, so SID_RE_SUBJECT_STR is 105 and SID_DELETE_POPUP_NO_ITEMS is 108.
    /// </summary>
    private enum STRING_ID
    {
		SID_IMG_BACKGROUND = 1,
        SID_IMG_SENDER_ENTRY,
        SID_IMG_SUBJECT_ENTRY,
        SID_IMG_MESSAGE_ENTRY,
        SID_IMG_ITEM_BACK_EMPTY,
        SID_IMG_ITEM_BACK_FULL,
        SID_IMG_GOLD_EMPTY,
        SID_IMG_GOLD_FULL,
        SID_IMG_SCROLLER_BACK,
        SID_IMG_SCROLLER_BAR,

		SID_IMG_BTN_BACK = 51,
        SID_IMG_BTN_BACK_DOWN,
		SID_IMG_BTN_TAKE_ITEMS,
        SID_IMG_BTN_TAKE_ITEMS_DOWN,
		SID_IMG_BTN_REPLY,
		SID_IMG_BTN_REPLY_DOWN,
		SID_IMG_BTN_RETURN,
		SID_IMG_BTN_RETURN_DOWN,
		SID_IMG_BTN_DELETE,
		SID_IMG_BTN_DELETE_DOWN,

        SID_SENDER_STR = 100,
        SID_SUBJECT_STR,
        SID_MESSAGE_STR,
        SID_GOLD_STR = 104,
        SID_RE_SUBJECT_STR,
        SID_RETURN_POPUP,
        SID_DELETE_POPUP,
        SID_DELETE_POPUP_NO_ITEMS,
    };

    /// <summary>
    /// Filled once in Awake; a lookup can return null, which ButtonPressed checks before showing a
    /// popup.
    /// </summary>
    List<CStringsForID> m_strings = new List<CStringsForID>();


    /// <summary>
    /// Order matters here: widgets are found before SetUp and Resize use them, and the container is
    /// set up before SetUpForMail refreshes it. A failed GameController lookup is only logged, and
    /// the container then falls back to male gender and no number font.
    /// </summary>
    void Awake ()
    {
        try
        {
            // If Find returns null, GetComponent throws and the catch below logs it. Registering
            // on m_game gives the game a reference to this screen.
            m_game = GameObject.Find ( "GameController" ).GetComponent<CGame> ();
            m_game.m_UI_MailOpen = this;
        }
        catch (Exception ex)
        {
            CUtilities.logDebug(ex.Message + ex.StackTrace);
        }

        CStringsForID.ReadStringIDsIntoVector(m_strings, "open_mail_str");

        camera = CUtilities.RecursiveFind(gameObject, "MailOpenCamera").GetComponent<Camera>();
        m_btnDelete = CUtilities.RecursiveFind(gameObject, "btnDelete");
        m_btnReply = CUtilities.RecursiveFind(gameObject, "btnReply");
        m_btnReturn = CUtilities.RecursiveFind(gameObject, "btnReturn");
        m_btnTake = CUtilities.RecursiveFind(gameObject, "btnTake");
        m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");

        m_objGoldAttached = CUtilities.RecursiveFind(gameObject, "objGoldAttached");

        m_pnlMessage = CUtilities.RecursiveFind(gameObject, "pnlMessage");
        m_objMessage = CUtilities.RecursiveFind(gameObject, "objMessage");
        // FindChild only searches direct children of objMessage.
        m_messageBackground = m_objMessage.transform.FindChild("Background").gameObject;

        m_objSender = CUtilities.RecursiveFind(gameObject, "objSender");
        m_objSubject = CUtilities.RecursiveFind(gameObject, "objSubject");

        GameObject objPanel = null;
        objPanel = CUtilities.RecursiveFind(gameObject, "pnlAttachedInvent");
        m_pnlAttachedInvent = objPanel.GetComponent<UIPanel>();

        objPanel = CUtilities.RecursiveFind(gameObject, "lblMessage");
        m_lblMessage = objPanel.GetComponent<UILabel>();

        objPanel = CUtilities.RecursiveFind(gameObject, "lblSender");
        m_lblSender = objPanel.GetComponent<UILabel>();

        objPanel = CUtilities.RecursiveFind(gameObject, "lblSubject");
        m_lblSubject = objPanel.GetComponent<UILabel>();

        objPanel = CUtilities.RecursiveFind(gameObject, "lblGoldAmount");
        m_lblGoldAmount = objPanel.GetComponent<UILabel>();

        objPanel = CUtilities.RecursiveFind(gameObject, "imgGoldAttached");
        m_imgGoldAttached = objPanel.GetComponent<UISprite>();

        m_objScrollInventory = CUtilities.RecursiveFind(gameObject, "objScrollInvent");
        GameObject objScrollInventory = CUtilities.RecursiveFind(gameObject, "scrollInvent");
        m_scrollInventory = objScrollInventory.GetComponent<UIScrollBar>();
        objPanel = CUtilities.RecursiveFind(gameObject, "imgInventScrollBack");
        // The scroll back sprites are optional; without one, the matching SetHeightOf...ScrollBar
        // method skips the overhang correction.
        if (objPanel != null)
        {
            m_imgInventoryScrollBack = objPanel.GetComponent<UISprite>();
        }

        m_objScrollMessage = CUtilities.RecursiveFind(gameObject, "objScrollMessage");
        GameObject objScrollMessage = CUtilities.RecursiveFind(gameObject, "scrollMessage");
        m_scrollMessage = objScrollMessage.GetComponent<UIScrollBar>();
        objPanel = CUtilities.RecursiveFind(gameObject, "imgMessageScrollBack");
        if (objPanel != null)
        {
            m_imgMessageScrollBack = objPanel.GetComponent<UISprite>();
        }

        // Registers this IButtonHandler so that presses under ButtonContainingObject reach
        // ButtonPressed.
        CUtilities.SetUpButtonManager(this);

        if (m_game != null)
        {
            m_inventContainer.SetUp(m_pnlAttachedInvent.gameObject, m_pnlAttachedInvent.GetComponent<UIPanel>(), this, m_game.GetPlayer().GetGender(), m_game.m_NumberFont);
        }
        else
        {
            m_inventContainer.SetUp(this.m_pnlAttachedInvent.gameObject, this.m_pnlAttachedInvent.GetComponent<UIPanel>(), this, GENDER.GENDER_MALE, null);
        }

        // Resizing before the fill means the message label already has its panel-based width when
        // its text is set.
        this.Resize();

        if (m_game != null)
        {
            CMailbox mailBox = m_game.GetPlayerMail();

            CPlayerMail mail = null;

            if (mailBox != null)
            {
                // The mailbox decides which mail is shown; this screen never receives an id
                // directly.
                m_mailID = mailBox.GetOpenMailID();
                mail = mailBox.GetMailForID(m_mailID);

                SetUpForMail(mail);

                // The message text can arrive separately from the mail header. Until it does,
                // SetUpForMail leaves the label empty and a request goes out for this id.
                if (mail.GetMessage() == null)
                {
                    // Get the message text here
                    m_game.m_controller.m_networkManager.MailNetworkHandler.SendRequestMessageInfo(m_mailID);
                }
            }
        }

        EnableCameras();

        m_game.m_hud.m_SwitchHud.setChatSwitchMenuToActive ( true );
        // Tells the game that the OpenMail screen has finished loading.
        m_game.screenFinishedLoading ( CGame.GameScreen.OpenMail );
    }

    private void EnableCameras()
    {
        camera.enabled = true;
    }


    /// <summary>
    /// Fills every label and the attachment grid from one mail, then chooses which buttons show. A
    /// null mail returns before any widget changes, so the screen keeps whatever it showed before.
    /// </summary>
    private void SetUpForMail(CPlayerMail mail)
    {
        bool filterProfanity = m_game.m_controller.GetSettings().GetProfanityFilter();

        if ( mail == null )
            return;
        
        // Stays -1 when there is no game, so the own-mail check below compares the sender against
        // -1.
        int playerID = -1;
        
        if ( m_game != null )
        {
            playerID = (int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id;
        }

        m_lblSender.text = mail.GetSenderName ();

        string strMessage = mail.GetMessage ();

        if (strMessage != null)
        {
            // The profanity filter is applied to the message and the subject, not to the sender
            // name.
            m_lblMessage.text = CUtilities.GetFilteredString(strMessage, filterProfanity);
        }
        else
        {
            m_lblMessage.text = string.Empty;
        }

        string strSubject = mail.GetSubject ();
        m_lblSubject.text = CUtilities.GetFilteredString(strSubject, filterProfanity);

        int goldAmount = mail.GetAttachedGold ();
        m_lblGoldAmount.text = goldAmount.ToString ();

        m_mailInvent = mail.GetAttachedInventory ();

        // Only a positive amount shows the attached-gold sprite, while the Take and Return checks
        // below test for any nonzero amount.
        if (goldAmount > 0)
        {
            m_imgGoldAttached.spriteName = m_goldAttachedImage;
        }
        else
        {
            m_imgGoldAttached.spriteName = m_goldEmptyImage;
        }

        if ( m_mailInvent != null )
        {
            m_inventContainer.RefreshInventory(m_mailInvent.m_InventoryItems);
        }
        else
        {
            // An empty list clears icons left by a previously shown mail.
            List<CItem> invent = new List<CItem>();
            m_inventContainer.RefreshInventory(invent);
        }

        // Take is shown when the mail carries gold or items, and hidden otherwise.
        if (mail.GetAttachedGold () != 0 || mail.GetItemsAttached ())
        {
            m_btnTake.SetActive (true);
        }
        else
        {
            m_btnTake.SetActive (false);
        }

        // Return replaces Delete only for mail from another player (sender id 0 or above and not
        // this character) that still carries gold or items. For example, sender 12, player 40 and
        // 50 gold give Return; sender -1, or a mail with nothing attached, gives Delete.
        if ( mail.GetSenderID() >= 0 && 
            mail.GetSenderID() != playerID)
        {
            if ( mail.GetAttachedGold() != 0 || 
                 mail.GetItemsAttached() )
            {
                m_btnReturn.SetActive (true);
                m_btnDelete.SetActive(false);
            }                        
            else
            {
                m_btnReturn.SetActive (false);
                m_btnDelete.SetActive(true);
            }            
        }
        else
        {
            m_btnReturn.SetActive (false);            
            m_btnDelete.SetActive(true);
        }
        
        // A negative sender id hides Reply; otherwise Reply keeps its current active state.
        if (mail.GetSenderID() < 0)
        {
            m_btnReply.SetActive (false);
        }
    }


    /// <summary>
    /// Scales the buttons and panels through CController, fits the message label to its panel, lays
    /// out the attachment grid, and sets both scroll bars to half the screen height in UI units.
    /// </summary>
    void Resize ()
    {
        CController.resizeObject (m_btnDelete);
        CController.resizeObject (m_btnReply);
        CController.resizeObject (m_btnReturn);
        CController.resizeObject (m_btnTake);
        CController.resizeObject (m_objGoldAttached);
        CController.resizeObject (m_objMessage);
        CController.resizeObject (m_objSender);
        CController.resizeObject (m_objSubject);
        CController.resizeObject (m_btnBack);

        // The panel width is divided by the label's x scale to get label units, minus a 10-unit
        // margin. A 400-wide panel with scale 2 gives 190.
        m_lblMessage.width = ((int)(m_pnlMessage.GetComponent<UIPanel>().width / m_lblMessage.gameObject.transform.localScale.x)) - 10;
        // The label's x is set to minus half the clip region width; a width of 300 puts it at
        // -150.
        m_lblMessage.gameObject.transform.localPosition = new Vector3(-m_pnlMessage.GetComponent<UIPanel>().finalClipRegion.z / 2,0, 0);

        m_inventContainer.BoxSeparation = 5;
        m_inventContainer.AllowGapResize = false;
        m_inventContainer.Resize(0.02f,0.2f,0.35f,0.49f);

        // Half the screen in UI units: a height of 480 with scaling 1.5 gives 160.
        float newHalfPanelHeight = Screen.height * 0.5f / CController.m_uiScaling;          
        
        SetHeightOfInvScrollBar(newHalfPanelHeight);

        CController.resizeObject( m_objScrollInventory );

        SetHeightOfMessageScrollBar(newHalfPanelHeight);

        CController.resizeObject( m_objScrollMessage );
    }
    
    
    /// <summary>
    /// Sets the back sprite to the full height, and the track and thumb to that height minus how
    /// far the back sprite extended past the track before the change. For example, back 200, track
    /// 180 and height 160 give overhang 20, back 160, and track and collider 140.
    /// </summary>
    void SetHeightOfInvScrollBar(float height)
    {        
        float amountOverClipRegion = 0;
        
        if (m_imgInventoryScrollBack != null)
        {
            int newHeight = m_imgInventoryScrollBack.height;            

            newHeight = ((int)height);

            // The overhang must be measured before the next line overwrites the back sprite's
            // height.
            amountOverClipRegion = m_imgInventoryScrollBack.height - m_scrollInventory.backgroundWidget.height;
            m_imgInventoryScrollBack.height = newHeight;
        }
              
        int newRegionHeight = m_scrollInventory.backgroundWidget.height;
        
        newRegionHeight = ((int)(height - amountOverClipRegion));
        
        m_scrollInventory.backgroundWidget.height = newRegionHeight;
        m_scrollInventory.foregroundWidget.height = newRegionHeight;
        
        // The collider height is matched to the track so the touch area follows the resized bar.
        BoxCollider boxCollider = m_scrollInventory.GetComponentInChildren<BoxCollider>();
        boxCollider.size = new Vector3(boxCollider.size.x, newRegionHeight, boxCollider.size.z);
    }

    /// <summary>
    /// Same steps as SetHeightOfInvScrollBar, applied to the message scroll bar and its optional
    /// back sprite.
    /// </summary>
    void SetHeightOfMessageScrollBar(float height)
    {        
        float amountOverClipRegion = 0;
        
        if (m_imgMessageScrollBack != null)
        {
            int newHeight = m_imgMessageScrollBack.height;            

            newHeight = ((int)height);

            amountOverClipRegion = m_imgMessageScrollBack.height - m_scrollMessage.backgroundWidget.height;
            m_imgMessageScrollBack.height = newHeight;
        }
              
        int newRegionHeight = m_scrollMessage.backgroundWidget.height;
        
        newRegionHeight = ((int)(height - amountOverClipRegion));
        
        m_scrollMessage.backgroundWidget.height = newRegionHeight;
        m_scrollMessage.foregroundWidget.height = newRegionHeight;
        
        BoxCollider boxCollider = m_scrollMessage.GetComponentInChildren<BoxCollider>();
        boxCollider.size = new Vector3(boxCollider.size.x, newRegionHeight, boxCollider.size.z);
    }


    void Update ()
    {
    }


    /// <summary>
    /// Re-reads the open mail and refills the screen. If the mailbox no longer holds that id,
    /// SetUpForMail does nothing and the game moves to the inbox.
    /// </summary>
    internal void Layout ()
    {
        if ( m_game != null )
        {
            CMailbox mailBox = m_game.GetPlayerMail();
            
            CPlayerMail mail = null;
            
            if (mailBox != null)
            {
                m_mailID = mailBox.GetOpenMailID();
                mail = mailBox.GetMailForID(m_mailID);
                
                SetUpForMail(mail);

                if(mail == null)
                {
                    m_game.setNextScreen ( CGame.GameScreen.MailInbox );
                }
            }
        }
    }

    /// <summary>
    /// Keeps at most one popup by destroying the previous one first. The new popup then has its
    /// use, drop, buy, price, sell, equip and unequip options turned off.
    /// </summary>
    void setupPopup(CItem item)
    {
        if (m_itemPopup != null)
        {
            m_itemPopup.Destroy();
            m_itemPopup = null;
        }

        m_itemPopup = new CItemPopup(m_game, this, gameObject, item.m_itemTemplate, 0, 0, item.m_ServerInventoryID, BOX_SIZE);

        m_itemPopup.showUse(false);
        m_itemPopup.showDrop(false);
        m_itemPopup.showBuy(false);
        m_itemPopup.showPrice(false);
        m_itemPopup.showSell(false);
        m_itemPopup.showEquip(false);
        m_itemPopup.showUnequip(false);
    }



    public GameObject ButtonContainingObject
    {
        get
        {
            return gameObject;
        }
    }


    /// <summary>
    /// Looks the mail up by m_mailID rather than the mailbox's current open id, so every action
    /// applies to the mail that SetUpForMail displayed.
    /// </summary>
    public void ButtonPressed ( GameObject button )
    {
        CPlayerMail mail = null;
        
        CMailbox mailBox = null;

        if ( m_game != null )
        {
            mailBox = m_game.GetPlayerMail();
            
            if (mailBox != null)
            {
                mail = mailBox.GetMailForID(m_mailID);
            }    
        }

        if ( button == m_btnDelete )
        {
            if ( m_game != null )
            {
                string strMessage = CStringsForID.GetStringForID ( m_strings, (int)STRING_ID.SID_DELETE_POPUP );

                if (mail != null)
                {
                    // The no-items text is used only when the gold is 0 or less and no items are
                    // attached; otherwise the general delete text stays. The popup carries
                    // m_mailID.
                    if (mail.GetAttachedGold() <= 0 && !mail.GetItemsAttached())
                    {
                        strMessage = CStringsForID.GetStringForID ( m_strings, (int)STRING_ID.SID_DELETE_POPUP_NO_ITEMS );
                    }
                }

                if (strMessage != null)
                {
                    m_game.m_controller.AddConfirmPopup(strMessage, PopupDataContainer.POPUP_TYPE.POPUP_DELETE_MAIL, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, m_mailID, 30, -1);
                }
            }
        }
        else if ( button == m_btnReply )
        {
            if ( m_game != null )
            {
                int stampAmount = 0;

                // With no player inventory the count stays 0, which leads to the inbox branch.
                if ( m_game.m_playersInvent != null )
                {
                    stampAmount = m_game.m_playersInvent.getInventoryCount(21948);
                }

                if ( stampAmount > 0 )
                {
                    // Builds a reply draft. The original sender's id and name go into the draft's
                    // sender fields, and the subject comes from the reply template formatted with
                    // the old subject. The draft is stored in the mailbox before the game moves to
                    // ComposeMail.
                    CPlayerMail draftMail = new CPlayerMail ();
                    string strName = mail.GetSenderName ();
                    int senderID = mail.GetSenderID ();
                    string strSubject = mail.GetSubject ();
                    string reSubject = CStringsForID.GetStringForID ( m_strings, (int)STRING_ID.SID_RE_SUBJECT_STR );
                    
                    draftMail.SetSenderID(senderID);
                    
                    if ( strName != null )
                    {
                        draftMail.SetSenderName(strName);
                    }
                    
                    if(strSubject != null && reSubject != null)
                    {
                        // The original subject is passed as the only format argument to the reply
                        // template string.
                        string subject = CUtilities.CreateFormattedString(reSubject, new object[] {strSubject} );
                        draftMail.SetSubject(subject);
                    }
                    
                    if(mailBox != null)
                    {
                        mailBox.SetDraftMail(draftMail);
                    }
                    
                    m_game.setNextScreen ( CGame.GameScreen.ComposeMail );
                }
                else
                {
                    // Without a count above zero, the game returns to the inbox and shows the
                    // literal text below in a confirm popup that has no mail id.
                    m_game.setNextScreen ( CGame.GameScreen.MailInbox  );

                    string noStampString = "You have no stamps";

                    m_game.m_controller.AddConfirmPopup(noStampString, PopupDataContainer.POPUP_TYPE.POPUP_DELETE_MAIL, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 30, -1);
                }
            }

            // Runs after both reply branches, removing the object named UI_MailOpen.
            Destroy();
        }
        else if ( button == m_btnReturn )
        {
            string returnString = CStringsForID.GetStringForID ( m_strings, (int)STRING_ID.SID_RETURN_POPUP );
            
            if(returnString != null)
            {
                m_game.m_controller.AddConfirmPopup(returnString, PopupDataContainer.POPUP_TYPE.POPUP_RETURN_MAIL, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, m_mailID, 30, -1);
            }
        }
        else if ( button == m_btnTake )
        {
            // Only the id is sent; this method does not change the screen itself.
            m_game.m_controller.m_networkManager.MailNetworkHandler.SentTakeAttachmentsFromMail ( m_mailID );
        }
        else if ( button == m_btnBack )
        {
            // reset the open mail indicator and go back to the inbox
            if ( mailBox != null )
            {
                // Setting -1 clears the open mail, so a later Awake or Layout looks up id -1.
                mailBox.SetOpenMailID(-1);
            }

            if ( m_game != null )
            {
                m_game.setNextScreen ( CGame.GameScreen.MailInbox  );
            }
        }
    }

    /// <summary>
    /// Finds the object by the name UI_MailOpen rather than using gameObject, and passes it to the
    /// inherited Object.Destroy overload.
    /// </summary>
    internal void Destroy ()
    {
        Destroy ( GameObject.Find("UI_MailOpen"));
    }

    #region Icon delegates

    public void IconPressed ( GameObject gameObject )
    {
    }
    

    /// <summary>
    /// Maps the released icon to its server id, finds that item in m_mailInvent, and opens a popup
    /// for it; nothing happens if no icon or item is found.
    /// </summary>
    public void IconUp ( GameObject go )
    {
        CIcon icon = m_inventContainer.GetIconForGameObject ( go );

        CItem item = null;

        if ( icon != null )
        {
            item = m_mailInvent.getItemFromServerID(icon.m_server_id);
        }

        if ( item != null )
        {
            setupPopup ( item );
        }
    }


    public void IconDragged ( GameObject gameObject )
    {
    }
    

    public void IconDragged ( GameObject gameObject, Vector2 dragAmount )
    {
    }
    

    public void IconClicked ( GameObject gameObject )
    {
    }
    #endregion

    // IIconProcessor Stuff
    public Material BackgroundMaterial
    {
        get
        {
            return null;
        }
    }
    
    
    /// <summary>
    /// Always returns null; no atlas is supplied for any sprite name.
    /// </summary>
    public Texture2DAtlasManager GetAtlasForSprite(string texName)
    {
        return null;
    }
        
    
    public void equipSelectedItem ( int serverID )
    {

    }
    
    public void unEquipSelectedItem ( int serverID )
    {

    }
    
    public void sellSelectedItem ( int serverID )
    {

    }
    
    public void buySelectedItem ( int serverID )
    {

    }
    
    public void useSelectedItem ( int serverID )
    {
    
    }
    
    public void dropSelectedItem ( int serverID )
    {

    }
    
    /// <summary>
    /// Destroys the current popup and clears the reference, so the next setupPopup starts fresh.
    /// </summary>
    public void closePopup ()
    {
        m_itemPopup.Destroy ();
        m_itemPopup = null;
    }

    public void backToPremiumPopup(int serverID)
    {
    }
}
