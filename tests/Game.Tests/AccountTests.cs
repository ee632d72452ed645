using Xunit;

/// <summary>
/// The account pages of the main menu: create an account, play as a guest, reset and change the
/// password, register an e-mail, and the options page's graphics quality across a restart.
/// </summary>
public class AccountTests
{
	/// <summary>
	/// The popup the client clones for errors and confirmations; tests read its Text and Title
	/// labels and click its OkButton to dismiss it before the next step.
	/// </summary>
	const string Alert = "ControllerObject/ControllerOverlaysCamera/ControllerOverlaysAnchor/pnlConfirmPopup(Clone)";
	const string CreatePage = "UIAccountCreate/UIAccountCreatePanel";
	const string ResetPage = "UIResetPassword/UIResetPasswordPanel";
	const string ChangePage = "UIChangePassword/Panel";
	const string EmailPage = "UIRegisterEmail/UIRegisterEmailPanel";
	/// <summary>
	/// A whole printed line, object path and label text together, so a single Contains check proves
	/// both that the page is open and that it shows this title.
	/// </summary>
	const string CharacterSelectTitle = "UICharacterSelect/Panel/labelHeadings/lblTitle: label \"Character Select\"";
	const string CharacterCreateTitle = "UICharacterCreate/UICharacterCreatePanel/lblTitle: label \"Create Character\"";

	/// <summary>From the main menu through the sign-in page to its options page.</summary>
	static readonly string[] ToSignInOptions =
	{
		"frames 90",
		"click UIMainMenu/UIMainMenuPanel/container/btnSignIn",
		"frames 20",
		"click UISignIn/UISignInPanel/btnOptions",
		"frames 20",
	};

	/// <summary>
	/// Returns a new array with first's lines and then then's; neither input is changed, so shared
	/// openings such as ToSignInOptions can be reused. For example, 5 opening lines plus 3 more
	/// give 8 lines, with the opening first.
	/// </summary>
	static string[] Lines(string[] first, params string[] then)
	{
		string[] lines = new string[first.Length + then.Length];
		first.CopyTo(lines, 0);
		then.CopyTo(lines, first.Length);
		return lines;
	}

	/// <summary>What the last "show" printed (a blank line ends each).</summary>
	static string LastShow(string screen)
	{
		// Searching backward from Length - 2 skips the blank line that ends the last dump. For
		// "A\n\nB\n\n" (length 6) the search finds the pair at index 1, and 1 + 2 gives "B\n\n".
		return screen.Substring(screen.LastIndexOf("\n\n", screen.Length - 2) + 2);
	}

	/// <summary>
	/// Types the password twice, as password and confirmation, and ends with "show", so the output
	/// includes the screen 90 frames after the create button.
	/// </summary>
	static string[] CreateAccount(string name, string password)
	{
		return Lines(ToSignInOptions,
			"click SignInOptions/UIOptionsPanel/Options/btnRegisterAccount",
			"frames 20",
			"type " + CreatePage + "/txtUsername " + name,
			"type " + CreatePage + "/txtPassword " + password,
			"type " + CreatePage + "/txtConfirmPassword " + password,
			"click " + CreatePage + "/btnCreateAccount",
			"frames 90",
			"show");
	}

	/// <summary>A new account with a character (made and played once), then a new start of the client
	/// that signs in with the saved account and opens the account options of character select.</summary>
	static string[] ToAccountOptions(GameSession session, string name, string password)
	{
		// This Run must finish before the returned lines are used. It leaves the new account saved
		// in the session's data folder, and the returned lines then sign in with it on a new start
		// through the touch panel.
		session.Run(Lines(CreateAccount(name, password),
			"click UICharacterCreate/UICharacterCreatePanel/SummaryPage/pnlRightSummary/btnEnterGame",
			"frames 150"));
		return new string[]
		{
			"frames 90",
			"click UIMainMenu/TouchPanel/btnTouch",
			"frames 120",
			"click UICharacterSelect/Panel/btnOptions",
			"frames 30",
		};
	}

