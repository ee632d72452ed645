/*
 * Loads five id-to-string tables for special hit reactions at construction and answers lookups by
 * reaction id for animation number, sound effect, particle effect, and the damage and pre-damage
 * texts.
 */
using UnityEngine;
using System.Collections.Generic;

class CSpecialHitInfo
{
	private	List<CStringsForID>	m_animations = new List<CStringsForID>();
	private	List<CStringsForID>	m_soundEffect = new List<CStringsForID>();
	private	List<CStringsForID>	m_particleEffect = new List<CStringsForID>();
	private	List<CStringsForID> m_damageText = new List<CStringsForID>();
	private	List<CStringsForID> m_preDamageText = new List<CStringsForID>();

	public CSpecialHitInfo()
	{
		CStringsForID.ReadStringIDsIntoVector(m_animations, "special_hit_anim_ids");
		CStringsForID.ReadStringIDsIntoVector(m_soundEffect, "special_hit_sound_ids");
		CStringsForID.ReadStringIDsIntoVector(m_particleEffect, "special_hit_particles");
		CStringsForID.ReadStringIDsIntoVector(m_damageText, "special_hit_damage");
		CStringsForID.ReadStringIDsIntoVector(m_preDamageText, "special_hit_pre_damage");
	}

	public int GetAnimationNumForReaction(int reaction)
	{
		// Defaults to -1 when the reaction has no animation entry; a present entry is parsed as an
		// int.
		int ret = -1;

		string anim = CStringsForID.GetStringForID(m_animations, reaction);
		if (anim != null)
		{
			ret = int.Parse(anim);
		}
		
		return ret;
	}

	public HW_SOUND_EFFECT_ID GetSoundEffectForReaction(int reaction)
	{
		int ret = -1;
		
		string anim = CStringsForID.GetStringForID(m_soundEffect, reaction);
		if (anim != null)
		{
			ret = int.Parse(anim);
		}
		
		// A missing entry is cast from -1.
		return (HW_SOUND_EFFECT_ID) ret;
	}

	/// <summary>
	/// The text lookups return whatever GetStringForID gives, with no default.
	/// </summary>
	public string GetParticleEffectForReaction(int reaction)
	{
		return CStringsForID.GetStringForID(m_particleEffect, reaction);
	}

	public string GetDamageTextForReaction(int reaction)
	{
		return CStringsForID.GetStringForID(m_damageText, reaction);
	}

	public string GetPreDamageTextForReaction(int reaction)
	{
		return CStringsForID.GetStringForID(m_preDamageText, reaction);
	}


}
