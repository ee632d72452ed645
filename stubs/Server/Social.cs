// Stand-in for the game's servers (not a rebuilt server): friends, parties, clans and duels, with a second player that the stand-in plays.
using System;
using System.Collections.Generic;
using System.Threading;
using Lidgren.Network;

namespace StandInServer
{
	/// <summary>A clan: its members and their ranks (the client's CClan.CLAN_RANK: 0 recruit .. 4 leader).</summary>
	public class Clan
	{
		public int Id;
		public string Name;
		public string Message = string.Empty;
		public readonly List<Character> Members = new List<Character>();
		public readonly Dictionary<Character, int> Ranks = new Dictionary<Character, int>();
	}

	/// <summary>A duel between two characters, from its start to its end (server time, NetTime).</summary>
	public class Duel
	{
		public Character Challenger;
		public Character Target;
		public double StartTime;
		public double EndTime;
		public Timer StartTimer;
		public Timer EndTimer;
	}

	public partial class WorldServer
	{
		/// <summary>The name of the second player that the stand-in plays in every world.</summary>
		public const string SecondPlayerName = "Rowan";
		/// <summary>Seconds from an accepted challenge to the duel's start, and the duel's length.</summary>
		public const double DuelCountdown = 3.0;
		public const double DuelLength = 10.0;
		/// <summary>After a duel the second player rests this long and refuses challenges meanwhile.</summary>
		public const double DuelRest = 60.0;

		// the client's CH_PartyNetworkHandler.PartyMessageType
		private const int PartyRequestFromPlayer = 0;
		private const int PartyRequestFromServer = 1;
		private const int PartyReplyFromPlayer = 2;
		private const int PartyReplyFromServer = 3;
		private const int NewPartyConfiguration = 4;
		private const int LeaveParty = 5;

		// the client's CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE
		private const int ClanCreate = 0;
		private const int ClanList = 1;
		private const int ClanInviteRequest = 2;
		private const int ClanInviteReply = 3;
		private const int ClanPromote = 4;
		private const int ClanDemote = 5;
		private const int ClanInviteServerRequest = 8;
		private const int ClanDisband = 10;
		private const int ClanChangeMessage = 11;
		/// <summary>The item template of the Clan Banner (TextFiles/item_list) that founding a clan uses up.</summary>
		private const int ClanBanner = 6;
		private const int RankRecruit = 0;
		private const int RankGeneral = 3;
		private const int RankLeader = 4;

		// the client's CH_PVPNetworkHandler.PVP_MESSAGE_TYPE and CDuelTarget.DUEL_END_CONDITIONS
		private const int DuelRequestFromClient = 0;
		private const int DuelRequestFromServer = 1;
		private const int DuelReplyFromClient = 2;
		private const int DuelReplyFromServer = 3;
		private const int DuelBegin = 4;
		private const int DuelEnd = 5;
		private const int DuelDraw = 1;
		private const int DuelVictory = 2;
		private const int DuelDefeat = 3;

		// NetworkManager.HW_FRIEND_REPLY
		private const int ReplyError = 0;
		private const int ReplyAccept = 1;
		private const int ReplyReject = 2;

		private Character m_second;
		/// <summary>Friends of each character (both ways).</summary>
		private readonly Dictionary<Character, List<Character>> m_friends = new Dictionary<Character, List<Character>>();
		/// <summary>Friend requests sent to a player on a connection, waiting for its reply: (asked, asking).</summary>
		private readonly List<KeyValuePair<Character, Character>> m_friendRequests = new List<KeyValuePair<Character, Character>>();
		/// <summary>The party of each character in one; a party is the list of its members.</summary>
		private readonly Dictionary<Character, List<Character>> m_parties = new Dictionary<Character, List<Character>>();
		/// <summary>Characters who left a party with the second player: it declines their next invitation.</summary>
		private readonly List<Character> m_leftSecond = new List<Character>();
		private readonly Dictionary<Character, Clan> m_clans = new Dictionary<Character, Clan>();
		private int m_nextClanId = 1;
		private readonly List<Duel> m_duels = new List<Duel>();
		/// <summary>Server time until which the second player rests after a duel.</summary>
		private double m_secondRestsUntil;

