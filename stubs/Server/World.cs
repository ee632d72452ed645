// Stand-in for the game's servers (not a rebuilt server): the world server's zones: the mobs in them, the
// players' positions, combat with damage from the attacker's stats, death and respawn, status effects with
// their durations, chat relayed on its channel, and the hot-bar kept.
using System;
using System.Collections.Generic;
using Lidgren.Network;

namespace StandInServer
{
	/// <summary>A monster standing in a zone; it fights back whoever attacks it.</summary>
	public class Mob
	{
		public uint Id;
		/// <summary>Its line in the client's TextFiles/mob_data.txt.</summary>
		public int Template;
		public string Name;
		public int Zone;
		public int Level;
		public int MaxHealth;
		public int Health;
		public int Damage;
		public int Defence;
		/// <summary>Milliseconds between two of its blows.</summary>
		public int AttackSpeed;
		public float X;
		public float Y;
		public float Z;
		public float SpawnX;
		public float SpawnZ;
		public int Experience;
		public int Coins;
		/// <summary>How it sees the player: below 50 hostile, 50 and above friendly (the client's opinion).</summary>
		public int Opinion;
		/// <summary>Its line in the client's TextFiles/conversation_lookup.txt; -1 for none.</summary>
		public int Conversation = -1;
		/// <summary>The player it fights, or null.</summary>
		public Session Target;
		public double NextAttack;
		/// <summary>When it comes back after its death; 0 while it lives.</summary>
		public double RespawnAt;
		public readonly List<StatusEffect> Effects = new List<StatusEffect>();

		public bool Dead
		{
			get { return Health <= 0; }
		}
	}

	/// <summary>A status effect on a mob or a player (a line of the client's TextFiles/status_effects_list.txt).</summary>
	public class StatusEffect
	{
		public int Id;
		public int Level;
		public double Ends;
		/// <summary>Damage it deals every second while it lasts.</summary>
		public int DamagePerSecond;
		public double NextTick;
		public Session Caster;
	}

	/// <summary>What a player does in the zone: the mob or duel opponent it attacks, its next blow, whether it lies dead, whether it runs.</summary>
	public class Fighter
	{
		public bool InZone;
		public Mob Target;
		public Character Foe;
		public bool Running;
		public double NextAttack;
		public bool Dead;
		/// <summary>When each skill can be used again (skill id, time).</summary>
		public readonly Dictionary<int, double> SkillReady = new Dictionary<int, double>();
	}

	public partial class WorldServer
	{
		/// <summary>A mob that the zone holds: where it stands and what it is.</summary>
		private class MobSpawn
		{
			public int Zone;
			public int Template;
			public string Name;
			public int Level;
			public int Health;
			public int Damage;
			public int Defence;
			public int AttackSpeed;
			public float X;
			public float Z;
			/// <summary>Experience it is worth, in hundredths of a level at level 1 (less at higher levels).</summary>
			public int Experience;
			public int Coins;
			public int Opinion;
			public int Conversation = -1;
		}

		/// <summary>The mobs of the zones: a weak wolf, a strong boar and a merchant to talk to near the start point of zone 1.</summary>
		private static readonly MobSpawn[] s_spawns = {
			new MobSpawn { Zone = 1, Template = 1, Name = "Wolf", Level = 1, Health = 120, Damage = 3, Defence = 2, AttackSpeed = 2000, X = 3f, Z = 4f, Experience = 100, Coins = 5 },
			new MobSpawn { Zone = 1, Template = 2, Name = "Boar", Level = 5, Health = 400, Damage = 60, Defence = 4, AttackSpeed = 1000, X = -4f, Z = 5f, Experience = 300, Coins = 12 },
			new MobSpawn { Zone = 1, Template = 3, Name = "Merchant", Level = 10, Health = 500, Damage = 0, Defence = 50, AttackSpeed = 2000, X = -2.6f, Z = 1f, Opinion = 100, Conversation = 2 },
		};

		/// <summary>The skills a character knows: id, the status effect it puts on its target, its level, seconds it lasts, damage a second; bonus damage; recharge seconds.</summary>
		private class SkillRule
		{
			public int Id;
			public int StatusEffect;
			public int EffectSeconds;
			public int EffectDamagePerSecond;
			public int BonusDamage;
			public int RechargeSeconds;
			public int EnergyCost;
		}

