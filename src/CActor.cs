using System;
using UnityEngine;

/// <summary>
/// Basic named actor with an opinion score, an AI state and a model controller that provides its
/// position.
/// </summary>
public class CActor
{
	// Management variables - names/types/opinions/geometry

	protected string clanName;
	protected int clanLevel;

	public enum AI_STATE{AI_STATE_IDLE, AI_STATE_MOVE, AI_STATE_TALK};

	private ACTOR_TYPE actorType;
	public int m_conversation_id;
	
	public string m_displayName;
	public AI_STATE AIstate;
	public CMD5_ModelController entity;
	
	public int opinion;
	
	private System.Random rand = new System.Random();

	//Default Constructor.
	public CActor()
	{
		//Init to null.
		m_displayName = null;
		m_conversation_id = -1;
		AIstate = AI_STATE.AI_STATE_IDLE;
		entity = null;
		clanName = null;
		clanLevel = 0;
	}

	public CActor(string m_name)
	{
		m_displayName = m_name;
		m_conversation_id = -1;
		AIstate = AI_STATE.AI_STATE_IDLE;
		entity = null;
		clanName = null;
		clanLevel = 0;
	}

	//Custom Constructor.
	public CActor(string name, int conversation_id)
	{
		m_displayName = name;
		m_conversation_id = conversation_id;
		clanName = null;
		clanLevel = 0;
		AIstate = AI_STATE.AI_STATE_IDLE;
		entity = null;
		
	}
	
	public ACTOR_TYPE getType()
	{
		// Opinion above 50 classes the actor as human, and anything else as a mob.
		if(opinion > 50)
			return ACTOR_TYPE.ACTOR_TYPE_HUMAN;
		
		return ACTOR_TYPE.ACTOR_TYPE_MOB;
	}
	
	public int GetOpinion()
	{
		return opinion;
	}
	
	public string getName()
	{
		return m_displayName;
	}
	
	public int OpinionCheck()
	{
		// Returns 0 if this actor will only fight back
		// Returns 1 for a middling opinion
		// Returns 2 if it won't even retaliate due to high opinion
		
		if(opinion < 33)
			return 0;
		if(opinion < 66)
			return 1;
		
		return 2;
	}
	
	public void Move()
	{
		if(AIstate == AI_STATE.AI_STATE_TALK)
		{
			// Actor should freeze since we've begun conversation by this point, wait for next keystroke
			int lol = 0;
		}
		
	}
	
	public void Move(float m_x, float m_y, float m_z)
	{
		if(AIstate == AI_STATE.AI_STATE_TALK)
		{
			// Actor should freeze since we've begun conversation by this point, wait for next keystroke
			int lol = 0;
			Vector3 target = new Vector3(m_x, m_y, m_z);
		}
		
	}
	
	/// <summary>
	/// Requires SetEntity to have been called first; every constructor leaves entity null.
	/// </summary>
	public void SetDestination(float m_x, float m_z)
	{
		entity.m_destinationpos.x = m_x;
		entity.m_destinationpos.z = m_z;
	}

	public void ShiftPosition(float m_x, float m_y, float m_z)
	{
		entity.m_pos.x += m_x;
		entity.m_pos.y += m_y;
		entity.m_pos.z += m_z;
	}
	
	public void SetPosition(float m_x, float m_y, float m_z)
	{
		entity.m_pos.x = m_x;
		entity.m_pos.y = m_y;
		entity.m_pos.z = m_z;
	}
	
	public void ShiftOpinion(int m_shift)
	{
		opinion += m_shift;
	}
	
	public void SetOpinion(int m_set)
	{
		opinion = m_set;
	}
	
	public void SetEntity(CMD5_ModelController m_entity)
	{
		entity = m_entity;
	}
		
	/// <summary>
	/// Sets the new state and then calls Move, which only checks for the talk state.
	/// </summary>
	public void ChangeAIState(AI_STATE in_state)
	{
		AIstate = in_state;
		Move();
	}

	public string GetClanName()
	{
		return clanName;
	}

	public int GetClanLevel()
	{
		return clanLevel;
	}
}
