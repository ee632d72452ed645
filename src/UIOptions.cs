/*
 * Drives an options screen inside the main menu. It shows account buttons picked by the page the
 * menu records as previous, and routes each button press to a main-menu page change or a panel
 * switch. It also runs a graphics panel where a stepped scroll bar picks a quality level. Start
 * finds child objects by name, reads the saved device-specification id from PlayerPrefs into
 * m_currentQuality, and registers with UIMainMenu. Dragging the bar sets m_changeToQuality and
 * enables Apply, and Apply writes the matching id to PlayerPrefs and asks the controller for a
 * confirmation popup. The fade methods let the main menu fade this page in and out.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Handles its own button clicks through IButtonHandler and acts as a main-menu subpage through
/// UIMainMenuSubPage.
/// </summary>
public class  UIOptions : MonoBehaviour, UIMainMenuSubPage, IButtonHandler
{
	private CController m_controller = null;
	
	private UIMainMenu m_mainMenu = null;
	
	/// <summary>
	/// Loaded from "account_options_text" in Start; the entry with id 3 becomes the warning popup's
	/// text.
	/// </summary>
	private List<CStringsForID> m_listStrings = new List<CStringsForID>();
	
	private GameObject m_pnlMain = null;
	private GameObject m_pnlOptions = null;

	private GameObject m_btnBack = null;
	private GameObject m_btnForgottenPassword = null;
	private GameObject m_btnRegisterAccount = null;
	private GameObject m_btnSignIn = null;
	private GameObject m_btnGraphics = null;
	private GameObject m_btnRegisterEmail = null;
	private GameObject m_btnChangeEmail = null;
	private GameObject m_btnChangePassword = null;
	
	private GameObject m_pnlWarningPopup = null;
	private GameObject m_btnRegisterNow=null;
	private GameObject m_btnContinueToSignIn = null;
	private GameObject m_lblWarning = null;
	
	private GameObject m_pnlGraphics = null;
	private GameObject m_btnGraphicsBack = null;
	
	private GameObject m_sbQualitySettings = null;
	
	private GameObject m_btnApply = null;
	private GameObject m_btnRestore = null;
	
	/// <summary>
	/// The level matching the value saved in PlayerPrefs, refreshed by checkQuality.
	/// </summary>
	private eQualitySettings m_currentQuality;
	/// <summary>
	/// The level the scroll bar points at; it differs from m_currentQuality only while a change is
	/// waiting to be applied, which is also when Apply is enabled.
	/// </summary>
	private eQualitySettings m_changeToQuality;
	
	private UILabel m_lblSelectedQuality = null;

	private UIPanel m_fadingPanel = null;

	/// <summary>
	/// Picks between the Change Email and Register Email buttons on the account-options layout.
	/// </summary>
	bool m_bRegistered = false;


	void Start ()
	{
		
		CUtilities.SetUpButtonManager(this);
		
		CStringsForID.ReadStringIDsIntoVector( m_listStrings, "account_options_text" );
		
		m_pnlMain = GameObject.Find("UIOptionsPanel");
		m_pnlOptions = GameObject.Find("Options");
		
		m_btnBack  = CUtilities.RecursiveFind(gameObject, "btnBack");
		m_btnForgottenPassword  = CUtilities.RecursiveFind(gameObject, "btnForgottenPassword");
		m_btnRegisterAccount  = CUtilities.RecursiveFind(gameObject, "btnRegisterAccount");
		m_btnSignIn  = CUtilities.RecursiveFind(gameObject, "btnSignIn");
		m_btnGraphics  = CUtilities.RecursiveFind(gameObject, "btnGraphics");
		
		m_btnChangeEmail = CUtilities.RecursiveFind(gameObject, "btnChangeEmail");
		m_btnChangePassword  = CUtilities.RecursiveFind(gameObject, "btnChangePassword");
		m_btnRegisterEmail  = CUtilities.RecursiveFind(gameObject, "btnRegisterEmail");
		
		GameObject fadingPanelGameObject = CUtilities.RecursiveFind(gameObject, "UIOptionsPanel");
		// The panel starts fully transparent, and the main menu raises its alpha through
		// SetFadeVal.
		m_fadingPanel = fadingPanelGameObject.GetComponent<UIPanel>();
		
		if (m_fadingPanel != null)
		{
			m_fadingPanel.alpha = 0.0f;
		}
		
		m_pnlWarningPopup = CUtilities.RecursiveFind(gameObject, "WarningPopup");
		// The popup's buttons and label are looked up only inside the popup; if it is absent they
		// stay null.
		if (m_pnlWarningPopup != null)
		{
			m_btnRegisterNow = CUtilities.RecursiveFind(m_pnlWarningPopup, "btnRegisterNow");
			m_btnContinueToSignIn = CUtilities.RecursiveFind(m_pnlWarningPopup, "btnContinue");
			m_lblWarning = CUtilities.RecursiveFind(m_pnlWarningPopup, "lblWarning");
		}
		
		// The popup stays hidden until Sign In is pressed while a guest pass is stored.
		enableWarningPanel(false);
		
		
		setWarningLabelString(CStringsForID.GetStringForID(m_listStrings,3));
		
		m_pnlGraphics  = CUtilities.RecursiveFind(gameObject, "Graphics");
		m_btnGraphicsBack = CUtilities.RecursiveFind(gameObject, "btnGraphicsBack");
		
		m_sbQualitySettings = CUtilities.RecursiveFind(gameObject, "sbQualitySetting");
		UIScrollBar qualityScrollBar = m_sbQualitySettings.GetComponent<UIScrollBar>();
		// The handler runs only when a drag ends, so the chosen level is worked out once per drag.
		qualityScrollBar.onDragFinished += QualitySettingsChanged;
		
		m_btnApply = CUtilities.RecursiveFind(gameObject, "btnApply");
		m_btnRestore = CUtilities.RecursiveFind(gameObject, "btnRestore");
		
		m_lblSelectedQuality = CUtilities.RecursiveFind(gameObject, "lblSelectedQuality").GetComponent<UILabel>();
		
		enableGraphicsPanel(false);
		
		// This must come after the label lookup above, because checkQuality writes the label text.
		checkQuality();
		
		setUpForQuality(m_currentQuality);
		
		// A saved value that matches no profile leaves Restore disabled.
		if (m_currentQuality == eQualitySettings.CUSTOM)
		{
			enableRestoreButton(false);
		}
		
		// Starting with both values equal keeps Apply off and stops Graphics Back from reporting
		// unsaved changes.
		m_changeToQuality = m_currentQuality;
		
		enableApplyButton(false);
		
		
		// Any exception from these lookups is caught and ignored here.
		try
		{
			m_mainMenu = GameObject.Find("UIMainMenu").GetComponent<UIMainMenu>();
			// Registers this page with the main menu as its options page.
			m_mainMenu.m_optionsPage = this;
			m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();
			m_bRegistered = m_controller.getEmailRegistered();
		}
		catch (System.Exception)
		{
			
		}
		
		// Three layouts. SignInOptions shows Create Account and Forgotten Password. AccountOptions
		// shows Change Password plus Change Email or Register Email, chosen by m_bRegistered. Any
		// other previous page shows Sign In and Register Account. Graphics is shown in every case.
		if (m_mainMenu.m_previousOptionsPage == UIMainMenu.SIGNIN_PAGES.SignInOptions)
		{
			m_btnSignIn.SetActive(false);
			m_btnRegisterAccount.SetActive(true);
			m_btnRegisterAccount.GetComponentInChildren<UILabel>().text = "Create Account";
			m_btnForgottenPassword.SetActive(true);
			m_btnChangePassword.SetActive(false);
			m_btnChangeEmail.SetActive(false);
			m_btnRegisterEmail.SetActive(false);
			m_btnGraphics.SetActive(true);
		}
		else if (m_mainMenu.m_previousOptionsPage == UIMainMenu.SIGNIN_PAGES.AccountOptions)
		{
			m_btnSignIn.SetActive(false);
			m_btnRegisterAccount.SetActive(false);
			m_btnForgottenPassword.SetActive(false);
			m_btnChangePassword.SetActive(true);
			m_btnGraphics.SetActive(true);
			
			if (m_bRegistered)
			{
				m_btnChangeEmail.SetActive(true);
				m_btnRegisterEmail.SetActive(false);
			}
			else
			{
				m_btnChangeEmail.SetActive(false);
				m_btnRegisterEmail.SetActive(true);
			}
		}
		else
		{
			m_btnSignIn.SetActive(true);
			m_btnRegisterAccount.SetActive(true);
			m_btnRegisterAccount.GetComponentInChildren<UILabel>().text = "Register Account";
			m_btnForgottenPassword.SetActive(false);
			m_btnChangePassword.SetActive(false);
			m_btnChangeEmail.SetActive(false);
			m_btnRegisterEmail.SetActive(false);
			m_btnGraphics.SetActive(true);
		}
		
		// The menu is told the page is open only after the button layout is set; the panel is
		// resized last.
		m_mainMenu.SubpageOpened( this );
		
		resize();
	}
	
	private void resize()
	{
		CController.resizeObject(m_pnlMain);
	}
	
	// Update is called once per frame
	void Update ()
	{

	}
	
	private void enableWarningPanel(bool enable)
	{
		m_pnlWarningPopup.SetActive(enable);
	}
	
	private void enableOptionsPanel(bool enable)
	{
		m_pnlOptions.SetActive(enable);
	}
	
	private void enableGraphicsPanel(bool enable)
	{
		m_pnlGraphics.SetActive(enable);
	}
	
	private void setWarningLabelString(string warningText)
	{
		m_lblWarning.GetComponent<UILabel>().text = warningText;
	}
	
	private void checkQuality()
	{
		// PlayerPrefs.GetInt returns 0 when the key is missing. The value is compared with the id
		// of each device profile in turn, and a value matching none of them becomes CUSTOM.
		int currentSetting = PlayerPrefs.GetInt("SAVED_DEVICE_SPECIFICATION");
		
		if (currentSetting == CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.low))
		{
			m_currentQuality = eQualitySettings.FASTEST;
		}
		else if (currentSetting == CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.lowish))
		{
			m_currentQuality = eQualitySettings.FAST;
		}
		else if (currentSetting == CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.medium))
		{
			m_currentQuality = eQualitySettings.GOOD;
		}
		else if (currentSetting == CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.highish))
		{
			m_currentQuality = eQualitySettings.GREAT;
		}
		else if (currentSetting == CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.high))
		{
			m_currentQuality = eQualitySettings.BEST;
		}
		else
		{
			m_currentQuality = eQualitySettings.CUSTOM;
		}
		
		{
			// Builds the label from the enum name. For example, GOOD becomes "good", is split into
			// "G" and "ood", and yields "Selected Quality : Good".
			string newText = "Selected Quality : ";
			String qualityText = m_currentQuality.ToString();
			qualityText = qualityText.ToLower();
			string first = qualityText.Substring(0,1);
			qualityText = qualityText.Substring(1);
			first = first.ToUpperInvariant();
			newText += first + qualityText;
			
			m_lblSelectedQuality.text = newText;
		}
	}
	
	/// <summary>
	/// Inverse of the mapping in checkQuality. CUSTOM, or any other value, gives -1, and
	/// GraphicsQualityChanged stores that result unchanged.
	/// </summary>
	private int GetSelectedQualityLevel()
	{
		if (m_changeToQuality == eQualitySettings.BEST)
		{
			return CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.high);
		}
		else if (m_changeToQuality == eQualitySettings.GREAT)
		{
			return CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.highish);
		}
		else if (m_changeToQuality == eQualitySettings.GOOD)
		{
			return CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.medium);
		}
		else if (m_changeToQuality == eQualitySettings.FAST)
		{
			return CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.lowish);
		}
		else if (m_changeToQuality == eQualitySettings.FASTEST)
		{
			return CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.low);
		}
	
		return -1;
	}
	
	private void setUpForQuality(eQualitySettings in_settings)
	{
		// CUSTOM has no bar position of its own, so the bar is parked at the midpoint.
		if (in_settings == eQualitySettings.CUSTOM)
		{
			m_sbQualitySettings.GetComponent<UIScrollBar>().value = 0.5f;
		}
		else
		{
			// Uses the enum's numeric value as a step number; see CalculateQualitySettingScroll.
			m_sbQualitySettings.GetComponent<UIScrollBar>().value = CalculateQualitySettingScroll((int)in_settings);
		}
		
		
	}
	
	private void QualitySettingsChanged()
	{
		float currentVal = m_sbQualitySettings.GetComponent<UIScrollBar>().value;
		float numSteps = m_sbQualitySettings.GetComponent<UIScrollBar>().numberOfSteps;
		
		// Turns the bar value back into a step number. With 5 steps the step width is 0.25, so a
		// value of 0.5 gives 0.5 / 0.25 + 1 = 3. The cast truncates, so it does not round to the
		// nearest step. This step number is then cast to eQualitySettings.
		float stepWidth = 1.0f / (numSteps - 1.0f);
		
		int closestStep = (int)((currentVal / stepWidth)+ 1);
		
		// Dragging back to the saved level disables Apply again and drops the pending change.
		if ( closestStep != (int)m_currentQuality)
		{
			m_changeToQuality = (eQualitySettings)closestStep;
			
			enableApplyButton(true);
		}
		else
		{
			enableApplyButton(false);
			m_changeToQuality = m_currentQuality;
		}
		
		ChangeSelectedQualityLabel();
	}
	
	private void ChangeSelectedQualityLabel()
	{
		string newText = "Selected Quality : ";
		String qualityText = m_changeToQuality.ToString();
		qualityText = qualityText.ToLower();
		string first = qualityText.Substring(0,1);
		qualityText = qualityText.Substring(1);
		first = first.ToUpperInvariant();
		newText += first + qualityText;
		
		m_lblSelectedQuality.text = newText;
	}
	
	private void enableApplyButton(bool enable)
	{
		m_btnApply.GetComponent<UIButton>().isEnabled = enable;
		m_btnApply.GetComponent<UIButton>().UpdateColor(enable, true);
	}
	
	private void enableRestoreButton(bool enable)
	{
		m_btnRestore.GetComponent<UIButton>().isEnabled = enable;
		m_btnRestore.GetComponent<UIButton>().UpdateColor(enable, true);
	}
	
	/// <summary>
	/// Maps a step number to a bar position in the range 0 to 1. With 5 steps, step 1 gives 0, step
	/// 3 gives (3 - 1) * 0.25 = 0.5, and step 5 gives 1.
	/// </summary>
	private float CalculateQualitySettingScroll(int settingWanted)
	{
		float numSteps = m_sbQualitySettings.GetComponent<UIScrollBar>().numberOfSteps;
		float stepWidth = 1.0f / (numSteps - 1.0f);
		
		float returnVal = (settingWanted - 1) * stepWidth;
		
		return returnVal;
	}
	
	/// <summary>
	/// Writes the id for m_changeToQuality to PlayerPrefs and removes any queued
	/// POPUP_GRAPHICS_RESTART popup. It then sets both distances to -1 and re-reads the saved
	/// value, so m_currentQuality and the label match what was stored.
	/// </summary>
	internal void GraphicsQualityChanged()
	{
		int newLevel = GetSelectedQualityLevel();
			
		PlayerPrefs.SetInt("SAVED_DEVICE_SPECIFICATION", newLevel);
		
		m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART);
		
		m_controller.m_settings.SetDrawDistance(-1);
		m_controller.m_settings.SetDetailDistance(-1);
		
		checkQuality();
	}
	
	/// <summary>
	/// Only queues the confirmation popup; the new level has already been stored by the time Apply
	/// calls this.
	/// </summary>
	internal void GraphicsQualityApply()
	{
		m_controller.AddConfirmPopup("Celtic Heroes must close for these changes to take effect. Are you sure you want to proceed?", PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 0, -1);
		
	}
	
	internal void backOutOfGraphicsPanel()
	{
		enableGraphicsPanel(false);
		enableOptionsPanel(true);
	}
	
	internal void restoreSettingsToDefault()
	{
		m_controller.ResetQualityToDefault();
	}
	
	internal void requestRestoreSettingsToDefault()
	{
		// Same message and popup type as GraphicsQualityApply; only the trailing arguments differ,
		// 1, 0, 1 here against -1, 0, -1 there.
		m_controller.AddConfirmPopup("Celtic Heroes must close for these changes to take effect. Are you sure you want to proceed?", PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, 1, 0, 1);
	}
	
	/// <summary>
	/// Returns to the page this options screen was opened from: SignInOptions leads to SignIn,
	/// AccountOptions to CharacterSelect, and anything else to MainMenu.
	/// </summary>
	private void GoBack()
	{
		if (m_mainMenu.m_previousOptionsPage == UIMainMenu.SIGNIN_PAGES.SignInOptions)
		{
			m_mainMenu.SetNextPage( UIMainMenu.SIGNIN_PAGES.SignIn);
		}
		else if (m_mainMenu.m_previousOptionsPage == UIMainMenu.SIGNIN_PAGES.AccountOptions)
		{
			m_mainMenu.SetNextPage( UIMainMenu.SIGNIN_PAGES.CharacterSelect);
		}
		else
		{
			m_mainMenu.SetNextPage( UIMainMenu.SIGNIN_PAGES.MainMenu);
		}
	}
	
	public GameObject ButtonContainingObject
	{
		get{ return gameObject; }
	}
	
	/// <summary>
	/// Matches the pressed object by reference against the cached buttons; a button that matches
	/// none of them is ignored.
	/// </summary>
	public void ButtonPressed(GameObject button)
	{
		if (button == m_btnBack)
		{
			GoBack();
		}
		else if (button == m_btnForgottenPassword)
		{
			m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.ResetPassword);
		}
		else if (button == m_btnRegisterAccount)
		{
			m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.RegisterAccount);
		}
		else if (button == m_btnSignIn)
		{
			// With a guest pass stored, the warning popup replaces the options panel. From there
			// the user can continue to SignIn or go to RegisterAccount.
			if (m_controller.m_settings.GetGuestPass() != string.Empty)
			{
				enableWarningPanel(true);
				enableOptionsPanel(false);
			}
			else
			{
				m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.SignIn);
			}
		}
		else if (button == m_btnRegisterEmail)
		{
			m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.RegisterEmail);
		}
		else if (button == m_btnChangeEmail)
		{
			m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.ChangeEmail);
		}
		else if (button == m_btnChangePassword)
		{
			m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.ChangePassword);
		}
		else if (button == m_btnContinueToSignIn)
		{
			m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.SignIn);
		}
		else if (button == m_btnRegisterNow)
		{
			m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.RegisterAccount);
		}
		else if (button == m_btnGraphics)
		{
			enableGraphicsPanel(true);
			enableOptionsPanel(false);
		}
		else if (button == m_btnGraphicsBack)
		{
			// Pending unapplied changes raise a confirmation popup instead of leaving the graphics
			// panel.
			if (m_changeToQuality != m_currentQuality)
			{
				m_controller.AddConfirmPopup("You have unsaved changes to your settings. Do you wish to apply them now?", PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 0, -1);
			}
			else
			{
				backOutOfGraphicsPanel();
			}
		}
		else if (button == m_btnApply)
		{
			// Saving comes before the popup, so the new level is already written to PlayerPrefs
			// while the user sees the confirmation.
			GraphicsQualityChanged();
			GraphicsQualityApply();
		}
		else if (button == m_btnRestore)
		{
			requestRestoreSettingsToDefault();
		}
	}
	
	#region UIMainMenuSubPage functions
	public void SetFadeVal(float currentFade)
	{
		// Clamps the alpha to at least 0.1. For example, a fade of 0.05 is drawn at 0.1, so the
		// page never goes fully invisible through this call.
		if (currentFade < 0.1f)
		{
			currentFade = 0.1f;
		}
		
		if (m_fadingPanel != null)
		{
			m_fadingPanel.alpha = currentFade;
		}
	}
	
	public float GetFadeVal()
	{
		// With no panel the page reports itself as fully visible.
		if (m_fadingPanel != null)
		{
			return m_fadingPanel.alpha;
		}
		else
		{
			return 1.0f;
		}
	}
	
	public void DestroySelf()
	{
		// Destroys the whole page object, not just this component.
		UnityEngine.Object.Destroy(this.gameObject);
	}
	
	public UIMainMenu.SIGNIN_PAGES GetPageType() 
	{
		// SignInOptions and AccountOptions report themselves; every other page gives
		// MainMenuOptions.
		if (m_mainMenu.m_previousOptionsPage == UIMainMenu.SIGNIN_PAGES.SignInOptions)
		{
			return UIMainMenu.SIGNIN_PAGES.SignInOptions;
		}
		else if (m_mainMenu.m_previousOptionsPage == UIMainMenu.SIGNIN_PAGES.AccountOptions)
		{
			return UIMainMenu.SIGNIN_PAGES.AccountOptions;
		}
		
		return UIMainMenu.SIGNIN_PAGES.MainMenuOptions;
		
	}
	
	public void finishedTransition()
	{
		
	}
	
	public void enableCameras(bool enable)
	{
		
	}
	#endregion
	
	/// <summary>
	/// The hardware back button behaves the same as the on-screen Back button.
	/// </summary>
	public void androidBackButton()
	{
		GoBack();
	}
}
