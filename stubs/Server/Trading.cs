// Stand-in for the game's servers (not a rebuilt server): coins and items of each character, the NPC shop, the item shop,
// the bank, trade with the second player, mail kept per character, and support requests.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lidgren.Network;

namespace StandInServer
{
	/// <summary>What the stand-in knows of an item template (a line of the client's TextFiles/item_list): name, worth in coins, whether it stacks and whether it may change hands.</summary>
	public class ItemKind
	{
		public int TemplateId;
		public string Name;
		public int Value;
		public bool Stackable;
		public bool NoTrade;
	}

	/// <summary>What a character keeps in the bank (its bag is Belongings.Inventory, its coins Character.Coins).</summary>
	public class Goods
	{
		public readonly List<PackItem> Bank = new List<PackItem>();
	}

	/// <summary>A letter in a character's mailbox.</summary>
	public class Mail
	{
		public int Id;
		public int SenderId;
		public string SenderName;
		public string Subject;
		public string Message;
		public int Gold;
		public readonly List<PackItem> Items = new List<PackItem>();
		public bool Read;
		public DateTime Expires;
	}

	/// <summary>A trade between two characters while it is open: what each offers, and whether each has said ready.</summary>
	public class Trade
	{
		public Character A;
		public Character B;
		public bool Open;
		public readonly List<PackItem> OfferA = new List<PackItem>();
		public readonly List<PackItem> OfferB = new List<PackItem>();
		public int CoinsA;
		public int CoinsB;
		public bool ReadyA;
		public bool ReadyB;

		public List<PackItem> OfferOf(Character c) { return c == A ? OfferA : OfferB; }
		public Character Other(Character c) { return c == A ? B : A; }
	}

	public partial class WorldServer
	{
		/// <summary>What a new character owns: coins, and its first items (template, quantity).</summary>
		public const int StartingCoins = 100;
		private static readonly int[][] s_startingItems = {
			new[] { TemplateMailStamp, 3 },
		};

		public const int TemplateMailStamp = 21948;
		public const int MailDaysToExpiry = 30;
		public const int MailMaxNameLength = 30;
		public const int MailMaxSubjectLength = 40;
		public const int MailMaxMessageLength = 400;
		public const int MailMaxItems = 5;
		public const int MailMinLevel = 1;
		public const int BankItemLimit = Character.SoloBankLimit;

		/// <summary>The item templates that the stand-in trades in, and their worth in coins.</summary>
		private static readonly Dictionary<int, ItemKind> s_itemKinds = new Dictionary<int, ItemKind>();

		/// <summary>The NPC shops: shop id, then (template, price) of each item it sells.</summary>
		private static readonly Dictionary<int, int[][]> s_shops = new Dictionary<int, int[][]> {
			{ 1, new[] { new[] { 140, 10 }, new[] { 110, 25 }, new[] { 112, 40 }, new[] { TemplateMailStamp, 5 }, new[] { 104, 500 } } },
		};

		/// <summary>The item shop's stock: stock id, template, quantity, price in platinum, category (the client's eItemShopFilterCategories).</summary>
		private static readonly int[][] s_premiumStock = {
			new[] { 1, 140, 10, 5, 0 },			// Healing Draught x10, gold and coins page
			new[] { 2, 130, 1, 50, 1 },			// Feathered Hat, items and upgrades
			new[] { 3, 5, 5, 20, 1 },			// Teleport Token x5
			new[] { 4, 21949, 1, 15, 2 },		// Scroll of Returning Life, potions and scrolls
			new[] { 5, 21950, 1, 10, 2 },		// Ficus Scroll
			new[] { 6, 6, 1, 100, 1 },			// Clan Banner, items and upgrades
		};

		/// <summary>The platinum bundles sold for real money: bundle id (the item shop's button index) and store product id.</summary>
		private static readonly string[] s_platinumBundles = {
			"platinum_100", "platinum_250", "platinum_550", "platinum_1200", "platinum_2500", "platinum_6500",
		};

		// the client's CH_TradeNetworkHandler.TRADE_MESSAGE
		private const int TradeSelfInitiate = 0;
		private const int TradeOtherInitiate = 1;
		private const int TradeSelfCancel = 2;
		private const int TradeOtherCancel = 3;
		private const int TradeSelfUpdateSlot = 4;
		private const int TradeScreenUpdate = 5;
		private const int TradeSelfToggleReady = 6;
		private const int TradeOtherToggleReady = 7;
		private const int TradeComplete = 8;
		private const int TradeOpenWindow = 10;

		// the client's CH_ItemShopNetworkHandler.ITEM_SHOP_MESSAGE
		private const int ItemShopRequest = 0;
		private const int ItemShopReply = 1;
		private const int ItemShopBuyRequest = 2;
		private const int ItemShopBuyReply = 3;

		// the client's MailNetworkHandler.MailMessageType
		private const int MailList = 1;
		private const int MailUnreadNotification = 2;
		private const int MailUpdate = 3;
		private const int MailSendInfo = 4;
		private const int MailRequestMailBox = 5;
		private const int MailRequestMessageInfo = 6;
		private const int MailDelete = 7;
		private const int MailReturn = 8;
		private const int MailTakeAttachments = 9;
		private const int MailRequestSendDetails = 10;
		private const int MailSend = 11;
		private const int MailClosedMailBox = 12;

		private static readonly ConditionalWeakTable<Character, Goods> s_goods = new ConditionalWeakTable<Character, Goods>();
		private static int s_nextInventoryId = 100000;

		private readonly Dictionary<Character, List<Mail>> m_mailboxes = new Dictionary<Character, List<Mail>>();
		private int m_nextMailId = 1;
		private readonly List<Trade> m_trades = new List<Trade>();
		private int m_nextSupportTicket = 1;

