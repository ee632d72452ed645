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
	PRIMARY_STAT_VITALITY = 3,
	PRIMARY_STAT_NONE = -1		// a skill template's primary stat modifier of -1: no stat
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

/////////////////////////
// Characters
/////////////////////////

//! The classes; numbered as the server and the class_names data file number them (1 to 5)
public enum CLASS_TYPE
{
	CLASS_TYPE_UNDEFINED = 0,
	CLASS_TYPE_WARRIOR = 1,
	CLASS_TYPE_DRUID = 2,
	CLASS_TYPE_MAGE = 3,
	CLASS_TYPE_RANGER = 4,
	CLASS_TYPE_ROGUE = 5,
	CLASS_TYPE_NONE = 6,				// one past the last class: the end of the loops over the classes
	CLASS_TYPE_MAX = CLASS_TYPE_NONE,
};

//! Genders as the server sends them (male 1, female 2) and as the model, sound and item data give them
public enum GENDER
{
	GENDER_UNIVERSAL = 0,				// a model part or sound for every gender
	GENDER_BOTH = GENDER_UNIVERSAL,		// an item with no gender requirement (requirement 0)
	GENDER_MALE = 1,
	GENDER_FEMALE = 2,
	GENDER_NEUTER = 3,					// creatures; the loops over the players' genders end here
	GENDER_MAX = GENDER_NEUTER,
	GENDER_MALE_MODELVIEWER = 4,		// the main menu's model viewer, male and female
	GENDER_FEMALE_MODELVIEWER = 5,
};

//! Races as the server and the model data give them
public enum RACE_TYPE
{
	RACE_TYPE_IRRELEVANT = -1,			// any number that names no race
	RACE_TYPE_UNIVERSAL = 0,			// a model part for every race
	RACE_TYPE_HIGHLANDER = 1,
};

//! What an actor is taken for when it is selected
public enum ACTOR_TYPE
{
	ACTOR_TYPE_HUMAN,
	ACTOR_TYPE_MOB,
};

//! The kind of a damage report; numbered as the server's combat damage messages number them
public enum ATTACK_TYPE
{
	ATTACK_TYPE_NONE = 0,
	ATTACK_TYPE_ATTACK = 1,
	ATTACK_TYPE_SKILL = 2,
	ATTACK_TYPE_AOE_SKILL = 3,
	ATTACK_TYPE_ATTACK_TRIGGERED_SKILL = 4,
	ATTACK_TYPE_STATUS_EFFECT = 5,
};

//! The bonuses of a character; numbered as the server's stats messages and the item data number them.
//! The resistances follow the order of DAMAGE_TYPE.
public enum BONUS_TYPE
{
	BONUS_TYPE_STRENGTH = 0,
	BONUS_TYPE_DEXTERITY = 1,
	BONUS_TYPE_FOCUS = 2,
	BONUS_TYPE_VITALITY = 3,
	BONUS_TYPE_HEALTH_TOTAL = 4,
	BONUS_TYPE_ENERGY_TOTAL = 5,
	BONUS_TYPE_OFFENSE = 6,
	BONUS_TYPE_DEFENSE = 7,
	BONUS_TYPE_ARMOR = 8,
	BONUS_TYPE_ENCUMBERANCE = 9,
	BONUS_TYPE_ATTACKDAMAGE = 10,
	BONUS_TYPE_DEFENSEDAMAGE = 11,
	BONUS_TYPE_REGEN = 12,
	BONUS_TYPE_ENERGY_REGEN = 13,
	BONUS_TYPE_WEAPON_DAMAGE = 14,
	BONUS_TYPE_MOVEMENTSPEED = 15,
	BONUS_TYPE_ATTACKSPEED = 16,
	BONUS_TYPE_SCALE = 17,
	BONUS_TYPE_SPECIALSTAT = 18,
	BONUS_TYPE_MATERIAL = 19,
	PIERCING_RESIST = 20,
	SLASHING_RESIST = 21,
	CRUSHING_RESIST = 22,
	HEAT_RESIST = 23,
	COLD_RESIST = 24,
	MAGIC_RESIST = 25,
	POISON_RESIST = 26,
	BONUS_TYPE__AVOIDANCE = 27,				// followed by an avoidance type and its value
	BONUS_TYPE__COMPILED_ABILITIES = 28,	// followed by the compiled abilities
	BONUS_TYPE__COMPILED_SKILLS = 29,		// followed by the compiled skills
	BONUS_TYPE_FAST_TRAVEL_ITEM_LIMIT = 30,
	BONUS_TYPE_SKILL_POINTS = 31,
	BONUS_TYPE_ATTRIBUTE_POINTS = 32,
	BONUS_TYPE_RANGE = 33,
	BONUS_TYPE_CURRENT_HEALTH = 34,
	BONUS_TYPE_CURRENT_ENERGY = 35,
	BONUS_TYPE_WEAPON_DAMAGE_BASE = 36,
	BONUS_TYPE_SOLO_BANK_LIMIT = 37,
	BONUS_TYPE_PVP_XP = 38,
};

/////////////////////////
// Items and equipment
/////////////////////////

//! Points of the equipment; the same numbers as CInventory.EQUIP_SLOT
public enum EQUIP_POINT
{
	EQUIP_SHIELD = 5,					// the off hand
	EQUIP_NUM_EQUIPMENT_SLOTS = 20,		// the equipment slots the server sends
};

//! Places in the equipped items; the same numbers as CInventory.EQUIP_SLOT
public enum INVENTORY_INDEX
{
	II_WEAPON_MAIN_HAND = 0,
	II_WEAPON_OFF_HAND = 5,
};

