/*
 * Drives the account-registration page of the main menu. It checks the typed username and password
 * and queues background tasks on the controller's shared queue: first an availability check, then
 * either a new account or, if a guest pass is stored, a guest-account registration. A Facebook
 * route is also offered. The static fields Username, Password, AccountPassed and
 * RequestingAccountAvailable are shared state: ButtonPressed sets them before queuing the
 * availability check, and Update watches AccountPassed every frame to call CreateAccount. Update
 * also polls a pending Facebook login and pulses the field prompts until each field gets input.
 * Start must run first, because it looks up every widget the other methods use.
 */
using System;
using System.Net;
using System.IO;
using UnityEngine;

class AccountCreate : MonoBehaviour, UIMainMenuSubPage, IButtonHandler
{
	/// <summary>
	/// Length in seconds of one full pulse cycle of the prompt labels in fadeLabels.
	/// </summary>
	const float m_animationTotalTime = 2.5f;
	
    /// <summary>
    /// Static, so these values outlive a single page instance; Start and DestroySelf reset them to
    /// empty.
    /// </summary>
    internal static string Username = string.Empty;
    internal static string Password = string.Empty;
    /// <summary>
    /// When true and Username is non-empty, Update calls CreateAccount once and clears the flag; it
    /// is set to false just before each task is queued.
    /// </summary>
    internal static bool AccountPassed = false;
    /// <summary>
    /// Blocks a second availability check while one is pending; ButtonPressed sets it and Start
    /// resets it.
    /// </summary>
    internal static bool RequestingAccountAvailable = false;
    /// <summary>
    /// Endpoint queried by TestAccountAvailability, with the username appended as the uname query
    /// parameter.
    /// </summary>
    internal static string USER_AVAILABILITY_ADDR { get { return CUtilities.PATCH_SERVER_ROOT + "accountAvailability.aspx"; } }
	
	CController m_controller;
	UIMainMenu m_mainMenu;
	GameObject m_pnlMain = null;
	UIPanel m_fadingPanel = null;
	
    GameObject m_btnBack;
    GameObject m_btnCreateAccount;
    GameObject m_btnRegisterFacebook;
    GameObject m_chkSound;
    GameObject m_chkHidePassword;

    GameObject m_imgConfirmPasswordCheckSprite;
    GameObject m_imgEnterPasswordCheckSprite;
    GameObject m_imgEnterUsernameCheckSprite;

    GameObject m_txtPassword;
    GameObject m_txtConfirmPassword;
    GameObject m_txtUsername;

    GameObject m_lblUsernameObject;
    GameObject m_lblPasswordObject;
    GameObject m_lblConfirmPasswordObject;

    /// <summary>
    /// The controller's main-menu reference, taken separately from m_mainMenu, which is found by
    /// object name; account-creation flags are set through this one.
    /// </summary>
    UIMainMenu m_mainMenuLink;
	
	UILabel m_lblTitle;
	
	/// <summary>
	/// Seconds elapsed in the current pulse cycle; goes back to 0 when the cycle completes.
	/// </summary>
	double m_FadeAnimDuration;
	/// <summary>
	/// Set by InputEntered the first time a field receives input; from then on that field's prompt
	/// stays fully opaque.
	/// </summary>
	bool m_bUsernameEntered;
	bool m_bPasswordEntered;
	bool m_bConfirmPasswordEntered;
	
	/// <summary>
	/// Pending external login, polled each frame by UpdatePreparingToRegister; m_regType selects
	/// which login to poll.
	/// </summary>
	bool m_preparingToRegister = false;
	CController.Registration_Type m_regType;
	
    void Start()
    {
        CUtilities.SetUpButtonManager(this);

        // Exceptions from these lookups are swallowed, so a missing object leaves its field null
        // instead of stopping Start here.
        try
        {
            m_mainMenu = GameObject.Find("UIMainMenu").GetComponent<UIMainMenu>();

			m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();

            m_mainMenuLink = m_controller.m_uiMainMenu;

            if(m_mainMenuLink != null)
                m_mainMenuLink.SubpageOpened(this);
        }
        catch (Exception)
        {
        }

        // The statics persist from any earlier visit to this page, so they are cleared for a fresh
        // registration.
        RequestingAccountAvailable = false;
        AccountPassed = false;
        Username = string.Empty;
        Password = string.Empty;

        // When the controller opened the menu straight onto registration, the queued register
        // popup and the flag are cleared so they do not trigger again.
        if (m_controller.m_openOnRegisterAccount)
        {
            m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_REGISTER_ACCOUNT);
            m_controller.m_openOnRegisterAccount = false;
        }

