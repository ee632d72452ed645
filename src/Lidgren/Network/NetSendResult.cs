namespace Lidgren.Network
{
	/// <summary>
	/// Result of a send invokation
	/// </summary>
	public enum NetSendResult
	{
		/// <summary>
		/// The message could not be sent because there is no connection
		/// </summary>
		FailedNotConnected,

		/// <summary>
		/// Message was succesfully sent immediately
		/// </summary>
		Sent,

		/// <summary>
		/// Message succesfully queued for delivery
		/// </summary>
		Queued,

		/// <summary>
		/// Message was dropped immediately since queue was full, try again later
		/// </summary>
		Dropped,
	}
}
