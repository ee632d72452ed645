using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using StandInServer;
using Xunit;

/// <summary>
/// In the world, after signing in and entering it with a warrior standing at the start point of zone 1,
/// where the stand-in keeps a wolf (on screen at 783 311) and a boar (at 192 340): the zone with its
/// characters, movement, targeting and combat, death and respawn, the HUD, chat, sound and music.
/// </summary>
public class WorldTests
{
	const string Hud = "Hud/Hud Camera/Anchor/pnlHud";
	const string Mobs = "GameController/Game Objects/Mobs and Players";
	const string Chat = "Switch/Switch Camera/Anchor/pnlChatHistory/chatRoot/pnlClippedChatWindow/txtClippedChat";

	/// <summary>An account on the stand-in with a level 1 warrior on world 2 at the start point of zone 1.</summary>
	static void NewPlayer(string account, string character)
	{
		lock (Accounts.Sync)
		{
			Account a = Accounts.Create(account, RegistrationType.Normal, Accounts.Hash("secret1"), null);
			Character c = new Character { WorldId = 2, Owner = a, Name = character, Race = 1, Face = 1, Hair = 1, Scale = 1f, Gender = 1, Class = 1 };
			c.SetUpNew(1, 0f, 0f, 0f);
			Accounts.AddCharacter(c);
		}
	}

	/// <summary>The part of the output after the n-th "show" of the lines (0 the first).</summary>
	static string Shown(string output, int n)
	{
		string[] parts = output.Split("\n\n");
		return n < parts.Length ? parts[n] : string.Empty;
	}

	[Fact]
	public void ZoneStandsWithThePlayerAndTwoMobs()
	{
		using (GameSession session = new GameSession())
		{
			NewPlayer("alice", "Bran");
			string screen = session.Run(GameSession.SignedIn("alice", "show"));
			Assert.Contains(Mobs + "/Wolf (1)/floatyLabelTemplate(Clone)/lblOverhead: label \"Wolf (1)\"", screen);
			Assert.Contains(Mobs + "/Boar (2)/floatyLabelTemplate(Clone)/lblOverhead: label \"Boar (5)\"", screen);
			Assert.Contains(Hud + "/playerStatusRoot/pbHealth: bar 1.00", screen);
			Assert.DoesNotContain("LoadingScreen", screen);
		}
	}

	[Fact]
	public async Task MovementReachesTheOtherPlayers()
	{
		using (GameSession session = new GameSession())
		{
			NewPlayer("alice", "Bran");
			NewPlayer("maeve", "Maeve");
			// Bran walks 5 steps ahead and stands; Maeve comes in after, taps where he stands and steps aside;
			// then he walks back to the start point and taps Rowan.
			Task<string> walker = Task.Run(() => session.Run(GameSession.SignedIn("alice", "key w 30", "frames 1200",
				"key s 30", "frames 10", "point 335 330", "click clickableLayer", "frames 5", "show")));
			for (int i = 0; i < 600 && !Regex.IsMatch(session.ServerLog, "Bran at \\S+ [4-9]\\."); ++i)
			{
				await Task.Delay(100);
			}
			string watched = session.RunAnother(GameSession.SignedIn("maeve", "point 512 352", "click clickableLayer", "frames 5", "show", "key d 20", "frames 10"));
			string walked = await walker;
			Assert.Contains(Mobs + "/Bran (1)/floatyLabelTemplate(Clone)/lblOverhead: label \"Bran\"", watched);
			Assert.Contains(Hud + "/npcStatusRoot/lblNPCHealth: label \"Bran (1)\"", watched);
			Assert.Matches("Maeve at [1-9]\\.", session.ServerLog);
			Assert.Contains(Hud + "/npcStatusRoot/lblNPCHealth: label \"Rowan (1)\"", walked);
		}
	}

	[Fact]
	public void SkillAndBlowsBringTheWolfDownAndItsBleedingRunsOut()
	{
		using (GameSession session = new GameSession())
		{
			NewPlayer("alice", "Bran");
			string output = session.Run(GameSession.SignedIn("alice",
				"point 783 311", "click clickableLayer", "frames 5", "show",
				"click btnAttack", "frames 60", "click skill_rend/ImageObject", "frames 15", "show",
				"frames 120", "show",
				"frames 300", "show"));
			Assert.Contains(Hud + "/npcStatusRoot/lblNPCHealth: label \"Wolf (1)\"", Shown(output, 0));
			Assert.Contains(Hud + "/npcStatusRoot/pbNPCHealth: bar 1.00", Shown(output, 0));
			Assert.Contains(Hud + "/objTargetStatusEffectGrid/status_icon_Bleeding/ImageObject: button", Shown(output, 1));
			Assert.Matches("pbNPCHealth: bar 0\\.[0-8]", Shown(output, 1));
			Assert.DoesNotContain("status_icon_Bleeding", Shown(output, 2));
			Assert.DoesNotContain("Wolf (1)", Shown(output, 3));
		}
	}

