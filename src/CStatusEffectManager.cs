/*
 * Loads status effect definitions from a text resource when the manager is built, and answers
 * lookups by effect ID, level and PvP flag. Each CStatusEffectInfo holds a list of
 * CStatusEffectLevel rows. Those rows supply the numbers that getUnModifiedAmount and
 * getModifiedAmount round into whole amounts, and GetDescription puts those amounts into the
 * placeholder tokens of the effect's text. The manager also keeps a list of icon textures keyed by
 * icon ID, with a reference count on each.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

internal class CStatusEffectIcon
{
    public int m_iconID;
    public UnityEngine.Texture2D m_tex;
    /// <summary>
    /// Reference count; the constructor leaves it at 0, AddStatusEffectIcon raises it, and
    /// RemoveStatusEffectIcon drops the entry once it falls to 0 or below.
    /// </summary>
    public int m_count;
	
	public CStatusEffectIcon(int in_ID, UnityEngine.Texture2D in_tex)
	{
		m_iconID = in_ID;
		m_tex = in_tex;
	}
}

/* defines common infomation on a status effect
*/
public class CStatusEffectLevel
{
	public int m_templateLevel;
	public int m_class_level;
	public double m_amount;
	public double m_baseAmount;
	public double m_duration;
	public int m_templateID;
	public bool m_pvp;
	
	public CStatusEffectLevel(int templateLevel, int templateID, int class_level, double amount, double duration, double baseAmount, bool pvp)
	{
		m_templateLevel = templateLevel;
		m_templateID = templateID;
		m_class_level = class_level;
		m_amount = amount;
		m_duration = duration;
		m_baseAmount = baseAmount;
		m_pvp = pvp;
	}
	
	/// <summary>
	/// Rounds the sum up, so base 1.5 plus amount 2.2 gives 4; for negatives Ceiling rounds toward
	/// zero, so -3.7 gives -3.
	/// </summary>
	public int getUnModifiedAmount()
	{
		return (int) System.Math.Ceiling(m_baseAmount + m_amount);
	}
	
	/// <summary>
	/// Only m_amount is scaled, by 1 plus the square roots of abilityLevel/100 and statModifier.
	/// Example: base 2, amount 10, abilityLevel 25, statModifier 0.25 gives 2 + 10 * (1 + 0.5 +
	/// 0.5) = 22.
	/// </summary>
	public int getModifiedAmount(int abilityLevel, float statModifier)
	{
		return (int) System.Math.Ceiling(m_baseAmount + m_amount * (1 + System.Math.Sqrt(abilityLevel / 100.0f) + System.Math.Sqrt(statModifier)));
	}
}

public class CStatusEffectInfo
{
	public int m_ID;
	public int m_iconID; // The icon prefix
	public int m_effectType;
	public string m_name;
	public string m_description;
	
	private List<CStatusEffectLevel> m_effectLevels = new List<CStatusEffectLevel>();
	
	public CStatusEffectInfo(int in_ID, int in_iconID, string in_name, string in_desc, int effectType)
	{
		m_ID = in_ID;
		m_iconID = in_iconID;
		m_name = in_name;
		m_description = in_desc;
		m_effectType = effectType;
	}
	
	/// <summary>
	/// Returns the first row whose template level and PvP flag both match, or null when none does.
	/// </summary>
	public CStatusEffectLevel getLevel(int level, bool pvp)
	{
		for (int i = 0; i < m_effectLevels.Count; ++i)
		{
			if (m_effectLevels[i].m_templateLevel == level && m_effectLevels[i].m_pvp == pvp)
			{
				return m_effectLevels[i];
			}
		}
		
		return null;
	}
	
	public void addLevel(CStatusEffectLevel newLevel)
	{
		m_effectLevels.Add(newLevel);
	}
	
	/// <summary>
	/// &lt;AM&gt; and &lt;-AM&gt; take the unmodified amount and its negation, and &lt;AMA&gt; and
	/// &lt;-AMA&gt; take the modified amount and its negation, each replaced wherever it occurs.
	/// With amounts 5 and 8, Deals &lt;AMA&gt; (base &lt;AM&gt;) becomes Deals 8 (base 5). No token
	/// contains another, so the replacement order does not change the result.
	/// </summary>
	internal string GetDescription(CGame game, CCharacterStatusEffect statusEffect)
	{
		int unModifedAmount = statusEffect.GetEffectLevel().getUnModifiedAmount();
		int modifiedAmount = statusEffect.GetEffectLevel().getModifiedAmount((int) statusEffect.getCasterAbilityLevel(), statusEffect.getStatModifier());
		
		string str = m_description.Replace("<AM>", unModifedAmount.ToString());
		string str2 = str.Replace("<-AM>", (-unModifedAmount).ToString());
		string str3 = str2.Replace("<AMA>", modifiedAmount.ToString());
		string str4 = str3.Replace("<-AMA>", (-modifiedAmount).ToString());
		
		return str4;
	}
}

internal class CStatusEffectManager
{
	private CGame m_game;
	
	List<CStatusEffectIcon> m_effectIcons = new List<CStatusEffectIcon>();
	List<CStatusEffectInfo> m_effectInfos = new List<CStatusEffectInfo>();
	
