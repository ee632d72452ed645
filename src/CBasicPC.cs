/*
 * Holds a lightweight snapshot of another player character, built from a network message whose
 * fields must be read in one fixed order. The constructor reads identity, appearance, 20 equipment
 * ids, combat settings and position in a single pass. Lagging and connection state are kept here
 * and also forwarded to m_FullCharacter whenever one is attached. Two updateAppearance overloads
 * read the same slot-change list. The static one only consumes the values. The instance one stores
 * each value here and, when given a CCharacter, also pushes it into that character's inventory,
 * appearance or details.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

class CBasicPC : CSocialPlayerCharacter, IBasicEntity
{
    /// <summary>
    /// Lagging flag for this snapshot; SetLagging also forwards it to m_FullCharacter when one is
    /// attached.
    /// </summary>
    private bool m_lagging;
    /// <summary>
    /// Last connection value given to SetConnectionToPlayer, mirrored to m_FullCharacter the same
    /// way.
    /// </summary>
    private HW_PC_CONNECTION_TO_PLAYER m_connectionToPlayer;

    // Character Creation fields.
    public int m_faceID;
    /// <summary>
    /// Appearance ids as read by the constructor; the instance updateAppearance overwrites them one
    /// slot at a time.
    /// </summary>
    public int m_skinID;
    public int m_skinColourID;
    public int m_hairID;
    public int m_hairColourID;
    public int m_faceAccessoryID;
    public int m_faceAccessoryColour;

    // Character Config fields.
    public float m_attackRange;
    /// <summary>
    /// Set by neither the constructor nor updateAppearance, so it keeps the default false until
    /// other code assigns it.
    /// </summary>
    public bool m_visible;
    public int m_attackSpeed;

    //New appearance parameters.
    public bool m_showHelmet;
    public bool m_showFashion;
    public float m_scale;
    public GENDER m_gender;


    /// <summary>
    /// One item id per equipment slot, indexed by slot number; the 20 here matches the
    /// constructor's read loop and the bound in GetIDForSlot.
    /// </summary>
    public int[] m_equipment = new int[20];
    public Vector3 m_position;
    public float m_direction;

    /// <summary>
    /// PvP values from the constructor, replaced by the PVP_LEVEL and PVP_RATING slot updates.
    /// </summary>
    public int m_pvpLevel;
    public int m_pvpRating;

    /// <summary>
    /// Status effects are appended by AddStatusEffect and removed only all at once by
    /// ClearStatusEffects.
    /// </summary>
    public List<CCharacterStatusEffect> m_statusEffects = new List<CCharacterStatusEffect>();
    // full char for warmap
    internal COtherPlayerCharacter m_FullCharacter;
    /// <summary>
    /// A percentage, not hit points; the constructor starts it at 100.
    /// </summary>
    public int m_currentPercentHealth;

    public bool m_inCombat;

    /// <summary>
    /// Attack target starts as no target: type NONE and id -1, until the setters below change them.
    /// </summary>
    private CCharacter.CHARACTER_TYPE m_attackTargetType = CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_NONE;
    private int m_attackTargetID = -1;

    /// <summary>
    /// Reads the full player record from the message in wire order, so any change here must match
    /// the sender field for field, or every later read shifts.
    /// </summary>
    public CBasicPC(NetIncomingMessage buffer)
    {
        // Id and names come first; they land in fields that are not declared in this class.
        m_serverID = (int)buffer.ReadVariableUInt32();
        m_name = buffer.ReadString();
        // The first appearance value read goes into m_raceID, which is not declared in this class;
        // the rest of the block fills the fields above.
        m_clanName = buffer.ReadString();

        // Character Creation fields.
        m_raceID = buffer.ReadVariableInt32();
        m_faceID = buffer.ReadVariableInt32();
        m_skinID = buffer.ReadVariableInt32();
        m_skinColourID = buffer.ReadVariableInt32();
        m_hairID = buffer.ReadVariableInt32();
        m_hairColourID = buffer.ReadVariableInt32();
        m_faceAccessoryID = buffer.ReadVariableInt32();
        m_faceAccessoryColour = buffer.ReadVariableInt32();
        m_scale = buffer.ReadFloat();
        // Gender is a single byte here, whereas the GENDER slot update in updateAppearance reads a
        // variable-length int.
        m_gender = (GENDER)buffer.ReadByte();
        // Any nonzero byte counts as true here; the SHOW_HEADGEAR slot update treats only 1 as
        // true.
        if (buffer.ReadByte() == 0)
            m_showHelmet = false;
        else
            m_showHelmet = true;
        if (buffer.ReadByte() == 0)
            m_showFashion = false;
        else
            m_showFashion = true;
        // Exactly 20 equipment ids follow, one per slot in index order.
        for (int i = 0; i < 20; i++)
            m_equipment[i] = buffer.ReadVariableInt32();

        // Character Config fields.
        m_zoneID = buffer.ReadVariableInt32();
        // Level and class go into fields that are not declared in this class, and the class is
        // cast straight from its int.
        m_level = buffer.ReadVariableInt32();
        m_classType = (CLASS_TYPE)buffer.ReadVariableInt32();
        m_attackRange = buffer.ReadFloat();
        m_attackSpeed = buffer.ReadVariableInt32();
        m_pvpLevel = buffer.ReadVariableInt32();
        m_pvpRating = buffer.ReadVariableInt32();

        //Start non lagging.
        m_lagging = false;

        //Store information for entity positioning.
        float x = buffer.ReadFloat(), y = buffer.ReadFloat(), z = buffer.ReadFloat();
        m_position = new Vector3(x, y, z);
        m_direction = buffer.ReadFloat();

        m_FullCharacter = null;
        m_currentPercentHealth = 100;

        m_inCombat = false;

        // Sets a flags value that is not declared in this class; the meaning of 8 is not defined
        // in this file.
        m_flags = 8;
    }

    //Lagging stuff
    internal void SetLagging(bool newVal)
    {
        // The snapshot's own flag is always updated; the forward happens only when a full
        // character is attached.
        m_lagging = newVal;

        if (m_FullCharacter != null)
        {
            m_FullCharacter.SetLagging(newVal);
        }

    }

    private bool GetLagging()
    {
        return m_lagging;
    }

    //Connection stuff
    internal void SetConnectionToPlayer(HW_PC_CONNECTION_TO_PLAYER newVal)
    {
        m_connectionToPlayer = newVal;

        if (m_FullCharacter != null)
        {
            m_FullCharacter.SetConnectionToPlayer(newVal);
        }

    }

    internal HW_PC_CONNECTION_TO_PLAYER GetConnectionToPlayer()
    {
        return m_connectionToPlayer;
    }

    /// <summary>
    /// Returns the stored item id for slots 0 to 19 and -1 for anything else, so slot 20 or -3 both
    /// give -1.
    /// </summary>
    internal int GetIDForSlot(int slot)
    {
        if (slot >= 0 && slot < 20)
        {
            return m_equipment[slot];
        }
        return -1;
    }

    /// <summary>
    /// Reads a slot-change list and throws every value away, which keeps the buffer position
    /// correct when there is no snapshot to update. hasSubtype is never set here, so this always
    /// returns false.
    /// </summary>
    internal static bool updateAppearance(NetIncomingMessage buffer)
    {
        bool hasSubtype = false;

        // The message starts with a count of changed slots, each followed by its slot id and then
        // a value whose type depends on the slot; a count of 0 reads nothing more.
        int numChangedSlots = buffer.ReadVariableInt32();
        for (int i = 0; i < numChangedSlots; i++)
        {
            int slot = buffer.ReadVariableInt32();
            switch ((HW_CHARACTER_SLOT_IDS)slot)
            {
                // Integer based appearance updates.
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_WEAPON:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HELMET:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_TORSO:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEGS:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FEET:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HANDS:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_MISC:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_R1:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_R2:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_L1:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_L2:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_BANGLE_R:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_BANGLE_L:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_NECK:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_HEAD:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_TORSO:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_LEGS:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_FEET:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_HANDS:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR_COLOUR:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY_COLOUR:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN_COLOUR:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_GENDER:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RACE:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEVEL:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CLASS:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_ATTACK_SPEED:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_PVP_LEVEL:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_PVP_RATING:
                    // The value is read only to move past it.
                    buffer.ReadVariableInt32();
                    break;

                // Byte based appearance updates. ( < 8 bits)
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SHOW_HEADGEAR:
                // These two flags are a single byte each on the wire.
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SHOW_FASHION:
                    buffer.ReadByte();
                    break;

                // Float based appearance updates, uses 32 bits.
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_ATTACK_RANGE:
                // Read as 32-bit floats.
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SCALE:
                    buffer.ReadFloat();
                    break;


                // String based updates, need to be read as UTF8 strings.
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_NAME:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CLAN_NAME:
                    // Name and clan name are strings on the wire; a slot id not listed in this
                    // switch reads no value at all.
                    buffer.ReadString();
                    break;
            }
        }

        return hasSubtype;
    }

    /// <summary>
    /// Reads the same slot-change list as the static overload, but stores each value in this
    /// snapshot. When character and the objects it reaches are non-null, it also applies the value
    /// there. Returns true if any equipment, face, hair or skin, race, class, gender, show-flag or
    /// scale slot was in the list; other slot types never change that result.
    /// </summary>
    internal bool updateAppearance(CItemManager itemManager, NetIncomingMessage buffer, CCharacter character)
    {
        bool hasSubtype = false;

        int numChangedSlots = buffer.ReadVariableInt32();
        for (int i = 0; i < numChangedSlots; i++)
        {
            int slot = buffer.ReadVariableInt32();
            switch ((HW_CHARACTER_SLOT_IDS)slot)
            {
                // Item based appearance updates, require Item ID to change.
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_WEAPON:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HELMET:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_TORSO:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEGS:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FEET:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HANDS:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_MISC:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_R1:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_R2:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_L1:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_L2:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_BANGLE_R:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_BANGLE_L:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_NECK:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_HEAD:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_TORSO:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_LEGS:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_FEET:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_HANDS:
                    // The numeric slot id is used directly as the index into m_equipment and
                    // m_EquipedItems, so these equipment slots must have values below 20.
                    int itemSlotIndex = buffer.ReadVariableInt32();
                    m_equipment[slot] = itemSlotIndex;

                    if (character != null && character.CharacterData != null && character.CharacterData.GetInventory() != null)
                    {
                        CInventory inv = character.CharacterData.GetInventory();
                        // The slot is emptied before CreateEquipmentAppItem runs, so that call
                        // sees no item in the slot while it builds the new one.
                        inv.m_EquipedItems[slot] = null; // clear the current one!!
                        inv.m_EquipedItems[slot] = inv.CreateEquipmentAppItem(itemManager, itemSlotIndex, slot);

                        // A weapon change also sets the character's subtype from the new item, or
                        // 0 when no item was created; the offhand sets the offhand type the same
                        // way.
                        if (slot == (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_WEAPON)
                        {
                            if (inv.m_EquipedItems[slot] != null)
                            {
                                character.SetSubType(inv.m_EquipedItems[slot].GetSubtype());
                            }
                            else
                            {
                                character.SetSubType(0);
                            }
                        }
                        else if (slot == (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND)
                        {
                            if (inv.m_EquipedItems[slot] != null)
                            {
                                character.SetOffHandType(inv.m_EquipedItems[slot].GetSubtype());
                            }
                            else
                            {
                                character.SetOffHandType(0);
                            }
                        }
                    }
                    // Set even when character is null, because the snapshot itself has changed.
                    hasSubtype = true;
                    break;

                // Integer based appearance updates, use index directly.
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR_COLOUR:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY_COLOUR:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN:
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN_COLOUR:
                    // These seven slots carry plain appearance indices rather than item ids.
                    int skinSlotIndex = buffer.ReadVariableInt32();
                    // Each face, hair and skin slot is stored into its own field; the slot itself is
                    // passed to the appearance below.
                    switch ((HW_CHARACTER_SLOT_IDS)slot)
                    {
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE: m_faceID = skinSlotIndex; break;
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR: m_hairID = skinSlotIndex; break;
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR_COLOUR: m_hairColourID = skinSlotIndex; break;
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY: m_faceAccessoryID = skinSlotIndex; break;
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY_COLOUR: m_faceAccessoryColour = skinSlotIndex; break;
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN: m_skinID = skinSlotIndex; break;
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN_COLOUR: m_skinColourID = skinSlotIndex; break;
                    }

                    if (character != null && character.CharacterData != null && character.CharacterData.GetAppearance() != null)
                    {
                        // Passes the raw slot id and index on, so the appearance object receives
                        // the same pair that was read from the message.
                        character.CharacterData.GetAppearance().setSlot((HW_CHARACTER_SLOT_IDS)slot, skinSlotIndex);
                    }
                    hasSubtype = true;
                    break;

                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RACE:
                    int raceType = buffer.ReadVariableInt32();
                    // The int is stored as-is here, but it is cast to RACE_TYPE for the character
                    // data and its appearance.
                    m_raceID = raceType;

                    if (character != null && character.CharacterData != null)
                    {
                        character.CharacterData.m_raceType = (RACE_TYPE) raceType;
                        if (character.CharacterData.GetAppearance() != null)
                        {
                            character.CharacterData.GetAppearance().SetRaceID((RACE_TYPE) raceType);
                        }
                    }
                    hasSubtype = true;
                    break;

                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CLASS:
                    // Cast straight from the wire value, with no range check.
                    CLASS_TYPE classType = (CLASS_TYPE) buffer.ReadVariableInt32();
                    m_classType = classType;

                    if (character != null && character.CharacterData != null )
                    {
                        character.CharacterData.m_classType = classType;
                    }
                    hasSubtype = true;
                    break;

                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN:
                    // These slot ids are only logged; no value is read for them, so the next read
                    // starts right after the slot id.
                    CUtilities.logDebug("Unexpected attempt to set creatureskin on pc");
                    break;

                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN_COLOUR:
                    CUtilities.logDebug("Unexpected attempt to set creatureskincolour on pc");
                    break;

                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RIG:
                    CUtilities.logDebug("Unexpected attempt to set rig on pc");
                    break;

                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_GENDER:
                    // Gender arrives as a variable-length int here, not the single byte the
                    // constructor reads.
                    GENDER gender = (GENDER)buffer.ReadVariableInt32();
                    m_gender = gender;

                    if (character != null && character.CharacterData != null && character.CharacterData.GetAppearance() != null)
                    {
                       character.CharacterData.GetAppearance().SetGender(gender);
                    }

                    hasSubtype = true;
                    break;
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SHOW_HEADGEAR:
                    // Only a byte equal to 1 counts as true; any other value hides the headgear.
                    bool showHeadgear = buffer.ReadByte() == 1;
                    m_showHelmet = showHeadgear;

                    if (character != null && character.CharacterData != null && character.CharacterData.GetAppearance() != null)
                    {
                        character.CharacterData.GetAppearance().SetShowHeadGear(showHeadgear);
                    }

                    hasSubtype = true;
                    break;
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SHOW_FASHION:
                    bool showFashion = buffer.ReadByte() == 1;
                    m_showFashion = showFashion;
                    if (character != null && character.CharacterData != null && character.CharacterData.GetAppearance() != null)
                    {
                        character.CharacterData.GetAppearance().SetShowFashion(showFashion);
                    }
                    hasSubtype = true;
                    break;
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SCALE:
                    // A scale change marks the result true; the attack range and speed changes
                    // below do not.
                    float scale = buffer.ReadFloat();
                    m_scale = scale;

                    if (character != null && character.CharacterData != null && character.CharacterData.GetAppearance() != null)
                    {
                        character.CharacterData.GetAppearance().SetScale(scale);
                    }
                    hasSubtype = true;
                    break;

                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_ATTACK_RANGE:
                    float attackRange = buffer.ReadFloat();
                    m_attackRange = attackRange;

                    // Goes to CharacterDetails rather than the appearance object, which is why it
                    // needs its own null check.
                    if (character != null && character.CharacterData != null && character.CharacterData.CharacterDetails != null)
                    {
                        character.CharacterData.CharacterDetails.SetAttackRange(attackRange);
                    }
                    break;

                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_ATTACK_SPEED:
                    int attackSpeed = buffer.ReadVariableInt32();
                    m_attackSpeed = attackSpeed;

                    if (character != null && character.CharacterData != null && character.CharacterData.CharacterDetails != null)
                    {
                        character.CharacterData.CharacterDetails.SetAttackSpeed(attackSpeed);

                    }
                    break;

                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SERVER_ID:
                    // Logged only; the server id comes from the constructor and no value is read
                    // for this slot.
                    CUtilities.logDebug("Unexpected attempt to set serverid on pc");
                    break;

                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_NAME:
                    // The name is stored even when no character is given, so the snapshot stays
                    // current.
                    m_name = buffer.ReadString();

                    if (character != null && character.CharacterData != null)
                    {
                        character.CharacterData.SetName(m_name);
                    }
                    break;

                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_ZONE_ID:
                    CUtilities.logDebug("unexpected attempt to set zone on pc");
                    break;

                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEVEL:
                    int level = buffer.ReadVariableInt32();
                    m_level = level;

                    if (character != null && character.CharacterData != null)
                    {
                        // The character data keeps its level as uint, so the int read from the
                        // message is cast.
                        character.CharacterData.m_level = (uint)level;
                    }
                    break;

                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_PVP_LEVEL:
                    int pvpLevel = buffer.ReadVariableInt32();
                    m_pvpLevel = pvpLevel;

                    if (character != null && character.CharacterData != null)
                    {
                        character.CharacterData.m_pvpLevel = pvpLevel;
                    }
                    break;
                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_PVP_RATING:
                    int pvpRating = buffer.ReadVariableInt32();
                    m_pvpRating = pvpRating;

                    if (character != null && character.CharacterData != null)
                    {
                        character.CharacterData.m_pvpRating = pvpRating;
                    }
                    break;

                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CLAN_NAME:
                    // The clan name goes to a field that is not declared in this class and, when
                    // there is a character, to its data through SetClanName.
                    m_clanName = buffer.ReadString();

                    if (character != null && character.CharacterData != null)
                    {
                        character.CharacterData.SetClanName(m_clanName);
                    }
                    break;
            }
        }
        return hasSubtype;
    }

    /// <summary>
    /// Builds a new effect from the given template and values and appends it; a second call with
    /// the same template adds a second entry.
    /// </summary>
    internal void AddStatusEffect(CStatusEffectInfo statusEffectTemplate, CStatusEffectLevel effectLevel, double expiryTime, float casterAbilityLevel, float statModifer)
    {
        CCharacterStatusEffect statusEffect = new CCharacterStatusEffect(statusEffectTemplate, effectLevel, expiryTime, casterAbilityLevel, statModifer);
        m_statusEffects.Add(statusEffect);
    }

    /// <summary>
    /// Drops every effect at once; there is no way here to remove a single effect.
    /// </summary>
    internal void ClearStatusEffects()
    {
        // should just need to clear
        m_statusEffects.Clear();
    }
    public int ServerID
    {
        get { return m_serverID; }
    }

    /// <summary>
    /// Always reports this entity as another player, never as the local player or a mob.
    /// </summary>
    public CCharacter.CHARACTER_TYPE CharacterType
    {
        get { return CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER; }
    }

    /// <summary>
    /// Holds -1 until a setter assigns a real target id.
    /// </summary>
    public int AttackTargetID
    {
        get { return m_attackTargetID; }
        set { m_attackTargetID = value; }
    }

    public CCharacter.CHARACTER_TYPE AttackTargetType
    {
        get { return m_attackTargetType; }
        set { m_attackTargetType = value; }
    }
}
