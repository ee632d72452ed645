/*
 * Runs the character select page of the main menu. It asks the controller's network manager for
 * the character list and builds one CCharacter per filled slot. It shows a strip of five slot
 * buttons, each with its own small camera and model, and loads the selected character as a large
 * model in the zone scene. PageOpening sets the loading flags, and UpdateCharacterSelectPage or
 * setCharacterData clears them when the list arrives. Update then calls ActivateCharacters and
 * tells UIMainMenu the subpage is open. Zoom only moves the camera after finishedTransition has
 * run, and a delete is sent only after the delete button is held for three seconds.
 */
using UnityEngine;

class CharacterSelect : MonoBehaviour, UIMainMenuSubPage
{
	/// <summary>
	/// Number of slot buttons on screen at once; it sizes every per-slot array below and bounds the
	/// slot loops in Start, SetUpCharactersFromPosition, SetFadeVal and buttonPressed.
	/// </summary>
	const int CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE = 5;
	
	// controller
	CController			m_controller;
	
	// variables about character selected
	bool m_loadingCharacterList;
	/// <summary>
	/// Set once the character list has been stored; while m_loadingCharacterList is false and this
	/// is true, Update raises m_readyForTransition every frame.
	/// </summary>
	bool m_dataRetrieved;
	bool m_readyForTransition;
	CCharacter m_displayedCharacter;
	/// <summary>
	/// Index into m_characterData of the chosen slot; SelectCharacter only stores indices below the
	/// real slot count, so buy slots never become the selection.
	/// </summary>
	int m_selectedCharacterNumber;
	/// <summary>
	/// Built in setCharacterData with one entry per real slot, at the same index as
	/// m_characterData; empty slots hold null.
	/// </summary>
	CCharacter[] m_characterModels;
	CCharacterData[] m_characterData;
	int m_numberOfCharacterSlots;
	/// <summary>
	/// Set to one past the highest filled slot, not a plain count: with slots [A, null, B] it
	/// becomes 3.
	/// </summary>
	int m_numberOfCreatedCharacters;
	/// <summary>
	/// Locked slots drawn after the real ones to offer purchase; the strip wraps over real plus buy
	/// slots.
	/// </summary>
	int m_numberOfBuySlots;
	/// <summary>
	/// Slot index shown in the leftmost of the five buttons, written at the end of
	/// SetUpCharactersFromPosition.
	/// </summary>
	int m_firstCharacter;
	GameObject m_lblHeadings;
	UILabel m_lblArea;
	UILabel m_lblLevelClass;
	UILabel m_lblName;
	
	CResourceManager m_texManager;
	
	// gui buttons
	GameObject m_btnPlay;
	GameObject m_btnCreate;
	GameObject m_btnLeft;
	GameObject m_btnRight;
	GameObject m_btnBack;
	GameObject m_btnZoom;
	GameObject m_btnWorldSelect;
	UILabel m_lblWorld;
	GameObject m_btnOptions;
	GameObject m_detailsRoot;
	GameObject m_rootObject;
	UITexture         m_imgBackdrop;
	
	GameObject m_lblDeleteCharInfo;
	GameObject m_inptDeleteCharacter;
	
	UIMainMenu m_mainMenuLink;
	bool m_cameraMoved;
	
	// the type of register popup
	enum REGISTER_POPUP_TYPE
	{
		NotDefined,
		EngagedPlayer,
		OptionsAttempt
	};
	/// <summary>
	/// Minimum gap, in seconds from SystemcurrentTimeSeconds, between two automatic register
	/// prompts; the time of the last prompt is kept on the controller, not here.
	/// </summary>
	internal static double TIME_BETWEEN_REGISTER_PROMPTS_SEC = 12600; // 3.5 hours
	
	// the engage player popup window and associated components
	GameObject m_EngagedPlayerPopup;
	UILabel m_lblRegister;
	GameObject m_pnlEngagedRegister;
	GameObject m_btnScreenPress;
	GameObject m_btnRegisterLater;
	GameObject m_btnRegisterNow;
	
	/// <summary>
	/// Variation number (1 to 3) last started by the idle logic in Update; a repeat roll of the
	/// same number falls back to the plain stand.
	/// </summary>
	protected int m_lastStandVariationPlayed;
	protected bool m_bIdleAnimating;
	
	// whether this page active
	bool m_pageActive;
	
	// the popup strings
	System.Collections.Generic.List<CStringsForID> m_popupMessages = new System.Collections.Generic.List<CStringsForID>();
		
	// the delete character screen and associated components
	GameObject m_DeleteCharacterPopup;
	GameObject m_pnlDeleteCharacter;
	GameObject m_btnOffDeleteScreenPress;
	GameObject m_btnDeleteBack;
	GameObject m_btnDeleteCharacter;
	GameObject m_lblDeleteName;
	/// <summary>
	/// Time at which a held delete press counts as confirmed; OnPress sets it to now plus three
	/// seconds.
	/// </summary>
	private double m_timerFinishTime = -1;
	bool m_bDeletePressed;
	
	// cameras
	GameObject m_2DUICamera;
	GameObject m_PlayerCamera;
	
	// stops user pressing buttons
	bool m_waitingForDeleteReply;
	
	/// <summary>
	/// Threshold for the idle counter divided by 100; after each idle roll it is re-drawn between
	/// 10 and 19.
	/// </summary>
	protected float m_idleStandCondition = 20.0f;
	
	GameObject CamTestTex;
	
	UIPanel m_panel;
	
	UISprite[] m_btnCharBackground = new UISprite[CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE];	
	
	GameObject[] m_btnCharBack = new GameObject[CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE];
	UISprite[] m_btnCharBackSprite = new UISprite[CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE];	
	GameObject[] m_btnCharDelete = new GameObject[CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE];
	// cameras for each character
	GameObject[] m_objCharCameras = new GameObject[CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE];
	Camera[] m_charCameras = new Camera[CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE];
	// button for each character
	GameObject[] m_btnChars = new GameObject[CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE];		
	
	/// <summary>
	/// Fixed scene position of the large displayed character; also the point the camera zooms
	/// toward in setDisplayedCharacterScale.
	/// </summary>
	Vector3 m_charPos = new Vector3(399.1218f, 2.612533f, -168.0556f);
	float m_charAngle = 87.57497f;
	
	/// <summary>
	/// Target distance from camera to character; input changes this, and setDisplayedCharacterScale
	/// moves m_currentZoom toward it at a capped speed.
	/// </summary>
	public float m_desiredZoom = 7.695766f;
	float m_currentZoom = 7.695766f;
    public const float MAX_ZOOM = 9.786605f;
    public const float MIN_ZOOM = 4.152665f;
	/// <summary>
	/// Camera height currently applied; it eases toward m_desiredYoffset, which testZoomBounds
	/// derives from the zoom.
	/// </summary>
	float m_yoffset = 3;
	public float m_desiredYoffset = 3;
    public const float MIN_Y = 3.944287f;
	
	/// <summary>
	/// Setting this also turns all page cameras on or off through enableCameras, and Update does
	/// nothing while it is false.
	/// </summary>
	internal bool PageActive
	{
		get
		{
			return m_pageActive;
		}
		set
		{
			m_pageActive = value;
			enableCameras(value);
		}
	}
	
	// called just before leaving the page
	internal void PageClosing()
	{
		// Models are destroyed before the page goes inactive, and the transition flag is cleared
		// so Update stops moving the camera until finishedTransition runs again.
		clearDown();
		PageActive = false;
	
		m_transistionComplete = false;

	}
	
