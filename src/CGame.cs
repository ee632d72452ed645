/*
 * Runs the in-zone client. It keeps lightweight server records of mobs (CBasicNPC) and other
 * players (CBasicPC), builds full characters and pickup objects for the ones near the camera, and
 * destroys them again as they move away. It also drives the player, camera, touch and keyboard
 * input, music, menu pages and zone loading. Awake finds scene objects, init builds the managers
 * and the player, and each call to update runs updateGame. Network handlers feed in through
 * methods such as AddMob, UpdateMobPatrol, DealDamage and CorrectPlayerData, while LoadUpZone,
 * LoadLVL and unloadLevelResources tear down and rebuild per-zone state across several frames.
 */
#pragma warning disable 0219

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lidgren.Network;
using UnityEngine;

/// <summary>
/// Holds all per-zone state in instance fields, and unloadLevelResources is what empties them when
/// the player changes zone, so any new per-zone list has to be cleared there as well.
/// </summary>
internal class CGame : MonoBehaviour
{
    public CGame()
    {
    }

    /// <summary>
    /// Upper limit on the camera distance m_maxZoom; updateCamera clamps anything larger back to
    /// it. It is static and writable, so any code can change the limit for every later frame.
    /// </summary>
    internal static float MAX_CAMERA_RANGE = 5.4f;
    /// <summary>
    /// Distance the camera jumps to when the zoom drops below MIN_CAMERA_RANGE. At 0.001 the camera
    /// sits almost on the pivot above the player, and updateCamera's fade then sets the player
    /// model's alpha to 0.
    /// </summary>
    internal static float FIRST_PERSON_RANGE = 0.001f;
    /// <summary>
    /// Count of flags Awake appends to m_pending, one for each of the four PENDING values.
    /// </summary>
    private const int NUM_PENDS = 4;
    
    /// <summary>
    /// Value the combat-music timer gets at the moment combat music starts; the next in-combat
    /// frame overwrites it with HW_COMBAT_MUSIC_COUNT_IN.
    /// </summary>
    private const int HW_COMBAT_MUSIC_TIME_OUT = 20;
    /// <summary>
    /// Seconds of continuous combat needed before combat music starts, and seconds it lingers after
    /// combat ends. UpdateMusic holds the timer at this value while out of combat with area music
    /// on, and while in combat with combat music on. Example: with 0.05 s ticks, about 400
    /// in-combat frames pass before the switch.
    /// </summary>
    private const int HW_COMBAT_MUSIC_COUNT_IN = 20;
    
    internal const float HW_C_GAME_HIGH_TERRAIN_MIN_RANGE = 20f;
    /// <summary>
    /// Scales terrain fog in setDrawDistance: m_fogFar and m_highDetailMaxRange are 20 +
    /// drawDistance * 210, so a draw distance of 0.5 gives 125.
    /// </summary>
    internal const float HW_C_GAME_HIGH_TERRAIN_MAX_RANGE = 210f;
    private const float HW_C_GAME_HIGH_PLAYER_MIN_RANGE = 10f;
    /// <summary>
    /// Together with HW_C_GAME_HIGH_PLAYER_MIN_RANGE this gives the other-player visible radius in
    /// setDrawDistance, 10 + drawDistance * 45, which is then squared. A drawDistance of 1 gives 55
    /// units, or 3025 squared. The min value also seeds m_fogFarObject.
    /// </summary>
    private const float HW_C_GAME_HIGH_PLAYER_MAX_RANGE = 45f;
    /// <summary>
    /// Mobs use the same shape: visible radius 10 + drawDistance * 45, squared and capped at
    /// HW_C_GAME_CHARACTER_MAX_DELETION_VAL.
    /// </summary>
    private const float HW_C_GAME_HIGH_MOB_MIN_RANGE = 10f;
    private const float HW_C_GAME_HIGH_MOB_MAX_RANGE = 45f;
    /// <summary>
    /// Squared 2D distance (40 units) inside which a mob, other player or pickup gets a full
    /// in-world object. Objects are only destroyed past HW_C_GAME_CHARACTER_MAX_DELETION_VAL (60
    /// units). Anything between 40 and 60 therefore keeps whatever state it had, and an object
    /// standing on a single boundary is not created and destroyed over and over.
    /// </summary>
    private const float HW_C_GAME_CHARACTER_MIN_DELETION_VAL = 1600f;
    /// <summary>
    /// Squared 2D distance (60 units) beyond which loaded mobs, other players and pickups are
    /// destroyed. setDrawDistance also caps both visible-distance squares at this value, so no
    /// visibility radius reaches past the point where the object is destroyed.
    /// </summary>
    private const float HW_C_GAME_CHARACTER_MAX_DELETION_VAL = 3600f;
    private const float HW_C_GAME_CHARACTER_MIN_DELETION_VAL_LE = 900f;
    private const float HW_C_GAME_CHARACTER_MAX_DELETION_VAL_LE = 2500f;
    private const float HW_C_GAME_HIGH_MOB_DELETION_RANGE_BUFFER = 500.0f;
    private const float HW_C_GAME_HIGH_PLAYER_DELETION_RANGE_BUFFER = 500.0f;
    private const float HW_C_GAME_HIGH_OBJECTS_MIN_RANGE = 10f;
    /// <summary>
    /// Scales object fog: setDrawDistance sets m_fogFarObject to 10 + drawDistance * 200 and
    /// m_fogNearObject to eight ninths of that.
    /// </summary>
    private const float HW_C_GAME_HIGH_OBJECTS_MAX_RANGE = 200f;
    /// <summary>
    /// Fixed part of the terrain fog distance and of m_highDetailMaxRange in setDrawDistance, so
    /// even a draw distance of 0 leaves 20 units.
    /// </summary>
    private const float HW_C_GAME_HIGH_TERRAIN_FOG_DISTANCE = 20f;

    /// <summary>
    /// Smallest third-person camera distance. Zooming in below it jumps to FIRST_PERSON_RANGE, and
    /// zooming out from first person jumps back to it. In updateCamera the player model fades
    /// linearly between 0.5 units and this distance.
    /// </summary>
    private const float MIN_CAMERA_RANGE = 0.62f;
    private const float DEFAULT_FADE_RANGE = 10.0f;
    /// <summary>
    /// Starting camera distance; Awake resets m_maxZoom to it.
    /// </summary>
    private const float DEFAULT_MAX_ZOOM = 3.0f;

    /// <summary>
    /// Menu pages the game can show. setNextScreen queues one and gotoNextScreen swaps to it after
    /// the fade. A page prefab is loaded for every value except Game, InventoryOptions, Emotes and
    /// Settings.
    /// </summary>
    public enum GameScreen
    {
        Game,
        Inventory,
        Character,
        Quest,
        SkillTree,
        Map,
        Options,
        Abilities,
        ItemShop,
        Help,
        Social,
        Emotes,
        Shop,
        Trade,
        InventoryOptions,
        Settings,
        SocialNetworking,
        Bank,
        Support,
        ComposeMail,
        MailInbox,
        OpenMail,
        Examine
    }

    public enum NOTIFY_TYPE
    {
        NOTIFY_INVENTORY,
        NOTIFY_INVENTORY_WEAPON,
        NOTIFY_INVENTORY_ARMOUR,
        NOTIFY_INVENTORY_OTHER,
        NOTIFY_STATS,
        NOTIFY_ABILITIES,
        NOTIFY_QUEST,
        NOTIFY_MAP,
        NOTIFY_ACHIEVEMENT
    }

    /// <summary>
    /// Kinds of pending social request; Awake gives m_pending one false entry per value.
    /// </summary>
    public enum PENDING
    {
        TRADE,
        FRIEND,
        CLAN,
        GROUP
    }

    /// <summary>
    /// Mobs that currently have a loaded model. They are created from m_basicMobs records, whose
    /// m_mobData then points at them; DestroyMob removes entries here while the record stays.
    /// </summary>
    private List<CNonPlayerCharacter> m_theMobs = new List<CNonPlayerCharacter>();
    /// <summary>
    /// Every mob the server has reported in this zone, near or far. updateMobsAndPlayers walks this
    /// list each frame to decide which mobs get or lose a full model.
    /// </summary>
    private List<CBasicNPC> m_basicMobs = new List<CBasicNPC>();
    /// <summary>
    /// Mobs reported with Immediate priority within range of the player. updateGame loads one per
    /// frame; emptying the queue re-enables the cameras, asks for the loading screen to go and sets
    /// m_ZoneLoadingComplete. updateMobsAndPlayers and UpdateMobPatrol create no low-priority mobs
    /// while the queue is non-empty.
    /// </summary>
    internal Queue<CBasicNPC> m_mobsToLoad = new Queue<CBasicNPC>();
    
    /// <summary>
    /// Full characters for players near the camera; each is the m_FullCharacter of an entry in
    /// m_basicPCs.
    /// </summary>
    private List<COtherPlayerCharacter> m_otherPlayers = new List<COtherPlayerCharacter>();
    private List<CSocialPlayerCharacter> m_partyMembers = new List<CSocialPlayerCharacter>();
    
    /// <summary>
    /// Toggled by the C key in updateInput. While set, updateCamera keeps the player model's alpha
    /// at 0 whatever the camera distance.
    /// </summary>
    private bool m_alwaysHidePC = false;
    /// <summary>
    /// Finger IDs of the touches that drive camera drag and pinch, or -1 when free. updateCamera
    /// clears an ID once getTouchWithFingerID no longer finds it, and promotes the secondary finger
    /// when the primary is lifted.
    /// </summary>
    private int m_primaryTouchFingerID = -1;
    private int m_secondaryTouchFingerID = -1;
    /// <summary>
    /// Finger that started on the compass and now steers movement, or -1.
    /// </summary>
    private int m_joypadFingerID = -1;
    private int m_cameraFingerID = -1;

    /// <summary>
    /// Mouse position from the previous frame. updateCamera stores it every frame, so a
    /// right-button drag rotates by the per-frame pixel delta.
    /// </summary>
    private float m_oldMouseX = 0.0f;
    private float m_oldMouseY = 0.0f;
    /// <summary>
    /// Primary finger position from the previous frame, used for touch camera drags.
    /// </summary>
    private float m_oldTouchX = 0.0f;
    private float m_oldTouchY = 0.0f;
    /// <summary>
    /// False on the first frame of a one-finger drag. That frame only records the starting
    /// position, and rotation begins with the next frame's delta.
    /// </summary>
    private bool draggingCamera = false;

    /// <summary>
    /// Progress through m_levelLoadingBuffer in loadLevel. -2 means the scene has not finished
    /// loading and -1 means the player model is loaded. 0 and up index the next line to parse, and
    /// past the last line the level is finalised.
    /// </summary>
    private int m_levelLoadingLine = -2;

    private Vector3 charPos;

    private float m_maxfogDistance;
    private bool m_moving = false;
    private CharacterController charController;

    private COpenPageInfo m_openingPageData = new COpenPageInfo();

    internal CController m_controller = null;

    private float lastupdate = -1;

    public UIFont m_NumberFont = null;
    public UIFont m_FloatyLabelFont = null;
    
    private CCombatManager m_combatManager;
    private CStatusEffectManager m_statusManager;
    private Notification_HUD m_notifyHUD;

    private TutorialManager m_tutorialManager;
    private TutorialPositionInfoManager m_tutorialUIPositions;

    private bool m_unloadResourcesWhenAble = false;
    
    private double startlevelload = -1;
    private double m_start3ds = -1;
    private double m_end3ds = -1;

    internal CUI_Hud m_hud = null;
    internal List<CSocialPlayerCharacter> m_blockedList = new List<CSocialPlayerCharacter>();
    internal List<CSocialPlayerCharacter> m_friendsList = new List<CSocialPlayerCharacter>();
    private CUI_Switcher m_switch = null;
    private CHUDSlotManager m_hudSlotManager;
    internal List<CBasicPC> m_basicPCs = new List<CBasicPC>();

    private List<IBasicEntity> m_entitiesAttackingPlayers = new List<IBasicEntity>();
    private List<IBasicEntity> m_entitiesAttackingMobs = new List<IBasicEntity>();

    public List<bool> m_pending = new List<bool>();
    /// <summary>
    /// Squared 2D distance from the camera inside which a loaded mob is shown. It starts at 1600
    /// and setDrawDistance recomputes it. Mobs between this and the destroy distance stay loaded
    /// but hidden.
    /// </summary>
    private float m_mobVisibleDistanceSQR = HW_C_GAME_CHARACTER_MIN_DELETION_VAL;
    /// <summary>
    /// Same threshold for other players' full characters.
    /// </summary>
    private float m_otherPlayerVisibleDistanceSQR = HW_C_GAME_CHARACTER_MIN_DELETION_VAL;

    private List<CSocialPlayerCharacter> m_globalSocialList = new List<CSocialPlayerCharacter>();
    private CClan m_playersClan;
    private bool m_primaryTouchDown = false;
    private bool m_secondaryTouchDown = false;
    private bool m_joypadDown = false;
    private int m_currentNonPlayerCharacterLoading = 0;
    /// <summary>
    /// Lines of the zone's level text, split with empty lines removed. It is set when loading
    /// begins and cleared once the level is finalised.
    /// </summary>
    private String[] m_levelLoadingBuffer = null;
    private int m_3dsLoaderPos = 0;

    /// <summary>
    /// Set by SocialListsUpdated and consumed once by updateGame. updateGame then refreshes party
    /// icons, recomputes each zone player's relationship and notifies the social page.
    /// </summary>
    private bool m_socialListsUpdated = false;
    
    /// <summary>
    /// When false, updateCamera discards camera rotation input in that direction; for example
    /// m_CameraNegXEnabled false zeroes any negative horizontal drag. These flags affect mouse and
    /// touch drags only, not the joypad.
    /// </summary>
    private bool m_CameraPosXEnabled = true;
    private bool m_CameraPosYEnabled = true;
    private bool m_CameraNegXEnabled = true;
    private bool m_CameraNegYEnabled = true;

    /// <summary>
    /// Read from the level's OCCLUSION_OPTIONAL line. When true, enableCameras leaves occlusion
    /// culling off unless the device specification forces it on.
    /// </summary>
    private bool m_occlusionOptional = false;

    private ShopData m_shopData = new ShopData();
    internal int m_tradeCharacterID = -1;


    
    private CMailbox m_playerMail = null;

    private HW_CHAT_BOX_CHANNEL m_previousChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL;

    /// <summary>
    /// Game time of the last position message; updateGame sends again once
    /// m_timeBetweenPositionUpdates has passed. It is reset to 0 when a level finishes loading.
    /// </summary>
    double m_lastUpdateSentTime = 0;
    /// <summary>
    /// Time of the last zone-changing server correction, recorded by CorrectPlayerData and read
    /// through GetTimeAtLastServerPositionCorrection.
    /// </summary>
    double m_timeAtLastServerPositionCorrection = 0;

    /// <summary>
    /// Screen-space compass centre, recomputed every frame in updateGame from the HUD compass
    /// position.
    /// </summary>
    public float COMPASS_CENTRE_X = 0.0f;
    public float COMPASS_CENTRE_Y = 0.0f;

    internal CMapManager m_mapManager = null;
    /// <summary>
    /// Combat-music state for UpdateMusic: whether combat music is on, plus a countdown in seconds
    /// of game tick time.
    /// </summary>
    private bool m_combatMusicPlaying = false;
    private double m_combatMusicTimer = 0;
    private String m_combatMusicName;

    /// <summary>
    /// Live projectiles. updateGame updates them each frame and removes any whose update returns
    /// false, after it has reported back and been destroyed.
    /// </summary>
    internal List<CProjectileSpellEffect> m_projectiles = new List<CProjectileSpellEffect>();
    /// <summary>
    /// Selectable 3D entities in the zone: loaded mob and player model controllers and visible
    /// pickups. Anything removed from here must also stop being m_selectedEntity, and each removal
    /// path in this class checks for that.
    /// </summary>
    private List<C3DEntity> m_activeEntities = new List<C3DEntity>();
    private List<CClickableObject> m_visibleSpawnedItems = new List<CClickableObject>();
    /// <summary>
    /// Every pickup the server has spawned in the zone. An entry's m_clickableObject exists only
    /// while the player is close; checkSpawnedItemVisibility creates and destroys it.
    /// </summary>
    internal List<CClickableObjectLoc> m_spawnedItems = new List<CClickableObjectLoc>();
    /// <summary>
    /// Player position at the last pickup range check; updateSpawnedItems repeats the range checks
    /// only when the player has moved away from it.
    /// </summary>
    private Vector3 m_lastItemSpawnLocationCheck = Vector3.zero;
    
    private CTextureSet m_damageSplashes;
    /// <summary>
    /// Actor for each loaded mob, added by CreateMob and removed by DestroyMob.
    /// </summary>
    private List<CActor> m_Actors = new List<CActor>();

    public int UI_SCREEN_EXIT_X = 0;

    /// <summary>
    /// Instances created by detailLoaded.
    /// </summary>
    private List<GameObject> m_DetailASEs = new List<GameObject>();

    /// <summary>
    /// False while a zone loads and set at the end of loadLevel. updateCamera, updateInput,
    /// DealDamage and CancelDamage do nothing until it is true.
    /// </summary>
    public bool m_loadComplete = false;
    internal CMobTemplateManager m_mobTemplateManager;
    internal CPlayableCharacter m_thePlayer;
    
    /// <summary>
    /// Async scene load started by loadLevel; later loadLevel calls wait for isDone before parsing
    /// the level text.
    /// </summary>
    private AsyncOperation m_loadLevelOperation;
    internal Color m_fogColour = new Color();
    internal Color m_envDiffuseColour = new Color();
    internal Color m_envAmbientColour = new Color();

    /// <summary>
    /// Terrain renderers kept out of the quad tree. They are distance-tested each time the camera
    /// moves, and only when a low-end terrain set also exists.
    /// </summary>
    private List<RenderChild> m_FloorRenderChildren = new List<RenderChild>();
    /// <summary>
    /// Renderers under 'terrain root le', tested from the device's landscape LOD distance out to
    /// 1500 units.
    /// </summary>
    private List<RenderChild> m_LEFloorRenderChildren = new List<RenderChild>();

    public UIAtlas m_atlas = null;
    
    /// <summary>
    /// Set when the queue of immediately loaded mobs empties. Until then updateMobsAndPlayers and
    /// AddOtherPlayerCharacter create no other-player characters.
    /// </summary>
    public bool m_ZoneLoadingComplete = false;

    public SOCIAL_LIST m_lastSocial = SOCIAL_LIST.All;

    /// <summary>
    /// Update-loop time of the last periodic resource unload; updateGame repeats the unload every
    /// 120 seconds.
    /// </summary>
    internal double m_lastCleanup = 0;
    /// <summary>
    /// Destination zone and zone point chosen by ZonePointCollisionUpdate when travel is allowed;
    /// -1 until then.
    /// </summary>
    public int m_nextZone = 0;
    public int m_nextZonePoint = 0;
    /// <summary>
    /// Set by setDrawDistance to the same value as m_fogFar.
    /// </summary>
    public float m_highDetailMaxRange = 0;

    private CResourceManager m_ResourceManager;
    private CSpawnIconInfoManager m_SpawnIconInfoManager;
    internal CSkillEffectConfigManager m_SkillEffectConfigManager;
    private CZoneDesc m_currentZone;
    internal int m_currentZoneID = -1;

    private bool m_loaded = false;
    private CCharacterDetails m_CharacterDetails;

    /// <summary>
    /// Player position, copied each frame after the camera update.
    /// </summary>
    public float m_xpos;
    public float m_ypos;
    public float m_zpos;
    private Vector3 m_lastPlayerPos;

    /// <summary>
    /// Camera yaw and pitch in degrees. updateCamera keeps yaw within 0..360 and pitch within
    /// -30..30. Yaw also rotates joypad and WASD input, so movement is relative to the camera.
    /// </summary>
    internal float m_yangle = 180.0f;
    internal float m_xangle = 15.0f;

    /// <summary>
    /// Terrain fog distance set by setDrawDistance; m_buildingsFadeStart is derived from it.
    /// </summary>
    private float m_fogFar = 280.0f;
    /// <summary>
    /// Static, so these fade distances are shared by every user of the class. Buildings start
    /// fading 30 units inside m_fogFar, never below 10, and details at a fixed 30.
    /// </summary>
    internal static float m_buildingsFadeStart;
    internal static float m_detailFadeStart;

    private float m_fogNearObject;
    private float m_fogFarObject;

    private double m_travelSpeed = 0;
    private double m_travelAngle = 0;
    /// <summary>
    /// Interval before the next position update. It is 0 at start so the first frame sends
    /// immediately, and updateGame then sets it to 5 seconds. Setting it to 0 forces a send on the
    /// next frame.
    /// </summary>
    internal double m_timeBetweenPositionUpdates = 0;

    private float m_oldcameraOffset = 3.7f;

    /// <summary>
    /// Page controllers for the menu screens. A non-null reference means that page is open.
    /// uiScreenOpen checks these references to freeze the camera, and unloadPreviousScreen destroys
    /// the page and clears its reference.
    /// </summary>
    private CUI_Settings m_UI_Settings;
    internal CUI_Inventory m_UI_Inventory;
    internal CUI_HelpPage m_UI_HelpPage;
    private CUI_InventorySettings m_UI_InventorySettings;
    internal CUI_ItemShop m_UI_ItemShop;
    internal CUI_Map m_UI_Map;
    internal CUI_Character m_UI_Character;
    internal CUI_SkillsPage m_UI_SkillsPage;
    internal CUI_GameOptionsPage m_UI_GameOptionsPage;
    internal CUI_SocialNetwork m_UI_SocialNetworkPage;
    internal CSkillTemplateManager m_skillTemplateManager;

    private CUI_Emotes m_UI_emotesPage;
    internal ShopPage m_UI_Shop;
    internal BankPage m_UI_Bank;
    internal CUI_Trade m_UI_Trade;
    internal UI_MailInbox m_UI_MailInbox;
    internal UI_MailOpen m_UI_MailOpen;
    internal UI_MailCompose m_UI_MailCompose;
    internal CUI_Abilities m_UI_Abilities;
    internal CUI_Social m_UI_Social;
    internal CUI_QuestPage m_UI_QuestPage;
    internal ExamineHUD m_examineScreen;
    internal CUI_SupportRequest m_UI_IG_SupportRequest;
    /// <summary>
    /// Created from the level's ZONE_POINTS line; ZonePointCollisionUpdate asks it which zone point
    /// a trigger object belongs to.
    /// </summary>
    private CZonePointManager m_zonePointManager = null;

    private int frobX;
    private int frobY;
    private int frobW;
    private int frobH;
    private float frobA;

    private float frobTime = -1.0f;
    private int frobButton;
    private int frobFrames;

    internal bool bEquipItemPressed = false;
    internal bool bFoundZoneLastTick = false;

    internal ConversationHUD m_convoScreen = null;


    private CPan m_activeCameraPan = null;

    private List<CCharacter> m_characterList;

    private bool m_currentlyDragging;
    /// <summary>
    /// Game time seen on the previous frame. It is 0 after a load, so the first tick is large and
    /// gets clamped.
    /// </summary>
    private double m_lastGameTime;
    /// <summary>
    /// Seconds since the previous frame, clamped to 0.2. GetGameTick returns it and it is passed to
    /// every character update.
    /// </summary>
    private double m_gameTickTime;
    internal int m_zone;
    private float m_maxFogRange;
    private float m_minFogRange;
    /// <summary>
    /// Screen-switching state: m_nextScreen is the one requested, m_activeScreen is the one shown,
    /// and m_previousScreen is the one to tear down.
    /// </summary>
    private GameScreen m_previousScreen;
    public GameScreen m_activeScreen;
    private GameScreen m_nextScreen;
    private double g_Time;
    private bool bHumanSelected;
    private GameScreen m_lastVisitedInventoryScreen;
    internal bool m_lastSkillPage;
    private GameScreen m_lastVisitedQuestScreen;
    internal int m_lastSelectedQuest;
    private int m_lastSkilltreeButton;
    internal FILTER_TYPE m_lastInventoryButton;
    private int m_lastVisitedMap;
    internal int m_lastSkillPopup;
    internal CInventory m_playersInvent;
    internal QuestHolder m_quests;
    private bool m_pinching;
    /// <summary>
    /// Finger separation in pixels at the last pinch step; the ratio of old to new distance scales
    /// the zoom.
    /// </summary>
    private float m_oldPinchDistance;
    /// <summary>
    /// Total touch movement since the primary finger went down, in the scaled drag units and pinch
    /// pixels updateCamera uses. screenPressed ignores a tap once it exceeds 10.
    /// </summary>
    private float m_dragDistance;

    /// <summary>
    /// Scripted camera movement. While set, updateCamera moves the camera along it and ignores
    /// player input, then clears it when the pan reports finished.
    /// </summary>
    internal CPan ActiveCameraPan
    {
        get { return m_activeCameraPan; }
        set { m_activeCameraPan = value; }
    }

    private GameObject m_HRBinaryASE;
    private GameObject m_BuildingsBinaryASE;
    private GameObject m_ZoneRoot;
    private GameObject m_DirectionalLightObject;
    private Light m_DirectionalLight;
    private GameObject m_LRBinaryASE;

    private C3DGroup m_skyDome = null;
    private C3DGroup m_3dsTest = null;

    internal CMissileManager m_MissileManager;

    private Vector3 m_mainCameraPos;
    /// <summary>
    /// Camera position after its collision move. Mob and player load distances are measured from
    /// here, not from the player.
    /// </summary>
    internal Vector3 m_activeCameraPos;

    /// <summary>
    /// Scene parents found in Awake. Loaded characters go under Mobs and Players and pickups under
    /// Collectables.
    /// </summary>
    private GameObject m_MobsAndPlayersRoot = null;
    private GameObject m_ZoneObjectsRoot = null;
    private GameObject m_GameObjectsRoot = null;
    private GameObject m_CollectablesRoot = null;
    private GameObject m_ParticlesRoot = null;
    private GameObject m_InstancedRoot = null;
    /// <summary>
    /// Selection ring prefab, loaded once in Awake, and the single instance of it currently
    /// attached to the selected character, if any.
    /// </summary>
    private GameObject m_SelectionCircleMaster = null;
    private GameObject m_SelectionCircle = null;
    private GameObject m_DamageRoot = null;
    private GameObject m_Collisions = null;

    private Shader m_standardShader = null;

    private int m_numberOfActiveTouches = 0;
	private static Touch m_testTouch = default(Touch);
    private int m_dragStartX;
    private int m_dragStartY;

    /// <summary>
    /// Where the joypad finger first touched. Stick deflection is measured from this point, not
    /// from the compass centre.
    /// </summary>
    private float m_joypadTouchdownX;
    private float m_joypadTouchdownY;

    /// <summary>
    /// The currently selected entity, plus the previous and latest entities passed to
    /// SelectEntityWithIndex. When those two match, the second tap triggers the action button.
    /// </summary>
    internal C3DEntity m_selectedEntity = null;
    private C3DEntity m_newSelectedEntity = null;
    private C3DEntity m_lastSelectedEntity = null;

    internal CHUDSlotManager GetSlotManager()
    {
        return m_hudSlotManager;
    }

    /// <summary>
    /// m_cameraController is the CharacterController on the camera. updateCamera moves the camera
    /// through it so geometry stops the camera short of its full distance.
    /// </summary>
    internal Camera m_gameCamera = null;
    private CharacterController m_cameraController = null;

