// Replaces the networking library Lidgren.Network (stand-in over UDP on this machine): how a message is delivered.
namespace Lidgren.Network
{
	/// <summary>
	/// How a message is delivered (numbers as in the library). This stand-in delivers every message
	/// reliably and in order on one channel, which satisfies both methods.
	/// </summary>
	public enum NetDeliveryMethod : byte
	{
		/// <summary>Reliable; a message older than the newest one received is dropped.</summary>
		ReliableSequenced = 35,
		/// <summary>Reliable, and delivered in the order sent.</summary>
		ReliableOrdered = 67,
	}
}
