/// <summary>
/// The state of one stage of a quest the player is on.
/// </summary>
internal class QuestStage
{
	/// <summary>
	/// The stage is open to be done.
	/// </summary>
	internal bool bActive;
	internal bool bTaskDone;
	/// <summary>
	/// How many kills or pickups the stage still needs, as the server last said; -1 until then.
	/// </summary>
	internal int m_remaining;

	internal QuestStage()
	{
		bActive = false;
		bTaskDone = false;
		m_remaining = -1;
	}
}