		static WorldServer()
		{
			AddItemKind(5, "Teleport Token", 20, true, false);
			AddItemKind(6, "Clan Banner", 50, false, true);
			AddItemKind(100, "Rusty Sword", 20, false, false);
			AddItemKind(104, "Wooden Shield", 300, false, false);
			AddItemKind(110, "Cloth Shirt", 15, false, false);
			AddItemKind(111, "Cloth Trousers", 15, false, false);
			AddItemKind(112, "Leather Boots", 25, false, false);
			AddItemKind(120, "Copper Ring", 30, false, false);
			AddItemKind(130, "Feathered Hat", 40, false, false);
			AddItemKind(140, "Healing Draught", 6, true, false);
			AddItemKind(TemplateMailStamp, "Mail Stamp", 4, true, false);
			AddItemKind(21949, "Scroll of Returning Life", 10, true, false);
			AddItemKind(21950, "Ficus Scroll", 8, true, false);
		}

		private static void AddItemKind(int templateId, string name, int value, bool stackable, bool noTrade)
		{
			s_itemKinds[templateId] = new ItemKind { TemplateId = templateId, Name = name, Value = value, Stackable = stackable, NoTrade = noTrade };
		}

		private static ItemKind KindOf(int templateId)
		{
			ItemKind kind;
			return s_itemKinds.TryGetValue(templateId, out kind) ? kind : null;
		}

		private static string ItemName(int templateId)
		{
			ItemKind kind = KindOf(templateId);
			return kind != null ? kind.Name : "item " + templateId;
		}

		// ---------------------------------------------------------------- coins and items

		/// <summary>The bank of a character; made the first time it is asked for (when the character first enters the world), when the character is also given its starting coins and stamps.</summary>
		public static Goods GoodsOf(Character c)
		{
			Goods goods;
			if (!s_goods.TryGetValue(c, out goods)) {
				goods = new Goods();
				s_goods.Add(c, goods);
				c.Coins += StartingCoins;
				foreach (int[] start in s_startingItems) {
					AddItem(BagOf(c), start[0], start[1]);
				}
			}
			return goods;
		}

		/// <summary>The items a character carries.</summary>
		private static List<PackItem> BagOf(Character c)
		{
			return BelongingsOf(c).Inventory;
		}

		/// <summary>Puts a quantity of the template into a list: onto the stack there if it stacks, else as new items.</summary>
		private static void AddItem(List<PackItem> items, int templateId, int quantity)
		{
			ItemKind kind = KindOf(templateId);
			if (kind == null || kind.Stackable) {
				PackItem stack = items.Find(i => i.TemplateId == templateId);
				if (stack != null) {
					stack.Quantity += quantity;
				} else {
					items.Add(new PackItem { InventoryId = s_nextInventoryId++, TemplateId = templateId, Quantity = quantity });
				}
				return;
			}
			for (int n = 0; n < quantity; ++n) {
				items.Add(new PackItem { InventoryId = s_nextInventoryId++, TemplateId = templateId, Quantity = 1 });
			}
		}

		/// <summary>Moves a quantity of the item with this inventory id from one list to another; false when it is not there in that quantity.</summary>
		private static bool MoveItem(List<PackItem> from, List<PackItem> to, int inventoryId, int quantity)
		{
			PackItem item = from.Find(i => i.InventoryId == inventoryId);
			if (item == null || quantity <= 0 || quantity > item.Quantity) {
				return false;
			}
			if (quantity == item.Quantity) {
				from.Remove(item);
				PackItem stack = to.Find(i => i.TemplateId == item.TemplateId && IsStackable(i.TemplateId));
				if (stack != null) {
					stack.Quantity += quantity;
				} else {
					to.Add(item);
				}
			} else {
				item.Quantity -= quantity;
				AddItem(to, item.TemplateId, quantity);
			}
			return true;
		}

		private static bool IsStackable(int templateId)
		{
			ItemKind kind = KindOf(templateId);
			return kind == null || kind.Stackable;
		}

		private static int CountOf(List<PackItem> items, int templateId)
		{
			int count = 0;
			foreach (PackItem i in items) {
				if (i.TemplateId == templateId) {
					count += i.Quantity;
				}
			}
			return count;
		}

		/// <summary>Takes a quantity of a template out of a list, from as many stacks as it needs; false (and nothing taken) when there are too few.</summary>
		private static bool TakeTemplate(List<PackItem> items, int templateId, int quantity)
		{
			if (CountOf(items, templateId) < quantity) {
				return false;
			}
			for (int n = items.Count - 1; n >= 0 && quantity > 0; --n) {
				PackItem i = items[n];
				if (i.TemplateId != templateId) {
					continue;
				}
				int taken = Math.Min(quantity, i.Quantity);
				i.Quantity -= taken;
				quantity -= taken;
				if (i.Quantity == 0) {
					items.RemoveAt(n);
				}
			}
			return true;
		}

		/// <summary>The item list that NetworkManager.readInventory reads: count, then inventory id, template, quantity, bound, charges.</summary>
		private static void WriteItems(NetOutgoingMessage o, List<PackItem> items)
		{
			o.WriteVariableInt32(items.Count);
			foreach (PackItem i in items) {
				o.WriteVariableInt32(i.InventoryId);
				o.WriteVariableInt32(i.TemplateId);
				o.WriteVariableInt32(i.Quantity);
				o.Write((byte)(i.Bound ? 1 : 0));
				o.WriteVariableInt32(i.Charges);
			}
		}

		/// <summary>Coins, then the item list (NetworkManager.readInventoryWithMoney).</summary>
		private static void WriteItemsWithCoins(NetOutgoingMessage o, int coins, List<PackItem> items)
		{
			o.WriteVariableInt32(coins);
			WriteItems(o, items);
		}

		/// <summary>InventoryUpdate: the character's coins and bag, after a change the client did not ask for in a reply of its own.</summary>
		private void SendInventory(Session s)
		{
			NetOutgoingMessage o = Reply(CommandType.InventoryUpdate);
			WriteItemsWithCoins(o, s.Character.Coins, BagOf(s.Character));
			Send(s, o);
		}

		/// <summary>A line on the chat box's system channel (GeneralChat: channel, name, text, sender id); on that channel the name is the message type, 0 (SYSTEM_MESSAGE_TYPE_NONE) for a plain line.</summary>
		private void SendSystemLine(Session s, string text)
		{
			const int SystemChannel = 7;	// HW_CHAT_BOX_CHANNEL_SYSTEM
			NetOutgoingMessage o = Reply(CommandType.GeneralChat);
			o.WriteVariableInt32(SystemChannel);
			o.Write("0");
			o.Write(text);
			o.WriteVariableInt32(-1);
			Send(s, o);
		}

