/*
 * Holds a scene entity's type, a selection flag and an optional actor. The type is set through the
 * accessors and decides, in select, whether the flag becomes true.
 */
using UnityEngine;

public class C3DEntity
{
	// Enums
	public enum ENTITY_TYPE
	{
		ENTITY_STATIC_3DS,
			ENTITY_MOB,
			ENTITY_NPC,
			ENTITY_CHARACTER,
			ENTITY_3DS_PICKUP,
			/// <summary>
			/// NONE is pinned to -1; the other values count up from 0 in declaration order.
			/// </summary>
			ENTITY_NONE = -1	// nothing to select
	};

	// Member Variables

	internal bool m_selected;
	internal CActor m_Actor;

	// Member Functions
	public C3DEntity()
	{
		m_selected = false;
	
		m_Actor = null;
	}
	
	private float intersect(Vector3 m_cameraPos, Vector3 raydest, float range)
	{
		return -1f;
	}

	private void select()
	{
		// Mobs, NPCs and pickups become selected. Static models, characters and NONE clear the
		// flag, characters and NONE through the default case.
		switch(m_EntityType)
		{
		case ENTITY_TYPE.ENTITY_MOB:
			m_selected = true;
			break;
		case ENTITY_TYPE.ENTITY_NPC:
			m_selected = true;
			break;
		case ENTITY_TYPE.ENTITY_STATIC_3DS:
			m_selected = false;
			break;
		case ENTITY_TYPE.ENTITY_3DS_PICKUP:
			m_selected = true;
			break;
		default:
			m_selected = false;
			break;
		}
	}

	internal ENTITY_TYPE m_EntityType;

	// Accessor and Mutator methods for accessing member data.
	public ENTITY_TYPE GetEntityType()
	{
		return m_EntityType;
	}

	public void SetEntityType(ENTITY_TYPE newType)
	{
		m_EntityType = newType;
	}
}
