/*
 * Builds and drives a draggable popup that shows one skill's details. The constructor instantiates
 * the pnlSkillPopup prefab under the given parent, fills in its title, icon and description, finds
 * its buttons, and registers itself with the panel's PopupHandler and through
 * CUtilities.SetUpButtonManager. Clicks reach ButtonPressed, for example through
 * SkillPopupButtonHandler.OnClick, and go to the skills page (equip, unequip, close) or to the
 * network manager (buy the next level). The upgrade flow keeps state: Upgrade swaps to a Yes/No
 * confirmation that previews the next level, No restores the earlier view from m_equipable, and
 * Yes sends the purchase. Dragging shares m_cursorDown between popupPressed and popupDragged, so a
 * press must be recorded before the drag deltas mean anything; getStatsString separately builds
 * colour-tagged item stats text from an item template and the player's current equipment.
 */
using System;
using UnityEngine;

class CSkillPopup : IButtonHandler
{

    /// <summary>
    /// Server identifier passed in at construction. It is handed to the skills page on equip and
    /// unequip, used by getStatsString to find the inventory instance, and returned by getIcon.
    /// </summary>
    protected int m_serverID;
    /// <summary>
    /// The skill being shown. Its template supplies the title and description, and its levels drive
    /// the upgrade preview and the purchase request.
    /// </summary>
    protected CSkill m_skill;
    protected CGame m_game;

    protected UILabel m_title;
    protected UILabel m_text;
    /// <summary>
    /// Root of the instantiated prefab. The labels, buttons and icon all live under it, and Destroy
    /// removes the whole hierarchy through it.
    /// </summary>
    protected GameObject m_pnlPopup;
    protected GameObject m_btnEquip;
    protected GameObject m_btnUpgrade;
    protected GameObject m_btnUnequip;
    protected GameObject m_btnYes;
    protected GameObject m_btnNo;
    protected GameObject m_popupScroller;
    /// <summary>
    /// Pointer position at the last press or drag step. Drag movement is measured as the difference
    /// between the current pointer position and this value.
    /// </summary>
    protected Vector3 m_cursorDown = Vector3.zero;
    protected CIcon m_skillIcon;

    private int originalScreenWidth = 480;
    private int originalScreenHeight = 320;

    /// <summary>
    /// Records whether Equip (true) or Unequip (false) was last shown by showEquip, so the No
    /// button can restore the same choice after an upgrade preview hides both.
    /// </summary>
    private bool m_equipable;

    /// <summary>
    /// Order matters here. The panel must be instantiated and parented before any child lookups,
    /// m_text must be found before the icon is built because its font is passed to CIcon, and the
    /// buttons must be found before setDescription and button registration. Every
    /// Find(...).gameObject call throws if the prefab lacks that child.
    /// </summary>
    public CSkillPopup(CGame game, GameObject parent, CSkill skill, float startX, float startY, int serverID, float iconsize)
    {
        CUtilities.logDebug("popup");

        m_game = game;

        GameObject prefab = (GameObject)Resources.Load("Prefabs/pnlSkillPopup");
        m_pnlPopup = (GameObject)GameObject.Instantiate(prefab);
        // Parents the panel, then resets its local position and scale so that it sits at the
        // parent's origin. The z of -50 places it in front of siblings at depth 0.
        m_pnlPopup.transform.parent = parent.transform;
        m_pnlPopup.transform.localPosition = new Vector3(0, 0, -50);
        m_pnlPopup.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        m_pnlPopup.name = "pnlSkillPopup";

        m_serverID = serverID; 
        m_skill = skill;

        CSkillTemplate template = skill.GetTemplate();

        m_title = m_pnlPopup.transform.Find("lblTitle").gameObject.GetComponent<UILabel>();
        m_title.text = template.m_name;

        // The icon filename is looked up by the template's skill ID rather than read from the
        // skill itself.
        string iname = m_game.GetSkillTemplateManager().getSkillIconFilenameForSkillID(template.GetSkillID());
        // Drops the last four characters, which removes a three-letter extension such as
        // "fire.png" becoming "fire". A name shorter than four characters makes Substring throw
        // ArgumentOutOfRangeException.
        iname = iname.Substring(0,iname.Length-4);

        m_text = m_pnlPopup.transform.Find("pnlPopupScroller/lblDetails").gameObject.GetComponent<UILabel>();

        resize();

        // The icon is parented to the panel with a background sprite name, no icon type, and the
        // label's font. The two -1 arguments and the final false are passed straight to CIcon.
        m_skillIcon = new CIcon(null, iname , m_pnlPopup, 
                                "inv_rightboxiconbg", 
                                -1, 
                                -1, 
                                serverID, 
                                ICON_TYPE.NONE, 
                                iconsize, 
                                m_text.font, 
                                false 
                                );

        // NGUI clipRange holds the centre in x,y and the size in z,w. Halving the size gives the
        // offset from the centre to an edge. For example, a 480x320 clip with an iconsize of 40
        // gives (240-60, 160-40) = (180, 120), which places the icon up and to the right of
        // centre, inset from the corner.
        Vector4 clip = m_pnlPopup.GetComponent<UIPanel>().clipRange;
        Vector2 pos = new Vector2(clip.z/2.0f - iconsize*1.5f, clip.w / 2.0f - iconsize*1.0f);
        m_skillIcon.setPosition(pos);

        // Get button Objects
        m_btnEquip = m_pnlPopup.transform.Find("btnEquip").gameObject;
        m_btnUpgrade = m_pnlPopup.transform.Find("btnUpgrade").gameObject;
        m_btnUnequip = m_pnlPopup.transform.Find("btnUnequip").gameObject;
        m_btnYes = m_pnlPopup.transform.Find("btnYes").gameObject;
        m_btnNo = m_pnlPopup.transform.Find("btnNo").gameObject;

        // Gives the PopupHandler on the panel, or on one of its children, a back reference to this
        // popup. That handler is expected to be present in the prefab.
        m_pnlPopup.GetComponentInChildren<PopupHandler>().setSkillPopup(this);

        // The first description shows the skill's compiled level. The upgrade preview later calls
        // the same method with that level plus one.
        setDescription(skill, skill.GetCompiledLevel());

        CUtilities.SetUpButtonManager(this);
        

    }

