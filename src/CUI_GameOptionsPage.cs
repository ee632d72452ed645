/*
 * Runs the in-game options screen as a Unity component on an NGUI panel. Start finds every widget
 * by name, subscribes the five slider callbacks and the quality slider to drag-finished events,
 * copies the stored settings into the widgets and opens on the Gameplay tab. Most toggles and
 * sliders write straight to the controller's settings object as soon as they change, through
 * ButtonPressed or the drag callbacks. Graphics quality and low-memory mode are held back instead:
 * Update lights the Apply button while either differs from what was loaded, and canMoveOffPage
 * blocks leaving with a restart popup. The popup is then resolved by GraphicsQualityChanged,
 * GraphicsQualityUnChanged or restoreSettingsToDefault, none of which is called within this class.
 */
using System;
using UnityEngine;


class CUI_GameOptionsPage : MonoBehaviour, IButtonHandler
{
    CGame m_game;


    #region Animation

    /// <summary>
    /// Camera that draws this screen; it is found in Start and switched on by EnableCameras once
    /// loading has finished.
    /// </summary>
    private Camera m_gamesOptionsCamera;

#endregion




#region Options Screen Control 

    /// <summary>
    /// Tab currently shown; resize passes it back to setMenuView so that a resize does not change
    /// which tab is visible.
    /// </summary>
    private OPTIONS_MENU currMenu;

    // Controller objects
    private CController m_controller;

    // Main window
    GameObject m_GameOptionsPanel;

    // Grouped objects
    GameObject m_MainBackground_Group;
    GameObject m_MainButtons_Group;
    GameObject m_MenuAudio_Group;
    GameObject m_MenuGameplay_Group;
    GameObject m_MenuGraphics_Group;
    GameObject m_MenuNotify_Group;
    private GameObject m_objGraphicsScroll;

    GameObject m_BGBottomImg;
    GameObject m_BGLineBreak_Bott;
    GameObject m_BGLineBreak_Mid;
    GameObject m_BGLineBreak_Top;
    GameObject m_BGTabName;
    GameObject m_GraphicsTabLines;

    GameObject m_btnBack;

    GameObject m_btn_MainMenu;

    // Audio options
    GameObject m_sbMusicVolume;

    // Gameplay options
    GameObject m_sbCameraSense;
    GameObject m_sbDetailDistance;
    GameObject m_sbDrawDistance;
    GameObject m_sbNameSize;
    GameObject m_chkMusicOn;
    GameObject m_chkPlayFootsteps;
    GameObject m_chkSoundOn;
    GameObject m_chkAutoAttack;
    GameObject m_chkInvertX;
    GameObject m_chkInvertY;
    GameObject m_chkProfanityFilter;
    GameObject m_chkPreventCancelAttacks;
    GameObject m_chkShowShouts;
    GameObject m_chkShowNames;
    GameObject m_chkShowSymbols;
    GameObject m_chkDeviceNotify;
    GameObject m_chkEmailNotify;
    GameObject m_chkTutorialOn;
    GameObject m_chkGuidanceArrowOn;
    GameObject m_chkUseNativeKeyboard;

    // Toggle buttons for the options menu
    GameObject m_chkAudio;
    GameObject m_chkGameplay;
    GameObject m_chkGraphics;
    GameObject m_chkNotify;

    // Graphics
    GameObject m_sbQualitySettings;
    GameObject m_btnApply;
    GameObject m_btnRestoreToDefault;
    GameObject m_chkLowMemory;
    /// <summary>
    /// Low-memory value read in loadPrevSettings; Update and canMoveOffPage compare the live toggle
    /// against it to detect a change that still needs applying.
    /// </summary>
    private bool m_bIsLowMemoryOriginal;

    private GameObject m_scrollbar;

    /// <summary>
    /// Layout resolution that the graphics clip region was authored for; resize divides by these to
    /// get proportions of the screen.
    /// </summary>
    int originalScreenHeight = 480;
    int originalScreenWidth = 800;

    /// <summary>
    /// Set when the quality slider lands on a level other than the saved one, or by
    /// restoreSettingsToDefault; it enables Apply and makes canMoveOffPage refuse.
    /// </summary>
    bool m_bQualityHasChanged = false;

    /// <summary>
    /// Quality matching the saved device specification id, worked out by checkQuality;
    /// m_changeToQuality is the level the slider currently points at.
    /// </summary>
    eQualitySettings m_currentQuality;
    eQualitySettings m_changeToQuality;

    /// <summary>
    /// Screen to open once the restart popup is dismissed; ButtonPressed sets it when Back is
    /// refused.
    /// </summary>
    CGame.GameScreen m_screenToChangeTo;

