/*
 * Holds the result of one kill: who killed which mob instance, the experience and coins earned,
 * and item rewards added after construction. The constructor fills the numeric fields, and
 * AddRewardItem appends to a reward list that GetItemRewards exposes.
 */
using UnityEngine;
using System.Collections.Generic;

public class CDeathReport 
{
	private int m_killerID;
	private int m_mobTemplateID;
	private int m_mobServerID;
	private int m_expWon;
	private int m_coinsWon;
	private List<CItemReward> m_itemRewards = new List<CItemReward>();

	public CDeathReport(int killerID, int mobTemplateID, int mobServerID, int expWon, int coinsWon)
	{
		// The -1 reset is overwritten straight away by SetUp, so every field ends up holding its
		// constructor argument.
		NilAllPointers();
		SetUp(killerID, mobTemplateID, mobServerID, expWon, coinsWon);
	}

	private void NilAllPointers()
	{
		m_killerID = -1;
		m_mobTemplateID = -1;
		m_mobServerID = -1;
		m_expWon = -1;
		m_coinsWon = -1;
	}

	private void SetUp(int killerID, int mobTemplateID, int mobServerID, int expWon, int coinsWon)
	{
		m_killerID = killerID;
		m_mobTemplateID = mobTemplateID;
		m_mobServerID = mobServerID;
		m_expWon = expWon;
		m_coinsWon = coinsWon;
	}

	public void AddRewardItem(int itemTemplateID, int quantity)
	{
		CItemReward reward = new CItemReward(itemTemplateID, quantity);
		m_itemRewards.Add(reward);
	}

	/// <summary>
	/// Returns the list itself, not a copy, so anything the caller adds or removes changes this
	/// report's rewards.
	/// </summary>
	public List<CItemReward> GetItemRewards()
	{
		return m_itemRewards;
	}
 
	public int GetKillerID()
	{
		return m_killerID;
	}

	public int GetMobTemplateID()
	{
		return m_mobTemplateID;
	}

	public int GetMobServerID()
	{
		return m_mobServerID;
	}

	public int GetExpWon()
	{
		return m_expWon;
	}

	public int GetCoinsWon()
	{
		return m_coinsWon;
	}
}
