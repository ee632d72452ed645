using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using StandInServer;
using Xunit;

/// <summary>
/// The player's own pages, opened from the HUD of a guest's new character in the world: inventory, character,
/// skills and abilities, quests, map and waypoints, emotes, game options, help and the tutorial.
/// </summary>
public class PlayerPageTests
{
	/// <summary>Plays as a guest, enters the world with the suggested new character, then types the lines; gives what the client printed.</summary>
	static string InTheWorld(params string[] lines)
	{
		return InTheWorld(session => { }, lines);
	}

	/// <summary>The same, then checks the stand-in's side before it stops.</summary>
	static string InTheWorld(Action<GameSession> check, params string[] lines)
	{
		List<string> all = new List<string> {
			"frames 90",
			"click UIMainMenu/TouchPanel/btnTouch",
			"frames 120",
			"click UICharacterCreate/UICharacterCreatePanel/SummaryPage/pnlRightSummary/btnEnterGame",
			"frames 300",
		};
		all.AddRange(lines);
		using (GameSession session = new GameSession())
		{
			string output = session.Run(all.ToArray());
			check(session);
			return output;
		}
	}

	/// <summary>The part of the output after the n-th "show" (0 the first), up to the next.</summary>
	static string Shown(string output, int n)
	{
		string[] parts = output.Split(new[] { "\n\n" }, System.StringSplitOptions.None);
		return parts[n];
	}

	[Fact]
	public void InventoryEquipsFiltersUnequipsAndDeletes()
	{
		// A tap on an item in the grid opens its popup and equips nothing; its Equip does.
		// The worn ring (inventory id 3) dragged a few pixels stays on its finger and opens its popup, which follows a drag;
		// dragged onto the other hand's first ring slot it goes there.
		string output = InTheWorld(session => Assert.Matches(@"equip 3 slot 8\n(?![\s\S]*slot 9)[\s\S]*equip 3 slot 10\n", session.ServerLog),
			"click btnOptions", "frames 10", "click btnInventory", "frames 30",
			"click InventoryPage/pnlInventory/icon_shirt_cloth/ImageObject", "frames 30", "show", "click btnEquip", "frames 30", "show",
			"click btnWeapons", "frames 5", "show",
			"click InventoryPage/EquipmentAnchor/icon_shirt_cloth/ImageObject", "frames 5", "show",
			"click btnUnequip", "frames 30", "click btnArmour", "frames 5", "show",
			"click InventoryPage/pnlInventory/icon_shirt_cloth/ImageObject", "frames 30", "click btnEquip", "frames 30",
			"click InventoryPage/EquipmentAnchor/icon_shirt_cloth/ImageObject", "frames 5", "click btnDrop", "frames 5",
			"click btnYes", "frames 30", "show",
			"click btnOther", "frames 5", "click InventoryPage/pnlInventory/icon_ring_copper/ImageObject", "frames 30", "click btnEquip", "frames 30",
			"click btnJewelry", "frames 5", "drag InventoryPage/EquipmentAnchor/icon_ring_copper/ImageObject 6 3", "frames 30",
			"drag pnlPopup/SlicedSprite (popup) 100 50", "frames 5", "show", "drag InventoryPage/EquipmentAnchor/icon_ring_copper/ImageObject 400 0", "frames 30");
		string tapped = Shown(output, 0), equipped = Shown(output, 1), weapons = Shown(output, 2), popup = Shown(output, 3), unequipped = Shown(output, 4), deleted = Shown(output, 5);
		Assert.Contains("pnlPopup/lblTitle: label \"Cloth Shirt\"", tapped);
		Assert.Contains("pnlPopup/btnEquip: button", tapped);
		Assert.DoesNotContain("EquipmentAnchor/icon_shirt_cloth", tapped);
		Assert.Contains("InventoryPage/EquipmentAnchor/icon_shirt_cloth/ImageObject: button", equipped);
		Assert.DoesNotContain("pnlInventory/icon_shirt_cloth", equipped);
		Assert.Contains("InventoryPage/pnlInventory/icon_sword_rusty/ImageObject: button", weapons);
		Assert.Contains("pnlPopup/lblTitle: label \"Cloth Shirt\"", popup);
		Assert.Contains("pnlPopup/btnUnequip: button", popup);
		Assert.Contains("InventoryPage/pnlInventory/icon_shirt_cloth/ImageObject: button", unequipped);
		Assert.DoesNotContain("icon_shirt_cloth", deleted);
		Assert.Contains("pnlPopup/lblTitle: label \"Copper Ring\"", Shown(output, 6));
	}