		/// <summary>A character in this world by id: one being played, or any character of the accounts.</summary>
		private Character TradingCharacter(int id)
		{
			foreach (Session other in m_sessions.Values) {
				if (other.Character != null && other.Character.Id == (uint)id) {
					return other.Character;
				}
			}
			return Accounts.FindCharacter(WorldId, (uint)id);
		}

		private Session SessionPlaying(Character c)
		{
			foreach (Session other in m_sessions.Values) {
				if (other.Character == c) {
					return other;
				}
			}
			return null;
		}

		// ---------------------------------------------------------------- NPC shop

		/// <summary>
		/// RequestShop: NPC id, shop id, the client's distinct templates. Answer RequestShopReply: Accepted (or Rejected and
		/// a reason), coins and bag, the shop's items (shop inventory id, template, quantity), then the prices (template, what
		/// the shop pays, what it asks) of the shop's items and of the templates the client named.
		/// </summary>
		private void OnRequestShop(Session s, NetIncomingMessage m)
		{
			int npcId = m.ReadVariableInt32();
			int shopId = m.ReadVariableInt32();
			List<int> templates = ReadTemplateList(m);
			if (s.Character == null) {
				return;
			}
			if (!s_shops.ContainsKey(shopId)) {
				NetOutgoingMessage refused = Reply(CommandType.RequestShopReply);
				refused.Write((byte)0);
				refused.Write("shop not found");
				Send(s, refused);
				Log(s.Character.Name + " asked for shop " + shopId + " of NPC " + npcId + ": none");
				return;
			}
			SendShop(s, shopId, templates, null);
			Log(s.Character.Name + " opened shop " + shopId + " of NPC " + npcId);
		}

		private static List<int> ReadTemplateList(NetIncomingMessage m)
		{
			int count = m.ReadVariableInt32();
			List<int> templates = new List<int>(count);
			for (int n = 0; n < count; ++n) {
				templates.Add(m.ReadVariableInt32());
			}
			return templates;
		}

		private void SendShop(Session s, int shopId, List<int> templates, string refusal)
		{
			Character c = s.Character;
			Goods goods = GoodsOf(c);
			int[][] stock = s_shops[shopId];
			NetOutgoingMessage o = Reply(CommandType.RequestShopReply);
			if (refusal == null) {
				o.Write((byte)1);
			} else {
				o.Write((byte)0);
				o.Write(refusal);
			}
			WriteItemsWithCoins(o, c.Coins, BagOf(c));
			o.WriteVariableInt32(stock.Length);
			for (int n = 0; n < stock.Length; ++n) {
				o.WriteVariableInt32(shopId * 100 + n);	// the shop's inventory id of the item
				o.WriteVariableInt32(stock[n][0]);
				o.WriteVariableInt32(1);
			}
			List<int> priced = new List<int>();
			foreach (int[] item in stock) {
				priced.Add(item[0]);
			}
			foreach (PackItem i in BagOf(c)) {
				if (!templates.Contains(i.TemplateId)) {
					templates.Add(i.TemplateId);
				}
			}
			foreach (int t in templates) {
				if (!priced.Contains(t)) {
					priced.Add(t);
				}
			}
			o.WriteVariableInt32(priced.Count);
			foreach (int t in priced) {
				o.WriteVariableInt32(t);
				o.WriteVariableInt32(SellBackPrice(t));
				o.WriteVariableInt32(ShopPrice(shopId, t));
			}
			Send(s, o);
		}

		/// <summary>What the shop asks for the template; 0 when it does not sell it.</summary>
		private static int ShopPrice(int shopId, int templateId)
		{
			foreach (int[] item in s_shops[shopId]) {
				if (item[0] == templateId) {
					return item[1];
				}
			}
			return 0;
		}

		/// <summary>What a shop pays for one of the template: half its worth, at least 1 (0 for what cannot be sold).</summary>
		private static int SellBackPrice(int templateId)
		{
			ItemKind kind = KindOf(templateId);
			if (kind == null || kind.NoTrade) {
				return 0;
			}
			return Math.Max(1, kind.Value / 2);
		}

		/// <summary>
		/// PurchaseItem: NPC id, shop id, template, quantity, distinct templates. The coins are taken and the items put in
		/// the bag; too few coins refuses it. Answer the shop again (RequestShopReply), and a system line on a refusal.
		/// </summary>
		private void OnPurchaseItem(Session s, NetIncomingMessage m)
		{
			int npcId = m.ReadVariableInt32();
			int shopId = m.ReadVariableInt32();
			int templateId = m.ReadVariableInt32();
			int quantity = m.ReadVariableInt32();
			List<int> templates = ReadTemplateList(m);
			Character c = s.Character;
			if (c == null || !s_shops.ContainsKey(shopId)) {
				return;
			}
			int price = ShopPrice(shopId, templateId);
			int cost = price * Math.Max(1, quantity);
			string refusal = null;
			if (price <= 0) {
				refusal = "This shop does not sell that.";
			} else if (c.Coins < cost) {
				refusal = "You do not have enough coins: " + ItemName(templateId) + (quantity > 1 ? " x" + quantity : string.Empty) + " costs " + cost + ", you have " + c.Coins + ".";
			} else if (quantity <= 0) {
				refusal = "Choose how many to buy.";
			} else {
				c.Coins -= price * quantity;
				AddItem(BagOf(c), templateId, quantity);
			}
			SendShop(s, shopId, templates, refusal);
			if (refusal != null) {
				SendSystemLine(s, refusal);
			}
			Log(c.Name + (refusal == null ? " bought " : " could not buy ") + quantity + " " + ItemName(templateId) + " at NPC " + npcId + "; coins " + c.Coins);
		}

