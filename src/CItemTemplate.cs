using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One item template: one line of TextFiles/item_list.txt, which CItemManager reads after the
/// icon list and the string tables.
///
/// A line is comma separated. The fixed columns come first:
///    0 template id
///    1 equip slot (a CInventory.EQUIP_SLOT value; 20 = cannot be worn)
///    2 subtype (weapon or item kind, as in EQUIP_SUBTYPE / INVENTORY_WEAPON_TYPE)
///    3 model (appearance) id
///    4 icon id for male characters, 5 icon id for female characters (ids of icon_list)
///    6 stackable, 7 binds on equip, 8 important item, 9 no trade (each 0 or 1)
///   10 maximum charges (0 or 1: none shown, -1: infinite)
///   11 armour
///   12 attack speed in ms (0: not a weapon)
///   13 range (decimal)
///   14 weight
///   15 linked skill id (-1: none; an item with a linked skill is usable), 16 its level
///   17 skill gained when worn (-1: none)
///   18 proc skill id (-1: none), 19 its level, 20 its chance (decimal, 0 to 1)
///   21 missile id (-1: none), 22 missile speed (decimal)
/// Then nine counted lists, each a count N followed by its N entries:
///   blocked slots (N slot numbers), class types (N CLASS_TYPE values), then as N pairs of
///   "type,amount": damage types (DAMAGE_TYPE), requirements (REQUIREMENT_TYPE), bonus types
///   (BONUS_TYPE), primary stat bonuses (PRIMARY_STAT_TYPE), ability bonuses (ability id),
///   skill bonuses (skill template id), avoidance bonuses (avoidance id).
/// Then the name (no comma), and last the description, which runs to the end of the line and may
/// hold commas; a literal \n in it becomes a new line.
///
/// Example (a sword: 12 slashing damage, needs level 2, no other lists):
/// 100,0,1,100,1,1,0,0,0,0,0,0,1200,1.5,4,-1,0,-1,-1,0,0,-1,0,0,0,1,1,12,1,5,2,0,0,0,0,0,Short Sword,A plain blade.
/// </summary>
public class CItemTemplate
{
	/// <summary>
	/// Template ids that the code asks for by name.
	/// </summary>
	internal enum ITEM_ID
	{
		HP_RESURRECTION_SCROLL = 21949,
		FICUS_RESURRECTION_SCROLL = 21950,
	}

	/// <summary>
	/// The requirement kinds of m_requirementTypes, under the template's name. They are the values
	/// of REQUIREMENT_TYPE; CLASS_REQUIREMENT is the value after them and never occurs in the
	/// list, as class requirements are kept in m_classTypes.
	/// </summary>
	internal static class REQUIREMENT_TYPE
	{
		public const global::REQUIREMENT_TYPE STRENGTH_REQUIREMENT = global::REQUIREMENT_TYPE.STRENGTH_REQUIREMENT;
		public const global::REQUIREMENT_TYPE DEXTERITY_REQUIREMENT = global::REQUIREMENT_TYPE.DEXTERITY_REQUIREMENT;
		public const global::REQUIREMENT_TYPE FOCUS_REQUIREMENT = global::REQUIREMENT_TYPE.FOCUS_REQUIREMENT;
		public const global::REQUIREMENT_TYPE VITALITY_REQUIREMENT = global::REQUIREMENT_TYPE.VITALITY_REQUIREMENT;
		public const global::REQUIREMENT_TYPE GENDER_REQUIREMENT = global::REQUIREMENT_TYPE.GENDER_REQUIREMENT;
		public const global::REQUIREMENT_TYPE LEVEL_REQUIREMENT = global::REQUIREMENT_TYPE.LEVEL_REQUIREMENT;
		public const global::REQUIREMENT_TYPE CLASS_REQUIREMENT = global::REQUIREMENT_TYPE.LEVEL_REQUIREMENT + 1;
	}

	private CItemManager m_manager;

