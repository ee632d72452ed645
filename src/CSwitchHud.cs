/*
 * Runs the in-game switch HUD: chat window and chat history, the chat, options and social toggle
 * switches, the left and right screen-navigation arrows, a black overlay fade and the mail icon.
 * The constructor finds every scene object by name once and caches it in fields that the other
 * methods share. ButtonPressed is the one input entry point for all buttons, and it keeps the
 * three switches mutually exclusive. Each switch saves the arrows' visibility when it opens and
 * restores it when it closes. A fade is started by boFadeIn or boFadeOut and then advanced by
 * update every frame. NotificationStub is a small holder pairing a notification type with its
 * text.
 */
using System;
using UnityEngine;
public class CSwitchHud : IButtonHandler{
        private const float maxfade = 0.0f;

        internal Camera m_SwitchCamera = null;
        internal GameObject m_btnChatToggle = null;

        internal GameObject m_chatRoot = null;
        internal GameObject m_btnChatSwitch = null;
        internal GameObject m_btnOptionsSwitch = null;
        internal GameObject m_btnSocialSwitch = null;
        internal GameObject m_btnNavRightArrow = null;
        internal GameObject m_btnNavLeftArrow = null;

        internal GameObject m_pnlTopMenu = null;
        internal GameObject m_pnlChatToggle = null;

        private GameObject m_lblFloatingTextRoot = null;

        internal UISprite m_imgHUDMail = null;
        private UIPanel m_blackOverlay = null;

        private bool m_bNotifyShouldBeActive = false;

        /// <summary>
        /// Time of the last press or release on the chat label. Until the first press it holds
        /// DateTime.MinValue, so the five-second check in resetChatHistoryPosition passes.
        /// </summary>
        private DateTime lastPressed;

        /// <summary>
        /// Whether the nav arrows were visible when a switch menu opened. Only the left arrow is
        /// sampled, which works because setNavButtonsToActive always shows or hides both arrows
        /// together.
        /// </summary>
        internal bool m_bNavButtonsEnabledPreMenu = false;

        internal UIPanel m_pnlChatHistory = null;

        private CGame m_game;

        internal double m_dChatTimer = -1.0;

        internal CSwitchHud(CGame game)
        {
            m_game = game;

            // The whole "Switch" hierarchy is activated before any other lookups because
            // GameObject.Find only returns active objects. The buttons found below are hidden
            // again afterwards.
            m_SwitchCamera = GameObject.Find("Switch Camera").GetComponent<Camera>();

            CUtilities.SetActiveRecursively(GameObject.Find("Switch"), true);

			m_btnChatToggle = GameObject.Find ("btnChatToggle");

			// The conversation object must exist before its label is assigned and the press
			// listener is attached to that label.
			m_playerToPlayerConversation = new CInGameTextBox(m_game.m_controller);
			m_playerToPlayerConversation.m_txtClippedChat = GameObject.Find ("txtClippedChat").GetComponent<UILabel>();

			m_chatRoot = GameObject.Find ("chatRoot");
			GameObject m_chatTextBoxHeld = GameObject.Find("sbTextBox").transform.Find("Background").gameObject;

			// Pressing the chat text records the press time, which holds off automatic scrolling
			// of chat history for five seconds.
			UIEventListener.Get (m_playerToPlayerConversation.m_txtClippedChat.gameObject).onPress += ChatPanelPressed;

            m_lblFloatingTextRoot = GameObject.Find("floatingTextRoot");

			m_btnChatSwitch = GameObject.Find ("btnChatSwitch");
			m_btnOptionsSwitch = GameObject.Find ("btnOptionsSwitch");
			m_btnSocialSwitch = GameObject.Find ("btnSocialSwitch");
			m_btnChatSwitch.SetActive(false);
			m_btnOptionsSwitch.SetActive(false);
			m_btnSocialSwitch.SetActive(false);

			m_btnNavRightArrow = GameObject.Find ("btnNavRightArrow");
			m_btnNavLeftArrow = GameObject.Find ("btnNavLeftArrow");
			setNavButtonsToActive(false);

            m_blackOverlay = GameObject.Find("pnlBlackOverlay").GetComponent<UIPanel>();

            m_pnlTopMenu = GameObject.Find("Switch/Switch Camera/Anchor/pnlTopMenu");
            m_pnlChatToggle = GameObject.Find("Switch/Switch Camera/Anchor/pnlChatToggle");
            m_pnlChatHistory = GameObject.Find("Switch/Switch Camera/Anchor/pnlChatHistory").GetComponent<UIPanel>();

            m_imgHUDMail = GameObject.Find("imgHUDMail").GetComponent<UISprite>();
            m_imgHUDMail.gameObject.SetActive(false);
            // resize reads every cached field, including m_imgHUDMail.gameObject, so it has to run
            // after all the lookups above.
            resize();

			m_playerToPlayerConversation.showChatWindow(false);

            CUtilities.SetUpButtonManager(this);

			m_bNavButtonsEnabledPreMenu = false;
		}
        internal void setNotifyShouldBeActive(bool newActive)
        {
            m_bNotifyShouldBeActive = newActive;
        }

