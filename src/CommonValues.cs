using System;
using UnityEngine;

public class CommonValues
{
    // Constants defining the scaling, ensuring a smooth shift for later expansions, since they will then work on a world scale as well.
    internal const float STANDARD_SCALING = 1.5f;

    /// <summary>
    /// One shared generator, so values do not repeat as they can when several Random instances are
    /// seeded close together in time.
    /// </summary>
    internal static System.Random m_rand = new System.Random();

    /// <summary>
    /// If we haven't had a network sync in 60 seconds, we shouldn't correct the server time clock when our sync happens.
    /// </summary>
    internal const int HW_NETWORK_TIME_MAX_TIME_BETWEEN_CORRECTING_CLOCKS = 60;
    /// <summary>
    /// If our lag is too high (greater than 500ms), the sync request won't be accurate, so don't use it to amend the server time.
    /// </summary>
    internal const int HW_NETWORK_TIME_MAX_LAG_TO_AMEND_CLOCK = 500;
	/// <summary>
	/// if we havn't recieved a message from the server in the on seconds, we consider ourselves offline
	/// </summary>
	internal const int HW_SERVER_TIME_TO_CONSIDER_OFFLINE = 60;

    /// <summary>
    /// How much time to take off the timestamps of a packet recieved from teh server/our timer before adding it to the interpolation buffer
    /// </summary>
    internal const int HW_NETWORK_TIME_TIME_ROLLBACK = 1;

    /// <summary>
    /// How long until we resend an unanswered reliable packet
    /// </summary>
    internal const float RELIABLE_RETRY_TIME = 0.5f;
    /// <summary>
    /// After what time we give up trying to send a reliable packet
    /// </summary>
    internal const int RELIABLE_ABANDON_TIME = 20;

    /// <summary>
    /// due to bad connections it seems that their are a lot of missaligned packets, this can cause the rubber band to see us get behind
    /// this causes a huge slide back usual, this value allows us to rollback this differenc only reducing the rubberbanding significantly
    /// </summary>
   internal const float HW_NETWORK_TIME_TIME_MOB_ROLLBACK = 0f;

    /// <summary>
    /// Inside Trading - how long until the trade is terminated by the system
    /// </summary>
    internal const int HW_TRADE_TIME_OUT = 15;
    /// <summary>
    /// Inside Parties - how long to wait before the invite times out (how long the prompt is on screen for).
    /// </summary>
    internal const int HW_PARTY_TIME_OUT = 5;
    /// <summary>
    /// Inside Friends list - how long to wait before the invite times out (how long the prompt is on screen for).
    /// </summary>
    internal const int HW_FRIEND_TIME_OUT = 15;
    /// <summary>
    /// Inside Clans - how long to wait before the invite times out (how long the prompt is on screen for).
    /// </summary>
    internal const int HW_CLAN_TIME_OUT = 15;

    /// <summary>
	///	The size of the network buffers. Should be the size of 'standard MTU'
	/// </summary>
	internal const int MAXIMUM_TRANSMISSION_UNIT = 1406;
	/// <summary>
	/// Incoming buffer is larger than MAXIMUM_TRANSMISSION_UNIT, so it can take more than one
	/// full-size packet.
	/// </summary>
	internal const int NET_incoming_buffLEN = 4096;

	/// <summary>
	/// The total number of skill visible in the UI (rows of 4).
	/// </summary>
    private const int HW_CHARACTER_TOTAL_NUMBER_OF_SKILLS = 50;

    /// <summary>
    /// The number of skills visible in the UI on a given page.
    /// </summary>
    private const int HW_CHARACTER_TOTAL_NUMBER_OF_SKILLS_ON_SCREEN = 4;

	/// <summary>
	/// The position of the alphabetical keyboard when no numbers button is available.
	/// </summary>
    private const int HW_TEXT_ENTRY_KEYBOARD_POSITION_Y = 126;

	/// <summary>
	/// The font includes some padding on the bottom and this should be used to aling it.
	/// </summary>
	private const int HW_TEXT_ENTRY_KEYBOARD_POSITION_TEXT_OFFSET_Y = 5;

	/// <summary>
	/// The width of the text entry box.
	/// </summary>
	private const int HW_TEXT_ENTRY_KEYBOARD_WIDTH = 480;

	/// <summary>
	/// The height of the text entry box.
	/// </summary>
	private const int HW_TEXT_ENTRY_KEYBOARD_HEIGHT = 60;

	/// <summary>
	/// The distance the player can be away from a target when using a skill.
	/// </summary>
    internal const int HW_PLAYER_MAX_SELECT_DISTANCE = 20;

	/// <summary>
	///	The HW_ITEM_SUB_TYPE to be treated as a bow.
	/// </summary>
	internal const int HW_ITEM_SUB_TYPE_BOW = 11;
	
	/// <summary>
	///	The HW_ITEM_SUB_TYPE to be treated as a arrow.
	/// </summary>
	private const int HW_ITEM_SUB_TYPE_ARROW = 16;

	/// <summary>
	/// The default range of a character.
	/// </summary>
	internal const float HW_CHARACTER_DEFAULT_RANGE = 1.0f;
	
	/// <summary>
	///The default attack speed of a character. Represented in miliseconds.
	/// </summary>
	public const int HW_CHARACTER_DEFAULT_ATTACK_SPEED = 1000;

	/// <summary>
	///The default radius of a character.
	/// </summary>
	public const int HW_CHARACTER_DEFAULT_RADIUS = 1;

	/// <summary>
	/// String added on to the end of the texture name to find the correct texture for when a button/toggle is 'down'.
	/// </summary>
	private const string HW_TEXTURE_DOWN_ENDING = "_down";