		/// <summary>The skills, as TextFiles/skills_list.txt and status_effects_list.txt describe them to the client.</summary>
		private static readonly SkillRule[] s_skills = {
			new SkillRule { Id = 1, StatusEffect = 1, EffectSeconds = 3, EffectDamagePerSecond = 2, BonusDamage = 5, RechargeSeconds = 6, EnergyCost = 5 },
		};

		private const float RespawnMobSeconds = 20f;
		/// <summary>The target type of a mob in the client's requests (CCharacter.CHARACTER_TYPE); the others are players.</summary>
		private const int MobTarget = 2;

		private readonly List<Mob> m_mobs = new List<Mob>();
		private readonly Dictionary<Session, Fighter> m_fighters = new Dictionary<Session, Fighter>();
		private uint m_nextMobId = 1;
		private int m_nextDamageId = 1;
		private double m_lastTick;

		private static double Now
		{
			get { return NetTime.Now; }
		}

		private Fighter FighterOf(Session s)
		{
			Fighter f;
			if (!m_fighters.TryGetValue(s, out f)) {
				f = new Fighter();
				m_fighters[s] = f;
			}
			return f;
		}

		/// <summary>The zone's mobs, made the first time a player enters it.</summary>
		private List<Mob> MobsIn(int zone)
		{
			if (!m_mobs.Exists(mob => mob.Zone == zone)) {
				foreach (MobSpawn spawn in s_spawns) {
					if (spawn.Zone == zone) {
						m_mobs.Add(new Mob {
							Id = m_nextMobId++, Template = spawn.Template, Name = spawn.Name, Zone = zone, Level = spawn.Level,
							MaxHealth = spawn.Health, Health = spawn.Health, Damage = spawn.Damage, Defence = spawn.Defence,
							AttackSpeed = spawn.AttackSpeed, X = spawn.X, Z = spawn.Z, SpawnX = spawn.X, SpawnZ = spawn.Z,
							Experience = spawn.Experience, Coins = spawn.Coins, Opinion = spawn.Opinion, Conversation = spawn.Conversation,
						});
					}
				}
			}
			return m_mobs.FindAll(mob => mob.Zone == zone);
		}

		/// <summary>The other players standing in the zone.</summary>
		private List<Session> PlayersIn(int zone, Session except)
		{
			List<Session> players = new List<Session>();
			foreach (KeyValuePair<Session, Fighter> pair in m_fighters) {
				if (pair.Key != except && pair.Value.InZone && pair.Key.Character != null && pair.Key.Character.Zone == zone && m_sessions.ContainsKey(pair.Key.Connection)) {
					players.Add(pair.Key);
				}
			}
			return players;
		}

		/// <summary>
		/// Called from OnFinishedZoning: writes the other players of the zone (CBasicPC records) into the
		/// EnteringNewZoneUpdate, and afterwards sends the zone's mobs (BatchZoneMonsterUpdate) and tells the
		/// others that the player came (CharacterZoningIn).
		/// </summary>
		private void WriteOtherPlayers(Session s, NetOutgoingMessage o)
		{
			List<Session> others = PlayersIn(s.Character.Zone, s);
			bool second = SecondPlayer.Zone == s.Character.Zone;
			o.WriteVariableUInt32((uint)(others.Count + (second ? 1 : 0)));
			if (second) {
				WritePlayerInZone(o, SecondPlayer);
			}
			foreach (Session other in others) {
				WritePlayerInZone(o, other.Character);
			}
		}

		private void EnterZone(Session s)
		{
			Character c = s.Character;
			Fighter f = FighterOf(s);
			f.InZone = true;
			f.Target = null;
			f.Dead = c.Health <= 0;

			List<Mob> mobs = MobsIn(c.Zone).FindAll(mob => !mob.Dead);
			NetOutgoingMessage o = Reply(CommandType.BatchZoneMonsterUpdate);
			o.WriteVariableUInt32((uint)mobs.Count);
			foreach (Mob mob in mobs) {
				WriteMob(o, mob);
			}
			Send(s, o);

			foreach (Session other in PlayersIn(c.Zone, s)) {
				NetOutgoingMessage came = Reply(CommandType.CharacterZoningIn);
				WritePlayerInZone(came, c);
				Send(other, came);
			}
		}

