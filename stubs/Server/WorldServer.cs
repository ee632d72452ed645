// Stand-in for the game's servers (not a rebuilt server): one world server over the Lidgren replacement, and its dispatch.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Lidgren.Network;

namespace StandInServer
{
	/// <summary>One connection to a world server: who signed in on it, and the character being played.</summary>
	public class Session
	{
		public NetConnection Connection;
		public Account Account;
		public uint SessionId;
		public Character Character;
	}

	/// <summary>
	/// A world: a NetServer on 127.0.0.1 with the client's application identifier, polled on its own thread.
	/// Each data message starts with its CommandType; Dispatch reads the rest in the layout that the client's
	/// NetworkManager writes it and answers in the layout that NetworkManager reads. The handlers are grouped by
	/// area in the other parts of this class (SignIn.cs, Characters.cs, World.cs); a new area adds its file and its cases.
	/// </summary>
	public partial class WorldServer
	{
		public readonly int WorldId;
		public readonly string Name;
		private readonly int m_port;
		private NetServer m_server;
		private Thread m_thread;
		private volatile bool m_running;
		private readonly Dictionary<NetConnection, Session> m_sessions = new Dictionary<NetConnection, Session>();
		private readonly Random m_random = new Random();

		public WorldServer(int worldId, string name, int port)
		{
			WorldId = worldId;
			Name = name;
			m_port = port;
		}

		/// <summary>The UDP port it listens on.</summary>
		public int Port
		{
			get { return m_server != null ? m_server.Port : m_port; }
		}

		/// <summary>Players signed in on this world (the patch server lists it as the population).</summary>
		public int Population
		{
			get {
				lock (Accounts.Sync) {
					int count = 0;
					foreach (Session s in m_sessions.Values) {
						if (s.Account != null) {
							++count;
						}
					}
					return count;
				}
			}
		}

		public void Start()
		{
			NetPeerConfiguration config = new NetPeerConfiguration("Chat") { Port = m_port, LocalAddress = IPAddress.Loopback };
			m_server = new NetServer(config);
			m_server.Start();
			m_running = true;
			m_thread = new Thread(Loop) { IsBackground = true, Name = "world " + WorldId };
			m_thread.Start();
		}

		public void Stop()
		{
			m_running = false;
			if (m_thread != null) {
				m_thread.Join();
				m_thread = null;
			}
			if (m_server != null) {
				m_server.Shutdown("^The server is shutting down.");
				m_server = null;
			}
			lock (Accounts.Sync) {
				m_sessions.Clear();
			}
		}

		private void Loop()
		{
			while (m_running) {
				lock (Accounts.Sync) {
					Tick();
				}
				NetIncomingMessage msg = m_server.ReadMessage();
				if (msg == null) {
					Thread.Sleep(2);
					continue;
				}
				try {
					Handle(msg);
				} catch (Exception e) {
					Log("bad message: " + e.Message);
				}
			}
		}

		private void Handle(NetIncomingMessage msg)
		{
			switch (msg.MessageType) {
				case NetIncomingMessageType.StatusChanged:
					NetConnectionStatus status = (NetConnectionStatus)msg.ReadByte();
					string reason = msg.ReadString();
					lock (Accounts.Sync) {
						if (status == NetConnectionStatus.Connected) {
							m_sessions[msg.SenderConnection] = new Session { Connection = msg.SenderConnection };
							Log("connected " + msg.SenderConnection.RemoteEndPoint);
						} else if (status == NetConnectionStatus.Disconnected) {
							Session gone;
							if (m_sessions.TryGetValue(msg.SenderConnection, out gone)) {
								if (gone.Character != null) {
									CancelTrade(gone.Character, false);
								}
								LeaveWorld(gone);
							}
							m_sessions.Remove(msg.SenderConnection);
							Log("disconnected " + msg.SenderConnection.RemoteEndPoint + " " + reason);
						}
					}
					break;
				case NetIncomingMessageType.DiscoveryRequest:
					// the world select page asks each world for its population (CUI_WorldSelect.DiscoveryReturned)
					NetOutgoingMessage answer = m_server.CreateMessage();
					answer.WriteVariableInt32(Population);
					m_server.SendDiscoveryResponse(answer, msg.SenderEndPoint);
					break;
				case NetIncomingMessageType.Data:
					lock (Accounts.Sync) {
						Session session;
						if (m_sessions.TryGetValue(msg.SenderConnection, out session)) {
							Dispatch(session, (CommandType)msg.ReadVariableUInt32(), msg);
						}
					}
					break;
			}
		}