// The three enums below name numbers of the same list: an item template's subtype (the item data's
// third column), which is also the animation set of the character that holds it. 0 is nothing in
// the hand, and 11 the bow (CCharacter fires subtype 11 from the off hand's missile).

//! Subtypes that the weapon requirements of skills and the item popups test
public enum ITEM_SUB_TYPE
{
	ITEM_SUB_TYPE_NONE = 0,
	ITEM_SUB_TYPE_SWORD_TWO_HANDED = 5,
	ITEM_SUB_TYPE_AXE_TWO_HANDED = 6,
	ITEM_SUB_TYPE_BLUNT_TWO_HANDED = 7,
	ITEM_SUB_TYPE_STAFF = 8,
	ITEM_SUB_TYPE_BOW = 11,
	ITEM_SUB_TYPE_BROOM = 13,
};

//! Subtypes that change how a character holds, blocks and is labelled
public enum INVENTORY_WEAPON_TYPE
{
	INVENTORY_WEAPON_TYPE_NONE = 0,
	INVENTORY_WEAPON_TYPE_STAFF = 8,
	INVENTORY_WEAPON_TYPE_SHIELD = 10,
	INVENTORY_WEAPON_TYPE_BOW = 11,
	INVENTORY_WEAPON_TYPE_HORSE = 20,
	INVENTORY_WEAPON_TYPE_GHOST_HORSESPECTER = 21,
	INVENTORY_WEAPON_TYPE_TREE = 22,
};

//! Subtypes that change the attack range and speed from the server's equipment
public enum EQUIP_SUBTYPE
{
	EST_NOTHING = 0,
	EST_DUALWIELD = 12,					// the off hand's range adds to the main hand's
};

//! Filters of the inventory pages
public enum FILTER_TYPE
{
	NONE = 0,							// every item
	ARMOUR,
	WEAPONS,
	OTHER,
};

//! The pages of the equipment panel
public enum EQUIPMENT_PAGE
{
	NONE = 0,
	EQUIPMENT,
	JEWELLERY,
	FASHION,
};

/////////////////////////
// Models
/////////////////////////

//! The detail of a model part in the model data (0 in both columns: unset)
public enum RENDER_RANGE
{
	RANGE_LOW_DETAIL = 1,
	RANGE_MEDIUM_DETAIL = 2,
	RANGE_HIGH_DETAIL = 3,
};

//! The details at which a model part is drawn, from its RENDER_RANGE pair
public enum HW_MD5_MODEL_RANGE
{
	HW_MD5_MODEL_RANGE_UNSET = 0,
	HW_MD5_MODEL_RANGE_LOW,
	HW_MD5_MODEL_RANGE_MED,
	HW_MD5_MODEL_RANGE_HIGH,
	HW_MD5_MODEL_RANGE_MED_LOW,
	HW_MD5_MODEL_RANGE_HIGH_MED,
};

/////////////////////////
// HUD, chat and sound
/////////////////////////

//! Chat channels; numbered as the server's chat messages number them
public enum HW_CHAT_BOX_CHANNEL
{
	HW_CHAT_BOX_CHANNEL_LOCAL = 0,
	HW_CHAT_BOX_CHANNEL_GLOBAL = 1,
	HW_CHAT_BOX_CHANNEL_ZONE = 2,
	HW_CHAT_BOX_CHANNEL_TEAM = 3,
	HW_CHAT_BOX_CHANNEL_GUILD = 4,
	HW_CHAT_BOX_CHANNEL_WHISPER_INCOMING = 5,
	HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING = 6,
	HW_CHAT_BOX_CHANNEL_SYSTEM = 7,
	HW_CHAT_BOX_CHANNEL_COMMAND = 8,	// a typed command ("/..."), not said on a channel
};

//! The sender id of a confirm popup that asks for something more
public enum HW_CONFIRM_POPUP_TYPE
{
	HCPT_END_GAME_FOR_REGISTRATION = 2,	// the register account popup leaves the game on yes
};

//! Sound effect actions; numbered as sound_effect_config and the skill effect data number them
public enum HW_SOUND_EFFECT_ID
{
	INVALID_SOUND_ID = -1,				// no sound
	HW_SEI_FOOTSTEP_WALK = 0,
	HW_SEI_FOOTSTEP_RUN = 1,
	HW_SEI_HIT = 2,
	HW_SEI_DIE = 3,
	HW_SEI_POPUP = 4,
	HW_SEI_NOTIFY = 5,
};

//! The icon of a creature on the HUD and the map (spawn_icon_info data); from shop, the lowest, up
public enum SII_TYPE
{
	SII_NONE = 0,
	SII_SHOP = 1,
	SII_TRAINER = 2,
	SII_QUEST_GIVER_NOT_YET = 3,
	SII_QUEST_GIVER = 4,
	SII_QUEST_ADVANCER = 5,
	SII_MAIL = 6,
};

//! The lock of a creature; the same numbers as TargetLockType
public enum SII_ACCESS
{
	Locked = 2,
	Owned = 3,
};

//! The lists of players to write to on the mail page, in the order that its arrows step through
public enum MAIL_SOCIAL_LISTS
{
	Zone = 0,
	Clan,
	Friends,
	Group,
	AltCharacters,
};

/////////////////////////
// Options
/////////////////////////

//! The graphics quality; the presets are the quality bar's steps from 1
public enum eQualitySettings
{
	CUSTOM = 0,							// a setting that is none of the presets
	FASTEST = 1,
	FAST = 2,
	GOOD = 3,
	GREAT = 4,
	BEST = 5,
};

//! The tabs of the game options page
public enum OPTIONS_MENU
{
	Gameplay = 0,
	Graphics,
	Audio,
	Notify,
};