    /// <summary>
    /// MAX_PCS from game_config: how many other players near the camera may have full characters.
    /// updateMobsAndPlayers counts them nearest first; with 0 it creates none and destroys any it
    /// meets.
    /// </summary>
    private int m_maxNearbyPCs = 0;
    /// <summary>
    /// MAX_PARTICLES from game_config, also pushed to the controller's emitters; -1 until read.
    /// </summary>
    private int m_maxParticles = -1;
    /// <summary>
    /// Camera position at the last renderer distance test. updateGame skips the tests while the
    /// camera has not moved, and setDrawDistance sets this to zero to force a new pass.
    /// </summary>
    private Vector3 m_lastCameraPos = Vector3.zero;
    private bool m_tutorialMode = false;
    /// <summary>
    /// Spatial tree of building, detail, prop and particle renderers. It is built at the end of
    /// loadLevel and dropped on unload, and any method that resets renderers needs it built.
    /// </summary>
    private CRendererQuadTreeNode m_rootRenderQuadTree;
    /// <summary>
    /// Shadow strength from the level file; 0.66 unless SHADOW_STRENGTH overrides it.
    /// </summary>
    private float m_shadowStrength = 0;
    /// <summary>
    /// Area music, set from AREA_MUSIC, which plays again once combat music times out.
    /// </summary>
    internal String m_areaMusicFilename;
    /// <summary>
    /// LIGHT_WEIGHTS from the level file: how many of the nearest key lights updateLighting blends.
    /// </summary>
    private int m_lightWeights;
    /// <summary>
    /// Network time of the last full light reorder.
    /// </summary>
    private double m_lastLightSort = 0.0;
    private bool m_outdoors = false;

    private bool bStartShop = false;
    
    internal void SetClan(CClan newClan)
    {
        m_playersClan = newClan;
    }

    internal CSkillTemplateManager GetSkillTemplateManager()
    {
        return m_skillTemplateManager;
    }

    /// <summary>
    /// These getters return the live lists, not copies, so changes made by callers affect the
    /// game's own state.
    /// </summary>
    internal List<CBasicNPC> GetBasicMobs()
    {
        return m_basicMobs;
    }

    internal List<CBasicPC> GetAllPCList()
    {
        return m_basicPCs;
    }

    internal List<CSocialPlayerCharacter> GetFriendsList()
    {
        return m_friendsList;
    }

    internal List<CSocialPlayerCharacter> GetBlockedList()
    {
        return m_blockedList;
    }

    internal List<CSocialPlayerCharacter> GetPartyMembers()
    {
        return m_partyMembers;
    }

    internal List<CSocialPlayerCharacter> GetGlobalSocialList()
    {
        return m_globalSocialList;
    }
    internal CStatusEffectManager GetStatusManager()
    {
        return m_statusManager;
    }

    internal CClan GetClan()
    {
        return m_playersClan;
    }

    /// <summary>
    /// Camera-relative axes; before a camera is found they fall back to fixed vectors.
    /// </summary>
    internal Vector3 GetUpVector()
    {
        if (m_gameCamera != null)
        {
            return m_gameCamera.transform.up;
        }
        return new Vector3(0, 1, 0);
    }
    internal Vector3 GetRightVector()
    {
        if (m_gameCamera != null)
        {
            return m_gameCamera.transform.right;
        }
        return new Vector3(-1, 0, 0);
    }
    internal Vector3 GetForwardVector()
    {
        if (m_gameCamera != null)
        {
            return m_gameCamera.transform.forward;
        }
        return new Vector3(0, 0, 1);
    }

    internal HW_CHAT_BOX_CHANNEL PreviousChatChannel
    {
        get { return m_previousChatChannel; }
        set { m_previousChatChannel = value; }
    }

    internal QuestHolder GetQuestHolder()
    {
        return m_quests;
    }

    internal GameObject DamageRoot
    {
        get { return m_DamageRoot; }
    }

    internal Shader StandardShader
    {
        get { return m_standardShader; }
    }

    internal List<IBasicEntity> EntitiesAttackingPlayers
    {
        get { return m_entitiesAttackingPlayers; }
    }

    internal List<IBasicEntity> EntitiesAttackingMobs
    {
        get { return m_entitiesAttackingMobs; }
    }

    internal ShopData CurrentShopData
    {
        get { return m_shopData; }
    }

    internal TutorialManager MasterTutorialManager
    {
        get { return m_tutorialManager; }
    }

    internal TutorialPositionInfoManager MasterTutorialUIInfoManager
    {
        get { return m_tutorialUIPositions; }
    }

    internal bool CameraPosXEnabled
    {
        get { return m_CameraPosXEnabled; }
        set { m_CameraPosXEnabled = value; }
    }

    internal bool CameraPosYEnabled
    {
        get { return m_CameraPosYEnabled; }
        set { m_CameraPosYEnabled = value; }
    }

    internal bool CameraNegXEnabled
    {
        get { return m_CameraNegXEnabled; }
        set { m_CameraNegXEnabled = value; }
    }

    internal bool CameraNegYEnabled
    {
        get { return m_CameraNegYEnabled; }
        set { m_CameraNegYEnabled = value; }
    }

    /// <summary>
    /// Runs when the component loads. It finds the camera and controller, sets every field to its
    /// starting value, builds the damage root, and keeps the shared HUD objects alive across the
    /// zone scene loads that loadLevel starts.
    /// </summary>
    void Awake()
    {
        CUtilities.logDebug("awake game");
        m_gameCamera = GameObject.Find("gameCamera").GetComponent<Camera>();

        // Colour correction curves are switched on only on Android.
        if (Application.platform == RuntimePlatform.Android)
            ((ColorCorrectionCurves)(m_gameCamera.GetComponent<ColorCorrectionCurves>())).enabled = true;

        m_cameraController = m_gameCamera.GetComponent<CharacterController>();

        // GameObject.Find returns null when ControllerObject is missing, so GetComponent throws.
        // The handler still builds the HUD but returns early, leaving all later setup undone.
        try
        {
            m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();
            m_controller.m_game = this;
            
            m_hud = new CUI_Hud(this);
        }
        catch (Exception)
        {
            m_hud = new CUI_Hud(this);
            return;
        }
        
        // m_controller.m_game was set to this just above, so this fills this object's own
        // m_pending with one false flag per PENDING value.
        for (int i = 0; i < NUM_PENDS; i++)
        {
            m_controller.m_game.m_pending.Add(false);
        }

        UI_SCREEN_EXIT_X = 35;
        m_loaded = false;
        m_lastSocial = SOCIAL_LIST.All;
        m_combatMusicTimer = 0;
        m_currentZoneID = -1;
        
        m_activeScreen = GameScreen.Game;
        m_nextScreen = m_activeScreen;
        m_lastGameTime = 0;
        m_lastSkillPopup = -1;
        m_currentlyDragging = false;
        
        bFoundZoneLastTick = false;

        m_dragStartX = 0;
        m_dragStartY = 0;

        m_lastSkillPage = true;

        // -1 means no zone transfer has been chosen.
        m_nextZonePoint = m_nextZone = -1;
        frobA = 0.0f;

        frobTime = -1.0f;
        frobFrames = 0;

        m_numberOfActiveTouches = 0;

        bStartShop = false;

        m_currentNonPlayerCharacterLoading = 0;

        m_yangle = 180.0f;
        m_xangle = 15.0f;

        m_fogFar = 280.0f;
        // Initial object fog: near is two thirds of 280, about 186.7, and far is 2 beyond it.
        // setDrawDistance replaces both once a level loads.
        m_fogNearObject = m_fogFar * 2 / 3;
        m_fogFarObject = m_fogNearObject + 2;
        m_oldcameraOffset = 3.7f;

        m_zone = 0;

        m_travelSpeed = 0;
        m_gameTickTime = 0;

        bHumanSelected = false;

        m_lastVisitedInventoryScreen = GameScreen.Inventory;
        m_lastVisitedQuestScreen = GameScreen.Quest;
        m_lastInventoryButton = FILTER_TYPE.ARMOUR;
        m_lastSkilltreeButton = 0;
        m_lastVisitedMap = 0;
        m_lastSelectedQuest = -1;

        m_timeBetweenPositionUpdates = 0;
        m_lastUpdateSentTime = 0;

        m_loadComplete = false;

        m_mobVisibleDistanceSQR = HW_C_GAME_CHARACTER_MIN_DELETION_VAL;
        m_otherPlayerVisibleDistanceSQR = HW_C_GAME_CHARACTER_MIN_DELETION_VAL;

        m_socialListsUpdated = false;

        m_maxNearbyPCs = 0;
        m_combatMusicPlaying = false;
        m_pinching = false;
        m_maxZoom = DEFAULT_MAX_ZOOM;
        m_timeAtLastServerPositionCorrection = 0;
        m_maxParticles = -1;

        g_Time = m_controller.SystemcurrentTimeSeconds();

        // Default fog colour with zero alpha; unloadLevelResources restores the same values.
        m_fogColour[0] = 0.7529412f;
        m_fogColour[1] = 0.8352941f;
        m_fogColour[2] = 0.8745098f;
        m_fogColour[3] = 0.0f;

        m_envAmbientColour[0] = m_envAmbientColour[1] = m_envAmbientColour[2] = 0.8f;
        m_envAmbientColour[3] = 1.0f;

        m_envDiffuseColour[3] = m_envDiffuseColour[2] = m_envDiffuseColour[1] = m_envDiffuseColour[0] = 1.0f;

        // These lookups use full scene paths, and any path that is missing leaves its field null.
        m_MobsAndPlayersRoot = GameObject.Find("GameController/Game Objects/Mobs and Players");
        m_ZoneObjectsRoot = GameObject.Find("GameController/Game Objects/Zone Objects");
        m_GameObjectsRoot = GameObject.Find("GameController/Game Objects");
        m_CollectablesRoot = GameObject.Find("GameController/Game Objects/Collectables");
        m_ParticlesRoot = GameObject.Find("GameController/Game Objects/Particles");
        m_InstancedRoot = GameObject.Find("GameController/Game Objects/Instanced");
        // Parent for damage display objects, created here and placed under Game Objects when that
        // object exists. It uses layer 11, the only layer screenPressed's raycast tests.
        m_DamageRoot = new GameObject();
        m_DamageRoot.name = "Damage";
        if (m_GameObjectsRoot != null)
        {
            m_DamageRoot.transform.parent = m_GameObjectsRoot.transform;
        }
        m_DamageRoot.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        m_DamageRoot.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        m_DamageRoot.layer = 11;
        m_standardShader = Shader.Find("Unlit/Transparent Colored");

        m_playerMail = new CMailbox(m_controller);

        // Keeps the controller, HUD and switcher objects alive when LoadLevelAsync replaces the
        // scene for a new zone.
        DontDestroyOnLoad(GameObject.Find("GameController"));
        DontDestroyOnLoad(GameObject.Find("Hud"));
        DontDestroyOnLoad(GameObject.Find("Switch"));

        // Loaded once; SelectEntityWithIndex instantiates a copy for each selection.
        m_SelectionCircleMaster = (GameObject)CUtilities.loadResourceImmediate(typeof(GameObject), "Particles/Character/Selection Circle.prefab"); ;
    }

    /// <summary>
    /// Builds the managers and the player, and must run before the first update, which uses them.
    /// The combat manager is created before the player so the player can be given it.
    /// loadGameConfig runs after the player exists and before the missile and skill effect
    /// managers.
    /// </summary>
    internal void init()
    {
        m_ResourceManager = m_controller.m_resourceManager;
        
        m_statusManager = new CStatusEffectManager(this);
        m_mapManager = new CMapManager();
        m_areaMusicFilename = string.Empty;
        m_combatMusicName = "music_combat";

        m_playersClan = new CClan();
        // Clan ID -1 stands for no clan.
        m_playersClan.SetClanID(-1);

        m_combatManager = new CCombatManager(this);

        m_thePlayer = new CPlayableCharacter(m_controller);
        
        
        m_thePlayer.SetCombatManager(m_combatManager);
        m_mobTemplateManager = new CMobTemplateManager();
        m_skillTemplateManager = new CSkillTemplateManager();

        m_hudSlotManager = new CHUDSlotManager(this);
        m_tutorialManager = new TutorialManager();

        m_tutorialUIPositions = new TutorialPositionInfoManager();

        m_quests = new QuestHolder(this);
        
        
        m_convoScreen = new ConversationHUD(this);

        // Cached reference to the player's inventory, passed to CheckSlotsStillValid in
        // ItemDataChanged.
        m_playersInvent = m_thePlayer.CharacterData.GetInventory();

        m_SpawnIconInfoManager = new CSpawnIconInfoManager();

        loadGameConfig();
        m_MissileManager = new CMissileManager(this);

        m_SkillEffectConfigManager = new CSkillEffectConfigManager(this);
    }

