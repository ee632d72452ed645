// Replaces the networking library Lidgren.Network (stand-in over UDP on this machine): the client end.
using System;
using System.Net;
using System.Net.Sockets;

namespace Lidgren.Network
{
	/// <summary>A peer with at most one connection, to a server.</summary>
	public class NetClient : NetPeer
	{
		private NetConnection m_serverConnection;

		public NetClient(NetPeerConfiguration config) : base(config)
		{
		}

		/// <summary>The connection to the server, or null before Connect.</summary>
		public NetConnection ServerConnection
		{
			get { return m_serverConnection; }
		}

		/// <summary>Status of the connection to the server; Disconnected when there is none.</summary>
		public NetConnectionStatus ConnectionStatus
		{
			get { return m_serverConnection == null ? NetConnectionStatus.Disconnected : m_serverConnection.Status; }
		}

		/// <summary>Sends a connect request to host:port; a StatusChanged message tells when it is Connected (or Disconnected).</summary>
		public NetConnection Connect(string host, int port)
		{
			if (Status != NetPeerStatus.Running) {
				throw new InvalidOperationException("Must call Start() first");
			}
			NetConnectionStatus status = ConnectionStatus;
			if (status == NetConnectionStatus.Connecting || status == NetConnectionStatus.Connected) {
				throw new InvalidOperationException("Connect attempt failed; Already connected");
			}
			m_serverConnection = StartConnect(new IPEndPoint(Resolve(host), port));
			return m_serverConnection;
		}

		internal static IPAddress Resolve(string host)
		{
			IPAddress address;
			if (IPAddress.TryParse(host, out address)) {
				return address;
			}
			foreach (IPAddress candidate in Dns.GetHostAddresses(host)) {
				if (candidate.AddressFamily == AddressFamily.InterNetwork) {
					return candidate;
				}
			}
			throw new ArgumentException("No IPv4 address for host " + host);
		}

		public NetSendResult SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method)
		{
			return SendMessage(msg, m_serverConnection, method);
		}

		/// <summary>Ends the connection to the server with the given reason.</summary>
		public void Disconnect(string byeMessage)
		{
			if (m_serverConnection != null) {
				m_serverConnection.Disconnect(byeMessage);
			}
		}
	}
}