	// called when the page is opened
	internal void PageOpening()
	{
		// m_controller stays null if Start failed to find the controller object, and then opening
		// the page does nothing.
		if(m_controller != null)
		{
			PageActive = true;
			m_cameraMoved = false;
			m_readyForTransition = false;
			m_loadingCharacterList = true;
			m_dataRetrieved = false;
		
			// The reply is picked up either by polling in UpdateCharacterSelectPage or by
			// setCharacterData; both clear m_loadingCharacterList and set m_dataRetrieved.
			m_controller.m_networkManager.requestCharacterList();
			m_loadingCharacterList = true;
			m_dataRetrieved = false;
			
			// Guest accounts (no remembered login name) that must register are prompted at most
			// once per TIME_BETWEEN_REGISTER_PROMPTS_SEC; any other account gets the popup hidden.
			if(m_controller.m_settings.GetLastLoginUserName() == string.Empty && m_controller.m_settings.GetGuestRegisterRequired())
			{
				double lastTimeRequestSent = m_controller.SystemcurrentTimeSeconds();
				// For example, with the last prompt at 1000 s and now 14000 s, the gap of 13000
				// exceeds 12600, so the popup shows and 14000 is stored as the new prompt time.
				if(lastTimeRequestSent - m_controller.m_lastRegisterRequestTime > TIME_BETWEEN_REGISTER_PROMPTS_SEC)
				{
					showEngagedPlayerPopup(true, REGISTER_POPUP_TYPE.EngagedPlayer);
					m_controller.m_lastRegisterRequestTime = lastTimeRequestSent;
				}
			}
			else
				showEngagedPlayerPopup(false, REGISTER_POPUP_TYPE.NotDefined);
			
			// SelectCharacter and the Update transition step need this link; it is filled lazily
			// in case Start ran before the controller had its main menu.
			if(m_mainMenuLink == null)
				m_mainMenuLink = m_controller.m_uiMainMenu;
			if(m_lblWorld != null && m_controller.m_networkManager != null && m_controller.m_networkManager.m_currentWorld != null)
			{
				m_lblWorld.text = m_controller.m_networkManager.m_currentWorld.GetName();
			}
			
			// Falls back to a scene-wide search when the cached heading object is missing.
			if(m_lblHeadings != null)
			{
				((UILabel) m_lblHeadings.transform.Find("lblTitle").GetComponent<UILabel>()).text = "Character Select";
			}
			else
			{
				((UILabel) GameObject.Find("lblHeadings").transform.Find("lblTitle").GetComponent<UILabel>()).text = "Character Select";
			}			
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		// These lookups go by scene object name, so renaming any of these objects in the scene
		// breaks the page at start-up.
		m_lblHeadings = GameObject.Find("labelHeadings");
		m_lblArea = GameObject.Find("lblArea").GetComponent<UILabel>();
		m_lblName = GameObject.Find("lblName").GetComponent<UILabel>();
		m_lblLevelClass = GameObject.Find("lblLevelClass").GetComponent<UILabel>();
			
		m_btnPlay = CUtilities.RecursiveFind(gameObject, "btnPlay");
		m_btnCreate = GameObject.Find("btnCreate");
		m_btnLeft = GameObject.Find("btnLeftArrow");
		m_btnRight = GameObject.Find("btnRightArrow");
		m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
		m_btnZoom = GameObject.Find("btnZoom");
		m_detailsRoot = GameObject.Find("detailsRoot");
		m_btnWorldSelect = GameObject.Find("btnWorldSelect");
		m_lblWorld = CUtilities.RecursiveFind(m_btnWorldSelect, "lblWorld").GetComponent<UILabel>();
		m_btnOptions = CUtilities.RecursiveFind(gameObject, "btnOptions");
		
		// engaged players popup
		m_EngagedPlayerPopup = CUtilities.RecursiveFind(gameObject, "EngagedPlayerPopup");
		CStringsForID.ReadStringIDsIntoVector(m_popupMessages, "character_select_popup_messages");
		m_lblRegister = (UILabel) CUtilities.RecursiveFind(m_EngagedPlayerPopup, "lblRegister").GetComponent<UILabel>();
		m_pnlEngagedRegister = CUtilities.RecursiveFind(m_EngagedPlayerPopup, "pnlEngagedRegister");
		m_btnScreenPress = CUtilities.RecursiveFind(m_EngagedPlayerPopup, "btnOffScreenPress");
		
		// make sure popup screenpress is the size of the screen
		BoxCollider col = m_btnScreenPress.GetComponent<BoxCollider>();
		// Stretches the off-screen press button over the whole screen, so a press anywhere outside
		// the popup lands on it and buttonPressed ignores it.
		if(col != null)
		{
			Vector3 colSize = col.size;
			colSize.x = Screen.width;
			colSize.y = Screen.height;
			col.size = colSize;
		}
		
		m_btnRegisterLater = CUtilities.RecursiveFind(m_EngagedPlayerPopup, "btnRegisterLater");
		m_btnRegisterNow = CUtilities.RecursiveFind(m_EngagedPlayerPopup, "btnRegisterNow");
		
		// cameras
		m_PlayerCamera = GameObject.Find("ZoneRoot/Cameras/Camera_Movement");
		
		// delete character screen components
		m_DeleteCharacterPopup = CUtilities.RecursiveFind(gameObject, "DeleteCharacterPopup");
		m_pnlDeleteCharacter = CUtilities.RecursiveFind(m_DeleteCharacterPopup, "pnlDeleteCharacter");
		m_btnOffDeleteScreenPress = CUtilities.RecursiveFind(m_DeleteCharacterPopup, "btnOffDeleteScreenPress");
		m_btnDeleteBack = CUtilities.RecursiveFind(m_DeleteCharacterPopup, "btnDeleteBack");
		m_btnDeleteCharacter = CUtilities.RecursiveFind(m_DeleteCharacterPopup, "btnDelete");
		m_lblDeleteName = CUtilities.RecursiveFind(m_DeleteCharacterPopup, "lblDeleteName");
		// The delete button reports press and release to OnPress; the hold-to-delete timing runs
		// from there.
		UIEventListener.Get(m_btnDeleteCharacter).onPress += OnPress;
		
		GameObject objPanel = CUtilities.RecursiveFind(gameObject, "Panel");
        m_panel = objPanel.GetComponent<UIPanel>();
		
		// If ControllerObject or its CController is missing, the exception is swallowed and
		// m_controller stays null, which PageOpening checks for.
		try
		{
			m_controller = GameObject.Find("ControllerObject").GetComponent< CController >();
			m_controller.m_uiCharacterSelect = gameObject;
			
			// create link to controller
			m_controller.m_characterSelectPage = this;
			
			m_texManager = m_controller.m_resourceManager;
			if(m_controller.m_networkManager != null && m_controller.m_networkManager.m_currentWorld != null)
			{
				m_lblWorld.text = m_controller.m_networkManager.m_currentWorld.GetName();
			}
		}
		catch(System.Exception)
		{
			
		}
		
		m_loadingCharacterList = true;
		m_readyForTransition = false;
		m_dataRetrieved = false;	
		
		// Per-slot objects are found by index in their names, for example btnChar2Back,
		// btnDeleteChar2, btnChar2Camera and btnChar2 for slot 2.
		for(int i = 0; i < CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE; i ++)
		{
			m_btnCharBack[i] = GameObject.Find("btnChar"+i+"Back");
			
			m_btnCharBackSprite[i] = m_btnCharBack[i].transform.FindChild("Sprite").GetComponent<UISprite>();
			
			m_btnCharBackground[i] = GameObject.Find("btnChar"+i+"Back").GetComponent<UISprite>();
			m_btnCharDelete[i] = GameObject.Find("btnDeleteChar"+i);
			m_objCharCameras[i] = GameObject.Find("btnChar"+i+"Camera");
			// store the actual camera components
			m_charCameras[i] = m_objCharCameras[i].camera;
			m_btnChars[i] = GameObject.Find("btnChar"+i);			
		}
		m_2DUICamera = GameObject.Find("2D UI");
		
		// Scales the popups, labels and buttons through CController.resizeObject before they are
		// hidden below.
		resize();
		
		// hide the popups
		m_pnlEngagedRegister.GetComponent<UIPanel>().alpha = 0;
		showDeletePopup(false, string.Empty);
		
		// hide the main pages too. It will be lit up when camera animation is finished
		m_panel.alpha = 0;
		
		// Cameras start off; SetFadeVal or PageActive turns them on once the page fades in.
		enableCameras(false);
	}
	
	// Update is called once per frame
	void Update () 
	{		
		// don't do anything if not the current page
		if(m_pageActive == false)
			return;
			
        // The large model is updated every frame, and the camera eases toward the zoom target only
        // after the page transition has finished.
        if(m_displayedCharacter != null && m_displayedCharacter.GetModelController() != null)
        {
			m_displayedCharacter.GetModelController().update();
			if (m_transistionComplete)
				if ((m_currentZoom != m_desiredZoom) || (m_desiredYoffset != m_yoffset))
               		  setDisplayedCharacterScale();
			
			// Idle variations are skipped on low-memory devices; the model keeps whatever
			// animation it has.
			if (!m_controller.m_settings.GetLowMemory())
			{
				if (m_displayedCharacter.GetModelController().AnimationFinished())
					m_bIdleAnimating = false;
				
				if (m_displayedCharacter.GetModelController().m_bInStandAnimation)
				{
					float IdleStandCounter = m_displayedCharacter.GetModelController().IdleStandCounter;
					// The counter is scaled down by 100 before it is compared with
					// m_idleStandCondition.
					float CurrentIdleStandCounter = (float)IdleStandCounter/100;
					
					if (CurrentIdleStandCounter > m_idleStandCondition)
					{
						CMD5_Model model = m_displayedCharacter.GetModelBase();
						if (model != null)
						{
							m_displayedCharacter.GetModelController().IdleStandCounter = 0;
							// With integer arguments Random.Range excludes the upper bound, so the
							// next threshold is 10 to 19.
							m_idleStandCondition = Random.Range(10,20);

							// For example, a counter of 2150 gives 21.5, which is above 20, and
							// 21.5 mod 4 truncates to 1, so variation 1 is tried unless it was
							// also the last one played.
							int animtype = (int)(CurrentIdleStandCounter % 4);
							//If an idle animation was played in the last cycle, we play the default idle.
							if (animtype==m_lastStandVariationPlayed)
								animtype = 0;
							switch (animtype)
							{
								case 0:
									m_displayedCharacter.GetModelController().setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND, m_displayedCharacter.GetModelController().Character.GetSubType());
								break;
								
								case 1:
									if (model.GetAnimAvailableForSubtype(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION1, m_displayedCharacter.GetModelController().Character.GetSubType()))
									{
										startIdleAnimation(m_displayedCharacter.GetModelController(), (int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION1);
										m_lastStandVariationPlayed = animtype;
									}										
								break;
								
								case 2:
									if (model.GetAnimAvailableForSubtype(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION2, m_displayedCharacter.GetModelController().Character.GetSubType()))
									{
										startIdleAnimation(m_displayedCharacter.GetModelController(), (int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION2);
										m_lastStandVariationPlayed = animtype;
									}										
								break;
								
								case 3:
									if (model.GetAnimAvailableForSubtype(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION3, m_displayedCharacter.GetModelController().Character.GetSubType()))
									{
										startIdleAnimation(m_displayedCharacter.GetModelController(), (int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION3);
										m_lastStandVariationPlayed = animtype;
									}										
								break;
							}
						}
					}
				}
				// When no variation is running, the UI idle animation is set again every frame.
				if (!m_bIdleAnimating)
					m_displayedCharacter.GetModelController().setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_UI_SCREEN_IDLE, m_displayedCharacter.GetModelController().Character.GetSubType());				
			}
			m_displayedCharacter.Visible = true;
        }
		
		// The strip models are updated too, so their animations keep running inside the slot
		// cameras.
		if(m_characterModels != null)
		{
			for(int i = 0; i < m_characterModels.Length; i ++ )
			{
				if(m_characterModels[i] != null && m_characterModels[i].GetModelController() != null)
				{
					m_characterModels[i].GetModelController().update();
				}
			}
		}
		
		updateInput();
		
		// The delete request goes out only while the popup is open, the button is still held and
		// three seconds have passed; returning while a reply is pending also skips the rest of
		// this frame's work.
		if(m_DeleteCharacterPopup.activeSelf && checkTimerCondition() && m_bDeletePressed)
		{
			// must wait until current request has either been accepted or declined before sending another
			if(m_waitingForDeleteReply)
				return;
			sendDeleteCharacter();
		}
		
		// ensure char background visible if panel if faded in
		if(m_panel.alpha < 1.0f)
		{
			// Places each slot camera's viewport over its button sprite in normalized screen
			// units. The box is 78 by 74 UI pixels times m_uiScaling. For example, at 1280x720
			// with scaling 1, the width is 0.061, and a sprite at x 0 gives px 0.5 - 0.030,
			// centred horizontally.
			for(int i=0;i<5;++i)
			{
				// the panel is coming down, so use the previous asspect ratio (this will be a one or two frame assymilty)
				float width = (float)(78 * CController.m_uiScaling) / Screen.width;
				float height = (float)(74 * CController.m_uiScaling) / Screen.height;
				float px = ((float) m_btnCharBackSprite[i].transform.position.x * Screen.height / (Screen.width*2)) + 0.5f - width / 2.0f;
				float py = ((float) m_btnCharBackSprite[i].transform.position.y / 2.0f) + 0.5f - height / 2.0f;
				m_charCameras[i].rect = new Rect(px, py, width, height);
				m_charCameras[i].enabled = m_panel.alpha > 0.01f;
			}
		}
		
		// move the camera and load up the characters when the page is opened
		if(!m_cameraMoved && m_readyForTransition && m_mainMenuLink != null)
		{
			// Runs one frame after the list arrives, because m_readyForTransition is raised at the
			// end of Update and read at the start of the next one.
			ActivateCharacters();
			m_mainMenuLink.SubpageOpened(this);
			m_cameraMoved = true;		
			m_readyForTransition = false;		
		}
		
		// if all the data is loaded run a method to finish up the operations
		if(!m_loadingCharacterList && m_dataRetrieved)
		{
			// Stays true until the step above consumes it.
			m_readyForTransition = true;
		}		
	}
	
	/// <summary>
	/// Makes the large model and every loaded strip model visible; it reads m_characterModels
	/// without a null check, so it must run after setCharacterData.
	/// </summary>
	void ActivateCharacters()
	{
		// make the player model visible
		if(m_displayedCharacter != null)
		{
			m_displayedCharacter.Visible = true;
		}
		
		// make the other visible
		for(int i = 0; i < m_characterModels.Length; i ++ )
		{
			CCharacter model = m_characterModels[i];
			if(model != null && model.GetModelController() != null)
			{
				model.Visible = true;
			}
		}
	}
	
	/// <summary>
	/// True once the current time reaches m_timerFinishTime; Update pairs it with m_bDeletePressed.
	/// </summary>
	bool checkTimerCondition()
	{
		if(m_controller.SystemcurrentTimeSeconds() >= m_timerFinishTime)
			return true;
		return false;
	}
	
	/// <summary>
	/// Plays the given stand variation once, if the model has it for its subtype, and marks the
	/// idle as running so Update stops resetting to the UI idle until AnimationFinished.
	/// </summary>
	public void startIdleAnimation(CMD5_ModelController modelController, int AnimationNumber)
	{
		if (modelController != null)
		{
			//Find out if the model has our animation.
			bool bHasWeaponAnim = modelController.getAnimationIsAvailable(
			(BASIC_ANIMATIONS)AnimationNumber, modelController.Character.GetSubType());
			
			if (bHasWeaponAnim == true)
			{
				m_bIdleAnimating = true;
				
				modelController.setAnimation((BASIC_ANIMATIONS)AnimationNumber, modelController.Character.GetSubType());
				modelController.playAnimation(true, false);
			}
		}
	}
	
	/// <summary>
	/// Holding PageUp moves the camera in and PageDown moves it out by 1 percent per frame, for
	/// example 7.0 becomes about 6.93. testZoomBounds then clamps the result.
	/// </summary>
	void updateInput()
	{
		if(Input.GetKey(KeyCode.PageUp))
        {
            m_desiredZoom /= 1.01f;
            testZoomBounds();
        }
        else if(Input.GetKey(KeyCode.PageDown))
        {   
            m_desiredZoom *= 1.01f;
            testZoomBounds();
        }
	}
	
	internal void updatePage()
	{
		
	}
	
	/// <summary>
	/// Polls the network manager's status for the two pending requests, the character list and a
	/// delete.
	/// </summary>
	internal void UpdateCharacterSelectPage()
	{
		
		if(m_loadingCharacterList)
		{
			NetworkManager.NetworkCommandStatus result = m_controller.m_networkManager.m_currentCommandStatus;
			// An accepted list shows the strip from slot 0 and selects slot 0.
			if(result == NetworkManager.NetworkCommandStatus.Accepted )
			{
				m_loadingCharacterList = false;
				m_dataRetrieved = true;
				SetUpCharactersFromPosition(0);
				
				// select the first character 
				SelectCharacter(0);
				
				CUtilities.logDebug("****************CHARACTER LIST RECIEVED*********************");
			}
			else if(result == NetworkManager.NetworkCommandStatus.Rejected)
			{
				m_loadingCharacterList = false;
				
				m_controller.CreateAlert("Character Slots", m_controller.m_networkManager.m_currentNetworkCommandReplyString);
			}
		}
		// Both outcomes clear m_waitingForDeleteReply, which lets Update send another delete.
		if(m_waitingForDeleteReply)
		{
			NetworkManager.NetworkCommandStatus result = m_controller.m_networkManager.m_currentCommandStatus;
			CUtilities.logDebug("Waiting on delete reply");
			if(result == NetworkManager.NetworkCommandStatus.Accepted )
			{
				// After a successful delete the list is fetched again, which runs the same loading
				// path as opening the page.
				m_loadingCharacterList = true;
				m_controller.m_networkManager.requestCharacterList();
				m_dataRetrieved = false;
				m_waitingForDeleteReply = false;
			}
			else if(result == NetworkManager.NetworkCommandStatus.Rejected)
			{
				// A failed delete keeps the current list and marks it usable again.
				m_loadingCharacterList = false;
				m_dataRetrieved = true;
				m_controller.CreateAlert("Failed to delete character", m_controller.m_networkManager.m_currentNetworkCommandReplyString);
				m_waitingForDeleteReply = false;
			}
		}
	}
	
	// sets whether the engage player pop up is displayed
	void showEngagedPlayerPopup(bool enable, REGISTER_POPUP_TYPE popupType)
	{
		// The message is picked by index from character_select_popup_messages: 2 for an options
		// attempt, 1 for the timed engagement prompt and 0 otherwise.
		if(m_lblRegister != null)
		{
			if(popupType == REGISTER_POPUP_TYPE.OptionsAttempt)
			{
				m_lblRegister.text = CStringsForID.GetStringForID(m_popupMessages, 2);
			}
			else if(popupType == REGISTER_POPUP_TYPE.EngagedPlayer)
			{
				m_lblRegister.text = CStringsForID.GetStringForID(m_popupMessages, 1);							
			}
			else //notdefined
			{
				m_lblRegister.text = CStringsForID.GetStringForID(m_popupMessages, 0);
			}
		}
		
		// The text is set even when hiding, so the label is ready for the next time the popup
		// shows.
		m_EngagedPlayerPopup.SetActive(enable);
	}
	
	// sets whether the delete character popup is displayed
	void showDeletePopup(bool enable, string characterName)
	{
		if(enable)
			m_lblDeleteName.GetComponent<UILabel>().text = characterName;
		m_DeleteCharacterPopup.SetActive(enable);
	}
	
	/// <summary>
	/// Hold-to-delete: pressing arms a three-second countdown, and releasing clears the pressed
	/// flag so Update never sends.
	/// </summary>
	void OnPress(GameObject go, bool down)
	{
		if(down)
		{
			m_bDeletePressed = true;
			m_timerFinishTime = m_controller.SystemcurrentTimeSeconds() + 3;
		}
		else
		{
			m_bDeletePressed = false;
			m_timerFinishTime = -0;
		}
	}
	
	/// <summary>
	/// Sends the delete for the currently selected slot, then disarms the timer and closes the
	/// popup; UpdateCharacterSelectPage handles the reply.
	/// </summary>
	void sendDeleteCharacter()
	{
		CUtilities.logDebug("Sending delete character");
		
		// This uses m_selectedCharacterNumber, so the popup's delete acts on whatever slot is
		// selected when the hold completes.
		m_controller.m_networkManager.sendDeleteCharacter(m_characterData[m_selectedCharacterNumber].m_ServerCharacter_id, m_characterData[m_selectedCharacterNumber].GetName());
		m_waitingForDeleteReply = true;
		m_timerFinishTime = -1;
		m_bDeletePressed = false;
		showDeletePopup(false, string.Empty);
	}
	
	// set the character data in the gui, display from character 'position' left to right
	void SetUpCharactersFromPosition(int position)
	{
		// Nothing is drawn until the list is in. The left arrow shows for any position above 0.
		// The right arrow shows only when more than five real slots lie beyond the position and
		// the position is below m_numberOfCreatedCharacters: with 8 slots, position 2 gives 6 > 5,
		// so it shows.
		if(m_dataRetrieved == false)
			return;
			
		// work out activation of back button
		if(position > 0)
			CUtilities.SetActiveRecursively(m_btnLeft, true);
		else
			CUtilities.SetActiveRecursively(m_btnLeft, false);
			
		// work out activation of forwardbutton
		if(m_numberOfCharacterSlots - position > 5 && position < m_numberOfCreatedCharacters)
			CUtilities.SetActiveRecursively(m_btnRight, true);
		else
			CUtilities.SetActiveRecursively(m_btnRight, false);

		// set all the cambject parents
		for(int i=0; i < m_characterModels.Length; i ++)
		{
			// Every loaded model is first moved back under the character select root on layer 0;
			// the loop below then moves only the visible ones under their slot cameras.
			if(m_characterModels[i] != null && m_characterModels[i].GetModelController() != null)
			{
				m_characterModels[i].GetModelController().setLayer(0);
				m_characterModels[i].GetModelBase().m_rootObject.transform.parent = m_controller.m_uiCharacterSelect.transform;
			}
		}
		
		// set up the individual characters
		for(int i = 0; i < CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE; i ++)
		{
			// The index wraps over real plus buy slots: with 3 real and 2 buy slots, position 1
			// and button 4 give 5, which wraps to 0.
			int charNumber = position+i;
			// wrap array around
			if(charNumber >= m_numberOfCharacterSlots+m_numberOfBuySlots)
				charNumber -= (m_numberOfCharacterSlots+m_numberOfBuySlots);
			
			// The delete button only appears on the selected button, and only if that slot is
			// below m_numberOfCreatedCharacters.
			if(charNumber == m_selectedCharacterNumber)
			{
				// handle the delete button here
				CUtilities.SetActiveRecursively(m_btnCharDelete[i], true);
				
				// change button background coulour to indicate selection
				m_btnCharBackground[i].spriteName = "class_select_bg_1x";
				if(charNumber < m_numberOfCreatedCharacters)
				{
					// make the delete button visable
					CUtilities.SetActiveRecursively(m_btnCharDelete[i], true);
				}
				else
				{
					// make the delete button invisable
					CUtilities.SetActiveRecursively(m_btnCharDelete[i], false);
				}
			}
			else
			{
				// make sure the delete button is invisable
				CUtilities.SetActiveRecursively(m_btnCharDelete[i], false);
			}
			
			// Indices at or past the real slot count are buy slots and show the lock sprite.
			if(charNumber >= m_numberOfCharacterSlots)
			{
				m_btnCharBackground[i].spriteName = "class_select_bg_1x";
				m_btnCharBackground[i].enabled = true;
				// make it so the slot becomes a button to purchase char slots
				if(m_btnCharBack[i].transform.FindChild("Sprite"))
				{
					GameObject account = m_btnCharBack[i].transform.Find("Sprite").gameObject;
					account.GetComponent<UISprite>().spriteName = "class_select_lock_1x";
					account.SetActive(true);
				}
			}
			else if(m_characterData[charNumber] == null)
			{
				// An empty real slot keeps its child sprite visible so the user can create a
				// character there.
				m_btnCharBackground[i].spriteName = "class_select_bg_1x";
				// make it so the user can create a char here
				if(m_btnCharBack[i].transform.FindChild("Sprite"))
				{
					GameObject account = m_btnCharBack[i].transform.Find("Sprite").gameObject;
					account.SetActive(true);
				}
			}
			else if(m_characterData[charNumber] != null)
			{	
				m_btnCharBackground[i].spriteName = "class_select_bg_1x";
				//make the sprite invisible
				if(m_btnCharBack[i].transform.FindChild("Sprite"))
				{
					GameObject account = m_btnCharBack[i].transform.Find("Sprite").gameObject;
					account.SetActive(false);
				}
				
				// make this char the choice on the button position ... but if the model is null, it needs to be created first
				
				CMD5_Model newModel = m_characterModels[charNumber].GetModelBase();
				// Strip models are loaded on demand the first time their slot becomes visible.
				if(newModel == null)
				{
					m_characterModels[charNumber].LoadModel(null, m_texManager, CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER, CBGLoadingTask.Priority.Immediate);
					newModel = m_characterModels[charNumber].GetModelBase();
				}
				GameObject modelRoot = newModel.m_rootObject;
				modelRoot.transform.parent = m_objCharCameras[i].transform;
				
				// Each visible button gets its own layer, 27 plus the button index, and weapons
				// are hidden for the current animation.
				m_characterModels[charNumber].GetModelController().setLayer(27+i); //set it to the ui layer
				m_characterModels[charNumber].GetModelController().HideMainhandForDurationOfCurrentAnimation(true);
				m_characterModels[charNumber].GetModelController().HideOffhandForDurationOfCurrentAnimation(true);
				// adjust the model scale, position etc
				modelRoot.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up); // turn them to face the user
				modelRoot.transform.localPosition = new Vector3(0, -180, 70); 
				// The scale is the inverse of the character's appearance scale: an appearance
				// scale of 1.1 gives 110 / 1.1 = 100.
				float scale = 110.0f / m_characterModels[charNumber].CharacterData.GetAppearance().GetScale();
				modelRoot.transform.localScale = new Vector3(scale, scale, scale);
				// fade the character in and out
				newModel.CameraAlpha = m_panel.alpha;
				newModel.HasShadows(false);
			}
		}
		// Stored last, so buttonPressed maps button i to slot i + m_firstCharacter.
		m_firstCharacter = position;
	}
	
	// select a character
	void SelectCharacter(int characterNumber)
	{
		
		// Slot numbers wrap like the strip. Selection is refused while the delete popup is open,
		// unless it is the current slot, so a delete cannot switch targets.
		CUtilities.logDebug("selecting Character");
		
		if(m_dataRetrieved == false)
			return;
		
		// sort of allow card array to wrap right round
		if(characterNumber >= m_numberOfCharacterSlots+m_numberOfBuySlots)
			characterNumber -= (m_numberOfCharacterSlots+m_numberOfBuySlots);
		
		// popup is on, can't select a character on the side.
		if(characterNumber != m_selectedCharacterNumber && m_DeleteCharacterPopup.activeSelf)
			return;
		
		// Real slots either load the character or handle an empty slot; buy slots only raise an
		// alert and leave the selection unchanged.
		if(characterNumber < m_numberOfCharacterSlots)
		{
			if(m_characterData[characterNumber] != null)
			{
				
				// destroy previous playerChar if it exists.... this will happen if SelectCharacter is used twice after the first character is loaded.
				if(m_displayedCharacter != null)
				{
					// The old large model is destroyed before a new CCharacter replaces it.
					m_displayedCharacter.DestroyModel();
				}
				
				// The displayed character gets its own CCharacter and a copy of the slot data,
				// separate from the strip model for the same slot.
				m_displayedCharacter = new CCharacter(m_controller);
				m_displayedCharacter.CharacterData.CopyCharacterData(m_characterData[characterNumber]);
				m_displayedCharacter.Visible = true;
				
				// get character current values
				CLASS_TYPE characterClassType = m_characterData[characterNumber].GetClassType();
				uint characterArea = m_characterData[characterNumber].GetZoneID();
				
				// set text elements
				m_lblName.text = m_characterData[characterNumber].GetName();
				
				// The label is blank when the controller has no name for the zone id.
				string zoneName = m_controller.getZoneName((int)characterArea);
				
				
				if(zoneName != null)
					m_lblArea.text = zoneName;
				else
					m_lblArea.text = string.Empty;
				
				CCharacterClassNameManager classNameMan = m_controller.GetClassNameManager();
				string className = classNameMan.GetClassNameForType(characterClassType);
				m_lblLevelClass.text = "Level " + m_characterData[characterNumber].m_level.ToString() + " " + className;
				
				GameObject modelParent = GameObject.Find("ZoneRoot");
				// The large model is parented under ZoneRoot at the fixed position and angle on
				// layer 9, which differs from the strip slots' layers.
				m_displayedCharacter.LoadModel(modelParent, m_texManager, CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER, CBGLoadingTask.Priority.Immediate);
				CMD5_Model activeModel = m_displayedCharacter.GetModelBase();
				GameObject modelRoot = activeModel.m_rootObject;
				m_displayedCharacter.GetModelController().setLayer(9); // set it to the char sel character cam
				
				m_displayedCharacter.SetPos(m_charPos);
				
				modelRoot.transform.localPosition = m_charPos;
				modelRoot.transform.localRotation = Quaternion.AngleAxis(m_charAngle, Vector3.up);
				// Clearing the current animation before the UI idle makes the idle start fresh
				// instead of blending from the previous character's state.
				activeModel.setRootScale(2.2f);
				
				// hides other buttons
				CUtilities.SetActiveRecursively(m_btnPlay, true);
				CUtilities.SetActiveRecursively(m_btnCreate, false);
				
				CMD5_ModelController modelController = m_displayedCharacter.GetModelController();
				if(modelController!=null)
				{
					CMD5_Model currentModel = modelController.m_currentModel;
					if(currentModel!=null)
					{
						currentModel.ClearCurrentAnim();
					}
					modelController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_UI_SCREEN_IDLE, m_displayedCharacter.GetSubType());
					modelController.playAnimation(true, true);
				}//if
			}
			else
			{
				// An empty slot jumps to character creation, except when the user just came back
				// from creation and has no characters yet; that case stays here with the create
				// button shown.
				bool char_creation_pending = false;
				
				if(m_numberOfCreatedCharacters > 0)
					char_creation_pending = true;
				
				// PreviousPage is read from UIMainMenu; m_mainMenuLink must be set, which
				// PageOpening does.
				if(m_mainMenuLink.PreviousPage == UIMainMenu.SIGNIN_PAGES.CharacterCreate && !char_creation_pending)
				{
					// dont go forward to creat page
					m_lblName.text = string.Empty;
					m_lblArea.text = string.Empty;
					m_lblLevelClass.text = string.Empty;
					
					CUtilities.SetActiveRecursively(m_btnPlay, false);
					CUtilities.SetActiveRecursively(m_btnCreate, true);
					
					if(m_displayedCharacter != null)
					{
						m_displayedCharacter.DestroyModel();						
					}
				}
				else
				{
					// go forward to creat page
					m_mainMenuLink.SetNextPage(UIMainMenu.SIGNIN_PAGES.CharacterCreate);
				
					m_lblName.text = string.Empty;
					m_lblArea.text = string.Empty;
					m_lblLevelClass.text = string.Empty;
					
					CUtilities.SetActiveRecursively(m_btnPlay, false);
					CUtilities.SetActiveRecursively(m_btnCreate, true);
					
					if(m_displayedCharacter != null)
					{
						m_displayedCharacter.DestroyModel();						
					}
				}
			}
		}
		else
		{
			// Buy slots trigger a purchase notice and return before the selection or zoom is
			// touched.
			m_controller.CreateAlert("Extra Character Slots","Extra Character Slots can be purchased from the Item Shop in game.");
			return;
		}
		// Reached for both filled and empty real slots, so an empty slot can become the selection.
		m_selectedCharacterNumber = characterNumber;
		
		// moves the char model if necessary
		testZoomBounds();
	}
	
