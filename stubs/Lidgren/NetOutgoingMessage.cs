// Replaces the networking library Lidgren.Network (stand-in over UDP on this machine): a message to send.
namespace Lidgren.Network
{
	/// <summary>A message being written; made by CreateMessage and handed to SendMessage.</summary>
	public sealed class NetOutgoingMessage : NetBuffer
	{
		internal NetOutgoingMessage(int capacity) : base(capacity)
		{
		}
	}
}