		/// <summary>The connection ended or signed out: the others of its zone see the player go.</summary>
		private void LeaveWorld(Session s)
		{
			Fighter f;
			if (!m_fighters.TryGetValue(s, out f)) {
				return;
			}
			m_fighters.Remove(s);
			foreach (Mob mob in m_mobs) {
				if (mob.Target == s) {
					mob.Target = null;
				}
			}
			if (s.Character != null && f.InZone) {
				foreach (Session other in PlayersIn(s.Character.Zone, s)) {
					NetOutgoingMessage o = Reply(CommandType.CharacterZoningOut);
					o.WriteVariableUInt32(s.Character.Id);
					Send(other, o);
				}
			}
		}

		/// <summary>The record of a player that CBasicPC reads: the short character record, position, direction.</summary>
		private static void WritePlayerInZone(NetOutgoingMessage o, Character c)
		{
			WriteShortCharacter(o, c);
			o.Write(c.X);
			o.Write(c.Y);
			o.Write(c.Z);
			o.Write(c.Direction);
		}

		/// <summary>
		/// A mob as NetworkManager reads it and CGame.AddMob takes it: id, template, position, facing (x, z),
		/// opinion, hit points, energy, conversation, level, aggro range, scale.
		/// </summary>
		private static void WriteMob(NetOutgoingMessage o, Mob mob)
		{
			o.WriteVariableUInt32(mob.Id);
			o.WriteVariableUInt32((uint)mob.Template);
			o.Write(mob.X);
			o.Write(mob.Y);
			o.Write(mob.Z);
			o.Write(0f);
			o.Write(1f);
			o.WriteVariableInt32(mob.Opinion);
			o.WriteVariableInt32(mob.MaxHealth);
			o.WriteVariableInt32(0);	// energy
			o.WriteVariableInt32(mob.Conversation);
			o.WriteVariableInt32(mob.Level);
			o.Write(0f);				// aggro range: it only fights back
			o.Write(1f);				// scale
		}

		/// <summary>
		/// BatchZonePositionUpdate to the player: time, count, then id, x, y, z, facing, running of every other player
		/// of its zone, the second player among them (the client hides the players that a batch leaves out).
		/// </summary>
		private void SendPositions(Session to, double time)
		{
			List<Session> others = PlayersIn(to.Character.Zone, to);
			bool second = SecondPlayer.Zone == to.Character.Zone;
			NetOutgoingMessage o = Reply(CommandType.BatchZonePositionUpdate);
			o.Write(time);
			o.WriteVariableInt32(others.Count + (second ? 1 : 0));
			if (second) {
				WritePosition(o, SecondPlayer, false);
			}
			foreach (Session other in others) {
				WritePosition(o, other.Character, FighterOf(other).Running);
			}
			Send(to, o);
		}

		private static void WritePosition(NetOutgoingMessage o, Character c, bool running)
		{
			o.WriteVariableUInt32(c.Id);
			o.Write(c.X);
			o.Write(c.Y);
			o.Write(c.Z);
			o.Write(c.Direction);
			o.Write((byte)(running ? 1 : 0));
		}

		/// <summary>PlayerMove: server time, x, y, z, facing in degrees, speed. The position is kept and goes to the other players of the zone.</summary>
		private void OnPlayerMove(Session s, NetIncomingMessage m)
		{
			Character c = s.Character;
			if (c == null) {
				return;
			}
			double time = m.ReadDouble();
			c.X = m.ReadFloat();
			c.Y = m.ReadFloat();
			c.Z = m.ReadFloat();
			c.Direction = m.ReadFloat();
			FighterOf(s).Running = m.ReadFloat() > Character.MaxSpeed / 2;
			foreach (Session other in PlayersIn(c.Zone, s)) {
				SendPositions(other, time);
			}
			Log(c.Name + " at " + c.X.ToString("0.0") + " " + c.Z.ToString("0.0"));
		}

