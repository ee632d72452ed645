using UnityEngine;

/// <summary>
/// Password-reset sub-page of the main menu. It sends the username and e-mail, then polls the
/// network status.
/// </summary>
class ResetPassword : MonoBehaviour, UIMainMenuSubPage, IButtonHandler
{
	//controller
	private CController m_controller;
	private UIMainMenu m_mainMenu;
	
	//----Items----
	//background object
	private GameObject m_pnlMain;
	
	//this goes over the logo to make it fade to obscurity
	private UIPanel m_fadingPanel;
	
	//Back button
	private GameObject m_btnBack;
	
	//password button
	private GameObject m_btnPassword;
	
	//email textbox
	private GameObject m_txtEmail;
	private GameObject m_txtUsername;
	
	//email variables
	internal static string m_email = string.Empty;
	internal static string m_username = string.Empty;
	internal static string m_emailString = string.Empty;
	internal static string m_usernameString = string.Empty;
	
	private bool m_awaitingApproval = false;
	
	void Start()
	{
		CUtilities.SetUpButtonManager(this);
		
		try
		{
			m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();
			m_mainMenu = GameObject.Find("UIMainMenu").GetComponent<UIMainMenu>();
			
			// m_mainMenu may be null if we got here as the result of some action outside of the normal sign in/option flow
			if (m_mainMenu != null)
			{
				m_mainMenu.SubpageOpened(this);
			}
		}
		catch(System.Exception e)
		{
			
		}
		m_email = string.Empty;
		m_username = string.Empty;
		m_pnlMain = GameObject.Find("UIResetPasswordPanel");
		m_fadingPanel = m_pnlMain.GetComponent<UIPanel>();
		if(m_fadingPanel != null)
		{
			// Starts at the lowest fade value that SetFadeVal allows.
			m_fadingPanel.alpha = 0.1f;	
		}
		m_btnBack = CUtilities.RecursiveFind(gameObject, "btn_back");
		m_btnPassword = GameObject.Find("btn_password");
		m_txtEmail = GameObject.Find("txtEmail");
		m_txtUsername = GameObject.Find("txtUsername");
		
		Resize();
	}

	/// <summary>
	/// Polls every frame after a request. On Accepted it goes to the main menu. On Fail it only
	/// stops waiting, so the user can try again.
	/// </summary>
	void Update ()
	{
		// Check if we are waiting for a response, and if we got one
		if(m_awaitingApproval)
		{
			NetworkManager.NetworkCommandStatus result = m_controller.m_networkManager.m_currentCommandStatus;
			if(result == NetworkManager.NetworkCommandStatus.Accepted)
			{
				m_awaitingApproval = false;
				// m_mainMenu must be set for this to work. It is null on a path that skips the
				// menu.
				m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.MainMenu);
			}
			else if(result == NetworkManager.NetworkCommandStatus.Rejected)
			{
				m_awaitingApproval = false;
			}
		}
	}
	
	//===============Resizing===================
	private void Resize()
	{
		SetScaling();
	}
	
	private void SetScaling()
	{
		CController.resizeObject(m_pnlMain);
	}
	//=========================================
	
	
	//================Networking===============
	private void resetPassword()
	{
		CAccountOptionsAction action = new CAccountOptionsAction(m_controller, CAccountOptionsAction.ACCOUNT_ACTION.AA_RESET_PASSWORD, 
			m_username, null, null, m_email);
		m_controller.m_networkManager.SetAccountAction(action);
		m_controller.m_networkManager.PrepareToChangeAccountOptions();
		m_awaitingApproval = true;
	}
	//=========================================
	
	//--- Button and Login functionality ---
	
	private bool OnSubmitEmail()
	{
		string str = m_txtEmail.GetComponent<UIInput>().value;
		
		if(str.Length <= 0)
			return false;
		
		m_emailString = str;
		return true;
	}
	
	private bool OnSubmitUsername()
	{
		string str = m_txtUsername.GetComponent<UIInput>().value;
		
		if(str.Length <= 0)
			return false;
		
		m_usernameString = str;
		return true;
	}
	
	private void GoBack()
	{
		if(m_mainMenu == null)
			return;
		
		if(m_mainMenu.m_previousOptionsPage == UIMainMenu.SIGNIN_PAGES.SignInOptions)
		{
			m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.SignInOptions);
		}
		else
		{
			m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.MainMenuOptions);
		}
	}
	
	public GameObject ButtonContainingObject
	{
	    get { return gameObject; }
	}

    public void ButtonPressed(GameObject button)
    {
		if(button == m_btnBack)
		{
			GoBack();
		}
		else if(button == m_btnPassword)
		{
			// Both fields must be non-empty. The e-mail is checked first, so when it is empty the
			// username is never read.
			if(OnSubmitEmail() && OnSubmitUsername())
			{
				m_username = m_usernameString;
				m_email = m_emailString;
				resetPassword();
			}
		}
    }
	
	//---------------------------------
	
	//-------------UIMainMenuSubPage support functions-------------
	
	//set the fading by altering the fading panel, which covers a logo on the screen
	public void SetFadeVal(float currentFade)
	{
		// The fade never goes below 0.1, so the panel never becomes fully transparent.
		if(currentFade < 0.1f)	currentFade = 0.1f;
		
		if(m_fadingPanel != null)
		{
			m_fadingPanel.alpha = currentFade;
		}
	}
	
	public void DestroySelf()
	{
		GameObject.Destroy(gameObject);
	}
	
	public UIMainMenu.SIGNIN_PAGES GetPageType()
	{
		return UIMainMenu.SIGNIN_PAGES.ResetPassword;
	}
	
	public float GetFadeVal()
	{
		if(m_fadingPanel != null)
			return(m_fadingPanel.alpha);
		
		// With no panel, the page reports itself as fully shown.
		return 1.0f;
	}
	
	//This is called by UIMainMenu in FixedUpdate once we have finished moving
	public void finishedTransition()
	{
	}
	
	//This is called by UIMainMenu in Update with the value of enable determining whether or not we want to enable or disable the cameras
	public void enableCameras(bool enable)
	{
	}

	public void androidBackButton()
	{
		GoBack();
	}
	//---------------------------------
}