		/// <summary>SellItem: NPC id, shop id, template, inventory id, quantity, distinct templates. The item goes, its price comes.</summary>
		private void OnSellItem(Session s, NetIncomingMessage m)
		{
			int npcId = m.ReadVariableInt32();
			int shopId = m.ReadVariableInt32();
			int templateId = m.ReadVariableInt32();
			int inventoryId = m.ReadVariableInt32();
			int quantity = m.ReadVariableInt32();
			List<int> templates = ReadTemplateList(m);
			Character c = s.Character;
			if (c == null || !s_shops.ContainsKey(shopId)) {
				return;
			}
			List<PackItem> bag = BagOf(c);
			PackItem item = bag.Find(i => i.InventoryId == inventoryId && i.TemplateId == templateId);
			int price = SellBackPrice(templateId);
			string refusal = null;
			if (item == null || quantity <= 0 || quantity > item.Quantity) {
				refusal = "You do not have that to sell.";
			} else if (price <= 0) {
				refusal = "The shop will not buy " + ItemName(templateId) + ".";
			} else {
				item.Quantity -= quantity;
				if (item.Quantity == 0) {
					bag.Remove(item);
				}
				c.Coins += price * quantity;
			}
			SendShop(s, shopId, templates, refusal);
			if (refusal != null) {
				SendSystemLine(s, refusal);
			}
			Log(c.Name + (refusal == null ? " sold " : " could not sell ") + quantity + " " + ItemName(templateId) + " at NPC " + npcId + "; coins " + c.Coins);
		}

		// ---------------------------------------------------------------- item shop

		/// <summary>
		/// ItemShop: ITM_REQUEST_SHOP answers the platinum bundles (PlatinumBundleInfo) and the stock (ITM_SHOP_REPLY:
		/// Accepted, count, then stock id, template, quantity, price, name, description, category, in the order that
		/// CUI_ItemShop.AddItem takes them); ITM_BUY_ITEM_REQUEST (stock id, quantity) takes platinum for the item
		/// (ITM_BUY_ITEM_REPLY: status, text, platinum, and on success coins and bag).
		/// </summary>
		private void OnItemShop(Session s, NetIncomingMessage m)
		{
			int type = m.ReadVariableInt32();
			Character c = s.Character;
			if (c == null) {
				return;
			}
			if (type == ItemShopRequest) {
				NetOutgoingMessage bundles = Reply(CommandType.PlatinumBundleInfo);
				bundles.WriteVariableInt32(s_platinumBundles.Length);
				for (int n = 0; n < s_platinumBundles.Length; ++n) {
					bundles.WriteVariableInt32(n);
					bundles.Write(s_platinumBundles[n]);
					bundles.Write(s_platinumBundles[n]);
				}
				Send(s, bundles);
				NetOutgoingMessage o = Reply(CommandType.ItemShop);
				o.WriteVariableInt32(ItemShopReply);
				o.Write((byte)1);
				o.WriteVariableInt32(s_premiumStock.Length);
				foreach (int[] stock in s_premiumStock) {
					o.WriteVariableInt32(stock[0]);
					o.WriteVariableInt32(stock[1]);
					o.WriteVariableInt32(stock[2]);
					o.WriteVariableInt32(stock[3]);
					o.Write(ItemName(stock[1]) + (stock[2] > 1 ? " x" + stock[2] : string.Empty));
					o.Write("For " + stock[3] + " platinum.");
					o.WriteVariableInt32(stock[4]);
				}
				Send(s, o);
				Log(c.Name + " opened the item shop");
			} else if (type == ItemShopBuyRequest) {
				int stockId = m.ReadVariableInt32();
				int quantity = m.ReadVariableInt32();
				int[] stock = Array.Find(s_premiumStock, x => x[0] == stockId);
				bool done = false;
				string text;
				if (stock == null || quantity <= 0) {
					text = "That is not for sale.";
				} else if (s.Account.Platinum < stock[3] * quantity) {
					text = "You need " + stock[3] * quantity + " platinum; you have " + s.Account.Platinum + ".";
				} else {
					s.Account.Platinum -= stock[3] * quantity;
					AddItem(BagOf(c), stock[1], stock[2] * quantity);
					text = "You bought " + ItemName(stock[1]) + ".";
					done = true;
				}
				NetOutgoingMessage o = Reply(CommandType.ItemShop);
				o.WriteVariableInt32(ItemShopBuyReply);
				o.Write((byte)(done ? 1 : 0));
				o.Write(text);
				o.WriteVariableInt32(s.Account.Platinum);
				if (done) {
					WriteItemsWithCoins(o, c.Coins, BagOf(c));
				}
				Send(s, o);
				Log(c.Name + " item shop: " + text);
			}
		}

		/// <summary>
		/// PlatinumReceiptGooglePlay: product, transaction, time of a store purchase. There is no store here to check a
		/// receipt with, so no receipt is good: nothing is granted.
		/// </summary>
		private void OnPlatinumReceipt(Session s, NetIncomingMessage m)
		{
			string product = m.ReadString();
			string transaction = m.ReadString();
			m.ReadString();
			Log("receipt for " + product + " (" + transaction + ") not verified: no store; nothing granted");
		}

		// ---------------------------------------------------------------- bank

		/// <summary>
		/// BankingMessage: a byte, 1 for a transfer (to the bank byte, inventory id, template, quantity), 0 to look.
		/// Answer BankingMessageReply: whether the bag changed and then the bag, then the bank (item lists, no coins).
		/// </summary>
		private void OnBankingMessage(Session s, NetIncomingMessage m)
		{
			bool transfer = m.ReadByte() == 1;
			Character c = s.Character;
			if (c == null) {
				return;
			}
			Goods goods = GoodsOf(c);
			bool moved = false;
			if (transfer) {
				bool toBank = m.ReadByte() == 1;
				int inventoryId = m.ReadVariableInt32();
				int templateId = m.ReadVariableInt32();
				int quantity = m.ReadVariableInt32();
				List<PackItem> from = toBank ? BagOf(c) : goods.Bank;
				List<PackItem> to = toBank ? goods.Bank : BagOf(c);
				bool fits = !toBank || to.Count < BankItemLimit || (IsStackable(templateId) && CountOf(to, templateId) > 0);
				PackItem item = from.Find(i => i.InventoryId == inventoryId);
				if (item != null && item.TemplateId == templateId && fits) {
					moved = MoveItem(from, to, inventoryId, quantity);
				}
				if (!moved) {
					SendSystemLine(s, toBank && !fits ? "Your bank is full." : "That item cannot be moved.");
				}
				Log(c.Name + (moved ? " moved " : " could not move ") + quantity + " " + ItemName(templateId) + (toBank ? " to the bank" : " out of the bank"));
			}
			NetOutgoingMessage o = Reply(CommandType.BankingMessageReply);
			o.Write((byte)(transfer ? 1 : 0));
			if (transfer) {
				WriteItems(o, BagOf(c));
			}
			WriteItems(o, goods.Bank);
			Send(s, o);
		}