    /// <summary>
    /// Delegates scaling of the panel to the controller. It runs before the icon is created and the
    /// clip range is read.
    /// </summary>
    private void resize()
    {
        CController.resizeObject(m_pnlPopup);
    }

    /// <summary>
    /// Reports the state last set by showEquip: true when Equip is showing, false when Unequip is
    /// showing.
    /// </summary>
    internal bool getEquipable()
    {
        return m_equipable;
    }

    /// <summary>
    /// Rebuilds the whole details label for the given level, replacing any earlier text. In order,
    /// it appends the template description (using that level's base cast time, or 0 when the level
    /// has no component), an ability line, a primary stat line, an energy cost line and an
    /// avoidance line. Each line ends with a newline except the avoidance line.
    /// </summary>
    internal void setDescription(CSkill skill, int level)
    {
        string text = string.Empty;

        CSkillTemplate template = skill.GetTemplate();

        if( template != null )
        {
            // Compile description
            float castTime = 0;
            // A missing level component is allowed. The cast time then stays 0 for the
            // description.
            CSkillTemplateLevelComponent templateComp = template.getSkillTemplateLevelComponent( level, false );
            if( templateComp != null )
            {
                castTime = templateComp.getBaseCastingTime();
            }
            string desc = template.GetDescription( m_game, level, castTime );

            text += desc + "\n";
                        
        }

        // An ability ID of -1 means no ability line is added. Any other ID is turned into text by
        // the ability description manager.
        if (template.m_abilityID != -1)
        {
            string abilityDesc = m_game.m_controller.m_AbilityDescManager.getDescription(template.m_abilityID); ;
            text += "Ability: " + abilityDesc + "\n";
        }

        // A modifier of -1 skips the stat section. Values that match none of the four named stats,
        // PRIMARY_STAT_NONE included, add nothing.
        if (template.m_primary_stat_modifier != -1)
        {
            switch (template.m_primary_stat_modifier)
            {
                case (int)PRIMARY_STAT_TYPE.PRIMARY_STAT_STRENGTH:
                    text += "Stat: Strength\n";
                    break;
                case (int)PRIMARY_STAT_TYPE.PRIMARY_STAT_DEXTERITY:
                    text += "Stat: Dexterity\n";
                    break;
                case (int)PRIMARY_STAT_TYPE.PRIMARY_STAT_FOCUS:
                    text += "Stat: Focus\n";
                    break;
                case (int)PRIMARY_STAT_TYPE.PRIMARY_STAT_VITALITY:
                    text += "Stat: Vitality\n";
                    break;
                // coverity[dead_error_begin]
                case (int)PRIMARY_STAT_TYPE.PRIMARY_STAT_NONE:   // If the skill modifier is PRIMARY_STAT_NONE, then it is an invalid value.
                default:
                    break;
            }

        }

        // Energy cost is only looked up when the level does not exceed the template's maximum. An
        // upgrade preview past the top level, for example level 6 on a template whose maximum is
        // 5, therefore shows no energy cost. A cost of 0 or less is also left out.
        int temp_tier = level;

        CSkillTemplateLevelComponent level_component = null;
        if (temp_tier <= template.GetMaxLevel())
        {
            level_component = template.getSkillTemplateLevelComponent(temp_tier, false);
        }

        if (level_component != null)
        {
            if (level_component.m_energyCost > 0)
            {
                text += "Energy Cost: " + level_component.m_energyCost + " \n";
            }
        }

        // The avoidance line needs both a format string from the skill template manager and a
        // non-negative avoidance type. The type's text is substituted into that format, and a null
        // in either lookup skips the line.
        string avoidanceString = m_game.GetSkillTemplateManager().GetStringForID(1); //LANG CHANGE
        if( avoidanceString != null && template.m_avoidanceType >= 0)
        {
            string avoidanceDesc = m_game.GetSkillTemplateManager().GetAvoidanceTypeText(template.m_avoidanceType);
            if (avoidanceDesc != null)
            {
                text += CUtilities.CreateFormattedString(avoidanceString, avoidanceDesc);
            }
        }

        // Assigning the label text replaces the previous description rather than appending to it.
        m_text.text = text;
    }