	private int m_id;
	private string m_name;
	private string m_description;
	private int m_modelID;
	private int m_maleIconID;
	private int m_femaleIconID;
	private string m_maleIconImage;
	private string m_femaleIconImage;
	private int m_armour;
	private int m_attackSpeed;
	private float m_range;
	private int m_weight;

	public CInventory.EQUIP_SLOT m_EquipSlot;
	public int m_subtype;
	public bool m_stackable;
	public bool m_bindOnEquip;
	public bool m_importantItem;
	public bool m_noTrade;
	public int m_maxCharges;
	public int m_skillLinkID;
	public int m_skillLinkLevel;
	public int m_equipSkillID;
	public int m_procSkillID;
	public int m_procSkillLevel;
	public float m_procSkillChance;
	public int m_missileID;
	public double m_missile_speed;

	public List<int> m_blockedSlots = new List<int>();
	public List<int> m_classTypes = new List<int>();
	public List<CDamageType> m_damageTypes = new List<CDamageType>();
	public List<CRequirementType> m_requirementTypes = new List<CRequirementType>();
	public List<CBonusType> m_bonusTypes = new List<CBonusType>();
	public List<CPrimaryStatBonusType> m_primaryStatBonuses = new List<CPrimaryStatBonusType>();
	public List<CAbilityBonusType> m_abilityBonuses = new List<CAbilityBonusType>();
	public List<CSkillBonusType> m_skillBonuses = new List<CSkillBonusType>();
	internal List<CAvoidanceBonusType> m_avoidanceBonuses = new List<CAvoidanceBonusType>();

	/// <summary>
	/// Prices of the shop that is open, set from its reply; 0 until then.
	/// </summary>
	public int m_currentShopBuyPrice;
	public int m_currentShopSellPrice;

