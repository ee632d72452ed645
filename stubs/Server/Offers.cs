// Stand-in for the game's servers (not a rebuilt server): the free-platinum offers that the HUD asks for.
using Lidgren.Network;

namespace StandInServer
{
	/// <summary>
	/// OpenOffersPage: the client asks for the free-platinum offers (NetworkManager.SendOpenFreePlatPage, 1) and
	/// the server answers by opening the ads service's offer wall (3, NetworkManager.ProcessOfferMessage), which
	/// the ads stand-in leaves empty: no ad is shown and nothing is paid, so no platinum is credited here.
	/// </summary>
	public partial class WorldServer
	{
		private const int OFFERS_OPEN_FREE_PLATINUM = 1;
		private const int OFFERS_OPEN_AD_SERVICE = 3;

		private void OnOpenOffersPage(Session s, bool signedIn, NetIncomingMessage m)
		{
			int asked = m.ReadVariableInt32();
			if (!signedIn || asked != OFFERS_OPEN_FREE_PLATINUM) {
				Log("offers " + asked + " not opened");
				return;
			}
			NetOutgoingMessage o = Reply(CommandType.OpenOffersPage);
			o.WriteVariableInt32(OFFERS_OPEN_AD_SERVICE);
			Send(s, o);
			Log("offers: ad service opened for " + s.Account.Name);
		}
	}
}
