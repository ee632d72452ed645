using Xunit;

public class StartUpTests
{
	[Fact]
	public void StartUpReachesTheMainMenu()
	{
		using (GameSession session = new GameSession())
		{
			string screen = session.Run("frames 90", "show", "click UICharacterCreate/UICharacterCreatePanel/SummaryPage/pnlLeftSummary/btnCustomise");
			Assert.Contains("UIMainMenu/UIMainMenuPanel/container/btnSignIn: button", screen);
			Assert.Contains("btnSignIn/Account: label \"Guest\"", screen);
			// the character create page waits hidden (its panels at alpha 0): not shown, and a tap does not reach it
			Assert.DoesNotContain("UICharacterCreate/UICharacterCreatePanel/btnBack: button", screen);
			Assert.Contains("not touchable: UICharacterCreate/UICharacterCreatePanel/SummaryPage/pnlLeftSummary/btnCustomise", screen);
		}
	}
}
