/*
 * Drives the start screen's page state machine, its login actions and its pre-loading of character
 * models. Callers ask for a page with SetNextPage; each frame Update runs UpdateActivePage, which
 * calls changeToPage until the old sub-page has faded out, then builds the new page and fades it
 * in over PAGE_TRANSITION_TIME. UpdateConnecting shows or hides the loading panel from the
 * controller's connection flags. Button presses and finished account creation lead to Login,
 * LoginAsGuest or LoginWithFacebook, which save the login type and prepare the network connection.
 * Awake queues male and female mesh loads, and Update polls them until both report nothing left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

public class UIMainMenu : MonoBehaviour, UIMainMenuSubPage, IButtonHandler
{
	/// <summary>
	/// Length in seconds of a page fade. It is used both for fading the old page out and for fading
	/// the new page in.
	/// </summary>
	private const float PAGE_TRANSITION_TIME = 0.3f;
    /// <summary>
    /// Seconds a valid server status message is kept before UpdateMainMenu asks for a new one.
    /// </summary>
    private const float SERVER_STATUS_RECHECK_TIME = 60.0f;
    public const float MAX_ZOOM_STEP = 10.0f;
    public const float MAXY_STEP = 4.0f;
    public const float HEAD_Y_OFFSET = -0.1f;
    /// <summary>
    /// The page object now shown and faded by UpdateActivePage. It can be this menu itself, one of
    /// the two persistent character pages, an overlay page, or null while no page is open.
    /// </summary>
    private UIMainMenuSubPage m_currentSubPage = null;
    /// <summary>
    /// The page that has been asked for. While it differs from m_currentPage and is not None,
    /// UpdateActivePage keeps calling changeToPage with it.
    /// </summary>
    internal UIMainMenu.SIGNIN_PAGES m_nextPage = UIMainMenu.SIGNIN_PAGES.None;

    /// <summary>
    /// The page changeToPage last switched to. It is set before the new page's object has
    /// registered itself through SubpageOpened.
    /// </summary>
    private UIMainMenu.SIGNIN_PAGES m_currentPage;
    private UIMainMenu.SIGNIN_PAGES m_previousPage;

    /// <summary>
    /// Records which of the three options pages was opened last. changeToPage sets it together with
    /// m_currentPage.
    /// </summary>
    internal UIMainMenu.SIGNIN_PAGES m_previousOptionsPage = UIMainMenu.SIGNIN_PAGES.None;

    /// <summary>
    /// Page identifiers. For pages without their own branch in changeToPage, the enum name also
    /// builds the prefab path, so SignIn loads "prefabs/pages/UISignIn".
    /// </summary>
    public enum SIGNIN_PAGES
    {
        None = -1,
        MainMenu = 0,
        MainMenuOptions = 1,
        SignIn = 2,
        SignInOptions = 3,
        RegisterAccount = 4,
        ResetPassword = 5,
        Connected = 6,
        CharacterSelect = 7,
        CharacterCreate = 8,
        WorldSelect = 9,
        AccountOptions = 10,
        RegisterEmail = 11,
        ChangeEmail = 12,
        ChangePassword = 13,
    };

	/// <summary>
	/// Outcome of an account-creation request. Update reads it while m_creatingAccount is set.
	/// </summary>
	internal enum VERIFY_STATE
	{
        VERIFY_STATE_UNVERIFIED,
        VERIFY_STATE_FAILED,
        VERIFY_STATE_SUCCESS,
	};

    /// <summary>
    /// Static, so code that never holds this menu instance can set the result. Update reacts to it
    /// only while CreatingAccount is true.
    /// </summary>
    internal static VERIFY_STATE AccountCreated
    {
	    get { return m_accountCreated; }
	    set { m_accountCreated = value; }
    }
	/// <summary>
	/// Reset to UNVERIFIED by CreateGuestAccount before each guest request, so an earlier success
	/// is not read twice.
	/// </summary>
	private static VERIFY_STATE m_accountCreated = VERIFY_STATE.VERIFY_STATE_UNVERIFIED;
    internal static string NewGuestAccount
    {
        get { return m_newGuestAccount; }
        set { m_newGuestAccount = value; }
    }
	private static string m_newGuestAccount = String.Empty;
    internal static string NewOtherAccount
    {
        get { return m_newOtherAccount; }
        set { m_newOtherAccount = value; }
    }
	private static string m_newOtherAccount = String.Empty;
    internal static CController.Registration_Type NewRegType
    {
        get { return m_newRegType; }
        set { m_newRegType = value; }
    }
	private static CController.Registration_Type m_newRegType;
	/// <summary>
	/// Exposed through UserNameVerified; nothing in this class reads it.
	/// </summary>
	private VERIFY_STATE m_userNameVerified = VERIFY_STATE.VERIFY_STATE_UNVERIFIED;
    internal VERIFY_STATE UserNameVerified
    {
        get { return m_userNameVerified; }
        set { m_userNameVerified = value; }
    }

	/// <summary>
	/// While true, Update checks m_accountCreated each frame and UpdateConnecting shows the
	/// connecting panel. It is cleared on SUCCESS or FAILED.
	/// </summary>
	private bool m_creatingAccount = false;
    internal bool CreatingAccount
    {
        get { return m_creatingAccount; }
        set { m_creatingAccount = value; }
    }

    /// <summary>
    /// Set when an external login has been started but not yet finished. CheckIfOtherLoginComplete
    /// polls it each frame.
    /// </summary>
    private bool m_waitingForOtherLogin = false;
    private CController.Registration_Type m_waitingForLoginType;

    /// <summary>
    /// Character model shown in the model viewer. SetFadeVal fades its camera against the menu and
    /// destroys its model once the menu is fully visible.
    /// </summary>
    private CCharacter m_displayedCharacter = null;
    internal CCharacter DisplayedCharacter
    {
        set
        {
            // Replacing the character destroys the old model first. Setting the same object again
            // keeps its model.
            if (m_displayedCharacter != null && m_displayedCharacter != value)
            {
                m_displayedCharacter.DestroyModel();
            }
            m_displayedCharacter = value;
        }
    }
	internal UIOptions m_optionsPage = null;

    /// <summary>
    /// Pre-loading sets filled by loadPrecachedResources, polled in Update, and released in
    /// OnDestroy. Every non-male gender goes to the female one.
    /// </summary>
    private PreLoadedRepository maleRepository;
    private PreLoadedRepository femaleRepository;

	//UI Objects
    private bool m_loadingScreenActive = false;
    private UIPanel m_pnlMenuLoading = null;
    private GameObject m_rootLoadingLogo = null;
    private UISprite m_lblLoadingText = null;
    /// <summary>
    /// Character select and create pages are made once in Awake and kept alive. SubpageOpened and
    /// changeToPage never destroy them; only Destroy does.
    /// </summary>
    internal CharacterSelect m_uiCharSelect = null;
    internal CharacterCreate m_uiCharacterCreate = null;
	private GameObject m_pnlMain = null;

	private GameObject m_container = null;

	private GameObject m_btnAlert = null;
	private GameObject m_btnContinue = null;
	private GameObject m_btnSignIn = null;
	private UILabel m_lblSignInAccount = null;
	private UISprite m_imgBackground = null;
    
	private GameObject m_btnTouch = null;
    
	private GameObject m_imgTitle = null;

    private GameObject m_camera = null;
    private Camera m_backgroundCam = null;
    private GameObject m_backgroundZone = null;
    private string m_backgroundName = "3dscene";
	private CController m_controller = null;
    private UIPanel m_uiPanel;
    private UIPanel m_touchPanel;
	private UISprite m_imgServerStatusAlert = null;

	/// <summary>
	/// Set when changeToPage switches to the main menu and cleared when its fade-in ends. While
	/// set, the touch and alert pulses stop, and SetFadeVal drives the touch panel's alpha.
	/// </summary>
	private bool m_bTransitioning = false;
    /// <summary>
    /// Set when a status request has been queued, so UpdateMainMenu applies the result once the
    /// controller marks it valid.
    /// </summary>
    private bool m_waitingForServerStatus = false;

    /// <summary>
    /// Seconds between the last two Update calls, measured with the controller's clock. It advances
    /// the pulse animations.
    /// </summary>
    internal double m_deltaTime = 0;

    GameObject IButtonHandler.ButtonContainingObject
    {
        get
        {
            return gameObject;
        }
    }



    /// <summary>
    /// Handles the four menu buttons; any other button is ignored. Continue and the touch area log
    /// in directly, while Sign In only asks for a page.
    /// </summary>
    void IButtonHandler.ButtonPressed(GameObject button)
    {
        if (button == m_btnAlert)
        {
            // The message is shown only when the controller marks it valid and it is non-empty;
            // otherwise a fixed text is shown.
            if (m_controller.ServerStatus.ServerStatusStringValid && m_controller.ServerStatus.ServerStatusString.Length > 0)
                m_controller.CreateAlert("Server Status", m_controller.ServerStatus.ServerStatusString);
            else
                m_controller.CreateAlert("Server Status", "No known issues at this time.");
        }
        else if (button == m_btnSignIn)
        {
            // A stored guest pass means a guest account is in use, so the options overlay opens
            // instead of the sign-in page.
            if (m_controller.m_settings.GetGuestPass() != String.Empty)
            {
                SetNextPage(SIGNIN_PAGES.MainMenuOptions);//opens overlay page
            }
            else
            {
                SetNextPage(SIGNIN_PAGES.SignIn);//opens overlay page
            }
        }
        else if (button == m_btnContinue)
        {
			// Saved name-and-password credentials win over a guest pass. If neither is stored, the
			// button does nothing; Awake hides it when no character was selected.
			if (m_controller.m_settings.GetLastLoginUserName() != String.Empty &&
                m_controller.m_settings.GetLastLoginPassword() != String.Empty)
            {
                Login(NetworkManager.POST_CONNECT_ACTION.PCON_ACT_CONTINUE);
            }
            else if (m_controller.m_settings.GetGuestPass() != String.Empty)
            {
                LoginAsGuest(NetworkManager.POST_CONNECT_ACTION.PCON_ACT_CONTINUE);
            }
        }
        else if (button == m_btnTouch)
        {
            // The touch area covers the whole screen (see resize); tapping it replays whichever
            // login type was used last.
            CUtilities.logDebug("data in : " + Application.persistentDataPath);
            LoginLastAccount();
        }
    }
	internal UIMainMenuSubPage getCurrentSubPage()
	{
		return m_currentSubPage;
	}
	internal UIMainMenu.SIGNIN_PAGES PreviousPage
	{
		get { return m_previousPage; }
		set { m_previousPage = value; }
	}
    //reset all objects to initial state and close other pages
    internal void Destroy()
    {
        // Destroys the background scene, both persistent character pages, and any other open page
        // except this one, then this object; Unity then runs OnDestroy. Clearing m_currentSubPage
        // when it is one of the character pages stops that page from being destroyed a second time
        // by the later check.
        CUtilities.logDebug("Destroying main menu");
        if (m_backgroundZone == null)
        {
            m_backgroundZone = GameObject.Find("ZoneRoot");
        }
        if (m_backgroundZone != null)
        {
            GameObject.Destroy(m_backgroundZone);
            m_backgroundZone = null;
        }

        if(m_uiCharSelect != null)
        {
            if(m_currentSubPage == m_uiCharSelect)
                m_currentSubPage = null;

            m_uiCharSelect.DestroySelf();
        }
        if(m_uiCharacterCreate != null)
        {
            if(m_currentSubPage == m_uiCharacterCreate)
                m_currentSubPage = null;

            m_uiCharacterCreate.DestroySelf();
        }
        
        if(m_currentSubPage != null && m_currentSubPage != this)
            m_currentSubPage.DestroySelf();

        Destroy(gameObject);
    }

    void Awake()
    {
        // Start time in seconds for the load-time figure that Update logs once pre-loading
        // finishes.
        m_startLoading = NetTime.Now;
        // Registers this object as the handler whose ButtonPressed receives the menu's button
        // presses.
        CUtilities.SetUpButtonManager(this);
		m_pnlMain = GameObject.Find("UIMainMenuPanel");
        
		m_container = GameObject.Find("container");
        
		m_btnAlert = GameObject.Find("btnAlert");
        // These lookups assume the scene holds these named objects; a missing one makes the next
        // dereference throw before the controller is hooked up.
        m_imgServerStatusAlert = m_btnAlert.transform.Find("Alert").GetComponent<UISprite>();
        
		m_btnContinue = GameObject.Find("btnContinue");
        
		m_btnSignIn = GameObject.Find("btnSignIn");
        m_lblSignInAccount = m_btnSignIn.transform.Find("Account").GetComponent<UILabel>();
        m_imgBackground = m_btnSignIn.GetComponentInChildren<UISprite>();
		
        m_btnTouch = GameObject.Find("btnTouch");

        // Both character pages are created up front and kept for the menu's lifetime. A missing
        // prefab leaves the field null.
        GameObject charselect = (GameObject)Resources.Load("prefabs/pages/UICharacterSelect");
        if (charselect != null)
        {
            GameObject obj = (GameObject)GameObject.Instantiate(charselect);
            obj.name = "UICharacterSelect";
            m_uiCharSelect = obj.GetComponent<CharacterSelect>();
        }
        
        charselect = (GameObject)Resources.Load("prefabs/pages/UICharacterCreate");
        if (charselect != null)
        {
            GameObject obj = (GameObject)GameObject.Instantiate(charselect);
            obj.name = "UICharacterCreate";
            m_uiCharacterCreate = obj.GetComponent<CharacterCreate>();
        }

        // The panel under this object drives the main menu's fade; the touch panel starts fully
        // visible.
        GameObject TmpobjectFound = CUtilities.RecursiveFind(gameObject, "UIMainMenuPanel");
        m_uiPanel = TmpobjectFound.GetComponent<UIPanel>();

        TmpobjectFound = CUtilities.RecursiveFind(gameObject, "TouchPanel");
        m_touchPanel = TmpobjectFound.GetComponent<UIPanel>();
        m_touchPanel.alpha = 1;

        m_camera = GameObject.Find("MainMenuCamera");

        TmpobjectFound = CUtilities.RecursiveFind(gameObject, "pnlMenuLoading");
        m_pnlMenuLoading = TmpobjectFound.GetComponent<UIPanel>();
        m_rootLoadingLogo = CUtilities.RecursiveFind(gameObject, "rootLoadingLogo");
        GameObject tmpLoadingLogo = CUtilities.RecursiveFind(m_rootLoadingLogo, "lblLoadingText");
        if (tmpLoadingLogo != null)
        {
            m_lblLoadingText = tmpLoadingLogo.GetComponent<UISprite>();
        }
        try
        {
			// Links the controller to this menu. Any exception inside this block is caught, so the
			// code after it still runs.
			m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();
            m_controller.m_uiMainMenu = this;

            // The label shows the last user name for type 0, the external account's display name
            // for type 2, and "Guest" for type 1, for unknown types, or when the stored value is
            // empty.
            int logintype = m_controller.m_settings.GetLastLoginType();

            switch (logintype)
            {
				//just looking for username
				case 0:
					if( m_controller.m_settings.GetLastLoginUserName() != String.Empty)
					{
						m_lblSignInAccount.text = m_controller.m_settings.GetLastLoginUserName();
					}
					else
					{
						m_lblSignInAccount.text = "Guest";
					}
	                break;

	            case 1:
					m_lblSignInAccount.text = "Guest";
	                break;

	            case 2:
					if( m_controller.m_settings.GetLastLastOtherDisplay() != String.Empty)
					{
						m_lblSignInAccount.text = m_controller.m_settings.GetLastLastOtherDisplay();
					}
					else
					{
						m_lblSignInAccount.text = "Guest";
					}
	                break;

	            default:
                m_lblSignInAccount.text = "Guest";
                    break;
            }

            // Starting from current None with MainMenu pending makes SetNextPage always accept the
            // request. For example, SetNextPage(MainMenu) still passes, because MainMenu differs
            // from None, and it restarts the transition timer.
            m_currentPage = UIMainMenu.SIGNIN_PAGES.None;
            m_nextPage = UIMainMenu.SIGNIN_PAGES.MainMenu;
            // The controller remembers which page to return to when the menu is rebuilt. It is
            // reset to MainMenu right away so the next rebuild starts at the main menu.
            SetNextPage(m_controller.m_mainMenuPage);

			m_controller.m_mainMenuPage = UIMainMenu.SIGNIN_PAGES.MainMenu;
            if (m_nextPage == UIMainMenu.SIGNIN_PAGES.CharacterSelect || m_nextPage == UIMainMenu.SIGNIN_PAGES.CharacterSelect)
            {
                // Returning straight to character select moves the background camera at once,
                // because the second argument is true.
                if (m_backgroundController == null)
                {
                    GameObject zoneroot = GameObject.Find("ZoneRoot");
                    if (zoneroot != null)
                    {
                        m_backgroundController = zoneroot.GetComponent<MenuBackgroundControl>();
                    }
                }
                if (m_backgroundController != null)
                {
                    m_backgroundController.MoveToPosition(m_nextPage, true);
                }
            }
            else if (m_nextPage == SIGNIN_PAGES.None)
            {
                SetNextPage(SIGNIN_PAGES.MainMenu);
            }

            // request the current server status message here
            m_controller.ServerStatus.Reset();
        }
        catch (Exception)
        {
        }

        int i = m_lblSignInAccount.width;

        resize();

        // A null sub-page makes UpdateConnecting show the start-loading panel until the main menu
        // registers itself through SubpageOpened.
        if (m_nextPage == SIGNIN_PAGES.MainMenu)
            m_currentSubPage = null;
        else
        m_currentSubPage = this;

        // The status strings are copied under a lock on the status object. The alert shows only
        // when a non-empty message with a colour is already available.
        if (m_controller != null)
        {
            string statusString = string.Empty;
            string colorString = string.Empty;
            lock(m_controller.ServerStatus)
            {
                statusString = m_controller.ServerStatus.ServerStatusString;
                colorString = m_controller.ServerStatus.ServerStatusColor;
            }
            if (m_controller.ServerStatus.ServerStatusStringValid && statusString != string.Empty)
            {
                if (!m_controller.ServerStatus.ServerStatusStringValid && statusString.Length <= 0)
                    m_btnAlert.SetActive(false);
                else if (colorString.Length > 0)
                {
                    m_btnAlert.SetActive(true);

                    if (m_imgServerStatusAlert.gameObject != null)
                        m_imgServerStatusAlert.color = hexStringToColor(colorString);
                }
            }

                // An ID of -1 means no character was selected last time, so Continue is hidden.
                if (m_controller.m_settings.GetLastSelectedCharacterID() == -1)
                    m_btnContinue.SetActive(false);
                else
                    m_btnContinue.SetActive(true);

        }
        // Queues the character meshes now; Update polls their progress every frame.
        loadPrecachedResources();

	    // Shadow casters in the background scene are scanned only when the device does not use
	    // deferred rendering.
	    if(!CController.m_SelectedDeviceSpecification.m_use_deferred)
		{
	        CUtilities.scanForShadowCasters(GameObject.Find("ZoneRoot"));
		}
    }

    /// <summary>
    /// Logs position, activity, visibility and widget or sprite state of one object, to help debug
    /// why a UI element does not show.
    /// </summary>
    private void PrintDataForObject(GameObject go, string info)
    {
        CUtilities.logDebug("JT_NGUI_CHECKS PrintDataForObject" + info);

        CUtilities.logDebug("JT_NGUI_CHECKS name:" + go.name + " | pos:" + go.transform.localPosition +
            " | activeInHierarchy:" + go.activeInHierarchy + " | activeSelf:" + go.activeSelf);

        if(go.renderer != null)
            CUtilities.logDebug("JT_NGUI_CHECKS name:" + go.name + " | isVisable" + go.renderer.isVisible);

        UIWidget goFoundWidget = go.GetComponent<UIWidget>();
        if (goFoundWidget != null)
        {
            CUtilities.logDebug("JT_NGUI_CHECKS alpha:" + goFoundWidget.color.a + " |enabled:" + goFoundWidget.enabled + " | finalAlpha:" + goFoundWidget.finalAlpha + "|isVisible:" + goFoundWidget.isVisible);
        }
        else
        {
            CUtilities.logDebug("JT_NGUI_CHECKS no widget");
        }

        UISprite goSpr = go.GetComponent<UISprite>();
        if (goSpr != null)
            CUtilities.logDebug("JT_NGUI_CHECKS goSpr atlas.name:" + goSpr.atlas.name + " | enabled:" + goSpr.enabled + " | spriteName:" + goSpr.spriteName);
    }

    /// <summary>
    /// Converts an RGB hex string, with or without '#', to an opaque colour. For example, "#FF8000"
    /// becomes 0xFF8000, so red is 255, green 128 and blue 0, giving (1, 0.502, 0). Text that is
    /// not hex makes int.Parse throw.
    /// </summary>
    private Color hexStringToColor(string hex)
    {
        int hexvalue = int.Parse(hex.Replace("#", String.Empty), System.Globalization.NumberStyles.HexNumber);

        // Each mask keeps one byte and the shift moves it down to the 0–255 range before it is
        // scaled to 0–1.
        int red = (hexvalue & 0xff0000) >> 16;
        int green = (hexvalue & 0x00ff00) >> 8;
        int blue = (hexvalue & 0x0000ff);

        return new Color(red / 255f, green / 255f, blue / 255f);
    }
    /// <summary>
    /// Releases the pre-loaded mesh references when Unity destroys this object, including after
    /// Destroy().
    /// </summary>
    void OnDestroy()
    {
        //unreference preloaded items
        if (maleRepository != null)
        {
            maleRepository.deReferenceResources();
        }
        if (femaleRepository != null)
        {
            femaleRepository.deReferenceResources();
        }

    }

	/// <summary>
	/// Fits the menu to the current screen. The touch collider and the panel's clip range are both
	/// set to Screen.width by Screen.height, so taps and drawing cover the whole display.
	/// </summary>
	private void resize()
	{
		CController.resizeObject(m_container);

		CController.resizeObject(m_btnTouch);
		m_btnTouch.GetComponent<BoxCollider>().size = new Vector3(Screen.width,Screen.height,0.0f);

        m_pnlMain.GetComponent<UIPanel>().clipRange = new Vector4(0, 0, Screen.width, Screen.height);

		CController.resizeObject(m_rootLoadingLogo);


	}

	/// <summary>
	/// Set in Awake from NetTime.Now, in seconds.
	/// </summary>
	double m_startLoading =0;
	/// <summary>
	/// Determine which action to perform in update
	/// </summary>
	void Update()
	{
        // Polls both repositories until each reports zero resources left. The loading screen is
        // released once both are done, unless character select is pending. m_loadingComplete is
        // only set when both are finished, so polling stops then.
        if (!m_loadingComplete)
        {
            bool temploadingComplete = true;
            if (temploadingComplete)
            {
                int resourseLeft = maleRepository.checkComplete();
                temploadingComplete = (resourseLeft == 0);
            }
            if (temploadingComplete)
            {
                int resourseLeft = femaleRepository.checkComplete();
                temploadingComplete = (resourseLeft == 0);
            }
            if (temploadingComplete && m_nextPage != SIGNIN_PAGES.CharacterSelect)
            {
                // NetTime is in seconds, so multiplying by 1000 logs the elapsed time in
                // milliseconds.
                Debug.Log("@@@@@@@ Time taken to load everything=" + ((NetTime.Now - m_startLoading) * 1000).ToString("F2"));
                m_controller.DestroyLoadingScreenRequired = true;
            }
            m_loadingComplete = temploadingComplete;
        }
        
        // Frame time for the pulse animations; m_lastUpdateTime is set at the end of Update.
        m_deltaTime = (m_controller.SystemcurrentTimeSeconds() - m_lastUpdateTime);
        // Widens the sign-in background to fit the name label. For example, with a label of 150
        // and a background of 120, 130 > 120, so the background becomes 170. With a label of 130,
        // 110 is not greater than 120, so nothing changes.
        if (m_lblSignInAccount.width - 20 > m_imgBackground.width)
        {
            m_imgBackground.width = m_lblSignInAccount.width + 20;
        }
        // The touch and alert pulses run only on a settled main menu. During its fade-in,
        // SetFadeVal controls the touch panel instead.
        if (m_currentPage == SIGNIN_PAGES.MainMenu && !m_bTransitioning)
        {
            updateTouchToPlay();
            updateServerStatus();
        }

        // Order matters here. A finished external login may start a connection, the page state
        // machine then advances, and UpdateConnecting reads the new flags and page in the same
        // frame.
        CheckIfOtherLoginComplete();
        
        UpdateActivePage();
        if (m_currentPage == SIGNIN_PAGES.MainMenu)
        {
            UpdateMainMenu();
        }
        UpdateConnecting();
        
		// Waits for the account-creation result. SUCCESS logs into the new account with the data
		// that fits its registration type; FAILED only stops waiting.
		if (m_creatingAccount)
        {
		    if (m_accountCreated == VERIFY_STATE.VERIFY_STATE_SUCCESS)
		    {
				m_creatingAccount = false;

				switch(m_newRegType)
				{
					case CController.Registration_Type.Normal:
					    // A normal account is used only if a user name came back. The credentials
					    // are saved, guest data is cleared, and the shared fields are emptied
					    // before the login starts.
					    string newusername = AccountCreate.Username;
					    if (newusername != null && newusername != String.Empty)
					    {
						    m_controller.m_settings.SetAccountActuallyRegistered(true);
						    m_controller.m_settings.SetLastLoginUserName(AccountCreate.Username);
						    m_controller.m_settings.SetLastLoginPassword(AccountCreate.Password);
						    m_controller.m_settings.SetGuestPass(String.Empty);
						    m_controller.m_settings.SetGuestRegisterRequired(false);
						    AccountCreate.Username = String.Empty;
						    AccountCreate.Password = String.Empty;
						    
                        	Login(NetworkManager.POST_CONNECT_ACTION.PCON_ACT_LOGIN);
					    }
						
						break;
					    
					case CController.Registration_Type.Guest:
						// The new guest pass is saved before LoginAsGuest, so the login uses the
						// new account.
						m_controller.m_settings.SetGuestPass(NewGuestAccount);
						LoginAsGuest(NetworkManager.POST_CONNECT_ACTION.PCON_ACT_LOGIN);
						break;
						
					// The external user ID and name are stored before LoginWithFacebook, which
					// checks the sign-in again and stores them again.
					case CController.Registration_Type.Facebook:
                    CFacebookSettings fbSettings = m_controller.getFacebookSettings();
						m_controller.m_settings.SetLastOtherLogin(fbSettings.GetUserID());
						m_controller.m_settings.SetLastOtherDisplay(fbSettings.GetName());
						LoginWithFacebook(NetworkManager.POST_CONNECT_ACTION.PCON_ACT_LOGIN);
						break;
				}
		    }
		    else if (m_accountCreated == VERIFY_STATE.VERIFY_STATE_FAILED)
		    {
				// On failure only the waiting flag is cleared; no alert or page change happens
				// here.
				m_creatingAccount = false;
		    }
        }
        // Stored for the next frame's m_deltaTime.
        m_lastUpdateTime = m_controller.SystemcurrentTimeSeconds();
	}

    /// <summary>
    /// Requests the server status when it is invalid or more than SERVER_STATUS_RECHECK_TIME old,
    /// and shows the alert once an answer is valid. For example, a check at 100 s is renewed once
    /// the time passes 160 s.
    /// </summary>
    internal void UpdateMainMenu()
    {
        if (m_controller != null)
        {
            double currentTime = m_controller.SystemcurrentTimeSeconds();

            // check if we need to update the current status of the server
            if (m_controller.ServerStatus.ServerStatusStringValid == false ||
                m_controller.ServerStatus.ServerStatusCheckTime + SERVER_STATUS_RECHECK_TIME < currentTime)
            {
                // The requested flag stops a second task from being queued while one is
                // outstanding.
                if (m_controller.ServerStatus.ServerStatusStringRequested == false)
                {
                    // set the request loaded
                    m_controller.ServerStatus.ServerStatusRequested();
                    // The queue is locked while the task is added, because the code takes the same
                    // lock around it wherever it is used.
                    ServerStatusTask bgTask = new ServerStatusTask();
                    lock (m_controller.m_backgroundTasks)
                    {
                        m_controller.m_backgroundTasks.Enqueue(bgTask);
                    }
                    m_waitingForServerStatus = true;
                }
            }
            // Applied only once per request; the flag is cleared as soon as a valid status has
            // been read.
            if (m_waitingForServerStatus == true)
            {
                if (m_controller.ServerStatus.ServerStatusStringValid == true)
                {
                    string statusString = string.Empty;
                    string colorString = string.Empty;
                    lock (m_controller.ServerStatus.ServerStatusColor)
                    {
                        statusString = m_controller.ServerStatus.ServerStatusString;
                        colorString = m_controller.ServerStatus.ServerStatusColor;
                    }

                    // An empty message hides the alert. Otherwise the button is re-enabled and its
                    // icon is tinted with the sent colour, or white when no colour is given.
                    m_waitingForServerStatus = false;
                    if (statusString.Length <= 0)
                        m_btnAlert.SetActive(false);
                    else if (statusString.Length > 0)
                    {
                        m_btnAlert.SetActive(true);
                        m_btnAlert.GetComponent<UIButton>().defaultColor = Color.white;
                        m_btnAlert.GetComponent<UIButton>().isEnabled = true;

                        if (colorString.Length > 0)
                        {
                            if (m_imgServerStatusAlert.gameObject != null)
                                m_imgServerStatusAlert.color = hexStringToColor(colorString);
                        }
                        else
                        {
                            if (m_imgServerStatusAlert.gameObject != null)
                                m_imgServerStatusAlert.color = Color.white;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Chooses between three states: not connecting with a page open, where the loading panel is
    /// hidden and the touch area restored; not connecting with no page, where the start-loading
    /// text is shown; and connecting, where the connecting text is shown and the touch area hidden.
    /// </summary>
    internal void UpdateConnecting()
    {
        //can't be connecting if we are in the middle of an animation
        if (m_nextPage != SIGNIN_PAGES.None && m_nextPage != m_currentPage)
            return;


        // Nothing changes while an internet check is running, so the loading panel stays as it is.
        if (m_controller.m_connectingToServer == false && m_currentSubPage != null)
        {
            if (m_controller.m_networkManager.m_testingInternet == false)
            {
                // Leaving the loading state restarts the transition clock, so UpdateActivePage
                // fades the current page back in over PAGE_TRANSITION_TIME.
                if (m_loadingScreenActive)
                {
                    m_loadingScreenActive = false;
                    m_transitionStart = NetTime.Now;
                }
                if (m_pnlMenuLoading.enabled)
                {
                    m_pnlMenuLoading.enabled = false;
                }
                // The touch area comes back only on the main menu when no other page is pending.
                if (m_btnTouch.activeInHierarchy == false && m_currentPage == SIGNIN_PAGES.MainMenu)
                {
                    if (m_nextPage == SIGNIN_PAGES.None || m_nextPage == SIGNIN_PAGES.MainMenu)
                        setTouch(true);
                }
            }
        }
        else if (m_controller.m_connectingToServer == false && m_currentSubPage == null)
        {
            // The sprite and its size are set only when the name changes, so this runs once per
            // switch rather than every frame.
            if (m_lblLoadingText.spriteName != "start_loading_text_1x")
            {
                m_lblLoadingText.spriteName = "start_loading_text_1x";
                m_lblLoadingText.Update();

                int width = 303;
                int height = 32;

                m_lblLoadingText.width = width;
                m_lblLoadingText.height = height;
            }
            if (m_pnlMenuLoading.enabled == false)
            {
                m_pnlMenuLoading.enabled = true;
            }
            // Entering the loading state hides the current page at once and stops the transition
            // clock.
            if (m_loadingScreenActive == false)
            {
                m_loadingScreenActive = true;
                if(m_currentSubPage != null)
                m_currentSubPage.SetFadeVal(0.0f);
                m_transitionStart = 0;
            }
        }
        else if (m_controller.m_connectingToServer == true || m_creatingAccount == true)
        {
            //sprite addressing instead of label, to make sure it doesn't get overwritten by serverstate.
            if (m_lblLoadingText.spriteName != "connecting_to_server_1x")
            {
                m_lblLoadingText.spriteName = "connecting_to_server_1x";
                m_lblLoadingText.Update();

                int width = 166;
                int height = 32;

                m_lblLoadingText.width = width;
                m_lblLoadingText.height = height;
            }
            if (m_pnlMenuLoading.enabled == false)
            {
                m_pnlMenuLoading.enabled = true;
            }
            if (m_loadingScreenActive == false)
            {
                m_loadingScreenActive = true;
                if(m_currentSubPage != null)
                m_currentSubPage.SetFadeVal(0.0f);
                m_transitionStart = 0;
            }
            // Hidden so a tap cannot start a second login while the connection is running.
            if (m_btnTouch.activeInHierarchy && m_currentPage == SIGNIN_PAGES.MainMenu)
            {
                setTouch(false);
            }
        }
    }
    /// <summary>
    /// Called with the page object that is now on screen. It destroys the previous page unless that
    /// is this menu or one of the persistent character pages, moves the background camera, and
    /// starts the fade-in clock. Calling it again with the same page does nothing.
    /// </summary>
    internal void SubpageOpened(UIMainMenuSubPage subpage)
    {
        if (m_currentSubPage != subpage)
        {
            if (m_currentSubPage != null && this != m_currentSubPage && m_uiCharacterCreate != m_currentSubPage && m_uiCharSelect != m_currentSubPage)
                m_currentSubPage.DestroySelf();

            m_currentSubPage = subpage;

            if (subpage != null)
            {
                if (m_backgroundController != null)
                {
                    // The camera moves only for the page that was asked for, or when no change is
                    // pending, so an older page opening late does not pull the camera away.
                    if (m_nextPage == subpage.GetPageType() || m_nextPage == SIGNIN_PAGES.None)
                    {
                        m_backgroundController.MoveToPosition(subpage.GetPageType(), false);
                    }
                }
            }

            // This menu's own camera renders only while the main menu itself is the current page.
            if (m_currentSubPage != this)
                enableCameras(false);
            else
                enableCameras(true);

            m_transitionStart = NetTime.Now;
        }
    }

    /// <summary>
    /// Pulses the touch prompt over m_animationTotalTime. For example, at 0.75 s step is 0.5,
    /// sin(π·0.5) is 1, and fade is 1.0; at 0 s fade is 0.2. The pulse never rises above the main
    /// panel's alpha.
    /// </summary>
    internal void updateTouchToPlay()
    {
        m_FadeAnimDuration = m_FadeAnimDuration + m_deltaTime;

        float step = (float)(m_FadeAnimDuration/m_animationTotalTime);

        float fade = Mathf.Sin(Mathf.PI * step);

        // Maps the sine's 0..1 onto 0.2..1 so the prompt never fully vanishes.
        fade = 0.2f + fade * 0.8f;
        // The cycle time resets once a full half-sine has passed, and the pulse starts again.
        if (step >= 1.0f)
        {
            m_FadeAnimDuration = 0;
        }
        //only fade touch to play if main menu is visable
        if(m_uiPanel.alpha < fade)
            fade = m_uiPanel.alpha;


        m_touchPanel.alpha = fade;
    }

    /// <summary>
    /// Same pulse as updateTouchToPlay but with a 2.5 s cycle. It runs only while the alert icon is
    /// active.
    /// </summary>
    internal void updateServerStatus()
    {
        if (m_imgServerStatusAlert != null && m_imgServerStatusAlert.gameObject.activeInHierarchy)
        {
            m_AlertFadeAnimDuration = m_AlertFadeAnimDuration + m_deltaTime;

            float step = (float)(m_AlertFadeAnimDuration / m_AlertAnimationTotalTime);

            float fade = Mathf.Sin(Mathf.PI * step);
                        
            fade = 0.2f + fade * 0.8f;
            if (step >= 1.0f)
            {
                m_AlertFadeAnimDuration = 0;
            }
            //only fade the alert if main menu is visable
            if(m_uiPanel.alpha < fade)
                fade = m_uiPanel.alpha;

            m_imgServerStatusAlert.alpha = fade;
        }
    }
	/// <summary>
	/// Shows or hides the full-screen touch area.
	/// </summary>
	internal void setTouch(bool enable)
	{
	    m_btnTouch.SetActive(enable);
    }

	/// <summary>
	/// Sets the sign-in label from the last login type, using the same rules as Awake; any
	/// unmatched case falls back to "Guest".
	/// </summary>
	private void refreshLoginUsername()
	{
	    bool found = false;
		int logintype = m_controller.m_settings.GetLastLoginType();
		switch(logintype)
		{
			//looking for username
			case 0:
				if( m_controller.m_settings.GetLastLoginUserName() != String.Empty)
				{
					m_lblSignInAccount.text = m_controller.m_settings.GetLastLoginUserName();
					found = true;
				}
				break;

			case 1:
				break;

			case 2:
				if( m_controller.m_settings.GetLastLastOtherDisplay() != String.Empty)
				{
					m_lblSignInAccount.text = m_controller.m_settings.GetLastLastOtherDisplay();
					found = true;
				}
				break;

			default:
				break;
		}

		if(!found)
		{
			m_lblSignInAccount.text = "Guest";
		}
	}

    /// <summary>
    /// Either moves toward the pending page or, once there, runs fades. Fade-out happens while the
    /// loading panel is up. Fade-in starts once no page is closing and no loading panel is shown,
    /// and it ends with finishedTransition.
    /// </summary>
    private void UpdateActivePage()
    {
        //this takes priority over the points at which changeToPage is called, 
        //must be first page of change initiation by user and not a sub page request.
        if (m_nextPage != SIGNIN_PAGES.None && m_nextPage != m_currentPage)
        {
            changeToPage(m_nextPage);
        }
        else
        {
            // NetTime.Now and m_transitionStart are both in seconds; 0 means no transition is
            // running.
            double currentTime = NetTime.Now;
            if (m_transitionStart > 0)
            {
                if (m_backgroundController == null)
                {
                    GameObject zoneroot = GameObject.Find("ZoneRoot");
                    if (zoneroot != null)
                    {
                        m_backgroundController = zoneroot.GetComponent<MenuBackgroundControl>();
                    }
                }

                // After a page change, the fade-in clock restarts only when the background camera
                // has stopped. Without a background controller, m_pageClosing stays set and the
                // fade-in below does not run.
                if (m_pageClosing && m_backgroundController != null && m_backgroundController.CameraAnimating == false)
                {
                    m_transitionStart = NetTime.Now;
                    m_pageClosing = false;
                }

                // While the loading panel is up, the page fades out. For example, 0.15 s into a
                // 0.3 s fade, interval is 0.5. The alpha is only lowered, never raised.
                if(m_transitionStart > 0 && m_loadingScreenActive &&  m_currentSubPage != null && m_transitionStart + PAGE_TRANSITION_TIME > currentTime)
                {
                    float interval = 1.0f - (float)((currentTime - m_transitionStart)/PAGE_TRANSITION_TIME);

                    if (m_currentSubPage.GetFadeVal() > interval)
                    {
                        m_currentSubPage.SetFadeVal(interval);
                    }

                    return;
                }

                // When we first open a new page we want to give it some time to fade in, not this is not during the
                // page transition only then it is simple to let it appear abruptly so not to adversely effect the background
                // transition simultaniously

                if(!m_pageClosing && ! m_loadingScreenActive )
                {
                    // Fade-in: 0.15 s after the start, interval is 0.5. The value is clamped to at
                    // least 0.01, so the first frame is not fully transparent.
                    if (m_transitionStart + PAGE_TRANSITION_TIME > currentTime)
                    {
						if (m_currentSubPage != null) {
                                float interval = (float)((currentTime - m_transitionStart) / PAGE_TRANSITION_TIME);
                                if (interval <0.01f)
								interval =0.01f;
	                        m_currentSubPage.SetFadeVal(interval);
								if ( m_currentSubPage.GetPageType() == SIGNIN_PAGES.MainMenu && interval == 1 ) {
								m_bTransitioning = false;
								}
                        }
                    }
                    else
                    {
                        // After PAGE_TRANSITION_TIME the page is set fully opaque and told it has
                        // finished, and the clock is cleared so this branch stops.
                        if (m_currentSubPage != null)
                        {
                            m_currentSubPage.SetFadeVal(1);
								if ( m_currentSubPage.GetPageType() == SIGNIN_PAGES.MainMenu ) {
								m_bTransitioning = false;
								}
                            m_currentSubPage.finishedTransition();
                        }
                        m_transitionStart = 0;
                    }
                }
            }
        }
    }
	
	
    internal void setCurrentPageToActive(bool active)
    {
        UIMainMenu.SIGNIN_PAGES currentPageType = m_currentSubPage.GetPageType();
    }
    

    /// <summary>
    /// Called every frame while a change is pending. Until the old page has faded out it only
    /// lowers that page's alpha and returns. After that it closes the old page, records it as
    /// previous, and opens the new one.
    /// </summary>
    internal void changeToPage(SIGNIN_PAGES toPage)
    {
        if (m_currentPage == toPage)
        {
            return;
        }

        // The background controller is fetched lazily from the scene object ZoneRoot, because that
        // object can appear after Awake.
        if (m_backgroundController == null)
        {
            GameObject zoneroot = GameObject.Find("ZoneRoot");
            if (zoneroot != null)
            {
                m_backgroundController = zoneroot.GetComponent<MenuBackgroundControl>();
            }
        }

        double currentTime = NetTime.Now;
        // The fade-out applies only when SetNextPage found a page to close and
        // PAGE_TRANSITION_TIME has not passed yet. For example, 0.1 s in, the alpha is capped at
        // about 0.67.
        if (m_transitionStart > 0 && m_pageClosing == true && m_currentSubPage != null && m_transitionStart + PAGE_TRANSITION_TIME > currentTime)
        {
            float interval = 1.0f - (float)((currentTime - m_transitionStart) / PAGE_TRANSITION_TIME);

            if (m_currentSubPage.GetFadeVal() > interval)
            {
                m_currentSubPage.SetFadeVal(interval);
            }

				if ( m_currentSubPage.GetPageType() == SIGNIN_PAGES.MainMenu && interval == 1 ) {
				m_bTransitioning = false;
				}
            return;
        }
        // Stopping the clock here lets SubpageOpened start a fresh fade-in for the new page.
        m_transitionStart = 0;

        // The persistent character pages are told they are closing instead of being destroyed.
        // Options pages only drop their reference.
        if (m_currentPage == UIMainMenu.SIGNIN_PAGES.CharacterSelect)
        {
            m_uiCharSelect.PageClosing();
        }
        else if (m_currentPage == UIMainMenu.SIGNIN_PAGES.CharacterCreate)
        {
            m_uiCharacterCreate.PageClosing();
        }
        else if(m_currentPage == UIMainMenu.SIGNIN_PAGES.MainMenuOptions || m_currentPage == UIMainMenu.SIGNIN_PAGES.SignInOptions || m_currentPage == UIMainMenu.SIGNIN_PAGES.AccountOptions)
        {
            m_optionsPage = null;
        }

        // The old page is made invisible and destroyed unless it is this menu or a persistent
        // page. It is cleared either way, so UpdateConnecting treats the gap as having no page.
        if (m_currentSubPage != null)
        {
			m_currentSubPage.SetFadeVal(0);
            if (this != m_currentSubPage && m_uiCharacterCreate != m_currentSubPage && m_uiCharSelect != m_currentSubPage)
                m_currentSubPage.DestroySelf();

            m_currentSubPage = null;
        }
        // Set before any branch returns, so PreviousPage always holds the page that was just left.
        m_previousPage = m_currentPage;

        // The main menu registers itself at once through SubpageOpened, and m_bTransitioning holds
        // back the pulses until its fade-in ends.
        if (toPage == UIMainMenu.SIGNIN_PAGES.MainMenu)
        {
			m_uiPanel.enabled = true;
			refreshLoginUsername();
            setTouch(true);//if we change it here during the loadingscreen animation we shouldn't see it since it doesn't render to cam.

			m_currentPage = toPage;
            SubpageOpened(this);
			m_bTransitioning = true;
            return;
        }
		else if (toPage == UIMainMenu.SIGNIN_PAGES.MainMenuOptions || toPage == UIMainMenu.SIGNIN_PAGES.SignInOptions || toPage == UIMainMenu.SIGNIN_PAGES.AccountOptions)
        {
            // All three options pages share one prefab. The object is named after the enum value,
            // and m_optionsPage is left null here.
            m_previousOptionsPage = m_currentPage = toPage;

            // Options, account creation and email pages return before the main panel is disabled,
            // so they open over the visible main menu.
            GameObject uisignin = (GameObject)Resources.Load("prefabs/pages/UIOptions");
            if (uisignin != null)
            {
                GameObject obj = (GameObject)GameObject.Instantiate(uisignin);
                obj.name = toPage.ToString();
            }
            return;
        }
        else if (toPage == UIMainMenu.SIGNIN_PAGES.RegisterAccount)
        {
            m_currentPage = toPage;

            GameObject prefab = (GameObject)Resources.Load("prefabs/pages/UIAccountCreate");
            if (prefab != null)
            {
                GameObject obj = (GameObject)GameObject.Instantiate(prefab);
                obj.name = "UIAccountCreate";
            }
            return;
        }
        else if (toPage == UIMainMenu.SIGNIN_PAGES.ChangeEmail)
        {
            m_currentPage = toPage;

            GameObject prefab = (GameObject)Resources.Load("prefabs/pages/UIRegisterEmail");
            if (prefab != null)
            {
                GameObject obj = (GameObject)GameObject.Instantiate(prefab);
                obj.name = "UIRegisterEmail";
            }
            return;
        }

        // Every page from here on replaces the main menu, so its panel stops drawing.
        m_uiPanel.enabled = false;
        // Character select also turns on the loading panel; both persistent pages are reopened
        // rather than instantiated.
        if (toPage == UIMainMenu.SIGNIN_PAGES.CharacterSelect)
        {
            if (m_pnlMenuLoading.enabled == false)
            {
                m_pnlMenuLoading.enabled = true;
            }
            m_uiCharSelect.PageOpening();
        }
	    else if (toPage == UIMainMenu.SIGNIN_PAGES.CharacterCreate)
        {
            m_uiCharacterCreate.PageOpening();
        }
        else
            {
            // Any other page loads a prefab named "UI" plus the enum name. If that prefab does not
            // exist, no page object appears, but m_currentPage still changes.
            GameObject prefab = (GameObject)Resources.Load("prefabs/pages/UI" + toPage);
            if (prefab != null)
                {
                GameObject obj = (GameObject)GameObject.Instantiate(prefab);
                obj.name = "UI" + toPage.ToString();
            }
        }
        m_currentPage = toPage;
    }

    /// <summary>
    /// Hands the back action to the given page; on this menu that quits the application.
    /// </summary>
    internal void BackToLastPage(UIMainMenuSubPage currentSubPage)
    {
        currentSubPage.androidBackButton();
    }

    /// <summary>
    /// Accepts the request when the target differs from the pending page, or when a different page
    /// is still pending. It restarts the transition clock and marks a closing fade only when a page
    /// is open. For example, with current and pending both MainMenu, SetNextPage(MainMenu) is
    /// ignored.
    /// </summary>
    internal void SetNextPage(SIGNIN_PAGES toPage)
    {
        if (toPage != m_nextPage || (m_nextPage != m_currentPage && m_nextPage != SIGNIN_PAGES.None))
        {
            m_nextPage = toPage;
            m_transitionStart = NetTime.Now;
            if (m_currentSubPage != null)
            {
                m_pageClosing = true;
            }
            else
            {
                m_pageClosing = false;
            }
        }

    }

    /// <summary>
    /// Replays the stored login type: 0 uses the saved name, 1 the guest pass, 2 the external
    /// account. A missing name or ID, or an unknown type, falls back to a guest start.
    /// </summary>
    private void LoginLastAccount()
    {
        int logintype = m_controller.m_settings.GetLastLoginType();

        switch (logintype)
        {
            case 0: //normal login
                string username = m_controller.m_settings.GetLastLoginUserName();
                if (username != null && username != String.Empty)
                {
                    // Without a saved password, the user is sent to the sign-in page instead of
                    // being logged in.
                    if (m_controller.m_settings.GetSavePassword() && m_controller.m_settings.GetLastLoginPassword() != null)
                    {
                        Login(NetworkManager.POST_CONNECT_ACTION.PCON_ACT_LOGIN);
                    }
                    else
                    {
                        SetNextPage(UIMainMenu.SIGNIN_PAGES.SignIn);
                    }
                }
                else
                {
                    StartAsGuest();
                }
                break;
            case 1: //guest login
                StartAsGuest();
                break;
            case 2: //other login
                // The external login needs a stored user ID. AttemptToLoginWithFacebook then
                // checks whether the current sign-in matches it.
                string userid = m_controller.m_settings.GetLastLastOtherLogin();
                if (userid != null && userid != String.Empty)
                {
                    AttemptToLoginWithFacebook();
                }
                else
                {
                    StartAsGuest();
                }
                break;
            default:
                //valid options would be -1 and the rest above, just create a guest username and password and start up again.
                StartAsGuest();
                break;
        }
    }
    /// <summary>
    /// Uses the stored guest pass if there is one; otherwise creates a guest account, and Update
    /// logs into it once creation succeeds.
    /// </summary>
    private void StartAsGuest()
    {
        string guestpass = m_controller.m_settings.GetGuestPass();
        if (guestpass == String.Empty)
        {
            CreateGuestAccount();
        }
        else
        {
            LoginAsGuest(NetworkManager.POST_CONNECT_ACTION.PCON_ACT_LOGIN);
        }
    }
    /// <summary>
    /// Sets the shared creation flags before the task is queued, so Update and UpdateConnecting see
    /// the request right away.
    /// </summary>
    private void CreateGuestAccount()
    {
		CreatingAccount = true;
		AccountCreated = VERIFY_STATE.VERIFY_STATE_UNVERIFIED;
		NewRegType = CController.Registration_Type.Guest;
        CreateGuestAccountTask bgTask = new CreateGuestAccountTask();
        lock (m_controller.m_backgroundTasks)
        {
            m_controller.m_backgroundTasks.Enqueue(bgTask);
        }
    }

    private void Login(NetworkManager.POST_CONNECT_ACTION postConnectionAction)
    {
        // The stored user name is lower-cased and saved back, so later logins reuse the same form.
        string username = m_controller.m_settings.GetLastLoginUserName().ToLowerInvariant();
        string password = m_controller.m_settings.GetLastLoginPassword();
        CUtilities.logDebug("main menu login");
        m_controller.m_settings.SetLastLoginUserName(username);
        m_controller.m_settings.SetLastLoginPassword(password);

        // immediately call the attempt login after we have set the username and password needed to log in
        SetPrepareForLoginVariables(postConnectionAction);
        // Login type 0 is saved after the connection is prepared; LoginAsGuest saves its type
        // first. Both finish before the next frame.
        m_controller.m_settings.SetLastLoginType(0);
    }

    /// <summary>
    /// Saves login type 1 and prepares a connection; the guest pass itself is read from settings
    /// elsewhere.
    /// </summary>
    private void LoginAsGuest(NetworkManager.POST_CONNECT_ACTION postConnectionAction)
    {
        m_controller.m_settings.SetLastLoginType(1);

        // Perform the actual attempted login
        SetPrepareForLoginVariables(postConnectionAction);
    }

    /// <summary>
    /// Logs in with the external account only if it is signed in with a non-empty ID. It saves type
    /// 2, the ID and the display name before preparing the connection; otherwise it shows an alert.
    /// </summary>
    private void LoginWithFacebook(NetworkManager.POST_CONNECT_ACTION postConnectionAction)
    {
        CFacebookSettings fbSettings = m_controller.getFacebookSettings();
        if (fbSettings.GetSignedIn() && fbSettings.GetUserID() != String.Empty)
        {
            m_controller.m_settings.SetLastLoginType(2);
            //use the username in the username field to associte with the account later
            m_controller.m_settings.SetLastOtherLogin(fbSettings.GetUserID());
            m_controller.m_settings.SetLastOtherDisplay(fbSettings.GetName());
            
            // Perform the actual attempted login
            SetPrepareForLoginVariables(postConnectionAction);
        }
        else
        {
            m_controller.CreateAlert("Login failed", "Failed to login to Facebook");
        }
    }

    /// <summary>
    /// Logs in at once when the current external sign-in matches the stored ID. Otherwise it signs
    /// out of any other account, starts a new sign-in, and lets CheckIfOtherLoginComplete finish
    /// it.
    /// </summary>
    internal void AttemptToLoginWithFacebook()
    {
        CFacebookSettings fbSettings = m_controller.getFacebookSettings();
        if (fbSettings.GetSignedIn() && fbSettings.GetUserID() != String.Empty && fbSettings.GetUserID() == m_controller.m_settings.GetLastLastOtherLogin())
        {
            CUtilities.logDebug("Already logged into facebook with usernameID " + fbSettings.GetUserID() + " and name " + fbSettings.GetName());
            LoginWithFacebook(NetworkManager.POST_CONNECT_ACTION.PCON_ACT_LOGIN);
        }
        else
        {
			if(fbSettings.GetSignedIn())
			{
				fbSettings.Logout();
			}
            
            fbSettings.Login();
            
            // Polling replaces a callback: each Update checks whether the sign-in has finished or
            // failed.
            m_waitingForOtherLogin = true;
            m_waitingForLoginType = CController.Registration_Type.Facebook;
        }
    }

    /// <summary>
    /// Polled from Update. A completed sign-in starts the login; a failed one shows an alert;
    /// either clears the waiting flag. A registration type without a case stops waiting at once.
    /// </summary>
    private void CheckIfOtherLoginComplete()
    {
        if (m_waitingForOtherLogin == true)
        {
            CFacebookSettings fbSettings;

            
			CController.Registration_Type logintype = m_waitingForLoginType;

            switch (logintype)
            {
				case CController.Registration_Type.Facebook:

	                fbSettings = m_controller.getFacebookSettings();
	                if (fbSettings.GetSignedIn() && fbSettings.GetUserID() != String.Empty)
	                {
	                    CUtilities.logDebug("Log into facebook complete with usernameID " + fbSettings.GetUserID() + " and name " + fbSettings.GetName());
	                    LoginWithFacebook(NetworkManager.POST_CONNECT_ACTION.PCON_ACT_LOGIN);
	                    m_waitingForOtherLogin = false;
	                }
	                else if (fbSettings.LastLoginFailed)
	                {
	                    CUtilities.logDebug("Log into facebook failed");
	                    m_waitingForOtherLogin = false;
	                    m_controller.CreateAlert("Login failed", "Failed to log into Facebook");
	                }
                break;
                
                // Any other registration type has no way to finish here, so waiting stops.
                default:
                m_waitingForOtherLogin = false;
                break;
            }
        }
    }	

    private void SetPrepareForLoginVariables(NetworkManager.POST_CONNECT_ACTION postConnectionAction)
    {
        // The connection stage is reset before PrepareConnection, so each login starts a fresh
        // connection attempt with the given post-connect action.
        m_controller.m_networkManager.m_connectionstage = NetworkManager.NetworkConnectionStatus.CS_NotStarted;
        m_controller.m_networkManager.PrepareConnection(postConnectionAction);
    }

    /// <summary>
    /// For each gender before GENDER_NEUTER, collects the face, face-accessory and hair models plus
    /// every class's starting equipment. All of it uses the highlander race. The meshes are then
    /// queued into the gender's repository with Immediate priority.
    /// </summary>
    private void loadPrecachedResources()
    {
        maleRepository = new PreLoadedRepository(m_controller, GENDER.GENDER_MALE_MODELVIEWER);
        femaleRepository = new PreLoadedRepository(m_controller, GENDER.GENDER_FEMALE_MODELVIEWER);
        for (GENDER g = GENDER.GENDER_MALE; g < GENDER.GENDER_NEUTER; ++g )
        {
            List<CBodyPartData> items = new List<CBodyPartData>();

            for (int i = 0; i < m_controller.m_ModelIDTemplateManager.m_PCFaceModelIDTemplates.Count; i++)
            {
                CModelIDs.AddFace(items, m_controller.m_ModelIDTemplateManager.m_PCFaceModelIDTemplates[i].m_modelIDTemplate_id, m_controller, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE, g, RACE_TYPE.RACE_TYPE_HIGHLANDER);				
            }

            for (int i = 0; i < m_controller.m_ModelIDTemplateManager.m_PCFaceAccessoryModelIDTemplates.Count; i++)
            {
                CModelIDs.AddFaceAccessory(items, m_controller.m_ModelIDTemplateManager.m_PCFaceAccessoryModelIDTemplates[i].m_modelIDTemplate_id, m_controller, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY, g, RACE_TYPE.RACE_TYPE_HIGHLANDER );				
            }

            for (int i = 0; i < m_controller.m_ModelIDTemplateManager.m_PCHairModelIDTemplates.Count; i++)
            {
                CModelIDs.AddHair(items, m_controller.m_ModelIDTemplateManager.m_PCHairModelIDTemplates[i].m_modelIDTemplate_id, m_controller, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR, g, RACE_TYPE.RACE_TYPE_HIGHLANDER );				
            }

            // Walks every class from warrior up to, but not including, CLASS_TYPE_NONE, and adds
            // each starting item's model to the list.
            for (CLASS_TYPE classtype = CLASS_TYPE.CLASS_TYPE_WARRIOR; classtype < CLASS_TYPE.CLASS_TYPE_NONE; ++classtype)
            {
                List<int> itemlist = m_controller.GetClassNameManager().GetStartingEqiupmentForClass(classtype);

                for (int i = 0; i < itemlist.Count; i++)
                {
                    CItemTemplate item = m_controller.m_masterItemsManager.GetItemTemplateForID(itemlist[i]);

                    int modelid = item.GetModelID();

                    CModelIDs.AddItemAboveSkin(items, m_controller, (HW_CHARACTER_SLOT_IDS)item.m_EquipSlot, modelid, 0, g, RACE_TYPE.RACE_TYPE_HIGHLANDER );
                }

                // Rangers also get one fixed extra item in the off-hand slot, skipped when no
                // template exists for its ID.
                if (classtype == CLASS_TYPE.CLASS_TYPE_RANGER)
                {
                    int itemId = 15038;
                    CItemTemplate item = m_controller.m_masterItemsManager.GetItemTemplateForID(itemId);
                    if(item != null)
                        CModelIDs.AddItemAboveSkin(items, m_controller, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND,
                            item.GetModelID(), 0, g, RACE_TYPE.RACE_TYPE_HIGHLANDER );
                }
            }

            //iterate through each connected mesh
            addMeshesToList(g, items);
        }
        
    }

    /// <summary>
    /// Adds every mesh of every body part to the repository for the given gender. GENDER_MALE goes
    /// to the male set, and any other value goes to the female set.
    /// </summary>
    private void addMeshesToList(GENDER gender, List<CBodyPartData> theList)
    {
        //iterate through each part of clothing 
        for(int i = 0; i < theList.Count; i++)
        {
            CBodyPartData data = theList[i];
            List<CMeshData> mesharray = data.GetMeshData();
            if(mesharray.Count > 0)
            {
                for(int ri = 0; ri < mesharray.Count; ri++)
                {
                    if (gender == GENDER.GENDER_MALE)
                    {
                        maleRepository.AddItem(m_controller.m_resourceManager, mesharray[ri],
                                CBGLoadingTask.Priority.Immediate);
                    }
                    else
                    {
                        femaleRepository.AddItem(m_controller.m_resourceManager, mesharray[ri],
                            CBGLoadingTask.Priority.Immediate);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the main menu's alpha. During the main-menu fade-in the touch panel follows it, and it
    /// is always capped at the main panel's alpha. A shown character's camera alpha is the inverse,
    /// so the model fades out as the menu fades in; at 1.0 its model is destroyed.
    /// </summary>
    public void SetFadeVal(float currentFade)
    {
        m_uiPanel.alpha = currentFade;
        if (m_bTransitioning)
        {
            m_touchPanel.alpha = currentFade;
        }
        if (m_uiPanel.alpha < m_touchPanel.alpha)
            m_touchPanel.alpha = m_uiPanel.alpha;
        //if modelviewer, let it know to remove itself from the screen;
        if (m_displayedCharacter != null)
        {
            float currentAlpha = 1 - currentFade;
            CMD5_Model baseModel = m_displayedCharacter.GetModelBase();
            if (baseModel != null)
            {
                // For example, a menu fade of 0.25 gives the character camera 0.75.
                baseModel.CameraAlpha = 1 - currentFade;

                if (currentFade >= 1.0f)
                {
                    m_displayedCharacter.DestroyModel();
                }
            }
        }
    }

    /// <summary>
    /// The main panel's alpha stands for this page's fade, which the fade-out code compares
    /// against.
    /// </summary>
    public float GetFadeVal()
    {
       return m_uiPanel.alpha;
    }

    /// <summary>
    /// Only hides the panels. This object stays alive, which is why the page code never destroys
    /// this menu through DestroySelf and uses Destroy() for teardown.
    /// </summary>
    public void DestroySelf()
    {
        m_uiPanel.alpha = 0;
        m_touchPanel.alpha = 0;
    }

    /// <summary>
    /// Always MainMenu, because this object is the main-menu page; GetCurrentPageType returns the
    /// state machine's page instead.
    /// </summary>
    public SIGNIN_PAGES GetPageType()
    {
        return SIGNIN_PAGES.MainMenu;
    }
    public SIGNIN_PAGES GetCurrentPageType()
    {
        return m_currentPage;
    }

    public void finishedTransition()
    {
    }
    /// <summary>
    /// Toggles only the first Camera found under this object.
    /// </summary>
    public void enableCameras(bool enable) 
    {
        gameObject.GetComponentInChildren<Camera>().enabled = enable;
    }
	/// <summary>
	/// Back on the main menu quits the application.
	/// </summary>
	public void androidBackButton()
	{
		Application.Quit();
	}
	
    bool m_fadingForward = true;
	/// <summary>
	/// Cleared until both repositories report zero items left; after that Update stops polling
	/// them.
	/// </summary>
	bool m_loadingComplete = false;

    /// <summary>
    /// Cycle lengths in seconds for the touch-prompt pulse and the alert pulse.
    /// </summary>
    private const float m_animationTotalTime = 1.5f;
    private const float m_AlertAnimationTotalTime = 2.5f;

    /// <summary>
    /// Seconds into the current touch-prompt pulse, reset to 0 after each cycle.
    /// </summary>
    double m_FadeAnimDuration = 0;
    double m_lastUpdateTime = 0;
    double m_AlertFadeAnimDuration = 0;
    /// <summary>
    /// Fetched lazily from ZoneRoot; it can stay null when the scene lacks that object, and then no
    /// camera moves happen.
    /// </summary>
    MenuBackgroundControl m_backgroundController = null;
    /// <summary>
    /// Start of the current fade in NetTime seconds; 0 means no fade is running.
    /// </summary>
    double m_transitionStart = 0;
    /// <summary>
    /// Set by SetNextPage when a page is open. While set, the fade-in waits for the background
    /// camera to stop moving.
    /// </summary>
    bool m_pageClosing = false;

    private WWW www;
    private WWW www1;
}
