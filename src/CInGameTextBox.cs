using System.Collections.Generic;
using UnityEngine;

public class CInGameTextBox
{
    //Constructor
    internal CInGameTextBox(CController controller)
    {
        m_controller = controller;
        m_currentChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL;
        m_maxTextsStored = 100;
        m_windowShowing = true;
        // GameObject.Find returns only active objects, so all of these must be active in the scene
        // when the box is built.
        m_txtClippedChat = GameObject.Find("txtClippedChat").GetComponent<UILabel>();
        m_pnlChatHistoryObject = GameObject.Find("pnlChatHistory");
        m_pnlClippedChatWindow = GameObject.Find("pnlClippedChatWindow").GetComponent<UIPanel>();
        m_lblFloatingTextRoot = GameObject.Find("floatingTextRoot");
        
        m_imgHudTextbox = GameObject.Find("imgHudTextbox").GetComponent<UISprite>();
        m_lblFloatingText = GameObject.Find("lblFloatingText").GetComponent<UILabel>();
        m_ChatInputObject = GameObject.Find("chatInput");

        GameObject scrollBox = GameObject.Find("sbTextBox");
        m_scrollBack = scrollBox.transform.Find("Background").gameObject;
        m_scrollFront = scrollBox.transform.Find("Foreground").gameObject;
        
        m_ChatInput = m_ChatInputObject.GetComponent<UIInput>();
        m_event = new EventDelegate(m_controller.m_game.chatFinish);
        m_event.target = m_controller.m_game;
        if(m_ChatInput != null)
        {
            m_ChatInput.onSubmit.Add(m_event);
        }
        m_ChatLabel = m_ChatInputObject.transform.Find("chatInputLabel").gameObject.GetComponent<UILabel>();
        m_ChatLabel.lineWidth = Screen.width;
        bDisplayAfterReturn = true;
        
        m_imgHudTextbox.width = (int) (Screen.width/1.5f/CController.m_uiScaling);
        imgSize = m_imgHudTextbox.GetComponent<BoxCollider>().size;
    }
    
    //constants
    private const int HW_C_IN_GAME_TEXT_BOX_LINE_1_TIME_OUT = 5;
    private const int HW_C_IN_GAME_TEXT_BOX_LINE_2_TIME_OUT = 4;
    private const string HW_C_IN_GAME_TEXT_BOX_SYSTEM_TEXT_COLOUR = "w";

    //member variables
    private CController m_controller;

    private double m_startTimeForLineOne;
    private float m_maxTimeForLineOne;
    private double m_startTimeForLineTwo;
    private float m_maxTimeForLineTwo;
    private HW_CHAT_BOX_CHANNEL m_currentChatChannel;
    private int m_maxTextsStored;
    private List<CChatTextWrapper> m_theText = new List<CChatTextWrapper>();
    public bool m_windowShowing;
    public bool m_chatInputShowing;
    //UnityPro stuff:
    internal UILabel m_txtClippedChat; //the text to fill up with chat
    private GameObject m_pnlChatHistoryObject;
    private UIPanel m_pnlClippedChatWindow; //window the text sits in;
    private UILabel m_lblFloatingText; //the two lines appearing at the bottom
    private GameObject m_lblFloatingTextRoot;
    private GameObject m_ChatInputObject; //root object for where the player puts input in
    private UIInput m_ChatInput; 
    private UILabel m_ChatLabel;
    private string m_lastInputString = string.Empty;
    
    private UISprite m_imgHudTextbox; //image of background of the text box
    private int m_maxTextLength = 1500;
    private bool m_editingInterupted;
    //static
    public static bool readyToFinish = false; //telling the game it's done processing
    private string m_whisperTarget = string.Empty;
    private string m_lastWhisper = string.Empty;
    private bool bDisplayAfterReturn;
    private bool m_selectPending = false;
    private EventDelegate m_event;
    private GameObject m_scrollBack;
    private GameObject m_scrollFront;
    private Vector3 imgSize; //base size of text box.

    internal int GetTextCount(){
        return m_theText.Count;
    }

