/*
 * One stack of an item held by the player: it links to a shared CItemTemplate and keeps
 * per-instance state such as stack count, equip and bag flags, binding, charges and the server
 * inventory id. Getters that read through the template fall back to fixed defaults when no
 * template is set, so an item built only from an appearance id can still be queried.
 */
using UnityEngine;

[System.Serializable]
public class CItem
{
	public bool m_equiped;
	public bool m_bagged;
	public bool m_magical;
	public bool m_bound;
	public int m_remainingCharges;
	
	public int m_number;
	public CItemTemplate m_itemTemplate;
	
	public int m_appearanceID;
	
	/// <summary>
	/// Starts at -1 in the template-only and appearance-only constructors; InventoryContainer
	/// matches icons to items by this value and uses -1 for empty background slots.
	/// </summary>
	public int m_ServerInventoryID;
	public int m_drawX;
	public int m_drawY;
	public CItem(CItemTemplate itemTemplate)
	{
		m_itemTemplate = itemTemplate;
		m_appearanceID = itemTemplate.GetModelID();
		m_ServerInventoryID = -1;
		m_equiped = false;
		m_bagged = false;
		m_number = 1;
		m_drawX = 0;
		m_drawY = 0;
		m_bound = false;
		m_remainingCharges = 1;
	}
	
	/// <summary>
	/// With no template, name, subtype, armour and template id come back as their empty defaults,
	/// and the equipment slot reads as the weapon slot.
	/// </summary>
	public CItem(int appearanceID)
	{
		m_itemTemplate = null;
		m_appearanceID = appearanceID;
		m_ServerInventoryID = -1;
		m_equiped = false;
		m_bagged = false;
		m_number = 1;
		m_drawX = 0;
		m_drawY = 0;
	}
	
	/// <summary>
	/// Copies another item's state but resets the draw position to 0,0; the template reference is
	/// shared rather than duplicated.
	/// </summary>
	public CItem(CItem item)
	{
		m_bagged = item.m_bagged;
		m_drawX = 0;
		m_drawY = 0;
		m_equiped = item.m_equiped;
		m_appearanceID = item.m_appearanceID;
		m_itemTemplate = item.m_itemTemplate;
		m_magical = item.m_magical;
		m_number = item.m_number;
		m_ServerInventoryID = item.m_ServerInventoryID;
		m_bound = item.m_bound;
		m_remainingCharges = item.m_remainingCharges;
	}

	/// <summary>
	/// A null template is accepted, leaving m_appearanceID at 0; bound, magical and charges keep
	/// their field defaults here.
	/// </summary>
	public CItem(CItemTemplate itemTemplate, int serverInventoryID, int in_number)
	{
		m_itemTemplate = itemTemplate;
		if (itemTemplate != null)
		{
			m_appearanceID = itemTemplate.GetModelID();
		}
		m_equiped = false;
		m_bagged = false;
		m_ServerInventoryID = serverInventoryID;
		m_number = in_number;
		m_drawX = 0;
		m_drawY = 0;
	}
	
	public int GetSubtype()
	{
		if (m_itemTemplate == null)
		{
			return 0;
		}		
		return m_itemTemplate.m_subtype;
	}
	
	public void setNumber(int number)
	{
		m_number = number;
	}
	
	public int getNumber()
	{
		return m_number;
	}

	public string getItemName()
	{
		if (m_itemTemplate == null)
		{
			return string.Empty;
		}
		return m_itemTemplate.getName();
	}

	public bool getIsStackable()
	{
		if (m_itemTemplate == null)
		{
			return false;
		}
		return m_itemTemplate.m_stackable;
	}

	public int getArmour()
	{
		if (m_itemTemplate == null)
		{
			return 0;
		}
		return m_itemTemplate.getArmour();
	}

	public CInventory.EQUIP_SLOT getTemplateEquipmentSlot()
	{
		if (m_itemTemplate == null)
		{
			return CInventory.EQUIP_SLOT.SLOT_WEAPON;
		}
		return m_itemTemplate.m_EquipSlot;
	}

	public int GetTemplateID()
	{
		if (m_itemTemplate != null)
		{
			return m_itemTemplate.GetID();
		}
		return -1;
	}

	public int GetAppearanceID()
	{
		return m_appearanceID;
	}
};