    UILabel m_lblSelectedQuality;

    private GameSettings m_settings;

    internal CGame.GameScreen ScreenToChangeTo
    {
        get { return m_screenToChangeTo; }
        set { m_screenToChangeTo = value; }
    }

    #endregion

    //called by the NGUI framework & button manager to determine the object bound to this button
    public GameObject ButtonContainingObject
    {
        get { return gameObject; }
    }

    /// <summary>
    /// Raised by the name, symbol and name-size controls; nothing in this class clears it.
    /// </summary>
    internal bool m_bSettingAffectingMobsAndPlayers = false;
    
    // On start, load options
    private void Start()
    {
        // If the controller lookup fails, the error is only logged and Start carries on with the
        // remaining setup.
        try
        {
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_UI_GameOptionsPage = this;

            m_controller = m_game.m_controller;
        }

        catch (Exception e)
        {
            CUtilities.logDebug(e.Message + "\n" + e.StackTrace);
        }



        m_gamesOptionsCamera = CUtilities.RecursiveFind(gameObject, "GamesOptionsCamera").GetComponent<Camera>();

        // The panel is activated first because GameObject.Find returns only active objects, so
        // every lookup below would come back null if the panel were hidden.
        CUtilities.SetActiveRecursively(GameObject.Find("GameOptionsPanel"), true);

        //initialise variables in grouped GUI objects
        m_MainBackground_Group = GameObject.Find("MainBackground");
        m_MainButtons_Group = GameObject.Find("MainButtons");
        m_MenuAudio_Group = GameObject.Find("MenuAudio");
        m_MenuGameplay_Group = GameObject.Find("MenuGameplay");
        m_MenuGraphics_Group = GameObject.Find("MenuGraphics");
        m_MenuNotify_Group = GameObject.Find("MenuNotify");
        m_objGraphicsScroll = GameObject.Find("scrollGraphics");

        m_BGBottomImg = GameObject.Find("BGBottomImg");
        m_BGLineBreak_Bott = GameObject.Find("BGLineBreak_Bott");
        m_BGLineBreak_Mid = GameObject.Find("BGLineBreak_Mid");
        m_BGLineBreak_Top = GameObject.Find("BGLineBreak_Top");
        m_BGTabName = GameObject.Find("BGTabName");

        m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");

        //chkOption = toggle button (for options menu)
        m_chkAudio = GameObject.Find("cbAudio");
        m_chkGameplay = GameObject.Find("cbGameplay");
        m_chkGraphics = GameObject.Find("cbGraphics");
        m_chkNotify = GameObject.Find("cbNotify");
        
        // The tab toggles start with only Gameplay checked, matching the setMenuView call further
        // down.
        findToggle(m_chkAudio).value = false;
        findToggle(m_chkGameplay).value = true;
        findToggle(m_chkGraphics).value = false;
        findToggle(m_chkNotify).value = false;

        m_btn_MainMenu = GameObject.Find("btnMainMenu");

        //gameplay options
        m_sbMusicVolume = GameObject.Find("sbMusicVolume");

        m_sbCameraSense = GameObject.Find("sbCameraSense");
        m_sbDetailDistance = GameObject.Find("sbDetailDistance");
        m_sbDrawDistance = GameObject.Find("sbDrawDistance");
        m_sbNameSize = GameObject.Find("sbNameSize");

        //add event listeners
        m_sbDrawDistance.GetComponent<UIScrollBar>().onDragFinished += drawDistanceUpdated;
        // These callbacks run only when a drag ends, so setting slider values from code in
        // loadPrevSettings writes nothing back to the settings.
        m_sbMusicVolume.GetComponent<UIScrollBar>().onDragFinished += musicVolumeUpdated;
        m_sbCameraSense.GetComponent<UIScrollBar>().onDragFinished += cameraSensitivityUpdated;
        m_sbDetailDistance.GetComponent<UIScrollBar>().onDragFinished += detailDistanceUpdated;
        m_sbNameSize.GetComponent<UIScrollBar>().onDragFinished += nameSizeUpdated;

        m_chkMusicOn = GameObject.Find("cbMusicOn");
        m_chkPlayFootsteps = GameObject.Find("cbPlayFootsteps");
        m_chkSoundOn = GameObject.Find("cbSoundOn");
        m_chkAutoAttack = GameObject.Find("cbAutoAttack");
        m_chkInvertX = GameObject.Find("cbInvertX");
        m_chkInvertY = GameObject.Find("cbInvertY");
        m_chkProfanityFilter = GameObject.Find("cbProfanityFilter");
        m_chkPreventCancelAttacks = GameObject.Find("cbPreventCancelAttacks");

        m_chkShowShouts = GameObject.Find("cbShowShouts");
        m_chkShowNames = GameObject.Find("cbShowNames");
        m_chkShowSymbols = GameObject.Find("cbShowSymbols");

        m_chkTutorialOn = GameObject.Find("cbTutorialOn");

        m_chkGuidanceArrowOn = GameObject.Find("cbGuidenceArrowOn");

        m_chkDeviceNotify = GameObject.Find("cbDeviceNotify");
        m_chkEmailNotify = GameObject.Find("cbEmailNotify");

        m_chkUseNativeKeyboard = GameObject.Find("cbUseNativeKeyboard");

        m_sbQualitySettings = GameObject.Find("sbQualitySettings");
        
        // The quality slider changes no setting directly; QualitySettingsChanged just records the
        // chosen level for Apply.
        m_sbQualitySettings.GetComponent<UIScrollBar>().onDragFinished += this.QualitySettingsChanged;

        m_btnApply = GameObject.Find("btnApply");
        // Apply starts greyed out; Update enables it on the Graphics tab once something there
        // differs.
        enableApplyButton(false);
        
        m_btnRestoreToDefault = GameObject.Find("btnRestore");
            
        m_chkLowMemory = GameObject.Find("cbLowMemory");

        m_scrollbar = CUtilities.RecursiveFind(gameObject, "scrollbar");

        m_lblSelectedQuality = GameObject.Find("lblSelectedQuality").GetComponent<UILabel>();

        // checkQuality must run first, because setUpForQuality positions the slider from the
        // m_currentQuality it sets.
        checkQuality();
        setUpForQuality(m_currentQuality);
        // When the saved id matches no known profile, Restore to Default starts disabled.
        if (m_currentQuality == eQualitySettings.CUSTOM)
        {
            enableRestoreButton(false);
        }

        //Resizes the UI
        resize();

        CUtilities.SetUpButtonManager(this);
        setMenuView(OPTIONS_MENU.Gameplay);
        currMenu = OPTIONS_MENU.Gameplay;

        try
        {
            // Failures here are logged with the stack trace only, so a bad stored value leaves the
            // rest of the widgets at their scene defaults.
            loadPrevSettings();
        }
        catch (Exception e)
        {
            CUtilities.logDebug("couldn't load prev settings " + e.StackTrace);
        }
        
        //making sure game graphics is always going back to top.
        m_MenuGraphics_Group.GetComponent<UIScrollView>().ResetPosition();
        // Enabled only after all widgets are set up, just before the game is told the Options
        // screen has finished loading.
        EnableCameras();
        m_game.screenFinishedLoading(CGame.GameScreen.Options);

        m_game.m_hud.m_SwitchHud.setSwitchMenuToActive(true);
        
    }

