using UnityEngine;

/// <summary>
/// Sign-in menu page that registers (or changes) the e-mail address of the signed-in account: it
/// checks the name, password and e-mail fields and asks the server to link the e-mail.
/// </summary>
class UIRegisterEmail : MonoBehaviour, UIMainMenuSubPage, IButtonHandler
{
	private CController				m_controller							= null;
	private UIMainMenu				m_mainMenu								= null;
	private CAccountOptionsManager	m_accountOptions						= null;
	private UIPanel					m_pnlMain								= null;
	private GameObject				m_btnBack								= null;
	private GameObject				m_btnRegister							= null;
	private GameObject				m_txtName								= null;
	private GameObject				m_txtPassword							= null;
	private GameObject				m_txtEmail								= null;
	private GameObject				m_txtConfirmEmail						= null;
	private bool					m_awaitingApproval						= false;
	private UIMainMenu.SIGNIN_PAGES	m_pageType								= UIMainMenu.SIGNIN_PAGES.RegisterEmail;

	private void Start()
	{
		CUtilities.SetUpButtonManager( this );

		// A failed lookup is swallowed here, as on the other sign-in pages.
		try
		{
			m_mainMenu = GameObject.Find( "UIMainMenu" ).GetComponent<UIMainMenu>();

			if ( m_mainMenu != null )
			{
				// The same page serves ChangeEmail; it reports the page it was opened as.
				if ( m_mainMenu.GetCurrentPageType() == UIMainMenu.SIGNIN_PAGES.ChangeEmail )
				{
					m_pageType	= UIMainMenu.SIGNIN_PAGES.ChangeEmail;
				}
				m_mainMenu.SubpageOpened( this );
			}

			m_controller = GameObject.Find( "ControllerObject" ).GetComponent<CController>();
		}
		catch{}

		m_accountOptions		= new CAccountOptionsManager( m_controller );

		m_pnlMain				= CUtilities.RecursiveFind( gameObject, "UIRegisterEmailPanel" ).GetComponent<UIPanel>();

		if ( m_pnlMain != null )
		{
			// Starts almost transparent; SetFadeVal raises the alpha as the page fades in.
			m_pnlMain.alpha		= 0.1f;
		}

		m_btnBack				= CUtilities.RecursiveFind( gameObject, "btn_back" );
		m_btnRegister			= CUtilities.RecursiveFind( gameObject, "btn_register" );
		m_txtName				= CUtilities.RecursiveFind( gameObject, "txtName" );
		m_txtPassword			= CUtilities.RecursiveFind( gameObject, "txtPassword" );
		m_txtEmail				= CUtilities.RecursiveFind( gameObject, "txtEmail" );
		m_txtConfirmEmail		= CUtilities.RecursiveFind( gameObject, "txtConfirmEmail" );

		m_txtName.GetComponent<UIInput>().defaultText		= m_accountOptions.GetStringForID( CAccountOptionsManager.STRING_IDS.STRING_ID_LINK_EMAIL_ENTER_NAME );
		m_txtPassword.GetComponent<UIInput>().defaultText	= m_accountOptions.GetStringForID( CAccountOptionsManager.STRING_IDS.STRING_ID_LINK_EMAIL_ENTER_ENTER_PASSWORD );
		m_txtEmail.GetComponent<UIInput>().defaultText		= m_accountOptions.GetStringForID( CAccountOptionsManager.STRING_IDS.STRING_ID_LINK_EMAIL_ENTER_ENTER_EMAIL );
		CUtilities.RecursiveFind( gameObject, "lblHelp" ).GetComponent<UILabel>().text = m_accountOptions.GetStringForID( CAccountOptionsManager.STRING_IDS.SID_LINK_EMAIL_HELP_TEXT );

		CController.resizeObject( m_pnlMain.gameObject );
	}

	// Update is called once per frame
	void Update()
	{
		// Polled every frame after a request. Accepted marks the account as registered and goes back
		// to character select; Rejected only stops waiting, so the user may submit again.
		if ( m_awaitingApproval == true )
		{
			NetworkManager.NetworkCommandStatus	currentStatus				= m_controller.m_networkManager.m_currentCommandStatus;

			if ( currentStatus == NetworkManager.NetworkCommandStatus.Accepted )
			{
				m_awaitingApproval	= false;
				m_controller.setEmailRegistered( true );
				m_mainMenu.SetNextPage( UIMainMenu.SIGNIN_PAGES.CharacterSelect );
			}
			else if ( currentStatus == NetworkManager.NetworkCommandStatus.Rejected )
			{
				m_awaitingApproval	= false;
			}
		}
	}

