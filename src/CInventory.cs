using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

/// <summary>
/// One set of items: the bag list in server order, the equipped items indexed by EQUIP_SLOT and the
/// coins. The player, the bank, a shop, a mail and the trade and transfer boxes each keep one.
/// </summary>
public class CInventory
{
	/// <summary>
	/// The slot numbers are the server's equipment slot numbers and the index into m_EquipedItems,
	/// in the order of HW_CHARACTER_SLOT_IDS: equipment 0 to 7, jewellery 8 to 14, fashion 15 to 19.
	/// The inventory screens' SLOTS_X/SLOTS_Y tables and the page ranges follow this order.
	/// The second names of a value are the names that other pages use for the same slot.
	/// </summary>
	public enum EQUIP_SLOT
	{
		EQUIP_SLOT_NONE = -1,
		SLOT_WEAPON = 0,
		SLOT_HEAD = 1,
		SLOT_TORSO = 2,
		SLOT_LEGS = 3,
		SLOT_FEET = 4,
		SLOT_OFFHAND = 5,
		SLOT_HANDS = 6,
		SLOT_MISC = 7,
		SLOT_RING_R1 = 8,
		SLOT_RING_R2 = 9,
		SLOT_RING_L1 = 10,
		SLOT_RING_L2 = 11,
		SLOT_BANGLE_R = 12,
		SLOT_BANGLE_L = 13,
		SLOT_NECK = 14,
		SLOT_FASHION_HEAD = 15,
		SLOT_FASHION_TORSO = 16,
		SLOT_FASHION_LEGS = 17,
		SLOT_FASHION_FEET = 18,
		SLOT_FASHION_HANDS = 19,
		/// <summary>
		/// The number of equip slots, and the length of m_EquipedItems.
		/// </summary>
		SLOT_MAX = 20,
		/// <summary>
		/// The slot of a template that cannot be worn. It lies past the last slot, so it never
		/// indexes m_EquipedItems.
		/// </summary>
		SLOT_UNEQUIPABLE = 20,

		SLOT_MAINHAND = SLOT_WEAPON,
		RIGHT_HAND = SLOT_WEAPON,
		LEFT_HAND = SLOT_OFFHAND,
		SLOT_FASH_HEAD = SLOT_FASHION_HEAD,
		SLOT_FASH_TORSO = SLOT_FASHION_TORSO,
		SLOT_FASH_LEGS = SLOT_FASHION_LEGS,
		SLOT_FASH_FEET = SLOT_FASHION_FEET,
		SLOT_FASH_HANDS = SLOT_FASHION_HANDS,
		SLOT_RING1 = SLOT_RING_R1,
		SLOT_RING_1 = SLOT_RING_R1,
		/// <summary>
		/// The first slot past weapons and armour: jewellery, fashion and the unequipable items
		/// are the "other" items of the filters.
		/// </summary>
		EQUIP_SLOT_END_PHYSICAL = SLOT_RING_R1,
		SLOT_MIN_NON_EQUIPABLE = SLOT_RING_R1,
		SLOT_USABLE_1 = SLOT_RING_R1,
	}

	/// <summary>
	/// The name of each slot, indexed by EQUIP_SLOT, for the "Slot:" line of the item popups.
	/// </summary>
	internal static readonly string[] SLOT_NAMES = {
		"Main Hand",
		"Head",
		"Torso",
		"Legs",
		"Feet",
		"Off Hand",
		"Hands",
		"Misc",
		"Ring",
		"Ring",
		"Ring",
		"Ring",
		"Bracelet",
		"Bracelet",
		"Neck",
		"Fashion Head",
		"Fashion Torso",
		"Fashion Legs",
		"Fashion Feet",
		"Fashion Hands",
	};

	/// <summary>
	/// Which inventory this is on the server: 0 for the player's bag, 2 for the bank. It is sent
	/// with a swap request.
	/// </summary>
	internal char m_inventoryType;
	internal List<CItem> m_InventoryItems = new List<CItem>();
	internal CItem[] m_EquipedItems = new CItem[(int)EQUIP_SLOT.SLOT_MAX];
	internal int m_coins;
	internal int m_platCoins;

