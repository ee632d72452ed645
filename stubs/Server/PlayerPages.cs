// Stand-in for the game's servers (not a rebuilt server): the world server's side of the player's own pages:
// inventory (equip, swap, delete, use), attribute points, abilities and skills, quests, waypoint travel, emotes
// and examining another player.
using System;
using System.Collections.Generic;
using Lidgren.Network;

namespace StandInServer
{
	/// <summary>One item that a character carries or wears.</summary>
	public class PackItem
	{
		public int InventoryId;
		public int TemplateId;
		public int Quantity;
		public bool Bound;
		public int Charges;
	}

	/// <summary>What a character owns and has learned, beside its record: items, points, abilities, skills, quests.</summary>
	public class Belongings
	{
		public readonly PackItem[] Equipment = new PackItem[WorldServer.EquipmentSlots];
		public readonly List<PackItem> Inventory = new List<PackItem>();
		public int NextInventoryId = 1;
		public int AttributePoints;
		public int SkillPoints;
		/// <summary>Ability id and its level.</summary>
		public readonly SortedDictionary<int, int> Abilities = new SortedDictionary<int, int>();
		/// <summary>Level of a skill the character knows (Character.Skills) when above the first.</summary>
		public readonly SortedDictionary<int, int> SkillLevels = new SortedDictionary<int, int>();
		/// <summary>Quests on hand: quest id and, per stage, done.</summary>
		public readonly SortedDictionary<int, bool[]> Quests = new SortedDictionary<int, bool[]>();
		public readonly List<int> CompletedQuests = new List<int>();
		public readonly List<int> TeleportPoints = new List<int>();
		public readonly List<int> CompletedTutorials = new List<int>();

		public PackItem Add(int templateId, int quantity)
		{
			PackItem item = new PackItem { InventoryId = NextInventoryId++, TemplateId = templateId, Quantity = quantity };
			Inventory.Add(item);
			return item;
		}

		public PackItem FindCarried(int inventoryId)
		{
			return Inventory.Find(i => i.InventoryId == inventoryId);
		}
	}

	public partial class WorldServer
	{
		/// <summary>Items a character may carry and still fast-travel without a Teleport Token.</summary>
		public const int FastTravelItemLimit = 20;

		/// <summary>The slot that a template is worn in (CInventory.EQUIP_SLOT; 20: cannot be worn), as TextFiles/item_list gives it.</summary>
		private static readonly Dictionary<int, int> s_templateSlots = new Dictionary<int, int> {
			{ 100, 0 }, { 101, 0 }, { 102, 0 }, { 103, 0 }, { 104, 5 },
			{ 110, 2 }, { 111, 3 }, { 112, 4 }, { 113, 6 }, { 114, 1 },
			{ 120, 8 }, { 121, 12 }, { 122, 14 }, { 130, 15 },
			{ 140, 20 }, { 15038, 20 }, { 21948, 20 }, { 21949, 20 }, { 21950, 20 },
		};

		/// <summary>Armour and weight of the templates that have some, as TextFiles/item_list gives them.</summary>
		private static readonly Dictionary<int, int[]> s_templateArmourAndWeight = new Dictionary<int, int[]> {
			{ 100, new[] { 0, 4 } }, { 101, new[] { 0, 3 } }, { 102, new[] { 0, 2 } }, { 103, new[] { 0, 1 } }, { 104, new[] { 4, 5 } },
			{ 110, new[] { 2, 1 } }, { 111, new[] { 1, 1 } }, { 112, new[] { 1, 1 } }, { 113, new[] { 1, 1 } }, { 114, new[] { 1, 1 } },
		};

		/// <summary>Items that do something when used: the health they give back (the Healing Draught).</summary>
		private static readonly Dictionary<int, int> s_healingItems = new Dictionary<int, int> { { 140, 25 } };

		/// <summary>The quests of TextFiles/quest_list and their number of stages.</summary>
		private static readonly Dictionary<int, int> s_questStages = new Dictionary<int, int> { { 1, 2 }, { 2, 2 } };

		/// <summary>The abilities of TextFiles/ability_list that can be learned, and their price in coins.</summary>
		private static readonly Dictionary<int, int> s_abilityPrices = new Dictionary<int, int> { { 1, 0 }, { 2, 10 }, { 3, 10 } };

		/// <summary>The skills of TextFiles/skills_list and their highest level (levels count from 0).</summary>
		private static readonly Dictionary<int, int> s_skillMaxLevels = new Dictionary<int, int> { { 1, 1 }, { 200, 0 } };