        m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
        m_btnCreateAccount = CUtilities.RecursiveFind(gameObject, "btnCreateAccount");
        // These three are found by name across the whole scene, not only under this page's object.
        m_btnRegisterFacebook = GameObject.Find("btnRegisterFacebook");
        m_chkSound = GameObject.Find("chkSound");
        m_chkHidePassword = GameObject.Find("chkHidePassword");

        m_txtPassword = CUtilities.RecursiveFind(gameObject, "txtPassword");
        m_txtConfirmPassword = CUtilities.RecursiveFind(gameObject, "txtConfirmPassword");
        m_txtUsername = CUtilities.RecursiveFind(gameObject, "txtUsername");

        // The label inside each input is the prompt that fadeLabels pulses.
        m_lblUsernameObject = m_txtUsername.GetComponentInChildren<UILabel>().gameObject;
        m_lblPasswordObject = m_txtPassword.GetComponentInChildren<UILabel>().gameObject;
        m_lblConfirmPasswordObject = m_txtConfirmPassword.GetComponentInChildren<UILabel>().gameObject;

        // Any input on these fields goes to InputEntered, which marks that field as entered.
        UIEventListener.Get(m_txtUsername).onInput += InputEntered;
        UIEventListener.Get(m_txtPassword).onInput += InputEntered;
        UIEventListener.Get(m_txtConfirmPassword).onInput += InputEntered;


        m_pnlMain = GameObject.Find("UIAccountCreatePanel");
        m_fadingPanel = m_pnlMain.GetComponent<UIPanel>();

		// The panel starts invisible; SetFadeVal raises its alpha as the menu fades the page in.
		if(m_fadingPanel != null)
			m_fadingPanel.alpha = 0.0f;

        
		m_lblTitle = GameObject.Find("lblTitle").GetComponent<UILabel>();

        // The title wording depends on which page led here.
        if (m_mainMenu.m_previousOptionsPage == UIMainMenu.SIGNIN_PAGES.SignInOptions)
            m_lblTitle.text = "Create an Account";
        else
            m_lblTitle.text = "Register your Account";

