// Replaces the networking library Lidgren.Network (stand-in over UDP on this machine): the server end.
namespace Lidgren.Network
{
	/// <summary>
	/// A peer that accepts connect requests carrying its application identifier on Configuration.Port.
	/// Each accepted connection gives a StatusChanged (Connected) message; send with
	/// SendMessage(msg, connection, method) or SendMessage(msg, connections, method, 0); Connections lists them.
	/// </summary>
	public class NetServer : NetPeer
	{
		public NetServer(NetPeerConfiguration config) : base(config)
		{
			AcceptIncomingConnections = true;
		}
	}
}
