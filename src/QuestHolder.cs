using System.Collections.Generic;

/// <summary>
/// The player's quests as the server reports them: the quests on hand with their stages, and the
/// IDs of the completed, available and not yet available quests. Requests go to the server, whose
/// replies make the changes ("Actually..." methods).
/// </summary>
internal class QuestHolder
{
	private CGame m_owner;

	internal List<Quest> m_currentQuests = new List<Quest>();
	internal List<int> m_completedQuests = new List<int>();
	internal List<int> m_availableQuests = new List<int>();
	internal List<int> m_notYetAvailableQuests = new List<int>();

	internal QuestHolder(CGame owner)
	{
		m_owner = owner;
	}

	internal Quest CreateQuest(int questID)
	{
		return new Quest(questID);
	}

	internal Quest GetQuest(int questID)
	{
		for (int i = 0; i < m_currentQuests.Count; i++)
		{
			if (m_currentQuests[i].m_questID == questID)
			{
				return m_currentQuests[i];
			}
		}
		return null;
	}

	internal string GetQuestName(int questID)
	{
		return QuestTemplate.GetTemplate(questID).questName;
	}

	internal bool IsCompleted(int questID)
	{
		return m_completedQuests.Contains(questID);
	}

	internal bool IsAvailable(int questID)
	{
		return m_availableQuests.Contains(questID);
	}

	internal bool IsNotYetAvailable(int questID)
	{
		return m_notYetAvailableQuests.Contains(questID);
	}

	/// <summary>
	/// The quest is on hand and the stage is open and not yet done.
	/// </summary>
	internal bool IsStageAvailable(int questID, int stageNumber)
	{
		QuestStage stage = GetStage(questID, stageNumber);
		return stage != null && stage.bActive && !stage.bTaskDone;
	}

	internal bool IsStageComplete(int questID, int stageNumber)
	{
		QuestStage stage = GetStage(questID, stageNumber);
		return stage != null && stage.bTaskDone;
	}

	private QuestStage GetStage(int questID, int stageNumber)
	{
		Quest quest = GetQuest(questID);
		if (quest == null)
		{
			return null;
		}
		return quest.GetStage(stageNumber);
	}

	internal void RequestAddQuest(int questID)
	{
		m_owner.m_controller.m_networkManager.requestQuestStart(questID);
	}

	internal void RequestCompleteStage(int questID, int stageNumber)
	{
		m_owner.m_controller.m_networkManager.requestQuestStageComplete(questID, stageNumber);
	}

	/// <summary>
	/// The server started the quest: it goes on hand and leaves the available list.
	/// </summary>
	internal Quest ActuallyAddQuest(int questID)
	{
		Quest quest = GetQuest(questID);
		if (quest == null)
		{
			quest = CreateQuest(questID);
			m_currentQuests.Add(quest);
		}
		m_availableQuests.Remove(questID);
		m_notYetAvailableQuests.Remove(questID);
		return quest;
	}

	internal void ActuallyCompleteQuest(int questID)
	{
		Quest quest = GetQuest(questID);
		if (quest != null)
		{
			m_currentQuests.Remove(quest);
		}
		if (!m_completedQuests.Contains(questID))
		{
			m_completedQuests.Add(questID);
		}
		m_availableQuests.Remove(questID);
	}

	internal void ActuallyCompleteStage(int questID, int stageNumber)
	{
		QuestStage stage = GetStage(questID, stageNumber);
		if (stage != null)
		{
			stage.bTaskDone = true;
			stage.bActive = false;
		}
	}

	internal void ActuallyUncompleteStage(int questID, int stageNumber)
	{
		QuestStage stage = GetStage(questID, stageNumber);
		if (stage != null)
		{
			stage.bTaskDone = false;
		}
	}

	internal void MakeQuestStageAvailable(int questID, int stageNumber)
	{
		QuestStage stage = GetStage(questID, stageNumber);
		if (stage != null)
		{
			stage.bActive = true;
		}
	}

	internal void MakeQuestStageUnavailable(int questID, int stageNumber)
	{
		QuestStage stage = GetStage(questID, stageNumber);
		if (stage != null)
		{
			stage.bActive = false;
		}
	}
}