	/// <summary>
	/// Eases the camera toward the zoom target. While zoom differs, the height follows the head
	/// position through the zoom fraction. Once zoom matches, the height eases toward
	/// m_desiredYoffset on its own.
	/// </summary>
	void setDisplayedCharacterScale()
	{
		if(m_displayedCharacter != null && m_PlayerCamera != null) // there exists a displayed character
		{
			if( m_currentZoom!= m_desiredZoom)
			{
				const float ZOOMSPEED = 10.0f;
				float diff = m_desiredZoom - m_currentZoom;
				// The step is capped at 10 units per second: at a deltaTime of 0.02 the zoom moves
				// at most 0.2 per frame.
				if(diff > Time.deltaTime * ZOOMSPEED) diff = Time.deltaTime * ZOOMSPEED;
				if(diff < -Time.deltaTime * ZOOMSPEED) diff = -Time.deltaTime * ZOOMSPEED;
				m_currentZoom += diff;
				
			    if(m_currentZoom < MIN_ZOOM) m_currentZoom = MIN_ZOOM;
				if(m_currentZoom > MAX_ZOOM) m_currentZoom = MAX_ZOOM;
				
				Vector3 pos = m_displayedCharacter.GetModelController().getKeyBonePos(BONE_POSITION.BONE_POSITION_HEAD, new Vector3(0,-0.1f,0));
				
				const float CHARPOSLEN = 5.6339397f;
				
				// CHARPOSLEN equals MAX_ZOOM minus MIN_ZOOM, so frac runs from 0 at MAX_ZOOM,
				// where the camera sits at MIN_Y, to 1 at MIN_ZOOM, where it sits at head height.
				float frac = (MAX_ZOOM - m_currentZoom)/CHARPOSLEN;
				m_yoffset = frac * (pos.y - MIN_Y) + MIN_Y;
				
				// Copying the height into the target here stops the branch below from pulling the
				// camera back once the zoom settles.
				m_desiredYoffset = m_yoffset;
			}
			else if(m_yoffset != m_desiredYoffset)
			{
				// move y towards desired
				const float YSPEED = 4.0f;
				// The height moves at most 4 units per second.
				float diff = m_desiredYoffset - m_yoffset;
				if(diff > Time.deltaTime * YSPEED)
					diff = Time.deltaTime * YSPEED;
				if(diff < -Time.deltaTime * YSPEED)
					diff = -Time.deltaTime * YSPEED;
				m_yoffset += diff;
			}
			
			// adjust camera pos for zoom
			Vector3 camPos = m_charPos;
			// The camera sits m_currentZoom units back from m_charPos along the flat direction
			// found in finishedTransition, at the eased height.
			camPos.y = m_yoffset;
			camPos -= m_currentZoom * m_zoomDirection;
			m_PlayerCamera.transform.localPosition = camPos;
		}
	}	
	/// <summary>
	/// Finger distance from the previous touch event; Drag divides by the new distance to scale the
	/// zoom.
	/// </summary>
	float m_oldPinchDistance = 0;
	
	
	// set up the characters
	internal void setCharacterData(int numCharacterSlots, CCharacterData[] newData, int lastSelectedID)
	{
		// Receives the list, rebuilds the strip models and sets the buy slot count; if a load was
		// pending it also selects the last used character.
		CUtilities.logDebug("start set chardata");
		
		clearDown();
		m_numberOfCreatedCharacters = 0;
		m_numberOfCharacterSlots = numCharacterSlots;
		m_characterData = newData;
		
		// Indexing assumes newData has at least numCharacterSlots entries.
		m_characterModels = new CCharacter[m_numberOfCharacterSlots];
		
		for(int i = 0; i < m_numberOfCharacterSlots; i ++)
		{
			if(m_characterData[i] != null)
			{
				// Strip models are created here without loading meshes;
				// SetUpCharactersFromPosition loads them when shown.
				m_numberOfCreatedCharacters = i+1;
				m_characterModels[i] = new CCharacter(m_controller);
				m_characterModels[i].CharacterData.CopyCharacterData(m_characterData[i]);
				m_characterModels[i].Visible = true;
			}
			else
			{
				m_characterModels[i] = null;
			}
		}
		
		// add number of 'buy character slots'
		if(numCharacterSlots < CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE)
			m_numberOfBuySlots = CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE - numCharacterSlots;
		else
			m_numberOfBuySlots = 1; // the above calculation fails when char slots = 5
		
		// This clears the same flags as the accepted branch of UpdateCharacterSelectPage, so the
		// list is taken in once whichever path runs first.
		if(m_loadingCharacterList)
		{
			m_loadingCharacterList = false;
			m_dataRetrieved = true;
			setSelectedCharacter(lastSelectedID);
			CUtilities.logDebug("****************CHARACTER LIST RECIEVED*********************");
		}
	}
	