		/// <summary>Fast-travel stones (TextFiles/map_list): spawn point id, its zone and where it stands.</summary>
		private static readonly Dictionary<int, float[]> s_teleportPoints = new Dictionary<int, float[]> {
			{ 1, new[] { 1f, 0f, 0f, 0f } },
			{ 2, new[] { 1f, 40f, 0f, 25f } },
		};

		/// <summary>Calls the handler of a page's request; the session id is read and the character is in the world.</summary>
		private void DispatchPlayerPages(Session s, CommandType type, NetIncomingMessage m)
		{
			switch (type) {
				case CommandType.EquipItem:
					OnEquipItem(s, m);
					break;
				case CommandType.InventoryItemSwap:
					OnInventoryItemSwap(s, m);
					break;
				case CommandType.DeleteItem:
					OnDeleteItem(s, m);
					break;
				case CommandType.UseItem:
					OnUseItem(s, m);
					break;
				case CommandType.AttributesUpdate:
					OnAttributesUpdate(s, m);
					break;
				case CommandType.LearnAbility:
					OnLearnAbility(s, m);
					break;
				case CommandType.BuySkill:
					OnBuySkill(s, m);
					break;
				case CommandType.QuestStart:
					OnQuestStart(s, m);
					break;
				case CommandType.QuestStageComplete:
					OnQuestStageComplete(s, m);
					break;
				case CommandType.TeleportRequest:
					OnTeleportRequest(s, m);
					break;
				case CommandType.CharacterPlayingEmote:
					OnEmote(s, m);
					break;
				case CommandType.Tutorial:
					OnTutorial(s, m);
					break;
			}
		}

		private static readonly Dictionary<Character, Belongings> s_belongings = new Dictionary<Character, Belongings>();

		/// <summary>The belongings of a character; a character met for the first time gets what a new one starts with.</summary>
		public static Belongings BelongingsOf(Character c)
		{
			Belongings b;
			if (!s_belongings.TryGetValue(c, out b)) {
				b = new Belongings();
				b.Add(100, 1);	// Rusty Sword
				b.Add(110, 1);	// Cloth Shirt
				b.Add(120, 1);	// Copper Ring
				b.Add(140, 5);	// Healing Draught
				b.AttributePoints = 3;
				b.SkillPoints = 1;
				b.Abilities[1] = 1;
				b.Quests[1] = new bool[s_questStages[1]];
				b.TeleportPoints.Add(1);
				b.TeleportPoints.Add(2);
				s_belongings[c] = b;
			}
			return b;
		}

		/// <summary>The equipment slots as NetworkManager.readEquipment reads them.</summary>
		private static void WriteEquipment(NetOutgoingMessage o, Belongings b)
		{
			for (int i = 0; i < EquipmentSlots; ++i) {
				WriteItem(o, b.Equipment[i] ?? new PackItem());
			}
		}

		/// <summary>The template worn in an equipment slot, 0 for none (the appearance in the character records).</summary>
		private static int WornTemplate(Character c, int slot)
		{
			PackItem item = BelongingsOf(c).Equipment[slot];
			return item != null ? item.TemplateId : 0;
		}

		/// <summary>The worn items' armour (column 0) or weight (column 1), added up.</summary>
		private static int WornTotal(Character c, int column)
		{
			int total = 0;
			int[] values;
			foreach (PackItem item in BelongingsOf(c).Equipment) {
				if (item != null && s_templateArmourAndWeight.TryGetValue(item.TemplateId, out values)) {
					total += values[column];
				}
			}
			return total;
		}

		/// <summary>The abilities (id, level) and skills (id, level, highest level, recharge left) of the full character record.</summary>
		private static void WriteAbilitiesAndSkills(NetOutgoingMessage o, Character c)
		{
			Belongings b = BelongingsOf(c);
			o.WriteVariableInt32(b.Abilities.Count);
			foreach (KeyValuePair<int, int> a in b.Abilities) {
				o.WriteVariableInt32(a.Key);
				o.WriteVariableInt32(a.Value);
			}
			WriteSkills(o, c);
		}

		/// <summary>The level of a skill the character knows (0, the first, unless bought higher), -1 for one it does not know.</summary>
		private static int SkillLevel(Character c, int skillId)
		{
			int level;
			if (!c.Skills.Contains(skillId)) {
				return -1;
			}
			return BelongingsOf(c).SkillLevels.TryGetValue(skillId, out level) ? level : 0;
		}

