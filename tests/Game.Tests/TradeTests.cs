/*
 * Drives a signed-in client through in-world features and checks the dumped screens and account
 * data. Each test builds a command list from `InWorld` or `Merchant`, runs it in a fresh
 * `GameSession`, and cuts the output into screens with `Shown`. `InWorld` must put the account and
 * its character into `Accounts` before `session.Run` starts. That works because C# evaluates the
 * argument list before it makes the call. `Merchant` puts the tap, Talk and option clicks in front
 * of the caller's lines, and then hands everything to `InWorld`.
 */
using StandInServer;
using Xunit;

/// <summary>
/// In the world: the merchant's conversation, his shop, bank and mailbox, the item shop, a trade
/// with the stand-in's second player, and a support request.
/// </summary>
public class TradeTests
{
	/// <summary>
	/// These are path prefixes of UI objects as they appear in a screen dump, where each line reads
	/// "path: kind value", for example "…/lblGold: label \"75\"". Assertions join a prefix with a
	/// child path so that they match whole lines.
	/// </summary>
	const string Alert = "ControllerObject/ControllerOverlaysCamera/ControllerOverlaysAnchor/pnlConfirmPopup(Clone)";
	const string Conversation = "Hud/Hud Camera/Anchor/pnlConversation";
	const string FloatingText = "Switch/Switch Camera/Anchor/floatingTextRoot/lblFloatingText";
	const string Shop = "ShopPage/pnlMain";
	const string Bank = "BankPage/pnlMain";
	const string Trade = "TradePage/pnlTrade";

	/// <summary>
	/// Alda, a new warrior of the account alice (e-mail registered) on world 2, signs in and enters
	/// the world; then the lines given.
	/// </summary>
	static string[] InWorld(params string[] then)
	{
		// Creating the account and adding the character run under the same lock that other readers
		// of `Accounts` take, so no reader can see the account before its character is added.
		lock (Accounts.Sync)
		{
			// The password is passed through `Accounts.Hash`, so the account stores the hash and
			// not the plain text "secret1". The e-mail address is needed later, because the
			// support test expects it to appear in the reply.
			Account account = Accounts.Create("alice", RegistrationType.Normal, Accounts.Hash("secret1"), "alice@example.com");
			Character c = new Character { WorldId = 2, Owner = account, Name = "Alda", Race = 1, Face = 1, Hair = 1, SkinColour = 1, HairColour = 1, Scale = 1f, Gender = 1, Class = 1 };
			c.SetUpNew(1, 0f, 0f, 0f);
			Accounts.AddCharacter(c);
		}
		// The character has to exist at this point, because the sign-in lines that `SignedIn`
		// builds are only run afterwards, by the caller's `session.Run`.
		return GameSession.SignedIn("alice", then);
	}

	/// <summary>Tapping the merchant (standing beside the start point, to the left), then Talk, then one of his options.</summary>
	static string[] Merchant(string option, params string[] then)
	{
		// The option is a plain object name such as "Option1", so "click " + option clicks that
		// entry of the conversation list. The `frames` steps after each click give the UI time to
		// react before the next command.
		string[] first = { "point 81 186", "click clickableLayer", "frames 5", "click btnTalk", "frames 30", "click " + option, "frames 30" };
		// The fixed steps are copied first and the caller's lines after them, so the caller's
		// "show" commands run with the option's page already open.
		string[] lines = new string[first.Length + then.Length];
		first.CopyTo(lines, 0);
		then.CopyTo(lines, first.Length);
		return InWorld(lines);
	}

	/// <summary>The part of the output after the n-th "show" (1 the first).</summary>
	static string Shown(string output, int n)
	{
		// Each "show" dump is split off at a blank line, so this relies on a dump never holding an
		// empty line of its own.
		string[] screens = output.Split("\n\n");
		// `n` counts from 1. Asking for more screens than the output holds throws
		// IndexOutOfRangeException, which makes the test fail instead of checking an empty string.
		return screens[n - 1];
	}