		// ---------------------------------------------------------------- trade

		private Trade TradeOf(Character c)
		{
			return m_trades.Find(t => t.A == c || t.B == c);
		}

		private NetOutgoingMessage TradeReply(int type)
		{
			NetOutgoingMessage o = Reply(CommandType.TradeMessage);
			o.WriteVariableInt32(type);
			return o;
		}

		/// <summary>
		/// TradeMessage: the client's trade sub-message. The second player, whom the stand-in plays, accepts a request
		/// when it is not trading; it answers each offer with coins to the offer's worth, and says ready when the client
		/// does, after which the goods change hands.
		/// </summary>
		private void OnTradeMessage(Session s, NetIncomingMessage m)
		{
			int type = m.ReadVariableInt32();
			Character c = s.Character;
			if (c == null) {
				return;
			}
			switch (type) {
				case TradeSelfInitiate:
					OnTradeRequest(s, m.ReadVariableInt32(), m.ReadByte() == 1);
					break;
				case TradeSelfCancel:
					m.ReadVariableInt32();
					CancelTrade(c, true);
					break;
				case TradeSelfUpdateSlot:
					OnTradeOffer(s, m);
					break;
				case TradeSelfToggleReady:
					OnTradeReady(s, m.ReadByte() == 1);
					break;
				default:
					Log("trade message " + type + " not handled");
					break;
			}
		}

		private void OnTradeRequest(Session s, int otherId, bool isReply)
		{
			Character c = s.Character;
			Character other = TradingCharacter(otherId);
			if (other == null || other == c) {
				SendSystemLine(s, "There is nobody to trade with.");
				return;
			}
			Session otherSession = SessionPlaying(other);
			if (TradeOf(c) != null || TradeOf(other) != null) {
				NetOutgoingMessage busy = TradeReply(TradeOtherCancel);
				busy.WriteVariableInt32(otherId);
				Send(s, busy);
				SendSystemLine(s, other.Name + " is trading already.");
				return;
			}
			if (otherSession != null && !isReply) {
				// a player on a connection is asked, and answers with a reply of its own
				NetOutgoingMessage ask = TradeReply(TradeOtherInitiate);
				ask.WriteVariableInt32((int)c.Id);
				ask.Write((byte)0);
				Send(otherSession, ask);
				Log(c.Name + " asks " + other.Name + " to trade");
				return;
			}
			// the second player (or the asked player, replying) accepts: the trade opens on both sides
			Trade trade = new Trade { A = c, B = other, Open = true };
			m_trades.Add(trade);
			GoodsOf(c);
			GoodsOf(other);
			NetOutgoingMessage accepted = TradeReply(TradeOtherInitiate);
			accepted.WriteVariableInt32(otherId);
			accepted.Write((byte)1);
			Send(s, accepted);
			OpenTradeWindow(s, other);
			if (otherSession != null) {
				OpenTradeWindow(otherSession, c);
			}
			SendTradeScreens(trade, null, null);
			Log(c.Name + " and " + other.Name + " trade");
		}

		private void OpenTradeWindow(Session s, Character other)
		{
			NetOutgoingMessage o = TradeReply(TradeOpenWindow);
			o.WriteVariableInt32((int)other.Id);
			Send(s, o);
		}

		/// <summary>TradeScreenUpdate to each side on a connection: status, its bag and coins less its offer, its offer, the other's offer.</summary>
		private void SendTradeScreens(Trade trade, Character refused, string refusal)
		{
			foreach (Character side in new[] { trade.A, trade.B }) {
				Session sideSession = SessionPlaying(side);
				if (sideSession == null) {
					continue;
				}
				Character other = trade.Other(side);
				NetOutgoingMessage o = TradeReply(TradeScreenUpdate);
				if (side == refused) {
					o.Write((byte)0);
					o.Write(refusal);
				} else {
					o.Write((byte)1);
				}
				WriteItemsWithCoins(o, side.Coins - CoinsOffered(trade, side), BagOf(side));
				WriteItemsWithCoins(o, CoinsOffered(trade, side), trade.OfferOf(side));
				WriteItemsWithCoins(o, CoinsOffered(trade, other), trade.OfferOf(other));
				Send(sideSession, o);
			}
		}

		private static int CoinsOffered(Trade trade, Character c)
		{
			return c == trade.A ? trade.CoinsA : trade.CoinsB;
		}

