using System.Collections.Generic;

/// <summary>
/// A quest the player is on: its texts and the state of each of its stages.
/// </summary>
internal class Quest
{
	internal int m_questID;
	internal QuestTemplate m_QuestTemplate;
	internal List<QuestStage> stages = new List<QuestStage>();

	internal Quest(int questID)
	{
		m_questID = questID;
		m_QuestTemplate = QuestTemplate.GetTemplate(questID);
		for (int i = 0; i < m_QuestTemplate.stageText.Count; i++)
		{
			stages.Add(new QuestStage());
		}
	}

	internal QuestStage GetStage(int stageNumber)
	{
		if (stageNumber < 0 || stageNumber >= stages.Count)
		{
			return null;
		}
		return stages[stageNumber];
	}
}