	public CStatusEffectManager(CGame in_game)
	{
		m_game = in_game;
		loadStatusEffectInfo();
	}
	
	/// <summary>
	/// The resource is read as blocks: a header line split on '^' into ID, level count, name, icon
	/// ID, description and effect type, then that many comma-separated level lines. A non-numeric
	/// field makes Parse throw out of the constructor.
	/// </summary>
	private void loadStatusEffectInfo()
	{
		TextAsset asset = (TextAsset) CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/status_effects_list.txt");
		using (StringReader reader = new StringReader(asset.text))
		{
			string line = null;
			while (true)
			{
				line = reader.ReadLine();
				
				if (line == null)
				{
					break;
				}
				
				string[] tokens = line.Split('^');
				
				// ID
				int ID = int.Parse(tokens[0]);
				int numLevels = int.Parse(tokens[1]);
				string name = tokens[2];
				int iconID = int.Parse(tokens[3]);
				string description = tokens[4];
				int effectType = int.Parse(tokens[5]);
				
				CStatusEffectInfo info = new CStatusEffectInfo(ID, iconID, name, description, effectType);
				for (int i = 0; i < numLevels; ++i)
				{
					// The header's level count must match the lines that follow, or a level line
					// is read as a header or the reverse.
					string strLevel = reader.ReadLine();
					
					double level_unModifiedAmount = 0;
					double level_amount = 0;
					double level_duration = 0;
					int level_templateLevel = 0;
					bool level_pvp = false;
					
					// If the resource ends early the level is still added, with zero amounts and
					// duration, template level 0 and PvP off.
					if (strLevel != null)
					{
						string[] tokensLevel = strLevel.Split(',');
						
						// Columns: 0 template level, 1 becomes m_amount, 2 duration, 3 becomes
						// m_baseAmount, 4 PvP, true only for exactly 1. Invariant culture keeps
						// the dot as the decimal separator on any locale.
						level_templateLevel = int.Parse(tokensLevel[0]); 
						level_unModifiedAmount = double.Parse(tokensLevel[1], System.Globalization.CultureInfo.InvariantCulture); 
						level_amount = double.Parse(tokensLevel[3], System.Globalization.CultureInfo.InvariantCulture); 
						level_duration = double.Parse(tokensLevel[2], System.Globalization.CultureInfo.InvariantCulture);
						level_pvp = tokensLevel[4] == "1";
					}
					
					// The loop index becomes m_class_level, numbering levels 0, 1, 2 in file
					// order.
					CStatusEffectLevel newLevel = new CStatusEffectLevel(level_templateLevel, ID, i, level_unModifiedAmount, level_duration, level_amount, level_pvp);
					
					info.addLevel(newLevel);
				}
				m_effectInfos.Add(info);
			}
		}
	}
	
	public CStatusEffectInfo GetStatusEffectInfoForID(int statusID)
	{
		// -1 means no effect and returns null at once; if IDs repeat, the first info loaded wins.
		if (statusID == -1)
		{
			return null;
		}
		
		for (int i = 0; i < m_effectInfos.Count; ++i)
		{
			if (statusID == m_effectInfos[i].m_ID)
			{
				return m_effectInfos[i];
			}
		}
		
		return null;
	}
	
	public CStatusEffectIcon GetStatusEffectIcon(int in_ID)
	{
		for (int i = 0; i < m_effectIcons.Count; i++)
		{
			if (in_ID == m_effectIcons[i].m_iconID)
			{
				return m_effectIcons[i];
			}
		}
		return null;
	}
	
	public void AddStatusEffectIcon(int in_ID, string in_filename)
	{
		for (int i = 0; i < m_effectIcons.Count; i++)
		{
			if (in_ID == m_effectIcons[i].m_iconID)
			{
				m_effectIcons[i].m_count++;
				return;
			}
		}
	}
	
	/// <summary>
	/// The search ends only when an entry is removed; while the count stays positive the loop
	/// continues and would also decrement a later entry with the same ID.
	/// </summary>
	public void RemoveStatusEffectIcon(int in_ID)
	{
		for (int i = 0; i < m_effectIcons.Count; i++)
		{
			if (in_ID == m_effectIcons[i].m_iconID)
			{
				// Check the count
				CStatusEffectIcon effectIcon = m_effectIcons[i];
				if ((--effectIcon.m_count) <= 0)
				{
					m_effectIcons[i].m_tex = null;
					m_effectIcons.RemoveAt(i);
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// Takes the first info with the ID and asks it for the non-PvP row; if that info lacks the
	/// level, null is returned even if a later info shares the ID.
	/// </summary>
	public CStatusEffectLevel GetStatusEffectLevel(int effectID, int lvl)
	{
		for(int i = 0; i < m_effectInfos.Count; i++)
		{
			CStatusEffectInfo effectInfo = m_effectInfos[i];
			if(effectInfo != null )
			{
				if(effectInfo.m_ID == effectID )
				{
					CStatusEffectLevel level = effectInfo.getLevel(lvl, false);
					return level;
				}
			}
		}
		return null;
	}
}