        /// <summary>
        /// Looked up by name on every access, not cached.
        /// </summary>
        public GameObject ButtonContainingObject
        {
            get
            {
                return GameObject.Find("Switch");
            }
        }

		private void resize()
		{
			CController.resizeObject(m_btnChatToggle);	
            CController.resizeObject(m_chatRoot);
            CController.resizeObject(m_lblFloatingTextRoot);
			
			CController.resizeObject(m_btnChatSwitch);
			CController.resizeObject(m_btnOptionsSwitch);
			CController.resizeObject(m_btnSocialSwitch);
			
			CController.resizeObject(m_btnNavRightArrow);
			CController.resizeObject(m_btnNavLeftArrow);
			CController.resizeObject(m_imgHUDMail.gameObject);
		}

        private double m_boFadeStart = 0.0;
        private double m_boFadeTime = 0.0;
        private bool m_boFadeOut = false;

        /// <summary>
        /// A fade counts as running while m_boFadeTime is nonzero; boUpdate sets it back to 0 once
        /// the fade completes.
        /// </summary>
        internal bool isBOFading(){
            if(m_boFadeTime == 0.0){
                return false;}
            return true;
        }
        internal bool m_bChatPanelPressed = false;
		internal bool m_bResetChatTimer = false;
        /// <summary>
        /// NGUI calls this with state true when the press starts and false when it is released, so
        /// m_bChatPanelPressed tracks whether the chat is held down.
        /// </summary>
        internal void ChatPanelPressed(GameObject go, bool state){
            lastPressed = System.DateTime.Now;
            CUtilities.logDebug("On Press called | State = " + state);
            m_bChatPanelPressed = state;
        }

        /// <summary>
        /// Snaps the chat history scroll view to the far end on both axes. The player's own
        /// messages always snap it. Other messages snap it only if the chat has not been touched
        /// for more than 5 seconds, so reading older lines is not interrupted. If there is no
        /// scroll view child, nothing happens.
        /// </summary>
        internal void resetChatHistoryPosition(bool ownMessage){
            if(ownMessage){
                if(m_pnlChatHistory.GetComponentInChildren<UIScrollView>() != null){
                    m_pnlChatHistory.GetComponentInChildren<UIScrollView>().relativePositionOnReset = new Vector2(1.0f, 1.0f);
                    m_pnlChatHistory.GetComponentInChildren<UIScrollView>().ResetPosition();
                }
            }else{
                if((System.DateTime.Now - lastPressed).TotalSeconds > 5 && m_pnlChatHistory.GetComponentInChildren<UIScrollView>() != null){
                    m_pnlChatHistory.GetComponentInChildren<UIScrollView>().relativePositionOnReset = new Vector2(1.0f, 1.0f);
                    m_pnlChatHistory.GetComponentInChildren<UIScrollView>().ResetPosition();
                }
            }
        }

        internal CInGameTextBox m_playerToPlayerConversation;