	/// <summary>
	/// Checks the fields, each failure with its alert: the password is needed to prove the account,
	/// the e-mail must be given, have a name and a domain around its '@', and match its confirmation.
	/// </summary>
	private bool CheckFields( string password, string email, string confirmEmail )
	{
		CAccountOptionsManager.STRING_IDS	title;
		CAccountOptionsManager.STRING_IDS	body;

		if ( password.Length <= 0 )
		{
			title	= CAccountOptionsManager.STRING_IDS.STRING_ID_LINK_EMAIL_ALERT_NO_PASS_TITLE;
			body	= CAccountOptionsManager.STRING_IDS.STRING_ID_LINK_EMAIL_ALERT_NO_PASS_BODY;
		}
		else if ( email.Length <= 0 )
		{
			title	= CAccountOptionsManager.STRING_IDS.STRING_ID_LINK_EMAIL_ALERT_NO_CHANGE_TITLE;
			body	= CAccountOptionsManager.STRING_IDS.STRING_ID_LINK_EMAIL_ALERT_NO_CHANGE_BODY;
		}
		else if ( email.IndexOf( '@' ) <= 0 || email.IndexOf( '.', email.IndexOf( '@' ) ) < 0 )
		{
			title	= CAccountOptionsManager.STRING_IDS.STRING_ID_LINK_EMAIL_ALERT_INVALID_EMAIL_TITLE;
			body	= CAccountOptionsManager.STRING_IDS.STRING_ID_LINK_EMAIL_ALERT_INVALID_EMAIL_BODY;
		}
		else if ( email != confirmEmail )
		{
			title	= CAccountOptionsManager.STRING_IDS.STRING_ID_LINK_EMAIL_ALERT_NO_MATCH_EMAIL_TITLE;
			body	= CAccountOptionsManager.STRING_IDS.STRING_ID_LINK_EMAIL_ALERT_NO_MATCH_EMAIL_BODY;
		}
		else
		{
			return true;
		}

		m_controller.CreateAlert( m_accountOptions.GetStringForID( title ), m_accountOptions.GetStringForID( body ) );
		return false;
	}

	/// <summary>
	/// Sends the link request on the network manager's connection; the page then polls the command
	/// status in Update.
	/// </summary>
	private void RegisterEmail()
	{
		string name			= m_txtName.GetComponent<UIInput>().value.Trim();
		string password		= m_txtPassword.GetComponent<UIInput>().value;
		string email		= m_txtEmail.GetComponent<UIInput>().value.Trim();
		string confirmEmail	= m_txtConfirmEmail.GetComponent<UIInput>().value.Trim();

		if ( !CheckFields( password, email, confirmEmail ) )
		{
			return;
		}

		CAccountOptionsAction	aAction	= new CAccountOptionsAction( m_controller, CAccountOptionsAction.ACCOUNT_ACTION.AA_LINK_EMAIL, name, password, null, email );
		m_controller.m_networkManager.SetAccountAction( aAction );
		m_controller.m_networkManager.PrepareToChangeAccountOptions();

		m_awaitingApproval	= true;
	}

	void GoBack()
	{
		m_mainMenu.SetNextPage( UIMainMenu.SIGNIN_PAGES.AccountOptions );
	}

	#region interface_methods
	public GameObject ButtonContainingObject
	{
		get
		{
			return gameObject;
		}
	}

	public void ButtonPressed( GameObject button )
	{
		if ( button == m_btnBack )
		{
			GoBack();
		}
		else if ( button == m_btnRegister )
		{
			RegisterEmail();
		}
	}

	public void SetFadeVal( float currentFade )
	{
		// Alpha never drops below 0.1, so the page stays faintly visible during a fade.
		if ( currentFade < 0.1f )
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
		Destroy( gameObject );
	}

	public float GetFadeVal()
	{
		if ( m_pnlMain != null )
		{
			return m_pnlMain.alpha;
		}
		else
		{
			return 1;
		}
	}

	public UIMainMenu.SIGNIN_PAGES GetPageType()
	{
		return m_pageType;
	}

	public void finishedTransition()
	{
	}

	public void enableCameras( bool enable )
	{
	}

	public void androidBackButton()
	{
		GoBack();
	}
	#endregion
}