		/// <summary>SelfUpdateTradeSlot: 0 and an item (into the offer byte, template, inventory id, quantity), or 1 and coins.</summary>
		private void OnTradeOffer(Session s, NetIncomingMessage m)
		{
			Character c = s.Character;
			Trade trade = TradeOf(c);
			bool coins = m.ReadByte() == 1;
			string refusal = null;
			if (coins) {
				int amount = m.ReadVariableInt32();
				if (trade != null) {
					if (amount < 0 || amount > c.Coins) {
						refusal = "You do not have " + amount + " coins.";
					} else if (c == trade.A) {
						trade.CoinsA = amount;
					} else {
						trade.CoinsB = amount;
					}
				}
			} else {
				bool intoOffer = m.ReadByte() == 1;
				int templateId = m.ReadVariableInt32();
				int inventoryId = m.ReadVariableInt32();
				int quantity = m.ReadVariableInt32();
				if (trade != null) {
					ItemKind kind = KindOf(templateId);
					List<PackItem> bag = BagOf(c);
					List<PackItem> offer = trade.OfferOf(c);
					if (intoOffer && kind != null && kind.NoTrade) {
						refusal = "You cannot trade this item.";
					} else if (!(intoOffer ? MoveItem(bag, offer, inventoryId, quantity) : MoveItem(offer, bag, inventoryId, quantity))) {
						refusal = "You do not have that item.";
					}
				}
			}
			if (trade == null) {
				return;
			}
			trade.ReadyA = false;
			trade.ReadyB = false;
			if (refusal == null && SessionPlaying(trade.Other(c)) == null) {
				SecondPlayerAnswersOffer(trade, c);
			}
			SendTradeScreens(trade, refusal != null ? c : null, refusal);
			Log(c.Name + " offers " + trade.OfferOf(c).Count + " items and " + CoinsOffered(trade, c) + " coins" + (refusal != null ? " (" + refusal + ")" : string.Empty));
		}

		/// <summary>The second player offers coins to the worth of what the other side offers, as far as its purse goes.</summary>
		private static void SecondPlayerAnswersOffer(Trade trade, Character offering)
		{
			Character second = trade.Other(offering);
			int worth = 0;
			foreach (PackItem i in trade.OfferOf(offering)) {
				ItemKind kind = KindOf(i.TemplateId);
				worth += (kind != null ? kind.Value : 1) * i.Quantity;
			}
			int coins = Math.Min(worth, second.Coins);
			if (second == trade.A) {
				trade.CoinsA = coins;
			} else {
				trade.CoinsB = coins;
			}
		}

		/// <summary>SelfToggleTradeReadyButton: ready or not. The second player is ready when the client is and something is offered; with both ready the trade is done.</summary>
		private void OnTradeReady(Session s, bool ready)
		{
			Character c = s.Character;
			Trade trade = TradeOf(c);
			if (trade == null) {
				return;
			}
			if (c == trade.A) {
				trade.ReadyA = ready;
			} else {
				trade.ReadyB = ready;
			}
			Character other = trade.Other(c);
			Session otherSession = SessionPlaying(other);
			if (otherSession != null) {
				NetOutgoingMessage told = TradeReply(TradeOtherToggleReady);
				told.Write((byte)(ready ? 1 : 0));
				Send(otherSession, told);
			} else {
				bool secondReady = ready && (trade.OfferA.Count + trade.OfferB.Count + trade.CoinsA + trade.CoinsB) > 0;
				if (other == trade.A) {
					trade.ReadyA = secondReady;
				} else {
					trade.ReadyB = secondReady;
				}
				NetOutgoingMessage told = TradeReply(TradeOtherToggleReady);
				told.Write((byte)(secondReady ? 1 : 0));
				Send(s, told);
			}
			if (trade.ReadyA && trade.ReadyB) {
				CompleteTrade(trade);
			}
		}

		/// <summary>The offers change hands; TradeComplete to each side on a connection: its bag and coins, its (empty) offer, the other's (empty) offer.</summary>
		private void CompleteTrade(Trade trade)
		{
			List<PackItem> bagA = BagOf(trade.A);
			List<PackItem> bagB = BagOf(trade.B);
			foreach (PackItem i in trade.OfferA) {
				AddItem(bagB, i.TemplateId, i.Quantity);
			}
			foreach (PackItem i in trade.OfferB) {
				AddItem(bagA, i.TemplateId, i.Quantity);
			}
			trade.A.Coins += trade.CoinsB - trade.CoinsA;
			trade.B.Coins += trade.CoinsA - trade.CoinsB;
			Log("trade done: " + trade.A.Name + " gave " + trade.OfferA.Count + " items and " + trade.CoinsA + " coins, " + trade.B.Name + " gave " + trade.OfferB.Count + " items and " + trade.CoinsB + " coins");
			trade.OfferA.Clear();
			trade.OfferB.Clear();
			trade.CoinsA = 0;
			trade.CoinsB = 0;
			trade.Open = false;
			m_trades.Remove(trade);
			foreach (Character side in new[] { trade.A, trade.B }) {
				Session sideSession = SessionPlaying(side);
				if (sideSession == null) {
					continue;
				}
				NetOutgoingMessage o = TradeReply(TradeComplete);
				WriteItemsWithCoins(o, side.Coins, BagOf(side));
				WriteItemsWithCoins(o, 0, trade.OfferOf(side));
				WriteItemsWithCoins(o, 0, trade.OfferOf(trade.Other(side)));
				Send(sideSession, o);
			}
		}

		/// <summary>Ends the character's trade: offered items go back to their bags; the other side on a connection is told (OtherCancelTrade), and the one cancelling gets its bag back.</summary>
		private void CancelTrade(Character c, bool tellCancelling)
		{
			Trade trade = TradeOf(c);
			if (trade == null) {
				return;
			}
			m_trades.Remove(trade);
			trade.Open = false;
			foreach (Character side in new[] { trade.A, trade.B }) {
				List<PackItem> offer = trade.OfferOf(side);
				foreach (PackItem i in offer) {
					AddItem(BagOf(side), i.TemplateId, i.Quantity);
				}
				offer.Clear();
			}
			trade.CoinsA = 0;
			trade.CoinsB = 0;
			Character other = trade.Other(c);
			Session otherSession = SessionPlaying(other);
			if (otherSession != null) {
				NetOutgoingMessage o = TradeReply(TradeOtherCancel);
				o.WriteVariableInt32((int)c.Id);
				Send(otherSession, o);
				SendInventory(otherSession);
			}
			Session own = SessionPlaying(c);
			if (tellCancelling && own != null) {
				SendInventory(own);
				SendSystemLine(own, "The trade with " + other.Name + " was cancelled.");
			}
			Log(c.Name + " cancelled the trade with " + other.Name);
		}

		// ---------------------------------------------------------------- mail

		private List<Mail> MailboxOf(Character c)
		{
			List<Mail> box;
			if (!m_mailboxes.TryGetValue(c, out box)) {
				box = new List<Mail>();
				m_mailboxes[c] = box;
			}
			return box;
		}