    /// <summary>
    /// Builds a multi-line, colour-tagged stats block for an item template. Values are compared
    /// with whatever the player has equipped in the same slot (currentEquipment) and with the
    /// player's own stats. Any localised string that comes back null skips its line, so the output
    /// only contains lines whose strings resolved.
    /// </summary>
    private string getStatsString(CItemTemplate itemTemp)
    {
        string text = string.Empty;

        int baseStat = 0;

        CItem currentEquipment = null;
        CInventory playerInvent = m_game.m_playersInvent;

        // Only slot indices from 0 to 19 are used to read m_EquipedItems. Outside that range
        // currentEquipment stays null, and every comparison below falls back to its default base
        // value.
        if ((int)itemTemp.m_EquipSlot >= 0 && (int)itemTemp.m_EquipSlot < 20)
        {
            currentEquipment = playerInvent.m_EquipedItems[(int)itemTemp.m_EquipSlot];
        }

        CItemManager itemManager = m_game.m_controller.m_masterItemsManager;

        CItem itemInvent = null;
        // The inventory instance matching m_serverID, if any. When it exists, the charge and bound
        // lines describe that instance; otherwise they describe the template.
        itemInvent = playerInvent.getItemFromServerID(m_serverID);

        // TWO Handed Weapon Handling////////////////////////////////////////////////////////////////////
        // If the slot is the main/right hand
        if ((int)itemTemp.m_EquipSlot == 0)
        {
            bool twoHanded = false;

            for (int i = 0; i < itemTemp.m_blockedSlots.Count; i++)
            {
                if (itemTemp.m_blockedSlots[i] == 5)
                {
                    twoHanded = true;
                }

                // For now any two handed weapon will block the shield slot.
                int subType = itemTemp.m_subtype;
                switch ((ITEM_SUB_TYPE) subType)
                {
                    case (ITEM_SUB_TYPE.ITEM_SUB_TYPE_STAFF):
                    case (ITEM_SUB_TYPE.ITEM_SUB_TYPE_BOW):
                    case (ITEM_SUB_TYPE.ITEM_SUB_TYPE_SWORD_TWO_HANDED):
                    case (ITEM_SUB_TYPE.ITEM_SUB_TYPE_AXE_TWO_HANDED):
                    case (ITEM_SUB_TYPE.ITEM_SUB_TYPE_BLUNT_TWO_HANDED):
                    case(ITEM_SUB_TYPE.ITEM_SUB_TYPE_BROOM):
                        twoHanded = true;
                        break;
                    // coverity[dead_error_begin]
                    default:
                        break;

                }
            }            

            if (twoHanded)
            {
                string twoHandedString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_TWO_HANDED);
                if (twoHandedString != null)
                {
                    text += twoHandedString + "\n";
                }
            }else
            {
                string oneHandedString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_ONE_HANDED_DESC);
                if (oneHandedString != null)
                {
                    text += oneHandedString + "\n";
                }
            }
        }
        ///////////////////////////////////////////////////////////////////////////////////////////


        //Charges
        if (itemTemp.m_maxCharges > 1)
        {
            if (itemInvent != null)
            {
                string chargesRemain = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_REMAINING_CHARGES);
                if (chargesRemain != null)
                {
                    string chargeString = chargesRemain + itemInvent.m_remainingCharges;
                    text += chargeString + "\n";
                }
            }
            else
            {
                string maxCharges = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_MAX_CHARGES);
                if (maxCharges != null)
                {
                    string chargeString = maxCharges + itemTemp.m_maxCharges;
                    text += chargeString + "\n";
                }
            }
        }
        else if (itemTemp.m_maxCharges < 0)
        {
            if (itemInvent != null)
            {
                string infiniteUses = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_INFINITE_INV);
                if (infiniteUses != null)
                {
                    text += infiniteUses + "\n";
                }
            }
            else
            {
                string infiniteTemplate = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_INFINITE_TEMPLATE);
                if (infiniteTemplate != null)
                {
                    text += infiniteTemplate + "\n";
                }
            }
        }


        //Bound
        if (itemTemp.m_bindOnEquip)
        {
            if (itemInvent != null && itemInvent.m_bound)
            {
                string boundString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_ALREADY_BOUND);
                if (boundString != null)
                {
                    text += "[F00000]" + boundString + "[-]\n";
                }
            }
            else
            { 
                string notboundString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_WILL_BIND);
                if (notboundString != null)
                {
                    text += "[F00000]" + notboundString + "[-]\n";
                }
            }
        }

        //Flags
        if (itemTemp.m_noTrade)
        {
            string noTrade = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_NO_TRADE);
            if (noTrade != null)
            {
                text += "[F00000]" + noTrade + "[-]\n";
            }
        }

        if (itemTemp.m_importantItem)
        {
            string noSale = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_NO_SALE);
            if (noSale != null)
            {
                text += "[F00000]" + noSale + "[-]\n";
            }
        }



        // A temporary CItem is built only to ask for its template equipment slot. The same 0 to 19
        // bounds guard the SLOT_NAMES lookup.
        if (new CItem(itemTemp).getTemplateEquipmentSlot() != CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE
            && (int)itemTemp.m_EquipSlot >= 0 &&
            (int)itemTemp.m_EquipSlot < 20)
        {
            text += "Slot: " + CInventory.SLOT_NAMES[(int)itemTemp.m_EquipSlot] + "\n";
        }

        //Damage
        for (int i = 0; i < itemTemp.m_damageTypes.Count; i++)
        {
            DAMAGE_TYPE type = itemTemp.m_damageTypes[i].m_damageType;
            // Get the template string
            string tempString = m_game.getDamageTypeName(type);
            int amount = itemTemp.m_damageTypes[i].m_amount;

            if (amount > 0 && tempString != null)
            {
                if (currentEquipment != null)
                {
                    baseStat = currentEquipment.m_itemTemplate.getDamageOfType((int)type);
                }
                string damageDesc = m_game.getStatTextColour(baseStat, amount);
                text += tempString + " Damage: " + damageDesc + amount + "[-]\n";
            }
        }
                
        //Attack Speed
        int attackSpeed = itemTemp.getAttackSpeed();
        // When nothing is equipped, the comparison base for attack speed is 9999. The arguments to
        // getStatTextColour are in the opposite order from damage and armour, so the comparison
        // runs the other way.
        baseStat = 9999;
        if (attackSpeed > 0)
        {
            if (currentEquipment != null)
            {
                baseStat = currentEquipment.m_itemTemplate.getAttackSpeed();
            }

            string attackDesc = m_game.getStatTextColour(attackSpeed, baseStat);
            text += "Attack Speed: " + attackDesc + attackSpeed + "[-]\n";   
        }

        //Armour
        int Armour = itemTemp.getArmour();
        // Armour compares the equipped item's armour with this item's armour in the same argument
        // order as damage. A base of 0 is used when nothing is equipped.
        baseStat = 0;
        if (Armour > 0)
        {
            if (currentEquipment != null)
            {
                baseStat = currentEquipment.m_itemTemplate.getArmour();
            }
            string armourDesc = m_game.getStatTextColour(baseStat, Armour);
            text += "Armour: " + armourDesc + Armour + "[-]\n";
        }

        //Proc Skill
        if (itemTemp.m_procSkillID >= 0)
        {
            string skillName = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_PROC_SKILL_NAME);
            string chanceString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_PROC_SKILL_CHANCE);

            CSkillTemplate tempSkill = m_game.GetSkillTemplateManager().GetSkillTemplateForID(itemTemp.m_procSkillID);
            
            string skillNameString = null;
            int skillEnergyCost = 0;
            if (tempSkill != null)
            {
                skillNameString = tempSkill.m_name;
                CSkillTemplateLevelComponent tempSkillLevelComp = tempSkill.getSkillTemplateLevelComponent(itemTemp.m_procSkillLevel, false);
                if (tempSkillLevelComp != null)
                    skillEnergyCost = tempSkillLevelComp.m_energyCost;
            }

            if (skillName != null && tempSkill != null)
            {
                text += skillName + "\n";
                if (chanceString != null)
                {
                    // The chance is stored as a fraction and shown as a truncated whole
                    // percentage. For example, 0.125 gives 12.5, which becomes 12.
                    int chance = (int)(itemTemp.m_procSkillChance*100f);
                    string final = CUtilities.CreateFormattedString(chanceString, chance);
                    text += final + "\n"; 
                }

                if (skillEnergyCost > 0)
                {
                    string proc_cost = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_PROC_ENERGY_COST);
                    if (proc_cost != null)
                    {
                        text += CUtilities.CreateFormattedString(proc_cost, skillEnergyCost) + "\n";
                    }
                }

            }
        }

        //Equip Skill
        if (itemTemp.m_equipSkillID >= 0)
        {
            string gainSkillText = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_GAIN_SKILL_NAME);

            CSkillTemplate tempGainSkill = m_game.GetSkillTemplateManager().GetSkillTemplateForID(itemTemp.m_equipSkillID);

            string tempGainSkillNameString = null;
            if (tempGainSkill != null)
            {
                tempGainSkillNameString = tempGainSkill.m_name;
            }

            if (gainSkillText != null && tempGainSkill != null)
            {
                text += CUtilities.CreateFormattedString(gainSkillText, tempGainSkillNameString) + "\n";
            }
        }




        //Weight
        int Weight = itemTemp.getWeight();
        baseStat = 0;
        if (Weight > 0)
        {
            if (currentEquipment != null)
            {
                baseStat = currentEquipment.m_itemTemplate.getWeight();
            }
            string weightDesc = m_game.getStatTextColour(Weight, baseStat);
            text += "Weight: " + weightDesc + Weight + "[-]\n";
        }


        // Each stat or level requirement is shown with the neutral colour from
        // getStatTextColour(0, 0) when the player meets it. When the player does not meet it, the
        // colour comes from (requirement, player value). For example, a Strength requirement of 12
        // with a player Strength of 10 is coloured from (12, 10).
        for (int i = 0; i < itemTemp.m_requirementTypes.Count; i++)
        {
            int playerStat = 0;
            int itemRequirement = itemTemp.m_requirementTypes[i].m_amount;
            GENDER gender = GENDER.GENDER_BOTH;

            switch (itemTemp.m_requirementTypes[i].m_requirementType)
            {
                case CItemTemplate.REQUIREMENT_TYPE.STRENGTH_REQUIREMENT:
                    playerStat = m_game.GetPlayer().CharacterData.CharacterDetails.GetStrength();

                    string strDesc = null;

                    if (playerStat >= itemRequirement)
                    {
                        strDesc = m_game.getStatTextColour(0, 0);
                    }
                    else
                    {
                        strDesc = m_game.getStatTextColour(itemRequirement, playerStat);
                    }

                    text += "Strength Requirement: " + strDesc + itemRequirement + "[-]\n";
                    break;
                case CItemTemplate.REQUIREMENT_TYPE.DEXTERITY_REQUIREMENT:
                    playerStat = m_game.GetPlayer().CharacterData.CharacterDetails.GetDexterity();

                    string dexDesc = null;

                    if (playerStat >= itemRequirement)
                    {
                        dexDesc = m_game.getStatTextColour(0, 0);
                    }
                    else
                    {
                        dexDesc = m_game.getStatTextColour(itemRequirement, playerStat);
                    }

                    text += "Dexterity Requirement: " + dexDesc + itemRequirement + "[-]\n";
                    break;
                case CItemTemplate.REQUIREMENT_TYPE.FOCUS_REQUIREMENT:
                    playerStat = m_game.GetPlayer().CharacterData.CharacterDetails.GetFocus();

                    string focDesc = null;

                    if (playerStat >= itemRequirement)
                    {
                        focDesc = m_game.getStatTextColour(0, 0);
                    }
                    else
                    {
                        focDesc = m_game.getStatTextColour(itemRequirement, playerStat);
                    }

                    text += "Focus Requirement: " + focDesc + itemRequirement + "[-]\n";
                    break;
                case CItemTemplate.REQUIREMENT_TYPE.VITALITY_REQUIREMENT:
                    playerStat = m_game.GetPlayer().CharacterData.CharacterDetails.GetVitality();

                    string vitDesc = null;

                    if (playerStat >= itemRequirement)
                    {
                        vitDesc = m_game.getStatTextColour(0, 0);
                    }
                    else
                    {
                        vitDesc = m_game.getStatTextColour(itemRequirement, playerStat);
                    }

                    text += "Vitality Requirement: " + vitDesc + itemRequirement + "[-]\n";
                    break;
                case (CItemTemplate.REQUIREMENT_TYPE.GENDER_REQUIREMENT):
                    // A gender requirement of 0 adds nothing. Otherwise the requirement is
                    // compared with the player's gender as an integer: 1 prints "Male only" and
                    // any other value prints "Female only". A mismatch is coloured from (1, 0).
                    if (itemRequirement == 0)    // gender both
                    {
                        break;
                    }
                    gender = m_game.GetPlayer().CharacterData.GetAppearance().GetGender();
                    string genDesc;
                    if ((int)gender == itemRequirement)
                        genDesc = m_game.getStatTextColour(0, 0);
                    else
                        genDesc = m_game.getStatTextColour(1, 0);

                    if (itemRequirement == 1)
                    {
                        text += genDesc + "Male only[-]\n";
                    }
                    else
                    {
                        text += genDesc + "Female only[-]\n";
                    }
                    
                    break;
                case CItemTemplate.REQUIREMENT_TYPE.LEVEL_REQUIREMENT:
                    playerStat = (int) m_game.GetPlayer().CharacterData.m_level;

                    string lvlDesc = null;

                    if (playerStat >= itemRequirement)
                    {
                        lvlDesc = m_game.getStatTextColour(0, 0);
                    }
                    else
                    {
                        lvlDesc = m_game.getStatTextColour(itemRequirement, playerStat);
                    }

                    text += "Level Requirement:  " + lvlDesc + itemRequirement + "[-]\n";
                    break;
                // coverity[dead_error_begin]
                case (CItemTemplate.REQUIREMENT_TYPE.CLASS_REQUIREMENT):  // This isn't needed because class requirements are handled in a different way 
                default:
                    break;
            }
        }

        string statString = string.Empty;

        // Null bonus entries and entries with an amount of 0 are skipped. Every other entry prints
        // the bonus type's name and amount with no colour tag.
        for (int i = 0; i < itemTemp.m_bonusTypes.Count; i++)
        {
            if (itemTemp.m_bonusTypes[i] != null)
            {
                int amount = itemTemp.m_bonusTypes[i].m_amount;
                int bonus = (int)(itemTemp.m_bonusTypes[i].m_bonusType);

                if (amount != 0)
                {
                    statString = CItemTemplate.SetStringForBonusType(bonus);
                    text += statString + ": " + amount + "\n"; 
                }
            }
        }

        // Every listed class gets its own "Class required" line. The line uses the neutral colour
        // when it matches the player's class and the (1, 0) colour otherwise.
        for (int i = 0; i < itemTemp.m_classTypes.Count; i++)
        {
            string className = m_game.m_controller.GetClassNameManager().GetClassNameForType((CLASS_TYPE)itemTemp.m_classTypes[i]);
            string classDesc = string.Empty;
            if ((int)m_game.GetPlayer().CharacterData.GetClassType()  == itemTemp.m_classTypes[i])
            {
                classDesc = m_game.getStatTextColour(0, 0);
            }
            else
            {
                classDesc = m_game.getStatTextColour(1, 0);
            }
            
            text += "Class required: " + classDesc + className + "[-]\n";
        }


        // Primary Stat Bonuses
        for (int i = 0; i < itemTemp.m_primaryStatBonuses.Count; i++)
        {
            string type_name = null;
            CPrimaryStatBonusType bonusType = itemTemp.m_primaryStatBonuses[i];
            int bonusAmt = bonusType.m_amount;

            int currentBonusAmt = 0;
            if (currentEquipment != null)
            {
                currentBonusAmt = currentEquipment.m_itemTemplate.GetBaseAttributeModOfType( (int)bonusType.m_statBonus);
            }

            string bonusTypeDesc = string.Empty;
            bonusTypeDesc = m_game.getStatTextColour(currentBonusAmt, bonusAmt);

            switch (bonusType.m_statBonus)
            {
                case PRIMARY_STAT_TYPE.PRIMARY_STAT_STRENGTH:
                    type_name = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_STR_MOD);
                    if (type_name != null)
                    {
                        text += bonusTypeDesc + CUtilities.CreateFormattedString(type_name, bonusAmt) + "[-]\n";
                    }
                    break;
                case PRIMARY_STAT_TYPE.PRIMARY_STAT_DEXTERITY:
                    type_name = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_DEX_MOD);
                    if (type_name != null)
                    {
                        text += bonusTypeDesc + CUtilities.CreateFormattedString(type_name, bonusAmt) + "[-]\n";
                    }
                    break;
                case PRIMARY_STAT_TYPE.PRIMARY_STAT_FOCUS:
                    type_name = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_FOC_MOD);
                    if (type_name != null)
                    {
                        text += bonusTypeDesc + CUtilities.CreateFormattedString(type_name, bonusAmt) + "[-]\n";
                    }
                    break;
                case PRIMARY_STAT_TYPE.PRIMARY_STAT_VITALITY:
                    type_name = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_VIT_MOD);
                    if (type_name != null)
                    {
                        text += bonusTypeDesc + CUtilities.CreateFormattedString(type_name, bonusAmt) + "[-]\n";
                    }
                    break;
                // coverity[dead_error_begin]
                case PRIMARY_STAT_TYPE.PRIMARY_STAT_NONE:
                default:
                    break;
            }
        }


        // Ability Bonuses
        for (int i = 0; i < itemTemp.m_abilityBonuses.Count; i++)
        {
            CAbilityBonusType bonusType = itemTemp.m_abilityBonuses[i];
            int ability_id = bonusType.m_ability_id;
            int bonusAmt = bonusType.m_amount;
            string ability_desc = m_game.m_controller.m_AbilityDescManager.getDescription(ability_id);

            int currentBonusAmt = 0;
            if (currentEquipment != null)
            {
                currentBonusAmt = currentEquipment.m_itemTemplate.GetAbilityModOfType(ability_id);
            }

            string bonusTypeDesc = m_game.getStatTextColour(currentBonusAmt, bonusAmt);


            if (bonusAmt < 0)
            {
                // Ability
                string abilityBonusString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_ABILITY_MOD_NEG);
                if (abilityBonusString != null)
                {
                    text += bonusTypeDesc + CUtilities.CreateFormattedString(abilityBonusString, ability_desc, bonusAmt) + "[-]\n";
                }
            }else
            {
                string abilityBonusString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_ABILITY_MOD_POS);
                if (abilityBonusString != null)
                {
                    text += bonusTypeDesc + CUtilities.CreateFormattedString(abilityBonusString, ability_desc, bonusAmt) + "[-]\n";
                }
            }
        }


        // skill Bonuses
        for (int i = 0; i < itemTemp.m_skillBonuses.Count; i++)
        {
            CSkillBonusType bonusType = itemTemp.m_skillBonuses[i];
            int skill_id = bonusType.m_skill_template_id;
            int bonusAmt = bonusType.m_amount;
            CSkillTemplate skillTemplate = m_game.GetSkillTemplateManager().GetSkillTemplateForID(skill_id);

            string skillName = null;
            if (skillTemplate != null)
            {
                skillName = skillTemplate.m_name;
            }

            int currentBonusAmt = 0;
            if (currentEquipment != null)
            {
                currentBonusAmt = currentEquipment.m_itemTemplate.GetSkillModOfType(skill_id);
            }

            string bonusTypeDesc = m_game.getStatTextColour(currentBonusAmt, bonusAmt);

            // A skill bonus whose template cannot be found is left out entirely. Ability and
            // avoidance bonuses are printed even when their name lookup returns null.
            if (skillName != null)
            {
                if (bonusAmt < 0)
                {
                    string skillBonusString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_SKILL_LVL_NEG);
                    if (skillBonusString != null)
                    {
                        text += bonusTypeDesc + CUtilities.CreateFormattedString(skillBonusString, skillName, bonusAmt) + "[-]\n";
                    }
                }
                else
                {
                    string abilityBonusString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_SKILL_LVL_POS);
                    if (abilityBonusString != null)
                    {
                        text += bonusTypeDesc + CUtilities.CreateFormattedString(abilityBonusString, skillName, bonusAmt) + "[-]\n";
                    }
                }
            }
            

        }


        // avoidance Bonuses
        for (int i = 0; i < itemTemp.m_avoidanceBonuses.Count; i++)
        {
            CAvoidanceBonusType bonusType = itemTemp.m_avoidanceBonuses[i];
            int avoidance_id = bonusType.m_ability_id;
            int bonusAmt = bonusType.m_amount;
            
            string skillName = m_game.GetSkillTemplateManager().GetAvoidanceTypeText(avoidance_id);
            

            int currentBonusAmt = 0;
            if (currentEquipment != null)
            {
                currentBonusAmt = currentEquipment.m_itemTemplate.GetAvoidanceModOfType(avoidance_id);
            }

            string bonusTypeDesc = m_game.getStatTextColour(currentBonusAmt, bonusAmt);

            if (bonusAmt < 0)
            {
                string skillBonusString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_AVOID_MOD_NEG);
                if (skillBonusString != null)
                {
                    text += bonusTypeDesc + CUtilities.CreateFormattedString(skillBonusString, skillName, bonusAmt) + "[-]\n";
                }
            }
            else
            {
                string abilityBonusString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_AVOID_MOD_POS);
                if (abilityBonusString != null)
                {
                    text += bonusTypeDesc + CUtilities.CreateFormattedString(abilityBonusString, skillName, bonusAmt) + "[-]\n";
                }
            }


        }

        return text;
    }

    /// <summary>
    /// Equip and Unequip are always set to opposite states. The choice is stored so that the No
    /// button can restore it after an upgrade preview.
    /// </summary>
    internal void showEquip(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnEquip, show);
        CUtilities.SetActiveRecursively(m_btnUnequip, !show);
        m_equipable = show;
    }
    internal void showUpgrade(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnUpgrade, show);
    }

    internal void showYes(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnYes, show);
    }

    internal void showNo(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnNo, show);
    }


    /// <summary>
    /// A press records the pointer position. On release, offsets are measured against the
    /// "SlicedSprite (popup)" sprite, and both being under 50 closes the popup through the skills
    /// page. For example, with a 480x320 screen, a sprite scale of (300, 200), the panel at the
    /// origin and a release at (80, 250), x is 80-90-0 = -10 and y is 200-(250-60-0) = 10, so the
    /// popup closes. Otherwise the remaining drag delta since m_cursorDown is applied.
    /// </summary>
    internal void popupPressed(bool down)
    {
        
        if (!down)
        {
            // Throws NullReferenceException if no object with this exact name exists in the scene.
            GameObject popup = GameObject.Find("SlicedSprite (popup)");
            float withinXbounds = CGame.getPointerPos().x + ((popup.transform.localScale.x - Screen.width) / 2) - m_pnlPopup.transform.localPosition.x;
            float withinYbounds = popup.transform.localScale.y - (CGame.getPointerPos().y + ((popup.transform.localScale.y - Screen.height) / 2) - m_pnlPopup.transform.localPosition.y);
            
            if (withinXbounds < 50 && withinYbounds < 50)
            {
                m_game.m_UI_SkillsPage.closePopup();
            }
            else
            {
                Vector3 direction = CGame.getPointerPos() - m_cursorDown;
                m_pnlPopup.transform.localPosition = m_pnlPopup.transform.localPosition + direction;
            }
        }
        else
        {
            m_cursorDown = CGame.getPointerPos();
        }

    }

    /// <summary>
    /// Destroys the panel hierarchy, and the icon with it since it was parented under the panel.
    /// This object can still be called afterwards, but its GameObject references will then compare
    /// equal to null.
    /// </summary>
    internal void Destroy()
    {
        GameObject.Destroy(m_pnlPopup);
    }
    

    /// <summary>
    /// Moves the panel by the pointer's movement since the last press or drag step, then re-bases
    /// m_cursorDown so that the next call only applies new movement.
    /// </summary>
    internal void popupDragged()
    {
        Vector3 direction = CGame.getPointerPos() - m_cursorDown;
        m_pnlPopup.transform.localPosition = m_pnlPopup.transform.localPosition + direction;

        m_cursorDown = CGame.getPointerPos();
    }

    /// <summary>
    /// Applies the layer to the panel and to all of its descendants.
    /// </summary>
    internal void setLayer(int layer)
    {
        SetLayerRecursively(m_pnlPopup, layer);
    }

    /// <summary>
    /// Walks the hierarchy depth-first, setting the parent before its children. A null object or
    /// child is skipped rather than treated as an error.
    /// </summary>
    private void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    internal void showUpgradeLabel(bool show)
    {
        CUtilities.SetActiveRecursively(m_pnlPopup.transform.Find("lblUpgradeSkill").gameObject, show);
    }
    internal void showIcon(bool show)
    {
        m_skillIcon.SetActive(show);
    }

    /// <summary>
    /// Used to restart the prefab if it ever needs to be reused
    /// </summary>
    internal void restart()
    {
        showNo(false);
        showUpgradeLabel(false);
        showYes(false);
        showUpgrade(false);
        showIcon(false);
    }
    /// <summary>
    /// Returns the server ID the popup was created with.
    /// </summary>
    internal int getIcon()
    {
        return m_serverID;
    }


    /// <summary>
    /// Exposes the panel root as the object that contains this handler's buttons.
    /// </summary>
    public GameObject ButtonContainingObject {
        get { return m_pnlPopup;}
    }

    /// <summary>
    /// Identifies the clicked button by reference against the stored button objects. A button that
    /// matches none of them is ignored.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        if (button == m_btnEquip)
        {
            m_game.m_UI_SkillsPage.equipSelectedItem(m_serverID);
            m_game.m_UI_SkillsPage.closePopup();
        }
        else if (button == m_btnUnequip)
        {
            m_game.m_UI_SkillsPage.unEquipSelectedItem(m_serverID);
            m_game.m_UI_SkillsPage.closePopup();
        }
        else if (button == m_btnUpgrade)
        {
            CUtilities.SetActiveRecursively(m_btnEquip, false);
            CUtilities.SetActiveRecursively(m_btnUnequip, false);
            showNo(true);
            showUpgradeLabel(true);
            showIcon(false);
            showYes(true);
            showUpgrade(false);

            setDescription(m_skill, m_skill.GetCompiledLevel() + 1);
        }
        else if (button == m_btnNo)
        {
            CUtilities.SetActiveRecursively(m_btnEquip, m_equipable);
            CUtilities.SetActiveRecursively(m_btnUnequip, !m_equipable);
            showNo(false);
            showUpgradeLabel(false);
            showIcon(true);
            showYes(false);
            showUpgrade(true);

            setDescription(m_skill, m_skill.GetCompiledLevel());
        }
            
        else if (button == m_btnYes)
        {
            int serverLevel = m_skill.m_Level;
            serverLevel += 1;

            m_game.m_controller.m_networkManager.SendBuySkillMessage(m_skill.GetTemplate().GetSkillID(), serverLevel);
        }

    }
}

/// <summary>
/// Unity component placed on the popup's buttons that forwards each click to the owning
/// CSkillPopup.
/// </summary>
public class SkillPopupButtonHandler : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before the first click. If it is null, OnClick throws
    /// NullReferenceException.
    /// </summary>
    internal CSkillPopup m_SkillPopup;

	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    /// <summary>
    /// NGUI sends OnClick to the clicked object. The object passes itself in so that ButtonPressed
    /// can match it by reference against the stored buttons.
    /// </summary>
    void OnClick()
    {
        m_SkillPopup.ButtonPressed(gameObject);
    }
}
