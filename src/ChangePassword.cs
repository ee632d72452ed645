/*
 * Runs the change-password sub-page of the main menu: it reads three text inputs, validates them
 * and passes the old and new passwords to the network manager as an account action. Start looks up
 * the menu, the controller and the page's controls by name and sets the panel to its minimum
 * alpha. ButtonPressed routes the back, hide-password and change buttons. After a submit, Update
 * checks the network manager's command status every frame until the status is Accepted, which
 * moves to character select and destroys the page, or Rejected, which only stops the checking. The
 * static password strings are shared by all instances and are cleared at each Start.
 */
using UnityEngine;

class ChangePassword : MonoBehaviour , UIMainMenuSubPage, IButtonHandler
{

	private CController				m_controller							= null;
	private UIMainMenu				m_mainMenu								= null;
	private UIPanel					m_pnlMain								= null;
	private GameObject				m_btnBack								= null;
	private GameObject              m_btnRegister							= null;
	private GameObject              m_txtOldPass							= null;
	private GameObject				m_txtNewPass							= null;
	private GameObject				m_txtConfirmPass						= null;
	private GameObject				m_chkHidePassword						= null;
	/// <summary>
	/// True from a submit until Update sees an Accepted or Rejected status. Update reads the
	/// network status only while this is set.
	/// </summary>
	private bool					m_awaitingApproval						= false;

	/// <summary>
	/// These are the values sent in the account action. ButtonPressed copies them from the
	/// validated strings below only after both checks pass.
	/// </summary>
	internal static string				m_oldPassword								= string.Empty;
	internal static string				m_newPassword								= string.Empty;
	internal static string				m_confirmPassword							= string.Empty;

	/// <summary>
	/// Each submit check writes its own string when its field is valid. A valid old password is
	/// therefore stored even if the new-password check then fails.
	/// </summary>
	internal static string				m_oldPasswordString							= string.Empty;
	internal static string				m_newPasswordString							= string.Empty;


    private void Start()
    {
		CUtilities.SetUpButtonManager( this );

		try
		{                     
			// Exceptions from these lookups are caught and ignored below, so Start still goes on
			// to reset the passwords and find the page's controls.
			m_mainMenu = GameObject.Find( "UIMainMenu" ).GetComponent<UIMainMenu>();

			if ( m_mainMenu != null )
			{
				m_mainMenu.SubpageOpened( this );
			}

            m_controller = GameObject.Find( "ControllerObject" ).GetComponent<CController>();
        }
		catch{}

		//Reset previous
		m_oldPassword			= string.Empty;
		m_newPassword			= string.Empty;
		m_confirmPassword		= string.Empty;

		// The panel and the back button are searched for among this object's descendants. The
		// checkbox, the change button and the text fields are found by name across the whole
		// scene.
		m_pnlMain				= CUtilities.RecursiveFind( gameObject, "Panel" ).GetComponent<UIPanel>();

		//Find other components
		m_chkHidePassword		= GameObject.Find( "chkHidePassword" );

		if ( m_pnlMain != null )
		{
			// 0.1 is the same minimum that SetFadeVal clamps to, so the page starts faint but not
			// fully transparent.
			m_pnlMain.alpha		= 0.1f;
		}

		m_btnBack				= CUtilities.RecursiveFind( gameObject, "btn_back" );

		m_btnRegister			= GameObject.Find( "btn_change" );
		m_txtOldPass			= GameObject.Find( "txtCurrentPass" );
		m_txtNewPass			= GameObject.Find( "txtNewPass" );
		m_txtConfirmPass		= GameObject.Find( "txtConfirmPass" );

        Resize();
    }