		/// <summary>The second player: a character of no account, always on line, standing 3 ahead of the start point and to its left, clear of the way ahead.</summary>
		private Character SecondPlayer
		{
			get {
				if (m_second == null) {
					m_second = new Character { WorldId = WorldId, Name = SecondPlayerName, Race = 1, Class = 1, Gender = 1, Scale = 1f };
					m_second.SetUpNew(StartZone, StartX - 1.5f, StartY, StartZ + 3f);
					Accounts.AddCharacter(m_second);
				}
				return m_second;
			}
		}

		/// <summary>The session playing this character; null for the second player or one not in the world.</summary>
		private Session SessionOf(Character c)
		{
			foreach (Session s in m_sessions.Values) {
				if (s.Character == c) {
					return s;
				}
			}
			return null;
		}

		private bool IsOnline(Character c)
		{
			return c == SecondPlayer || SessionOf(c) != null;
		}

		/// <summary>A character in this world by id: the second player, a player in the world, or a friend of one.</summary>
		private Character FindCharacter(int id)
		{
			if (id == (int)SecondPlayer.Id) {
				return SecondPlayer;
			}
			foreach (Session s in m_sessions.Values) {
				if (s.Character != null && s.Character.Id == (uint)id) {
					return s.Character;
				}
			}
			foreach (List<Character> friends in m_friends.Values) {
				Character c = friends.Find(f => f.Id == (uint)id);
				if (c != null) {
					return c;
				}
			}
			return null;
		}

		// ---------------------------------------------------------------- friends

		private List<Character> FriendsOf(Character c)
		{
			List<Character> friends;
			if (!m_friends.TryGetValue(c, out friends)) {
				friends = new List<Character>();
				m_friends[c] = friends;
			}
			return friends;
		}

		private void MakeFriends(Character a, Character b)
		{
			if (!FriendsOf(a).Contains(b)) {
				FriendsOf(a).Add(b);
			}
			if (!FriendsOf(b).Contains(a)) {
				FriendsOf(b).Add(a);
			}
		}

		/// <summary>The friend list that NetworkManager.readFriendListFromMessage reads: count, then name, id, on line, zone, level, class.</summary>
		private void WriteFriendList(NetOutgoingMessage o, Character c)
		{
			List<Character> friends = FriendsOf(c);
			o.WriteVariableInt32(friends.Count);
			foreach (Character f in friends) {
				o.Write(f.Name);
				o.WriteVariableInt32((int)f.Id);
				o.Write((byte)(IsOnline(f) ? 1 : 0));
				o.WriteVariableInt32(f.Zone);
				o.WriteVariableInt32(f.Level);
				o.WriteVariableInt32(f.Class);
			}
		}

		private void SendFriendList(Character c)
		{
			Session s = SessionOf(c);
			if (s != null) {
				NetOutgoingMessage o = Reply(CommandType.FriendList);
				WriteFriendList(o, c);
				Send(s, o);
			}
		}

		private void SendFriendReply(Character to, string name, int reply)
		{
			Session s = SessionOf(to);
			if (s != null) {
				NetOutgoingMessage o = Reply(CommandType.ServerFriendReply);
				o.Write(name);
				o.WriteVariableInt32(reply);
				Send(s, o);
			}
		}

		/// <summary>ClientFriendRequest: the character asked. The second player accepts; a player on a connection is asked.</summary>
		private void OnFriendRequest(Session s, NetIncomingMessage m)
		{
			int id = m.ReadVariableInt32();
			Character me = s.Character;
			Character other = FindCharacter(id);
			if (me == null) {
				return;
			}
			if (other == null || other == me || !IsOnline(other)) {
				SendFriendReply(me, other != null ? other.Name : "that player", ReplyError);
			} else if (other == SecondPlayer) {
				MakeFriends(me, other);
				SendFriendReply(me, other.Name, ReplyAccept);
				SendFriendList(me);
			} else {
				m_friendRequests.Add(new KeyValuePair<Character, Character>(other, me));
				NetOutgoingMessage o = Reply(CommandType.ServerFriendRequest);
				o.WriteVariableInt32((int)me.Id);
				o.Write(me.Name);
				Send(SessionOf(other), o);
			}
			Log("friend request " + me.Name + " -> " + (other != null ? other.Name : id.ToString()));
		}

