/*
 * Holds one numbered set of HUD slots, each slot holding a CHudItem that refers to a skill, a
 * consumable or nothing. SetCapacity only grows the set, filling it with empty items. SetSlot
 * replaces an existing slot and raises m_changed when the contents differ. CheckSlotsStillValid
 * empties slots whose consumable is gone from the inventory or whose skill the player no longer
 * has.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

////////////////////////////////////////////////////////////////////////////////

public class CSlotSet
{
	// Member Data

	private List<CHudItem>	m_slots = new List<CHudItem>();
	private int				m_setID;
	/// <summary>
	/// Raised by SetSlot and cleared only through SetChanged(false), so callers decide when a
	/// change has been handled.
	/// </summary>
	private bool			m_changed;

	// Member Functions

	public CSlotSet( int setID )
	{
		m_setID = setID;
	}

	internal List<CHudItem> Slots
	{
		get { return m_slots; }
	}

	internal bool GetChanged()
	{
		return m_changed;
	}

	internal void SetChanged( bool newVal )
	{
		m_changed = newVal;
	}

	/// <summary>
	/// Never shrinks the set; a smaller capacity leaves it unchanged, and new slots are empty
	/// items.
	/// </summary>
	internal void SetCapacity( int newCapacity )
	{
		if ( m_slots.Count < newCapacity )
		{
			int sanity = 0;

			while ( m_slots.Count < newCapacity && sanity < 1000 )
			{
				CHudItem newSlot = new CHudItem( ICON_TYPE.NONE, GetNumSlotsInSet(), -1 );
				AddSlot( newSlot );
			}
		}
	}

	internal int GetNumSlotsInSet()
	{
		return m_slots.Count;
	}

	private void AddSlot( CHudItem newSlot )
	{
		m_slots.Add( newSlot );
		int newSlotNum = m_slots.Count - 1;
		// Keeps each item's m_slotNum equal to its index in the list.
		newSlot.m_slotNum = newSlotNum;
	}

	/// <summary>
	/// Indexes outside the list are ignored. A null item is replaced by an empty one and always
	/// counts as a change; otherwise Equals decides whether the slot changed.
	/// </summary>
	internal void SetSlot( int slotNum, CHudItem newSlot )
	{
		CHudItem currSlot = GetSlot( slotNum );

		if ( currSlot != null )
		{  
			bool slotChanged = false;

			if ( newSlot != null )
			{
				slotChanged = !( newSlot.Equals( currSlot ) );
			}
			else
			{
				newSlot = new CHudItem( ICON_TYPE.NONE, 0, -1 ); ;
				slotChanged = true;
			}
			
			m_slots[ slotNum ] = newSlot;

			if ( slotChanged )
			{
				m_changed = true;
			}
		}
	}

	internal CHudItem GetSlot( int i )
	{
		if ( i >= 0 && i < m_slots.Count )
		{
			return m_slots[ i ];
		}

		return null;
	}

	/// <summary>
	/// Clearing goes through SetSlot, so emptying any slot raises m_changed.
	/// </summary>
	internal void CheckSlotsStillValid( CInventory inv, CGame game )
	{
		for ( int i = 0; i < m_slots.Count; i++ )
		{
			CHudItem slot = m_slots[i];

			if ( slot.m_itemType == ICON_TYPE.CONSUMABLE )
			{
				// Look for the item
				CItem item = inv.getItemFromServerID( slot.m_serverID );
				if ( item == null )
				{
					CHudItem emptyNewSlot = new CHudItem( ICON_TYPE.NONE, 0, -1 );
					SetSlot( i, emptyNewSlot );
				}

			}
			else if ( slot.m_itemType == ICON_TYPE.SKILL )
			{
				// Look for the skill
				CSkill skill = game.GetPlayer().getSkillForID( slot.m_serverID );
				if ( skill == null )
				{
					CHudItem emptyNewSlot = new CHudItem( ICON_TYPE.NONE, 0, -1 );
					SetSlot( i, emptyNewSlot );
				}
			}			
		}
	}

	internal int GetSetID()
	{
		return m_setID;
	}
}

////////////////////////////////////////////////////////////////////////////////
