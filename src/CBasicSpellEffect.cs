using UnityEngine;

/// <summary>
/// Base for timed spell visuals; remembers who cast what at whom so the hit can be reported back.
/// </summary>
internal class CBasicSpellEffect
{
	internal SpellEffectType m_EffectType;
	internal double m_startTime;
	internal double m_duration;
	private bool m_expired;
	internal Vector3 m_currentPos;
	internal const float MIN_MISSILE_DRAW_DISTANCE = 1.0f;
	internal CEmitter m_particleEmitter;

	private int m_creatorID;
	private bool m_creatorIsMob;
	private ATTACK_TYPE m_actionType;
	private int m_actionID;
	private int m_targetID;
	private bool m_targetIsMob;
	
	internal CGame m_game;

	internal CBasicSpellEffect()
	{
		m_creatorIsMob = false;
		m_creatorID = -1;
		m_targetIsMob = false;
		m_targetID = -1;
		m_actionType = ATTACK_TYPE.ATTACK_TYPE_ATTACK;
		m_actionID = -1;
	}

	public virtual bool update()
	{
		// Returns false once start time plus duration has passed.
		if((m_game.m_controller.SystemcurrentTimeSeconds() - (m_startTime + m_duration)) > 0.0)
		{
			return false;
		}
		return true;
	}
	
	internal void SetActionVariables(ATTACK_TYPE actionType, int actionID, CCharacter caster, CCharacter target)
	{
		if(caster != null)
		{
			m_creatorID = (int)caster.CharacterData.m_ServerCharacter_id;
			m_creatorIsMob = (caster.GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB);
		}
		else
		{
			m_creatorID = -1;
			m_creatorIsMob = false;
		}
		
		m_actionType = actionType;
		m_actionID = actionID;
		
		// A null target leaves the previous target id and mob flag as they were.
		if(target != null)
		{
			m_targetID = (int)target.CharacterData.m_ServerCharacter_id;
			m_targetIsMob = (target.GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB);			
		}
	}
	
	internal void ReportBack()
	{
		// report back to the server from here..
		// this is the base class, so nothing should really 
		// happen here... but lets just do some error checking for now
		
		CUtilities.logDebug("reporting back");
		
		// Reset after the first report, so ReportBack notifies the caster at most once.
		if(m_creatorID >= 0)
		{
			CCharacter creator = m_game.GetCharacterForID(m_creatorID, m_creatorIsMob);
			if(creator != null)
			{
				// For a projectile, tell the caster the spell colided with the target
				
				creator.EffectCompletionNotification(m_actionType, m_actionID, m_targetID, m_targetIsMob);
			}
			
			m_creatorID = -1;
		}
	}
}