	// clear down models etc
	internal void clearDown()
	{
		// Destroys every strip model and the large model and empties the shared animation cache;
		// the large model reference itself is kept.
		if(m_characterModels != null)
		{
			for(int i = 0; i < m_characterModels.Length; i ++)
			{
				if(m_characterModels[i] != null)
				{
					m_characterModels[i].DestroyModel();
					m_characterModels[i] = null;
				}
			}
		}
		if(m_displayedCharacter != null)
		{
			m_displayedCharacter.DestroyModel();			
		}
		
		// The animation cache is static on CController, so clearing it affects every user of that
		// cache.
		CController.m_AnimationCache.clearCache();
	}
	
	/// <summary>
	/// Logs out and hands the large character to the main menu; nulling the field stops a later
	/// clearDown from destroying the model that was handed over.
	/// </summary>
	void GoBack()
	{
		m_controller.m_networkManager.logout();
		m_controller.m_networkManager.m_readyToConnect = false;
		m_mainMenuLink.DisplayedCharacter = m_displayedCharacter;
		m_displayedCharacter = null;
		m_controller.setState(CController.ControllerState.Menu);
		m_mainMenuLink.SetNextPage(UIMainMenu.SIGNIN_PAGES.MainMenu);
	}
	
	// handles button pressing
	internal void buttonPressed(GameObject button)
	{
		// Dispatches by identity against the stored button objects; slot and delete buttons are
		// matched last in the loop.
		if(button == m_btnPlay)	
		{
			// need to check if char is null or not
			// after this we should have a character
			if(m_characterData[m_selectedCharacterNumber] != null)
			{
				// Play stores the chosen character as the player and its server id as the last
				// selection, then flags the controller to start the game.
				m_controller.setPlayer(m_characterData[m_selectedCharacterNumber].GetName(), m_characterData[m_selectedCharacterNumber].m_ServerCharacter_id);
				
				m_controller.m_settings.SetLastSelectedCharacterID((int)m_characterData[m_selectedCharacterNumber].m_ServerCharacter_id);		
				m_controller.m_gameStartPending = true;
			}
		}
		else if(button == m_btnCreate)
		{
			// fade out and go to create char
			m_mainMenuLink.SetNextPage(UIMainMenu.SIGNIN_PAGES.CharacterCreate);
		}
		else if(button == m_btnBack)
		{
			GoBack();
		}
		else if(button == m_btnRight)
		{
			// Scrolls one slot at a time, clamped to the last real slot.
			int position = m_firstCharacter+1;
			
			if(position >= m_numberOfCharacterSlots)
				position = m_numberOfCharacterSlots-1;
	
			SetUpCharactersFromPosition(position);
		}
		else if(button == m_btnLeft)
		{
			int position = m_firstCharacter-1;
			
			if(position < 0)
				position = 0;
			
			SetUpCharactersFromPosition(position);
		}
		else if(button == m_btnWorldSelect)
		{
			// Models are freed and the world cleared before logging out and asking for a new
			// world.
			clearDown();
			
			m_mainMenuLink.SetNextPage(UIMainMenu.SIGNIN_PAGES.WorldSelect);
			m_controller.m_networkManager.m_currentWorld = null;
			m_controller.m_networkManager.logout();
			m_controller.m_networkManager.SetConnectionState(NetworkManager.NetworkConnectionStatus.CS_NeedWorldSelect);
		}
		else if(button == m_btnOptions)
		{
			// Guests without a remembered login get the register popup with the options message
			// instead of the options page.
			if(m_controller.m_settings.GetLastLoginUserName() != string.Empty)
				m_mainMenuLink.SetNextPage(UIMainMenu.SIGNIN_PAGES.AccountOptions);
			else
				showEngagedPlayerPopup(true, REGISTER_POPUP_TYPE.OptionsAttempt);
		}
		else if(button == m_btnRegisterNow)
		{
			// Registration drops the network connection before leaving for the register page.
			m_controller.m_networkManager.disconnect();
			m_mainMenuLink.SetNextPage(UIMainMenu.SIGNIN_PAGES.RegisterAccount);
		}
		else if(button == m_btnRegisterLater)
		{
			showEngagedPlayerPopup(false, REGISTER_POPUP_TYPE.NotDefined);
		}
		else if(button == m_btnScreenPress)
		{
			// presses outside the register popup are ignored
		}
		else if(button == m_btnOffDeleteScreenPress)
		{
			showDeletePopup(false, string.Empty);
		}
		else if(button == m_btnDeleteBack)
		{
			showDeletePopup(false, string.Empty);
		}
		else
		{
			// Selecting a slot redraws the strip at the same position so the highlight and delete
			// button move to the new slot.
			for(int i = 0; i < CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE; i ++)
			{
				if(button == m_btnChars[i])
				{
					SelectCharacter(i + m_firstCharacter);				
					SetUpCharactersFromPosition(m_firstCharacter);
					break;
				}
				else if(button == m_btnCharDelete[i])
				{
					// The name shown is the selected character's, since only the selected button
					// shows its delete button.
					showDeletePopup(true, "< " + m_characterData[m_selectedCharacterNumber].GetName() + " >");					
				}
			}			
		}
	}
	
