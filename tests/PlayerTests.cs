/*
 * A fresh save folder shows the splash, then after 3 s the main menu with the starting 1000 coins
 * and 35 gems.
 */
using Xunit;

public class PlayerTests
{
	[Fact]
	public void StartShowsTheSplashThenTheMainMenu()
	{
		using (PlayerRun player = new PlayerRun())
		{
			string[] screens = player.Run("screen", "wait 3", "screen");

			Assert.StartsWith("scene Splash", screens[0]);
			Assert.Contains("Loading \"Loading", screens[0]);
			Assert.StartsWith("scene MainMenu", screens[1]);
			Assert.Contains("MainMenu \"\" [MainMenu]", screens[1]);
			Assert.Contains("Coins \"1000\"", screens[1]);
			Assert.Contains("Gems \"35\"", screens[1]);
		}
	}
}
