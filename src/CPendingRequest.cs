/// <summary>
/// A request that the player has sent to another player (trade, duel) and that waits for an
/// answer. It ends when the answer for the same target and kind comes, or when it expires.
/// </summary>
internal class CPendingRequest
{
	/// <summary>
	/// The kinds of request, by the numbers that the network handlers pass.
	/// </summary>
	internal enum REQUEST_TYPE
	{
		NONE = 0,
		TRADE = 1,
		DUEL = 2,
	}

	private int m_targetID;
	private REQUEST_TYPE m_requestType;
	private double m_expiryTime;

	/// <param name="expiryTime">System time, in seconds, at which the request lapses.</param>
	internal CPendingRequest(int targetID, REQUEST_TYPE requestType, double expiryTime)
	{
		m_targetID = targetID;
		m_requestType = requestType;
		m_expiryTime = expiryTime;
	}

	internal bool IsRequestFor(int targetID, REQUEST_TYPE requestType)
	{
		return m_targetID == targetID && m_requestType == requestType;
	}

	internal bool shouldBeDestroyed(double currentTimeSeconds)
	{
		return currentTimeSeconds >= m_expiryTime;
	}
}
