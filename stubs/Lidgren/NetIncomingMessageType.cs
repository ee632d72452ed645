// Replaces the networking library Lidgren.Network (stand-in over UDP on this machine): kinds of incoming message.
namespace Lidgren.Network
{
	/// <summary>What an incoming message carries (numbers as in the library).</summary>
	public enum NetIncomingMessageType
	{
		/// <summary>Status of a connection changed: a byte (NetConnectionStatus) and a reason string.</summary>
		StatusChanged = 1 << 0,
		/// <summary>Data sent by the application on the other end.</summary>
		Data = 1 << 3,
		/// <summary>A peer asks whether a server runs here (the server answers with SendDiscoveryResponse).</summary>
		DiscoveryRequest = 1 << 5,
		/// <summary>Answer to a discovery request: the answering application's message.</summary>
		DiscoveryResponse = 1 << 6,
		/// <summary>A debug line from the library: one string.</summary>
		DebugMessage = 1 << 8,
	}
}