	[Fact]
	public void TheBoarKillsThePlayerWhoRisesAtTheLeystone()
	{
		using (GameSession session = new GameSession())
		{
			NewPlayer("alice", "Bran");
			string output = session.Run(GameSession.SignedIn("alice",
				"point 192 340", "click clickableLayer", "frames 5", "click skill_rend/ImageObject", "frames 240", "show",
				"click btnResWithItem", "frames 10", "show", "click CancelButton", "frames 10",
				"click btnResWithLeystone", "frames 30", "show"));
			// Rend made him walk round Rowan to the boar and went out once in reach
			Assert.Contains("Bran uses skill 1 on Boar", session.ServerLog);
			Assert.Contains(Hud + "/playerStatusRoot/pbHealth: bar 0.00", Shown(output, 0));
			Assert.Contains(Hud + "/objResPopup(Clone)/lblTitle: label \"You have died.\"", Shown(output, 0));
			// no scroll to revive with: the HUD's confirm popup offers the item shop
			Assert.Contains("pnlConfirmPopup(Clone)/Text: label \"You do not have a Ficus Scroll.\\nGo to the item shop?\"", Shown(output, 1));
			Assert.Contains(Hud + "/playerStatusRoot/pbHealth: bar 0.50", Shown(output, 2));
			Assert.DoesNotContain("objResPopup", Shown(output, 2));
		}
	}

	[Fact]
	public void HudShowsHealthTheSkillOnTheHotBarAndTheLevelUp()
	{
		using (GameSession session = new GameSession())
		{
			NewPlayer("alice", "Bran");
			string output = session.Run(GameSession.SignedIn("alice", "show",
				"point 783 311", "click clickableLayer", "frames 5", "click skill_rend/ImageObject", "frames 420", "show"));
			Assert.Contains(Hud + "/playerStatusRoot/pbHealth: bar 1.00", Shown(output, 0));
			Assert.Contains(Hud + "/skill_rend/ImageObject: button", Shown(output, 0));
			// the skill cost 5 of the warrior's 70 energy
			Assert.Contains(Hud + "/playerStatusRoot/pbEnergy: bar 0.93", Shown(output, 1));
			Assert.Contains(Hud + "/pnlLevel/objNotifyLevel/lblNotifyLevel: label \"Level up!\"", Shown(output, 1));
			Assert.DoesNotContain("Wolf (1)", Shown(output, 1));
		}
	}

	[Fact]
	public void ChatLinesGoOutAndComeBackOnTheirChannel()
	{
		using (GameSession session = new GameSession())
		{
			NewPlayer("alice", "Bran");
			string output = session.Run(GameSession.SignedIn("alice",
				"click btnChat", "frames 3", "click btnChatSay", "frames 3",
				"type chatInput Hello there", "frames 20",
				"type chatInput \"\"", "frames 20",
				"type chatInput s Is anyone about in the village tonight, or are all of you out hunting wolves", "frames 20",
				"show"));
			string line = Array.Find(output.Split('\n'), l => l.StartsWith(Chat));
			Assert.NotNull(line);
			// said on the local channel, then shouted to the zone, wrapped in the width of the chat box
			Assert.Equal(Chat + ": label \"Bran says: Hello there\\nBran shouts: Is anyone about in the\\nvillage tonight, or are all of you out\\nhunting wolves\"", line);
		}
	}

	[Fact]
	public void MusicPlaysAndTheWolfDiesWithItsSound()
	{
		using (GameSession session = new GameSession())
		{
			NewPlayer("alice", "Bran");
			string output = session.Run(GameSession.SignedIn("alice", "sounds",
				"point 783 311", "click clickableLayer", "frames 5", "click btnAttack", "frames 400", "sounds"));
			Assert.Contains("ControllerObject: sound \"music_village\" loop", Shown(output, 0));
			Assert.Contains(Mobs + "/Wolf (1): sound \"die_beast\"", Shown(output, 1));
			Assert.DoesNotContain("sound \"new\"", Shown(output, 1));
		}
		}
}