	// sets the current character
	internal void setSelectedCharacter(int characterno)
	{
		// Find the character requested, and move the character strip so it is visable
		int offset = m_firstCharacter;
		
		// Finds the slot holding the given server id and scrolls the strip just enough to show it.
		// For example, from position 0 a match at slot 6 gives 0 + 5 <= 6, so the offset becomes 2
		// and slots 2 to 6 are shown.
		for(int i = 0; i < m_numberOfCharacterSlots; i ++)
		{
			CCharacterData character = m_characterData[i];
			if(character != null && m_characterData[i].m_ServerCharacter_id == characterno)
			{
				// A match left of the strip becomes the new first slot.
				if(offset > i)
				{
					offset = i;
				}
				else if(offset + CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE <= i)
				{
					offset = i - (CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE-1);
				}
				if(offset < 0)
					offset = 0;
				
				SelectCharacter(i);
				SetUpCharactersFromPosition(offset);
				return;
			}
		}
		
		// With no match, the first slot is selected and the strip starts at 0.
		SelectCharacter(0);
		SetUpCharactersFromPosition(0);
	}
	
	/// <summary>
	/// Scales the popups, the details panel, the heading and every button through
	/// CController.resizeObject; Start calls it once.
	/// </summary>
	void resize()
	{
		CController.resizeObject(m_EngagedPlayerPopup);
		CController.resizeObject(m_DeleteCharacterPopup);
		CController.resizeObject(m_detailsRoot);
		CController.resizeObject(m_lblHeadings);
		CController.resizeObject(m_btnBack);
		CController.resizeObject(m_btnLeft);
		CController.resizeObject(m_btnRight);
		CController.resizeObject(m_btnWorldSelect);
		CController.resizeObject(m_btnOptions);
		for(int i = 0; i < m_btnChars.Length; i ++)
		{
			CController.resizeObject(m_btnChars[i]);
		}
	}
	
