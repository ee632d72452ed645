/*
 * The main menu's sign-in page. On Start it looks up its child widgets by name, registers with
 * UIMainMenu and fills the username, password and remember toggle from the controller's saved
 * settings. Back and options presses ask UIMainMenu for another page. Sign-in runs Login, which
 * stores the entered credentials, resets the network manager's connection stage and asks it to
 * prepare a connection. The page starts at alpha 0, and its fade is set from outside through
 * SetFadeVal.
 */
using System;
using UnityEngine;

public class UISignIn : MonoBehaviour, UIMainMenuSubPage, IButtonHandler
{
    private GameObject m_btnBack ;
    private GameObject m_btnOptions ;
    private GameObject m_btnSignIn ;
    private GameObject m_btnSignInFacebook ;
    private GameObject m_imgTitle ;
    private GameObject m_inptUsername ;
    private GameObject m_inptPassword ;
    private GameObject m_chkRemember;
    private GameObject m_pnlMain ;
    private UIPanel m_fadingPanel;
	
    private CController  m_controller;
    private UIMainMenu m_mainMenu;
	
	
    GameObject IButtonHandler.ButtonContainingObject
    {
        get
        {
            return this.gameObject;
        }
    }
    /// <summary>
    /// Buttons are matched by reference against the objects found in Start, and any other button is
    /// ignored.
    /// </summary>
    void IButtonHandler.ButtonPressed(GameObject button)
    {
        if (button == m_btnBack)
        {
            this.GoBack();
        }
        else if (button == m_btnOptions)
        {
            m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.SignInOptions);
        }
        else if (button == m_btnSignIn)
        {
            this.Login(NetworkManager.POST_CONNECT_ACTION.PCON_ACT_LOGIN);
        }
    }
    // Use this for initialization
    void Start ()
    {
        CUtilities.SetUpButtonManager(this);
        m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btnBack");
        m_btnOptions = CUtilities.RecursiveFind(this.gameObject, "btnOptions");
        m_btnSignIn = CUtilities.RecursiveFind(this.gameObject, "btnSignIn");
        m_imgTitle = CUtilities.RecursiveFind(this.gameObject, "imgTitle");
        m_pnlMain = CUtilities.RecursiveFind(this.gameObject, "UISignInPanel");
        m_fadingPanel = m_pnlMain.GetComponent<UIPanel>();
        // The remember toggle is searched across the whole scene, not under this page.
        m_chkRemember = GameObject.Find("chkRememberPassword");
        m_inptUsername = CUtilities.RecursiveFind(this.gameObject, "inptUsername");
        m_inptPassword = CUtilities.RecursiveFind(this.gameObject, "inptPassword");


        // If UIMainMenu or ControllerObject is missing, the exception is swallowed. The page then
        // stays unregistered, and the later controller-dependent steps are skipped.
        try
        {
            m_mainMenu = GameObject.Find("UIMainMenu").GetComponent<UIMainMenu>();
            m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();
            if (m_mainMenu != null)
            {
                m_mainMenu.SubpageOpened(this);
            }
        }
        catch (System.Exception)
        {
			
        }
        this.resize();

        if (m_fadingPanel != null)
        {
            // Alpha 0 keeps the page hidden until SetFadeVal raises it.
            m_fadingPanel.alpha = 0;
        }
		
        if (m_controller != null)
        {
            if (m_controller.m_settings.GetLastLoginUserName() != null)
            {
        	    m_inptUsername.GetComponent<UIInput>().value = m_controller.m_settings.GetLastLoginUserName();
            }
            // The toggle mirrors the saved flag, so Login writes the same choice back unless the
            // user changes it.
            if(m_controller.m_settings.GetSavePassword())
            {
                m_inptPassword.GetComponent<UIInput>().value = m_controller.m_settings.GetLastLoginPassword();
                m_chkRemember.GetComponent<UIToggle>().value = true;
            }
            else
            {
                m_chkRemember.GetComponent<UIToggle>().value = false;
            }
        }
    }

    void Destroy()
    {
		// This call binds to Unity's static Object.Destroy(Object), not to the parameterless
		// method around it, and removes the whole page object.
		Destroy(this.gameObject);
    }

    private void resize()
    {
        CController.resizeObject(m_pnlMain);
    }

    //
    //	Update -
    //
    //	Obligatory Unity
    //
    void Update ()
    {

    }

    void GoBack()
    {
        m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.MainMenu);
    }
	
	private void Login(NetworkManager.POST_CONNECT_ACTION postConnectionAction)
	{
		// The username is lowercased before it is saved and sent, so "Alice" becomes "alice". The
		// password is kept exactly as typed.
		string username = m_inptUsername.GetComponent<UIInput>().value.ToLowerInvariant();
		string password = m_inptPassword.GetComponent<UIInput>().value;
		CUtilities.logDebug("main menu login");
		m_controller.m_settings.SetLastLoginUserName(username);
		m_controller.m_settings.SetLastLoginPassword(password);
		m_controller.m_settings.SetLastLoginType(0);
		m_controller.m_networkManager.m_connectionstage  = NetworkManager.NetworkConnectionStatus.CS_NotStarted;
		// All settings, including the remember flag, are written before PrepareConnection is
		// called with the requested post-connect action.
		m_controller.m_settings.SetSavePassword(m_chkRemember.GetComponent<UIToggle>().value);
		m_controller.m_networkManager.PrepareConnection(postConnectionAction);
	}

    public void SetFadeVal(float currentFade)
    {
        if (m_fadingPanel != null)
        {
            m_fadingPanel.alpha = currentFade;
        }
    }

    /// <summary>
    /// Without a panel, 1 is reported, so the page counts as fully visible.
    /// </summary>
    public float GetFadeVal()
    {
        if (m_fadingPanel != null)
        {
            return m_fadingPanel.alpha;
        } else
        {
            return 1.0f;
        }
    }

    public void DestroySelf()
    {
        Destroy();   
    }

    public UIMainMenu.SIGNIN_PAGES GetPageType()
    {
        return UIMainMenu.SIGNIN_PAGES.SignIn;
    }

    public void finishedTransition()
    {
    }


	public void enableCameras(bool enable)
	{	
	}

    /// <summary>
    /// The Android back key acts like the on-screen back button.
    /// </summary>
    public void androidBackButton()
    {
        GoBack();
    }
}