        /// <summary>
        /// Sizes the chat label's box collider to the label. The centre (width/2, -height/2) places
        /// the box to the right of and below the label's origin. With int sizes, a width of 101
        /// gives a centre x of 50.
        /// </summary>
        internal void RefreshChatBoxCollider(){
            // Deals with the chatbox collider
            BoxCollider tempHolder = m_playerToPlayerConversation.m_txtClippedChat.GetComponent<BoxCollider>();
            UILabel tempLabel = m_playerToPlayerConversation.m_txtClippedChat;
            tempHolder.center = new Vector3(tempLabel.width / 2, -tempLabel.height / 2, 0);
            tempHolder.size = new Vector3(tempLabel.width, tempLabel.height, 0);
            
        }
        
        /// <summary>
        /// Single handler for every registered button. The button is matched by reference against
        /// the cached objects; anything that matches none of them is ignored.
        /// </summary>
        public void ButtonPressed(GameObject button)
        {
            // The chat window follows the toggle's current value. The on-screen keyboard check
            // below only affects the log message.
            if(button == m_btnChatToggle){
                m_playerToPlayerConversation.showChatWindow(m_btnChatToggle.GetComponent<UIToggle>().value);

                bool onscreenKeyboard = false;
                if(CController.useOnScreenKeyboard){
                    if(CController.onScreenKeyboard.GetKeyboardObject() != null){
                        onscreenKeyboard = true;
                    }
                }

                CUtilities.logDebug("Does on screen keyboard exist?" + onscreenKeyboard);

                // IF it has been opened just now.
                if(m_btnChatToggle.GetComponent<UIToggle>().value){
                    resetChatHistoryPosition(true);
                }else{
                    m_playerToPlayerConversation.hideEntryWindow();
                }

                Debug.Log("CHAT WINDOW SHOW: " + m_btnChatToggle.GetComponent<UIToggle>().value.ToString());

                // Closing chat while trading also unticks the chat switch, keeping the two
                // controls in step.
                if(m_game.m_activeScreen == CGame.GameScreen.Trade && !m_btnChatToggle.GetComponent<UIToggle>().value){
                    m_btnChatSwitch.GetComponent<UIToggle>().value = false;
                }
            }else if(button == m_btnChatSwitch){
                // IF the button has just been switched
                if(m_btnChatSwitch.GetComponent<UIToggle>().value){
                
                    // Saves the arrows' state before hiding them so that unticking the switch can
                    // restore them.
                    m_bNavButtonsEnabledPreMenu = m_btnNavLeftArrow.gameObject.activeSelf;
                    setNavButtonsToActive(false);
                
                    if (m_game.m_activeScreen == CGame.GameScreen.Trade)
                    {
                        m_btnChatToggle.GetComponent<UIToggle>().value = true;
                        m_playerToPlayerConversation.showChatWindow(m_btnChatToggle.GetComponent<UIToggle>().value);
                        
                        if(m_game != null && m_game.m_UI_Trade != null){
                        
                            // During a trade, the entry box is prefilled with "w " plus the
                            // trading partner's name and ", ", addressed to that partner.
                            string tempPlayerTarget = m_game.getBasicPC(m_game.m_UI_Trade.GetTradingCharacterID()).m_name;
                        
                            m_playerToPlayerConversation.showEntryWindow("w "+tempPlayerTarget+", ");
                        }
                    }else{
                        // Outside a trade, the chat switch opens the chat grid screen and closes
                        // the chat window. The other two switches are unticked so that only one
                        // menu is active.
                        m_game.m_hud.ChangeScreen(CUI_Hud.HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_CHATGRID);
                        m_game.m_hud.setUpButtons();
                        m_btnChatToggle.GetComponent<UIToggle>().value = false;
                        m_playerToPlayerConversation.showChatWindow(false);
                    
                        m_btnOptionsSwitch.GetComponent<UIToggle>().value = false;
                        m_btnSocialSwitch.GetComponent<UIToggle>().value = false;
                    }
                }else{
                    // Arrows are shown again only if they were visible before the menu opened. The
                    // flag is then cleared so a second close does not show them.
                    if(m_bNavButtonsEnabledPreMenu){
                        setNavButtonsToActive(true);
                        m_bNavButtonsEnabledPreMenu = false;
                    }

                    m_game.m_hud.ChangeScreen(CUI_Hud.HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
                    if (m_game.m_activeScreen == CGame.GameScreen.Trade)
                    {
                        m_playerToPlayerConversation.hideEntryWindow();
                    }
                }

            }else if(button == m_btnOptionsSwitch){
                // IF the button has just been switched
                if(m_btnOptionsSwitch.GetComponent<UIToggle>().value){
                                    
                    // Same open pattern as the chat switch: save the arrows' state, hide them,
                    // show the options screen, close chat and untick the other switches.
                    m_bNavButtonsEnabledPreMenu = m_btnNavLeftArrow.gameObject.activeSelf;
                    setNavButtonsToActive(false);
                    m_game.m_hud.ChangeScreen(CUI_Hud.HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_OPTIONS);
                    m_game.m_hud.setUpButtons();
                    m_btnChatToggle.GetComponent<UIToggle>().value = false;
                    m_playerToPlayerConversation.showChatWindow(false);
                
                    m_btnChatSwitch.GetComponent<UIToggle>().value = false;
                    m_btnSocialSwitch.GetComponent<UIToggle>().value = false;
                }else{
                
                    if(m_bNavButtonsEnabledPreMenu){
                        setNavButtonsToActive(true);
                        m_bNavButtonsEnabledPreMenu = false;
                    }
                    m_game.m_hud.ChangeScreen(CUI_Hud.HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
                }
            }else if(button == m_btnSocialSwitch){
                // IF the button has just been switched
                if(m_btnSocialSwitch.GetComponent<UIToggle>().value){
                    
                    // Social counterpart of the options branch above, with the chat and options
                    // switches unticked.
                    m_bNavButtonsEnabledPreMenu = m_btnNavLeftArrow.gameObject.activeSelf;
                    setNavButtonsToActive(false);
                    m_game.m_hud.ChangeScreen(CUI_Hud.HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_SOCIAL);
                    m_game.m_hud.setUpButtons();
                    m_btnChatToggle.GetComponent<UIToggle>().value = false;
                    m_playerToPlayerConversation.showChatWindow(false);
                
                    m_btnChatSwitch.GetComponent<UIToggle>().value = false;
                    m_btnOptionsSwitch.GetComponent<UIToggle>().value = false;
                }else{

                    if(m_bNavButtonsEnabledPreMenu){
                        setNavButtonsToActive(true);
                        m_bNavButtonsEnabledPreMenu = false;
                    }
                    m_game.m_hud.ChangeScreen(CUI_Hud.HUD_ACTIVE_SCREEN.HUD_ACTIVE_SCREEN_NONE);
                }
            }else if(button == m_btnNavLeftArrow){
                // Social Prevention
                if (m_game.m_activeScreen == CGame.GameScreen.Social)
                {
                    // On the Social screen the arrow pages through the social lists. Stepping
                    // below 0 wraps to Group; for example, a value of 0 becomes -1 and is
                    // replaced. The screen chain below has no Social entry, so no screen change
                    // follows.
                    int f_value = (int)m_game.m_lastSocial;
                    f_value--;
                    m_game.m_lastSocial = (SOCIAL_LIST)f_value;
                    if ((int)m_game.m_lastSocial < 0)
                    {
                        m_game.m_lastSocial = SOCIAL_LIST.Group;
                    }
                    m_game.m_UI_Social.pageChanged();
                }

                // A dead player cycles only through Character, ItemShop and Options. Going left
                // gives Character to ItemShop, ItemShop to Options, and Options back to Character.
                if (m_game.m_thePlayer.GetBehaviourState() == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
                {
                    if (m_game.m_activeScreen == CGame.GameScreen.Character)
                    {
                        m_game.setNextScreen(CGame.GameScreen.ItemShop);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.ItemShop)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Options);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.Options)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Character);
                    }
                }
                else
                {
                    // Left order for a living player: Inventory, Options, Help, Map, ItemShop,
                    // SkillTree, Quest, Abilities, Character, then back to Inventory.
                    if (m_game.m_activeScreen == CGame.GameScreen.Inventory)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Options);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.Character)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Inventory);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.Abilities)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Character);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.Quest)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Abilities);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.SkillTree)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Quest);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.ItemShop)
                    {
                        m_game.setNextScreen(CGame.GameScreen.SkillTree);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.Map)
                    {
                        m_game.setNextScreen(CGame.GameScreen.ItemShop);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.Help)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Map);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.Options)
                    {
                        // If the options page refuses to be left, the target is stored on the page
                        // instead of switching now.
                        if(m_game.m_UI_GameOptionsPage.canMoveOffPage()){
                            m_game.setNextScreen(CGame.GameScreen.Help);
                        }else{
                            m_game.m_UI_GameOptionsPage.ScreenToChangeTo = CGame.GameScreen.Help;
                        }
                    }
                }
            }else if(button == m_btnNavRightArrow){
                // Social Prevention
                if (m_game.m_activeScreen == CGame.GameScreen.Social)
                {
                    // Paging right wraps any value above 3 to All; for example, 3 becomes 4 and is
                    // replaced.
                    int f_value = (int)m_game.m_lastSocial;
                    f_value++;
                    m_game.m_lastSocial = (SOCIAL_LIST)f_value;
                    if ((int)m_game.m_lastSocial > 3)
                    {
                        m_game.m_lastSocial = SOCIAL_LIST.All;
                    }
                    m_game.m_UI_Social.pageChanged();
                }

                // The dead-player cycle in reverse: Character to Options, Options to ItemShop,
                // ItemShop to Character.
                if (m_game.m_thePlayer.GetBehaviourState() == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
                {
                    if (m_game.m_activeScreen == CGame.GameScreen.Character)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Options);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.ItemShop)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Character);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.Options)
                    {
                        m_game.setNextScreen(CGame.GameScreen.ItemShop);
                    }
                }
                else
                {
                    // Right order is the exact reverse of the left order, with Options wrapping
                    // around to Inventory.
                    if (m_game.m_activeScreen == CGame.GameScreen.Inventory)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Character);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.Character)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Abilities);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.Abilities)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Quest);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.Quest)
                    {
                        m_game.setNextScreen(CGame.GameScreen.SkillTree);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.SkillTree)
                    {
                        m_game.setNextScreen(CGame.GameScreen.ItemShop);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.ItemShop)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Map);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.Map)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Help);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.Help)
                    {
                        m_game.setNextScreen(CGame.GameScreen.Options);
                    }
                    else if (m_game.m_activeScreen == CGame.GameScreen.Options)
                    {
                        if (m_game.m_UI_GameOptionsPage.canMoveOffPage())
                        {
                            m_game.setNextScreen(CGame.GameScreen.Inventory);
                        }
                        else
                        {
                            m_game.m_UI_GameOptionsPage.ScreenToChangeTo = CGame.GameScreen.Inventory;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts a fade-in of the black overlay lasting time, in the units of
        /// CController.m_UpdateLoopStart, and measured from the current update loop start. A time
        /// of 0 or less activates the overlay, but boUpdate never advances the fade.
        /// </summary>
        public void boFadeIn(double time){
            m_boFadeTime = time;
            m_boFadeOut = false;
            m_blackOverlay.gameObject.SetActive(true);
            m_boFadeStart = CController.m_UpdateLoopStart;
        }

        /// <summary>
        /// Same as boFadeIn but in reverse. When the fade finishes, boUpdate deactivates the
        /// overlay.
        /// </summary>
        public void boFadeOut(double time){
            m_boFadeTime = time;
            m_boFadeOut = true;
            m_blackOverlay.gameObject.SetActive(true);
            m_boFadeStart = CController.m_UpdateLoopStart;
        }

        public void update(){
            boUpdate();
        }
        internal void boUpdate(){
            if(m_boFadeTime > 0.0){
                // The fade value is the fraction of the fade time elapsed. For a start of 10.0, a
                // time of 2.0 and a loop start of 11.0, the fade is 0.5 and the alpha is 0.5 times
                // maxfade (or 0.5 of it remaining when fading out).
                float fade = (float)((CController.m_UpdateLoopStart - m_boFadeStart)/m_boFadeTime);
                // Past the end, the fade is clamped to 1 and the timer is cleared so later updates
                // skip it. The alpha is still written once on that last frame.
                if(fade > 1.0){
                    fade = 1;
                    m_boFadeTime = 0.0;
                    if(m_boFadeOut){
                        boRemove();}}
                if(m_boFadeOut){
                    m_blackOverlay.alpha = (1-fade)*maxfade;
                }else{
                    m_blackOverlay.alpha = fade*maxfade;
                }
            }
        }
        public void boRemove(){
            m_blackOverlay.gameObject.SetActive(false);}
        
        /// <summary>
        /// Shows or hides the arrows and all three switches together. The notifications panel is
        /// set to the opposite, and the notify-level object changes only if it is meant to be
        /// visible at all.
        /// </summary>
        public void setSwitchMenuToActive(bool active){
            setNavButtonsToActive(active);

            m_btnChatSwitch.SetActive(active);
            m_btnOptionsSwitch.SetActive(active);
            m_btnSocialSwitch.SetActive(active);

            m_game.m_hud.m_pnlNotifications.SetActive(!active);
            if(m_bNotifyShouldBeActive){
                m_game.m_hud.m_objNotifyLevel.SetActive(!active);
            }
        }

        /// <summary>
        /// Chat-only variant: the arrows are always hidden and only the chat switch follows active.
        /// Chat history is enabled when active is true but is never disabled here.
        /// </summary>
        public void setChatSwitchMenuToActive(bool active){
            setNavButtonsToActive(false);
            m_pnlTopMenu.GetComponent<UIPanel>().enabled = active;
            m_pnlChatToggle.GetComponent<UIPanel>().enabled = active;
            if(active)m_pnlChatHistory.enabled = active;
            
            
            m_btnChatSwitch.SetActive(active);

            m_game.m_hud.m_pnlNotifications.SetActive(!active);
            if(m_bNotifyShouldBeActive){
                m_game.m_hud.m_objNotifyLevel.SetActive(!active);
            }
        }

        public void setNavButtonsToActive(bool active){
            m_btnNavRightArrow.SetActive(active);
            m_btnNavLeftArrow.SetActive(active);
        }

        /// <summary>
        /// Sets the value on each switch's UIToggle to false; any change handlers NGUI attaches to
        /// those toggles may run as a result.
        /// </summary>
        public void setAllChecksToUnmarked(){
            m_btnSocialSwitch.GetComponent<UIToggle>().value = false;
            m_btnChatSwitch.GetComponent<UIToggle>().value = false;
            m_btnOptionsSwitch.GetComponent<UIToggle>().value = false;
        }

        /// <summary>
        /// Shows the mail icon only when the player's mailbox exists and reports unread mail;
        /// otherwise it is hidden.
        /// </summary>
        internal void MailNotification()
        {
            CMailbox mail = m_game.GetPlayerMail();
            if (mail != null && mail.GetUnreadMail() == true)
            {
                if (m_imgHUDMail != null)
                {
                    m_imgHUDMail.gameObject.SetActive(true);
                }
            }
            else
            {
                m_imgHUDMail.gameObject.SetActive(false);
            }
        }
	}

    

    /// <summary>
    /// Pairs a notification type with its text; the constructor sets both, replacing the NONE and
    /// empty defaults.
    /// </summary>
    internal class NotificationStub{
        internal CUI_Hud.NOTIFICATION_TYPE m_notificationType = CUI_Hud.NOTIFICATION_TYPE.NONE;
        internal string m_inText = string.Empty;

        internal NotificationStub(CUI_Hud.NOTIFICATION_TYPE notification_type, string in_text){
            m_notificationType = notification_type;
            m_inText = in_text;
        }
    }