		private NetOutgoingMessage MailReply(int type)
		{
			NetOutgoingMessage o = Reply(CommandType.MailMessage);
			o.WriteVariableInt32(type);
			return o;
		}

		/// <summary>The header that CPlayerMail(buffer) reads: id, sender id and name, subject, gold, items attached, read, days left.</summary>
		private static void WriteMailHeader(NetOutgoingMessage o, Mail mail)
		{
			o.WriteVariableInt32(mail.Id);
			o.WriteVariableInt32(mail.SenderId);
			o.Write(mail.SenderName);
			o.Write(mail.Subject);
			o.WriteVariableInt32(mail.Gold);
			o.Write((byte)(mail.Items.Count > 0 ? 1 : 0));
			o.Write((byte)(mail.Read ? 1 : 0));
			o.WriteVariableInt32(Math.Max(0, (int)Math.Ceiling((mail.Expires - DateTime.UtcNow).TotalDays)));
		}

		/// <summary>MMT_MailList: the limits (name, subject, message, items, level), then the count and the headers.</summary>
		private void SendMailList(Session s)
		{
			List<Mail> box = MailboxOf(s.Character);
			box.RemoveAll(mail => mail.Expires < DateTime.UtcNow);
			NetOutgoingMessage o = MailReply(MailList);
			o.WriteVariableInt32(MailMaxNameLength);
			o.WriteVariableInt32(MailMaxSubjectLength);
			o.WriteVariableInt32(MailMaxMessageLength);
			o.WriteVariableInt32(MailMaxItems);
			o.WriteVariableInt32(MailMinLevel);
			o.WriteVariableInt32(box.Count);
			foreach (Mail mail in box) {
				WriteMailHeader(o, mail);
			}
			Send(s, o);
		}

		/// <summary>MMT_MailUpdate: 1, the header, the message and the attached items.</summary>
		private void SendMailUpdate(Session s, Mail mail)
		{
			NetOutgoingMessage o = MailReply(MailUpdate);
			o.Write((byte)1);
			WriteMailHeader(o, mail);
			o.Write(mail.Message);
			WriteItems(o, mail.Items);
			Send(s, o);
		}

		/// <summary>MailMessage: the client's mail sub-message.</summary>
		private void OnMailMessage(Session s, NetIncomingMessage m)
		{
			int type = m.ReadVariableInt32();
			Character c = s.Character;
			if (c == null) {
				return;
			}
			List<Mail> box = MailboxOf(c);
			switch (type) {
				case MailRequestMailBox:
					SendMailList(s);
					Log(c.Name + " opened the mailbox: " + box.Count + " letters");
					break;
				case MailRequestMessageInfo: {
						Mail mail = box.Find(x => x.Id == m.ReadVariableInt32());
						if (mail != null) {
							mail.Read = true;
							SendMailUpdate(s, mail);
						} else {
							SendMailList(s);
						}
					}
					break;
				case MailTakeAttachments: {
						Mail mail = box.Find(x => x.Id == m.ReadVariableInt32());
						if (mail != null) {
							foreach (PackItem i in mail.Items) {
								AddItem(BagOf(c), i.TemplateId, i.Quantity);
							}
							c.Coins += mail.Gold;
							Log(c.Name + " took " + mail.Items.Count + " items and " + mail.Gold + " coins from letter " + mail.Id);
							mail.Items.Clear();
							mail.Gold = 0;
							SendInventory(s);
							SendMailUpdate(s, mail);
						}
					}
					break;
				case MailDelete: {
						int id = m.ReadVariableInt32();
						box.RemoveAll(x => x.Id == id);
						SendMailList(s);
					}
					break;
				case MailReturn: {
						int id = m.ReadVariableInt32();
						Mail mail = box.Find(x => x.Id == id);
						Character sender = mail != null ? TradingCharacter(mail.SenderId) : null;
						if (mail != null && sender != null) {
							box.Remove(mail);
							Mail returned = NewMail(c, "Returned: " + mail.Subject, mail.Message, mail.Gold, mail.Items);
							MailboxOf(sender).Add(returned);
							NotifyMail(sender);
						}
						SendMailList(s);
					}
					break;
				case MailRequestSendDetails:
					OnMailSendDetails(s, m);
					break;
				case MailSend:
					OnMailSend(s, m);
					break;
				case MailClosedMailBox:
					break;
				default:
					Log("mail message " + type + " not handled");
					break;
			}
		}

		private Mail NewMail(Character sender, string subject, string message, int gold, List<PackItem> items)
		{
			Mail mail = new Mail {
				Id = m_nextMailId++,
				SenderId = (int)sender.Id,
				SenderName = sender.Name,
				Subject = subject,
				Message = message,
				Gold = gold,
				Expires = DateTime.UtcNow.AddDays(MailDaysToExpiry),
			};
			mail.Items.AddRange(items);
			return mail;
		}

		/// <summary>MMT_UnreadMailNotification to the recipient when it is playing.</summary>
		private void NotifyMail(Character recipient)
		{
			Session recipientSession = SessionPlaying(recipient);
			if (recipientSession != null) {
				Send(recipientSession, MailReply(MailUnreadNotification));
			}
		}

		private Character CharacterNamed(string name)
		{
			foreach (Session other in m_sessions.Values) {
				if (other.Character != null && string.Equals(other.Character.Name, name, StringComparison.OrdinalIgnoreCase)) {
					return other.Character;
				}
			}
			return Accounts.FindCharacter(WorldId, name);
		}

		/// <summary>The postage of a letter, in stamps: one, and one more for each item attached.</summary>
		private static int Postage(int items)
		{
			return 1 + items;
		}

