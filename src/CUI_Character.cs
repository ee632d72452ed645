/*
 * Drives the character sheet screen: it shows the player's name, level, coins, combat figures, XP
 * bars and the four attributes, and lets the player stage unspent attribute points before sending
 * them to the server. Awake finds the scene widgets, binds to the CGame controller and player
 * data, resizes the layout, creates the number box and then reports the screen as loaded. The
 * plus, minus, number and commit buttons all route through ButtonPressed. They change only the
 * pending m_temp* counts and the unspent pool. Update runs showCommitButton and updateStats every
 * frame, so the labels and button visibility follow those counts. The number box reports back
 * through the INumBoxOwner callbacks, with its InfoID saying which attribute it edited.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

internal class CUI_Character : MonoBehaviour, INumBoxOwner, IButtonHandler
{
    /// <summary>
    /// Tells the button manager set up in Awake which object holds this handler's buttons.
    /// </summary>
    GameObject IButtonHandler.ButtonContainingObject { get { return gameObject; } }

    /// <summary>
    /// Game controller found in Awake. Everything that reads player data checks or assumes it is
    /// set.
    /// </summary>
    private CGame m_game = null;
    private Camera m_statsCamera;

    private UILabel m_lblArmour;
    private UILabel m_lblAttack;
    private UILabel m_lblCarriedItems;
    private UILabel m_lblDamage;
    private UILabel m_lblDefence;
    private UILabel m_lblDexVal;
    private UILabel m_lblDexExt;
    private UILabel m_lblEnergy;
    private UILabel m_lblEquipedWeight;
    private UILabel m_lblFocVal;
    private UILabel m_lblFocExt;
    private UILabel m_lblGold;
    private UILabel m_lblHealth;
    private UILabel m_lblLevel;
    private UILabel m_lblName;
    private UILabel m_lblPlat;
    private UILabel m_lblStrVal;
    private UILabel m_lblStrExt;
    private UILabel m_lblVitVal;
    private UILabel m_lblVitExt;
    private UILabel m_lblAttributePoints;
    private UILabel m_lblCommit;
    /// <summary>
    /// Fill of the whole XP bar, from 0 to 1, set in updateStats.
    /// </summary>
    private UISlider m_MainXPBar;
    /// <summary>
    /// Fill of the current tenth of the XP bar: the fractional part of ten times the main value.
    /// </summary>
    private UISlider m_SegmentXPBar;

    private GameObject m_btnBack;
    private GameObject m_btnCommit;
    private UIImageButton m_btnCommitImage;
    private GameObject m_btnDexPlus;
    private GameObject m_btnDexNum;
    private GameObject m_btnDexMinus;
    private GameObject m_btnFocPlus;
    private GameObject m_btnFocNum;
    private GameObject m_btnFocMinus;
    private GameObject m_btnStrPlus;
    private GameObject m_btnStrNum;
    private GameObject m_btnStrMinus;
    private GameObject m_btnVitPlus;
    private GameObject m_btnVitNum;
    private GameObject m_btnVitMinus;

    private GameObject m_pnlLeft;
    private GameObject m_pnlRight;

    private GameObject m_objDex;
    private GameObject m_objStr;
    private GameObject m_objVit;
    private GameObject m_objFoc;
    private GameObject m_pnlMain;

    // Advance Stats
    internal int m_tempDex = 0;
    /// <summary>
    /// The pending points for each attribute: staged on this screen but not yet committed. They are
    /// added on top of the base value for display and reset to 0 after a commit.
    /// </summary>
    internal int m_tempStr = 0;
    internal int m_tempFoc = 0;
    internal int m_tempVit = 0;
    /// <summary>
    /// Unspent pool left after the staged points. It is loaded from GetAttributePoints in Awake and
    /// kept equal to what was loaded minus the sum of the four m_temp* values.
    /// </summary>
    internal int m_tempAttributePoints;

    /// <summary>
    /// The pending count of the attribute at the moment the number box opened, so a confirm can
    /// return or take only the difference.
    /// </summary>
    private int m_oldSliderValue;
    /// <summary>
    /// The numeric values match the InfoID passed to UI_NumBox.Open in ShowNumbox and switched on
    /// in NumBox_ConfirmPressed, so these must stay in step.
    /// </summary>
    private enum eATTRIBUTE
    {
        Strength = 1,
        Dexterity = 2,
        Focus = 3,
        Vitality = 4
    }

    /// <summary>
    /// The base values come from the player getters and the combined values from the details
    /// fields. updateStats compares them to choose how each extra label is shown.
    /// </summary>
    private int m_dex;            // base stat dex
    private int m_str;            // base stat str
    private int m_foc;            // base stat foc
    private int m_vit;            // base stat vit
    private int m_dexCombined;    // modified stat dex
    private int m_strCombined;    // modified stat str
    private int m_focCombined;    // modified stat foc
    private int m_vitCombined;    // modified stat vit

    private GameObject m_objStatsContents;

    // Character Stats List
    private GameObject m_resistanceTemplate;
    private GameObject m_XPBarRoot;

    private UIPanel m_pnlTextClip;

    /// <summary>
    /// Divisor for vertical drags in StatsDragged. At 1 the drag passes through unscaled.
    /// </summary>
    private Vector2 m_screenSize = new Vector2(1.0f, 1.0f);
    private Vector2 m_totalDrag = new Vector2(0.0f, 0.0f);

    /// <summary>
    /// Reference resolution of 480x320 that the panel clip ranges were authored for. resize turns
    /// them into fractions of it.
    /// </summary>
    private float originalScreenHeight = 320f;
    private float originalScreenWidth = 480f;

    // Classes
    private CCharacterData m_charData;
    private CCharacterDetails m_details;
    private UI_NumBox m_numbox;


    /// <summary>
    /// Handles every button on this screen. Each branch only adjusts the pending counts or opens
    /// the number box, and updateStats runs afterwards so the labels change at once rather than on
    /// the next frame.
    /// </summary>
    void IButtonHandler.ButtonPressed(GameObject button)
    {
        if (button == m_btnBack)
        {
            m_game.setNextScreen(CGame.GameScreen.Game);
        }
        else if (button == m_btnCommit)
        {
            // The pending counts, not base plus pending, are sent along with the points still
            // unspent.
            int totStr = m_tempStr;
            int totDex = m_tempDex;
            int totFoc = m_tempFoc;
            int totVit = m_tempVit;
            int remainingAttributePoints = m_tempAttributePoints;

            m_game.m_controller.m_networkManager.requestAttributeUpdate(totStr, totDex, totFoc, totVit, remainingAttributePoints);

            // The pending counts are cleared without waiting for a reply, which hides the minus
            // buttons and disables commit. The unspent pool keeps its reduced value.
            m_tempDex = m_tempFoc = m_tempStr = m_tempVit = 0;
        }
        else if (button == m_btnDexPlus)
        {
            // A plus adds only while unspent points remain. For example, with a pool of 1 one
            // press moves it to the attribute and further presses do nothing.
            if (m_tempAttributePoints > 0)
            {
                m_tempDex += 1;
                m_tempAttributePoints -= 1;
            }
        }
        else if (button == m_btnDexMinus)
        {
            // This has no guard of its own. updateStats deactivates this minus button whenever
            // m_tempDex is 0, so it can be pressed only after at least one point is pending.
            m_tempDex -= 1;
            m_tempAttributePoints += 1;
        }
        else if (button == m_btnFocPlus)
        {
            if (m_tempAttributePoints > 0)
            {
                m_tempFoc += 1;
                m_tempAttributePoints -= 1;
            }
        }
        else if (button == m_btnFocMinus)
        {
            m_tempFoc -= 1;
            m_tempAttributePoints += 1;
        }
        else if (button == m_btnStrPlus)
        {
            if (m_tempAttributePoints > 0)
            {
                m_tempStr += 1;
                m_tempAttributePoints -= 1;
            }
        }
        else if (button == m_btnStrMinus)
        {
            m_tempStr -= 1;
            m_tempAttributePoints += 1;
        }
        else if (button == m_btnVitPlus)
        {
            if (m_tempAttributePoints > 0)
            {
                m_tempVit += 1;
                m_tempAttributePoints -= 1;
            }
        }
        else if (button == m_btnVitMinus)
        {
            m_tempVit -= 1;
            m_tempAttributePoints += 1;
        }
        else if (button == m_btnDexNum)
        {
            // The number box is offered only while unspent points remain. It then lets the player
            // set this attribute's pending count directly.
            if (m_tempAttributePoints > 0)
            {
                ShowNumbox(eATTRIBUTE.Dexterity);
            }
        }
        else if (button == m_btnFocNum)
        {
            if (m_tempAttributePoints > 0)
            {
                ShowNumbox(eATTRIBUTE.Focus);
            }
        }
        else if (button == m_btnStrNum)
        {
            if (m_tempAttributePoints > 0)
            {
                ShowNumbox(eATTRIBUTE.Strength);
            }
        }
        else if (button == m_btnVitNum)
        {
            if (m_tempAttributePoints > 0)
            {
                ShowNumbox(eATTRIBUTE.Vitality);
            }
        }
        updateStats();
    }

    /// <summary>
    /// Runs once when the screen object is created. The widget lookups come first because
    /// updateStats and resize dereference those labels and buttons.
    /// </summary>
    private void Awake()
    {
        CUtilities.SetUpButtonManager(this);

        // Searched only under this object, while most widgets below are found by name across the
        // whole scene.
        m_statsCamera = CUtilities.RecursiveFind(gameObject, "StatsCamera").GetComponent<Camera>();

        m_XPBarRoot = GameObject.Find("XPBarRoot");

        m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
        m_btnCommit = GameObject.Find("btnCommit");
        m_btnCommitImage = m_btnCommit.GetComponent<UIImageButton>();
        // Commit starts disabled. showCommitButton turns it on once any attribute has a pending
        // point.
        m_btnCommitImage.isEnabled = false;
        m_btnDexPlus = GameObject.Find("btnDexPlus");
        m_btnDexNum = GameObject.Find("btnDexNum");
        m_btnDexMinus = GameObject.Find("btnDexMinus");
        m_btnFocPlus = GameObject.Find("btnFocPlus");
        m_btnFocNum = GameObject.Find("btnFocNum");
        m_btnFocMinus = GameObject.Find("btnFocMinus");
        m_btnStrPlus = GameObject.Find("btnStrPlus");
        m_btnStrNum = GameObject.Find("btnStrNum");
        m_btnStrMinus = GameObject.Find("btnStrMinus");
        m_btnVitPlus = GameObject.Find("btnVitPlus");
        m_btnVitNum = GameObject.Find("btnVitNum");
        m_btnVitMinus = GameObject.Find("btnVitMinus");

        m_lblAttributePoints = GameObject.Find("lblAttributePoints").GetComponent<UILabel>();
        m_lblArmour = GameObject.Find("lblArmour").GetComponent<UILabel>();
        m_lblAttack = GameObject.Find("lblAttack").GetComponent<UILabel>();
        m_lblCarriedItems = GameObject.Find("lblCarriedItems").GetComponent<UILabel>();
        m_lblDamage = GameObject.Find("lblDamage").GetComponent<UILabel>();
        m_lblDefence = GameObject.Find("lblDefence").GetComponent<UILabel>();
        m_lblDexVal = GameObject.Find("lblDexVal").GetComponent<UILabel>();
        m_lblDexExt = GameObject.Find("lblDexExt").GetComponent<UILabel>();
        m_lblEnergy = GameObject.Find("lblEnergy").GetComponent<UILabel>();
        m_lblEquipedWeight = GameObject.Find("lblEquipedWeight").GetComponent<UILabel>();
        m_lblFocVal = GameObject.Find("lblFocVal").GetComponent<UILabel>();
        m_lblFocExt = GameObject.Find("lblFocExt").GetComponent<UILabel>();
        m_lblGold = GameObject.Find("lblGold").GetComponent<UILabel>();
        m_lblHealth = GameObject.Find("lblHealth").GetComponent<UILabel>();
        m_lblLevel = GameObject.Find("lblLevel").GetComponent<UILabel>();
        m_lblName = GameObject.Find("lblName").GetComponent<UILabel>();
        m_lblPlat = GameObject.Find("lblPlat").GetComponent<UILabel>();
        m_lblStrVal = GameObject.Find("lblStrVal").GetComponent<UILabel>();
        m_lblStrExt = GameObject.Find("lblStrExt").GetComponent<UILabel>();
        m_lblVitVal = GameObject.Find("lblVitVal").GetComponent<UILabel>();
        m_lblVitExt = GameObject.Find("lblVitExt").GetComponent<UILabel>();
        m_lblCommit = GameObject.Find("lblCommit").GetComponent<UILabel>();


        m_MainXPBar = GameObject.Find("MainXPBar").GetComponent<UISlider>();
        m_SegmentXPBar = GameObject.Find("SegmentXPBar").GetComponent<UISlider>();

        m_pnlLeft = GameObject.Find("LeftPanel");
        m_pnlRight = GameObject.Find("RightPanel");

        m_objVit = GameObject.Find("Vitality");
        m_objFoc = GameObject.Find("Focus");
        m_objDex = GameObject.Find("Dexterity");
        m_objStr = GameObject.Find("Strength");
        m_pnlMain = GameObject.Find("pnlMain");

        m_resistanceTemplate = (GameObject)Resources.Load("prefabs/tmpResistance");

        m_tempDex = 0;
        m_tempStr = 0;
        m_tempFoc = 0;
        m_tempVit = 0;

        // If any of the player data is missing, the exception is logged and Awake goes on with
        // resize and the number box setup.
        try
        {
            // Primary data structures
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            // Registers this screen with the controller so other code can reach it.
            m_game.m_UI_Character = this;
            m_charData = m_game.m_thePlayer.CharacterData;
            m_details = m_charData.CharacterDetails;
            // The unspent pool is seeded once here. Later updateStats calls refresh the labels but
            // do not reload it.
            m_tempAttributePoints = m_details.GetAttributePoints();

            // Secondary data structures
            m_dex = m_game.GetPlayer().GetBaseDexterity();          // base stat dex
            m_str = m_game.GetPlayer().GetBaseStrength();           // base stat str
            m_foc = m_game.GetPlayer().GetBaseFocus();              // base stat foc
            m_vit = m_game.GetPlayer().GetBaseVitality();           // base stat vit
            m_dexCombined = m_details.m_dexterity;                  // modified stat dex
            m_strCombined = m_details.m_strength;                   // modified stat str
            m_focCombined = m_details.m_focus;                      // modified stat foc
            m_vitCombined = m_details.m_vitality;                   // modified stat vit

            updateStats();
        }
        catch (System.Exception e)
        {
            CUtilities.logDebug(e.Message + "\n" + e.StackTrace);
        }

        // Runs after the widget lookups because it rescales those same objects.
        resize();

        // Create the numbox
        GameObject numbox = (GameObject)Resources.Load("Prefabs/pnlNumBox");
        GameObject newObj = (GameObject)Instantiate(numbox);
        m_numbox = newObj.GetComponent<UI_NumBox>();
        if (m_pnlMain != null)
        {
            m_numbox.transform.parent = m_pnlMain.transform.parent;
        }
        m_numbox.transform.localPosition = new Vector3(0, 0, -25);
        m_numbox.transform.localScale = new Vector3(1, 1, 1);
        m_numbox.name = "pnlNumBox";
        // Makes this screen the owner, so confirm and cancel come back through the NumBox_*
        // methods below.
        m_numbox.SetUp(this);

        EnableCameras();

        // Reported only after the widgets, data binding and number box are ready.
        m_game.screenFinishedLoading(CGame.GameScreen.Character);

        m_game.m_hud.m_SwitchHud.setSwitchMenuToActive(true);

    } // Awake

    private void EnableCameras()
    {
        m_statsCamera.enabled = true;
    }

    /// <summary>
    /// Builds a centred label in the game's number font under the parent. It is named "lbl_" plus
    /// its text and given a fixed 28 by 28 local scale, because these labels are sized by transform
    /// scale.
    /// </summary>
    internal GameObject createLabel(string text, Vector3 position, GameObject parent)
    {
        GameObject obj = new GameObject();
        // Adds the component by its type name string.
        UILabel lbl = (UILabel)obj.AddComponent("UILabel");
        lbl.font = m_game.m_NumberFont;
        lbl.text = text;
        lbl.pivot = UIWidget.Pivot.Center;
        obj.name = "lbl_" + text;
        obj.transform.parent = parent.transform;
        obj.transform.localScale = new Vector3(28f, 28f, 1.0f);
        obj.transform.localPosition = position;
        return obj;
    } // createLabel

    /// <summary>
    /// Lays out a "Resistances" heading and one row per bonus type with a positive amount, going
    /// down from the carried items label. Each row is an instance of the tmpResistance prefab, with
    /// its lblLeft and lblRight children filled in.
    /// </summary>
    private void SetUpStats()
    {
        CCharacterData charData = m_game.GetPlayer().CharacterData;

        GameObject root = m_objStatsContents;

        // The start height is the label's local y plus its local y scale.
        float yPos = m_lblCarriedItems.transform.localPosition.y + m_lblCarriedItems.transform.localScale.y;

        // Create Resistences list
        bool displayResistances = false;
        if (charData != null)
        {
            // The first pass only decides whether any bonus is positive, so the heading appears
            // only when at least one row will follow.
            for (int i = 0; i < charData.CharacterDetails.BonusTypes.Count; i++)
            {
                CBonusType resistance = charData.CharacterDetails.BonusTypes[i];
                if (resistance.m_amount > 0)
                {
                    displayResistances = true;
                }
            }

            if (displayResistances)
            {
                // Resistances Heading
                createLabel("Resistances", new Vector3(0.0f, yPos, -2.0f), root);
                // Each heading or row steps 80 units down. For example, starting at 100, the
                // heading is at 100, the first row at 20 and the second at -60.
                yPos -= 80;
            }

            string name = string.Empty;
            for (int i = 0; i < charData.CharacterDetails.BonusTypes.Count; i++)
            {
                CBonusType resistance = charData.CharacterDetails.BonusTypes[i];
                BONUS_TYPE type = resistance.m_bonusType;
                // The amount shown is fetched through GetBonusType by type, not taken from the
                // list entry's m_amount used in the first pass.
                int amount = charData.CharacterDetails.GetBonusType((int)resistance.m_bonusType);

                if (amount > 0)
                {
                    GameObject resistanceTMP = (GameObject)Instantiate(m_resistanceTemplate);
                    resistanceTMP.transform.parent = root.transform;
                    resistanceTMP.transform.localPosition = new Vector3(-15.0f, yPos, -2.0f);
                    resistanceTMP.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

                    name = GetStringForBonusType((int)type);
                    resistanceTMP.name = "resistance " + name;

                    UILabel lblLeft = resistanceTMP.transform.FindChild("lblLeft").GetComponent<UILabel>();
                    UILabel lblRight = resistanceTMP.transform.FindChild("lblRight").GetComponent<UILabel>();

                    lblLeft.text = name;
                    lblRight.text = amount.ToString();

                    yPos -= 80;
                }
            }
        }

        // An extra 40-unit gap after the list, used only when the list was drawn.
        if (displayResistances)
        {
            yPos -= 40;
        }        
    } // SetUpStats

    /// <summary>
    /// Maps the seven resistance bonus types to display names. HEAT_RESIST is shown as "Fire
    /// Resistance", and any other type gives an empty string.
    /// </summary>
    private string GetStringForBonusType(int type)
    {
        switch ((BONUS_TYPE)type)
        {
            case BONUS_TYPE.PIERCING_RESIST:
                {
                    return "Piercing Resistance";
                }
            case BONUS_TYPE.SLASHING_RESIST:
                {
                    return "Slashing Resistance";
                }
            case BONUS_TYPE.CRUSHING_RESIST:
                {
                    return "Crushing Resistance";
                }
            case BONUS_TYPE.HEAT_RESIST:
                {
                    return "Fire Resistance";
                }
            case BONUS_TYPE.COLD_RESIST:
                {
                    return "Cold Resistance";
                }
            case BONUS_TYPE.MAGIC_RESIST:
                {
                    return "Magic Resistance";
                }
            case BONUS_TYPE.POISON_RESIST:
                {
                    return "Poison Resistance";
                }
        }

        return string.Empty;
    } // GetStringForBonusType

    /// <summary>
    /// Both calls run every frame, so the labels and button states also pick up changes made
    /// elsewhere, such as a commit being applied or the inventory changing.
    /// </summary>
    private void Update()
    {
        showCommitButton();
        updateStats();
    }

    /// <summary>
    /// Adapts the top-level widgets to the current screen. The label scales are multiplied from
    /// their current value, so the factor is applied again on each call.
    /// </summary>
    internal void resize()
    {
        // Resize all the top ui objects.
        CController.resizeObject(m_XPBarRoot);
        CController.resizeObject(m_btnBack);
        CController.resizeObject(m_btnCommit);
        CController.resizeObject(m_objDex);
        CController.resizeObject(m_objFoc);
        CController.resizeObject(m_objStr);
        CController.resizeObject(m_objVit);

        // Resize all the text labels.
        Vector3 newScale = m_lblName.transform.localScale;
        m_lblName.transform.localScale = new Vector3(newScale.x * CController.m_uiScaling, newScale.y * CController.m_uiScaling, newScale.z * CController.m_uiScaling);
        newScale = m_lblLevel.transform.localScale;
        m_lblLevel.transform.localScale = new Vector3(newScale.x * CController.m_uiScaling, newScale.y * CController.m_uiScaling, newScale.z * CController.m_uiScaling);
        newScale = m_lblGold.transform.localScale;
        m_lblGold.transform.localScale = new Vector3(newScale.x * CController.m_uiScaling, newScale.y * CController.m_uiScaling, newScale.z * CController.m_uiScaling);
        newScale = m_lblPlat.transform.localScale;
        m_lblPlat.transform.localScale = new Vector3(newScale.x * CController.m_uiScaling, newScale.y * CController.m_uiScaling, newScale.z * CController.m_uiScaling);
        newScale = m_lblAttributePoints.transform.localScale;
        m_lblAttributePoints.transform.localScale = new Vector3(newScale.x * CController.m_uiScaling, newScale.y * CController.m_uiScaling, newScale.z * CController.m_uiScaling);
        newScale = m_lblCommit.transform.localScale;
        m_lblCommit.transform.localScale = new Vector3(newScale.x * CController.m_uiScaling, newScale.y * CController.m_uiScaling, newScale.z * CController.m_uiScaling);
        newScale = m_lblArmour.transform.localScale;
        m_lblArmour.transform.localScale = new Vector3(newScale.x * CController.m_uiScaling, newScale.y * CController.m_uiScaling, newScale.z * CController.m_uiScaling);
        newScale = m_lblAttack.transform.localScale;
        m_lblAttack.transform.localScale = new Vector3(newScale.x * CController.m_uiScaling, newScale.y * CController.m_uiScaling, newScale.z * CController.m_uiScaling);
        newScale = m_lblCarriedItems.transform.localScale;
        m_lblCarriedItems.transform.localScale = new Vector3(newScale.x * CController.m_uiScaling, newScale.y * CController.m_uiScaling, newScale.z * CController.m_uiScaling);
        newScale = m_lblDamage.transform.localScale;
        m_lblDamage.transform.localScale = new Vector3(newScale.x * CController.m_uiScaling, newScale.y * CController.m_uiScaling, newScale.z * CController.m_uiScaling);
        newScale = m_lblDefence.transform.localScale;
        m_lblDefence.transform.localScale = new Vector3(newScale.x * CController.m_uiScaling, newScale.y * CController.m_uiScaling, newScale.z * CController.m_uiScaling);
        newScale = m_lblEnergy.transform.localScale;
        m_lblEnergy.transform.localScale = new Vector3(newScale.x * CController.m_uiScaling, newScale.y * CController.m_uiScaling, newScale.z * CController.m_uiScaling);
        newScale = m_lblEquipedWeight.transform.localScale;
        m_lblEquipedWeight.transform.localScale = new Vector3(newScale.x * CController.m_uiScaling, newScale.y * CController.m_uiScaling, newScale.z * CController.m_uiScaling);
        newScale = m_lblHealth.transform.localScale;
        m_lblHealth.transform.localScale = new Vector3(newScale.x * CController.m_uiScaling, newScale.y * CController.m_uiScaling, newScale.z * CController.m_uiScaling);

        // Resize all the clipping panels.
        Vector4 temp = m_pnlLeft.GetComponent<UIPanel>().clipRange;
        // Each clip range (x offset, y offset, width, height) is turned into a fraction of the
        // 480x320 reference and then into the same fraction of the real screen. For example, a
        // width of 240 on a 960-pixel-wide screen becomes 0.5 × 960 = 480.
        float prePercentageWidth = temp.z / originalScreenWidth;
        float prePercentageHeight = temp.w / originalScreenHeight;
        float prePercentageOffsetx = temp.x / originalScreenWidth;
        float prePercentageOffsety = temp.y / originalScreenHeight;
        float newWidth = prePercentageWidth * UnityEngine.Screen.width;
        float newHeight = prePercentageHeight * UnityEngine.Screen.height;
        float newXPoint = prePercentageOffsetx * UnityEngine.Screen.width;
        float newYPoint = prePercentageOffsety * UnityEngine.Screen.height;
        m_pnlLeft.GetComponent<UIPanel>().clipRange = new Vector4(newXPoint, newYPoint, newWidth, newHeight);

        temp = m_pnlRight.GetComponent<UIPanel>().clipRange;
        prePercentageWidth = temp.z / originalScreenWidth;
        prePercentageHeight = temp.w / originalScreenHeight;
        prePercentageOffsetx = temp.x / originalScreenWidth;
        prePercentageOffsety = temp.y / originalScreenHeight;
        newWidth = prePercentageWidth * UnityEngine.Screen.width;
        newHeight = prePercentageHeight * UnityEngine.Screen.height;
        newXPoint = prePercentageOffsetx * UnityEngine.Screen.width;
        newYPoint = prePercentageOffsety * UnityEngine.Screen.height;
        m_pnlRight.GetComponent<UIPanel>().clipRange = new Vector4(newXPoint, newYPoint, newWidth, newHeight);
    }

    /// <summary>
    /// Commit is enabled when any attribute has a positive pending count. Otherwise it is disabled,
    /// so it is greyed out again after a commit clears the counts.
    /// </summary>
    internal void showCommitButton()
    {
        if (m_tempVit > 0 ||
            m_tempDex > 0 ||
            m_tempFoc > 0 ||
            m_tempStr > 0)
        {
            m_btnCommitImage.isEnabled = true;
        }
        else
        {
            m_btnCommitImage.isEnabled = false;
        }
    }


    /// <summary>
    /// Reloads the base values from the player getters and the combined values from the details
    /// fields. updateStats calls this first, because the extra labels and their colours compare
    /// these pairs.
    /// </summary>
    internal void updateBaseStats()
    {
        m_dex = m_game.GetPlayer().GetBaseDexterity();          // base stat dex
        m_str = m_game.GetPlayer().GetBaseStrength();           // base stat str
        m_foc = m_game.GetPlayer().GetBaseFocus();              // base stat foc
        m_vit = m_game.GetPlayer().GetBaseVitality();           // base stat vit
        m_dexCombined = m_details.m_dexterity;                  // modified stat dex
        m_strCombined = m_details.m_strength;                   // modified stat str
        m_focCombined = m_details.m_focus;                      // modified stat foc
        m_vitCombined = m_details.m_vitality;                   // modified stat vit
    }

    /// <summary>
    /// Refreshes every label, bar and attribute button from the player data and the pending counts.
    /// It does nothing until the controller, player, character data and details all exist, which
    /// lets it run every frame from Update before loading finishes.
    /// </summary>
    internal void updateStats()
    {
        if (m_game != null && m_game.m_thePlayer != null && m_game.m_thePlayer.CharacterData != null && m_game.m_thePlayer.CharacterData.CharacterDetails != null)
        {
            m_charData = m_game.m_thePlayer.CharacterData;
            m_details = m_charData.CharacterDetails;

            updateBaseStats();

            m_lblArmour.text = "Armour: " + m_details.GetArmourValue();
            m_lblAttack.text = "Attack: " + m_details.GetAttack();
            // Shows the item count out of GetFastTravelLimit, read from the inventory held by the
            // controller.
            m_lblCarriedItems.text = "Carried Items: " + m_game.m_playersInvent.m_InventoryItems.Count + "/" + m_details.GetFastTravelLimit();
            m_lblDamage.text = "Damage: " + m_details.GetWeaponDamage();
            m_lblDefence.text = "Defence: " + m_details.GetDefence();
            m_lblAttributePoints.text = "" + m_tempAttributePoints;

            // The main figure is base plus pending. For example, base dex 10 with 2 pending shows
            // "10" + 2 = "12".
            m_lblDexVal.text = "" + (m_dex + m_tempDex);
            if (m_tempDex == 0)
            {
                m_btnDexMinus.SetActive(false);
            }
            else if (m_tempDex > 0)
            {
                m_btnDexMinus.SetActive(true);
            }

            // The bracketed figure appears only when the combined value differs from the base. It
            // shows combined plus pending, in green when the combined value is above the base and
            // in red when it is below. For example, base 10, combined 12 and 1 pending shows
            // "(13)" in green.
            if (m_dex == m_dexCombined) // Modified Value disabled when same as base value.
            {
                m_lblDexExt.enabled = false;
            }
            else                        // Display modified base value with colour code(green/red)
            {
                m_lblDexExt.enabled = true;
                m_lblDexExt.text = "(" + (m_dexCombined + m_tempDex) + ")";
                if (m_dexCombined > m_dex)
                {
                    m_lblDexExt.color = Color.green;
                }
                else
                {
                    m_lblDexExt.color = Color.red;
                }
            }

            m_lblEnergy.text = "Energy: " + m_details.GetEnergy() + "/" + m_details.GetMaxEnergy();
            m_lblEquipedWeight.text = "Equipped Weight: " + m_details.GetEncumbrance();
            m_lblFocVal.text = "" + (m_foc + m_tempFoc);
            if (m_tempFoc == 0)
            {
                m_btnFocMinus.SetActive(false);
            }
            else if (m_tempFoc > 0)
            {
                m_btnFocMinus.SetActive(true);
            }
            if (m_foc == m_focCombined) // Modified Value disabled when same as base value.
            {
                m_lblFocExt.enabled = false;
            }
            else                        // Display modified base value with colour code(green/red)
            {
                m_lblFocExt.enabled = true;
                m_lblFocExt.text = "(" + (m_tempFoc + m_focCombined) + ")";
                if (m_focCombined > m_foc)
                {
                    m_lblFocExt.color = Color.green;
                }
                else
                {
                    m_lblFocExt.color = Color.red;
                }
            }
            // Gold comes from the controller's inventory, while platinum below comes from the
            // character data's own inventory.
            m_lblGold.text = m_game.m_playersInvent.getCoins().ToString();
            m_lblHealth.text = "Health: " + m_details.GetHealth() + "/" + m_details.GetMaxHealth();
            m_lblLevel.text = "Level " + m_charData.m_level;
            m_lblName.text = m_charData.GetName();
            m_lblPlat.text = m_charData.GetInventory().getPlatCoins().ToString();
            m_lblStrVal.text = "" + (m_str + m_tempStr);
            if (m_tempStr == 0)
            {
                m_btnStrMinus.SetActive(false);
            }
            else if (m_tempStr > 0)
            {
                m_btnStrMinus.SetActive(true);
            }

            if (m_str == m_strCombined) // Modified Value disabled when same as base value.
            {
                m_lblStrExt.enabled = false;
            }
            else                        // Display modified base value with colour code(green/red)
            {
                m_lblStrExt.enabled = true;
                m_lblStrExt.text = "(" + (m_tempStr + m_strCombined) + ")";
                if (m_strCombined > m_str)
                {
                    m_lblStrExt.color = Color.green;
                }
                else
                {
                    m_lblStrExt.color = Color.red;
                }
            }
            m_lblVitVal.text = "" + (m_vit + m_tempVit);

            if (m_tempVit == 0)
            {
                m_btnVitMinus.SetActive(false);
            }
            else if (m_tempVit > 0)
            {
                m_btnVitMinus.SetActive(true);
            }
            if (m_vit == m_vitCombined) // Modified Value disabled when same as base value.
            {
                m_lblVitExt.enabled = false;
            }
            else                        // Display modified base value with colour code(green/red)
            {
                m_lblVitExt.enabled = true;
                m_lblVitExt.text = "(" + (m_tempVit + m_vitCombined) + ")";
                if (m_vitCombined > m_vit)
                {
                    m_lblVitExt.color = Color.green;
                }
                else
                {
                    m_lblVitExt.color = Color.red;
                }

            }

            // Experience is read as a percentage of the level. For example, 47 gives a main bar of
            // 0.47 and a segment bar of 4.7 − 4 = 0.7, the progress through the current tenth.
            float xp = m_details.GetExperience() / 100f;
            m_MainXPBar.sliderValue = xp;
            m_SegmentXPBar.sliderValue = (float)((xp * 10) - Math.Floor(xp * 10));

            // All four plus buttons are hidden together once the pool is empty and shown again as
            // soon as a point returns to it.
            if (m_tempAttributePoints == 0)
            {
                m_btnStrPlus.SetActive(false);
                m_btnVitPlus.SetActive(false);
                m_btnDexPlus.SetActive(false);
                m_btnFocPlus.SetActive(false);
            }
            else
            {
                m_btnStrPlus.SetActive(true);
                m_btnVitPlus.SetActive(true);
                m_btnDexPlus.SetActive(true);
                m_btnFocPlus.SetActive(true);
            }
        }
    } // UpdateStats

    /// <summary>
    /// Starts a new drag tally on press. Release only logs.
    /// </summary>
    private void StatsPressed(GameObject go, bool down)
    {
        if(down)
        {
            CUtilities.logDebug("down == true");
            m_totalDrag = new Vector2(0, 0);
        }
        else
        {
            CUtilities.logDebug("down == false");
        }
    }

    /// <summary>
    /// Adds the absolute drag in both axes to the running tally. It then scrolls the clip panel's
    /// scroll view with the vertical part only, divided by m_screenSize.y.
    /// </summary>
    private void StatsDragged(GameObject go, Vector2 delta)
    {
        UIScrollView shopsv = m_pnlTextClip.GetComponent<UIScrollView>();
        m_totalDrag.x = m_totalDrag.x + (float)Math.Abs(delta.x);
        m_totalDrag.y = m_totalDrag.y + (float)Math.Abs(delta.y);
        if (shopsv != null)
        {
            Vector2 thedrag = delta;
            thedrag.x = 0;
            CUtilities.logDebug("draggingShop :" + delta.ToString("F"));
            CUtilities.ManualDrag(shopsv, thedrag / m_screenSize.y);
        }
    } // StatsDragged

    /// <summary>
    /// Opens the shared number box for one attribute. The maximum is the unspent pool plus the
    /// points already pending for that attribute, so the player can move all of them. For example,
    /// a pool of 5 with 2 pending strength gives a range of 0 to 7, starting at 2. The last
    /// argument is the attribute's enum value, so the confirm callback can tell which count to set.
    /// </summary>
    private void ShowNumbox(eATTRIBUTE stat)
    {
        int maxNumAttributes = 0;
        int currentValue = 0;
        CUtilities.logDebug("ShowNumItem attempting to open");

        switch (stat)
        {
            case eATTRIBUTE.Strength:
                maxNumAttributes = m_tempAttributePoints + m_tempStr;
                // Parses the label text that updateStats writes as an integer.
                currentValue = int.Parse(m_lblStrVal.text);
                m_oldSliderValue = m_tempStr;
                m_numbox.Open(m_tempStr, maxNumAttributes, stat.ToString(), 0, 1);
                break;
            case eATTRIBUTE.Dexterity:
                maxNumAttributes = m_tempAttributePoints + m_tempDex;
                currentValue = int.Parse(m_lblDexVal.text);
                m_oldSliderValue = m_tempDex;
                m_numbox.Open(m_tempDex, maxNumAttributes, stat.ToString(), 0, 2);
                break;
            case eATTRIBUTE.Focus:
                maxNumAttributes = m_tempAttributePoints + m_tempFoc;
                currentValue = int.Parse(m_lblFocVal.text);
                m_oldSliderValue = m_tempFoc;
                m_numbox.Open(m_tempFoc, maxNumAttributes, stat.ToString(), 0, 3);
                break;
            case eATTRIBUTE.Vitality:
                maxNumAttributes = m_tempAttributePoints + m_tempVit;
                currentValue = int.Parse(m_lblVitVal.text);
                m_oldSliderValue = m_tempVit;
                m_numbox.Open(m_tempVit, maxNumAttributes, stat.ToString(), 0, 4);
                break;
            default:
                break;
        }
    }

    #region numbox events

    /// <summary>
    /// Part of the owner interface. It leaves the number being entered unchanged.
    /// </summary>
    public void NumBox_NumberChanged(ref int newNumber, UI_NumBox numBox)
    {

    }

    /// <summary>
    /// invoked when the confirm button is pressed.
    /// </summary>
    public void NumBox_ConfirmPressed(int finalValue, UI_NumBox numBox)
    {
        // Swaps the old pending count for the confirmed one and adjusts the pool by the
        // difference. For example, with a pool of 5, old strength 2 and final 6, the pool becomes
        // 5 + (2 − 6) = 1 and strength becomes 6, so the total stays 7. An InfoID outside 1 to 4
        // changes only the pool.
        if (numBox != null)
        {
            m_tempAttributePoints += m_oldSliderValue - finalValue;

            switch (numBox.InfoID)
            {
                case 1:
                    m_tempStr = finalValue;
                    break;
                case 2:
                    m_tempDex = finalValue;
                    break;
                case 3:
                    m_tempFoc = finalValue;
                    break;
                case 4:
                    m_tempVit = finalValue;
                    break;
            }
            
            // Closed here after a confirm. Cancel leaves the pending counts and the pool as they
            // were.
            m_numbox.Close();
        }
    } // NumbBox_ConfirmPressed

    /// <summary>
    /// invoked when the cancel button is pressed.
    /// </summary>
    public void NumBox_CancelPressed(UI_NumBox numBox)
    {
    }

    /// <summary>
    /// Part of the owner interface. It keeps no state when the box closes.
    /// </summary>
    public void NumBox_BoxClosed(UI_NumBox numBox)
    {

    }

    #endregion
} // CUI_Character