	/// <summary>
	/// Input state shared by PressDown, PressUp and Drag: the last pointer position and the number
	/// of touches or held presses.
	/// </summary>
	Vector3 m_pointerPos;
	int m_numTouches;
	/// <summary>
	/// Flat unit vector from camera to character, set in finishedTransition.
	/// </summary>
	Vector3 m_zoomDirection;
	/// <summary>
	/// Set by finishedTransition and cleared by PageClosing; Update eases the camera only while it
	/// is true.
	/// </summary>
	bool m_transistionComplete = false;

	/// <summary>
	/// On mobile the touch count is re-read; elsewhere each release lowers the press count. With
	/// two or more touches, the pinch base distance resets so the next Drag does not jump.
	/// </summary>
	internal void PressUp()
	{
		if(CUtilities.isMobile())
			m_numTouches = Input.touchCount;
		else
			-- m_numTouches;
		
		CUtilities.logDebug("PressUp " + m_numTouches);
		
		// The count here still includes the touch being lifted.
		if(m_numTouches >= 2) // zooming, + the extra touch to be removed
		{
			m_oldPinchDistance = (Input.touches[1].position-Input.touches[0].position).magnitude;
		}
		
		// messy
		m_pointerPos = CGame.getPointerPos();
	}
	/// <summary>
	/// On mobile a second finger records the pinch base distance; elsewhere each press raises the
	/// count.
	/// </summary>
	internal void PressDown()
	{
		if(CUtilities.isMobile())
		{
			m_numTouches = Input.touchCount;
			
			if(m_numTouches >= 2) // zooming
			{
				m_oldPinchDistance = (Input.touches[1].position-Input.touches[0].position).magnitude;
			}
		}
		else
			++ m_numTouches;
		
		CUtilities.logDebug("PressDown " + m_numTouches);
		
		// messy
		m_pointerPos = CGame.getPointerPos();
	}
	
