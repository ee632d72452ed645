using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public class CSpawnIconInfo
{
	public SII_TYPE	m_type;
	public int	m_param1;
	public int	m_param2;
    public int m_param3;

    public CSpawnIconInfo(SII_TYPE type, int param1, int param2, int param3)
    {
		m_type = type;
		m_param1 = param1;
		m_param2 = param2;
		m_param3 = param3;
	}

	/// <summary>
	/// True when this icon should replace currentInfo on the map; no current info always means
	/// true, and SII_NONE never wins.
	/// </summary>
	public bool TakesPreferenceOver(CSpawnIconInfo currentInfo)
	{
		bool ret = true;
		if (currentInfo == null)
			return ret;

		SII_TYPE currentType = currentInfo.m_type;

		//see if this has no icons - then return false
		if (m_type == SII_TYPE.SII_NONE)
			return false;			// it has no icons and should be ignored - even if it is the first one

		// don't need to check for the new type as that should have been done outside the function
		// but the old type might have NONE, which is a lesser priority than any icon
		if (currentType == SII_TYPE.SII_NONE)
			return true;

		// don't want to check the same type again, as it won't take any priority if the type is the same
		if (currentType == m_type)
			return false;

		// now check each case
		switch(m_type)
		{
		// Shop is the lowest icon, so it never replaces another type.
		case SII_TYPE.SII_SHOP:
			ret = false;
			break;

		// Trainer only replaces a shop.
		case SII_TYPE.SII_TRAINER:
			if (currentType == SII_TYPE.SII_SHOP)
				ret = true;
			else
				ret = false;
			break;

		// quest code should not have got this far since the value would have been the same for both.
		// which means that the above check for same type would have returned false
		// so we don't need to check against that here.
		case SII_TYPE.SII_QUEST_GIVER:
		case SII_TYPE.SII_QUEST_GIVER_NOT_YET:
			// Quest givers lose only to a quest advancer; the SII_NONE branch cannot be hit since
			// SII_NONE was already handled above.
			if (currentType == SII_TYPE.SII_QUEST_ADVANCER)
				ret = false;
			else if (currentType == SII_TYPE.SII_NONE && m_type == SII_TYPE.SII_QUEST_GIVER_NOT_YET)
				ret = false;
			else
				ret = true;
			break;

		// Quest advancer replaces every other icon type.
		case SII_TYPE.SII_QUEST_ADVANCER:
			ret = true;
			break;


		// there shouldn't be any more, as the rest are the same group or none.
		default:
			ret = false;
			break;

		};

		return ret;
	}
};

public class CSpawnIconInfoCollection
{
	public int							m_spawn_point_id;
	public int							m_mobTemplate_id;
	public List<CSpawnIconInfo>		m_SpawnIconInfos = new List<CSpawnIconInfo>();

	/// <summary>
	/// Line format is "spawnPoint,mobTemplate;type,p1[,p2[,p3]];..."; missing p2 and p3 become 0,
	/// and a missing p1 throws.
	/// </summary>
	public CSpawnIconInfoCollection(string infoString)
	{
		string[] st_info = infoString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);	// collection of SpawnIconInfo
		string[] st_spawn_ids = st_info[0].Split(',');
		m_spawn_point_id = int.Parse(st_spawn_ids[0]);
		m_mobTemplate_id = int.Parse(st_spawn_ids[1]);

		for (int i=1; i<st_info.Length; i++)
		{
			string[] st_params = st_info[i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries); // contains Type, Param1, Param2 and possibly Param3
			SII_TYPE type	= (SII_TYPE) int.Parse(st_params[0]);
			int param1		= int.Parse(st_params[1]);
			int param2		= 0;
			if (st_params.Length > 2)
				param2 = int.Parse(st_params[2]);

            int param3 = 0;
            if (st_params.Length > 3)
				param3 = int.Parse(st_params[3]);

			CSpawnIconInfo spawnIconInfo = new CSpawnIconInfo(type, param1, param2, param3);
			m_SpawnIconInfos.Add(spawnIconInfo);
		}
	}
};

public class CSpawnIconInfoManager
{
public List<CSpawnIconInfoCollection>		m_SpawnIconInfoCollections = new List<CSpawnIconInfoCollection>();

	public CSpawnIconInfoManager()
	{
		TextAsset file = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/spawn_icon_info.txt" );

		using (StringReader reader = new StringReader(file.text))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				CSpawnIconInfoCollection iconInfoCollection = new CSpawnIconInfoCollection(line);
				m_SpawnIconInfoCollections.Add(iconInfoCollection);
			}
		}

	}

	/// <summary>
	/// Linear search over every collection; returns null when nothing matches the spawn point and
	/// template pair.
	/// </summary>
	public CSpawnIconInfoCollection	getSpawnIconInfoCollection(int spawn_point_id, int mobTemplateID)
	{
		for (int i=0; i<m_SpawnIconInfoCollections.Count; i++)
		{
			if (m_SpawnIconInfoCollections[i].m_spawn_point_id == spawn_point_id && m_SpawnIconInfoCollections[i].m_mobTemplate_id == mobTemplateID)
			{
				return m_SpawnIconInfoCollections[i];
			}
			
		}
		return null;
	}

};
