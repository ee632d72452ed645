/*
 * Runs a staged character creation screen. Start wires up the UI. PageOpening builds a preview
 * character from saved or random data. ButtonPressed routes each click, by the current stage, to
 * helpers that edit the shared m_characterData and rebuild the model. SetPage swaps the visible
 * control group and relies on the stage enum's order for next and back steps and for title string
 * indexes. Update runs only while the page is active: it eases the camera, polls the server's
 * reply to a create request, restarts the idle animation and takes in names from a background
 * task. One-finger drags rotate the model and two-finger pinches zoom.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Lidgren.Network;

internal class CharacterCreate :
    MonoBehaviour,
    UIMainMenuSubPage,
    IButtonHandler
{
    #region - PUBLIC

    /// <summary>
    /// Multiplier applied to both size bounds for female characters in Randomise and OnSizeChange.
    /// It gives females a range of 0.81 to 0.99 instead of 0.9 to 1.1.
    /// </summary>
    private const float CHARACTER_CREATION_FEMALE_SCALE_DIF = 0.9f;
    /// <summary>
    /// Maximum name length. It is set as characterLimit on both name inputs and enforced again by
    /// truncation in SetCharacterName and VerifyName and by the length test in checkNameInput.
    /// </summary>
    private const int CHARACTER_NAME_LIMIT = 15;
    /// <summary>
    /// Bounds for m_scale. OnSizeChange and Randomise clamp into this range after scaling it for
    /// females.
    /// </summary>
    private const float CHARACTER_SIZE_MIN = 0.9f;
    private const float CHARACTER_SIZE_MAX = 1.1f;

    /// <summary>
    /// Which appearance part NextPart cycles; the Appearance stage buttons set it before each
    /// NextPart call. NONE and RACE have no case in NextPart, so they change nothing.
    /// </summary>
    enum ATTRIBUTE
    {
        NONE,
        RACE,
        FACE,
        SKIN_COLOUR,
        HAIR,
        HAIR_COLOUR,
        ACCESSORY_COLOUR,
        ACCESSORY
    }

    /// <summary>
    /// The order here matters. Next and back buttons use m_currentStage + 1 and - 1, and SetPage
    /// casts the stage to int to index the title and subtitle string lists. Summary must stay 0,
    /// and reordering shifts both the navigation and the text shown.
    /// </summary>
    enum CHARACTER_CREATE_STAGE
    {
        Summary,
        ClassGender,
        Appearance,
        Name,
        ServerSelect
    }

    /// <summary>
    /// Setting this also enables or disables the page's camera, and Update does nothing while it is
    /// false.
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

    /// <summary>
    /// Set when a RandomCharNames task is queued. Update clears it after moving the delivered names
    /// into m_randomNameList.
    /// </summary>
    private bool m_waitingForNames = false;
    private bool m_bWaitingToPlayAnimation = false;
    /// <summary>
    /// Set by checkNameForSpaces when a name input loses focus holding more than one space. While
    /// it is set, Enter Game shows an alert instead of creating the character.
    /// </summary>
    private bool m_bContainsTooManySpaces = false;

    /// <summary>
    /// Static flag raised whenever a name request is queued. Update waits for it to be false again
    /// before reading m_newNames, so the background task is expected to clear it once it has
    /// written its names.
    /// </summary>
    internal static bool RequestingNames = false;

    /// <summary>
    /// Tear-down for leaving the page. It closes the class popup and returns to Summary before
    /// deactivating, so the next opening starts on Summary with the popup hidden. It then destroys
    /// the preview model and forgets the typed name and every queued name.
    /// </summary>
    internal void PageClosing()
    {
        openClassSelectPopup(false);

        // SetPage returns at once if already on Summary. Otherwise it hides the current stage's
        // controls and shows the Summary ones.
        SetPage(CHARACTER_CREATE_STAGE.Summary);

        PageActive = false;

        if (m_displayedCharacter != null)
        {
            m_displayedCharacter.DestroyModel();
            m_displayedCharacter = null;
        }

        m_Name = string.Empty;
        m_inptSummaryName.value = string.Empty;

        m_randomNameList.Clear();
        m_newNames.Clear();
    }

    /// <summary>
    /// Builds the preview character each time the page opens. Saved data from an earlier visit is
    /// copied in whole; otherwise a random class, appearance and gender are chosen. The live data
    /// object is then stored back as SavedCharacterData, so edits made here stay on the controller
    /// until creation is accepted or the player backs out of Summary.
    /// </summary>
    internal void PageOpening()
    {
        PageActive = true;

        if (m_controller != null)
        {
            {
                // m_characterData is the displayed character's own data object, not a copy. Later
                // class and appearance edits therefore reach the model as soon as it is refreshed.
                m_displayedCharacter = new CCharacter(m_controller);
                m_characterData = m_displayedCharacter.CharacterData;
                m_displayedCharacter.Visible = true;
            }
        }

        GENDER rndGender = GENDER.GENDER_MALE;

        m_characterData = m_displayedCharacter.CharacterData;

        CCharacterData savedChar = m_controller.SavedCharacterData;
        if (savedChar != null)
        {
            m_currentClass = (int)savedChar.m_classType;
            m_characterData.CopyCharacterData(savedChar);

            // A name equal to DEFAULT_NAME is not shown, so the summary field keeps its current
            // text.
            if (savedChar.GetName() != CCharacterData.DEFAULT_NAME)
            {
                m_inptSummaryName.GetComponent<UIInput>().value = savedChar.GetName();
            }

            rndGender = m_characterData.GetAppearance().GetGender();
        }
        else
        {
            // Next(n) returns 0 to n-1, so adding 1 gives a class value from 1 to the class count;
            // with five classes the result is 1 to 5, cast to CLASS_TYPE.
            m_currentClass = CommonValues.m_rand.Next(m_controller.GetClassNameManager().GetTotalClasses()) + 1;
            m_characterData.m_classType = (CLASS_TYPE)m_currentClass;
            
            // false skips the model reset here; the model is loaded further down anyway.
            Randomise(false);

            // Picks 1 or 2 and casts it to GENDER. The name request below uses this value, and
            // changeGender near the end applies it.
            rndGender = (GENDER)(CommonValues.m_rand.Next(2) + 1);
        }
        
        if (m_controller != null)
        {
            // Storing the live object lets a later PageOpening restore the same choices if the
            // page is reopened before a character is created.
            m_controller.SavedCharacterData = m_characterData;

            // Random names are requested only when a world is selected, since the request carries
            // its world ID. The task writes into m_newNames, which Update later drains under a
            // lock.
            if (m_controller.m_networkManager.m_currentWorld != null)
            {
                m_bUsingRandomName = true;
                RandomCharNames task = new RandomCharNames(
                    m_controller.m_settings.GetLastUsername(),
                    (CController.Registration_Type)m_controller.m_settings.GetLastLoginType(),
                    rndGender,
                    m_controller.m_networkManager.m_currentWorld.GetWorldID(),
                    m_newNames);

                // The queue is shared with whatever runs the background tasks, so enqueueing is
                // done under its lock.
                lock (m_controller.m_backgroundTasks)
                {
                    m_controller.m_backgroundTasks.Enqueue(task);
                }
                m_waitingForNames = true;
                CharacterCreate.RequestingNames = true;

            }
        }

        GameObject root = GameObject.Find("ZoneRoot");
        // Immediate priority makes GetModelBase and its root object available for the positioning
        // that follows.
        m_displayedCharacter.LoadModel(root, m_controller.m_resourceManager, CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER, CBGLoadingTask.Priority.Immediate);

        CMD5_Model model = m_displayedCharacter.GetModelBase();
        GameObject modelObject = model.m_rootObject;

        // The preview goes on layer 9 and is placed at the fixed spawn point, facing m_charAngle
        // degrees about the vertical axis.
        m_displayedCharacter.GetModelController().setLayer(9);
        m_displayedCharacter.SetPos(m_charPos);
        modelObject.transform.localPosition = m_charPos;
        modelObject.transform.localRotation = Quaternion.AngleAxis(m_charAngle, Vector3.up);

        // Combat mode together with standAnim shows the attack-mode stand pose.
        m_displayedCharacter.SetInCombat(true);

        CMD5_ModelController modelController = m_displayedCharacter.GetModelController();
        if (modelController != null)
        {
            modelController.setAnimation(standAnim, m_displayedCharacter.GetSubType());
            modelController.playAnimation(true, true);

        }

        // Order matters. Equipment is set for the class first, then the summary labels follow the
        // class. changeGender comes last: it applies the gender, rig ID and scale and resets the
        // model at immediate priority.
        this.ChangeEquipmentForClass();

        changeSummaryDetails(m_characterData.GetClassType());

        // m_currentStage is normally Summary here, being both its initial value and what
        // PageClosing resets it to, so the summary gender toggles are the ones updated.
        this.changeGender(m_currentStage, rndGender);

        if (m_controller != null)
        {
            m_mainMenuLink = m_controller.m_uiMainMenu;
            if (m_mainMenuLink != null)
            {
                m_mainMenuLink.SubpageOpened(this);
            }
        }
    }
    #endregion
    #region - IMPLEMENTS UIMainMenuSubPage
    /// <summary>
    /// Required by UIMainMenuSubPage; it returns this page's own object as the one containing its
    /// buttons.
    /// </summary>
    public GameObject ButtonContainingObject
    {
        get { return gameObject; }
    }
    #endregion

    #region - PRIVATE
    /// <summary>
    /// Becomes true once the preview model reports fully loaded. Update then shows the model and
    /// logs the load time, measured from m_startLoading, in milliseconds.
    /// </summary>
    private bool m_loadingComplete;
    private double m_startLoading;


    /// <summary>
    /// Camera distance limits. ZOOM_OUT_ZOOM and MAX_ZOOM share one value, as do ZOOM_IN_ZOOM and
    /// MIN_ZOOM, and testZoomBounds clamps m_desiredZoom between them.
    /// </summary>
    private const float ZOOM_OUT_ZOOM = 9.404299f;
    private const float ZOOM_OUT_Y = 4.41f;

    private const float ZOOM_IN_ZOOM = 4.152665f;
    public const float MAX_ZOOM = 9.404299f;
    public const float MIN_ZOOM = 4.152665f;
    /// <summary>
    /// Camera height at full zoom-out. findDesiredY and setDisplayedCharacterScale interpolate from
    /// here toward the head bone height as the camera zooms in.
    /// </summary>
    public const float MIN_Y = 4.470431f;

    private const double ZOOM_LENGTH = 0.2f;

    /// <summary>
    /// World position where the preview stands and the yaw it faces. The camera zooms toward and
    /// away from this point.
    /// </summary>
    private Vector3 m_charPos = new Vector3(399.1217684f, 2.612532616f, -168.0556335f);
    private float m_charAngle = 87.57497f;

    private ATTRIBUTE m_editingAttribute = ATTRIBUTE.FACE;
    /// <summary>
    /// The class in effect when the class popup opened; clicking off the popup restores it.
    /// </summary>
    private CLASS_TYPE m_edittingType;
    private int m_currentClass = (int)CLASS_TYPE.CLASS_TYPE_WARRIOR;

    /// <summary>
    /// Current body scale. Randomise and OnSizeChange keep it within the size bounds, and it is
    /// sent with the create request.
    /// </summary>
    private float m_scale = 1.0f;

    private double m_zoomStart;

    /// <summary>
    /// Time in seconds at which the delayed class emote plays. -1 marks it unset, and
    /// setAnimationTimer checks for that before setting a new deadline.
    /// </summary>
    private double m_classTimeDelay = -1.0f;

    private float m_angle;

    private UIPanel m_fadingPanel = null;

    /// <summary>
    /// The background name task fills m_newNames, which is guarded by its own lock.
    /// m_randomNameList holds the names moved out of it on the main thread, and RandomName consumes
    /// them from the front.
    /// </summary>
    private List<string> m_newNames = new List<string>();
    private List<string> m_randomNameList = new List<string>();
    /// <summary>
    /// True until the player types a name. While it is true, switching gender on Summary swaps in a
    /// fresh random name.
    /// </summary>
    private bool m_bUsingRandomName = true;

    private GameObject m_btnBack = null;

    private GameObject m_currentItemSelected = null;
    private GameObject m_txtEnterName = null;

    private BASIC_ANIMATIONS standAnim = BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK_MODE_STAND;

    private UIScrollBar m_scrollSize = null;

    private CharacterCreate.CHARACTER_CREATE_STAGE m_currentStage = CHARACTER_CREATE_STAGE.Summary;

    private CCharacter m_displayedCharacter;
    private CCharacterData m_characterData;
    private CController m_controller;
    private int m_currentRace = 0;

    /// <summary>
    /// Set when a create request is sent. Update polls the network command status each frame and
    /// clears the flag on acceptance or rejection, and CreateCharacter ignores clicks while it is
    /// set.
    /// </summary>
    private bool m_awaitingApproval;

    private string m_Name = string.Empty;
    private UIMainMenu m_mainMenuLink;

    /// <summary>
    /// Zoom and height each have a target and a current value. setDisplayedCharacterScale moves the
    /// current values toward the targets at a capped speed each frame.
    /// </summary>
    public float m_desiredZoom = ZOOM_OUT_ZOOM;
    private float m_currentZoom = ZOOM_OUT_ZOOM;
    private float m_yoffset = ZOOM_OUT_Y;
    public float m_desiredYoffset = ZOOM_OUT_Y;

    private List<CStringsForID> m_strTitle = new List<CStringsForID>();
    private List<CStringsForID> m_strSubtitle = new List<CStringsForID>();
    private List<CStringsForID> m_strDescription = new List<CStringsForID>();

    /// <summary>
    /// True from Start until finishedTransition. While it holds, Update leaves the camera alone.
    /// </summary>
    private bool m_transitioning;

    private bool m_pageActive;

    private GameObject m_SummaryPage;
    private GameObject m_ClassSelectPopup;
    private GameObject m_ClassGenderControls;
    private GameObject m_AppearanceControls;
    private GameObject m_NameControls;
    private GameObject m_ServerSelectControls;

    private GameObject m_lblTitle;
    private GameObject m_lblSubtitle;
    private UIPanel m_pnlRightSummary;
    private UIPanel m_pnlLeftSummary;

    // Summary 
    private UIInput m_inptSummaryName;
    private GameObject m_btnClass;
    private UILabel m_lblClass;
    private GameObject m_btnServer;
    private UILabel m_lblServer;
    private GameObject m_btnRandomise;
    private GameObject m_btnCustomise;
    private GameObject m_btnEnterGame;
    private GameObject m_chkSumFemale;
    private GameObject m_chkSumMale;

    private UISprite m_imgSumTop;

    // ClassSelect Popup
    private GameObject m_objTouchArea;
    private GameObject m_chkSelectWarrior;
    private GameObject m_chkSelectRogue;
    private GameObject m_chkSelectRanger;
    private GameObject m_chkSelectMage;
    private GameObject m_chkSelectDruid;
    private GameObject m_btnClassSelectOk;
    private GameObject m_btnClickOffScreen;

    // Class Gender Control
    private GameObject m_chkDruid;
    private GameObject m_chkFemale;
    private GameObject m_chkMage;
    private GameObject m_chkMale;
    private GameObject m_chkRanger;
    private GameObject m_chkRogue;
    private GameObject m_chkWarrior;
    private GameObject m_lblDescription;
    private GameObject m_imgTop;

    private GameObject m_btnClassNext;

    // Appearance Controls
    private GameObject m_btnAppearanceNext;
    private GameObject m_btnAppearanceRandomise;

    private GameObject m_btnFaceType;
    private GameObject m_btnSkinColour;
    private GameObject m_btnSizeUp;
    private GameObject m_btnSizeDown;
    private GameObject m_btnBeardColour;
    private GameObject m_btnBeardStyle;
    private GameObject m_btnHairStyle;
    private GameObject m_btnHairColour;

    //NameControl
    private UIInput m_inptName;
    private GameObject m_btnRandomName;
    private GameObject m_btnNameNext;

    //Circular Camera
    private GameObject m_PlayerCamera;
    private GameObject m_screenPanel;

    /// <summary>
    /// Number of fingers on the touch area. On mobile it is read from Input.touchCount; elsewhere
    /// OnPress counts it up and down.
    /// </summary>
    private int m_numTouches = 0;
    /// <summary>
    /// Horizontal unit vector from the camera toward the character, fixed in finishedTransition.
    /// The camera backs away along it by the zoom distance.
    /// </summary>
    private Vector3 m_zoomDirection;
    private float m_oldPinchDistance = 0;
    
    /// <summary>
    /// Record which zoom preset the Appearance buttons last chose, so repeated clicks on the same
    /// kind of button do not restart that zoom.
    /// </summary>
    private bool isCloseZoom = false;
    private bool isFarZoom = false;

    private PreLoadedRepository maleRepository;
    private PreLoadedRepository femaleRepository;

    /// <summary>
    /// Unity start-up. It fetches the controller, loads the three string tables, finds every
    /// control by name and hooks up the name inputs and the touch area. The screen starts hidden,
    /// with the panel and both summary panels at alpha 0 and the camera off, until the page is
    /// opened and faded in.
    /// </summary>
    private void Start()
    {
        m_transitioning = true;
        m_startLoading = NetTime.Now;

        // Registers this object as the button handler, so clicks arrive in ButtonPressed.
        CUtilities.SetUpButtonManager(this);

        m_PlayerCamera = GameObject.Find("ZoneRoot/Cameras/Camera_Movement");

        m_screenPanel = GameObject.Find("UICharacterCreatePanel");

        m_fadingPanel = m_screenPanel.GetComponent<UIPanel>();

        if (m_fadingPanel != null)
        {
            m_fadingPanel.alpha = 0.0f;
        }

        m_objTouchArea = GameObject.Find("objTouchArea");
        if (m_objTouchArea != null)
        {
            UIEventListener.Get(m_objTouchArea).onPress += OnPress;
            UIEventListener.Get(m_objTouchArea).onDrag += OnDrag;

        }

        // If the controller object cannot be found, the exception is only logged and m_controller
        // stays null.
        try
        {
            GameObject controllerObject = GameObject.Find("ControllerObject");
            m_controller = controllerObject.GetComponent<CController>();
        }
        catch (Exception e)
        {
            CUtilities.logDebug("ServerStatusTask :: webException " + e.Message);
        }


        // The title and subtitle lists are indexed by stage number, and the description list by
        // class value.
        CStringsForID.ReadStringIDsIntoVector(m_strTitle, "character_create_screens_title_description");
        CStringsForID.ReadStringIDsIntoVector(m_strSubtitle, "character_create_screens_subtitle_description");
        CStringsForID.ReadStringIDsIntoVector(m_strDescription, "class_descriptions");

        //Header Buttons
        m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");

        m_SummaryPage = GameObject.Find("SummaryPage");

        m_pnlLeftSummary = m_SummaryPage.transform.Find("pnlLeftSummary").GetComponent<UIPanel>();
        m_pnlRightSummary = m_SummaryPage.transform.Find("pnlRightSummary").GetComponent<UIPanel>();
        if (m_pnlLeftSummary != null)
        {
            m_pnlLeftSummary.alpha = 0.0f;
        }
        if (m_pnlRightSummary != null)
        {
            m_pnlRightSummary.alpha = 0.0f;
        }

        m_ClassGenderControls = CUtilities.RecursiveFind(gameObject, "ClassGenderControls");
        m_AppearanceControls = CUtilities.RecursiveFind(gameObject, "AppearanceControls");
        m_NameControls = CUtilities.RecursiveFind(gameObject, "NameControls");
        m_ClassSelectPopup = CUtilities.RecursiveFind(gameObject, "ClassSelectPopup");
        
        m_lblTitle = CUtilities.RecursiveFind(gameObject, "lblTitle");
        m_lblSubtitle = CUtilities.RecursiveFind(gameObject, "lblSubtitle");

        if (m_SummaryPage != null)
        {
            GameObject inptSummaryName =CUtilities.RecursiveFind(m_SummaryPage, "inptName");
            if (inptSummaryName != null)
            {
                m_inptSummaryName = inptSummaryName.GetComponent<UIInput>();
            }

            if (m_inptSummaryName != null)
            {
                // Capping input here keeps typed names within the same 15 characters that
                // checkNameInput accepts.
                m_inptSummaryName.characterLimit = CHARACTER_NAME_LIMIT;
            }

            // Typing marks the name as the player's own, and losing focus runs the space check.
            UIEventListener.Get(m_inptSummaryName.gameObject).onInput += NameInputSubmitted;
            UIEventListener.Get(m_inptSummaryName.gameObject).onSelect += checkNameForSpaces;

            m_btnClass = CUtilities.RecursiveFind(m_SummaryPage, "btnClass");
            m_btnServer = CUtilities.RecursiveFind(m_SummaryPage, "btnServer");

            m_chkSumFemale = CUtilities.RecursiveFind(m_SummaryPage, "chkSumFemale");
            m_chkSumMale = CUtilities.RecursiveFind(m_SummaryPage, "chkSumMale");

            m_btnRandomise = CUtilities.RecursiveFind(m_SummaryPage, "btnRandomise");
            m_btnCustomise = CUtilities.RecursiveFind(m_SummaryPage, "btnCustomise");
            m_btnEnterGame = CUtilities.RecursiveFind(m_SummaryPage, "btnEnterGame");

            GameObject imgSumTop = CUtilities.RecursiveFind(m_SummaryPage, "imgSumTop");
            if (imgSumTop != null)
            {
                m_imgSumTop = imgSumTop.GetComponentInChildren<UISprite>();
            }
            if (m_btnServer != null)
            {
                m_lblServer = m_btnServer.GetComponentInChildren<UILabel>();
            }

            if (m_btnClass != null)
            {
                m_lblClass = m_btnClass.GetComponentInChildren<UILabel>();
            }
        }
        if (m_ClassSelectPopup != null)
        {
            m_chkSelectWarrior = CUtilities.RecursiveFind(m_ClassSelectPopup, "chkWarrior");
            m_chkSelectRogue = CUtilities.RecursiveFind(m_ClassSelectPopup, "chkRogue");
            m_chkSelectRanger = CUtilities.RecursiveFind(m_ClassSelectPopup, "chkRanger");
            m_chkSelectMage = CUtilities.RecursiveFind(m_ClassSelectPopup, "chkMage");
            m_chkSelectDruid = CUtilities.RecursiveFind(m_ClassSelectPopup, "chkDruid");
            m_btnClassSelectOk = CUtilities.RecursiveFind(m_ClassSelectPopup, "btnClassSelectOk");

            m_btnClickOffScreen = CUtilities.RecursiveFind(m_ClassSelectPopup, "btnClickOffScreen");
        }

        if (m_ClassGenderControls != null)
        {
            m_chkDruid = CUtilities.RecursiveFind(m_ClassGenderControls, "chkDruid");
            m_chkFemale = CUtilities.RecursiveFind(m_ClassGenderControls, "chkFemale");
            m_chkMage = CUtilities.RecursiveFind(m_ClassGenderControls, "chkMage");
            m_chkMale = CUtilities.RecursiveFind(m_ClassGenderControls, "chkMale");
            m_chkRanger = CUtilities.RecursiveFind(m_ClassGenderControls, "chkRanger");
            m_chkRogue = CUtilities.RecursiveFind(m_ClassGenderControls, "chkRogue");
            m_chkWarrior = CUtilities.RecursiveFind(m_ClassGenderControls, "chkWarrior");
            m_lblDescription = CUtilities.RecursiveFind(m_ClassGenderControls, "lblDescription");
            m_imgTop = CUtilities.RecursiveFind(m_ClassGenderControls, "imgTop");

            m_btnClassNext = CUtilities.RecursiveFind(m_ClassGenderControls, "btnClassNext");
        }

        
        if (m_AppearanceControls != null)
        {
            m_btnAppearanceNext = CUtilities.RecursiveFind(m_AppearanceControls, "btnAppearanceNext");
            m_btnAppearanceRandomise = CUtilities.RecursiveFind(m_AppearanceControls, "btnAppearanceRandomise");   
            m_btnFaceType = CUtilities.RecursiveFind(m_AppearanceControls, "btnFaceType");
            m_btnSkinColour = CUtilities.RecursiveFind(m_AppearanceControls, "btnSkinColour");
            m_btnSizeUp = CUtilities.RecursiveFind(m_AppearanceControls, "btnSizeUp");
            m_btnSizeDown = CUtilities.RecursiveFind(m_AppearanceControls, "btnSizeDown");
            m_btnHairStyle = CUtilities.RecursiveFind(m_AppearanceControls, "btnHairStyle");
            m_btnHairColour = CUtilities.RecursiveFind(m_AppearanceControls, "btnHairColour");
            m_btnBeardColour = CUtilities.RecursiveFind(m_AppearanceControls, "btnBeardColour");
            m_btnBeardStyle = CUtilities.RecursiveFind(m_AppearanceControls, "btnBeardStyle");
        }

        if (m_NameControls != null)
        {
            GameObject inptNameControls = CUtilities.RecursiveFind(m_NameControls, "inptName");
            if (inptNameControls != null)
            {
                m_inptName = inptNameControls.GetComponent<UIInput>();
            }

            if (m_inptName != null)
            {
                m_inptName.characterLimit = CHARACTER_NAME_LIMIT;
            }

            UIEventListener.Get(m_inptName.gameObject).onInput += NameInputSubmitted;
            UIEventListener.Get(m_inptName.gameObject).onSelect += checkNameForSpaces;

            m_btnRandomName = CUtilities.RecursiveFind(m_NameControls, "btnRandomName");
            m_btnNameNext = CUtilities.RecursiveFind(m_NameControls, "btnNameNext");
        }

        // Entry 0 of each list belongs to the Summary stage, which is the starting stage.
        m_lblTitle.GetComponent<UILabel>().text = CStringsForID.GetStringForID(m_strTitle, 0);
        m_lblSubtitle.GetComponent<UILabel>().text = CStringsForID.GetStringForID(m_strSubtitle, 0);

        // UI scaling is applied once here; the camera is then switched off until the page becomes
        // active.
        resize();

        enableCameras(false);
    }

    private void loadPrecachedResources()
    {
        maleRepository = new PreLoadedRepository(m_controller, 0);
        femaleRepository = new PreLoadedRepository(m_controller, 2);

        for (GENDER i = GENDER.GENDER_MALE; i < GENDER.GENDER_MAX; i++)
        {
            List<CBodyPartData> repository = new List<CBodyPartData>();

            for (int j = 0; j < m_controller.m_ModelIDTemplateManager.m_PCFaceModelIDTemplates.Count; j++)
            {
                CModelIDs.AddFace(repository, m_controller.m_ModelIDTemplateManager.m_PCFaceModelIDTemplates[j].m_modelIDTemplate_id,
                                  m_controller, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE, i, RACE_TYPE.RACE_TYPE_HIGHLANDER);
            }

            //Beards
            for (int j = 0; j < m_controller.m_ModelIDTemplateManager.m_PCFaceAccessoryModelIDTemplates.Count; j++)
            {
                CModelIDs.AddFaceAccessory(repository, m_controller.m_ModelIDTemplateManager.m_PCFaceAccessoryModelIDTemplates[j].m_modelIDTemplate_id,
                                           m_controller, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY, i, RACE_TYPE.RACE_TYPE_HIGHLANDER);
            }

            //And hair...
            for (int j = 0; j < m_controller.m_ModelIDTemplateManager.m_PCHairModelIDTemplates.Count; j++)
            {
                CModelIDs.AddHair(repository, m_controller.m_ModelIDTemplateManager.m_PCHairModelIDTemplates[j].m_modelIDTemplate_id,
                                  m_controller, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR, i, RACE_TYPE.RACE_TYPE_HIGHLANDER);
            }


            for (CLASS_TYPE currentClass = CLASS_TYPE.CLASS_TYPE_WARRIOR; currentClass < CLASS_TYPE.CLASS_TYPE_MAX; currentClass++)
            {
                List<int> eqipmentIds = m_controller.GetClassNameManager().GetStartingEqiupmentForClass(currentClass);

                for (int j = 0; j < eqipmentIds.Count; j++)
                {
                    CItemTemplate itemTemplate = m_controller.m_masterItemsManager.GetItemTemplateForID(eqipmentIds[j]);
                    int modelID = itemTemplate.GetModelID();

                    CModelIDs.AddItemAboveSkin(repository, m_controller,
                                              (HW_CHARACTER_SLOT_IDS)itemTemplate.m_EquipSlot,
                                               modelID ,
                                               0, i,
                                               RACE_TYPE.RACE_TYPE_HIGHLANDER);
                }

                if (currentClass == CLASS_TYPE.CLASS_TYPE_RANGER)
                {
                    CItemTemplate itemTemplate = m_controller.m_masterItemsManager.GetItemTemplateForID(15038);
                    if (itemTemplate != null)
                    {
                        CModelIDs.AddItemAboveSkin(repository, m_controller,
                                              HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND,
                                               itemTemplate.GetModelID(),
                                               0, i,
                                               RACE_TYPE.RACE_TYPE_HIGHLANDER);
                    }
                }
            }


            addMeshesToList(i, repository);

        }

    }

    private void addMeshesToList(GENDER gender, List<CBodyPartData> theList)
    {
        for (int i = 0; i < theList.Count; i++)
        {
            CBodyPartData partData = theList[i];
            List<CMeshData> meshDataList = partData.GetMeshData();

            if (meshDataList.Count > 0)
            {
                for (int j = 0; j < meshDataList.Count; j++)
                {
                    if (gender == GENDER.GENDER_MALE)
                    {
                        maleRepository.AddItem(m_controller.m_resourceManager, meshDataList[j], CBGLoadingTask.Priority.Immediate);
                    }
                    else
                    {
                        femaleRepository.AddItem(m_controller.m_resourceManager, meshDataList[j], CBGLoadingTask.Priority.Immediate);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Passes the back button, title, the four control groups and the class popup to
    /// CController.resizeObject. The subtitle's local scale is multiplied by
    /// CController.m_uiScaling on all three axes instead.
    /// </summary>
    private void resize()
    {
        CController.resizeObject(m_btnBack);
        CController.resizeObject(m_lblTitle);
        Vector3 v = m_lblSubtitle.transform.localScale;
        m_lblSubtitle.transform.localScale = new Vector3(v.x * CController.m_uiScaling, v.y * CController.m_uiScaling, v.z * CController.m_uiScaling);

        CController.resizeObject(m_SummaryPage);
        CController.resizeObject(m_ClassGenderControls);
        CController.resizeObject(m_AppearanceControls);
        CController.resizeObject(m_NameControls);
        CController.resizeObject(m_ClassSelectPopup);
    }

    /// <summary>
    /// Moves the camera, not the character. While zoom is off target, it steps toward the target at
    /// up to 10 units per second, and the height is recomputed from the new zoom, overwriting the
    /// height target. Only once zoom has settled does height ease toward its target, at up to 4
    /// units per second. At a deltaTime of 0.02 the zoom step is capped at 0.2.
    /// </summary>
    private void setDisplayedCharacterScale()
    {
        if (m_displayedCharacter != null && m_PlayerCamera != null)
        {
            if (m_currentZoom != m_desiredZoom)
            {
                float delta = m_desiredZoom - m_currentZoom;

                const float maxSpeed = 10.0f;

                if (delta > Time.deltaTime * maxSpeed)
                {
                    delta = Time.deltaTime * maxSpeed;
                }
                else if (delta < -Time.deltaTime * maxSpeed)
                {
                    delta = -Time.deltaTime * maxSpeed;
                }

                m_currentZoom += delta;

                Vector3 keyBonePos = m_displayedCharacter.GetModelController().getKeyBonePos(BONE_POSITION.BONE_POSITION_HEAD, new Vector3(0, -0.1f, 0));

                // 0 at full zoom-out and 1 at full zoom-in. At the midpoint zoom of 6.778482 it is
                // 0.5; with the head bone at y 6.47 the height becomes 0.5 * (6.47 - 4.470431) +
                // 4.470431, about 5.47.
                float zoomPercentage = (ZOOM_OUT_ZOOM - m_currentZoom) / (ZOOM_OUT_ZOOM - ZOOM_IN_ZOOM);

                m_yoffset = zoomPercentage * (keyBonePos.y - CharacterCreate.MIN_Y) + CharacterCreate.MIN_Y;
                m_desiredYoffset = m_yoffset;
            }
            else if (m_yoffset != m_desiredYoffset)
            {
                float delta = m_desiredYoffset - m_yoffset;
                const float maxSpeed = 4.0f;

                if (delta > Time.deltaTime * maxSpeed)
                {
                    delta = Time.deltaTime * maxSpeed;
                }
                else if (delta < -Time.deltaTime * maxSpeed)
                {
                    delta = -Time.deltaTime * maxSpeed;
                }

                m_yoffset += delta;
            }

            // The camera sits at the current height offset, m_currentZoom units back from the
            // character along the horizontal zoom direction.
            Vector3 cameraPos = m_charPos;

            cameraPos.y = m_yoffset;

            cameraPos -= m_currentZoom * m_zoomDirection;

            m_PlayerCamera.transform.localPosition = cameraPos;
        }
    }
    private List<int> CreateList(String data)
    {
        List<int> theData = new List<int>();

        int i;
        foreach (char achar in data )
        {
            i = (int) achar;
            theData.Add(i);
        }

        return theData;
    }

    /// <summary>
    /// Per-frame work, skipped while the page is inactive. In order: mark loading done, update the
    /// model and ease the camera, handle the create reply, restart the idle animation, enable Enter
    /// Game, fire any delayed class emote, read the zoom keys, then merge fetched names.
    /// </summary>
    private void Update()
    {
        if (!m_pageActive)
        {
            return;
        }

        // Until loading completes, the model is checked every frame; with no displayed character,
        // loading counts as finished.
        if (!m_loadingComplete)
        {
            bool finishedLoading = true;
            if (m_displayedCharacter != null)
            {
                CMD5_Model model = m_displayedCharacter.GetModelBase();
                if (!model.m_isFullyLoaded)
                {
                    finishedLoading = false;
                }
            }

            if (finishedLoading)
            {
                m_displayedCharacter.Visible = true;
                CUtilities.logDebug("@@@@@@@ Time taken to load everything=" + ((NetTime.Now - m_startLoading) * 1000.0).ToString("F2"));
            }
            m_loadingComplete = finishedLoading;
        }

        if (m_displayedCharacter != null)
        {
            if (m_displayedCharacter.GetModelController() != null)
            {
                m_displayedCharacter.GetModelController().update();

                if (m_controller != null)
                {
                    if (m_controller.m_uiMainMenu != null && !m_transitioning)
                    {
                        if (m_currentZoom != m_desiredZoom || m_yoffset != m_desiredYoffset)
                        {
                            setDisplayedCharacterScale();
                        }
                    }
                }
            }
        }


        if (m_awaitingApproval)
        {
            NetworkManager.NetworkCommandStatus status = m_controller.m_networkManager.m_currentCommandStatus;
            // Accepted clears the saved draft and flags the controller to start the game. Rejected
            // shows the server's reply text and keeps the draft, so the player can edit and retry.
            if (status == NetworkManager.NetworkCommandStatus.Accepted)
            {
                m_awaitingApproval = false;

                m_controller.SavedCharacterData = null;

                m_controller.m_gameStartPending = true;
            }
            else if (status == NetworkManager.NetworkCommandStatus.Rejected)
            {
                m_awaitingApproval = false;
                m_controller.CreateAlert("Character Approval", m_controller.m_networkManager.m_currentNetworkCommandReplyString);


            }
        }

        CMD5_ModelController modelController = null;
        if (m_displayedCharacter != null)
        {
            modelController = m_displayedCharacter.GetModelController();
        }
        if (modelController != null)
        {
            // When a one-shot animation such as the class emote ends, the stand animation is
            // restarted as a loop.
            if (modelController.AnimationFinished() == true)
            {
                modelController.setAnimation(standAnim, m_displayedCharacter.GetSubType());
                modelController.playAnimation(false, true);
            }
        }

        // Enter Game is enabled only while the summary name passes checkNameInput, rechecked every
        // frame.
        if (checkNameInput())
        {
            m_btnEnterGame.GetComponent<UIButton>().enabled = true;
        }
        else
        {
            m_btnEnterGame.GetComponent<UIButton>().enabled = false;
        }

        // The class emote is delayed. When the model is seen fully loaded, setAnimationTimer sets
        // a deadline 0.5 s ahead; once the current time reaches m_classTimeDelay, the emote plays
        // and the timer resets to -1.
        if (m_bWaitingToPlayAnimation)
        {
            if (m_displayedCharacter.GetModelBase().m_isFullyLoaded)
            {
                setAnimationTimer();
            }

            if (m_controller.SystemcurrentTimeSeconds() >= m_classTimeDelay)
            {
                doClassAnimation(m_characterData.m_classType);

                m_classTimeDelay = -1;
                m_bWaitingToPlayAnimation = false;
            }
        }

        updateInput();

        // Names are taken only after the request flag drops. They are copied under the list's lock
        // so the background task cannot write during the copy, and the first name is used only if
        // the player has none.
        if(!CharacterCreate.RequestingNames && m_waitingForNames)
        {
            lock(m_newNames)
            {
                m_randomNameList.AddRange(m_newNames);
                m_newNames.Clear();
            }

            if(m_Name == string.Empty && m_randomNameList.Count > 0)
            {
                string nextName = m_randomNameList[0];
                m_randomNameList.RemoveAt(0);
                SetCharacterName(nextName);

            }


            m_waitingForNames = false;
        }
    }

    /// <summary>
    /// Holding Page Up or Page Down divides or multiplies the zoom target by 1.01 each frame, then
    /// clamps it and refreshes the height target; 9.404299 / 1.01 is about 9.311.
    /// </summary>
    private void updateInput()
    {
        if (Input.GetKey(KeyCode.PageUp)) //for pc testing zoom in
        {
            m_desiredZoom /= 1.01f;
            testZoomBounds();
        }
        else if (Input.GetKey(KeyCode.PageDown)) //for pc testing zoom out
        {
            m_desiredZoom *= 1.01f;
            testZoomBounds();
        }
    }

    /// <summary>
    /// Truncates the name to 15 characters and writes it to both the Name stage and Summary inputs,
    /// so they agree.
    /// </summary>
    private void SetCharacterName(string newName)
    {
        CUtilities.logDebug("New Name :" + newName);
        if (newName.Length > CHARACTER_NAME_LIMIT)
        {
            newName = newName.Substring(0, CHARACTER_NAME_LIMIT);
        }
        m_Name = newName;

        m_inptName.value = newName;
        m_inptSummaryName.value = newName;
    }

    /// <summary>
    /// Returns false for an empty name, one over 15 characters, or the literal placeholder text
    /// "Enter Name".
    /// </summary>
    private bool checkNameInput()
    {
        string inputName = m_inptSummaryName.GetComponent<UIInput>().value;

        if (inputName == string.Empty || inputName.Length > CHARACTER_NAME_LIMIT ||
            inputName == "Enter Name")
        {
            return false;
        }
            
        return true;
    }

    /// <summary>
    /// Switches stages and does nothing if newPage is already current. Otherwise it hides the old
    /// stage's controls, saving the name label text when leaving Summary or Name. It then shows the
    /// new stage's controls and reapplies class details and equipment. The title changes only when
    /// the new stage supplies one, but the subtitle is always set, so a stage with no case, such as
    /// ServerSelect, leaves it empty.
    /// </summary>
    private void SetPage(CharacterCreate.CHARACTER_CREATE_STAGE newPage)
    {
        string titleString = string.Empty;
        string subtitleString = string.Empty;

        if (newPage == m_currentStage)
        {
            return;
        }

        switch (m_currentStage)
        {
            case CHARACTER_CREATE_STAGE.Summary:
                // The name is read from the input's child label text, so whatever that label shows
                // is carried to the next stage.
                m_Name = m_inptSummaryName.GetComponentInChildren<UILabel>().text;
                m_SummaryPage.SetActive(false);
                break;
            case CHARACTER_CREATE_STAGE.ClassGender:
                m_ClassGenderControls.SetActive(false);
                break;
            case CHARACTER_CREATE_STAGE.Appearance:
                 CUtilities.SetActiveRecursively(m_AppearanceControls, false);
                 // Leaving Appearance resets the zoom target, so the close face zoom does not
                 // carry over.
                 m_desiredZoom = ZOOM_OUT_ZOOM;
                break;
            case CHARACTER_CREATE_STAGE.Name:
                m_Name = m_inptName.GetComponentInChildren<UILabel>().text;
                CUtilities.SetActiveRecursively(m_NameControls, false);
                break;
            case CHARACTER_CREATE_STAGE.ServerSelect:
                break;
            default:
                break;
        }

        switch (newPage)
        {
            case CHARACTER_CREATE_STAGE.Summary:
                m_SummaryPage.SetActive(true);

                if (m_Name != null)
                {
                    m_inptSummaryName.value = m_Name;

                }

                if (checkNameInput())
                {
                    m_btnEnterGame.GetComponent<UIButton>().enabled = true;
                }
                else
                {
                    m_btnEnterGame.GetComponent<UIButton>().enabled = false;
                }


                this.changeSummaryDetails(m_characterData.GetClassType());
                this.changeGender(CHARACTER_CREATE_STAGE.Summary, m_characterData.GetAppearance().GetGender());

                titleString = CStringsForID.GetStringForID(m_strTitle, (int)CHARACTER_CREATE_STAGE.Summary);
                subtitleString = CStringsForID.GetStringForID(m_strSubtitle, (int)CHARACTER_CREATE_STAGE.Summary);
                this.ChangeEquipmentForClass();
                break;
            case CHARACTER_CREATE_STAGE.ClassGender:
                m_ClassGenderControls.SetActive(true);
                this.changeGender(CHARACTER_CREATE_STAGE.ClassGender, m_characterData.GetAppearance().GetGender());

                titleString = CStringsForID.GetStringForID(m_strTitle, (int)CHARACTER_CREATE_STAGE.ClassGender);
                subtitleString = CStringsForID.GetStringForID(m_strSubtitle, (int)CHARACTER_CREATE_STAGE.ClassGender);
                this.ChangeEquipmentForClass();
                break;
            case CHARACTER_CREATE_STAGE.Appearance:
                CUtilities.SetActiveRecursively(m_AppearanceControls, true);
                // Beard buttons are hidden for females; for males they stay active from the
                // recursive enable just above.
                if (m_characterData.GetAppearance().GetGender() == GENDER.GENDER_FEMALE)
                {
                    CUtilities.SetActiveRecursively(m_btnBeardStyle, false);
                    CUtilities.SetActiveRecursively(m_btnBeardColour, false);
                }

                titleString = CStringsForID.GetStringForID(m_strTitle, (int)CHARACTER_CREATE_STAGE.Appearance);
                subtitleString = CStringsForID.GetStringForID(m_strSubtitle, (int)CHARACTER_CREATE_STAGE.Appearance);
                this.ChangeEquipmentForClass();
                break;
            case CHARACTER_CREATE_STAGE.Name:
                CUtilities.SetActiveRecursively(m_NameControls, true);
                m_inptName.GetComponentInChildren<UILabel>().text = m_Name;
                
                titleString = CStringsForID.GetStringForID(m_strTitle, (int)CHARACTER_CREATE_STAGE.Name);
                subtitleString = CStringsForID.GetStringForID(m_strSubtitle, (int)CHARACTER_CREATE_STAGE.Name);
                this.ChangeEquipmentForClass();
                break;
            default:
                break;
        }

        m_currentStage = newPage;

        // Runs after m_currentStage is updated. On ClassGender it refreshes the class toggles and
        // queues the emote; on other stages it updates the popup's toggles.
        this.changeClassDetails(m_characterData.m_classType);

        if (titleString != string.Empty)
        {
            m_lblTitle.GetComponent<UILabel>().text = titleString;
        }
        m_lblSubtitle.GetComponent<UILabel>().text = subtitleString;
   
    }

    /// <summary>
    /// Applies a gender only on the ClassGender and Summary stages. It updates that stage's pair of
    /// toggles and sets the gender, rig ID (0 for male, 2 for female) and current scale. On every
    /// stage it then rebuilds the model and restarts the stand animation. A real gender change
    /// empties the random name list, because those names were requested for the old gender.
    /// </summary>
    private void changeGender(CHARACTER_CREATE_STAGE currentStage, GENDER m_changeGenderTo)
    {
        if (m_changeGenderTo != m_characterData.GetAppearance().GetGender())
        {
            m_randomNameList.Clear();
        }

        if (currentStage == CHARACTER_CREATE_STAGE.ClassGender)
        {
            if (m_changeGenderTo == GENDER.GENDER_MALE)
            {
                m_chkMale.GetComponent<UIToggle>().value = true;
                m_chkFemale.GetComponent<UIToggle>().value = false;
                m_characterData.GetAppearance().SetScale(m_scale);
                m_characterData.GetAppearance().SetGender(GENDER.GENDER_MALE);
                m_characterData.GetAppearance().SetRigID(0);
            }
            else if (m_changeGenderTo == GENDER.GENDER_FEMALE)
            {
                m_chkFemale.GetComponent<UIToggle>().value = true;
                m_chkMale.GetComponent<UIToggle>().value = false;
                m_characterData.GetAppearance().SetScale(m_scale);
                m_characterData.GetAppearance().SetGender(GENDER.GENDER_FEMALE);
                m_characterData.GetAppearance().SetRigID(2);

            }
        }
        else if (currentStage == CHARACTER_CREATE_STAGE.Summary)
        {
            if (m_changeGenderTo == GENDER.GENDER_MALE)
            {
                m_chkSumMale.GetComponent<UIToggle>().value = true;
                m_chkSumFemale.GetComponent<UIToggle>().value = false;
                m_characterData.GetAppearance().SetScale(m_scale);
                m_characterData.GetAppearance().SetGender(GENDER.GENDER_MALE);
                m_characterData.GetAppearance().SetRigID(0);
            }
            else if (m_changeGenderTo == GENDER.GENDER_FEMALE)
            {
                m_chkSumFemale.GetComponent<UIToggle>().value = true;
                m_chkSumMale.GetComponent<UIToggle>().value = false;
                m_characterData.GetAppearance().SetScale(m_scale);
                m_characterData.GetAppearance().SetGender(GENDER.GENDER_FEMALE);
                m_characterData.GetAppearance().SetRigID(2);
            }
        }
        
        ResetDisplayedModel(CBGLoadingTask.Priority.Immediate);
    }
    
    /// <summary>
    /// Showing the popup hides Randomise, Customise and the subtitle and syncs the popup toggles to
    /// the current class. Hiding it restores those controls, refreshes the summary labels and plays
    /// the class emote. Both paths re-equip for the class.
    /// </summary>
    private void openClassSelectPopup(bool show)
    {
        if (show)
        {
            CUtilities.SetActiveRecursively(m_ClassSelectPopup, true);

            this.changeClassDetails(m_characterData.GetClassType());

            CUtilities.SetActiveRecursively(m_btnRandomise, false);
            CUtilities.SetActiveRecursively(m_btnCustomise, false);
            CUtilities.SetActiveRecursively(m_lblSubtitle, false);

            this.ChangeEquipmentForClass();
        }
        else
        {
            CUtilities.SetActiveRecursively(m_ClassSelectPopup, false);

            CUtilities.SetActiveRecursively(m_btnRandomise, true);
            CUtilities.SetActiveRecursively(m_btnCustomise, true);
            CUtilities.SetActiveRecursively(m_lblSubtitle, true);
            
            this.ChangeEquipmentForClass();
            this.changeSummaryDetails(m_characterData.GetClassType());
            this.doClassAnimation(m_characterData.GetClassType());
        }
    }

    /// <summary>
    /// Maps a class to its summary emblem sprite and label; a class with no case leaves both empty.
    /// It also shows the selected world's name on the server button's label.
    /// </summary>
    private void changeSummaryDetails(CLASS_TYPE classType)
    {
        string newImgSpriteName = string.Empty;
        string classTitleString = string.Empty;

        switch (classType)
        {
            case CLASS_TYPE.CLASS_TYPE_WARRIOR:
                newImgSpriteName = "char_emblem_warrior_1x";
                classTitleString = "Warrior";
                break;
            case CLASS_TYPE.CLASS_TYPE_ROGUE:
                newImgSpriteName = "char_emblem_rogue_1x";
                classTitleString = "Rogue";
                break;
            case CLASS_TYPE.CLASS_TYPE_RANGER:
                newImgSpriteName = "char_emblem_ranger_1x";
                classTitleString = "Ranger";
                break;
            case CLASS_TYPE.CLASS_TYPE_MAGE:
                newImgSpriteName = "char_emblem_mage_1x";
                classTitleString = "Mage";
                break;
            case CLASS_TYPE.CLASS_TYPE_DRUID:
                newImgSpriteName = "char_emblem_druid_1x";
                classTitleString = "Druid";
                break;
        }


        if (m_lblServer != null)
        {


            if (m_controller.m_networkManager.m_currentWorld != null)
            {
                m_lblServer.text = m_controller.m_networkManager.m_currentWorld.GetName();
            }
         }

        if (m_lblClass != null)
        {
            m_lblClass.text = classTitleString;
        }


        if (m_imgSumTop != null)
        {
            m_imgSumTop.spriteName = newImgSpriteName;
        }
    }

    /// <summary>
    /// Selects a class and resets the zoom target. On ClassGender it clears all five toggles and
    /// sprites, then marks the chosen one active and shows its description and emblem. It also
    /// writes the class, re-equips and queues the emote; a class with no case writes
    /// CLASS_TYPE_UNDEFINED. On other stages it only updates the popup toggles and writes the
    /// class, leaving re-equipping to the caller.
    /// </summary>
    private void changeClassDetails(CLASS_TYPE classType)
    {
        string classDescriptionString = string.Empty;
        string imgTopString = string.Empty;
        CLASS_TYPE newClassType = CLASS_TYPE.CLASS_TYPE_UNDEFINED;

        m_desiredZoom = ZOOM_OUT_ZOOM;
       
        if (m_currentStage == CHARACTER_CREATE_STAGE.ClassGender)
        {
            //For Character Appearance, Class Gender Page
            m_chkWarrior.GetComponent<UIToggle>().value = false;
            m_chkWarrior.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_warrior_inactive_1x";
            m_chkRogue.GetComponent<UIToggle>().value = false;
            m_chkRogue.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_rogue_inactive_1x";
            m_chkMage.GetComponent<UIToggle>().value = false;
            m_chkMage.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_mage_inactive_1x";
            m_chkDruid.GetComponent<UIToggle>().value = false;
            m_chkDruid.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_druid_inactive_1x";
            m_chkRanger.GetComponent<UIToggle>().value = false;
            m_chkRanger.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_ranger_inactive_1x";

            switch (classType)
            {
                case CLASS_TYPE.CLASS_TYPE_WARRIOR:
                    m_chkWarrior.GetComponent<UIToggle>().value = true;
                    m_chkWarrior.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_warrior_active_1x";

                    newClassType = CLASS_TYPE.CLASS_TYPE_WARRIOR;
                    // The description is looked up by the class's numeric value in the
                    // class_descriptions list.
                    classDescriptionString = CStringsForID.GetStringForID(m_strDescription, (int)classType);
                    imgTopString = "char_emblem_warrior_1x";

                    break;
                case CLASS_TYPE.CLASS_TYPE_ROGUE:
                    m_chkRogue.GetComponent<UIToggle>().value = true;
                    m_chkRogue.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_rogue_active_1x";

                    newClassType = CLASS_TYPE.CLASS_TYPE_ROGUE;
                    classDescriptionString = CStringsForID.GetStringForID(m_strDescription, (int)classType);
                    imgTopString = "char_emblem_rogue_1x";
                    break;
                case CLASS_TYPE.CLASS_TYPE_RANGER:
                    m_chkRanger.GetComponent<UIToggle>().value = true;
                    m_chkRanger.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_ranger_active_1x";

                    newClassType = CLASS_TYPE.CLASS_TYPE_RANGER;
                    classDescriptionString = CStringsForID.GetStringForID(m_strDescription, (int)classType);
                    imgTopString = "char_emblem_ranger_1x";
                    break;
                case CLASS_TYPE.CLASS_TYPE_MAGE:
                    m_chkMage.GetComponent<UIToggle>().value = true;
                    m_chkMage.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_mage_active_1x";

                    newClassType = CLASS_TYPE.CLASS_TYPE_MAGE;
                    classDescriptionString = CStringsForID.GetStringForID(m_strDescription, (int)classType);
                    imgTopString = "char_emblem_mage_1x";
                    break;
                case CLASS_TYPE.CLASS_TYPE_DRUID:
                    m_chkDruid.GetComponent<UIToggle>().value = true;
                    m_chkDruid.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_druid_active_1x";

                    newClassType = CLASS_TYPE.CLASS_TYPE_DRUID;
                    classDescriptionString = CStringsForID.GetStringForID(m_strDescription, (int)classType);
                    imgTopString = "char_emblem_druid_1x";
                    break;
            }

            m_lblDescription.GetComponent<UILabel>().text = classDescriptionString;
            m_imgTop.GetComponent<UISprite>().spriteName = imgTopString;
            
            {
                m_characterData.m_classType = newClassType;
            }
            this.ChangeEquipmentForClass();

            // Update plays the emote once the deadline from setAnimationTimer passes.
            m_bWaitingToPlayAnimation = true;

        }
        else
        {
        //For Summary Page Class Select
            m_chkSelectWarrior.GetComponent<UIToggle>().value = false;
            m_chkSelectWarrior.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_warrior_inactive_1x";
            m_chkSelectRogue.GetComponent<UIToggle>().value = false;
            m_chkSelectRogue.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_rogue_inactive_1x";
            m_chkSelectMage.GetComponent<UIToggle>().value = false;
            m_chkSelectMage.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_mage_inactive_1x";
            m_chkSelectDruid.GetComponent<UIToggle>().value = false;
            m_chkSelectDruid.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_druid_inactive_1x";
            m_chkSelectRanger.GetComponent<UIToggle>().value = false;
            m_chkSelectRanger.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_ranger_inactive_1x";

            switch (classType)
            {
                case CLASS_TYPE.CLASS_TYPE_WARRIOR:
                    m_chkSelectWarrior.GetComponent<UIToggle>().value = true;
                    m_chkSelectWarrior.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_warrior_active_1x";
                    {
                        m_characterData.m_classType = CLASS_TYPE.CLASS_TYPE_WARRIOR;
                    }
                    
                    break;
                case CLASS_TYPE.CLASS_TYPE_ROGUE:
                    m_chkSelectRogue.GetComponent<UIToggle>().value = true;
                    m_chkSelectRogue.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_rogue_active_1x";
                    {
                        m_characterData.m_classType = CLASS_TYPE.CLASS_TYPE_ROGUE;
                    }
                    break;
                case CLASS_TYPE.CLASS_TYPE_RANGER:
                    m_chkSelectRanger.GetComponent<UIToggle>().value = true;
                    m_chkSelectRanger.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_ranger_active_1x";

                    {
                        m_characterData.m_classType = CLASS_TYPE.CLASS_TYPE_RANGER;
                    }
                    break;
                case CLASS_TYPE.CLASS_TYPE_MAGE:
                    m_chkSelectMage.GetComponent<UIToggle>().value = true;
                    m_chkSelectMage.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_mage_active_1x";

                    {
                        m_characterData.m_classType = CLASS_TYPE.CLASS_TYPE_MAGE;
                    }
                    break;
                case CLASS_TYPE.CLASS_TYPE_DRUID:
                    m_chkSelectDruid.GetComponent<UIToggle>().value = true;
                    m_chkSelectDruid.transform.Find("Sprite").GetComponent<UISprite>().spriteName = "char_druid_active_1x";
                    {
                        m_characterData.m_classType = CLASS_TYPE.CLASS_TYPE_DRUID;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Plays the weapon emote once, without looping. Update's idle check switches back to the stand
    /// loop when it ends, and the class argument is not read.
    /// </summary>
    private void doClassAnimation(CLASS_TYPE m_newClassType)
    {
        CMD5_ModelController modelController = null;
        if (m_displayedCharacter != null)
        {
            modelController = m_displayedCharacter.GetModelController();
        }
        if (modelController != null)
        {
            modelController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_EMOTE_WEAPON, m_displayedCharacter.GetSubType());
            modelController.playAnimation(true, false);
        }
    }

    /// <summary>
    /// Click dispatch. The current stage is checked first, and each branch compares the clicked
    /// object only against that stage's controls. A click matching none of them does nothing.
    /// </summary>
    public void ButtonPressed(UnityEngine.GameObject button)
    {
        CUtilities.logDebug("ButtonPressed:" + button.gameObject.name);

        if (m_currentStage == CHARACTER_CREATE_STAGE.Summary)
        {
              if (button == m_btnBack)
             {
                GoBack();
             }
            else if (button == m_btnServer)
            {
                // Changing server drops the current world and session and sends the menu to world
                // selection.
                m_mainMenuLink.SetNextPage(UIMainMenu.SIGNIN_PAGES.WorldSelect);
                this.m_controller.m_networkManager.m_currentWorld = null;
                this.m_controller.m_networkManager.logout();
                this.m_controller.m_networkManager.SetConnectionState(NetworkManager.NetworkConnectionStatus.CS_NeedWorldSelect);

            }
            else if (button == m_btnEnterGame)
            {
                // The flag comes from checkNameForSpaces, set when a name input lost focus holding
                // two or more spaces.
                if (m_bContainsTooManySpaces)
                {
                    m_controller.CreateAlert("Character Name Approval", "This character name contains too many spaces. Please try another name.");
                }
                else
                {
                    CreateCharacter();
                }
            }
            else if (button == m_btnRandomise)
            {
                Randomise(true);
            }
            else if (button == m_btnCustomise)
            {
                // From Summary, Customise moves to the next stage, ClassGender.
                SetPage(m_currentStage+1);
            }
            else if (button == m_chkSumMale)
            {
                this.changeGender(CHARACTER_CREATE_STAGE.Summary, GENDER.GENDER_MALE);
                // The name is swapped only when the player has not typed one.
                if (m_bUsingRandomName)
                {
                    RandomName();
                }
            }
            else if (button == m_chkSumFemale)
            {
                this.changeGender(CHARACTER_CREATE_STAGE.Summary, GENDER.GENDER_FEMALE);
                if (m_bUsingRandomName)
                {
                    RandomName();
                }
            }
            else if (button == m_btnClass)
            {
                // Remember the class so that clicking outside the popup can cancel back to it.
                m_edittingType = m_characterData.GetClassType();
                openClassSelectPopup(true);
            }
            else if (button == m_chkSelectWarrior)
            {
                this.changeClassDetails(CLASS_TYPE.CLASS_TYPE_WARRIOR);
                openClassSelectPopup(false);
            }
            else if (button == m_chkSelectRogue)
            {
                this.changeClassDetails(CLASS_TYPE.CLASS_TYPE_ROGUE);
                openClassSelectPopup(false);
            }
            else if (button == m_chkSelectRanger)
            {
                this.changeClassDetails(CLASS_TYPE.CLASS_TYPE_RANGER);
                openClassSelectPopup(false);
            }
            else if (button == m_chkSelectMage)
            {
                this.changeClassDetails(CLASS_TYPE.CLASS_TYPE_MAGE);
                openClassSelectPopup(false);
            }
            else if (button == m_chkSelectDruid)
            {
                this.changeClassDetails(CLASS_TYPE.CLASS_TYPE_DRUID);
                openClassSelectPopup(false);
            }
            else if (button == m_btnClickOffScreen)
            {
                // Cancel restores the class held when the popup opened. Closing the popup then
                // re-equips and replays the emote for that class.
                m_characterData.m_classType = m_edittingType;
                openClassSelectPopup(false);
            }
        }
        else if (m_currentStage == CHARACTER_CREATE_STAGE.ClassGender)
        {
            if (button == m_btnBack)
            {
                GoBack();
            }
            else if (button == m_btnClassNext)
            {
                SetPage(m_currentStage+1);
            }
            else if (button == m_chkMale)
            {
                this.changeGender(CHARACTER_CREATE_STAGE.ClassGender, GENDER.GENDER_MALE);
            }
            else if (button == m_chkFemale)
            {
                this.changeGender(CHARACTER_CREATE_STAGE.ClassGender, GENDER.GENDER_FEMALE);
            }
            else if (button == m_chkWarrior)
            {
                this.changeClassDetails(CLASS_TYPE.CLASS_TYPE_WARRIOR);
            }
            else if (button == m_chkRogue)
            {
                this.changeClassDetails(CLASS_TYPE.CLASS_TYPE_ROGUE);
            }
            else if (button == m_chkRanger)
            {
                this.changeClassDetails(CLASS_TYPE.CLASS_TYPE_RANGER);
            }
            else if (button == m_chkMage)
            {
                this.changeClassDetails(CLASS_TYPE.CLASS_TYPE_MAGE);
            }
            else if (button == m_chkDruid)
            {
                this.changeClassDetails(CLASS_TYPE.CLASS_TYPE_DRUID);
            }
        }
        else if (m_currentStage == CHARACTER_CREATE_STAGE.Appearance)
        {
            // This first chain only sets the camera preset. Size buttons zoom out to show the
            // whole body, while face, hair and beard buttons zoom in. Each preset is applied once,
            // until the other kind is pressed. The second chain below performs the button's
            // action.
            if (button == m_btnSizeUp || button == m_btnSizeDown)
            {
                if (!isFarZoom)
                {
                    isFarZoom = true;
                    isCloseZoom = false;
                    m_desiredZoom = ZOOM_OUT_ZOOM;
                    findDesiredY();
                }
            }

            else if (button == m_btnFaceType || button == m_btnHairStyle || button == m_btnHairColour || button == m_btnBeardStyle || button == m_btnBeardColour)
            {
                if (!isCloseZoom)
                {
                    isCloseZoom = true;
                    isFarZoom = false;
                    m_desiredZoom = ZOOM_IN_ZOOM;
                    findDesiredY();
                }
            }

            if (button == m_btnBack)
            {
                GoBack();
            }
            else if (button == m_btnAppearanceNext)
            {
                SetPage(m_currentStage + 1);
            }
            else if (button == m_btnAppearanceRandomise)
            {
               Randomise(true);
            }
            else if (button == m_btnFaceType)
            {
                m_editingAttribute = CharacterCreate.ATTRIBUTE.FACE;
                NextPart();
            }
            else if (button == m_btnSkinColour)
            {
                m_editingAttribute = CharacterCreate.ATTRIBUTE.SKIN_COLOUR;
                NextPart();
            }
            else if (button == m_btnHairStyle)
            {
                m_editingAttribute = CharacterCreate.ATTRIBUTE.HAIR;
                NextPart();
            }
            else if (button == m_btnHairColour)
            {
                m_editingAttribute = CharacterCreate.ATTRIBUTE.HAIR_COLOUR;
                NextPart();
            }
            else if (button == m_btnBeardStyle)
            {
                m_editingAttribute = CharacterCreate.ATTRIBUTE.ACCESSORY;
                NextPart();
            }
            else if (button == m_btnBeardColour)
            {
                m_editingAttribute = CharacterCreate.ATTRIBUTE.ACCESSORY_COLOUR;
                NextPart();
            }
            else if (button == m_btnSizeUp)
            {
                // OnSizeChange subtracts its argument, so size up passes -0.02 to grow by 0.02 and
                // size down passes 0.02 to shrink.
                OnSizeChange(-0.02f);
            }
            else if (button == m_btnSizeDown)
            {
                OnSizeChange(0.02f);
            }
        }
        else if (m_currentStage == CHARACTER_CREATE_STAGE.Name)
        {
            if (button == m_btnBack)
            {
                GoBack();
            }
            else if (button == m_btnNameNext)
            {
                // The Name stage returns straight to Summary rather than stepping forward.
                SetPage(CHARACTER_CREATE_STAGE.Summary);
            }
            else if (button == m_btnRandomName)
            {
                RandomName();
            }
        }
        else if (m_currentStage == CHARACTER_CREATE_STAGE.ServerSelect)
        {

        }
    }
    internal void buttonPressed2(UnityEngine.GameObject button)
    {
        CUtilities.logDebug("buttonPressed2:" + button.gameObject.name);

    }

    /// <summary>
    /// Sends a create request only when none is pending. VerifyName first strips the summary name
    /// to letters, digits and spaces; if that leaves it empty, nothing is sent. Update handles the
    /// server's reply.
    /// </summary>
    private void CreateCharacter()
    {
        if (m_awaitingApproval)
        {
            return;
        }

        VerifyName();

        string name = m_inptSummaryName.GetComponent<UIInput>().value;
        if (name.Length > 0)
        {
            CCharacterAppearanceData apperance = m_characterData.GetAppearance();
            m_awaitingApproval = true;

            // The scale sent is m_scale, the same value last written to the appearance.
            m_controller.m_networkManager.SendCreateCharacter(name, apperance.GetRaceID(), apperance.GetFaceID(), apperance.GetSkinID(),
                                                              apperance.GetSkinColourID(), apperance.GetHairID(), apperance.GetHairColour(),
                                                              apperance.GetFaceAccessoryID(), apperance.GetFaceAccessoryColourID(), m_scale,
                                                              apperance.GetGender(), m_characterData.m_classType);
        }
    }

    /// <summary>
    /// Unity teardown. It removes the preview model unless GoBack already handed it to the main
    /// menu and nulled it.
    /// </summary>
    void OnDestroy()
    {
        if (m_displayedCharacter != null)
        {
            m_displayedCharacter.DestroyModel();
            m_displayedCharacter = null;
        }
    }

    /// <summary>
    /// Advances the chosen part to the next valid ID from the template manager and stores it in the
    /// appearance data. The model is then refreshed at low priority; an attribute with no case
    /// changes nothing.
    /// </summary>
    private void NextPart()
    {
        int id = 0;

        switch (m_editingAttribute)
        {
            case CharacterCreate.ATTRIBUTE.FACE:

                id = this.m_characterData.GetAppearance().GetFaceID();

                id = m_controller.m_ModelIDTemplateManager.getNextValidFace(id);

                m_characterData.GetAppearance().SetFaceID(id);

                this.RefreshDisplayedModel(CBGLoadingTask.Priority.Low);
                break;
            case CharacterCreate.ATTRIBUTE.SKIN_COLOUR:
                id = this.m_characterData.GetAppearance().GetSkinColourID();

                id = m_controller.m_ModelIDTemplateManager.getNextValidSkinColour(id);

                this.m_characterData.GetAppearance().SetSkinColourID(id);

                this.RefreshDisplayedModel(CBGLoadingTask.Priority.Low);
                break;
            case CharacterCreate.ATTRIBUTE.HAIR:

                id = this.m_characterData.GetAppearance().GetHairID();

                id = m_controller.m_ModelIDTemplateManager.getNextValidHair(id);

                this.m_characterData.GetAppearance().SetHairID(id);

                this.RefreshDisplayedModel(CBGLoadingTask.Priority.Low);
                break;
            case CharacterCreate.ATTRIBUTE.HAIR_COLOUR:

                id = this.m_characterData.GetAppearance().GetHairColour();

                id = m_controller.m_ModelIDTemplateManager.getNextValidHairColour(id);

                this.m_characterData.GetAppearance().SetHairColour(id);

                this.RefreshDisplayedModel(CBGLoadingTask.Priority.Low);
                break;
            case CharacterCreate.ATTRIBUTE.ACCESSORY:
                id = this.m_characterData.GetAppearance().GetFaceAccessoryID();

                id = m_controller.m_ModelIDTemplateManager.getNextValidAccessory(id);

                this.m_characterData.GetAppearance().SetFaceAccessoryID(id);
                
                this.RefreshDisplayedModel(CBGLoadingTask.Priority.Low);
                break;
            case CharacterCreate.ATTRIBUTE.ACCESSORY_COLOUR:
                id = this.m_characterData.GetAppearance().GetFaceAccessoryColourID();

                id = m_controller.m_ModelIDTemplateManager.getNextValidAccessoryColour(id);

                this.m_characterData.GetAppearance().SetFaceAccessoryColourID(id);

                this.RefreshDisplayedModel(CBGLoadingTask.Priority.Low);
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Sets a deadline only when none is pending. Repeated calls on later frames keep the first
    /// deadline of now plus 0.5 s.
    /// </summary>
    private void setAnimationTimer()
    {
        if (m_classTimeDelay == -1)
        {
            m_classTimeDelay = m_controller.SystemcurrentTimeSeconds() + 0.5f;
        }
    }

    /// <summary>
    /// Replaces the preview's equipment with the class's starting items, placing each by its equip
    /// slot. Head-slot items and IDs with no template are not added, and a class with no starting
    /// list is left unchanged. The model is then rebuilt at low priority.
    /// </summary>
    private void ChangeEquipmentForClass()
    {
        List<int> classEquipmentList = null;

        classEquipmentList = m_controller.GetClassNameManager().GetStartingEqiupmentForClass(m_characterData.GetClassType());

        if (classEquipmentList == null)
        {
            return;
        }
        m_characterData.GetInventory().clearEquipedItems();

        for (int i = 0; i < classEquipmentList.Count; i++)
        {
            int itemId = classEquipmentList[i];
            CItemManager im = m_controller.m_masterItemsManager;
            CItemTemplate itemTemplate = im.GetItemTemplateForID(itemId);

            if(itemTemplate !=null)
            {
                CInventory.EQUIP_SLOT equipSlot = itemTemplate.m_EquipSlot;
                switch (equipSlot)
                {
                    case CInventory.EQUIP_SLOT.SLOT_WEAPON:
                        m_characterData.GetInventory().createWeaponAppItem(im, itemId);
                        break;
                    case CInventory.EQUIP_SLOT.SLOT_FEET:
                        m_characterData.GetInventory().createFeetAppItem(im, itemId);
                        break;
                    case CInventory.EQUIP_SLOT.SLOT_HANDS:
                        m_characterData.GetInventory().createHandsAppItem(im, itemId);
                        break;
                    case CInventory.EQUIP_SLOT.SLOT_HEAD:
                        break;
                    case CInventory.EQUIP_SLOT.SLOT_LEGS:
                        m_characterData.GetInventory().createLegAppItem(im, itemId);
                        break;
                    case CInventory.EQUIP_SLOT.SLOT_MISC:
                        m_characterData.GetInventory().createMiscAppItem(im, itemId);
                        break;
                    case CInventory.EQUIP_SLOT.SLOT_OFFHAND:
                        m_characterData.GetInventory().createOffHandAppItem(im, itemId);
                        break;
                    case CInventory.EQUIP_SLOT.SLOT_TORSO:
                        m_characterData.GetInventory().createChestAppItem(im, itemId);
                        break;
                    default:
                        break;
                }
            }
        }

        this.ResetDisplayedModel(CBGLoadingTask.Priority.Low);
    }
   
    /// <summary>
    /// Rebuilds the model after an appearance change while keeping the rotation the player dragged
    /// to. The scale and a root scale of 2.2 are applied again after the rebuild.
    /// </summary>
    private void RefreshDisplayedModel(CBGLoadingTask.Priority priority)
    {
        CUtilities.logDebug("*******************Starting Refresh****************");
        if (m_displayedCharacter == null)
        {
            return;
        }
        Quaternion oldRot = m_displayedCharacter.GetModelBase().m_rootObject.transform.localRotation;

        m_displayedCharacter.RefreshModel(priority);

        CMD5_ModelController modelController = m_displayedCharacter.GetModelController();
        CMD5_Model model = m_displayedCharacter.GetModelBase();
        GameObject modelObject = model.m_rootObject;

        modelObject.transform.localRotation = oldRot;

        if (model != null)
        {
            model.setScale((float)m_scale);
            model.setRootScale(2.2f);
        }
    }

    /// <summary>
    /// Like RefreshDisplayedModel, but it also clears the current animation and restarts the
    /// looping stand animation. changeGender, ChangeEquipmentForClass and Randomise(true) use it.
    /// </summary>
    private void ResetDisplayedModel(CBGLoadingTask.Priority priority)
    {
        {
            CUtilities.logDebug("*******************Starting Refresh****************");
        }
        if (m_displayedCharacter == null)
        {
            return;
        }
        Quaternion oldRot = m_displayedCharacter.GetModelBase().m_rootObject.transform.localRotation;

        m_displayedCharacter.RefreshModel(priority);

        CMD5_ModelController modelController = m_displayedCharacter.GetModelController();
        if (modelController != null)
        {
            CMD5_Model rootModel = modelController.m_currentModel;
            if (rootModel != null)
            {
                rootModel.ClearCurrentAnim();
            }

            modelController.setAnimation(standAnim, m_displayedCharacter.GetSubType());
            modelController.playAnimation(true, true);
        }

        CMD5_Model model = m_displayedCharacter.GetModelBase();
        GameObject modelObject = model.m_rootObject;

        modelObject.transform.localRotation = oldRot;

        if (model!=null)
        {
            model.setScale((float)m_scale);
            model.setRootScale(2.2f);
        }
    }

    /// <summary>
    /// Picks a random face, hair, hair colour, skin colour and accessory; the accessory colour
    /// reuses the hair colour. Scale is drawn from 0.9 to 1.1 and then clamped to the gender's
    /// range: a female draw of 1.05 becomes 0.99, and one of 0.95 is kept. reset=true also rebuilds
    /// the model.
    /// </summary>
    private void Randomise(bool reset)
    {
        int faceId;
        int hairId;
        int hairColourId;
        int skinColourId;
        int accessoryId;

        faceId = m_controller.m_ModelIDTemplateManager.getRandomFace();
        hairId = m_controller.m_ModelIDTemplateManager.getRandomHair();
        hairColourId = m_controller.m_ModelIDTemplateManager.getRandomHairColour();
        skinColourId = m_controller.m_ModelIDTemplateManager.getRandomSkinColour();
        accessoryId = m_controller.m_ModelIDTemplateManager.getRandomAccessory();

        m_characterData.GetAppearance().SetFaceID(faceId);
        m_characterData.GetAppearance().SetHairID(hairId);
        m_characterData.GetAppearance().SetSkinColourID(skinColourId);
        m_characterData.GetAppearance().SetHairColour(hairColourId);
        m_characterData.GetAppearance().SetFaceAccessoryID(accessoryId);
        m_characterData.GetAppearance().SetFaceAccessoryColourID(hairColourId);

        float maxSize = CHARACTER_SIZE_MAX;
        float minSize = CHARACTER_SIZE_MIN;
        float randomScale = UnityEngine.Random.Range(minSize, maxSize);

        if (m_characterData.GetAppearance().GetGender() == GENDER.GENDER_FEMALE)
        {
            maxSize *= CHARACTER_CREATION_FEMALE_SCALE_DIF;
            minSize *= CHARACTER_CREATION_FEMALE_SCALE_DIF;
        }

        if (randomScale < minSize)
        {
            m_scale = minSize;
        }
        else if (randomScale > maxSize)
        {
            m_scale = maxSize;
        }
        else
        {
            m_scale = randomScale;
        }

        m_characterData.GetAppearance().SetScale(m_scale);


        CMD5_Model model = m_displayedCharacter.GetModelBase();
        if (model != null)
        {
            model.setScale((float)m_scale);
        }

        if(reset)
        {
            this.ResetDisplayedModel(CBGLoadingTask.Priority.Low);
        }
    }

    /// <summary>
    /// Takes the next cached name if there is one. Otherwise it queues a new request for the
    /// current gender and clears m_Name, so Update fills in the first result.
    /// </summary>
    private void RandomName()
    {
        if(m_randomNameList.Count > 0)
        {

            string nextName = m_randomNameList[0];
            m_randomNameList.RemoveAt(0);
            SetCharacterName(nextName);
        }
        else
        {
            if (m_controller != null && m_controller.m_networkManager.m_currentWorld != null)
            {
                RandomCharNames task = new RandomCharNames(
                     m_controller.m_settings.GetLastUsername(),
                    (CController.Registration_Type)m_controller.m_settings.GetLastLoginType(),
                    m_characterData.GetAppearance().GetGender(),
                    m_controller.m_networkManager.m_currentWorld.GetWorldID(),
                    m_newNames);

                lock (m_controller.m_backgroundTasks)
                {
                    m_controller.m_backgroundTasks.Enqueue(task);
                }
                m_waitingForNames = true;
                CharacterCreate.RequestingNames = true;
                m_Name = string.Empty;
            }
        }
    }

    /// <summary>
    /// Off Summary, this steps back one stage; from Summary it leaves creation, returning to
    /// character select if a last username is stored or any world has characters, and to the
    /// main menu otherwise.
    /// </summary>
    private void GoBack()
    {
        if (m_currentStage != CHARACTER_CREATE_STAGE.Summary)
        {
            SetPage(m_currentStage-1);
        }
        else
        {
            {
                // Dropping the saved draft means the next PageOpening starts from random choices.
                m_controller.SavedCharacterData = null;
            }

            if (!string.IsNullOrEmpty(m_controller.m_settings.GetLastLoginUserName()))
            {
                m_controller.ScreenController.StartCharacterSelect();
                return;
            }
            //Check to see if we have any characters at the moment.
            bool bHaveACharacter = false;
            for (int i = 0; i < m_controller.m_networkManager.m_worldList.Count; i++)
            {
                if (m_controller.m_networkManager.m_worldList[i].m_numCharacters > 0)
                {
                    bHaveACharacter = true;
                    break;
                }
            }

            if (bHaveACharacter)
            {
                m_controller.ScreenController.StartCharacterSelect();
            }
            else
            {

                // With no characters in any world, the session is logged out and the preview model
                // handed to the main menu. It is nulled here so that PageClosing and OnDestroy do
                // not destroy it.
                m_controller.m_networkManager.logout();

                m_mainMenuLink.DisplayedCharacter = m_displayedCharacter;
                m_displayedCharacter = null;

                m_controller.setState(CController.ControllerState.Menu);
                m_mainMenuLink.SetNextPage(UIMainMenu.SIGNIN_PAGES.MainMenu);
            }


        }
    }

    /// <summary>
    /// Hooked to onInput of both name inputs. It stores the typed value and marks the name as the
    /// player's own, so gender changes no longer replace it.
    /// </summary>
    private void NameInputSubmitted(GameObject inputObject, string datastr)
    {
        UIInput inputComp = inputObject.GetComponent<UIInput>();
        if (inputComp != null)
        {
            m_Name = inputComp.value;
            CUtilities.logDebug("NameInputSubmitted:" + m_Name + "   str:" + datastr);
        }

        m_bUsingRandomName = false;
    }

    /// <summary>
    /// Runs when a name input loses focus. It counts spaces and flags names with two or more, such
    /// as "Ann Marie Lee"; a single space is allowed.
    /// </summary>
    private void checkNameForSpaces(GameObject go, bool isSelected)
    {
        if (!isSelected)
        {
            String characterNameString = go.GetComponent<UIInput>().value;

            int numSpaces = 0;
            for (int i = 0; i < characterNameString.Length; i++)
            {
                if (characterNameString[i] == ' ')
                {
                    numSpaces++;
                }
            }

            if (numSpaces > 1)
            {
                m_bContainsTooManySpaces = true;
                m_controller.CreateAlert("Character Name Approval", "This character name contains too many spaces. Please try another name.");

            }
            else
            {
                m_bContainsTooManySpaces = false;
            }
        }
    }

    private void OnSubmitName(string inputString)
    {
        VerifyName();
    }

    /// <summary>
    /// Cleans the name in the current stage's input. It removes apostrophes, keeps only ASCII
    /// letters, digits and spaces, truncates to 15 and writes the result back to that input, the
    /// character data and both inputs. For example, "O'Brien-99!" becomes "OBrien99".
    /// </summary>
    private void VerifyName()
    {
        int NAME_LIMIT = CHARACTER_NAME_LIMIT;
        string newName = string.Empty;
        string strippedName = string.Empty;

        if (m_currentStage == CHARACTER_CREATE_STAGE.Summary)
        {
            newName = m_inptSummaryName.value;
        }
        else
        {
            newName = m_inptName.value;
        }

        if (newName != null)
        {
            newName = newName.Replace("'", string.Empty);
        }

        for (int i = 0; i < newName.Length; i++)
        {
            char c = newName[i];

            if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') ||
                (c == ' '))
            {
                strippedName += c;
            }
            else if (c >= '0' && c <= '9')
            {
                strippedName += c;
            }
        }

        if (strippedName.Length > NAME_LIMIT)
        {
            strippedName = strippedName.Substring(0, NAME_LIMIT);
        }

        if (m_currentStage == CHARACTER_CREATE_STAGE.Summary)
        {
            m_inptSummaryName.value = strippedName;
        }
        else
        {
            m_inptName.value = strippedName;
        }
           
        m_characterData.SetName(strippedName);

        SetCharacterName(strippedName);
    }

    /// <summary>
    /// Clamps m_scale minus the argument into the gender's range. A male at 1.09 pressing size up
    /// (argument -0.02) gets 1.11, clamped to 1.1. The result is written to the appearance and to
    /// the model.
    /// </summary>
    private void OnSizeChange(float addToScale)
    {
        float maxSize = CHARACTER_SIZE_MAX;
        float minSize = CHARACTER_SIZE_MIN;

        float newValue = m_scale - addToScale;

        if (m_characterData.GetAppearance().GetGender() == GENDER.GENDER_FEMALE)
        {
            maxSize *= CHARACTER_CREATION_FEMALE_SCALE_DIF;
            minSize *= CHARACTER_CREATION_FEMALE_SCALE_DIF;
        }

        if (newValue < minSize)
        {
            m_scale = minSize;
        }
        else if (newValue > maxSize)
        {
            m_scale = maxSize;
        }
        else
        {
            m_scale = newValue;
        }

        m_characterData.GetAppearance().SetScale(m_scale);

        CMD5_Model model = m_displayedCharacter.GetModelBase();
        if (model != null)
        {
            model.setScale((float)m_scale);
            model.setRootScale(2.2f);
        }
    }

    /// <summary>
    /// Tracks the finger count on the touch area; on desktop it rises on press and falls on
    /// release. With two or more touches, the current distance between the first two becomes the
    /// pinch baseline.
    /// </summary>
    private void OnPress(GameObject go, bool down)
    {
        if (go == m_objTouchArea)
        {
            if (down == false)
            {
                if (CUtilities.isMobile())
                {
                    m_numTouches = Input.touchCount;
                }
                else
                {
                    m_numTouches--;
                }

                CUtilities.logDebug("PressUp " + m_numTouches);
                if (m_numTouches >= 2)
                {
                    m_oldPinchDistance = (Input.touches[1].position - Input.touches[0].position).magnitude;
                }
            }
            else
            {
                if (CUtilities.isMobile())
                {
                    m_numTouches = Input.touchCount;
                }
                else
                {
                    m_numTouches++;
                }

                CUtilities.logDebug("PressDown " + m_numTouches);

                if (m_numTouches >= 2)
                {
                    m_oldPinchDistance = (Input.touches[1].position - Input.touches[0].position).magnitude;
                }
            }
        }
    }

    
    /// <summary>
    /// With one finger, the model turns about its local Y axis by -delta.x degrees. With two, the
    /// zoom target is scaled by old over new finger distance, so spreading from 100 to 200 pixels
    /// halves it, 9.4 to 4.7, before clamping.
    /// </summary>
    internal void OnDrag(GameObject go, Vector2 delta)
    {
        if (go == m_objTouchArea)
        {
            if (m_numTouches == 1)
            {
                if (m_displayedCharacter != null)
                {
                    m_displayedCharacter.GetModelBase().m_rootObject.transform.Rotate(0, -delta.x, 0);
                }
            }
            else if (m_numTouches >= 2)
            {
                float newPinch = (Input.touches[1].position - Input.touches[0].position).magnitude;
                m_desiredZoom = m_desiredZoom * m_oldPinchDistance / newPinch;
               
                testZoomBounds();
                m_oldPinchDistance = newPinch;
            }
        }
    }

    /// <summary>
    /// Clamps the zoom target to MIN_ZOOM..MAX_ZOOM and recomputes the matching height target.
    /// </summary>
    private void testZoomBounds()
    {
        if (m_desiredZoom < MIN_ZOOM)
        {
            m_desiredZoom = MIN_ZOOM;
        }

        if (m_desiredZoom > MAX_ZOOM)
        {
            m_desiredZoom = MAX_ZOOM;
        }

        this.findDesiredY();
    }

    /// <summary>
    /// Height target for the zoom target, using the same interpolation as
    /// setDisplayedCharacterScale. It is MIN_Y at full zoom-out and the head bone height, offset
    /// down 0.1, at full zoom-in.
    /// </summary>
    private void findDesiredY()
    {
        Vector3 keyBonePos = m_displayedCharacter.GetModelController().getKeyBonePos(BONE_POSITION.BONE_POSITION_HEAD, new Vector3(0, -0.1f, 0));

        float zoomPercentage = (ZOOM_OUT_ZOOM - m_desiredZoom) / (ZOOM_OUT_ZOOM - ZOOM_IN_ZOOM);

        m_desiredYoffset = zoomPercentage * (keyBonePos.y - CharacterCreate.MIN_Y) + CharacterCreate.MIN_Y;
    }

    /// <summary>
    /// Sets one alpha on the page panel and both summary panels together; GetFadeVal reads only the
    /// page panel.
    /// </summary>
    public void SetFadeVal(float currentFade)
    {
        if (m_fadingPanel != null)
        {
            m_fadingPanel.alpha = currentFade;
        }
        if (m_pnlRightSummary != null)
        {
            m_pnlRightSummary.alpha = currentFade;
        }
        if (m_pnlLeftSummary != null)
        {
            m_pnlLeftSummary.alpha = currentFade;
        }
    }

    public float GetFadeVal()
    {
        return m_fadingPanel.alpha;
    }

    public void DestroySelf()
    {
        Destroy(gameObject);
    }

    public UIMainMenu.SIGNIN_PAGES GetPageType()
    {
        return (UIMainMenu.SIGNIN_PAGES.CharacterCreate);
    }

    /// <summary>
    /// Ends the transition state, so Update starts easing the camera. The camera's horizontal
    /// distance to the character becomes the clamped zoom, and the horizontal zoom direction is
    /// fixed. Current and target zoom and height are matched to the camera so easing starts from
    /// where it is.
    /// </summary>
    public void finishedTransition()
    {
        m_transitioning = false;
        Debug.Log("finihsed transition");

        m_desiredZoom = C3DMath.Magnitude2D(m_PlayerCamera.transform.localPosition - m_charPos);
       
        testZoomBounds();

        m_zoomDirection = m_charPos - m_PlayerCamera.transform.localPosition;
        m_zoomDirection.y = 0.0f;
        m_zoomDirection.Normalize();

        m_currentZoom = m_desiredZoom;
        m_desiredYoffset = m_PlayerCamera.transform.localPosition.y;
        m_yoffset = m_PlayerCamera.transform.localPosition.y;
    }

    /// <summary>
    /// Toggles the first Camera found on this object or its children.
    /// </summary>
    public void enableCameras(bool enable)
    {
        gameObject.GetComponentInChildren<Camera>().enabled = enable;
    }

    /// <summary>
    /// The Android back key behaves like the Back button.
    /// </summary>
    public void androidBackButton()
    {
        GoBack();
    }

    #endregion
}