		/// <summary>The skills (id, level, highest level, seconds until ready) as NetworkManager.readSkillList reads them.</summary>
		private static void WriteSkills(NetOutgoingMessage o, Character c)
		{
			o.WriteVariableInt32(c.Skills.Count);
			foreach (int skill in c.Skills) {
				o.WriteVariableInt32(skill);
				o.WriteVariableInt32(SkillLevel(c, skill));
				o.WriteVariableInt32(s_skillMaxLevels[skill]);
				o.Write(0f);
			}
		}

		/// <summary>Completed quests, quests on hand with their stages, and the fast-travel stones found, as StartGameReply has them.</summary>
		private static void WriteQuestsAndTeleportPoints(NetOutgoingMessage o, Character c)
		{
			Belongings b = BelongingsOf(c);
			o.WriteVariableInt32(b.CompletedQuests.Count);
			foreach (int id in b.CompletedQuests) {
				o.WriteVariableInt32(id);
			}
			o.WriteVariableInt32(b.Quests.Count);
			foreach (KeyValuePair<int, bool[]> q in b.Quests) {
				o.WriteVariableInt32(q.Key);
				WriteQuestStages(o, q.Value);
			}
			o.WriteVariableInt32(b.TeleportPoints.Count);
			foreach (int id in b.TeleportPoints) {
				o.WriteVariableInt32(id);
			}
		}

		/// <summary>The carried items as NetworkManager.readInventory reads them.</summary>
		private static void WriteInventory(NetOutgoingMessage o, Belongings b)
		{
			o.WriteVariableInt32(b.Inventory.Count);
			foreach (PackItem item in b.Inventory) {
				WriteItem(o, item);
			}
		}

		private static void WriteItem(NetOutgoingMessage o, PackItem item)
		{
			o.WriteVariableInt32(item.InventoryId);
			o.WriteVariableInt32(item.TemplateId);
			o.WriteVariableInt32(item.Quantity);
			o.Write((byte)(item.Bound ? 1 : 0));
			o.WriteVariableInt32(item.Charges);
		}

		/// <summary>Available quests (not on hand, not done) and quests not yet available, as getAvailableQuests reads them.</summary>
		private static void WriteAvailableQuests(NetOutgoingMessage o, Belongings b)
		{
			List<int> available = new List<int>();
			foreach (int id in s_questStages.Keys) {
				if (!b.Quests.ContainsKey(id) && !b.CompletedQuests.Contains(id)) {
					available.Add(id);
				}
			}
			o.WriteVariableInt32(available.Count);
			foreach (int id in available) {
				o.WriteVariableInt32(id);
			}
			o.WriteVariableInt32(0);
		}

		/// <summary>A stage is active when it is the first one not done.</summary>
		private static void WriteQuestStages(NetOutgoingMessage o, bool[] stages)
		{
			o.WriteVariableInt32(stages.Length);
			int firstOpen = Array.IndexOf(stages, false);
			for (int i = 0; i < stages.Length; ++i) {
				o.Write((byte)(stages[i] ? 1 : 0));
				o.Write((byte)(i == firstOpen ? 1 : 0));
			}
		}

		private void SendInventoryWithMoney(Session s, Belongings b)
		{
			NetOutgoingMessage o = Reply(CommandType.InventoryUpdate);
			o.WriteVariableInt32(s.Character.Coins);
			WriteInventory(o, b);
			Send(s, o);
		}

		private static bool SlotFits(int templateSlot, int slot)
		{
			if (templateSlot == slot) {
				return true;
			}
			// rings go on any finger, bangles on either wrist
			if (templateSlot >= 8 && templateSlot <= 11) {
				return slot >= 8 && slot <= 11;
			}
			if (templateSlot == 12 || templateSlot == 13) {
				return slot == 12 || slot == 13;
			}
			return false;
		}

