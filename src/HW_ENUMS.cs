// For compiling all enums directly in the project.
// This should be treated as a library of varied enums that control all aspects of the project.

/////////////////////////
// HW_CHARACTER_STATS_PANEL
/////////////////////////

public enum HW_CHARACTER_SLOT_IDS
{
	/// <summary>
	/// NONE is -1 so that 0 can stay the weapon slot. Code that treats 0 as "no slot" would pick
	/// the weapon.
	/// </summary>
	HW_SLOT_IDS_NONE		= -1,
	HW_SLOT_IDS_WEAPON		= 0,
	/// <summary>
	/// The members from here to FASH_HANDS take implicit values 1 to 19. Inserting or reordering
	/// one shifts every value after it.
	/// </summary>
	HW_SLOT_IDS_HELMET,
	HW_SLOT_IDS_TORSO,
	HW_SLOT_IDS_LEGS,
	HW_SLOT_IDS_FEET,
	HW_SLOT_IDS_OFFHAND,
	HW_SLOT_IDS_HANDS,
	HW_SLOT_IDS_MISC,
	HW_SLOT_IDS_RING_R1,
	HW_SLOT_IDS_RING_R2,
	HW_SLOT_IDS_RING_L1,
	HW_SLOT_IDS_RING_L2,
	HW_SLOT_IDS_BANGLE_R,
	HW_SLOT_IDS_BANGLE_L,
	HW_SLOT_IDS_NECK,
	HW_SLOT_IDS_FASH_HEAD,
	HW_SLOT_IDS_FASH_TORSO,
	HW_SLOT_IDS_FASH_LEGS,
	HW_SLOT_IDS_FASH_FEET,
	HW_SLOT_IDS_FASH_HANDS,
	/// <summary>
	/// Appearance and character data start at an explicit 50. This leaves 20 to 49 unused, so
	/// equipment slots can grow without clashing.
	/// </summary>
	HW_SLOT_IDS_FACE		= 50,
	HW_SLOT_IDS_HAIR		= 51,
	HW_SLOT_IDS_HAIR_COLOUR		= 52,
	HW_SLOT_IDS_FACE_ACCESSORY	= 53,
	HW_SLOT_IDS_FACE_ACCESSORY_COLOUR = 54,
	HW_SLOT_IDS_SKIN		= 55,
	HW_SLOT_IDS_SKIN_COLOUR		= 56,
	HW_SLOT_IDS_CREATURESKIN	= 57,
	HW_SLOT_IDS_CREATURESKIN_COLOUR	= 58,
	HW_SLOT_IDS_RIG			= 59,
	HW_SLOT_IDS_GENDER		= 60,
	HW_SLOT_IDS_RACE		= 61,
	HW_SLOT_IDS_ATTACK_RANGE	= 62,
	/// <summary>
	/// The name says "show", but the existing note says the flag hides headgear.
	/// </summary>
	HW_SLOT_IDS_SHOW_HEADGEAR	= 63,	// don't show headgear
	HW_SLOT_IDS_SHOW_FASHION	= 64,
	HW_SLOT_IDS_SCALE		= 65,
	HW_SLOT_IDS_SERVER_ID	= 66,
	HW_SLOT_IDS_NAME		= 67,
	HW_SLOT_IDS_ZONE_ID		= 68,
	HW_SLOT_IDS_LEVEL		= 69,
	HW_SLOT_IDS_CLASS		= 70,
	HW_SLOT_IDS_ATTACK_SPEED = 71,
	HW_SLOT_IDS_PVP_LEVEL	= 72,
	HW_SLOT_IDS_PVP_RATING	= 73,
	HW_SLOT_IDS_CLAN_NAME	= 74,

};

/////////////////////////
// HW_COMBAT_SKILLS_PANEL
/////////////////////////

public enum HW_COMBAT_SKILLS
{
	/// <summary>
	/// The implicit values run from 0, so NONE is also the default value of a field of this type.
	/// </summary>
	HW_COMBAT_SKILLS_NONE,
	HW_COMBAT_SKILLS_ATTACK,
	HW_COMBAT_SKILLS_HEAL,
};

/////////////////////////
// HW_NPC_Interpolator
/////////////////////////

public enum HW_DAMAGE_INFORMATION_REACTION
{
	HW_DAMAGE_INFORMATION_REACTION_NONE,
	HW_DAMAGE_INFORMATION_REACTION_PARRY,
	HW_DAMAGE_INFORMATION_REACTION_BLOCK,
};

internal enum HW_NPC_CONNECTION_TO_PLAYER
	{
	HW_NPC_CONNECTION_TO_PLAYER_NONE,
	HW_NPC_CONNECTION_TO_PLAYER_SHOP,
	HW_NPC_CONNECTION_TO_PLAYER_TRAINER,
	HW_NPC_CONNECTION_TO_PLAYER_QUEST_GIVER,
	HW_NPC_CONNECTION_TO_PLAYER_QUEST_RECEIVER,
	};

