using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One character slot, assembled from several model components.
/// </summary>
internal class CBodyPart
{
	// Slot Number identifier
	int				m_slotNumber;

	bool			m_hidden;

	// Slot elements - each part is broken down into X number of sub-pieces
	// these are assets whose parts are collated to make a slot.
	List<ModelComponent> m_slotElements = new List<ModelComponent>();

	// Member Functions

	public CBodyPart()
	{
		m_slotElements.Clear();
		m_slotNumber=0;
		m_hidden = false;
	}

	public CBodyPart( int slot )
	{
		m_slotElements.Clear();
		m_slotNumber = slot;
		m_hidden = false;
	}

	public void AddSlotElement( ModelComponent newElement )
	{
		m_slotElements.Add( newElement );
	}

	public void RemoveSlotElementAt( int i )
	{
		// Indexes at or past the count are ignored.
		if ( i < GetNumberOfElements( ) )
		{
			m_slotElements.RemoveAt( i );
		}
	}

	public int GetNumberOfElements()
	{
		return m_slotElements.Count;
	}

	public ModelComponent GetSlotElementAt( int i )
	{
		return m_slotElements[ i ];
	}
	
	public void ClearData( CResourceManager theManager )
	{
	}

	public int GetSlotNumber()
	{
		return m_slotNumber;
	}

	public void SetSlotNumber( int slot )
	{
		m_slotNumber = slot;
	}

	public void SetHidden( bool newVal )
	{
        m_hidden = newVal;
	}

	public bool GetHidden()
	{
		return m_hidden;
	}
}