		/// <summary>
		/// EquipItem: wear (byte 1) or take off (0), template, inventory id, quantity, slot; a worn item worn again moves
		/// to that slot, trading places with what is there. Answer EquipItemReply: Accepted, or Rejected and the reason;
		/// then the equipment and the carried items as they are now; then StatsUpdate (armour and weight).
		/// </summary>
		private void OnEquipItem(Session s, NetIncomingMessage m)
		{
			bool wear = m.ReadByte() == 1;
			int templateId = m.ReadVariableInt32();
			int inventoryId = m.ReadVariableInt32();
			m.ReadVariableInt32();
			int slot = m.ReadVariableInt32();
			Belongings b = BelongingsOf(s.Character);
			string refusal = null;
			if (slot < 0 || slot >= EquipmentSlots) {
				refusal = "There is no such equipment slot.";
			} else if (wear) {
				PackItem item = b.FindCarried(inventoryId);
				int worn = Array.FindIndex(b.Equipment, i => i != null && i.InventoryId == inventoryId);
				int templateSlot;
				if (item == null && worn >= 0) {
					item = b.Equipment[worn];
				}
				if (item == null || item.TemplateId != templateId) {
					refusal = "You do not carry that item.";
				} else if (!s_templateSlots.TryGetValue(templateId, out templateSlot) || !SlotFits(templateSlot, slot)) {
					refusal = "That item cannot be worn there.";
				} else if (worn >= 0) {
					b.Equipment[worn] = b.Equipment[slot];
					b.Equipment[slot] = item;
				} else {
					int index = b.Inventory.IndexOf(item);
					b.Inventory.RemoveAt(index);
					if (b.Equipment[slot] != null) {
						b.Inventory.Insert(index, b.Equipment[slot]);
					}
					b.Equipment[slot] = item;
				}
			} else {
				PackItem item = b.Equipment[slot];
				if (item == null || item.InventoryId != inventoryId) {
					refusal = "You are not wearing that item.";
				} else {
					b.Equipment[slot] = null;
					b.Inventory.Add(item);
				}
			}
			NetOutgoingMessage o = Reply(CommandType.EquipItemReply);
			o.Write((byte)(refusal == null ? 1 : 0));
			if (refusal != null) {
				o.Write(refusal);
			}
			WriteEquipment(o, b);
			WriteInventory(o, b);
			Send(s, o);
			SendStats(s);
			Log((wear ? "equip " : "unequip ") + inventoryId + " slot " + slot + (refusal == null ? "" : " refused: " + refusal));
		}

		/// <summary>
		/// InventoryItemSwap: inventory type (0 the player's), two inventory ids with their templates. The two trade
		/// places in the list. Answer InventoryItemSwapReply: the type and the carried items in their new order.
		/// </summary>
		private void OnInventoryItemSwap(Session s, NetIncomingMessage m)
		{
			byte type = m.ReadByte();
			int id1 = m.ReadVariableInt32();
			m.ReadVariableInt32();
			int id2 = m.ReadVariableInt32();
			m.ReadVariableInt32();
			if (type != 0) {
				Log("item swap in inventory type " + type + ": not the player's");
				return;
			}
			Belongings b = BelongingsOf(s.Character);
			PackItem a = b.FindCarried(id1);
			PackItem c = b.FindCarried(id2);
			if (a != null && c != null) {
				int ia = b.Inventory.IndexOf(a);
				int ic = b.Inventory.IndexOf(c);
				b.Inventory[ia] = c;
				b.Inventory[ic] = a;
			}
			NetOutgoingMessage o = Reply(CommandType.InventoryItemSwapReply);
			o.Write(type);
			WriteInventory(o, b);
			Send(s, o);
			Log("item swap " + id1 + " " + id2);
		}

		/// <summary>
		/// DeleteItem: template, inventory id, quantity. The item, carried or worn (that many of a stack), is thrown away. Answer
		/// DeleteItemReply: Accepted, or Rejected and the reason; then the equipment and the carried items.
		/// </summary>
		private void OnDeleteItem(Session s, NetIncomingMessage m)
		{
			int templateId = m.ReadVariableInt32();
			int inventoryId = m.ReadVariableInt32();
			int quantity = m.ReadVariableInt32();
			Belongings b = BelongingsOf(s.Character);
			PackItem item = b.FindCarried(inventoryId);
			int worn = Array.FindIndex(b.Equipment, i => i != null && i.InventoryId == inventoryId);
			if (item == null && worn >= 0) {
				item = b.Equipment[worn];
			}
			string refusal = null;
			if (item == null || item.TemplateId != templateId) {
				refusal = "You do not carry that item.";
			} else if (quantity <= 0 || quantity > item.Quantity) {
				refusal = "You do not have that many.";
			} else if (quantity == item.Quantity) {
				if (worn >= 0) {
					b.Equipment[worn] = null;
				} else {
					b.Inventory.Remove(item);
				}
			} else {
				item.Quantity -= quantity;
			}
			NetOutgoingMessage o = Reply(CommandType.DeleteItemReply);
			o.Write((byte)(refusal == null ? 1 : 0));
			if (refusal != null) {
				o.Write(refusal);
			}
			WriteEquipment(o, b);
			WriteInventory(o, b);
			Send(s, o);
			Log("delete item " + inventoryId + " x" + quantity + (refusal == null ? "" : " refused: " + refusal));
		}

