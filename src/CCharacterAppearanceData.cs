/*
 * Keeps one character's look as plain fields that start from the constructor's defaults and change
 * through the typed setters, through setSlot or all at once through CopyAppearance. CopyAppearance
 * copies every field by value, so after a copy the two objects change apart. The creature skin ids
 * have getters but no setters, so setSlot is their only writer after construction, apart from
 * copying.
 */
using UnityEngine;

/// <summary>
/// How a character looks: race, gender, rig, scale, the face, hair and skin choices with their
/// colours, and whether the headgear and the fashion items are shown. The worn items are in the
/// character's inventory.
/// </summary>
internal class CCharacterAppearanceData
{
	/// <summary>
	/// The constructor does not set the race, so it keeps RACE_TYPE's zero value until SetRaceID
	/// runs.
	/// </summary>
	private RACE_TYPE m_raceID;
	private GENDER m_gender;
	private int m_rigID;
	private float m_scale;
	/// <summary>
	/// The face, skin, hair and face accessory ids and their colours start at 0, while the
	/// constructor starts the creature skin ids at -1.
	/// </summary>
	private int m_faceID;
	private int m_skinID;
	private int m_skinColourID;
	private int m_hairID;
	private int m_hairColourID;
	private int m_faceAccessoryID;
	private int m_faceAccessoryColourID;
	private int m_creatureSkinID;
	private int m_creatureSkinColourID;
	private bool m_showHeadGear;
	private bool m_showFashion;

	internal CCharacterAppearanceData()
	{
		m_gender = GENDER.GENDER_MALE;
		m_rigID = 0;
		m_scale = 1.0f;
		// No creature skin: only ids above 0 add one.
		m_creatureSkinID = -1;
		m_creatureSkinColourID = -1;
		m_showHeadGear = true;
		m_showFashion = false;
	}

	/// <summary>
	/// Reads other's fields directly, so other must not be null; passing this object itself leaves
	/// every value unchanged.
	/// </summary>
	internal void CopyAppearance(CCharacterAppearanceData other)
	{
		m_raceID = other.m_raceID;
		m_gender = other.m_gender;
		m_rigID = other.m_rigID;
		m_scale = other.m_scale;
		m_faceID = other.m_faceID;
		m_skinID = other.m_skinID;
		m_skinColourID = other.m_skinColourID;
		m_hairID = other.m_hairID;
		m_hairColourID = other.m_hairColourID;
		m_faceAccessoryID = other.m_faceAccessoryID;
		m_faceAccessoryColourID = other.m_faceAccessoryColourID;
		m_creatureSkinID = other.m_creatureSkinID;
		m_creatureSkinColourID = other.m_creatureSkinColourID;
		m_showHeadGear = other.m_showHeadGear;
		m_showFashion = other.m_showFashion;
	}

	/// <summary>
	/// Sets the appearance value that a character update names by its slot id (face, hair, skin
	/// and their colours, creature skin, rig). Other slot ids are not appearance values and are
	/// ignored.
	/// </summary>
	internal void setSlot(HW_CHARACTER_SLOT_IDS slot, int value)
	{
		// Each case stores the value as sent, with no range check. For example, a creature skin of
		// 3 adds that skin, and a later update with -1 removes it again under the constructor's
		// rule that only ids above 0 add one.
		switch (slot)
		{
			case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE:
				m_faceID = value;
				break;
			case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR:
				m_hairID = value;
				break;
			case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR_COLOUR:
				m_hairColourID = value;
				break;
			case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY:
				m_faceAccessoryID = value;
				break;
			case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY_COLOUR:
				m_faceAccessoryColourID = value;
				break;
			case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN:
				m_skinID = value;
				break;
			case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN_COLOUR:
				m_skinColourID = value;
				break;
			case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN:
				m_creatureSkinID = value;
				break;
			case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN_COLOUR:
				m_creatureSkinColourID = value;
				break;
			// The rig can also change through SetRigID; whichever write comes last holds.
			case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RIG:
				m_rigID = value;
				break;
		}
	}

	internal RACE_TYPE GetRaceID()
	{
		return m_raceID;
	}

	internal void SetRaceID(RACE_TYPE raceID)
	{
		m_raceID = raceID;
	}

	internal GENDER GetGender()
	{
		return m_gender;
	}

	internal void SetGender(GENDER gender)
	{
		m_gender = gender;
	}

	internal int GetRigID()
	{
		return m_rigID;
	}

	internal void SetRigID(int rigID)
	{
		m_rigID = rigID;
	}

	internal float GetScale()
	{
		return m_scale;
	}

	internal void SetScale(float scale)
	{
		m_scale = scale;
	}

	internal int GetFaceID()
	{
		return m_faceID;
	}

	internal void SetFaceID(int faceID)
	{
		m_faceID = faceID;
	}

	internal int GetSkinID()
	{
		return m_skinID;
	}

	internal void SetSkinID(int skinID)
	{
		m_skinID = skinID;
	}

	internal int GetSkinColourID()
	{
		return m_skinColourID;
	}

	internal void SetSkinColourID(int skinColourID)
	{
		m_skinColourID = skinColourID;
	}

	internal int GetHairID()
	{
		return m_hairID;
	}

	internal void SetHairID(int hairID)
	{
		m_hairID = hairID;
	}

	/// <summary>
	/// Reads m_hairColourID even though the name has no ID suffix, unlike the other colour
	/// accessors.
	/// </summary>
	internal int GetHairColour()
	{
		return m_hairColourID;
	}

	internal void SetHairColour(int hairColourID)
	{
		m_hairColourID = hairColourID;
	}

	internal int GetFaceAccessoryID()
	{
		return m_faceAccessoryID;
	}

	internal void SetFaceAccessoryID(int faceAccessoryID)
	{
		m_faceAccessoryID = faceAccessoryID;
	}

	internal int GetFaceAccessoryColourID()
	{
		return m_faceAccessoryColourID;
	}

	internal void SetFaceAccessoryColourID(int faceAccessoryColourID)
	{
		m_faceAccessoryColourID = faceAccessoryColourID;
	}

	/// <summary>
	/// Returns -1 until setSlot or CopyAppearance sets a creature skin, which means there is none.
	/// </summary>
	internal int GetCreatureSkinID()
	{
		return m_creatureSkinID;
	}

	internal int GetCreatureSkinColourID()
	{
		return m_creatureSkinColourID;
	}

	/// <summary>
	/// Starts true from the constructor, so headgear shows until SetShowHeadGear(false) is called;
	/// fashion starts hidden.
	/// </summary>
	internal bool GetShowHeadGear()
	{
		return m_showHeadGear;
	}

	internal void SetShowHeadGear(bool show)
	{
		m_showHeadGear = show;
	}

	internal bool GetShowFashion()
	{
		return m_showFashion;
	}

	internal void SetShowFashion(bool show)
	{
		m_showFashion = show;
	}
}