		/// <summary>StartAttackingNPC: server time, target type, id. The player's blows fall from now on, on the mob or on its duel opponent.</summary>
		private void OnStartAttacking(Session s, NetIncomingMessage m)
		{
			m.ReadDouble();
			int type = m.ReadVariableInt32();
			uint id = m.ReadVariableUInt32();
			Fighter f = FighterOf(s);
			Mob mob = type == MobTarget ? m_mobs.Find(x => x.Id == id && !x.Dead) : null;
			Character foe = type == MobTarget ? null : Opponent(s.Character, id);
			if (s.Character == null || f.Dead || (mob == null && foe == null)) {
				return;
			}
			f.Target = mob;
			f.Foe = foe;
			f.NextAttack = Math.Max(f.NextAttack, Now);
			Log(s.Character.Name + " attacks " + (mob != null ? mob.Name + " " + mob.Id : foe.Name));
		}

		/// <summary>StopAttackingNPC: server time.</summary>
		private void OnStopAttacking(Session s, NetIncomingMessage m)
		{
			m.ReadDouble();
			FighterOf(s).Target = null;
			FighterOf(s).Foe = null;
		}

		/// <summary>
		/// UseSkillOnNPC: server time, target type, id, skill id. A skill the character knows, ready and
		/// paid for in energy, hits the mob with the weapon's damage and its bonus, and puts its status effect
		/// on it; the mob then fights back. On the player's duel opponent it deals the damage.
		/// </summary>
		private void OnUseSkill(Session s, NetIncomingMessage m)
		{
			m.ReadDouble();
			int type = m.ReadVariableInt32();
			uint id = m.ReadVariableUInt32();
			int skillId = (int)m.ReadVariableUInt32();
			Character c = s.Character;
			Fighter f = FighterOf(s);
			Mob mob = type == MobTarget ? m_mobs.Find(x => x.Id == id && !x.Dead) : null;
			Character foe = type == MobTarget ? null : Opponent(c, id);
			SkillRule rule = Array.Find(s_skills, x => x.Id == skillId);
			double ready;
			if (c == null || f.Dead || (mob == null && foe == null) || rule == null || !c.Skills.Contains(skillId) ||
				(f.SkillReady.TryGetValue(skillId, out ready) && ready > Now) || c.Energy < rule.EnergyCost) {
				NetOutgoingMessage refused = Reply(CommandType.SkillInterrupted);
				refused.WriteVariableInt32(skillId);
				Send(s, refused);
				return;
			}
			f.SkillReady[skillId] = Now + rule.RechargeSeconds;
			c.Energy -= rule.EnergyCost;
			int damage = Math.Max(1, c.Attack / 4 + c.WeaponDamage + rule.BonusDamage - (mob != null ? mob.Defence / 2 : foe.Defence / 10));
			if (foe != null) {
				HitFoe(s, foe, damage, 2, skillId);
			} else {
				if (rule.StatusEffect > 0) {
					mob.Effects.RemoveAll(e => e.Id == rule.StatusEffect);
					mob.Effects.Add(new StatusEffect { Id = rule.StatusEffect, Level = SkillLevel(c, skillId), Ends = Now + rule.EffectSeconds, DamagePerSecond = rule.EffectDamagePerSecond, NextTick = Now + 1, Caster = s });
					SendMobEffects(mob);
				}
				HitMob(s, mob, damage, 2, skillId);
			}
			SendStats(s);
			Log(c.Name + " uses skill " + skillId + " on " + (mob != null ? mob.Name : foe.Name) + ": " + damage);
		}

		/// <summary>SkillBarUpdate: set id, slot count, then each slot's icon type and id. The hot-bar is kept.</summary>
		private void OnSkillBarUpdate(Session s, NetIncomingMessage m)
		{
			Character c = s.Character;
			m.ReadVariableInt32();
			int count = m.ReadVariableInt32();
			for (int i = 0; i < count; ++i) {
				int type = m.ReadVariableInt32();
				int id = m.ReadVariableInt32();
				if (c != null && i < Character.HudSlots) {
					c.HudSlotTypes[i] = type;
					c.HudSlotIds[i] = id;
				}
			}
			if (c != null) {
				Log("hot-bar of " + c.Name + ": " + string.Join(" ", Array.ConvertAll(c.HudSlotIds, x => x.ToString())));
			}
		}