		/// <summary>
		/// UseItem: inventory id, target type, target id. One of the stack is used up and does its work (health
		/// back); answer StatsUpdate and UseItemReply Accepted with the inventory and its money. An item that does nothing: UseItemReply Rejected, reason.
		/// </summary>
		private void OnUseItem(Session s, NetIncomingMessage m)
		{
			int inventoryId = m.ReadVariableInt32();
			m.ReadVariableInt32();
			m.ReadVariableUInt32();
			Character c = s.Character;
			Belongings b = BelongingsOf(c);
			PackItem item = b.FindCarried(inventoryId);
			int heal;
			if (item == null || !s_healingItems.TryGetValue(item.TemplateId, out heal)) {
				NetOutgoingMessage no = Reply(CommandType.UseItemReply);
				no.Write((byte)0);
				no.Write(item == null ? "You do not carry that item." : "That item cannot be used.");
				Send(s, no);
				Log("use item " + inventoryId + " refused");
				return;
			}
			if (--item.Quantity <= 0) {
				b.Inventory.Remove(item);
			}
			c.Health = Math.Min(c.MaxHealth, c.Health + heal);
			SendStats(s);
			NetOutgoingMessage o = Reply(CommandType.UseItemReply);
			o.Write((byte)1);
			WriteInventoryWithMoney(o, c);
			Send(s, o);
			Log("use item " + inventoryId + ": health " + c.Health);
		}

		/// <summary>
		/// AttributesUpdate: points added to strength, dexterity, focus, vitality, and the points left. Kept when the
		/// added points are those the character has (answer BaseStats); then StatsUpdate either way (what holds).
		/// </summary>
		private void OnAttributesUpdate(Session s, NetIncomingMessage m)
		{
			int str = (int)m.ReadVariableUInt32();
			int dex = (int)m.ReadVariableUInt32();
			int foc = (int)m.ReadVariableUInt32();
			int vit = (int)m.ReadVariableUInt32();
			int left = (int)m.ReadVariableUInt32();
			Character c = s.Character;
			Belongings b = BelongingsOf(c);
			int added = str + dex + foc + vit;
			bool kept = str >= 0 && dex >= 0 && foc >= 0 && vit >= 0 && added > 0 && added <= b.AttributePoints && b.AttributePoints - added == left;
			if (kept) {
				c.Strength += str;
				c.Dexterity += dex;
				c.Focus += foc;
				c.Vitality += vit;
				b.AttributePoints = left;
				NetOutgoingMessage o = Reply(CommandType.BaseStats);
				o.WriteVariableInt32(c.Vitality);
				o.WriteVariableInt32(c.Strength);
				o.WriteVariableInt32(c.Focus);
				o.WriteVariableInt32(c.Dexterity);
				Send(s, o);
			}
			SendStats(s);
			Log("attributes +" + str + "/" + dex + "/" + foc + "/" + vit + (kept ? " kept, " + left + " left" : " refused"));
		}

		/// <summary>
		/// LearnAbility: ability id, coins offered. Answer LearnAbilityReply: Accepted, ability id, coins left, the
		/// available quests; then AbilityUpdate with the ability list. Or Rejected and the reason.
		/// </summary>
		private void OnLearnAbility(Session s, NetIncomingMessage m)
		{
			int abilityId = m.ReadVariableInt32();
			m.ReadVariableInt32();
			Character c = s.Character;
			Belongings b = BelongingsOf(c);
			int price;
			string refusal = null;
			if (!s_abilityPrices.TryGetValue(abilityId, out price)) {
				refusal = "There is no such ability.";
			} else if (b.Abilities.ContainsKey(abilityId)) {
				refusal = "You know that ability already.";
			} else if (c.Coins < price) {
				refusal = "You do not have enough coins.";
			}
			NetOutgoingMessage o = Reply(CommandType.LearnAbilityReply);
			if (refusal != null) {
				o.Write((byte)0);
				o.Write(refusal);
				Send(s, o);
				Log("learn ability " + abilityId + " refused: " + refusal);
				return;
			}
			c.Coins -= price;
			b.Abilities[abilityId] = 1;
			o.Write((byte)1);
			o.WriteVariableInt32(abilityId);
			o.WriteVariableInt32(c.Coins);
			WriteAvailableQuests(o, b);
			Send(s, o);
			SendAbilities(s, abilityId, 1);
			Log("learn ability " + abilityId);
		}