	[Fact]
	public void CreateAccountSignsTheNewAccountIn()
	{
		using (GameSession session = new GameSession())
		{
			string screen = session.Run(Lines(CreateAccount("alice", "secret1"),
				"click UICharacterCreate/UICharacterCreatePanel/btnBack", "frames 60", "show"));
			Assert.Equal(StandInServer.RegistrationType.Normal, StandInServer.Accounts.Find("alice").Type);
			Assert.DoesNotContain(CreatePage, screen);
			Assert.DoesNotContain(Alert, screen);
			Assert.Contains(CharacterCreateTitle, screen);
			// Back from the new account's character creation goes to its character select
			Assert.Contains(CharacterSelectTitle, LastShow(screen));
		}
	}

	[Fact]
	public void PlayAsAGuestThenRegister()
	{
		using (GameSession session = new GameSession())
		{
			string screen = session.Run("frames 90", "click UIMainMenu/TouchPanel/btnTouch", "frames 90", "show");
			Assert.Equal(StandInServer.RegistrationType.Guest, StandInServer.Accounts.Find("guest1").Type);
			Assert.Contains(CharacterCreateTitle, screen);
			// with the guest pass kept, the main menu's button opens the options, where the guest registers
			screen = session.Run(
				"frames 90",
				"click UIMainMenu/UIMainMenuPanel/container/btnSignIn",
				"frames 20",
				"click MainMenuOptions/UIOptionsPanel/Options/btnRegisterAccount",
				"frames 20",
				"type " + CreatePage + "/txtUsername bobby",
				"type " + CreatePage + "/txtPassword secret1",
				"type " + CreatePage + "/txtConfirmPassword secret1",
				"click " + CreatePage + "/btnCreateAccount",
				"frames 90",
				"show");
			// Registering converts the guest rather than adding a second account, so guest1 is
			// gone and bobby exists.
			Assert.Null(StandInServer.Accounts.Find("guest1"));
			Assert.Equal(StandInServer.RegistrationType.Normal, StandInServer.Accounts.Find("bobby").Type);
			Assert.Contains(CharacterCreateTitle, screen);
		}
	}

	[Fact]
	public void CreateAccountWithATakenNameIsRefused()
	{
		using (GameSession session = new GameSession())
		{
			session.Run(CreateAccount("alice", "secret1"));
			// The second name differs only in case, and the test expects it to be refused, so the
			// taken-name check must ignore case.
			string screen = session.Run(CreateAccount("Alice", "other12"));
			// The backslash-n is a literal backslash and n in the expected text, because show
			// prints a label's line breaks escaped.
			Assert.Contains(Alert + "/Text: label \"Account Name is already in use.\\nPlease try another\"", screen);
			Assert.Contains(CreatePage + "/btnCreateAccount: button", screen);
		}
	}

	[Fact]
	public void CreateAccountWithThePatchServerDownSaysSoEachTime()
	{
		using (GameSession session = new GameSession())
		{
			StandInServer.Server.Stop();
			string screen = session.Run(Lines(CreateAccount("alice", "secret1"),
				"click " + Alert + "/OkButton", "click " + CreatePage + "/btnCreateAccount", "frames 90", "show"));
			Assert.Contains(Alert + "/Text: label \"Unable to check Account Availability.\\nPlease try again.\"", LastShow(screen));
		}
	}

	[Fact]
	public void ResetPasswordSendsANewOneToTheRegisteredEmail()
	{
		using (GameSession session = new GameSession())
		{
			session.Run(CreateAccount("alice", "secret1"));
			lock (StandInServer.Accounts.Sync)
			{
				StandInServer.Accounts.Find("alice").Email = "alice@example.com";
			}
			// First gives a wrong address, which must be refused, then the registered one;
			// LastShow confirms the reset page has closed.
			string screen = session.Run(Lines(ToSignInOptions,
				"click SignInOptions/UIOptionsPanel/Options/btnForgottenPassword",
				"frames 20",
				"type " + ResetPage + "/txtUsername alice",
				"type " + ResetPage + "/txtEmail bob@example.com",
				"click " + ResetPage + "/btn_password",
				"frames 60",
				"show",
				"click " + Alert + "/OkButton",
				"type " + ResetPage + "/txtEmail alice@example.com",
				"click " + ResetPage + "/btn_password",
				"frames 60",
				"show"));
			Assert.Contains(Alert + "/Text: label \"That e-mail address is not the one registered with the\\naccount.\"", screen);
			Assert.Contains(Alert + "/Text: label \"A new password has been sent to alice@example.com.\"", screen);
			Assert.DoesNotContain(ResetPage, LastShow(screen));
			// The password was replaced, so the stored hash no longer matches the hash of the old
			// password.
			Assert.NotEqual(StandInServer.Accounts.Hash("secret1"), StandInServer.Accounts.Find("alice").PasswordHash);
		}
	}