	[Fact]
	public void CharacterPageSpendsAttributePointsAndKeepsTheNumberBoxInRange()
	{
		string output = InTheWorld(
			"click btnOptions", "frames 10", "click btnInventory", "frames 30",
			"click InventoryPage/pnlInventory/icon_shirt_cloth/ImageObject", "frames 30", "click btnEquip", "frames 30", "click InventoryPage/pnlMainButton/btnBack", "frames 10",
			"click btnOptions", "frames 10", "click btnStats", "frames 30", "show",
			"click btnStrNum", "frames 2", "type pnlNumBox/pageContainer/txtNumItems 9", "frames 2", "show",
			"click pnlNumBox/pageContainer/btnOK", "frames 2", "click btnCommit", "frames 30", "show",
			"click btnStrPlus");
		string before = Shown(output, 0), box = Shown(output, 1), after = Shown(output, 2);
		Assert.Contains("lblAttributePoints: label \"3\"", before);
		Assert.Matches("StatsPage/pnlMain/LeftPanel/lblName: label \"\\w+\"", before);
		Assert.Contains("lblArmour: label \"Armour: 2\"", before);
		Assert.Contains("lblEquipedWeight: label \"Equipped\\nWeight: 1\"", before);
		int strength = int.Parse(Regex.Match(before, "lblStrVal: label \"(\\d+)\"").Groups[1].Value);
		Assert.Contains("pnlNumBox/pageContainer/txtNumItems: input \"3\"", box);
		Assert.Contains("lblAttributePoints: label \"0\"", after);
		Assert.Contains("lblStrVal: label \"" + (strength + 3) + "\"", after);
		Assert.Contains("not found: btnStrPlus", output);
	}

	[Fact]
	public void SkillIsUpgradedGoesOnTheHotBarAndAnItemIsUsed()
	{
		string output = InTheWorld(
			"click btnOptions", "frames 10", "click btnSkills", "frames 30",
			"click SkillsPage/pnlMain/pnlScrolling/skill_Rend/skill_rend/ImageObject", "frames 5", "show",
			"click btnUpgrade", "frames 5", "click btnYes", "frames 30", "show",
			"click btnEquip", "frames 10", "show",
			"click SkillsPage/pnlLeft/skill_rend/ImageObject", "frames 10", "show", "drag SkillsPage/pnlLeft/skill_rend/ImageObject 300 0", "frames 10",
			"click SkillsPage/pnlMain/btnItems", "frames 10", "show", "click icon_potion_healing/ImageObject", "frames 5",
			"click btnEquip", "frames 10", "click SkillsPage/pnlMain/btnBack", "frames 10",
			"click Hud/Hud Camera/Anchor/pnlHud/icon_potion_healing/ImageObject", "frames 30",
			"click Hud/Hud Camera/Anchor/pnlHud/icon_potion_healing/ImageObject", "frames 30", "show",
			"click btnOptions", "frames 10", "click btnInventory", "frames 30", "click btnOther", "frames 5", "show");
		Assert.Contains("pnlSkillPopup/lblTitle: label \"Rend\"", Shown(output, 0));
		Assert.Contains("pnlSkillPopup/btnUpgrade: button", Shown(output, 0));
		Assert.Contains("pnlScrolling/skill_Rend/labelContainer/labelObject: label \"Rend\\n1/2\"", Shown(output, 0));
		// level 1 (the second) of TextFiles/skills_list costs 6 energy
		Assert.Contains("lblSkillPoints: label \"Skill Points\\n: 0\"", Shown(output, 1));
		Assert.Contains("Energy Cost: 6", Shown(output, 1));
		Assert.Contains("pnlScrolling/skill_Rend/labelContainer/labelObject: label \"Rend\\n2/2\"", Shown(output, 1));
		Assert.DoesNotContain("btnUpgrade", Shown(output, 1));
		Assert.Contains("SkillsPage/pnlLeft/skill_rend/ImageObject: button", Shown(output, 2));
		// a tap on the hot-bar skill opens its popup and leaves it there; a drag off the hot bar takes it off
		Assert.Contains("SkillsPage/pnlLeft/skill_rend/ImageObject: button", Shown(output, 3));
		Assert.Contains("pnlSkillPopup/lblTitle: label \"Rend\"", Shown(output, 3));
		Assert.Contains("pnlScrolling/item_Healing Draught/labelContainer/labelObject: label \"Healing Draught\\n5\"", Shown(output, 4));
		// a second tap while the draught recharges uses none
		Assert.Contains("pnlHud/icon_potion_healing/NumberObject: label \"4\"", Shown(output, 5));
		Assert.DoesNotContain("skill_rend", Shown(output, 5));
		Assert.Contains("InventoryPage/pnlInventory/icon_potion_healing/NumberObject: label \"4\"", Shown(output, 6));
	}

