/*
 * Plays races through the console player and checks the HUD, saved results and camera from its
 * printed screens. Race appends commands to the ToRace route, Drive holds the right arrow one
 * second per screen, Numbers pulls a displayed number from every screen, and CameraX reads the
 * camera's x. Each test states its route as command lists and asserts on the texts they yield.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Races, played through the player as a person would
public class RaceTests
{
	static string[] Race(params string[] then)
	{
		return PlayerRun.ToRace.Concat(then).ToArray();
	}

	// A screen each second while the right arrow is held
	static string[] Drive(int seconds)
	{
		// Drive(25) gives 50 commands: 25 seconds of driving, each followed by a screen.
		return Enumerable.Range(0, seconds).SelectMany(i => new[] { "hold right 1", "screen" }).ToArray();
	}

	// The first number in each shown text of that element
	static int[] Numbers(string[] screens, string name)
	{
		// The \b keeps the name whole, so "Coins" does not match TotalCoins or CheckpointCoins;
		// leading non-digits are skipped, so RaceTimer "1:19" yields 1 and CompletionBonus "~1000"
		// yields 1000.
		return screens.SelectMany(s => Regex.Matches(s, "\\b" + name + " \"[^0-9\"]*([0-9]+)").Cast<Match>()).Select(m => int.Parse(m.Groups[1].Value)).ToArray();
	}

	[Fact]
	public void RaceCountsDownThenDrivesThroughCheckpointsForCoinsAndTime()
	{
		using (PlayerRun player = new PlayerRun())
		{
			// 1.7 s after the press the countdown shows 3, then one screen per second through GO!.
			string[] screens = player.Run(PlayerRun.ToLevels.Concat(new[] { "press Mountains", "wait 1.7", "screen", "wait 1", "screen", "wait 1", "screen", "wait 1", "screen" })
				.Concat(Drive(25)).ToArray());

			Assert.Contains("Countdown \"3\"", screens[0]);
			Assert.Contains("Countdown \"2\"", screens[1]);
			Assert.Contains("Countdown \"1\"", screens[2]);
			Assert.Contains("Countdown \"GO!\"", screens[3]);
			Assert.Contains("RaceTimer \"1:19", screens[3]);
			string driving = string.Join("", screens.Skip(4));
			Assert.Contains("Checkpoint \"Checkpoint 1 Cleared!\"", driving);
			Assert.Contains("CheckpointCoins \"500\"", driving);
			Assert.Contains("Stunt \"Big Air!\"", driving);
			int[] progress = Numbers(screens, "Progress");
			// Progress must never fall between screens and must end above 50.
			Assert.True(progress.Last() > 50 && progress.SequenceEqual(progress.OrderBy(p => p)));
			// Time was added at the checkpoint: more is left than at the start
			Match left = Regex.Match(screens.Last(), "RaceTimer \"([0-9]+):([0-9]+)");
			// Minutes times 60 plus seconds, so "1:25" is 85, more than the 79 s shown at GO.
			Assert.True(int.Parse(left.Groups[1].Value) * 60 + int.Parse(left.Groups[2].Value) > 80);
			// More than the starting 1000, the 500 checkpoint coins and 100 besides.
			Assert.True(Numbers(screens, "Coins").Max() > 1000 + 500 + 100);
		}
	}

	[Fact]
	public void FinishClearsTheLevelWithBonusGemsAndABestTimeAndTimeOutEndsIt()
	{
		using (PlayerRun player = new PlayerRun())
		{
			// 40 s of driving must reach the finish; gems rise from 35 to 37 with the bonus.
			string[] screens = player.Run(Race("hold right 40", "wait 3", "screen"));
			Assert.Contains("GameOverHeader \"Level Cleared!\"", screens[0]);
			Assert.Contains("CompletionBonus \"~1000 + %2 Bonus!\"", screens[0]);
			Assert.Contains("Gems \"37\"", screens[0]);
			Assert.InRange(player.Saved<float>("Mountains01_BestTime"), 20f, 60f);
			Assert.Equal(1, player.Saved<int>("NumberOfPlays"));

			// Same save folder: 79.5 s without driving runs out the 1:19 clock.
			screens = player.Run(Race("wait 79.5", "screen", "wait 3", "screen", "press Quit", "wait 1", "screen"));
			Assert.Contains("Checkpoint \"Out of time!\"", screens[0]);
			Assert.Contains("GameOverHeader \"Game Over!\"", screens[1]);
			Assert.DoesNotContain("CompletionBonus", screens[1]);
			Assert.Contains("MainMenu \"\"", screens[2]);
		}
	}

	static float CameraX(string screen)
	{
		// Invariant culture reads "." as the decimal point whatever the machine's locale.
		return float.Parse(Regex.Match(screen, "camera ([-0-9.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Marks the race finished from the pause menu, then drives 3 s and waits 2.5 s for the result
	/// screen.
	/// </summary>
	static readonly string[] TestFinish = { "press Pause", "press TestFinished", "press Resume", "hold right 3", "wait 2.5" };

	[Fact]
	public void PauseStopsTheRaceResumeGoesOnRestartAndQuitFadeFirstTestFinishedFinishes()
	{
		using (PlayerRun player = new PlayerRun())
		{
			string[] screens = player.Run(Race("hold right 2", "press Pause", "screen", "hold right 2", "screen", "press Resume", "hold right 1", "screen",
				"press Pause", "press Restart", "wait 0.2", "screen", "wait 2", "screen"));
			Assert.Contains("PauseMenu \"\"", screens[0]);
			// While paused, holding right leaves the camera still; after Resume one second moves
			// it over 5 units.
			Assert.Equal(CameraX(screens[0]), CameraX(screens[1]));
			Assert.True(CameraX(screens[2]) > CameraX(screens[1]) + 5);
			Assert.Contains("\nfade 0.", screens[3]);
			Assert.Contains("Countdown \"3\"", screens[4]);

			screens = player.Run(Race("press Pause", "press Quit", "wait 0.2", "screen", "wait 1", "screen"));
			Assert.StartsWith("scene Level\n", screens[0]);
			Assert.Contains("\nfade 0.", screens[0]);
			Assert.Contains("MainMenu \"\"", screens[1]);

			screens = player.Run(Race(TestFinish.Concat(new[] { "screen" }).ToArray()));
			Assert.Contains("GameOverHeader \"Level Cleared!\"", screens[0]);
		}
	}

	[Fact]
	public void PostGameMenuRestartsGoesToTheGarageOrQuitsToTheLevelMenuAfterAWin()
	{
		using (PlayerRun player = new PlayerRun())
		{
			// Three races: Restart returns to the countdown, Quit after a win opens the level
			// menu, and Garage opens the garage.
			string[] screens = player.Run(Race(TestFinish.Concat(new[] { "press Restart", "wait 1.5", "screen", "wait 4" }).Concat(TestFinish)
				.Concat(new[] { "press Quit", "wait 1", "screen", "press Mountains", "wait 6" }).Concat(TestFinish).Concat(new[] { "press Garage", "wait 1", "screen" }).ToArray()));

			Assert.Contains("Countdown \"3\"", screens[0]);
			Assert.Contains("RacingLevelMenu \"\"", screens[1]);
			Assert.Contains("GarageMenu \"\"", screens[2]);
		}
	}

	[Fact]
	public void HudEditorRemovesTheTruckAndThePauseMenuStillWorks()
	{
		using (PlayerRun player = new PlayerRun())
		{
			string[] screens = player.Run(Race("press Editor", "hold right 1", "screen", "hold right 2", "screen", "press Pause", "wait 0.2", "screen",
				"press Resume", "press Restart", "wait 0.2", "screen", "wait 2", "screen"));

			// After Editor the camera stays put while right is held.
			Assert.Equal(CameraX(screens[0]), CameraX(screens[1]));
			Assert.Contains("PauseMenu \"\"", screens[2]);
			Assert.Contains("\nfade 0.", screens[3]);
			Assert.Contains("Countdown \"3\"", screens[4]);
		}
	}

	[Fact]
	public void TalliesCountUpToTheTotals()
	{
		using (PlayerRun player = new PlayerRun())
		{
			// Five screens 0.2 s apart, then one after 15 s more.
			string[] screens = player.Run(Race(TestFinish.Concat(Enumerable.Range(0, 5).SelectMany(i => new[] { "wait 0.2", "screen" })).Concat(new[] { "wait 15", "screen" }).ToArray()));

			int[] coins = Numbers(screens, "Coins");
			// Coins must only rise and must end at the last TotalCoins value.
			Assert.True(coins.SequenceEqual(coins.OrderBy(c => c)));
			Assert.True(coins.First() < coins.Last());
			Assert.Equal(Numbers(screens, "TotalCoins").Last(), coins.Last());
			Assert.Equal(37, Numbers(screens, "Gems").Last());
		}
	}

	[Fact]
	public void ScenesFadeOutBeforeTheyChange()
	{
		using (PlayerRun player = new PlayerRun())
		{
			// 0.2 s after the press the menu is still fading; 1 s later the Level scene shows with
			// no fade.
			string[] screens = player.Run(PlayerRun.ToLevels.Concat(new[] { "press Mountains", "wait 0.2", "screen", "wait 1", "screen" }).ToArray());

			Assert.StartsWith("scene MainMenu", screens[0]);
			Assert.Contains("\nfade 0.", screens[0]);
			Assert.StartsWith("scene Level\n", screens[1]);
			Assert.DoesNotContain("\nfade", screens[1]);
		}
	}

	[Fact]
	public void MenuCameraMovesToEachScreenAndTheRaceCameraFollowsTheTruck()
	{
		using (PlayerRun player = new PlayerRun())
		{
			string[] screens = player.Run("wait 3", "screen", "press Garage", "wait 1", "screen", "wait 6", "screen", "press Back", "wait 7", "screen");
			// The menu camera starts at the origin; one second after Garage it is between 1 and
			// 39, then settles near x=40, and Back returns it near 0.
			Assert.Contains("camera 0.0 0.0 size 11.0", screens[0]);
			Assert.InRange(CameraX(screens[1]), 1, 39);
			Assert.InRange(CameraX(screens[2]), 39.8f, 40.2f);
			Assert.InRange(CameraX(screens[3]), -0.2f, 0.2f);

			// In the race the camera moves over 20 units in each 5 s of driving.
			screens = player.Run(Race("screen", "hold right 5", "screen", "hold right 5", "screen"));
			Assert.True(CameraX(screens[1]) > CameraX(screens[0]) + 20);
			Assert.True(CameraX(screens[2]) > CameraX(screens[1]) + 20);
		}
	}
}