	[Fact]
	public void TalkToTheMerchantFollowAnOptionAndEnd()
	{
		using (GameSession session = new GameSession())
		{
			string output = session.Run(InWorld(
				"point 81 186", "click clickableLayer", "frames 5", "click btnTalk", "frames 30", "show",
				"click Option4", "frames 5", "show",
				"click Option2", "frames 10", "show"));
			string talk = Shown(output, 1), about = Shown(output, 2), ended = Shown(output, 3);
			Assert.Contains(Conversation + "/Conversation Text: label \"Good day, Alda. What can I do for you?\"", talk);
			Assert.Contains(Conversation + "/Option1/lbl: label \"Show me your wares.\"", talk);
			Assert.Contains(Conversation + "/Option4/lbl: label \"What is this place?\"", talk);
			Assert.Contains("This is Glenmoor", about);
			Assert.Contains(Conversation + "/Option2/lbl: label \"Farewell.\"", about);
			// Once the conversation has ended, none of its options are listed, and the HUD's Talk
			// button is back.
			Assert.DoesNotContain(Conversation + "/Option1", ended);
			Assert.Contains("Hud/Hud Camera/Anchor/pnlHud/btnTalk: button", ended);
		}
	}

	[Fact]
	public void ShopBuysSellsAndRefusesWithTooFewCoins()
	{
		using (GameSession session = new GameSession())
		{
			string output = session.Run(Merchant("Option1",
				"show",
				"click objShopItem(Clone)/chkItemBack#2", "frames 5", "click pnlPopup/btnBuy", "frames 5", "click OkButton", "frames 30", "show",
				"click objShopItem(Clone)/chkItemBack#5", "frames 5", "click pnlPopup/btnBuy", "frames 5", "click OkButton", "frames 30", "show",
				"click pnlInventory/icon_shirt_cloth/ImageObject", "frames 5", "click pnlPopup/btnSell", "frames 5", "click OkButton", "frames 30", "show"));
			// The four screens follow the four "show" commands in order. The first is the shop on
			// opening, then after the second item is bought, then after the fifth item is refused,
			// then after the shirt is sold.
			string opened = Shown(output, 1), bought = Shown(output, 2), refused = Shown(output, 3), sold = Shown(output, 4);
			Assert.Contains(Shop + "/pnlShop/objShopItem(Clone)/lblItemName: label \"Cloth Shirt\"", opened);
			Assert.Contains(Shop + "/objLblGold/lblGold: label \"100\"", opened);
			// The gold goes from 100 to 75, so the bought Cloth Shirt cost 25.
			Assert.Contains(Shop + "/objLblGold/lblGold: label \"75\"", bought);
			// Splitting on a path and subtracting one counts how often it appears. Two shirt icons
			// give three parts, and 3 − 1 = 2, so the bought shirt sits next to the one the
			// character already had.
			Assert.Equal(2, bought.Split("pnlInventory/icon_shirt_cloth/ImageObject").Length - 1);
			// A price of 500 against 75 coins is refused, and the next assertion shows the gold is
			// left at 75.
			Assert.Contains(FloatingText + ": label \"You do not have enough coins: Wooden Shield costs 500, you have 75.\"", refused);
			Assert.Contains(Shop + "/objLblGold/lblGold: label \"75\"", refused);
			// Selling one shirt raises the gold from 75 to 82, a return of 7. The count of shirt
			// icons drops back to 1.
			Assert.Contains(Shop + "/objLblGold/lblGold: label \"82\"", sold);
			Assert.Equal(1, sold.Split("pnlInventory/icon_shirt_cloth/ImageObject").Length - 1);
		}
	}

	[Fact]
	public void ItemShopListsThePremiumItemsAndBillingGrantsNothing()
	{
		using (GameSession session = new GameSession())
		{
			string output = session.Run(InWorld(
				"click btnOptions", "frames 5", "click btnItemShop", "frames 60", "show",
				"click chkPlatinum", "frames 10", "click btnHandful", "frames 30", "show"));
			string list = Shown(output, 1), bundles = Shown(output, 2);
			Assert.Contains("ItemShop/UIItemShopPanel/shopContainer/pnlShop/objShopItem(Clone)/lblItemName: label \"Healing Draught x10\"", list);
			// Platinum reads 0 both before and after the Handful bundle is picked. The stored
			// account is then checked under `Accounts.Sync`, so the test proves that no platinum
			// was granted anywhere.
			Assert.Contains("ItemShop/UIItemShopPanel/objPlat/lblPlat: label \"0\"", list);
			Assert.Contains("ItemShop/UIItemShopPanel/platContainer/btnHandful/LabelPlat: label \"100\"", bundles);
			Assert.Contains("ItemShop/UIItemShopPanel/objPlat/lblPlat: label \"0\"", bundles);
			lock (Accounts.Sync)
			{
				Assert.Equal(0, Accounts.Find("alice").Platinum);
			}
		}
	}