	[Fact]
	public void ChangePasswordNeedsTheCurrentOne()
	{
		using (GameSession session = new GameSession())
		{
			// A wrong current password must be refused; the same typed new passwords then work
			// with the right current one, and the page returns to character select.
			string screen = session.Run(Lines(ToAccountOptions(session, "carol", "secret1"),
				"click AccountOptions/UIOptionsPanel/Options/btnChangePassword",
				"frames 30",
				"type " + ChangePage + "/txtCurrentPass wrong99",
				"type " + ChangePage + "/txtNewPass newpass1",
				"type " + ChangePage + "/txtConfirmPass newpass1",
				"click " + ChangePage + "/btn_change",
				"frames 60",
				"show",
				"click " + Alert + "/OkButton",
				"type " + ChangePage + "/txtCurrentPass secret1",
				"click " + ChangePage + "/btn_change",
				"frames 90",
				"show"));
			Assert.Contains(Alert + "/Text: label \"Your current password is not correct.\"", screen);
			Assert.Contains(Alert + "/Text: label \"Your password has been changed.\"", LastShow(screen));
			Assert.Contains(CharacterSelectTitle, LastShow(screen));
			Assert.Equal(StandInServer.Accounts.Hash("newpass1"), StandInServer.Accounts.Find("carol").PasswordHash);
		}
	}

	[Fact]
	public void RegisterEmailChecksTheAddress()
	{
		using (GameSession session = new GameSession())
		{
			// An address without a dot in its domain is refused first. After the valid one is
			// registered, reopening the options must show the change-email button in place of
			// register.
			string screen = session.Run(Lines(ToAccountOptions(session, "carol", "secret1"),
				"click AccountOptions/UIOptionsPanel/Options/btnRegisterEmail",
				"frames 30",
				"type " + EmailPage + "/txtName Carol",
				"type " + EmailPage + "/txtPassword secret1",
				"type " + EmailPage + "/txtEmail carol@example",
				"type " + EmailPage + "/txtConfirmEmail carol@example",
				"click " + EmailPage + "/btn_register",
				"frames 5",
				"show",
				"click " + Alert + "/OkButton",
				"type " + EmailPage + "/txtEmail carol@example.com",
				"type " + EmailPage + "/txtConfirmEmail carol@example.com",
				"click " + EmailPage + "/btn_register",
				"frames 90",
				"click UICharacterSelect/Panel/btnOptions",
				"frames 30",
				"show"));
			Assert.Contains(Alert + "/Title: label \"Invalid e-mail address\"", screen);
			Assert.Contains(Alert + "/Text: label \"Your e-mail address carol@example.com is now\\nregistered.\"", screen);
			Assert.Contains("AccountOptions/UIOptionsPanel/Options/btnChangeEmail: button", screen);
			Assert.Equal("carol@example.com", StandInServer.Accounts.Find("carol").Email);
		}
	}

	[Fact]
	public void GraphicsQualityIsKeptAcrossARestart()
	{
		const string graphics = "SignInOptions/UIOptionsPanel/Graphics";
		using (GameSession session = new GameSession())
		{
			string first = session.Run(Lines(ToSignInOptions,
				"click SignInOptions/UIOptionsPanel/Options/btnGraphics",
				"frames 5",
				"show",
				"drag " + graphics + "/sbQualitySetting -200",
				"click " + graphics + "/btnApply",
				"frames 5",
				"show",
				"click " + Alert + "/OkButton",
				"frames 30"));
			Assert.Contains(graphics + "/lblSelectedQuality: label \"Selected Quality : Best\"", first);
			Assert.Contains(graphics + "/lblSelectedQuality: label \"Selected Quality : Good\"", first);
			string second = session.Run(Lines(ToSignInOptions,
				"click SignInOptions/UIOptionsPanel/Options/btnGraphics",
				"frames 5",
				"show"));
			Assert.Contains(graphics + "/lblSelectedQuality: label \"Selected Quality : Good\"", second);
		}
	}
}
