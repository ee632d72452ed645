using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Everything the client knows about one character, the player's, another player's or a mob's:
/// who it is (server id, name, clan, class, race, level, zone, PVP), its appearance, its numbers
/// (CCharacterDetails), its inventory with the worn items, its abilities and avoidances, and the
/// height values that place its name and model.
/// </summary>
internal class CCharacterData
{
	/// <summary>
	/// Whether a mob's name is shown over it; the mob template list gives the value.
	/// </summary>
	internal enum DISPLAY_NAME_TYPE
	{
		DNT_ALWAYS_ON = 0,
		DNT_ALWAYS_OFF = 1,
	}

	/// <summary>
	/// The name of a character that has not been named yet.
	/// </summary>
	internal static readonly string DEFAULT_NAME = string.Empty;

	/// <summary>
	/// The sound race of player characters, as the full character read sets it.
	/// </summary>
	private const int PLAYER_MOB_RACE = 20;

	internal uint m_ServerCharacter_id;
	internal uint m_level;
	internal uint m_zone_id;
	internal CLASS_TYPE m_classType;
	internal int m_pvpLevel;
	internal int m_pvpRating;
	/// <summary>
	/// The race whose sounds the character uses.
	/// </summary>
	internal int m_mobRace;
	internal float m_baseHeight;
	/// <summary>
	/// A mob's rank, shown over its name; empty when it has none.
	/// </summary>
	internal string m_characterProfession;
	/// <summary>
	/// A mob's number of stars.
	/// </summary>
	internal int m_powerLevel;
	internal List<CAbilityListItem> m_abilityList = new List<CAbilityListItem>();
	internal List<CAvoidanceType> m_avoidanceList = new List<CAvoidanceType>();

	private string m_name;
	private string m_clanName;
	private DISPLAY_NAME_TYPE m_nameType;
	private float m_characterYOffset;
	private float m_currentYOffset;
	private CCharacterAppearanceData m_appearance = new CCharacterAppearanceData();
	private CCharacterDetails m_details = new CCharacterDetails();
	private CInventory m_inventory = new CInventory();

	internal CCharacterData()
	{
		m_name = DEFAULT_NAME;
		m_clanName = string.Empty;
		m_characterProfession = string.Empty;
		m_nameType = DISPLAY_NAME_TYPE.DNT_ALWAYS_ON;
		m_baseHeight = 1.8f;
	}

	/// <summary>
	/// The data of another player, from the server's short record of it. Its worn items are
	/// appearance-only items made from the record's template ids.
	/// </summary>
	internal CCharacterData(CController controller, CBasicPC basicPC) : this()
	{
		m_ServerCharacter_id = (uint)basicPC.m_serverID;
		m_name = basicPC.m_name;
		m_clanName = basicPC.m_clanName;
		m_zone_id = (uint)basicPC.m_zoneID;
		m_level = (uint)basicPC.m_level;
		m_classType = basicPC.m_classType;
		m_pvpLevel = basicPC.m_pvpLevel;
		m_pvpRating = basicPC.m_pvpRating;
		m_mobRace = PLAYER_MOB_RACE;

		m_appearance.SetRaceID((RACE_TYPE)basicPC.m_raceID);
		m_appearance.SetGender(basicPC.m_gender);
		m_appearance.SetRigID(basicPC.m_gender == GENDER.GENDER_FEMALE ? 2 : 0);
		m_appearance.SetScale(basicPC.m_scale);
		m_appearance.SetFaceID(basicPC.m_faceID);
		m_appearance.SetSkinID(basicPC.m_skinID);
		m_appearance.SetSkinColourID(basicPC.m_skinColourID);
		m_appearance.SetHairID(basicPC.m_hairID);
		m_appearance.SetHairColour(basicPC.m_hairColourID);
		m_appearance.SetFaceAccessoryID(basicPC.m_faceAccessoryID);
		m_appearance.SetFaceAccessoryColourID(basicPC.m_faceAccessoryColour);
		m_appearance.SetShowHeadGear(basicPC.m_showHelmet);
		m_appearance.SetShowFashion(basicPC.m_showFashion);

		m_details.SetAttackRange(basicPC.m_attackRange);
		m_details.SetAttackSpeed(basicPC.m_attackSpeed);
		m_details.SetHealthByPercent(basicPC.m_currentPercentHealth);

		CItemManager itemManager = null;
		if (controller != null)
		{
			itemManager = controller.m_masterItemsManager;
		}
		for (int slot = 0; slot < (int)CInventory.EQUIP_SLOT.SLOT_MAX; slot++)
		{
			m_inventory.CreateEquipmentAppItem(itemManager, basicPC.GetIDForSlot(slot), slot);
		}
	}

