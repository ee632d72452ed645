/*
 * Persistent top-level Unity component that drives the app from launch to gameplay through a
 * per-frame state machine. Start prepares the overlays and picks the first state. setState only
 * records m_nextState, and Update applies it through ChangeToNewState at the start of the next
 * frame, before running the work for m_state. On Android the boot path checks or downloads the
 * expansion file, then applies device settings, runs optional decompression, builds the managers
 * and network layer in init, shows a one-second splash and opens the menu. Each frame Update also
 * polls the network manager to pick the next screen after a server reply or timeout, and advances
 * level loading in stages through load, while a worker thread drains m_backgroundTasks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

/// <summary>
/// Kept alive across scene loads by PreventDestroyOnLoad. The constructor builds helper controllers
/// that each hold a reference back to this instance.
/// </summary>
class CController : MonoBehaviour
{

	/// <summary>
	/// Created in the CheckObb state when the expansion file is not mounted, then polled each frame
	/// in DownloadingObb until m_complete is set.
	/// </summary>
	private FileDownloader m_currentDownloader;
	
	public NativeXController NativeXController{get { return m_nativeXController; }}
	private readonly NativeXController m_nativeXController;
	
	private readonly ObbDecompressor m_obbDecompressor;
	
	public ScreenController ScreenController{get { return m_screenController; }}
	private readonly ScreenController m_screenController;
	/// <summary>
	/// CloseDownloadingScreen clears both of these fields, and EnableDownloadingScreen does nothing
	/// once they are null.
	/// </summary>
	DownloadingScreen m_DownloadingScreen;
	GameObject m_DownloadingScreenObj;
	
	
	internal Texture2D FailedToLoadTexture{get{ return m_failedToLoadTexture;}}
	
	/// <summary>
	/// Static and set only in init, so LoadTextureForFilename returns null for a missing texture if
	/// it runs before init.
	/// </summary>
	private static Texture2D m_failedToLoadTexture; 
	internal CCharacterData SavedCharacterData {
		get {
			return this.m_savedCharacterData;
		}

		set {
			m_savedCharacterData = value;
		}
	}

	private CCharacterData m_savedCharacterData;

	/// <summary>
	/// While useOnScreenKeyboard is true, Update drives onScreenKeyboard each frame. Start sets the
	/// flag to the opposite of the native keyboard setting.
	/// </summary>
	static public Assets.Main.OnScreenKeyboardInterface onScreenKeyboard  = new Assets.Main.OnScreenKeyboardInterface();
	static public bool  useOnScreenKeyboard  =  true;
	
	internal enum Registration_Type
	{			
		Normal,		
		Guest,	
		Facebook
	}
	/// <summary>
	/// Applies the first descriptor whose m_index equals zoneid. m_currentZoneID is set even when
	/// no descriptor matches, while m_zone and setZone change only on a match. Does nothing before
	/// a game exists.
	/// </summary>
	internal void setGameZone(int zoneid)
	{
		if(m_game!=null)
		{
			for(int i=0;i<this.m_ZoneDescriptors.Count;i++)
			{
		
				if(zoneid==this.m_ZoneDescriptors[i].m_index)
				{
					
					m_game.m_zone=zoneid;
					m_game.setZone((CZoneDesc)(this.m_ZoneDescriptors[i]));
					break;
				}
			}
			
			m_game.m_currentZoneID = zoneid;
		}
		
	}		
		
	/// <summary>
	/// Update and load compare these stages by order, so any new stage must keep its place between
	/// STARTED and COMPLETE. LOADING_FINISHED is 999, which sorts after COMPLETE, so it counts as
	/// loaded.
	/// </summary>
	public enum LOADING_STATE
	{
	    LOADING_STATE_STARTED,
		LOADING_STATE_CREATE_GAME,
		LOADING_STATE_NETWORK,
		LOADING_STATE_LOADING_LVL,
		LOADING_STATE_LOADING_LVL_PARTIAL,
		LOADING_STATE_COMPLETE,
		LOADING_FINISHED = 999
	}
	/// <summary>
	/// Developer_Splash is pinned to 9, the value it would get anyway after Init_App at 8; the
	/// members after it follow on from 9.
	/// </summary>
	public enum ControllerState
	{
	    None,
		CheckObb,
		DownloadingObb,
		PreInit,
		PostPreInit,
		SetupDecompress,
		Decompressing,
		Init_App,
		Developer_Splash = 9,
		Menu,
		Normal_Game,
		Character_Creation,
		Character_Select,
		Settings,
		World_Select,
		SetupPatchDecompress,
		PatchDecompress,
		Backgrounded,
		DownloadComplete
	}
    public enum DEVICE_TYPE
	{
	    DEVICE_LOWEND = 0,
        DEVICE_NORMAL,
        DEVICE_DOUBLESIZE,
        DEVICE_IPAD
    }

	/// <summary>
	/// Started in init on updateBackgroundThread. It drains m_backgroundTasks until
	/// m_backgroundThreadExit is set and the queue is empty, then sets m_backgroundThreadFinished.
	/// </summary>
	public Thread m_backgroundThread;
	internal bool m_backgroundThreadExit; // start off not exitting
	internal bool m_backgroundThreadFinished; // but will set to true when thread exits.
    /// <summary>
    /// Shared with the worker thread; runBackgroundProcess dequeues from it under a lock on the
    /// queue itself.
    /// </summary>
    internal Queue<BaseTask> m_backgroundTasks = new Queue<BaseTask>();


	/// <summary>
	/// m_checkInternet is raised by a background task that fails or throws. Update turns it into
	/// m_checkingInternet, which stays set until the network manager reports it is no longer
	/// testing.
	/// </summary>
	internal bool m_checkInternet;
	internal bool m_checkingInternet;

	private readonly ServerStatus m_serverStatus = new ServerStatus();

	/// <summary>
	/// Runs before Start, so the helpers get this controller before settings, overlays or the
	/// network manager exist.
	/// </summary>
	public CController() : base()
	{
		m_nativeXController = new NativeXController(this);
		m_screenController = new ScreenController(this);
		m_tipsLoader = new TipsLoader();
		m_obbDecompressor = new ObbDecompressor(this);
	}
	
	public bool DestroyLoadingScreenRequired {
		set {
			this.m_destroyLoadingScreenRequired = value;
		}
	}
	public ServerStatus ServerStatus
	{
		get {
			return this.m_serverStatus;
		}
	}
	/// <summary>
	/// While this is set, Update removes the loading screen on every frame. A server-wait timeout
	/// sets it.
	/// </summary>
	bool m_destroyLoadingScreenRequired;
	/// <summary>
	/// While this is set, Update calls LoadMainMenu on every frame. ChangeToNewState sets it when
	/// entering Menu with no main menu present.
	/// </summary>
	bool m_loadMainMenuRequired;
	
	/// <summary>
	/// Starts at 1. resizeObject recomputes it only when it is 0.
	/// </summary>
	public static float m_uiScaling = 1f;
	
	/// <summary>
	/// Scaling relative to 1.5; for example, an m_uiScaling of 3 gives 2.
	/// </summary>
	public static float ScalingCorrection {
		get {
			return m_uiScaling / 1.5f;
		}
	}
	
	/// <summary>
	/// Stamped with NetTime.Now at the top of each Update.
	/// </summary>
	internal static double m_UpdateLoopStart;
	
	internal CGame m_game;
	public NetworkManager m_networkManager;
	private CH_LayerManager m_overlayManager;
	
	/// <summary>
	/// Consumed at the end of Update, which switches straight to Normal_Game. m_zonePending is -1
	/// when no zone load is waiting.
	/// </summary>
	internal bool m_gameStartPending = false;
	internal int m_zonePending;
	
	public bool LoadMainMenuRequired {
		get {
			return this.m_loadMainMenuRequired;
		}
		
		set {
			m_loadMainMenuRequired = value;
		}
	}
	
	public bool Loaded {
		get {
			return this.m_loaded;
		}
		set
		{
			m_loaded=value;
		}
	}
	
	public float LoadingProgress {
		get {
			return this.m_loadingProgress;
		}
		set {
			m_loadingProgress = value;
		}
	}
	
	public LOADING_STATE LoadingStage {
		get {
			return this.m_loadingStage;
		}
		set {
			m_loadingStage = value;
		}
	}
	internal LOADING_STATE m_loadingStage;
	internal string m_loadingFeedBack;
	CAnimationManager m_animationManager;
	public CModelIDTemplateManager m_ModelIDTemplateManager;
	internal CItemManager m_masterItemsManager;
	
	CSpecialHitInfo m_specialHitInfo;
	internal bool m_loaded=false;
	internal string m_statsWebsite;
	private CSoundManager m_soundManager;
	internal CResourceManager m_resourceManager;
	internal bool m_gameShutdownPending = false;
	internal List<C3DSConfigs> m_3DSConfigs = new List<C3DSConfigs>();
	/// <summary>
	/// Filled once by loadZoneNames and searched linearly by zone index in setGameZone and
	/// getZoneName.
	/// </summary>
	private readonly List<CZoneDesc> m_ZoneDescriptors = new List<CZoneDesc>();
	internal CParticleFileConfigManager m_ParticleFileConfigManager;
	public CBGLoadingTaskManager m_BGLoadingTaskManager = new CBGLoadingTaskManager();

	public CEmitterList m_Emitters;
	
	internal ControllerLoadingScreen m_ControllerLoadingScreen;
	internal static DeviceSpecification m_SelectedDeviceSpecification;
	private DeviceSpecificationManager m_DeviceSpecificationManager;
	private static AtlasSetManager m_atlasManager;
	
	public string m_password = string.Empty;
	public string m_username = string.Empty;
	internal string m_deviceID = string.Empty;
	
	internal int m_lastSelectedCharacterID;
	internal ShaderManager m_shaderManager;
	
	
	private string m_playerName;
	private int m_playerCharacterID;
	
	/// <summary>
	/// The id is stored as an int and cast back to uint for sendStartGame, so values above
	/// int.MaxValue round-trip: 3000000000 is held as -1294967296 and sent as 3000000000.
	/// </summary>
	internal void setPlayer(string player,uint playerID)
	{
		m_playerName = player;
		m_playerCharacterID = (int)playerID;
	}
	public CFacebookSettings m_facebookSettings;
	internal TwitterController m_twitterController;
	private CXML_PopupContainer m_xmlPopupContainer;
	private readonly List<CConversation_Lookup> m_ConversationLookups = new List<CConversation_Lookup>();
	private CCharacterClassNameManager m_classNameManager;
	internal bool m_connectingToServer;
	
	public DEVICE_TYPE m_device_type = DEVICE_TYPE.DEVICE_NORMAL;
	CAnimatedTextureManager m_AnimatedTextureManager;
	
	internal CPVPTitlesManager m_PVPTitlesManager;
	private bool m_approvingAccount;
	private bool m_socialNetworkLogin;
	private bool m_inAppPurchaseInProgress;
	
	public CH_LayerManager OverlayManager {
		get {
			return this.m_overlayManager;
		}

		set {
			m_overlayManager = value;
		}
	}

	internal UIMainMenu.SIGNIN_PAGES m_mainMenuPage = UIMainMenu.SIGNIN_PAGES.None;

	public UIMainMenu.SIGNIN_PAGES MainMenuPage {
			get {
				return m_mainMenuPage;
		}
		
		set {
			m_mainMenuPage = value;
		}
	}

	public UIMainMenu UiMainMenu {
		get {
			return m_uiMainMenu;
		}
		
		set {
			m_uiMainMenu = value;
		}
	}
	
	public ControllerLoadingScreen ControllerLoadingScreen {
		get {
			return m_ControllerLoadingScreen;
		}

		set {
			m_ControllerLoadingScreen = value;
		}
	}


	static internal AnimationCache m_AnimationCache = null;
	
	internal CAbilityDescManager m_AbilityDescManager;
	
	private bool m_emailRegistered=false;
	
	
	
	internal float m_loadingProgress;
	/// <summary>
	/// m_nextState is a request that ChangeToNewState applies at the next Update; None means no
	/// change is pending. Some paths write m_state directly and so skip the exit and enter steps.
	/// </summary>
	internal CController.ControllerState m_nextState;
	public CController.ControllerState m_state;
	
	
	
	
	internal UIMainMenu m_uiMainMenu = null;
		
	internal GameObject m_overlaysAnchor;
	internal UIPanel m_overlayPanel;
	
	private GameObject m_overlayCamObject;

	
	internal CUI_WorldSelect m_worldSelect;
	internal CharacterSelect m_characterSelectPage;
	
	internal GameObject m_uiAccountCreate;
	internal GameObject m_uiCharacterSelect;
	
	/// <summary>
	/// gameTime advances only in Normal_Game while gameTimeRunning is true, by at most
	/// MAX_GAME_TICK per frame. lastSystemCurrentTimeMillis holds the previous frame's time in
	/// seconds, taken from SystemcurrentTimeSeconds.
	/// </summary>
	double gameTime;
	bool gameTimeRunning;
	double lastSystemCurrentTimeMillis;
	double MAX_GAME_TICK;
	
	
	double m_appStartTime; // time the game was started
	private readonly List<CSocialPlayerCharacter> m_characters= new List<CSocialPlayerCharacter>();
	private readonly List<CPlatinumBundleInfo> m_platinumBundles = new List<CPlatinumBundleInfo>();
	
	private AlertManager m_alertPopup;
	internal ConfirmPopup_HUD m_popupHUD; 
	
	/// <summary>
	/// Starts one full interval in the past, so at time zero the time elapsed since it already
	/// equals TIME_BETWEEN_REGISTER_PROMPTS_SEC.
	/// </summary>
	internal double m_lastRegisterRequestTime = -CharacterSelect.TIME_BETWEEN_REGISTER_PROMPTS_SEC;
	
	internal bool m_openRegisterEmailAfter = false;
	internal bool m_openOnRegisterAccount = false;
	internal bool m_openRegisterEmail = false;
	
	public GameSettings m_settings;
	
	internal InAppPurchaseManager m_purchaseManager;
	
	/// <summary>
	/// Each successful inventory query appends to this list; nothing here clears it.
	/// </summary>
	internal List<GoogleSkuInfo> m_googleSkus = new List<GoogleSkuInfo>();
	
	internal double m_gettingPlatinumButtonsStart;
	
	/// <summary>
	/// Seconds the Developer_Splash state lasts before moving to Menu.
	/// </summary>
	const float SPLASH_TIME = 1.0f;
	double m_splashTime;
	
	
	/// <summary>
	/// Seconds Update waits for a server reply before treating the request as timed out.
	/// </summary>
	const float MAX_TIME_TO_WAIT_FOR_SERVER = 20.0f;
	
	private NativeXHandler m_nativeX;
	internal NativeXHandler NativeX{get{return m_nativeX;}}
	/// <summary>
	/// Activity timestamps in seconds: m_lastUserActivityTime is the last input,
	/// m_lastUserActivitySentTime is the last inactivity report, and startProcess is the time taken
	/// once per Update.
	/// </summary>
	double m_lastUserActivityTime;
	double m_lastUserActivitySentTime;
	private double startProcess;
	
	/// <summary>
	/// EnterBackground sets this when it logs the player out, so that Resume reconnects instead of
	/// showing the main menu.
	/// </summary>
	private bool m_loggedInBeforeBackground = false;
	
	public bool InAppPurchaseInProgress{get{return m_inAppPurchaseInProgress;} set{m_inAppPurchaseInProgress = value;}} 
	
	public bool SocialNetworkLogin{get{return m_socialNetworkLogin;} set{m_socialNetworkLogin = value;}} 
	
	public static DeviceSpecification SelectedDeviceSpecification{
		get { return m_SelectedDeviceSpecification; }
		set { m_SelectedDeviceSpecification = value; }
	}
	
	public CSoundManager SoundManager {
		get {
			return this.m_soundManager;
		}
	}
	
	public GameSettings GetSettings()
	{
		return this.m_settings;
	}
	internal CFacebookSettings getFacebookSettings()
	{
		return this.m_facebookSettings;
	}
	internal TwitterController GetTwitterBaseController()
	{
		return m_twitterController;
	}
	/// <summary>
	/// Returns the live list, not a copy.
	/// </summary>
	public List<CSocialPlayerCharacter> getOwnCharacterList()
	{
		return this.m_characters;
	}
	
	internal CSpecialHitInfo GetSpecialHitInfo() {
		return this.m_specialHitInfo;
	}
	internal CXML_PopupContainer GetXMLPopupContainer() {
		return this.m_xmlPopupContainer;
	}

	
	public TipsLoader TipsLoader{get{return m_tipsLoader;} }
	
	private readonly TipsLoader m_tipsLoader;
	
	public void setEmailRegistered(bool newVal){
		m_emailRegistered = newVal;
	}
	
	public bool getEmailRegistered(){
		return m_emailRegistered;
	}
	
	/// <summary>
	/// Order matters here. m_settings must exist before GetSettings is read below, and the overlay
	/// camera object must be found before it is deactivated. On Android, Start requests CheckObb,
	/// which takes effect on the first Update; on other platforms m_state is already PreInit and
	/// the downloading screen is removed.
	/// </summary>
	void Start ()
	{		
		m_settings= new GameSettings(this);//do inside settings screen
		m_appStartTime = SystemcurrentTimeSeconds();
		m_lastSelectedCharacterID = -1;
		m_loadingStage = LOADING_STATE.LOADING_STATE_STARTED;
		timeAtStartOfApp = 0.0f;
		lastSystemCurrentTimeMillis = 0.0f;
		gameTime = 0.0f;
		gameTimeRunning = true;
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		m_loaded = false;
		m_lastUserActivityTime = SystemcurrentTimeSeconds();
		m_lastUserActivitySentTime = m_lastUserActivityTime;
		
		m_approvingAccount = false;
		m_gameShutdownPending = false;
		m_zonePending = -1;
		m_gameStartPending = false;
		
		// 0.2 seconds, the most that gameTime can advance in one frame.
		MAX_GAME_TICK = 0.1f*2;
		m_splashTime = -1;
		m_statsWebsite = "";
		
		// The overlay anchor and camera are optional; when they are not found, the layer manager
		// receives nulls.
		GameObject overlaysAnchor = CUtilities.RecursiveFind(gameObject,"ControllerOverlaysAnchor");
		UIAnchor overlayAnchor=null;
		if(overlaysAnchor!=null)
		{
			overlayAnchor = overlaysAnchor.GetComponent<UIAnchor>();
			m_overlaysAnchor = overlayAnchor.gameObject;
			m_overlayPanel = m_overlaysAnchor.GetComponentInChildren<UIPanel>();
		}
		
		UICamera overlayCamera = null;
		m_overlayCamObject = CUtilities.RecursiveFind(gameObject,"ControllerOverlaysCamera");
		if(m_overlayCamObject!=null)
		{
			overlayCamera = m_overlayCamObject.GetComponent<UICamera>();
		}
		
		m_overlayManager = new CH_LayerManager(overlayCamera, overlayAnchor, CommonValues.DisplayLayers.ControllerOverlay);

		// The template is required here, because its component is read without a null check.
		m_DownloadingScreenObj = CUtilities.RecursiveFind(gameObject,"DownloadingScreenTemplate");
		m_DownloadingScreen = m_DownloadingScreenObj.GetComponent<DownloadingScreen>();
		m_overlayCamObject.SetActive(false);
		useOnScreenKeyboard = !GetSettings().GetUseNativeKeyboard();
		PreventDestroyOnLoad();
		
		m_state = ControllerState.PreInit;
		m_nextState = ControllerState.None;
		
		if(Application.platform == RuntimePlatform.Android)
		{
			setState(ControllerState.CheckObb);
		}
		else
		{
			CloseDownloadingScreen();
		}
	}

	/// <summary>
	/// Tears the downloading screen down once; later calls find the object null and do nothing.
	/// </summary>
	void CloseDownloadingScreen()
	{
		if(m_DownloadingScreenObj != null)
		{
			m_DownloadingScreen.Destroy();
			m_DownloadingScreen = null;
			
			GameObject.Destroy(m_DownloadingScreenObj);
			m_DownloadingScreenObj = null;
		}
	}

	/// <summary>
	/// Calls Awake on the screen before showing it, then toggles the overlay camera together with
	/// the screen object.
	/// </summary>
	void EnableDownloadingScreen(bool enable)
	{
		if(m_DownloadingScreenObj != null && m_DownloadingScreen != null)
		{
			m_DownloadingScreen.Awake();
			m_overlayCamObject.SetActive(enable);
			m_DownloadingScreenObj.SetActive(enable);
		}
			
	}

	void CloseRestartingScreen()
	{
		GameObject restartingScreen = GameObject.Find("UIRestartingScreen");
		if(restartingScreen != null)
		{
			GameObject.Destroy(restartingScreen);
		}
	}
	/// <summary>
	/// Resume and background handling are skipped while a purchase or social login is in progress,
	/// so returning from those flows neither tears down nor rebuilds the session.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		CUtilities.logDebug("OnApplicationPause:" + pauseStatus);

		if(Application.platform != RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
		{
			if(!pauseStatus){
				CUtilities.logDebug("RESUMING GAME...");
				if(!m_inAppPurchaseInProgress && !m_socialNetworkLogin){
					Resume();			
				}
			} else {
				CUtilities.logDebug("BACKGROUNDING GAME...");
				if(!m_inAppPurchaseInProgress && !m_socialNetworkLogin){
					EnterBackground(false);
				}
			}
		}
	}
	
	private void OnDestroy()
	{
	}
	
	/// <summary>
	/// Each of the three setup methods replaces m_ControllerLoadingScreen with a new screen built
	/// from the named asset and hands it to the overlay manager. They differ only in the asset and
	/// the mode; the Preload version also removes any restarting screen.
	/// </summary>
	public void setupPreLoadingScreen(){
		m_screenController.RemoveLoadingScreen();
		m_ControllerLoadingScreen = new ControllerLoadingScreen(this, "CH_loading_screen");
		m_overlayManager.TakeControl(m_ControllerLoadingScreen);
		
		
		m_ControllerLoadingScreen.setLoadingScreenMode(ControllerLoadingScreen.LoadingScreenMode.Preload);
		this.CloseRestartingScreen();
	}
	/// <summary>
	/// Uses LevelLoad mode. setState reuses an existing loading screen unless that screen is in
	/// Other mode.
	/// </summary>
	internal void setupLoadingScreen(){
		m_screenController.RemoveLoadingScreen();
		
		m_ControllerLoadingScreen = new ControllerLoadingScreen(this, "Loading_screen");
		m_overlayManager.TakeControl(m_ControllerLoadingScreen);
		m_ControllerLoadingScreen.setLoadingScreenMode(ControllerLoadingScreen.LoadingScreenMode.LevelLoad);
	}

	internal void setupOtherOverlayScreen(string centreString)
	{
		m_screenController.RemoveLoadingScreen();
		
		m_ControllerLoadingScreen = new ControllerLoadingScreen(this, "connecting_to_server_1x");
		m_overlayManager.TakeControl(m_ControllerLoadingScreen);
		m_ControllerLoadingScreen.setLoadingScreenMode(ControllerLoadingScreen.LoadingScreenMode.Other);
	}
	
	double timeAtStartOfApp = 0;
	/// <summary>
	/// timeAtStartOfApp is zero, so this equals SystemcurrentTimeSeconds. Unlike getGameTime, it is
	/// not capped per frame and does not stop when gameTimeRunning is false.
	/// </summary>
	internal double getNonPausingGameTime()
	{
		return SystemcurrentTimeSeconds ()-timeAtStartOfApp;	
	}
	
	
	
	/// <summary>
	/// Selects the device specification, then loads the saved settings, then attaches the atlas set
	/// and builds the animation cache, scaling and quality level from the specification. A negative
	/// draw or detail distance in the settings means none was saved, so the value is filled from
	/// the specification.
	/// </summary>
	private void setupDeviceSettings()
	{
		m_DeviceSpecificationManager = new DeviceSpecificationManager();
		m_atlasManager = new AtlasSetManager();
		m_SelectedDeviceSpecification = m_DeviceSpecificationManager.selectDeviceSpecification();
		
		m_settings.LoadSettings();
		//device specification needs to be set after m_settings loads in order to record for via setpref
		if(m_SelectedDeviceSpecification != null)
		{
			AtlasSet loadedAtlasSet = m_atlasManager.AtlasSetForID(m_SelectedDeviceSpecification.m_atlasSet);
			m_SelectedDeviceSpecification.m_atlasSetData = loadedAtlasSet;
		}
		
		m_AnimationCache = new AnimationCache(m_SelectedDeviceSpecification.m_animationCache);
		
		m_DeviceSpecificationManager.checkScaling(m_SelectedDeviceSpecification ,Screen.height);
		
		QualitySettings.SetQualityLevel(m_SelectedDeviceSpecification.m_qualitySetting);
		CUtilities.logDebug("scaling=" + m_uiScaling);
		if(m_settings.m_drawDistance<0){
			
			m_settings.SetDrawDistance((m_SelectedDeviceSpecification.DrawDistance-MAX_TIME_TO_WAIT_FOR_SERVER)/210);
		}
		if(m_settings.m_detailDistance<0){
			m_settings.SetDetailDistance(m_SelectedDeviceSpecification.DetailDistance);	
		}
		
		
	}

	/// <summary>
	/// Copies the stored default into the saved specification key. PlayerPrefs.GetInt returns 0
	/// when the default key is absent.
	/// </summary>
	internal void ResetQualityToDefault()
	{
		CUtilities.logDebug("Resetting device specification to default");
		int defaultDeviceSetting = PlayerPrefs.GetInt("DEFAULT_DEVICE_SETTING");

		PlayerPrefs.SetInt("SAVED_DEVICE_SPECIFICATION",defaultDeviceSetting);
	}

	/// <summary>
	/// Per-frame order: the pending state change first, then input, network, background loading,
	/// the current state's work, server reply handling, and last the pending flags for shutdown,
	/// game start and zone load. Any request made through setState during this frame is applied at
	/// the start of the next one.
	/// </summary>
	void Update()
	{	
		m_UpdateLoopStart = Lidgren.Network.NetTime.Now;
		EventManager.instance.Update();
		if(m_destroyLoadingScreenRequired)
		{
			m_screenController.RemoveLoadingScreen();
		}
		
		if(m_loadMainMenuRequired)
		{
			this.ScreenController.LoadMainMenu();
		}
		
		// Because the pending state is applied before the switch below, a state requested last
		// frame runs its case this frame, so each boot step costs at least one frame.
		ChangeToNewState();
		
		
		// Android back key: in a loaded game it goes to the game; otherwise it goes to the main
		// menu's previous page.
		if(Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape))
		{
			if(m_state == ControllerState.Normal_Game && m_game!=null && m_loaded)
			{
				m_game.backCheck();
			}
			else
			{
				if(m_uiMainMenu != null)
				{
					m_uiMainMenu.BackToLastPage(m_uiMainMenu.getCurrentSubPage());	
				}
			}
		}
	

		if(m_networkManager!=null){
			SetWaitingForServerString();
			
			m_networkManager.update();
		
			// A test ping is started only if none is already running. m_checkingInternet then
			// polls the settings until testing ends.
			if(m_checkInternet)
			{
				Debug.Log("found internet fault");
				if(!m_networkManager.m_testingInternet)
				{
					m_networkManager.createTestPing();
				}
				m_checkingInternet = true;
				m_checkInternet = false;
			}
		}
		
		// m_checkingInternet is only set in the block above, which requires m_networkManager to
		// exist.
		if(m_checkingInternet)
		{
			m_networkManager.CheckInternetSettings();
			if(!m_networkManager.m_testingInternet)
			{
				m_checkingInternet = false;
			}
		}
		
		
		m_BGLoadingTaskManager.update();
		
		startProcess = this.SystemcurrentTimeSeconds();
		
		if(m_ControllerLoadingScreen != null){
			m_ControllerLoadingScreen.update();
		}
	
		if(m_xmlPopupContainer!=null)
		{
			m_xmlPopupContainer.Update();
			
		}
		// Inactivity reports are sent only while connected.
		if(m_networkManager != null)
		{
			if(m_networkManager.m_connectionstage == NetworkManager.NetworkConnectionStatus.CS_Connected)
			{
				CheckInactivity();
			}
		}

		switch(m_state)
		{
			// The data path counts as a mounted expansion file when it ends with obb and contains
			// main. Otherwise the file is downloaded to mainObbPath and the app quits once the
			// download ends.
			case ControllerState.CheckObb:
				string expPath = GooglePlayDownloader.GetExpansionFilePath();
				string mainObbPath = GooglePlayDownloader.GetMainOBBPath(expPath, false);

				if(CUtilities.GetDataPath().EndsWith("obb") == true && CUtilities.GetDataPath().Contains("main."))
				{
					//Obb mounted successfully!  Get going!
					setState(ControllerState.PreInit);
				}
				else
				{
					//File has not been mounted properly. Download it just to be safe.
					m_currentDownloader = new FileDownloader(CUtilities.OBB_DOWNLOAD_ADDR, mainObbPath, DateTime.Now);
					CUtilities.obbDownloadedManually = true;
					EnableDownloadingScreen(true);
					setState(ControllerState.DownloadingObb);
				}
				break;

			// Shows the shared download percentage each frame. Once the download completes, the
			// app waits for a touch and then quits.
			case ControllerState.DownloadingObb:
				if(m_DownloadingScreen != null)
				{
					m_DownloadingScreen.setUpdateDetails("Downloading files: " + CUtilities.downloadPercentage + "%");
				}
				m_currentDownloader.Update();
				if(m_currentDownloader.m_complete == true)
				{
					m_DownloadingScreen.setUpdateDetails("Download finished. Press screen to quit");
					setState(ControllerState.DownloadComplete);
				}
				break;

			case ControllerState.DownloadComplete:
				//Await touch screen
				if(Input.touches.Length > 0)
				{
					//Quit application for user.
					Application.Quit();
				}
				break;

			// PreInit lasts one frame: it removes the downloading screen, applies the device
			// settings and moves on.
			case ControllerState.PreInit:
				CloseDownloadingScreen();
				setupDeviceSettings();
				setState(ControllerState.PostPreInit);
				break;

			// On Android, decompression runs only when the decompressor reports that it is
			// required. Other platforms go straight to the preload screen and Init_App.
			case ControllerState.PostPreInit:
				if(Application.platform == RuntimePlatform.Android)
				{
					if(m_obbDecompressor.DecompressionRequired())
					{
						CUtilities.logDebug("Decompression required...new OBB detected");
						setState(ControllerState.SetupDecompress);
					}
					else
					{
						CUtilities.logDebug("Decompression performed previously...skipping");
						setupPreLoadingScreen();
						setState(ControllerState.Init_App);
					}
				}
				else
				{
					setupPreLoadingScreen();
					setState(ControllerState.Init_App);
				}
				break;

			case ControllerState.SetupDecompress:
				m_obbDecompressor.SetupDecompress();
				setState(ControllerState.Decompressing);
				break;

			case ControllerState.SetupPatchDecompress:
				m_obbDecompressor.SetupPatchDecompress();
				setState(ControllerState.PatchDecompress);
				break;

			// Both decompress states only poll; leaving them is up to m_obbDecompressor, which
			// holds this controller.
			case ControllerState.PatchDecompress:
				m_obbDecompressor.UpdatePatchDecompress();
				break;

			case ControllerState.Decompressing:
				m_obbDecompressor.UpdateDecompress();
				break;

			// init runs once here, and then the splash timer starts.
			case ControllerState.Init_App:
		
				
				init();
				setState(ControllerState.Developer_Splash);
				m_splashTime = SystemcurrentTimeSeconds();
				break;
			
			
			
			case ControllerState.Developer_Splash:
				
				// Example: with the splash started at 10.0, the state moves to Menu on the first
				// frame after 11.0.
				if(SystemcurrentTimeSeconds() - m_splashTime > SPLASH_TIME)
				{
					m_splashTime = SystemcurrentTimeSeconds();
					setState (ControllerState.Menu);
				}
				break;
			
			// Until the level is loaded, each frame calls load to advance one stage. Once
			// m_loadingStage reaches COMPLETE or beyond (including LOADING_FINISHED after a
			// rejection), m_loaded is set. While a zone load is pending, the main loop and the
			// game clock pause for that frame.
			case ControllerState.Normal_Game:
		
				if(m_loaded==false)
				{
					if(m_loadingStage==LOADING_STATE.LOADING_STATE_STARTED)
					{
						
						m_loadingStage = LOADING_STATE.LOADING_STATE_CREATE_GAME;
					}
					if(m_loadingStage>=LOADING_STATE.LOADING_STATE_COMPLETE)
					{
						m_loaded = true;
					}
					else
					{
						load();
					}
				}
				else if(m_zonePending<0)
				{
					mainLoop();	
					
					// Spike guard: once the clock has started, a gap of over 2 seconds adds
					// nothing; otherwise the step is capped at MAX_GAME_TICK. For example, a 0.5
					// second frame adds 0.2 and a 3 second gap adds 0. The very first frame has a
					// huge gap, but gameTime is still 0, so it adds 0.2.
					double passedTime = SystemcurrentTimeSeconds() - lastSystemCurrentTimeMillis;
				
					if (gameTimeRunning) {
						if (passedTime > 2.0f && gameTime>0) {//I think its a spike, so miss out this frame
						} else {
							if(passedTime>MAX_GAME_TICK)
								passedTime = MAX_GAME_TICK;
							gameTime += passedTime;
						}							
					}
					lastSystemCurrentTimeMillis = SystemcurrentTimeSeconds();	
				
				}
				
				
				
				
				break;
			case ControllerState.Settings:
				
				break;
		}
		
		
		// Resolves a pending server request: an accepted reply picks the next screen, a rejection
		// shows the reply text, and no reply within MAX_TIME_TO_WAIT_FOR_SERVER seconds counts as
		// a timeout.
		if(m_networkManager!=null)
		{
			if(m_networkManager.m_waitingForServer== NetworkManager.SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_WAITING_FOR_SERVER)
			{
				if(m_networkManager.m_loggedIn==true && m_networkManager.m_currentCommandStatus== NetworkManager.NetworkCommandStatus.Accepted)
				{
					m_networkManager.m_waitingForServer= NetworkManager.SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;
					// CONTINUE requests the character list again and goes back to waiting, so the
					// next accepted reply reaches the screen choice. CREATE_ACCOUNT is turned into
					// LOGIN with no screen change.
					if(m_networkManager.m_PostConnectAction==NetworkManager.POST_CONNECT_ACTION.PCON_ACT_CONTINUE)
					{
						m_networkManager.requestCharacterList();
						m_networkManager.startWaitingForServerReply();
					}
					else if(m_networkManager.m_PostConnectAction == NetworkManager.POST_CONNECT_ACTION.PCON_ACT_CREATE_ACCOUNT)
					{
						m_networkManager.m_PostConnectAction = NetworkManager.POST_CONNECT_ACTION.PCON_ACT_LOGIN;
					}
					else
					{
					
						// Screen choice, in order: a saved character with room in the current
						// world goes to creation; then a pending email registration; then creation
						// if no world has characters or the current world has none; otherwise
						// character select.
						bool charactersExist = false;
						
						for(int i=0;i<m_networkManager.m_worldList.Count;i++)
						{
							if(m_networkManager.m_worldList[i].m_numCharacters>0)
							{
								charactersExist = true;
								break;
							}
						}
						if(m_savedCharacterData != null && m_networkManager.m_currentWorld != null && m_networkManager.m_currentWorld.m_numCharacters<m_networkManager.m_currentWorld.m_numMaxCharacters)
						{
							this.ScreenController.StartCharacterCreate();
						}
						else if(m_openRegisterEmailAfter)
						{
							this.ScreenController.StartRegisterEmail();
						}
						else if(!charactersExist ||
							 ((m_networkManager.m_currentWorld != null) && (m_networkManager.m_currentWorld.m_numCharacters == 0)))
						{
							this.ScreenController.StartCharacterCreate();
						}
						else
						{					
							this.ScreenController.StartCharacterSelect();
						}
					}
				}
				else if(m_networkManager.m_currentCommandStatus== NetworkManager.NetworkCommandStatus.Rejected)
				{
					m_networkManager.m_waitingForServer= NetworkManager.SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;
					CreateAlert("Alert",m_networkManager.m_currentNetworkCommandReplyString);
				}
				else
				{
					//dont timeout if we are updating the patcher
					if(m_networkManager.m_connectionstage == NetworkManager.NetworkConnectionStatus.CS_Patching &&
						m_networkManager.m_patcher.m_currentPatchState == CPatcher.PatchState.PSTATE_DOWNLOADING_FILE)
					{
					}
					else
					{
						// Example: a wait that started at 100.0 times out at 120.1. status keeps
						// the connection stage from before any disconnect below.
						if(SystemcurrentTimeSeconds() - m_networkManager.m_timeWaitingForServerStart > MAX_TIME_TO_WAIT_FOR_SERVER)
						{	
							m_destroyLoadingScreenRequired = true;
							
							NetworkManager.NetworkConnectionStatus status =m_networkManager.m_connectionstage;
							m_networkManager.m_waitingForServer= NetworkManager.SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;
							
							
							// A failure before the connection got past ReadyToConnect, or one with
							// no reply text, returns to the menu and restarts the wait timer.
							if(m_networkManager.m_connectionstage==NetworkManager.NetworkConnectionStatus.CS_ReadyToConnect ||
								m_networkManager.m_currentNetworkCommandReplyString.Length == 0)
							{
								CreateAlert("Cannot Connect To Server", "Please try again later.");
								setState(ControllerState.Menu);
								if(m_networkManager != null)
								{
									m_networkManager.disconnect();
									m_networkManager.m_timeWaitingForServerStart = SystemcurrentTimeSeconds();
								}
							}
							else if(m_networkManager.m_LastConnectionError==NetworkManager.SERVER_CONNECTION_ERRROR.SCE_CLIENT_VERSION_INVALID)
							{
								m_xmlPopupContainer.AddPopup(new CXML_Popup(this,-1,"popup_appversion",null));
							}
							else if(m_networkManager.m_LastConnectionError==NetworkManager.SERVER_CONNECTION_ERRROR.SCE_PATCHING_ERROR)
							{
								//popup handled by patcher
							}
							else if(m_networkManager.m_LastConnectionError==NetworkManager.SERVER_CONNECTION_ERRROR.SCE_NO_ERROR && status>NetworkManager.NetworkConnectionStatus.CS_ReadyToConnect)
							{
								//This only occurs if the ipad is disconnected from the server
								CreateAlert("Cannot Connect To Server",m_networkManager.m_currentNetworkCommandReplyString);
							}
								
							// With no recorded error and a connection that had got past
							// ReadyToConnect, the user is sent to world select.
							if(m_networkManager.m_LastConnectionError==NetworkManager.SERVER_CONNECTION_ERRROR.SCE_NO_ERROR)
							{
								if(m_networkManager.m_connectionstage>NetworkManager.NetworkConnectionStatus.CS_ReadyToConnect || 
									status>NetworkManager.NetworkConnectionStatus.CS_ReadyToConnect)
								{
									m_networkManager.SetConnectionState(NetworkManager.NetworkConnectionStatus.CS_NeedWorldSelect);
									startWorldSelect();
								}
							}
						}
					}
				}
			}
		}
		if(m_soundManager!=null)
			m_soundManager.Update();
			
		// Set when backgrounding tore down a game. It routes to register email, register account
		// or character select, in that order of priority.
		if(m_gameShutdownPending)
		{
			m_gameShutdownPending = false;
			if(m_openRegisterEmail)
			{
				this.ScreenController.StartRegisterEmail();
			}
			else
			if(m_openOnRegisterAccount)
			{
				this.ScreenController.StartRegisterAccount();
			}
			else
			{
				this.ScreenController.StartCharacterSelect();
			}
		}
		
		if(m_alertPopup!=null)
		{
			m_alertPopup.Update();
		}

		if(m_popupHUD!=null)
		{
			m_popupHUD.Update();
		}

		// Game start sets m_state directly, bypassing ChangeToNewState, and clears any pending
		// request so that it cannot undo this; the main menu is destroyed here instead.
		if(m_gameStartPending){
			m_gameStartPending = false;
			setupLoadingScreen();
			if(m_uiMainMenu != null)
			{
				m_uiMainMenu.Destroy();
				m_uiMainMenu = null;
			}
			m_characterSelectPage = null;
			m_nextState = ControllerState.None;
			m_state = ControllerState.Normal_Game;
			
			this.ScreenController.StartNormalGame();			
		}
		
		// Runs after the state switch, so the Normal_Game case has already skipped mainLoop this
		// frame while the zone was pending.
		if(m_zonePending>-1){
			m_game.LoadUpZone(m_zonePending);
			m_zonePending = -1;
			ClearRegionalFlags();
		}
	
		if(useOnScreenKeyboard && onScreenKeyboard != null)
		{
			if(onScreenKeyboard.GetKeyboard() != null)
				onScreenKeyboard.Update();
		}
	}

	/// <summary>
	/// Past purchases returned by an inventory query and new successful purchases are both sent to
	/// the server for verification. A purchase success or failure clears InAppPurchaseInProgress.
	/// </summary>
	void InitialisePurchaseManager()
	{
		CUtilities.logDebug("Initialising Purchase Manager...");
		m_purchaseManager = new GooglePlayPurchaseManager();
		m_purchaseManager.BillingSupportedEvent += delegate(object billingSupported){};
		m_purchaseManager.Initialise();
		m_purchaseManager.QueryInventoryEvent += delegate(object purchases, object skus) 
		{
			// The event hands over plain objects, which are cast with as into typed lists.
			List<GooglePurchase> purchasesList = purchases as List<GooglePurchase>;
			List<GoogleSkuInfo> skusList = skus as List<GoogleSkuInfo>;
			CUtilities.logDebug("Query inventory success...listing previous purchases and skus");
			foreach(GooglePurchase purchase in purchasesList)
			{
				CUtilities.logDebug("GooglePurchase: " + purchase.ToString());				
				m_networkManager.ItemShopNetworkHandler.requestVerifyPlatinumPurchase(purchase.productId, purchase.purchaseToken, purchase.purchaseTime.ToString());
			}
			foreach(GoogleSkuInfo sku in skusList)
			{
				m_googleSkus.Add(sku);
				CUtilities.logDebug("sku: " + sku.ToString());
			}

		};
		m_purchaseManager.PurchaseSuccessfulEvent += delegate(object purchaseSuccessObject) {
			InAppPurchaseInProgress = false;
			GooglePurchase purchase = purchaseSuccessObject as GooglePurchase;
			CUtilities.logDebug("Purchase Successful: " + purchase.ToString());
			m_networkManager.ItemShopNetworkHandler.requestVerifyPlatinumPurchase(purchase.productId, purchase.purchaseToken, purchase.purchaseTime.ToString());
		};

		m_purchaseManager.PurchaseFailedEvent += delegate(object purchaseFailMessage) {
			CUtilities.logDebug("Purchase Failed: " + purchaseFailMessage.ToString());
			InAppPurchaseInProgress = false;
		};
	}

	/// <summary>
	/// Queries six fixed product ids; the reply arrives through QueryInventoryEvent. This runs each
	/// time a level finishes loading.
	/// </summary>
	void QueryPurchaseInventory()
	{
		List<string> skus = new List<string>();
		skus.Add("com.torbetia.rpg.platinum");
		skus.Add("com.torbetia.rpg.platinum2");
		skus.Add("com.torbetia.rpg.platinum3");
		skus.Add("com.torbetia.rpg.platinum4");
		skus.Add("com.torbetia.rpg.platinum5");
		skus.Add("com.torbetia.rpg.platinum6");

		CUtilities.logDebug("Querying Google Play Inventory...");
		m_purchaseManager.QueryInventory(skus);
	}

	/// <summary>
	/// Clears the regional mark on every social entry and drops entries that were only regional,
	/// with no friend, clan or group tie. Removal is done in a second pass so the list is not
	/// changed while it is being indexed.
	/// </summary>
	private void ClearRegionalFlags(){
		List<CSocialPlayerCharacter>sockList = m_game.GetGlobalSocialList();
		List<CSocialPlayerCharacter>socListToRemove = new List<CSocialPlayerCharacter>();
		for(int i=0;i<sockList.Count;i++)
		{
			if(sockList[i].Regional)
			{
				sockList[i].Regional = false;
				if(!sockList[i].Friend && !sockList[i].ClanMember && !sockList[i].Grouped)
				{
					socListToRemove.Add(sockList[i]);
				}
			}
		}
		for(int j=0;j<socListToRemove.Count;j++)
		{
			sockList.Remove(socListToRemove[j]);
		}
	}

	// thread-specific updating method.
	internal void updateBackgroundThread()
	{
		// Loops until exit is requested and the queue is empty. runBackgroundProcess returns the
		// count from before its dequeue, so a return of 0 means nothing was run.
		while (!m_backgroundThreadExit || m_backgroundTasks.Count > 0) {
			int notRun = runBackgroundProcess();
			Thread.Sleep(1); // sleep for 1 millisecond, so other threads get more time ( may need tweak).
			if(notRun == 0 && m_backgroundThreadExit)
			{
				break;
			}
		}			

		m_backgroundThreadFinished = true;
	}

	/// <summary>
	/// Takes one task under the queue lock and runs it outside the lock. A task that returns false
	/// or throws sets m_checkInternet, which Update turns into an internet check. Returns the queue
	/// length seen before dequeuing.
	/// </summary>
	internal int runBackgroundProcess()
	{
		int numLeft = 0;
		BaseTask backgroundTask = null;
		lock (m_backgroundTasks) {
			numLeft = m_backgroundTasks.Count;
			if(numLeft > 0)
			{
				backgroundTask = m_backgroundTasks.Dequeue();
			}
		}
		if(backgroundTask != null)
		{
			try {
				if(!backgroundTask.TakeAction(this))
				{
					m_checkInternet = true;
				}
			}
			catch(Exception e)
			{
				m_checkInternet = true;
				Debug.LogError(@"Exception in background thread " + e.Message + " : " + e.StackTrace);
			}
			backgroundTask = null;
		}
		return numLeft;
	}

	private void mainLoop()
	{
		if(m_loaded)
		{
			m_game.update();
			
			if(Application.platform == RuntimePlatform.Android)
			{
				// The menu key test fires on both key down and key up, so menuCheck can run twice
				// per press.
				if(Input.GetKeyUp(KeyCode.Menu) || Input.GetKeyDown(KeyCode.Menu))
				{
					m_game.menuCheck();
				}
			}
		}
		
		
	}
	/// <summary>
	/// Advances level loading by at most one stage per call. CREATE_GAME waits for the Game scene
	/// to supply m_game and then starts the game on the server; NETWORK waits for the server's
	/// answer; LOADING_LVL starts the level load once; LOADING_LVL_PARTIAL repeats partial loads
	/// until LoadingGameLVLComplete sets COMPLETE.
	/// </summary>
	private void load()
	{
		CUtilities.logDebug ("load " + m_loadingStage);
		// load has been flagged, and we will be loading things based upon the substage of the load
		
		gameTime = 0;
		
		if(m_loadingStage==LOADING_STATE.LOADING_STATE_STARTED)
		{
			
			m_loadingStage = LOADING_STATE.LOADING_STATE_CREATE_GAME;
			m_loadingProgress = 0.0f;
			
		}
		else if(m_loadingStage==LOADING_STATE.LOADING_STATE_CREATE_GAME)
		{
			if(m_game==null)
			{
				
				// m_game is not set here, so the stage stays at CREATE_GAME until it is non-null.
				Application.LoadLevelAdditive("Game");
				
			}
			else
			{

				m_game.init();
				m_networkManager.sendStartGame((uint)this.m_playerCharacterID, this.m_playerName);
				m_lastSelectedCharacterID = m_playerCharacterID;
				m_loadingStage = LOADING_STATE.LOADING_STATE_NETWORK;
			}
			
		}
		else if(m_loadingStage==LOADING_STATE.LOADING_STATE_NETWORK)
		{
			if(m_state == ControllerState.Normal_Game)
			{
				// An outstanding reply leaves the stage unchanged; a rejection jumps to
				// LOADING_FINISHED, which Update counts as loaded.
				NetworkManager.NetworkCommandStatus status =	m_networkManager.m_currentCommandStatus;
				if(status == NetworkManager.NetworkCommandStatus.Accepted){
				
							
		
					m_loadingStage = LOADING_STATE.LOADING_STATE_LOADING_LVL;
					m_loadingFeedBack = "Loading level";
					// AddToProgress caps progress at 100.
					AddToProgress(10);
				} 	
				else if(status == NetworkManager.NetworkCommandStatus.Rejected){
					m_loadingStage = LOADING_STATE.LOADING_FINISHED;
				}
			}
			else
			{
				m_loadingStage = LOADING_STATE.LOADING_STATE_LOADING_LVL;
				m_loadingFeedBack = "Loading level";
				AddToProgress(10);
			}
		}	
		else if(m_loadingStage==LOADING_STATE.LOADING_STATE_LOADING_LVL)
		{
			m_loadingFeedBack = "Loading level";

			if(m_state == ControllerState.Normal_Game)
			{
				m_game.LoadLVL(true);
			}
			else
			{
				CUtilities.logDebug("$$$$$$$$$$$$$$$$$$$$$$error loading game, in controller state "+ m_state + " $$$$$$$$$$$$$$$$$$$$$$$$$$$");
			}
			m_loadingStage = LOADING_STATE.LOADING_STATE_LOADING_LVL_PARTIAL;
		}	
		else if(m_loadingStage==LOADING_STATE.LOADING_STATE_LOADING_LVL_PARTIAL)
		{
			if(m_state == ControllerState.Normal_Game)
			{
				m_game.LoadLVL(false);
			}
			//loading stage is triggered elsewhere once we load the big lvl items.
		}
		else if(m_loadingStage==LOADING_STATE.LOADING_STATE_COMPLETE)
		{
			m_loadingStage = m_loadingStage + 1; // onto next stage
		}
		else if(m_loadingStage<LOADING_STATE.LOADING_STATE_CREATE_GAME || (m_loadingStage > LOADING_STATE.LOADING_STATE_COMPLETE && m_loadingStage < LOADING_STATE.LOADING_FINISHED))
		{
			m_loadingStage = m_loadingStage + 1;
		}
		
	}
	
	
	static internal List<AssetBundle> m_unloadList = new List<AssetBundle>();
	
	internal double timeSinceAppStarted()
	{
		double ct = SystemcurrentTimeSeconds();
		double diff = ct - m_appStartTime;
		
		return diff;
	}
	/// <summary>
	/// Keeps this object and the NativeXHandler object across scene loads. m_nativeX stays null
	/// when no such object exists.
	/// </summary>
	private void PreventDestroyOnLoad()
	{
		//Persist this singelton across the cross scene
		GameObject.DontDestroyOnLoad(gameObject);
		
		GameObject nativeXGameObject = GameObject.Find("NativeXHandler");
		if(nativeXGameObject!=null)
		{
			m_nativeX = nativeXGameObject.GetComponent<NativeXHandler>();
		}
		
		GameObject.DontDestroyOnLoad(nativeXGameObject);
	}
	/// <summary>
	/// Builds the managers in dependency order, such as the resource manager before the animation
	/// manager and the overlay managers before the popups. The worker thread starts here, so
	/// background tasks can run from this point on. The zone, 3DS config and conversation text data
	/// are parsed synchronously.
	/// </summary>
	private void init()
	{
		m_deviceID = SystemInfo.deviceUniqueIdentifier;
		m_failedToLoadTexture = (Texture2D)Resources.Load("Icons/caution_error");
		
		
		
		m_alertPopup = new AlertManager(m_overlayManager,m_overlaysAnchor);
		m_popupHUD = new ConfirmPopup_HUD(this, m_overlayManager,m_overlaysAnchor);
		
		m_classNameManager = new CCharacterClassNameManager();
		
		m_resourceManager = new CResourceManager(this);
		m_animationManager = new CAnimationManager(m_resourceManager);
		
		m_facebookSettings = new CFacebookSettings(this);
		m_twitterController = new TwitterController(this);
		
		InitialisePurchaseManager();
		
		m_networkManager = new NetworkManager(this);
		
		CUtilities.logDebug("creating background thread");
		
		m_backgroundThread = new Thread(updateBackgroundThread);
		m_backgroundThread.Start();
		
		m_xmlPopupContainer = new CXML_PopupContainer(this,m_overlayManager,m_overlaysAnchor);
		
		if(m_nativeX != null)
		{
			NativeXCore.appWasRun();
		}
		
		NativeXiOS  iosInit =null;

		NativeXAndroid andInit = new NativeXAndroid(0, "torbetia.celticheroes", "Celtic Heroes", "torbetia");
		andInit.publisherUserId = m_deviceID;
		NativeXCore.initialization(andInit, iosInit);
		
		CUtilities.logDebug("*************device_id = " + m_deviceID + "********************");
		
		// Any press, drag, text input or selection resets the inactivity timers. Making this
		// object the generic event handler lets it receive UI events aimed at other objects too.
		UIEventListener.Get(gameObject).onPress += delegate(GameObject go, bool isPressed)
		{
			ResetLastActivityTime();
		};
		
		UIEventListener.Get(gameObject).onDrag += delegate(GameObject go, Vector2  delta)
		{
			ResetLastActivityTime();
		};
		
		UICamera.genericEventHandler = gameObject;
		UIEventListener.Get(gameObject).onInput += delegate(GameObject go, string text)
		{
			ResetLastActivityTime();
		};
		
		UIEventListener.Get(gameObject).onSelect += delegate(GameObject go, bool focus)
		{
			ResetLastActivityTime();
		};
		
		m_soundManager = new CSoundManager(this);
		loadZoneNames();
		
		m_ParticleFileConfigManager = new CParticleFileConfigManager(this);
		
		m_shaderManager = new ShaderManager();
		
		m_ModelIDTemplateManager=new CModelIDTemplateManager(this);
		
		load3dsConfigs();
		//load platform specif settings
		m_masterItemsManager = new CItemManager(this);
		
		loadConversationLookups();
		
		m_AbilityDescManager = new CAbilityDescManager();
		
		
		this.TipsLoader.loadTipsText();
		
		m_Emitters = new CEmitterList(this, -1, false);
		
		
		m_AnimatedTextureManager = new CAnimatedTextureManager();
		
		m_PVPTitlesManager = new CPVPTitlesManager();
		
		m_specialHitInfo = new CSpecialHitInfo();
	}
	
	/// <summary>
	/// Each subscription here has a matching removal in OnDisable, so repeated enable cycles do not
	/// add duplicate handlers.
	/// </summary>
	void OnEnable()
	{
		NativeXHandler.e_didSDKinitialize += this.NativeXController.DidSDKInititialize;
		NativeXHandler.e_didAdLoad += this.NativeXController.DidAdLoad;
		NativeXHandler.e_actionCompleted += this.NativeXController.ActionComplete;
		NativeXHandler.e_actionFailed += this.NativeXController.ActionFailed;
		NativeXHandler.e_userLeavingApplication += this.NativeXController.UserLeavingApplication;
		NativeXHandler.e_balanceTransfered += this.NativeXController.BalanceTransfered;
		NativeXHandler.e_didPerformAction += this.NativeXController.DidPerformAction;
	}
	
	void OnDisable()
	{
		NativeXHandler.e_didSDKinitialize -= this.NativeXController.DidSDKInititialize;
		NativeXHandler.e_didAdLoad -= this.NativeXController.DidAdLoad;
		NativeXHandler.e_actionCompleted -= this.NativeXController.ActionComplete;
		NativeXHandler.e_actionFailed -= this.NativeXController.ActionFailed;
		NativeXHandler.e_userLeavingApplication -= this.NativeXController.UserLeavingApplication;
		NativeXHandler.e_balanceTransfered -= this.NativeXController.BalanceTransfered;
		NativeXHandler.e_didPerformAction -= this.NativeXController.DidPerformAction;
	}
	
	
	
	
#region LOADING_PROGRESS
	/// <summary>
	/// Example: 95 plus 10 is capped at 100.
	/// </summary>
	private void AddToProgress(float increment)
	{
		m_loadingProgress+=increment;
		if(m_loadingProgress>100)
			m_loadingProgress = 100.0f;
	}
#endregion
	
	
	

	/// <summary>
	/// Does nothing when no change is pending or the request matches the current state. Otherwise
	/// it runs the exit step for the current state, unloads unused resources, runs the enter step
	/// for the new state, and only then updates m_state.
	/// </summary>
	private void ChangeToNewState(){
		if(m_state == m_nextState || m_nextState == ControllerState.None)
		{
			return;
		}
		CUtilities.logDebug("Changing to new state");
		
		//current state exit first
		switch(m_state){
		case ControllerState.Menu:
			if(m_nextState == ControllerState.Character_Select)
			{
				m_uiMainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.Connected);

			}
		
			// Leaving Menu always destroys the main menu, so m_uiMainMenu is null afterwards.
			m_uiMainMenu.Destroy();
			m_uiMainMenu = null;
			break;
		
		case ControllerState.Normal_Game:
			
			CUtilities.logDebug("Destroying old game");
			// The game is destroyed first, then its assets, then the GameController object.
			if(m_game!=null)
			{
				m_game.destroy();
			}
			
			//Destroy assets from old game first
			m_resourceManager.destroyAssets();
			//Destroy object
			m_game = null;
			GameObject.Destroy(GameObject.Find("GameController"));
			
			break;
		}
		
		CUtilities.unloadUnusedResources();
		
		switch(m_nextState){
		case ControllerState.Menu:
			// With no main menu, the menu scene is loaded, and Update calls LoadMainMenu while
			// m_loadMainMenuRequired stays set.
			if(m_uiMainMenu==null)
			{
				Application.LoadLevel("3dscene");
				m_loadMainMenuRequired = true;
			}
			else
			{
				m_uiMainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.MainMenu);
			}
			break;
		
		case ControllerState.Normal_Game:
			CUtilities.logDebug("Starting new game");
			
			this.ScreenController.StartNormalGame();
		
			break;
		}
		m_state = m_nextState;
	}
	/// <summary>
	/// Only records the request; a repeated call with the same target returns early. Entering Menu,
	/// Character_Select or Character_Creation shows the level loading screen at once, unless a
	/// loading screen in a mode other than Other is already up.
	/// </summary>
	public void setState(ControllerState newState)
	{
		//just incase we need mutiple changes before next frame
		if(m_nextState == newState)
		{
			CUtilities.logDebug("next state == new state == " + newState);
			return;
		}
		
		CUtilities.logDebug("Setting new state on CONTROLLER to : "+ newState);
		m_nextState = newState;
		
		if ( newState == ControllerState.Menu ||
			newState == ControllerState.Character_Select ||
			newState == ControllerState.Character_Creation )
		{
			if((m_ControllerLoadingScreen == null) || (m_ControllerLoadingScreen.getMode() == ControllerLoadingScreen.LoadingScreenMode.Other ))
			{
				setupLoadingScreen();

			}
		}
	}

	/// <summary>
	/// Opens the page on an existing main menu; otherwise it requests Menu and remembers the page
	/// in m_mainMenuPage.
	/// </summary>
	internal void startMenuPage(UIMainMenu.SIGNIN_PAGES pageType)
	{
		CUtilities.logDebug("Starting menu page inside function call");
		if(m_uiMainMenu != null)
		{
			m_uiMainMenu.SetNextPage(pageType);	
		}
		else
		{
			CUtilities.logDebug("Main menu doesn't exist. Setting controller to menu state to create it.");
			setState(ControllerState.Menu);
			m_mainMenuPage = pageType;
		}
	}
		
	
	/// <summary>
	/// Seconds from the network library's clock; every controller timing uses this.
	/// </summary>
	internal double SystemcurrentTimeSeconds()
	{
		double time = Lidgren.Network.NetTime.Now;
		return time;
	}
	
	internal double getGameTime()
	{
		return gameTime;
	}
	
	/// <summary>
	/// Called when the level load finishes: it marks loading complete, starts the area music,
	/// queries purchases and tells the server that zoning is done.
	/// </summary>
	internal void LoadingGameLVLComplete()
	{
		m_loadingStage = LOADING_STATE.LOADING_STATE_COMPLETE;
		this.m_loaded = true;
		m_soundManager.playMusic(m_game.m_areaMusicFilename,true);
		QueryPurchaseInventory();
		m_networkManager.sendZoningFinished();
	}
	/// <summary>
	/// Each line has the form id;file name;screen name. A line with fewer fields or a non-numeric
	/// id throws.
	/// </summary>
	private void loadZoneNames()
	{
		
		TextAsset ta =(TextAsset) Resources.Load("TextFiles/zone_names");
		
		
		
		using (StringReader r = new StringReader(ta.text)) {
		  
		 	
			while(true) {
					string strLine = r.ReadLine();
				   
					if(strLine==null)
						break;
				   string[] strCmds = strLine.Split(';');
				   int objectID = int.Parse(strCmds[0]);
				   string desc = strCmds[1];
				   string screenName = strCmds[2];
				   CZoneDesc newZone1 = new CZoneDesc();
				    newZone1.m_index = objectID;
					newZone1.setFileName(desc);
					newZone1.setScreenName(screenName);
				    m_ZoneDescriptors.Add (newZone1);

				}
		}
	}

	public CAnimationManager GetAnimationManager() { return this.m_animationManager; }
	
	/// <summary>
	/// Lines are space separated. Only lines that start with conv are used, in the form conv id
	/// filename; all other lines are ignored.
	/// </summary>
	private void loadConversationLookups()
	{
		TextAsset ta =(TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset),"TextFiles/conversation_lookup.txt");
		
		
		
		using (StringReader r = new StringReader(ta.text)) {

			while(true) {
					string strLine = r.ReadLine();
				   
					
					
					if(strLine==null)
						break;
					
				   string[] strCmds = strLine.Split(' ');
				   
				   switch(strCmds[0])
					{
					case "conv":
					int conIndex = int.Parse(strCmds[1]);
					string name = strCmds[2];
					this.m_ConversationLookups.Add( new CConversation_Lookup(conIndex, name) );
					break;
					
					}
				
				}
		}
	}
	
	
	/// <summary>
	/// The first match wins; an unknown id gives string.Empty.
	/// </summary>
	internal string getConversationFilename(int conversation_id)
	{
		for(var i = 0; i<m_ConversationLookups.Count; i++)
		{
			if(m_ConversationLookups[i].m_conversation_id == conversation_id)
			{
				return m_ConversationLookups[i].m_Filename;
			}
		}			
		
		return string.Empty;
	}
	
	internal CCharacterClassNameManager GetClassNameManager()
	{
		return this.m_classNameManager;
	}
	
	/// <summary>
	/// Chat lines are dropped when no game exists.
	/// </summary>
	internal void AddLine(string theName, string theText, HW_CHAT_BOX_CHANNEL textChannel,int textID)
	{
		if(m_game!=null)
		{
			m_game.AddLine(theName, theText, textChannel, textID);
		}
		
	}
	
	/// <summary>
	/// Each record is a header of nine comma fields (id, path, scale-with-3D flag, mip count, max
	/// scale, min scale, scale speed, looping type and cycle time), followed by exactly mip-count
	/// lines of number, path, reduction and script count. Y means true for the flags; any other
	/// text means false.
	/// </summary>
	private void load3dsConfigs()
	{
		TextAsset ta =(TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset),"TextFiles/3dsfiles.txt");
		
		
		
		using (StringReader r = new StringReader(ta.text)) {

			while(true) {
					string strLine = r.ReadLine();
				   
					if(strLine==null)
						break;
					string[] strCmds = strLine.Split(',');
				   
				   int objectID = int.Parse(strCmds[0]);
				   string filePath = strCmds[1];
				   bool scaleWith3d = (strCmds[2].Equals("Y"));
				   int numMips = int.Parse(strCmds[3]);
				   bool maxScale = (strCmds[4].Equals("Y"));
				   bool minScale = (strCmds[5].Equals("Y"));
				   float scaleSpeed = int.Parse(strCmds[6]);
				   LOOPING_TYPE loopingType = (LOOPING_TYPE)int.Parse(strCmds[7]);
				   // Parsed with the invariant culture, so a value such as 0.5 reads the same
				   // under every device locale.
				   float cycleTime = float.Parse(strCmds[8], System.Globalization.CultureInfo.InvariantCulture);
				   
				   C3DSConfigs newConfigItem = new C3DSConfigs(objectID, filePath, numMips, scaleWith3d,maxScale,minScale,scaleSpeed,loopingType,cycleTime);
				   
				   for(int iteration=0; iteration<numMips; iteration++)
					{
						// read next line from file.
						string strMipLine = r.ReadLine();
						string[] strMipCmds = strMipLine.Split(','); // the mip is in the form mipnumber,pathtomainfile,numsubmeshes		
						int mipNumber = int.Parse (strMipCmds[0]);
						string mipFilePath = strMipCmds[1];
						int mipReduction = int.Parse (strMipCmds[2]);
						int mipNumScripts = int.Parse (strMipCmds[3]);
						newConfigItem.addMipConfig(mipNumber, mipFilePath, mipReduction, mipNumScripts);

					}
				   
				   this.m_3DSConfigs.Add(newConfigItem);
				}	
		}
	}
	/// <summary>
	/// Returns the screen name of the first matching zone, or null when none matches.
	/// </summary>
	internal string getZoneName(int in_ID)
	{
		for(int i=0;i<this.m_ZoneDescriptors.Count;i++)
			{
				if(in_ID==this.m_ZoneDescriptors[i].m_index)
				{
					
					return this.m_ZoneDescriptors[i].m_screenName;
					
				}
			}
			return null;	
	}
	
	
	/// <summary>
	/// m_uiScaling starts at 1, so the recomputation runs only if something set it to 0. Example: a
	/// height of 1080 gives floor(6.75), which is 6, halved to 3.
	/// </summary>
	internal static void resizeObject(GameObject obj)
	{
		if(m_uiScaling == 0)
		    m_uiScaling = (float)(Mathf.Floor(Screen.height/160f) / 2);
		
		obj.transform.localScale = new Vector3(m_uiScaling,m_uiScaling,m_uiScaling);
	}
	
	
	/// <summary>
	/// Without a main menu, this writes m_nextState directly instead of calling setState, so no
	/// loading screen is set up, and WorldSelect is kept in m_mainMenuPage.
	/// </summary>
	internal void startWorldSelect()
	{
		if(m_uiMainMenu != null)
		{
			m_uiMainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.WorldSelect);
		}
		else
		{
			m_nextState = ControllerState.Menu;
			m_mainMenuPage = UIMainMenu.SIGNIN_PAGES.WorldSelect;
		}
	}

	/// <summary>
	/// In a running game, a logged-in player is logged out and the game torn down, which sets
	/// m_gameShutdownPending so Update reopens character select or a register page later. The
	/// network is disconnected in the game state when allowed and in the menu, and any open
	/// on-screen keyboard is closed.
	/// </summary>
	internal void EnterBackground(bool takeScreenshot){
		m_loggedInBeforeBackground = false;
		if(m_state == ControllerState.Normal_Game){
			if(m_game!=null)
			{
				if(!m_inAppPurchaseInProgress && !m_socialNetworkLogin)
				{
					if(m_networkManager.m_loggedIn)
					{
						m_networkManager.logout();
						m_loggedInBeforeBackground = true;

						if(m_game!=null)
						{
							this.ScreenController.SetupBlackScreen();
						
							// The state is set directly, bypassing ChangeToNewState, because the
							// game is torn down right here.
							m_state =	ControllerState.Backgrounded;
							m_loaded = false;
							m_gameShutdownPending = true;
							m_game.destroy();
				
							m_resourceManager.destroyAssets();
							m_game = null;
							GameObject.Destroy(GameObject.Find("GameController"));
						}	
					}
					m_networkManager.disconnect();
					
					m_networkManager.m_currentCommandStatus = NetworkManager.NetworkCommandStatus.Outstanding;
					m_networkManager.m_currentNetworkCommandReplyString = "";
				}
			}
		}
		else if(m_state == ControllerState.Menu){
			m_networkManager.disconnect();
		}

		if(useOnScreenKeyboard && onScreenKeyboard != null)
		{
			if(onScreenKeyboard.GetKeyboardObject() != null)
				onScreenKeyboard.Close();
		}
	}
	
	/// <summary>
	/// If decompression has not finished, the boot restarts from PreInit and any shutdown routing
	/// is dropped. Otherwise the game clock runs again and the server wait timer restarts. A player
	/// who was logged out on backgrounding reconnects with CONTINUE, which leads Update to request
	/// the character list; anyone else gets the main menu.
	/// </summary>
	private void Resume()
	{
		ResetLastActivityTime();
		m_socialNetworkLogin = false;
		m_inAppPurchaseInProgress = false;
		if(!m_obbDecompressor.DidDecompressionComplete())
		{
			m_state = ControllerState.PreInit;
			m_gameShutdownPending = false;
		}
		else
		{
			setGameTimeRunning(true);
			if(m_networkManager != null)
			{
				m_networkManager.m_timeWaitingForServerStart = SystemcurrentTimeSeconds();
			}
			if(m_loggedInBeforeBackground)
			{
				m_networkManager.PrepareConnection(NetworkManager.POST_CONNECT_ACTION.PCON_ACT_CONTINUE);			
			}
			else
			{
				startMenuPage(UIMainMenu.SIGNIN_PAGES.MainMenu);
			}
		}
		m_loggedInBeforeBackground = false;
	}

	internal void ResetLastActivityTime()
	{
		startProcess = this.SystemcurrentTimeSeconds();
		m_lastUserActivityTime = startProcess;
		m_lastUserActivitySentTime = m_lastUserActivityTime;
	}
	
	/// <summary>
	/// True once more than 60 seconds have passed since the last report or the last activity.
	/// </summary>
	private bool TimeToSendInactivityMessage()
	{
		if(startProcess - m_lastUserActivitySentTime > 60.0)
		{
			return(true);
		}
		return(false);
	}
	
	/// <summary>
	/// Reports the seconds since the last input, then restarts the 60 second window. Example: with
	/// input at 100, a report at 161 sends 61, and the next report comes after 221 if no input
	/// arrives.
	/// </summary>
	private void CheckInactivity()
	{
		if(TimeToSendInactivityMessage())
		{
			m_networkManager.SendInactivityMessage(startProcess - m_lastUserActivityTime);
			m_lastUserActivitySentTime = startProcess;
		}
	}
	
	private void setGameTimeRunning(bool _value){
		gameTimeRunning = _value;
	}
	
	/// <summary>
	/// Logs every alert but shows it only once init has created the alert manager.
	/// </summary>
	internal void CreateAlert( string title, string message)
	{
		if(m_alertPopup!=null)
		{
			m_alertPopup.CreateAlert(title,message);
		}
		CUtilities.logDebug("Alert - " + title + ":" + message);
	}
	
	/// <summary>
	/// Walks depth first, children before the parent. Configs are looked up by the shared
	/// material's texture name, but the animation uses renderer.materials, which gives this
	/// renderer its own material copies. One AnimateTexture component is reused or added per
	/// object.
	/// </summary>
	internal void FindAnimatedTextures(GameObject gameobject)
	{
		for(int i=0;i<gameobject.transform.childCount;i++)
		{
			FindAnimatedTextures(gameobject.transform.GetChild(i).gameObject);
		}
		
		AnimateTexture animtex = null;
		
		if(gameobject.renderer!=null)
		{
			for(int i=0;i<gameobject.renderer.sharedMaterials.Length;i++)
			{
				if(gameobject.renderer.sharedMaterials[i].mainTexture!=null)
				{
					
					CAnimatedTextureConfig config =  m_AnimatedTextureManager.getConfig(gameobject.renderer.sharedMaterials[i].mainTexture.name);
		
					if(config!=null)
					{
						if(animtex==null)
						{
							animtex = (AnimateTexture)gameobject.GetComponent(typeof(AnimateTexture));
							if(animtex==null)
								animtex = gameobject.AddComponent<AnimateTexture>();
						}
						
						CAnimatedTexture newAnimatedTexture = new CAnimatedTexture(config, gameobject.renderer.materials[i]);
						
						animtex.addConfig(newAnimatedTexture);
						
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns false while the popup HUD does not exist yet, which is the case before init.
	/// </summary>
	internal bool AddConfirmPopup(	string in_text, PopupDataContainer.POPUP_TYPE in_type, HW_SOUND_EFFECT_ID soundID, int in_ID = -1, int in_time = 0,int additionalID = -1)
	{
		CUtilities.logDebug("AddConfirmPopup:" + in_type + " -" + in_text);
		if(m_popupHUD!=null)
		{
			return m_popupHUD.AddPopup(in_text, in_type, soundID, in_ID, in_time, additionalID);
		}
		return false;
		
	

	}

	/// <summary>
	/// Only the info text is used; an empty or null text shows nothing.
	/// </summary>
	internal void OpenAccountOptionsFromAccountAction(CAccountOptionsAction theAction, bool success, string infoString)
	{
		if(!string.IsNullOrEmpty(infoString))
			CreateAlert(null, infoString);
	}

	/// <summary>
	/// Picks a status label for the current activity but reports only whether one was chosen,
	/// through m_connectingToServer; the text itself is not stored. Account approval and a pending
	/// move to character select take priority over the network stages.
	/// </summary>
	private void SetWaitingForServerString()
	{

		string _p1 = "";
		string _p2 = "";
		if(m_inAppPurchaseInProgress)
		{
			_p1 = "Processing";
		}
		if(m_approvingAccount)
		{
			_p1 = "Processing";
		}
		else if(m_nextState == ControllerState.Character_Select )
		{			
			
			if(m_state == ControllerState.Normal_Game)
			{
				_p1 = "Exiting";
			}
			else if(m_state != ControllerState.Character_Select)
			{
				_p1 = "Processing";
			}
			
		}
		else if(m_networkManager != null)
		{	
			
			if(m_networkManager.m_waitingForServer == NetworkManager.SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_WAITING_FOR_SERVER)
			{
				// Stages below CS_Connecting get their own labels; from CS_Connecting on, the
				// label is the world server.
				if(m_networkManager.m_connectionstage<NetworkManager.NetworkConnectionStatus.CS_Connecting)
					switch(m_networkManager.m_connectionstage)
					{
					case NetworkManager.NetworkConnectionStatus.CS_NotStarted:
					case NetworkManager.NetworkConnectionStatus.CS_ConnectingToPatch:
						_p1 = "Connecting To Patch Server";
						break;
					case NetworkManager.NetworkConnectionStatus.CS_FinishedConnectingToPatch:
						_p1 = "Finished With Patch Server";
						break;
					
					case NetworkManager.NetworkConnectionStatus.CS_StartPatching:
						_p1 = "Start Patching";
						break;
					case NetworkManager.NetworkConnectionStatus.CS_Patching:
						_p1 = "Patching";
						m_networkManager.m_patcher.setPatchStateString(ref _p1, ref _p2);
						break;
					case NetworkManager.NetworkConnectionStatus.CS_FinishedPatching:
						_p1 = "Finished Patching";
						break;
					case NetworkManager.NetworkConnectionStatus.CS_OpeningPorts:
						_p1 = "Opening Ports";
						break;
					case NetworkManager.NetworkConnectionStatus.CS_ReadyToConnect:
						_p1 = "Finished initial Connection";
						break;
					default:
						_p1 = "Connecting";
						break;
						
					}
				else
				{
					_p1 = "Connecting To World Server";
				}
				
			}
		}
		
		m_connectingToServer = false;
		if(_p1.Length>0)
		{
				m_connectingToServer = true;
		}
	}
	
	/// <summary>
	/// Falls back to the shared error texture, which is null before init.
	/// </summary>
	internal static Texture2D LoadTextureForFilename(string filePath)
	{
		Texture2D requestedTexture = (Texture2D)Resources.Load(filePath);
		if(requestedTexture!=null)
		{
			return requestedTexture;
		}
		else
		{
			CUtilities.logDebug ("failed to load texture : \"" + filePath + "\"");
		}
		return m_failedToLoadTexture;
	}
	
	
	/// <summary>
	/// GetPlatinumBundles returns the live list, so callers see any later clear.
	/// </summary>
	internal void ClearPlatinumBundles(){ m_platinumBundles.Clear();}
	internal List<CPlatinumBundleInfo> GetPlatinumBundles() {return this.m_platinumBundles;}
}
