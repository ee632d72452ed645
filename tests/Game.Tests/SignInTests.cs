using StandInServer;
using Xunit;

/// <summary>
/// The sign-in screens from the main menu: sign in (and a wrong password, an empty field), world
/// select, character create, select and delete, and entering the world.
/// </summary>
public class SignInTests
{
	/// <summary>
	/// Path of the confirm popup's clone: tests look for its Text label to find the server's
	/// message, or check that it is absent to show no popup came up.
	/// </summary>
	const string Alert = "ControllerObject/ControllerOverlaysCamera/ControllerOverlaysAnchor/pnlConfirmPopup(Clone)";
	const string SignInPage = "UISignIn/UISignInPanel";
	const string CreatePage = "UICharacterCreate/UICharacterCreatePanel";
	const string SelectPage = "UICharacterSelect/Panel";
	const string Hud = "Hud/Hud Camera/Anchor/pnlHud";

	/// <summary>An account made on the stand-in, as its createAccount page makes one.</summary>
	static Account NewAccount(string name, string password)
	{
		// The running session's server changes this store (later tests read back created and
		// deleted characters), so every access to it here takes Accounts.Sync.
		lock (Accounts.Sync)
		{
			// The password goes in through Accounts.Hash, in the form the store keeps; the last
			// argument is left null.
			return Accounts.Create(name, RegistrationType.Normal, Accounts.Hash(password), null);
		}
	}

	/// <summary>A level 1 warrior of the account on world 2, standing at the start point.</summary>
	static void NewCharacter(Account account, string name)
	{
		lock (Accounts.Sync)
		{
			// World 2 is the world the client opens on, labelled Highland elsewhere in these
			// tests; Class 1 is what character select prints as Warrior.
			Character c = new Character { WorldId = 2, Owner = account, Name = name, Race = 1, Face = 1, Hair = 1, SkinColour = 1, HairColour = 1, Scale = 1f, Gender = 1, Class = 1 };
			// Set up before AddCharacter, so the character is stored already set up.
			c.SetUpNew(1, 0f, 0f, 0f);
			Accounts.AddCharacter(c);
		}
	}

	/// <summary>The main menu's sign-in button, the user name and password typed, sign in, then frames.</summary>
	static string[] SignIn(string name, string password, params string[] then)
	{
		// For an empty password the typing line becomes a one-frame wait, so the field stays empty
		// and each line keeps its place. For example, SignIn("alice", "", "show") gives the seven
		// lines with "frames 1" fifth, then "show". The 180 frames let the server's reply change
		// the screen before the caller's lines run.
		string[] first =
		{
			"frames 90",
			"click UIMainMenu/UIMainMenuPanel/container/btnSignIn",
			"frames 30",
			"type " + SignInPage + "/inptUsername " + name,
			password.Length > 0 ? "type " + SignInPage + "/inptPassword " + password : "frames 1",
			"click " + SignInPage + "/btnSignIn",
			"frames 180",
		};
		// With no extra lines the result is just the seven sign-in lines.
		string[] lines = new string[first.Length + then.Length];
		first.CopyTo(lines, 0);
		then.CopyTo(lines, first.Length);
		return lines;
	}

	[Fact]
	public void SignInOpensCharacterCreateForANewAccount()
	{
		using (GameSession session = new GameSession())
		{
			NewAccount("alice", "secret1");
			// A new account has no character, so sign-in goes straight to character create on the
			// default world, whose server button reads Highland.
			string screen = session.Run(SignIn("alice", "secret1", "show"));
			Assert.Contains(CreatePage + "/lblTitle: label \"Create Character\"", screen);
			Assert.Contains(CreatePage + "/SummaryPage/pnlRightSummary/btnServer/lbl: label \"Highland\"", screen);
			Assert.DoesNotContain(Alert, screen);
		}
	}

	[Fact]
	public void WrongPasswordShowsTheServersAlert()
	{
		using (GameSession session = new GameSession())
		{
			NewAccount("alice", "secret1");
			// A refused sign-in leaves the sign-in page up (its button is still printed), with the
			// server's text in the popup.
			string screen = session.Run(SignIn("alice", "wrong", "show"));
			Assert.Contains(Alert + "/Text: label \"Incorrect user name or password.\"", screen);
			Assert.Contains(SignInPage + "/btnSignIn: button", screen);
			Assert.DoesNotContain(CreatePage + "/lblTitle", screen);
		}
	}

	/// <summary>The sign-in page has no check of its own: an empty password goes to the server, which refuses it.</summary>
	[Fact]
	public void EmptyPasswordIsRefused()
	{
		using (GameSession session = new GameSession())
		{
			NewAccount("alice", "secret1");
			// The field is printed as an empty input, which shows the typing step was skipped and
			// the server still answered.
			string screen = session.Run(SignIn("alice", "", "show"));
			Assert.Contains(SignInPage + "/inptPassword: input \"\"", screen);
			Assert.Contains(Alert + "/Text: label \"Incorrect user name or password.\"", screen);
			Assert.DoesNotContain(CreatePage + "/lblTitle", screen);
		}
	}