		/// <summary>ClientFriendReply: the asking character's id and the reply to its request.</summary>
		private void OnFriendReply(Session s, NetIncomingMessage m)
		{
			int id = m.ReadVariableInt32();
			int reply = m.ReadVariableInt32();
			Character me = s.Character;
			int index = m_friendRequests.FindIndex(r => r.Key == me && r.Value.Id == (uint)id);
			if (me == null || index < 0) {
				return;
			}
			Character asking = m_friendRequests[index].Value;
			m_friendRequests.RemoveAt(index);
			if (reply == ReplyAccept) {
				MakeFriends(me, asking);
				SendFriendList(me);
				SendFriendList(asking);
			}
			SendFriendReply(asking, me.Name, reply);
		}

		/// <summary>RemoveFriend: the friend's id; both lose each other.</summary>
		private void OnRemoveFriend(Session s, NetIncomingMessage m)
		{
			int id = m.ReadVariableInt32();
			Character me = s.Character;
			if (me == null) {
				return;
			}
			Character other = FriendsOf(me).Find(f => f.Id == (uint)id);
			if (other != null) {
				FriendsOf(me).Remove(other);
				FriendsOf(other).Remove(me);
				SendFriendList(other);
			}
			SendFriendList(me);
			Log("remove friend " + me.Name + " -> " + id);
		}

		/// <summary>RequestSocialLists: the friend list and the clan.</summary>
		private void OnRequestSocialLists(Session s)
		{
			if (s.Character == null) {
				return;
			}
			SendFriendList(s.Character);
			SendClan(s.Character);
		}

		// ---------------------------------------------------------------- parties

		private void SendParty(Character to, List<Character> party)
		{
			Session s = SessionOf(to);
			if (s == null) {
				return;
			}
			NetOutgoingMessage o = Reply(CommandType.PartyMessage);
			o.WriteVariableInt32(NewPartyConfiguration);
			o.WriteVariableInt32(party.Count);
			foreach (Character c in party) {
				o.Write(c.Name);
				o.WriteVariableInt32((int)c.Id);
				o.WriteVariableInt32(c.Zone);
				o.WriteVariableInt32(c.Level);
				o.WriteVariableInt32(c.Class);
			}
			Send(s, o);
		}

		private void SendPartyReply(Character to, Character invitee, int reply)
		{
			Session s = SessionOf(to);
			if (s == null) {
				return;
			}
			NetOutgoingMessage o = Reply(CommandType.PartyMessage);
			o.WriteVariableInt32(PartyReplyFromServer);
			o.WriteVariableInt32((int)invitee.Id);
			o.WriteVariableInt32(reply);
			Send(s, o);
		}

		private void JoinParty(Character inviter, Character invitee)
		{
			List<Character> party;
			if (!m_parties.TryGetValue(inviter, out party)) {
				party = new List<Character> { inviter };
				m_parties[inviter] = party;
			}
			party.Add(invitee);
			m_parties[invitee] = party;
			foreach (Character c in party) {
				SendParty(c, party);
			}
		}

		/// <summary>
		/// PartyMessage: its type, then for an invitation the invitee's id, for a reply the inviter's id and the reply.
		/// The second player accepts unless the inviter left its party before (it declines that once); a player on a
		/// connection is asked.
		/// </summary>
		private void OnPartyMessage(Session s, NetIncomingMessage m)
		{
			int type = m.ReadVariableInt32();
			Character me = s.Character;
			if (me == null) {
				return;
			}
			switch (type) {
				case PartyRequestFromPlayer: {
					Character other = FindCharacter(m.ReadVariableInt32());
					if (other == null || other == me || !IsOnline(other) || m_parties.ContainsKey(other)) {
						SendPartyReply(me, other ?? me, ReplyError);
					} else if (other == SecondPlayer) {
						if (m_leftSecond.Remove(me)) {
							SendPartyReply(me, other, ReplyReject);
						} else {
							SendPartyReply(me, other, ReplyAccept);
							JoinParty(me, other);
						}
					} else {
						NetOutgoingMessage o = Reply(CommandType.PartyMessage);
						o.WriteVariableInt32(PartyRequestFromServer);
						o.WriteVariableInt32((int)me.Id);
						Send(SessionOf(other), o);
					}
					Log("party invitation " + me.Name + " -> " + (other != null ? other.Name : "?"));
					break;
				}
				case PartyReplyFromPlayer: {
					Character inviter = FindCharacter(m.ReadVariableInt32());
					int reply = m.ReadVariableInt32();
					if (inviter != null && SessionOf(inviter) != null) {
						SendPartyReply(inviter, me, reply);
						if (reply == ReplyAccept && !m_parties.ContainsKey(me)) {
							JoinParty(inviter, me);
						}
					}
					break;
				}
				case LeaveParty: {
					List<Character> party;
					if (m_parties.TryGetValue(me, out party)) {
						List<Character> before = new List<Character>(party);
						party.Remove(me);
						m_parties.Remove(me);
						if (party.Contains(SecondPlayer) && !m_leftSecond.Contains(me)) {
							m_leftSecond.Add(me);
						}
						if (party.Count < 2) {
							foreach (Character c in party) {
								m_parties.Remove(c);
							}
							party.Clear();
						}
						foreach (Character c in before) {
							if (c != me) {
								SendParty(c, party);
							}
						}
					}
					Log("leave party " + me.Name);
					break;
				}
			}
		}

