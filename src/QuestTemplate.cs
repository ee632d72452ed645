using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The texts of a quest: its name, its description and one text per stage. All quests are read
/// once from TextFiles/quest_list.txt, one quest a line: "id|name|text|stage 1 text|stage 2 text...".
/// </summary>
internal class QuestTemplate
{
	internal int questID;
	internal string questName;
	internal string questText;
	internal List<string> stageText = new List<string>();

	private static List<QuestTemplate> m_templates = null;

	internal QuestTemplate(int id, string name, string text)
	{
		questID = id;
		questName = name;
		questText = text;
	}

	/// <summary>
	/// The template of a quest; a quest missing from the list gets an empty one named after its ID,
	/// so the quest still shows.
	/// </summary>
	internal static QuestTemplate GetTemplate(int questID)
	{
		if (m_templates == null)
		{
			LoadTemplates();
		}
		for (int i = 0; i < m_templates.Count; i++)
		{
			if (m_templates[i].questID == questID)
			{
				return m_templates[i];
			}
		}
		CUtilities.logDebug("no quest template for quest " + questID);
		return new QuestTemplate(questID, "Quest " + questID, string.Empty);
	}

	private static void LoadTemplates()
	{
		m_templates = new List<QuestTemplate>();
		TextAsset ta = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/quest_list.txt");
		if (ta == null)
		{
			CUtilities.logDebug("failed to load quest list");
			return;
		}
		using (StringReader reader = new StringReader(ta.text))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string[] values = line.Split('|');
				if (values.Length < 3)
				{
					continue;
				}
				QuestTemplate template = new QuestTemplate(int.Parse(values[0]), values[1], values[2]);
				for (int i = 3; i < values.Length; i++)
				{
					template.stageText.Add(values[i]);
				}
				m_templates.Add(template);
			}
		}
	}
}