    public void showChatWindow(bool show){ //the tiny box with two lines
        m_windowShowing = show;
        m_pnlChatHistoryObject.SetActive(show);
        if(show){
            resize ();
        } else if (CController.useOnScreenKeyboard){
            CController.onScreenKeyboard.Close();
        }
    }
    
    //Handles orientation change
    public void resize(){
        CController.resizeObject(m_ChatInputObject);
        m_imgHudTextbox.width = (int) (Screen.width/1.5f/CController.m_uiScaling);
        Vector4 clip = m_pnlClippedChatWindow.clipRange;
        // With Screen.width 1200 and m_uiScaling 1, the width is 800, the clip centre x is
        // (800-15)/2 = 392 by integer division, and the clip width is 775.
        m_pnlClippedChatWindow.clipRange = new Vector4((m_imgHudTextbox.width-15)/2, clip.y, m_imgHudTextbox.width-25, clip.w);
        // Divides by the label's scale so that its width matches the clip width.
        m_txtClippedChat.width = (int) (m_pnlClippedChatWindow.clipRange.z/m_txtClippedChat.gameObject.transform.localScale.x);
        // Computed from imgSize, which is stored once in the constructor, so repeated resizes do
        // not keep shrinking the collider. It always ends a tenth shorter than its base height.
        m_imgHudTextbox.GetComponent<BoxCollider>().size = imgSize - new Vector3(0, imgSize.y/10, 0);
    }

    public bool getDisplayEntryBoxShowing(){
        return m_chatInputShowing;
    }

    public void showEntryWindow(string startString){
        m_ChatInputObject.SetActive(true);
        m_ChatInput.isSelected = true;
        m_ChatInput.value = startString;
        m_ChatLabel.lineWidth = Screen.width;
        m_chatInputShowing = true;
        OpenKeyboard(startString);
    }

    internal void OpenKeyboard(string startString){
        if(CController.useOnScreenKeyboard){
            CController.onScreenKeyboard.bInGameChatCase = true;
            CController.onScreenKeyboard.MaxLines = 1;
            CController.onScreenKeyboard.Open(startString);
        } else {
            // Hides the native text field shown above the touch keyboard, leaving the NGUI input
            // as the visible field.
            TouchScreenKeyboard.hideInput = true;
            m_ChatInput.SetKeyboard(TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default, false, false, true));
        }
    }

    public HW_CHAT_BOX_CHANNEL GetLastUsedChannel(){
        return m_currentChatChannel;
    }

    public void hideEntryWindow(){
        m_ChatInputObject.SetActive(false);
        m_chatInputShowing = false;
        if(CController.useOnScreenKeyboard){
            CController.onScreenKeyboard.bInGameChatCase = false;
            CController.onScreenKeyboard.Close();
        }
    }
    
    public void Update(){
        //fade out text after a wait
        string nextLine = string.Empty;
        bool filtering = m_controller.GetSettings().GetProfanityFilter();
        bool showShout = m_controller.GetSettings().GetDrawShouts();
        CChatTextWrapper lineTwo = null;
        CChatTextWrapper lineOne = null;
        // Walks backwards from the newest line: lineTwo is the newest visible line and lineOne the
        // one before it. Zone lines count only when shouts are drawn.
        for (int i = m_theText.Count-1; i >= 0 && lineOne == null; i--){
            CChatTextWrapper chat = m_theText[i];
            if (chat.GetChannel() != HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE || showShout) {
                if (lineTwo == null) {
                    lineTwo = chat;
                } else if (lineOne == null) {
                    lineOne = chat;
                }
            }
        }
        // The floating preview appears only while the chat window is hidden. The older line stays
        // 5 seconds and the newer 4, each timed from when it arrived, so a line received 4.5
        // seconds ago shows only in the line-one slot.
        if (!m_windowShowing) { //deciding whether to show the chat window for a short time after received
            if (lineOne != null && m_controller.SystemcurrentTimeSeconds() - lineOne.GetTimeReceived() < HW_C_IN_GAME_TEXT_BOX_LINE_1_TIME_OUT){
                nextLine += (lineOne.getProcessedText(filtering) + "\n");
            }
            if (lineTwo != null  && m_controller.SystemcurrentTimeSeconds() - lineTwo.GetTimeReceived() < HW_C_IN_GAME_TEXT_BOX_LINE_2_TIME_OUT){
                nextLine += lineTwo.getProcessedText(filtering);
            } 
        }
        m_lblFloatingText.text = nextLine; //set the text to the labels at the bottom of the screen
        // Static flag consumed once: it is cleared before the call, so DidFinishEditingText runs
        // once each time the flag is set.
        if (readyToFinish){
            readyToFinish = false;
            //calling function here, since Unity doesn't have a "finish typing" listener
            DidFinishEditingText();
        }
        // If the on-screen keyboard's object is gone, the entry box is hidden to match.
        if(CController.useOnScreenKeyboard && CController.onScreenKeyboard != null && CController.onScreenKeyboard.GetKeyboardObject() == null){
            hideEntryWindow(); //deals with weird on-screen scenario.
        }
        // The on-screen keyboard's text shows in the entry box, and its Enter finishes the entry.
        if(CController.useOnScreenKeyboard && m_chatInputShowing && CController.onScreenKeyboard.GetKeyboardObject() != null){
            UpdateChat();
            if(CController.onScreenKeyboard.IsDone()){
                readyToFinish = true;
            }
        }
        // Any change to the typed text counts as player activity.
        if (m_ChatInput != null && m_ChatInput.value != m_lastInputString){
            m_lastInputString = m_ChatInput.value;
            m_controller.ResetLastActivityTime();
        }
    }   