		/// <summary>Calls the handler of the command; runs under Accounts.Sync.</summary>
		private void Dispatch(Session s, CommandType type, NetIncomingMessage m)
		{
			switch (type) {
				// sign-in (SignIn.cs); these come before a session exists and carry no session id
				case CommandType.Login:
					OnLogin(s, m, false);
					break;
				case CommandType.LoginAdvanced:
					OnLogin(s, m, true);
					break;
				case CommandType.ClearGuestAccount:
					OnClearGuestAccount(s, m);
					break;
				case CommandType.AccountOptionsChange:
					OnAccountOptionsChange(s, m);
					break;
				// the rest start with the session id (NetworkManager.createMessage)
				case CommandType.AccountOptionsChangeConnected:
					m.ReadUInt32();
					OnAccountOptionsChangeConnected(s, m);
					break;
				case CommandType.Logout:
					if (ReadSession(s, m)) {
						OnLogout(s);
					}
					break;
				// characters (Characters.cs)
				case CommandType.RequestCharacterList:
					OnRequestCharacterList(s, ReadSession(s, m));
					break;
				case CommandType.CreateCharacter:
					OnCreateCharacter(s, ReadSession(s, m), m);
					break;
				case CommandType.DeleteCharacter:
					OnDeleteCharacter(s, ReadSession(s, m), m);
					break;
				case CommandType.StartGame:
					OnStartGame(s, ReadSession(s, m), m);
					break;
				case CommandType.FinishedZoning:
					if (ReadSession(s, m)) {
						OnFinishedZoning(s);
					}
					break;
				// shops, item shop, bank, trade, mail and support (Trading.cs)
				case CommandType.RequestShop:
					if (ReadSession(s, m)) {
						OnRequestShop(s, m);
					}
					break;
				case CommandType.PurchaseItem:
					if (ReadSession(s, m)) {
						OnPurchaseItem(s, m);
					}
					break;
				case CommandType.SellItem:
					if (ReadSession(s, m)) {
						OnSellItem(s, m);
					}
					break;
				case CommandType.ItemShop:
					if (ReadSession(s, m)) {
						OnItemShop(s, m);
					}
					break;
				case CommandType.PlatinumReceiptGooglePlay:
					if (ReadSession(s, m)) {
						OnPlatinumReceipt(s, m);
					}
					break;
				case CommandType.BankingMessage:
					if (ReadSession(s, m)) {
						OnBankingMessage(s, m);
					}
					break;
				case CommandType.TradeMessage:
					if (ReadSession(s, m)) {
						OnTradeMessage(s, m);
					}
					break;
				case CommandType.MailMessage:
					if (ReadSession(s, m)) {
						OnMailMessage(s, m);
					}
					break;
				case CommandType.SupportRequest:
					if (ReadSession(s, m)) {
						OnSupportRequest(s, m);
					}
					break;
				// the player's own pages (PlayerPages.cs)
				case CommandType.EquipItem:
				case CommandType.InventoryItemSwap:
				case CommandType.DeleteItem:
				case CommandType.UseItem:
				case CommandType.AttributesUpdate:
				case CommandType.LearnAbility:
				case CommandType.BuySkill:
				case CommandType.QuestStart:
				case CommandType.QuestStageComplete:
				case CommandType.TeleportRequest:
				case CommandType.CharacterPlayingEmote:
				case CommandType.Tutorial:
					if (ReadSession(s, m) && s.Character != null) {
						DispatchPlayerPages(s, type, m);
					}
					break;
				// friends, parties, clans and duels (Social.cs)
				case CommandType.ClientFriendRequest:
					if (ReadSession(s, m)) {
						OnFriendRequest(s, m);
					}
					break;
				case CommandType.ClientFriendReply:
					if (ReadSession(s, m)) {
						OnFriendReply(s, m);
					}
					break;
				case CommandType.RemoveFriend:
					if (ReadSession(s, m)) {
						OnRemoveFriend(s, m);
					}
					break;
				case CommandType.RequestSocialLists:
					if (ReadSession(s, m)) {
						OnRequestSocialLists(s);
					}
					break;
				case CommandType.PartyMessage:
					if (ReadSession(s, m)) {
						OnPartyMessage(s, m);
					}
					break;
				case CommandType.ClanMessage:
					if (ReadSession(s, m)) {
						OnClanMessage(s, m);
					}
					break;
				case CommandType.PVPMessage:
					if (ReadSession(s, m)) {
						OnPVPMessage(s, m);
					}
					break;
				// the zone (World.cs)
				case CommandType.PlayerMove:
					if (ReadSession(s, m)) {
						OnPlayerMove(s, m);
					}
					break;
				case CommandType.StartAttackingNPC:
					if (ReadSession(s, m)) {
						OnStartAttacking(s, m);
					}
					break;
				case CommandType.StopAttackingNPC:
					if (ReadSession(s, m)) {
						OnStopAttacking(s, m);
					}
					break;
				case CommandType.UseSkillOnNPC:
					if (ReadSession(s, m)) {
						OnUseSkill(s, m);
					}
					break;
				case CommandType.SkillBarUpdate:
					if (ReadSession(s, m)) {
						OnSkillBarUpdate(s, m);
					}
					break;
				case CommandType.RessurectionRequest:
					if (ReadSession(s, m)) {
						OnResurrectionRequest(s, m);
					}
					break;
				case CommandType.GeneralChat:
					if (ReadSession(s, m)) {
						OnChat(s, m);
					}
					break;
				// inactivity (Inactivity.cs)
				case CommandType.InactivityMessage:
					OnInactivity(s, ReadSession(s, m), m);
					break;
				// ads (Offers.cs)
				case CommandType.OpenOffersPage:
					OnOpenOffersPage(s, ReadSession(s, m), m);
					break;
				default:
					Log("no handler for " + type);
					break;
			}
		}

		/// <summary>Reads the session id that follows the command; true when it is the one this connection signed in with.</summary>
		private static bool ReadSession(Session s, NetIncomingMessage m)
		{
			uint sessionId = m.ReadUInt32();
			return s.Account != null && sessionId == s.SessionId;
		}

		/// <summary>A message to the client, its command written.</summary>
		private NetOutgoingMessage Reply(CommandType type)
		{
			NetOutgoingMessage o = m_server.CreateMessage();
			o.WriteVariableUInt32((uint)type);
			return o;
		}

		private void Send(Session s, NetOutgoingMessage o)
		{
			m_server.SendMessage(o, s.Connection, NetDeliveryMethod.ReliableOrdered);
		}

		private uint NewSessionId()
		{
			return (uint)m_random.Next(1, int.MaxValue);
		}

		private void Log(string line)
		{
			Server.Log.WriteLine("[world " + WorldId + "] " + line);
		}
	}
}