		/// <summary>
		/// MMT_RequestSendDetails: recipient name, message length, gold, item count. Answer MMT_SendInfo with the same four
		/// values, then 1, the recipient (name, id, on line, zone, level, class, race) and the postage; or 0 when no
		/// character has that name.
		/// </summary>
		private void OnMailSendDetails(Session s, NetIncomingMessage m)
		{
			string name = m.ReadString();
			int messageLength = m.ReadVariableInt32();
			int gold = m.ReadVariableInt32();
			int items = m.ReadVariableInt32();
			Character recipient = name.Trim().Length > 0 ? CharacterNamed(name.Trim()) : null;
			NetOutgoingMessage o = MailReply(MailSendInfo);
			o.Write(name);
			o.WriteVariableInt32(messageLength);
			o.WriteVariableInt32(gold);
			o.WriteVariableInt32(items);
			if (recipient == null) {
				o.Write((byte)0);
			} else {
				o.Write((byte)1);
				o.Write(recipient.Name);
				o.WriteVariableInt32((int)recipient.Id);
				o.Write((byte)(SessionPlaying(recipient) != null ? 1 : 0));
				o.WriteVariableInt32(recipient.Zone);
				o.WriteVariableInt32(recipient.Level);
				o.WriteVariableInt32(recipient.Class);
				o.WriteVariableInt32(recipient.Race);
				o.WriteVariableInt32(Postage(items));
			}
			Send(s, o);
			if (recipient == null) {
				SendSystemLine(s, name.Trim().Length == 0 ? "Please enter the name of the player to send the letter to." : "There is no player called " + name.Trim() + ".");
			}
			Log(s.Character.Name + " asks to mail '" + name + "': " + (recipient != null ? "found" : "no such player"));
		}

		/// <summary>
		/// MMT_SendMessage: postage, recipient id, subject, message, gold, item count, then each item (inventory id,
		/// template, quantity). The stamps, gold and items leave the sender's bag and the letter goes to the recipient's
		/// mailbox; the sender gets its bag (InventoryUpdate), the recipient, if playing, a notice.
		/// </summary>
		private void OnMailSend(Session s, NetIncomingMessage m)
		{
			Character c = s.Character;
			int postage = m.ReadVariableInt32();
			int recipientId = m.ReadVariableInt32();
			string subject = m.ReadString();
			string message = m.ReadString();
			int gold = m.ReadVariableInt32();
			int count = m.ReadVariableInt32();
			List<int[]> wanted = new List<int[]>();
			for (int n = 0; n < count; ++n) {
				wanted.Add(new[] { m.ReadVariableInt32(), m.ReadVariableInt32(), m.ReadVariableInt32() });
			}
			wanted.RemoveAll(w => w[0] < 0);
			Character recipient = TradingCharacter(recipientId);
			List<PackItem> bag = BagOf(c);
			string refusal = null;
			if (recipient == null) {
				refusal = "There is no such player.";
			} else if (subject.Length > MailMaxSubjectLength || message.Length > MailMaxMessageLength || wanted.Count > MailMaxItems) {
				refusal = "The letter is too long.";
			} else if (gold < 0 || gold > c.Coins) {
				refusal = "You do not have " + gold + " coins.";
			} else if (CountOf(bag, TemplateMailStamp) < Postage(wanted.Count) || postage < Postage(wanted.Count) - 1) {
				refusal = "You need " + Postage(wanted.Count) + " stamps to send this letter.";
			} else {
				foreach (int[] w in wanted) {
					PackItem item = bag.Find(i => i.InventoryId == w[0]);
					ItemKind kind = KindOf(w[1]);
					if (item == null || item.TemplateId != w[1] || w[2] <= 0 || w[2] > item.Quantity) {
						refusal = "You do not have the items to attach.";
					} else if (kind != null && kind.NoTrade) {
						refusal = "You cannot send " + kind.Name + ".";
					}
				}
			}
			if (refusal == null && CountOf(bag, TemplateMailStamp) - Postage(wanted.Count) < StampsAttached(bag, wanted)) {
				refusal = "You need " + Postage(wanted.Count) + " stamps to send this letter.";
			}
			if (refusal != null) {
				SendSystemLine(s, refusal);
				SendInventory(s);
				Log(c.Name + " could not send a letter: " + refusal);
				return;
			}
			List<PackItem> attached = new List<PackItem>();
			foreach (int[] w in wanted) {
				MoveItem(bag, attached, w[0], w[2]);
			}
			TakeTemplate(bag, TemplateMailStamp, Postage(wanted.Count));
			c.Coins -= gold;
			Mail mail = NewMail(c, subject, message, gold, attached);
			MailboxOf(recipient).Add(mail);
			SendInventory(s);
			NotifyMail(recipient);
			SendSystemLine(s, "Your letter to " + recipient.Name + " has been sent.");
			Log(c.Name + " sent letter " + mail.Id + " to " + recipient.Name + " with " + attached.Count + " items and " + gold + " coins");
		}

		/// <summary>The stamps among the items to attach (they cannot pay the postage as well).</summary>
		private static int StampsAttached(List<PackItem> bag, List<int[]> wanted)
		{
			int stamps = 0;
			foreach (int[] w in wanted) {
				if (w[1] == TemplateMailStamp) {
					stamps += w[2];
				}
			}
			return stamps;
		}

		// ---------------------------------------------------------------- support

		/// <summary>
		/// SupportRequest: subject, text. The request is filed under a ticket number; answer SupportRequestReply: title,
		/// text, and 1 to go back to the game (0 when the request is refused and the page should stay).
		/// </summary>
		private void OnSupportRequest(Session s, NetIncomingMessage m)
		{
			string subject = m.ReadString().Trim();
			string body = m.ReadString().Trim();
			NetOutgoingMessage o = Reply(CommandType.SupportRequestReply);
			if (subject.Length == 0 || body.Length == 0) {
				o.Write("Support request");
				o.Write("Please fill in both the subject and the description.");
				o.Write((byte)0);
				Log("support request refused: empty");
			} else {
				int ticket = m_nextSupportTicket++;
				string from = s.Character != null ? s.Character.Name : s.Account.Name;
				o.Write("Support request #" + ticket);
				o.Write("Thank you, " + from + ". Your request \"" + subject + "\" has been received as ticket #" + ticket + "; we will answer to " + (s.Account.Email ?? "your e-mail address") + ".");
				o.Write((byte)1);
				Log("support ticket #" + ticket + " from " + from + ": " + subject + ": " + body);
			}
			Send(s, o);
		}
	}
}
