using Xunit;

/// <summary>
/// The account pages of the main menu: create an account, play as a guest, reset and change the
/// password, register an e-mail, and the options page's graphics quality across a restart.
/// </summary>
public class AccountTests
{
	const string Alert = "ControllerObject/ControllerOverlaysCamera/ControllerOverlaysAnchor/pnlConfirmPopup(Clone)";
	const string CreatePage = "UIAccountCreate/UIAccountCreatePanel";
	const string ResetPage = "UIResetPassword/UIResetPasswordPanel";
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

	static string[] Lines(string[] first, params string[] then)
	{
		string[] lines = new string[first.Length + then.Length];
		first.CopyTo(lines, 0);
		then.CopyTo(lines, first.Length);
		return lines;
	}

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

	[Fact]
	public void CreateAccountSignsTheNewAccountIn()
	{
		using (GameSession session = new GameSession())
		{
			string screen = session.Run(CreateAccount("alice", "secret1"));
			Assert.Equal(StandInServer.RegistrationType.Normal, StandInServer.Accounts.Find("alice").Type);
			Assert.DoesNotContain(CreatePage, screen);
			Assert.DoesNotContain(Alert, screen);
			Assert.Contains(CharacterCreateTitle, screen);
		}
	}

	[Fact]
	public void PlayAsAGuestMakesAGuestAccount()
	{
		using (GameSession session = new GameSession())
		{
			string screen = session.Run("frames 90", "click UIMainMenu/TouchPanel/btnTouch", "frames 90", "show");
			Assert.Equal(StandInServer.RegistrationType.Guest, StandInServer.Accounts.Find("guest1").Type);
			Assert.Contains(CharacterCreateTitle, screen);
		}
	}

	[Fact]
	public void CreateAccountWithATakenNameIsRefused()
	{
		using (GameSession session = new GameSession())
		{
			session.Run(CreateAccount("alice", "secret1"));
			string screen = session.Run(CreateAccount("Alice", "other12"));
			Assert.Contains(Alert + "/Text: label \"Account Name is already in use.\\nPlease try another\"", screen);
			Assert.Contains(CreatePage + "/btnCreateAccount: button", screen);
		}
	}

	[Fact]
	public void ResetPasswordWithTheWrongEmailIsRefused()
	{
		using (GameSession session = new GameSession())
		{
			session.Run(CreateAccount("alice", "secret1"));
			string screen = session.Run(Lines(ToSignInOptions,
				"click SignInOptions/UIOptionsPanel/Options/btnForgottenPassword",
				"frames 20",
				"type " + ResetPage + "/txtUsername alice",
				"type " + ResetPage + "/txtEmail alice@example.com",
				"click " + ResetPage + "/btn_password",
				"frames 60",
				"show"));
			Assert.Contains(Alert + "/Text: label \"No e-mail address is registered with that account.\"", screen);
			Assert.Contains(ResetPage + "/btn_password: button", screen);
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
