// Replaces the networking library Lidgren.Network (stand-in over UDP on this machine): one connection to a remote peer.
using System.Collections.Generic;
using System.Net;

namespace Lidgren.Network
{
	/// <summary>A connection between this peer and one remote end point. Its state is kept under the peer's lock.</summary>
	public class NetConnection
	{
		private readonly NetPeer m_peer;
		private readonly IPEndPoint m_remoteEndPoint;
		internal NetConnectionStatus m_status = NetConnectionStatus.None;

		/// <summary>Remote clock minus local clock, in seconds: NetTime.Now + m_remoteTimeOffset is the remote time.</summary>
		public double m_remoteTimeOffset;

		/// <summary>The reason given when the connection ended (from the remote end's disconnect, or a local one).</summary>
		public string m_lastDisconnectString;

		// reliable ordered delivery: sequence numbers out, acknowledgements back, resend until acknowledged
		internal uint m_nextSendSequence;
		internal uint m_nextExpectedSequence;
		internal readonly Dictionary<uint, PendingPacket> m_unacknowledged = new Dictionary<uint, PendingPacket>();
		internal readonly Dictionary<uint, byte[]> m_earlyArrivals = new Dictionary<uint, byte[]>();

		internal double m_lastHeard;
		internal double m_lastSent;
		internal double m_lastHandshakeSent;
		internal int m_handshakeAttempts;

		internal sealed class PendingPacket
		{
			public byte[] Packet;
			public double SentAt;
		}

		internal NetConnection(NetPeer peer, IPEndPoint remoteEndPoint)
		{
			m_peer = peer;
			m_remoteEndPoint = remoteEndPoint;
			m_lastHeard = NetTime.Now;
			m_lastSent = m_lastHeard;
		}

		public IPEndPoint RemoteEndPoint
		{
			get { return m_remoteEndPoint; }
		}

		public NetConnectionStatus Status
		{
			get { lock (m_peer.m_lock) { return m_status; } }
		}

		/// <summary>Tells the remote end that the connection ends, with a reason, and ends it here.</summary>
		public void Disconnect(string byeMessage)
		{
			m_peer.DisconnectConnection(this, byeMessage ?? string.Empty, true);
		}
	}
}
