// Replaces the networking library Lidgren.Network (stand-in over UDP on this machine): the UDP socket, handshake and delivery.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
	/// <summary>
	/// Common part of NetClient and NetServer: one UDP socket and a background thread that receives packets,
	/// answers and resends them, and queues what the application reads with ReadMessage.
	/// Packets: a type byte, then
	///   Connect: app identifier (string), sender's NetTime.Now (double)
	///   ConnectResponse: sender's NetTime.Now (double)
	///   Data: sequence number (uint), the message bytes       -- acknowledged, resent until acknowledged
	///   Ack: sequence number (uint)
	///   Ping: nothing (keeps a quiet connection alive)
	///   Disconnect: reason (string)
	///   Discovery: nothing (a peer asks an address whether a server runs there)
	///   DiscoveryResponse: the answering application's message bytes
	/// </summary>
	public class NetPeer
	{
		internal enum PacketType : byte
		{
			Connect = 1,
			ConnectResponse = 2,
			Data = 3,
			Ack = 4,
			Ping = 5,
			Disconnect = 6,
			Discovery = 7,
			DiscoveryResponse = 8,
		}

		/// <summary>
		/// Resends wait this fixed 0.2 seconds in this stub; Lidgren works out each connection's
		/// resend delay from its measured round-trip time instead.
		/// </summary>
		private const double ResendDelay = 0.2;

		internal readonly object m_lock = new object();
		private readonly NetPeerConfiguration m_configuration;
		private readonly ConcurrentQueue<NetIncomingMessage> m_releasedIncoming = new ConcurrentQueue<NetIncomingMessage>();
		private readonly Dictionary<IPEndPoint, NetConnection> m_connectionLookup = new Dictionary<IPEndPoint, NetConnection>();
		private readonly List<NetConnection> m_connections = new List<NetConnection>();
		private Socket m_socket;
		private Thread m_networkThread;
		private volatile NetPeerStatus m_status = NetPeerStatus.NotRunning;
		private bool m_acceptIncomingConnections;

		public NetPeer(NetPeerConfiguration config)
		{
			m_configuration = config;
		}

		public NetPeerStatus Status
		{
			get { return m_status; }
		}

		/// <summary>The local port the socket is bound to (after Start).</summary>
		public int Port
		{
			get { return m_socket == null ? 0 : ((IPEndPoint)m_socket.LocalEndPoint).Port; }
		}

		/// <summary>A copy of the list of open connections.</summary>
		public List<NetConnection> Connections
		{
			get { lock (m_lock) { return new List<NetConnection>(m_connections); } }
		}

		internal bool AcceptIncomingConnections
		{
			set { m_acceptIncomingConnections = value; }
		}

		/// <summary>Binds the socket to Configuration.LocalAddress:Port and starts the network thread.</summary>
		public void Start()
		{
			if (m_status != NetPeerStatus.NotRunning) {
				return;
			}
			m_status = NetPeerStatus.Starting;
			m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			m_socket.Bind(new IPEndPoint(m_configuration.LocalAddress, m_configuration.Port));
			m_status = NetPeerStatus.Running;
			m_networkThread = new Thread(NetworkLoop);
			m_networkThread.IsBackground = true;
			m_networkThread.Name = "Lidgren network thread";
			m_networkThread.Start();
		}

		/// <summary>Disconnects every connection with the given reason, then closes the socket.</summary>
		public void Shutdown(string bye)
		{
			if (m_status != NetPeerStatus.Running) {
				return;
			}
			foreach (NetConnection connection in Connections) {
				DisconnectConnection(connection, bye ?? string.Empty, true);
			}
			m_status = NetPeerStatus.ShutdownRequested;
			if (m_networkThread != null && m_networkThread != Thread.CurrentThread) {
				m_networkThread.Join();
			}
			m_socket.Close();
			m_status = NetPeerStatus.NotRunning;
		}

		/// <summary>The next received message, or null if none waits.</summary>
		public NetIncomingMessage ReadMessage()
		{
			NetIncomingMessage message;
			if (m_releasedIncoming.TryDequeue(out message)) {
				return message;
			}
			return null;
		}

		public NetOutgoingMessage CreateMessage()
		{
			return new NetOutgoingMessage(64);
		}

		/// <summary>Sends the message on the connection, reliably and in order.</summary>
		public NetSendResult SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method)
		{
			// The method argument is ignored: every message goes reliable and ordered on one
			// stream per connection. Lidgren sends by the NetDeliveryMethod given, so unreliable
			// and sequenced messages there may be dropped or skipped, while here they are resent
			// until acknowledged and delivered in order.
			if (recipient == null) {
				return NetSendResult.FailedNotConnected;
			}
			lock (m_lock) {
				if (recipient.m_status != NetConnectionStatus.Connected || m_status != NetPeerStatus.Running) {
					return NetSendResult.FailedNotConnected;
				}
				uint sequence = recipient.m_nextSendSequence++;
				byte[] packet = new byte[5 + msg.LengthBytes];
				packet[0] = (byte)PacketType.Data;
				BitConverter.TryWriteBytes(new Span<byte>(packet, 1, 4), sequence);
				if (!BitConverter.IsLittleEndian) {
					Array.Reverse(packet, 1, 4);
				}
				Buffer.BlockCopy(msg.Data, 0, packet, 5, msg.LengthBytes);
				double now = NetTime.Now;
				recipient.m_unacknowledged[sequence] = new NetConnection.PendingPacket { Packet = packet, SentAt = now };
				SendPacket(recipient, packet, packet.Length);
				return NetSendResult.Sent;
			}
		}

		/// <summary>Sends the message on each of the connections.</summary>
		public void SendMessage(NetOutgoingMessage msg, IList<NetConnection> recipients, NetDeliveryMethod method, int sequenceChannel)
		{
			// The method and sequenceChannel arguments are ignored, so all messages to a
			// connection share a single ordered stream. In Lidgren, each sequence channel is
			// ordered separately from the others.
			foreach (NetConnection recipient in recipients) {
				SendMessage(msg, recipient, method);
			}
		}

		// ---- used by NetClient ----

		internal NetConnection StartConnect(IPEndPoint remote)
		{
			lock (m_lock) {
				NetConnection connection = new NetConnection(this, remote);
				m_connectionLookup[remote] = connection;
				m_connections.Add(connection);
				SetStatus(connection, NetConnectionStatus.Connecting, "Connecting");
				SendConnect(connection);
				return connection;
			}
		}

		internal void DisconnectConnection(NetConnection connection, string reason, bool tellRemote)
		{
			lock (m_lock) {
				if (connection.m_status == NetConnectionStatus.Disconnected || connection.m_status == NetConnectionStatus.None) {
					return;
				}
				if (tellRemote && m_status == NetPeerStatus.Running) {
					NetOutgoingMessage packet = new NetOutgoingMessage(16);
					packet.Write((byte)PacketType.Disconnect);
					packet.Write(reason);
					SendPacket(connection, packet.Data, packet.LengthBytes);
				}
				SetStatus(connection, NetConnectionStatus.Disconnected, reason);
			}
		}

		// ---- inside, under m_lock ----

		private void SetStatus(NetConnection connection, NetConnectionStatus status, string reason)
		{
			connection.m_status = status;
			if (status == NetConnectionStatus.Disconnected) {
				connection.m_lastDisconnectString = reason;
				connection.m_unacknowledged.Clear();
				connection.m_earlyArrivals.Clear();
				NetConnection current;
				if (m_connectionLookup.TryGetValue(connection.RemoteEndPoint, out current) && current == connection) {
					m_connectionLookup.Remove(connection.RemoteEndPoint);
				}
				m_connections.Remove(connection);
			}
			NetOutgoingMessage info = new NetOutgoingMessage(16);
			info.Write((byte)status);
			info.Write(reason);
			m_releasedIncoming.Enqueue(new NetIncomingMessage(NetIncomingMessageType.StatusChanged, info.Data, info.LengthBytes, connection, connection.RemoteEndPoint));
		}

		private void SendConnect(NetConnection connection)
		{
			NetOutgoingMessage packet = new NetOutgoingMessage(32);
			packet.Write((byte)PacketType.Connect);
			packet.Write(m_configuration.AppIdentifier);
			packet.Write(NetTime.Now);
			connection.m_handshakeAttempts++;
			connection.m_lastHandshakeSent = NetTime.Now;
			SendPacket(connection, packet.Data, packet.LengthBytes);
		}

		private void SendSimple(NetConnection connection, PacketType type)
		{
			byte[] packet = new byte[] { (byte)type };
			SendPacket(connection, packet, 1);
		}

		/// <summary>Asks the peer at host:port for a DiscoveryResponse, without connecting.</summary>
		public void DiscoverKnownPeer(string host, int port)
		{
			SendUnconnected(new byte[] { (byte)PacketType.Discovery }, 1, new IPEndPoint(NetClient.Resolve(host), port));
		}

		/// <summary>Answers a DiscoveryRequest message, sent to its SenderEndPoint.</summary>
		public void SendDiscoveryResponse(NetOutgoingMessage msg, IPEndPoint recipient)
		{
			byte[] packet = new byte[msg.LengthBytes + 1];
			packet[0] = (byte)PacketType.DiscoveryResponse;
			Buffer.BlockCopy(msg.Data, 0, packet, 1, msg.LengthBytes);
			SendUnconnected(packet, packet.Length, recipient);
		}

		private void SendUnconnected(byte[] packet, int length, IPEndPoint recipient)
		{
			try {
				m_socket.SendTo(packet, 0, length, SocketFlags.None, recipient);
			} catch (SocketException) {
				// nobody there: no answer comes
			}
		}

		private void SendPacket(NetConnection connection, byte[] packet, int length)
		{
			connection.m_lastSent = NetTime.Now;
			try {
				m_socket.SendTo(packet, 0, length, SocketFlags.None, connection.RemoteEndPoint);
			} catch (SocketException) {
				// unreachable for now: the resend or the timeout deals with it
			}
		}

		private void NetworkLoop()
		{
			byte[] receiveBuffer = new byte[65536];
			while (m_status == NetPeerStatus.Running) {
				try {
					if (m_socket.Poll(20000, SelectMode.SelectRead)) {
						EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
						int length = m_socket.ReceiveFrom(receiveBuffer, ref sender);
						if (length > 0) {
							ReceivePacket(receiveBuffer, length, (IPEndPoint)sender);
						}
					}
				} catch (SocketException) {
					// e.g. a port-unreachable report for an earlier send: nothing to read
				} catch (ObjectDisposedException) {
					return;
				}
				Heartbeat();
			}
		}

		private void ReceivePacket(byte[] buffer, int length, IPEndPoint sender)
		{
			byte[] copy = new byte[length];
			Buffer.BlockCopy(buffer, 0, copy, 0, length);
			NetIncomingMessage packet = new NetIncomingMessage(NetIncomingMessageType.Data, copy, length, null, sender);
			double now = NetTime.Now;
			try {
				PacketType type = (PacketType)packet.ReadByte();
				lock (m_lock) {
					NetConnection connection;
					m_connectionLookup.TryGetValue(sender, out connection);
					if (connection != null) {
						connection.m_lastHeard = now;
					}
					switch (type) {
						case PacketType.Connect: {
							string appIdentifier = packet.ReadString();
							double remoteNow = packet.ReadDouble();
							if (!m_acceptIncomingConnections || appIdentifier != m_configuration.AppIdentifier) {
								break;
							}
							if (connection == null) {
								connection = new NetConnection(this, sender);
								connection.m_remoteTimeOffset = remoteNow - now;
								m_connectionLookup[sender] = connection;
								m_connections.Add(connection);
								SetStatus(connection, NetConnectionStatus.Connected, "Connected");
							}
							// answered again for a repeated request, whose answer may have been lost
							NetOutgoingMessage response = new NetOutgoingMessage(16);
							response.Write((byte)PacketType.ConnectResponse);
							response.Write(NetTime.Now);
							SendPacket(connection, response.Data, response.LengthBytes);
							break;
						}
						case PacketType.ConnectResponse: {
							double remoteNow = packet.ReadDouble();
							if (connection != null && connection.m_status == NetConnectionStatus.Connecting) {
								double roundTrip = now - connection.m_lastHandshakeSent;
								connection.m_remoteTimeOffset = remoteNow + roundTrip / 2.0 - now;
								SetStatus(connection, NetConnectionStatus.Connected, "Connected");
							}
							break;
						}
						case PacketType.Data: {
							if (connection == null || connection.m_status != NetConnectionStatus.Connected) {
								break;
							}
							uint sequence = packet.ReadUInt32();
							byte[] ack = new byte[5];
							ack[0] = (byte)PacketType.Ack;
							Buffer.BlockCopy(copy, 1, ack, 1, 4);
							SendPacket(connection, ack, 5);
							int ahead = (int)(sequence - connection.m_nextExpectedSequence);
							if (ahead < 0) {
								break; // a duplicate of one already delivered
							}
							byte[] payload = packet.ReadBytes(length - 5);
							if (ahead > 0) {
								connection.m_earlyArrivals[sequence] = payload; // held until the ones before it arrive
								break;
							}
							Release(connection, payload);
							connection.m_nextExpectedSequence++;
							byte[] next;
							while (connection.m_earlyArrivals.TryGetValue(connection.m_nextExpectedSequence, out next)) {
								connection.m_earlyArrivals.Remove(connection.m_nextExpectedSequence);
								Release(connection, next);
								connection.m_nextExpectedSequence++;
							}
							break;
						}
						case PacketType.Ack: {
							if (connection != null) {
								connection.m_unacknowledged.Remove(packet.ReadUInt32());
							}
							break;
						}
						case PacketType.Ping:
							break;
						case PacketType.Discovery:
							// Here a DiscoveryRequest is queued whenever this peer accepts
							// connections, and a DiscoveryResponse is queued on any peer. Lidgren
							// hands these messages to the application only when the configuration
							// has enabled their message types, and both are off by default.
							if (m_acceptIncomingConnections) {
								m_releasedIncoming.Enqueue(new NetIncomingMessage(NetIncomingMessageType.DiscoveryRequest, new byte[0], 0, null, sender));
							}
							break;
						case PacketType.DiscoveryResponse:
							m_releasedIncoming.Enqueue(new NetIncomingMessage(NetIncomingMessageType.DiscoveryResponse, packet.ReadBytes(length - 1), length - 1, null, sender));
							break;
						case PacketType.Disconnect: {
							string reason = packet.ReadString();
							if (connection != null) {
								SetStatus(connection, NetConnectionStatus.Disconnected, reason);
							}
							break;
						}
					}
				}
			} catch (InvalidOperationException) {
				// a malformed packet: dropped
			}
		}

		private void Release(NetConnection connection, byte[] payload)
		{
			m_releasedIncoming.Enqueue(new NetIncomingMessage(NetIncomingMessageType.Data, payload, payload.Length, connection, connection.RemoteEndPoint));
		}

		private void Heartbeat()
		{
			double now = NetTime.Now;
			lock (m_lock) {
				foreach (NetConnection connection in m_connections.ToArray()) {
					if (connection.m_status == NetConnectionStatus.Connecting) {
						if (now - connection.m_lastHandshakeSent >= m_configuration.ResendHandshakeInterval) {
							if (connection.m_handshakeAttempts >= m_configuration.MaximumHandshakeAttempts) {
								SetStatus(connection, NetConnectionStatus.Disconnected, "Failed to establish connection - no response from remote host");
							} else {
								SendConnect(connection);
							}
						}
						continue;
					}
					if (connection.m_status != NetConnectionStatus.Connected) {
						continue;
					}
					if (now - connection.m_lastHeard > m_configuration.ConnectionTimeout) {
						SetStatus(connection, NetConnectionStatus.Disconnected, "Connection timed out");
						continue;
					}
					foreach (NetConnection.PendingPacket pending in connection.m_unacknowledged.Values) {
						if (now - pending.SentAt >= ResendDelay) {
							pending.SentAt = now;
							SendPacket(connection, pending.Packet, pending.Packet.Length);
						}
					}
					if (now - connection.m_lastSent >= m_configuration.PingInterval) {
						SendSimple(connection, PacketType.Ping);
					}
				}
			}
		}
	}
}