	[Fact]
	public void BankTakesAnItemAndGivesItBack()
	{
		using (GameSession session = new GameSession())
		{
			string output = session.Run(Merchant("Option2",
				"show",
				"drag pnlInventoryItems/icon_shirt_cloth/ImageObject -550 0", "frames 30", "show",
				"drag pnlBankItems/icon_shirt_cloth/ImageObject 550 0", "frames 30", "show"));
			string opened = Shown(output, 1), banked = Shown(output, 2), back = Shown(output, 3);
			Assert.Contains(Bank + "/pnlInventoryItems/icon_shirt_cloth/ImageObject: button", opened);
			// At first no bank slot is used, out of 40. The drag in one direction moves the shirt
			// into the bank, which raises the count to 1/40. The drag in the other direction gives
			// it back.
			Assert.Contains(Bank + "/objLabelContainer/lblSlots: label \"Slots Used 0/40\"", opened);
			Assert.Contains(Bank + "/pnlBankItems/icon_shirt_cloth/ImageObject: button", banked);
			Assert.DoesNotContain(Bank + "/pnlInventoryItems/icon_shirt_cloth", banked);
			Assert.Contains(Bank + "/objLabelContainer/lblSlots: label \"Slots Used 1/40\"", banked);
			Assert.Contains(Bank + "/pnlInventoryItems/icon_shirt_cloth/ImageObject: button", back);
			Assert.DoesNotContain(Bank + "/pnlBankItems/icon_shirt_cloth", back);
		}
	}

	/// <summary>The social page's area list, the second player's row, then Trade (a trade request waits 15 s after the start).</summary>
	static readonly string[] TradeWithRowan =
	{
		"click btnSocial", "frames 5", "click btnArea", "frames 30", "click tmpSocialItem(Clone)", "frames 150", "click btnTrade", "frames 30",
	};

	[Fact]
	public void TradeWithTheSecondPlayerChangesHands()
	{
		using (GameSession session = new GameSession())
		{
			// The 8 extra slots must match the 8 lines copied in just after. With too few, CopyTo
			// throws ArgumentException. With too many, null entries are left at the end.
			string[] lines = new string[TradeWithRowan.Length + 8];
			TradeWithRowan.CopyTo(lines, 0);
			new[] { "show", "click pnlInventory/item2", "frames 30", "show", "click chkReady", "frames 30", "show", "frames 1" }.CopyTo(lines, TradeWithRowan.Length);
			string output = session.Run(InWorld(lines));
			string opened = Shown(output, 1), offered = Shown(output, 2), done = Shown(output, 3);
			Assert.Contains(Trade + "/lblTradingWith: label \"Rowan\"", opened);
			Assert.Contains(Trade + "/pnlInventory/item2/lblItem: label \"Cloth Shirt\"", opened);
			Assert.Contains(Trade + "/pnlLocalOffer/item2/lblItem: label \"Cloth Shirt\"", offered);
			Assert.DoesNotContain(Trade + "/pnlInventory/item2", offered);
			// The other side's offer shows 15 coins, while this side offers the shirt. Once both
			// sides are ready the trade completes and the trade page closes.
			Assert.Contains(Trade + "/lblRemoteCoins: label \"15\"", offered);
			Assert.Contains("Trade Complete", done);
			Assert.DoesNotContain("TradePage", done);
		}
	}

	[Fact]
	public void CancelledTradeGivesTheOfferBack()
	{
		using (GameSession session = new GameSession())
		{
			// Here the 6 extra slots match the 6 lines copied in. The offer is made and then the
			// trade is backed out of, which brings the cancellation message.
			string[] lines = new string[TradeWithRowan.Length + 6];
			TradeWithRowan.CopyTo(lines, 0);
			new[] { "click pnlInventory/item2", "frames 30", "click TradePage/pnlTrade/btnBack", "frames 30", "show", "frames 1" }.CopyTo(lines, TradeWithRowan.Length);
			string output = session.Run(InWorld(lines));
			string cancelled = Shown(output, 1);
			Assert.Contains("The trade with Rowan was cancelled.", cancelled);
			Assert.DoesNotContain("TradePage", cancelled);
		}
	}

