/*
 * Encrypt takes an outgoing message, Decrypt an incoming one; each returns bool.
 */
using Lidgren;
using Lidgren.Network;

namespace Lidgren.Network
{
	public interface INetEncryption
	{
		bool Encrypt(NetOutgoingMessage msg);
		bool Decrypt(NetIncomingMessage msg);
	}
}
