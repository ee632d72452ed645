// Stand-in for the game's servers (not a rebuilt server): the world server's character list, create, delete and start game.
using System;
using System.Collections.Generic;
using Lidgren.Network;

namespace StandInServer
{
	public partial class WorldServer
	{
		/// <summary>Equipment slots in every character record (the client's EQUIP_POINT.EQUIP_NUM_EQUIPMENT_SLOTS).</summary>
		public const int EquipmentSlots = 20;

		/// <summary>Where a new character starts: the zone id (a line of TextFiles/zone_names) and the point in it.</summary>
		public const int StartZone = 1;
		public const float StartX = 0f;
		public const float StartY = 0f;
		public const float StartZ = 0f;

		/// <summary>
		/// RequestCharacterList. Answer RequestCharacterListReply: Accepted, most characters, count, the character
		/// last played (-1 for none), then each character's short record.
		/// </summary>
		private void OnRequestCharacterList(Session s, bool signedIn)
		{
			NetOutgoingMessage o = Reply(CommandType.RequestCharacterListReply);
			if (!signedIn) {
				o.Write((byte)0);
				o.Write("You are not signed in.");
				Send(s, o);
				return;
			}
			List<Character> characters = Accounts.CharactersOf(s.Account, WorldId);
			uint last;
			o.Write((byte)1);
			o.WriteVariableUInt32(Accounts.MaxCharactersPerWorld);
			o.WriteVariableUInt32((uint)characters.Count);
			o.WriteVariableInt32(s.Account.LastCharacter.TryGetValue(WorldId, out last) ? (int)last : -1);
			foreach (Character c in characters) {
				WriteShortCharacter(o, c);
			}
			Send(s, o);
			Log("character list of " + s.Account.Name + ": " + characters.Count);
		}

		/// <summary>
		/// CreateCharacter: name, race, face, skin, skin colour, hair, hair colour, face accessory and its colour,
		/// scale, gender (byte), class. Answer CreateCharacterReply: Accepted, id, name; or Rejected, reason.
		/// </summary>
		private void OnCreateCharacter(Session s, bool signedIn, NetIncomingMessage m)
		{
			Character c = new Character { WorldId = WorldId, Owner = s.Account };
			c.Name = m.ReadString().Trim();
			c.Race = m.ReadVariableInt32();
			c.Face = m.ReadVariableInt32();
			c.Skin = m.ReadVariableInt32();
			c.SkinColour = m.ReadVariableInt32();
			c.Hair = m.ReadVariableInt32();
			c.HairColour = m.ReadVariableInt32();
			c.FaceAccessory = m.ReadVariableInt32();
			c.FaceAccessoryColour = m.ReadVariableInt32();
			c.Scale = m.ReadFloat();
			c.Gender = m.ReadByte();
			c.Class = m.ReadVariableInt32();

			string refusal = null;
			if (!signedIn) {
				refusal = "You are not signed in.";
			} else if (c.Name.Length == 0) {
				refusal = "Please enter a name.";
			} else if (Accounts.CharacterNameTaken(WorldId, c.Name)) {
				refusal = "The name " + c.Name + " is already taken.";
			} else if (Accounts.CharactersOf(s.Account, WorldId).Count >= Accounts.MaxCharactersPerWorld) {
				refusal = "You have no free character slot on this world.";
			} else if (!Character.IsClass(c.Class) || (c.Gender != 1 && c.Gender != 2)) {
				refusal = "That class or gender does not exist.";
			}

			NetOutgoingMessage o = Reply(CommandType.CreateCharacterReply);
			if (refusal != null) {
				o.Write((byte)0);
				o.Write(refusal);
			} else {
				c.SetUpNew(StartZone, StartX, StartY, StartZ);
				Accounts.AddCharacter(c);
				s.Account.LastCharacter[WorldId] = c.Id;
				o.Write((byte)1);
				o.WriteVariableUInt32(c.Id);
				o.Write(c.Name);
			}
			Send(s, o);
			Log("create character " + c.Name + (refusal == null ? " (id " + c.Id + ")" : " refused: " + refusal));
		}

