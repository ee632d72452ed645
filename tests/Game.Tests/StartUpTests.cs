using Xunit;

public class StartUpTests
{
	[Fact]
	public void StartUpReachesTheMainMenu()
	{
		using (GameSession session = new GameSession())
		{
			string screen = session.Run("frames 90", "show");
			Assert.Contains("UIMainMenu/UIMainMenuPanel/container/btnSignIn: button", screen);
			Assert.Contains("btnSignIn/Account: label \"Guest\"", screen);
		}
	}
}
