using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A character's current numbers as the server sends them: health and energy, combat values,
/// primary stats, points to spend, experience, speed and limits, and the bonus values by
/// BONUS_TYPE.
/// </summary>
internal class CCharacterDetails
{
	private int m_health;
	private int m_maxHealth;
	private int m_energy;
	private int m_maxEnergy;
	private int m_attack;
	private int m_defence;
	private int m_attackSpeed;
	private float m_attackRange;
	private int m_weaponDamage;
	private int m_armourValue;
	private int m_encumbrance;
	private float m_experience;
	private float m_maxSpeed;
	private int m_soloBankItemLimit;
	private List<CBonusType> m_bonusTypes = new List<CBonusType>();

	internal int m_strength;
	internal int m_dexterity;
	internal int m_focus;
	internal int m_vitality;
	internal int m_skillPoints;
	internal int m_attributePoints;
	internal int m_fastTravelItemLimit;
	/// <summary>
	/// Progress through the current PVP rank, in percent.
	/// </summary>
	internal float m_pvpExperience;

	internal CCharacterDetails()
	{
		// The attack defaults are the ones used when no weapon is held.
		m_attackSpeed = 1000;
		m_attackRange = 1.0f;
		// The same speed that a character starts with; only the player's stats change it.
		m_maxSpeed = 5.0f;
	}

	internal void CopyDetails(CCharacterDetails other)
	{
		m_health = other.m_health;
		m_maxHealth = other.m_maxHealth;
		m_energy = other.m_energy;
		m_maxEnergy = other.m_maxEnergy;
		m_attack = other.m_attack;
		m_defence = other.m_defence;
		m_attackSpeed = other.m_attackSpeed;
		m_attackRange = other.m_attackRange;
		m_weaponDamage = other.m_weaponDamage;
		m_armourValue = other.m_armourValue;
		m_encumbrance = other.m_encumbrance;
		m_experience = other.m_experience;
		m_maxSpeed = other.m_maxSpeed;
		m_soloBankItemLimit = other.m_soloBankItemLimit;
		m_strength = other.m_strength;
		m_dexterity = other.m_dexterity;
		m_focus = other.m_focus;
		m_vitality = other.m_vitality;
		m_skillPoints = other.m_skillPoints;
		m_attributePoints = other.m_attributePoints;
		m_fastTravelItemLimit = other.m_fastTravelItemLimit;
		m_pvpExperience = other.m_pvpExperience;
		m_bonusTypes.Clear();
		for (int i = 0; i < other.m_bonusTypes.Count; i++)
		{
			m_bonusTypes.Add(new CBonusType(other.m_bonusTypes[i].m_bonusType, other.m_bonusTypes[i].m_amount));
		}
	}

	internal List<CBonusType> BonusTypes
	{
		get { return m_bonusTypes; }
	}

	/// <summary>
	/// Sets the amount of one bonus type, adding it when the character has none of it yet.
	/// </summary>
	internal void SetBonusType(int bonusType, int amount)
	{
		for (int i = 0; i < m_bonusTypes.Count; i++)
		{
			if ((int)m_bonusTypes[i].m_bonusType == bonusType)
			{
				m_bonusTypes[i].m_amount = amount;
				return;
			}
		}
		m_bonusTypes.Add(new CBonusType((BONUS_TYPE)bonusType, amount));
	}

	/// <summary>
	/// The amount of one bonus type, 0 when the character has none of it.
	/// </summary>
	internal int GetBonusType(int bonusType)
	{
		for (int i = 0; i < m_bonusTypes.Count; i++)
		{
			if ((int)m_bonusTypes[i].m_bonusType == bonusType)
			{
				return m_bonusTypes[i].m_amount;
			}
		}
		return 0;
	}

	internal int GetHealth()
	{
		return m_health;
	}

	internal void SetHealth(int health)
	{
		m_health = health;
	}

