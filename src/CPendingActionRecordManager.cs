using System.Collections.Generic;

/// <summary>
/// The player's actions (skills, attacks) that have been carried out and whose damage report has
/// not come back from the server yet, one record per action and target.
/// </summary>
internal class CPendingActionRecordManager
{
	private class CPendingActionRecord
	{
		internal int m_targetID;
		internal bool m_targetIsMob;
		internal ATTACK_TYPE m_attackType;
		internal int m_attackID;
		internal double m_startTime;

		internal bool Matches(int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID)
		{
			return m_targetID == targetID && m_targetIsMob == targetIsMob && m_attackType == attackType && m_attackID == attackID;
		}
	}

	private List<CPendingActionRecord> m_records = new List<CPendingActionRecord>();

	internal void AddRecord(int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID, double startTime)
	{
		CPendingActionRecord record = new CPendingActionRecord();
		record.m_targetID = targetID;
		record.m_targetIsMob = targetIsMob;
		record.m_attackType = attackType;
		record.m_attackID = attackID;
		record.m_startTime = startTime;
		m_records.Add(record);
	}

	/// <summary>
	/// Removes the oldest matching record: the same action may be pending more than once.
	/// </summary>
	internal void RemoveRecordFor(int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID)
	{
		int oldest = -1;
		for (int i = 0; i < m_records.Count; i++)
		{
			if (m_records[i].Matches(targetID, targetIsMob, attackType, attackID))
			{
				if (oldest < 0 || m_records[i].m_startTime < m_records[oldest].m_startTime)
				{
					oldest = i;
				}
			}
		}
		if (oldest >= 0)
		{
			m_records.RemoveAt(oldest);
		}
	}

	internal bool ActionRecordExistsForReport(int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID)
	{
		for (int i = 0; i < m_records.Count; i++)
		{
			if (m_records[i].Matches(targetID, targetIsMob, attackType, attackID))
			{
				return true;
			}
		}
		return false;
	}
}