	/// <summary>
	/// Makes this a copy of the other data. The appearance, details and inventory objects stay
	/// this data's own (the game keeps the player's inventory object), and take copies of the
	/// other's values, bag items and worn items.
	/// </summary>
	internal void CopyCharacterData(CCharacterData other)
	{
		m_ServerCharacter_id = other.m_ServerCharacter_id;
		m_level = other.m_level;
		m_zone_id = other.m_zone_id;
		m_classType = other.m_classType;
		m_pvpLevel = other.m_pvpLevel;
		m_pvpRating = other.m_pvpRating;
		m_mobRace = other.m_mobRace;
		m_baseHeight = other.m_baseHeight;
		m_characterProfession = other.m_characterProfession;
		m_powerLevel = other.m_powerLevel;
		m_name = other.m_name;
		m_clanName = other.m_clanName;
		m_nameType = other.m_nameType;
		m_characterYOffset = other.m_characterYOffset;
		m_currentYOffset = other.m_currentYOffset;

		m_appearance.CopyAppearance(other.m_appearance);
		m_details.CopyDetails(other.m_details);

		m_abilityList.Clear();
		for (int i = 0; i < other.m_abilityList.Count; i++)
		{
			m_abilityList.Add(new CAbilityListItem(other.m_abilityList[i]));
		}
		m_avoidanceList.Clear();
		for (int i = 0; i < other.m_avoidanceList.Count; i++)
		{
			CAvoidanceType avoidance = other.m_avoidanceList[i];
			m_avoidanceList.Add(new CAvoidanceType(avoidance.GetAvoidanceType(), avoidance.GetValue()));
		}

		// The coins are not copied: the full character read puts them straight into the player's
		// own inventory, before its data is copied over the player's.
		m_inventory.clearInventoryItems();
		for (int i = 0; i < other.m_inventory.m_InventoryItems.Count; i++)
		{
			if (other.m_inventory.m_InventoryItems[i] != null)
			{
				m_inventory.addToInventory(new CItem(other.m_inventory.m_InventoryItems[i]));
			}
		}
		for (int i = 0; i < m_inventory.m_EquipedItems.Length; i++)
		{
			CItem worn = other.m_inventory.m_EquipedItems[i];
			m_inventory.m_EquipedItems[i] = (worn == null) ? null : new CItem(worn);
		}
	}

	/// <summary>
	/// Takes a mob's look from its appearance template: its height, its gender and the model of
	/// each slot, as appearance-only worn items.
	/// </summary>
	internal void SetupFromMobTemplate(CMobAppearanceTemplate template)
	{
		m_baseHeight = template.m_baseHeight;
		m_appearance.SetGender(template.m_gender);
		m_inventory.clearEquipedItems();
		for (int slot = 0; slot < m_inventory.m_EquipedItems.Length && slot < template.m_ModelIDTemplate_Ids.Length; slot++)
		{
			int modelID = template.m_ModelIDTemplate_Ids[slot];
			if (modelID >= 0)
			{
				m_inventory.m_EquipedItems[slot] = new CItem(modelID);
			}
		}
	}

	internal CCharacterAppearanceData GetAppearance()
	{
		return m_appearance;
	}

	internal CCharacterDetails CharacterDetails
	{
		get { return m_details; }
	}

	internal CInventory GetInventory()
	{
		return m_inventory;
	}

	internal string GetName()
	{
		return m_name;
	}

	internal void SetName(string name)
	{
		m_name = name;
	}

	internal string ClanName
	{
		get { return m_clanName; }
	}

	internal void SetClanName(string clanName)
	{
		m_clanName = clanName;
	}

	internal CLASS_TYPE GetClassType()
	{
		return m_classType;
	}

	/// <summary>
	/// The race is kept in the appearance; this reads and writes it there.
	/// </summary>
	internal RACE_TYPE m_raceType
	{
		get { return m_appearance.GetRaceID(); }
		set { m_appearance.SetRaceID(value); }
	}

	internal RACE_TYPE GetRaceType()
	{
		return m_appearance.GetRaceID();
	}

	internal uint GetZoneID()
	{
		return m_zone_id;
	}

	internal DISPLAY_NAME_TYPE GetNameType()
	{
		return m_nameType;
	}

	internal void SetNameType(DISPLAY_NAME_TYPE nameType)
	{
		m_nameType = nameType;
	}

	/// <summary>
	/// How far the model is raised above the ground (a flying mob's height).
	/// </summary>
	internal float CharacterYOffset
	{
		get { return m_characterYOffset; }
		set { m_characterYOffset = value; }
	}

	/// <summary>
	/// The raise applied to the model now, which follows CharacterYOffset through the animations.
	/// </summary>
	internal float CurrentYOffset
	{
		get { return m_currentYOffset; }
		set { m_currentYOffset = value; }
	}

	/// <summary>
	/// Whether the character has the ability at a level above 0.
	/// </summary>
	internal bool hasAbility(int abilityID)
	{
		for (int i = 0; i < m_abilityList.Count; i++)
		{
			if (m_abilityList[i].m_ability_id == abilityID && m_abilityList[i].m_combinedLevel > 0)
			{
				return true;
			}
		}
		return false;
	}

	internal void ClearAbilityList()
	{
		m_abilityList.Clear();
	}

	internal void ClearAvoidanceList()
	{
		m_avoidanceList.Clear();
	}

	internal void AddAvoidanceType(CAvoidanceType avoidance)
	{
		m_avoidanceList.Add(avoidance);
	}

	internal CAvoidanceType GetAvoidanceType(int avoidanceType)
	{
		for (int i = 0; i < m_avoidanceList.Count; i++)
		{
			if (m_avoidanceList[i].GetAvoidanceType() == avoidanceType)
			{
				return m_avoidanceList[i];
			}
		}
		return null;
	}

	internal void RemoveAvoidanceType(int avoidanceType)
	{
		for (int i = m_avoidanceList.Count - 1; i >= 0; i--)
		{
			if (m_avoidanceList[i].GetAvoidanceType() == avoidanceType)
			{
				m_avoidanceList.RemoveAt(i);
			}
		}
	}
}
