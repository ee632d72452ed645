// Replaces the networking library Lidgren.Network (stand-in over UDP on this machine): settings of a peer.
using System.Net;

namespace Lidgren.Network
{
	/// <summary>Settings of a NetClient or NetServer, read when it starts.</summary>
	public class NetPeerConfiguration
	{
		private readonly string m_appIdentifier;

		/// <param name="appIdentifier">Both ends must use the same identifier; a connect request with another one is ignored.</param>
		public NetPeerConfiguration(string appIdentifier)
		{
			m_appIdentifier = appIdentifier ?? string.Empty;
			Port = 0;
			LocalAddress = IPAddress.Any;
			ConnectionTimeout = 25.0f;
			PingInterval = 4.0f;
			ResendHandshakeInterval = 1.0f;
			MaximumHandshakeAttempts = 5;
		}

		public string AppIdentifier
		{
			get { return m_appIdentifier; }
		}

		/// <summary>Local UDP port to bind; 0 lets the system choose (a client's usual case).</summary>
		public int Port { get; set; }

		/// <summary>Local address to bind.</summary>
		public IPAddress LocalAddress { get; set; }

		/// <summary>Seconds without hearing from the other end before a connection is dropped.</summary>
		public float ConnectionTimeout { get; set; }

		/// <summary>Seconds of silence after which a keep-alive packet is sent.</summary>
		public float PingInterval { get; set; }

		/// <summary>Seconds between connect requests while no answer has come.</summary>
		public float ResendHandshakeInterval { get; set; }

		/// <summary>Connect requests sent before a connect attempt fails.</summary>
		public int MaximumHandshakeAttempts { get; set; }
	}
}