        resize();
        
    }

    private void resize()
    {
        CController.resizeObject(m_pnlMain);
    }

    void Update()
    {
        UpdatePreparingToRegister();

		fadeLabels();

        if (AccountPassed && (Username != string.Empty && Password != null))
        {
            CreateAccount();
            // Cleared right after the call so the account is created only once for each passed
            // check.
            AccountPassed = false;
        }
    }

	internal void fadeLabels()
	{
		UILabel usernameLabel = m_lblUsernameObject.GetComponent<UILabel>();
		UILabel passwordLabel = m_lblPasswordObject.GetComponent<UILabel>();
		UILabel confirmPasswordLabel = m_lblConfirmPasswordObject.GetComponent<UILabel>();
        			
		// Advances by the main menu's delta time, not Unity's own.
		m_FadeAnimDuration += m_mainMenu.m_deltaTime;
			
		// translate time to position in our animation, keeping the result between 0.2 and 1
		float progress = (float)(m_FadeAnimDuration / m_animationTotalTime);
		// Half a sine wave over one cycle, then scaled: at progress 0 the sine is 0, giving 0.2;
		// at 0.25 it is about 0.707, giving about 0.77; at 0.5 it is 1, giving 1.0.
		float transparency = Mathf.Sin(1 * Mathf.PI * progress);
			
		transparency = 0.2f + transparency * 0.8f;
			
		if(progress >= 1.0f)
			m_FadeAnimDuration = 0;
			
		if(m_bUsernameEntered)
			usernameLabel.alpha = 1.0f;
		else
	        usernameLabel.alpha = transparency;
			
		if(m_bPasswordEntered)
			passwordLabel.alpha = 1.0f;
		else
        	passwordLabel.alpha = transparency;

		if(m_bConfirmPasswordEntered)
			confirmPasswordLabel.alpha = 1.0f;
		else
        	confirmPasswordLabel.alpha = transparency;
	}


    /// <summary>
    /// go identifies which input fired; the typed text itself is ignored.
    /// </summary>
    void InputEntered(GameObject go, string strInput)
    {
        if(go == m_txtUsername)
			m_bUsernameEntered = true;
		else if(go == m_txtPassword)
			m_bPasswordEntered = true;
		else if(go == m_txtConfirmPassword)
			m_bConfirmPasswordEntered = true;
    }



    #region UICreateAccountButtons

    void CreateAccount()
    {
        // Checks the fields again as they are now, so text edited after the availability check is
        // checked before sending.
        if (CheckCreateAccountValues())
        {
            m_mainMenuLink.CreatingAccount = true;
            UIMainMenu.AccountCreated = UIMainMenu.VERIFY_STATE.VERIFY_STATE_UNVERIFIED;
            UIMainMenu.NewRegType = CController.Registration_Type.Normal;
            sendCreateAccountRequest();
        }
    }

    void sendCreateAccountRequest()
    {
        // The username is lowercased before it is stored and sent, and the password is kept as
        // typed; this overwrites the raw values ButtonPressed stored.
        string username = m_txtUsername.GetComponent<UIInput>().value.ToLowerInvariant();
        string password = m_txtPassword.GetComponent<UIInput>().value;

        Username = username;
        Password = password;

        // An empty guest pass means a brand-new account; otherwise the existing guest account is
        // registered under the new credentials.
        string guestPass = m_controller.m_settings.GetGuestPass();

        if (guestPass == string.Empty)
        {
            CreateAccountTask task = new CreateAccountTask(username, password, CController.Registration_Type.Normal);

            AccountPassed = false;

            // The queue is shared with background processing, so every enqueue in this class locks
            // on the queue object itself.
            lock (m_controller.m_backgroundTasks)
            {
                m_controller.m_backgroundTasks.Enqueue(task);
            }
        }
        else
        {
            // The network manager resolves the user ID tied to the stored guest pass.
            string userID = m_controller.m_networkManager.GuestPassForUsername(guestPass);

            RegisterGuestAccountTask task = new RegisterGuestAccountTask(username, password, guestPass, userID);

            AccountPassed = false;

            lock (m_controller.m_backgroundTasks)
            {
                m_controller.m_backgroundTasks.Enqueue(task);
            }

        }
    }


    /// <summary>
    /// Rules are checked in order and only the first failure is alerted. For example, user "ABCD"
    /// with password "xabcdx" passes both length checks but fails the containment check, because
    /// both are lowercased before comparing.
    /// </summary>
    bool CheckCreateAccountValues()
    {
        bool retVal = true;

        string username = m_txtUsername.GetComponent<UIInput>().value;
        string password = m_txtPassword.GetComponent<UIInput>().value;
        string passwordConfirm = m_txtConfirmPassword.GetComponent<UIInput>().value;

        string errorTitle = String.Empty;
        string errorMessage = String.Empty;

        string lowerPass = password.ToLowerInvariant();
        string lowerUser = username.ToLowerInvariant();

        

        // Usernames need at least 4 characters and passwords at least 5; the lengths count spaces,
        // which are rejected only by the last two checks.
        if (username.Length <= 3)
        {
            retVal = false;

			errorTitle = "Account Validation";
			errorMessage = "User Name too short";
        }
        else if (password.Length < 5)
        {
            retVal = false;

			errorTitle = "Account Validation";
			errorMessage = "Password too short";
        }
		else if(lowerPass.Contains(lowerUser))
		{
			retVal = false;
			
			errorTitle = "Account Validation";
			errorMessage = "Password must not contain the username";
		}
        else if (password != passwordConfirm)
        {
            retVal = false;

			errorTitle = "Account Validation";
			errorMessage = "Passwords do not match";
        }
        else if (password.Contains(" "))
        {
            retVal = false;
			errorTitle = "Account Validation";
			errorMessage = "Password cannot contain spaces";

        }
        else if (username.Contains(" "))
        {
            retVal = false;
			errorTitle = "Account Validation";
			errorMessage = "User name cannot contain spaces";
        }
        
        if (retVal == false)
        {
            if (errorTitle != string.Empty || errorMessage != string.Empty)
            {
                m_controller.CreateAlert(errorTitle, errorMessage);
            }
        }

        return retVal;
    }

	/// <summary>
	/// Sends a blocking HTTP GET and reads the body: a first line of "Y" means the name is free,
	/// "N" raises a name-taken alert, and anything else, or a non-OK status, raises a retry alert.
	/// </summary>
	bool TestAccountAvailability()
	{
		bool accountAvailable = false;
		string username = m_txtUsername.GetComponent<UIInput>().value;
		string address = USER_AVAILABILITY_ADDR + "?uname=" + username.ToLowerInvariant();
		
		CUtilities.logDebug("testAccountAvailability address=" + address);
		
		HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(address);
		HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
		
		CUtilities.logDebug("response Code " + httpResponse.StatusCode );
		
		if (httpResponse.StatusCode == HttpStatusCode.OK)
		{
			Stream resStream = httpResponse.GetResponseStream();
			StreamReader reader = new StreamReader(resStream);
			string response = reader.ReadToEnd();
			// Splitting on both CR and LF and dropping empty entries skips blank lines, so s[0] is
			// the first line with text.
			string[] s = response.Split(new char[]{'\r','\n'}, StringSplitOptions.RemoveEmptyEntries);
			string statusStr = String.Empty;
			
			if(s.Length > 0)
				statusStr = s[0];
			
			CUtilities.logDebug("status str '" + statusStr + "'");
			
			if(statusStr.Equals("Y"))
			{
				accountAvailable = true;
			}
			else if(statusStr.Equals("N"))
			{
				m_controller.CreateAlert("Account Creation", "Account Name is already in use.\nPlease try another");
			}
			else
			{
				m_controller.CreateAlert("Account Creation", "Unable to check Account Availability.\nPlease try again");
			}
		}
		else
		{
			m_controller.CreateAlert("Account Creation", "Unable to check Account Availability.\nPlease try again.");
		}
		
		return accountAvailable;
	}
	
	
	/// <summary>
	/// Disconnects, clears the register-email flag, then returns to the page recorded as previous;
	/// any page other than the two named goes to MainMenu.
	/// </summary>
	void GoBack()
	{
		m_controller.m_networkManager.disconnect();
		
		if(m_controller.m_openRegisterEmailAfter)
		{
			m_controller.m_openRegisterEmailAfter = false;			
		}

		if(m_mainMenu.m_previousOptionsPage == UIMainMenu.SIGNIN_PAGES.SignInOptions)
        {
            m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.SignInOptions);
        }
		else if (m_mainMenu.m_previousOptionsPage == UIMainMenu.SIGNIN_PAGES.MainMenuOptions)
		{
			m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.MainMenuOptions);
		}
        else
        {
            m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.MainMenu);
        }
	}
    #endregion


    #region IButtonHandler

    public GameObject ButtonContainingObject
    {
        get
        {
            return gameObject;
        }
    }

    /// <summary>
    /// Dispatches by the identity of the pressed object, compared with the widgets found in Start.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        if (button == m_btnBack)
        {
            GoBack();
        }
        else if (button == m_btnCreateAccount)
        {
            // Validation runs first so that only well-formed input starts an availability check,
            // and a check already pending blocks a repeat press.
            bool checkedCreateAccountValues = CheckCreateAccountValues();
            if(checkedCreateAccountValues && RequestingAccountAvailable == false)
            {
                string username = m_txtUsername.GetComponent<UIInput>().value;
                string password = m_txtPassword.GetComponent<UIInput>().value;

                CheckAccountAvailableTask task = new CheckAccountAvailableTask(username);

                Username = username;
                Password = password;
                RequestingAccountAvailable = true;
                AccountPassed = false;

                lock (m_controller.m_backgroundTasks)
                {
                    m_controller.m_backgroundTasks.Enqueue(task);
                }
            }
        }
        else if (button == m_btnRegisterFacebook)
        {
            StartRegistrationWithFacebook();
        }
        else if (button == m_chkHidePassword)
        {
            // Toggle on masks both password fields and toggle off shows them; either way the
            // password field is re-selected.
            if (m_chkHidePassword.GetComponent<UIToggle>().value == true)
            {
                m_txtConfirmPassword.GetComponent<UIInput>().inputType = UIInput.InputType.Password;
                m_txtPassword.GetComponent<UIInput>().inputType = UIInput.InputType.Password;
                m_txtPassword.GetComponent<UIInput>().isSelected = true;
            }
            else
            {
                m_txtConfirmPassword.GetComponent<UIInput>().inputType = UIInput.InputType.Standard;
                m_txtPassword.GetComponent<UIInput>().inputType = UIInput.InputType.Standard;
                m_txtPassword.GetComponent<UIInput>().isSelected = true;
            }
        }
    }
    

    #endregion
	
	#region Facebook

	void StartRegistrationWithFacebook()
	{
		CFacebookSettings facebookSettings = m_controller.getFacebookSettings();

		// Logging out first forces a fresh Facebook login.
		if(facebookSettings.GetSignedIn())
			facebookSettings.Logout();
		facebookSettings.Login();

		m_regType = CController.Registration_Type.Facebook;
		// Update then polls the login result through UpdatePreparingToRegister on every frame.
		m_preparingToRegister = true;
	}
	
	void UpdatePreparingToRegister()
	{
		if(m_preparingToRegister == true)
		{
			switch(m_regType)
			{
			case CController.Registration_Type.Facebook:
				CFacebookSettings facebookSettings = m_controller.getFacebookSettings();
				
				// Success needs both a signed-in state and a non-empty user ID; a failed login
				// ends the wait with an alert, and otherwise polling continues with no timeout.
				if(facebookSettings.GetSignedIn() && facebookSettings.GetUserID() != string.Empty)
				{
					m_preparingToRegister = false;
					PrepareToSendCreateFacebookAccount();
				}
				else if(facebookSettings.LastLoginFailed)
				{
					m_preparingToRegister = false;
					m_controller.CreateAlert("Login failed", "Failed to login to Facebook");
				}
				break;
			// Only Facebook has a preparation step; for other types the flag stays set, so this
			// message is logged on every frame.
			default:
				CUtilities.logDebug("Attempt to prepare " + m_regType + " but no set up is available");
				break;
			}
		}
	}
	
	void PrepareToSendCreateFacebookAccount()
	{
		m_mainMenuLink.CreatingAccount = true;
		UIMainMenu.AccountCreated = UIMainMenu.VERIFY_STATE.VERIFY_STATE_UNVERIFIED;
		UIMainMenu.NewRegType = CController.Registration_Type.Facebook;
		
		CFacebookSettings facebookSettings = m_controller.getFacebookSettings();
		
		// The Facebook user ID becomes the username, and the password is that ID followed by the
		// Facebook username.
		string username = facebookSettings.GetUserID();
		string password = facebookSettings.GetUserID() + facebookSettings.GetUsername();
        string guestpass = m_controller.m_settings.GetGuestPass();
       
		// This path skips CheckCreateAccountValues and the guest-pass branch and always queues a
		// plain account creation.
		CreateAccountTask task = new CreateAccountTask(username, password, CController.Registration_Type.Facebook);
		
		AccountPassed = false;
		
		lock(m_controller.m_backgroundTasks)
		{
			m_controller.m_backgroundTasks.Enqueue(task);
		}
	}
	

	#endregion



    #region UIMainMenuSubPage implementation

    /// <summary>
    /// The floor of 0.1 keeps the page faintly visible; for example, 0.05 becomes 0.1.
    /// </summary>
    public void SetFadeVal(float currentFade)
    {
        // do not fade myself to black, let the main menu handle it
        if (currentFade < 0.1f)
        {
            currentFade = 0.1f;
        }

		if(m_fadingPanel != null)
			m_fadingPanel.alpha = currentFade;
    }

    /// <summary>
    /// Always reports the page as fully visible.
    /// </summary>
    public float GetFadeVal()
    {
        return 1.0f;
    }

    /// <summary>
    /// The stored credentials are cleared along with the page so they do not linger in the statics.
    /// </summary>
    public void DestroySelf()
    {
        Destroy(gameObject);

        Username = string.Empty;
        Password = string.Empty;

    }

    /// <summary>
    /// Tells the main menu which page this is.
    /// </summary>
    public UIMainMenu.SIGNIN_PAGES GetPageType()
    {
        return UIMainMenu.SIGNIN_PAGES.RegisterAccount;
    }

    public void finishedTransition()
    {

    }

    public void enableCameras(bool enable)
    {

    }
    
    /// <summary>
    /// The hardware back button behaves the same as the on-screen Back button.
    /// </summary>
    public void androidBackButton()
    {
    	GoBack();
    }

    #endregion
}