	[Fact]
	public void AbilitiesAndQuestJournalShowTheCharactersOwn()
	{
		string output = InTheWorld(
			"click btnOptions", "frames 10", "click btnAbilities", "frames 30", "show",
			"click AbilityPage/btnBack", "frames 10", "click btnOptions", "frames 10", "click btnQuests", "frames 30", "show");
		Assert.Contains("ability Swordsmanship/lblLeft: label \"Swordsmanship\"", Shown(output, 0));
		string journal = Shown(output, 1);
		Assert.Contains("QuestPage/pnlRight/lblTitle: label \"A Troubled Village\"", journal);
		Assert.Contains("lblStage: label \"Kill 5 wolves\"", journal);
	}

	/// <summary>Taps the merchant standing to the left of the start point and talks to him.</summary>
	static readonly string[] TalkToTheMerchant = { "point 81 186", "click clickableLayer", "frames 5", "click btnTalk", "frames 30" };

	[Fact]
	public void MerchantsQuestIsTakenAndItsFirstStageDone()
	{
		List<string> lines = new List<string>(TalkToTheMerchant) { "click Option5", "frames 5", "click Option1", "frames 30", "click btnTalk", "frames 30", "show" };
		lines.AddRange(new[] { "click Option5", "frames 30", "click btnOptions", "frames 10", "click btnQuests", "frames 30",
			"click QuestPage/pnlLeft/Lost Supplies", "frames 5", "show" });
		string output = InTheWorld(lines.ToArray());
		Assert.Contains("pnlConversation/Option5/lbl: label \"I found your crate.\"", Shown(output, 0));
		string journal = Shown(output, 1);
		Assert.Contains("QuestPage/pnlRight/lblTitle: label \"Lost Supplies\"", journal);
		Assert.Contains("stageTemplate(Clone): toggle on\nQuestPage/pnlRight/stageTemplate(Clone)/lblStage: label \"Find the lost crate\"", journal);
		Assert.Contains("stageTemplate(Clone): toggle off\nQuestPage/pnlRight/stageTemplate(Clone)/lblStage: label \"Bring the crate to the merchant\"", journal);
	}

	[Fact]
	public void MerchantTeachesAnAbility()
	{
		List<string> lines = new List<string>(TalkToTheMerchant) { "click Option6", "frames 5", "click Option1", "frames 30",
			"click btnOptions", "frames 10", "click btnAbilities", "frames 30", "show" };
		Assert.Contains("AbilityPage/pnlScrolling/ability Herbalism/lblRight: label \"1/10\"", InTheWorld(lines.ToArray()));
	}

	[Fact]
	public void MapShowsTheStonesAndTravelsToOne()
	{
		// The player's next reported position is East Gate's (stone 2 of the stand-in); at East Gate and then at
		// Village Square (0, 0) the player stands on the ground.
		string output = InTheWorld(session => {
				Assert.Matches(@"teleport (\w+) to point 2 [\s\S]*\] \1 at 40\.0 25\.0", session.ServerLog);
				Assert.Matches(@"CorrectPlayerData \(40\.0, -?0\.\d, 25\.0\)[\s\S]*CorrectPlayerData \(0\.0, -?0\.\d, 0\.0\)", session.EngineLog);
			},
			"click btnOptions", "frames 10", "click btnMap", "frames 30", "show",
			"click btnWaypointTR(Clone)", "frames 5", "show",
			"click pnlConfirmPopup(Clone)/OkButton", "frames 200", "show",
			"click btnOptions", "frames 10", "click btnMap", "frames 30",
			"click btnWaypointT(Clone)", "frames 5", "click pnlConfirmPopup(Clone)/OkButton", "frames 200");
		Assert.Contains("btnWaypointT(Clone)/Background/Label: label \"Village Square\"", Shown(output, 0));
		Assert.Contains("btnWaypointTR(Clone)/Background/Label: label \"East Gate\"", Shown(output, 0));
		Assert.Contains("label \"Do you want to fast-travel to East Gate?\"", Shown(output, 1));
		Assert.DoesNotContain("MapScreen", Shown(output, 2));
	}

	[Fact]
	public void GameOptionIsKept()
	{
		string output = InTheWorld(
			"click btnOptions", "frames 10", "click btnGameOptions", "frames 30", "show",
			"click cbShowNames", "frames 5", "click GameOptionsPanel/MainButtons/btnBack", "frames 10",
			"click btnOptions", "frames 10", "click btnGameOptions", "frames 30", "show");
		Assert.Contains("MenuGameplay/cbShowNames: toggle on", Shown(output, 0));
		Assert.Contains("MenuGameplay/cbShowNames: toggle off", Shown(output, 1));
	}