    private void EnableCameras()
    {
        m_gamesOptionsCamera.enabled = true;
    }


    void checkQuality()
    {
        // PlayerPrefs.GetInt returns 0 for an absent key, so with no saved value the result is
        // CUSTOM unless some profile id equals 0.
        int savedQuality = PlayerPrefs.GetInt("SAVED_DEVICE_SPECIFICATION");

        if (savedQuality == CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.low))
        {
            m_currentQuality = eQualitySettings.FASTEST;
        }
        else if (savedQuality == CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.lowish))
        {
            m_currentQuality = eQualitySettings.FAST;
        }
        else if (savedQuality == CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.medium))
        {
            m_currentQuality = eQualitySettings.GOOD;
        }
        else if (savedQuality == CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.highish))
        {
            m_currentQuality = eQualitySettings.GREAT;
        }
        else if (savedQuality == CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.high))
        {
            m_currentQuality = eQualitySettings.BEST;
        }
        else
        {
            m_currentQuality = eQualitySettings.CUSTOM;
        }

        // The label takes the enum name in sentence case, for example FASTEST becomes "Fastest".
        string str = "Selected Quality : ";

        string strQuality = m_currentQuality.ToString();
        strQuality = strQuality.ToLower();

        string firstChar = strQuality.Substring(0, 1);
        strQuality = strQuality.Substring(1);
        firstChar = firstChar.ToUpperInvariant();
        str += firstChar + strQuality;

        m_lblSelectedQuality.text = str;
    }

    void setUpForQuality(eQualitySettings in_settings)
    {
        if (in_settings == eQualitySettings.CUSTOM)
        {
            // CUSTOM matches no slider step, so the thumb is put in the middle, at 0.5.
            m_sbQualitySettings.GetComponent<UIScrollBar>().value = 0.5f;
        }
        else
        {
            
            // Enum values are 1-based slider positions; CalculateQualitySettingScroll turns the
            // level into a 0–1 value.
            m_sbQualitySettings.GetComponent<UIScrollBar>().value = CalculateQualitySettingScroll( (int)in_settings);
           
        }
    }

    /// <summary>
    /// Same formatting as the end of checkQuality, but for the pending level chosen on the slider.
    /// </summary>
    void ChangeSelectedQualityLabel()
    {
        string str = "Selected Quality : ";

        string strQuality = m_changeToQuality.ToString();
        strQuality = strQuality.ToLower();

        string firstChar = strQuality.Substring(0, 1);
        strQuality = strQuality.Substring(1);
        firstChar = firstChar.ToUpperInvariant();
        str += firstChar + strQuality;

        m_lblSelectedQuality.text = str;
    }

    /// <summary>
    /// Pushes the controller's stored settings into every widget, which Start does once after
    /// setting up the widgets.
    /// </summary>
    internal void loadPrevSettings()
    {
        //draw distance
        m_sbDrawDistance.GetComponent<UIScrollBar>().value = (m_controller.m_settings.GetDrawDistance());
        m_sbMusicVolume.GetComponent<UIScrollBar>().value = (m_controller.m_settings.GetMusicVolume());
        m_sbCameraSense.GetComponent<UIScrollBar>().value = (m_controller.m_settings.GetCameraSensitivity());
        m_sbDetailDistance.GetComponent<UIScrollBar>().value = (m_controller.m_settings.GetDetailDistance());
        m_sbNameSize.GetComponent<UIScrollBar>().value = (m_controller.m_settings.GetOverHeadTextScale());




        //Checkbox
        findToggle(m_chkMusicOn).value = m_controller.m_settings.GetMusicOn();

        findToggle(m_chkPlayFootsteps).value = m_controller.m_settings.GetPlayFootsteps();

        findToggle(m_chkSoundOn).value = m_controller.m_settings.GetSoundOn();

        findToggle(m_chkAutoAttack).value = m_controller.m_settings.GetAutoAttack();

        findToggle(m_chkInvertX).value = m_controller.m_settings.GetCameraInvertX();

        findToggle(m_chkInvertY).value = m_controller.m_settings.GetCameraInvertY();

        findToggle(m_chkProfanityFilter).value = m_controller.m_settings.GetProfanityFilter();

        findToggle(m_chkPreventCancelAttacks).value = m_controller.m_settings.GetPreventCancelAttackInCombat();

        findToggle(m_chkShowShouts).value = m_controller.m_settings.GetDrawShouts();

        findToggle(m_chkShowNames).value = m_controller.m_settings.GetShowNames();

        findToggle(m_chkShowSymbols).value = m_controller.m_settings.GetShowSymbols();

        // Kept separately so a later toggle change can be spotted and routed through the restart
        // popup instead of being saved at once.
        m_bIsLowMemoryOriginal = m_controller.m_settings.GetLowMemory();
        findToggle(m_chkLowMemory).value = m_bIsLowMemoryOriginal;

        findToggle(m_chkTutorialOn).value = m_controller.m_settings.GetTutorialEnabled();
        
        findToggle(m_chkGuidanceArrowOn).value = m_controller.m_settings.GetGuidenceArrowEnabled();

        findToggle(m_chkUseNativeKeyboard).value = m_controller.m_settings.GetUseNativeKeyboard();

        // The device notification toggle is forced off and its UIToggle component disabled,
        // whatever is stored.
        UIToggle notificationToggle = findToggle(m_chkDeviceNotify);
		notificationToggle.value = false;
		notificationToggle.enabled = false;

        findToggle(m_chkEmailNotify).value = m_controller.m_settings.GetEmailNotifications();

    }

    /// <summary>
    /// Returns the UIToggle on the object; an object without one gives null and the caller's .value
    /// access throws.
    /// </summary>
    internal UIToggle findToggle(GameObject obj)
    {
        return obj.GetComponent<UIToggle>();
    }

    /// <summary>
    /// Inverse of the mapping in checkQuality: turns the pending level into the device-specific
    /// setting id. Any other value, CUSTOM included, gives -1.
    /// </summary>
    int GetSelectedQualityLevel()
    {
        if (m_changeToQuality == eQualitySettings.BEST)
        {
            return CController.m_SelectedDeviceSpecification.GetDeviceSettingId(DeviceSpecification.Profile.high);
            
        }
        else if (m_changeToQuality ==  eQualitySettings.GREAT)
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

    /// <summary>
    /// Turns the slider position into a 1-based level. With numberOfSteps 5 one step is 0.25, so a
    /// value of 0.5 gives (int)(0.5 / 0.25) + 1 = 3. The division needs at least two steps.
    /// </summary>
    void QualitySettingsChanged()
    {
        float currentScrollValue = m_sbQualitySettings.GetComponent<UIScrollBar>().value;

        float numOfSteps = m_sbQualitySettings.GetComponent<UIScrollBar>().numberOfSteps;

        float scrollSteps = 1.0f / (numOfSteps - 1);

        int knownScrollVal = (int)(currentScrollValue / scrollSteps) + 1;

        // Moving back to the saved level clears the pending change, so Apply goes grey again on
        // the next Update.
        if (knownScrollVal != (int)m_currentQuality)
        {
            m_bQualityHasChanged = true;
            m_changeToQuality = (eQualitySettings)(knownScrollVal);
        }
        else
        {
            m_bQualityHasChanged = false;
            m_changeToQuality = m_currentQuality;
        }

        ChangeSelectedQualityLabel();
    }
    
    /// <summary>
    /// Inverse of QualitySettingsChanged: with 5 steps, level 3 gives (3 - 1) × 0.25 = 0.5.
    /// </summary>
    float CalculateQualitySettingScroll(int settingWanted)
    {
        float numOfSteps = m_sbQualitySettings.GetComponent<UIScrollBar>().numberOfSteps;
        float oneStep = 1.0f / (numOfSteps - 1);
        float scrollCalc = (settingWanted - 1) * oneStep;

        return scrollCalc;
    }

    void enableApplyButton(bool enable)
    {
        // UpdateColor is called with the second argument true so the colour updates now rather
        // than on a later tween; the sprite and label colour are then swapped to match.
        m_btnApply.GetComponent<UIButton>().isEnabled = enable;
        m_btnApply.GetComponent<UIButton>().UpdateColor(enable, true);

        if (enable == true)
        {
            m_btnApply.GetComponentInChildren<UISprite>().spriteName = "button";
            m_btnApply.GetComponentInChildren<UILabel>().color = m_btnApply.GetComponentInChildren<UIButton>().defaultColor;
        }
        else
        {
            m_btnApply.GetComponentInChildren<UISprite>().spriteName = "button_grey";
            m_btnApply.GetComponentInChildren<UILabel>().color = m_btnApply.GetComponentInChildren<UIButton>().disabledColor;

        }
    }

    /// <summary>
    /// Same styling as enableApplyButton, applied to the Restore to Default button.
    /// </summary>
    void enableRestoreButton(bool enable)
    {
        m_btnRestoreToDefault.GetComponent<UIButton>().isEnabled = enable;
        m_btnRestoreToDefault.GetComponent<UIButton>().UpdateColor(enable, true);

        if (enable == true)
        {
            m_btnRestoreToDefault.GetComponentInChildren<UISprite>().spriteName = "button";
            m_btnRestoreToDefault.GetComponentInChildren<UILabel>().color = m_btnRestoreToDefault.GetComponentInChildren<UIButton>().defaultColor;
        }
        else
        {
            m_btnRestoreToDefault.GetComponentInChildren<UISprite>().spriteName = "button_grey";
            m_btnRestoreToDefault.GetComponentInChildren<UILabel>().color = m_btnRestoreToDefault.GetComponentInChildren<UIButton>().disabledColor;

        }
    }

    /// <summary>
    /// Both branches show the same restart message and popup type; only the three trailing numeric
    /// arguments differ between apply (-1, 0, -1) and restore (1, 0, 1).
    /// </summary>
    void applyChangesPopup(bool restore)
    {
        if (!restore)
        {
            m_game.m_controller.AddConfirmPopup(
                                "Celtic Heroes must close for these changes to take effect. Are you sure you want to proceed?",
                                PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 0, -1);
        }
        else
        {
            m_game.m_controller.AddConfirmPopup(
                                    "Celtic Heroes must close for these changes to take effect. Are you sure you want to proceed?",
                                    PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, 1, 0, 1);
        }
    }

    /// <summary>
    /// Commits the pending graphics change: saves the selected id, which is -1 when no profile
    /// level is pending. It writes -1 to draw and detail distance, stores the low-memory toggle and
    /// closes the popup, but it does not change screens.
    /// </summary>
    internal void GraphicsQualityChanged()
    {
        int index = GetSelectedQualityLevel();
        PlayerPrefs.SetInt("SAVED_DEVICE_SPECIFICATION", index);
        CUtilities.logDebug("RESETTING DETAIL + DRAW TO MINUS ONE");
        m_controller.m_settings.SetDrawDistance(-1f);
        m_controller.m_settings.SetDetailDistance(-1f);
        m_controller.m_settings.SetLowMemory(findToggle(m_chkLowMemory).isChecked);
        m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART);
    }

    /// <summary>
    /// Drops the pending change by just closing the popup and going to the screen that Back had
    /// asked for.
    /// </summary>
    internal void GraphicsQualityUnChanged()
    {
        m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART);
        m_game.setNextScreen(ScreenToChangeTo);
    }

    /// <summary>
    /// Quality is checked before low memory; either difference opens the restart popup and keeps
    /// the player on this page.
    /// </summary>
    internal bool canMoveOffPage()
    {
        if (m_bQualityHasChanged)
        {
            applyChangesPopup(false);
            return false;
        }
        if (m_bIsLowMemoryOriginal != findToggle(m_chkLowMemory).isChecked)
        {
            applyChangesPopup(false);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Resets quality through the controller and marks quality as changed before moving on to the
    /// stored target screen.
    /// </summary>
    internal void restoreSettingsToDefault()
    {
        m_controller.ResetQualityToDefault();
        m_bQualityHasChanged = true;

        m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART);
        m_game.setNextScreen(ScreenToChangeTo);
    }

    #region settings save
    //control communication with UI
    internal void saveSettings()
    {
    }
    #endregion


    #region UI menu setting
    //Menu control

    internal void setMenuView(OPTIONS_MENU menuChoice)
    {
        // The Graphics tab hides the shared background and shows its own scroll view and
        // scrollbar; the other three tabs show the background and hide both. An unknown value
        // changes nothing, not even currMenu.
        switch (menuChoice)
        {
            case OPTIONS_MENU.Graphics:
                currMenu = OPTIONS_MENU.Graphics;
                CUtilities.SetActiveRecursively(m_MainBackground_Group, false);
                CUtilities.SetActiveRecursively(m_MenuGraphics_Group, true);
                CUtilities.SetActiveRecursively(m_scrollbar, true);

                //Hide other menus
                CUtilities.SetActiveRecursively(m_MenuGameplay_Group, false);
                CUtilities.SetActiveRecursively(m_MenuAudio_Group, false);
                CUtilities.SetActiveRecursively(m_MenuNotify_Group, false);

                break;
            case OPTIONS_MENU.Gameplay:
                currMenu = OPTIONS_MENU.Gameplay;
                CUtilities.SetActiveRecursively(m_MainBackground_Group, true);
                CUtilities.SetActiveRecursively(m_MenuGraphics_Group, false);
                CUtilities.SetActiveRecursively(m_scrollbar, false);

                CUtilities.SetActiveRecursively(m_MenuGameplay_Group, true);
                CUtilities.SetActiveRecursively(m_MenuAudio_Group, false);
                CUtilities.SetActiveRecursively(m_MenuNotify_Group, false);

                break;

            case OPTIONS_MENU.Audio:
                currMenu = OPTIONS_MENU.Audio;
                CUtilities.SetActiveRecursively(m_MainBackground_Group, true);
                CUtilities.SetActiveRecursively(m_MenuGraphics_Group, false);
                CUtilities.SetActiveRecursively(m_scrollbar, false);

                CUtilities.SetActiveRecursively(m_MenuGameplay_Group, false);
                CUtilities.SetActiveRecursively(m_MenuAudio_Group, true);
                CUtilities.SetActiveRecursively(m_MenuNotify_Group, false);
                break;

            case OPTIONS_MENU.Notify:
                currMenu = OPTIONS_MENU.Notify;
                CUtilities.SetActiveRecursively(m_MainBackground_Group, true);
                CUtilities.SetActiveRecursively(m_MenuGraphics_Group, false);
                CUtilities.SetActiveRecursively(m_scrollbar, false);

                CUtilities.SetActiveRecursively(m_MenuGameplay_Group, false);
                CUtilities.SetActiveRecursively(m_MenuAudio_Group, false);
                CUtilities.SetActiveRecursively(m_MenuNotify_Group, true);
                break;
            
            default:
                break;
        }
    }

    #endregion

    // NGUI Handle Game state change
    public void ButtonPressed(GameObject gameObj)
    {
        // When Back is refused, the target is remembered so the popup handlers can move to it
        // later.
        if (gameObj == m_btnBack)
        {            
            if (canMoveOffPage())
            {
                m_game.setNextScreen(CGame.GameScreen.Game);
            }
            else
            {
                ScreenToChangeTo = CGame.GameScreen.Game;
            }
        }
        // Setting Category Menu Change
        else if (gameObj == m_chkAudio)
        {            
            setMenuView(OPTIONS_MENU.Audio);
        }
        else if (gameObj == m_chkGameplay)
        {            
            setMenuView(OPTIONS_MENU.Gameplay);
        }
        else if (gameObj == m_chkGraphics)
        {            
            setMenuView(OPTIONS_MENU.Graphics);
        }
        else if (gameObj == m_chkNotify)
        {            
            setMenuView(OPTIONS_MENU.Notify);
        }

        // Apply and Restore are tested with separate ifs outside the chain above, so they are
        // checked even after a tab or Back match.
        if (gameObj == m_btnApply)
        {
            applyChangesPopup(false);
        }

        if (gameObj == m_btnRestoreToDefault)
        {
            applyChangesPopup(true);
        }
        // Each toggle below is saved from its value at click time, so the setting takes effect at
        // once without Apply.
        if (gameObj == m_chkMusicOn)
        {
            m_controller.m_settings.SetMusicOn(findToggle(m_chkMusicOn).value);
        }
        else if (gameObj == m_btn_MainMenu)
        {
            // Only raises the controller's shutdown flag; this class does nothing more with it.
            m_game.m_controller.m_gameShutdownPending = true;
        }
        else if (gameObj == m_chkPlayFootsteps)
        {
            m_controller.m_settings.SetPlayFootsteps(findToggle(m_chkPlayFootsteps).value);
        }
        else if (gameObj == m_chkSoundOn)
        {
            m_controller.m_settings.SetSoundOn(findToggle(m_chkSoundOn).value);
        }
        else if (gameObj == m_chkAutoAttack)
        {
            m_controller.m_settings.SetAutoAttack(findToggle(m_chkAutoAttack).value);
        }
        else if (gameObj == m_chkInvertX)
        {
            m_controller.m_settings.SetCameraInvertX(findToggle(m_chkInvertX).value);
        }
        else if (gameObj == m_chkInvertY)
        {
            m_controller.m_settings.SetCameraInvertY(findToggle(m_chkInvertY).value);
        }
        else if (gameObj == m_chkProfanityFilter)
        {
            m_controller.m_settings.SetProfanityFilter(findToggle(m_chkProfanityFilter).value);
            // The chat log is rebuilt so the filter also applies to lines already shown, but only
            // while a game is present.
            if (m_controller.m_game != null)
            {
                m_controller.m_game.UpdateChatLog();
            }
        }
        else if (gameObj == m_chkPreventCancelAttacks)
        {
            m_controller.m_settings.SetPreventCancelAttackInCombat(findToggle(m_chkPreventCancelAttacks).value);
        }
        else if (gameObj == m_chkShowShouts)
        {
            m_controller.m_settings.SetDrawShouts(findToggle(m_chkShowShouts).value);
            if (m_controller.m_game != null)
            {
                m_controller.m_game.UpdateChatLog();
            }
        }
        else if (gameObj == m_chkLowMemory)
        {
        }
        else if (gameObj == m_chkShowNames)
        {
            // Name and symbol changes raise m_bSettingAffectingMobsAndPlayers.
            m_controller.m_settings.SetShowNames(findToggle(m_chkShowNames).isChecked);
            m_bSettingAffectingMobsAndPlayers = true;
        }
        else if (gameObj == m_chkShowSymbols)
        {
            m_controller.m_settings.SetShowSymbols(findToggle(m_chkShowSymbols).isChecked);
            m_bSettingAffectingMobsAndPlayers = true;
        }
        else if (gameObj == m_chkTutorialOn)
        {
            // The new value is saved before the popup, so declining to relog still keeps it for
            // the next session.
            m_controller.m_settings.SetTutorialEnabled(findToggle(m_chkTutorialOn).value);
			
			m_controller.AddConfirmPopup(
                                "Changing this setting requires you to relog for it to take effect, would you like to do so now?",
                                PopupDataContainer.POPUP_TYPE.POPUP_LEAVE_GAME, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, 1, 0, -1);
        }
        else if (gameObj == m_chkGuidanceArrowOn)
        {
            m_controller.m_settings.SetGuidenceArrowEnabled(findToggle(m_chkGuidanceArrowOn).value);

            m_controller.AddConfirmPopup(
                                            "Changing this setting requires you to relog for it to take effect, would you like to do so now?",
                                            PopupDataContainer.POPUP_TYPE.POPUP_LEAVE_GAME, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, 1, 0, -1);
        }
        else if (gameObj == m_chkDeviceNotify)
        {
            m_controller.m_settings.SetDeviceNotifications(findToggle(m_chkDeviceNotify).value, true);
        }
        else if (gameObj == m_chkEmailNotify)
        {
            m_controller.m_settings.SetEmailNotifications(findToggle(m_chkEmailNotify).value, true);
        }
        else if (gameObj == m_chkUseNativeKeyboard)
        {
            m_controller.m_settings.SetUseNativeKeyboard(findToggle(m_chkUseNativeKeyboard).value);

            // The static flag is the inverse of the stored setting and is read back from settings,
            // not from the toggle.
            CController.useOnScreenKeyboard = !m_controller.m_settings.GetUseNativeKeyboard();
        }
    }


    /// <summary>
    /// The drag callbacks below each read the slider's current value in the 0–1 range and store it
    /// as is.
    /// </summary>
    internal void drawDistanceUpdated()
    {
        float update = m_sbDrawDistance.GetComponent<UIScrollBar>().value;

        m_controller.m_settings.SetDrawDistance(update);
    }

    internal void musicVolumeUpdated()
    {
        float update = m_sbMusicVolume.GetComponent<UIScrollBar>().value;
        m_controller.m_settings.SetMusicVolume(update);
    }

    internal void detailDistanceUpdated()
    {
        float update = m_sbDetailDistance.GetComponent<UIScrollBar>().value;
        m_controller.m_settings.SetDetailDistance(update);
    }

    internal void nameSizeUpdated()
    {
        float update = m_sbNameSize.GetComponent<UIScrollBar>().value;
        m_controller.m_settings.SetOverHeadTextScale(update);
        // Name size raises the same flag as the show-names and show-symbols toggles.
        m_bSettingAffectingMobsAndPlayers = true;
    }

    internal void cameraSensitivityUpdated()
    {
        float update = m_sbCameraSense.GetComponent<UIScrollBar>().value;
        m_controller.m_settings.SetCameraSensitivity(update);
    }



    #region resizing function
    public void resize()
    {

        // The panel is reactivated first so that resizeObject and GetComponent can reach every
        // group.
        CUtilities.SetActiveRecursively(GameObject.Find("GameOptionsPanel"), true);

        // deactivate UI elements which affect resizing calculations
        setMenuView(currMenu);

        // perform resizing
        CController.resizeObject(m_MainButtons_Group);

        CController.resizeObject(m_MenuAudio_Group);
        CController.resizeObject(m_MenuGameplay_Group);
        CController.resizeObject(m_MenuNotify_Group);

        // perform resizing of clip panel
        Vector4 clipArrayGraph = m_MenuGraphics_Group.GetComponent<UIPanel>().baseClipRegion;

        float widthPercentageGraph = clipArrayGraph.z / originalScreenWidth;
        float heightPercentageGraph = clipArrayGraph.w / originalScreenHeight;
        float xPosPercentageGraph = clipArrayGraph.x / originalScreenWidth;
        float yPosPercentageGraph = clipArrayGraph.y / originalScreenHeight;

        float newWidthGraph = widthPercentageGraph * Screen.width;
        float newHeightGraph = heightPercentageGraph * Screen.height;
        float newXPosGraph = xPosPercentageGraph * Screen.width;
        float newYPosGraph = yPosPercentageGraph * Screen.height;

        m_MenuGraphics_Group.GetComponent<UIPanel>().baseClipRegion = new Vector4(newXPosGraph, newYPosGraph, newWidthGraph, newHeightGraph);

        CController.resizeObject(m_objGraphicsScroll);
        CController.resizeObject(m_scrollbar);

        // The scroll widget width is divided by the UI scaling factor, but its height is not, and
        // it is centred on x with the new clip y.
        m_objGraphicsScroll.GetComponent<UIWidget>().width = (int)(newWidthGraph / CController.m_uiScaling);
        m_objGraphicsScroll.GetComponent<UIWidget>().height = (int)newHeightGraph;
        m_objGraphicsScroll.transform.localPosition = new Vector3(0, newYPosGraph, 0);
    }


#endregion

    void Update()
    {
        // Apply is reassessed every frame, but only on the Graphics tab; on other tabs it keeps
        // its last state.
        if (currMenu == OPTIONS_MENU.Graphics)
        {
            // Either a changed low-memory toggle or a pending quality level is enough to enable
            // Apply.
            if (m_bIsLowMemoryOriginal != findToggle(m_chkLowMemory).isChecked)
            {
                enableApplyButton(true);
            }
            else if (m_bQualityHasChanged)
            {
                enableApplyButton(true);
            }
            else
            {
                enableApplyButton(false);
            }

        }
    }
}
