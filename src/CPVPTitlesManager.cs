using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The PVP titles, read when it is constructed from two string tables in the id,field,text form
/// of CStringsForID:
///  - strings_for_id/pvp_rating_titles: id = the lowest rating that has the title.
///  - strings_for_id/pvp_ranking_titles: id = rank level * 100 + class type * 2 + 1 for a female
///    character (0 for a male one); an id of rank level * 100 alone is the title of that rank for
///    any class and gender.
/// </summary>
internal class CPVPTitlesManager
{
	private List<CStringsForID> m_ratingTitles = new List<CStringsForID>();
	private List<CStringsForID> m_rankingTitles = new List<CStringsForID>();

	internal CPVPTitlesManager()
	{
		CStringsForID.ReadStringIDsIntoVector(m_ratingTitles, "pvp_rating_titles");
		CStringsForID.ReadStringIDsIntoVector(m_rankingTitles, "pvp_ranking_titles");
	}

	/// <summary>
	/// The title of the highest rating step that the rating has reached; empty below the first.
	/// </summary>
	internal string getRatingTitle(int rating)
	{
		CStringsForID best = null;
		for (int i = 0; i < m_ratingTitles.Count; i++)
		{
			CStringsForID entry = m_ratingTitles[i];
			if (entry.m_stringID <= rating && (best == null || entry.m_stringID > best.m_stringID))
			{
				best = entry;
			}
		}
		if (best == null || best.m_theString == null)
		{
			return string.Empty;
		}
		return best.m_theString;
	}

	/// <summary>
	/// The title of a rank level for this class and gender, else the rank's general title, else
	/// empty.
	/// </summary>
	internal string getRankingTitle(int level, CLASS_TYPE classType, GENDER gender)
	{
		int genderPart = (gender == GENDER.GENDER_FEMALE) ? 1 : 0;
		string title = CStringsForID.GetStringForID(m_rankingTitles, level * 100 + (int)classType * 2 + genderPart);
		if (title == null)
		{
			title = CStringsForID.GetStringForID(m_rankingTitles, level * 100);
		}
		if (title == null)
		{
			return string.Empty;
		}
		return title;
	}
}
