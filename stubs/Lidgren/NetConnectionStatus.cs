// Replaces the networking library Lidgren.Network (stand-in over UDP on this machine): states of a connection.
namespace Lidgren.Network
{
	/// <summary>State of a connection.</summary>
	public enum NetConnectionStatus
	{
		None,
		/// <summary>A connect request was sent and no answer has come yet.</summary>
		Connecting,
		Connected,
		Disconnecting,
		Disconnected,
	}
}