	/// <summary>
	/// One touch spins the large model around its vertical axis by the horizontal pointer movement;
	/// two or more touches pinch-zoom.
	/// </summary>
	internal void Drag()
	{
		if(m_numTouches == 1)
		{
			Vector3 movePointerPos = m_pointerPos - CGame.getPointerPos();
			if(m_displayedCharacter != null)
			{
				// The rotation in degrees equals the horizontal pointer change since the last
				// event.
				m_displayedCharacter.GetModelBase().m_rootObject.transform.Rotate(0.0f, movePointerPos.x, 0.0f);
			}
		}
		else if(m_numTouches >= 2)
		{
			float pinchDistance = (Input.touches[1].position-Input.touches[0].position).magnitude;
			// Zoom scales by old over new distance: spreading from 200 to 250 turns 7.0 into 7.0 *
			// 200 / 250 = 5.6, which moves the camera closer.
			m_desiredZoom = m_desiredZoom * m_oldPinchDistance / pinchDistance;
			testZoomBounds();
			m_oldPinchDistance = pinchDistance;
		}
		// messy
		m_pointerPos = CGame.getPointerPos();
	}
	
	/// <summary>
	/// Clamps the target zoom to MIN_ZOOM to MAX_ZOOM and derives the target height from the head
	/// bone with the same fraction as setDisplayedCharacterScale.
	/// </summary>
	void testZoomBounds()
	{
		// clip
		if(m_desiredZoom < MIN_ZOOM) m_desiredZoom = MIN_ZOOM;
		if(m_desiredZoom > MAX_ZOOM) m_desiredZoom = MAX_ZOOM;
		
		if(m_displayedCharacter != null)
		{
			Vector3 pos = m_displayedCharacter.GetModelController().getKeyBonePos(BONE_POSITION.BONE_POSITION_HEAD, new Vector3(0,-0.1f,0));
				
			const float CHARPOSLEN = 5.6339397f;
			
			float frac = (MAX_ZOOM - m_desiredZoom)/CHARPOSLEN;
			m_desiredYoffset = frac * (pos.y - MIN_Y) + MIN_Y;
		}
	}
	