    /// <summary>
    /// Reads TextFiles/game_config.txt, one 'KEY value' pair per line, split on single spaces.
    /// MAX_PCS caps nearby player characters, and MAX_PARTICLES caps particles here and in the
    /// controller's emitters. Unknown keys and blank lines are skipped. int.Parse throws on a
    /// non-numeric value, and a known key with no value throws on tokens[1].
    /// </summary>
    private void loadGameConfig()
    {
        TextAsset game_config_text = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/game_config.txt");

        using (StringReader reader = new StringReader(game_config_text.text))
        {
            String line;
            while ((line = reader.ReadLine()) != null)
            {
                String[] tokens = line.Split(' ');

                if (tokens[0].Equals("MAX_PCS"))
                {
                    m_maxNearbyPCs = int.Parse(tokens[1]);
                }
                else if (tokens[0].Equals("MAX_PARTICLES"))
                {
                    m_maxParticles = int.Parse(tokens[1]);
                    m_controller.m_Emitters.m_nMaxParticles = m_maxParticles;
                }
                else if (tokens[0].Equals("MD5_DEFAULT_SELECT_RAD"))
                {
                    float radius = float.Parse(tokens[1], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
    }


	/// <summary>
	/// While true, updateInput ignores movement keys and hotkeys.
	/// </summary>
	internal static Boolean KeyboardOpen = false;//If the keyboard is open or not for Android devices
	
	private void Start()
    {
    }

    /// <summary>
    /// Per-frame entry point. Nothing runs while a zone change is pending (m_zonePending not
    /// negative) or before the HUD exists. Keyboard and mouse movement is read only on non-mobile
    /// platforms; touch input is read inside updateCamera.
    /// </summary>
    internal void update()
    {
        if (m_controller != null)
        {
            if (m_controller.m_zonePending < 0 && m_hud != null)
            {
                if (!CUtilities.isMobile())
                {
                    updateInput();
                }
                updateGame();
            }
        }
    }

    /// <summary>
    /// Only the inventory and examine pages need a per-frame update; other screens are left alone.
    /// </summary>
    private void UpdateScreens()
    {
        switch (m_activeScreen)
        {
            case CGame.GameScreen.Inventory:
                if( m_UI_Inventory != null )
                {
                    m_UI_Inventory.UpdatePage();
                }
                break;

            case CGame.GameScreen.Examine:
                if( m_examineScreen != null )
                {
                    m_examineScreen.UpdatePage();
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// One frame of world simulation. Screen switching runs first. Then come the tick, queued mob
    /// loads, music, position sends, combat, HUD, player, camera, characters, conversations, mob
    /// and player streaming, pickups, projectiles, renderer fading, social refresh, page updates
    /// and periodic resource unloading, in that order. The player updates before the camera so the
    /// camera follows this frame's position.
    /// </summary>
    private void updateGame()
    {
        gotoNextScreen();

        double systemCurrentTimeSeconds = m_controller.SystemcurrentTimeSeconds();

        if (m_controller == null)
        {
            return;
        }
        double time = m_controller.getGameTime();

        // The tick is the game-time delta, capped at 0.2 s so a hitch does not make characters
        // jump. After a load m_lastGameTime is 0, so a first delta of, say, 35 s becomes 0.2.
        m_gameTickTime = time - m_lastGameTime;

        if (m_gameTickTime > 0.2)
        {
            m_gameTickTime = 0.2;
        }

        m_lastGameTime = time;
       
        // Losing the login sends the controller back to the menu and skips the rest of the frame.
        if (!m_controller.m_networkManager.m_loggedIn)
        {
            m_controller.setState(CController.ControllerState.Menu);
            return;
        }

        // Loads one queued Immediate mob per frame, spreading the work of zone entry. The last one
        // re-enables both cameras, flags the loading screen for removal and marks the zone as
        // loaded, which lets other players' characters be created.
        if (m_mobsToLoad.Count > 0)
        {
            CBasicNPC basicNPC = m_mobsToLoad.Dequeue();
            CNonPlayerCharacter newMob = CreateMob(basicNPC, CBGLoadingTask.Priority.Immediate);
            basicNPC.m_mobData = newMob;
            m_unloadResourcesWhenAble = false;

            if (m_mobsToLoad.Count == 0)
            {
                enableCameras(true, true);
                m_controller.DestroyLoadingScreenRequired = true;

                m_ZoneLoadingComplete = true;
            }
        }

        UpdateMusic();
        // Position updates go out when the interval has passed: immediately on the first frame,
        // then every 5 seconds of game time.
        if (m_lastGameTime - m_lastUpdateSentTime > m_timeBetweenPositionUpdates)
        {
            m_thePlayer.SendPositionUpdate();
            m_lastUpdateSentTime = m_lastGameTime;
            m_timeBetweenPositionUpdates = 5f; 
        }

        if (m_combatManager != null)
        {
            m_combatManager.Update(this);
        }

        Vector3 prevPlayerPos = new Vector3(m_xpos, m_ypos, m_zpos);

        m_hud.Update();
        m_hud.UpdateHudNotifications();

        // x is the compass's local x offset added to half the screen width; y is the full screen
        // height plus half the local y. Example: a 1280x720 screen with the compass at local
        // (-500, -250) gives (140, 595).
        COMPASS_CENTRE_X = m_hud.m_compassRoot.transform.localPosition.x + (Screen.width / 2);
        COMPASS_CENTRE_Y = Screen.height + m_hud.m_compassRoot.transform.localPosition.y / 2;

        m_thePlayer.Update(this, (float)GetGameTick());
        updateCamera();

        

        // Read after updateCamera, which copies the model's position back into the player.
        m_xpos = m_thePlayer.GetPos().x;
        m_ypos = m_thePlayer.GetPos().y;
        m_zpos = m_thePlayer.GetPos().z;

        updateNPCs();
        
        for (int i = 0; i < m_otherPlayers.Count; i++)
        {
            m_otherPlayers[i].Update(this, (float)GetGameTick());
            m_otherPlayers[i].Move(this, (float)GetGameTick());
        }

        // A talk request started by TalkToPlayerTarget becomes a conversation once the player, not
        // attacking, is within 3 units (2D) of the target. The joypad is reset and movement
        // stopped first.
        if (m_thePlayer.GetTalkingState() && !m_thePlayer.GetAttackState())
        {
            CCharacter targetedEntity = m_thePlayer.GetCharacterTarget();

            if (targetedEntity != null && C3DMath.Magnitude2D(m_thePlayer.GetPos() - targetedEntity.GetPos()) < 3.0f)
            {
                m_hud.ResetJoypad();
                m_thePlayer.SetMovementSpeed(0);

                StartConversation();
            }
        }

        updateMobsAndPlayers();

        updateSpawnedItems();

        m_SkillEffectConfigManager.update();

        // Walks backwards so RemoveAt does not shift projectiles not yet visited. A projectile
        // whose update returns false reports back and is destroyed.
        for (int i = m_projectiles.Count-1; i >= 0; i--)
        {
            if (!m_projectiles[i].update())
            {
                m_projectiles[i].ReportBack();
                m_projectiles[i].Destroy();
                m_projectiles.RemoveAt(i);
            }
        }

        // Renderer fading is recomputed only when the camera has moved. Quad-tree nodes within the
        // building fade start plus 3 units of the camera's x,z are tested.
        if (m_lastCameraPos != m_gameCamera.gameObject.transform.position)
        {
            testRendererList(m_rootRenderQuadTree, m_gameCamera.gameObject.transform.position, new Vector2(m_gameCamera.gameObject.transform.position.x, m_gameCamera.gameObject.transform.position.z), m_buildingsFadeStart + 3.0f);

            // Terrain switching runs only when a low-end terrain set exists. Normal terrain is
            // tested over 0 to the device's landscape LOD, and low-end terrain from that LOD out
            // to 1500.
            float cameraFar = CController.m_SelectedDeviceSpecification.m_landscapeLOD;
            if (m_LEFloorRenderChildren.Count > 0)
            {
                for (int i = 0; i < m_FloorRenderChildren.Count; i++)
                {
                    m_FloorRenderChildren[i].testDistanceLandscape(m_gameCamera.gameObject.transform.position, 0.0f, cameraFar);
                }
                for (int i = 0; i < m_LEFloorRenderChildren.Count; i++)
                {
                    m_LEFloorRenderChildren[i].testDistanceLandscape(m_gameCamera.gameObject.transform.position, CController.m_SelectedDeviceSpecification.m_landscapeLOD, 1500.0f);
                }
            }

            m_lastCameraPos = m_gameCamera.gameObject.transform.position;
        }

        // Processes a social refresh requested through SocialListsUpdated once, then clears the
        // flag.
        if (m_socialListsUpdated)
        {
            m_hud.UpdatePartyMemberHUDGroupIcons();
            SetUpSocialConnectionsToPlayer();
            m_socialListsUpdated = false;

            if (m_UI_Social != null)
            {
                m_UI_Social.listUpdated();
            }
        }

        UpdateScreens();

        // Every 120 seconds of update-loop time, unused assets are unloaded.
        if (CController.m_UpdateLoopStart - m_lastCleanup > 120f)
        {
            m_lastCleanup = CController.m_UpdateLoopStart;
            CUtilities.unloadUnusedResources();
            m_unloadResourcesWhenAble = false;
        }
    }

    /// <summary>
    /// Visits every node whose bounding circle overlaps a circle of the given range around the
    /// camera's x,z, comparing squared distances so no square root is needed. Example: range 100,
    /// node radius 50, centres 120 apart gives 14400 &lt; 22500, so the node's renderers are tested
    /// and its up to four children visited. At 160 apart (25600) the whole subtree is skipped.
    /// </summary>
    private void testRendererList(CRendererQuadTreeNode node, Vector3 cameraPos, Vector2 centre, float range)
    {
        if ((centre - node.m_boundingCircle.m_centre).sqrMagnitude < (range + node.m_boundingCircle.m_radius) * (range + node.m_boundingCircle.m_radius))
        {
            for (int i = 0; i < node.pObjList.Count; i++)
            {
                node.pObjList[i].testDistance(cameraPos);
            }

            for (int i = 0; i < 4; i++)
            {
                if (node.pChild[i] != null)
                {
                    testRendererList(node.pChild[i], cameraPos, centre, range);
                }
            }
        }
    }

    /// <summary>
    /// Resets every renderer in the tree regardless of distance, recursing into up to four
    /// children. The node is dereferenced without a null check, so the tree must exist.
    /// </summary>
    private void resetRenderers(CRendererQuadTreeNode node)
    {
        for (int i = 0; i < node.pObjList.Count; i++)
        {
            node.pObjList[i].reset();
        }

        for (int i = 0; i < 4; i++)
        {
            if (node.pChild[i] != null)
            {
                resetRenderers(node.pChild[i]);
            }
        }
    }

    /// <summary>
    /// Range checks for pickups run only when the player has moved since the last check; otherwise
    /// only their colour animation advances. Time is network time, the same clock spawnItem passes.
    /// </summary>
    private void updateSpawnedItems()
    {
        double time = NetTime.Now;

        Vector3 playerPos = m_thePlayer.GetPos();

        if (playerPos != m_lastItemSpawnLocationCheck)
        {
            m_lastItemSpawnLocationCheck = playerPos;

            for (int i = 0; i < m_spawnedItems.Count; i++)
            {
                CClickableObjectLoc currentSpawnedItem = m_spawnedItems[i];
                // The returned position is the one passed in, so playerPos does not change across
                // the loop.
                playerPos = checkSpawnedItemVisibility(playerPos, currentSpawnedItem, time);
            }
        }
        else
        {
            for (int i = 0; i < m_spawnedItems.Count; i++)
            {
                CClickableObjectLoc currentSpawnedItem = m_spawnedItems[i];

                if (currentSpawnedItem.m_clickableObject != null)
                {
                    currentSpawnedItem.m_clickableObject.cycleColor(time);
                }
            }
        }
    }

    /// <summary>
    /// Creates a pickup's object when it comes within 40 units (squared 1600) of the player and
    /// destroys it beyond 60 (squared 3600), in 2D. Example: an item 50 units away keeps whichever
    /// state it had. Destroying an object clears the selection if it was selected. Returns
    /// playerPos unchanged.
    /// </summary>
    private Vector3 checkSpawnedItemVisibility(Vector3 playerPos, CClickableObjectLoc spawnedItem, double time)
    {
        float theDistance = C3DMath.Magnitude2DSquared(spawnedItem.m_location - playerPos);
        
        if (spawnedItem.m_clickableObject == null && theDistance < getNPCMinDestroyRange())
        {
            CUtilities.logDebug("Creating new clickable Object " + spawnedItem.m_itemSpawnID);
            CClickableObject currentObject = new CClickableObject(m_CollectablesRoot, spawnedItem.m_itemSpawnID, spawnedItem.m_itemTemplate, spawnedItem.m_location);
            spawnedItem.m_clickableObject = currentObject;
            m_activeEntities.Add(currentObject);
        }

        if (spawnedItem.m_clickableObject != null && theDistance > getNPCMaxDestroyRange())
        {
            CUtilities.logDebug("removing clickable Object " + spawnedItem.m_itemSpawnID);
            // Finds the object in the active entity list, unselects it if needed, destroys its
            // scene objects and stops at the first match.
            for (int i = 0; i < m_activeEntities.Count; i++)
            {
                if (m_activeEntities[i] == spawnedItem.m_clickableObject)
                {
                    if (m_selectedEntity == m_activeEntities[i])
                    {
                        m_selectedEntity = null;
                    }
                    CUtilities.logDebug("deleting active entity");
                    spawnedItem.m_clickableObject.destroyObjects();
                    m_activeEntities.RemoveAt(i);
                    break;
                }
            }
            spawnedItem.m_clickableObject = null;
        }

        if (spawnedItem.m_clickableObject != null)
        {
            spawnedItem.m_clickableObject.cycleColor(time);
        }
        return playerPos;
    }

    private void getSpawnedItemsList(CQuadTreeNode node, List<CQuadTreeObject> newSpawnedItemsList, Vector2 centre, float range)
    {
        if ((centre - node.m_boundingCircle.m_centre).sqrMagnitude < (range + node.m_boundingCircle.m_radius) * (range + node.m_boundingCircle.m_radius))
        {
            newSpawnedItemsList.AddRange(node.pObjList);

            for (int i = 0; i < 4; i++)
            {
                if (node.pChild[i] != null)
                {
                    getSpawnedItemsList(node.pChild[i], newSpawnedItemsList, centre, range);
                }
            }
        }
    }

    /// <summary>
    /// Switches between area music and combat music with a delay in both directions. Out of combat
    /// with area music, and in combat with combat music, the timer is held at 20 s. Entering combat
    /// counts the timer down, and combat music starts once it goes negative. Leaving combat counts
    /// it down, and area music returns once it goes negative. Example: 0.1 s ticks need about 200
    /// frames each way.
    /// </summary>
    private void UpdateMusic()
    {
        bool isInCombat = false;
        if (m_thePlayer != null)
        {
            isInCombat = m_thePlayer.IsInCombat();
        }
    
        if (!m_combatMusicPlaying && isInCombat)
        {
            if (m_combatMusicTimer < 0)
            {
                // Starting combat music sets the timer to HW_COMBAT_MUSIC_TIME_OUT; the next
                // in-combat frame replaces it with HW_COMBAT_MUSIC_COUNT_IN.
                m_combatMusicPlaying = true;
                m_controller.SoundManager.playMusic(m_combatMusicName, true);
                m_combatMusicTimer = HW_COMBAT_MUSIC_TIME_OUT;
            }
            else
            {
                m_combatMusicTimer -= m_gameTickTime;
            }
        }
        else if (isInCombat)
        {
            m_combatMusicTimer = HW_COMBAT_MUSIC_COUNT_IN;
        }
        else if (!isInCombat && m_combatMusicPlaying)
        {
            m_combatMusicTimer -= m_gameTickTime;
            if (m_combatMusicTimer < 0)
            {
                m_combatMusicPlaying = false;
                m_controller.SoundManager.playMusic(m_areaMusicFilename, true);
            }
        }
        else if (!isInCombat && !m_combatMusicPlaying)
        {
            m_combatMusicTimer = HW_COMBAT_MUSIC_COUNT_IN;
        }
    }

    /// <summary>
    /// Opens a conversation with the targeted mob, using the conversation ID from the mob's actor,
    /// or -1 without one. If the conversation screen decides to show: attack and talk end, the
    /// actor and NPC switch to talking, the HUD hides on the game screen, the target's name label
    /// is filled and the player model is hidden. If it does not show, only attack and talk are
    /// stopped.
    /// </summary>
    private void StartConversation()
    {
        CCharacter targetedEntity = m_thePlayer.GetCharacterTarget();
        if (targetedEntity != null && targetedEntity.GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB)
        {
            CMD5_ModelController targetedMD5 = targetedEntity.GetModelController();
            CNonPlayerCharacter targetNPC = (CNonPlayerCharacter)targetedEntity;
            CActor targetActor = targetNPC.GetActor();

            if (targetActor != null)
            {
                m_convoScreen.LoadConversation(targetActor.m_conversation_id);
            }
            else
            {
                m_convoScreen.LoadConversation(-1);
            }

            if (m_convoScreen.bShowWindow)
            {
                m_thePlayer.StopAttacking();
                m_thePlayer.StopTalking();
                targetActor.ChangeAIState(CActor.AI_STATE.AI_STATE_TALK);
                
                m_convoScreen.startConversation(targetNPC);

                if (m_activeScreen == GameScreen.Game)
                {
                    m_hud.showHud(false);
                }

                //Show name tag;
                GameObject playerName = m_convoScreen.m_objConversationTarget.transform.Find("lblConversationTarget").gameObject;

                playerName.GetComponent<UILabel>().text = targetNPC.CharacterData.GetName();

                if (targetedMD5.Character != null)
                {
                    targetActor.ChangeAIState(CActor.AI_STATE.AI_STATE_TALK);
                    targetNPC.SetBehaviourState(CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING);
                    m_convoScreen.m_npcID = targetNPC.getMonsterID();
                }

                targetActor.ChangeAIState(CActor.AI_STATE.AI_STATE_TALK);
                GameObject rootObject = m_thePlayer.GetModelBase().m_rootObject;
                // Destroys every AudioSource component on the player's root object, ending any
                // sound the player model was playing when the conversation opens.
                AudioSource[] audioSources = rootObject.GetComponents<AudioSource>();
                foreach (AudioSource audioSource in audioSources)
                {
                    if (audioSource != null)
                    {
                        Destroy(audioSource);
                    }
                }

                m_thePlayer.Visible = false;
            }
            else
            {
                m_thePlayer.StopAttacking();
                m_thePlayer.StopTalking();
            }
        }
    }

    /// <summary>
    /// Reapplies the name and overhead-symbol settings to all loaded mobs and other players.
    /// Characters created later pick the settings up in CreateMob and CreateOtherPlayerCharacter.
    /// gotoNextScreen calls this when leaving Options with the options page's flag set.
    /// </summary>
    internal void changedSettingsAffectingMobsAndPlayers()
    {
        bool drawNames = m_controller.m_settings.GetShowNames();
        bool drawSymbols = m_controller.m_settings.GetShowSymbols();
        for (int i = 0; i < m_theMobs.Count; i++)
        {
            m_theMobs[i].shouldDrawName(drawNames);
            m_theMobs[i].changeNameSize();
            m_theMobs[i].shouldDrawOverheadSymbol(drawSymbols);
        }
        for (int i = 0; i < m_otherPlayers.Count; i++)
        {
            m_otherPlayers[i].shouldDrawName(drawNames);
            m_otherPlayers[i].changeNameSize();
            m_otherPlayers[i].shouldDrawOverheadSymbol(drawSymbols);
        }
    }

    /// <summary>
    /// Streams mobs and other players in and out around the camera using squared 2D distances from
    /// m_activeCameraPos. Unloaded mobs move along their estimated path and are loaded within 40
    /// units. Loaded mobs beyond 60 are destroyed; otherwise they are shown only between 0.5 units
    /// and the mob visible distance. Players are then handled nearest first under the MAX_PCS cap.
    /// </summary>
    private void updateMobsAndPlayers()
    {
        for (int i = 0; i < m_basicMobs.Count; i++)
        {
            CBasicNPC currentMob = m_basicMobs[i];

            if (currentMob.m_mobData == null)
            {
                // Advances the record's position along its patrol using server time, so a far mob
                // is in the right place when it loads.
                currentMob.updateEstimatedPosition(m_controller.m_networkManager.getServerTime());

                float distance = C3DMath.Magnitude2DSquared(currentMob.m_position - m_activeCameraPos);


                currentMob.m_currentDistance = distance;

                // No low-priority loads happen while the Immediate queue still has entries. A null
                // result (no template) leaves the record unloaded, so the load is tried again next
                // frame.
                if (distance < getNPCMinDestroyRange() && m_mobsToLoad.Count == 0)
                {
                    double start = m_controller.SystemcurrentTimeSeconds();
                    CNonPlayerCharacter newMob = CreateMob(currentMob, CBGLoadingTask.Priority.Low);
                    if (newMob == null)
                    {
                        continue;
                    }
                    else
                    {
                        currentMob.m_mobData = newMob;
                        // Sends the newly built mob toward the patrol end point and time stored in
                        // the record.
                        newMob.SetDestination(currentMob.m_endPos, currentMob.m_direction, currentMob.m_endTime);
                    }
                }
            }
            else if (currentMob.m_mobData != null)
            {
                float distance = C3DMath.Magnitude2DSquared(currentMob.m_position - m_activeCameraPos);


                currentMob.m_currentDistance = distance;

                if (distance > getNPCMaxDestroyRange())
                {
                    double start = m_controller.SystemcurrentTimeSeconds();
                    int mobServerID = currentMob.m_serverID;
                    DestroyMob(currentMob.m_serverID);
                    currentMob.m_mobData = null;
                }
                else
                {
                    // Between the visible distance and 60 units a mob is hidden rather than
                    // destroyed. The lower bound of 0.25 squared hides a mob within half a unit of
                    // the camera.
                    currentMob.m_mobData.Visible = (distance < m_mobVisibleDistanceSQR && distance > 0.25f);
                }
            }
        }

        // Sorted nearest first, so when MAX_PCS is reached the closest players keep their
        // characters. Example with a cap of 3 and visible loaded players at 10, 20, 30 and 35
        // units: the first three are counted and the fourth is destroyed.
        IEnumerable<CBasicPC> playersByDist = m_basicPCs.OrderBy<CBasicPC, float>(p => C3DMath.Magnitude2DSquared(p.m_position - m_activeCameraPos));
        int numberOfNearbyPCsVisible = 0;
        foreach (CBasicPC currentPC in playersByDist)
        {

            float distance = C3DMath.Magnitude2DSquared(currentPC.m_position - m_activeCameraPos);
            // Creates a character only for a visible record inside 40 units, under the cap, and
            // only once zone loading has completed.
            if (currentPC.m_visible&&currentPC.m_FullCharacter == null && distance < HW_C_GAME_CHARACTER_MIN_DELETION_VAL && numberOfNearbyPCsVisible < m_maxNearbyPCs && m_ZoneLoadingComplete)
            {
                COtherPlayerCharacter newPC = CreateOtherPlayerCharacter(currentPC);

                currentPC.m_FullCharacter = newPC;

                numberOfNearbyPCsVisible++;
            }
            else if (currentPC.m_FullCharacter != null)
            {
                // Destroyed when beyond 60 units, over the cap or no longer visible; otherwise
                // counted toward the cap whether shown or hidden.
                if (distance > HW_C_GAME_CHARACTER_MAX_DELETION_VAL||numberOfNearbyPCsVisible >= m_maxNearbyPCs||!currentPC.m_visible)
                {
                    DestroyOtherPlayerCharacter(currentPC.m_serverID);
                    currentPC.m_FullCharacter = null;
                }
                else
                {
                    if (distance < m_otherPlayerVisibleDistanceSQR && distance > 0.25f)
                    {
                        currentPC.m_FullCharacter.Visible = true;
                        numberOfNearbyPCsVisible++;
                    }
                    else
                    {
                        currentPC.m_FullCharacter.Visible = false;
                        numberOfNearbyPCsVisible++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Updates every loaded mob with this frame's clamped tick; unloaded records are advanced in
    /// updateMobsAndPlayers instead.
    /// </summary>
    private void updateNPCs()
    {
        for (int i = 0; i < m_theMobs.Count; i++)
        {
            m_theMobs[i].Update(this, (float)GetGameTick());
            
        }
    }

    /// <summary>
    /// Seconds since the last frame, capped at 0.2.
    /// </summary>
    internal double GetGameTick()
    {
        return m_gameTickTime;
    }

    /// <summary>
    /// Positions the camera each frame. It does nothing before the level has loaded, or while a
    /// menu page, the on-screen keyboard or the chat panel is active. A scripted pan takes
    /// priority, then an open conversation. Otherwise it runs touch bookkeeping, joypad movement,
    /// drag or pinch rotation and zoom, places the camera behind the player with collision, and
    /// fades the player model when the camera gets close.
    /// </summary>
    private void updateCamera()
    {
        if (!m_loadComplete)
            return;

        if( uiScreenOpen() )
            return;

        if (CController.onScreenKeyboard != null && CController.onScreenKeyboard.IsActive()) return;

        if (m_hud != null)
        {
            if (m_hud.m_SwitchHud.m_bChatPanelPressed)
                return;
        }

        // A pan sets position and yaw-then-pitch rotation directly. draggingCamera is cleared so a
        // drag in progress restarts cleanly afterwards.
        if (m_activeCameraPan != null)
        {
            bool finished = m_activeCameraPan.update();

            m_gameCamera.transform.position = m_activeCameraPan.m_CurrentPanPos;

            Quaternion rotationY = Quaternion.AngleAxis(m_activeCameraPan.m_CurrentPanYAngle, Vector3.up);
            Quaternion rotationX = Quaternion.AngleAxis(m_activeCameraPan.m_CurrentPanXAngle, Vector3.right);
            m_gameCamera.transform.localRotation = rotationY * rotationX;

            if (finished)
            {
                m_activeCameraPan = null;
            }
            draggingCamera = false;
        }
        else if (m_convoScreen.bShowWindow)
        {
            // The conversation screen controls the camera while it is open.
            m_convoScreen.update();
            draggingCamera = false;
        }
        else
        {
            GameObject playerModel = m_thePlayer.GetModelController().m_currentModel.m_rootObject;

            Vector3 compassCenter = new Vector3(Screen.width / 2 + m_hud.m_compassRoot.transform.localPosition.x, Screen.height / 2 + m_hud.m_compassRoot.transform.localPosition.y, 0);

            // Index into Input.touches of the joypad finger for this frame, or -1.
            int considerThisTouch = -1;

            // When getTouchWithFingerID returns -1 for the joypad finger, the finger is treated as
            // lifted: movement input is zeroed and the HUD stick recentred.
            if (m_joypadDown)
            {
                considerThisTouch = CUtilities.getTouchWithFingerID(m_joypadFingerID);
                if (considerThisTouch == -1)
                {
                    m_joypadFingerID = -1;
                    m_joypadDown = false;
                    m_thePlayer.ProcessJoyPad(0f, 0f, 0f);
                    m_hud.m_joypadOffset = Vector3.zero;
                }
            }

            // Same check for the primary and secondary camera fingers; losing the primary ends any
            // drag and resets the drag distance.
            int followOne = -1;
            if (m_primaryTouchDown)
            {
                followOne = CUtilities.getTouchWithFingerID(m_primaryTouchFingerID);
                if (followOne == -1)
                {
                    m_primaryTouchDown = false;
                    m_dragDistance = 0;
                    m_primaryTouchFingerID = -1;
                    draggingCamera = false;
                }
            }
            int followTwo = -1;
            if (m_secondaryTouchDown)
            {
                followTwo = CUtilities.getTouchWithFingerID(m_secondaryTouchFingerID);
                if (followTwo == -1)
                {   
                    m_secondaryTouchDown = false;
                    m_dragDistance = 0;
                    m_secondaryTouchFingerID = -1;
                }
            }

            // If only the secondary finger remains it becomes the primary, so a pinch that loses
            // one finger continues as a drag.
            if (!m_primaryTouchDown && m_secondaryTouchDown)
            {
                m_primaryTouchDown = true;
                followOne = followTwo;
                m_primaryTouchFingerID = m_secondaryTouchFingerID;

                m_secondaryTouchDown = false;
                m_secondaryTouchFingerID = -1;
                followTwo = -1;
            }


            // Picks up a new joypad finger: the first touch not used by the camera that lies
            // within half the compass width, scaled by the UI scale, of the compass centre.
            if (!m_joypadDown)
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Touch touch = Input.touches[i];

                    if (i != followOne && i != followTwo)
                    {
                        Vector3 touchPos = new Vector3(touch.position.x, touch.position.y, 0);

                        if ((touchPos - compassCenter).magnitude < m_hud.m_imgCompass.width * CController.m_uiScaling / 2)
                        {
                            m_joypadTouchdownX = touch.position.x;
                            m_joypadTouchdownY = touch.position.y;
                            m_joypadDown = true;
                            m_joypadFingerID = touch.fingerId;
                            considerThisTouch = i;
                            m_testTouch = touch;
                            break;
                        }
                    }
                }
            }

            // Stick deflection is a percentage of 60 pixels, capped at 100. Example: a finger 30
            // px from its touchdown point gives 50%, and 90 px gives 100%. The HUD knob moves by
            // that fraction of a quarter of the compass sprite height.
            if (m_joypadDown)
            {
                Vector2 movement = new Vector2(Input.touches[considerThisTouch].position.x - m_joypadTouchdownX, Input.touches[considerThisTouch].position.y - m_joypadTouchdownY);
                float percentage = 100f * (movement.magnitude / 60);

                if (percentage > 0)
                {
                    if (percentage > 100f)
                    {
                        percentage = 100f;
                    }
                    bool clipped = false;
                    movement.Normalize();
                    Vector3 diffyPlane = new Vector3(movement.x, 0, movement.y);
                    m_hud.m_joypadOffset = movement * (percentage / 100) * m_hud.m_imgCompass.GetComponent<UISprite>().height / 4;

                    // Each disabled direction zeroes both the knob offset and the matching
                    // movement component; JoystickEnabled false zeroes everything.
                    if (!m_hud.JoystickPosXEnabled)
                    {
                        if (m_hud.m_joypadOffset.x > 0)
                        {
                            m_hud.m_joypadOffset.x = 0.0f;
                            diffyPlane.x = 0.0f;
                            clipped = true;
                        }
                    }
                    if (!m_hud.JoystickNegXEnabled)
                    {
                        if (m_hud.m_joypadOffset.x < 0)
                        {
                            m_hud.m_joypadOffset.x = 0.0f;
                            diffyPlane.x = 0.0f;
                            clipped = true;
                        }
                    }
                    if (!m_hud.JoystickPosYEnabled)
                    {
                        if (m_hud.m_joypadOffset.y > 0)
                        {
                            m_hud.m_joypadOffset.y = 0.0f;
                            diffyPlane.z = 0.0f;
                            clipped = true;
                        }
                    }
                    if (!m_hud.JoystickNegYEnabled)
                    {
                        if (m_hud.m_joypadOffset.y < 0)
                        {
                            m_hud.m_joypadOffset.y = 0.0f;
                            diffyPlane.z = 0.0f;
                            clipped = true;
                        }
                    }

                    if( !m_hud.JoystickEnabled )
                    {
                        m_hud.m_joypadOffset.y = 0.0f;
                        m_hud.m_joypadOffset.x = 0.0f;
                        diffyPlane.z = 0.0f;
                        diffyPlane.x = 0.0f;
                        clipped = true;
                    }

                    // The screen-space direction (x right, z up the screen) is turned by the
                    // camera yaw, so pushing up walks away from the camera, then handed to
                    // processJoypad.
                    if (diffyPlane.magnitude > 0)
                    {
                        diffyPlane.Normalize();
                        Quaternion joypadRotationY = Quaternion.AngleAxis(m_yangle, Vector3.up);
                        diffyPlane = joypadRotationY * diffyPlane;
                        diffyPlane = processJoypad(percentage, diffyPlane);
                    }
                }
            }
            
            float horiz = 0;
            float vert = 0;
            // Desktop builds rotate with the right mouse button by the pixel delta since the last
            // frame. The old position is stored every frame, whether or not the button is held.
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                if (Input.GetMouseButton(1) && Input.GetMouseButton(1))
                {
                    vert = Input.mousePosition.y - m_oldMouseY;
                    horiz = Input.mousePosition.x - m_oldMouseX;
                }
                m_oldMouseY = Input.mousePosition.y;
                m_oldMouseX = Input.mousePosition.x;
            }
            else
            {
                if (m_primaryTouchDown)
                {
                    if (!m_secondaryTouchDown)
                    {
                        // One-finger drag: the delta is scaled by screen size so that 450 units
                        // equal a full screen. Example: 128 px across a 1280 px screen gives 45.
                        // The absolute deltas are added to m_dragDistance.
                        if (!draggingCamera)
                        {
                            m_oldTouchX = Input.touches[followOne].position.x;
                            m_oldTouchY = Input.touches[followOne].position.y;
                            draggingCamera = true;
                        }
                        else
                        {
                            horiz = Input.touches[followOne].position.x - m_oldTouchX;
                            vert = Input.touches[followOne].position.y - m_oldTouchY;

                            horiz /= Screen.width;
                            vert /= Screen.height;
                            horiz *= 450;
                            vert *= 450;

                            m_dragDistance += (Math.Abs(horiz) + Math.Abs(vert));

                            m_oldTouchX = Input.touches[followOne].position.x;
                            m_oldTouchY = Input.touches[followOne].position.y;
                            
                        }
                    }
                    else
                    {
                        // A pinch scales the zoom by the ratio of last to current finger distance.
                        // Example: spreading fingers from 100 to 200 px halves a zoom of 3.0 to
                        // 1.5, moving the camera closer.
                        float oldPinchRange = m_maxZoom;
                        float pinchDistance = (Input.touches[followTwo].position - Input.touches[followOne].position).magnitude;

                        if (pinchDistance != 0f)
                        {
                            m_maxZoom = m_maxZoom * m_oldPinchDistance / (pinchDistance);

						    m_dragDistance += Math.Abs(m_oldPinchDistance - pinchDistance);
						    m_oldPinchDistance = pinchDistance;
					    }
					    else
					    {
						    CUtilities.logDebug ("JT_BLUE_TAP_CATCH updateCamera pinchDistance != 0");
					    }
					    
                        // Zooming in below MIN_CAMERA_RANGE jumps straight to first person and
                        // hides the player. Zooming out from first person multiplies 0.001 by the
                        // ratio, which stays below 0.62, so the zoom jumps back to
                        // MIN_CAMERA_RANGE.
                        if (m_maxZoom < oldPinchRange)
                        {
                            if (m_maxZoom < MIN_CAMERA_RANGE && m_maxZoom > FIRST_PERSON_RANGE)
                            {
                                if (m_thePlayer != null)
                                {
                                    if (m_thePlayer.GetModelBase() != null)
                                    {
                                        m_thePlayer.Visible = false;
                                    }
                                }
                                PanToRange(FIRST_PERSON_RANGE);
                                m_maxZoom = FIRST_PERSON_RANGE;
                            }
                        }
                        else if (m_maxZoom > oldPinchRange)
                        {
                            if (m_maxZoom < MIN_CAMERA_RANGE)
                            {
                                PanToRange(MIN_CAMERA_RANGE);
                                m_maxZoom = MIN_CAMERA_RANGE;
                            }
                        }
                    }
                }
            }

            // Axis locks discard rotation in disabled directions.
            if (!m_CameraNegXEnabled && horiz < 0.0f)
                horiz = 0.0f;
            if (!m_CameraPosXEnabled && horiz > 0.0f)
                horiz = 0.0f;
            if (!m_CameraNegYEnabled && vert < 0.0f)
                vert = 0.0f;
            if (!m_CameraPosYEnabled && vert > 0.0f)
                vert = 0.0f;

            // Rotation is scaled by camera sensitivity divided by 0.3, so a sensitivity of 0.3
            // turns one unit of drag into one degree and a 45-unit drag into 45 degrees. The
            // Y-invert setting flips yaw and the X-invert setting flips pitch.
            m_yangle += horiz * m_controller.m_settings.GetCameraSensitivity() / 0.3f * (m_controller.m_settings.GetCameraInvertY()?-1:1);
            m_xangle -= vert * m_controller.m_settings.GetCameraSensitivity() / 0.3f * (m_controller.m_settings.GetCameraInvertX()?-1:1);

            // Pitch is limited to 30 degrees either way.
            if (m_xangle < -30f)
            {
                m_xangle = -30f;
            }
            if (m_xangle > 30f)
            {
                m_xangle = 30f;
            }

            Quaternion rotationY = Quaternion.AngleAxis(m_yangle, Vector3.up);
            Quaternion rotationX = Quaternion.AngleAxis(m_xangle, Vector3.right);

            float maxRange = m_maxZoom;
            float minRange = MIN_CAMERA_RANGE;

            // Any zoom below MIN_CAMERA_RANGE becomes first person and any above MAX_CAMERA_RANGE
            // is clamped, so after this m_maxZoom is either 0.001 or within 0.62..5.4.
            if (m_maxZoom < minRange)
            {
                m_maxZoom = FIRST_PERSON_RANGE;
                maxRange = FIRST_PERSON_RANGE;
            }
            else if (m_maxZoom > MAX_CAMERA_RANGE)
            {
                m_maxZoom = MAX_CAMERA_RANGE;
                maxRange = MAX_CAMERA_RANGE;
            }

            // Wraps yaw by one turn when it leaves 0..360.
            if (m_yangle > 360)
            {
                m_yangle -= 360;
            }
            else if (m_yangle < 0)
            {
                m_yangle += 360;
            }

            // Offset from the pivot: straight back by the zoom distance, then pitched and yawed.
            Vector3 cameraTranslation = new Vector3(0, 0, -maxRange);

            cameraTranslation = rotationY * rotationX * cameraTranslation;

            // The pivot sits 1.8 units above the model root, scaled with the model, and the camera
            // starts there.
            Vector3 newCamPos = playerModel.transform.position + Vector3.up * 1.8f * m_thePlayer.GetModelController().m_scale;

            m_gameCamera.transform.position = newCamPos;

            if( m_thePlayer != null )
            {
                if( horiz != 0.0f || vert != 0.0f )
                {
                    m_thePlayer.CameraChanged(horiz, vert);
                }
            }
            
            // Any exception thrown while moving or aiming the camera is caught and ignored, so the
            // rest of the frame still runs.
            try
            {
                // CharacterController.Move carries the camera from the pivot toward its offset and
                // stops at colliders, so walls pull the camera in. scanColliders makes the camera
                // ignore colliders whose names do not start with '-'.
                m_cameraController.Move(cameraTranslation);
                
                // The player's position is re-read from its model root, which movement has updated
                // this frame.
                m_thePlayer.SetPos(playerModel.transform.position);
                m_gameCamera.transform.LookAt(newCamPos);
                m_activeCameraPos = m_gameCamera.transform.position;
                
                // Fades the player model as the collided camera closes in: alpha 0 within 0.5
                // units, linear between 0.5 and 0.62, full beyond. Example: 0.56 units gives 0.5.
                // Skipped while a conversation is open.
                if (!m_convoScreen.bShowWindow)
                {
                    float targetAlpha = 1;
                    float maximumClose = 0.5f;
                    float distance = (m_activeCameraPos - newCamPos).magnitude;
                    if (distance < maximumClose || m_alwaysHidePC )
                    {
                        targetAlpha = 0;
                    }
                    else if (distance < MIN_CAMERA_RANGE)
                    {
                        targetAlpha = (distance - maximumClose) / (MIN_CAMERA_RANGE - maximumClose);
                    }

                    m_thePlayer.GetModelBase().CameraAlpha = targetAlpha;
                    if (targetAlpha > 0 && m_thePlayer.FullyLoaded)
                    {
                        m_thePlayer.Visible = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Releases the joypad as if its finger had lifted: no finger, zero movement and a centred
    /// knob.
    /// </summary>
    internal void ClearJoypadValues()
    {
        m_joypadFingerID = -1;
        m_joypadDown = false;
        m_thePlayer.ProcessJoyPad(0f, 0f, 0f);
        m_hud.m_joypadOffset = Vector3.zero;
    }

    /// <summary>
    /// Passes horizontal x, forward z and the deflection percentage to the player. Forward-rendered
    /// devices whose shadow level is not Normal also reblend key lights on every movement frame.
    /// Returns the vector unchanged.
    /// </summary>
    private Vector3 processJoypad(float percentage, Vector3 diffyPlane)
    {
        m_thePlayer.ProcessJoyPad(diffyPlane.x, diffyPlane.z, percentage);
		
		if(!CController.m_SelectedDeviceSpecification.m_use_deferred && 
			CController.m_SelectedDeviceSpecification.m_shadowLevel != DeviceSpecification.ShadowLevels.Normal)
			updateLighting();
		return diffyPlane;
    }

    /// <summary>
    /// Rechecks each mob's connection to the player. For any that changed, the map icon is updated
    /// and a loaded mob is told to redraw its floating info.
    /// </summary>
    internal void updateConnectionsForMobs()
    {
        for (int i = 0; i < m_basicMobs.Count; i++)
        {
            if (m_basicMobs[i].updateConnectionToCharacter(this))
            {
                m_hud.UpdateMapIcon(m_basicMobs[i]);
                if (m_basicMobs[i].m_mobData != null)
                {
                    m_basicMobs[i].m_mobData.m_refreshFloatyInfo = true;
                }
            }
        }
    }

    /// <summary>
    /// Sends the emote to the server; nothing is played locally here.
    /// </summary>
    internal void activateEmote(int animationNumber)
    {
        if (m_thePlayer != null)
        {
            m_controller.m_networkManager.SendEmoteMessage(animationNumber);
        }
    }

    /// <summary>
    /// Desktop keyboard control, ignored before the level loads, during conversations and while the
    /// map page is open. W/S and A/D are each exclusive pairs, and the hotkeys share those else-if
    /// chains. PageUp and PageDown therefore work only when neither W nor S is held, and M, I, H
    /// and C only when neither A nor D is.
    /// </summary>
    private void updateInput()
    {
        if (!m_loadComplete)
            return;
        if (m_hud == null)
            return;
        if (showingConversation())
            return;
        if (m_UI_Map != null)
            return;
		
		Quaternion rotationY = Quaternion.AngleAxis(m_yangle, Vector3.up);
        Quaternion rotationX = Quaternion.AngleAxis(m_xangle, Vector3.right);

        Vector3 normVec = Vector3.zero;
        Boolean moving = false;
        // Heading in degrees clockwise from camera forward, used for the HUD knob: W 0, D 90, S
        // 180, A 270. With W held, A gives 315 and D 45; with S held, A gives 225 and D 135.
        float direction = 0;

        if (!m_hud.m_SwitchHud.m_playerToPlayerConversation.m_chatInputShowing && !KeyboardOpen)
        {
            if (Input.GetKey("w"))
            {
                if( m_hud.JoystickPosYEnabled && m_hud.JoystickEnabled )
                {
                    normVec += new Vector3(0, 0, 1);
                    moving = true;
                    
                }
            }
            else if (Input.GetKey("s"))
            {
                if( m_hud.JoystickNegYEnabled && m_hud.JoystickEnabled )
                {
                    normVec += new Vector3(0, 0, -1);
                    moving = true;
                    direction = 180;
                }
            }
            else if (Input.GetKey(KeyCode.PageUp))
            {
                // PageUp and PageDown zoom by 1% per frame held, with the same first-person jumps
                // as a pinch.
                m_maxZoom /= 1.01f;
                if (m_maxZoom < MIN_CAMERA_RANGE && m_maxZoom > FIRST_PERSON_RANGE)
                {
                    if (m_thePlayer != null)
                    {
                        if (m_thePlayer.GetModelBase() != null)
                        {
                            m_thePlayer.Visible = false;
                        }
                    }
                    PanToRange(FIRST_PERSON_RANGE);
                    m_maxZoom = FIRST_PERSON_RANGE;
                }
            }
            else if (Input.GetKey(KeyCode.PageDown))
            {
                m_maxZoom *= 1.01f;
                if (m_maxZoom < MIN_CAMERA_RANGE)
                {
                    PanToRange(MIN_CAMERA_RANGE);
                    m_maxZoom = MIN_CAMERA_RANGE;
                }
            }
            if (Input.GetKey("a"))
            {
                if (m_hud.JoystickNegXEnabled && m_hud.JoystickEnabled)
                {
                    normVec += new Vector3(-1, 0, 0);
                    if (moving)
                    {
                        if (direction == 180)
                        {
                            direction = 225;
                        }
                        else
                        {
                            direction = 315;
                        }
                    }
                    else
                    {
                        direction = 270;
                    }
                    moving = true;
                }
            }
            else if (Input.GetKey("d"))
            {
                if( m_hud.JoystickPosXEnabled && m_hud.JoystickEnabled )
                {
                    normVec += new Vector3(1, 0, 0);
                    if (moving)
                    {
                        if (direction == 180)
                        {
                            direction = 135;
                        }
                        else
                        {
                            direction = 45;
                        }
                    }
                    else
                    {
                        direction = 90;
                    }
                    moving = true;
                }
            }
            else if (Input.GetKey("m"))
            {
                m_controller.m_game.m_hud.m_SwitchHud.setSwitchMenuToActive(true);
                m_controller.m_game.m_hud.ShowPartyMemberHUDGroupIcons(false);
                setNextScreen(GameScreen.Map);
            }
            else if (Input.GetKey("i"))
            {
                m_controller.m_game.m_hud.m_SwitchHud.setSwitchMenuToActive(true);
                m_controller.m_game.m_hud.ShowPartyMemberHUDGroupIcons(false);
                setNextScreen(CGame.GameScreen.Inventory);
            }
            else if (Input.GetKeyUp("h"))
            {
                // GetKeyUp fires once on release, so H toggles both HUD cameras, and C toggles
                // hiding the player, once per press.
                m_hud.m_HudCamera.enabled = !m_hud.m_HudCamera.enabled;
                m_hud.m_SwitchHud.m_SwitchCamera.enabled = !m_hud.m_SwitchHud.m_SwitchCamera.enabled;
            }
            else if( Input.GetKeyUp("c") )
            {
                m_alwaysHidePC = !m_alwaysHidePC;
                m_thePlayer.Visible = !m_alwaysHidePC;
            }
        }

        // The knob is drawn from the previous frame's moving flag, since m_moving is updated only
        // afterwards. Example: direction 90 puts the knob a quarter of the compass height to the
        // right.
        if (m_moving)
        {
            m_hud.m_joypadOffset = m_hud.m_imgCompass.GetComponent<UISprite>().height / 4f * new Vector3((float)Math.Sin((direction / 180) * Math.PI), (float)Math.Cos((direction / 180) * Math.PI), 0);
            
            if( !m_hud.JoystickPosXEnabled )
            {
                m_hud.m_joypadOffset.x = 0.0f;
            }
            if( !m_hud.JoystickPosYEnabled )
            {
                m_hud.m_joypadOffset.y = 0.0f;
            }

            if( !m_hud.JoystickEnabled )
            {
                m_hud.m_joypadOffset = Vector3.zero;
            }
        }
        else
        {
            m_hud.m_joypadOffset = Vector3.zero;
        }
        m_moving = moving;

        // Turned by camera yaw so W moves along the camera's facing. A diagonal vector has length
        // about 1.41 and is passed on at 100% as it is.
        normVec = rotationY * normVec;

        if (moving)
        {
            processJoypad(100, normVec);
        }
        else
        {
            m_thePlayer.ProcessJoyPad(0f, 0f, 0f);
        }
    }
	
    /// <summary>
    /// Target camera distance, changed by pinch and by PageUp/PageDown and clamped in updateCamera.
    /// </summary>
    internal float m_maxZoom = DEFAULT_MAX_ZOOM;
    private void PanToRange(float range)
    {
    }
    
    /// <summary>
    /// Blends the nearest key lights into the single directional light. Every 0.2 s of network
    /// time, all lights get new distances and are reordered by swapping out-of-order neighbours,
    /// with the scan restarting at index 1 after each swap. Between those passes only the first
    /// LIGHT_WEIGHTS lights are updated. Each light is weighted by range over distance squared, and
    /// the directional light moves to the weighted average position, aimed at the player.
    /// </summary>
    private void updateLighting()
    {
        if (m_lights.Count == 0)
        {
            return;
        }

        int numberOfLights = Math.Min(m_lights.Count, m_lightWeights);

        if (NetTime.Now - m_lastLightSort > 0.2f)
        {
            for (int i = 0; i < m_lights.Count; i++)
            {
                m_lights[i].setDistance(m_thePlayer.GetPos());
            }

            for (int i = 0; i < m_lights.Count - 1; i++)
            {
                float distance1 = m_lights[i].m_distance;
                float distance2 = m_lights[i + 1].m_distance;

                if (distance2 < distance1)
                {
                    LightConfig tempLight = m_lights[i];
                    m_lights[i] = m_lights[i + 1];
                    m_lights[i + 1] = tempLight;
                    i = 0;
                }
            }

            m_lastLightSort = NetTime.Now;
        }
        else
        {
            for (int i = 0; i < numberOfLights; i++)
            {
                m_lights[i].setDistance(m_thePlayer.GetPos());
            }
        }

        float[] weights = new float[numberOfLights];

        float totalWeight = 0;
        for (int i = 0; i < numberOfLights; i++)
        {
            // Example: range 10 at 2 units weighs 2.5 and range 10 at 5 units weighs 0.4, so the
            // nearer light gets about 86% of the weight. With LIGHT_WEIGHTS 0 nothing is blended
            // and the light stays at the origin.
            float weight = m_lights[i].m_light.range / (m_lights[i].m_distance * m_lights[i].m_distance);
            weights[i] = weight;
            totalWeight += weight;
        }


        m_DirectionalLightObject.transform.position = Vector3.zero;

        for (int i = 0; i < numberOfLights; i++)
        {
            m_DirectionalLightObject.transform.position += m_lights[i].m_lightObject.transform.position * weights[i] / totalWeight;
        }

        m_DirectionalLightObject.transform.LookAt(m_thePlayer.GetPos());

    }

    /// <summary>
    /// Selects an entity from a tap or a list. The previous and new entities are tracked first, so
    /// selecting the same entity twice in a row runs the action button if it is enabled. Dead
    /// characters and characters over 20 units away are not targeted, and pickups and plain
    /// entities clear the character target. A null or rejected entity resets the whole selection.
    /// Otherwise the entity is marked selected, characters, mobs and NPCs get a selection ring, and
    /// the HUD action mode is refreshed.
    /// </summary>
    internal void SelectEntityWithIndex(C3DEntity entityToSelect, bool takeAction)
    {
        bHumanSelected = true;
        m_lastSelectedEntity = m_newSelectedEntity;
        m_newSelectedEntity = entityToSelect;

        CUtilities.logDebug("select with index");
        // No selection changes happen while a conversation is open, though the new and last
        // entities have already been recorded.
        if (m_convoScreen.bShowWindow)
        {
            return;
        }

        if (entityToSelect != null)
        {
            if (m_selectedEntity != null)
            {
                m_selectedEntity.m_selected = false;
            }
            // The action fires on the second selection of the same entity, before that entity is
            // validated below.
            if (takeAction && (m_lastSelectedEntity == m_newSelectedEntity) && m_hud.m_actionButtonEnabled)
            {
                ActionPressed();
            }

            if (entityToSelect.m_EntityType != C3DEntity.ENTITY_TYPE.ENTITY_3DS_PICKUP && entityToSelect.m_EntityType != C3DEntity.ENTITY_TYPE.ENTITY_NONE)
            {
                if (entityToSelect.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_CHARACTER)
                {
                    CCharacter currentEntity = ((CMD5_ModelController)entityToSelect).Character;
                    if (currentEntity.GetBehaviourState() == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
                    {
                        m_thePlayer.SetCharacterTarget(null);
                        entityToSelect = null;
                        currentEntity = null;
                    }
                    if (currentEntity != null)
                    {
                        Vector3 theDistY = currentEntity.GetPos() - m_thePlayer.GetPos();

                        // 20 units is a 3D distance, unlike the 2D distances used for loading.
                        if (theDistY.magnitude <= 20f)
                        {
                            m_thePlayer.SetCharacterTarget(currentEntity);
                        }
                        else
                        {
                            m_thePlayer.SetCharacterTarget(null);
                            entityToSelect = null;
                        }
                    }
                }
                else if (entityToSelect.m_Actor != null)
                {
                    CActor theActor = entityToSelect.m_Actor;
                    ACTOR_TYPE actorType = theActor.getType();

                    if (actorType == ACTOR_TYPE.ACTOR_TYPE_HUMAN || actorType == ACTOR_TYPE.ACTOR_TYPE_MOB)
                    {
                        CCharacter currentEntity = ((CMD5_ModelController)entityToSelect).Character;
                        if (currentEntity.GetBehaviourState() == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
                        {
                            m_thePlayer.SetCharacterTarget(null);
                            entityToSelect = null;
                            currentEntity = null;
                        }
                        if (currentEntity != null)
                        {
                            Vector3 theDistY = currentEntity.GetPos() - m_thePlayer.GetPos();

                            if (theDistY.magnitude <= 20f)
                            {
                                m_thePlayer.SetCharacterTarget(currentEntity);
                                bHumanSelected = true;
                            }
                            else
                            {
                                entityToSelect = null;
                                bHumanSelected = false;

                                m_thePlayer.SetCharacterTarget(null);
                            }
                        }
                    }
                }
                else
                {
                    // Any other entity without an actor ends talking and attacking and clears the
                    // character target.
                    if (m_thePlayer.GetTalkingState())
                    {
                        m_thePlayer.StopTalking();
                    }

                    if (m_thePlayer.GetAttackState())
                    {
                        m_thePlayer.StopAttacking();
                    }

                    m_thePlayer.SetCharacterTarget(null);
                }
            }
            else
            {
                // Pickups and ENTITY_NONE are not characters, so the target is cleared below.
                bHumanSelected = false;
            }

            if (!bHumanSelected)
            {
                m_thePlayer.SetCharacterTarget(null);
            }

            if (entityToSelect == null)
            {
                ResetSelection();
            }
            else
            {
                entityToSelect.m_selected = true;
                m_selectedEntity = entityToSelect;

                if ((entityToSelect.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_CHARACTER) || (entityToSelect.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_MOB) || (entityToSelect.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_NPC))
                {
                    if (m_SelectionCircle != null)
                    {
                        UnityEngine.Object.Destroy(m_SelectionCircle);
                    }
                    // Only one ring exists: the old one is destroyed and a new one is parented to
                    // the model's primary object, 0.1 above its origin.
                    m_SelectionCircle = (GameObject)UnityEngine.Object.Instantiate(m_SelectionCircleMaster);
                    m_SelectionCircle.transform.parent = ((CMD5_ModelController)m_selectedEntity).m_currentModel.m_primaryObject.transform;
                    m_SelectionCircle.transform.localPosition = new Vector3(0, 0.1f, 0);
                }
                m_hud.SetHudActionMode();
            }
        }
        else
        {
            ResetSelection();
        }
    }
	
	/// <summary>
	/// Clears the player's target, talking, attacking and walk-to-pickup, then the selected entity
	/// and its ring, and refreshes the HUD action button.
	/// </summary>
	internal void ResetSelection()
	{
		if (m_thePlayer != null)
		{
			m_thePlayer.SetCharacterTarget(null);
			m_thePlayer.StopTalking();
			m_thePlayer.StopBehaviorState(CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_ATTACKING);
			m_thePlayer.WalkTowardsObject(null);
		}

		deSelectSelectedEntity();
		
		if (m_hud != null)
		{
			m_hud.SetHudActionMode();
		}
	}

    /// <summary>
    /// Loads a prefab from Resources/Character/Animations and returns the named clip from its
    /// legacy Animation component.
    /// </summary>
    public AnimationClip loadAnimationResource(string filename, string animationName)
    {
        GameObject characterModel = (GameObject)Resources.Load("Character/Animations/" + filename);
        return characterModel.animation.GetClip(animationName);
    }

    internal CPlayableCharacter GetPlayer()
    {
       return m_thePlayer;
    }

    /// <summary>
    /// Stores the position as given but places the model with x and z negated, which is a half turn
    /// about the vertical axis.
    /// </summary>
    internal void setCharPos(Vector3 newPos)
    {
        charPos = newPos;
        m_thePlayer.GetModelController().m_currentModel.m_rootObject.transform.position = new Vector3(-newPos.x, newPos.y, -newPos.z);
    }
    
    private void ClearMobData()
    {
        CUtilities.logDebug("Clear Mob Data");
        for (int i = m_theMobs.Count - 1; i >= 0; i--)
        {
            RemoveMob((int)m_theMobs[i].CharacterData.m_ServerCharacter_id);
        }

        if (m_theMobs.Count > 0)
        {
            CUtilities.logDebug("*******************Not all mobs were removed before zone***************");
        }
    }

    /// <summary>
    /// Registers a mob reported by the server; the record is always added. If the mob is within 40
    /// units of the player (squared 2D), it is either queued for per-frame loading (Immediate
    /// priority) or built now with the given priority. A map icon is added only if none exists yet
    /// for the server ID.
    /// </summary>
    internal void AddMob(int serverID, int monsterID, Vector3 position, Vector2 direction, int opinion, int hitpoints, int energy, int conversation_id, int level, float aggroRange, float scale, CBGLoadingTask.Priority priority)
    {
        CBasicNPC newMob = new CBasicNPC(serverID, monsterID, position, direction, opinion, hitpoints, energy, conversation_id, level, aggroRange, scale, m_controller.m_networkManager.getServerTime());
        newMob.m_SpawnIconInfoCollection = m_SpawnIconInfoManager.getSpawnIconInfoCollection(serverID, monsterID);
        newMob.updateConnectionToCharacter(this);
        m_basicMobs.Add(newMob);

        if (C3DMath.Magnitude2DSquared(m_thePlayer.GetPos() - position) < getNPCMinDestroyRange())
        {
            double start = m_controller.SystemcurrentTimeSeconds();
            if (priority == CBGLoadingTask.Priority.Immediate)
            {
                m_mobsToLoad.Enqueue(newMob);
            }
            else
            {
                CNonPlayerCharacter newMobFull = CreateMob(newMob, priority);
                newMob.m_mobData = newMobFull;
            }
        }

        if (m_hud.GetIconForServerID(serverID, true) == null)
        {
            m_hud.AddMobToIcons(newMob);
        }
    }

    /// <summary>
    /// Forgets a mob entirely: attack lists, map icon, record and loaded model. Only the first
    /// record with that ID is removed.
    /// </summary>
    internal void RemoveMob(int serverID)
    {
        CUtilities.logDebug("remove mob " + serverID);
        for (int i = 0; i < m_basicMobs.Count; i++)
        {
            if (m_basicMobs[i].m_serverID == serverID)
            {
                m_entitiesAttackingMobs.Remove(m_basicMobs[i]);
                m_entitiesAttackingPlayers.Remove(m_basicMobs[i]);
                m_hud.RemoveMobFromIcons(serverID, true);
                m_basicMobs.RemoveAt(i);
                DestroyMob(serverID);
                break;
            }
        }
    }

    void OnMouseUpAsButton()
    {
        CUtilities.logDebug("mouse fdfd fd ");

    }

    
    /// <summary>
    /// Destroys only the loaded model of a mob: its actor, entity entry and selection go. The
    /// CBasicNPC record stays so the mob can be reloaded, and callers clear the record's m_mobData.
    /// </summary>
    private void DestroyMob(int serverID)
    {
        CUtilities.logDebug("destroy mob " + serverID);
        CNonPlayerCharacter targetMob = null;
        
        targetMob = (CNonPlayerCharacter)GetMobForID(serverID);
        if (targetMob != null)
        {
            CActor currentActor = targetMob.GetActor();
            if (currentActor != null)
            {
                for (int i = 0; i < m_Actors.Count; i++)
                {
                    if (m_Actors[i] == currentActor)
                    {
                        m_Actors.RemoveAt(i);
                        break;
                    }
                }
            }
            for (int i = 0; i < m_theMobs.Count; i++)
            {
                if (targetMob == m_theMobs[i])
                {
                    CMD5_ModelController targetMD5 = targetMob.GetModelController();
                    if (targetMD5 != null)
                    {
                        if (m_selectedEntity == targetMD5)
                        {
                            deSelectSelectedEntity();
                        }
                        m_activeEntities.Remove(targetMD5);
                    }
                    m_theMobs[i].DestroyModel();
                    m_theMobs.RemoveAt(i);
                    break;
                }
            }
        }
    }

    private CNonPlayerCharacter CreateMob(int serverID, int monsterID, Vector3 position, int opinion, int hitpoints, int energy, int conversation_id, int level,float scale, int currentHealth, CBGLoadingTask.Priority priority)
    {
        Vector2 direction = new Vector2(0.0f, 1.0f);
        CUtilities.logDebug("monster id=" + monsterID + ",conversation_id=" + conversation_id);
        return CreateMob(serverID, monsterID, position, direction, opinion, hitpoints, energy, conversation_id, level, scale, currentHealth, priority);
    }

    /// <summary>
    /// Builds a full mob from its template and returns null if the monster ID has no template.
    /// Position, direction, health, actor and display settings come from the arguments. The mob is
    /// added to m_theMobs, m_activeEntities and m_Actors.
    /// </summary>
    private CNonPlayerCharacter CreateMob(int serverID, int monsterID, Vector3 position, Vector2 direction, int opinion, int hitpoints, int energy, int conversation_id, int level, float scale, int currentHealth, CBGLoadingTask.Priority priority)
    {
        CMobTemplate template = m_mobTemplateManager.GetTemplateForID(monsterID);

        CMobAppearanceTemplate theMobAppearanceTemplate = null;

        if (template != null)
        {
            CUtilities.logDebug("added monster id=" + monsterID + " name=" + template.Name + " appearance=" + template.GetTemplateID() + " serverid=" + serverID);
            theMobAppearanceTemplate = m_controller.m_ModelIDTemplateManager.getMobAppearanceTemplate(template.GetTemplateID());
        }
        else
        {
            return null;
        }
        CNonPlayerCharacter newMob = new CNonPlayerCharacter(m_controller, monsterID);

        if (theMobAppearanceTemplate != null)
        {
            newMob.CharacterData.SetupFromMobTemplate(theMobAppearanceTemplate); 
            newMob.SetDeathDropDuration(theMobAppearanceTemplate.m_deathDropDuration);
        }

        newMob.CharacterData.m_level = (uint)level;
        newMob.CharacterData.GetAppearance().SetScale(scale);

        newMob.CharacterData.m_ServerCharacter_id = (uint)serverID;
        
        newMob.CharacterData.CharacterYOffset = template.OffsetY;

        // Template names may begin with a bracketed tag. '[Guard]Bob' becomes name 'Bob' with
        // profession 'Guard'. A tag of stars such as '[***]Bob' instead sets power level 3 and no
        // profession. The tag is assumed to start at index 0.
        string name = template.Name;
        string rank = string.Empty;
        int numStarsSuffix = 0;
        if (name.LastIndexOf("]") > 0)
        {
            rank = name.Substring(1, name.LastIndexOf("]") - 1);

            if (rank.IndexOf("*") == 0)
            {
                numStarsSuffix = rank.Length;
                rank = string.Empty;
            }

            name = name.Substring(name.LastIndexOf("]") + 1);
        }
        

        newMob.CharacterData.SetName(name);
        newMob.CharacterData.m_characterProfession = rank;
        newMob.CharacterData.m_powerLevel = numStarsSuffix;
        newMob.SetCombatManager(m_combatManager);
        newMob.LoadModel(m_MobsAndPlayersRoot, m_ResourceManager, CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB, priority);
        newMob.SetRadius(template.GetRange());        
        newMob.CharacterData.CharacterDetails.SetAttackRange(template.GetAttackRange());
        newMob.CharacterData.CharacterDetails.SetAttackSpeed(template.GetAttackSpeed());
        newMob.CharacterData.SetNameType(template.NameType);
        newMob.SetSubType(template.GetWeaponSubtype());
        newMob.GetModelBase().setRootLayer(16);
        newMob.GetModelBase().setDefaultSelectionSize(template.m_selectRadius, template.m_selectHeight);
        newMob.CharacterData.m_mobRace = template.GetMobRace();

        CItem weapon = newMob.CharacterData.GetInventory().m_EquipedItems[5];

        CItemTemplate weaponTemplate = null;
        int weaponSubType = 0;
        if (weapon != null)
        {
            weaponTemplate = weapon.m_itemTemplate;

            if (weaponTemplate != null)
            {
                weaponSubType = weaponTemplate.m_subtype;

            }
        }
        newMob.m_missile_id = template.m_missile_id;
        newMob.m_missile_speed = template.m_missile_speed;

        m_activeEntities.Add(newMob.GetModelController());
        // The model controller returns the position it actually used, and the character takes
        // that.
        Vector3 model_pos = newMob.GetModelController().setPos(position, 0f);
        newMob.SetPos(model_pos);
        newMob.SetDestination(position, direction, 0f);
 
        newMob.SetDirection(direction.x, direction.y);

        m_theMobs.Add(newMob);
        newMob.CharacterData.CharacterDetails.SetMaxHealth(hitpoints);
        newMob.CharacterData.CharacterDetails.SetHealth(hitpoints);

        // The actor links the model controller back to the mob and carries its opinion and
        // conversation ID; StartConversation and GetSelectedOpinion read it.
        CActor currentActor = new CActor(template.Name, conversation_id);
        currentActor.entity = newMob.GetModelController();
        currentActor.opinion = opinion;
        newMob.GetModelController().m_Actor = currentActor;
        newMob.SetActor(currentActor);
        
        newMob.SetCombatManager(m_combatManager);

        newMob.changeNameSize();
        
        m_Actors.Add(currentActor);

        return newMob;
    }

    /// <summary>
    /// Builds a full mob from its server record and copies the record's live state: combat flag,
    /// aggro range, status effects, display settings and current patrol destination. A pending
    /// attack stored on the record is taken off the waiting lists and replayed through
    /// SetEntityAttackingEntity, which now finds the loaded mob.
    /// </summary>
    private CNonPlayerCharacter CreateMob(CBasicNPC theNPC, CBGLoadingTask.Priority priority)
    {
        CNonPlayerCharacter newMobFull = CreateMob(theNPC.m_serverID, theNPC.m_templateNumber, theNPC.m_position, theNPC.m_direction, theNPC.m_opinion, theNPC.m_hitpoints, theNPC.m_energy, theNPC.m_conversation_id, theNPC.m_level, theNPC.m_scale, theNPC.m_currentHealth,priority);
        if (newMobFull != null)
        {
            newMobFull.SetInCombat(theNPC.m_inCombat);
            newMobFull.SetAggroRange(theNPC.m_aggroRange);
            newMobFull.m_basicNPC = theNPC;
			newMobFull.changeNameSize();
			
            newMobFull.shouldDrawName(m_controller.m_settings.GetShowNames());
            newMobFull.shouldDrawOverheadSymbol(m_controller.m_settings.GetShowSymbols());

            for (int i = 0; i < theNPC.m_statusEffects.Count; i++)
            {
                CCharacterStatusEffect currentEffect = theNPC.m_statusEffects[i];
                newMobFull.AddStatusEffect(currentEffect.m_statusEffectTemplate, currentEffect.GetEffectLevel(), currentEffect.GetExpiryTime(), currentEffect.getCasterAbilityLevel(), currentEffect.getStatModifier());
            }
            m_unloadResourcesWhenAble = true;
            if (theNPC.AttackTargetID > -1)
            {
                EntitiesAttackingMobs.Remove(theNPC);
                EntitiesAttackingPlayers.Remove(theNPC);
                SetEntityAttackingEntity(true, theNPC.ServerID, theNPC.AttackTargetType == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB, theNPC.AttackTargetID);
            }
            newMobFull.SetDestination(theNPC.m_endPos, theNPC.m_direction, theNPC.m_endTime);
        }
        return newMobFull;
    }

    internal void chatFinish()
    {
        m_hud.GetTextBox().DidFinishEditingText();
    }
    
    //if you add more stuff to this method, make sure that after the call to 'create mover' that the code still works when m_mobData is null;
    internal void UpdateMobPatrol(int serverMobID, double serverETA, Vector3 startPos, Vector3 endPos, bool returning)
    {
        // Applies a patrol leg from the server. Facing is taken from start to end; if those
        // coincide, from the loaded mob's position to end, then from the record's position, and if
        // all are zero the old facing is kept. Example: start (0,0,0) to end (3,0,4) faces (0.6,
        // 0.8). The record, if any, gets the new leg, and a loaded mob more than 10 units from the
        // start in 2D is snapped there first.
        CNonPlayerCharacter targetMob = null;
        CBasicNPC basicNPC = GetBasicNPC(serverMobID);
        
        targetMob = (CNonPlayerCharacter)GetMobForID(serverMobID);
        Boolean orientate = false;

        Vector2 direction = new Vector2(endPos.x - startPos.x, endPos.z - startPos.z);
        float mag = direction.magnitude;
        Vector2 desiredDirection = direction;

        if (mag > 0)
        {
            orientate = true;
            desiredDirection = direction.normalized;
        }
        else if (targetMob != null)
        {
            Vector3 currentPos = targetMob.GetPos();
            direction = new Vector2(endPos.x - currentPos.x, endPos.z - currentPos.z);
            mag = direction.magnitude;
            desiredDirection = direction;
            if (mag > 0)
            {
                orientate = true;
                desiredDirection = direction.normalized;
            }
            else if (basicNPC != null)
            {
                direction = new Vector2(endPos.x - basicNPC.m_position.x, endPos.z - basicNPC.m_position.z);
                mag = direction.magnitude;
                desiredDirection = direction;
                if (mag > 0)
                {
                    orientate = true;
                    desiredDirection = direction.normalized;
                }
                else
                {
                }
            }
            else
            {
                CUtilities.logDebug("UpdateMobPatrol failed to set direction");
            }
        }

        if (basicNPC != null)
        {
            basicNPC.m_position = startPos;
            basicNPC.m_startPos = startPos;
            basicNPC.m_endPos = endPos;
            basicNPC.m_startTime = m_controller.m_networkManager.getServerTime();
            basicNPC.m_endTime = serverETA;
            if (orientate)
            {
                basicNPC.m_direction = desiredDirection;
            }
        }

        // With no loaded mob, one is built here when the start point is within 40 units of the
        // player and no Immediate loads are queued. Without a record the update is dropped.
        if (targetMob == null)
        {
            if (basicNPC != null)
            {
                float distance = C3DMath.Magnitude2DSquared(startPos - m_thePlayer.GetPos());

                if (distance < getNPCMinDestroyRange() && m_mobsToLoad.Count == 0)
                {
                    double start = m_controller.SystemcurrentTimeSeconds();
                    targetMob = CreateMob(basicNPC, CBGLoadingTask.Priority.Low);
                    CUtilities.logDebug("created mob " + m_mobTemplateManager.GetMobName(basicNPC.m_templateNumber) + " " + basicNPC.m_serverID + " for patrol in " + ((m_controller.SystemcurrentTimeSeconds() - start) * 1000).ToString("F2") + "ms dist=" + distance);
                    basicNPC.m_mobData = targetMob;
                }
            }
            else
            {
                return;
            }
        }
        if (targetMob != null)
        {
            if (C3DMath.Magnitude2D(startPos - targetMob.GetPos()) > 10)
            {
                CUtilities.logDebug("reset to " + startPos.x + "," + startPos.z);
                targetMob.SetPos2D(startPos);
            }
            if (orientate)
            {
                targetMob.SetDestination(endPos, desiredDirection, serverETA);
                targetMob.SetDesiredOrientation(desiredDirection);
                targetMob.UpdateDirection();
            }
            else if (basicNPC != null)
                targetMob.SetDestination(endPos, basicNPC.m_direction, serverETA);
            // A returning mob drops its attack.
            if (returning)
                targetMob.StopAttacking();
        }     
    }

    /// <summary>
    /// Finds a loaded character by server ID: players (own player first, then others) or mobs.
    /// Returns null for anything without a loaded model.
    /// </summary>
    internal CCharacter GetCharacterForID(int theID, bool isMob)
    {
        if (!isMob)
        {
            if (GetPlayer().CharacterData.m_ServerCharacter_id == theID)
            {
                return GetPlayer();
            }
            
            
            for (int i = 0; i < m_otherPlayers.Count; i++)
            {
                CCharacter currentPlayer = m_otherPlayers[i];

                if (currentPlayer != null && currentPlayer.CharacterData.m_ServerCharacter_id == theID)
                {
                    return (CCharacter)m_otherPlayers[i];
                }
            }
        }
        else
        {
            for (int i = 0; i < m_theMobs.Count; i++)
            {
                CCharacter currentPlayer = m_theMobs[i];
                
                if (currentPlayer.CharacterData.m_ServerCharacter_id == theID)
                {
                    return currentPlayer;
                }
            }
        }

        return null;
    }

    internal CBasicNPC GetBasicNPC(int serverID)
    {
        for (int i = 0; i < m_basicMobs.Count; i++)
        {
            if (m_basicMobs[i].m_serverID == serverID)
            {
                return m_basicMobs[i];
            }
        }

        return null;
    }

    internal IBasicEntity GetBasicEntity(int serverID, bool isMob)
    {
        if (isMob)
        {
            return GetBasicNPC(serverID);
        }
        else
        {
            return getBasicPC(serverID);
        }
    }

    /// <summary>
    /// Searches the lists of unloaded attackers whose attack waits to be applied when they load.
    /// </summary>
    internal IBasicEntity GetBasicEntityAttacking(int serverID, bool isMob)
    {
        if (isMob)
        {
            for (int i = 0; i < m_entitiesAttackingMobs.Count; i++)
            {
                if (m_entitiesAttackingMobs[i].ServerID == serverID)
                {
                    return m_entitiesAttackingMobs[i];
                }
            }
        }
        else
        {
            for (int i = 0; i < m_entitiesAttackingPlayers.Count; i++)
            {
                if (m_entitiesAttackingPlayers[i].ServerID == serverID)
                {
                    return m_entitiesAttackingPlayers[i];
                }
            }
        }
        
        return null;
    }
    /// <summary>
    /// Nearest living mob of a template by squared 2D distance. It uses the loaded model's position
    /// when there is one and the record's otherwise. Ties keep the earlier entry, and null means
    /// none.
    /// </summary>
    internal CBasicNPC GetClosestBasicNPCForTemplateID(int templateID, Vector3 position)
    {
        CBasicNPC closestEntity = null;
        float minDist2D = 0;
        int number = m_basicMobs.Count();
        for (int i = 0; i < number; i++)
        {
            CBasicNPC currentEntity = m_basicMobs[i];

            if (currentEntity.m_templateNumber == templateID)
            {
                if (currentEntity.m_currentHealth > 0)
                {
                    Vector3 posCurrent = currentEntity.m_position;
                    if (currentEntity.m_mobData != null) posCurrent = currentEntity.m_mobData.GetPos();
                    if (closestEntity == null)
                    {
                        closestEntity = currentEntity;
                        minDist2D = C3DMath.Magnitude2DSquared(posCurrent - position);
                    }
                    else
                    {
                        float dist2D = C3DMath.Magnitude2DSquared(posCurrent - position);
                        if (dist2D < minDist2D)
                        {
                            closestEntity = currentEntity;
                            minDist2D = dist2D;
                        }
                    }
                }
            }
        }

        return closestEntity;
    }

    /// <summary>
    /// Nearest pickup of a template by squared 2D distance from its spawn location; null if none.
    /// </summary>
    internal CClickableObjectLoc GetClosestPickupForTemplateID(int templateID, Vector3 position)
    {
        CClickableObjectLoc closestEntity = null;
        float minDist2D = 0;
        for (int i = 0; i < m_spawnedItems.Count; i++)
        {
            CClickableObjectLoc currentItem = m_spawnedItems[i];

            if (currentItem.m_itemTemplate != null && currentItem.m_itemTemplate.GetID() == templateID)
            {
                if (closestEntity == null)
                {
                    closestEntity = currentItem;
                    minDist2D = C3DMath.Magnitude2DSquared(currentItem.m_location - position);
                }
                else
                {
                    float dist2D = C3DMath.Magnitude2DSquared(currentItem.m_location - position);
                    if (dist2D < minDist2D)
                    {
                        closestEntity = currentItem;
                        minDist2D = dist2D;
                    }
                }
            }
        }

        return closestEntity;
    }

    internal CCharacter GetMobForID(int theID)
    {
        for (int i = 0; i < m_theMobs.Count; i++)
        {
            if (m_theMobs[i].CharacterData.m_ServerCharacter_id == theID)
            {
                return m_theMobs[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Clan rank of a member, or -1 if the ID is not in the clan.
    /// </summary>
    internal int GetClanRankFromID(int in_ID)
    {
        CSocialPlayerCharacter targetCharacter = m_playersClan.GetLinkForID(in_ID);

        if (targetCharacter != null)
        {
            return targetCharacter.m_clanRank;
        }

        return -1;
    }

    /// <summary>
    /// Squared 2D load and unload distances shared by mobs and pickups.
    /// </summary>
    private float getNPCMinDestroyRange()
    {

        return HW_C_GAME_CHARACTER_MIN_DELETION_VAL;
    }

    private float getNPCMaxDestroyRange()
    {
        return HW_C_GAME_CHARACTER_MAX_DELETION_VAL;
    }

    internal void SetPlayerInfo(CCharacterData theData)
    {
        if (m_thePlayer == null)
        {
            CUtilities.logDebug("poo");
        }
        m_thePlayer.CharacterData.CopyCharacterData(theData);
    }
    
    /// <summary>
    /// Drives level loading. The first call starts it and hides the cameras. Later calls keep
    /// stepping loadLevel until 0.1 s on the controller's system clock is used, loading completes,
    /// or the counter is still negative because the scene or player model is not ready. Example:
    /// lines that take 1 ms each are parsed about 100 per frame.
    /// </summary>
    internal void LoadLVL(bool firstTime)
    {
        double start = m_controller.SystemcurrentTimeSeconds();
        if (firstTime)
        {
            startlevelload = NetTime.Now;
            enableCameras(false, false);
        }
        while (true)
        {
            loadLevel(m_currentZone.m_fileName, firstTime);
            // firstTime leaves after one call so the async scene load can start.
            if (firstTime || m_controller.SystemcurrentTimeSeconds() - start > 0.1f || m_controller.m_loadingStage == CController.LOADING_STATE.LOADING_STATE_COMPLETE || m_levelLoadingLine < 0)
            {
                break;
            }
        }
        m_lastSkillPopup = -2;
    }

    /// <summary>
    /// One step of zone loading. The first call reads the level text and starts the async scene
    /// load. Once the scene is done, the next call loads the player model and the one after that
    /// starts parsing one 'KEY values' line per call. The call after the last line finalises
    /// lighting, colliders, renderers and draw distance before telling the controller.
    /// </summary>
    private void loadLevel(String filename, bool beginLoading)
    {
		bFoundZoneLastTick = true;
		
        if (beginLoading)
        {
            CUtilities.logDebug("begin loading Level");

            m_ZoneLoadingComplete = false;
            m_loadComplete = false;
            m_occlusionOptional = false;

            // Level text lives at Zones/Zone<n>/<filename>_lvl in Resources, and the scene is
            // named Zone<n>. Empty lines are dropped when splitting.
            String fname = "Zones/Zone" + m_zone + "/" + filename + "_lvl";
            CUtilities.logDebug("fname=" + fname);
            TextAsset lvl_text = (TextAsset)Resources.Load(fname);

            using (StringReader reader = new StringReader(lvl_text.text))
            {
                String text = reader.ReadToEnd();
                m_levelLoadingBuffer = text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
            m_levelLoadingLine = -2;
            m_loadLevelOperation = Application.LoadLevelAsync("Zone" + m_zone);
            m_lastGameTime = 0;

            m_shadowStrength = 0.66f;
            m_outdoors = false;
        }
        else if (m_loadLevelOperation.isDone)
        {
            // Unused assets are unloaded while the counter is at or below zero, that is on the
            // first three calls after the scene finishes.
            if (m_levelLoadingLine <= 0)
            {
                CUtilities.unloadUnusedResources();
            }
            // -2 becomes -1 after the player model loads; nothing is parsed on that call.
            if (m_levelLoadingLine == -2)
            {
                CUtilities.logDebug("zone loading complete");

                m_thePlayer.LoadModel(m_MobsAndPlayersRoot, m_ResourceManager, CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER, CBGLoadingTask.Priority.Immediate);
                m_thePlayer.GetModelBase().setRootLayer(9);
                charController = m_thePlayer.GetModelController().m_currentModel.m_CharacterController;
                m_thePlayer.GetModelController().m_currentModel.setPosition(m_thePlayer.GetPos());
                CUtilities.logDebug("player model loading complete");
            }
            m_levelLoadingLine++;
        }
        if (m_levelLoadingLine >= 0)
        {
            if (m_levelLoadingLine < m_levelLoadingBuffer.Length)
            {
                string[] tokens = m_levelLoadingBuffer[m_levelLoadingLine].Split(' ');

                if (tokens.Length > 0)
                {
                    // Keys are case-sensitive and matched in order. Unknown keys are ignored, and
                    // later lines overwrite earlier ones.
                    if (tokens[0].Equals("AREA_MUSIC"))
                    {
                        m_areaMusicFilename = tokens[1];
                    }
                    else if (tokens[0].Equals("ZONE_POINTS"))
                    {
                        m_controller.m_loadingFeedBack = "Loading level:loading Zone Points";
                        m_zonePointManager = new CZonePointManager(this);
                        m_zonePointManager.loadZonePointObjects("Zones/Zone" + m_zone + "/" + tokens[1]);
                    }
                    else if (tokens[0].Equals("SHADOW_STRENGTH"))
                    {
                        m_shadowStrength = float.Parse(tokens[1], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (tokens[0].Equals("LIGHT_WEIGHTS"))
                    {
                        m_lightWeights = int.Parse(tokens[1]);
                    }
                    else if (tokens[0].Equals("OUTDOORS"))
                    {
                        m_outdoors = tokens[1] == "Y";
                    }
                    else if (tokens[0].Equals("BACK_COLOUR"))
                    {
                        // Colours are written as three 0..255 numbers parsed in invariant culture.
                        // Example: '255 128 0' gives (1, 0.502, 0).
                        m_gameCamera.backgroundColor = new Color(float.Parse(tokens[1], System.Globalization.CultureInfo.InvariantCulture) / 255, float.Parse(tokens[2], System.Globalization.CultureInfo.InvariantCulture) / 255, float.Parse(tokens[3], System.Globalization.CultureInfo.InvariantCulture) / 255);
                    }
                    else if (tokens[0].Equals("AMBIENT_COLOUR"))
                    {
                      RenderSettings.ambientLight = new Color(float.Parse(tokens[1], System.Globalization.CultureInfo.InvariantCulture) / 255, float.Parse(tokens[2], System.Globalization.CultureInfo.InvariantCulture) / 255, float.Parse(tokens[3], System.Globalization.CultureInfo.InvariantCulture) / 255);
                    }
                    else if (tokens[0].Equals("AMBIENT_COLOUR_NO_LIGHTING") && !CController.m_SelectedDeviceSpecification.m_realtimeLighting)
                    {
                        // AMBIENT_COLOUR_NO_LIGHTING applies only on devices without realtime
                        // lighting, and whichever ambient line comes last wins.
                        RenderSettings.ambientLight = new Color(float.Parse(tokens[1], System.Globalization.CultureInfo.InvariantCulture) / 255, float.Parse(tokens[2], System.Globalization.CultureInfo.InvariantCulture) / 255, float.Parse(tokens[3], System.Globalization.CultureInfo.InvariantCulture) / 255);                        
                    }
                    else if (tokens[0].Equals("OCCLUSION_OPTIONAL"))
                    {
                        m_occlusionOptional = tokens[1] == "Y";
                    }
                }
            }
            else
            {
                // Past the last line the zone is finalised and the text buffer dropped.
                m_controller.m_loadingFeedBack = "Loading level:Finalising Level";
                m_levelLoadingBuffer = null;
                m_lastGameTime = 0;

                m_ZoneRoot = GameObject.Find("ZoneRoot");
                m_lastUpdateSentTime = 0;

                // Without realtime lighting, the scene's Lighting object is disabled. With forward
                // realtime lighting, a directional light is found or instantiated from
                // prefabs/Default light, and near lightmaps are destroyed, leaving single
                // lightmaps.
                if (!CController.m_SelectedDeviceSpecification.m_realtimeLighting)
                {
                    m_DirectionalLightObject = null;
                    m_DirectionalLight = null;
                    GameObject.Find("Lighting").SetActive(false);
                }
                else if (!CController.m_SelectedDeviceSpecification.m_use_deferred)
                {
                    m_DirectionalLightObject = GameObject.Find("Directional light");
                    if (m_DirectionalLightObject == null)
                    {
                        m_DirectionalLightObject = (GameObject)Instantiate(Resources.Load("prefabs/Default light"));
                    }
                    m_DirectionalLight = m_DirectionalLightObject.GetComponent<Light>();

                    m_DirectionalLight.shadowStrength = m_shadowStrength;

                    LightmapSettings.lightmapsMode = LightmapsMode.Single;
                    for (int i = 0; i < LightmapSettings.lightmaps.Length; ++i)
                    {
                        DestroyImmediate(LightmapSettings.lightmaps[i].lightmapNear, true);
                        LightmapSettings.lightmaps[i].lightmapNear = null;
                    }
                }

                // Collision geometry is made invisible and kept from blocking the camera; see
                // scanColliders.
                m_Collisions = GameObject.Find("ZoneRoot/collision root");
                scanColliders(m_Collisions);
                // Shadow-caster tags and key lights are used only for forward rendering; deferred
                // devices use deferred lighting instead.
                if (!CController.m_SelectedDeviceSpecification.m_use_deferred)
                {
                    CUtilities.scanForShadowCasters(m_ZoneRoot);
                    scanForLights();

                    m_gameCamera.renderingPath = RenderingPath.UsePlayerSettings;
                }
                else
                {
                    m_gameCamera.renderingPath = RenderingPath.DeferredLighting;
                }

                // The quad tree root covers the whole zone: centred on the bounds' x,z, with a
                // radius of the larger half-extent plus 5.
                Bounds rootCentriod = CUtilities.getBounds(m_ZoneRoot);
                m_rootRenderQuadTree = new CRendererQuadTreeNode(new Vector2(rootCentriod.center.x, rootCentriod.center.z), Math.Max(rootCentriod.extents.x + 5.0f, rootCentriod.extents.z + 5.0f));
                
                // Terrain stays in flat lists tested on each camera move. Buildings, details,
                // props and particles go into the quad tree with a 10-unit fade range, with
                // details and particles flagged as detail.
                findRenderChildren(m_FloorRenderChildren, "ZoneRoot/terrain root", 0.0f, false);
                findRenderChildren(m_LEFloorRenderChildren, "ZoneRoot/terrain root le", 0.0f, false);

                addToRenderQuadTree("ZoneRoot/building root", 10.0f, false);
                addToRenderQuadTree("ZoneRoot/details root", 10.0f, true);
                addToRenderQuadTree("ZoneRoot/props root", 10.0f, false);
                addToRenderQuadTree("ZoneRoot/particles root", 10.0f, true);
                
                
                resetRenderers(m_rootRenderQuadTree);


                m_gameCamera.farClipPlane = CController.m_SelectedDeviceSpecification.m_landscapeFar;
               
                // From here on updateCamera and updateInput run.
                m_loadComplete = true;
                
                Vector3 playerPos = m_thePlayer.GetPos();

                m_thePlayer.GetModelController().setPos(playerPos, 0.0f);

                m_maxFogRange = RenderSettings.fogEndDistance;
                m_minFogRange = RenderSettings.fogStartDistance;

                // Must come after the tree is built, because setDrawDistance resets every renderer
                // in it.
                setDrawDistance(m_controller.m_settings.GetDrawDistance(), m_controller.m_settings.GetDetailDistance());

                // Low-memory mode disables zone2's particles; otherwise zone2 gets extra plant
                // geometry.
                if (m_controller.m_settings.GetLowMemory())
                {
                    MakeLowEndModifications(filename);
                }
                else if(filename == "zone2")
                {
                    LoadOptionalGeometry("Zones/Zone2/z2_plants");
                }

                CUtilities.unloadUnusedResources();
                m_controller.LoadingGameLVLComplete();

                m_hud.m_SwitchHud.boRemove();
                
                
            }
        }
    }

    private void MakeLowEndModifications(string currentZone)
    {
        if (currentZone == "zone2")
        {
            GameObject partRoot = GameObject.Find("ZoneRoot/particles root");
            partRoot.active = false;
        }
    }

    /// <summary>
    /// Loads a prefab, marks it and its children static with no shadow casting and turns it 180
    /// degrees. It then instantiates it and static-batches the instance. A missing resource does
    /// nothing.
    /// </summary>
    private static void LoadOptionalGeometry(String resourceName)
    {
        GameObject total = Resources.Load(resourceName) as GameObject;

        if (total != null)
        {
            total.transform.Rotate(Vector3.up, 180);

            for (int i = 0; i < total.transform.childCount; i++)
            {
                Transform child = total.transform.GetChild(i);
                child.gameObject.isStatic = true;
                child.renderer.castShadows = false;
            }

            total.isStatic = true;

            UnityEngine.Object instance = UnityEngine.Object.Instantiate(total);

            StaticBatchingUtility.Combine(instance as GameObject);
        }
    }

    private void replaceShaders()
    {
        Shader replacement = Shader.Find("Diffuse");
        Shader replReplacement = Shader.Find("Custom/Transparent-Cutout-Diffuse-2-Sided");

        if (CUtilities.isMobile())
        {
            replacement = Shader.Find("Mobile/Diffuse");
        }
        else
        {
            replacement = Shader.Find("Diffuse");
        }

        Renderer[] renderers = m_ZoneRoot.GetComponentsInChildren<Renderer>();

        for (int i = 0; i < renderers.Length; ++i)
        {

            for (int j = 0; j < renderers[i].materials.Length; ++j)
            {

                if (renderers[i].materials[j].shader.name == "Custom/LM Shadows")
                {
                    renderers[i].materials[j].shader = replacement;
                }
                if (renderers[i].materials[j].shader.name == "Custom/Vegetation")
                {
                    renderers[i].materials[j].shader = replReplacement;
                }

            }
        }
    }

    private List<LightConfig> m_lights = new List<LightConfig>();

    /// <summary>
    /// Collects every object tagged KeyLight for updateLighting and turns off its shadows. If any
    /// exist, the directional light is dimmed to 0.01 intensity.
    /// </summary>
    private void scanForLights()
    {
        GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("KeyLight");

        for (int i = 0; i < gameObjects.Length; i++)
        {
            m_lights.Add(new LightConfig(gameObjects[i]));
            gameObjects[i].light.shadows = LightShadows.None;
        }

        if (m_lights.Count > 0)
        {
            m_DirectionalLight.intensity = 0.01f;
        }

        Console.WriteLine("number of lights " + m_lights.Count);
    }

    /// <summary>
    /// Sets shadow flags by tag: Shadows_N_Y receives only, Shadows_Y_Y casts and receives, and
    /// anything else does neither.
    /// </summary>
    public void scanForShadowCasters(GameObject root)
    {
        Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i].gameObject.tag == "Shadows_N_Y")
            {
                renderers[i].castShadows = false;
                renderers[i].receiveShadows = true;
            }
            else if (renderers[i].gameObject.tag == "Shadows_Y_Y")
            {
                renderers[i].castShadows = true;
                renderers[i].receiveShadows = true;
            }
            else
            {
                renderers[i].castShadows = false;
                renderers[i].receiveShadows = false;
            }
        }
    }

    /// <summary>
    /// Walks the collision hierarchy depth first. Every descendant loses its renderer and moves to
    /// layer 15. The camera ignores each collider unless the object's name starts with '-', so only
    /// those objects stop the camera. The root itself is left unchanged.
    /// </summary>
    private void scanColliders(GameObject parentObject)
    {
        for (int childCounter = 0; childCounter < parentObject.transform.childCount; childCounter++)
        {
            GameObject currentChild = parentObject.transform.GetChild(childCounter).gameObject;
            scanColliders(currentChild);

            Destroy(currentChild.renderer);
            if (!currentChild.name.StartsWith("-") && currentChild.collider != null)
            {
                Physics.IgnoreCollision(m_gameCamera.collider, currentChild.collider);
            }

            currentChild.layer = 15;
        }
    }

    /// <summary>
    /// Wraps each enabled renderer under the named object; a missing object adds nothing.
    /// </summary>
    private void findRenderChildren(List<RenderChild> childList, String rootObjectName, float fadeRange, bool isDetail)
    {
        GameObject root = GameObject.Find(rootObjectName);
        if (root != null)
        {
            Renderer[] renderers = root.GetComponentsInChildren<Renderer>();

            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i].enabled)
                {
                    childList.Add(new RenderChild(m_controller.m_shaderManager, renderers[i].gameObject, isDetail, fadeRange));
                }
            }
        }
    }

    /// <summary>
    /// Same as findRenderChildren, but inserts into the quad tree, which must already exist.
    /// </summary>
    private void addToRenderQuadTree(String rootObjectName, float fadeRange, bool isDetail)
    {
        GameObject root = GameObject.Find(rootObjectName);
        if (root != null)
        {
            Renderer[] renderers = root.GetComponentsInChildren<Renderer>();

            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i].enabled)
                {
                    m_rootRenderQuadTree.insertObject(new RenderChild(m_controller.m_shaderManager, renderers[i].gameObject, isDetail, fadeRange));
                }
            }
        }
    }

    private void SetTimeAtLastServerPositionCorrection(double newVal)
    {
        m_timeAtLastServerPositionCorrection = newVal;
    }

    internal double GetTimeAtLastServerPositionCorrection()
    {
        return m_timeAtLastServerPositionCorrection;
    }



    /// <summary>
    /// Instantiates a loaded detail asset and keeps the instance.
    /// </summary>
    public void detailLoaded(UnityEngine.Object obj)
    {
        GameObject detail = (GameObject)Instantiate((GameObject)obj);
        m_DetailASEs.Add(detail);
    }

    /// <summary>
    /// Instantiates the buildings asset under the zone objects root and registers its animated
    /// textures.
    /// </summary>
    public void buildingsLoaded(UnityEngine.Object obj)
    {
        m_BuildingsBinaryASE = (GameObject)Instantiate((GameObject)obj);

		// Buildings are rotated 180. World props and details are stuck on the 
		// building root so they are flipped too. Rotating the parent twice ensures that the props and details keep 
		// their rotation, ultimately changing the buildings flip between 0 and 180.
		m_ZoneObjectsRoot.transform.localEulerAngles = new Vector3(0.0f,180.0f,0.0f);
        m_BuildingsBinaryASE.transform.parent = m_ZoneObjectsRoot.transform;
		m_ZoneObjectsRoot.transform.localEulerAngles = new Vector3(0.0f,0.0f,0.0f);
		
        m_controller.FindAnimatedTextures(m_BuildingsBinaryASE);
    }

    internal void setZone(CZoneDesc zone)
    {
        m_currentZone = zone;
    }

    /// <summary>
    /// Only records the request and starts a 0.1 s fade; gotoNextScreen switches once the fade has
    /// finished.
    /// </summary>
    internal void setNextScreen(GameScreen newScreen)
    {
        m_nextScreen = newScreen;
        m_hud.m_SwitchHud.boFadeIn(0.1f);
    }

    /// <summary>
    /// Hides the world camera behind the new page while keeping the switcher camera on, then tears
    /// down the page that was left and unloads unused assets.
    /// </summary>
    internal void screenFinishedLoading(GameScreen newScreen)
    {
        enableCameras(false, true);
        unloadPreviousScreen();
        CUtilities.unloadUnusedResources();
    }

    /// <summary>
    /// Runs at the start of each updateGame, and while the fade is running it only advances it.
    /// When a new screen is requested, it runs the old screen's leave actions, then instantiates
    /// the new page prefab under a name unloadPreviousScreen can find; a missing prefab queues a
    /// return to Game. Returning to Game tears down the previous page at once, while other pages
    /// are torn down by screenFinishedLoading. It ends by rechecking tutorials and fading back out.
    /// </summary>
    internal void gotoNextScreen()
    {
        if (m_hud.m_SwitchHud.isBOFading())
        {
            m_hud.m_SwitchHud.boUpdate();
            return;
        }

        if (m_activeScreen != m_nextScreen)
        {
            m_previousScreen = m_activeScreen;

            CUtilities.logDebug("goto Screen " + m_nextScreen);
            switch (m_activeScreen)
            {
                case GameScreen.Character:
                    break;

                case GameScreen.Game:
                    if (m_hud != null)
                    {
                        m_hud.EnableHudIfActive(false);
                    }

                    CUtilities.unloadUnusedResources();
                    break;

                case GameScreen.Examine:
                     m_hud.m_SwitchHud.setChatSwitchMenuToActive(false);
                    break;

                case GameScreen.Bank:
                    m_hud.m_SwitchHud.setChatSwitchMenuToActive(false);
                    break;

                case GameScreen.Shop:
                    m_hud.m_SwitchHud.setChatSwitchMenuToActive(false);
                    break;

                case GameScreen.Trade:
                    m_hud.m_SwitchHud.setChatSwitchMenuToActive(false);
                    break;
                
                // Leaving Options pushes the name and symbol settings to characters if the options
                // page flagged a change.
                case GameScreen.Options:
                    if (m_UI_GameOptionsPage.m_bSettingAffectingMobsAndPlayers)
                    {
                        changedSettingsAffectingMobsAndPlayers();
                    }
                    break;
            }

            m_activeScreen = m_nextScreen;

            if (m_convoScreen != null)
            {
                m_convoScreen.EnablenConversationIfActive(false);
            }

            GameObject prefab_inventoryPage = null;

            switch (m_activeScreen)
            {
                case GameScreen.Game:
                    if (m_convoScreen != null)
                    {
                        if (m_convoScreen.bShowWindow)
                        {
                            m_hud.showHud(false);
                        }
                        m_convoScreen.EnablenConversationIfActive(true);
                    }
                    if (m_hud != null)
                    {
                        m_hud.EnableHudIfActive(true);
                        m_hud.m_SwitchHud.setSwitchMenuToActive(false);
                        m_hud.ShowPartyMemberHUDGroupIcons(true);
                    }

                    unloadPreviousScreen();
                    enableCameras(true, true);

                    break;

                case GameScreen.Inventory:
                    {
                        double inventoryStartTime = NetTime.Now;
                        prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/InventoryPage");

                        CUtilities.logDebug("Inventory took" + (NetTime.Now - inventoryStartTime).ToString("F3") + "s to load");
                        if (prefab_inventoryPage != null)
                        {
                            GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                            newObject.name = "InventoryPage";

                        }
                        else
                        {
                            setNextScreen(GameScreen.Game);
                        }
                    }
                    break;

                case GameScreen.InventoryOptions:
                    break;

                case GameScreen.Quest:
                    

                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/QuestPage");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "QuestPage";
                        CUtilities.logDebug("loading Quest Page by prefab");

                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }

                    break;

                case GameScreen.Help:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/HelpPage");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "HelpPage";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }
                    break;

                case GameScreen.Map:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/MapScreen");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "MapScreen";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }
                    // Opening the map also records Map as the last visited quest screen.
                    m_lastVisitedQuestScreen = GameScreen.Map;

                    break;

                case GameScreen.Options:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/GameOptionsPage");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "GameOptionsPage";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }
                    break;

                case GameScreen.ItemShop:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/UIItemShopPage");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "ItemShop";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }
                    break;

                // Opening the stats or skills page dismisses the level-up notification.
                case GameScreen.Character:
                    
                    if (m_hud.m_objNotifyLevel.activeSelf)
                    {
                        m_hud.m_objNotifyLevel.SetActive(false);
                        m_hud.m_objNotifySocial.SetActive(false);
                    }
                    m_hud.m_SwitchHud.setNotifyShouldBeActive(false);
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/StatsPage");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "StatsPage";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }
                    break;

                case GameScreen.SkillTree:
                    
                    if (m_hud.m_objNotifyLevel.activeSelf)
                    {
                        m_hud.m_objNotifyLevel.SetActive(false);
                        m_hud.m_objNotifySocial.SetActive(false);
                    }
                    m_hud.m_SwitchHud.setNotifyShouldBeActive(false);
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/SkillsPage");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "SkillsPage";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }
                    break;

                case GameScreen.Emotes:
                    break;

                case GameScreen.Shop:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/ShopPage");
                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "ShopPage";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }
                    break;

                case GameScreen.Bank:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/BankPage");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "BankPage";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }
                    break;

                case GameScreen.Trade:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/TradePage");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "TradePage";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }
                    break;

                case GameScreen.Abilities:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/AbilityPage");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "AbilityPage";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }
                    break;

                case GameScreen.Social:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/SocialPage");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "SocialPage";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }
                    break;

                case GameScreen.SocialNetworking:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/SocialNetworkPage");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "SocialNetworkPage";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }

                    break;

                case GameScreen.Support:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/SupportRequest");

                    if( prefab_inventoryPage != null )
                    {
                        GameObject newObject = (GameObject)GameObject.Instantiate(prefab_inventoryPage);
                        newObject.name = "SupportRequest";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }

                    break;
				case GameScreen.Examine:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/ExamineHUD");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "ExamineHUD";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }

                    break;

                case GameScreen.ComposeMail:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/UI_MailCompose");

                    if( prefab_inventoryPage != null )
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "UI_MailCompose";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }
                    break;

                case GameScreen.MailInbox:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/UI_MailInbox");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "UI_MailInbox";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }
                    break;

                case GameScreen.OpenMail:
                    prefab_inventoryPage = (GameObject)Resources.Load("prefabs/pages/UI_OpenMail");

                    if (prefab_inventoryPage != null)
                    {
                        GameObject newObject = (GameObject)Instantiate(prefab_inventoryPage);
                        newObject.name = "UI_MailOpen";
                    }
                    else
                    {
                        setNextScreen(GameScreen.Game);
                    }
                    break;
            }

            if (m_thePlayer != null)
            {
                m_thePlayer.TutorialManager.RecheckRequired();
            }

            m_hud.m_SwitchHud.boFadeOut(0.1f);
        }
    }

    /// <summary>
    /// Only the game screen has tutorial images; every page returns null.
    /// </summary>
    internal TutorialImageHolder GetTutorialImageHolderForScreen(GameScreen currentScreen)
    {
        TutorialImageHolder newHolder = null;

        switch (currentScreen)
        {
            case GameScreen.Game:
                if( m_hud != null )    
                {
                    newHolder = m_hud.TutorialImages;
                }
                break;
            case GameScreen.Inventory:
            case GameScreen.Character:
            case GameScreen.Quest:
            case GameScreen.SkillTree:
            case GameScreen.Map:
            case GameScreen.Options:
            case GameScreen.Abilities:
            case GameScreen.ItemShop:
            case GameScreen.Help:
            case GameScreen.Social:
            case GameScreen.Emotes:
            case GameScreen.Shop:
            case GameScreen.Trade:
            case GameScreen.InventoryOptions:
            case GameScreen.SocialNetworking:
            case GameScreen.Bank:
            case GameScreen.Support:
            case GameScreen.ComposeMail:
            case GameScreen.MailInbox:
            case GameScreen.OpenMail:
			case GameScreen.Examine:
                break;
        }

        return newHolder;
    }

    /// <summary>
    /// Destroys the page for m_previousScreen by the name gotoNextScreen gave it and clears its
    /// reference, which also lets uiScreenOpen release the camera. Some pages do extra work:
    /// leaving the stats page rebuilds the player model, leaving skills sends changed hud slots,
    /// and leaving options clears the sound-changed flag.
    /// </summary>
    private void unloadPreviousScreen()
    {
        if (m_examineScreen != null && m_previousScreen == GameScreen.Examine)
        {
            Destroy(GameObject.Find("ExamineHUD"));
            m_examineScreen = null;
        }
        if (m_UI_Character != null && m_previousScreen == GameScreen.Character)
        {
            m_thePlayer.GetModelBase().RefreshModel(m_thePlayer.CharacterData, CBGLoadingTask.Priority.Immediate);
            Destroy(GameObject.Find("StatsPage"));
            m_UI_Character = null;
        }
        if (m_UI_SkillsPage != null && m_previousScreen == GameScreen.SkillTree)
        {
            Destroy(GameObject.Find("SkillsPage"));
            sendHudSlots();
            m_UI_SkillsPage = null;
        }
        if (m_UI_Inventory != null && m_previousScreen == GameScreen.Inventory)
        {
            m_UI_Inventory.DestroyObjects();
            Destroy(GameObject.Find("InventoryPage"));
            m_UI_Inventory = null;
        }
        if (m_UI_HelpPage != null && m_previousScreen == GameScreen.Help)
        {
            Destroy(GameObject.Find("HelpPage"));
            m_UI_HelpPage = null;
        }
        if (m_UI_QuestPage != null && m_previousScreen == GameScreen.Quest)
        {
            Destroy(GameObject.Find("QuestPage"));
            m_UI_QuestPage = null;
        }
        if (m_UI_IG_SupportRequest != null && m_previousScreen == GameScreen.Support)
        {
            Destroy(GameObject.Find("SupportRequest"));
            m_UI_IG_SupportRequest = null;
        }
        if (m_UI_Abilities != null && m_previousScreen == GameScreen.Abilities)
        {
            Destroy(GameObject.Find("AbilityPage"));
            m_UI_Abilities = null;
        }
        if (m_UI_Map != null && m_previousScreen == GameScreen.Map)
        {
            m_UI_Map.Destroy();
            Destroy(GameObject.Find("MapScreen"));
            m_UI_Map = null;
        }
        if (m_UI_ItemShop != null && m_previousScreen == GameScreen.ItemShop)
        {
            // The item shop instance is named ItemShop, but a UIItemShopPage object is destroyed
            // instead when one exists.
            if (GameObject.Find("UIItemShopPage") != null)
            {
                Destroy(GameObject.Find("UIItemShopPage"));
            }
            else
            {
                Destroy(GameObject.Find("ItemShop"));
            }
            m_UI_ItemShop = null;
        }
        if (m_UI_Social != null && m_previousScreen == GameScreen.Social)
        {
            m_UI_Social.Destroy();
            Destroy(GameObject.Find("SocialPage"));
            m_UI_Social = null;
        }
        if (m_UI_GameOptionsPage != null && m_previousScreen == GameScreen.Options)
        {
            m_controller.m_settings.m_bSoundChanged = false;
            Destroy(GameObject.Find("GameOptionsPage"));
            m_UI_GameOptionsPage = null;
        }
        if (m_UI_Bank != null && m_previousScreen == GameScreen.Bank)
        {
            Destroy(GameObject.Find("BankPage"));
            m_UI_Bank = null;
        }
        if (m_UI_SocialNetworkPage != null && m_previousScreen == GameScreen.SocialNetworking)
        {
            Destroy(GameObject.Find("SocialNetworkPage"));
            m_UI_SocialNetworkPage = null;
        }
        if (m_UI_Shop != null && m_previousScreen == GameScreen.Shop)
        {
            Destroy(GameObject.Find("ShopPage"));
            m_UI_Shop = null;
        }
        if( m_UI_MailInbox != null && m_previousScreen == GameScreen.MailInbox )
        {
            m_UI_MailInbox.Destroy();
            m_UI_MailInbox = null;
        }
        if (m_UI_MailOpen != null && m_previousScreen == GameScreen.OpenMail)
        {
            m_UI_MailOpen.Destroy();
            m_UI_MailOpen = null;
        }
        if( m_UI_MailCompose != null && m_previousScreen == GameScreen.ComposeMail )
        {
            Destroy(GameObject.Find("UI_MailCompose"));
            m_UI_MailCompose = null;
        }

        
        if (m_UI_Trade != null && m_previousScreen == GameScreen.Trade)
        {
            Destroy(GameObject.Find("TradePage"));
            m_UI_Trade = null;
        }
    }

    
    /// <summary>
    /// True while any menu page reference is set; updateCamera then leaves the camera alone.
    /// </summary>
    private bool uiScreenOpen()
    {
        if (m_examineScreen != null)
        {
            return true;
        }
        if (m_UI_Character != null)
        {
            return true;
        }
        if (m_UI_SkillsPage != null)
        {
            return true;
        }
        if (m_UI_Inventory != null)
        {
            return true;
        }
        if (m_UI_HelpPage != null)
        {
            return true;
        }
        if (m_UI_QuestPage != null)
        {
            return true;
        }
        if (m_UI_IG_SupportRequest != null)
        {
            return true;
        }
        if (m_UI_Abilities != null)
        {
            return true;
        }
        if (m_UI_Map != null)
        {
            return true;
        }
        if (m_UI_ItemShop != null)
        {
            return true;
        }
        if (m_UI_Social != null)
        {
            return true;
        }
        if (m_UI_GameOptionsPage != null)
        {
            return true;
        }
        if (m_UI_Bank != null)
        {
            return true;
        }
        if (m_UI_SocialNetworkPage != null)
        {
            return true;
        }
        if (m_UI_Shop != null)
        {
            return true;
        }
        if (m_UI_MailInbox != null)
        {
            return true;
        }
        if (m_UI_MailOpen != null)
        {
            return true;
        }
        if (m_UI_MailCompose != null)
        {
            return true;
        }
        if (m_UI_Trade != null)
        {
            return true;
        }

        return false;
    }

    internal void ResetLaggingStatus()
    {
        for (int i = 0; i < m_basicPCs.Count; i++)
        {
            CBasicPC currentBasicPC = m_basicPCs[i];

            if (currentBasicPC != null)
            {
                currentBasicPC.SetLagging(false);
            }
            
        }
    }

    internal CBasicPC getBasicPC(int serverID)
    {
        for (int i = 0; i < m_basicPCs.Count; i++)
        {
            if (m_basicPCs[i].m_serverID == serverID)
            {
                return m_basicPCs[i];
            }
        }

        return null;
    }

    internal CSocialPlayerCharacter GetPartyPC(int serverID)
    {
        for (int i = 0; i < m_partyMembers.Count; i++)
        {
            if (m_partyMembers[i].m_serverID == serverID)
            {
                return m_partyMembers[i];
            }
        }

        return null;
    }
	
	internal void InformAllEntitiesOfEntityDeath(CCharacter deadEntity)
	{
		if (m_thePlayer != null)
		{
			m_thePlayer.ReactToEntityDeath(deadEntity);
		}

        for (int i = 0; i < m_otherPlayers.Count; i++)
        {
			CCharacter otherPlayer = (CCharacter)m_otherPlayers[i];

			if (otherPlayer != null)
			{
				otherPlayer.ReactToEntityDeath(deadEntity);
			}
        }

        for (int i = 0; i < m_theMobs.Count; i++)
        {
			CCharacter mobPlayer = (CCharacter)m_theMobs[i];

            if (mobPlayer != null)
			{
				mobPlayer.ReactToEntityDeath(deadEntity);
			}
        }
	}

    /// <summary>
    /// Searches zone players, then party, clan, friends and the controller's own character list,
    /// and returns the first match or null.
    /// </summary>
    internal CSocialPlayerCharacter GetSocialPC(int serverID)
    {
		for (int i = 0; i < m_basicPCs.Count; i++)
        {
            if (m_basicPCs[i].m_serverID == serverID)
            {
                return m_basicPCs[i];
            }
        }
		
		for (int i = 0; i < m_partyMembers.Count; i++)
		{
		    if (m_partyMembers[i].m_serverID == serverID)
		    {
		        return m_partyMembers[i];
		    }
		}
			
		if (m_playersClan != null)
		{
			CSocialPlayerCharacter clanMember = null;

			clanMember = m_playersClan.GetLinkForID( serverID );

			if (clanMember != null)
			{
				return clanMember;
			}
		}
		
		for (int i = 0; i < m_friendsList.Count; i++)
		{
		    if (m_friendsList[i].m_serverID == serverID)
		    {
		        return m_friendsList[i];
		    }
		}
		
		for (int i = 0; i < m_controller.getOwnCharacterList().Count; i++)
		{
			if (m_controller.getOwnCharacterList()[i].m_serverID == serverID)
			{
				return m_controller.getOwnCharacterList()[i];
			}
		}

        return null;
    }

    /// <summary>
    /// Action hint for the current selection: 0 to attack an enemy character target, -5 to inspect
    /// a non-enemy, -10 to take a pickup. Otherwise it is the selected model's actor opinion while
    /// a target exists, and -1 when none applies. A selected character with no target falls through
    /// to the actor check.
    /// </summary>
    internal int GetSelectedOpinion()
    {
        int OPINION_INSPECT = -5;
        int OPINION_TAKE = -10;
        int OPINION_INVALID = -1;
        int OPINION_ATTACK = 0;
        if (m_selectedEntity != null)
        {
            if (m_thePlayer != null)
            {
                if (m_selectedEntity.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_CHARACTER)
                {
                    CCharacter theTargetEntity = m_thePlayer.GetCharacterTarget();
                    if (theTargetEntity != null)
                    {
                        if (m_thePlayer.IsEnemyOf(theTargetEntity))
                        {
                            CUtilities.logDebug("Returned attack");
                            return OPINION_ATTACK;
                        }
                        else
                        {
                            CUtilities.logDebug("Returned inspect");
                            return OPINION_INSPECT;
                        }
                    }
                }
                else if (m_selectedEntity.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_3DS_PICKUP)
                {
                    return OPINION_TAKE;    //Pickups are always a take
                }
                CMD5_ModelController mc = (CMD5_ModelController)m_selectedEntity;
                if (mc.m_Actor != null)
                {
                    if (m_thePlayer.GetCharacterTarget() != null)
                    {
                        return mc.m_Actor.opinion;
                    }
                }
            }
        }
        return OPINION_INVALID;
    }

    /// <summary>
    /// First touch on mobile and the mouse elsewhere; mobile with no touches also uses the mouse
    /// position.
    /// </summary>
    internal static Vector3 getPointerPos()
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (Input.touches.Count() > 0)
            {
                return new Vector3(Input.touches[0].position.x, Input.touches[0].position.y, 0.0f);
            }
        }

        return Input.mousePosition;
    }

    /// <summary>
    /// Prefers the first touch that ended this frame, and otherwise the first touch.
    /// </summary>
    internal static Vector3 getPointerUpPos()
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (Input.touches.Count() > 0)
            {        
                Touch upTouch = Input.touches[0];
                bool endedFound = false;
                for (int i = 0; i < Input.touches.Count() && !endedFound; i++)
                {
                    Touch current = Input.touches[i];
                    if (current.phase == TouchPhase.Ended)
                    {
                        upTouch = current;
                        endedFound = true;
                    }
                }
                return new Vector3(upTouch.position.x, upTouch.position.y, 0.0f);
            }
        }

        return Input.mousePosition;
    }

    /// <summary>
    /// Turns a tap into a selection. Taps are ignored while the chat entry box shows or once the
    /// touch has dragged more than 10 units. A ray from the main camera through the release point
    /// tests only layer 11. The collider name's prefix mob, obj or opc picks the kind, and the
    /// number from the fifth character on is the ID. Hitting nothing clears the selection.
    /// </summary>
    internal void screenPressed()
    {
		if (m_hud.m_SwitchHud.m_playerToPlayerConversation.getDisplayEntryBoxShowing())
		{
			return;
		}

        if (m_dragDistance > 10.0f)
        {
            return;
        }
        CUtilities.logDebug("******************************************screenPressed*******************************************");

        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(getPointerUpPos());
        LayerMask mask = (1 << 11);
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, mask))
        {
            CUtilities.logDebug("Hit " + hit.collider.name);
            if (hit.collider.name.StartsWith("mob"))
            {

                // Substring(4) skips the three-letter prefix and one separator, so a name like
                // 'mob_57' yields 57; the separator itself is not checked.
                CCharacter targetedEntity = GetMobForID(System.Int32.Parse(hit.collider.name.Substring(4)));
                SelectEntityWithIndex(targetedEntity.GetModelController(), true);
            }
            else if (hit.collider.name.StartsWith("obj"))
            {
                int spawnID = System.Int32.Parse(hit.collider.name.Substring(4));
                for (int i = 0; i < m_spawnedItems.Count; i++)
                {
                    if (m_spawnedItems[i].m_clickableObject != null)
                    {
                        if (m_spawnedItems[i].m_itemSpawnID == spawnID)
                        {
                            SelectEntityWithIndex(m_spawnedItems[i].m_clickableObject, true);
                            break;
                        }
                    }
                }
            }
            else if (hit.collider.name.StartsWith("opc"))
            {
                CUtilities.logDebug("Hit " + hit.collider.name);
                CCharacter targetedEntity = GetCharacterForID(System.Int32.Parse(hit.collider.name.Substring(4)), false);
                SelectEntityWithIndex(targetedEntity.GetModelController(), true);
            }

        }
        else
        {
            CUtilities.logDebug("Hit nothing");
            SelectEntityWithIndex(null, true);
        }
    }

    /// <summary>
    /// Runs the HUD action button's current mode, unless the player is missing, dead or frozen.
    /// </summary>
    internal void ActionPressed()
    {
        if (m_thePlayer == null)
        {
            return;
        }

        if (m_thePlayer.GetBehaviourState() == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
        {
            return;
        }

        if (m_thePlayer.getFrozen())
        {
            return;
        }

        CUtilities.logDebug("action pressed");
        switch (m_hud.m_action_button_mode)
        {
            case CUI_Hud.HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_ATTACK:
                AttackPlayerTarget();
                break;
            case CUI_Hud.HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_INSPECT:
                ExaminePlayerTarget();
                break;
            case CUI_Hud.HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_TALK:
                TalkToPlayerTarget();
                break;
            case CUI_Hud.HUD_ACTION_BUTTON_MODE.HUD_ACTION_BUTTON_MODE_USE:
                CUtilities.logDebug("trying to pickup");
                // Walks the player toward the matching spawn and marks the action button as in
                // use.
                if (m_selectedEntity != null && m_selectedEntity.m_EntityType == C3DEntity.ENTITY_TYPE.ENTITY_3DS_PICKUP)
                {
                    CClickableObject clickedObject = (CClickableObject)m_selectedEntity;
                    for (int i = 0; i < m_spawnedItems.Count; i++)
                    {
                        CClickableObjectLoc currentSpawn = m_spawnedItems[i];
                        if (currentSpawn != null)
                        {
                            if (currentSpawn.m_clickableObject == clickedObject)
                            {
                                m_thePlayer.WalkTowardsObject(currentSpawn);
                                m_hud.ActionInUse(true);
                            }
                        }
                    }
                }
                break;
            default:
                break;
        }
    }

    
    /// <summary>
    /// Toggles attacking: pressing while already attacking the selected target stops the attack,
    /// unless the setting that prevents cancelling in combat is on.
    /// </summary>
    private void AttackPlayerTarget()
    {
        bool attackedRecently = m_thePlayer.GetAttackState();
        if (!m_controller.GetSettings().GetPreventCancelAttackInCombat() && attackedRecently && m_thePlayer.GetAttackTarget() == m_thePlayer.GetCharacterTarget())
        {
            m_hud.ActionInUse(false);
            m_thePlayer.StopAttacking();
        }
        else
        {
            m_hud.ActionInUse(true);
        
            AttackTarget();
        }
    }

    /// <summary>
    /// Starts an attack only on an enemy target.
    /// </summary>
    private void AttackTarget()
    { 
        CCharacter targetedEntity = m_thePlayer.GetCharacterTarget();

        if (targetedEntity != null)
        {
            if (m_thePlayer.IsEnemyOf(targetedEntity))
            {

                m_thePlayer.StartAttacking(targetedEntity); 
                
            }
        }
    }

    /// <summary>
    /// Toggles talking. Starting sets the talking state on a mob target, and updateGame opens the
    /// conversation once the player is within 3 units.
    /// </summary>
    private void TalkToPlayerTarget()
    {
        if (m_thePlayer.GetTalkingState())
        {
            m_thePlayer.StopTalking();
            m_hud.ActionInUse(false);
        }
        else
        {
            MoveToTarget();
            m_hud.ActionInUse(true);
        }
    }

    private void MoveToTarget()
    {
        
        CCharacter targetedEntity = m_thePlayer.GetCharacterTarget();

        if (targetedEntity != null && targetedEntity.GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB)
        {
            m_thePlayer.StartTalking(targetedEntity);
        }
    }

    /// <summary>
    /// Routes a server damage event. messageType 0 is player on mob, 1 mob on player, 2 mob on mob
    /// and 3 player on player. With both sides loaded, the caster reports the hit for display.
    /// Status-effect damage with a loaded target and a skill ID of 0 or more is applied to the
    /// target directly. Other events for unloaded characters, and anything before the level loads,
    /// are dropped.
    /// </summary>
    internal void DealDamage(int casterID, int targetID, int damage, int targetHealth, int messageType, int skillID, ATTACK_TYPE attackType, int reaction, int damageID)
    {
        if (!m_loadComplete)
        {
            return;
        }
        CCharacter casterEntity = null;
        CCharacter targetEntity = null;
        bool casterIsMob = false;
        bool targetIsMob = false;
        
        CBasicPC basicTarget = null;
        CBasicNPC nptarget = null;

        if (messageType == 2)
        {
            casterEntity = GetMobForID(casterID);
            targetEntity = GetMobForID(targetID);
            casterIsMob = true;
            targetIsMob = true;
            nptarget = GetBasicNPC(targetID);

        }
        else if (messageType == 0)
        {
            casterEntity = GetCharacterForID(casterID);
            targetEntity = GetMobForID(targetID);
            casterIsMob = false;
            targetIsMob = true;
            nptarget = GetBasicNPC(targetID);
        }
        else if (messageType == 1)
        {
            casterEntity = GetMobForID(casterID);
            targetEntity = GetCharacterForID(targetID);
            casterIsMob = true;
            targetIsMob = false;
            basicTarget = getBasicPC(targetID);
        }
        else if (messageType == 3)
        {
            casterEntity = GetCharacterForID(casterID);
            targetEntity = GetCharacterForID(targetID);
            casterIsMob = false;
            targetIsMob = false;
            basicTarget = getBasicPC(targetID);
        }


        double gameClock = m_controller.timeSinceAppStarted();

        if (casterEntity != null && targetEntity != null)
        {
            casterEntity.ReportDamage(targetID, targetIsMob, attackType, skillID, damage, gameClock, targetHealth, targetEntity, reaction, damageID);
        }
        else if( attackType == ATTACK_TYPE.ATTACK_TYPE_STATUS_EFFECT )
        {
            if (targetEntity != null && skillID >= 0)
            {
                double current_time = m_controller.SystemcurrentTimeSeconds();

                CUtilities.logDebug("game displaying damage of status effect Damage " + damage + " SkillID " + skillID + " time " + current_time);

                CDamageReport report = new CDamageReport(targetID, targetIsMob, attackType, skillID, damage, gameClock, targetHealth, reaction, casterID, casterIsMob, damageID);

                targetEntity.TakeDamage(report, true);
            }
        }
    }

    /// <summary>
    /// Resets a respawned character's health and position, clears combat references to it and moves
    /// its zone record. Respawning the own player also sets bFoundZoneLastTick.
    /// </summary>
    internal void RespawnPlayer(int characterID, Vector3 position, int characterHealth)
    {
        CCharacter targetCharacter = null;

        targetCharacter = GetCharacterForID(characterID);

        if (targetCharacter != null)
        {
            targetCharacter.CharacterData.CharacterDetails.SetHealth(characterHealth);

            Vector3 model_pos = targetCharacter.GetModelController().setPos(position, 0f);
            targetCharacter.SetPos(model_pos);
            targetCharacter.Respawn();
            m_combatManager.RemoveReferencesTo(targetCharacter);
            if (m_thePlayer != null)
            {
                m_thePlayer.RemoveCombatReferencesTo(targetCharacter);
            }
        }

        CBasicPC targetBasicPC = getBasicPC(characterID);
        if (targetBasicPC != null)
        {
            targetBasicPC.m_position = position;
        }

        if (targetCharacter == m_thePlayer)
        {
            bFoundZoneLastTick = true;
        }
    }

    /// <summary>
    /// Player-only lookup by server ID: own player, then other loaded players; mobs are not
    /// searched.
    /// </summary>
    internal CCharacter GetCharacterForID(int theID)
    {
        if (m_thePlayer != null)
        {
            if (GetPlayer().CharacterData.m_ServerCharacter_id == theID)
            {
                return GetPlayer();
            }
        }

        for (int i = 0; i < m_otherPlayers.Count; i++)
        {
            CCharacter otherPlayer = m_otherPlayers[i];
            if (otherPlayer != null)
            {
                if (otherPlayer.CharacterData.m_ServerCharacter_id == theID)
                {
                    return m_otherPlayers[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Writes an assessment of an NPC to chat. An opinion of 50 or more reads as friendly;
    /// otherwise the level difference picks the text. Example for a level 10 player: mob 16 very
    /// strong, 12 strong, 10 even, 7 weak, 4 very weak.
    /// </summary>
    internal void ExamineNPC(CNonPlayerCharacter examinedCharacter)
    {

        if (examinedCharacter == null)
        {
            return;
        }
        String name = null;
        int opinion = 0;
        int mobLevel = 0;
        int playerLevel = 0;

        name = examinedCharacter.CharacterData.GetName();
        opinion = examinedCharacter.GetActor().GetOpinion();
        mobLevel = (int)examinedCharacter.CharacterData.m_level;
        playerLevel = (int)GetPlayer().CharacterData.m_level;

        if (opinion >= 50)
        {
            AddLine(name + " looks friendly", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
        }
        else
        {
            if (mobLevel > (playerLevel + 5))
            {
                AddLine(name + " looks hostile. Looks like a very strong opponent.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            }
            else if (mobLevel > playerLevel)
            {
                AddLine(name + " looks hostile. Looks like a strong opponent.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            }
            else if (mobLevel < (playerLevel - 5))
            {
                AddLine(name + " looks hostile. Looks like a very weak opponent.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            }
            else if (mobLevel < playerLevel)
            {
                AddLine(name + "  looks hostile. Looks like a weak opponent.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            }
            else
            {
                AddLine(name + " looks hostile. Looks like an even match.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            }
        }
    }

	private CCharacter m_currentExaminedChar = null;
	
	/// <summary>
	/// For a selected player character, opens the examine page only if it is the loaded character
	/// of a zone record. A selected NPC instead gets a chat assessment of the player's target.
	/// </summary>
	internal void ExaminePlayerTarget()
	{
       	m_currentExaminedChar = null;

        if (m_selectedEntity != null)
        {
            if (m_selectedEntity.GetEntityType() == C3DEntity.ENTITY_TYPE.ENTITY_CHARACTER)
            {
                m_currentExaminedChar = ((CMD5_ModelController)m_selectedEntity).Character;
            }
            else if (m_selectedEntity.GetEntityType() == C3DEntity.ENTITY_TYPE.ENTITY_NPC)
            {
                ExamineNPC((CNonPlayerCharacter)GetPlayer().GetCharacterTarget());
                return;
            }
        }
        
        if (m_currentExaminedChar != null)
        {
            int characterID = (int)m_currentExaminedChar.CharacterData.m_ServerCharacter_id;

            CBasicPC theBPC = getBasicPC(characterID);

            if (theBPC != null)
            {
                if (theBPC.m_FullCharacter != null)
                {
                    if (theBPC.m_FullCharacter == m_currentExaminedChar)
                    {
                        setNextScreen(GameScreen.Examine);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cancels a pending damage event, using the same messageType mapping as DealDamage. The caster
    /// gets the first chance, and if it reports nothing cancelled, the target removes the damage
    /// from its display.
    /// </summary>
    internal void CancelDamage(int casterID, int targetID, int messageType, int damageID)
    {
        if (!m_loadComplete)
        {
            return;
        }
        CCharacter casterEntity = null;
        CCharacter targetEntity = null;
        bool targetIsMob = false;
        
        CBasicPC basicTarget = null;
        CBasicNPC nptarget = null;

        if (messageType == 2)
        {
            casterEntity = GetMobForID(casterID);
            targetEntity = GetMobForID(targetID);
            targetIsMob = true;
            nptarget = GetBasicNPC(targetID);

        }
        else if (messageType == 0)
        {
            casterEntity = GetCharacterForID(casterID);
            targetEntity = GetMobForID(targetID);
            targetIsMob = true;
            nptarget = GetBasicNPC(targetID);
        }
        else if (messageType == 1)
        {
            casterEntity = GetMobForID(casterID);
            targetEntity = GetCharacterForID(targetID);
            targetIsMob = false;
            basicTarget = getBasicPC(targetID);
        }
        else if (messageType == 3)
        {
            casterEntity = GetCharacterForID(casterID);
            targetEntity = GetCharacterForID(targetID);
            basicTarget = getBasicPC(targetID);
        }

        bool finished = false;

        if (casterEntity != null)
        {
            finished = casterEntity.AttemptToCancelDamage(targetIsMob, targetID, damageID);
        }

        if (!finished && targetEntity != null)
        {
            targetEntity.PullDamageFromDisplay(casterID, damageID);
        }
    }

    /// <summary>
    /// Clears the attack targets of all loaded mobs and other players.
    /// </summary>
    internal void nullOthersAttackTargets()
    {
        for (int i = 0; i < m_theMobs.Count; i++)
        {
            CNonPlayerCharacter mob = m_theMobs[i];

            if (mob != null)
            {
                mob.SetAttackTarget(null);
            }
        }

        for (int i = 0; i < m_otherPlayers.Count; i++)
        {
            COtherPlayerCharacter otherPlayer = m_otherPlayers[i];

            if (otherPlayer != null)
            {
                otherPlayer.SetAttackTarget(null);
            }
        }
    }

    internal void setNumExtraSlots(int _newSize)
    {
        m_hudSlotManager.NumExtra = _newSize;
    }

    /// <summary>
    /// entityType 0 is a player and 1 a mob. For players the value is stored as the record's health
    /// percent, applied with SetHealth to the own player and with SetHealthByPercent to other
    /// loaded players. For mobs it is stored as current health on the record and on the loaded mob.
    /// </summary>
    internal void SetUpdatedHealthValue(int entityType, int serverID, int newHealthValue)
    {
        CCharacter targetEntity = null;

        if (entityType == 0)
        {
            CBasicPC currentBasic = getBasicPC(serverID);
            if (currentBasic != null)
            {
                currentBasic.m_currentPercentHealth = newHealthValue;
            }
            targetEntity = GetCharacterForID(serverID);
            if (m_thePlayer != null && serverID == m_thePlayer.CharacterData.m_ServerCharacter_id)
            {
                int oldHealth = m_thePlayer.CharacterData.CharacterDetails.GetHealth();
                m_thePlayer.CharacterData.CharacterDetails.SetHealth(newHealthValue);

                if (oldHealth > newHealthValue)
                {
                }
                else if (oldHealth < newHealthValue)
                {
                }
            }
            else if (targetEntity != null)
            {
                targetEntity.CharacterData.CharacterDetails.SetHealthByPercent(newHealthValue);
            }
        }
        else if (entityType == 1)
        {

            CBasicNPC basic = GetBasicNPC(serverID);
            if (basic != null)
            {
                basic.m_currentHealth = newHealthValue;
            }
            targetEntity = GetMobForID(serverID);
            if (targetEntity != null)
            {
                targetEntity.CharacterData.CharacterDetails.SetHealth(newHealthValue);
            }
        }
    }

    /// <summary>
    /// Builds the kill line for chat plus a HUD notification per item. Example: 'You killed a X.
    /// Experience gained: 50. Gold won: 3. Item found: 1 Y, 2 Zs'; plurals just append 's'. A kill
    /// by another player is named only when the killer is in the zone; otherwise the line starts
    /// with the rewards.
    /// </summary>
    internal void PlayMobDeathReport(CDeathReport theReport)
    {
        String reportStr = String.Empty;
        int mobTemplateID = theReport.GetMobTemplateID();
        int CharacterID = theReport.GetKillerID();
        int expWon = theReport.GetExpWon();
        int coinsWon = theReport.GetCoinsWon();
        // Default verb when the template has no death string.
        String deathString = "killed a";
        String newDeathstring = m_mobTemplateManager.GetDeathStringForID(mobTemplateID);

        if (newDeathstring != null)
        {
            deathString = newDeathstring;
        }

        if (GetPlayer().CharacterData.m_ServerCharacter_id == CharacterID)
        {
            CMobTemplate targetTemplate = m_mobTemplateManager.GetTemplateForID(mobTemplateID);
            if (targetTemplate != null)
            {
                reportStr += "You " + deathString + " " + CommonValues.getNameNoPrefixes(targetTemplate.Name);
            }
        }
        else
        {
            CBasicPC killer = getBasicPC(CharacterID);

            if (killer != null)
            {
                CMobTemplate killed = m_mobTemplateManager.GetTemplateForID(mobTemplateID);
                string killerName = CommonValues.getNameNoPrefixes(killer.m_name);
                if (killed != null)
                {
                    reportStr += killerName + " " + deathString + " " + CommonValues.getNameNoPrefixes(killed.Name);
                }
            }
        }

        if (expWon > 0)
        {
            reportStr += ". Experience gained: " + expWon;
        }

        if (coinsWon > 0)
        {
            reportStr += ". Gold won: " + coinsWon;
        }

        List<CItemReward> theList = theReport.GetItemRewards();

        if (theList != null)
        {
            int listLength = theList.Count;

            for (int i = 0; i < listLength; i++)
            {
                CItemReward theReward = theList[i];

                if (theReward != null)
                {
                    int theItemID = theReward.GetItemTemplateID();
                    int theItemQuantity = theReward.GetQuantity();

                    CItemTemplate givenItemTemplate = m_controller.m_masterItemsManager.GetItemTemplateForID(theItemID);
                    
                    if (givenItemTemplate != null)
                    {
                        String itemName = givenItemTemplate.getName();

                        if (i > 0)
                        {
                            if (theItemQuantity == 1)
                            {
                                reportStr += ", " + theItemQuantity + " " + itemName;
                            }
                            else
                            {
                                reportStr += ", " + theItemQuantity + " " + itemName + "s";
                            }
                        }
                        else
                        {
                            if (theItemQuantity == 1)
                            {
                                reportStr += ". Item found: " + theItemQuantity + " " + itemName;
                            }
                            else
                            {
                                reportStr += ". Items found: " + theItemQuantity + " " + itemName + "s";
                            }
                        }

                        if (theItemQuantity < 2)
                        {
                            m_hud.addNotification(CUI_Hud.NOTIFICATION_TYPE.INVENTORY, "Gained item: " + itemName);
                        }
                        else
                        {
                            m_hud.addNotification(CUI_Hud.NOTIFICATION_TYPE.INVENTORY, "Gained items: " + theItemQuantity + " " + itemName + "s");
                        }
                        itemName = null;
                    }
                }
            }
        }

        AddLine(reportStr, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
    }

    private void SetUpSocialConnectionsToPlayer()
    {
        for (int i = 0; i < m_basicPCs.Count; i++)
        {
            CBasicPC currentPC = m_basicPCs[i];
            if (currentPC != null)
            {
                SetRelationshipToPlayer(currentPC);
            }
        }
    }

    /// <summary>
    /// Party membership takes precedence over friendship, and anyone else gets NONE. The loaded
    /// character, if any, redraws its floating info.
    /// </summary>
    private void SetRelationshipToPlayer(CBasicPC currentPC)
    {
        if (currentPC == null)
        {
            return;
        }
        HW_PC_CONNECTION_TO_PLAYER targetConnection = HW_PC_CONNECTION_TO_PLAYER.HW_PC_CONNECTION_TO_PLAYER_NONE;
        
        int serverID = currentPC.m_serverID;

        for (int i = 0; i < m_partyMembers.Count; i++)
        {
            CSocialPlayerCharacter currentPartyMember = m_partyMembers[i];
                
            if (currentPartyMember != null)
            {
                if (currentPartyMember.m_serverID == serverID)
                {
                    targetConnection = HW_PC_CONNECTION_TO_PLAYER.HW_PC_CONNECTION_TO_PLAYER_PARTY;
                }
            }
        }

        if (targetConnection == HW_PC_CONNECTION_TO_PLAYER.HW_PC_CONNECTION_TO_PLAYER_NONE)
        {
            for (int i = 0; i < m_friendsList.Count; i++)
            {
                CSocialPlayerCharacter currentFriend = m_friendsList[i];
                if (currentFriend != null)
                {
                    if (currentFriend.m_serverID == serverID)
                    {
                        targetConnection = HW_PC_CONNECTION_TO_PLAYER.HW_PC_CONNECTION_TO_PLAYER_FRIEND;
                    }
                }
            }
        }

        currentPC.SetConnectionToPlayer(targetConnection);

        if (currentPC.m_FullCharacter != null)
        {
            currentPC.m_FullCharacter.m_refreshFloatyInfo = true;
        }
    }

    /// <summary>
    /// Adds a system or chat line. With fewer than 6 lines the scroll view resets; from 6 on, the
    /// label's collider auto-resizes and is refreshed. The history position then resets without
    /// dragging to the bottom.
    /// </summary>
    internal void AddLine(String theText, HW_CHAT_BOX_CHANNEL textChannel, int textID = 0)
    {
        if (m_hud.GetTextBox() != null)
        {

            if (m_hud.GetTextBox().GetTextCount() < 6)
            {
                m_hud.m_SwitchHud.m_chatRoot.transform.FindChild("pnlClippedChatWindow").gameObject.GetComponent<UIScrollView>().ResetPosition();
            } else {
                m_hud.m_SwitchHud.m_chatRoot.transform.FindChild("pnlClippedChatWindow").gameObject.transform.FindChild("txtClippedChat").GetComponent<UILabel>().autoResizeBoxCollider = true;
                m_hud.m_SwitchHud.RefreshChatBoxCollider();
            }
            m_hud.GetTextBox().AddLine(theText, textChannel, textID);
            m_hud.m_SwitchHud.resetChatHistoryPosition(false);
        }
    }

    internal void UpdateChatLog()
    {
        if (m_hud.GetTextBox() != null)
        {
            m_hud.GetTextBox().setChatHistory();
        }
    }

    /// <summary>
    /// Applies a periodic interest-list update. The zone record gets health, combat and position
    /// and is marked visible, and the own player gets health and combat. Other loaded players and
    /// loaded mobs also move, through their model controller when they have one, so the model keeps
    /// its current yaw.
    /// </summary>
    internal void SetUpdatedDataForInterestList(int entityType, int serverID, int newHealthValue, bool inCombat, float newX, float newY, float newZ)
    {
        CCharacter targetEntity = null;

        if (entityType == 0)
        {
            CBasicPC currentBasic = getBasicPC(serverID);
            if (currentBasic != null)
            {
                currentBasic.m_currentPercentHealth = newHealthValue;
                currentBasic.m_inCombat = inCombat;
                currentBasic.m_position.x = newX;
                currentBasic.m_position.y = newY;
                currentBasic.m_position.z = newZ;
                currentBasic.m_visible = true;
            }
            targetEntity = GetCharacterForID(serverID);
            if (m_thePlayer != null && serverID == m_thePlayer.CharacterData.m_ServerCharacter_id)
            {
                int oldHealth = m_thePlayer.CharacterData.CharacterDetails.GetHealth();
                m_thePlayer.CharacterData.CharacterDetails.SetHealth(newHealthValue);

                if (oldHealth > newHealthValue)
                {
                }
                else if (oldHealth < newHealthValue)
                {
                }
                m_thePlayer.SetInCombat(inCombat);
            }
            else if (targetEntity != null)
            {
                targetEntity.CharacterData.CharacterDetails.SetHealthByPercent(newHealthValue);
                targetEntity.SetInCombat(inCombat);

                Vector3 model_pos = currentBasic.m_position;

				if (targetEntity.GetModelController() != null)
				{
				    model_pos = targetEntity.GetModelController().setPos(model_pos, targetEntity.GetModelController().m_yAngle);	
				}
                
                targetEntity.SetPos(model_pos);
            }
        }
        else if (entityType == 1)
        {

            CBasicNPC basic = GetBasicNPC(serverID);
            if (basic != null)
            {
                basic.m_currentHealth = newHealthValue;
                basic.m_inCombat = inCombat;
                basic.m_position.x = newX;
                basic.m_position.y = newY;
                basic.m_position.z = newZ;
            }
            targetEntity = GetMobForID(serverID);
            if (targetEntity != null)
            {
                targetEntity.CharacterData.CharacterDetails.SetHealth(newHealthValue);
                targetEntity.SetInCombat(inCombat);

                Vector3 model_pos = basic.m_position;
				
				if (targetEntity.GetModelController() != null)
				{
				    model_pos = targetEntity.GetModelController().setPos(model_pos, targetEntity.GetModelController().m_yAngle);	
				}
                
                targetEntity.SetPos(model_pos);
            }
        }
    }
	
	   /// <summary>
	   /// Sets the in-combat flag on the record and on the loaded character, using the same
	   /// entityType codes.
	   /// </summary>
	   internal void SetInCombatForEntity(int entityType, int serverID, bool inCombat)
    {
        CCharacter targetEntity = null;

        if (entityType == 0)
        {
            CBasicPC currentBasic = getBasicPC(serverID);
            if (currentBasic != null)
            {
                currentBasic.m_inCombat = inCombat;
            }
            targetEntity = GetCharacterForID(serverID);
            if (m_thePlayer != null && serverID == m_thePlayer.CharacterData.m_ServerCharacter_id)
            {
                m_thePlayer.SetInCombat(inCombat);
            }
            else if (targetEntity != null)
            {
                targetEntity.SetInCombat(inCombat);

            }
        }
        else if (entityType == 1)
        {

            CBasicNPC basic = GetBasicNPC(serverID);
            if (basic != null)
            {
                basic.m_inCombat = inCombat;
            }
            targetEntity = GetMobForID(serverID);
            if (targetEntity != null)
            {
                targetEntity.SetInCombat(inCombat);
            }
        }
    }

    /// <summary>
    /// Chat line with a sender. On the system channel the name holds a numeric SYSTEM_MESSAGE_TYPE,
    /// which int.Parse requires, and a popup type also raises an alert. Lines sent by the player's
    /// own name scroll the history to the bottom.
    /// </summary>
    internal void AddLine(String theName, String theText, HW_CHAT_BOX_CHANNEL textChannel, int textID)
    {
        if (m_hud.GetTextBox() != null)
        {
            if (m_hud.GetTextBox().GetTextCount() < 6)
            {
                m_hud.m_SwitchHud.m_chatRoot.transform.FindChild("pnlClippedChatWindow").gameObject.GetComponent<UIScrollView>().ResetPosition();
            }
            else {
                m_hud.m_SwitchHud.m_chatRoot.transform.FindChild("pnlClippedChatWindow").gameObject.transform.FindChild("txtClippedChat").GetComponent<UILabel>().autoResizeBoxCollider = true;
                m_hud.m_SwitchHud.RefreshChatBoxCollider();
            }
            m_hud.GetTextBox().AddLine(theName, theText, textChannel, textID);
        }

        if (textChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM && theName != null)
        {
            SYSTEM_MESSAGE_TYPE messageType = (SYSTEM_MESSAGE_TYPE)(System.Int32.Parse(theName));

            if (messageType == SYSTEM_MESSAGE_TYPE.SYSTEM_MESSAGE_TYPE_CLAN)
            {
                CUtilities.logDebug("Clan message recieved");
            }

            if (messageType == SYSTEM_MESSAGE_TYPE.SYSTEM_MESSAGE_TYPE_POPUP)
            {
                m_controller.CreateAlert("", theText);
            }

        }
        bool dragToBottom = false;
        if (m_thePlayer.CharacterData.GetName() == theName)
        {
            dragToBottom = true;
        }

        m_hud.m_SwitchHud.resetChatHistoryPosition(dragToBottom);
    }
    

    /// <summary>
    /// Asks the server, reliable and ordered, to pick up a spawn if the player is within 1 unit in
    /// 2D; otherwise writes a too-far message to chat.
    /// </summary>
    internal void PickupObject(CClickableObjectLoc objectToPickUp)
    {
        if (objectToPickUp == null)
        {
            return;
        }
        CClickableObjectLoc currentSpawn = objectToPickUp;

        float distance = C3DMath.Magnitude2D(currentSpawn.m_location - m_thePlayer.GetPos());

        if (distance <= 1.0f)
        {
            NetOutgoingMessage message = m_controller.m_networkManager.createMessage(NetworkManager.NetworkCommandType.PickupItem);
            message.WriteVariableInt32(currentSpawn.m_itemSpawnID);
            m_controller.m_networkManager.m_client.SendMessage(message, NetDeliveryMethod.ReliableOrdered);
        }
        else
        {
            String name = currentSpawn.m_itemTemplate.getName();
            AddLine(name + " is too far away", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
        }
    }

    /// <summary>
    /// Removes a spawn by ID: stops any walk toward it, drops the selection if it was selected,
    /// destroys its object and removes it from the active entities and the spawn list.
    /// </summary>
    internal void despawnItem(int spawnID)
    {
        for (int i = 0; i < m_spawnedItems.Count; i++)
        {
            if (m_spawnedItems[i].m_itemSpawnID == spawnID)
            {
                if (m_thePlayer.GetObjectToPickUp() == m_spawnedItems[i])
                {
                    m_thePlayer.WalkTowardsObject(null);
                }
                if (m_spawnedItems[i].m_clickableObject != null)
                {
                    CClickableObject theObject = m_spawnedItems[i].m_clickableObject;
                    if (theObject.m_selected)
                    {
                        deSelectSelectedEntity();
                    }

                    for (int j = 0; j < m_activeEntities.Count; j++)
                    {
                        if (theObject == m_activeEntities[j])
                        {
                            theObject.destroyObjects();
                            m_activeEntities.RemoveAt(j);
                        }
                    }
                }
                m_spawnedItems.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Adds a spawn and checks it at once, so an item already within 40 units appears this frame.
    /// </summary>
    internal void spawnItem(CClickableObjectLoc newSpawn)
    {
        m_spawnedItems.Add(newSpawn);

        double gameTick = NetTime.Now;
        checkSpawnedItemVisibility(m_thePlayer.GetPos(), newSpawn, gameTick);
    }

    /// <summary>
    /// Removes the selection ring and forgets the selected entity, also clearing the last and new
    /// entities if they match, so a later tap cannot count as a second tap on something removed.
    /// </summary>
    private void deSelectSelectedEntity()
    {
        destroySelectionCircle();

        if (m_selectedEntity != null)
        {
            m_selectedEntity.m_selected = false;
            if (m_lastSelectedEntity == m_selectedEntity)
            {
                m_lastSelectedEntity = null;
            }
            if (m_newSelectedEntity == m_selectedEntity)
            {
                m_newSelectedEntity = null;
            }
            m_selectedEntity = null;

            m_hud.SetHudActionMode();
        }
    }

    private void destroySelectionCircle()
    {
        if (m_SelectionCircle != null)
        {
            UnityEngine.Object.Destroy(m_SelectionCircle);
            m_SelectionCircle = null;
        }
    }

    /// <summary>
    /// Display name for a damage type; null for types not listed.
    /// </summary>
    internal String getDamageTypeName(DAMAGE_TYPE damageType)
    {
        switch (damageType)
        {
            case DAMAGE_TYPE.PIERCING_DAMAGE:
                return "Piercing";
            case DAMAGE_TYPE.SLASHING_DAMAGE:
                return "Slashing";
            case DAMAGE_TYPE.CRUSHING_DAMAGE:
                return "Crushing";
            case DAMAGE_TYPE.HEAT_DAMAGE:
                return "Heat";
            case DAMAGE_TYPE.COLD_DAMAGE:
                return "Cold";
            case DAMAGE_TYPE.MAGIC_DAMAGE:
                return "Magic";
            case DAMAGE_TYPE.POISON_DAMAGE:
                return "Poison";
        }

        return null;
    }

    /// <summary>
    /// Colour tag for comparing stats: red when the player's value is higher, green when lower,
    /// white when equal.
    /// </summary>
    internal String getStatTextColour(int playerStat, int otherStat)
    {
        if (playerStat > otherStat)
        {
            return "[FF0000]";
        }
        else if (playerStat < otherStat)
        {
            return "[00FF00]";
        }
        return "[FFFFFF]";
    }

    internal void SortClan()
    {
        if (m_playersClan != null)
        {
            m_playersClan.SortClan();
        }
    }

    /// <summary>
    /// Defers the social refresh to the next updateGame.
    /// </summary>
    internal void SocialListsUpdated()
    {
        m_socialListsUpdated = true;
    }

    /// <summary>
    /// Registers a player entering the zone; the object returned by the global social list is the
    /// one stored and used from then on. A character is built immediately if the player is within
    /// 45 units (plain 2D distance) and the zone has finished loading. Party members are linked to
    /// the record.
    /// </summary>
    internal void AddOtherPlayerCharacter(CBasicPC basicPC)
    {
        basicPC = (CBasicPC)m_controller.m_networkManager.addToGlobalSocialList(basicPC, CSocialPlayerCharacter.Flags.Regional);
        m_basicPCs.Add(basicPC);
        basicPC.Online = true;

        float distance = C3DMath.Magnitude2D(m_thePlayer.GetPos() - basicPC.m_position);

        if (distance < HW_C_GAME_HIGH_PLAYER_MAX_RANGE && m_ZoneLoadingComplete == true)
        {
            COtherPlayerCharacter playerCharacter = CreateOtherPlayerCharacter(basicPC);

            basicPC.m_FullCharacter = playerCharacter;
            basicPC.m_visible = true;
        }

        for (int i = 0; i < m_partyMembers.Count; i++)
        {
            if (basicPC.m_serverID == m_partyMembers[i].m_serverID)
            {
                m_partyMembers[i].m_basicPCLink = basicPC;
                CUtilities.logDebug("party member " + m_partyMembers[i].m_name + " entered the zone");
            }
        }

        if( m_UI_Social != null )
        {
            m_UI_Social.GlobalListChanged = true;
        }
    }

    /// <summary>
    /// Builds a full character for a zone record, first destroying any existing one with the same
    /// ID, and returns null for the own player. Direction degrees become (sin, cos), so 90 faces
    /// (1, 0). The main hand is slot 0 and sets subtype and attack speed; the off hand is slot 5,
    /// or -1 when empty. A pending attack on the record is replayed once the character exists.
    /// </summary>
    internal COtherPlayerCharacter CreateOtherPlayerCharacter(CBasicPC basicPC)
    {
        int characterID = basicPC.m_serverID;
        if (m_thePlayer.CharacterData.m_ServerCharacter_id == characterID)
        {
            return null;
        }

        DestroyOtherPlayerCharacter(characterID);

        CUtilities.LogHeapSize("CREATING CHARACTER2: " + basicPC.m_name);
        COtherPlayerCharacter newCharacter = new COtherPlayerCharacter(m_controller);
        
        CCharacterData characterData = new CCharacterData(m_controller, basicPC);
        CUtilities.LogHeapSize("CREATING CHARACTER3: " + basicPC.m_name);
        newCharacter.SetInCombat(basicPC.m_inCombat);
        newCharacter.SetCombatManager(m_combatManager);
        newCharacter.SetConnectionToPlayer(basicPC.GetConnectionToPlayer());
        newCharacter.CharacterData.CopyCharacterData(characterData);
        newCharacter.SetPos(basicPC.m_position);
        
        CUtilities.LogHeapSize("CREATING CHARACTER4: " + basicPC.m_name);

        float x = (float)Math.Sin((basicPC.m_direction / 180) * Math.PI);
        float y = (float)Math.Cos((basicPC.m_direction / 180) * Math.PI);
        CUtilities.LogHeapSize("CREATING CHARACTER5: " + basicPC.m_name);
        for (int i = 0; i < basicPC.m_statusEffects.Count; i++ )
        {
            CCharacterStatusEffect currentEffect = basicPC.m_statusEffects[i];
            newCharacter.AddStatusEffect(currentEffect.m_statusEffectTemplate, currentEffect.GetEffectLevel(), currentEffect.GetExpiryTime(), currentEffect.getCasterAbilityLevel(), currentEffect.getStatModifier());
            
            CUtilities.LogHeapSize("CREATING CHARACTER5-"+i+": " + basicPC.m_name);
        }

        CItemTemplate mainhand = m_controller.m_masterItemsManager.GetItemTemplateForID(basicPC.GetIDForSlot(0));
        CItemTemplate offhand = m_controller.m_masterItemsManager.GetItemTemplateForID(basicPC.GetIDForSlot(5));
        CUtilities.LogHeapSize("CREATING CHARACTER6: " + basicPC.m_name);
        if( mainhand != null )
        {
            CCharacterDetails characterDetails = newCharacter.CharacterData.CharacterDetails;
            newCharacter.SetSubType(mainhand.m_subtype);
            int attackSpeed = mainhand.getAttackSpeed();
            characterDetails.SetAttackSpeed(attackSpeed);
        }
        
        if( offhand != null )
        {
            newCharacter.SetOffHandType(offhand.m_subtype);
        }
        else
        {
            newCharacter.SetOffHandType(-1);
        }
        CUtilities.LogHeapSize("CREATING CHARACTER7: " + basicPC.m_name);
        newCharacter.m_DesiredDestination = basicPC.m_position;
        newCharacter.m_DesiredOrientation = new Vector2(x, y);
        newCharacter.SetDirection(x, y);

        newCharacter.SetMovementSpeed(0f);
        CUtilities.LogHeapSize("CREATING CHARACTER8: " + basicPC.m_name);
        newCharacter.LoadModel(m_MobsAndPlayersRoot, m_ResourceManager, CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER, CBGLoadingTask.Priority.Low);
        CUtilities.LogHeapSize("CREATING CHARACTER9: " + basicPC.m_name);
        newCharacter.UpdateDirection();
        newCharacter.GetModelBase().setRootLayer(16);
        newCharacter.SetPos(basicPC.m_position);
        newCharacter.GetModelBase().setPosition(basicPC.m_position);
        m_activeEntities.Add(newCharacter.GetModelController());
        m_otherPlayers.Add(newCharacter);
        newCharacter.changeNameSize();
        newCharacter.shouldDrawName(m_controller.m_settings.GetShowNames());
        newCharacter.shouldDrawOverheadSymbol(m_controller.m_settings.GetShowSymbols());


        CUtilities.logDebug("*** adding new char " + newCharacter.CharacterData.GetName());
        
        if (basicPC.AttackTargetID > -1)
        {
            EntitiesAttackingMobs.Remove(basicPC);
            EntitiesAttackingPlayers.Remove(basicPC);
            SetEntityAttackingEntity(false, basicPC.ServerID, basicPC.AttackTargetType == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB, basicPC.AttackTargetID);
        }

        return newCharacter;
    }

    /// <summary>
    /// Destroys another player's loaded character: combat references, list entry, active entity and
    /// selection, then its model. The zone record and its m_FullCharacter are left to the caller,
    /// and the own player's ID is ignored.
    /// </summary>
    private void DestroyOtherPlayerCharacter(int characterToRemove)
    {
        if (m_thePlayer.CharacterData.m_ServerCharacter_id != characterToRemove)
        {
            CCharacter targetCharacter = null;

            targetCharacter = GetCharacterForID(characterToRemove);

            if (targetCharacter != null)
            {
                m_combatManager.RemoveReferencesTo(targetCharacter);
                if (m_thePlayer != null)
                {
                    m_thePlayer.RemoveCombatReferencesTo(targetCharacter);
                }
                int removeIndex = -1;
                for (int i = 0; i < m_otherPlayers.Count && removeIndex < 0; i++)
                {
                    if (targetCharacter == m_otherPlayers[i])
                    {
                        removeIndex = i;
                    }
                }
                if (removeIndex >= 0)
                {
                    m_otherPlayers.RemoveAt(removeIndex);
                }
                if (targetCharacter != m_thePlayer)
                {
                    CMD5_ModelController targetMD5 = targetCharacter.GetModelController();
                    if (targetMD5 != null)
                    {
                        int removeEntityIndex = -1;
                        for (int i = 0; i < m_activeEntities.Count && removeEntityIndex < 0; i++)
                        {
                            if (m_activeEntities[i] == targetMD5)
                            {
                                removeEntityIndex = i;
                            }
                        }
                        if (removeEntityIndex >= 0)
                        {
                            if (m_selectedEntity == targetMD5)
                            {
                                deSelectSelectedEntity();
                            }
                            m_activeEntities.RemoveAt(removeEntityIndex);
                        }
                    }
                    targetCharacter.DestroyModel();
                }
            }
        }
    }

    /// <summary>
    /// Removes a player who left the zone: party links, trade partner, zone record, social list
    /// flag, pending attacks and loaded character.
    /// </summary>
    internal void RemoveOtherPlayerCharacter(uint characterToRemove)
    {
        for (int i = 0; i < m_partyMembers.Count; i++)
        {
            if (characterToRemove == m_partyMembers[i].m_serverID)
            {
                m_partyMembers[i].m_basicPCLink = null;
                CUtilities.logDebug("party member " + m_partyMembers[i].m_name + " left the zone");
            }
        }
		
		if( m_UI_Trade != null )
		{
			if( m_UI_Trade.GetTradingCharacterID() == characterToRemove )
			{
				m_UI_Trade.SetTradingCharacterID( -1 );
			}
		}

        for (int i = 0; i < m_basicPCs.Count; i++)
        {
            if (m_basicPCs[i].m_serverID == characterToRemove)
            {
                m_controller.m_networkManager.removeFromGlobalSocialList(m_basicPCs[i], CSocialPlayerCharacter.Flags.Regional);
                m_entitiesAttackingMobs.Remove(m_basicPCs[i]);
                m_entitiesAttackingPlayers.Remove(m_basicPCs[i]);
                m_basicPCs.RemoveAt(i);
                break;
            }
        }

        DestroyOtherPlayerCharacter((int)characterToRemove);

        if( m_UI_Social != null )
        {
            m_UI_Social.GlobalListChanged = true;
        }
    }

    /// <summary>
    /// Handles the player's root collider entering or leaving a zone point trigger; other colliders
    /// are ignored. On entry a required quest (-1 for none) is checked first, then minimum level,
    /// and a travel or refusal popup is shown. m_nextZone and m_nextZonePoint are set only when
    /// travel is allowed. Leaving, or touching an object that is not a zone point, removes both
    /// popup types.
    /// </summary>
    internal void ZonePointCollisionUpdate(Collider collider, GameObject collisionObject, bool entered)
    {
        if (collider.gameObject != m_thePlayer.GetModelBase().m_rootObject)
        {
            return;
        }

        ConfirmPopup_HUD popup = m_controller.m_popupHUD;

        if (m_zonePointManager != null)
        {
            CZonePointObject zpo = m_zonePointManager.testZonePointObjects(collisionObject);
            
            if (zpo != null)
            {
                if (entered)
                {
                    CUtilities.logDebug("ZonePointCollisionUpdate : zpo!=null");

                    CUtilities.logDebug("ZonePointCollisionUpdate : !bFoundZoneLastTick");
                    if (zpo.m_quest_completed != -1 && !m_quests.IsCompleted(zpo.m_quest_completed))
                    {
                        String zonename = m_controller.getZoneName(zpo.m_destinationZone);
                        m_controller.AddConfirmPopup("You need to have completed the quest '" + m_quests.GetQuestName(zpo.m_quest_completed) + "' to travel to " + zonename, PopupDataContainer.POPUP_TYPE.POPUP_NO_ZONE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 0, -1);
                    }
                    else if (m_thePlayer.GetLevel() >= zpo.m_min_level)
                    {
                        m_nextZone = zpo.m_destinationZone;
                        m_nextZonePoint = zpo.m_zonePointObject_id;
                        String zonename = m_controller.getZoneName(m_nextZone);
                        m_controller.AddConfirmPopup("Travel to " + zonename + "?", PopupDataContainer.POPUP_TYPE.POPUP_ZONE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 0, -1);
                    }
                    else
                    {
                        String zonename = m_controller.getZoneName(zpo.m_destinationZone);
                        m_controller.AddConfirmPopup("You are too low level to travel to " + zonename, PopupDataContainer.POPUP_TYPE.POPUP_NO_ZONE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 0, -1);
                    }

                    bFoundZoneLastTick = true;
                }
                else
                {
                    bFoundZoneLastTick = false;
                    popup.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_ZONE);
                    popup.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_NO_ZONE);
                }
            }
            else
            {
                bFoundZoneLastTick = false;
                popup.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_ZONE);
                popup.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_NO_ZONE);
            }
        }

        if (!entered)
        {
            bFoundZoneLastTick = false;
            popup.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_ZONE);
            popup.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_NO_ZONE);
        }
    }

    /// <summary>
    /// Replaces the quest holder with an empty one and returns it.
    /// </summary>
    internal QuestHolder DestroyAndCreateQuestHolder()
    {
        m_quests = null;
        m_quests = new QuestHolder(this);
        return m_quests;
    }

    /// <summary>
    /// Applies a server position correction with angle in degrees; sin and -cos of (180 - angle)
    /// equal (sin angle, cos angle), so 0 faces (0, 1) and 90 faces (1, 0). For the own player it
    /// stops movement, sets camera yaw to the angle, and either starts a zone change or moves the
    /// model and refreshes streaming and renderers. Other players are sent to the position with the
    /// snap flag set, and unknown characters are ignored.
    /// </summary>
    internal void CorrectPlayerData(int ZoneID, Vector3 position, float angle, int characterID)
    {
        float preciseAngle = angle;
        float x = (float)Math.Sin((0.017453292519943295 * (180f - angle)));
        float y = -(float)Math.Cos((0.017453292519943295 * (180f - angle)));

        CCharacter targetCharacter = null;

        targetCharacter = GetCharacterForID(characterID);

        if (targetCharacter != null)
        {
            Vector3 model_pos = position;
			
			if (targetCharacter.GetModelController() != null)
			{
			    model_pos = targetCharacter.GetModelController().setPos(position, targetCharacter.GetModelController().m_yAngle);	
			}
            
            targetCharacter.SetPos(model_pos);
            targetCharacter.SetDirection(angle);
            targetCharacter.UpdateDirection();
        }
        else
        {
            return;
        }
        CUtilities.logDebug(" CorrectPlayerData "+m_thePlayer.GetPos());
        if (m_thePlayer != null && characterID == m_thePlayer.CharacterData.m_ServerCharacter_id)
        {
            if (m_hud != null)
            {
                m_hud.ResetJoypad();
            }
            m_thePlayer.SetMovementSpeed(0);

            m_yangle = preciseAngle;

            bFoundZoneLastTick = true;


            if (ZoneID != m_zone)
            {
                m_controller.m_zonePending = ZoneID;
                m_controller.setupLoadingScreen();
                // Stores the current m_zone on the player's data before the pending zone loads,
                // then records the correction time.
                m_thePlayer.CharacterData.m_zone_id = (uint)m_zone;
                m_lastGameTime = 0;
                double timeNow = m_controller.timeSinceAppStarted();
                SetTimeAtLastServerPositionCorrection(timeNow);
            }
            else
            {
                m_thePlayer.GetModelController().m_currentModel.setPosition(position);

                updateMobsAndPlayers();

                resetRenderers(m_rootRenderQuadTree);
            }
        }
        else
        {
            COtherPlayerCharacter otherPlayerChar = (COtherPlayerCharacter)targetCharacter;
            otherPlayerChar.setDestination(position, new Vector2(x, y), true, 0);
        }
    }

    /// <summary>
    /// Announces a discovered teleport location in chat and on the HUD when the map manager knows
    /// its name, and records it on the player.
    /// </summary>
    internal void TeleportLocationDiscovered(int teleportLocationID)
    {
        String teleportLocationName = m_mapManager.GetTeleportLocationNameForID(teleportLocationID);
        
        if (teleportLocationName != null)
        {
            String notificationText = teleportLocationName + " discovered";
            AddLine(notificationText, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            m_hud.addNotification(CUI_Hud.NOTIFICATION_TYPE.MAP, notificationText);
        }
        
        if (m_thePlayer != null)
        {
            m_thePlayer.AddTeleportationPointID(teleportLocationID);
        }
    }

    /// <summary>
    /// Starts a zone change: clears combat, marks loading, unloads the current zone's objects and
    /// moves the controller to the level-loading stage.
    /// </summary>
    internal void LoadUpZone(int zoneNumber)
    {
        CUtilities.logDebug("player zoned to " + zoneNumber);
        CUtilities.logDebug("start load zone" + m_thePlayer.GetPos());

        m_zone = zoneNumber;

        m_combatManager.ClearAllCombats();
        m_controller.setGameZone(zoneNumber);
        m_controller.m_loaded = false;
        m_loadComplete = false;

        m_controller.m_loadingStage = CController.LOADING_STATE.LOADING_STATE_NETWORK;

        m_gameCamera.useOcclusionCulling = false;
        unloadLevelResources();

        m_controller.m_loadingStage = CController.LOADING_STATE.LOADING_STATE_LOADING_LVL;
        m_controller.m_loadingProgress = 0.0f;

        m_hud.ResetJoypad();

        CUtilities.logDebug("end load zone" + m_thePlayer.GetPos());
    }

    /// <summary>
    /// Tears down the open page and the zone, then the HUD button objects.
    /// </summary>
    internal void destroy()
    {
        unloadPreviousScreen();
        unloadLevelResources();

        Destroy(m_hud.ButtonContainingObject);
        Destroy(m_hud.m_SwitchHud.ButtonContainingObject);
    }

    internal void DestroyForRestart()
    {
        Destroy(m_hud.m_Hud);
        Destroy(GameObject.Find("Switch"));
        Destroy(gameObject);

        return;
    }

    /// <summary>
    /// Empties all per-zone state. It returns to the game screen, destroys the player model,
    /// restores the default fog colour and clears the selection. It then clears renderer trees, the
    /// zone root, the conversation, party links, pickups, lights, entities, actors, mobs, players,
    /// pending attacks, zone points, map icons and the animation cache. The friends, clan and party
    /// lists themselves are kept.
    /// </summary>
    private void unloadLevelResources()
    {
        CUtilities.logDebug("unload level resources");

        setNextScreen(GameScreen.Game);
        if (m_thePlayer != null)
        {
            m_thePlayer.Respawn();
            m_thePlayer.DestroyModel();
        }

        m_fogColour[0] = 0.7529412f;
        m_fogColour[1] = 0.8352941f;
        m_fogColour[2] = 0.8745098f;
        m_fogColour[3] = 0.0f;


        if (m_combatManager != null)
        {
            m_combatManager.ClearAllCombats();
        }
        ResetSelection();

        m_rootRenderQuadTree = null;

        if (m_FloorRenderChildren != null)
        {
            m_FloorRenderChildren.Clear();
        }
        if (m_LEFloorRenderChildren != null)
        {
            m_LEFloorRenderChildren.Clear();
        }

        if (m_ZoneRoot != null)
        {
            Destroy(m_ZoneRoot);
            m_ZoneRoot = null;
        }

        if (m_convoScreen != null)
        {
            m_convoScreen.StopCurrentConversation();
        }

        if (m_partyMembers != null)
        {
            for (int i = 0; i < m_partyMembers.Count(); i++)
            {
                m_partyMembers[i].m_basicPCLink = null;
            }
        }

        if (m_spawnedItems != null)
        {
            for (int i = 0; i < m_spawnedItems.Count(); i++)
            {
                if (m_spawnedItems[i].m_clickableObject != null)
                {
                    m_spawnedItems[i].m_clickableObject.destroyObjects();
                }
            }
            m_spawnedItems.Clear();
        }

        if (m_DirectionalLightObject != null)
        {
            UnityEngine.Object.Destroy(m_DirectionalLightObject);
            m_DirectionalLight = null;
            m_DirectionalLightObject = null;
        }
        if (m_lights != null)
        {
            m_lights.Clear();
        }

        if (m_activeEntities != null)
        {
            m_activeEntities.Clear();
        }
        if (m_Actors != null)
        {
            m_Actors.Clear();
        }
        m_currentExaminedChar = null;

        // Models are destroyed before the lists are cleared; clearing the lists alone would leave
        // the scene objects behind.
        if (m_theMobs != null)
        {
            for (int i = 0; i < m_theMobs.Count(); i++)
            {
                m_theMobs[i].DestroyModel();
            }
            m_theMobs.Clear();
        }
        if (m_basicMobs != null)
        {
            m_basicMobs.Clear();
        }
        if (m_mobsToLoad != null)
        {
            m_mobsToLoad.Clear();
        }
        if (m_entitiesAttackingMobs != null)
        {
            m_entitiesAttackingMobs.Clear();
        }
        if (m_entitiesAttackingPlayers != null)
        {
            m_entitiesAttackingPlayers.Clear();
        }

        if (m_otherPlayers != null)
        {
            for (int i = 0; i < m_otherPlayers.Count; i++)
            {
                m_otherPlayers[i].DestroyModel();
            }
            m_otherPlayers.Clear();
        }
        if (m_basicPCs != null)
        {
            m_basicPCs.Clear();
        }

        m_Collisions = null;

        if (m_zonePointManager != null)
        {
            m_zonePointManager.DestroyObjects();
            m_zonePointManager = null;
        }

        if (m_hud != null)
        {
            m_hud.RemoveAllMobsFromIcons();
        }

        if (CController.m_AnimationCache != null)
        {
            CController.m_AnimationCache.clearCache();
        }
        CUtilities.unloadUnusedResources();
    }

    internal void RefreshSkillPage()
    {
        if (m_UI_SkillsPage != null)
        {
            m_UI_SkillsPage.Refresh();
        }
    }

    internal void RefreshSkillHud()
    {
        if (m_hud != null && m_hudSlotManager != null && m_hudSlotManager.GetCurrentSet() != null)
        {
            m_hud.buildCurrentHudPage();
        }
    }

    /// <summary>
    /// Sends every hud slot set marked changed, but only when the controller is loaded, and
    /// rebuilds the HUD page if anything was sent.
    /// </summary>
    internal void sendHudSlots()
    {
        if (m_controller.m_loaded)
        {
            CUtilities.logDebug("SENT new skill slots");

            bool somethingChanged = false;

            for (int i = 0; i < m_hudSlotManager.setCount(); i++)
            {
                CSlotSet currentSet = m_hudSlotManager.GetSetFromIndex(i);

                if (currentSet != null && currentSet.GetChanged() == true)
                {
                    m_controller.m_networkManager.sendHudSlots(currentSet);
                    somethingChanged = true;
                }
            }

            if (somethingChanged)
            {
                m_hud.buildCurrentHudPage();
            }
        }
    }

    /// <summary>
    /// Occlusion culling is on only when the camera is enabled and either the device always
    /// occludes or the level did not mark occlusion optional. Example: enabled, optional level, no
    /// forced occlusion gives culling off.
    /// </summary>
    internal void enableCameras(bool enable, bool enableSwitch)
    {
        m_gameCamera.enabled = enable;
        m_gameCamera.useOcclusionCulling = enable & (CController.m_SelectedDeviceSpecification.m_alwaysOcclude | !m_occlusionOptional);

        m_hud.enableCamera(enable);
        m_hud.m_SwitchHud.m_SwitchCamera.enabled = enableSwitch;
    }

    /// <summary>
    /// Recomputes fog and visibility from the draw distance. Example with drawDistance 1: terrain
    /// fog 230, object fog 210 far and about 186.7 near, mob and player visible radius 55 (3025
    /// squared), buildings fading from 200 and details from 30. Visible squares are capped at 3600,
    /// and the buildings fade never starts below 10. It resets every renderer and clears
    /// m_lastCameraPos so the next frame tests again, and the quad tree must exist.
    /// </summary>
    internal void setDrawDistance(float drawDistance, float detailDistance)
    {
        m_fogFar = HW_C_GAME_HIGH_TERRAIN_FOG_DISTANCE + drawDistance * HW_C_GAME_HIGH_TERRAIN_MAX_RANGE;
        m_fogFarObject = HW_C_GAME_HIGH_PLAYER_MIN_RANGE + drawDistance * HW_C_GAME_HIGH_OBJECTS_MAX_RANGE;
        m_fogNearObject = m_fogFarObject * 8f / 9f;
        m_highDetailMaxRange = HW_C_GAME_HIGH_TERRAIN_FOG_DISTANCE + drawDistance * HW_C_GAME_HIGH_TERRAIN_MAX_RANGE; 
        
        m_mobVisibleDistanceSQR = HW_C_GAME_HIGH_MOB_MIN_RANGE + drawDistance * HW_C_GAME_HIGH_MOB_MAX_RANGE;
        m_mobVisibleDistanceSQR *= m_mobVisibleDistanceSQR;
        
        m_otherPlayerVisibleDistanceSQR = HW_C_GAME_HIGH_PLAYER_MIN_RANGE + drawDistance * HW_C_GAME_HIGH_PLAYER_MAX_RANGE;
        m_otherPlayerVisibleDistanceSQR *= m_otherPlayerVisibleDistanceSQR;
        
        if (m_mobVisibleDistanceSQR > HW_C_GAME_CHARACTER_MAX_DELETION_VAL)
        {
            m_mobVisibleDistanceSQR = HW_C_GAME_CHARACTER_MAX_DELETION_VAL;
        }
        if (m_otherPlayerVisibleDistanceSQR > HW_C_GAME_CHARACTER_MAX_DELETION_VAL)
        {
            m_otherPlayerVisibleDistanceSQR = HW_C_GAME_CHARACTER_MAX_DELETION_VAL;
        }
		
        m_lastCameraPos = Vector3.zero;

        m_buildingsFadeStart = m_fogFar - 30f;
        if (m_buildingsFadeStart < 10)
        {
            m_buildingsFadeStart = 10;
        }
        m_detailFadeStart = 30.0f;
        if (m_detailFadeStart < 10)
        {
            m_detailFadeStart = 10;
        }
        resetRenderers(m_rootRenderQuadTree);
    }

    /// <summary>
    /// Re-lays out every open page that shows items and checks the hud slots still match the
    /// inventory.
    /// </summary>
    internal void ItemDataChanged()
    {
        if (m_UI_Shop != null)
        {
            m_UI_Shop.layout();
        }
        if( m_UI_Trade != null)
        {
            m_UI_Trade.layout();
        }

        if (m_hudSlotManager != null)
        {
            m_hudSlotManager.CheckSlotsStillValid( m_playersInvent );
        }

        if( m_UI_Bank != null)
        {
            m_UI_Bank.layout();
        }

        if (m_UI_Inventory != null)
        {
            m_UI_Inventory.layout();
        }

        if( m_UI_SkillsPage != null )
        {
            m_UI_SkillsPage.Refresh();
        }

        if (m_UI_ItemShop != null)
        {
            m_UI_ItemShop.layout();
        }

    }

    /// <summary>
    /// Opens chat entry with a prefix for the last channel: 'w name, ' for a remembered whisper, 'c
    /// ' guild, 's ' zone, 'g ' team, nothing for local. A stored last whisper wins over the
    /// channel.
    /// </summary>
    internal void menuCheck()
    {
        PreviousChatChannel = m_hud.m_SwitchHud.m_playerToPlayerConversation.GetLastUsedChannel();
        string newTag = String.Empty;
        if (m_hud.m_SwitchHud.m_playerToPlayerConversation.GetLastWhisper() != String.Empty)
        {
            newTag = "w " + m_hud.m_SwitchHud.m_playerToPlayerConversation.GetLastWhisper() + ", ";
        }
        else if (PreviousChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL)
        {
            newTag = String.Empty;
        }
        else if (PreviousChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GUILD)
        {
            newTag = "c ";
        }
        else if (PreviousChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE)
        {
            newTag = "s ";
        }
        else if (PreviousChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_TEAM)
        {
            newTag = "g ";
        }
        else if (PreviousChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING && m_hud.m_SwitchHud.m_playerToPlayerConversation.GetWhisperTarget() != String.Empty)
        {
            newTag = "w " + m_hud.m_SwitchHud.m_playerToPlayerConversation.GetWhisperTarget() + ", ";
        }
        
        m_hud.m_SwitchHud.m_playerToPlayerConversation.showChatWindow(true);
        m_hud.m_SwitchHud.m_btnChatToggle.GetComponent<UIToggle>().value = true;
        m_hud.m_SwitchHud.m_playerToPlayerConversation.showEntryWindow(newTag);

    }

    /// <summary>
    /// Back button: from the game it opens Options, from Options it asks to log out, from mail
    /// compose or open it returns to the inbox, and from anything else to the game. It sets
    /// m_nextScreen directly, without starting the fade that setNextScreen starts.
    /// </summary>
    internal void backCheck()
    {
        m_hud.ChangeScreen(CUI_Hud.HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
        if (m_activeScreen == GameScreen.Game)
        {
            m_nextScreen = GameScreen.Options;
        }
        else if (m_activeScreen == CGame.GameScreen.Options)
        {
            m_controller.AddConfirmPopup("Do you wish to log out of your character?", PopupDataContainer.POPUP_TYPE.POPUP_LEAVE_GAME, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, 0, 0, 0);
        }
        else if (m_activeScreen == CGame.GameScreen.ComposeMail || m_activeScreen == CGame.GameScreen.OpenMail)
        {
            m_nextScreen = CGame.GameScreen.MailInbox;
        }
        else
        {
            m_nextScreen = GameScreen.Game;
        }
    }
	
	    internal void InformAllEntitiesOfPlayingDead(CCharacter deadEntity, CCharacterStatusEffect theEffect)
    {
        if (m_thePlayer != null)
        {
            m_thePlayer.ReactToPlayDead(deadEntity, theEffect);
        }

        for (int i = 0; i < m_otherPlayers.Count; i++)
        {
            CCharacter otherPlayer = m_otherPlayers[i];

            if (otherPlayer != null)
            {
                otherPlayer.ReactToPlayDead(deadEntity, theEffect);
            }
        }

        for (int i = 0; i < m_theMobs.Count; i++)
        {
            CCharacter mobPlayer = m_theMobs[i];

            if (mobPlayer != null)
            {
                mobPlayer.ReactToPlayDead(deadEntity, theEffect);
            }
        }
    }

    /// <summary>
    /// Routes a button to the open page's handler. Screens not listed ignore it, and Character does
    /// nothing.
    /// </summary>
    public void buttonPressed(GameObject button)
    {
        switch (m_activeScreen)
        {
            case GameScreen.Abilities:
                m_UI_Abilities.buttonPressed(button);
                break;
            case GameScreen.Character:
                break;
            case GameScreen.Game:
            case GameScreen.Emotes:
                m_hud.ButtonPressed(button);
                break;
            case GameScreen.Help:
                m_UI_HelpPage.buttonPressed(button);
                break;
            case GameScreen.Inventory:
                m_UI_Inventory.buttonPressed(button);
                break;
            case GameScreen.Map:
                m_UI_Map.buttonPressed(button);
                break;
            case GameScreen.Quest:
                m_UI_QuestPage.buttonPressed(button);
                break;
        }
    }

    internal void MailDataChanged()
    {
        if( m_UI_MailInbox != null )
        {
            m_UI_MailInbox.Layout();
        }
        if (m_UI_MailOpen != null)
        {
            m_UI_MailOpen.Layout();
        }
    }

    internal CMailbox GetPlayerMail()
    {
        return m_playerMail;
    }

    internal bool showingConversation()
    {
        if (m_convoScreen != null && m_convoScreen.bShowWindow)
        {
            return true;
        }
        return false;
    }    

    internal COpenPageInfo GetOpeningPageData()
    {
        return m_openingPageData;
    }

    /// <summary>
    /// Tracks fingers pressing the game view. On touchdown, each newly begun touch that is off the
    /// joypad fills the primary slot, then the secondary, and the secondary also records the
    /// initial pinch distance. On release, ended touches free their slot, and freeing the primary
    /// ends the drag and resets the drag distance.
    /// </summary>
    internal void GameScreenPressed(GameObject go, bool touchdown)
    {
        CUtilities.logDebug("JT_CAM GameScreenPressed " + touchdown);

        if (touchdown)
        {
            if (!m_secondaryTouchDown || !m_primaryTouchDown)
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Touch pressedPoint = Input.touches[i];
                    if (pressedPoint.phase == TouchPhase.Began)
                    {
                        if (!TouchOnJoypad(pressedPoint))
                        {
                            if (!m_primaryTouchDown)
                            {
                                m_primaryTouchDown = true;
                                m_primaryTouchFingerID = pressedPoint.fingerId;
                            }
                            else if (!m_secondaryTouchDown)
                            {
                                if (pressedPoint.fingerId != m_primaryTouchFingerID)
                                {
                                    m_secondaryTouchDown = true;
                                    m_secondaryTouchFingerID = pressedPoint.fingerId;
                                    int primaryTouch = CUtilities.getTouchWithFingerID(m_primaryTouchFingerID);
                                    if (primaryTouch > -1)
                                    {
                                        float pinchDistance = (pressedPoint.position - Input.touches[primaryTouch].position).magnitude;
                                        m_oldPinchDistance = pinchDistance;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        else
        {
            if (m_primaryTouchFingerID > -1 || m_secondaryTouchFingerID > -1)
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Touch pressedPoint = Input.touches[i];
                    if (pressedPoint.phase == TouchPhase.Ended)
                    {
                        if (m_primaryTouchFingerID == pressedPoint.fingerId)
                        {
                            m_primaryTouchDown = false;
                            m_primaryTouchFingerID = -1;
                            draggingCamera = false;
                            m_dragDistance = 0;
                        }
                        else if (m_secondaryTouchFingerID == pressedPoint.fingerId)
                        {
                            m_secondaryTouchDown = false;
                            m_secondaryTouchFingerID = -1;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The same hit test updateCamera uses to claim the joypad: within half the scaled compass
    /// width of its centre.
    /// </summary>
    internal bool TouchOnJoypad(Touch touch)
    {
        Vector3 compassCenter = new Vector3(Screen.width / 2 + m_hud.m_compassRoot.transform.localPosition.x, Screen.height / 2 + m_hud.m_compassRoot.transform.localPosition.y, 0);

        Vector3 touchPos = new Vector3(touch.position.x, touch.position.y, 0);

        bool returner = (touchPos - compassCenter).magnitude < m_hud.m_imgCompass.width * CController.m_uiScaling / 2;

        return returner;
    }

    /// <summary>
    /// Applies an attack reported by the server. If both characters are loaded and the attacker is
    /// not the own player, the attack starts now. Otherwise the attacker's zone record stores the
    /// target and joins the matching waiting list, which CreateMob and CreateOtherPlayerCharacter
    /// replay when the attacker loads.
    /// </summary>
    internal void SetEntityAttackingEntity(bool isAttackerMob, int attackerID, bool isDefenderMob, int defenderID)
    {
        CCharacter attackerCharacter = m_controller.m_game.GetCharacterForID(attackerID, isAttackerMob);
        CCharacter defenderCharacter = m_controller.m_game.GetCharacterForID(defenderID, isDefenderMob);


        if (attackerCharacter != null && defenderCharacter != null && attackerCharacter != m_controller.m_game.GetPlayer())
        {
            CUtilities.logDebug(attackerCharacter.CharacterData.GetName() + " attacks " + defenderCharacter.CharacterData.GetName());
            attackerCharacter.StartAttacking(defenderCharacter);
        }
        else
        {
            IBasicEntity attackerEntity = m_controller.m_game.GetBasicEntity(attackerID, isAttackerMob);

            if (attackerEntity != null)
            {
                attackerEntity.AttackTargetID = defenderID;
                if (isDefenderMob)
                {
                    attackerEntity.AttackTargetType = CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB;
                    m_controller.m_game.EntitiesAttackingMobs.Add(attackerEntity);
                }
                else
                {
                    attackerEntity.AttackTargetType = CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER;
                    m_controller.m_game.EntitiesAttackingPlayers.Add(attackerEntity);
                }
            }
        }
    }
}
