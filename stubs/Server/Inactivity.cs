// Stand-in for the game's servers (not a rebuilt server): the players' inactivity reports.
using System;
using Lidgren.Network;

namespace StandInServer
{
	/// <summary>
	/// InactivityMessage: a signed-in client reports, about once a minute, how many seconds its player has not
	/// touched the screen (CController.CheckInactivity). A player idle for INACTIVITY_LIMIT seconds (setting,
	/// default 900) or longer is disconnected, with the reason after '^' that the client shows.
	/// </summary>
	public partial class WorldServer
	{
		private const int DEFAULT_INACTIVITY_LIMIT = 900;

		private void OnInactivity(Session s, bool signedIn, NetIncomingMessage m)
		{
			int idleSeconds = m.ReadVariableInt32();
			if (!signedIn) {
				return;
			}
			int limit;
			if (!int.TryParse(Environment.GetEnvironmentVariable("INACTIVITY_LIMIT"), out limit)) {
				limit = DEFAULT_INACTIVITY_LIMIT;
			}
			Log("inactivity of " + s.Account.Name + ": " + idleSeconds + "s (limit " + limit + "s)");
			if (idleSeconds >= limit) {
				s.Connection.Disconnect("^You have been disconnected for inactivity.");
			}
		}
	}
}
