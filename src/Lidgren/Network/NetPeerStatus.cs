namespace Lidgren.Network
{
	/// <summary>
	/// Status for a NetPeer instance
	/// </summary>
	public enum NetPeerStatus
	{
		/// <summary>
		/// NotRunning is 0, so a default value means the peer is not running.
		/// </summary>
		NotRunning,
		Starting,
		Running,
		ShutdownRequested,
	}
}