	[Fact]
	public void MailWithTwoItemsListsThemArrivesOpensAndGivesThem()
	{
		using (GameSession session = new GameSession())
		{
			// The first send has only a subject, so it is refused for lack of a recipient and no
			// confirm panel opens. The second send has a recipient, a body and two attachments,
			// the shirt and a ring picked under the Other tab.
			string output = session.Run(Merchant("Option3",
				"click btnWriteMail", "frames 30",
				"type inptSubject Nobody", "click btnSendMessage", "frames 30", "show",
				"type inptSendTo Alda", "type inptSubject A shirt for you", "type inptBody Keep it safe.",
				"click chkItemsAttached", "frames 10",
				"drag ItemTransferBox/pnlInventory/icon_shirt_cloth/ImageObject -440 0", "frames 5",
				"click ItemTransferBox/chkOther", "frames 5", "drag ItemTransferBox/pnlInventory/icon_ring_copper/ImageObject -440 0", "frames 5",
				"click ItemTransferBox/btnOk", "frames 5",
				"click btnSendMessage", "frames 30", "show",
				"click UI_MailConfirmPanel/chkItemsAttached", "frames 10", "click ConfirmItemBox/pnlMailInventory/icon_ring_copper/ImageObject", "frames 10", "show",
				"click UI_MailConfirmPanel/btnOk", "frames 60", "show",
				"click mailStubID1/chkItemBack", "frames 5", "click mailStubID1/btnOpen", "frames 30", "show",
				"click btnTake", "frames 30", "show"));
			string noRecipient = Shown(output, 1), confirm = Shown(output, 2), attached = Shown(output, 3), inbox = Shown(output, 4), opened = Shown(output, 5), taken = Shown(output, 6);
			Assert.Contains(FloatingText + ": label \"Please enter the name of the player to send the letter to.\"", noRecipient);
			Assert.DoesNotContain("UI_MailConfirm", noRecipient);
			Assert.Contains("UI_MailConfirm/UI_MailConfirmPanel/lblName: label \"Alda\"", confirm);
			// The postage comes to 3 with two items attached. Clicking the ring on the confirm
			// panel opens its item popup, titled Copper Ring.
			Assert.Contains("UI_MailConfirm/UI_MailConfirmPanel/lblPostageCost: label \"3\"", confirm);
			Assert.Contains("UI_MailConfirm/UI_MailConfirmPanel/chkItemsAttached: toggle on", confirm);
			Assert.Contains("UI_MailConfirm/UI_MailConfirmPanel/ConfirmItemBox/pnlMailInventory/icon_shirt_cloth/ImageObject: button", attached);
			Assert.Contains("UI_MailConfirm/UI_MailConfirmPanel/ConfirmItemBox/pnlPopup/lblTitle: label \"Copper Ring\"", attached);
			Assert.Contains("UI_MailInbox/pnlInbox/pnlInboxItems/objInboxContents/mailStubID1/lblSubject: label \"A shirt for you\"", inbox);
			Assert.Contains("UI_MailOpen/pnlOpenMail/pnlMessage/lblMessage: label \"Keep it safe.\"", opened);
			Assert.Contains("UI_MailOpen/pnlOpenMail/pnlAttachedInvent/icon_shirt_cloth/ImageObject: button", opened);
			Assert.Contains("UI_MailOpen/pnlOpenMail/btnTake: button", opened);
			// After Take, neither the attached shirt nor the Take button is shown any more.
			Assert.DoesNotContain("pnlAttachedInvent/icon_shirt_cloth", taken);
			Assert.DoesNotContain("btnTake", taken);
		}
	}

	[Fact]
	public void SupportRequestIsAnswered()
	{
		using (GameSession session = new GameSession())
		{
			string output = session.Run(InWorld(
				"click btnOptions", "frames 5", "click btnSupport", "frames 30",
				"type lblSubject Lost my sword", "type lblMain I dropped it in the river.", "click btnSend", "frames 30", "show"));
			// The request is numbered #1 because it is the only one sent in this fresh session.
			// The reply repeats the subject and the account's e-mail address.
			Assert.Contains(Alert + "/Title: label \"Support request #1\"", output);
			Assert.Contains("Your request \"Lost my sword\" has been", output);
			Assert.Contains("alice@example.com", output);
		}
	}
}