		/// <summary>DeleteCharacter: id, name. Answer DeleteCharacterReply: Accepted; or Rejected, reason.</summary>
		private void OnDeleteCharacter(Session s, bool signedIn, NetIncomingMessage m)
		{
			uint id = m.ReadVariableUInt32();
			string name = m.ReadString();
			Character c = signedIn ? FindOwnCharacter(s, id) : null;
			NetOutgoingMessage o = Reply(CommandType.DeleteCharacterReply);
			if (c == null || !string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)) {
				o.Write((byte)0);
				o.Write("That character does not exist.");
			} else {
				Accounts.RemoveCharacter(c);
				uint last;
				if (s.Account.LastCharacter.TryGetValue(WorldId, out last) && last == id) {
					s.Account.LastCharacter.Remove(WorldId);
				}
				o.Write((byte)1);
			}
			Send(s, o);
			Log("delete character " + name + (c != null ? " done" : " refused"));
		}

		/// <summary>
		/// StartGame: id, name, two numbers, a device string. Answer StartGameReply: Accepted, platinum, the full
		/// character record, position and direction, quests, teleport points, clan, blocked players, language
		/// category; or Rejected, reason, message.
		/// </summary>
		private void OnStartGame(Session s, bool signedIn, NetIncomingMessage m)
		{
			uint id = m.ReadVariableUInt32();
			string name = m.ReadString();
			m.ReadVariableInt32();
			m.ReadVariableInt32();
			m.ReadString();
			Character c = signedIn ? FindOwnCharacter(s, id) : null;
			NetOutgoingMessage o = Reply(CommandType.StartGameReply);
			if (c == null) {
				o.Write((byte)0);
				o.Write("no such character");
				o.Write("That character does not exist.");
				Send(s, o);
				Log("start game " + name + " refused");
				return;
			}
			s.Character = c;
			s.Account.LastCharacter[WorldId] = c.Id;
			GoodsOf(c);
			o.Write((byte)1);
			o.WriteVariableInt32(s.Account.Platinum);
			WriteFullCharacter(o, c);
			o.Write(c.X);
			o.Write(c.Y);
			o.Write(c.Z);
			o.Write(c.Direction);
			WriteQuestsAndTeleportPoints(o, c);
			WriteClan(o, c);
			o.WriteVariableInt32(0);	// blocked players
			o.Write(0f);				// language category
			Send(s, o);
			Log("start game " + c.Name + " in zone " + c.Zone);
		}

		/// <summary>
		/// FinishedZoning: the client has loaded the zone. Answer EnteringNewZoneUpdate (position, direction,
		/// available and not yet available quests, the other players in the zone, friends), then
		/// AllZoningMessagesSent, after which the client stands in its zone.
		/// </summary>
		private void OnFinishedZoning(Session s)
		{
			Character c = s.Character;
			if (c == null) {
				return;
			}
			NetOutgoingMessage o = Reply(CommandType.EnteringNewZoneUpdate);
			o.Write(c.X);
			o.Write(c.Y);
			o.Write(c.Z);
			o.Write(c.Direction);
			WriteAvailableQuests(o, BelongingsOf(c));
			WriteOtherPlayers(s, o);
			WriteFriendList(o, c);
			Send(s, o);
			EnterZone(s);
			Send(s, Reply(CommandType.AllZoningMessagesSent));
			OnPagesZoneEntered(s);
			SendPositions(s, NetTime.Now);
			Log(c.Name + " entered zone " + c.Zone);
		}

		private Character FindOwnCharacter(Session s, uint id)
		{
			foreach (Character c in Accounts.CharactersOf(s.Account, WorldId)) {
				if (c.Id == id) {
					return c;
				}
			}
			return null;
		}

