/*
 * Builds and runs a quest log screen: a scrolling left list with one toggle button per current
 * quest, and a right panel showing the chosen quest's name, text and one checkbox row per reached
 * stage. Awake finds the child widgets and calls resize, which maps the panels' clip rectangles
 * from an 800x480 layout onto the real screen. It then creates the buttons and loads either the
 * first quest or a no-quests message. resize has to run first, because loadQuest places everything
 * using m_rightPanelCentreX and m_rightPanelWidth. A click on a quest button reaches questChanged
 * through the questPressed component attached to that button, while the back button goes through
 * buttonPressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class CUI_QuestPage : MonoBehaviour {

    Camera m_questCamera;
    /// <summary>
    /// One wrapper per created quest button, in the same order as the holder's current quests; its
    /// Count also gives each new button its row while Awake builds the list.
    /// </summary>
    List<CQuestWrapper> m_questList = new List<CQuestWrapper>();
    /// <summary>
    /// Stage rows parented to the right panel; loadQuest destroys and clears them before building
    /// the rows for another quest.
    /// </summary>
    List<GameObject> m_stageObjects = new List<GameObject>();
    /// <summary>
    /// Reference layout size; resize divides the panels' authored clip ranges by these values to
    /// get ratios it can apply to any screen.
    /// </summary>
    private float originalScreenHeight = 480.0f;
    private float originalScreenWidth = 800.0f;
    /// <summary>
    /// Per-axis widget scale, computed from the screen size when the component is created; on an
    /// 800x480 screen X is 800/240/2 ≈ 1.67 and Y is 480/160/2 = 1.5.
    /// </summary>
    private float realScaleX = ((float)Screen.width / 240) / 2.0f;
    private float realScaleY = ((float)Screen.height / 160) / 2.0f;
    internal GameObject m_StageTemplate;
    bool m_bFirstUpdate = true;

    GameObject m_objPnlLeft;
    UIPanel m_pnlLeft;
    GameObject m_objPnlRight;
    UIPanel m_pnlRight;
    GameObject m_btnBack;
    GameObject m_scrollLeft; //scrollable part on the left
    GameObject m_scrollRight;

    GameObject m_objTitle;
    UILabel m_lblTitle;
    GameObject m_objBody;
    UILabel m_lblBody;
    GameObject m_lineBreak1;
    GameObject m_lineBreak2;

    CGame m_game;
    CUI_Hud m_hud;

    /// <summary>
    /// Right panel width and centre X in screen-scaled units, written by resize and read by
    /// loadQuest for every horizontal placement.
    /// </summary>
    float m_rightPanelWidth;
    float m_rightPanelCentreX;

    private bool m_fSecondUpdate;

    private void Awake()
    {
        CUtilities.logDebug("Quest Page Awake 1");
        m_questCamera = CUtilities.RecursiveFind(this.gameObject, "QuestCamera").GetComponent<Camera>();
        m_objPnlLeft = CUtilities.RecursiveFind(this.gameObject, "pnlLeft");
        m_pnlLeft = m_objPnlLeft.GetComponent<UIPanel>();
        m_objPnlRight = CUtilities.RecursiveFind(this.gameObject, "pnlRight");
        m_pnlRight = m_objPnlRight.GetComponent<UIPanel>();
        m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btnBack");


        m_scrollLeft = CUtilities.RecursiveFind(this.gameObject, "left Scrollbar");
        m_scrollRight = CUtilities.RecursiveFind(this.gameObject, "right Scrollbar");
        m_objTitle = CUtilities.RecursiveFind(this.gameObject, "lblTitle");
        m_lblTitle = m_objTitle.GetComponent<UILabel>();
        m_objBody = CUtilities.RecursiveFind(this.gameObject, "lblBody");
        m_lblBody = m_objBody.GetComponent<UILabel>();

        m_lineBreak1 = CUtilities.RecursiveFind(this.gameObject, "lineBreak1");
        m_lineBreak2 = CUtilities.RecursiveFind(this.gameObject, "lineBreak2");
        CUtilities.logDebug("Quest Page Awake 2");
        // Must run before any loadQuest call, since it sets the right panel geometry that
        // loadQuest lays out against.
        resize();
        CUtilities.logDebug("Quest Page Awake 3");
        try
        {
            CUtilities.logDebug("Quest Page Awake 4");
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            // Registers this page on the game controller.
            m_game.m_UI_QuestPage = this;
            QuestHolder quests = m_game.GetQuestHolder();
            GameObject questButton = (GameObject)Resources.Load("Prefabs/btnHelpTopic");
            m_StageTemplate = (GameObject)Resources.Load("Prefabs/stageTemplate");
            for (int i = 0; i < quests.m_currentQuests.Count; i++)
            {
                Quest quest = quests.m_currentQuests[i];
                GameObject btn = (GameObject)GameObject.Instantiate(questButton);
                btn.transform.parent = m_objPnlLeft.transform;
                btn.GetComponent<UIToggle>().transform.parent = m_objPnlLeft.transform;
                Vector4 clipRange = m_objPnlLeft.GetComponent<UIPanel>().clipRange;
                Vector3 oldBtnPos = btn.transform.localPosition;


                btn.transform.localScale = new Vector3(realScaleX, realScaleY, 1);

                // Stacks buttons downward from the panel's top edge, each 45 scaled units below
                // the last; with clip height 300 and realScaleY 1.5, the first sits at 150 - 67.5
                // = 82.5 and the second at 15.
                btn.transform.localPosition = new Vector3(clipRange.x, clipRange.w / 2 - 45 * realScaleY - 45 * realScaleY * m_questList.Count, -5);


                UISprite backgroundSprite = btn.transform.Find("Background").gameObject.GetComponent<UISprite>();
                float buttonWidth = backgroundSprite.width;
                // Flips a negative sprite width so the label width derived from it is positive.
                if (buttonWidth < 0)
                    buttonWidth *= -1;

                GameObject lblObject = btn.transform.Find("lblText").gameObject;

                // Collider matches the background sprite so the whole button face takes clicks.
                btn.GetComponent<BoxCollider>().size = new Vector3(backgroundSprite.width, backgroundSprite.height, 0);

                // Label gets 90% of the button width, converted into the label's units using the
                // scale it was instantiated with, because that scale is only changed further down;
                // width 200 with scale 0.5 gives 180 / 0.5 = 360.
                float labelWidth = (buttonWidth - buttonWidth / 10) / lblObject.transform.localScale.x;
                lblObject.GetComponent<UILabel>().width = (int)labelWidth;
                //update name
                btn.name = quest.m_QuestTemplate.questName;
                // The questPressed component's OnClick finds the QuestPage object and passes this
                // button to questChanged.
                btn.AddComponent("questPressed");
                lblObject.GetComponent<UILabel>().text = quest.m_QuestTemplate.questName;
                // Divides out the button's own scale so the text ends up at ScalingCorrection
                // overall.
                lblObject.transform.localScale = new Vector3(CController.ScalingCorrection / realScaleX, CController.ScalingCorrection / realScaleY, 1);

                CQuestWrapper tmp = new CQuestWrapper(quest, btn);
                m_questList.Add(tmp);
                CUtilities.logDebug("Quest Page Awake 5");
            }
            // The first quest is checked and shown by default; an empty list shows a message
            // instead.
            if (m_questList.Count > 0)
            {
                m_questList[0].setChecked(true);
                loadQuest(m_questList[0]);
            }
            else
            {
                SetUpForNoQuests();
            }
        }
        catch (Exception e)
        {
            CUtilities.logDebug("Quest Page Awake Exception 1");
        }

        // The steps from here run even if the quest setup above threw, since the catch only logs.
        m_objPnlRight.GetComponent<UIScrollView>().ResetPosition();
        EnableCameras();
        // Tells the game this screen is ready.
        m_game.screenFinishedLoading(CGame.GameScreen.Quest);
        m_game.m_hud.m_SwitchHud.setSwitchMenuToActive(true);
    }

    private void EnableCameras()
    {
        CUtilities.logDebug("Quest Page EnableCameras 1");
        m_questCamera.enabled = true;
    }

    void Update()
    {
    }

    private void resize()
    {
        CController.resizeObject(m_btnBack);
        Vector4 clipRange = m_objPnlLeft.GetComponent<UIPanel>().clipRange;
        
        // Converts the left panel's authored clip rectangle into ratios of the 800x480 layout and
        // back onto the real screen; a width of 400 on a 1600-pixel-wide screen becomes
        // 400/800*1600 = 800.
        float width_ratio = clipRange.z / originalScreenWidth;
        float height_ratio = clipRange.w / originalScreenHeight;
        float x_pos_ratio = clipRange.x / originalScreenWidth;
        float y_pos_ratio = clipRange.y / originalScreenHeight;

        float panelWidth = (width_ratio) * Screen.width;
        float panelHeight = (height_ratio) * Screen.height;
        float panelXpos = (x_pos_ratio) * Screen.width;
        float panelYpos = (y_pos_ratio) * Screen.height;


        m_pnlLeft.clipRange = new Vector4(panelXpos, panelYpos, panelWidth, panelHeight);
        m_objPnlLeft.transform.localPosition = new Vector3(0, 0, 0);

        // Reread so the scrollbar placement uses the rescaled rectangle.
        clipRange = m_objPnlLeft.GetComponent<UIPanel>().clipRange;

        //centrecollider
        Vector3 oldPos = m_scrollLeft.transform.localPosition;

        Vector3 oldsize = m_scrollLeft.transform.localScale;
        m_scrollLeft.transform.localScale = new Vector3(realScaleX, realScaleY, 1);
        oldsize = m_scrollLeft.transform.localScale;
        // Keeps the realScale width but squashes the height to 65%.
        m_scrollLeft.transform.localScale = new Vector3(oldsize.x, oldsize.y * 0.65f, -1);
        // Places the scrollbar just past the panel's right edge and just below its top edge,
        // offset by 12 units times its X scale.
        m_scrollLeft.transform.localPosition = new Vector3(clipRange.x + clipRange.z / 2 + m_scrollLeft.transform.localScale.x * 12, clipRange.y + clipRange.w / 2 - m_scrollLeft.transform.localScale.x * 12, -1);

        //pnlRight


        clipRange = m_pnlRight.clipRange;

        // Same ratio conversion for the right panel, with width and centre kept in fields for
        // loadQuest.
        width_ratio = clipRange.z / originalScreenWidth;
        height_ratio = clipRange.w / originalScreenHeight;
        x_pos_ratio = clipRange.x / originalScreenWidth;
        y_pos_ratio = clipRange.y / originalScreenHeight;

        m_rightPanelWidth = (width_ratio) * Screen.width;
        float rightPanelHeight = (height_ratio) * Screen.height;
        m_rightPanelCentreX = (x_pos_ratio) * Screen.width;
        float rightPanelYpos = (y_pos_ratio) * Screen.height;


        m_pnlRight.clipRange = new Vector4(m_rightPanelCentreX, rightPanelYpos, m_rightPanelWidth, rightPanelHeight);

        clipRange = m_objPnlRight.GetComponent<UIPanel>().clipRange;

        oldPos = m_objBody.transform.localPosition;

        oldsize = m_objTitle.transform.localScale;
        m_objTitle.transform.localScale = new Vector3(CController.ScalingCorrection, CController.ScalingCorrection, 1);
        // The title sits at the rescaled clip height, which loadQuest treats as the top from which
        // content runs downward.
        m_objTitle.transform.localPosition = new Vector3(m_rightPanelCentreX, clipRange.w, -1);
        // Width is divided by ScalingCorrection because the label is scaled by it, so the printed
        // text spans the panel width.
        m_lblTitle.width = (int)(m_rightPanelWidth / CController.ScalingCorrection);

        oldsize = m_objBody.transform.localScale;
        m_objBody.transform.localScale = new Vector3(CController.ScalingCorrection, CController.ScalingCorrection, 1);
        m_objBody.transform.localPosition = new Vector3(0, m_objTitle.transform.localPosition.y - m_objTitle.transform.localScale.y / 3, -1);
        m_lblBody.width = (int)(m_rightPanelWidth / CController.ScalingCorrection);



        m_lineBreak1.transform.localScale = new Vector3(CController.ScalingCorrection, CController.ScalingCorrection, 1);
        m_lineBreak2.transform.localScale = new Vector3(CController.ScalingCorrection, CController.ScalingCorrection, 1);

        // The right scrollbar copies the left one's final scale.
        m_scrollRight.transform.localScale = m_scrollLeft.transform.localScale;


    }

    /// <summary>
    /// Finds the wrapper whose button was clicked, marks it checked and shows its quest; a button
    /// not in the list changes nothing apart from the scroll reset.
    /// </summary>
    internal void questChanged(GameObject button)
    {
        CUtilities.logDebug("Quest Page questChanged 1");
        for (int i = 0; i < m_questList.Count; i++)
        {
            if(m_questList[i].m_button == button)
            {
                m_questList[i].setChecked(true);
                loadQuest(m_questList[i]);
            }
        }
        CUtilities.logDebug("Quest Page questChanged 2");
        // Resets the right panel's scroll view so the new content starts from its initial
        // position.
        m_objPnlRight.GetComponent<UIScrollView>().ResetPosition();
    }

    /// <summary>
    /// Used when there are no current quests: empty title, a fixed message in the body and no stage
    /// rows.
    /// </summary>
    private void SetUpForNoQuests()
    {
        CUtilities.logDebug("Quest Page SetUpForNoQuests 1");
        string body = "No current quests";

        m_objTitle.GetComponent<UILabel>().text = string.Empty;

        UILabel bodyLabel = m_objBody.GetComponent<UILabel>();
        float bodyFontSize = m_objPnlRight.transform.Find("lblBody").transform.localScale.y;

        bodyLabel.text = body;


    }

    /// <summary>
    /// Lays out the right panel from top to bottom, with currentY moving down: title, first line
    /// break, body text, second line break, then one row per stage that is active or done.
    /// </summary>
    private void loadQuest(CQuestWrapper questWrapper)
    {

        //delete all previous stage objects
        for (int i = 0; i < m_stageObjects.Count; i++)
        {
            Destroy(m_stageObjects[i]);
        }
        m_stageObjects.Clear();

        m_lblTitle.text = questWrapper.m_quest.m_QuestTemplate.questName;
        // Scaled default font size, used as the spacing unit: half of it after each line break and
        // a fifth of it between stage rows.
        float titleFont = m_lblTitle.bitmapFont.defaultSize * CController.ScalingCorrection;
        // Printed size is multiplied by ScalingCorrection because the label is scaled by it.
        float currentY = m_objTitle.transform.localPosition.y - m_lblTitle.printedSize.y * CController.ScalingCorrection;

        m_lineBreak1.transform.localPosition = new Vector3(m_rightPanelCentreX, currentY);
        currentY -= titleFont / 2;

        // The body starts at the panel's left edge, which is the centre minus half the width.
        m_objBody.transform.localPosition = new Vector3(m_rightPanelCentreX - m_rightPanelWidth / 2, currentY);

        m_lblBody.text = questWrapper.m_quest.m_QuestTemplate.questText;
        currentY = m_lblBody.transform.localPosition.y - m_lblBody.printedSize.y * CController.ScalingCorrection;

        m_lineBreak2.transform.localPosition = new Vector3(m_rightPanelCentreX, currentY);
        currentY -= titleFont / 2;

        for (int i = 0; i < questWrapper.m_quest.stages.Count; i++)
        {
            QuestStage stage = questWrapper.m_quest.stages[i];
            // Stages that are neither active nor done get no row.
            if (stage.bActive || stage.bTaskDone)
            {
                //create a stage
                GameObject stageObject = (GameObject)GameObject.Instantiate(m_StageTemplate);
                stageObject.transform.parent = m_objPnlRight.transform;

                // realScaleY is used on both axes so the row keeps its aspect ratio.
                stageObject.transform.localScale = new Vector3(realScaleY, realScaleY, 1);
                GameObject stageLabel = stageObject.transform.FindChild("lblStage").gameObject;

                float heightBackground = stageObject.transform.FindChild("Background").gameObject.GetComponent<UISprite>().height;
                float widthBackground = stageObject.transform.FindChild("Background").gameObject.GetComponent<UISprite>().width;


                // Cancels the row's scale so the label text ends up at ScalingCorrection, like the
                // title and body.
                stageLabel.transform.localScale = new Vector3(CController.ScalingCorrection / realScaleY, CController.ScalingCorrection / realScaleY, 1);

                UILabel labelText = stageLabel.GetComponent<UILabel>();
                // The row centre sits half a scaled background width inside the panel's left edge,
                // so the row's left side lines up with that edge.
                float CentreX = m_rightPanelCentreX - m_rightPanelWidth / 2 + (widthBackground / 2) * realScaleY;

                // Label width is the panel width minus the space taken by the label's offset and
                // half the background, converted into the label's units.
                labelText.width = (int)(m_rightPanelWidth / CController.ScalingCorrection - (stageLabel.transform.localPosition.x + widthBackground / 2) * realScaleY / CController.ScalingCorrection);
                // stageText is indexed with the same i as stages, so it needs an entry for every
                // stage.
                labelText.text = questWrapper.m_quest.m_QuestTemplate.stageText[i];


                float stageHeight = heightBackground * realScaleY;
                // Row height is the larger of the scaled background and the printed label; a
                // background of 40 at scale 1.5 gives 60, and a label printing 80 tall raises it
                // to 80.
                if(labelText.printedSize.y  * CController.ScalingCorrection > stageHeight)
                {
                    stageHeight = labelText.printedSize.y * CController.ScalingCorrection;
                }

                // Putting the centre half a background height below currentY places the row's top
                // at currentY.
                stageObject.transform.localPosition = new Vector3(CentreX, currentY - heightBackground * realScaleY/2);
                currentY -= stageHeight;
                currentY -= titleFont/5;

                // The checkbox is ticked only for completed stages.
                stageObject.GetComponent<UIToggle>().value = stage.bTaskDone;
                m_stageObjects.Add(stageObject);
            }
        }

        // The body collider spans the panel width and the full content height from the title down
        // to the last row; a title at 200 and currentY at -100 give a height of 300, times
        // ScalingCorrection.
        m_lblBody.GetComponent<BoxCollider>().size = new Vector2(m_rightPanelWidth, m_objTitle.transform.localPosition.y - currentY) * CController.ScalingCorrection;
        // Centre is the content's vertical midpoint, 50 in that example, expressed relative to the
        // body label's own position.
        m_lblBody.GetComponent<BoxCollider>().center = new Vector2(m_rightPanelWidth / 2, (currentY - m_objTitle.transform.localPosition.y) / 2 + m_objTitle.transform.localPosition.y - m_objBody.transform.localPosition.y) * CController.ScalingCorrection;
    }
    internal void buttonPressed(GameObject gameObject)
    {
        CUtilities.logDebug("Quest Page buttonPressed 1");
        // Only the back button is handled here.
        if (gameObject == m_btnBack) 
        {
            m_game.setNextScreen(CGame.GameScreen.Game);
        }
    }
}