		// ---------------------------------------------------------------- clans

		/// <summary>The clan that ReadClanFromMessage reads: id (-1 none), name, members (name, id, on line, zone, level, class, race, rank), message.</summary>
		private void WriteClan(NetOutgoingMessage o, Character c)
		{
			Clan clan;
			if (!m_clans.TryGetValue(c, out clan)) {
				o.WriteVariableInt32(-1);
				return;
			}
			o.WriteVariableInt32(clan.Id);
			o.Write(clan.Name);
			o.WriteVariableInt32(clan.Members.Count);
			foreach (Character member in clan.Members) {
				o.Write(member.Name);
				o.WriteVariableInt32((int)member.Id);
				o.Write((byte)(IsOnline(member) ? 1 : 0));
				o.WriteVariableInt32(member.Zone);
				o.WriteVariableInt32(member.Level);
				o.WriteVariableInt32(member.Class);
				o.WriteVariableInt32(member.Race);
				o.WriteVariableInt32(clan.Ranks[member]);
			}
			o.Write(clan.Message);
		}

		private void SendClan(Character to)
		{
			Session s = SessionOf(to);
			if (s != null) {
				NetOutgoingMessage o = Reply(CommandType.ClanMessage);
				o.WriteVariableInt32(ClanList);
				WriteClan(o, to);
				Send(s, o);
			}
		}

		private void SendClanToMembers(Clan clan)
		{
			foreach (Character member in clan.Members) {
				SendClan(member);
			}
		}

		private void AddToClan(Clan clan, Character c, int rank)
		{
			clan.Members.Add(c);
			clan.Ranks[c] = rank;
			m_clans[c] = clan;
		}

		private void RemoveFromClan(Clan clan, Character c)
		{
			clan.Members.Remove(c);
			clan.Ranks.Remove(c);
			m_clans.Remove(c);
		}

