/*
 * Builds a read-only character stats page in a scrolling NGUI panel. Awake finds the scene objects
 * and prefabs, registers this component with the game controller and loads the bonus-type names.
 * It then rescales the panel and scroll bar to the current screen and fills the panel once with
 * ability, resistance, avoidance and PVP rows. The rows are stacked downward by a running y offset
 * that each section lowers. The first Update enables the page camera and reports the screen as
 * loaded, and buttonPressed sends the back button back to the game screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

internal class CUI_Abilities : MonoBehaviour
{
    // camera
    private CGame m_game;
    private Camera m_abilityCamera;

    /// <summary>
    /// Compared by reference in buttonPressed to recognise the back button.
    /// </summary>
    private GameObject m_btnBack;
    private GameObject m_pnlScrolling;
    /// <summary>
    /// Prefab for two-label rows without a progress value; used for resistances, avoidance values
    /// and the PVP rating.
    /// </summary>
    private GameObject m_resistanceTemplate;
    /// <summary>
    /// Prefab for rows with two labels and a slider; used for abilities and the PVP rank.
    /// </summary>
    private GameObject m_abilityTemplate;
	public UIFont m_labelFont;
	public UIAtlas m_atlas;
	
	private GameObject m_scrollBar;
	private UISprite m_imgScrollBar;
	private GameObject m_objScroll;
    /// <summary>
    /// Base spacing unit (40 scaled by the UI scaling) for the gaps after headings (1.5 units) and
    /// after separators (0.75 units).
    /// </summary>
    private float objHeight;

    /// <summary>
    /// Maps bonus type ids to display names; it also acts as a filter, because updateStats skips
    /// any bonus type that has no name in it.
    /// </summary>
    List<CStringsForID> m_abilityBonusTypes = new List<CStringsForID>();

	/// <summary>
	/// Reference resolution in resize: the panel clip range is taken as a fraction of 800x480 and
	/// re-expanded to the real screen.
	/// </summary>
	private float originalScreenHeight = 480f;
	private float originalScreenWidth = 800f ;
	private float realScaleX = Screen.width / 240f / 2f;
	private float realScaleY = Screen.height / 160f / 2f;
	
    /// <summary>
    /// boolean to indicate that this is the first update of the page
    /// </summary>
    private bool m_bFirstUpdate = true;

    /// <summary>
    /// function is called at start up
    /// </summary>
    private void Awake()
    {
        // find stuff
        m_abilityCamera = CUtilities.RecursiveFind(this.gameObject, "AbilityPageCamera").GetComponent<Camera>();

        m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btnBack");
        m_pnlScrolling = CUtilities.RecursiveFind(this.gameObject, "pnlScrolling");
        m_resistanceTemplate = (GameObject)Resources.Load("Prefabs/tmpResistance");
		m_abilityTemplate = (GameObject)Resources.Load("Prefabs/progAbility");
		m_scrollBar = CUtilities.RecursiveFind(this.gameObject, "Scroll Bar");
		m_imgScrollBar = CUtilities.RecursiveFind(this.gameObject, "imgScrollBar").GetComponent<UISprite>();
		m_objScroll = CUtilities.RecursiveFind(this.gameObject, "scrollbarAnchor");

        // At a UI scaling of 2 this is 80, so a heading gap is 120 and a separator gap is 60.
        objHeight = 40 * CController.m_uiScaling;

        // If GameController is missing or has no CGame, the exception is only logged and m_game
        // keeps its previous value.
        try
        {
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_UI_Abilities = this;
        }
        catch (Exception e)
        {
            CUtilities.logDebug(e.Message + e.StackTrace);
        }

        // Must run before updateStats, which looks up resistance names in this list.
        CStringsForID.ReadStringIDsIntoVector(m_abilityBonusTypes, "abilities_bonus_types");

		// resize runs before updateStats so the clip range and scroll bar are already sized when
		// the rows are added.
		resize();
        updateStats();
		// ForceUpdate refreshes the scroll bar for the newly added content, and setting the value
		// to 0 afterwards puts the view at the start of the list.
		m_scrollBar.GetComponent<UIScrollBar>().ForceUpdate();
		m_scrollBar.GetComponent<UIScrollBar>().value = 0f;
    }

    /// <summary>
    /// this method enables the cameras in the scene
    /// </summary>
    private void EnableCameras()
    {
        m_abilityCamera.enabled = true;
    }

    /// <summary>
    /// the update method is called every frame
    /// </summary>
    private void Update()
    {
        //this will only be triggered the first load
        if (m_bFirstUpdate)
        {
            EnableCameras();
            m_game.screenFinishedLoading(CGame.GameScreen.Abilities);
            m_game.m_hud.m_SwitchHud.setSwitchMenuToActive(true);

            m_bFirstUpdate = false;
        }
    }
	
	void resize()
	{
		CController.resizeObject(m_btnBack);
		CController.resizeObject(m_objScroll);
		
		// Clip range is (centre x, centre y, width, height). Each part is treated as a fraction of
		// 800x480 and multiplied by the real screen size. For example, (40, 0, 800, 480) on a
		// 1600x960 screen becomes (80, 0, 1600, 960).
		Vector4 pnl	= m_pnlScrolling.GetComponent<UIPanel>().clipRange;
		float sx = pnl.z / originalScreenWidth;
		float sy = pnl.w / originalScreenHeight;
		float px = pnl.x / originalScreenWidth;
		float py = pnl.y / originalScreenHeight;
		float new_x = sx * Screen.width;
		float new_y = sy * Screen.height;
		float new_xx = px * Screen.width;
		float new_yy = py * Screen.height;
		m_pnlScrolling.GetComponent<UIPanel>().clipRange = new Vector4(new_xx, new_yy, new_x , new_y);
		
		// The scroll bar gets 75% of the screen height in unscaled units; for example, 960 * 0.75
		// = 720, which at a UI scaling of 2 gives 360.
		float new_height = (((float)Screen.height) * 0.75f) / CController.m_uiScaling;
		SetHeightOfScrollBar(new_height);
	}

    #region width/height helpers
    private void SetHeightOfScrollBar(float height)
    {
        // Stays 0 when there is no image sprite, so the background then gets the full height.
        float differenceHeight = 0;

        UIScrollBar panelScrollBar = m_scrollBar.GetComponent<UIScrollBar>();

        if (m_imgScrollBar != null)
        {
            int tempHeight = m_imgScrollBar.height;
            tempHeight = (int)height;
            // Keeps the existing gap between the image and the background. For example, an image
            // of 300 and a background of 280 give a gap of 20, so a new height of 360 sets the
            // image to 360 and the background and foreground to 340.
            differenceHeight = m_imgScrollBar.height - panelScrollBar.backgroundWidget.height;
            m_imgScrollBar.height = tempHeight;
        }

        int tempHeight2 = panelScrollBar.backgroundWidget.height;
        tempHeight2 = (int)(height - differenceHeight);
        panelScrollBar.backgroundWidget.height = tempHeight2;
        panelScrollBar.foregroundWidget.height = tempHeight2;

        // Matches the collider height to the new bar height so the touch area follows the resized
        // bar.
        BoxCollider barCollider = panelScrollBar.GetComponentInChildren<BoxCollider>();
        barCollider.size = new Vector3(barCollider.size.x, tempHeight2, barCollider.size.z);
    }
    #endregion

    #region ui update methods
    private void updateStats()
    {
        CCharacterData pd = m_game.GetPlayer().CharacterData;
		Vector3 tmp_pos = m_pnlScrolling.transform.localPosition;
		Vector4 clipRange = m_pnlScrolling.GetComponent<UIPanel>().clipRange;
        // The cap is ten per character level; for example, level 7 gives 70.
        int levelCap = (int)pd.m_level * 10;
        
		// Y position of the next row; it starts at 0 and only decreases as headings, rows and
		// separators are added.
		int offsetValue = 0;
        bool created = false;

        // abilities
        if (pd != null)
        {
            // The heading is added only when there are abilities, but the heading gap below is
            // taken in either case.
            if (pd.m_abilityList.Count > 0)
            {
                createLabel("Abilities", new Vector3(0f, offsetValue, 0f), m_pnlScrolling);
                created = true;
            }

            offsetValue -= (int)(objHeight * 1.5);
            for (int i = 0; i < pd.m_abilityList.Count; i++)
            {
                int clientEnumType = pd.m_abilityList[i].m_ability_id;
                int level = pd.m_abilityList[i].m_level;
                int combinedLevel = pd.m_abilityList[i].m_combinedLevel;
                // Difference between the combined level and the base level. When it is zero, the
                // plain "level/cap" text is shown.
                int tempwith = combinedLevel - level;
                string rightString = null;

                if (tempwith == 0)
                {
                    rightString = level + "/" + levelCap;
                }
                else
                {
                    string color;
                    if (tempwith > 0)
                    {
                        color = "[00FF00]";
                    }
                    else
                    {
                        color = "[FF0000]";
                    }
                    // NGUI colour tags: green for a gain, red for a loss, and "[-]" ends the
                    // colour. For example, level 20, combined 25 and cap 70 give a green "25/75",
                    // since the cap is raised by the same difference.
                    rightString = color + combinedLevel + "/" + (levelCap + tempwith) + "[-]";
                }

                if (rightString != null)
                {
                    string name = m_game.m_controller.m_AbilityDescManager.getDescription(clientEnumType);
                    GameObject item = (GameObject)Instantiate(m_abilityTemplate);
                    item.transform.parent = m_pnlScrolling.transform;
                    item.transform.localPosition = new Vector3(-0.01f * Screen.width, offsetValue, -2f);
                    item.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);

                    item.name = "ability " + name;

                    UILabel progLabelLeft = item.transform.FindChild("lblLeft").GetComponent<UILabel>();
                    UILabel progLabelRight = item.transform.FindChild("lblRight").GetComponent<UILabel>();
                    progLabelLeft.text = name;
                    progLabelRight.text = rightString;

                    UISlider progBar = item.GetComponentInChildren<UISlider>();
                    // The slider shows the base level against the base cap, not the combined
                    // value.
                    float value = ((float)level / (float)levelCap);
                    progBar.value = value;

                    UISprite itemSprite = item.GetComponentInChildren<UISprite>();
                    // Each row lowers the offset by 1.5 times its sprite height, scaled by the UI
                    // scaling.
                    offsetValue -= (int)(itemSprite.height * 1.5 * CController.m_uiScaling);

                    BoxCollider itemCollider = item.GetComponent<BoxCollider>();
                    // The row collider is resized to the sprite's width and height with zero
                    // depth.
                    itemCollider.size = new Vector3(itemSprite.width, itemSprite.height, 0f);

                }
            }
        }

        // The separator is added only if the abilities heading was created.
        if (created)
        {
            createSeparator(new Vector3(-15, offsetValue, 0f), m_pnlScrolling);
            offsetValue -= (int)(objHeight * .75);
        }

        // resistances
        bool bonusTypeUsed = false;
        if (pd != null)
        {

            // The resistances heading is shown if any bonus type has a positive m_amount. The rows
            // below are filtered separately by the value from GetBonusType.
            for (int i = 0; i < pd.CharacterDetails.BonusTypes.Count; i++)
            {
                CBonusType templist = pd.CharacterDetails.BonusTypes[i];
                if (templist.m_amount > 0)
                {
                    bonusTypeUsed = true;
                }
            }

            if (bonusTypeUsed)
            {
                createLabel("Resistances", new Vector3(0, offsetValue, -2f), m_pnlScrolling);
                offsetValue -= (int)(objHeight * 1.5);
            }

            string name = string.Empty;
            for (int i = 0; i < pd.CharacterDetails.BonusTypes.Count; i++)
            {
                CBonusType btype = pd.CharacterDetails.BonusTypes[i];
                BONUS_TYPE id = btype.m_bonusType;
                // Bonus types without a name in the loaded list are skipped completely.
                if (CStringsForID.GetStringForID(m_abilityBonusTypes, (int)id) == null) continue;

                // The row value comes from GetBonusType rather than from the m_amount field
                // checked above, and only positive values get a row.
                int val = pd.CharacterDetails.GetBonusType((int)btype.m_bonusType);
                if (val > 0)
                {
                    GameObject bonusObj = (GameObject)Instantiate(m_resistanceTemplate);
                    bonusObj.transform.parent = m_pnlScrolling.transform;
                    // The row is placed on the panel's layer, and so are its labels and sprite
                    // below.
                    bonusObj.layer = m_pnlScrolling.layer;

                    Vector3 spriteSize = bonusObj.GetComponent<BoxCollider>().size;
                    bonusObj.transform.localPosition = new Vector3(-0.01f * Screen.width, offsetValue, -2f);
                    bonusObj.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);

                    name = CStringsForID.GetStringForID(m_abilityBonusTypes, (int)id);
                    bonusObj.name = "resistance " + name;

                    UILabel labelleft = bonusObj.transform.FindChild("lblLeft").GetComponent<UILabel>();
                    UILabel labelright = bonusObj.transform.FindChild("lblRight").GetComponent<UILabel>();
                    labelleft.text = name;
                    labelleft.gameObject.layer = m_pnlScrolling.layer;
                    labelright.text = val.ToString();
                    labelright.gameObject.layer = m_pnlScrolling.layer;

                    UISprite itemSprite = bonusObj.GetComponentInChildren<UISprite>();
                    itemSprite.gameObject.layer = m_pnlScrolling.layer;
                    offsetValue -= (int)(itemSprite.height * 1.5 * CController.m_uiScaling);
                }
            }

            // The separator follows the same condition as the resistances heading, not whether any
            // row was actually drawn.
            if (bonusTypeUsed)
            {
                createSeparator(new Vector3(-15, offsetValue, -2f), m_pnlScrolling);
                offsetValue -= (int)(objHeight * .75);
            }

            // parry/block etc
            bool avoidanceUsed = false;
            if (pd != null)
            {
                if (pd.m_avoidanceList.Count > 0) avoidanceUsed = true;

                if (avoidanceUsed)
                {
                    // The avoidance heading text is string id 2 from the skill template manager.
                    // If it is null the heading and its gap are left out, but the rows are still
                    // drawn.
                    string title = m_game.GetSkillTemplateManager().GetStringForID(2);
                    if (title != null)
                    {
                        createLabel(title, new Vector3(0, offsetValue, -2f), m_pnlScrolling);
                        offsetValue -= (int)(objHeight * 1.5);
                    }
                }

                // Because of the avoidanceUsed condition, the loop only runs when the list is
                // non-empty.
                for (int i = 0; i < pd.m_avoidanceList.Count && avoidanceUsed; i++)
                {
                    CAvoidanceType ca = pd.m_avoidanceList[i];
                    // Every non-zero value gets a row, whether positive or negative; zero values
                    // are skipped.
                    if (ca.GetValue() != 0)
                    {
                        GameObject resistanceObj = (GameObject)Instantiate(m_resistanceTemplate);
                        resistanceObj.transform.parent = m_pnlScrolling.transform;
                        Vector3 spriteSize = resistanceObj.GetComponent<BoxCollider>().size;
                        resistanceObj.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);
                        resistanceObj.transform.localPosition = new Vector3(-0.01f * Screen.width, offsetValue, -2f);

                        string bonusText = m_game.GetSkillTemplateManager().GetAvoidanceTypeText(ca.GetAvoidanceType());

                        resistanceObj.name = "avoidance " + bonusText;
                        // Logs each avoidance type id with the text it resolved to.
                        CUtilities.logDebug("avoidenceType as int = " + ca.GetAvoidanceType() + "| Avoidence bonus string = " + bonusText);

                        UILabel labelleft = resistanceObj.transform.FindChild("lblLeft").GetComponent<UILabel>();
                        UILabel labelright = resistanceObj.transform.FindChild("lblRight").GetComponent<UILabel>();
                        labelleft.text = bonusText;
                        labelright.text = ca.GetValue().ToString();

                        UISlider progBar = resistanceObj.GetComponent<UISlider>();
                        UISprite itemSprite = resistanceObj.GetComponentInChildren<UISprite>();
                        offsetValue -= (int)(itemSprite.height * 1.5f * CController.m_uiScaling);
                    }
                }
            }

            if (avoidanceUsed)
            {
                createSeparator(new Vector3(-15, offsetValue, -2f), m_pnlScrolling);
                offsetValue -= (int)(objHeight * .75);
            }
        }
        // pvp
        createLabel("PVP", new Vector3(0, offsetValue, -2f), m_pnlScrolling);
        offsetValue -= (int)(objHeight * 1.5);

        GameObject rankObj = (GameObject)Instantiate(m_abilityTemplate);
        rankObj.transform.parent = m_pnlScrolling.transform;
        rankObj.transform.localPosition = new Vector3(-0.01f * Screen.width, offsetValue, -2f);
        rankObj.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);

        rankObj.name = "PVP Rank ";

        UILabel rankLeft = rankObj.transform.FindChild("lblLeft").GetComponent<UILabel>();
        UILabel rankRight = rankObj.transform.FindChild("lblRight").GetComponent<UILabel>();
        rankLeft.text = "Rank";
        // The rank title is chosen from the PVP level, the class type and the player's gender.
        rankRight.text = m_game.m_controller.m_PVPTitlesManager.getRankingTitle(pd.m_pvpLevel,
                                                                                pd.GetClassType(),
                                                                                m_game.GetPlayer().GetGender());

        UISlider progBarRank = rankObj.GetComponentInChildren<UISlider>();
        progBarRank.value = pd.CharacterDetails.m_pvpExperience / 100;

        UISprite itemSpriteRank = rankObj.GetComponentInChildren<UISprite>();
        itemSpriteRank.gameObject.layer = m_pnlScrolling.layer;
        offsetValue -= (int)(itemSpriteRank.height * 1.5 * CController.m_uiScaling);

        BoxCollider itemColliderRank = rankObj.GetComponent<BoxCollider>();
        itemColliderRank.size = new Vector3(itemSpriteRank.width, itemSpriteRank.height, 0f);

        // The rating row is the last row, so the offset is not lowered after it.
        GameObject ratingObj = (GameObject)Instantiate(m_resistanceTemplate);
        ratingObj.transform.parent = m_pnlScrolling.transform;
        ratingObj.layer = m_pnlScrolling.layer;
        ratingObj.transform.localPosition = new Vector3(-0.01f * Screen.width, offsetValue, -2f);
        ratingObj.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);

        ratingObj.name = "Rating ";

        rankLeft = ratingObj.transform.FindChild("lblLeft").GetComponent<UILabel>();
        rankLeft.gameObject.layer = m_pnlScrolling.layer;
        rankRight = ratingObj.transform.FindChild("lblRight").GetComponent<UILabel>();
        rankRight.gameObject.layer = m_pnlScrolling.layer;
        rankLeft.text = "Rating";
        rankRight.text = m_game.m_controller.m_PVPTitlesManager.getRatingTitle(pd.m_pvpRating);

        itemSpriteRank = ratingObj.GetComponentInChildren<UISprite>();
        itemSpriteRank.gameObject.layer = m_pnlScrolling.layer;
        
    }
    #endregion


    /// <summary>
    /// method for button pressed
    /// </summary>
    /// <param name="gameObject">the game object</param>
    internal void buttonPressed(GameObject gameObject)
    {
        // Only the back button does anything; presses from any other object are ignored.
        if (gameObject == m_btnBack)
        {
            m_game.setNextScreen(CGame.GameScreen.Game);
        }
        else
        {
            return;
        }
    }


	/// <summary>
	/// Creates a centred heading label under the parent, on the parent's layer. It is half the
	/// screen width wide and scaled to two thirds of the UI scaling. The label's z is always -3,
	/// whatever position.z is passed in.
	/// </summary>
	internal GameObject createLabel(string text, Vector3 position, GameObject parent)
	{
		GameObject o = new GameObject(text, typeof(UILabel));
		UILabel lbl = o.GetComponent<UILabel>();
		lbl.font = m_labelFont;
		lbl.text = text;
		lbl.pivot = UIWidget.Pivot.Center;
        lbl.height = 28;
        lbl.depth = 4;
        lbl.width = Screen.width / 2;
		o.name = "lbl_" + text;
		o.transform.parent = parent.transform;
		o.layer = parent.layer;
        o.transform.localScale = new Vector3(0.666f * CController.m_uiScaling, 0.666f * CController.m_uiScaling, 1f);
        o.transform.localPosition = new Vector3(position.x, position.y, -3f);
		return o;
	}
	
	internal GameObject createSeparator(Vector3 position, GameObject parent)
	{
		GameObject separator = new GameObject();
		// The separator is a 4x4 sprite that is stretched by its x scale.
		UISprite line = (UISprite)separator.AddComponent("UISprite");
		line.atlas = 	m_atlas;
        line.spriteName = "options_linebreak";
        line.width = 4;
        line.height = 4;
        separator.name = "separator " + position.y;
        separator.transform.parent = parent.transform;
        separator.layer = parent.layer;
        // Gives a width of 4 * 360 * scaling / 4 = 360 * scaling; at a UI scaling of 2 the scale
        // is 180 and the line is 720 units wide.
        separator.transform.localScale = new Vector3(360f * CController.m_uiScaling / 4f, 1f, 1f);
        float x = separator.transform.localScale.x;
        // position.x is ignored; x always follows the rows at -1% of the screen width, while y and
        // z come from the argument.
        separator.transform.localPosition = new Vector3(-0.01f * Screen.width, position.y, position.z);
        return separator;
    }
}
