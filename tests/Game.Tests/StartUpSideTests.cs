/*
 * Runs start-up scenarios through GameSession, with the platform and some paths chosen by
 * environment variables. Each test instance has its own temp folder: the constructor creates it
 * with an obb folder and a source folder of three small files, and Dispose removes it. MakeZip
 * packs the source files into an expansion file in obb. RunOnAndroid points the session at both
 * folders for the length of one Run only. The world tests sign in through EnterTheWorld, and
 * several tests run more than one script in the same session to see what lasts over a restart.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using StandInServer;
using Xunit;

/// <summary>
/// The start-up side through the start: the Android expansion file and its patch, pausing and resuming,
/// the restart after a graphics change, options kept over a restart, the inactivity time-out, keyboards and ads in the world.
/// </summary>
public class StartUpSideTests : IDisposable
{
	/// <summary>
	/// The "N" format gives 32 hex digits without dashes, so each test instance gets its own
	/// folder.
	/// </summary>
	readonly string m_dir = Path.Combine(Path.GetTempPath(), "game-test-obb-" + Guid.NewGuid().ToString("N"));

	public StartUpSideTests()
	{
		// obb is where the Android runs look for expansion files; source is what MakeZip packs and
		// what the download test fetches.
		Directory.CreateDirectory(Path.Combine(m_dir, "obb"));
		Directory.CreateDirectory(Path.Combine(m_dir, "source"));
		File.WriteAllText(Path.Combine(m_dir, "source", "text.db"), "tables");
		File.WriteAllText(Path.Combine(m_dir, "source", "GameObject_chest.unity3d"), "chest");
		File.WriteAllText(Path.Combine(m_dir, "source", "Texture2D_chest.unity3d"), "chest texture");
	}

	/// <summary>The lines of an Android run that looks at the screen after each of the given frames.</summary>
	static string[] WatchFrames(int count)
	{
		// Repeat yields the same two-line array count times and SelectMany flattens them, so
		// WatchFrames(2) is frames 1, show, frames 1, show.
		return Enumerable.Repeat(new[] { "frames 1", "show" }, count).SelectMany(l => l).ToArray();
	}

	string RunOnAndroid(GameSession session, params string[] lines)
	{
		// These variables belong to the whole process, so the finally block clears them even when
		// Run throws, and later runs are not left on Android.
		Environment.SetEnvironmentVariable("UNITY_PLATFORM", "Android");
		Environment.SetEnvironmentVariable("OBB_DIR", Path.Combine(m_dir, "obb"));
		Environment.SetEnvironmentVariable("OBB_SOURCE_DIR", Path.Combine(m_dir, "source"));
		try
		{
			return session.Run(lines);
		}
		finally
		{
			Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
			Environment.SetEnvironmentVariable("OBB_DIR", null);
			Environment.SetEnvironmentVariable("OBB_SOURCE_DIR", null);
		}
	}

	void MakeZip(string name)
	{
		// Create mode opens the file with FileMode.CreateNew, so packing the same name twice
		// throws.
		using (ZipArchive zip = ZipFile.Open(Path.Combine(m_dir, "obb", name), ZipArchiveMode.Create))
		{
			foreach (string file in Directory.GetFiles(Path.Combine(m_dir, "source")))
			{
				// Only the top-level files of source are packed, each one as a flat entry under
				// assets/.
				zip.CreateEntryFromFile(file, "assets/" + Path.GetFileName(file));
			}
		}
	}

	[Fact]
	public void AndroidDownloadsTheExpansionFileThenUnpacksIt()
	{
		using (GameSession session = new GameSession())
		{
			// a server without the file ends the download with none
			Directory.Move(Path.Combine(m_dir, "source"), Path.Combine(m_dir, "kept"));
			// With source moved away, the download still reports it finished, but no main.obb is
			// written; moving the folder back lets the second run fetch it.
			string screen = RunOnAndroid(session, "frames 30", "show", "touch");
			Assert.Contains("DownloadingScreenTemplate/rootlblTips/lblUpdateDetails: label \"Download\\nfinished.", screen);
			Assert.False(File.Exists(Path.Combine(m_dir, "obb", "main.obb")));
			Directory.Move(Path.Combine(m_dir, "kept"), Path.Combine(m_dir, "source"));

			screen = RunOnAndroid(session, "frames 30", "show", "touch");
			Assert.Contains("DownloadingScreenTemplate/rootlblTips/lblUpdateDetails: label \"Download\\nfinished.", screen);
			Assert.True(File.Exists(Path.Combine(m_dir, "obb", "main.obb")));

			// One show per frame catches the short-lived Installing label; the last show, 60
			// frames later, has to have the main menu.
			screen = RunOnAndroid(session, WatchFrames(45).Concat(new[] { "frames 60", "show" }).ToArray());
			Assert.Contains("lblUpdateDetails: label \"Installing\\nGame: ", screen);
			Assert.Contains("UIMainMenu/UIMainMenuPanel/container/btnSignIn: button", screen);
		}
	}

	[Fact]
	public void PatchExpansionFileIsUnpackedWithThePatchingTips()
	{
		// The main file holds all three source files. Deleting text.db and changing the chest
		// object first means the patch holds only the two chest files, one of them changed.
		MakeZip("main.1.obb");
		File.Delete(Path.Combine(m_dir, "source", "text.db"));
		File.WriteAllText(Path.Combine(m_dir, "source", "GameObject_chest.unity3d"), "chest, patched");
		MakeZip("patch.2.obb");
		using (GameSession session = new GameSession())
		{
			string screen = RunOnAndroid(session, WatchFrames(45).Concat(new[] { "frames 60", "show" }).ToArray());
			Assert.Contains("rootlblTips/lblTips: label \"Installing: the game files are being unpacked on this device.\"", screen);
			Assert.Contains("lblUpdateDetails: label \"Patching\\nGame: ", screen);
			Assert.Contains("UIMainMenu/UIMainMenuPanel/container/btnSignIn: button", screen);
			// the next start unpacks nothing again
			screen = RunOnAndroid(session, WatchFrames(45).Concat(new[] { "frames 60", "show" }).ToArray());
			Assert.DoesNotContain("lblUpdateDetails: label \"Installing", screen);
			Assert.DoesNotContain("lblUpdateDetails: label \"Patching", screen);
			Assert.Contains("UIMainMenu/UIMainMenuPanel/container/btnSignIn: button", screen);
		}
	}

	[Fact]
	public void RestoringTheGraphicsDefaultsClosesTheProgramAndItStartsAgain()
	{
		using (GameSession session = new GameSession())
		{
			session.Run("frames 90", "click btnTouch", "frames 30");	// a guest, so the menu's button opens the options
			// In the same session the second Run finds a guest, whose menu button opens the
			// options. Restore raises a popup whose OK reads Yes.
			string screen = session.Run("frames 90", "click UIMainMenu/UIMainMenuPanel/container/btnSignIn", "frames 30",
				"click MainMenuOptions/UIOptionsPanel/Options/btnGraphics", "frames 30",
				"click MainMenuOptions/UIOptionsPanel/Graphics/btnRestore", "frames 10", "show",
				"click pnlConfirmPopup(Clone)/OkButton", "frames 5", "show");
			Assert.Contains("pnlConfirmPopup(Clone)/OkButton/Label: label \"Yes\"", screen);
			// the restarting screen closes the program: nothing after the popup is shown
			Assert.Single(screen.Split("\n\n", StringSplitOptions.RemoveEmptyEntries));
			// A further Run in the same session starts the program again and reaches the main
			// menu.
			Assert.Contains("UIMainMenu/UIMainMenuPanel/container/btnSignIn: button", session.Run("frames 90", "show"));
		}
	}

	[Fact]
	public void InactivityForTheServersLimitDisconnectsWithItsReason()
	{
		// The limit is set before the session is built and cleared in finally, so other tests do
		// not inherit it.
		Environment.SetEnvironmentVariable("INACTIVITY_LIMIT", "60");
		try
		{
			using (GameSession session = new GameSession())
			{
				// the client reports its idle time once a minute
				string screen = session.Run("frames 90", "click btnTouch", "frames 1950", "show");
				Assert.Contains("pnlConfirmPopup(Clone)/Title: label \"Connection lost\"", screen);
				Assert.Contains("pnlConfirmPopup(Clone)/Text: label \"You have been disconnected for inactivity.\"", screen);
			}
		}
		finally
		{
			Environment.SetEnvironmentVariable("INACTIVITY_LIMIT", null);
		}
	}

	/// <summary>Lines that sign in as a player who has a character and enter the world with it.</summary>
	static string[] EnterTheWorld(params string[] then)
	{
		// The account and character are stored before the lines are returned, so callers call this
		// inside the session's using block, before Run.
		lock (Accounts.Sync)
		{
			Account account = Accounts.Create("alice", RegistrationType.Normal, Accounts.Hash("secret1"), null);
			Character c = new Character { WorldId = 2, Owner = account, Name = "Bran", Race = 1, Face = 1, Hair = 1, SkinColour = 1, HairColour = 1, Scale = 1f, Gender = 1, Class = 1 };
			c.SetUpNew(1, 0f, 0f, 0f);
			Accounts.AddCharacter(c);
		}
		return GameSession.SignedIn("alice", then);
	}

	[Fact]
	public void ChatTypedOnTheDevicesKeyboardGoesIntoTheEntryAndReturnSendsIt()
	{
		using (GameSession session = new GameSession())
		{
			// The device keyboard line fills the selected chat entry for show 0; Enter sends it,
			// and show 1 has the entry empty.
			string screen = session.Run(EnterTheWorld("click btnChat", "frames 5", "click btnChatSay", "frames 5",
				"keyboard hello there", "frames 3", "show", "keyboard Enter", "frames 5", "show"));
			Assert.Contains("Switch/Switch Camera/Anchor/pnlChatHistory/chatRoot/chatInput: input \"hello there\" selected", screen);
			// sent: the entry opens again, empty, for the next line
			Assert.Contains("Switch/Switch Camera/Anchor/pnlChatHistory/chatRoot/chatInput: input \"\"", screen);
		}
	}

	[Fact]
	public void ChatTypedOnTheOnScreenKeyboardGoesIntoTheEntryAndEnterSendsIt()
	{
		using (GameSession session = new GameSession())
		{
			// With cbUseNativeKeyboard turned off, "h" and "i" arrive as separate key lines; the
			// entry prints them as " hi" and stays selected, though empty, after Enter.
			string screen = session.Run(EnterTheWorld("click btnOptions", "frames 5", "click btnGameOptions", "frames 30",
				"click GameOptionsPage/GameOptionsPanel/MenuGameplay/cbUseNativeKeyboard", "frames 5", "show",
				"click GameOptionsPage/GameOptionsPanel/MainButtons/btnBack", "frames 10", "click btnChat", "frames 5", "click btnChatSay", "frames 5",
				"keyboard h", "frames 2", "keyboard i", "frames 2", "show", "keyboard Enter", "frames 5", "show"));
			Assert.Contains("GameOptionsPage/GameOptionsPanel/MenuGameplay/cbUseNativeKeyboard: toggle off", screen);
			Assert.Contains("Switch/Switch Camera/Anchor/pnlChatHistory/chatRoot/chatInput: input \" hi\" selected", screen);
			Assert.Contains("Switch/Switch Camera/Anchor/pnlChatHistory/chatRoot/chatInput: input \"\" selected", screen);
		}
	}

	[Fact]
	public void GoingToTheBackgroundInTheWorldLeavesTheGameAndResumingOpensTheMainMenu()
	{
		using (GameSession session = new GameSession())
		{
			string screen = session.Run(EnterTheWorld("show", "pause", "frames 30", "resume", "frames 150", "show"));
			// The search starts before the output's last two characters, so a separator there is
			// skipped and resumed lands on the blank line before the last show. The text before it
			// is the world, and the text after it is the main menu.
			int resumed = screen.LastIndexOf("\n\n", screen.Length - 2);
			Assert.Contains("Switch/Switch Camera/Anchor/pnlChatToggle/btnChatToggle", screen.Substring(0, resumed));
			Assert.DoesNotContain("Switch/Switch Camera", screen.Substring(resumed));
			Assert.Contains("UIMainMenu/UIMainMenuPanel/container/btnContinue: button", screen.Substring(resumed));
			Assert.DoesNotContain("LoadingScreenTemplate", screen.Substring(resumed));
		}
	}

	[Fact]
	public void OffersOpenTheAdsServiceWhichHasNothing()
	{
		using (GameSession session = new GameSession())
		{
			// Offers opens the ads service, which has nothing, so a popup reports that none are
			// available.
			string screen = session.Run(EnterTheWorld("click btnOptions", "frames 5", "click btnOffers", "frames 30", "show"));
			Assert.Contains("pnlConfirmPopup(Clone)/Title: label \"Offers\"", screen);
			Assert.Contains("pnlConfirmPopup(Clone)/Text: label \"Offers are not available at the moment.\"", screen);
		}
	}

	[Fact]
	public void OptionsChangedInTheWorldAreKeptAfterTheRestartAndApplied()
	{
		const string Page = "GameOptionsPage/GameOptionsPanel/";
		using (GameSession session = new GameSession())
		{
			// music off, its volume down, the on-screen keyboard, then quality Good: applying it closes the program
			string screen = session.Run(EnterTheWorld("sounds", "click btnOptions", "frames 5", "click btnGameOptions", "frames 30",
				"click " + Page + "MainButtons/cbAudio", "frames 5", "click " + Page + "MenuAudio/cbMusicOn", "frames 5",
				"drag " + Page + "MenuAudio/sbMusicVolume/bg -60", "frames 5",
				"click " + Page + "MainButtons/cbGameplay", "frames 5", "click " + Page + "MenuGameplay/cbUseNativeKeyboard", "frames 5",
				"click " + Page + "MainButtons/cbGraphics", "frames 5", "drag " + Page + "MenuGraphics/sbQualitySettings/bg -100", "frames 5",
				"click " + Page + "MenuGraphics/btnApply", "frames 10", "show", "click pnlConfirmPopup(Clone)/OkButton", "frames 5", "show"));
			Assert.Contains("ControllerObject: sound \"music_village\" loop", screen);
			Assert.Contains(Page + "MenuGraphics/lblSelectedQuality: label \"Selected Quality : Good\"", screen);
			Assert.Contains(Page + "MenuGraphics/sbDrawDistance: bar 1.00", screen);
			// the sounds, then the popup: the program closed on its Yes, the last show printed nothing
			Assert.Equal(2, screen.Split("\n\n", StringSplitOptions.RemoveEmptyEntries).Length);

			// SignedIn is used directly because the account and character made by EnterTheWorld
			// are still in the store. This run checks that the music, volume, keyboard and quality
			// settings came back from before the restart.
			screen = session.Run(GameSession.SignedIn("alice", "sounds", "click btnOptions", "frames 5", "click btnGameOptions", "frames 30", "show",
				"click " + Page + "MainButtons/cbAudio", "frames 5", "show", "click " + Page + "MainButtons/cbGraphics", "frames 5", "show",
				"click " + Page + "MainButtons/btnBack", "frames 10", "click btnChat", "frames 5", "click btnChatSay", "frames 5",
				"keyboard h", "frames 2", "keyboard i", "frames 2", "show"));
			// With music turned off, the sounds line prints nothing playing.
			Assert.DoesNotContain("ControllerObject: sound", screen);
			Assert.Contains(Page + "MenuAudio/cbMusicOn: toggle off", screen);
			Assert.Contains(Page + "MenuAudio/sbMusicVolume: bar 0.45", screen);
			Assert.Contains(Page + "MenuGameplay/cbUseNativeKeyboard: toggle off", screen);
			Assert.Contains("chatRoot/chatInput: input \" hi\" selected", screen);
			// the Good profile's draw distance took the place of the Best profile's
			Assert.Contains(Page + "MenuGraphics/lblSelectedQuality: label \"Selected Quality : Good\"", screen);
			Assert.Contains(Page + "MenuGraphics/sbDrawDistance: bar 0.50", screen);
		}
	}

	public void Dispose()
	{
		// The recursive delete removes the zips and source files along with the folder.
		Directory.Delete(m_dir, true);
	}
}