		/// <summary>AbilityUpdate: the ability that changed, its level, then every ability with its level.</summary>
		private void SendAbilities(Session s, int abilityId, int level)
		{
			Belongings b = BelongingsOf(s.Character);
			NetOutgoingMessage o = Reply(CommandType.AbilityUpdate);
			o.WriteVariableInt32(abilityId);
			o.WriteVariableInt32(level);
			o.WriteVariableInt32(b.Abilities.Count);
			foreach (KeyValuePair<int, int> a in b.Abilities) {
				o.WriteVariableInt32(a.Key);
				o.WriteVariableInt32(a.Value);
			}
			Send(s, o);
		}

		/// <summary>
		/// BuySkill: skill id, the level wanted. A skill point buys the next level, up to the highest. Answer BuySkillReply:
		/// skill points left, the skill bought (-1: none), then the skill list (id, level, highest level, recharge left).
		/// </summary>
		private void OnBuySkill(Session s, NetIncomingMessage m)
		{
			int skillId = m.ReadVariableInt32();
			int level = m.ReadVariableInt32();
			Character c = s.Character;
			Belongings b = BelongingsOf(c);
			int maxLevel;
			bool bought = b.SkillPoints > 0 && level == SkillLevel(c, skillId) + 1 && s_skillMaxLevels.TryGetValue(skillId, out maxLevel) && level <= maxLevel;
			if (bought) {
				b.SkillPoints--;
				if (!c.Skills.Contains(skillId)) {
					c.Skills.Add(skillId);
				}
				b.SkillLevels[skillId] = level;
			}
			NetOutgoingMessage o = Reply(CommandType.BuySkillReply);
			o.WriteVariableInt32(b.SkillPoints);
			o.WriteVariableInt32(bought ? skillId : -1);
			WriteSkills(o, c);
			Send(s, o);
			Log("buy skill " + skillId + " level " + level + (bought ? "" : " refused"));
		}

		/// <summary>
		/// QuestStart: quest id. Answer QuestStartReply: Accepted, quest id, its stages (done, active), the available
		/// quests; or Rejected and the reason.
		/// </summary>
		private void OnQuestStart(Session s, NetIncomingMessage m)
		{
			int questId = m.ReadVariableInt32();
			Belongings b = BelongingsOf(s.Character);
			int stages;
			string refusal = null;
			if (!s_questStages.TryGetValue(questId, out stages)) {
				refusal = "There is no such quest.";
			} else if (b.Quests.ContainsKey(questId) || b.CompletedQuests.Contains(questId)) {
				refusal = "You have taken that quest already.";
			}
			NetOutgoingMessage o = Reply(CommandType.QuestStartReply);
			if (refusal != null) {
				o.Write((byte)0);
				o.Write(refusal);
			} else {
				b.Quests[questId] = new bool[stages];
				o.Write((byte)1);
				o.WriteVariableInt32(questId);
				WriteQuestStages(o, b.Quests[questId]);
				WriteAvailableQuests(o, b);
			}
			Send(s, o);
			Log("quest start " + questId + (refusal == null ? "" : " refused: " + refusal));
		}