    //Callbacks
    public void SetFadeVal(float currentFade)
    {
        // Pushes the fade value to the page panel, the register panel and the visible strip
        // models, and turns the cameras off only at zero.
        m_panel.alpha = currentFade;
		
		// some popups just get hidden so only show the screen when the page is fully lit up
		m_pnlEngagedRegister.GetComponent<UIPanel>().alpha = currentFade;
		
		for(int i = 0; i < CHARACTER_SELECT_BUTTON_CHARACTER_SLOTS_VISABLE; i ++)
		{
			int charNumber = m_firstCharacter+i;
			// Strip indices at or past the model array, such as buy slots, are skipped.
			if(m_characterModels != null && charNumber < m_characterModels.Length && m_characterModels[charNumber] != null && m_characterModels[charNumber].GetModelBase() != null)
				m_characterModels[charNumber].GetModelBase().CameraAlpha = currentFade;
		}
		
		// disable rendering of backgrounds
		if(currentFade > 0.0f)
			enableCameras(true);
		else
			enableCameras(false);
    }
	
	/// <summary>
	/// Reports the page panel's alpha, which SetFadeVal writes.
	/// </summary>
	public float GetFadeVal()
	{
		return m_panel.alpha;
	}
	
	
    /// <summary>
    /// Models are cleared before the object is destroyed; Unity destroys it at the end of the
    /// frame, so the controller is still reachable on the next line.
    /// </summary>
    public void DestroySelf()
    {
        clearDown();
        Object.Destroy(this.gameObject);
        m_controller.m_uiCharacterSelect = null;
    }
	
	// required for subpage
	public UIMainMenu.SIGNIN_PAGES GetPageType()
	{
		// Identifies this subpage to UIMainMenu.
		return UIMainMenu.SIGNIN_PAGES.CharacterSelect;
	}
	
	// called when transition is complete
	public void finishedTransition()
	{
		// Takes the camera's pose at the end of the transition as the starting zoom and height, so
		// easing starts from where the camera already is.
		CUtilities.unloadUnusedResources();
		
		m_transistionComplete = true;
		
		// The zoom is the Magnitude2D of the camera-to-character offset, and the direction is that
		// offset with y zeroed and normalized. setDisplayedCharacterScale uses both.
		m_currentZoom = C3DMath.Magnitude2D(m_PlayerCamera.transform.localPosition - m_charPos);
		m_zoomDirection = m_charPos - m_PlayerCamera.transform.localPosition;
		m_zoomDirection.y = 0.0f;
		m_zoomDirection.Normalize();
		
		m_desiredZoom = m_currentZoom;
		m_desiredYoffset = m_PlayerCamera.transform.localPosition.y;
		m_yoffset = m_PlayerCamera.transform.localPosition.y;
	}
	
	/// <summary>
	/// Toggles the 2D UI camera and all five slot cameras together.
	/// </summary>
	public void enableCameras(bool enable)
	{
		m_2DUICamera.GetComponentInChildren<Camera>().enabled = enable;
		for(int i = 0; i < 5; i ++)
		{
			m_charCameras[i].enabled = enable;
		}
	}
	
	/// <summary>
	/// The platform back button leaves the page the same way as the on-screen back button.
	/// </summary>
	public void androidBackButton()
	{
		GoBack();
	}
}