		/// <summary>The record that NetworkManager.ReadShortCharacterData reads.</summary>
		private static void WriteShortCharacter(NetOutgoingMessage o, Character c)
		{
			o.WriteVariableUInt32(c.Id);
			o.Write(c.Name);
			o.Write(string.Empty);	// clan name
			o.WriteVariableInt32(c.Race);
			o.WriteVariableInt32(c.Face);
			o.WriteVariableInt32(c.Skin);
			o.WriteVariableInt32(c.SkinColour);
			o.WriteVariableInt32(c.Hair);
			o.WriteVariableInt32(c.HairColour);
			o.WriteVariableInt32(c.FaceAccessory);
			o.WriteVariableInt32(c.FaceAccessoryColour);
			o.Write(c.Scale);
			o.Write(c.Gender);
			o.Write((byte)(c.ShowHeadgear ? 1 : 0));
			o.Write((byte)(c.ShowFashion ? 1 : 0));
			for (int i = 0; i < EquipmentSlots; ++i) {
				o.WriteVariableInt32(WornTemplate(c, i));	// item template worn in the slot (0: none)
			}
			o.WriteVariableInt32(c.Zone);
			o.WriteVariableInt32(c.Level);
			o.WriteVariableInt32(c.Class);
			o.Write(Character.AttackRange);
			o.WriteVariableInt32(Character.AttackSpeed);
			o.WriteVariableInt32(0);	// PVP level
			o.WriteVariableInt32(0);	// PVP rating
		}

		/// <summary>The record that NetworkManager.ReadFullCharacterData reads.</summary>
		private static void WriteFullCharacter(NetOutgoingMessage o, Character c)
		{
			WriteShortCharacter(o, c);
			o.Write(c.Experience);
			o.WriteVariableInt32(0);	// PVP experience
			WriteAbilitiesAndSkills(o, c);
			WriteStats(o, c);
			o.WriteVariableInt32(c.Level);
			o.WriteVariableInt32(c.Coins);
			WriteEquipment(o, BelongingsOf(c));
			WriteInventory(o, BelongingsOf(c));
			o.WriteVariableInt32(0);	// current hot-bar set
			o.WriteVariableInt32(1);	// hot-bar sets
			o.WriteVariableInt32(0);	// set id
			o.WriteVariableInt32(Character.HudSlots);
			for (int i = 0; i < Character.HudSlots; ++i) {
				o.WriteVariableInt32(c.HudSlotTypes[i]);
				o.WriteVariableInt32(c.HudSlotIds[i]);
			}
			o.WriteVariableInt32(c.Vitality);
			o.WriteVariableInt32(c.Strength);
			o.WriteVariableInt32(c.Focus);
			o.WriteVariableInt32(c.Dexterity);
		}

		/// <summary>The absolute stats that NetworkManager.readStats reads.</summary>
		private static void WriteStats(NetOutgoingMessage o, Character c)
		{
			o.Write((byte)1);	// absolute values
			o.WriteVariableInt32(c.Health);
			o.WriteVariableInt32(c.MaxHealth);
			o.WriteVariableInt32(c.Energy);
			o.WriteVariableInt32(c.MaxEnergy);
			o.WriteVariableInt32(c.Attack);
			o.WriteVariableInt32(c.Defence);
			o.WriteVariableInt32(Character.AttackSpeed);
			o.WriteVariableInt32(c.WeaponDamage);
			o.WriteVariableInt32(WornTotal(c, 0));	// armour
			o.WriteVariableInt32(c.Vitality);
			o.WriteVariableInt32(c.Strength);
			o.WriteVariableInt32(c.Focus);
			o.WriteVariableInt32(c.Dexterity);
			o.WriteVariableInt32(WornTotal(c, 1));	// encumbrance: the weight worn
			o.WriteVariableInt32(BelongingsOf(c).SkillPoints);
			o.WriteVariableInt32(BelongingsOf(c).AttributePoints);
			o.WriteVariableInt32(0);	// bonuses
			o.Write(Character.AttackRange);
			o.WriteVariableInt32(FastTravelItemLimit);
			o.Write(Character.MaxSpeed);
			o.Write(c.Scale);
			o.WriteVariableInt32(0);	// compiled abilities
			o.WriteVariableInt32(0);	// avoidances
			o.WriteVariableInt32(0);	// compiled skills
			o.WriteVariableInt32(Character.SoloBankLimit);
		}
	}
}