		/// <summary>
		/// RessurectionRequest: with an item (byte), the item's inventory id. A dead player stands up again:
		/// with a scroll where it fell, with all its health; at the leystone (the zone's start point) with
		/// half of it. RespawnPlayer goes to everyone in the zone: count, then id, position, health.
		/// </summary>
		private void OnResurrectionRequest(Session s, NetIncomingMessage m)
		{
			bool withItem = m.ReadByte() == 1;
			m.ReadVariableInt32();
			Character c = s.Character;
			Fighter f = FighterOf(s);
			if (c == null || !f.Dead) {
				return;
			}
			f.Dead = false;
			f.Target = null;
			if (withItem) {
				c.Health = c.MaxHealth;
			} else {
				c.Health = c.MaxHealth / 2;
				c.X = StartX;
				c.Y = StartY;
				c.Z = StartZ;
			}
			List<Session> everyone = PlayersIn(c.Zone, s);
			everyone.Add(s);
			foreach (Session to in everyone) {
				NetOutgoingMessage o = Reply(CommandType.RespawnPlayer);
				o.WriteVariableUInt32(1);
				o.WriteVariableUInt32(c.Id);
				o.Write(c.X);
				o.Write(c.Y);
				o.Write(c.Z);
				o.WriteVariableInt32(c.Health);
				Send(to, o);
			}
			Log(c.Name + " respawns with " + c.Health);
		}

		/// <summary>
		/// GeneralChat: channel, text. Said (local) goes to the players of the zone, "s " (shout) to the world,
		/// "w name, text" to that player (and back to the sender as sent); clan and group lines need a clan or
		/// a group. Each goes out as GeneralChat: channel, sender, text, sender id.
		/// </summary>
		private void OnChat(Session s, NetIncomingMessage m)
		{
			HW_Channel channel = (HW_Channel)m.ReadVariableInt32();
			string text = m.ReadString();
			Character c = s.Character;
			if (c == null || text.Trim().Length == 0) {
				return;
			}
			if (channel == HW_Channel.Local) {
				List<Session> hearers = PlayersIn(c.Zone, s);
				hearers.Add(s);
				SendChat(hearers, HW_Channel.Local, c, text);
			} else if (text.StartsWith("s ", StringComparison.OrdinalIgnoreCase)) {
				List<Session> hearers = new List<Session>();
				foreach (Session other in m_sessions.Values) {
					if (other.Character != null && m_fighters.ContainsKey(other)) {
						hearers.Add(other);
					}
				}
				SendChat(hearers, HW_Channel.Zone, c, text.Substring(2));
			} else if (text.StartsWith("w ", StringComparison.OrdinalIgnoreCase) && text.IndexOf(", ", StringComparison.Ordinal) > 2) {
				int comma = text.IndexOf(", ", StringComparison.Ordinal);
				string name = text.Substring(2, comma - 2).Trim();
				string said = text.Substring(comma + 2);
				Session to = null;
				foreach (Session other in m_sessions.Values) {
					if (other.Character != null && string.Equals(other.Character.Name, name, StringComparison.OrdinalIgnoreCase)) {
						to = other;
					}
				}
				if (to == null) {
					SendChat(new List<Session> { s }, HW_Channel.System, null, name + " is not in this world.");
				} else {
					SendChat(new List<Session> { to }, HW_Channel.WhisperIncoming, c, said);
					SendChat(new List<Session> { s }, HW_Channel.WhisperOutgoing, to.Character, said);
				}
			} else if (text.StartsWith("c ", StringComparison.OrdinalIgnoreCase)) {
				SendChat(new List<Session> { s }, HW_Channel.System, null, "You are not in a clan.");
			} else if (text.StartsWith("g ", StringComparison.OrdinalIgnoreCase)) {
				SendChat(new List<Session> { s }, HW_Channel.System, null, "You are not in a group.");
			} else {
				SendChat(new List<Session> { s }, HW_Channel.System, null, "Unknown command: " + text);
			}
			Log(c.Name + " says on " + channel + ": " + text);
		}