	/// <summary>
	/// Other players' health comes as a percentage of their maximum. When the maximum is not
	/// known, the percentage points are the health out of 100.
	/// </summary>
	internal void SetHealthByPercent(int percent)
	{
		if (m_maxHealth <= 0)
		{
			m_maxHealth = 100;
		}
		m_health = (int)Mathf.Round(m_maxHealth * percent / 100.0f);
	}

	internal int GetMaxHealth()
	{
		return m_maxHealth;
	}

	internal void SetMaxHealth(int maxHealth)
	{
		m_maxHealth = maxHealth;
	}

	internal int GetEnergy()
	{
		return m_energy;
	}

	internal void SetEnergy(int energy)
	{
		m_energy = energy;
	}

	internal int GetMaxEnergy()
	{
		return m_maxEnergy;
	}

	internal void SetMaxEnergy(int maxEnergy)
	{
		m_maxEnergy = maxEnergy;
	}

	internal int GetAttack()
	{
		return m_attack;
	}

	internal void SetAttack(int attack)
	{
		m_attack = attack;
	}

	internal int GetDefence()
	{
		return m_defence;
	}

	internal void SetDefence(int defence)
	{
		m_defence = defence;
	}

	/// <summary>
	/// Milliseconds between attacks; smaller is faster.
	/// </summary>
	internal int GetAttackSpeed()
	{
		return m_attackSpeed;
	}

	internal void SetAttackSpeed(int attackSpeed)
	{
		m_attackSpeed = attackSpeed;
	}

	internal float GetAttackRange()
	{
		return m_attackRange;
	}

	internal void SetAttackRange(float attackRange)
	{
		m_attackRange = attackRange;
	}

	internal int GetWeaponDamage()
	{
		return m_weaponDamage;
	}

	internal void SetWeaponDamage(int weaponDamage)
	{
		m_weaponDamage = weaponDamage;
	}

	internal int GetArmourValue()
	{
		return m_armourValue;
	}

	internal void SetArmourValue(int armourValue)
	{
		m_armourValue = armourValue;
	}

	internal int GetEncumbrance()
	{
		return m_encumbrance;
	}

	internal void SetEncumbrance(int encumbrance)
	{
		m_encumbrance = encumbrance;
	}

	internal int GetStrength()
	{
		return m_strength;
	}

	internal void SetStrength(int strength)
	{
		m_strength = strength;
	}

	internal int GetDexterity()
	{
		return m_dexterity;
	}

	internal void SetDexterity(int dexterity)
	{
		m_dexterity = dexterity;
	}

	internal int GetFocus()
	{
		return m_focus;
	}

	internal void SetFocus(int focus)
	{
		m_focus = focus;
	}

	internal int GetVitality()
	{
		return m_vitality;
	}

	internal void SetVitality(int vitality)
	{
		m_vitality = vitality;
	}

	internal int GetSkillPoints()
	{
		return m_skillPoints;
	}

	internal int GetAttributePoints()
	{
		return m_attributePoints;
	}

	/// <summary>
	/// Progress through the current level, in percent.
	/// </summary>
	internal float GetExperience()
	{
		return m_experience;
	}

	internal void SetExperience(float experience)
	{
		m_experience = experience;
	}

	internal void SetPVPExperience(float pvpExperience)
	{
		m_pvpExperience = pvpExperience;
	}

	internal float GetMaxSpeed()
	{
		return m_maxSpeed;
	}

	internal void SetMaxSpeed(float maxSpeed)
	{
		m_maxSpeed = maxSpeed;
	}

	/// <summary>
	/// How many items the character may carry while fast travelling.
	/// </summary>
	internal int GetFastTravelLimit()
	{
		return m_fastTravelItemLimit;
	}

	internal void SetFastTravelLimit(int limit)
	{
		m_fastTravelItemLimit = limit;
	}

	internal int GetSoloBankItemLimit()
	{
		return m_soloBankItemLimit;
	}

	internal void SetSoloBankItemLimit(int limit)
	{
		m_soloBankItemLimit = limit;
	}
}