		/// <summary>
		/// QuestStageComplete: quest id, stage. Answer QuestStageProgressReply: Accepted, the quest id twice, the
		/// stage, the stage now open (-1: none), no inventory change; after the last stage the quest is done
		/// (QuestCompleteReply). Or Rejected and the reason.
		/// </summary>
		private void OnQuestStageComplete(Session s, NetIncomingMessage m)
		{
			int questId = m.ReadVariableInt32();
			int stage = m.ReadVariableInt32();
			Belongings b = BelongingsOf(s.Character);
			bool[] stages;
			string refusal = null;
			if (!b.Quests.TryGetValue(questId, out stages)) {
				refusal = "You do not have that quest.";
			} else if (stage < 0 || stage >= stages.Length || stages[stage] || Array.IndexOf(stages, false) != stage) {
				refusal = "That stage is not open.";
			}
			NetOutgoingMessage o = Reply(CommandType.QuestStageProgressReply);
			if (refusal != null) {
				o.Write((byte)0);
				o.Write(refusal);
				Send(s, o);
				Log("quest " + questId + " stage " + stage + " refused: " + refusal);
				return;
			}
			stages[stage] = true;
			int next = Array.IndexOf(stages, false);
			o.Write((byte)1);
			o.WriteVariableInt32(questId);
			o.WriteVariableInt32(questId);
			o.WriteVariableInt32(stage);
			o.WriteVariableInt32(next);
			o.Write((byte)0);
			Send(s, o);
			if (next < 0) {
				b.Quests.Remove(questId);
				b.CompletedQuests.Add(questId);
			}
			Log("quest " + questId + " stage " + stage + " done" + (next < 0 ? ", quest complete" : ""));
		}

		/// <summary>
		/// TeleportRequest: spawn point id, zone id. A stone the character has found, in its zone, moves it there:
		/// answer CorrectPlayerPosition (zone, the character moved, position, direction).
		/// </summary>
		private void OnTeleportRequest(Session s, NetIncomingMessage m)
		{
			int pointId = (int)m.ReadVariableUInt32();
			int zoneId = (int)m.ReadVariableUInt32();
			Character c = s.Character;
			float[] point;
			if (!s_teleportPoints.TryGetValue(pointId, out point) || (int)point[0] != zoneId || !BelongingsOf(c).TeleportPoints.Contains(pointId)) {
				Log("teleport to " + pointId + " in zone " + zoneId + " refused");
				return;
			}
			c.Zone = zoneId;
			c.X = point[1];
			c.Y = point[2];
			c.Z = point[3];
			NetOutgoingMessage o = Reply(CommandType.CorrectPlayerPosition);
			o.WriteVariableUInt32((uint)zoneId);
			o.WriteVariableInt32((int)c.Id);
			o.Write(c.X);
			o.Write(c.Y);
			o.Write(c.Z);
			o.Write(c.Direction);
			Send(s, o);
			Log("teleport " + c.Name + " to point " + pointId + " (" + c.X + ", " + c.Z + ")");
		}

		/// <summary>CharacterPlayingEmote: emote id. Every player in the zone (the sender too) sees it: its id and the emote.</summary>
		private void OnEmote(Session s, NetIncomingMessage m)
		{
			int emoteId = m.ReadVariableInt32();
			Character c = s.Character;
			foreach (Session other in m_sessions.Values) {
				if (other.Character != null && other.Character.Zone == c.Zone) {
					NetOutgoingMessage o = Reply(CommandType.CharacterPlayingEmote);
					o.WriteVariableUInt32(c.Id);
					o.WriteVariableInt32(emoteId);
					Send(other, o);
				}
			}
			Log(c.Name + " plays emote " + emoteId);
		}

		/// <summary>The tutorial of text.db that a character is taken through when it first stands in the world.</summary>
		public const int FirstTutorial = 1;

		/// <summary>Tutorial message types (the client's CPlayableCharacter.Tutorial_Message_type).</summary>
		private const int TutorialStart = 1;
		private const int TutorialComplete = 3;

		/// <summary>After the zone's messages: a character that has not done the first tutorial is sent Tutorial, StartTutorial, its id.</summary>
		private void OnPagesZoneEntered(Session s)
		{
			Belongings b = BelongingsOf(s.Character);
			if (b.CompletedTutorials.Contains(FirstTutorial)) {
				return;
			}
			NetOutgoingMessage o = Reply(CommandType.Tutorial);
			o.WriteVariableInt32(TutorialStart);
			o.WriteVariableInt32(FirstTutorial);
			Send(s, o);
			Log(s.Character.Name + " starts tutorial " + FirstTutorial);
		}

		/// <summary>Tutorial: message type, tutorial id. TutorialComplete records the tutorial as done.</summary>
		private void OnTutorial(Session s, NetIncomingMessage m)
		{
			int type = m.ReadVariableInt32();
			int tutorialId = m.ReadVariableInt32();
			Belongings b = BelongingsOf(s.Character);
			if (type == TutorialComplete && !b.CompletedTutorials.Contains(tutorialId)) {
				b.CompletedTutorials.Add(tutorialId);
			}
			Log(s.Character.Name + " tutorial " + tutorialId + " message " + type);
		}
	}
}
