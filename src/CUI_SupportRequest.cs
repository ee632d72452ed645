/*
 * Drives the in-game support request screen. On wake it looks up its buttons, labels and camera,
 * registers itself with the game controller, scales its widgets, turns its camera on and reports
 * the Support screen as loaded. Button presses arrive through the button-handler interface. Back
 * re-enables the HUD switch camera and returns to the game screen. Send checks both input fields
 * and, only if both hold text, passes the stored subject and body to the network manager.
 */
using UnityEngine;

class CUI_SupportRequest : MonoBehaviour, IButtonHandler{

	Camera m_supportRequestCamera;
	GameObject m_btnBack;
	GameObject m_btnSend;
	GameObject m_lblMain;
	GameObject m_lblSubject;
	GameObject m_imgTitle;
	CGame m_game;
	
	GameObject IButtonHandler.ButtonContainingObject{
        get{return this.gameObject;}
    }
	
	/// <summary>
	/// Static, so the last accepted subject and body are shared by all instances and outlive this
	/// screen; sendRequest reads these rather than the input fields.
	/// </summary>
	internal static string m_subject = string.Empty;
	internal static string m_main = string.Empty;
	
	void IButtonHandler.ButtonPressed(GameObject button){
		if (button == m_btnBack){
			this.m_game.m_hud.m_SwitchHud.m_SwitchCamera.enabled = true;
			m_game.setNextScreen(CGame.GameScreen.Game);
		}else if (button == m_btnSend){
			// checkMain runs first and && short-circuits, so with an empty body the subject is
			// never checked and only one prompt appears in the chat box.
			if (checkMain() && checkSubject()){
				sendRequest();
			}
			
			
			
		}
		
	}
	
	void Awake(){
		CUtilities.SetUpButtonManager(this);
		
		m_supportRequestCamera = CUtilities.RecursiveFind(this.gameObject, "SupportRequestCamera").GetComponent<Camera>();
		m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btnBack");
		m_btnSend = GameObject.Find("btnSend");
		m_lblMain = GameObject.Find("lblMain");
		m_lblSubject = GameObject.Find("lblSubject");
		m_imgTitle = CUtilities.RecursiveFind(this.gameObject, "imgTitle");
		
		try{
			m_game = GameObject.Find("GameController").GetComponent<CGame>();
			m_game.m_UI_IG_SupportRequest = this;}
		catch (System.Exception e){
			CUtilities.logDebug(e.Message + e.StackTrace);
		}
		
		resize();
		EnableCameras();
		
		m_game.screenFinishedLoading(global::CGame.GameScreen.Support);
		
	}
	
	void EnableCameras()
	{
		m_supportRequestCamera.enabled = true;
	}
	
	private void resize()
	{
		CController.resizeObject(m_btnBack);
		CController.resizeObject(m_btnSend);
		CController.resizeObject(m_lblSubject);
		CController.resizeObject(m_lblMain);
	}
	
	void Update(){}
	
	internal bool checkSubject(){
		string temp = m_lblSubject.GetComponent<UIInput>().value;
		if (string.IsNullOrEmpty(temp)){
			m_game.AddLine("Please enter a subject.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
			return false;
		}
		// Stored only once the field is known to hold text, so an empty entry never replaces an
		// earlier accepted subject.
		m_subject = temp;
		return true;
	}
	
	internal bool checkMain(){
		string temp = m_lblMain.GetComponent<UIInput>().value;
		if (string.IsNullOrEmpty(temp)){
			m_game.AddLine("Please enter information about your issue.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
			return false;
		}
		m_main = temp;
		return true;
	}
	
	internal void sendRequest(){
		m_game.m_controller.m_networkManager.sendSupportRequest(m_subject, m_main);
	}
}
