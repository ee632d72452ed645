/*
 * Keeps one clan's ID, name, message and member roster, plus singular and plural rank labels read
 * from text resources in the constructor. Members can be listed, filtered by online state, found
 * by server ID, or sorted so the highest ranks come first.
 */
using System.Collections.Generic;
using System;

public class CClan
{
    private int m_clanID;
    private string m_clanName;
    private string m_clanMessage;

    private List<CStringsForID> m_rankStrings;
    private List<CStringsForID> m_pluralRankStrings;

    private List<CSocialPlayerCharacter> m_clanMembers;

    /// <summary>
    /// Higher values mean higher ranks, and SortByRank relies on this numeric order.
    /// </summary>
    public enum CLAN_RANK
    {
        CLAN_RANK_NONE = -1,
        CLAN_RANK_RECRUIT = 0,
        CLAN_RANK_MEMBER = 1,
        CLAN_RANK_NOBLE = 2,
        CLAN_RANK_GENERAL = 3,
        CLAN_RANK_LEADER = 4,
    };

	public CClan()
	{
		m_clanMembers = new List<CSocialPlayerCharacter>();
		m_rankStrings = new List<CStringsForID>();
		m_pluralRankStrings = new List<CStringsForID>();

		// Rank labels are looked up by rank number in GetStringForRank and GetPluralStringForRank.
		CStringsForID.ReadStringIDsIntoVector(m_rankStrings, "clan_ranks");
		CStringsForID.ReadStringIDsIntoVector(m_pluralRankStrings, "plural_clan_ranks");
	}

	public void DestroyClanLists()
	{
		m_clanMembers.Clear();
	}

	public void SetClanID(int newID)
	{
		m_clanID = newID;
	}

	public void setClanName(string newName)
	{
		m_clanName = newName;	
	}

	public void SetClanMessage(string newMessage)
	{
		m_clanMessage = newMessage;	
	}

    public List<CSocialPlayerCharacter> GetClanMembers()
    {
        return m_clanMembers;
    }

    /// <summary>
    /// FindAll builds a new list, so changes to the result leave the roster untouched.
    /// </summary>
    public List<CSocialPlayerCharacter> GetClanMembers(bool online)
    {
        return m_clanMembers.FindAll(member => member.Online == online);
    }

	public int GetNumClanMembers()
	{
		return m_clanMembers.Count;	
	}

	public string GetClanName()
	{
		return m_clanName;	
	}

	public string GetClanMessage()
	{
		return m_clanMessage;	
	}

	public int GetClanID()
	{
		return m_clanID;
	}

	public CSocialPlayerCharacter GetLinkForID(int characterID)
	{
        List<CSocialPlayerCharacter> allMembers = GetClanMembers();

        // List.Find returns null when no member has this server ID.
        return allMembers.Find(member => member.m_serverID == characterID);
	}

    public string GetStringForRank(int rank)
    {
        return CStringsForID.GetStringForID(m_rankStrings, rank);
    }

    public string GetPluralStringForRank(int rank)
    {
        return CStringsForID.GetStringForID(m_pluralRankStrings, rank);
    }


	public void SortClan()
	{
		m_clanMembers.Sort(SortByRank);	
	}
	
    /// <summary>
    /// Sorts by descending m_clanRank so leaders come first. Example: ranks 4 and 1 compare as -1,
    /// which puts the rank-4 member ahead. Equal ranks return 0, and List.Sort is not stable, so
    /// members of the same rank may swap places.
    /// </summary>
    public int SortByRank(object first, object second)
    {
        if (first == null)
        {
            return -1;
        }

        if (second == null)
        {
            return 1;
        }

        if (((CSocialPlayerCharacter)first).m_clanRank > ((CSocialPlayerCharacter)second).m_clanRank)
	{
        return -1;
	}
        if (((CSocialPlayerCharacter)first).m_clanRank < ((CSocialPlayerCharacter)second).m_clanRank)
	{
        return 1;
    }
        return 0;
}
	
    /// <summary>
    /// Like DestroyClanLists, this clears only the members; the ID, name, message and rank labels
    /// remain.
    /// </summary>
    public void DestroyClanInfo()
    {
        m_clanMembers.Clear();
    }
};