	internal CInventory()
	{
		m_inventoryType = (char)0;
		m_coins = 0;
		m_platCoins = 0;
	}

	/// <summary>
	/// The appearance model shown for an empty slot: the bare body part (0) for the armour
	/// slots, and nothing (-1) for every other slot.
	/// </summary>
	internal static int GetDefaultAppIDForSlot(EQUIP_SLOT slot)
	{
		switch (slot)
		{
			case EQUIP_SLOT.SLOT_HEAD:
			case EQUIP_SLOT.SLOT_TORSO:
			case EQUIP_SLOT.SLOT_LEGS:
			case EQUIP_SLOT.SLOT_FEET:
			case EQUIP_SLOT.SLOT_HANDS:
				return 0;
			default:
				return -1;
		}
	}

	internal int getCoins()
	{
		return m_coins;
	}

	internal void setCoins(int coins)
	{
		m_coins = coins;
	}

	internal int getPlatCoins()
	{
		return m_platCoins;
	}

	internal void setPlatCoins(int platCoins)
	{
		m_platCoins = platCoins;
	}

	internal void clearInventoryItems()
	{
		m_InventoryItems.Clear();
	}

	internal void clearEquipedItems()
	{
		for (int i = 0; i < m_EquipedItems.Length; i++)
		{
			m_EquipedItems[i] = null;
		}
	}

	internal void addToInventory(CItem item)
	{
		m_InventoryItems.Add(item);
	}

	internal void removeItem(CItem item)
	{
		m_InventoryItems.Remove(item);
	}