		/// <summary>
		/// ClanMessage: its type, then create: the name; invite: the character's id; reply: clan id, reply, sender id;
		/// promote and demote: the character's id and its rank (a recruit demoted leaves the clan); change message:
		/// the text. Founding a clan uses up a Clan Banner. The second player accepts an invitation when it is in no clan.
		/// </summary>
		private void OnClanMessage(Session s, NetIncomingMessage m)
		{
			int type = m.ReadVariableInt32();
			Character me = s.Character;
			if (me == null) {
				return;
			}
			Clan clan;
			m_clans.TryGetValue(me, out clan);
			switch (type) {
				case ClanCreate: {
					string name = m.ReadString().Trim();
					bool taken = false;
					foreach (Clan other in m_clans.Values) {
						taken |= string.Equals(other.Name, name, StringComparison.OrdinalIgnoreCase);
					}
					Belongings b = BelongingsOf(me);
					PackItem banner = b.Inventory.Find(i => i.TemplateId == ClanBanner);
					if (clan == null && name.Length > 0 && !taken && banner != null) {
						if (--banner.Quantity <= 0) {
							b.Inventory.Remove(banner);
						}
						SendInventoryWithMoney(s, b);
						clan = new Clan { Id = m_nextClanId++, Name = name };
						AddToClan(clan, me, RankLeader);
						SendClan(me);
					}
					Log("create clan " + name + " by " + me.Name + (clan != null && clan.Name == name ? " done" : " refused"));
					break;
				}
				case ClanInviteRequest: {
					Character other = FindCharacter(m.ReadVariableInt32());
					if (clan == null || other == null || m_clans.ContainsKey(other)) {
						break;
					}
					if (other == SecondPlayer) {
						AddToClan(clan, other, RankRecruit);
						SendClanToMembers(clan);
					} else if (SessionOf(other) != null) {
						NetOutgoingMessage o = Reply(CommandType.ClanMessage);
						o.WriteVariableInt32(ClanInviteServerRequest);
						o.WriteVariableInt32(clan.Id);
						o.Write(clan.Name);
						o.WriteVariableInt32((int)me.Id);
						o.Write(me.Name);
						Send(SessionOf(other), o);
					}
					Log("clan invitation " + me.Name + " -> " + other.Name);
					break;
				}
				case ClanInviteReply: {
					int clanId = m.ReadVariableInt32();
					int reply = m.ReadVariableInt32();
					m.ReadVariableInt32();
					Clan joining = null;
					foreach (Clan c in m_clans.Values) {
						if (c.Id == clanId) {
							joining = c;
						}
					}
					if (reply == ReplyAccept && clan == null && joining != null) {
						AddToClan(joining, me, RankRecruit);
						SendClanToMembers(joining);
					}
					break;
				}
				case ClanPromote:
				case ClanDemote: {
					Character other = FindCharacter(m.ReadVariableInt32());
					m.ReadVariableInt32();
					if (clan == null || other == null || !clan.Members.Contains(other)) {
						break;
					}
					int myRank = clan.Ranks[me];
					int rank = clan.Ranks[other];
					if (type == ClanPromote && myRank > rank + 1) {
						clan.Ranks[other] = rank + 1;
					} else if (type == ClanPromote && myRank == RankLeader && rank == RankGeneral) {
						clan.Ranks[other] = RankLeader;
						clan.Ranks[me] = RankGeneral;
					} else if (type == ClanDemote && (other == me || myRank > rank)) {
						if (rank > RankRecruit) {
							clan.Ranks[other] = rank - 1;
						} else {
							RemoveFromClan(clan, other);
							SendClan(other);
						}
					}
					SendClanToMembers(clan);
					Log((type == ClanPromote ? "promote " : "demote ") + other.Name + " in " + clan.Name);
					break;
				}
				case ClanDisband:
					if (clan != null && clan.Ranks[me] == RankLeader) {
						foreach (Character member in clan.Members.ToArray()) {
							RemoveFromClan(clan, member);
							SendClan(member);
						}
						Log("disband clan " + clan.Name);
					}
					break;
				case ClanChangeMessage: {
					string text = m.ReadString();
					if (clan != null && clan.Ranks[me] >= RankGeneral) {
						clan.Message = text;
						SendClanToMembers(clan);
					}
					break;
				}
			}
		}

		// ---------------------------------------------------------------- duels

		private Duel DuelOf(Character c)
		{
			return m_duels.Find(d => d.Challenger == c || d.Target == c);
		}

		/// <summary>The character of that id if it is c's opponent in a duel past its countdown, else null.</summary>
		private Character Opponent(Character c, uint id)
		{
			Duel duel = DuelOf(c);
			Character other = duel == null ? null : (duel.Challenger == c ? duel.Target : duel.Challenger);
			return other != null && other.Id == id && NetTime.Now >= duel.StartTime ? other : null;
		}

		private void SendDuelReply(Character to, bool accepted, Character target, string reason)
		{
			Session s = SessionOf(to);
			if (s == null) {
				return;
			}
			NetOutgoingMessage o = Reply(CommandType.PVPMessage);
			o.WriteVariableInt32(DuelReplyFromServer);
			o.Write((byte)(accepted ? 1 : 0));
			o.WriteVariableUInt32(target.Id);
			o.Write(reason);
			Send(s, o);
		}

		private void BeginDuel(Character challenger, Character target)
		{
			double now = NetTime.Now;
			Duel duel = new Duel { Challenger = challenger, Target = target, StartTime = now + DuelCountdown, EndTime = now + DuelCountdown + DuelLength };
			m_duels.Add(duel);
			foreach (Character c in new[] { challenger, target }) {
				Session s = SessionOf(c);
				if (s != null) {
					NetOutgoingMessage o = Reply(CommandType.PVPMessage);
					o.WriteVariableInt32(DuelBegin);
					o.Write(duel.StartTime);
					o.Write(duel.EndTime);
					o.WriteVariableUInt32((c == challenger ? target : challenger).Id);
					Send(s, o);
				}
			}
			duel.StartTimer = new Timer(_ => StartDuel(duel), null, TimeSpan.FromSeconds(DuelCountdown), Timeout.InfiniteTimeSpan);
			duel.EndTimer = new Timer(_ => EndDuel(duel), null, TimeSpan.FromSeconds(DuelCountdown + DuelLength), Timeout.InfiniteTimeSpan);
		}