	[Fact]
	public void WorldSelectListsBothWorldsAndSignsInToTheChosenOne()
	{
		using (GameSession session = new GameSession())
		{
			// Having a character makes the client open character select, where btnWorldSelect is.
			NewCharacter(NewAccount("alice", "secret1"), "Bran");
			string screen = session.Run(SignIn("alice", "secret1",
				"click " + SelectPage + "/btnWorldSelect",
				"frames 60",
				"show",
				"click UIWorldSelect/UIWorldSelectPanel/btnWorld3",
				"frames 180",
				"show"));
			// The first show is the world list and has no create page, so the title's index marks
			// the second show. The Lowland check runs on the text from there, so it can only pass
			// on the screen shown after world 3 was picked.
			int chosen = screen.IndexOf(CreatePage + "/lblTitle");
			Assert.Contains("UIWorldSelect/UIWorldSelectPanel/btnWorld2/lblName: label \"Highland\"", screen);
			Assert.Contains("UIWorldSelect/UIWorldSelectPanel/btnWorld3/lblName: label \"Lowland\"", screen);
			Assert.True(chosen > 0, "character create did not open on the chosen world");
			Assert.Contains(CreatePage + "/SummaryPage/pnlRightSummary/btnServer/lbl: label \"Lowland\"", screen.Substring(chosen));
		}
	}

	[Fact]
	public void CreateCharacterWithClassGenderAppearanceAndName()
	{
		using (GameSession session = new GameSession())
		{
			Account account = NewAccount("alice", "secret1");
			string screen = session.Run(SignIn("alice", "secret1",
				"click " + CreatePage + "/SummaryPage/pnlLeftSummary/btnCustomise",
				"frames 5",
				"click " + CreatePage + "/ClassGenderControls/chkMage",
				"click " + CreatePage + "/ClassGenderControls/chkFemale",
				"click " + CreatePage + "/ClassGenderControls/btnClassNext",
				"frames 5",
				"click " + CreatePage + "/AppearanceControls/btnFaceType",
				"click " + CreatePage + "/AppearanceControls/btnHairColour",
				"click " + CreatePage + "/AppearanceControls/btnSizeUp",
				"click " + CreatePage + "/AppearanceControls/btnAppearanceNext",
				"frames 5",
				"type " + CreatePage + "/NameControls/inptName Morwen",
				"click " + CreatePage + "/NameControls/btnNameNext",
				"frames 5",
				"show",
				"click " + CreatePage + "/SummaryPage/pnlRightSummary/btnEnterGame",
				"frames 150"));
			Assert.Contains(CreatePage + "/SummaryPage/pnlLeftSummary/inptName: input \"Morwen\"", screen);
			Assert.Contains(CreatePage + "/SummaryPage/pnlRightSummary/btnClass/lbl: label \"Mage\"", screen);
			Assert.DoesNotContain("Exception", session.EngineLog);
			lock (Accounts.Sync)
			{
				// Assert.Single also fails if creating made more than one character on world 2.
				// Class 3 and Gender 2 are the values stored by the Mage and Female choices. The
				// scale is checked as a range, not a single value.
				Character c = Assert.Single(Accounts.CharactersOf(account, 2));
				Assert.Equal("Morwen", c.Name);
				Assert.Equal(3, c.Class);
				Assert.Equal(2, c.Gender);
				Assert.InRange(c.Scale, 0.81f, 0.99f);
			}
		}
	}

	[Fact]
	public void SelectShowsTheCharacterAndDeleteRemovesIt()
	{
		using (GameSession session = new GameSession())
		{
			Account account = NewAccount("alice", "secret1");
			NewCharacter(account, "Bran");
			// Delete on the popup is a hold, not a click; once the only character is gone, the
			// client falls back to character create.
			string screen = session.Run(SignIn("alice", "secret1",
				"show",
				"click " + SelectPage + "/btnChar0/btnDeleteChar0",
				"frames 5",
				"show",
				"hold UICharacterSelect/DeleteCharacterPopup/pnlDeleteCharacter/btnDelete 110",
				"frames 150",
				"show"));
			Assert.Contains(SelectPage + "/detailsRoot/lblName: label \"Bran\"", screen);
			Assert.Contains(SelectPage + "/detailsRoot/lblLevelClass: label \"Level 1 Warrior\"", screen);
			Assert.Contains("UICharacterSelect/DeleteCharacterPopup/pnlDeleteCharacter/lblDeleteName: label \"< Bran >\"", screen);
			lock (Accounts.Sync)
			{
				Assert.Empty(Accounts.CharactersOf(account, 2));
			}
			// The text after the last lblDeleteName is the final show, so the create title has to
			// appear after the delete popup.
			Assert.Contains(CreatePage + "/lblTitle: label \"Create Character\"", screen.Substring(screen.LastIndexOf("lblDeleteName")));
		}
	}

	[Fact]
	public void PlayEntersTheWorld()
	{
		using (GameSession session = new GameSession())
		{
			NewCharacter(NewAccount("alice", "secret1"), "Bran");
			// Play from select must end in the world: the HUD and chat toggle are printed, and no
			// select screen, loading screen or popup remains.
			string screen = session.Run(SignIn("alice", "secret1",
				"click " + SelectPage + "/btnPlay",
				"frames 150",
				"show"));
			Assert.Contains(Hud + "/pnlLeftMenu/btnOptions: toggle off", screen);
			Assert.Contains("Switch/Switch Camera/Anchor/pnlChatToggle/btnChatToggle: toggle off", screen);
			Assert.DoesNotContain("UICharacterSelect", screen);
			Assert.DoesNotContain("LoadingScreen", screen);
			Assert.DoesNotContain(Alert, screen);
		}
	}
}