		/// <summary>The numbers of the client's HW_CHAT_BOX_CHANNEL.</summary>
		private enum HW_Channel
		{
			Local = 0,
			Zone = 2,
			Team = 3,
			Guild = 4,
			WhisperIncoming = 5,
			WhisperOutgoing = 6,
			System = 7,
			Command = 8,
		}

		private void SendChat(List<Session> to, HW_Channel channel, Character from, string text)
		{
			foreach (Session s in to) {
				NetOutgoingMessage o = Reply(CommandType.GeneralChat);
				o.WriteVariableInt32((int)channel);
				o.Write(from != null ? from.Name : string.Empty);
				o.Write(text);
				o.WriteVariableInt32(from != null ? (int)from.Id : -1);
				Send(s, o);
			}
		}

		/// <summary>
		/// Once every tenth of a second (from the server's loop): blows of players and mobs that are due,
		/// status effects that tick or run out, dead mobs that disappear and come back.
		/// </summary>
		private void Tick()
		{
			double now = Now;
			if (now - m_lastTick < 0.1) {
				return;
			}
			m_lastTick = now;
			foreach (KeyValuePair<Session, Fighter> pair in new List<KeyValuePair<Session, Fighter>>(m_fighters)) {
				Session s = pair.Key;
				Fighter f = pair.Value;
				if (f.Target != null && (f.Target.Dead || f.Dead)) {
					f.Target = null;
				}
				if (f.Target != null && s.Character != null && f.NextAttack <= now) {
					Character c = s.Character;
					f.NextAttack = now + Character.AttackSpeed / 1000.0;
					HitMob(s, f.Target, Math.Max(1, c.Attack / 4 + c.WeaponDamage - f.Target.Defence / 2), 1, -1);
				}
				if (f.Foe != null && (f.Dead || Opponent(s.Character, f.Foe.Id) == null)) {
					f.Foe = null;
				}
				if (f.Foe != null && f.NextAttack <= now) {
					f.NextAttack = now + Character.AttackSpeed / 1000.0;
					HitFoe(s, f.Foe, Math.Max(1, s.Character.Attack / 4 + s.Character.WeaponDamage - f.Foe.Defence / 10), 1, -1);
				}
			}
			foreach (Mob mob in m_mobs) {
				if (mob.Dead) {
					if (mob.RespawnAt > 0 && now >= mob.RespawnAt) {
						RespawnMob(mob);
					}
					continue;
				}
				TickEffects(mob, now);
				if (mob.Dead) {
					continue;
				}
				Fighter target;
				if (mob.Target != null && (!m_fighters.TryGetValue(mob.Target, out target) || target.Dead || !target.InZone)) {
					mob.Target = null;
				}
				if (mob.Target != null && mob.NextAttack <= now) {
					mob.NextAttack = now + mob.AttackSpeed / 1000.0;
					HitPlayer(mob, mob.Target);
				}
			}
		}

		/// <summary>A blow on a mob from a player: attack type 1 (a blow) or 2 (a skill). The mob fights back; at 0 it dies.</summary>
		private void HitMob(Session s, Mob mob, int damage, int attackType, int skillId)
		{
			Character c = s.Character;
			mob.Health = Math.Max(0, mob.Health - damage);
			if (mob.Target == null) {
				mob.Target = s;
				mob.NextAttack = Now + mob.AttackSpeed / 1000.0;
			}
			SendDamage(mob.Zone, 0, c.Id, mob.Id, attackType, skillId, damage, mob.Health, 1);
			if (mob.Dead) {
				KillMob(mob, s);
			}
		}

		/// <summary>A blow (attack type 1) or skill (2) on the player's duel opponent. At 0 the duel ends.</summary>
		private void HitFoe(Session s, Character foe, int damage, int attackType, int skillId)
		{
			foe.Health = Math.Max(0, foe.Health - damage);
			SendDamage(foe.Zone, 3, s.Character.Id, foe.Id, attackType, skillId, damage, foe.Health, 0);
			if (foe.Health == 0) {
				EndDuel(DuelOf(foe));
			}
		}

