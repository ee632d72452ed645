/// <summary>
/// The server status message that the main menu shows behind its alert button. The main menu asks
/// for it (ServerStatusRequested) and queues a ServerStatusTask; the task fills it in on the
/// background thread (SetServerStatus) and marks the request complete with the time it finished.
/// Both sides lock this object (or its colour string) while they touch the text and colour.
/// </summary>
class ServerStatus
{
	private string m_serverStatusString = string.Empty;
	private string m_serverStatusColor = string.Empty;
	private volatile bool m_serverStatusStringValid = false;
	private volatile bool m_serverStatusStringRequested = false;
	private double m_serverStatusCheckTime = 0;

	//! the status text, empty when the server reports no issue
	internal string ServerStatusString
	{
		get { return m_serverStatusString; }
	}

	//! the colour of the alert icon as "#RRGGBB" or "RRGGBB", empty for the default
	internal string ServerStatusColor
	{
		get { return m_serverStatusColor; }
	}

	//! true once a request has completed, until the next Reset
	internal bool ServerStatusStringValid
	{
		get { return m_serverStatusStringValid; }
	}

	//! true while a request is outstanding
	internal bool ServerStatusStringRequested
	{
		get { return m_serverStatusStringRequested; }
	}

	//! the time (controller seconds) at which the last request completed
	internal double ServerStatusCheckTime
	{
		get { return m_serverStatusCheckTime; }
	}

	/// <summary>
	/// Forgets the last status, so the main menu asks for it again on its next update.
	/// </summary>
	internal void Reset()
	{
		lock (this)
		{
			m_serverStatusString = string.Empty;
			m_serverStatusColor = string.Empty;
			m_serverStatusStringValid = false;
			m_serverStatusStringRequested = false;
			m_serverStatusCheckTime = 0;
		}
	}

	/// <summary>
	/// Marks a request as sent; the status task only stores an answer while this is set.
	/// </summary>
	internal void ServerStatusRequested()
	{
		m_serverStatusStringRequested = true;
	}

	/// <summary>
	/// Stores the text and colour that the status server sent.
	/// </summary>
	internal void SetServerStatus(string status, string color)
	{
		lock (this)
		{
			m_serverStatusString = (status != null) ? status : string.Empty;
			m_serverStatusColor = (color != null) ? color : string.Empty;
		}
	}

	/// <summary>
	/// Ends the outstanding request, whether or not it brought an answer; the status is then valid
	/// until it is SERVER_STATUS_RECHECK_TIME old.
	/// </summary>
	internal void ServerStatusRequestComplete(double completeTime)
	{
		lock (this)
		{
			m_serverStatusCheckTime = completeTime;
			m_serverStatusStringValid = true;
			m_serverStatusStringRequested = false;
		}
	}
}