	[Fact]
	public void HelpShowsItsTopics()
	{
		string output = InTheWorld(
			"click btnOptions", "frames 10", "click btnHelp", "frames 30", "show",
			"click btnHelpTopic2", "frames 2", "show");
		Assert.Contains("HelpPage/pnlRight/lblTitle: label \"Moving\"", Shown(output, 0));
		Assert.Contains("HelpPage/pnlLeft/btnHelpTopic1/lblText: label \"Moving\"", Shown(output, 0));
		Assert.Contains("HelpPage/pnlLeft/btnHelpTopic2/lblText: label \"Fighting\"", Shown(output, 0));
		Assert.Contains("HelpPage/pnlLeft/btnHelpTopic3/lblText: label \"Items\"", Shown(output, 0));
		Assert.Contains("HelpPage/pnlRight/lblTitle: label \"Fighting\"", Shown(output, 1));
		Assert.Contains("HelpPage/pnlLeft/btnHelpTopic2: toggle on", Shown(output, 1));
	}

	[Fact]
	public async Task ExamineShowsTheOtherPlayersEquipment()
	{
		using (GameSession session = new GameSession())
		{
			Character maeve;
			lock (Accounts.Sync)
			{
				NewPlayer("alice", "Bran");
				maeve = NewPlayer("maeve", "Maeve");
				Belongings worn = WorldServer.BelongingsOf(maeve);
				PackItem sword = worn.Inventory.Find(i => i.TemplateId == 100);
				worn.Inventory.Remove(sword);
				worn.Equipment[0] = sword;
			}
			// Maeve walks a few steps ahead of the start point and waits; Bran taps her, then inspects her.
			Task<string> other = Task.Run(() => session.RunAnother(GameSession.SignedIn("maeve", "key w 30", "frames 700")));
			string output = session.Run(GameSession.SignedIn("alice", "frames 330", "point 512 352", "click clickableLayer", "frames 5",
				"click btnInspect", "frames 30", "show"));
			await other;
			Assert.Contains("ExamineHUD/pnlRight/lblName: label \"Maeve\"", output);
			Assert.Contains("ExamineHUD/pnlRight/lblLevel: label \"1\"", output);
			Assert.Contains("ExamineHUD/pnlLeft/icon_sword_rusty/ImageObject: button", output);
		}
	}

	[Fact]
	public void StackIsSplitWithTheNumberBox()
	{
		// The split of the first commit is the letter's attachment box (ItemTransferBox): a stack dragged to the letter asks how many.
		string output = InTheWorld(
			"point 81 186", "click clickableLayer", "frames 5", "click btnTalk", "frames 30", "click Option3", "frames 30",
			"click btnWriteMail", "frames 30", "click chkItemsAttached", "frames 10", "click chkOther", "frames 5",
			"drag ItemTransferBox/pnlInventory/icon_potion_healing/ImageObject -440 0", "frames 5", "show",
			"type pnlNumBoxItem/pageContainer/txtNumItems 2", "click pnlNumBoxItem/pageContainer/btnOK", "frames 5", "show");
		Assert.Contains("pnlNumBoxItem/pageContainer/lblDescription: label \"Select number of items\"", Shown(output, 0));
		Assert.Contains("ItemTransferBox/pnlInventory/icon_potion_healing/NumberObject: label \"3\"", Shown(output, 1));
		Assert.Contains("ItemTransferBox/pnlMailInventory/icon_potion_healing/NumberObject: label \"2\"", Shown(output, 1));
	}

	[Fact]
	public void EmotePageSendsAnEmoteAndCloses()
	{
		// The emote itself is the model's animation, which nothing lists: the stand-in plays it to the zone; the page closes.
		string output = InTheWorld(session => Assert.Contains(" plays emote 10", session.ServerLog),
			"click btnEmotes", "frames 10", "show", "click btnWave", "frames 30", "show");
		Assert.Contains("pnlEmotes/btnWave/lbl: label \"Wave\"", Shown(output, 0));
		Assert.Contains("pnlEmotes/btnTapDance/lbl: label \"Tap Dance\"", Shown(output, 0));
		Assert.DoesNotContain("pnlEmotes", Shown(output, 1));
		Assert.Contains("pnlLeftMenu/btnEmotes: toggle off", Shown(output, 1));
	}

	[Fact]
	public void TutorialsFirstStagePointsTheWay()
	{
		// A new character is taken through tutorial 1 of text.db: its first stage (level above 0) shows a pointing hand on the HUD.
		string output = InTheWorld("images");
		Assert.Contains("Hud/Tutorial_Textures/popups/tutorial_hand_right_down: image \"tutorial_hand_right_down\"", output);
	}

	/// <summary>An account on the stand-in with a level 1 warrior on world 2 at the start point of zone 1.</summary>
	static Character NewPlayer(string account, string character)
	{
		Account a = Accounts.Create(account, RegistrationType.Normal, Accounts.Hash("secret1"), null);
		Character c = new Character { WorldId = 2, Owner = a, Name = character, Race = 1, Face = 1, Hair = 1, Scale = 1f, Gender = 1, Class = 1 };
		c.SetUpNew(1, 0f, 0f, 0f);
		return Accounts.AddCharacter(c);
	}
}
