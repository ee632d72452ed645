/*
 * Drives the screen that shows another player's character: it builds a 3D preview of that
 * character under a dedicated camera, lays out icons for twenty equipment slots across three
 * pages, and offers social actions such as friending, blocking, grouping, clan changes, trading,
 * duelling and whispering. Awake finds the widgets by name, looks up the examined player's
 * CBasicPC from the game's selected entity, scales the layout for the real screen and builds the
 * first page. Update keeps the social buttons in step with the friend, block and party lists, and
 * on its first frame enables the cameras and reports the screen as loaded. Button presses arrive
 * through IButtonHandler.ButtonPressed, drags on the equipment overlay rotate and pan the model,
 * and UpdatePage eases the model between the zoomed-out and zoomed-in positions. Releasing an
 * equipment icon opens an item popup, and the examined player, current page, zoom values, icon
 * list and popup are state shared by all of these methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// class that controls the ExamineHUD
class ExamineHUD : MonoBehaviour, iItemPopupHandler, IButtonHandler, IIconProcessor
{
    /// <summary>
    /// Model positions under the character camera, zoomed out and zoomed in. The model sits at (0,
    /// Y, Z) in the camera object's local space, so Z is its distance in front and Y lowers it.
    /// UpdatePage moves between these pairs, and the per-second zoom rates are derived from them.
    /// </summary>
    private static float ZOOM_OUT_Z = 2.5f;
    private static float ZOOM_OUT_Y = -0.8f;
    private static float ZOOM_IN_Z = 1.0f;
    private static float ZOOM_IN_Y = -1.4f;
    /// <summary>
    /// Seconds a full zoom takes; both per-second rates divide by it, so Z and Y arrive at their
    /// targets together.
    /// </summary>
    private const float ZOOM_TIME = 0.5f;

    /// <summary>
    /// Limits for the vertical pan offset that is added to the zoomed-in Y; equipmentDragged clamps
    /// m_offsetY to [-0.1, 1.1].
    /// </summary>
    private const float MAX_OFFSET_Y = 1.1f;
    private const float MIN_OFFSET_Y = -0.1f;

    private CGame m_game;
    private CController m_controller;
    private Camera m_backgroundCam;
    private Camera m_foregroundCam;

    /// <summary>
    /// The examined player's record, found by server ID in Awake and re-fetched by layoutEquipment;
    /// the social actions use its m_serverID or its name.
    /// </summary>
    CBasicPC m_basicPC;

    // panelLeft
    GameObject m_btnBack;

    // pnlLeft
    GameObject m_pnlLeft;
    GameObject m_chkEquipment;
    GameObject m_chkFashion;
    GameObject m_chkJewellery;
    GameObject m_btnZoomIn;
    GameObject m_btnZoomOut;
    UISprite m_equipmentOverlay;
    /// <summary>
    /// Icons for the current page only; layoutEquipment destroys and rebuilds them, and getIcon
    /// searches them.
    /// </summary>
    List<CIcon> m_EquipmentIcons = new List<CIcon>();
    GameObject m_objZoom;
    UISprite m_backgroundOverlay;

    /// <summary>
    /// Found under this object by name in resize and set only when the preview model is built;
    /// EnableCameras and the viewport scaling skip it while null.
    /// </summary>
    Camera m_characterCam;

    //scene specific stuff
    CMD5_ModelController m_pcModel;

    /// <summary>
    /// Page whose slot range layoutEquipment shows; NONE maps to an empty range.
    /// </summary>
    EQUIPMENT_PAGE m_currentEquipmentPage;

    /// <summary>
    /// Viewport rect of the character camera as authored, captured in resize before it is rescaled
    /// so the new rect is derived from these values and not from an already scaled rect.
    /// </summary>
    float m_characterCamDefaultWidth = 1f;
    float m_characterCamDefaultHeight = 1f;

    float m_characterCamDefaultX = 0f;
    float m_characterCamDefaultY = 0f;

    private Material m_iconBackground;

    /// <summary>
    /// Current model Z and Y before the pan offset; they start zoomed out to match where resize
    /// places the model.
    /// </summary>
    float m_current_zoom_z = ZOOM_OUT_Z;
    float m_current_zoom_y = ZOOM_OUT_Y;

    /// <summary>
    /// Vertical pan added on top of m_current_zoom_y. It only grows while fully zoomed in, and
    /// during a zoom-out it is eased back to zero at m_offsetChangePerSec units per second.
    /// </summary>
    float m_offsetY = 0f;
    float m_offsetChangePerSec = 2.4f;

    /// <summary>
    /// Targets set by the zoom buttons; UpdatePage moves the current values toward them.
    /// </summary>
    float m_target_zoom_z = ZOOM_OUT_Z;
    float m_target_zoom_y = ZOOM_OUT_Y;

    /// <summary>
    /// (2.5 - 1.0) / 0.5 = 3 units per second for Z and (-0.8 - -1.4) / 0.5 = 1.2 for Y, so each
    /// axis covers its whole distance in ZOOM_TIME.
    /// </summary>
    float m_zoomZPerSec = (ZOOM_OUT_Z - ZOOM_IN_Z) / ZOOM_TIME;
    float m_zoomYPerSec = (ZOOM_OUT_Y - ZOOM_IN_Y) / ZOOM_TIME;
    float m_characterAngle = 0.0f;

    /// <summary>
    /// At most one popup is open; setupPopup and closePopup destroy it before the reference is
    /// replaced or cleared.
    /// </summary>
    CItemPopup m_itemPopup;
    Vector3 m_lastMousePos;

    //values indicating the draggable space which the character can be panned across by using the fingers on the equipmentOverlay.
    Vector2 m_dragAmount = new Vector2(0, 0);
    /// <summary>
    /// Overlay size in pixels that a drag is measured against; it starts at (1, 1) so the divisions
    /// in equipmentDragged stay finite if the overlay has no BoxCollider.
    /// </summary>
    Vector2 m_characterDraggableSpace = new Vector2(1f, 1f);

    /// <summary>
    /// Unscaled local X of each equipment slot icon, indexed by slot number 0 to 19; the same index
    /// selects the entry in SLOTS_Y, the item ID in m_basicPC.m_equipment and the empty-slot
    /// sprite. The page ranges from GetStartOfSection and GetEndOfSection split these twenty
    /// entries into 7, 8 and 5.
    /// </summary>
    private readonly int[] SLOTS_X = { 105, -100, -100, 105, -100, -100, 105,

                                      105, -100, -100, 105, 105, -100, 105, -100,

                                      -100, -100, 105, -100, 105,
                                     };

    /// <summary>
    /// Unscaled local Y per slot, paired with SLOTS_X; layoutEquipment multiplies both by
    /// m_uiScaling.
    /// </summary>
    private readonly int[] SLOTS_Y = { -52, 72, 10, -110, -110, -52, 10,

                                      72, -52, -110, -52, -110, 10, 10, 72,

                                      60, -20, -100, -100, -20,
                                     };

    /// <summary>
    /// Icon box edge in scaled pixels; setupPopup divides by m_uiScaling again to pass the unscaled
    /// 48.
    /// </summary>
    private float BOX_SIZE = 48f * CController.m_uiScaling;

    //panelRight
    GameObject m_pnlRight;
    GameObject m_btnAddFriend;
    GameObject m_btnBlock;
    GameObject m_btnDemote;
    GameObject m_btnDuel;
    GameObject m_btnGroup;
    GameObject m_btnInviteClan;
    GameObject m_btnLeaveGroup;
    GameObject m_btnRemoveFriend;
    GameObject m_btnTrade;
    GameObject m_btnUnblock;
    GameObject m_btnWhisper;

    UILabel m_lblLevel;
    UILabel m_lblName;
    UILabel m_lblRank;

    /// <summary>
    /// Time of the last UpdatePage call, used to derive its frame time; the first call measures
    /// from when this object was created.
    /// </summary>
    System.DateTime m_lastInventUpdateTime = System.DateTime.Now;

    /// <summary>
    /// Gives the button manager this component's GameObject.
    /// </summary>
    UnityEngine.GameObject IButtonHandler.ButtonContainingObject
    {
        get
        {
            return this.gameObject;
        }
    }

    /// <summary>
    /// Reference resolution that the panel clip ranges are authored for; resize maps them onto the
    /// real screen in proportion.
    /// </summary>
    private float originalScreenHeight = 480;
    private float originalScreenWidth = 800;

    /// <summary>
    /// Screen width divided by 480 and height by 320, read when the component is created; resize
    /// divides m_uiScaling by these to size the character camera viewport.
    /// </summary>
    private float realScaleX = Screen.width / 240f / 2f;
    private float realScaleY = Screen.height / 160f / 2f;

    /// <summary>
    /// Two independent chains: the first handles Back and the page toggles, the second the social
    /// and zoom buttons, so a button matched by the first finds no match in the second.
    /// </summary>
    void IButtonHandler.ButtonPressed(UnityEngine.GameObject button)
    {

        if (button == m_btnBack) // Back out to game screen
        {
            // Switching to NONE empties the icon list, since NONE has a section range of 0 to 0.
            m_game.setNextScreen(CGame.GameScreen.Game);
            SetEquipmentPage(EQUIPMENT_PAGE.NONE);
        }
        else if (button == m_chkEquipment) // display current Common Equipment page
        {
            SetEquipmentPage(EQUIPMENT_PAGE.EQUIPMENT);
        }
        else if (button == m_chkFashion) // display current Distinct Equipment page
        {
            SetEquipmentPage(EQUIPMENT_PAGE.FASHION);
        }
        else if (button == m_chkJewellery)  // display current Distinct Equipment page
        {
            SetEquipmentPage(EQUIPMENT_PAGE.JEWELLERY);
        }

        if (button == m_btnAddFriend)       // Send friend request
        {
            if ((m_game != null) && (m_basicPC != null))
            {
                // Only a player not yet on the friends list gets a request, and the chat line is
                // written only when the handler reports that the request went out.
                if (!isFriend(m_basicPC.m_serverID))
                {
                    bool requestSent = m_game.m_controller.m_networkManager.FriendNetworkHandler.sendFriendRequest(m_basicPC.m_serverID);
                    if (requestSent)
                    {
                        String msg = "Friend request sent to " + m_basicPC.m_name;
                        m_controller.m_game.AddLine(msg, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
                    }
                }
            }
        }
        else if (button == m_btnBlock)      //Block user
        {
            if ((m_game != null) && (m_basicPC != null))
            {
                if (!isBlocked(m_basicPC.m_serverID))
                {
                    // Blocking is not sent from here; it goes through a confirmation popup
                    // carrying the POPUP_BLOCK type and the target's server ID, and the popup's
                    // confirmation handling acts on it.
                    m_controller.AddConfirmPopup("Are you sure you want to block " + m_basicPC.m_name + "?", PopupDataContainer.POPUP_TYPE.POPUP_BLOCK, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, m_basicPC.m_serverID, 30, -1);
                }
            }
        }
        else if (button == m_btnDemote)     // kick user from clan
        {
            if ((m_game != null) && (m_basicPC != null))
            {
                // The rank looked up here uses the examined player's server ID and is passed as
                // the rank argument of the demote message.
                int myClanRank = m_game.GetClanRankFromID(m_basicPC.m_serverID);
                // A member above rank 0 is demoted at once without confirmation; at rank 0 or
                // below the action becomes a kick, which goes through a POPUP_CLAN_DEMOTE
                // confirmation carrying the current rank.
                if (m_basicPC.m_clanRank > 0)
                {
                    m_game.m_controller.m_networkManager.ClanNetworkHandler.SendClanChangeRankMessage(m_basicPC.m_serverID, myClanRank, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_DEMOTE_MEMBER);
                }
                else
                {
                    m_controller.AddConfirmPopup("Are you sure you want to kick " + m_basicPC.m_name + " from the clan?", PopupDataContainer.POPUP_TYPE.POPUP_CLAN_DEMOTE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, m_basicPC.m_serverID, 30, m_basicPC.m_clanRank);
                }
            }

        }
        else if (button == m_btnDuel)       // request pvp sequence with user
        {
            // The duel request is sent and the screen returns to the game view in the same press,
            // clearing the icons through SetEquipmentPage(NONE).
            m_game.m_controller.m_networkManager.PvpNetworkHandler.sendClientDuelRequest(m_basicPC.m_serverID);
            m_game.setNextScreen(CGame.GameScreen.Game);
            SetEquipmentPage(EQUIPMENT_PAGE.NONE);
        }
        else if (button == m_btnGroup)      //request group with user
        {
            if ((m_game != null) && (m_basicPC != null))
            {
                if (!isGrouped(m_basicPC.m_serverID))
                {
                    bool requestSent = m_game.m_controller.m_networkManager.PartyNetworkHandler.SendPartyRequest(m_basicPC.m_serverID);
                    if (requestSent)
                    {
                        string targetName = m_basicPC.m_name;
                        m_game.AddLine("Group request sent to " + targetName, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
                    }
                }
            }
        }
        else if (button == m_btnInviteClan)     //offer player clan membership
        {
            if (m_game != null && m_basicPC != null)
            {
                m_game.m_controller.m_networkManager.ClanNetworkHandler.SendClanOrganisationMessage(m_basicPC.m_serverID, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_REQUEST);
                // Marks a clan operation as pending in the game's shared flags right after the
                // invite is sent.
                m_game.m_pending[(int)CGame.PENDING.CLAN] = true;
            }
        }
        else if (button == m_btnLeaveGroup)     //request to leave group
        {
            if ((m_game != null) && (m_basicPC != null))
            {
                // Leaving applies only when the examined player is in the local party; setButtons
                // runs at once so the buttons update without waiting for Update.
                if (isGrouped(m_basicPC.m_serverID))
                {
                    m_game.m_controller.m_networkManager.PartyNetworkHandler.sendLeaveParty();
                    setButtons();
                }
            }
        }
        else if (button == m_btnRemoveFriend)   //Remove player from friends (perma)
        {
            if ((m_game != null) && (m_basicPC != null))
            {
                // Removal is sent only for a player on the friends list, and the buttons are
                // refreshed immediately afterwards.
                if (isFriend(m_basicPC.m_serverID))
                {
                    m_game.m_controller.m_networkManager.FriendNetworkHandler.sendRemoveFriend(m_basicPC.m_serverID);
                    setButtons();
                }
            }
        }
        else if (button == m_btnTrade)      //send trade request 
        {
            CBasicPC target = null;

            target = m_basicPC;

            if (target != null)
            {
                // The trade request is announced in chat only when initiateTrade returns true.
                bool tradeSent = m_game.m_controller.m_networkManager.TradeNetworkHandler.initiateTrade(target.m_serverID, false);
                if (tradeSent == true)
                {
                    m_game.AddLine("Trade request sent to " + target.m_name, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
                }
            }

        }
        else if (button == m_btnUnblock)        //Remove player from block list
        {
            if ((m_game != null) && (m_basicPC != null))
            {
                // The unblock message is sent only for a player on the blocked list.
                if (isBlocked(m_basicPC.m_serverID))
                {
                    m_game.m_controller.m_networkManager.FriendNetworkHandler.sendUnblockCharacter(m_basicPC.m_serverID);
                }
            }
        }
        else if (button == m_btnWhisper)    //Transition to chatscreen, setting player name into message box.
        {
            CSocialPlayerCharacter target = null;


            if (m_basicPC != null)
            {
                target = m_basicPC;
                // Prepares player-to-player chat: sets the whisper target, opens the chat window,
                // pre-fills the entry box with the whisper command (for a name X it reads w X,
                // followed by a space), and turns the chat toggle on so its state matches the open
                // window.
                m_game.m_hud.m_SwitchHud.m_playerToPlayerConversation.SetWhisperTarget(target.m_name);
                m_game.m_hud.m_SwitchHud.m_playerToPlayerConversation.showChatWindow(true);
                m_game.m_hud.m_SwitchHud.m_playerToPlayerConversation.showEntryWindow("w " + target.m_name + ", ");
                m_game.m_hud.m_SwitchHud.m_btnChatToggle.GetComponent<UIToggle>().value = true;
                Debug.Log("CHAT WINDOW OPENED VIA EXAMINE_HUD");
            }
        }

        else if (button == m_btnZoomIn)
        {
            // Only the targets change here; UpdatePage animates the model toward them.
            m_target_zoom_z = ZOOM_IN_Z;
            m_target_zoom_y = ZOOM_IN_Y;
            // Rate that brings the current pan offset back to zero in 0.5 s: an offset of 0.6
            // gives 1.2 units per second. UpdatePage applies it only while zooming out.
            m_offsetChangePerSec = Mathf.Abs(m_offsetY / 0.5f);
        }
        else if (button == m_btnZoomOut)
        {
            m_target_zoom_z = ZOOM_OUT_Z;
            m_target_zoom_y = ZOOM_OUT_Y;
            m_offsetChangePerSec = Mathf.Abs(m_offsetY / 0.5f);
        }
    }

    private void Awake()
    {
        // Registers this component so button presses reach IButtonHandler.ButtonPressed.
        CUtilities.SetUpButtonManager(this);

        // panelLeft
        m_btnBack = GameObject.Find("btnBack");

        // pnlLeft
        m_pnlLeft = UnityEngine.GameObject.Find("pnlLeft");

        m_chkEquipment = UnityEngine.GameObject.Find("chkEquipment");
        m_chkFashion = UnityEngine.GameObject.Find("chkFashion");
        m_chkJewellery = UnityEngine.GameObject.Find("chkJewellery");

        m_btnZoomIn = UnityEngine.GameObject.Find("btnZoomIn");
        m_btnZoomOut = UnityEngine.GameObject.Find("btnZoomOut");

        m_equipmentOverlay = GameObject.Find("imgEquipmentOverlay").GetComponent<UISprite>();
        m_objZoom = GameObject.Find("objZoom");
        m_backgroundOverlay = GameObject.Find("imgBackgroundOverlay").GetComponent<UISprite>();
        // Initial page; SetEquipmentPage near the end of Awake applies it.
        m_currentEquipmentPage = EQUIPMENT_PAGE.EQUIPMENT;

        //panelRight
        m_pnlRight = UnityEngine.GameObject.Find("pnlRight");

        m_btnAddFriend = GameObject.Find("btnAddFriend");
        m_btnBlock = GameObject.Find("btnBlock");
        m_btnDemote = GameObject.Find("btnDemote");
        m_btnDuel = GameObject.Find("btnDuel");
        m_btnGroup = GameObject.Find("btnGroup");
        m_btnInviteClan = GameObject.Find("btnInviteClan");
        m_btnLeaveGroup = GameObject.Find("btnLeaveGroup");
        m_btnRemoveFriend = GameObject.Find("btnRemoveFriend");
        m_btnTrade = GameObject.Find("btnTrade");
        m_btnUnblock = GameObject.Find("btnUnblock");
        m_btnWhisper = GameObject.Find("btnWhisper");

        m_lblName = GameObject.Find("lblName").GetComponent<UILabel>();
        m_lblRank = GameObject.Find("lblRank").GetComponent<UILabel>();
        m_lblLevel = GameObject.Find("lblLevel").GetComponent<UILabel>();

        // If the GameController lookup throws, the exception is logged and Awake continues with
        // m_game and m_controller unset. On success this screen registers itself as the game's
        // examine screen.
        try
        {
            m_game = UnityEngine.GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_examineScreen = this;
            m_controller = m_game.m_controller;
        }
        catch (Exception e)
        {
            CUtilities.logDebug(e.Message + e.StackTrace);
        }

        m_backgroundCam = UnityEngine.GameObject.Find("BackgroundCamera").GetComponent<UnityEngine.Camera>();
        m_foregroundCam = UnityEngine.GameObject.Find("ForegroundCamera").GetComponent<UnityEngine.Camera>();

        //get the dragable events on the equipmentOverlay
        UIEventListener.Get(m_equipmentOverlay.gameObject).onPress += equipmentPressed;
        UIEventListener.Get(m_equipmentOverlay.gameObject).onDrag += equipmentDragged;

        // The drag space is the collider size times the overlay's scale times m_uiScaling. The
        // extra m_uiScaling matches resize, which runs later in Awake and multiplies the overlay's
        // localScale by the same value; scale 1, m_uiScaling 2 and a 200 x 150 collider give 400 x
        // 300.
        BoxCollider equipmentOverlayBC = m_equipmentOverlay.gameObject.GetComponent<BoxCollider>();
        if (equipmentOverlayBC != null)
        {
            //calculate the total distance in pixels based on the size of the equipmentoverlay 
            float w = m_equipmentOverlay.transform.localScale.x * CController.m_uiScaling * equipmentOverlayBC.size.x;
            float h = m_equipmentOverlay.transform.localScale.y * CController.m_uiScaling * equipmentOverlayBC.size.y;
            m_characterDraggableSpace = new Vector2(w, h);
        }


        // The examined character is the game's selected entity, cast to a model controller; its
        // server character ID selects the CBasicPC.
        CCharacter playerCharacter = ((CMD5_ModelController)m_game.m_selectedEntity).Character;
        m_basicPC = m_game.getBasicPC((int)playerCharacter.CharacterData.m_ServerCharacter_id);

		// Without a CBasicPC, Awake stops here: labels, resize, the first page and the button
		// states are all skipped, and Update later finds m_basicPC null.
		if (m_basicPC == null)
		{
			return;
		}

        m_lblName.text = m_basicPC.m_name;
        m_lblLevel.text = m_basicPC.m_level.ToString();
        // The rank label joins the PvP rating title and the ranking title with a space.
        m_lblRank.text = m_controller.m_PVPTitlesManager.getRatingTitle(m_basicPC.m_pvpRating) + " " + m_controller.m_PVPTitlesManager.getRankingTitle(m_basicPC.m_pvpLevel, m_basicPC.m_classType, m_basicPC.m_gender);

        // resize runs before the page is built; it scales the widgets and creates the preview
        // model and its camera setup.
        resize();

        SetEquipmentPage(m_currentEquipmentPage);
        setButtons();

    }

    /// <summary>
    /// Turns on the background and foreground cameras and, once resize has found it, the character
    /// camera; Update calls this on its first frame, after Awake's setup.
    /// </summary>
    private void EnableCameras()
    {
        m_backgroundCam.enabled = true;
        m_foregroundCam.enabled = true;
        if (m_characterCam != null)
        {
            m_characterCam.enabled = true;
        }
    }

    private bool m_bFirstUpdate = true;
    private void Update()
    {
        // Called every frame so the friend, group, block and clan buttons follow list changes that
        // arrive while the screen is open.
        setButtons();

        if (m_pcModel != null)
        {
            // Advances the preview model's animation each frame.
            m_pcModel.update();
        }

        // One-time work on the first frame: rebuild the icons for the current page, turn the
        // cameras on, tell the game the Examine screen finished loading and activate the chat
        // switch menu.
        if (m_bFirstUpdate)
        {
            if (m_basicPC != null)
            {
                layoutEquipment();
            }
            EnableCameras();

            m_game.screenFinishedLoading(CGame.GameScreen.Examine);
            m_game.m_hud.m_SwitchHud.setChatSwitchMenuToActive(true);

            m_bFirstUpdate = false;
        }
    }

    /// <summary>
    /// Adapts the layout to the real screen and builds the preview model. Each widget's localScale
    /// is multiplied by m_uiScaling in place, so the scaling compounds if the method runs more than
    /// once; Awake calls it once.
    /// </summary>
    private void resize()
    {

        CController.resizeObject(m_btnBack);

        //left panel
        Vector4 oldClippingRange = m_pnlLeft.GetComponent<UIPanel>().clipRange;
        // Clip ranges are stored for an 800 x 480 screen: x, y, width and height each become a
        // fraction of that size and are then multiplied by the real screen size. A width of 400 on
        // a 1600-pixel-wide screen becomes 400 / 800 * 1600 = 800.
        float x_ratio = (oldClippingRange.z / originalScreenWidth);
        float y_ratio = (oldClippingRange.w / originalScreenHeight);
        float x_start = (oldClippingRange.x / originalScreenWidth);
        float y_start = (oldClippingRange.y / originalScreenHeight);

        float x_size = x_ratio * Screen.width;
        float y_size = y_ratio * Screen.height;

        float x_start_ratio = x_start * Screen.width;
        float y_start_ratio = y_start * Screen.height;

        m_pnlLeft.GetComponent<UIPanel>().clipRange = new Vector4(x_start_ratio, y_start_ratio, x_size, y_size);

        m_chkEquipment.transform.localScale = new Vector3(m_chkEquipment.transform.localScale.x * CController.m_uiScaling,
            m_chkEquipment.transform.localScale.y * CController.m_uiScaling,
            1);

        m_chkJewellery.transform.localScale = new Vector3(m_chkJewellery.transform.localScale.x * CController.m_uiScaling,
            m_chkJewellery.transform.localScale.y * CController.m_uiScaling,
            1);

        m_chkFashion.transform.localScale = new Vector3(m_chkFashion.transform.localScale.x * CController.m_uiScaling,
            m_chkFashion.transform.localScale.y * CController.m_uiScaling,
            1);


        m_objZoom.transform.localScale = new Vector3(m_objZoom.transform.localScale.x * CController.m_uiScaling,
            m_objZoom.transform.localScale.y * CController.m_uiScaling,
            1);

        m_equipmentOverlay.transform.localScale = new Vector3(m_equipmentOverlay.transform.localScale.x * CController.m_uiScaling,
            m_equipmentOverlay.transform.localScale.y * CController.m_uiScaling,
            1);

        m_backgroundOverlay.transform.localScale = new Vector3(m_backgroundOverlay.transform.localScale.x * CController.m_uiScaling,
            m_backgroundOverlay.transform.localScale.y * CController.m_uiScaling,
            1);

        // A separate copy of the examined character's model is built for the preview, only when
        // that character has both a model base and a model controller; otherwise m_characterCam
        // stays null and the camera viewport keeps its authored rect.
        CCharacter playerCharacter = ((CMD5_ModelController)m_game.m_selectedEntity).Character;

        if (playerCharacter.GetModelBase() != null)
        {
            if (playerCharacter.GetModelController() != null)
            {

                CMD5_ModelController pcController = playerCharacter.GetModelController();
                CMD5_Model pcModel = new CMD5_Model(m_game.m_controller.m_resourceManager, m_game.m_controller, playerCharacter.CharacterData,
                    playerCharacter.GetCharacterType(), "inventory model", CBGLoadingTask.Priority.Immediate);
                pcModel.setLabel("inventory model");

                // The model is parented under the Character Camera object and put in that object's
                // layer, and the camera's authored rect is recorded before it is changed below.
                GameObject charCamObj = CUtilities.RecursiveFind(this.gameObject, "Character Camera");
                m_characterCam = charCamObj.GetComponent<Camera>();

                pcModel.m_rootObject.transform.parent = charCamObj.transform;
                pcModel.setLayer(charCamObj.layer);
                m_characterCamDefaultHeight = this.m_characterCam.rect.height;
                m_characterCamDefaultWidth = this.m_characterCam.rect.width;
                m_characterCamDefaultX = this.m_characterCam.rect.x;
                m_characterCamDefaultY = this.m_characterCam.rect.y;

                // Turned 180 degrees about Y and placed at the zoomed-out position that
                // m_current_zoom_y and m_current_zoom_z start at.
                pcModel.m_rootObject.transform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);
                pcModel.m_rootObject.transform.localPosition = new Vector3(0, ZOOM_OUT_Y, ZOOM_OUT_Z);

                // The preview gets its own model controller playing the UI idle animation; Update
                // advances it, and UpdatePage and equipmentDragged move its root object.
                m_pcModel = new CMD5_ModelController(m_game.m_controller, pcModel, 1f);
                m_pcModel.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_UI_SCREEN_IDLE, playerCharacter.GetSubType());
                m_pcModel.playAnimation(false, true);
            }
        }

        // Rescales the viewport by m_uiScaling / realScale per axis and keeps it centred on the
        // authored rect by shifting x and y by half the size change. Example: authored x 0.25 and
        // width 0.5 with a factor of 0.8 give width 0.4, so x moves by 0.05 to 0.3.
        if (m_characterCam != null)
        {
            float calx = CController.m_uiScaling / realScaleX;
            float caly = CController.m_uiScaling / realScaleY;

            float new_width = m_characterCamDefaultWidth * calx;
            float new_height = m_characterCamDefaultHeight * caly;

            float widthDif = m_characterCamDefaultWidth - new_width;
            float heightDif = m_characterCamDefaultHeight - new_height;
            float x = m_characterCamDefaultX + widthDif / 2;
            float y = m_characterCamDefaultY + heightDif / 2;

            m_characterCam.rect = new Rect(x, y, new_width, new_height);
        }

        //right panel
        oldClippingRange = m_pnlRight.GetComponent<UIPanel>().clipRange;
        x_ratio = (oldClippingRange.z / originalScreenWidth);
        y_ratio = (oldClippingRange.w / originalScreenHeight);
        x_start = (oldClippingRange.x / originalScreenWidth);
        y_start = (oldClippingRange.y / originalScreenHeight);

        x_size = x_ratio * Screen.width;
        y_size = y_ratio * Screen.height;

        x_start_ratio = x_start * Screen.width;
        y_start_ratio = y_start * Screen.height;
        m_pnlRight.GetComponent<UIPanel>().clipRange = new Vector4(x_start_ratio, y_start_ratio, x_size, y_size);

        // The right panel's labels and buttons are scaled in place like the left panel's widgets.
        m_lblName.transform.localScale = new Vector3(m_lblName.transform.localScale.x * CController.m_uiScaling,
            m_lblName.transform.localScale.y * CController.m_uiScaling,
            1);

        m_lblLevel.transform.localScale = new Vector3(m_lblLevel.transform.localScale.x * CController.m_uiScaling,
            m_lblLevel.transform.localScale.y * CController.m_uiScaling,
            1);

        m_lblRank.transform.localScale = new Vector3(m_lblRank.transform.localScale.x * CController.m_uiScaling,
            m_lblRank.transform.localScale.y * CController.m_uiScaling,
            1);

        m_btnTrade.transform.localScale = new Vector3(m_btnTrade.transform.localScale.x * CController.m_uiScaling,
            m_btnTrade.transform.localScale.y * CController.m_uiScaling,
            1);

        m_btnWhisper.transform.localScale = new Vector3(m_btnWhisper.transform.localScale.x * CController.m_uiScaling,
            m_btnWhisper.transform.localScale.y * CController.m_uiScaling,
            1);

        m_btnBlock.transform.localScale = new Vector3(m_btnBlock.transform.localScale.x * CController.m_uiScaling,
            m_btnBlock.transform.localScale.y * CController.m_uiScaling,
            1);

        m_btnUnblock.transform.localScale = new Vector3(m_btnUnblock.transform.localScale.x * CController.m_uiScaling,
            m_btnUnblock.transform.localScale.y * CController.m_uiScaling,
            1);

        m_btnAddFriend.transform.localScale = new Vector3(m_btnAddFriend.transform.localScale.x * CController.m_uiScaling,
            m_btnAddFriend.transform.localScale.y * CController.m_uiScaling,
            1);

        m_btnRemoveFriend.transform.localScale = new Vector3(m_btnRemoveFriend.transform.localScale.x * CController.m_uiScaling,
            m_btnRemoveFriend.transform.localScale.y * CController.m_uiScaling,
            1);

        m_btnGroup.transform.localScale = new Vector3(m_btnGroup.transform.localScale.x * CController.m_uiScaling,
            m_btnGroup.transform.localScale.y * CController.m_uiScaling,
            1);

        m_btnLeaveGroup.transform.localScale = new Vector3(m_btnLeaveGroup.transform.localScale.x * CController.m_uiScaling,
            m_btnLeaveGroup.transform.localScale.y * CController.m_uiScaling,
            1);

        m_btnDemote.transform.localScale = new Vector3(m_btnDemote.transform.localScale.x * CController.m_uiScaling,
            m_btnDemote.transform.localScale.y * CController.m_uiScaling,
            1);

        m_btnInviteClan.transform.localScale = new Vector3(m_btnInviteClan.transform.localScale.x * CController.m_uiScaling,
            m_btnInviteClan.transform.localScale.y * CController.m_uiScaling,
            1);

        m_btnDuel.transform.localScale = new Vector3(m_btnDuel.transform.localScale.x * CController.m_uiScaling,
            m_btnDuel.transform.localScale.y * CController.m_uiScaling,
            1);
    }

    /// <summary>
    /// Eases the preview model toward the zoom targets using the wall-clock time since the previous
    /// call, so the zoom speed does not depend on how often it is called. Returns early while there
    /// is no preview model.
    /// </summary>
    internal void UpdatePage()
    {
        System.DateTime newTime = System.DateTime.Now;

        float dt = (float)((newTime - m_lastInventUpdateTime).TotalSeconds);

        m_lastInventUpdateTime = newTime;

        // The rest of this method only moves the preview model.
        if (m_pcModel == null)
        {
            return;
        }

        Vector3 currentPosition = m_pcModel.m_currentModel.m_rootObject.transform.localPosition;

        // Zooming in: both targets lie below the zoom-out values, so Z and Y decrease, each
        // clamped at its target so a large dt snaps to it instead of passing it. With dt 0.1 from
        // zoomed out, Z becomes 2.5 - 0.3 = 2.2 and Y -0.8 - 0.12 = -0.92; after 0.5 s both sit at
        // 1.0 and -1.4.
        if (m_current_zoom_z > m_target_zoom_z || m_current_zoom_y > m_target_zoom_y)
        {
            Vector3 newPosition = currentPosition;
            m_current_zoom_z -= dt * m_zoomZPerSec;

            if (m_current_zoom_z < m_target_zoom_z)
            {
                m_current_zoom_z = m_target_zoom_z;
            }

            m_current_zoom_y -= dt * m_zoomYPerSec;

            if (m_current_zoom_y < m_target_zoom_y)
            {
                m_current_zoom_y = m_target_zoom_y;
            }

            newPosition.z = m_current_zoom_z;
            // The pan offset is kept unchanged while zooming in.
            newPosition.y = m_current_zoom_y + m_offsetY;

            m_pcModel.m_currentModel.m_rootObject.transform.localPosition = newPosition;
        }
        else if (m_current_zoom_z < m_target_zoom_z || m_current_zoom_y < m_target_zoom_y)
        {
            Vector3 newPosition = currentPosition;
            m_current_zoom_z += dt * m_zoomZPerSec;

            if (m_current_zoom_z > m_target_zoom_z)
            {
                m_current_zoom_z = m_target_zoom_z;
            }

            m_current_zoom_y += dt * m_zoomYPerSec;

            if (m_current_zoom_y > m_target_zoom_y)
            {
                m_current_zoom_y = m_target_zoom_y;
            }

            if (m_offsetY > 0)
            {
                m_offsetY -= dt * m_offsetChangePerSec;
                if (m_offsetY < 0)
                {
                    m_offsetY = 0;
                }
            }
            else if (m_offsetY < 0)
            {
                m_offsetY += dt * m_offsetChangePerSec;
                if (m_offsetY > 0)
                {
                    m_offsetY = 0;
                }
            }

            newPosition.z = m_current_zoom_z;
            newPosition.y = m_current_zoom_y + m_offsetY;

            m_pcModel.m_currentModel.m_rootObject.transform.localPosition = newPosition;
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
    }

    /// <summary>
    /// Shows one button of each pair to match the lists: Remove Friend or Add Friend, Leave Group
    /// or Group, Unblock or Block. Whisper and Trade are shown for any known player, and nothing
    /// changes when m_basicPC is null.
    /// </summary>
    internal void setButtons()
    {
        CBasicPC player = m_basicPC;
        if (player != null)
        {
            if (isFriend(player.m_serverID))
            {
                CUtilities.SetActiveRecursively(m_btnRemoveFriend, true);
                CUtilities.SetActiveRecursively(m_btnAddFriend, false);
            }
            else
            {
                CUtilities.SetActiveRecursively(m_btnRemoveFriend, false);
                CUtilities.SetActiveRecursively(m_btnAddFriend, true);
            }

            if (isGrouped(player.m_serverID))
            {
                CUtilities.SetActiveRecursively(m_btnLeaveGroup, true);
                CUtilities.SetActiveRecursively(m_btnGroup, false);
            }
            else
            {
                CUtilities.SetActiveRecursively(m_btnLeaveGroup, false);
                CUtilities.SetActiveRecursively(m_btnGroup, true);
            }

            if (isBlocked(player.m_serverID))
            {
                CUtilities.SetActiveRecursively(m_btnUnblock, true);
                CUtilities.SetActiveRecursively(m_btnBlock, false);
            }
            else
            {
                CUtilities.SetActiveRecursively(m_btnUnblock, false);
                CUtilities.SetActiveRecursively(m_btnBlock, true);
            }

            CUtilities.SetActiveRecursively(m_btnWhisper, true);
            CUtilities.SetActiveRecursively(m_btnTrade, true);

            // Clan buttons are touched only when the local player has a clan (an ID other than
            // -1); then a clan member gets Demote and anyone else gets Invite. Without a clan
            // these buttons keep whatever state they had.
            if (m_game.GetClan().GetClanID() != -1)
            {
                if (player.ClanMember)
                {
                    CUtilities.SetActiveRecursively(m_btnDemote, true);
                    CUtilities.SetActiveRecursively(m_btnInviteClan, false);
                }
                else
                {
                    CUtilities.SetActiveRecursively(m_btnDemote, false);
                    CUtilities.SetActiveRecursively(m_btnInviteClan, true);
                }
            }
        }
    }


    /// <summary>
    /// Linear scan by server ID that stops at the first match; an empty list returns false. The
    /// list is fetched again on each iteration.
    /// </summary>
    private bool isFriend(int in_ID)
    {
        for (int index = 0; index < m_game.GetFriendsList().Count; index++)
        {
            if (in_ID == m_game.GetFriendsList()[index].m_serverID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same scan as isFriend, over the game's blocked list.
    /// </summary>
    private bool isBlocked(int in_ID)
    {
        for (int index = 0; index < m_game.GetBlockedList().Count; index++)
        {
            if (in_ID == m_game.GetBlockedList()[index].m_serverID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same scan as isFriend, over the party members.
    /// </summary>
    private bool isGrouped(int in_ID)
    {
        for (int index = 0; index < m_game.GetPartyMembers().Count; index++)
        {
            if (in_ID == m_game.GetPartyMembers()[index].m_serverID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sets exactly one page toggle and the matching overlay sprite, records the page and rebuilds
    /// the icons. NONE matches no case, so the toggles and sprite stay as they were while the page
    /// becomes NONE and layoutEquipment, with its 0-to-0 range, only destroys the current icons.
    /// </summary>
    private void SetEquipmentPage(EQUIPMENT_PAGE newPage)
    {
        switch (newPage)
        {
            case EQUIPMENT_PAGE.EQUIPMENT:
                m_chkEquipment.GetComponent<UIToggle>().value = true;
                m_chkJewellery.GetComponent<UIToggle>().value = false;
                m_chkFashion.GetComponent<UIToggle>().value = false;
                m_equipmentOverlay.spriteName = "inv_equipment_overlay";
                break;

            case EQUIPMENT_PAGE.JEWELLERY:
                m_chkEquipment.GetComponent<UIToggle>().value = false;
                m_chkJewellery.GetComponent<UIToggle>().value = true;
                m_chkFashion.GetComponent<UIToggle>().value = false;
                m_equipmentOverlay.spriteName = "inv_jewellery_overlay";

                break;

            case EQUIPMENT_PAGE.FASHION:
                m_chkEquipment.GetComponent<UIToggle>().value = false;
                m_chkJewellery.GetComponent<UIToggle>().value = false;
                m_chkFashion.GetComponent<UIToggle>().value = true;
                m_equipmentOverlay.spriteName = "inv_fashion_overlay";

                break;
        }

        this.m_currentEquipmentPage = newPage;

        layoutEquipment();
    }

    /// <summary>
    /// Destroys the previous icons before building new ones, so repeated calls do not stack icons.
    /// For the current page it creates one icon per slot in [start, end): slots 0-6 for EQUIPMENT,
    /// 7-14 for JEWELLERY and 15-19 for FASHION.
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
            // The examined player is re-fetched for each slot; if it is gone the loop stops,
            // keeping the icons built so far.
            CCharacter playerCharacter = ((CMD5_ModelController)m_game.m_selectedEntity).Character;
            m_basicPC = m_game.getBasicPC((int)playerCharacter.CharacterData.m_ServerCharacter_id);
            if (m_basicPC == null)
            {
                break;
            }
            // The slot's item ID selects a template; no template means the slot is shown as empty.
            CItemTemplate itemTemplate = m_controller.m_masterItemsManager.GetItemTemplateForID(m_basicPC.m_equipment[i]);

            CIcon icon = null;
            if (itemTemplate != null)
            {
                // A filled slot shows the item's icon for the character's gender.
                icon = new CIcon(this, itemTemplate.getIconImage(playerCharacter.CharacterData.GetAppearance().GetGender()), m_pnlLeft, string.Empty, i, 1, i, ICON_TYPE.EQUIPMENT, BOX_SIZE, m_game.m_NumberFont, false);
                // Slot offsets are scaled by m_uiScaling and placed at z -2, so slot 0 with
                // m_uiScaling 2 lands at (210, -104, -2). The same vector goes to setPosition,
                // through screenToEquipmentCoords, and to setLocalPosition.
                icon.setPosition(screenToEquipmentCoords(new Vector3(SLOTS_X[i] * CController.m_uiScaling, SLOTS_Y[i] * CController.m_uiScaling, -2f)));
                icon.setLocalPosition(new Vector3(SLOTS_X[i] * CController.m_uiScaling, SLOTS_Y[i] * CController.m_uiScaling, -2f));

            }
            else
            {
                // An empty slot uses the placeholder sprite from getEmptyEquipmentIconName,
                // ICON_TYPE.NONE and -1 in both numeric arguments that a filled slot sets to its
                // slot index.
                icon = new CIcon(this, string.Empty, m_pnlLeft, getEmptyEquipmentIconName(i), i, -1, -1, ICON_TYPE.NONE, BOX_SIZE, m_game.m_NumberFont, false);
                icon.setPosition(screenToEquipmentCoords(new Vector3(SLOTS_X[i] * CController.m_uiScaling, SLOTS_Y[i] * CController.m_uiScaling, -2f)));
                icon.setLocalPosition(new Vector3(SLOTS_X[i] * CController.m_uiScaling, SLOTS_Y[i] * CController.m_uiScaling, -2f));
            }
            m_EquipmentIcons.Add(icon);
        }
    }

    /// <summary>
    /// Returns a new vector with the same x, y and z as the input.
    /// </summary>
    internal Vector3 screenToEquipmentCoords(Vector3 inCoords)
    {
        float currentX = inCoords.x;
        float currentY = inCoords.y;
        float currentZ = inCoords.z;

        Vector3 result = new Vector3(currentX, currentY, currentZ);

        return result;
    }

    /// <summary>
    /// Finds the icon whose image object is the given GameObject, or null when none of the current
    /// page's icons matches.
    /// </summary>
    internal CIcon getIcon(GameObject gameObject)
    {
        for (int i = 0; i < m_EquipmentIcons.Count; i++)
        {
            if (m_EquipmentIcons[i].m_ImageObject == gameObject)
            {
                return m_EquipmentIcons[i];
            }
        }
        return null;
    }

    /// <summary>
    /// First slot index of a page, inclusive; NONE and any other value give 0.
    /// </summary>
    private int GetStartOfSection(EQUIPMENT_PAGE currentPage)
    {

        switch (currentPage)
        {

            case EQUIPMENT_PAGE.EQUIPMENT:
                {
                    return 0;
                }
            case EQUIPMENT_PAGE.JEWELLERY:
                {
                    return 7;
                }

            case EQUIPMENT_PAGE.FASHION:
                {
                    return 15;
                }

        }
        return 0;
    }

    /// <summary>
    /// End slot index, exclusive, so a page covers end minus start slots (7, 8 and 5); NONE gives
    /// 0, which with a start of 0 makes the range empty.
    /// </summary>
    private int GetEndOfSection(EQUIPMENT_PAGE currentPage)
    {

        switch (currentPage)
        {

            case EQUIPMENT_PAGE.EQUIPMENT:
                {
                    return 7;
                }
            case EQUIPMENT_PAGE.JEWELLERY:
                {
                    return 15;
                }

            case EQUIPMENT_PAGE.FASHION:
                {
                    return 20;
                }

        }
        return 0;
    }

    /// <summary>
    /// Converts a local position in the left panel to screen pixels, x from the left edge and y
    /// measured downward from the top: x adds the panel offset and half the screen width, y
    /// subtracts both from half the screen height. Local (100, 50) with m_uiScaling 1, the panel at
    /// (-200, 0) and an 800 x 480 screen gives (300, 190). Screen.width / 2 is integer division, so
    /// an odd width loses half a pixel.
    /// </summary>
    internal Vector3 getScreenCoordsFromEquipmentCoords(Vector3 localPosition)
    {
        Vector3 screenLocation = new Vector3();

        screenLocation.x = (localPosition.x * CController.m_uiScaling) + m_pnlLeft.transform.localPosition.x + (Screen.width / 2);
        screenLocation.y = (Screen.height / 2) - m_pnlLeft.transform.localPosition.y - (localPosition.y * CController.m_uiScaling);
        screenLocation.z = localPosition.z;

        return screenLocation;
    }

    /// <summary>
    /// Placeholder sprite for an empty slot, chosen by the inventory's slot enum; a slot with no
    /// case gets an empty name.
    /// </summary>
    internal string getEmptyEquipmentIconName(int slot)
    {
        switch (slot)
        {
            case (int)CInventory.EQUIP_SLOT.SLOT_HEAD:
                {
                    return "inv_leftoverlay_01";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_TORSO:
                {
                    return "inv_leftoverlay_02";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_LEGS:
                {
                    return "inv_rightoverlay_04";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_HANDS:
                {
                    return "inv_rightoverlay_02";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_OFFHAND:
                {
                    return "inv_leftoverlay_03";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_FEET:
                {
                    return "inv_leftoverlay_04";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_MISC:
                {
                    return "inv_rightoverlay_01";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_WEAPON:
                {
                    return "inv_rightoverlay_03";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_FASH_HEAD:
                {
                    return "inv_fash_head";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_FASH_TORSO:
                {
                    return "inv_fash_body";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_FASH_HANDS:
                {
                    return "inv_fash_hands";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_FASH_LEGS:
                {
                    return "inv_fash_legs";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_FASH_FEET:
                {
                    return "inv_fash_feet";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_RING_R1:
                {
                    return "inv_right_ring_1";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_RING_R2:
                {
                    return "inv_right_ring_2";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_RING_L1:
                {
                    return "inv_left_ring_1";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_RING_L2:
                {
                    return "inv_left_ring_2";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_BANGLE_L:
                {
                    return "inv_left_bracelet";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_BANGLE_R:
                {
                    return "inv_right_bracelet";
                }
            case (int)CInventory.EQUIP_SLOT.SLOT_NECK:
                {
                    return "inv_neck_slot";
                }
        }
        return string.Empty;
    }

    /// <summary>
    /// Resets the accumulated drag on each press and release and logs which of the two happened.
    /// </summary>
    private void equipmentPressed(GameObject go, bool state)
    {
        m_dragAmount = new Vector2(0, 0);

        if (state == false)
        {
            CUtilities.logDebug("equipmentPressed state == false");
        }
        else
        {
            CUtilities.logDebug("equipmentPressed state == true");
        }
    }

    /// <summary>
    /// Turns the model about its local Y axis by a fraction of a half turn: dragging across the
    /// full overlay width gives -pi radians. A 400-pixel-wide space and drag.x 40 give -0.1 * pi,
    /// about -0.314 radians. Does nothing before the preview model exists.
    /// </summary>
    private void equipmentDragged(GameObject go, Vector2 drag)
    {
        if (m_pcModel == null)
        {
            return;
        }
        float angleChange = -drag.x / m_characterDraggableSpace.x;
        float distanceChange = drag.y / m_characterDraggableSpace.y;
        float angleChangeSigned = (float)(angleChange * Math.PI);

        CUtilities.logDebug("equipmentDragged:" + drag.ToString() + "| angleChange :" + angleChangeSigned.ToString());

        //advance the angle of the skin
        m_pcModel.m_currentModel.m_rootObject.transform.RotateAroundLocal(new Vector3(0, 1, 0), angleChangeSigned);

        // Vertical drags pan only once the zoom-in has finished, meaning the target is the
        // zoomed-in Y and the current Y has reached it exactly, which the clamping in UpdatePage
        // allows. The offset grows by 1.2 times the drag's share of the overlay height, so drag.y
        // 30 over 300 pixels adds 0.12, and is then clamped and applied to the model at once.
        if (m_target_zoom_y == ZOOM_IN_Y && m_current_zoom_y == m_target_zoom_y)
        {
            m_offsetY += distanceChange * 1.2f;
            if (m_offsetY > MAX_OFFSET_Y)
            {
                m_offsetY = MAX_OFFSET_Y;
            }
            else if (m_offsetY < MIN_OFFSET_Y)
            {
                m_offsetY = MIN_OFFSET_Y;
            }

            Vector3 char_pos = m_pcModel.m_currentModel.m_rootObject.transform.localPosition;
            char_pos.z = m_current_zoom_z;
            char_pos.y = m_current_zoom_y + m_offsetY;

            m_pcModel.m_currentModel.m_rootObject.transform.localPosition = char_pos;

            CUtilities.logDebug("equipmentDragged:" + drag.ToString() + "| m_offsetY :" + m_offsetY);
        }
    }

    public void IconClicked(UnityEngine.GameObject gameObject)
    {
        CUtilities.logDebug("Clicked");
    }

    public void IconPressed(UnityEngine.GameObject gameObject)
    {
    }

    /// <summary>
    /// Opens the item popup for the released icon. Icons not found on the current page, or with a
    /// negative m_server_id, are skipped; otherwise m_server_id indexes m_basicPC.m_equipment to
    /// fetch the template, and a temporary CItem wraps it for the popup.
    /// </summary>
    public void IconUp(UnityEngine.GameObject gameObject)
    {
        CIcon icon = getIcon(gameObject);

        if (icon == null || icon.m_server_id < 0)
        {
            return;
        }

        CUtilities.logDebug("icon up");
        CItemTemplate itemTemplate = m_controller.m_masterItemsManager.GetItemTemplateForID(m_basicPC.m_equipment[icon.m_server_id]);
        if (itemTemplate == null)
        {
            return;
        }
        CItem item = new CItem(itemTemplate);

        setupPopup(item, false);
    }

    public void IconDragged(GameObject gameObject)
    {

    }

    public void IconDragged(GameObject gameObject, Vector2 dragAmount)
    {

    }

    /// <summary>
    /// Created on first access from the icon background texture in Resources with an unlit
    /// transparent shader, then cached and returned on later calls.
    /// </summary>
    public Material BackgroundMaterial
    {
        get
        {
            Texture2D tex = null;

            if (m_iconBackground == null)
            {
                CUtilities.logDebug("Invent Loading inv_rightboxiconbg");
                tex = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");
                m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));
                m_iconBackground.SetTexture("_MainTex", tex);
            }

            return m_iconBackground;
        }
    }

    /// <summary>
    /// Returns no atlas for any sprite name.
    /// </summary>
    public Texture2DAtlasManager GetAtlasForSprite(string texName)
    {
        return null;
    }

    void iItemPopupHandler.equipSelectedItem(int serverID)
    {

    }

    void iItemPopupHandler.unEquipSelectedItem(int serverID)
    {

    }

    void iItemPopupHandler.sellSelectedItem(int serverID)
    {

    }

    void iItemPopupHandler.buySelectedItem(int serverID)
    {

    }

    void iItemPopupHandler.useSelectedItem(int serverID)
    {

    }

    void iItemPopupHandler.dropSelectedItem(int serverID)
    {

    }

    /// <summary>
    /// Destroys the open popup if there is one and drops the reference.
    /// </summary>
    void iItemPopupHandler.closePopup()
    {
        if (m_itemPopup != null)
        {
            m_itemPopup.Destroy();
            m_itemPopup = null;
        }
    }

    /// <summary>
    /// Only one popup exists at a time, so any previous one is destroyed first. The new popup is
    /// anchored to ForegroundAnchor at (0, 0) with the unscaled box size, shows Use only for a
    /// usable item, and hides drop, buy, price, sell, equip and unequip.
    /// </summary>
    private void setupPopup(CItem item, bool showEquip)
    {
        if (m_itemPopup != null)
        {
            m_itemPopup.Destroy();
            m_itemPopup = null;
        }

        m_itemPopup = new CItemPopup(this.m_game, this, GameObject.Find("ForegroundAnchor"), item.m_itemTemplate, 0f, 0f, item.m_ServerInventoryID, BOX_SIZE / CController.m_uiScaling);

        m_itemPopup.showUse(item.m_itemTemplate.isUsable());
        m_itemPopup.showDrop(false);
        m_itemPopup.showBuy(false);
        m_itemPopup.showPrice(false);
        m_itemPopup.showSell(false);

        if (showEquip)
        {
            m_itemPopup.showEquip(false);
            m_itemPopup.showUnequip(false);
        }
        else
        {
            m_itemPopup.showEquip(false);
            m_itemPopup.showUnequip(false);
        }
    }

    /// <summary>
    /// Destroys the popup and clears the reference so the next setupPopup starts fresh.
    /// </summary>
    public void closePopup()
    {
        m_itemPopup.Destroy();
        m_itemPopup = null;
    }

    public void backToPremiumPopup(int serverID)
    {
    }
}