	/// <summary>
	/// ID of Male rig in equipment_database.
	/// </summary>
	internal const int HW_MALE_RIG_ID = 0;
	/// <summary>
	/// ID of Female rig in equipment_database.
	/// </summary>
	internal const int HW_FEMALE_RIG_ID = 2;

	/// <summary>
	/// The range within which are players can pick up loot from enemies.
	/// </summary>
	internal const float HW_PICK_UP_OBJECT_RANGE = 1.0f;

	/// <summary>
	/// The number of characters that can be put in a text box for things like starter name.
	/// </summary>
	internal const int HW_UI_LARGEST_POSSIBLE_TEXT_BOX = 100000;

	/// <summary>
	/// Token for the teleport rune.
	/// </summary>
	internal const int HW_TELEPORT_TOKEN_ID = 5;

    /// <summary>
    /// Token ID used for the backpack.
    /// </summary>
    internal const int HW_BACKPACK_ID = 13;

	/// <summary>
	/// Token to allow the player to write a zone chat message.
	/// </summary>
	internal const int HW_ZONE_CHAT_TOKEN_ID = 7;

	/// <summary>
	/// Token to allow the player to create a clan
	/// </summary>
	internal const int HW_CREATE_CLAN_TOKEN_ID = 6;

    /// <summary>
    /// Token ID used for the extra HUD slot.
    /// </summary>
    internal const int HW_EXTRA_HUD_SLOT_ID = 19;

    /// <summary>
    /// Old item id for resurection scroll.
    /// </summary>
    internal const int HW_OLD_RESURECTION_ITEM_ID = 20;

    /// <summary>
    /// Current resurrection item ID, used alongside the old one above.
    /// </summary>
    internal const int HW_RESURECTION_ITEM_ID = 36759;

    internal const int POSTAGE_STAMP_ID = 21948;

    internal const int SPELL_EFFECT_LEVEL_UP_ID = 148;

	/// <summary>
	/// Total number of skill slots.
	/// </summary>
	private const int NUM_SKILLSLOTS = 3;
	/// <summary>
	/// Total number of Consumable slots.
	/// </summary>
	private const int NUM_ITEMSLOTS = 2;

	internal const int DEFAULTARROWS_TEMPLATEID = 15038;

	/// <summary>
	/// The size and animation time of the red overlay splash when the player gets attacked.
	/// </summary>
	internal const float HW_ATTACK_SPLASH_SIZE = 0.9f;
	internal const float HW_ATTACK_SPLASH_TIME = 1.0f;
	
	/// <summary>
	/// The size and animation time of the green overlay splash when the player gets healed.
	/// </summary>
    internal const float HW_SKILL_SPLASH_SIZE = 2f;
    internal const float HW_SKILL_SPLASH_TIME = 0.9f;

    /// <summary>
    /// Minimum lengths, counted in characters.
    /// </summary>
    internal const int MIN_USERNAMR_LENGTH = 3;
    internal const int MIN_PASSWORD_LENGTH = 5;

    /// <summary>
    /// How long to wait between sending player movements to other clients if we aren't moving
    /// </summary>
    internal const float HW_C_CONSTANTS_TIME_BETWEEN_POSITION_SENDS_SPEED_CONSTANT = 5.0f;

    /// <summary>
    /// How long to wait between sending player movements to other clients if we are moving
    /// </summary>
    internal const float HW_C_CONSTANTS_TIME_BETWEEN_POSITION_SENDS_SPEED_ALTERED = 0.2f;

    //For how long we transmit packets to other clients at a high rate after we force stop (for safety)
    internal const float HW_C_CONSTANTS_SPEED_CHANGE_FOR_HIGH_SEND_TIME = 0.2f;

	/// <summary>
	/// When the animation key is not an index we will use the emote animation key strings.
	/// </summary>
	private const int EMOTE_ANIMATIONS_SIZE = 5;

    /// <summary>
    /// Define the max seconds between the taps to accept double tap gesture.
    /// </summary>
    internal const float DOUBLE_TAP_ACCEPT_SECS = 0.8f;

    /// <summary>
    /// Flags that control logging of animation loads.
    /// </summary>
    internal const bool SHOW_FAILED_LOAD_ANIMS = false;
    internal const bool SHOW_LOAD_ANIMS = true;

    /// <summary>
    /// Values are Unity layer indices, apart from None, which is -1 to mean no layer.
    /// </summary>
    internal enum DisplayLayers
    {
        None = -1,
        Default = 0,
        Background = 8,
        Character = 9,
        Elements2D = 10,
        CollisionBoxes = 11,
        Detail = 12,
        ControllerOverlay = 13,
    }


    /// <summary>
    /// Strips a prefix ending in '}' or ']', removes every '*', then trims a leading "[] " or a
    /// single space. For example, "[GM]*Bob" gives "Bob". Throws if in_name is null.
    /// </summary>
    internal static string getNameNoPrefixes(string in_name)
    {
        //if our users name contains square brackets then make sure they are removed.
        string finalName;

        string[] components = in_name.Split('}');
        if (components.Length > 1)
        {
            // Only the text between the first and second delimiter is kept, so anything after a
            // second '}' is dropped.
            finalName = components[1];
        }
        else
        {
            components = in_name.Split(']');
            if (components.Length > 1)
            {
                finalName = components[1];
            }
            else
            {
                finalName = in_name;
            }
        }

        finalName = finalName.Replace("*", string.Empty);

        if(finalName.StartsWith("[] "))
            finalName = finalName.Substring(3);
        if (finalName.StartsWith(" "))
            finalName = finalName.Substring(1);
        return finalName;
    }
}