/////////////////////////
// HW_PC_Interpolator
/////////////////////////

internal enum HW_PC_CONNECTION_TO_PLAYER
{
	HW_PC_CONNECTION_TO_PLAYER_NONE,
	HW_PC_CONNECTION_TO_PLAYER_PARTY,
	HW_PC_CONNECTION_TO_PLAYER_FRIEND,
};

public enum HW_PLAYER_ACTIONS
{
	/// <summary>
	/// There is no member with value 0. A default-initialised field holds 0, which is neither NONE
	/// nor any named action.
	/// </summary>
	HW_PLAYER_ACTIONS_NONE		= -1,
	HW_PLAYER_ACTIONS_TALKING	= 1,
	HW_PLAYER_ACTIONS_ATTACKING	= 2,
};

public enum SYSTEM_MESSAGE_TYPE
{
	SYSTEM_MESSAGE_TYPE_NONE = 0,
	SYSTEM_MESSAGE_TYPE_SKILLS = 1,
	/// <summary>
	/// The values continue implicitly from SKILLS = 1, so ITEM_USE is 2 and POPUP is 10.
	/// </summary>
	SYSTEM_MESSAGE_TYPE_ITEM_USE,
	SYSTEM_MESSAGE_TYPE_TRADE,
	SYSTEM_MESSAGE_TYPE_FREINDS,
	SYSTEM_MESSAGE_TYPE_CLAN,
	SYSTEM_MESSAGE_TYPE_BATTLE,
	SYSTEM_MESSAGE_TYPE_PARTY,
	SYSTEM_MESSAGE_TYPE_BLOCK,
	SYSTEM_MESSAGE_TYPE_SHOP,
	SYSTEM_MESSAGE_TYPE_POPUP
};
//enum - used to control the looping type
public enum LOOPING_TYPE 
{
	LOOPING_NONE = 0,
	LOOPING_ONE_WAY,
	LOOPING_BIDIRECTIONAL
};

internal enum ZONEPOINT_OBJECT_TYPES
{
	ZONEPOINT_OBJECT_AACYLINDER,
	ZONEPOINT_OBJECT_AABB
};

public enum REQUIREMENT_TYPE {
	/// <summary>
	/// The first four members take implicit values 0 to 3, in the same strength, dexterity, focus,
	/// vitality order as PRIMARY_STAT_TYPE.
	/// </summary>
	STRENGTH_REQUIREMENT,
	DEXTERITY_REQUIREMENT,
	FOCUS_REQUIREMENT,
	VITALITY_REQUIREMENT,
	GENDER_REQUIREMENT,
	LEVEL_REQUIREMENT
};

public enum SOCIAL_NETWORK_MENU 
{
	Facebook = 0,
	Twitter = 1
};

public enum PRIMARY_STAT_TYPE
{
	/// <summary>
	/// These values are explicit, so reordering the lines keeps their numbers.
	/// </summary>
	PRIMARY_STAT_STRENGTH = 0,
	PRIMARY_STAT_DEXTERITY = 1,
	PRIMARY_STAT_FOCUS = 2,
	PRIMARY_STAT_VITALITY = 3
};

public enum RESOURCE_TYPE
{
	TEXTURE_RESOURCE = 0,
	MESH_RESOURCE = 1,
	ANIM_RESOURCE = 2,
	MODEL3DS_RESOURCE = 3,
	RIG_RESOURCE = 4,
	TEXTURE_RESOURCE_CLAMPED = 5,
	PARTICLE_TEMPLATE = 6
};

//! TargetLock plane types
internal enum TargetLockType
{
	/// <summary>
	/// The values start at 1, so a default 0 value matches no lock type.
	/// </summary>
	TLT_Open = 1,		// lockable
	TLT_Locked = 2,		// locked but not owned
	TLT_Owned = 3,		// locked and owned
};

public enum SOCIAL_NETWORKING_POST_TYPE
{
	SNPT_NONE = 0,
	SNPT_USER = 1,
	SNPT_LEVEL = 2
};

public enum SOCIAL_NETWORKING_TYPE
{
	/// <summary>
	/// NONE is 0, so an unset field reads as no network.
	/// </summary>
	SNT_NONE = 0,
	SNT_FACEBOOK = 1,
	SNT_TWITTER = 2
};

/// <summary>
/// What tabs we can be on when grabbing leaderboards.
/// </summary>
public enum SOCIAL_LIST
{
	/// <summary>
	/// The values are explicit, so reordering the lines keeps each tab's number.
	/// </summary>
	All = 0,
	Clan = 1,
	Friends = 2,
	Group = 3
};

// keyboard types
public enum ShiftState
{
	/// <summary>
	/// Only Off is explicit. Shift to Symbols take 1 to 4 in declaration order.
	/// </summary>
	Off = 0,
	Shift,
	CapsLock,
	Numbers,
	Symbols
}