	/// <summary>
	/// Looks in the bag first and then in the equipped slots. Null when neither holds the id.
	/// </summary>
	internal CItem getItemFromServerID(int serverID)
	{
		for (int i = 0; i < m_InventoryItems.Count; i++)
		{
			if (m_InventoryItems[i] != null && m_InventoryItems[i].m_ServerInventoryID == serverID)
			{
				return m_InventoryItems[i];
			}
		}
		for (int i = 0; i < m_EquipedItems.Length; i++)
		{
			if (m_EquipedItems[i] != null && m_EquipedItems[i].m_ServerInventoryID == serverID)
			{
				return m_EquipedItems[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The equipped slot that holds the item with this server id, or -1.
	/// </summary>
	internal int GetEquipmentSlotForID(int serverID)
	{
		for (int i = 0; i < m_EquipedItems.Length; i++)
		{
			if (m_EquipedItems[i] != null && m_EquipedItems[i].m_ServerInventoryID == serverID)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// The total number held in the bag of the items with this template id.
	/// </summary>
	internal int getInventoryCount(int templateID)
	{
		int count = 0;
		for (int i = 0; i < m_InventoryItems.Count; i++)
		{
			if (m_InventoryItems[i] != null && m_InventoryItems[i].GetTemplateID() == templateID)
			{
				count += m_InventoryItems[i].m_number;
			}
		}
		return count;
	}

	/// <summary>
	/// The first bag item with this template id, or null.
	/// </summary>
	internal CItem GetItemOfInventoryIDType(int templateID)
	{
		for (int i = 0; i < m_InventoryItems.Count; i++)
		{
			if (m_InventoryItems[i] != null && m_InventoryItems[i].GetTemplateID() == templateID)
			{
				return m_InventoryItems[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The first empty slot that an item of this template slot can be worn in (any ring slot for
	/// a ring, either bracelet slot for a bracelet, else its own slot), or -1 when all are taken.
	/// </summary>
	internal int GetFirstFreeSlotForSlotType(EQUIP_SLOT slotType)
	{
		for (int i = 0; i < m_EquipedItems.Length; i++)
		{
			if (m_EquipedItems[i] == null && CItemTemplate.SlotsAreInterchangeable(slotType, (EQUIP_SLOT)i))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// The appearance (model) id shown for a slot: the worn item's, or the slot's default when
	/// the slot is empty.
	/// </summary>
	internal int getEquipmentTemplateID(int slot)
	{
		if (slot < 0 || slot >= m_EquipedItems.Length || m_EquipedItems[slot] == null)
		{
			return GetDefaultAppIDForSlot((EQUIP_SLOT)slot);
		}
		return m_EquipedItems[slot].m_appearanceID;
	}

	internal int getWeaponTemplateID()
	{
		return getEquipmentTemplateID((int)EQUIP_SLOT.SLOT_WEAPON);
	}

	internal int getOffHandTemplateID()
	{
		return getEquipmentTemplateID((int)EQUIP_SLOT.SLOT_OFFHAND);
	}

	internal int getMiscTemplateID()
	{
		return getEquipmentTemplateID((int)EQUIP_SLOT.SLOT_MISC);
	}

	/// <summary>
	/// Puts an appearance-only item of this template in a slot, for a character whose real items
	/// are not known (character list, other players). It has no server inventory id (-1), which
	/// is how deleteTempEquipmentItems finds it. A template id of 0 or less, or one that the
	/// manager does not know, leaves the slot empty and gives null.
	/// </summary>
	internal CItem CreateEquipmentAppItem(CItemManager itemManager, int templateID, int slot)
	{
		if (slot < 0 || slot >= m_EquipedItems.Length)
		{
			return null;
		}
		CItem item = null;
		if (templateID > 0 && itemManager != null)
		{
			CItemTemplate template = itemManager.GetItemTemplateForID(templateID);
			if (template != null)
			{
				item = new CItem(template);
			}
		}
		m_EquipedItems[slot] = item;
		return item;
	}

	// The preview of a new character wears its class's starting items in their own slots.

	internal CItem createWeaponAppItem(CItemManager itemManager, int templateID)
	{
		return CreateEquipmentAppItem(itemManager, templateID, (int)EQUIP_SLOT.SLOT_WEAPON);
	}

	internal CItem createOffHandAppItem(CItemManager itemManager, int templateID)
	{
		return CreateEquipmentAppItem(itemManager, templateID, (int)EQUIP_SLOT.SLOT_OFFHAND);
	}

	internal CItem createChestAppItem(CItemManager itemManager, int templateID)
	{
		return CreateEquipmentAppItem(itemManager, templateID, (int)EQUIP_SLOT.SLOT_TORSO);
	}

	internal CItem createLegAppItem(CItemManager itemManager, int templateID)
	{
		return CreateEquipmentAppItem(itemManager, templateID, (int)EQUIP_SLOT.SLOT_LEGS);
	}

	internal CItem createFeetAppItem(CItemManager itemManager, int templateID)
	{
		return CreateEquipmentAppItem(itemManager, templateID, (int)EQUIP_SLOT.SLOT_FEET);
	}

	internal CItem createHandsAppItem(CItemManager itemManager, int templateID)
	{
		return CreateEquipmentAppItem(itemManager, templateID, (int)EQUIP_SLOT.SLOT_HANDS);
	}

	internal CItem createMiscAppItem(CItemManager itemManager, int templateID)
	{
		return CreateEquipmentAppItem(itemManager, templateID, (int)EQUIP_SLOT.SLOT_MISC);
	}

	/// <summary>
	/// Empties the slots that hold appearance-only items, before the real equipment is read.
	/// </summary>
	internal void deleteTempEquipmentItems()
	{
		for (int i = 0; i < m_EquipedItems.Length; i++)
		{
			if (m_EquipedItems[i] != null && m_EquipedItems[i].m_ServerInventoryID == -1)
			{
				m_EquipedItems[i] = null;
			}
		}
	}

	/// <summary>
	/// Swaps the places of two bag items and tells the server the new order of this inventory.
	/// </summary>
	internal void swapSlotsWithServerIDs(CController controller, int serverID1, int serverID2)
	{
		int index1 = -1;
		int index2 = -1;
		for (int i = 0; i < m_InventoryItems.Count; i++)
		{
			if (m_InventoryItems[i] == null)
			{
				continue;
			}
			if (index1 < 0 && m_InventoryItems[i].m_ServerInventoryID == serverID1)
			{
				index1 = i;
			}
			else if (index2 < 0 && m_InventoryItems[i].m_ServerInventoryID == serverID2)
			{
				index2 = i;
			}
		}
		if (index1 < 0 || index2 < 0)
		{
			return;
		}
		CItem item1 = m_InventoryItems[index1];
		CItem item2 = m_InventoryItems[index2];
		m_InventoryItems[index1] = item2;
		m_InventoryItems[index2] = item1;

		if (controller != null && controller.m_networkManager != null)
		{
			controller.m_networkManager.sendItemSwap(m_inventoryType, serverID1, item1.GetTemplateID(), serverID2, item2.GetTemplateID());
		}
	}

	/// <summary>
	/// Takes the item with this server id out of the bag or its equipped slot. With sendDelete
	/// the server is asked to destroy it as well.
	/// </summary>
	internal void dropItemWithServerID(CGame game, int serverID, bool sendDelete)
	{
		CItem dropped = null;
		for (int i = 0; i < m_InventoryItems.Count; i++)
		{
			if (m_InventoryItems[i] != null && m_InventoryItems[i].m_ServerInventoryID == serverID)
			{
				dropped = m_InventoryItems[i];
				m_InventoryItems.RemoveAt(i);
				break;
			}
		}
		if (dropped == null)
		{
			int slot = GetEquipmentSlotForID(serverID);
			if (slot >= 0)
			{
				dropped = m_EquipedItems[slot];
				m_EquipedItems[slot] = null;
			}
		}
		// The pages are laid out again when the server's reply brings the inventory.
		if (dropped != null && sendDelete && game != null && game.m_controller != null && game.m_controller.m_networkManager != null)
		{
			game.m_controller.m_networkManager.sendDeleteItem(dropped);
		}
	}

	/// <summary>
	/// The server changed one item (its template, count, binding or charges). The item is found
	/// by its server id, or else by the template id that it had (indexOfTemplateForDescription),
	/// and is replaced in its place. Returns true when the item is a worn one, so the model must
	/// be rebuilt.
	/// </summary>
	internal bool ReplaceItem(CItemManager itemManager, int indexOfTemplateForDescription, int serverInventoryID, int templateID, int quantity, bool bound, int chargesRemaining)
	{
		CItemTemplate template = itemManager.GetItemTemplateForID(templateID);
		if (template == null)
		{
			template = itemManager.GetDefaultTemplate();
		}
		CItem newItem = new CItem(template, serverInventoryID, quantity);
		newItem.m_bound = bound;
		newItem.m_remainingCharges = chargesRemaining;

		int slot = GetEquipmentSlotForID(serverInventoryID);
		if (slot >= 0)
		{
			newItem.m_equiped = true;
			m_EquipedItems[slot] = newItem;
			return true;
		}
		for (int i = 0; i < m_InventoryItems.Count; i++)
		{
			if (m_InventoryItems[i] != null && m_InventoryItems[i].m_ServerInventoryID == serverInventoryID)
			{
				m_InventoryItems[i] = newItem;
				return false;
			}
		}
		for (int i = 0; i < m_InventoryItems.Count; i++)
		{
			if (m_InventoryItems[i] != null && m_InventoryItems[i].GetTemplateID() == indexOfTemplateForDescription)
			{
				m_InventoryItems[i] = newItem;
				return false;
			}
		}
		m_InventoryItems.Add(newItem);
		return false;
	}

	/// <summary>
	/// Writes the number of different templates in the bag and then each template id once, so
	/// that the shop's reply can carry the sell prices of exactly these.
	/// </summary>
	internal void writeDistinctTemplateList(NetOutgoingMessage msg)
	{
		List<int> templateIDs = new List<int>();
		for (int i = 0; i < m_InventoryItems.Count; i++)
		{
			if (m_InventoryItems[i] == null)
			{
				continue;
			}
			int templateID = m_InventoryItems[i].GetTemplateID();
			if (!templateIDs.Contains(templateID))
			{
				templateIDs.Add(templateID);
			}
		}
		msg.WriteVariableInt32(templateIDs.Count);
		for (int i = 0; i < templateIDs.Count; i++)
		{
			msg.WriteVariableInt32(templateIDs[i]);
		}
	}
}