	/// <summary>
	/// Parses one line of the item list (layout above). A line that does not follow the layout
	/// throws, as the other list readers do.
	/// </summary>
	internal CItemTemplate(CItemManager manager, CController controller, string line)
	{
		m_manager = manager;

		string[] columns = line.Split(',');
		int column = 0;
		m_id = int.Parse(columns[column++]);
		m_EquipSlot = (CInventory.EQUIP_SLOT)int.Parse(columns[column++]);
		m_subtype = int.Parse(columns[column++]);
		m_modelID = int.Parse(columns[column++]);
		m_maleIconID = int.Parse(columns[column++]);
		m_femaleIconID = int.Parse(columns[column++]);
		m_stackable = int.Parse(columns[column++]) == 1;
		m_bindOnEquip = int.Parse(columns[column++]) == 1;
		m_importantItem = int.Parse(columns[column++]) == 1;
		m_noTrade = int.Parse(columns[column++]) == 1;
		m_maxCharges = int.Parse(columns[column++]);
		m_armour = int.Parse(columns[column++]);
		m_attackSpeed = int.Parse(columns[column++]);
		m_range = float.Parse(columns[column++], System.Globalization.CultureInfo.InvariantCulture);
		m_weight = int.Parse(columns[column++]);
		m_skillLinkID = int.Parse(columns[column++]);
		m_skillLinkLevel = int.Parse(columns[column++]);
		m_equipSkillID = int.Parse(columns[column++]);
		m_procSkillID = int.Parse(columns[column++]);
		m_procSkillLevel = int.Parse(columns[column++]);
		m_procSkillChance = float.Parse(columns[column++], System.Globalization.CultureInfo.InvariantCulture);
		m_missileID = int.Parse(columns[column++]);
		m_missile_speed = double.Parse(columns[column++], System.Globalization.CultureInfo.InvariantCulture);

		int count = int.Parse(columns[column++]);
		for (int i = 0; i < count; i++)
		{
			m_blockedSlots.Add(int.Parse(columns[column++]));
		}
		count = int.Parse(columns[column++]);
		for (int i = 0; i < count; i++)
		{
			m_classTypes.Add(int.Parse(columns[column++]));
		}
		count = int.Parse(columns[column++]);
		for (int i = 0; i < count; i++)
		{
			DAMAGE_TYPE type = (DAMAGE_TYPE)int.Parse(columns[column++]);
			m_damageTypes.Add(new CDamageType(type, int.Parse(columns[column++])));
		}
		count = int.Parse(columns[column++]);
		for (int i = 0; i < count; i++)
		{
			global::REQUIREMENT_TYPE type = (global::REQUIREMENT_TYPE)int.Parse(columns[column++]);
			m_requirementTypes.Add(new CRequirementType(type, int.Parse(columns[column++])));
		}
		count = int.Parse(columns[column++]);
		for (int i = 0; i < count; i++)
		{
			BONUS_TYPE type = (BONUS_TYPE)int.Parse(columns[column++]);
			m_bonusTypes.Add(new CBonusType(type, int.Parse(columns[column++])));
		}
		count = int.Parse(columns[column++]);
		for (int i = 0; i < count; i++)
		{
			PRIMARY_STAT_TYPE type = (PRIMARY_STAT_TYPE)int.Parse(columns[column++]);
			m_primaryStatBonuses.Add(new CPrimaryStatBonusType(type, int.Parse(columns[column++])));
		}
		count = int.Parse(columns[column++]);
		for (int i = 0; i < count; i++)
		{
			int abilityID = int.Parse(columns[column++]);
			m_abilityBonuses.Add(new CAbilityBonusType(abilityID, int.Parse(columns[column++])));
		}
		count = int.Parse(columns[column++]);
		for (int i = 0; i < count; i++)
		{
			int skillID = int.Parse(columns[column++]);
			m_skillBonuses.Add(new CSkillBonusType(skillID, int.Parse(columns[column++])));
		}
		count = int.Parse(columns[column++]);
		for (int i = 0; i < count; i++)
		{
			int avoidanceID = int.Parse(columns[column++]);
			m_avoidanceBonuses.Add(new CAvoidanceBonusType(avoidanceID, int.Parse(columns[column++])));
		}

		m_name = columns[column++];
		// The description is the rest of the line, commas included.
		m_description = string.Join(",", columns, column, columns.Length - column).Replace("\\n", "\n");

		m_currentShopBuyPrice = 0;
		m_currentShopSellPrice = 0;
	}

	internal int GetID()
	{
		return m_id;
	}

	internal string getName()
	{
		return m_name;
	}

	internal string getDescription()
	{
		return m_description;
	}

	internal int GetModelID()
	{
		return m_modelID;
	}

	internal int getArmour()
	{
		return m_armour;
	}

	internal int getAttackSpeed()
	{
		return m_attackSpeed;
	}

	internal float getRange()
	{
		return m_range;
	}

	internal int getWeight()
	{
		return m_weight;
	}

	/// <summary>
	/// An item is used by casting its linked skill, so only an item with one is usable.
	/// </summary>
	internal bool isUsable()
	{
		return m_skillLinkID >= 0;
	}

	/// <summary>
	/// The sum of all damage types.
	/// </summary>
	internal int getDamage()
	{
		int damage = 0;
		for (int i = 0; i < m_damageTypes.Count; i++)
		{
			damage += m_damageTypes[i].m_amount;
		}
		return damage;
	}

	internal int getDamageOfType(int damageType)
	{
		int damage = 0;
		for (int i = 0; i < m_damageTypes.Count; i++)
		{
			if ((int)m_damageTypes[i].m_damageType == damageType)
			{
				damage += m_damageTypes[i].m_amount;
			}
		}
		return damage;
	}

	internal int GetBaseAttributeModOfType(int statType)
	{
		int amount = 0;
		for (int i = 0; i < m_primaryStatBonuses.Count; i++)
		{
			if ((int)m_primaryStatBonuses[i].m_statBonus == statType)
			{
				amount += m_primaryStatBonuses[i].m_amount;
			}
		}
		return amount;
	}

