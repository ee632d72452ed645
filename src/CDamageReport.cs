/*
 * Holds the data of one damage event: the target and whether it is a mob, the damage, the attack
 * type and ID, the target's health, a reaction value, the caster and whether it is a mob, and a
 * damage ID. The constructor fixes every value except the attempted time. The attempted time
 * starts at 0 and only SetTimeAttempted changes it, so a report still at 0 has not been stamped
 * with an attempt.
 */
using UnityEngine;

public class CDamageReport
{
	private int m_targetID;
	private bool m_targetIsMob;
	private int m_damage;

	private ATTACK_TYPE m_attackType;
	private int m_attackID;

	private double m_reportedTime;
	private double m_attemptedTime;
	
	private int m_targetHealth;
	
	private int m_reaction;
	
	private int m_casterID;
	private bool m_casterIsMob;
	private int m_damageID;
	
	public CDamageReport( int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID, int damage, double reportedTime, int targetHealth, int reaction, int casterID, bool casterIsMob, int damageID )
	{
		m_targetID = targetID;
		m_targetIsMob = targetIsMob;
		m_damage = damage;
		
		m_attackType = attackType;
		m_attackID = attackID;
		
		m_targetHealth = targetHealth;
		
		m_reportedTime = reportedTime;
		m_attemptedTime = 0;
		
		m_reaction = reaction;
		
		m_casterID = casterID;
		m_casterIsMob = casterIsMob;
		
		m_damageID = damageID;
	}

	public int GetTargetID()
	{
		return m_targetID;
	}
	
	public bool GetTargetIsMob()
	{
		return m_targetIsMob;
	}

	public int GetDamage()
	{
		return m_damage;
	}
	
	public int GetAttackID()
	{
		return m_attackID;
	}
	
	public ATTACK_TYPE GetAttackType()
	{
		return m_attackType;
	}
	
	public int GetTargetHealth()
	{
		return m_targetHealth;
	}
	
	public int GetReaction()
	{
		return m_reaction;
	}
	
	public double GetTimeReported()
	{
		return m_reportedTime;
	}
	
	public double GetTimeAttempted()
	{
		return m_attemptedTime;
	}
	
	/// <summary>
	/// Overwrites the attempted time on each call; the reported time set by the constructor is
	/// never changed.
	/// </summary>
	public void SetTimeAttempted(double timeAttempted)
	{
		m_attemptedTime = timeAttempted;
	}
	
	internal int GetCasterID()
	{
		return m_casterID;
	}
	
	internal bool GetCasterIsMob()
	{
		return m_casterIsMob;
	}
	
	internal int GetDamageID()
	{
		return m_damageID;
	}
}