//end Update


    internal CChatTextWrapper AddLine(string senderName, string theText, HW_CHAT_BOX_CHANNEL textChannel, int textID){
        // Colour codes are converted before filtering, so the filter sees bracketed colour tags
        // rather than caret codes.
        theText = EditForColours (theText);
        string processedText = CUtilities.GetFilteredString (theText, true);
        string rawText = CUtilities.GetFilteredString(theText, false);
        double currentTime = m_controller.SystemcurrentTimeSeconds();
        m_startTimeForLineTwo = m_startTimeForLineOne;
        m_startTimeForLineOne = currentTime;
        
        //short lists of chat
        if (m_theText.Count >= m_maxTextsStored){
            // Drops the oldest lines until there is room, so after the Add below there are at most
            // m_maxTextsStored lines (100 as set in the constructor).
            while (m_theText.Count >= m_maxTextsStored){
                m_theText.RemoveAt(0);
            }
        }
        
        CChatTextWrapper chatTextWrapper = null;
        // Filtered text is kept only when filtering changed something; an empty string marks that
        // it made no change.
        if (processedText == theText) {
            processedText = string.Empty;
        }
        chatTextWrapper = new CChatTextWrapper(senderName, rawText, textChannel, textID, currentTime, processedText, m_controller.GetSettings().GetProfanityFilter());
        m_theText.Add (chatTextWrapper);
        
        setChatHistory ();
        return chatTextWrapper;
    }
    
    //Changes ^G to colour codes (aweful work if I do say so myself).
    private string EditForColours(string theText) {
        string finalString = theText;
        int index = finalString.IndexOf('^');
        
        if (index >= 0) {
            // Empty pieces are removed, so str[0] always exists. The first character of every
            // piece, including any text before the first caret, is treated as a code. Replace
            // changes every occurrence of that caret pair at once, and an unrecognised letter
            // after a caret is removed along with it.
            string[] perhapsColoured = theText.Split (new char[] {'^'}, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string str in perhapsColoured){
                char first = str[0];
                string replacement = "";
                switch (first) {
                    case '0': replacement = "[FFFFFF]"; break; //Reset
                    case '1': replacement = "[CCCCCC]"; break; //Grey
                    case 'r': replacement = "[FF0000]"; break; //Red
                    case 'g': replacement = "[00FF00]"; break; //Green
                    case 'b': replacement = "[00B2FF]"; break; //Blue
                    case 'y': replacement = "[FFFF80]"; break; //Yellow
                    case 'p': replacement = "[B200FF]"; break; //Purple
                    case 'o': replacement = "[e87600]"; break; //Orange
                    default: break;
                }
                finalString = finalString.Replace("^"+first, replacement); //replace for example "^r" with "[FF0000]"
            }
        }
        
        return finalString;
    }
    
    internal CChatTextWrapper  AddLine(string theText, HW_CHAT_BOX_CHANNEL textChannel, int textID ) {
        double currentTime = m_controller.SystemcurrentTimeSeconds();
        m_startTimeForLineTwo = m_startTimeForLineOne;
        m_startTimeForLineOne = currentTime;
        
        //short lists of chat
        if (m_theText.Count >= m_maxTextsStored) {
            while (m_theText.Count >= m_maxTextsStored) {
                m_theText.RemoveAt(0);
            }
        }
        //add new text and time
        CChatTextWrapper chatTextWrapper = null;
        string filteredText = CUtilities.GetFilteredString(theText, m_controller.GetSettings().GetProfanityFilter());
        if (filteredText == theText) {
            filteredText = string.Empty;
        }
        chatTextWrapper = new CChatTextWrapper(string.Empty, theText, textChannel, textID, currentTime, filteredText, m_controller.GetSettings().GetProfanityFilter());
        m_theText.Add(chatTextWrapper);
        setChatHistory();
        return chatTextWrapper; //used by the loading system
    }

    internal void setChatHistory() {
        bool profanityFilter = m_controller.GetSettings().GetProfanityFilter();
        bool showShouts = m_controller.GetSettings().GetDrawShouts();
        string lineString = string.Empty;
        int linesCount = 0;
        // Rebuilds the whole label from every stored line, so a change to the filter or shout
        // setting shows once this runs again.
        for (int i = 0; i < m_theText.Count; i++) {
            CChatTextWrapper chat = m_theText[i];
            if (chat.GetChannel() != HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE || showShouts) {
                if (linesCount > 0) {
                    lineString += "\n";
                }
                lineString += chat.getProcessedText(profanityFilter);
                linesCount++;
            }
        }
        m_txtClippedChat.text = lineString;
    }
    
    private void UpdateChat(){
        m_ChatInput.value = CController.onScreenKeyboard.GetEditableString();
    }

    public void SetWhisperTarget(string newValue) {
        m_whisperTarget = newValue;
    }

    public string GetWhisperTarget() {
        return m_whisperTarget;
    }

    public void SetLastWhisper(string newValue) {
        m_lastWhisper = newValue;
    }

    public string GetLastWhisper() {
        return m_lastWhisper;
    }

    public char inputValidator(string currentText, char nextChar){ //replaces Unity built-in selectors. Controls string input
        // At the limit the input is cut back to m_maxTextLength and '\0' is returned, which NGUI
        // takes as rejecting the character.
        if(currentText.Length >= m_maxTextLength){ //don't let very long inputs through
            m_ChatInput.value = currentText.Substring(0,m_maxTextLength);
            nextChar = '\0';
        }
        // Fires when the text is just r in either case, a space is typed, and a last whisper
        // is known. The input is then rewritten to the whisper prefix for that person.
        if (currentText.ToLower() == "r" && nextChar == ' ' && m_lastWhisper.Length > 0) {
            SetWhisperTarget(m_lastWhisper);
            m_ChatInput.value = "w " + m_lastWhisper + ", ";
            nextChar = '\0';
        }
        return nextChar;
    }

    public void DidFinishEditingText(){ //used by Unity to determine whether more needs to be displayed on-screen
        string chatText = GetChatText();
        int chatCountStart = 1;
        if(!m_editingInterupted && chatText.Length > 0)
        {
            //iPhone doesn't have a listener on whether it should edit when it hasn't changed channel, so we need to determine that here.
            HW_CHAT_BOX_CHANNEL messageChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL;
            // Prefixes are matched in either case and need a following space. Each one sets the
            // channel that reopenChatEntry turns back into a prefix, so the letters here and there
            // must stay in step.
            if(chatText.ToLower().StartsWith("s ")){ //checks for special characters signifying special characters.
                messageChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_COMMAND;
                m_currentChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE;
                chatCountStart = 2; //because there is a 2 character "command" preceding it.
            }
            else if(chatText.ToLower().StartsWith("c ")){
                messageChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_COMMAND;
                m_currentChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GUILD;
                chatCountStart = 2;
            }
            else if(chatText.ToLower().StartsWith("g ")){
                messageChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_COMMAND;
                m_currentChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_TEAM;
                chatCountStart = 2;
            }
            else if(chatText.ToLower().StartsWith("w ")){
                messageChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_COMMAND;
                m_currentChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING;
                string[] split = chatText.Split(new string[]{", "}, System.StringSplitOptions.None);
                if(split.Length > 1){ //should always have a person to whisper before the comma
                    string person = split[0];
                    if(person.Length > 2){ //if it's longer than "w "
                        person = person.Substring(2); //cut off the w part
                    }
                    SetWhisperTarget(person);
                    // These returns skip the reopen or hide step at the end, so the entry box is
                    // left as it is.
                    if(split[1].Length == 0){//whisper cancelled
                        return;
                    } 
                    // For "w abc, hi" the split gives "w abc" and "hi", the target becomes "abc",
                    // and chatCountStart is 2 + 2 = 4.
                    chatCountStart = 2 + split[1].Length; //if there is a " " then should be included in the length, whisper messages include the person's name.
                } else {
                    return; //whisper cancelled
                }
            }
            else if(chatText.ToLower().StartsWith("r ")){
                messageChannel =  HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_COMMAND;
                m_currentChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING;
                SetWhisperTarget(m_lastWhisper);
                // "r hi" becomes "w <last whisper>, hi", so replies go out in the same form as
                // typed whispers.
                chatText = "w " + m_lastWhisper + ", " + chatText.Substring(2);//swap the r for a w, and put the last whisper person in.
                chatCountStart = 2 + m_lastWhisper.Length;
            }
            else if(chatText.StartsWith("/")){ //slashes do commands also.
                messageChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_COMMAND;
                chatCountStart = 2;
            }
            else{
                // Only unprefixed text resets the remembered channel, and "/" commands leave it
                // unchanged.
                m_currentChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL; //made this decision above.
            }
            // chatCountStart is the minimum trimmed length for sending, so a bare prefix is
            // dropped: "s " trims to "s", length 1, which is below 2. The whole text, prefix
            // included, is sent.
            if(chatText.Trim().Length >= chatCountStart){
                m_controller.m_networkManager.sendChatMessage(chatText, messageChannel, m_controller.m_game.GetPlayer().CharacterData.GetName());
            }
        }
        if(bDisplayAfterReturn){       
            reopenChatEntry();
        }else{
            Input.GetKeyUp(KeyCode.Return);
            hideEntryWindow();
        }
    }

    /// <summary>
    /// With the on-screen keyboard the text comes from it, not from the NGUI input.
    /// </summary>
    private string GetChatText() {
        if (CController.useOnScreenKeyboard){
            return CController.onScreenKeyboard.GetText();
        }
        return m_ChatInput.value;
    }
    
    public void reopenChatEntry(){ //closing and reopening the chat entry makes the virtual keyboard appear.
        
        string save = string.Empty;
        
        // Restores the prefix of the last channel used so the next message goes to the same place.
        // Local, and any other channel, gets an empty box.
        if(m_currentChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE){
            save = "s ";
        }else if(m_currentChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING){
            save = "w " + m_whisperTarget + ", ";
        }else if(m_currentChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GUILD){
            save = "c ";
        }else if(m_currentChatChannel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_TEAM){
            save = "g ";
        }
        m_ChatInputObject.SetActive(true);
        m_ChatInput.isSelected = true;
        m_ChatInput.value = save;
        m_ChatInput.isSelected = true;
        m_ChatLabel.lineWidth = Screen.width;
        m_chatInputShowing = true;
        OpenKeyboard(save);
    }

    internal void SetMaxTextLength(int newVal){
        m_maxTextLength = newVal;
    }
}