	// Update is called once per frame
	void Update()
	{
		//If we are awaiting approval of password change (from server) check update status
		if ( m_awaitingApproval == true )
		{
			NetworkManager.NetworkCommandStatus	currentStatus				= m_controller.m_networkManager.m_currentCommandStatus;

			// Any status other than these two leaves the flag set, so the check repeats next
			// frame. Rejected clears the flag without showing an alert.
			if ( currentStatus == NetworkManager.NetworkCommandStatus.Accepted )
			{
				//SUCCESS!!
				m_awaitingApproval	= false;
				m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.CharacterSelect);
				Destroy( gameObject );
			}
			else if ( currentStatus == NetworkManager.NetworkCommandStatus.Rejected )
			{
				//Failed
				m_awaitingApproval	= false;
			}
		}
	}

    private void Resize()
    {
        SetScaling();
    }

    private void SetScaling()
    {
		CController.resizeObject( m_pnlMain.gameObject );
	}

	private void RegisterPassword()
	{
		// The action is built from the static old and new values, which ButtonPressed sets just
		// before this call. It is handed to the network manager before
		// PrepareToChangeAccountOptions is called.
		CAccountOptionsAction	aAction	= new CAccountOptionsAction( m_controller, CAccountOptionsAction.ACCOUNT_ACTION.AA_CHANGE_PASSWORD, string.Empty, m_oldPassword, m_newPassword, null );
		m_controller.m_networkManager.SetAccountAction( aAction );
		m_controller.m_networkManager.PrepareToChangeAccountOptions();

		//Set awaiting answer flag
		m_awaitingApproval	= true;
	}

	/// <summary>
	/// An empty field raises an alert and returns false. Otherwise the text is stored in the static
	/// old-password string and the method returns true.
	/// </summary>
	private bool OnSubmitOldPassword()
	{
		string oldPass	 = m_txtOldPass.GetComponent<UIInput>().value;

		if ( oldPass.Length <= 0 )
		{
			//Alert - empty field
			m_controller.CreateAlert( "Empty field", "Your old password must be entered." );
			return false;
		}
		else
		{
			m_oldPasswordString	= oldPass;
			return true;
		}
	}

	/// <summary>
	/// Succeeds only when both fields are non-empty and equal. For example, new "abc" with confirm
	/// "abd" gives the mismatch alert, and new "abc" with confirm "" gives the confirm-field alert.
	/// </summary>
	private bool OnSubmitNewPassword()
	{
		string newPass	 = m_txtNewPass.GetComponent<UIInput>().value;
		string confPass	 = m_txtConfirmPass.GetComponent<UIInput>().value;
		bool hasNewPass	 = false;
		bool hasConfPass = false;

		if ( newPass.Length > 0 ) hasNewPass = true; else hasNewPass = false;
		if ( confPass.Length > 0 ) hasConfPass = true; else hasConfPass = false;

		if ( hasNewPass && hasConfPass )
		{
			if ( newPass == confPass )
			{
				m_newPasswordString = newPass;
				return true;
			}
			else
			{
				m_controller.CreateAlert( "Passwords do not match", string.Empty );
				return false;
			}
		}
		else if ( !hasNewPass && !hasConfPass )
		{
			// Both-empty is tested before the single-field cases so that the user gets one
			// combined alert instead of either message below.
			m_controller.CreateAlert( "Empty fields detected", "Please enter a new password and confirm it" );
		}
		else if ( !hasConfPass )
		{
			m_controller.CreateAlert( "Empty field detected", "Please confirm your new password" );
		}
		else if ( !hasNewPass )
		{
			m_controller.CreateAlert( "Empty field detected", "Please make enter a new password" );
		}

		// Every path except a matching, non-empty pair ends here with false.
		return false;
	}

	void GoBack()
	{
		m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.AccountOptions);
	}

    #region buttons
	//***********************************************************
	// Buttons Pressed
	//***********************************************************

	#region interface_methods
	public GameObject ButtonContainingObject
	{
		get
		{
			return gameObject;
		}
	}

	public void ButtonPressed(GameObject button)
	{
		CUtilities.logDebug( "Button Pressed" );

		if ( button == m_btnBack )
		{
			GoBack();
		}
		else if ( button == m_chkHidePassword )
		{
			// The checkbox state sets all three fields to masked or plain text together, and then
			// selects the current-password field in both cases.
			if ( m_chkHidePassword.GetComponent<UIToggle>().value == true )
			{
				m_txtOldPass.GetComponent<UIInput>().inputType		= UIInput.InputType.Password;
				m_txtNewPass.GetComponent<UIInput>().inputType		= UIInput.InputType.Password;
				m_txtConfirmPass.GetComponent<UIInput>().inputType	= UIInput.InputType.Password;
				m_txtOldPass.GetComponent<UIInput>().isSelected		= true;
			}
			else
			{
				m_txtOldPass.GetComponent<UIInput>().inputType		= UIInput.InputType.Standard;
				m_txtNewPass.GetComponent<UIInput>().inputType		= UIInput.InputType.Standard;
				m_txtConfirmPass.GetComponent<UIInput>().inputType	= UIInput.InputType.Standard;
				m_txtOldPass.GetComponent<UIInput>().isSelected		= true;
			}
		}
		else if ( button == m_btnRegister )
        {
			// The && short-circuits, so an empty old password produces only its own alert and the
			// new-password fields are not checked.
			if ( OnSubmitOldPassword() && OnSubmitNewPassword() )
			{
				m_newPassword	= m_newPasswordString;
				m_oldPassword	= m_oldPasswordString;
				RegisterPassword();
			}
        }
	}
	#endregion
	//***********************************************************
	// Interface Methods
	//***********************************************************
	
	#region interface_methods
	public void SetFadeVal(float currentFade)
	{
		// Clamps from below only: a fade of 0.03 becomes 0.1, and 0.6 passes through unchanged.
		if(currentFade < 0.1f)
		{	
			currentFade = 0.1f;
		}
		
		if ( m_pnlMain != null )
		{
			m_pnlMain.alpha	= currentFade;
		}
	}
			
	public void DestroySelf()
	{
		Destroy(gameObject);
	}
						
	public float GetFadeVal()
	{
		if ( m_pnlMain != null )
		{
			return m_pnlMain.alpha;
		}
		else
		{
			// With no panel, the page reports itself as fully visible.
			return 1;
		}
	}
						
	public UIMainMenu.SIGNIN_PAGES GetPageType()
	{
		return UIMainMenu.SIGNIN_PAGES.ChangePassword;
	}
	
	public void finishedTransition()
	{
	}
	
	public void enableCameras( bool enable )
	{
	}
	
	public void androidBackButton()
	{
		// Behaves the same as the on-screen back button.
		GoBack();
	}
	#endregion
	#endregion
}