		/// <summary>A mob's blow on a player. At 0 the player dies and the fight ends.</summary>
		private void HitPlayer(Mob mob, Session s)
		{
			Character c = s.Character;
			Fighter f = FighterOf(s);
			int damage = Math.Max(1, mob.Damage - c.Defence / 10);
			c.Health = Math.Max(0, c.Health - damage);
			SendDamage(mob.Zone, 1, mob.Id, c.Id, 1, -1, damage, c.Health, 0);
			if (c.Health == 0) {
				f.Dead = true;
				f.Target = null;
				mob.Target = null;
				mob.Health = mob.MaxHealth;
				mob.Effects.Clear();
				SendDamage(mob.Zone, -1, 0, 0, 0, 0, 0, 0, 0, mob);
				Log(c.Name + " was killed by " + mob.Name);
			}
		}

		/// <summary>
		/// CombatDamageMessage to everyone in the zone: one blow (kind 0 player on mob, 1 mob on player, 3 player on player: caster,
		/// target, attack type, skill, damage, target's health, reaction, damage id), no cancelled blows, then
		/// the target's health (entity type 1 a mob, 0 a player). Kind -1 sends only the health of the mob given.
		/// </summary>
		private void SendDamage(int zone, int kind, uint caster, uint target, int attackType, int skillId, int damage, int health, int targetType, Mob healthOf = null)
		{
			int damageId = m_nextDamageId++;
			List<Session> hearers = new List<Session>();
			foreach (KeyValuePair<Session, Fighter> pair in m_fighters) {
				if (pair.Value.InZone && pair.Key.Character != null && pair.Key.Character.Zone == zone) {
					hearers.Add(pair.Key);
				}
			}
			foreach (Session s in hearers) {
				NetOutgoingMessage o = Reply(CommandType.CombatDamageMessage);
				if (kind >= 0) {
					o.WriteVariableInt32(1);
					o.WriteVariableInt32(kind);
					o.WriteVariableInt32((int)caster);
					o.WriteVariableInt32((int)target);
					o.WriteVariableInt32(attackType);
					o.WriteVariableInt32(skillId);
					o.WriteVariableInt32(damage);
					o.WriteVariableInt32(health);
					o.WriteVariableInt32(0);	// reaction: none
					o.WriteVariableInt32(damageId);
				} else {
					o.WriteVariableInt32(0);
				}
				o.WriteVariableInt32(0);	// cancelled blows
				if (healthOf != null) {
					o.WriteVariableInt32(1);
					o.WriteVariableInt32((int)healthOf.Id);
					o.WriteVariableInt32(healthOf.Health);
				} else {
					o.WriteVariableInt32(targetType);
					o.WriteVariableInt32((int)target);
					o.WriteVariableInt32(targetType == 0 && s.Character.Id != target ? health * 100 / Math.Max(1, FindCharacter((int)target).MaxHealth) : health);
				}
				Send(s, o);
			}
		}

		/// <summary>
		/// The mob died by the player's hand: the player gets the experience and coins (WonCombat, in the order
		/// CDeathReport takes them: template, mob id, killer, experience gained, experience now, coins gained,
		/// items, then the inventory with its money), and a level when its experience passes 100 (LevelUp);
		/// the mob comes back after a while.
		/// </summary>
		private void KillMob(Mob mob, Session killer)
		{
			Character c = killer.Character;
			mob.Target = null;
			mob.Effects.Clear();
			mob.RespawnAt = Now + RespawnMobSeconds;
			foreach (Fighter f in m_fighters.Values) {
				if (f.Target == mob) {
					f.Target = null;
				}
			}
			int levelBefore = c.Level;
			int experience = mob.Experience / c.Level;
			c.Experience += experience;
			while (c.Experience >= 100f) {
				c.Experience -= 100f;
				++c.Level;
			}
			c.Coins += mob.Coins;
			NetOutgoingMessage o = Reply(CommandType.WonCombat);
			o.WriteVariableInt32(mob.Template);
			o.WriteVariableInt32((int)mob.Id);
			o.WriteVariableInt32((int)c.Id);	// the killer
			o.WriteVariableInt32(experience);
			o.Write(c.Experience);
			o.WriteVariableInt32(mob.Coins);
			o.WriteVariableInt32(0);	// items gained
			WriteInventoryWithMoney(o, c);
			Send(killer, o);
			if (c.Level > levelBefore) {
				// LevelUp: the new level, then the quests now available and those not yet
				c.Health = c.MaxHealth;
				NetOutgoingMessage up = Reply(CommandType.LevelUp);
				up.WriteVariableInt32(c.Level);
				WriteAvailableQuests(up, BelongingsOf(c));
				Send(killer, up);
				SendStats(killer);
				Log(c.Name + " reaches level " + c.Level);
			}
			Log(mob.Name + " " + mob.Id + " killed by " + c.Name);
		}

