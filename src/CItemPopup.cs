/*
 * Builds and runs a detail popup for one item: the constructor clones a popup prefab under a given
 * parent, finds its labels, buttons, scroll bar and text panel by child name, adds an icon, and
 * fills the scrolling label with a description assembled by getStatsString and getSkillString from
 * many small section builders. Those builders compare the item with whatever the player has
 * equipped in the same slot and colour each value through the game's stat colour helper.
 * ResizePopup scales the background and moves each child so it keeps its distance from a chosen
 * corner or edge. ButtonPressed passes the server ID to the popup handler and then closes the
 * popup, while popupPressed and popupDragged share m_cursorDown to drag the popup or to close it
 * from its top-left corner.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

//
// this class handles the popup box that shows you
// details about an item
//


internal class CItemPopup : IButtonHandler
{  
    /// <summary>
    /// Server ID of the item shown; every button action passes it to the popup handler, and
    /// getStatsString uses it to look up the concrete inventory item.
    /// </summary>
    protected int m_serverID;
    protected CItemTemplate m_itemTemplate;
  
    protected CGame m_game;
         
    protected float m_startX;
    protected float m_startY;
         
    protected float m_contentX;
         
    /// <summary>
    /// Top-left corner of the background sprite, measured by ResizePopup before it applies the new
    /// size.
    /// </summary>
    private Vector3 m_initialStartPos;
    /// <summary>
    /// Bottom-right corner of the background sprite before the resize.
    /// </summary>
    private Vector3 m_initialEndPos;
    /// <summary>
    /// Top-left corner after the resize, centred on the same point as the old corner.
    /// </summary>
    private Vector3 m_startPos;
    /// <summary>
    /// Bottom-right corner after the resize; most buttons and the coin display are moved relative
    /// to this corner.
    /// </summary>
    private Vector3 m_endPos;

    protected UILabel m_title;
    protected UILabel m_text;
    protected UILabel m_lblCoins;

    protected GameObject m_pnlPopup;

    protected float m_additionalHeight;
    protected int m_maxHeight;
    protected int m_minHeight;

    protected GameObject m_btnEquip;
    protected GameObject m_btnUse;
    protected GameObject m_btnDrop;
    protected GameObject m_btnBack;
    protected GameObject m_btnUnequip;
    protected GameObject m_btnBuy;
    protected GameObject m_btnSell;

    protected GameObject m_imgCoins;

    protected UISprite m_imgBackground;

	protected GameObject m_scrollBar;

	/// <summary>
	/// Pointer position at the last press or the last drag step, shared by popupPressed and
	/// popupDragged to work out how far to move the popup.
	/// </summary>
	protected Vector3 m_cursorDown;

    protected iItemPopupHandler m_popupHandler;

    protected UIPanel m_textPanel;

    protected BoxCollider m_collider;

    private CIcon m_icon;


    /// <summary>
    /// When false, a release near the top-left corner is treated as an ordinary release instead of
    /// closing the popup.
    /// </summary>
    protected bool m_hasClosingCross = true;
    /// <summary>
    /// Gates moving the popup in both popupPressed and popupDragged.
    /// </summary>
    protected bool m_canDrag = true;
	
    /// <summary>
    /// The prefab is cloned and parented before any child lookup, because every Find below searches
    /// the clone, and a child that is missing from the prefab makes the matching .gameObject access
    /// throw. A null itemTemplate still gives a working popup with a default icon and an empty
    /// description. m_game must be set for the icon, since its image is picked by the player's
    /// gender.
    /// </summary>
    public CItemPopup(CGame game, iItemPopupHandler popupHandler, GameObject parent, CItemTemplate itemTemplate, float startX, float startY, int serverID, float iconsize)
    {
        CUtilities.logDebug("popup");
        m_popupHandler = popupHandler;
        m_game = game;

        GameObject thePrefab = (GameObject)Resources.Load("Prefabs/pnlPopup");
        m_pnlPopup = (GameObject)GameObject.Instantiate(thePrefab);
        m_pnlPopup.transform.parent = parent.transform;
        // The z of -50 sets the popup in front of its parent along the z axis.
        m_pnlPopup.transform.localPosition = new Vector3(0f, 0f, -50f);

        CController.resizeObject(m_pnlPopup);

        m_pnlPopup.name = "pnlPopup";

        m_serverID = serverID;

        m_itemTemplate = itemTemplate;

        m_title = m_pnlPopup.transform.Find("lblTitle").gameObject.GetComponent<UILabel>();
        if (itemTemplate != null)
        {
            m_title.text = itemTemplate.getName();
        }

        m_text = m_pnlPopup.transform.Find("pnlPopupScroller/lblDetails").gameObject.GetComponent<UILabel>();
        m_lblCoins = m_pnlPopup.transform.Find("lblCoins").gameObject.GetComponent<UILabel>();

        // get name and icon
        CIcon theIcon = null;

	    if (itemTemplate!=null)
		{
			// Icon image depends on the player's gender, so the same template can show a different
			// picture for male and female characters.
			theIcon = new CIcon(null, itemTemplate.getIconImage(m_game.m_thePlayer.CharacterData.GetAppearance().GetGender()), m_pnlPopup, "inv_rightboxiconbg", -1, -1, serverID, ICON_TYPE.NONE, iconsize, m_text.font, false);
		}
		else
		{
			// With no template, the background sprite name fills both image slots, so only the
			// icon frame shows.
			theIcon = new CIcon(null, "inv_rightboxiconbg", m_pnlPopup, "inv_rightboxiconbg", -1, -1, serverID, ICON_TYPE.NONE, iconsize, m_text.font, false);
		}

        // Placed near the top-right of the default layout; ResizePopup later keeps it at the same
        // offset from the top-right corner.
        theIcon.setLocalPosition(new Vector3(112f, 54f, -0.1f));
        theIcon.setDepth(10);
        m_icon = theIcon;

        // find the buttons
        m_btnEquip = m_pnlPopup.transform.Find("btnEquip").gameObject;
        m_btnUse = m_pnlPopup.transform.Find("btnUse").gameObject;
        m_btnUnequip = m_pnlPopup.transform.Find("btnUnequip").gameObject;
        m_btnDrop = m_pnlPopup.transform.Find("btnDrop").gameObject;

        // Searched recursively, unlike the other buttons, which are direct children; it starts
        // hidden so callers must opt in with showBack(true).
        m_btnBack = CUtilities.RecursiveFind(m_pnlPopup, "btnBack");
        showBack(false);

        m_btnBuy = m_pnlPopup.transform.Find("btnBuy").gameObject;
        m_btnSell = m_pnlPopup.transform.Find("btnSell").gameObject;
        m_imgCoins = m_pnlPopup.transform.Find("imgCoins").gameObject; 

        GameObject spriteBackGround = m_pnlPopup.transform.Find("SlicedSprite (popup)").gameObject;
        m_imgBackground = spriteBackGround.GetComponent<UISprite>();
        m_collider = m_imgBackground.GetComponent<BoxCollider>();

		m_scrollBar = m_pnlPopup.transform.Find("Scroll Bar").gameObject;

        GameObject panelObject = CUtilities.RecursiveFind(m_pnlPopup, "pnlPopupScroller");
        if (panelObject != null)
        {
            m_textPanel = panelObject.GetComponent<UIPanel>();
        }

        // Hands this popup to the PopupHandler component in the prefab, which is what lets press
        // and drag events reach popupPressed and popupDragged.
        PopupHandler popUpHandler = m_pnlPopup.GetComponentInChildren<PopupHandler>();
        popUpHandler.setItemPopup(this);

        string components = String.Empty;

        String itemDesc = String.Empty;

        if (itemTemplate != null)
        {
            itemDesc = itemTemplate.getDescription();
        }

        // make sure to show the description
        if ((itemDesc!=null) && (itemDesc.Length>0))
        {
            components += itemDesc;
            components+="\n\n";
        }

		CSkillTemplate skillTemplate  = null;
		if ((m_game!=null) && (itemTemplate!=null))
		{
        	// Skill section is only added when the linked skill ID resolves to a template;
        	// getSkillString dereferences that template without its own guard for the later lines.
        	skillTemplate = m_game.GetSkillTemplateManager().GetSkillTemplateForID(itemTemplate.m_skillLinkID);
		}
        
        // let's first parse the skillID
        if (skillTemplate!=null)
        {
            components+=getSkillString(itemTemplate);
        }
            
        if (itemTemplate!=null)
        {
            components+=getStatsString(itemTemplate);
        }

        m_text.text = components;

		// Registers this instance as the button handler only after every button field is set, so
		// ButtonPressed can compare against them.
		CUtilities.SetUpButtonManager(this);
    }

    /// <summary>
    /// Read by popupPressed on release; false turns off the top-left close area.
    /// </summary>
    internal bool HasClosingCross
    {
        get
        {
            return m_hasClosingCross;
        }
        set
        {
            m_hasClosingCross = value;
        }
    }

    /// <summary>
    /// Read by both popupPressed and popupDragged; false keeps the popup in place.
    /// </summary>
    internal bool CanDrag
    {
        get
        {
            return m_canDrag;
        }
        set
        {
            m_canDrag = value;
        }
    }

    internal GameObject PnlPopup
    {
        get
        {
            return m_pnlPopup;
        }
    }


    /// <summary>
    /// Builds the usage lines for a skill-linked item in a fixed order: the skill description at
    /// the linked level (with that level's base casting time, or 0 when the level is missing), the
    /// ability name, the primary stat, the energy cost and the avoidance type. The template is
    /// looked up again by the same linked ID the constructor checked.
    /// </summary>
    private string getSkillString(CItemTemplate itemTemp)
    {
        string components = String.Empty;

        CSkillTemplate skillTemplateWithUsageDescOverride = m_game.GetSkillTemplateManager().GetSkillTemplateForID(itemTemp.m_skillLinkID);
        string itemDesc = itemTemp.getDescription();

        if (skillTemplateWithUsageDescOverride != null)
        {
            float base_casting_time = 0.0f;
            CSkillTemplateLevelComponent skillLevelComponent = skillTemplateWithUsageDescOverride.getSkillTemplateLevelComponent(itemTemp.m_skillLinkLevel, false);
            if (skillLevelComponent != null)
            {
                base_casting_time = skillLevelComponent.getBaseCastingTime();
            }

            String skilltemp_desc = skillTemplateWithUsageDescOverride.GetDescription(m_game, itemTemp.m_skillLinkLevel, base_casting_time);

			components += skilltemp_desc+"\n";

        }

        if (skillTemplateWithUsageDescOverride.m_abilityID != -1)
        {
            string abilityDesc = m_game.m_controller.m_AbilityDescManager.getDescription(skillTemplateWithUsageDescOverride.m_abilityID);
            components += "Ability: " + abilityDesc + "\n";
        }

        // Stat codes 0 to 3 map to the four primary stats; -1 and any other value add no line.
        if (skillTemplateWithUsageDescOverride.m_primary_stat_modifier != -1)
        {
            switch (skillTemplateWithUsageDescOverride.m_primary_stat_modifier)
            {
                case 0:
                    components += "Stat: Strength\n";
                    break;
                case 1:
                    components += "Stat: Dexterity\n";
                    break;
                case 2:
                    components += "Stat: Focus\n";
                    break;
                case 3:
                    components += "Stat: Vitality\n";
                    break;
            }
        }

        int lvl = m_itemTemplate.m_skillLinkLevel;
        CSkillTemplateLevelComponent skillLevelComponent2 = null;
        // The level component is fetched only when the linked level does not exceed the skill's
        // max level; otherwise no energy cost line is written.
        if (lvl <= skillTemplateWithUsageDescOverride.GetMaxLevel())
        {
            skillLevelComponent2 = skillTemplateWithUsageDescOverride.getSkillTemplateLevelComponent(lvl, false);
        }

        if ((skillLevelComponent2 != null) && (skillLevelComponent2.m_energyCost > 0))
        {
            components += "Energy Cost: " + skillLevelComponent2.m_energyCost.ToString();
        }

        // this is the avoidance type that this skill causes
        string avoidanceStringFormat = m_game.GetSkillTemplateManager().GetStringForID(1);
        if (avoidanceStringFormat != null)
        {
            if (skillTemplateWithUsageDescOverride.m_avoidanceType >= 0)
            {
                string avoidenceString = m_game.GetSkillTemplateManager().GetAvoidanceTypeText(skillTemplateWithUsageDescOverride.m_avoidanceType);
                if (avoidenceString != null)
                {
                    components += CUtilities.CreateFormattedString(avoidanceStringFormat, avoidenceString);
                }
            }
        }

        return components;
    }

    /// <summary>
    /// Enables or disables the BoxCollider on the background sprite.
    /// </summary>
    internal void SetPopupColliderActive(bool active)
    {
        m_collider.enabled = active;
    }

    /// <summary>
    /// Swaps the sprite name of the background; does nothing if the background was not found.
    /// </summary>
    internal void SetNewBackground(string spriteName)
    {
        if (m_imgBackground != null)
        {
            m_imgBackground.GetComponent<UISprite>().spriteName = spriteName;
        }
    }

    /// <summary>
    /// Resizes around the background's current centre, so the popup grows or shrinks equally on
    /// each side. Example: centre (0,0) and size 400x300 give old corners (-200,150) and
    /// (200,-150); a new size of 500x400 gives (-250,200) and (250,-200). The old size is read from
    /// the sprite itself, so a second call measures from the size set by the first.
    /// </summary>
    internal void ResizePopup(float newWidth, float newHeight)
    {
        Vector3 center = m_imgBackground.transform.localPosition;
        Vector3 origCorner = new Vector3(m_imgBackground.width, m_imgBackground.height, 1f);
        m_initialStartPos.x = center.x - origCorner.x * 0.5f;
        m_initialStartPos.y = center.y + origCorner.y * 0.5f;
        m_initialStartPos.z = center.z;
        m_initialEndPos.x = center.x + origCorner.x * 0.5f;
        m_initialEndPos.y = center.y - origCorner.y * 0.5f;
        m_initialEndPos.z = center.z;
        m_startPos.x = center.x - newWidth * 0.5f;
        m_startPos.y = center.y + newHeight * 0.5f;
        m_startPos.z = center.z;
        m_endPos.x = center.x + newWidth * 0.5f;
        m_endPos.y = center.y - newHeight * 0.5f;
        m_endPos.z = center.z;
        // Width and height are set only after both sets of corners are computed, because
        // origCorner was read from these same properties.
        m_imgBackground.width = (int)(newWidth);
        m_imgBackground.height = (int)newHeight;
        // Buttons and the coin display keep their offset from the bottom-right corner; in the
        // example above, a button at (180,-130) moves to (230,-180).
        Reposition(m_initialEndPos, m_endPos, m_btnBuy);
        Reposition(m_initialEndPos, m_endPos, m_btnBack);
        Reposition(m_initialEndPos, m_endPos, m_btnDrop);
        Reposition(m_initialEndPos, m_endPos, m_btnEquip);
        Reposition(m_initialEndPos, m_endPos, m_btnSell);
        Reposition(m_initialEndPos, m_endPos, m_btnUnequip);
        Reposition(m_initialEndPos, m_endPos, m_btnUse);
        Reposition(m_initialEndPos, m_endPos, m_lblCoins.gameObject);
        Reposition(m_initialEndPos, m_endPos, m_imgCoins);
        // Icon keeps its offset from the top-right corner, built from the right x and the top y.
        Reposition(new Vector3(m_initialEndPos.x, m_initialStartPos.y), new Vector3(m_endPos.x, m_startPos.y), m_icon.RootObject);
        // Title keeps its offset from the top-left corner.
        Reposition(m_initialStartPos, m_startPos, m_title.gameObject);
        // Scroll bar keeps its offset from the midpoint of the right edge; with the centre
        // unchanged that midpoint y stays the same, so only x shifts.
        Reposition(new Vector3(m_initialEndPos.x, (m_initialStartPos.y + m_initialEndPos.y) / 2), new Vector3(m_endPos.x, (m_endPos.y + m_startPos.y) / 2), m_scrollBar);
        // Scroll bar length scales with the height ratio and is then divided by 1.5. Example:
        // height 300 to 450 gives yScale 1.5, so a 200-high bar becomes 200 * 1.5 / 1.5 = 200.
        float yScale = newHeight / origCorner.y;
        UIScrollBar scrollbar = m_scrollBar.GetComponent<UIScrollBar>();
        int height = scrollbar.backgroundWidget.height;
        SetHeightOfScrollBar(height * yScale / 1.5f);
        // Clip region grows by the same width and height change as the background.
        ResizePanel(m_textPanel, m_initialStartPos, m_initialEndPos, m_startPos, m_endPos);
        // Label width follows the new clip width divided by 0.666 and floored; a 200-wide clip
        // gives floor(300.3) = 300.
        m_text.width = (int)Mathf.Floor(m_textPanel.clipRange.z / 0.666f);
        UIScrollView scrollview = m_textPanel.gameObject.GetComponent<UIScrollView>();
        if (scrollview != null)
        {
            // Scroll position is reset so the text starts at the top of the resized panel.
            scrollview.ResetPosition();
        }
    }

    /// <summary>
    /// Gives both the background and the foreground widget of the scroll bar the same height,
    /// truncated to int.
    /// </summary>
    void SetHeightOfScrollBar(float height)
    {
        float offset = 0f;
        UIScrollBar scrollbar = m_scrollBar.GetComponent<UIScrollBar>();
        int TheSize = scrollbar.backgroundWidget.height;
        TheSize = (int)(height - offset);
        scrollbar.backgroundWidget.height = TheSize;
        scrollbar.foregroundWidget.height = TheSize;
    }

    /// <summary>
    /// Changes the panel's clip size by the same amount the popup changed. xModifier is old width
    /// minus new width; yModifier works out to old height minus new height because the end y lies
    /// below the start y. Subtracting them adds the size change. Example: clip (0,0,200,100) with
    /// the popup going from 400x300 to 500x400 gives modifiers -100 and -100, size 300x200, and
    /// centre x = -100 + 300/2 = 50, so the left edge stays at -100. The centre y is not changed,
    /// so the height grows equally up and down.
    /// </summary>
    void ResizePanel(UIPanel panel, Vector3 initialStartPos, Vector3 initialEndPos, Vector3 startPos, Vector3 endPos)
    {
        Vector4 panelClip = panel.baseClipRegion;
        Vector3 origCenter = new Vector3(panelClip.x, panelClip.y, 0f);
        Vector3 origCorner = new Vector3(panelClip.z, panelClip.w, 0f);
        Vector3 origStartPos;
        origStartPos.x = origCenter.x - origCorner.x * 0.5f;
        origStartPos.y = origCenter.y + origCorner.y * 0.5f;
        origStartPos.z = origCenter.z;
        Vector3 origEndPos;
        origEndPos.x = origCenter.x + origCorner.x * 0.5f;
        origEndPos.y = origCenter.y - origCorner.y * 0.5f;
        origEndPos.z = origCenter.z;
        float xModifier = initialEndPos.x - initialStartPos.x - (endPos.x - startPos.x);
        float yModifier = endPos.y - startPos.y - (initialEndPos.y - initialStartPos.y);
        Vector3 corner = new Vector3(origCorner.x - xModifier, origCorner.y - yModifier, 0f);
        Vector3 center = origCenter;
        center.x = origStartPos.x + corner.x / 2;
        panel.baseClipRegion = new Vector4(center.x, center.y, corner.x, corner.y);
        // Panel transform is put back at the origin, so the clip region values alone place the
        // clipped area.
        panel.transform.localPosition = new Vector3(0f, 0f, 0);
    }

    /// <summary>
    /// Moves an object so it keeps its x and y distance from a reference point when that point
    /// moves; z is left as it was. Example: reference x from 200 to 250 with the object at 180
    /// gives a distance of 20, so the object moves to 230.
    /// </summary>
    void Reposition(Vector3 oldbasePos, Vector3 newbasePos, GameObject go)
    {
        Vector3 curPosition = go.transform.localPosition;
        CUtilities.logDebug("Initial position of Game Object " + go.name + " " + curPosition);
        Vector3 fromBaseToNewPos = new Vector3(0, 0, 0);
        fromBaseToNewPos.x = oldbasePos.x - curPosition.x;
        fromBaseToNewPos.y = oldbasePos.y - curPosition.y;
        Vector3 newpos = curPosition;
        newpos.x = newbasePos.x - fromBaseToNewPos.x;
        newpos.y = newbasePos.y - fromBaseToNewPos.y;
        go.transform.localPosition = newpos;
        CUtilities.logDebug("New position : " + newpos);
    }

    /// <summary>
    /// Assembles every stat section in a fixed order, which is the order the lines appear in the
    /// popup. The comparison item is whatever the player has equipped in the template's own slot,
    /// and only when that slot index lies between 0 and SLOT_UNEQUIPABLE; otherwise sections
    /// compare against nothing.
    /// </summary>
    private string getStatsString(CItemTemplate itemTemp)
    {
        string components = String.Empty;

        CItem itemToCompareStats = null;

        CInventory inv = m_game.m_playersInvent;

        if (((int)itemTemp.m_EquipSlot >= 0) && ((int)itemTemp.m_EquipSlot < (int)CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE))
        {
            itemToCompareStats = inv.m_EquipedItems[(int)itemTemp.m_EquipSlot];
        }

        CItemManager masterManager = m_game.m_controller.m_masterItemsManager;

        CItem itemInInventory = null;

        // Concrete item with this server ID from the player's inventory; the charges and
        // restriction sections use it to show per-item values, and use template text when it is
        // null.
        itemInInventory = inv.getItemFromServerID(m_serverID);

        components += addSlot(itemTemp, masterManager);

        // let's add damage type and attack speed info
        components += addWeaponStats(itemTemp, masterManager, itemToCompareStats);

		components += addPrimaryStats(itemTemp, masterManager, itemToCompareStats);

		// and skill stat bonuses
        components += addSkillBonuses(itemTemp, masterManager, itemToCompareStats);

        components += addProcInfo(itemTemp, masterManager);

        components += addCharges(itemTemp, masterManager, itemInInventory);

        components += addAbilityBonuses(itemTemp, masterManager, itemToCompareStats);

        components += addArmourAndResistances(itemTemp, masterManager, itemToCompareStats);

        components += addBonusType(itemTemp, masterManager, itemToCompareStats);

        components += addAvoidenceBonuses(itemTemp, masterManager, itemToCompareStats);

        // restrictions
        components += addRestrictionStats(itemTemp, masterManager, itemInInventory);

        components += addWeight(itemTemp, masterManager, itemToCompareStats);

        return components;
    }

    /// <summary>
    /// Right-hand items first get a one-handed or two-handed line. Then each damage type with a
    /// positive amount and a known name gets a coloured line, compared with the same damage type on
    /// the equipped item. Attack speed gets a line when it is positive.
    /// </summary>
    private string addWeaponStats(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        string components = String.Empty;

        if ((int)itemTemp.m_EquipSlot == (int)CInventory.EQUIP_SLOT.RIGHT_HAND)
        {
            bool twoHanded = false;
            // check if this weapon is two handed
            for (int blockedCount = 0; blockedCount < itemTemp.m_blockedSlots.Count; blockedCount++)
            {
                // Blocking the left hand marks the weapon as two-handed.
                if ((int)itemTemp.m_blockedSlots[blockedCount] == (int)CInventory.EQUIP_SLOT.LEFT_HAND)
                {
                    twoHanded = true;
                }

                int subType = itemTemp.m_subtype;
                // Subtypes in this list also count as two-handed; this check runs inside the
                // blocked-slot loop.
                switch ((ITEM_SUB_TYPE)subType)
                {
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_STAFF:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_BOW:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_SWORD_TWO_HANDED:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_AXE_TWO_HANDED:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_BLUNT_TWO_HANDED:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_BROOM:
                        twoHanded = true;
                        break;
                }
            }

            if (twoHanded == true)
            {
                string twoHStr = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_TWO_HANDED);
                if (twoHStr != null)
                {
                    components += twoHStr + addNewLine();
                }
            }
            else
            {
                string oneHStr = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_ONE_HANDED_DESC);
                if (oneHStr != null)
                {
                    components += oneHStr + addNewLine();
                }
            }
        }

        // Comparison value for the damage lines: stays 0 when nothing is equipped, so each amount
        // is compared against 0.
        int bonus = 0;

        for (int j = 0; j < itemTemp.m_damageTypes.Count; j++)
        {
            DAMAGE_TYPE dType = itemTemp.m_damageTypes[j].m_damageType;

            string dName = m_game.getDamageTypeName(dType);
            int amount = itemTemp.m_damageTypes[j].m_amount;
            if ((amount > 0) && (dName != null))
            {
                if (equippedItem != null)
                {
                    bonus = equippedItem.m_itemTemplate.getDamageOfType((int)dType);
                }

                string bonusString = m_game.getStatTextColour(bonus, amount);

                components += dName + " Damage: " + bonusString + amount + addNewLineAndStopsColour();
            }
        }

        int attackSpeed = itemTemp.getAttackSpeed();
        // this is in ms, smaller is faster
        // this is so that it shows in the right colour by default
        bonus = 9999;
        if (attackSpeed > 0)
        {
            if (equippedItem != null)
            {
                bonus = equippedItem.m_itemTemplate.getAttackSpeed();
            }

            // Arguments are in the reverse order from the damage line (this item first, equipped
            // second), because a smaller attack speed is better. With nothing equipped the
            // comparison is against 9999, so any real speed falls on the better side.
            string bonusString = m_game.getStatTextColour(attackSpeed, bonus);

            components += "Attack Speed: " + bonusString + attackSpeed + addNewLineAndStopsColour();
        }

        return components;
    }

    string addNewLine()
    {
        return "\n";
    }

    /// <summary>
    /// NGUI's [-] tag ends the colour begun by a stat colour string, so the next line starts in the
    /// default colour.
    /// </summary>
    string addNewLineAndStopsColour()
    {
        return "[-]" + "\n";
    }

    /// <summary>
    /// Max charges above 1 show the item's remaining charges when a concrete inventory item exists,
    /// otherwise the template's maximum. Negative max charges show one of two infinite texts. A max
    /// of 0 or 1, or a missing string, gives an empty string.
    /// </summary>
    private string addCharges(CItemTemplate itemTemp, CItemManager itemManager, CItem theItem)
    {
        if (itemTemp.m_maxCharges > 1)
        {
            if (theItem != null)
            {
                string masterStr = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_REMAINING_CHARGES);
                if (masterStr != null)
                {
                    return masterStr + theItem.m_remainingCharges + addNewLine();
                }
            }
            else
            {
                string masterStr = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_MAX_CHARGES);
                if (masterStr != null)
                {
                    return masterStr + itemTemp.m_maxCharges + addNewLine();
                }
            }
        }
        else if (itemTemp.m_maxCharges < 0)
        {
            if (theItem != null)
            {
                string masterStr = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_INFINITE_INV);
                if (masterStr != null)
                {
                    return masterStr + addNewLine();
                }
            }
            else
            {
                string masterStr = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_INFINITE_TEMPLATE);
                if (masterStr != null)
                {
                    return masterStr + addNewLine();
                }
            }
        }

        return String.Empty;
    }

    /// <summary>
    /// Appends bind, no-trade and no-sale warnings in one fixed colour, then a class line for each
    /// allowed class and a line for each stat, gender or level requirement. Each line is coloured
    /// by whether the current player meets it.
    /// </summary>
    private string addRestrictionStats(CItemTemplate itemTemp, CItemManager itemManager, CItem theItem)
    {
        string components = String.Empty;

        if (itemTemp.m_bindOnEquip == true)
        {
            // check if the item itself is bound, because the item template description is non-specific
            if ((theItem != null)  && (theItem.m_bound == true))
            {
                string masterStr = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_ALREADY_BOUND);
                if (masterStr != null)
                {
                    // NGUI colour tag; addNewLineAndStopsColour closes it at the end of the line.
                    components += "[F00000]" + masterStr + addNewLineAndStopsColour();
                }
            }
            else
            {
                string masterStr = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_WILL_BIND); if (masterStr != null)
                {
                    components += "[F00000]" + masterStr + addNewLineAndStopsColour();
                }
            }

        }

        if (itemTemp.m_noTrade == true)
        {
            string masterStr = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_NO_TRADE);
            if (masterStr != null)
            {
                components += "[F00000]" + masterStr + addNewLineAndStopsColour();
            }
        }

        if (itemTemp.m_importantItem == true)
        {
            string masterStr = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_NO_SALE);
            if (masterStr != null)
            {
                components += "[F00000]" + masterStr + addNewLineAndStopsColour();
            }
        }

        for (int j = 0; j < itemTemp.m_classTypes.Count; j++)
        {
            // Each allowed class gets its own line, so an item for several classes lists all of
            // them.
            string cName = m_game.m_controller.GetClassNameManager().GetClassNameForType((CLASS_TYPE)itemTemp.m_classTypes[j]);

            string cNameColour = String.Empty;

            if ((int)m_game.GetPlayer().CharacterData.GetClassType() == (int)itemTemp.m_classTypes[j])
            {
                // The fixed argument pairs (0,1) and (1,0) pick the two opposite colours used for
                // met and unmet requirements here and below.
                cNameColour = m_game.getStatTextColour(0, 1);
            }
            else
            {
                cNameColour = m_game.getStatTextColour(1, 0);
            }

            components += "Class required: " + cNameColour + cName + addNewLineAndStopsColour();
        }

        for (int j = 0; j < itemTemp.m_requirementTypes.Count; j++)
        {
            int stat = 0;

            int reqLevel = itemTemp.m_requirementTypes[j].m_amount;

            GENDER gender = GENDER.GENDER_BOTH;

            switch (itemTemp.m_requirementTypes[j].m_requirementType)
            {
                case REQUIREMENT_TYPE.STRENGTH_REQUIREMENT:
                    stat = m_game.GetPlayer().CharacterData.CharacterDetails.GetStrength();
                    string str1;
                    if (stat >= reqLevel)
                    {
                        str1 = m_game.getStatTextColour(0, 1);
                    }
                    else
                    {
                        // When the requirement is not met, the colour comes from comparing the
                        // required value with the player's stat, not from the fixed unmet pair.
                        str1 = m_game.getStatTextColour(reqLevel, stat);
                    }

					components += "Strength Requirement: " + str1 + reqLevel + addNewLineAndStopsColour();
				break;
                case REQUIREMENT_TYPE.DEXTERITY_REQUIREMENT:
                    stat = m_game.GetPlayer().CharacterData.CharacterDetails.GetDexterity();
                    string str2;
                    if (stat >= reqLevel)
                    {
                        str2 = m_game.getStatTextColour(0, 1);
                    }
                    else
                    {
                        str2 = m_game.getStatTextColour(reqLevel, stat);
                    }

                    components += "Dexterity Requirement: " + str2 + reqLevel + addNewLineAndStopsColour();
                    break;
                case REQUIREMENT_TYPE.FOCUS_REQUIREMENT:
                    stat = m_game.GetPlayer().CharacterData.CharacterDetails.GetFocus();
                    string str3;
                    if (stat >= reqLevel)
                    {
                        str3 = m_game.getStatTextColour(0, 1);
                    }
                    else
                    {
                        str3 = m_game.getStatTextColour(reqLevel, stat);
                    }

                    components += "Focus Requirement: " + str3 + reqLevel + addNewLineAndStopsColour();
                    break;
                case REQUIREMENT_TYPE.VITALITY_REQUIREMENT:
                    stat = m_game.GetPlayer().CharacterData.CharacterDetails.GetVitality();
                    string str4;
                    if (stat >= reqLevel)
                    {
                        str4 = m_game.getStatTextColour(0, 1);
                    }
                    else
                    {
                        str4 = m_game.getStatTextColour(reqLevel, stat);
                    }

                    components += "Vitality Requirement: " + str4 + reqLevel + addNewLineAndStopsColour();
                    break;
                case REQUIREMENT_TYPE.GENDER_REQUIREMENT:
                    // A gender value of 0 means no gender restriction, so no line is written.
                    if (reqLevel == 0)
                    {
                        break;
                    }
                    gender = m_game.GetPlayer().CharacterData.GetAppearance().GetGender();
                    string str5;
                    if ((int)gender == reqLevel)
                    {
                        str5 = m_game.getStatTextColour(0, 1);
                    }
                    else
                    {
                        str5 = m_game.getStatTextColour(1, 0);
                    }

                    // Any gender value other than male is shown as female only.
                    if (reqLevel == (int)GENDER.GENDER_MALE)
                    {
                        components += str5 + "Male only" + addNewLineAndStopsColour();
                    }
                    else
                    {
                        components += str5 + "Female only" + addNewLineAndStopsColour();
                    }

                    break;
                case REQUIREMENT_TYPE.LEVEL_REQUIREMENT:
                    stat = (int)m_game.GetPlayer().CharacterData.m_level;
                    string str6;
                    if (stat >= reqLevel)
                    {
                        str6 = m_game.getStatTextColour(0, 1);
                    }
                    else
                    {
                        str6 = m_game.getStatTextColour(reqLevel, stat);
                    }

                    components += "Level Requirement:  " + str6 + reqLevel + addNewLineAndStopsColour();
                    break;
            }
        }

        return components;
    }

    /// <summary>
    /// A CItem is built from the template only to ask for its equipment slot. The slot line appears
    /// only when that slot is equipable and the template's slot index lies inside SLOT_NAMES'
    /// usable range, 0 up to SLOT_UNEQUIPABLE.
    /// </summary>
    private string addSlot(CItemTemplate itemTemp, CItemManager itemManager)
    {
        CItem item = new CItem(itemTemp);
        CInventory.EQUIP_SLOT es = item.getTemplateEquipmentSlot();
        if (es != CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
        {
            if (((int)itemTemp.m_EquipSlot >= 0) && ((int)itemTemp.m_EquipSlot < (int)CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE))
            {
                return "Slot: " + CInventory.SLOT_NAMES[(int)itemTemp.m_EquipSlot] + addNewLine();
            }
        }

        return String.Empty;
    }

    /// <summary>
    /// Shows armour only when it is positive, coloured against the equipped item's armour, or
    /// against 0 when nothing is equipped.
    /// </summary>
    private string addArmourAndResistances(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        int armour = itemTemp.getArmour();

        if (armour > 0)
        {
            int bonus = 0;
            if (equippedItem != null)
            {
                bonus = equippedItem.m_itemTemplate.getArmour();
            }

            string bonusString = m_game.getStatTextColour(bonus, armour);

            return "Armour: " + bonusString + armour + addNewLineAndStopsColour();
        }
        return String.Empty;
    }

    /// <summary>
    /// Handles two independent skill links: a proc skill (name, chance and energy cost) and a skill
    /// gained while equipped (name only). Each is shown only when its ID is 0 or more, its skill
    /// template exists and its format string exists.
    /// </summary>
    private string addProcInfo(CItemTemplate itemTemp, CItemManager itemManager)
    {
        string components = String.Empty;

        if (itemTemp.m_procSkillID >= 0)
        {
            string masterStr = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_PROC_SKILL_NAME);
            string masterStr2 = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_PROC_SKILL_CHANCE);
            CSkillTemplate skillTemplate = m_game.GetSkillTemplateManager().GetSkillTemplateForID(itemTemp.m_procSkillID);

            String skillName = null;
            int energyCostInt = 0;
            if (skillTemplate != null)
            {
                skillName = skillTemplate.m_name;
                CSkillTemplateLevelComponent skillTemplateLevelComp = skillTemplate.getSkillTemplateLevelComponent(itemTemp.m_procSkillLevel, false);
                if (skillTemplateLevelComp != null)
                {
                    energyCostInt = skillTemplateLevelComp.m_energyCost;
                }
            }

            if ((masterStr != null) && (skillTemplate != null))
            {
                components += CUtilities.CreateFormattedString(masterStr, skillName) + addNewLine();

                if (masterStr2 != null)
                {
                    // The chance is stored as a fraction and shown as a whole percentage,
                    // truncated: 0.255 becomes 25.
                    int procChanceInt = (int)(itemTemp.m_procSkillChance * 100);
                    string string1 = CUtilities.CreateFormattedString(masterStr2, procChanceInt);
                    components += string1 + addNewLine();
                }

                // The energy cost line appears only when the proc skill's level component has a
                // positive cost.
                if (energyCostInt > 0)
                {
                    string string2 = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_PROC_ENERGY_COST);
                    if (string2 != null)
                    {
                        components += CUtilities.CreateFormattedString(string2, energyCostInt) + addNewLine();
                    }
                }
            }
        }

        if (itemTemp.m_equipSkillID >= 0)
        {
            string masterStr = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_GAIN_SKILL_NAME);
            CSkillTemplate skillTemplate = m_game.GetSkillTemplateManager().GetSkillTemplateForID(itemTemp.m_equipSkillID);

            String skillName = String.Empty;

            if (skillTemplate != null)
            {
                skillName = skillTemplate.m_name;
            }
            if ((masterStr != null) && (skillTemplate != null))
            {
                components += CUtilities.CreateFormattedString(masterStr, skillName) + addNewLine();
            }
        }

        

        return components;
    }

    /// <summary>
    /// Arguments are in the reverse order from armour (this item first), because less weight counts
    /// as better, mirroring attack speed.
    /// </summary>
    private string addWeight(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        int weight = itemTemp.getWeight();

        if (weight > 0)
        {
            int bonus = 0;
            if (equippedItem != null)
            {
                bonus = equippedItem.m_itemTemplate.getWeight();
            }

            string bonusString = m_game.getStatTextColour(weight, bonus);

            return "Weight: " + bonusString + weight + addNewLineAndStopsColour();
        }

        return String.Empty;
    }

    /// <summary>
    /// Each non-null bonus is compared with the first bonus of the same type on the equipped item,
    /// or 0 when no such bonus exists. compareBonus is reset on each pass so a match from an
    /// earlier bonus is not carried over.
    /// </summary>
    private string addBonusType(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        string components = string.Empty;
        string uiString = string.Empty;

        int compareBonus = 0;


        for (int i = 0; i < itemTemp.m_bonusTypes.Count; ++i)
        {
            if (itemTemp.m_bonusTypes[i] != null)
            {
                int amount = itemTemp.m_bonusTypes[i].m_amount;
                int bonusType = ((int)itemTemp.m_bonusTypes[i].m_bonusType);
                compareBonus = 0;
                
                if (equippedItem != null)
                {
                    for (int eb = 0; eb < equippedItem.m_itemTemplate.m_bonusTypes.Count; ++eb)
                    {
                        if (equippedItem.m_itemTemplate.m_bonusTypes[eb].m_bonusType == itemTemp.m_bonusTypes[i].m_bonusType)
                        {
                            compareBonus = equippedItem.m_itemTemplate.m_bonusTypes[eb].m_amount;
                            break;
                        }
                    }
                }

                string bonusString = m_game.getStatTextColour(compareBonus, amount);

                uiString = CItemTemplate.SetStringForBonusType(bonusType);

                components += uiString + ": " + bonusString  + amount + addNewLineAndStopsColour();
            }
        }



        return components;
    }

	/// <summary>
	/// Each primary stat bonus becomes one coloured line built from that stat's format string; stat
	/// types outside the four handled cases, and missing format strings, add nothing.
	/// </summary>
	private string addPrimaryStats(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
	{
		string components = String.Empty;
		
		for (int statCount = 0; statCount < itemTemp.m_primaryStatBonuses.Count; statCount++)
		{
			string format = null;
			CPrimaryStatBonusType stat = (CPrimaryStatBonusType)itemTemp.m_primaryStatBonuses[statCount];
			int amount = stat.m_amount;
			
			int equippedItemAmount = 0;
			
			if (equippedItem != null)
			{
				// Comparison uses the equipped item's modifier for the same primary stat.
				equippedItemAmount = equippedItem.m_itemTemplate.GetBaseAttributeModOfType((int)stat.m_statBonus);
			}
			
			string bonusString = String.Empty;
			
			bonusString = m_game.getStatTextColour(equippedItemAmount, amount);
			
			switch (stat.m_statBonus)
			{
			case PRIMARY_STAT_TYPE.PRIMARY_STAT_STRENGTH:
				format = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_STR_MOD);
				if (format != null)
				{
					components += CUtilities.CreateFormattedColouredString(format, bonusString, amount) + addNewLineAndStopsColour();
				}
				break;
			case PRIMARY_STAT_TYPE.PRIMARY_STAT_DEXTERITY:
				format = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_DEX_MOD);
				if (format != null)
				{
					components += CUtilities.CreateFormattedColouredString(format, bonusString, amount) + addNewLineAndStopsColour();
				}
				break;
			case PRIMARY_STAT_TYPE.PRIMARY_STAT_FOCUS:
				format = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_FOC_MOD);
				if (format != null)
				{
					components += CUtilities.CreateFormattedColouredString(format, bonusString, amount) + addNewLineAndStopsColour();
				}
				break;
			case PRIMARY_STAT_TYPE.PRIMARY_STAT_VITALITY:
				format = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_VIT_MOD);
				if (format != null)
				{
					components += CUtilities.CreateFormattedColouredString(format, bonusString, amount) + addNewLineAndStopsColour();
				}
				break;
			default:
				break;
			}
		}
		return components;
	}

    /// <summary>
    /// Each ability bonus is named through the ability description manager and compared with the
    /// equipped item's modifier for that ability. Negative amounts use a separate format string
    /// from zero or positive ones.
    /// </summary>
    private string addAbilityBonuses(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        string components = String.Empty;

        for (int abilityCount = 0; abilityCount < itemTemp.m_abilityBonuses.Count; ++abilityCount)
        {
            CAbilityBonusType cABonusType = (CAbilityBonusType)itemTemp.m_abilityBonuses[abilityCount];
            int type = cABonusType.m_ability_id;
            int amount = cABonusType.m_amount;
            string abilityName = m_game.m_controller.m_AbilityDescManager.getDescription(type);

            int equippedItemAmount = 0;

            if (equippedItem != null)
            {
                equippedItemAmount = equippedItem.m_itemTemplate.GetAbilityModOfType(type);
            }

            string bonusString = m_game.getStatTextColour(equippedItemAmount, amount);

            if (amount < 0)
            {

                string format = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_ABILITY_MOD_NEG);
                if (format != null)
                {
                    components += CUtilities.CreateFormattedColouredString(format, bonusString, abilityName, amount) + addNewLineAndStopsColour();
                }
            }
            else
            {
                string format = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_ABILITY_MOD_POS);
                if (format != null)
                {
                    components += CUtilities.CreateFormattedColouredString(format, bonusString, abilityName, amount) + addNewLineAndStopsColour();
                }
            }
        }

        return components;
    }

    /// <summary>
    /// Bonuses whose skill template cannot be found are left out entirely; the others use a
    /// negative or positive format as with ability bonuses.
    /// </summary>
    private string addSkillBonuses(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        string components = String.Empty;

        for (int skillCount = 0; skillCount < itemTemp.m_skillBonuses.Count; ++skillCount)
        {
            CSkillBonusType skill = (CSkillBonusType)itemTemp.m_skillBonuses[skillCount];
            int skillTemplateID = skill.m_skill_template_id;
            int amount = skill.m_amount;
            CSkillTemplate template = m_game.GetSkillTemplateManager().GetSkillTemplateForID(skillTemplateID);
            string skillName = null;
            
            if (template != null)
            {
                skillName = template.m_name;
            }
            int equippedItemAmount = 0;

            if (equippedItem != null)
            {
                equippedItemAmount = equippedItem.m_itemTemplate.GetSkillModOfType(skillTemplateID);
            }

            string bonusString = m_game.getStatTextColour(equippedItemAmount, amount);

            if (skillName != null)
            {
                if (amount < 0)
                {

                    string format = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_SKILL_LVL_NEG);
                    if (format != null)
                    {
                        components += CUtilities.CreateFormattedColouredString(format, bonusString, skillName, amount) + addNewLineAndStopsColour();
                    }
                }
                else
                {
                    string format = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_SKILL_LVL_POS);
                    if (format != null)
                    {
                        components += CUtilities.CreateFormattedColouredString(format, bonusString, skillName, amount) + addNewLineAndStopsColour();
                    }
                }
            }
        }

        return components;
    }

    /// <summary>
    /// Avoidance bonuses are stored as CAbilityBonusType, so m_ability_id carries the avoidance
    /// type here, and the name comes from the skill template manager's avoidance text instead of
    /// the ability manager.
    /// </summary>
    private string addAvoidenceBonuses(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        string components = String.Empty;

        for (int abilityCount = 0; abilityCount < itemTemp.m_avoidanceBonuses.Count; ++abilityCount)
        {
            CAbilityBonusType cABonusType = (CAbilityBonusType)itemTemp.m_avoidanceBonuses[abilityCount];
            int type = cABonusType.m_ability_id;
            int amount = cABonusType.m_amount;
            string abilityName = m_game.GetSkillTemplateManager().GetAvoidanceTypeText(type);

            int equippedItemAmount = 0;

            if (equippedItem != null)
            {
                equippedItemAmount = equippedItem.m_itemTemplate.GetAvoidanceModOfType(type);
            }

            string bonusString = m_game.getStatTextColour(equippedItemAmount, amount);

            if (amount < 0)
            {

                string format = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_AVOID_MOD_NEG);
                if (format != null)
                {
                    components += CUtilities.CreateFormattedColouredString(format, bonusString, abilityName, amount) + addNewLineAndStopsColour();
                }
            }
            else
            {
                string format = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_AVOID_MOD_POS);
                if (format != null)
                {
                    components += CUtilities.CreateFormattedColouredString(format, bonusString, abilityName, amount) + addNewLineAndStopsColour();
                }
            }
        }

        return components;
    }

    /// <summary>
    /// Each show method turns one button's whole object tree on or off.
    /// </summary>
    internal void showEquip(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnEquip, show);
    }

    internal void showUse(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnUse, show);
    }

    internal void showUnequip(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnUnequip, show);
    }

    internal void showDrop(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnDrop, show);
    }

    internal void showBack(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnBack, show);
    }

    internal void showSell(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnSell, show);
    }

    internal void showBuy(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnBuy, show);
    }

    /// <summary>
    /// Turns the coin label and the coin image on or off together.
    /// </summary>
    internal void showPrice(bool show)
    {
        CUtilities.SetActiveRecursively(m_lblCoins.gameObject, show);
        CUtilities.SetActiveRecursively(m_imgCoins.gameObject, show);
    }

    // handle button click events
    public void ButtonPressed(GameObject button)
    {
        // Each matched button runs its handler action with this popup's server ID and then asks
        // the handler to close the popup; a button that matches none of the fields does nothing.
        if (button == m_btnEquip)
        {
            m_popupHandler.equipSelectedItem(m_serverID);
            m_popupHandler.closePopup();
        }
        else if (button == m_btnUnequip)
        {
            m_popupHandler.unEquipSelectedItem(m_serverID);
            m_popupHandler.closePopup();
        }
        else if (button == m_btnBuy)
        {
            m_popupHandler.buySelectedItem(m_serverID);
            m_popupHandler.closePopup();

        }
        else if (button == m_btnSell)
        {
            m_popupHandler.sellSelectedItem(m_serverID);
            m_popupHandler.closePopup();
        }
        else if (button == m_btnBack)
        {
                m_popupHandler.backToPremiumPopup(m_serverID);
                m_popupHandler.closePopup();
        }
        else if (button == m_btnUse)
        {
            m_popupHandler.useSelectedItem(m_serverID);
            m_popupHandler.closePopup();
        }
        else if (button == m_btnDrop)
        {
            m_popupHandler.dropSelectedItem(m_serverID);
            m_popupHandler.closePopup();
        }
    }



    /// <summary>
    /// Writes the amount as plain text into the coin label; it does not make the price visible,
    /// which showPrice does.
    /// </summary>
    public void SetPrice(int amount)
    {
        if (m_lblCoins != null)
        {
            m_lblCoins.text = amount.ToString();
        }

    }

    /// <summary>
    /// Same panel root as PnlPopup, returned to the button handling code.
    /// </summary>
    public GameObject ButtonContainingObject
    {
        get
        {
            return m_pnlPopup;
        }
    }

    /// <summary>
    /// A press stores the pointer position. A release checks for the close area first, and only
    /// when it misses (or the cross is turned off) moves the popup by the pointer's offset since
    /// the last stored position.
    /// </summary>
    internal void popupPressed(bool down)
    {
        if (!down)
        { // On release
            // Pointer position relative to the popup's top-left corner, built from the background
            // sprite's width and height and the screen size. A press released within 50 units of
            // that corner counts as a click on the closing cross.
            float x = CGame.getPointerPos().x + ((float)m_imgBackground.width - Screen.width) / 2 - m_pnlPopup.transform.localPosition.x;
            float y = m_imgBackground.height - (CGame.getPointerPos().y + ((float)m_imgBackground.height - Screen.height) / 2 - m_pnlPopup.transform.localPosition.y);
            // Close area is the 50 by 50 square at the top-left; x and y both grow away from that
            // corner.
            if ((x < 50) && (y < 50) && m_hasClosingCross)
            {
                m_popupHandler.closePopup();
            }
            else
            {
                if (m_canDrag)
                {
                    // After popupDragged steps, m_cursorDown holds the last drag position, so this
                    // offset covers only movement since the last drag event and the popup is not
                    // moved twice.
                    Vector3 offset = CGame.getPointerPos() - m_cursorDown;
                    m_pnlPopup.transform.localPosition = m_pnlPopup.transform.localPosition + offset;
                }
            }
        }
        else
        { // On hold
            m_cursorDown = CGame.getPointerPos();
        }
    }

    internal void Destroy()
    {
        // Destroys the cloned panel and everything under it; the CItemPopup object remains and
        // still holds references to those destroyed objects.
        GameObject.Destroy(m_pnlPopup);
    }

    /// <summary>
    /// m_cursorDown is used briefly as the delta before being set to the current position. Example:
    /// press at (100,100), drag to (110,105), the popup moves by (10,5) and m_cursorDown becomes
    /// (110,105).
    /// </summary>
    internal void popupDragged()
    {
        if (m_canDrag)
        {
            m_cursorDown = CGame.getPointerPos() - m_cursorDown;
            m_pnlPopup.transform.localPosition = m_pnlPopup.transform.localPosition + m_cursorDown;
            m_cursorDown = CGame.getPointerPos();
        }
    }

    internal void setLayer(int layer)
    {
        // Sets the layer on the panel and all its children, so the whole popup renders and
        // receives input on the same layer.
        CUtilities.SetLayerRecursively(m_pnlPopup, layer);
    }
}
