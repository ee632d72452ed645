using UnityEngine;
using System.Collections.Generic;

internal class ShopData
{
	private bool m_waitingForReply;
	private List<CItem> m_shopItems = new List<CItem>();
	private int m_shopID = -1;
	private int m_npcID = -1;

	public ShopData()
	{

	}

	internal List<CItem> ShopItems
	{
		get
		{
			return m_shopItems;
		}
	}

	internal int ShopID
	{
		get
		{
			return m_shopID;
		}
	}

	internal int NpcID
	{
		get
		{
			return m_npcID;
		}
	}

	internal bool WaitingForReply
	{
		get
		{
			return m_waitingForReply;
		}

		set
		{
			m_waitingForReply = value;
		}
	}

	/// <summary>
	/// set the shop items empty
	/// </summary>
	internal void EmptyShop()
	{
		m_shopItems.Clear();
	}

	/// <summary>
	/// add an item to the shop
	/// </summary>
	/// <param name="newItem">item to add</param>
	internal void AddItem (CItem newItem)
	{
		m_shopItems.Add(newItem);
	}

	/// <summary>
	/// Changing shop clears the items held for the previous one; the reply flag is left as it is.
	/// </summary>
	internal void SetUpForShop(int npcID, int shopID)
	{
		m_shopID = shopID;
		m_npcID = npcID;
		EmptyShop();
	}

}
