/*
 * Drives the in-game heads-up display. It finds the scene's HUD objects by name once, then
 * refreshes them every frame: the compass and joystick knob, the health, energy and experience
 * bars, the target panel, the skill and item slot icons, status-effect flashing, the party and NPC
 * compass markers and the respawn popup. Button presses arrive through ButtonPressed, which either
 * opens one of four overlay panels through ChangeScreen or hands off to other game screens through
 * m_game.setNextScreen. Several methods add, move and destroy entries in the shared lists
 * m_compassIconsHUD and m_SlotIcons, and slot icons exist only after buildCurrentHudPage has run.
 * Popup notifications are queued and shown one at a time by UpdateHudNotifications.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class CUI_Hud : IButtonHandler, IIconProcessor
{
    /// <summary>
    /// Length of one pulse of the level-up notice in fadeNotifyLevel, in the units GetGameTick
    /// returns. Over this span the panel alpha rises from 0.2 to 1 and falls back again.
    /// </summary>
    private const float m_animationTotalTime = 2.5f;
    private const double SKILL_RECHARGE = 6.0;
    /// <summary>
    /// Seeds m_totalItemRechargeTime. A consumable can be pressed again only after this many clock
    /// seconds have passed since m_itemRechargeTime.
    /// </summary>
    private const double ITEM_RECHARGE = 10.0;
    /// <summary>
    /// Seconds a popup notification stays up before UpdateHudNotifications hides it or replaces it
    /// with the next queued one. The field is static and writable, so a change applies to every HUD
    /// instance.
    /// </summary>
    internal static int NOTIFICATION_DURATION = 3;
    /// <summary>
    /// Height of the first party member panel as a fraction of Screen.height. Each further member
    /// is placed 0.1 of the height lower.
    /// </summary>
    private static float yInitialPosGroup = 0.3f;

    /// <summary>
    /// Which of the four context buttons (talk, attack, inspect, pickup) the single action slot
    /// shows. NONE keeps the last used button visible but greyed.
    /// </summary>
    internal enum HUD_ACTION_BUTTON_MODE
    {
        HUD_ACTION_BUTTON_MODE_NONE,
        HUD_ACTION_BUTTON_MODE_ATTACK,
        HUD_ACTION_BUTTON_MODE_TALK,
        HUD_ACTION_BUTTON_MODE_INSPECT,
        HUD_ACTION_BUTTON_MODE_USE
    }

    /// <summary>
    /// Mode set by the most recent setActionButtonMode call, NONE included.
    /// </summary>
    internal HUD_ACTION_BUTTON_MODE m_action_button_mode;

    private CGame m_game;

    internal UISprite m_imgCompass = null;
    internal UISprite m_imgJoystick = null;
    internal GameObject m_compassRoot = null;
    internal UISprite m_imageCompass = null;
    internal GameObject m_imageCompassGameObject = null;

    internal UnityEngine.Camera m_HudCamera = null;

    /// <summary>
    /// Clock time at which the current popup was shown. UpdateHudNotifications compares it with
    /// NOTIFICATION_DURATION.
    /// </summary>
    private double m_notificationStartTime;

    internal StatusEffectGrid m_playerStatusEffects = null;
    internal StatusEffectGrid m_targetStatusEffects = null;

    internal GameObject m_Hud;
    private UIAtlas m_hudAtlas;

    /// <summary>
    /// Becomes false after showHud(false). While false, EnableHudIfActive leaves the HUD panels
    /// alone, so a hidden HUD is not switched back on by it.
    /// </summary>
    private bool m_drawing = true;

    /// <summary>
    /// Accumulated ticks of the level-up pulse. It resets to zero each time a full
    /// m_animationTotalTime cycle completes.
    /// </summary>
    private double m_FadeAnimDuration;

    private GameObject m_leftMenuObject;

    private GameObject m_btnChat;
    private GameObject m_btnOptions;
    private GameObject m_btnSocial;
    private GameObject m_btnEmotes;

    /// <summary>
    /// Full-screen collider behind the HUD. Taps on it are routed to m_game.GameScreenPressed.
    /// </summary>
    private GameObject m_clickableLayer;

    private GameObject m_btnTalk;
    private GameObject m_btnAttack;
    private GameObject m_btnInspect;
    private GameObject m_btnPickup;

    /// <summary>
    /// The action button that is live right now. ButtonPressed compares the pressed object with it
    /// before calling ActionPressed.
    /// </summary>
    private GameObject m_buttonAction;
    /// <summary>
    /// Last mode other than NONE. setLastActionButton shows its button greyed when the mode drops
    /// to NONE, and ActionButtonEnabled re-applies it.
    /// </summary>
    private HUD_ACTION_BUTTON_MODE m_buttonLastAction;

    private UISprite m_imgBtnBackground;
    private GameObject m_optionsBackground;

    private UIPanel m_pnlDuel;
    internal GameObject m_lblTimer;
    internal GameObject m_lblCountdownToStart;

    internal Vector3 m_joypadOffset = Vector3.zero;

    private UIPanel m_pnlOptions;

    private GameObject m_btnAbilities;
    private GameObject m_btnGameOptions;
    private GameObject m_btnHelp;
    private GameObject m_btnInventory;
    private GameObject m_btnItemShop;
    private GameObject m_btnMap;
    private GameObject m_btnQuests;
    private GameObject m_btnSkills;
    private GameObject m_btnStats;
    private GameObject m_btnSupport;
    private GameObject m_btnOffers;

    private UIPanel m_pnlSocial;

    private GameObject m_btnAchievements;
    private GameObject m_btnArea;
    private GameObject m_btnClan;
    private GameObject m_btnFriends;
    private GameObject m_btnGroup;
    private GameObject m_btnLeaderboard;
    private GameObject m_btnScores;
    private GameObject m_btnSocialNetworking;

    private TutorialImageHolder m_tutorialImages;


    private UIPanel m_pnlChat;

    private GameObject m_btnChatClan;
    private GameObject m_btnChatGroup;
    private GameObject m_btnChatReply;
    private GameObject m_btnChatSay;
    private GameObject m_btnChatShout;

    private UIPanel m_pnlGroup;

    /// <summary>
    /// Party data from m_game.GetPartyMembers, refreshed by UpdatePartyMemberHUDGroupIcons.
    /// m_groupMembers holds the panels built from this list.
    /// </summary>
    private System.Collections.Generic.List<CSocialPlayerCharacter> m_partyMembers;
    public GameObject m_GameObject;
    private GameObject m_tmpGroupMember;

    /// <summary>
    /// Party member panels that were actually created. Only entries that passed the checks in
    /// SetupPartyIconGameObject are added here.
    /// </summary>
    internal System.Collections.Generic.List<CUI_PartyMember> m_groupMembers;

    private bool bIsSet = false;
    private int counter = 0;

    private GameObject m_pnlHud;

    private GameObject m_pnlHudOverlay;

    private GameObject m_btnSkillsLeftArrow;
    private GameObject m_btnSkillsRightArrow;

    internal GameObject m_objNotifyLevel;
    internal GameObject m_pnlNotifications;
    internal GameObject m_pnlLevel;
    private GameObject m_objNotifyPopup;
    internal GameObject m_objNotifySocial;

    private UIPanel m_pnlEmotes;

    private GameObject m_btnBlowKiss;
    private GameObject m_btnBow;
    private GameObject m_btnCheer;
    private GameObject m_btnJump;
    private GameObject m_btnNo;
    private GameObject m_btnRollDice;
    private GameObject m_btnSad;
    private GameObject m_btnSalute;
    private GameObject m_btnTapDance;
    private GameObject m_btnWave;

    private GameObject m_npcStatusRoot;
    private GameObject m_playerStatusRoot;

    private UISlider m_pbNPCHealth;
    private UISlider m_pbEnergy;
    private UISlider m_pbHealth;
    private UISlider m_pbExperience;
    private UILabel m_lblNPCHealth;

    private UISprite m_imgNPCStars;
    private UISprite m_imgNPCLock;

    /// <summary>
    /// Per-direction joystick locks. They are only stored here and are read through the matching
    /// properties.
    /// </summary>
    private bool m_JoystickPosXEnabled = true;
    private bool m_JoystickPosYEnabled = true;
    private bool m_JoystickNegXEnabled = true;
    private bool m_JoystickNegYEnabled = true;
    private bool m_JoystickEnabled = true;

    /// <summary>
    /// When false, setActionButtonMode disables whichever action button it has just shown.
    /// </summary>
    internal bool m_actionButtonEnabled = true;

    /// <summary>
    /// When false, updateSkillIcon draws every slot skill icon as disabled.
    /// </summary>
    private bool m_skillsEnabled = true;

    /// <summary>
    /// Non-null only while the player is dead. Update creates the popup on death and destroys it
    /// once the player is no longer dead.
    /// </summary>
    private RespawnPopup m_respawnPopup = null;

    private GameObject m_compassIcons;
    /// <summary>
    /// Compass markers for NPCs and party members. Each marker links to either a CBasicNPC or a
    /// CBasicPC, and the lookups use that link to tell the two kinds apart.
    /// </summary>
    private List<CHUDIcon> m_compassIconsHUD;

    /// <summary>
    /// Animated marker for the help arrow. It is kept outside m_compassIconsHUD, so removing or
    /// clearing the other markers never touches it.
    /// </summary>
    private CHUDIcon m_helpIcon;

    private CPlayableCharacter m_thePlayer;
    private List<CBasicNPC> m_allNPCs;

    /// <summary>
    /// Size bounds for compass markers in scaled pixels, plus the cap on the scaled squared
    /// distance that interpolates between them.
    /// </summary>
    private int minIconSize;
    private int maxIconSize;
    private int maxDistance;

    private GameObject m_resPopupTemplate;

    /// <summary>
    /// Notifications waiting to be shown, oldest first.
    /// </summary>
    private List<NotificationStub> m_pendingNotifications = new List<NotificationStub>();
    private List<CStringsForID> m_strings = new List<CStringsForID>();

    /// <summary>
    /// Draw depth for the next compass marker. It goes up by one after each marker is created, so
    /// newer markers draw above older ones.
    /// </summary>
    private int m_iconDepth = 3;

    /// <summary>
    /// Icons of the slot page currently on screen, rebuilt by buildCurrentHudPage.
    /// </summary>
    private List<CIcon> m_SlotIcons = new List<CIcon>();

    private GameObject m_pnlConversationTarget;
    public UIFont m_numberFont;

    /// <summary>
    /// Side length of one slot icon box. The constructor rescales it and BOX_SEPARATION by
    /// CController.m_uiScaling.
    /// </summary>
    private float BOX_SIZE;
    private float BOX_SEPARATION = 3;

    private CSlotSet m_currentSlotSet = null;

    /// <summary>
    /// The overlay last opened through ChangeScreen, and the one before it.
    /// </summary>
    private HUD_ACTIVE_SCREEN m_previousScreen = HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE;
    private HUD_ACTIVE_SCREEN m_activeScreen = HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE;

    private bool m_fadingForward = true;
    /// <summary>
    /// m_itemRechargeTime marks when the item cooldown began and gates IconClicked.
    /// m_lastRechargeTime is set by itemUsed and drives the grey wipe.
    /// </summary>
    private double m_itemRechargeTime = 0;
    private double m_totalItemRechargeTime = ITEM_RECHARGE;
    private double m_lastRechargeTime = 0;

    /// <summary>
    /// Atlas of slot icon textures. FillAtlasManager replaces it each time the slot page is
    /// rebuilt.
    /// </summary>
    private Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();

    public CSwitchHud m_SwitchHud;

    public bool bLevelUpClicked;

    /// <summary>
    /// Keys into m_strings, which the constructor loads from the hud_strings table.
    /// </summary>
    internal enum STRING_ID
    {
        SID_STATUS_REMAINING_SECONDS = 1
      , SID_STATUS_REMAINING_MIN = 2
      , SID_IMG_MAIL_NOTIFICATION = 50
    }

    /// <summary>
    /// Overlay panel opened from the HUD. NONE means all four overlays are closed and the party
    /// panel is shown.
    /// </summary>
    internal enum HUD_ACTIVE_SCREEN
    {
        HUD_ACTIVE_SCREEN_NONE,
        HUD_ACTIVE_SCREEN_EMOTES,
        HUD_ACTIVE_SCREEN_OPTIONS,
        HUD_ACTIVE_SCREEN_CHATGRID,
        HUD_ACTIVE_SCREEN_SOCIAL
    }
    /// <summary>
    /// Popup notification kinds. SetUpNotificationNotification maps each kind to a sprite name, and
    /// ButtonPressed maps that sprite name back to a screen. NONE produces an empty sprite name.
    /// </summary>
    public enum NOTIFICATION_TYPE
    {
        NONE = -1,

        //pop up notifications
        LEVELUP = 0,
        ABILITY,
        ACHIEVEMENT,
        INVENTORY,
        MAP,
        PVPRANK,
        PVPRATING,
        QUEST,
    }

    /// <summary>
    /// Must run while the scene's HUD objects exist. It caches every control by name, builds the
    /// status grids, party panels and help marker, and leaves every overlay closed. If a looked-up
    /// name is missing, the field stays null and the next GetComponent or SetActive call on it
    /// throws.
    /// </summary>
    internal CUI_Hud(CGame game)
    {
        m_Hud = GameObject.Find("Hud");

        // GameObject.Find returns only active objects, so the whole Hud tree is activated before
        // any of the lookups below.
        CUtilities.SetActiveRecursively(m_Hud, true);

        CStringsForID.ReadStringIDsIntoVector(m_strings, "hud_strings");

        m_SwitchHud = new CSwitchHud(game);

        // Example: with m_uiScaling 1.5, slot boxes are 66 pixels wide with a 9 pixel gap.
        BOX_SIZE = 44 * CController.m_uiScaling;
        BOX_SEPARATION = 6 * CController.m_uiScaling;

        m_game = game;

        m_HudCamera = m_Hud.transform.Find("Hud Camera").GetComponent<UnityEngine.Camera>();

        UICamera hudUICamera = m_HudCamera.GetComponent<UICamera>();

        hudUICamera.mouseClickThreshold = 2;

        m_optionsBackground = GameObject.Find("optionsBackground");
        m_pnlHudOverlay = GameObject.Find("pnlHudOverlay");

        m_pnlHud = GameObject.Find("pnlHud");
        m_leftMenuObject = GameObject.Find("pnlLeftMenu");

        m_btnTalk = GameObject.Find("btnTalk");
        m_btnAttack = GameObject.Find("btnAttack");
        m_btnInspect = GameObject.Find("btnInspect");
        m_btnPickup = GameObject.Find("btnPickup");

        m_imgBtnBackground = GameObject.Find("imgBtnBackground").GetComponent<UISprite>();

        m_btnOptions = GameObject.Find("btnOptions");
        m_btnSocial = GameObject.Find("btnSocial");
        m_btnChat = GameObject.Find("btnChat");
        m_btnEmotes = GameObject.Find("btnEmotes");

        m_pnlDuel = GameObject.Find("pnlDuel").GetComponent<UIPanel>();
        m_lblTimer = GameObject.Find("lblTimer");
        m_lblTimer.SetActive(false); // this is only used for pvp
        m_lblCountdownToStart = GameObject.Find("lblCountdownToStart");
        m_lblCountdownToStart.SetActive(false); // this is only used for pvp

        m_pnlOptions = GameObject.Find("pnlOptions").GetComponent<UIPanel>();

        m_btnAbilities = GameObject.Find("btnAbilities");
        m_btnGameOptions = GameObject.Find("btnGameOptions");
        m_btnHelp = GameObject.Find("btnHelp");
        m_btnInventory = GameObject.Find("btnInventory");
        m_btnItemShop = GameObject.Find("btnItemShop");
        m_btnMap = GameObject.Find("btnMap");
        m_btnQuests = GameObject.Find("btnQuests");
        m_btnSkills = GameObject.Find("btnSkills");
        m_btnStats = GameObject.Find("btnStats");
        m_btnSupport = GameObject.Find("btnSupport");
        m_btnOffers = GameObject.Find("btnOffers");


        m_pnlSocial = GameObject.Find("pnlSocial").GetComponent<UIPanel>();

        m_btnAchievements = GameObject.Find("btnAchievements");
        m_btnArea = GameObject.Find("btnArea");
        m_btnClan = GameObject.Find("btnClan");
        m_btnFriends = GameObject.Find("btnFriends");
        m_btnGroup = GameObject.Find("btnGroup");
        m_btnLeaderboard = GameObject.Find("btnLeaderboard");
        m_btnScores = GameObject.Find("btnScores");
        m_btnSocialNetworking = GameObject.Find("btnSocialNetworking");

        m_pnlChat = GameObject.Find("pnlChat").GetComponent<UIPanel>();

        m_btnChatClan = GameObject.Find("btnChatClan");
        m_btnChatGroup = GameObject.Find("btnChatGroup");
        m_btnChatReply = GameObject.Find("btnChatReply");
        m_btnChatSay = GameObject.Find("btnChatSay");
        m_btnChatShout = GameObject.Find("btnChatShout");

        m_clickableLayer = GameObject.Find("clickableLayer");
        // The collider is stretched to the full screen size, so a tap anywhere not covered by a
        // HUD control reaches GameScreenPressed.
        BoxCollider box = m_clickableLayer.GetComponent<BoxCollider>();
        UIEventListener.Get(m_clickableLayer).onPress += m_game.GameScreenPressed;
        if (box != null)
        {
            box.size = new Vector3(Screen.width, Screen.height, 0);
        }

        m_pnlEmotes = GameObject.Find("pnlEmotes").GetComponent<UIPanel>();

        m_btnBlowKiss = GameObject.Find("btnBlowKiss");
        m_btnBow = GameObject.Find("btnBow");
        m_btnCheer = GameObject.Find("btnCheer");
        m_btnJump = GameObject.Find("btnJump");
        m_btnNo = GameObject.Find("btnNo");
        m_btnRollDice = GameObject.Find("btnRollDice");
        m_btnSad = GameObject.Find("btnSad");
        m_btnSalute = GameObject.Find("btnSalute");
        m_btnTapDance = GameObject.Find("btnTapDance");
        m_btnWave = GameObject.Find("btnWave");

        m_pnlConversationTarget = GameObject.Find("pnlConversationTarget");

        m_objNotifyLevel = GameObject.Find("objNotifyLevel");
        m_objNotifyPopup = GameObject.Find("objNotifyPopup");
        m_objNotifySocial = GameObject.Find("objNotifySocial");
        m_pnlNotifications = GameObject.Find("pnlNotifications");
        m_pnlLevel = GameObject.Find("pnlLevel");

        // The notification objects start hidden. levelUpNotification and
        // SetUpNotificationNotification show them when needed.
        m_objNotifyLevel.SetActive(false);
        m_objNotifyPopup.SetActive(false);
        m_objNotifySocial.SetActive(false);



        m_pnlGroup = GameObject.Find("pnlGroup").GetComponent<UIPanel>();
        // Prefab that SetupPartyIconGameObject clones once per party member.
        m_tmpGroupMember = (GameObject)Resources.Load("prefabs/tmpPartyMember");
        m_groupMembers = new List<CUI_PartyMember>();
        m_GameObject = null;

        m_imageCompassGameObject = GameObject.Find("imgCompass");
        m_imgCompass = m_imageCompassGameObject.GetComponent<UISprite>();
        GameObject joystick = GameObject.Find("imgJoystick");
        m_imgJoystick = joystick.GetComponent<UISprite>();
        m_compassRoot = GameObject.Find("compassHub");

        m_btnSkillsLeftArrow = GameObject.Find("btnSkillsLeftArrow");
        m_btnSkillsRightArrow = GameObject.Find("btnSkillsRightArrow");

        m_compassIcons = GameObject.Find("compassIcons");
        m_npcStatusRoot = GameObject.Find("npcStatusRoot");
        m_playerStatusRoot = GameObject.Find("playerStatusRoot");

        m_pbNPCHealth = GameObject.Find("pbNPCHealth").GetComponent<UISlider>();
        m_pbEnergy = GameObject.Find("pbEnergy").GetComponent<UISlider>();
        m_pbHealth = GameObject.Find("pbHealth").GetComponent<UISlider>();
        m_pbExperience = GameObject.Find("pbExperience").GetComponent<UISlider>();

        m_lblNPCHealth = GameObject.Find("lblNPCHealth").GetComponent<UILabel>();
        m_imgNPCStars = GameObject.Find("imgNPCStars").GetComponent<UISprite>();
        m_imgNPCLock = GameObject.Find("imgNPCLock").GetComponent<UISprite>();

        // Must run only once, because it multiplies scales that are already set.
        resize();

        setUpButtons();

        // Closes every overlay and unticks their toggles, so the HUD starts with only the party
        // panel open.
        ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);

        m_resPopupTemplate = (GameObject)Resources.Load("prefabs/objResPopup");

        // The player grid and the target grid share pnlHud as their parent. The first argument is
        // passed through to StatusEffectGrid.
        m_playerStatusEffects = new StatusEffectGrid(false, m_pnlHud, m_game.m_controller);
        m_playerStatusEffects.SetUpForPlayerEffects();

        m_targetStatusEffects = new StatusEffectGrid(true, m_pnlHud, m_game.m_controller);
        m_targetStatusEffects.SetUpForTargetEffects();

        // m_buttonLastAction is still NONE here, so nothing is greyed and m_buttonAction is
        // pointed at the talk button.
        setActionButtonMode(HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_NONE);

        CUtilities.SetUpButtonManager(this);

        // The compass list must exist before CreatePartyMemberHUDGroupIcons runs, because that
        // call removes and adds entries in it.
        m_compassIconsHUD = new List<CHUDIcon>();

        m_thePlayer = m_game.GetPlayer();
        m_partyMembers = m_game.GetPartyMembers();
        CreatePartyMemberHUDGroupIcons();

        // At scaling 1, compass markers range from 10 to 25 pixels.
        minIconSize = (int)(10 * CController.m_uiScaling);
        maxIconSize = (int)(25 * CController.m_uiScaling);
        maxDistance = 8000;

        UISprite compassSprite = m_imgCompass.GetComponent<UISprite>();
        m_hudAtlas = compassSprite.atlas;

        m_tutorialImages = new TutorialImageHolder(m_Hud);

        // The help marker reuses the compass atlas taken from imgCompass and starts hidden.
        // UpdateCompassIcons shows it while the player's help arrow is on. The animation cycles
        // through sprites with this name prefix at two frames per second.
        m_helpIcon = new CHUDIcon("charstat_help0", m_compassIcons, null, null, SII_TYPE.SII_NONE, 1, m_hudAtlas, m_iconDepth);
        m_helpIcon.SetActive(false);
        UISpriteAnimation helpAnim = m_helpIcon.BackgroundObject.AddComponent<UISpriteAnimation>();
        helpAnim.namePrefix = "charstat_help";
        helpAnim.framesPerSecond = 2;
    }

    /// <summary>
    /// Only writes a log line. No Unity objects are released here.
    /// </summary>
    ~CUI_Hud()
    {
        CUtilities.logDebug("Hud destructor");
    }

    internal TutorialImageHolder TutorialImages
    {
        get { return m_tutorialImages; }
    }

    internal GameObject BtnChat
    {
        get { return m_btnChat; }
    }

    internal GameObject BtnOptions
    {
        get { return m_btnOptions; }
    }

    internal GameObject BtnSocial
    {
        get { return m_btnSocial; }
    }

    internal GameObject BtnEmotes
    {
        get { return m_btnEmotes; }
    }
    
    internal GameObject HudPanel
    {
        get { return m_pnlHud; }
    }

    internal bool JoystickPosXEnabled
    {
        get { return m_JoystickPosXEnabled; }
    }

    internal bool JoystickPosYEnabled
    {
        get { return m_JoystickPosYEnabled; }
    }

    internal bool JoystickEnabled
    {
        get { return m_JoystickEnabled; }
    }

    internal bool JoystickNegXEnabled
    {
        get { return m_JoystickNegXEnabled; }
    }

    internal bool JoystickNegYEnabled
    {
        get { return m_JoystickNegYEnabled; }
    }
    
    internal HUD_ACTIVE_SCREEN getActiveHudScreen()
    {
        return this.m_activeScreen;
    }

    internal CInGameTextBox GetTextBox()
    {
        return m_SwitchHud.m_playerToPlayerConversation;
    }

    /// <summary>
    /// Looks up the Hud object by name on every read instead of returning m_Hud.
    /// </summary>
    public GameObject ButtonContainingObject
    {
        get
        {
            return GameObject.Find("Hud");
        }
    }
    
    internal RespawnPopup CurrentRespawnPopup
    {
        get { return m_respawnPopup; }
    }

    internal List<CStringsForID> Strings
    {
        get { return m_strings; }
    }

    internal UIAtlas HudAtlas
    {
        get { return m_hudAtlas; }
    }

    /// <summary>
    /// Scales the two timer labels and the action-button background by multiplying their current
    /// localScale by m_uiScaling. A second call would scale them again; for example, scale 1 with
    /// scaling 2 becomes 2 and then 4. All other controls go through CController.resizeObject.
    /// </summary>
    private void resize()
    {
        CController.resizeObject(m_leftMenuObject);

        Vector3 timerScale = m_lblTimer.transform.localScale;

        m_lblTimer.transform.localScale = new Vector3(timerScale.x * CController.m_uiScaling,
                                                      timerScale.y * CController.m_uiScaling,
                                                      timerScale.z * CController.m_uiScaling);

        Vector3 lblCountdownToStartScale = m_lblCountdownToStart.transform.localScale;

        m_lblCountdownToStart.transform.localScale = new Vector3(lblCountdownToStartScale.x * CController.m_uiScaling,
                                                                 lblCountdownToStartScale.y * CController.m_uiScaling,
                                                                 lblCountdownToStartScale.z * CController.m_uiScaling);

        Vector3 localScale = m_imgBtnBackground.transform.localScale;

        m_imgBtnBackground.transform.localScale = new Vector3(localScale.x * CController.m_uiScaling,
                                                              localScale.y * CController.m_uiScaling,
                                                              localScale.z * CController.m_uiScaling);

        CController.resizeObject(m_btnPickup);
        CController.resizeObject(m_btnTalk);
        CController.resizeObject(m_btnAttack);
        CController.resizeObject(m_btnInspect);

        CController.resizeObject(m_pnlOptions.gameObject);
        CController.resizeObject(m_pnlSocial.gameObject);
        CController.resizeObject(m_pnlChat.gameObject);
        CController.resizeObject(m_pnlEmotes.gameObject);

        CController.resizeObject(m_btnSkillsLeftArrow);
        CController.resizeObject(m_btnSkillsRightArrow);

        CController.resizeObject(m_compassRoot);

        CController.resizeObject(m_playerStatusRoot);
        CController.resizeObject(m_npcStatusRoot);

        CController.resizeObject(m_pnlConversationTarget);

        CController.resizeObject(m_pnlDuel.gameObject);

        CController.resizeObject(m_objNotifyLevel);
        CController.resizeObject(m_objNotifyPopup);
    }

    /// <summary>
    /// Refreshes which menu and chat buttons are usable. ButtonPressed calls it before opening any
    /// overlay. The behaviour state is read only when m_thePlayer was already set on entry. On a
    /// call that fetches the player here, the state stays NONE and the menu buttons are enabled.
    /// </summary>
    internal void setUpButtons()
    {
        CCharacter.CHARACTER_BEHAVIOUR_STATE behaviourState = CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_NONE;

        if (m_thePlayer == null)
        {
            m_thePlayer = m_game.GetPlayer();
        }
        else if (m_thePlayer != null)
        {
            behaviourState = m_thePlayer.GetBehaviourState();
        }

        // A dead player cannot open the inventory, abilities, quests, help, skills or map.
        if (behaviourState == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
        {
            // turn stuff off
            enableButton(m_btnInventory, false);
            enableButton(m_btnAbilities, false);
            enableButton(m_btnQuests, false);
            enableButton(m_btnHelp, false);
            enableButton(m_btnSkills, false);
            enableButton(m_btnMap, false);
        }
        else
        {
            // turn stuff on
            enableButton(m_btnInventory, true);
            enableButton(m_btnAbilities, true);
            enableButton(m_btnQuests, true);
            enableButton(m_btnHelp, true);
            enableButton(m_btnSkills, true);
            enableButton(m_btnMap, true);
        }
        
        // While there is no player, all three chat buttons stay enabled. Clan chat needs a clan ID
        // other than -1, group chat needs at least one party member, and reply needs a previous
        // whisper sender.
        if ((m_thePlayer != null)  && ( m_game.GetClan().GetClanID() == -1))
        {
            enableButton(m_btnChatClan, false);
        }
        else
        {
            enableButton(m_btnChatClan, true);
        }

        if ((m_thePlayer != null) && (m_game.GetPartyMembers().Count == 0))
        {
            enableButton(m_btnChatGroup, false);
        }
        else
        {
            enableButton(m_btnChatGroup, true);
        }

        if ((m_thePlayer != null) && ((m_game.m_hud.m_SwitchHud.m_playerToPlayerConversation.GetLastWhisper()) == string.Empty))
        {
            enableButton(m_btnChatReply, false);
        }
        else
        {
            enableButton(m_btnChatReply, true);
        }
        // These four buttons stay clickable but are drawn grey. Pressing them only shows a
        // coming-soon alert in ButtonPressed.
        m_btnAchievements.GetComponent<UIButton>().defaultColor = Color.grey;
        m_btnAchievements.GetComponent<UIButton>().UpdateColor(true, true);
        m_btnScores.GetComponent<UIButton>().defaultColor = Color.grey;
        m_btnScores.GetComponent<UIButton>().UpdateColor(true, true);
        m_btnLeaderboard.GetComponent<UIButton>().defaultColor = Color.grey;
        m_btnLeaderboard.GetComponent<UIButton>().UpdateColor(true, true);
        m_btnSocialNetworking.GetComponent<UIButton>().defaultColor = Color.grey;
        m_btnSocialNetworking.GetComponent<UIButton>().UpdateColor(true, true);

    }

    /// <summary>
    /// Sets the NGUI enabled flag and repaints the button colour straight away, so the greyed look
    /// appears without waiting for a hover change.
    /// </summary>
    internal void enableButton(GameObject button, bool enable)
    {
        button.GetComponent<UIButton>().isEnabled = enable;
        button.GetComponent<UIButton>().UpdateColor(enable, true);
    }

    /// <summary>
    /// Per-frame refresh. It returns early while the game has no player, so none of the HUD state
    /// below changes before a player exists. After the compass, joystick and conversation updates,
    /// it refreshes the slot icons, the bars, status-effect flashing, the target panel, the compass
    /// and party markers, the respawn popup and the tutorial images, in that order.
    /// </summary>
    public void Update()
    {
        if (m_SwitchHud.m_dChatTimer >= m_game.m_controller.SystemcurrentTimeSeconds())
        {

            CUtilities.logDebug("Chat timer:" + m_SwitchHud.m_dChatTimer.ToString());
            CUtilities.logDebug("System time:" + m_game.m_controller.SystemcurrentTimeSeconds().ToString());

            m_SwitchHud.m_dChatTimer = -1;
        }

        if (m_thePlayer == null)
        {
            m_thePlayer = m_game.GetPlayer();
            if (m_thePlayer == null)
            {
                return;
            }
        }
        // Rotates the compass image by the camera yaw m_yangle around the screen-facing axis. This
        // matches the yaw that GetCompassPositionForPosition subtracts when it places markers.
        Quaternion q = Quaternion.AngleAxis(m_game.m_yangle, Vector3.forward);
        m_imgCompass.transform.rotation = q;
        // Applies m_joypadOffset to the joystick knob each frame. The field is internal so other
        // code can set it.
        m_imgJoystick.transform.localPosition = m_joypadOffset;

        m_SwitchHud.m_playerToPlayerConversation.Update();
        m_SwitchHud.MailNotification();
        if (m_objNotifyLevel.activeSelf)
        {
            fadeNotifyLevel();
        }

        double currentTime = m_game.m_controller.SystemcurrentTimeSeconds();

        updateIcons(currentTime);

        // Experience is divided by 100 to get a 0–1 slider value. Health and energy are ratios to
        // their maxima; for example, 45 of 60 health gives 0.75.
        m_pbExperience.value = m_game.m_thePlayer.CharacterData.CharacterDetails.GetExperience() / 100.0f;
        m_pbEnergy.value = m_game.m_thePlayer.CharacterData.CharacterDetails.GetEnergy() / (float)m_game.m_thePlayer.CharacterData.CharacterDetails.GetMaxEnergy();
        m_pbHealth.value = m_game.m_thePlayer.CharacterData.CharacterDetails.GetHealth() / (float)m_game.m_thePlayer.CharacterData.CharacterDetails.GetMaxHealth();

        // The flashing passes run only while their grid holds at least one icon.
        if (m_playerStatusEffects.getListOfStatusIcons().Count != 0)
        {
            fadeCharactersStatusEffects();
        }

        if (m_targetStatusEffects.getListOfStatusIcons().Count != 0) { 
            fadeTargetsStatusEffects();
        }

        // A pickup shows its item name with an empty bar and no stars or lock. A character target
        // shows its health ratio, its name and level, a star sprite, and for mobs a locked or
        // owned sprite.
        if (m_game.m_selectedEntity != null)
        {
            if (m_game.m_selectedEntity.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_3DS_PICKUP)
            {
                m_pbNPCHealth.value = 0.0f;
                m_lblNPCHealth.text = ((CClickableObject)m_game.m_selectedEntity).m_itemTemplate.getName();

                m_imgNPCStars.enabled = false;
                m_imgNPCLock.enabled = false;
            }
            else
            {
                if (m_game.m_thePlayer.GetCharacterTarget() != null)
                {
                    m_pbNPCHealth.value = m_game.m_thePlayer.GetCharacterTarget().CharacterData.CharacterDetails.GetHealth() / (float)m_game.m_thePlayer.GetCharacterTarget().CharacterData.CharacterDetails.GetMaxHealth();

                    string label = m_game.m_thePlayer.GetCharacterTarget().CharacterData.GetName();

                    // Level 0 is left out of the label; level 12 gives "name (12)".
                    if (m_game.m_thePlayer.GetCharacterTarget().GetLevel() != 0)
                    {
                        label = label + " (" + m_game.m_thePlayer.GetCharacterTarget().GetLevel() + ")";
                    }

                    m_lblNPCHealth.text = label;

                    int powerLevel = m_game.m_thePlayer.GetCharacterTarget().CharacterData.m_powerLevel;

                    if (powerLevel == 0)
                    {
                        m_imgNPCStars.enabled = false;
                    }
                    else
                    {
                        m_imgNPCStars.enabled = true;
                    }

                    // The sprite name is built from the power level, so 3 gives "3_star". It is
                    // set even when level 0 has hidden the sprite.
                    m_imgNPCStars.spriteName = powerLevel + "_star";

                    if (m_game.m_thePlayer.GetCharacterTarget().GetCharacterType() ==
                        CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB)
                    {
                        // Lock status comes from the mob record looked up by the target's server
                        // ID. If no record is found, the lock sprite is hidden.
                        CNonPlayerCharacter npc = (CNonPlayerCharacter)m_game.GetMobForID((int)m_game.m_thePlayer.GetCharacterTarget().CharacterData.m_ServerCharacter_id);

                        if ((npc != null) && (npc.GetLockStatus() == (int)SII_ACCESS.Locked))
                        {
                            m_imgNPCLock.enabled = true;
                            m_imgNPCLock.spriteName = "charstat_locked";
                        }
                        else if ((npc != null) && (npc.GetLockStatus() == (int)SII_ACCESS.Owned))
                        {
                            m_imgNPCLock.enabled = true;
                            m_imgNPCLock.spriteName = "charstat_owned";
                        }
                        else
                        {
                            m_imgNPCLock.enabled = false;
                        }
                    }
                    else
                    {
                        m_imgNPCLock.enabled = false;
                    }

                    // The action background lights up while the player is talking, or is attacking
                    // the same character it has targeted.
                    if (m_thePlayer.GetBehaviourState() == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING)
                    {
                        ActionInUse(true);
                    }
                    else if ((m_thePlayer.GetAttackTarget() != null) && (m_thePlayer.GetAttackTarget() == m_thePlayer.GetCharacterTarget()))
                    {
                        ActionInUse(true);
                    }
                    else
                    {
                        ActionInUse(false);
                    }
                }
                else
                {
                    m_pbNPCHealth.value = 0.0f;

                    m_imgNPCStars.enabled = false;
                    m_imgNPCLock.enabled = false;
                }
            }
        }
        else if (m_game.m_selectedEntity == null)
        {
            ActionInUse(false);
        }
        else
        {
            m_SwitchHud.update();
        }

        m_allNPCs = m_game.GetBasicMobs();

        UpdateCompassIcons(); // will always update helpIcon
        UpdatePartyMemberIcons();

        CPlayableCharacter playerCharacter;
        playerCharacter = m_game.GetPlayer();
        // The popup is created once on death, placed under pnlHud at z -5 and moved with all its
        // children to layer 10. It is destroyed as soon as the player is no longer dead.
        if ((playerCharacter != null) && (playerCharacter.GetBehaviourState() == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD))
        {
            if (m_respawnPopup == null)
            {
                GameObject go = (GameObject)UnityEngine.Object.Instantiate(m_resPopupTemplate);
                m_respawnPopup = go.GetComponent<RespawnPopup>();
                m_respawnPopup.SetUp(m_game);
                m_respawnPopup.transform.parent = m_pnlHud.transform;
                m_respawnPopup.transform.localPosition = new Vector3(0, 0, -5);
                CUtilities.SetLayerRecursively(m_respawnPopup.gameObject, 10);
            }
        }
        else if (m_respawnPopup != null)
        {
            m_respawnPopup.Destroy();
            m_respawnPopup = null;
        }

        if (m_tutorialImages != null)
        {
            m_tutorialImages.Update(m_game.m_controller.SystemcurrentTimeSeconds(), m_game.m_controller);
        }
    }

    /// <summary>
    /// Unticks the background checkbox of every party panel.
    /// </summary>
    internal void SetAllPartyMemberIconsToFalse()
    {
        for (int i = 0; i < m_groupMembers.Count; i++)
        {
            m_groupMembers[i].m_chkBackground.value = false;
        }
    }

    /// <summary>
    /// Unticks every panel with this server ID; if there are duplicates, all of them are cleared.
    /// </summary>
    internal void SetAPartyMemberIconToFalse(int serverID)
    {
        for (int i = 0; i < m_groupMembers.Count; i++)
        {
            if (m_groupMembers[i].m_serverID == serverID)
            {
                m_groupMembers[i].m_chkBackground.value = false;
            }
        }
    }
    
    /// <summary>
    /// Builds one panel per party member in a column at x = -Screen.width / 3, then adds a compass
    /// marker for each member whose CBasicPC is loaded. The division is integer division, so a
    /// width of 1000 gives -333. With a height of 600, members 0, 1 and 2 sit at y 180, 120 and 60.
    /// </summary>
    internal void CreatePartyMemberHUDGroupIcons()
    {
        float screenX = Screen.width / 3;

        for (int i = 0; i < m_partyMembers.Count; i++)
        {
            float ypos = (yInitialPosGroup - (i * 0.1f)) * Screen.height;
            SetupPartyIconGameObject(m_partyMembers[i].m_serverID, m_tmpGroupMember, m_compassIcons, -screenX, ypos);
            if (m_partyMembers[i].m_basicPCLink != null)
            {
                AddPartyMemberToIcons(m_partyMembers[i].m_serverID, m_partyMembers[i].m_basicPCLink.m_position);
            }
        }
    }

    /// <summary>
    /// Removes every party panel and its compass marker, clears m_groupMembers, then rebuilds both
    /// from freshly fetched party data. Call it after the party changes.
    /// </summary>
    internal void UpdatePartyMemberHUDGroupIcons()
    {
        // destroy old groups
        for (int i = 0; i < m_groupMembers.Count; i++)
        {
            CHUDIcon icon = GetIconForServerID(m_groupMembers[i].m_serverID, false);
            if (icon != null)
            {
                icon.Destroy();
            }
            RemoveMobFromIcons(m_groupMembers[i].m_serverID, false);
            if (m_groupMembers[i].gameObject != null)
            {
                UnityEngine.Object.Destroy(m_groupMembers[i].gameObject);
            }

        }

        m_groupMembers.Clear();
        // get new data
        m_partyMembers = m_game.GetPartyMembers();
        // create new groups
        CreatePartyMemberHUDGroupIcons();
    }

    /// <summary>
    /// Hides or shows the party panels without destroying them. Screen changes in ButtonPressed
    /// hide them.
    /// </summary>
    internal void ShowPartyMemberHUDGroupIcons(bool show)
    {
        for (int i = 0; i < m_groupMembers.Count; i++)
        {
            if (m_groupMembers[i].gameObject != null)
            {
                m_groupMembers[i].gameObject.SetActive(show);
            }
        }
    }

    /// <summary>
    /// Clones the template under parent at unit scale, applies UI scaling, and places it at z 10.
    /// The clone is registered in m_groupMembers only when serverID is non-zero, the game and
    /// player exist, and the clone carries a CUI_PartyMember. Otherwise it stays in the scene but
    /// no list refers to it. SetUpDependancies runs here only if the component's start step has
    /// already finished.
    /// </summary>
    internal virtual void SetupPartyIconGameObject(int serverID, GameObject template, GameObject parent,
        float xpos, float ypos)
    {
        GameObject partyIcon = (GameObject)UnityEngine.Object.Instantiate(template);

        partyIcon.transform.parent = parent.transform;
        partyIcon.transform.localScale = new Vector3(1, 1, 1);
        CController.resizeObject(partyIcon);
        partyIcon.transform.localPosition = new Vector3(xpos, ypos, 10);
        CUI_PartyMember groupMember = null;

        groupMember = partyIcon.GetComponent<CUI_PartyMember>();

        if (serverID != 0 && m_game != null && m_thePlayer != null && groupMember != null)
        {
            groupMember.SetUp(serverID, m_game, this, m_thePlayer);

            if (groupMember.m_StartComplete)
            {
                groupMember.SetUpDependancies();
            }

            m_groupMembers.Add(groupMember);
        }
    }

    /// <summary>
    /// Per-frame pass over the slot icons. Icons that are neither skills nor consumables are left
    /// unchanged.
    /// </summary>
    private void updateIcons(double currentTime)
    {
        // check for recharging/readiness of skills/items to change display white/grey
        for (int i = 0; i < m_SlotIcons.Count; i++)
        {
            CIcon icon = m_SlotIcons[i];
            if (icon.m_iconType == ICON_TYPE.SKILL)
            {
                updateSkillIcon(icon, currentTime);
            }
            if (icon.m_iconType == ICON_TYPE.CONSUMABLE)
            {
                updateConsumableIcon(icon, currentTime);
            }
        }
    }

    /// <summary>
    /// Linear search that returns the first slot icon on the current page with this type and server
    /// ID, or null.
    /// </summary>
    internal CIcon GetSkillIcon(ICON_TYPE iconType, int serverID)
    {
        CIcon iconFound = null;

        for (int i = 0; (i < m_SlotIcons.Count) && (iconFound == null); i++)
        {
            CIcon iconToCheck = m_SlotIcons[i];

            if ((iconToCheck.m_iconType == iconType) && (iconToCheck.m_server_id == serverID))
            {
                iconFound = iconToCheck;
            }
        }

        return iconFound;
    }

    /// <summary>
    /// Starts the grey wipe on consumable icons. updateConsumableIcon then carries this time
    /// forward into m_itemRechargeTime.
    /// </summary>
    internal void itemUsed()
    {
        m_lastRechargeTime = m_game.m_controller.SystemcurrentTimeSeconds();
    }

    /// <summary>
    /// Draws the grey cooldown wipe measured from m_lastRechargeTime. Example: 4 seconds after
    /// itemUsed with a 10 second cooldown, the wipe amount is 1 - 0.4 = 0.6.
    /// </summary>
    private void updateConsumableIcon(CIcon icon, double currentTime)
    {
        CItem item = m_game.m_thePlayer.CharacterData.GetInventory().getItemFromServerID(icon.m_server_id);

        double wipeAmount = 1.0 - (currentTime - m_lastRechargeTime) / m_totalItemRechargeTime;

        icon.setFilledSprite(m_game.m_atlas, "grey_wipe", wipeAmount);
        
        // This keeps the latest recharge start time, from a press or from itemUsed(), in the field
        // that IconClicked adds to the recharge period and compares with the clock.
        m_itemRechargeTime = Math.Max(m_itemRechargeTime, m_lastRechargeTime);
    }

    public void setRechargeTime(double currentTime)
    {
    }

    /// <summary>
    /// Sets one skill icon's enabled look and wipe from the skill's state. It repeats
    /// pressedSkillButton's target choice and checks so that a greyed icon matches a press that
    /// would be refused. It times with the system clock that Update passes in, while
    /// pressedSkillButton uses the non-pausing game clock.
    /// </summary>
    private void updateSkillIcon(CIcon icon, double currentTime)
    {
        int currentSkill = -1;
        int nextSkill = -1;
        int pendingSkill = -1;

        CPlayableCharacter pc = m_game.m_thePlayer;

        CSkill skill = pc.getSkillWithID(icon.m_server_id);

        // A dead player cannot finish a cast, so a skill left casting is returned to ready.
        if ((pc.GetBehaviourState() == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD) &&
            (skill.m_state == CSkill.SKILL_STATE.SKILL_STATE_CAST))
        {
            skill.m_state = CSkill.SKILL_STATE.SKILL_STATE_READY;
        }

        int iskillTargetType = -1;
        CCharacter testTarget = null;
        CSkillTemplate.SKILL_TARGET targetType = skill.GetTemplate().GetCastTarget();

        // Self skills test the player. Other skills test the current target, but fall back to the
        // player when nothing is targeted, when a friendly skill points at an enemy, or when a
        // group skill points at someone outside the party.
        if (targetType == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_SELF)
        {
            testTarget = pc;
        }
        else
        {
            testTarget = pc.GetCharacterTarget();

            if ((null == testTarget) || (pc.IsEnemyOf(testTarget)
                && (targetType == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_FRIENDLY)))
            {
                testTarget = pc;
            }
            else if ((targetType == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_GROUP)
                && (false == pc.IsInPartyWith(testTarget)))
            {
                testTarget = pc;
            }

        }

        // check validity of skill use
        bool isValidTarget = skill.GetTemplate().GetIsValidTarget(pc, testTarget); 

        if (pc != null)
        {
            currentSkill = pc.GetCurrentSkill();
            nextSkill = pc.GetNextSkill();
            pendingSkill = pc.GetPendingSkill();
        }

        int testServerID = icon.m_server_id;

       
        switch (skill.m_state)
        {
            // While casting, the inverted green wipe fills with cast progress. Example: timeout
            // 100, cast time 2 and now 101 give 0.5.
            case CSkill.SKILL_STATE.SKILL_STATE_CAST:
                if (icon.FilledSprite != null)
                {
                    icon.FilledSprite.invert = true;
                }
                // Set to zero first, so a skill with no cast time still shows an empty green wipe.
                icon.setFilledSprite(m_game.m_atlas, "green_wipe", 0);
                icon.setEnabled(true);

                if (skill.getCastingTime(false) > 0)
                {

                    double percentageCastTime = (currentTime - skill.GetTimeout()) / skill.getCastingTime(false);

                    icon.setFilledSprite(m_game.m_atlas, "green_wipe", percentageCastTime);
                }

                break;
            // While recharging, the icon is disabled if energy is short, the skill is already
            // current, next or pending, the target is invalid, or skills are switched off.
            case CSkill.SKILL_STATE.SKILL_STATE_CHARGE:
                if ((pc.CharacterData.CharacterDetails.GetEnergy() < skill.GetTemplate().getSkillTemplateLevelComponent(skill.GetCompiledLevel(), false).m_energyCost)
                    || (testServerID == currentSkill) || (testServerID == nextSkill)
                    || (testServerID == pendingSkill) || (!isValidTarget) || (!m_skillsEnabled))
                {
                    icon.setEnabled(false);
                }
                else
                {
                    icon.setEnabled(true);
                }

                // Once isTimingOut reports false, the skill becomes ready and its timeout is set
                // to -1. Until then the red wipe shrinks; for example, timeout 100, recharge 8 and
                // now 102 give 1 - 2/8 = 0.75.
                if (!skill.isTimingOut(currentTime))
                {
                    skill.SetTimeout(-1);
                    skill.m_state = CSkill.SKILL_STATE.SKILL_STATE_READY;
                }
                else
                {
                    CSkillTemplateLevelComponent templateComponent = skill.GetTemplateLevel(false);
                    double percentageRecharge = 1.0 - (currentTime - skill.GetTimeout()) / templateComponent.m_rechargeTime;

                    icon.setFilledSprite(m_game.m_atlas, "red_wipe", percentageRecharge);
                }

                break;
            // Ready and any other state share the same enable test, but the green wipe is reset
            // only for READY.
            case CSkill.SKILL_STATE.SKILL_STATE_READY:
            default:
                if ((pc.CharacterData.CharacterDetails.GetEnergy() < skill.GetTemplate().getSkillTemplateLevelComponent(skill.GetCompiledLevel(), false).m_energyCost)
                    || (testServerID == currentSkill) || (testServerID == nextSkill)
                    || (testServerID == pendingSkill) || (!isValidTarget) || (!m_skillsEnabled))
                {
                    icon.setEnabled(false);
                }
                else
                {
                    icon.setEnabled(true);
                }

                if (skill.m_state == CSkill.SKILL_STATE.SKILL_STATE_READY)
                {
                    if (icon.FilledSprite != null)
                    {
                        icon.FilledSprite.invert = true;
                    }
                    icon.setFilledSprite(m_game.m_atlas, "green_wipe", 0);
                }

                // The timeout is zeroed on every frame the skill spends in this branch.
                skill.SetTimeout(0);
                
                break;
        }
    }

    /// <summary>
    /// Shows or hides the whole HUD and the SwitchHud menus together, while the navigation buttons
    /// take the opposite state. The value is saved in m_drawing, which EnableHudIfActive reads.
    /// </summary>
    public void showHud(bool active)
    {
        m_pnlHud.SetActive(active);
        m_pnlHudOverlay.SetActive(active);
        m_pnlLevel.SetActive(active);
        m_btnChat.SetActive(active);
        m_btnEmotes.SetActive(active);
        m_btnOptions.SetActive(active);
        m_btnSocial.SetActive(active);
        m_SwitchHud.m_pnlTopMenu.GetComponent<UIPanel>().enabled = active;
        m_SwitchHud.m_pnlChatToggle.GetComponent<UIPanel>().enabled = active;
        m_SwitchHud.m_pnlChatHistory.enabled = active;
        m_SwitchHud.setNavButtonsToActive(!active);
        m_drawing = active;

    }
    /// <summary>
    /// While the HUD is being drawn, this toggles its panels, but it only ever switches the top
    /// menu and chat toggle on, never off. While showHud(false) is in force, the HUD panels stay as
    /// they are and only the SwitchHud panels get the inverse of enable.
    /// </summary>
    public void EnableHudIfActive(bool enable)
    {
        if (m_drawing)
        {
            m_pnlHud.SetActive(enable);
            m_pnlHudOverlay.SetActive(enable);
            m_pnlLevel.SetActive(enable);
            m_btnChat.SetActive(enable);
            m_btnEmotes.SetActive(enable);
            m_btnOptions.SetActive(enable);
            m_btnSocial.SetActive(enable);
            if (enable == true)
            {
                m_SwitchHud.m_pnlTopMenu.GetComponent<UIPanel>().enabled = enable;
                m_SwitchHud.m_pnlChatToggle.GetComponent<UIPanel>().enabled = enable;
          }
        }
        else
        {
            m_SwitchHud.m_pnlTopMenu.GetComponent<UIPanel>().enabled = !enable;
            m_SwitchHud.m_pnlChatToggle.GetComponent<UIPanel>().enabled = !enable;
            m_SwitchHud.m_pnlChatHistory.enabled = !enable;
        }
    }
    /// <summary>
    /// Replaces any compass marker for this party member. Nothing is added when the member is not
    /// loaded or has zero health. The position comes from the CBasicPC record itself. At scaling 1,
    /// a scaled distance of 4000 gives (1 - 0.5) × 25 = 12.5, and anything beyond 4800 is raised to
    /// the 10 minimum.
    /// </summary>
    internal void AddPartyMemberToIcons(int serverID, Vector3 position)
    {
        CBasicPC currentPC = m_game.getBasicPC(serverID);
        RemoveMobFromIcons(serverID, false);

        if (currentPC == null)
        {
            return;
        }

        if ((currentPC == null) || (currentPC.m_currentPercentHealth <= 0))
        {
            return;
        }

        Vector3 ownerVectorofMob = currentPC.m_position;
        Vector3 vectorOfMob = GetCompassPositionForPosition(ownerVectorofMob);
        if (vectorOfMob.z > maxDistance) vectorOfMob.z = maxDistance;
        float iconSize = (1 - (vectorOfMob.z / maxDistance)) * maxIconSize;
        if (iconSize < minIconSize) iconSize = minIconSize;
        CreateNewImageIcon("map_ingroup", currentPC, vectorOfMob, iconSize, SII_TYPE.SII_NONE);
    }

    /// <summary>
    /// Runs every frame. It removes the marker of any member with no CBasicPC link or no full
    /// character, and adds a marker for members that have both but no marker yet. Existing markers
    /// are moved by UpdateCompassIcons, not here.
    /// </summary>
    internal void UpdatePartyMemberIcons()
    {
        List<CSocialPlayerCharacter> groupToAdd = m_game.GetPartyMembers();
        int count = groupToAdd.Count;

        for (int i = 0; i < count; ++i) {
            CSocialPlayerCharacter dataPC = groupToAdd[i];
            CCharacter fullPC = m_game.GetCharacterForID(dataPC.m_serverID);

            if (dataPC.m_basicPCLink == null) {
                RemoveMobFromIcons(dataPC.m_serverID, false);
                continue;
            }

            if (dataPC == null) {
                RemoveMobFromIcons(dataPC.m_serverID, false);
            }
            else if (fullPC == null) {
                RemoveMobFromIcons(dataPC.m_serverID, false);
            }
            else {

                CBasicPC basicPC = dataPC.m_basicPCLink;

                if (basicPC == null || basicPC.m_FullCharacter == null) {
                    RemoveMobFromIcons(dataPC.m_serverID, false);
                }
                else if (GetIconForServerID(dataPC.m_serverID, false) == null) {
                    Vector3 position = basicPC.m_position;
                    AddPartyMemberToIcons(dataPC.m_serverID, position);
                }
            }
        }
    }

    /// <summary>
    /// Adds a compass marker only for an NPC with health above zero whose connection type has a
    /// sprite.
    /// </summary>
    internal void AddMobToIcons(CBasicNPC currentMob)
    {
        SII_TYPE iconType = SII_TYPE.SII_NONE;
        // Don't add any mobs that should not be on the compass
        if (currentMob == null)
        {
            return;
        }

        if ((currentMob == null) || (currentMob.m_currentHealth <= 0))
        {
            return;
        }

        string iconImage = null;

        int opinion = currentMob.m_opinion;

        // Quest advancers with opinion below 50 get the enemy quest sprite. A not-yet quest giver
        // gets the grey sprite but keeps type NONE. Any other type gets no sprite and therefore no
        // marker.
        switch (currentMob.getActiveConnectionType())
        {
            case SII_TYPE.SII_QUEST_GIVER:
                iconImage = "map_quest";
                iconType = SII_TYPE.SII_QUEST_GIVER;
                break;
            case SII_TYPE.SII_QUEST_GIVER_NOT_YET:
                iconImage = "map_quest_grey";
                break;
            case SII_TYPE.SII_QUEST_ADVANCER:
                if (opinion < 50)
                {
                    iconImage = "map_enemy_quest";
                    iconType = SII_TYPE.SII_QUEST_ADVANCER;
                }
                else
                {
                    iconImage = "map_quest_advance";
                    iconType = SII_TYPE.SII_QUEST_ADVANCER;
                }
                break;
            case SII_TYPE.SII_TRAINER:
                iconImage = "map_trainer";
                iconType = SII_TYPE.SII_TRAINER;
                break;
            case SII_TYPE.SII_SHOP:
                iconImage = "map_vendor";
                iconType = SII_TYPE.SII_SHOP;
                break;
            case SII_TYPE.SII_MAIL:
                iconImage = "map_mail";
                iconType = SII_TYPE.SII_MAIL;
                break;
            default:
                iconType = SII_TYPE.SII_NONE;
                break;
        }

        if (iconImage != null)
        {
            Vector3 ownerVectorofMob = currentMob.m_position;
            // When the mob data is loaded, its position is used instead of the stored record
            // position.
            if (currentMob.m_mobData != null)
            {
                ownerVectorofMob = currentMob.m_mobData.GetPos();
            }
            Vector3 vectorOfMob = GetCompassPositionForPosition(ownerVectorofMob);
            if (vectorOfMob.z > maxDistance) vectorOfMob.z = maxDistance;
            float iconSize = (1 - (vectorOfMob.z / maxDistance)) * maxIconSize;
            if (iconSize < minIconSize) iconSize = minIconSize;
            CreateNewImageIcon(iconImage, currentMob, vectorOfMob, iconSize, iconType);
        }
    }

    /// <summary>
    /// Destroys and removes the first marker whose NPC link (isMob true) or PC link (isMob false)
    /// has this server ID. Any later duplicates stay in the list.
    /// </summary>
    internal void RemoveMobFromIcons(int serverID, bool isMob)
    {
        for (int i = 0; i < m_compassIconsHUD.Count; i++)
        {
            if (!isMob)
            {
                if ((m_compassIconsHUD[i].m_basicPC != null) && (m_compassIconsHUD[i].m_basicPC.m_serverID == serverID))
                {
                    m_compassIconsHUD[i].Destroy();
                    m_compassIconsHUD.RemoveAt(i);
                    return;
                }
            }
            else
            {
                if ((m_compassIconsHUD[i].m_basicNPC != null) && (m_compassIconsHUD[i].m_basicNPC.m_serverID == serverID))
                {
                    m_compassIconsHUD[i].Destroy();
                    m_compassIconsHUD.RemoveAt(i);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Destroys every NPC and PC marker. The help marker is not in this list, so it survives.
    /// </summary>
    internal void RemoveAllMobsFromIcons()
    {
        for (int i = 0; i < m_compassIconsHUD.Count; i++)
        {
            m_compassIconsHUD[i].Destroy();
        }

        m_compassIconsHUD.Clear();
    }

    /// <summary>
    /// Re-applies the sprite and type for an NPC. A marker for the NPC must already exist, because
    /// the found icon is used without a null check; UpdateMapIcon checks this before calling.
    /// </summary>
    internal void UpdateIcon(CBasicNPC basicNPC)
    {
        CHUDIcon icon = GetIconForServerID(basicNPC.m_serverID, true);

        string iconImage = null;
        SII_TYPE iconType = SII_TYPE.SII_NONE;

        int opinion = basicNPC.m_opinion;

        switch (basicNPC.getActiveConnectionType())
        {
            case SII_TYPE.SII_QUEST_GIVER:
                iconImage = "map_quest";
                iconType = SII_TYPE.SII_QUEST_GIVER;
                break;
            case SII_TYPE.SII_QUEST_GIVER_NOT_YET:
                iconImage = "map_quest_grey";
                break;
            case SII_TYPE.SII_QUEST_ADVANCER:
                if (opinion < 50)
                {
                    iconImage = "map_enemy_quest";
                    iconType = SII_TYPE.SII_QUEST_ADVANCER;
                }
                else
                {
                    iconImage = "map_quest_advance";
                    iconType = SII_TYPE.SII_QUEST_ADVANCER;
                }
                break;
            case SII_TYPE.SII_TRAINER:
                iconImage = "map_trainer";
                iconType = SII_TYPE.SII_TRAINER;
                break;
            case SII_TYPE.SII_SHOP:
                iconImage = "map_vendor";
                iconType = SII_TYPE.SII_SHOP;
                break;
            case SII_TYPE.SII_MAIL:
                iconImage = "map_mail";
                iconType = SII_TYPE.SII_MAIL;
                break;
            default:
                iconType = SII_TYPE.SII_NONE;
                break;
        }

        icon.m_iconType = iconType;

        icon.SetIconImageTo(iconImage);
    }

    /**
    * If we don't have an icon for this basic NPC, and they should be shown, create one.
    * If we have an icon, but it has turned to not_yet...kill it.
    * if we have an icon and it needs to stay, update it
    */
    internal void UpdateMapIcon(CBasicNPC basicNPC)
    {
        // The fourth case, no connection and no marker, needs no action.
        int serverID = basicNPC.m_serverID;
        CHUDIcon matchedIcon = GetIconForServerID(basicNPC.m_serverID, true);

        if ((basicNPC.getActiveConnectionType() != SII_TYPE.SII_NONE) && (matchedIcon == null))
        {
            AddMobToIcons(basicNPC);
        }
        else if ((basicNPC.getActiveConnectionType() == SII_TYPE.SII_NONE) && (matchedIcon != null))
        {
            RemoveMobFromIcons(serverID, true);
        }
        else if ((basicNPC.getActiveConnectionType() != SII_TYPE.SII_NONE) && (matchedIcon != null))
        {
            UpdateIcon(basicNPC);
        }
    }

    /// <summary>
    /// Linear search of the compass markers. isMob chooses whether the NPC link or the PC link is
    /// matched.
    /// </summary>
    internal CHUDIcon GetIconForServerID(int serverID, bool isMob)
    {
        for (int i = 0; i < m_compassIconsHUD.Count; i++)
        {
            CHUDIcon candidateIcon = m_compassIconsHUD[i];

            //If the icon belongs to the NPC
            if (isMob)
            {
                if (candidateIcon.m_basicNPC != null && candidateIcon.m_basicNPC.m_serverID == serverID)
                {
                    return candidateIcon;
                }
            }
            else if (candidateIcon.m_basicPC != null && candidateIcon.m_basicPC.m_serverID == serverID)
            {
                return candidateIcon;
            }
        }

        return null;
    }

    /// <summary>
    /// Both overloads build a marker, raise m_iconDepth so the next marker draws above it, and
    /// place it at the compass x and y with z 1. The z of the compass position is used only for
    /// sizing.
    /// </summary>
    private void CreateNewImageIcon(string iconImage, CBasicPC basicPC, Vector3 vectorOfMob,
        float iconSize, SII_TYPE iconType)
    {
        CHUDIcon icon = new CHUDIcon(iconImage, m_compassIcons, basicPC, null, iconType, iconSize, m_hudAtlas, m_iconDepth);
        m_iconDepth++;
        m_compassIconsHUD.Add(icon);
        icon.setPosition(new Vector3(vectorOfMob.x, vectorOfMob.y, 1));
    }

    private void CreateNewImageIcon(string iconImage, CBasicNPC basicNPC, Vector3 vectorOfMob,
        float iconSize, SII_TYPE iconType)
    {
        CHUDIcon icon = new CHUDIcon(iconImage, m_compassIcons, null, basicNPC, iconType, iconSize, m_hudAtlas, m_iconDepth);
        m_iconDepth++;
        m_compassIconsHUD.Add(icon);
        icon.setPosition(new Vector3(vectorOfMob.x, vectorOfMob.y, 1));
    }

    /// <summary>
    /// Every frame, moves and resizes each marker to its owner's current position, and removes a
    /// marker once its owner's health is exactly 0. It then places the help marker at the position
    /// HelpInfo returns, or hides it when the arrow is off or no position exists. SetActive is
    /// called only when the visibility actually changes.
    /// </summary>
    private void UpdateCompassIcons()
    {
        for (int i = 0; i < m_compassIconsHUD.Count; i++)
        {
            CBasicNPC basicNPC = null;
            CBasicPC basicPC = null;

            if (m_compassIconsHUD[i] != null)
            {
                if (m_compassIconsHUD[i].m_basicNPC != null)
                {
                    basicNPC = m_compassIconsHUD[i].m_basicNPC;
                }

                if (m_compassIconsHUD[i].m_basicPC != null)
                {
                    basicPC = m_compassIconsHUD[i].m_basicPC;
                }
            }

            if (basicNPC != null)
            {
                Vector3 ownerVectorofMob = basicNPC.m_position;
                if (basicNPC.m_mobData != null)
                {
                    ownerVectorofMob = basicNPC.m_mobData.GetPos();
                }
                SetUpIconForPosition(m_compassIconsHUD[i], ownerVectorofMob);
                if (basicNPC.m_currentHealth == 0)
                {
                    RemoveMobFromIcons(basicNPC.ServerID, true);
                }
            }
            else if (basicPC != null)
            {
                Vector3 ownerVectorofMob = basicPC.m_position;
                if (basicPC.m_FullCharacter != null)
                {
                    ownerVectorofMob = basicPC.m_FullCharacter.GetPos();
                }
                SetUpIconForPosition(m_compassIconsHUD[i], ownerVectorofMob);
                if (basicPC.m_currentPercentHealth == 0)
                {
                    RemoveMobFromIcons(basicPC.ServerID, false);
                }
            }
        }

        CPlayableCharacter playerCharacter = m_game.GetPlayer();
        if (m_helpIcon != null && playerCharacter != null)
        {
            if (playerCharacter.GetHelpArrowOn())
            {
                bool helpIconExists = false;
                Vector3 helpPos = HelpInfo.GetHelpPosition(m_game.m_controller, playerCharacter, playerCharacter.GetHelpType(), playerCharacter.GetHelpMobID(), ref helpIconExists);
                if (helpIconExists)
                {
                    SetUpIconForPosition(m_helpIcon, helpPos);
                    // try to scale for a pixel height
                    float iconScale = m_helpIcon.RootObject.transform.localScale.x;
                    float pixelHeight = 1.0f / m_helpIcon.IconSprite.height;
                    pixelHeight *= iconScale;
                    if (m_helpIcon.RootObject.transform.localScale.x != pixelHeight)
                    {
                        m_helpIcon.RootObject.transform.localScale = new Vector3(pixelHeight, pixelHeight, 1);
                    }
                    if (!m_helpIcon.IsActive())
                    {
                        m_helpIcon.SetActive(true);

                    }
                }
                else
                {
                    if (m_helpIcon.IsActive())
                    {
                        m_helpIcon.SetActive(false);
                    }
                }
            }
            else
            {
                if (m_helpIcon.IsActive())
                {
                    m_helpIcon.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Uses the same size rule as at creation, then enlarges the result by half: 12.5 becomes
    /// 18.75, and the 10 minimum becomes 15.
    /// </summary>
    private void SetUpIconForPosition(CHUDIcon icon, Vector3 objectPosition)
    {
        Vector3 vectorOfMob = GetCompassPositionForPosition(objectPosition);
        if (vectorOfMob.z > maxDistance) vectorOfMob.z = maxDistance;
        float iconSize = (1 - (vectorOfMob.z / maxDistance)) * maxIconSize;
        if (iconSize < minIconSize) iconSize = minIconSize;

        icon.setPosition(new Vector3(vectorOfMob.x, vectorOfMob.y, 1));
        icon.setIconSize(iconSize * 1.5f);
    }

    /// <summary>
    /// Maps a world position onto the compass rim. The bearing is atan2 of the x and z offsets
    /// between player and object, in degrees, minus m_yangle. The point lies on a circle of radius
    /// compass width × root x scale × 0.65 / 2 around COMPASS_CENTRE; for example, width 200 at
    /// scale 1 gives a radius of 65. Without a player, it returns the centre with z 1.
    /// </summary>
    private Vector3 GetCompassPositionForPosition(Vector3 position)
    {
        // Refreshes m_thePlayer on every call.
        m_thePlayer = m_game.GetPlayer();
        if (m_thePlayer == null)
        {
            return new Vector3(m_game.COMPASS_CENTRE_X, m_game.COMPASS_CENTRE_Y, 1);
        }

        Vector3 relativeVector = m_thePlayer.GetPos() - position;
        float targetAngle = 0;

        targetAngle = CUtilities.RADTODEG(Mathf.Atan2(relativeVector.x, relativeVector.z));
        targetAngle -= m_game.m_yangle;
        Vector3 theVector = new Vector3();
        float magnitude = ((m_imgCompass.width * (m_compassRoot.transform.localScale.x * 0.65f)) / 2);
        theVector.x = Mathf.Sin(CUtilities.DEGTORAD(-targetAngle)) * magnitude;
        theVector.y = Mathf.Cos(CUtilities.DEGTORAD(-targetAngle)) * magnitude;
        theVector.x += m_game.COMPASS_CENTRE_X;
        theVector.y += m_game.COMPASS_CENTRE_Y;
        // An offset of 20 on x and 20 on z gives (400 + 400) × 5 = 4000, the value the size rule
        // reads.
        theVector.z = (relativeVector.x * relativeVector.x)
                          + (relativeVector.z * relativeVector.z);

        theVector.z = theVector.z * 5f;
        return theVector;
    }

    /// <summary>
    /// Single entry point for HUD button presses. While a conversation window is open, the press is
    /// first offered to it; if the window declines, the conversation ends and the HUD comes back.
    /// Bank, mail and shop flags set by the conversation are handled and cleared here, and the
    /// press then still runs through the button checks below.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        if ((m_game.m_convoScreen != null) && (m_game.m_convoScreen.bShowWindow))
        {
            if (!m_game.m_convoScreen.ClickHUD(button))
            {
                CUtilities.logDebug("ClickHUD false, conversation ended");
                m_game.m_convoScreen.StopCurrentConversation();
                showHud(true);
                m_game.m_thePlayer.GetModelBase().AllowToCheckCullType();
                m_game.m_thePlayer.StopTalking();
            }

            if (m_game.m_convoScreen.bOpenBank)
            {
                m_game.setNextScreen(CGame.GameScreen.Bank);
                m_game.m_convoScreen.bOpenBank = false;
                m_SwitchHud.setSwitchMenuToActive(false);
            }

            if (m_game.m_convoScreen.m_openMail)
            {
                m_game.setNextScreen(CGame.GameScreen.MailInbox);
                m_game.m_convoScreen.m_openMail = false;
            }
            else if (m_game.m_convoScreen.m_OpenShopID > -1)
            {
                m_game.CurrentShopData.SetUpForShop(m_game.m_convoScreen.m_npcID, m_game.m_convoScreen.m_OpenShopID);
                m_game.setNextScreen(CGame.GameScreen.Shop);
                m_game.m_convoScreen.m_OpenShopID = -1;
            }
        }

        // The overlay buttons are toggles. The toggle's current value decides whether to open that
        // overlay or close all of them, and opening first clears joystick input and refreshes
        // button states.
        if (button == m_buttonAction)
        {
            m_game.ActionPressed();
        }
        else if (button == m_btnEmotes)
        {
            if (m_btnEmotes.GetComponent<UIToggle>().value == true)
            {
                ResetJoypad();
                setUpButtons();
                ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_EMOTES);
            }
            else
            {
                ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            }
        }
        else if (button == m_btnBlowKiss)
        {

            // Each emote closes the overlay, then plays the emote by its ID.
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.activateEmote(17);
        }
        else if (button == m_btnBow)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.activateEmote(11);
        }
        else if (button == m_btnCheer)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.activateEmote(18);
        }
        else if (button == m_btnJump)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.activateEmote(20);
        }
        else if (button == m_btnNo)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.activateEmote(22);
        }
        else if (button == m_btnRollDice)
        {            
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.activateEmote(28);
        }
        else if (button == m_btnSad)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.activateEmote(19);
        }
        else if (button == m_btnSalute)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.activateEmote(21);
        }
        else if (button == m_btnTapDance)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.activateEmote(29);
        }
        else if (button == m_btnWave)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.activateEmote(10);
        }
        else if (button == m_btnOptions)
        {
            if (m_btnOptions.GetComponent<UIToggle>().value == true)
            {
                ResetJoypad();
                setUpButtons();
                ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_OPTIONS);
            }
            else
            {
                ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            }
        }
        else if (button == m_optionsBackground)
        {
            // Tapping the dimmed background closes the overlay, and turns the navigation buttons
            // back on if they were on before the menu opened.
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            if (m_SwitchHud.m_bNavButtonsEnabledPreMenu)
            {
                m_SwitchHud.setNavButtonsToActive(true);
                m_SwitchHud.m_bNavButtonsEnabledPreMenu = false;
            }
        }
        else if (button == m_btnSocial)
        {
            if (m_btnSocial.GetComponent<UIToggle>().value == true)
            {
                ResetJoypad();
                setUpButtons();
                ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_SOCIAL);
            }
            else
            {
                ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            }
        }
        else if (button == m_btnChat)
        {
            if (m_btnChat.GetComponent<UIToggle>().value == true)
            {
                ResetJoypad();
                setUpButtons();
                ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_CHATGRID);
            }
            else
            {
                ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            }
        }
        else if (button == m_btnSupport)
        {
            // The support screen needs a registered email. Without one, a confirm popup offers to
            // register the email, or the whole account when no user name was saved.
            if (m_game.m_controller.getEmailRegistered() == true)
            {
                ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
                m_game.m_hud.ShowPartyMemberHUDGroupIcons(false);
                m_SwitchHud.m_SwitchCamera.enabled = false;
                m_game.setNextScreen(CGame.GameScreen.Support);
            }
            else if (m_game.m_controller.m_settings.GetLastLoginUserName() != string.Empty)
            {
                string message = ("Please register your email address using the support button in the character select menu. \nDo you wish to do so now?\n(This will log you out of the world)");

                if (message != null)
                {
                    m_game.m_controller.AddConfirmPopup(message, PopupDataContainer.POPUP_TYPE.POPUP_OPEN_EMAIL, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 30, -1);
                }
            }
            else
            {
                string message = ("Please register your account and then register your email address using the options button in the character select menu. \nDo you wish to register your account now?\n(This will log you out of the world)");

                if (message != null)
                {
                    m_game.m_controller.AddConfirmPopup(message, PopupDataContainer.POPUP_TYPE.POPUP_REGISTER_ACCOUNT, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, (int)HW_CONFIRM_POPUP_TYPE.HCPT_END_GAME_FOR_REGISTRATION, 30, -1);
                }
            }
        }
        else if (button == m_btnOffers)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.m_controller.m_networkManager.SendOpenFreePlatPage();
        }
        else if (button == m_btnStats)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.m_hud.ShowPartyMemberHUDGroupIcons(false);
            m_game.setNextScreen(CGame.GameScreen.Character);
        }
        else if (button == m_btnAbilities)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.m_hud.ShowPartyMemberHUDGroupIcons(false);
            m_game.setNextScreen(CGame.GameScreen.Abilities);
        }
        else if (button == m_btnInventory)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.m_hud.ShowPartyMemberHUDGroupIcons(false);
            m_game.setNextScreen(CGame.GameScreen.Inventory);
        }
        else if (button == m_btnQuests)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.m_hud.ShowPartyMemberHUDGroupIcons(false);
            m_game.setNextScreen(CGame.GameScreen.Quest);
        }
        else if (button == m_btnHelp)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.m_hud.ShowPartyMemberHUDGroupIcons(false);
            m_game.setNextScreen(CGame.GameScreen.Help);
        }
        else if (button == m_btnArea)
        {
            ChangeToSocialPage(SOCIAL_LIST.All);
        }
        else if (button == m_btnClan)
        {
            ChangeToSocialPage(SOCIAL_LIST.Clan);
        }
        else if (button == m_btnFriends)
        {
            ChangeToSocialPage(SOCIAL_LIST.Friends);
        }
        else if (button == m_btnGroup)
        {
            ChangeToSocialPage(SOCIAL_LIST.Group);
        }
        else if (button == m_btnSocialNetworking)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.m_controller.CreateAlert("Social Networking", "Coming soon!");
        }
        else if (button == m_btnMap)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.setNextScreen(CGame.GameScreen.Map);
        }
        else if (button == m_btnItemShop)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.setNextScreen(CGame.GameScreen.ItemShop);
        }
        else if (button == m_btnSkills)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.setNextScreen(CGame.GameScreen.SkillTree);
        }
        else if (button.name == "clickableLayer")
        {
            m_game.screenPressed();
        }
        else if (button == m_btnSkillsLeftArrow)
        {
            // The page arrows step the slot manager to the previous or next set, then rebuild the
            // slot page from it.
            m_currentSlotSet = m_game.GetSlotManager().previousSet();
            buildCurrentHudPage();
        }
        else if (button == m_btnSkillsRightArrow)
        {
            m_currentSlotSet = m_game.GetSlotManager().nextSet();
            buildCurrentHudPage();
        }
        else if (button == m_btnGameOptions)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_game.m_hud.ShowPartyMemberHUDGroupIcons(false);
            m_game.setNextScreen(CGame.GameScreen.Options);
        }
        else if (button == m_btnChatSay)
        {
            // Each chat shortcut opens the chat window with a prefix in the entry box: a blank for
            // say, then s, g and c. Reply uses w followed by the last whisper sender and a comma.
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_SwitchHud.m_playerToPlayerConversation.showChatWindow(true);
            m_SwitchHud.m_playerToPlayerConversation.showEntryWindow(" ");
            m_SwitchHud.m_btnChatToggle.GetComponent<UIToggle>().value = true;
            Debug.Log("CHAT WINDOW OPENED VIA SAY");
        }
        else if (button == m_btnChatShout)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_SwitchHud.m_playerToPlayerConversation.showChatWindow(true);
            m_SwitchHud.m_playerToPlayerConversation.showEntryWindow("s ");
            m_SwitchHud.m_btnChatToggle.GetComponent<UIToggle>().value = true;
            Debug.Log("CHAT WINDOW OPENED VIA SHOUT");
        }
        else if (button == m_btnChatGroup)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_SwitchHud.m_playerToPlayerConversation.showChatWindow(true);
            m_SwitchHud.m_playerToPlayerConversation.showEntryWindow("g ");
            m_SwitchHud.m_btnChatToggle.GetComponent<UIToggle>().value = true;
            Debug.Log("CHAT WINDOW OPENED VIA GROUP");
        }
        else if (button == m_btnChatClan)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_SwitchHud.m_playerToPlayerConversation.showChatWindow(true);
            m_SwitchHud.m_playerToPlayerConversation.showEntryWindow("c ");
            m_SwitchHud.m_btnChatToggle.GetComponent<UIToggle>().value = true;
            Debug.Log("CHAT WINDOW OPENED VIA CLAN");
        }
        else if (button == m_btnChatReply)
        {
            ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
            m_SwitchHud.m_playerToPlayerConversation.showChatWindow(true);
            m_SwitchHud.m_playerToPlayerConversation.showEntryWindow("w "+ m_SwitchHud.m_playerToPlayerConversation.GetLastWhisper() + ", ");
            m_SwitchHud.m_btnChatToggle.GetComponent<UIToggle>().value = true;
            Debug.Log("CHAT WINDOW OPENED VIA REPLY");
        }
        else if (button == m_btnScores)
        {
            m_game.m_controller.CreateAlert("Online Rankings", "Coming soon!");
        }
        else if (button == m_btnAchievements)
        {
            m_game.m_controller.CreateAlert("Achievements", "Coming soon!");
        }
        else if (button == m_btnLeaderboard)
        {
            m_game.m_controller.CreateAlert("Leaderboard", "Coming soon!");
        }
        else if (button == m_objNotifyPopup)
        {
            // The popup's sprite name, set by SetUpNotificationNotification, decides which screen
            // opens. Achievement and empty names open nothing.
            string tmpSprite = m_objNotifyPopup.GetComponentInChildren<UISprite>().spriteName;
            if ((m_objNotifyPopup != null) &&
                (m_objNotifyPopup.GetComponentInChildren<UISprite>() != null) &&
                (m_objNotifyPopup.GetComponentInChildren<UILabel>() != null))
            {
                
                switch (tmpSprite)
                {
                    case "popup_ability":
                        m_game.setNextScreen(CGame.GameScreen.Abilities);
                        ShowPartyMemberHUDGroupIcons(false);
                        break;
                    case "popup_achievement":
                        break;
                    case "popup_inventory":
                        m_game.setNextScreen(CGame.GameScreen.Inventory);
                        ShowPartyMemberHUDGroupIcons(false);
                        break;
                    case "popup_levelup":
                        m_game.setNextScreen(CGame.GameScreen.Character);
                        ShowPartyMemberHUDGroupIcons(false);
                        break;
                    case "popup_map":
                        m_game.setNextScreen(CGame.GameScreen.Map);
                        ShowPartyMemberHUDGroupIcons(false);
                        break;
                    case "":
                        break;
                    case "popup_pvprank":
                        m_game.setNextScreen(CGame.GameScreen.Abilities);
                        ShowPartyMemberHUDGroupIcons(false);
                        break;
                    case "popup_pvprating":
                        m_game.setNextScreen(CGame.GameScreen.Abilities);
                        ShowPartyMemberHUDGroupIcons(false);
                        break;
                    case "popup_quests":
                        m_game.setNextScreen(CGame.GameScreen.Quest);
                        ShowPartyMemberHUDGroupIcons(false);
                        break;
                }
            }
        }
        else if (button == m_objNotifyLevel)
        {
            m_game.setNextScreen(CGame.GameScreen.Character);
            m_game.m_hud.ShowPartyMemberHUDGroupIcons(false);
            m_objNotifyLevel.SetActive(false);
        }
        else if (button == m_objNotifySocial)
        {
            m_game.setNextScreen(CGame.GameScreen.SocialNetworking);
            m_game.m_hud.ShowPartyMemberHUDGroupIcons(false);
            m_objNotifyLevel.SetActive(false);
            m_objNotifySocial.SetActive(false);
        }
    }

    /// <summary>
    /// Stores the list in m_game.m_lastSocial before requesting the Social screen. If the social UI
    /// already exists, it is told to refresh and the navigation buttons are shown.
    /// </summary>
    internal void ChangeToSocialPage(SOCIAL_LIST newPage)
    {
        ChangeScreen(HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
        m_game.m_lastSocial = newPage;

        m_game.setNextScreen(CGame.GameScreen.Social);

        if (m_game.m_UI_Social != null)
        {
            m_game.m_UI_Social.pageChanged();

            if (m_SwitchHud != null)
            {
                m_SwitchHud.setNavButtonsToActive(true);
            }
        }
    }

    /// <summary>
    /// Opens at most one overlay panel. Each open case shows the dimming background, ticks its own
    /// toggle, closes the chat window and moves the HUD forward. NONE, and any other value, closes
    /// all four, unticks every toggle, shows the party panel and moves the HUD back. The previous
    /// and active screens are recorded after the switch.
    /// </summary>
    internal void ChangeScreen(HUD_ACTIVE_SCREEN newScreen)
    {
        CUtilities.logDebug("changing screen to " + newScreen);
        switch (newScreen)
        {
            case HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_OPTIONS:
                m_optionsBackground.SetActive(true);
                m_btnOptions.GetComponent<UIToggle>().value = true;
                enablePanel(m_pnlOptions, true);
                enablePanel(m_pnlSocial, false);
                enablePanel(m_pnlChat, false);
                enablePanel(m_pnlEmotes, false);
                enablePanel(m_pnlGroup, false);
                m_SwitchHud.m_playerToPlayerConversation.showChatWindow(false);
                m_SwitchHud.m_btnChatToggle.GetComponent<UIToggle>().value = false;
                moveHudForward(true);

                break;
            case HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_SOCIAL:
                m_optionsBackground.SetActive(true);
                m_btnSocial.GetComponent<UIToggle>().value = true;
                enablePanel(m_pnlOptions, false);
                enablePanel(m_pnlSocial, true);
                enablePanel(m_pnlChat, false);
                enablePanel(m_pnlEmotes, false);
                enablePanel(m_pnlGroup, false);
                m_SwitchHud.m_playerToPlayerConversation.showChatWindow(false);
                m_SwitchHud.m_btnChatToggle.GetComponent<UIToggle>().value = false;
                moveHudForward(true);

                break;
            case HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_CHATGRID:
                m_optionsBackground.SetActive(true);
                m_btnChat.GetComponent<UIToggle>().value = true;
                enablePanel(m_pnlOptions, false);
                enablePanel(m_pnlSocial, false);
                enablePanel(m_pnlChat, true);
                enablePanel(m_pnlEmotes, false);
                enablePanel(m_pnlGroup, false);
                m_SwitchHud.m_playerToPlayerConversation.showChatWindow(false);
                m_SwitchHud.m_btnChatToggle.GetComponent<UIToggle>().value = false;
                moveHudForward(true);

                break;
            case HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_EMOTES:
                m_optionsBackground.SetActive(true);
                m_btnEmotes.GetComponent<UIToggle>().value = true;
                enablePanel(m_pnlOptions, false);
                enablePanel(m_pnlSocial, false);
                enablePanel(m_pnlChat, false);
                enablePanel(m_pnlEmotes, true);
                enablePanel(m_pnlGroup, false);
                m_SwitchHud.m_playerToPlayerConversation.showChatWindow(false);
                m_SwitchHud.m_btnChatToggle.GetComponent<UIToggle>().value = false;
                moveHudForward(true);

                break;
            default:
                m_optionsBackground.SetActive(false);
                m_btnOptions.GetComponent<UIToggle>().value = false;
                m_btnSocial.GetComponent<UIToggle>().value = false;
                m_btnChat.GetComponent<UIToggle>().value = false;
                m_btnEmotes.GetComponent<UIToggle>().value = false;
                enablePanel(m_pnlOptions, false);
                enablePanel(m_pnlSocial, false);
                enablePanel(m_pnlChat, false);
                enablePanel(m_pnlEmotes, false);
                enablePanel(m_pnlGroup, true);

                moveHudForward(false);
                break;
        }

        m_previousScreen = m_activeScreen;
        m_activeScreen = newScreen;
    }

    /// <summary>
    /// Sets the panel flag and the active state of its whole subtree together.
    /// </summary>
    private void enablePanel(UIPanel panel, bool enabled)
    {
        panel.enabled = enabled;

        CUtilities.SetActiveRecursively(panel.gameObject, enabled);
    }

    /// <summary>
    /// Moving forward sets the Hud's local z to -1. Moving back sets it to 0 and also clears the
    /// SwitchHud check marks. x and y are kept in both cases.
    /// </summary>
    private void moveHudForward(bool forward)
    {
        Vector3 localPos = m_Hud.transform.localPosition;

        if (forward == true)
        {
            m_Hud.transform.localPosition = new Vector3(localPos.x, localPos.y, -1.0f);
        }
        else
        {
            m_SwitchHud.setAllChecksToUnmarked();
            m_Hud.transform.localPosition = new Vector3(localPos.x, localPos.y, 0);
        }
    }

    /// <summary>
    /// Hides all four action buttons, then shows and enables the one for the mode, makes it
    /// m_buttonAction, shows the target panel and records the mode as the last action. NONE instead
    /// shows the last action greyed. When m_actionButtonEnabled is false, m_buttonAction is
    /// disabled afterwards.
    /// </summary>
    private void setActionButtonMode(HUD_ACTION_BUTTON_MODE newMode)
    {
        CUtilities.logDebug("setting action mode " + newMode);

        CUtilities.SetActiveRecursively(m_btnTalk, false);
        CUtilities.SetActiveRecursively(m_btnAttack, false);
        CUtilities.SetActiveRecursively(m_btnInspect, false);
        CUtilities.SetActiveRecursively(m_btnPickup, false);

        switch (newMode)
        {
            case HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_NONE:
                ActionInUse(false);
                setLastActionButton(m_buttonLastAction);
                break;
            case HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_ATTACK:
                m_buttonAction = m_btnAttack;
                CUtilities.SetActiveRecursively(m_btnAttack, true);
                m_btnAttack.GetComponent<UIImageButton>().isEnabled = true;
                ActivateTargetDisplay(true);
                m_buttonLastAction = HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_ATTACK;
                break;
            case HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_USE:
                m_buttonAction = m_btnPickup;
                CUtilities.SetActiveRecursively(m_btnPickup, true);
                m_btnPickup.GetComponent<UIImageButton>().isEnabled = true;
                ActivateTargetDisplay(true);
                m_buttonLastAction = HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_USE;
                break;
            case HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_INSPECT:
                m_buttonAction = m_btnInspect;
                CUtilities.SetActiveRecursively(m_btnInspect, true);
                m_btnInspect.GetComponent<UIImageButton>().isEnabled = true;
                ActivateTargetDisplay(true);
                m_buttonLastAction = HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_INSPECT;
                break;
            case HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_TALK:
                m_buttonAction = m_btnTalk;
                CUtilities.SetActiveRecursively(m_btnTalk, true);
                m_btnTalk.GetComponent<UIImageButton>().isEnabled = true;
                ActivateTargetDisplay(true);
                m_buttonLastAction = HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_TALK;
                break;
            default:
                break;
        }

        if ((m_buttonAction != null) && (!m_actionButtonEnabled))
        {
            m_buttonAction.GetComponent<UIImageButton>().isEnabled = false;
        }

        m_action_button_mode = newMode;
    }

    /// <summary>
    /// Shows the last used action button disabled and hides the target panel. When there is no last
    /// action, the target panel is shown again only if the player has a target, and m_buttonAction
    /// is pointed at talk. For any other last action, m_buttonAction keeps its previous value.
    /// </summary>
    private void setLastActionButton(HUD_ACTION_BUTTON_MODE lastUsedAction)
    {
        CUtilities.SetActiveRecursively(m_btnTalk, false);
        CUtilities.SetActiveRecursively(m_btnAttack, false);
        CUtilities.SetActiveRecursively(m_btnInspect, false);
        CUtilities.SetActiveRecursively(m_btnPickup, false);

        ActivateTargetDisplay(false);
        switch (lastUsedAction)
        {
            case HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_ATTACK:
                CUtilities.SetActiveRecursively(m_btnAttack, true);
                m_btnAttack.GetComponent<UIImageButton>().isEnabled = false;
                break;
            case HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_INSPECT:
                CUtilities.SetActiveRecursively(m_btnInspect, true);
                m_btnInspect.GetComponent<UIImageButton>().isEnabled = false;
                break;
            case HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_TALK:
                CUtilities.SetActiveRecursively(m_btnTalk, true);
                m_btnTalk.GetComponent<UIImageButton>().isEnabled = false;
                break;
            case HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_USE:
                CUtilities.SetActiveRecursively(m_btnPickup, true);
                m_btnPickup.GetComponent<UIImageButton>().isEnabled = false;
                break;
            case HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_NONE:
                CPlayableCharacter pc = m_game.GetPlayer();
                if (pc != null && pc.GetCharacterTarget() != null)
                {
                    ActivateTargetDisplay(true);
                }
                m_buttonAction = m_btnTalk;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Shows or hides the target status block, then refreshes the target effects in either case.
    /// </summary>
    private void ActivateTargetDisplay(bool active)
    {
        if (active)
        {
            CUtilities.SetActiveRecursively(m_npcStatusRoot, true);
        }
        else
        {
            CUtilities.SetActiveRecursively(m_npcStatusRoot, false);
        }
        UpdateTargetStatusEffect();
    }

    /// <summary>
    /// Passes the target's status effects to the target grid, or null to clear the grid when
    /// nothing is targeted. With no player, nothing changes.
    /// </summary>
    internal void UpdateTargetStatusEffect()
    {
        CCharacter pc = m_game.GetPlayer();

        if (pc != null)
        {
            CCharacter target = pc.GetCharacterTarget();
            if (target != null)
            {
                m_targetStatusEffects.UpdateStatusEffects(target.GetStatusEffects());
                
            }
            else
            {
                m_targetStatusEffects.UpdateStatusEffects(null);
            }
        }
    }

    /// <summary>
    /// Clears m_game's joypad values. Before the game is set, it does nothing.
    /// </summary>
    internal void ResetJoypad()
    {
        if (m_game != null)
        {
            m_game.ClearJoypadValues();
        }
    }

    /// <summary>
    /// enableClickableLayer reads the camera flag, so the camera must be set before it is called.
    /// </summary>
    internal void enableCamera(bool active)
    {
        m_HudCamera.enabled = active;
        enableClickableLayer(active);
    }

    /// <summary>
    /// Switching the layer off always applies; switching it on applies only while the HUD camera is
    /// enabled.
    /// </summary>
    internal void enableClickableLayer(bool active)
    {
        if (!active || m_HudCamera.enabled)
        {
            m_clickableLayer.SetActive(active);
        }
    }

    /// <summary>
    /// Chooses the action button from the selected entity's opinion: -5 gives inspect, -10 use, -1
    /// none, and below 50 attack. At 50 or more it gives talk only when the target's actor has a
    /// conversation ID of 0 or more, and none otherwise. Example: opinion 30 gives attack, and 75
    /// with conversation ID 4 gives talk.
    /// </summary>
    internal void SetHudActionMode()
    {
        int opinion = m_game.GetSelectedOpinion();
        CPlayableCharacter thePlayer = m_game.GetPlayer();

        if (opinion == -5)
        {
            setActionButtonMode(HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_INSPECT);
        }
        else if (opinion == -10)
        {
            setActionButtonMode(HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_USE);
        }
        else if (opinion == -1)
        {
            setActionButtonMode(HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_NONE);
        }
        else if (opinion < 50)
        {
            setActionButtonMode(HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_ATTACK);
        }
        else
        {
            bool hasConversation = false;

            CCharacter targetCharacter = null;

            if (thePlayer != null)
            {
                targetCharacter = thePlayer.GetCharacterTarget();
            }
            
            if (targetCharacter != null && targetCharacter.GetModelController() != null)
            {
                CActor actor = targetCharacter.GetModelController().m_Actor;
                if (actor != null && actor.m_conversation_id >= 0)
                {
                    hasConversation = true;
                }
            }

            if (hasConversation)
            {
                setActionButtonMode(HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_TALK);
            }
            else
            {
                setActionButtonMode(HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_NONE);
            }
        }
    }

    /// <summary>
    /// Queues a popup. UpdateHudNotifications shows it once the popups ahead of it have had their
    /// time.
    /// </summary>
    public void addNotification(NOTIFICATION_TYPE notification_type, string in_text)
    {
        m_pendingNotifications.Add(new NotificationStub(notification_type, in_text));
    }

    /// <summary>
    /// Shows the popup with the sprite for the type and the given text. It plays the notify sound
    /// for every type except level-up, and restarts the display timer.
    /// </summary>
    public void SetUpNotificationNotification(NOTIFICATION_TYPE notification_type, string in_text)
    {
        m_objNotifyPopup.SetActive(true);

        HW_SOUND_EFFECT_ID SEi = HW_SOUND_EFFECT_ID.HW_SEI_NOTIFY;

        string texName = string.Empty;

        switch (notification_type)
        {
            case NOTIFICATION_TYPE.ABILITY:
            {
                texName = "popup_ability";
                break;
            }
            case NOTIFICATION_TYPE.ACHIEVEMENT:
            {
                texName = "popup_achievement";
                break;
            }
            case NOTIFICATION_TYPE.INVENTORY:
            {
                texName = "popup_inventory";
                break;
            }
            case NOTIFICATION_TYPE.LEVELUP:
            {
                texName = "popup_levelup";
                break;
            }
            case NOTIFICATION_TYPE.MAP:
            {
                texName = "popup_map";
                break;
            }
            case NOTIFICATION_TYPE.NONE:
            {
                texName = string.Empty;
                break;
            }
            case NOTIFICATION_TYPE.PVPRANK:
            {
                texName = "popup_pvprank";
                break;
            }
            case NOTIFICATION_TYPE.PVPRATING:
            {
                texName = "popup_pvprating";
                break;
            }
            case NOTIFICATION_TYPE.QUEST:
            {
                texName = "popup_quests";
                break;
            }
        }

        if ((m_objNotifyPopup != null) &&
        (m_objNotifyPopup.GetComponentInChildren<UISprite>() != null) &&
        (m_objNotifyPopup.GetComponentInChildren<UILabel>() != null))
        {
            m_objNotifyPopup.GetComponentInChildren<UISprite>().spriteName = texName;
            m_objNotifyPopup.GetComponentInChildren<UILabel>().text = in_text;
        }

        if (notification_type != NOTIFICATION_TYPE.LEVELUP)
        {
            SoundInfo PopupSound = new SoundInfo(this.m_objNotifyPopup, SEi, 0, GENDER.GENDER_BOTH, 0);
            EventManager.instance.QueueEvent(new CHEvent(CelticHeroesEvent.PlaySound, PopupSound));
        }
        m_notificationStartTime = m_game.m_controller.SystemcurrentTimeSeconds();
    }

    /// <summary>
    /// Shows the level-up notice, and also the social notice when either social sharing setting is
    /// on.
    /// </summary>
    internal void levelUpNotification()
    {
        m_objNotifyLevel.SetActive(true);
        m_SwitchHud.setNotifyShouldBeActive(true);
        if (m_game.m_controller.m_settings.m_facebookPostForLevel || m_game.m_controller.m_settings.m_tweetForLevel)
        {
            m_objNotifySocial.SetActive(true);
        }
        else
        {
            m_objNotifySocial.SetActive(false);
        }

    }

    /// <summary>
    /// Pulses the level panel alpha between 0.2 and 1 using alpha = 0.2 + 0.8 × sin(π × elapsed /
    /// 2.5). At 1.25 elapsed the alpha is 1. When the fraction reaches 1 the counter restarts, so
    /// each cycle begins again at 0.2.
    /// </summary>
    internal void fadeNotifyLevel()
    {
        UIPanel tmpPanel = m_pnlLevel.GetComponent<UIPanel>();
        m_FadeAnimDuration += m_game.GetGameTick();
        float fade = (float)(m_FadeAnimDuration / m_animationTotalTime);
        float sinAngle = Mathf.Sin(Mathf.PI * fade);
        sinAngle = 0.2f + (sinAngle * 0.8f);
        if (fade >= 1.0f)
        {
            m_FadeAnimDuration = 0.0f;
        }
        tmpPanel.alpha = sinAngle;
    }

    /// <summary>
    /// Shows queued popups one at a time. Once NOTIFICATION_DURATION has passed since the last
    /// start, the oldest queued notice replaces the popup and resets the start time, so the second
    /// check fails and the popup stays up. With an empty queue, the popup's audio is removed and it
    /// is hidden. Example: a popup started at 100 is replaced or closed at 103.1.
    /// </summary>
    public void UpdateHudNotifications()
    {
        if ((m_pendingNotifications.Count > 0) || m_objNotifyPopup.activeSelf)
        {
            double currentTime = m_game.m_controller.SystemcurrentTimeSeconds();
            
            if (currentTime > m_notificationStartTime + NOTIFICATION_DURATION)
            {
                if (m_pendingNotifications.Count > 0)
                {
                    NotificationStub tmpNotification = m_pendingNotifications[0];

                    SetUpNotificationNotification(tmpNotification.m_notificationType, tmpNotification.m_inText);
                    m_pendingNotifications.Remove(tmpNotification);
                }
            }
            
            if (currentTime > m_notificationStartTime + NOTIFICATION_DURATION)
            {
                if (m_objNotifyPopup.activeSelf)
                {
                    CSoundManager.RemoveAllAudioSourcesFromObject(m_objNotifyPopup);
                    m_objNotifyPopup.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the slot icons for the slot manager's current set. Old icons are destroyed first,
    /// and the texture atlas is refilled before any new CIcon is created.
    /// </summary>
    internal void buildCurrentHudPage()
    {
        //remove old sprites
        for (int i = 0; i < m_SlotIcons.Count; i++)
        {
            m_SlotIcons[i].Destroy();
        }
        m_SlotIcons.Clear();

        FillAtlasManager(); 

        CInventory character_inventory = m_game.GetPlayer().CharacterData.GetInventory();

        m_currentSlotSet = m_game.GetSlotManager().GetCurrentSet();

        int screenWidth = (int)(Screen.width - (BOX_SIZE / 2));

        for (int i = 0; i < m_currentSlotSet.GetNumSlotsInSet(); i++)
        {
            // Slots fill columns of four from the right edge going left, with the top row half a
            // box down. With BOX_SIZE 44 and gap 6, slot 5 sits at x = width - 22 - 50 and y = 50
            // + 22 = 72.
            int xLoc = (int)(screenWidth - ((BOX_SIZE + BOX_SEPARATION) * (i / 4)));

            int yLoc = (int)(((i % 4) * (BOX_SIZE + BOX_SEPARATION)) + (BOX_SIZE / 2));
            
            CHudItem hudItem = m_currentSlotSet.GetSlot(i);

            CIcon newIcon = null;

            switch(hudItem.m_itemType)
            {
                case ICON_TYPE.SKILL:
                {
                    CSkill skill = m_game.GetPlayer().getSkillWithID(hudItem.m_serverID);
                    string iconImageName = m_game.GetSkillTemplateManager()
                        .getSkillIconFilenameForSkillID(skill.GetTemplate().GetSkillID());
                    // Drops the last four characters of the icon filename.
                    iconImageName = iconImageName.Substring(0, iconImageName.Length - 4);
                    
                    // Icon indices start at 1000 and add the slot number.
                    newIcon = new CIcon(this, iconImageName, m_pnlHud, string.Empty, 1000 + i,
                        0, skill.GetTemplate().GetSkillID(), ICON_TYPE.SKILL, BOX_SIZE, m_numberFont, true);
                    break;
                }
                case ICON_TYPE.CONSUMABLE:
                {
                    CItem item = character_inventory.getItemFromServerID(hudItem.m_serverID);
                    // A consumable that is no longer in the inventory leaves its slot empty.
                    if (item != null)
                    {
                        string iconImageName = item.m_itemTemplate.getIconImage(
                            m_game.m_thePlayer.CharacterData.GetAppearance().GetGender());
                        newIcon = new CIcon(this, iconImageName, m_pnlHud, string.Empty, 1000 + i,
                            item.m_number, item.m_ServerInventoryID, ICON_TYPE.CONSUMABLE, BOX_SIZE, m_numberFont, true);
                    }
                    break;
                }
            }

            if (newIcon != null)
            {
                newIcon.setPosition(new Vector3((float)xLoc, (float)yLoc, 0.0f));
                m_SlotIcons.Add(newIcon);
            }
        }

        // The left arrow shows after the first set and the right arrow before the last. With 3
        // sets, set 2 hides the right arrow.
        if (m_currentSlotSet.GetSetID() > 0)
        {
            CUtilities.SetActiveRecursively(m_btnSkillsLeftArrow, true);
        }
        else
        {
            CUtilities.SetActiveRecursively(m_btnSkillsLeftArrow, false);
        }

        if (m_currentSlotSet.GetSetID() < (m_game.GetSlotManager().setCount() - 1))
        {
            CUtilities.SetActiveRecursively(m_btnSkillsRightArrow, true);
        }
        else
        {
            CUtilities.SetActiveRecursively(m_btnSkillsRightArrow, false);
        }
    }

    /// <summary>
    /// Finds the slot icon by its image object and ignores clicks on anything else. A consumable is
    /// used only once 10 seconds have passed since m_itemRechargeTime; for example, a use at 100
    /// blocks presses until after 110.
    /// </summary>
    public void IconClicked(GameObject obj)
    {
        CIcon icon = null;

        for (int i = 0; i < m_SlotIcons.Count; i++)
        {
            if (m_SlotIcons[i].m_ImageObject == obj)
            {
                icon = m_SlotIcons[i];
                break;
            }
        }

        if (icon == null)
        {
            return;
        }

        double currentTime = m_game.m_controller.SystemcurrentTimeSeconds();

        if (icon.m_iconType == ICON_TYPE.CONSUMABLE)
        {
            if (m_itemRechargeTime + m_totalItemRechargeTime < currentTime)
            {
                pressedItemButton(icon.m_index, icon.m_server_id, currentTime);
            }
        }
        else if (icon.m_iconType == ICON_TYPE.SKILL)
        {
            pressedSkillButton(icon.m_server_id);
        }
    }

    /// <summary>
    /// Uses the item on the current target, and starts the item cooldown unless the use left the
    /// player dead.
    /// </summary>
    private void pressedItemButton(int in_index, int in_serverID, double in_currentTime)
    {
        int invServerID = in_serverID;

        CPlayableCharacter pc = m_game.GetPlayer();
        CCharacter npc = null;
        CItem item = null;
        if (pc != null)
        {
            npc = pc.GetCharacterTarget();
            item = pc.CharacterData.GetInventory().getItemFromServerID(invServerID);
        }

        if ((pc != null) && (item != null))
        {
            pc.UseItem(npc, item);
            if (pc.GetBehaviourState() != CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
            {
                m_itemRechargeTime = in_currentTime;
            }
        }
    }

    /// <summary>
    /// Checks a skill press in order and stops at the first failure: no player, dead or frozen;
    /// unknown skill; skill casting or recharging; skill already current, next or pending; too
    /// little energy; still timing out on the non-pausing game clock; no target for a skill that
    /// needs one; invalid target; weapon requirement met by neither hand. Energy, target and
    /// equipment failures print a system chat line.
    /// </summary>
    private void pressedSkillButton(int skillID)
    {
        int currentSkill = -1;
        int nextSkill = -1;
        int pendingSkill = -1;

        CPlayableCharacter pc = m_game.GetPlayer();
        if (pc != null)
        {
            currentSkill = pc.GetCurrentSkill();
            nextSkill = pc.GetNextSkill();
            pendingSkill = pc.GetPendingSkill();
        }
        if ((pc == null) ||
            (pc.GetBehaviourState() == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD) ||
            pc.getFrozen())
        {
            return;
        }

        CSkill skill = pc.getSkillForID(skillID);
        if (skill == null)
        {
            return;
        }

        if(skill.m_state == CSkill.SKILL_STATE.SKILL_STATE_CAST)
        {
            return;        
        }

        if (skill.m_state == CSkill.SKILL_STATE.SKILL_STATE_CHARGE)
        {
            return;
        }

        if ((skillID == currentSkill) || (skillID == nextSkill) || (skillID == pendingSkill))
        {
            return;
        }

        if (pc.CharacterData.CharacterDetails.GetEnergy() < skill.GetTemplateLevel(false).m_energyCost)
        {
            m_game.AddLine("Not enough energy to cast this skill", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, HW_MESSAGE_TYPE.MESSAGE_SYSTEM);
            return;
        }

        if (skill.isTimingOut(m_game.m_controller.getNonPausingGameTime()))
        {
            return;
        }

        // Self, friendly and group skills fall back to the player, so only the other target types
        // require a selection.
        CSkillTemplate.SKILL_TARGET targetStyle = skill.GetTemplate().GetCastTarget();

        if ((targetStyle != CSkillTemplate.SKILL_TARGET.SKILL_TARGET_SELF)
            && (targetStyle != CSkillTemplate.SKILL_TARGET.SKILL_TARGET_FRIENDLY)
            && (targetStyle != CSkillTemplate.SKILL_TARGET.SKILL_TARGET_GROUP)
            && (pc.GetCharacterTarget() == null))
        {
            m_game.AddLine("No target selected", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, HW_MESSAGE_TYPE.MESSAGE_SYSTEM);
            return;
        }

        CCharacter target = null;

        if (targetStyle == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_SELF)
        {
            target = pc;
        }
        else
        {
            target = m_game.GetPlayer().GetCharacterTarget();

            if ((null == target) ||
                (pc.IsEnemyOf(target) && (targetStyle == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_FRIENDLY)))
            {
                target = pc;
            }
            else if ((targetStyle == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_GROUP)
                && (pc.IsInPartyWith(target) == false))
            {
                target = pc;
            }
        }


        bool isValidTarget = skill.GetTemplate().GetIsValidTarget(pc, target);

        if (!isValidTarget)
        {
            target = null;
            string message = "Invalid Target for " + skill.GetTemplate().m_name;
            m_game.AddLine(message, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, HW_MESSAGE_TYPE.MESSAGE_SYSTEM);
            return;
        }

        // The main hand is tested first, and the off hand only when the main hand fails. An empty
        // hand is tested as ITEM_SUB_TYPE_NONE.
        CCharacter player = pc;
        CInventory playerInventory = player.CharacterData.GetInventory();
        ITEM_SUB_TYPE mainHandItemSubType = ITEM_SUB_TYPE.ITEM_SUB_TYPE_NONE;
        if (playerInventory.m_EquipedItems[(int)INVENTORY_INDEX.II_WEAPON_MAIN_HAND] != null)
        {
            CItem mainHandItem = playerInventory.m_EquipedItems[(int)INVENTORY_INDEX.II_WEAPON_MAIN_HAND];
            CItemTemplate mainHandItemTemplate = mainHandItem.m_itemTemplate;
            if (mainHandItemTemplate != null)
            {
                mainHandItemSubType = (ITEM_SUB_TYPE)mainHandItemTemplate.m_subtype;
            }
        }

        isValidTarget = skill.GetTemplate().EquipmentPassesRequirement(mainHandItemSubType);

        if (!isValidTarget)
        {
            ITEM_SUB_TYPE offHandItemSubType = ITEM_SUB_TYPE.ITEM_SUB_TYPE_NONE;
            CItem offHandItem = playerInventory.m_EquipedItems[(int)INVENTORY_INDEX.II_WEAPON_OFF_HAND];
            if (offHandItem != null)
            {
                CItemTemplate offHandItemTemplate = offHandItem.m_itemTemplate;
                if (offHandItemTemplate != null)
                {
                    offHandItemSubType = (ITEM_SUB_TYPE)offHandItemTemplate.m_subtype;
                }
            }

            isValidTarget = skill.GetTemplate().EquipmentPassesRequirement(offHandItemSubType);
        }

        if (!isValidTarget)
        {
            string message = "Invalid Equipment for " + skill.GetTemplate().m_name;
            m_game.AddLine(message, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, HW_MESSAGE_TYPE.MESSAGE_SYSTEM);
            return;
        }

        // this is to make sure the skill icon doesn't stay flipped if press before next skill button is up
        if (skill.GetTemplate().m_skillID != player.GetNextSkill())
        {
            skill.SetIsProcessing(true);
            player.UseSkill(target, skillID);
            CUtilities.logDebug("set timeout: " + skill.GetTimeout());
        }
    }

    public void IconDragged(GameObject obj)
    { }

    public void IconDragged(GameObject obj, Vector2 dragAmount)
    {
        
    }

    public void IconUp(GameObject obj)
    {
        
    }

    public void IconPressed(GameObject obj)
    { }

    public Material BackgroundMaterial
    {
        get { return null; }
    }

    /// <summary>
    /// Every sprite name returns the single atlas built by FillAtlasManager.
    /// </summary>
    public Texture2DAtlasManager GetAtlasForSprite(string texName)
    {
        return m_iconAtlasManager;
    }

    /// <summary>
    /// Builds a fresh texture atlas from the current slot set: the box background first, then one
    /// name per slot, each loaded from Icons/ with the given shader. A skill filename loses its
    /// last four characters only when it is longer than four, and a missing skill filename becomes
    /// empty.
    /// </summary>
    private void FillAtlasManager()
    {
        m_iconAtlasManager = null;
        m_iconAtlasManager = new Texture2DAtlasManager();
        List<string> textureNames = new List<string>();

        CSlotSet currentSlotSet = m_game.GetSlotManager().GetCurrentSet();
        for (int i = 0; i < currentSlotSet.GetNumSlotsInSet(); i++)
        {
            CHudItem hudItem = currentSlotSet.GetSlot(i);
            string iconImageName = null;
            switch (hudItem.m_itemType)
            {
                case ICON_TYPE.SKILL:
                    {
                        CSkill skill = m_game.GetPlayer().getSkillWithID(hudItem.m_serverID);
                        iconImageName = m_game.GetSkillTemplateManager().getSkillIconFilenameForSkillID(skill.GetTemplate().GetSkillID());
                        if (iconImageName == null)
                        {
                            iconImageName = string.Empty;
                        }
                        if (iconImageName.Length > 4)
                        {
                            iconImageName = iconImageName.Substring(0, iconImageName.Length - 4);
                        }
                        break;
                    }
                case ICON_TYPE.CONSUMABLE:
                    {
                        CItem item = m_game.GetPlayer().CharacterData.GetInventory().getItemFromServerID(hudItem.m_serverID);
                        if (item != null)
                        {
                            iconImageName = item.m_itemTemplate.getIconImage(m_game.m_thePlayer.CharacterData.GetAppearance().GetGender());
                        }

                        break;
                    }
            }
            textureNames.Add(iconImageName);
        }

        List<string> texturesToUpload = new List<string>();

        // Want the background square at the start
        texturesToUpload.Add("inv_rightboxiconbg");

        // Then add the icons
        texturesToUpload.AddRange(textureNames);

        for (int i = 0; i < texturesToUpload.Count; i++)
        {
            m_iconAtlasManager.AddTextureNameToLoadList("Icons/" + texturesToUpload[i]);
        }

        m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");
    }

    /// <summary>
    /// Applies a state change to a skill shown on the current page: any state with a non-zero
    /// numeric value disables its icon, and zero enables it. The state is stored on the skill only
    /// when an icon was found, so skills not on the page keep their old state.
    /// </summary>
    internal void StartSkillProcess(CSkill theSkill, CSkill.SKILL_STATE theState)
    {
        if (theSkill == null)
        {
            return;
        }

        int skillID = theSkill.GetTemplate().GetSkillID();
        bool foundSkill = false;

        m_currentSlotSet = m_game.GetSlotManager().GetCurrentSet();

        for (int i = 0; (i < m_SlotIcons.Count) && (foundSkill == false); i++)
        {
            CIcon icon = m_SlotIcons[i];

            if ((icon != null) && (icon.m_iconType == ICON_TYPE.SKILL)
                && (icon.m_server_id == skillID))
            {
                if ((int)theState != 0)
                {
                    icon.setEnabled(false);
                }
                else
                {
                    icon.setEnabled(true);
                }

                foundSkill = true;
            }
        }

        if (foundSkill)
        {
            theSkill.m_state = theState;
        }
    }

    /// <summary>
    /// Closes the popup of the other status grid, so only one popup is open at a time.
    /// </summary>
    internal void StatusPopupOpened(StatusEffectGrid statusGrid)
    {
        if (m_playerStatusEffects != null && m_playerStatusEffects != statusGrid)
        {
            m_playerStatusEffects.CloseActivePopup();
        }

        if (m_targetStatusEffects != null && m_targetStatusEffects != statusGrid)
        {
            m_targetStatusEffects.CloseActivePopup();
        }
    }

    /// <summary>
    /// A disabled joystick and compass are drawn at half alpha.
    /// </summary>
    internal void JoypadEnabled(bool enabled)
    {
        if (enabled)
        {
            m_imgJoystick.alpha = 1.0f;
            m_imgCompass.alpha = 1.0f;
        }
        else
        {
            m_imgJoystick.alpha = 0.5f;
            m_imgCompass.alpha = 0.5f;
        }
        m_JoystickEnabled = enabled;
    }

    internal void JoypadEnablePosX(bool enabled)
    {
        m_JoystickPosXEnabled = enabled;
    }

    internal void JoypadEnablePosY(bool enabled)
    {
        m_JoystickPosYEnabled = enabled;
    }

    internal void JoypadEnableNegX(bool enabled)
    {
        m_JoystickNegXEnabled = enabled;
    }

    internal void JoypadEnableNegY(bool enabled)
    {
        m_JoystickNegYEnabled = enabled;
    }

    /// <summary>
    /// Dims the action background and re-applies m_buttonLastAction, so the button shown by
    /// setActionButtonMode picks up the new enabled flag.
    /// </summary>
    internal void ActionButtonEnabled(bool enabled)
    {
        if (enabled)
        {
            m_imgBtnBackground.alpha = 1.0f;
        }
        else
        {
            m_imgBtnBackground.alpha = 0.5f;
        }
        m_actionButtonEnabled = enabled;
        setActionButtonMode(m_buttonLastAction);
    }

    internal void ActionInUse(bool enabled)
    {
        if (enabled)
        {
            m_imgBtnBackground.spriteName = "hud_dpad_button_on";
        }
        else
        {
            m_imgBtnBackground.spriteName = "hud_dpad_button";
        }
    }

    /// <summary>
    /// Toggles the image-button component on both page arrows, and the flag that updateSkillIcon
    /// reads to grey every skill.
    /// </summary>
    internal void skillsEnabled(bool enabled)
    {
        if (m_btnSkillsRightArrow != null)
        {
            UIImageButton button = m_btnSkillsRightArrow.GetComponent<UIImageButton>();
            button.enabled = enabled;
        }
        if (m_btnSkillsLeftArrow != null)
        {
            UIImageButton button = m_btnSkillsLeftArrow.GetComponent<UIImageButton>();
            button.enabled = enabled;
        }
        m_skillsEnabled = enabled;
    }

    /// <summary>
    /// Flashes player status icons whose effects are about to run out. The flash is |sin(2π ×
    /// frac(time / 4))|, peaking at 1 every 2 seconds; time 1 gives 1 and time 2 gives 0. An icon
    /// flashes when its effect has a duration and fewer than 30 seconds, and less than a quarter of
    /// the duration, remain. A 60 second effect flashes from 15 seconds left, a 200 second one from
    /// 30.
    /// </summary>
    private void fadeCharactersStatusEffects()
    {
        if (m_thePlayer == null)
        {
            return;
        }

        double currentTime = m_game.m_controller.SystemcurrentTimeSeconds();

        const double period = 4.0;
        double time = currentTime / period;
        float arg = (float)(time - System.Math.Floor(time));
        float flashPercentage = (float)System.Math.Sin(2.0 * System.Math.PI * arg);

        if (flashPercentage < 0)
        {
            flashPercentage *= -1;
        }

        List<CCharacterStatusEffect> effects = m_thePlayer.GetStatusEffects();
        int numEffects = effects.Count;
        for (int i = 0; i < numEffects; ++i)
        {
            CCharacterStatusEffect effect = effects[i];
            CStatusEffectLevel effectLevel = effect.GetEffectLevel();
            // Check that all the required parts of the effect are accessible
            int levelTemplateID = -1;
            double duration = 0;
            if (effectLevel != null)
            {
                levelTemplateID = effectLevel.m_templateID;
                duration = effectLevel.m_duration;
            }
            UIButton toFlash = null;
            // Icons are matched by server ID, and the last match wins.
            for (int n = 0; n < m_playerStatusEffects.getListOfStatusIcons().Count; n++)
            {
                if (m_playerStatusEffects.getIconForStatusEffect(effect).m_server_id ==
                    m_playerStatusEffects.getListOfStatusIcons()[n].m_server_id)
                {
                    toFlash = m_playerStatusEffects.getListOfStatusIcons()[n].getButton();
                }
            }


            if (toFlash == null)
            {
                continue;
            }
            float alpha = 1.0f; // fully opaque

            double timeRemaining = effect.GetExpiryTime() - currentTime;

            if (duration > 0 && timeRemaining < 30 && timeRemaining < duration / 4.0)
            {
                alpha = flashPercentage;
            }

            toFlash.defaultColor = new Color(1.0f, 1.0f, 1.0f, alpha);
            toFlash.UpdateColor(true, true);
        }
    }

    /// <summary>
    /// Applies the same flashing to the selected entity's effects, reaching its character by
    /// treating the selected entity as a model controller.
    /// </summary>
    private void fadeTargetsStatusEffects()
    {
        if (m_game.m_selectedEntity == null)
        {
            return;
        }

        double currentTime = m_game.m_controller.SystemcurrentTimeSeconds();

        const double period = 4.0;
        double time = currentTime / period;
        float arg = (float)(time - System.Math.Floor(time));
        float flashPercentage = (float)System.Math.Sin(2.0 * System.Math.PI * arg);

        if (flashPercentage < 0)
        {
            flashPercentage *= -1;
        }

        List<CCharacterStatusEffect> effects = ((CMD5_ModelController)m_game.m_selectedEntity).Character.GetStatusEffects();
        int numEffects = effects.Count;
        for (int i = 0; i < numEffects; ++i)
        {
            CCharacterStatusEffect effect = effects[i];
            CStatusEffectLevel effectLevel = effect.GetEffectLevel();
            // Check that all the required parts of the effect are accessible
            int levelTemplateID = -1;
            double duration = 0;
            if (effectLevel != null)
            {
                levelTemplateID = effectLevel.m_templateID;
                duration = effectLevel.m_duration;
            }
            UIButton toFlash = null;
            for (int n = 0; n < m_targetStatusEffects.getListOfStatusIcons().Count; n++)
            {
                if (m_targetStatusEffects.getIconForStatusEffect(effect).m_server_id ==
                    m_targetStatusEffects.getListOfStatusIcons()[n].m_server_id)
                {
                    toFlash = m_targetStatusEffects.getListOfStatusIcons()[n].getButton();
                }
            }


            if (toFlash == null)
            {
                continue;
            }
            float alpha = 1.0f; // fully opaque

            double timeRemaining = effect.GetExpiryTime() - currentTime;

            if (duration > 0 && timeRemaining < 30 && timeRemaining < duration / 4.0)
            {
                alpha = flashPercentage;
            }

            toFlash.defaultColor = new Color(1.0f, 1.0f, 1.0f, alpha);
            toFlash.UpdateColor(true, true);
        }
    }



}