		/// <summary>The players' hate lists (PlayerHateList: count, ids): each duellist's opponent while the duel runs, else empty.</summary>
		private void SendHateList(Character to, Character opponent)
		{
			Session s = SessionOf(to);
			if (s != null) {
				NetOutgoingMessage o = Reply(CommandType.PlayerHateList);
				o.WriteVariableInt32(opponent != null ? 1 : 0);
				if (opponent != null) {
					o.WriteVariableUInt32(opponent.Id);
				}
				Send(s, o);
			}
		}

		/// <summary>At the start time the duellists become each other's enemies.</summary>
		private void StartDuel(Duel duel)
		{
			lock (Accounts.Sync) {
				duel.StartTimer.Dispose();
				if (m_duels.Contains(duel) && m_server != null) {
					SendHateList(duel.Challenger, duel.Target);
					SendHateList(duel.Target, duel.Challenger);
				}
			}
		}

		/// <summary>At its end the duel goes to the one with the larger share of health left, a draw when equal; both are healed.</summary>
		private void EndDuel(Duel duel)
		{
			lock (Accounts.Sync) {
				if (!m_duels.Remove(duel) || m_server == null) {
					return;
				}
				duel.EndTimer.Dispose();
				long a = (long)duel.Challenger.Health * duel.Target.MaxHealth;
				long b = (long)duel.Target.Health * duel.Challenger.MaxHealth;
				foreach (Character c in new[] { duel.Challenger, duel.Target }) {
					Session s = SessionOf(c);
					bool first = c == duel.Challenger;
					int condition = a == b ? DuelDraw : ((a > b) == first ? DuelVictory : DuelDefeat);
					SendHateList(c, null);
					if (s != null) {
						NetOutgoingMessage o = Reply(CommandType.PVPMessage);
						o.WriteVariableInt32(DuelEnd);
						o.WriteVariableUInt32((first ? duel.Target : duel.Challenger).Id);
						o.WriteVariableInt32(condition);
						o.Write(string.Empty);
						Send(s, o);
					}
					c.Health = c.MaxHealth;
				}
				if (duel.Challenger == SecondPlayer || duel.Target == SecondPlayer) {
					m_secondRestsUntil = NetTime.Now + DuelRest;
				}
				Log("duel " + duel.Challenger.Name + " - " + duel.Target.Name + " ended");
			}
		}

		/// <summary>
		/// PVPMessage: its type, then a challenge: the target's id; a reply: accepted (byte) and the challenger's id.
		/// The second player accepts a challenge unless it is in a duel or still resting after one.
		/// </summary>
		private void OnPVPMessage(Session s, NetIncomingMessage m)
		{
			int type = m.ReadVariableInt32();
			Character me = s.Character;
			if (me == null) {
				return;
			}
			if (type == DuelRequestFromClient) {
				Character other = FindCharacter((int)m.ReadVariableUInt32());
				if (other == null || other == me || !IsOnline(other) || other.Zone != me.Zone) {
					SendDuelReply(me, false, other ?? me, "That player is not here.");
				} else if (DuelOf(me) != null || DuelOf(other) != null) {
					SendDuelReply(me, false, other, "A duel is already under way.");
				} else if (other == SecondPlayer) {
					if (NetTime.Now < m_secondRestsUntil) {
						SendDuelReply(me, false, other, other.Name + " is resting after a duel.");
					} else {
						SendDuelReply(me, true, other, string.Empty);
						BeginDuel(me, other);
					}
				} else {
					NetOutgoingMessage o = Reply(CommandType.PVPMessage);
					o.WriteVariableInt32(DuelRequestFromServer);
					o.WriteVariableUInt32(me.Id);
					Send(SessionOf(other), o);
				}
				Log("duel challenge " + me.Name + " -> " + (other != null ? other.Name : "?"));
			} else if (type == DuelReplyFromClient) {
				bool accepted = m.ReadByte() == 1;
				Character challenger = FindCharacter((int)m.ReadVariableUInt32());
				if (challenger != null && SessionOf(challenger) != null && DuelOf(challenger) == null && DuelOf(me) == null) {
					SendDuelReply(challenger, accepted, me, accepted ? string.Empty : me.Name + " refused.");
					if (accepted) {
						BeginDuel(challenger, me);
					}
				}
			}
		}
	}
}
