// Replaces the networking library Lidgren.Network (stand-in over UDP on this machine): a message received.
using System.Net;

namespace Lidgren.Network
{
	/// <summary>A message given out by ReadMessage: application data or a status change of a connection.</summary>
	public sealed class NetIncomingMessage : NetBuffer
	{
		private readonly NetIncomingMessageType m_messageType;
		private readonly NetConnection m_senderConnection;
		private readonly IPEndPoint m_senderEndPoint;

		internal NetIncomingMessage(NetIncomingMessageType type, byte[] data, int length, NetConnection sender, IPEndPoint senderEndPoint)
			: base(data, length)
		{
			m_messageType = type;
			m_senderConnection = sender;
			m_senderEndPoint = senderEndPoint;
		}

		public NetIncomingMessageType MessageType
		{
			get { return m_messageType; }
		}

		/// <summary>The connection the message came on (for StatusChanged: the connection whose status changed).</summary>
		public NetConnection SenderConnection
		{
			get { return m_senderConnection; }
		}

		public IPEndPoint SenderEndPoint
		{
			get { return m_senderEndPoint; }
		}
	}
}