		/// <summary>StatsUpdate: the player's stats as they are now (its energy after a skill, its health after a level).</summary>
		private void SendStats(Session s)
		{
			NetOutgoingMessage o = Reply(CommandType.StatsUpdate);
			WriteStats(o, s.Character);
			Send(s, o);
		}

		/// <summary>What NetworkManager.readInventoryWithMoney reads: the coins and the inventory's items (PlayerPages.cs keeps them).</summary>
		private static void WriteInventoryWithMoney(NetOutgoingMessage o, Character c)
		{
			o.WriteVariableInt32(c.Coins);
			WriteInventory(o, BelongingsOf(c));
		}

		/// <summary>A dead mob comes back at its spawn point with full health (ZoneMonsterDisappeared, then ZoneMonsterAppeared).</summary>
		private void RespawnMob(Mob mob)
		{
			mob.RespawnAt = 0;
			mob.Health = mob.MaxHealth;
			mob.X = mob.SpawnX;
			mob.Z = mob.SpawnZ;
			foreach (Session s in PlayersIn(mob.Zone, null)) {
				NetOutgoingMessage gone = Reply(CommandType.ZoneMonsterDisappeared);
				gone.WriteVariableUInt32(mob.Id);
				Send(s, gone);
				NetOutgoingMessage o = Reply(CommandType.ZoneMonsterAppeared);
				WriteMob(o, mob);
				Send(s, o);
			}
		}

		/// <summary>Status effects on a mob deal their damage each second and run out at their end.</summary>
		private void TickEffects(Mob mob, double now)
		{
			bool changed = false;
			foreach (StatusEffect e in mob.Effects.ToArray()) {
				if (e.DamagePerSecond > 0 && now >= e.NextTick && e.Caster != null && e.Caster.Character != null && m_fighters.ContainsKey(e.Caster)) {
					e.NextTick += 1;
					mob.Health = Math.Max(0, mob.Health - e.DamagePerSecond);
					SendDamage(mob.Zone, 0, e.Caster.Character.Id, mob.Id, 5, e.Id, e.DamagePerSecond, mob.Health, 1);
					if (mob.Dead) {
						KillMob(mob, e.Caster);
						return;
					}
				}
				if (now >= e.Ends) {
					mob.Effects.Remove(e);
					changed = true;
				}
			}
			if (changed) {
				SendMobEffects(mob);
			}
		}

		/// <summary>
		/// OthersStatusEffect to the zone: one mob with its effects (id, level, seconds left, two amounts left),
		/// no others.
		/// </summary>
		private void SendMobEffects(Mob mob)
		{
			double now = Now;
			foreach (Session s in PlayersIn(mob.Zone, null)) {
				NetOutgoingMessage o = Reply(CommandType.OthersStatusEffect);
				o.WriteVariableInt32(1);
				o.Write((byte)1);
				o.WriteVariableUInt32(mob.Id);
				o.WriteVariableInt32(mob.Effects.Count);
				foreach (StatusEffect e in mob.Effects) {
					o.WriteVariableInt32(e.Id);
					o.WriteVariableInt32(e.Level);
					o.WriteVariableInt32((int)Math.Ceiling(e.Ends - now));
					o.Write((float)e.DamagePerSecond);
					o.Write(0f);
				}
				o.WriteVariableInt32(0);
				Send(s, o);
			}
		}
	}
}