	internal int GetAbilityModOfType(int abilityID)
	{
		int amount = 0;
		for (int i = 0; i < m_abilityBonuses.Count; i++)
		{
			if (m_abilityBonuses[i].m_ability_id == abilityID)
			{
				amount += m_abilityBonuses[i].m_amount;
			}
		}
		return amount;
	}

	internal int GetSkillModOfType(int skillTemplateID)
	{
		int amount = 0;
		for (int i = 0; i < m_skillBonuses.Count; i++)
		{
			if (m_skillBonuses[i].m_skill_template_id == skillTemplateID)
			{
				amount += m_skillBonuses[i].m_amount;
			}
		}
		return amount;
	}

	internal int GetAvoidanceModOfType(int avoidanceID)
	{
		int amount = 0;
		for (int i = 0; i < m_avoidanceBonuses.Count; i++)
		{
			if (m_avoidanceBonuses[i].m_ability_id == avoidanceID)
			{
				amount += m_avoidanceBonuses[i].m_amount;
			}
		}
		return amount;
	}

	/// <summary>
	/// The display text of a bonus type, from the item_pop_bonus_types string table.
	/// </summary>
	internal static string SetStringForBonusType(int bonusType)
	{
		return CItemManager.GetStringForBonusTypeID(bonusType);
	}

	internal void setShopPrices(int buyPrice, int sellPrice)
	{
		m_currentShopBuyPrice = buyPrice;
		m_currentShopSellPrice = sellPrice;
	}

	/// <summary>
	/// The icon image name for a character of this gender, looked up in the manager's icon list
	/// the first time and kept until clearImage. Empty when the icon id is not in the list.
	/// </summary>
	internal string getIconImage(GENDER gender)
	{
		if (gender == GENDER.GENDER_FEMALE)
		{
			if (m_femaleIconImage == null)
			{
				m_femaleIconImage = LookUpIconName(m_femaleIconID);
			}
			return m_femaleIconImage;
		}
		if (m_maleIconImage == null)
		{
			m_maleIconImage = LookUpIconName(m_maleIconID);
		}
		return m_maleIconImage;
	}

	private string LookUpIconName(int iconID)
	{
		CIconTemplate icon = null;
		if (m_manager != null)
		{
			icon = m_manager.getIconTemplate(iconID);
		}
		if (icon == null)
		{
			return string.Empty;
		}
		return icon.m_icon_template_name;
	}

	/// <summary>
	/// Forgets the icon names looked up so far.
	/// </summary>
	internal void clearImage()
	{
		m_maleIconImage = null;
		m_femaleIconImage = null;
	}

	/// <summary>
	/// Whether an item of this template may be put in the given slot: its own slot, or for a
	/// ring any ring slot and for a bracelet either bracelet slot.
	/// </summary>
	internal bool CanBeEquippedInSlot(CInventory.EQUIP_SLOT slot)
	{
		return SlotsAreInterchangeable(m_EquipSlot, slot);
	}

	internal static bool SlotsAreInterchangeable(CInventory.EQUIP_SLOT templateSlot, CInventory.EQUIP_SLOT slot)
	{
		if (templateSlot == slot)
		{
			return templateSlot != CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE;
		}
		if (IsRingSlot(templateSlot) && IsRingSlot(slot))
		{
			return true;
		}
		if (IsBangleSlot(templateSlot) && IsBangleSlot(slot))
		{
			return true;
		}
		return false;
	}

	private static bool IsRingSlot(CInventory.EQUIP_SLOT slot)
	{
		return slot >= CInventory.EQUIP_SLOT.SLOT_RING_R1 && slot <= CInventory.EQUIP_SLOT.SLOT_RING_L2;
	}

	private static bool IsBangleSlot(CInventory.EQUIP_SLOT slot)
	{
		return slot == CInventory.EQUIP_SLOT.SLOT_BANGLE_R || slot == CInventory.EQUIP_SLOT.SLOT_BANGLE_L;
	}
}
