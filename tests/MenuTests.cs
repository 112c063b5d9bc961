/*
 * Plays the menus through the console player process and asserts on its printed screens, log and
 * saved values. Each test opens a PlayerRun with its own save folder. Save seeds values before a
 * run, Run sends command lines and returns one text per screen command, and Saved reads what the
 * runs left, so runs within one test share progress. The assertions read each element as its name,
 * its quoted text and sometimes a bracketed value. With appends commands to the ToRace or ToLevels
 * routes.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The menus, played through the player as a person would
public class MenuTests
{
	static string[] With(string[] first, params string[] then)
	{
		// The base route keeps its place first, then the extra commands follow in order.
		return first.Concat(then).ToArray();
	}

	[Fact]
	public void StartRoutesToTheSavedScreenThenTheRatingAndPromotionRequests()
	{
		using (PlayerRun player = new PlayerRun())
		{
			// Save writes into the folder the next Run reads, so the route saved here decides the
			// first screen after the 3 s splash.
			player.Save(db => db.SetValue("MainMenuRoute", "GarageMenu"));
			Assert.Contains("GarageMenu \"\"", player.Run("wait 3", "screen")[0]);

			player.Save(db => db.SetValue("MainMenu_NumberOfViews", 9));
			// A view count of 9 must bring up the rating request; the count of 21 below must show
			// the promotion instead of the main menu.
			Assert.Contains("RequestRating \"\"", player.Run("wait 3", "screen")[0]);

			player.Save(db => db.SetValue("MainMenu_NumberOfViews", 21));
			string screen = player.Run("wait 3", "screen")[0];
			Assert.Contains("OfferPromotion \"\"", screen);
			Assert.Contains("Title \"Special Offer\"", screen);
			Assert.DoesNotContain("MainMenu \"\"", screen);
		}
	}

	[Fact]
	public void MusicAndSoundTogglesAreSavedAppliedAndShownAgain()
	{
		using (PlayerRun player = new PlayerRun())
		{
			// Music is switched on the main menu and Sound in settings; the Drivers screen then
			// shows both off, so the toggles carry across screens.
			string[] screens = player.Run("wait 3", "press Music", "press Settings", "wait 0.5", "screen", "press Sound", "press Back", "press Drivers", "wait 0.5", "screen");
			Assert.Contains("Music off", player.Log);
			Assert.Contains("Music \"\" [MusicOff]", screens[0]);
			Assert.Contains("Sound \"\" [SoundOn]", screens[0]);
			Assert.Contains("Music \"\" [MusicOff]", screens[1]);
			Assert.Contains("Sound \"\" [SoundOff]", screens[1]);

			// This run starts from the first run's saves, so the race's pause menu shows both off;
			// the log must hold no menu music line and no Sound line, and switching both back must
			// be saved as true.
			screens = player.Run(With(PlayerRun.ToRace, "press Pause", "screen", "press Music", "press Sound", "wait 0.2", "screen"));
			Assert.DoesNotContain("Music menumusic", player.Log);
			Assert.DoesNotContain("\nSound ", player.Log);
			Assert.Contains("Music \"\" [MusicOff]", screens[0]);
			Assert.Contains("Sound \"\" [SoundOff]", screens[0]);
			Assert.Contains("Music \"\" [MusicOn]", screens[1]);
			Assert.Contains("Sound \"\" [SoundOn]", screens[1]);
			Assert.True(player.Saved<bool>("MusicEnabled"));
			Assert.True(player.Saved<bool>("SoundEnabled"));
		}
	}

	[Fact]
	public void MainMenuButtonsOpenFacebookSaveDebugValuesAndQuitAfterTheFade()
	{
		using (PlayerRun player = new PlayerRun())
		{
			// Quit starts a fade, which the first screen shows; the process ends before the second
			// screen command, so only one screen comes back.
			string[] screens = player.Run("wait 3", "press Facebook", "press SetNextLevel", "press UnlockAll", "press Music", "press Quit", "screen", "wait 1", "screen");

			Assert.Contains("OpenURL https://www.facebook.com/StuntTruckRacing", player.Output);
			Assert.Equal("Mountains01", player.Saved<string>("NextLevelName"));
			// UnlockAll stores the text "true", read back as a string.
			Assert.Equal("true", player.Saved<string>("Level01_Unlocked"));
			Assert.Contains("\nfade 0.", screens[0]);
			Assert.Single(screens);
		}
	}

	[Fact]
	public void TierMenuShowsClearedPercentagesAndOpensTheTierPicked()
	{
		using (PlayerRun player = new PlayerRun())
		{
			player.Save(db => db.SetValue("Mountains01_Cleared", true));
			// One cleared level makes the first tier read 50%; a swipe of -130 turns to the Snow
			// tier, at 0%, and pressing it opens that tier's level list.
			string[] screens = player.Run("wait 3", "press Play", "wait 1", "screen", "swipe TierSelectorButton -130", "wait 2", "screen", "press TierSelectorButton", "wait 1", "screen");

			Assert.Contains("Title \"Forest\"", screens[0]);
			Assert.Contains("Value \"50%\"", screens[0]);
			Assert.Contains("Title \"Snow\"", screens[1]);
			Assert.Contains("Value \"0%\"", screens[1]);
			Assert.Contains("RacingLevelMenu", screens[2]);
			Assert.Contains("Title \"Frosty Hills\"", screens[2]);
		}
	}

	[Fact]
	public void LevelMenuShowsBestTimesSellsLevelsAndStartsTheRace()
	{
		using (PlayerRun player = new PlayerRun())
		{
			player.Save(db =>
			{
				db.SetValue("Mountains01_Cleared", true);
				db.SetValue("Mountains01_BestTime", 42.5f);
			});
			// The route: best time on Mountains, Pine Ridge refused for coins, back to the Snow
			// tier, Frosty Hills bought, then started through LevelLoading into Level.
			string[] screens = player.Run(With(PlayerRun.ToLevels, "screen", "swipe Mountains -130", "wait 2", "press Pine Ridge", "wait 0.2", "screen", "press Cancel",
				"press Back", "wait 0.5", "swipe TierSelectorButton -130", "wait 2", "press TierSelectorButton", "wait 1", "press Frosty Hills", "wait 0.2", "screen",
				"press OK", "wait 1", "screen", "press Frosty Hills", "wait 0.5", "screen", "wait 0.1", "screen", "wait 0.1", "screen", "wait 1", "screen"));

			// 42.5 seconds shows as minutes and seconds with two decimals, "0:42.50".
			Assert.Contains("Value \"0:42.50\"", screens[0]);
			Assert.Contains("Message \"You need more coins!\"", screens[1]);
			Assert.Contains("ConfirmPrice \"~ 800\"", screens[2]);
			// The starting 1000 coins less the 800 price leave 200, and the bought level then
			// shows its bracketed tier value.
			Assert.Contains("Coins \"200\"", screens[3]);
			Assert.Contains("Frosty Hills \"\" [Snow]\n", screens[3]);
			Assert.Contains("scene LevelLoading", string.Join("", screens.Skip(4)));
			Assert.StartsWith("scene Level\n", screens.Last());
			Assert.Contains("Loaded Level \"Snow01\"", player.Log);
		}
	}

	[Fact]
	public void ClassicLevelMenuTurnsTierPagesSellsLevelsAndStartsOne()
	{
		using (PlayerRun player = new PlayerRun())
		{
			// The same purchase through the Classic menu: Tier1 turns to the Snow page, where the
			// unbought level's text carries its price.
			string[] screens = player.Run("wait 3", "press Classic", "wait 1", "screen", "press Tier1", "wait 1", "screen", "press Frosty Hills", "wait 0.2", "press OK", "wait 0.5", "screen",
				"press Frosty Hills", "wait 6", "screen");

			Assert.Contains("TierTitle \"Forest\"", screens[0]);
			Assert.Contains("Mountains \"Mountains\"", screens[0]);
			Assert.Contains("TierTitle \"Snow\"", screens[1]);
			Assert.Contains("Frosty Hills \"{800\"", screens[1]);
			Assert.Contains("Coins \"200\"", screens[2]);
			Assert.Contains("Frosty Hills \"Frosty Hills\"", screens[2]);
			Assert.StartsWith("scene Level\n", screens[3]);
			Assert.Contains("Loaded Level \"Snow01\"", player.Log);
		}
	}

	[Fact]
	public void GarageBrowsesBuysUpgradesAndAppliesParts()
	{
		using (PlayerRun player = new PlayerRun())
		{
			// Wheels upgraded, Off Road bought and fitted, Slicks and then Monster Tread tried,
			// back to Slicks, then the Power list.
			string[] screens = player.Run("wait 3", "press Garage", "wait 0.5", "screen", "press Wheels", "press Upgrade", "wait 0.2", "screen",
				"press ListNext", "press Off Road", "press OK", "wait 0.2", "screen", "press ListNext", "press Slicks", "press OK", "press ListNext", "press Monster Tread", "wait 0.2", "screen",
				"press Cancel", "press ListPrev", "wait 0.2", "screen", "press Power", "wait 0.2", "screen");

			Assert.Contains("ItemTitle \"JumboRC\"", screens[0]);
			Assert.Contains("Grip \"200/100\"", screens[0]);
			// Coins go from 1000 to 750 after the upgrade and to 150 after Off Road; gems fall
			// from the starting 35 to 15, short of Monster Tread's 50.
			Assert.Contains("Coins \"750\"", screens[1]);
			Assert.Contains("Upgrade \"  ~500\"", screens[1]);
			Assert.Contains("UpgradeMeter \"1/4\"", screens[1]);
			Assert.Contains("Grip \"225/100\"", screens[1]);
			Assert.Contains("Coins \"150\"", screens[2]);
			Assert.Contains("Grip \"240/100\"", screens[2]);
			Assert.Contains("Gems \"15\"", screens[3]);
			Assert.Contains("ItemPrice \"% 50\"", screens[3]);
			Assert.Contains("Message \"You need more gems!\"", screens[3]);
			Assert.Contains("ItemTitle \"Slicks\"", screens[4]);
			Assert.DoesNotContain("InsufficientGems", screens[4]);
			Assert.Contains("ItemTitle \"V6\"", screens[5]);
		}
	}

	[Fact]
	public void DriverMenuSavesTheHeadThatTheRaceThenUses()
	{
		using (PlayerRun player = new PlayerRun())
		{
			// The first run picks the next driver and leaves the game; the second run reads that
			// choice back.
			player.Run("wait 3", "press Drivers", "wait 0.5", "press ListNext", "press TierSelectorButton", "press Back", "press Quit", "wait 1");
			// ToRace already begins with "wait 3", so Skip(1) avoids waiting again after the
			// driver screen.
			string[] screens = player.Run(With(new[] { "wait 3", "press Drivers", "wait 0.5", "screen", "press Back" }, PlayerRun.ToRace.Skip(1).Concat(new[] { "screen" }).ToArray()));

			Assert.Contains("DriverName \"Bear\"", screens[0]);
			Assert.Contains("Progress \"", screens[1]);
			Assert.Contains("[Character_Helmet_Bear]", screens[1]);
			Assert.Equal("Character_Helmet_Bear", player.Saved<string>("SelectedDriverHead"));
		}
	}

	[Fact]
	public void StoreListsProductsRefusesUnpaidPurchasesAndOffersRetryWhenEmpty()
	{
		using (PlayerRun player = new PlayerRun())
		{
			// The first coin product is pressed; the purchase is refused and coins stay at 1000.
			string[] screens = player.Run("wait 3", "press Store", "wait 0.5", "screen", "press IAPProductButton_0", "wait 0.5", "screen", "press Back", "press GemStoreButton", "wait 0.5", "screen");
			Assert.Contains("Title \"Handful of Coins\"", screens[0]);
			Assert.Contains("Description \"~ 1000\"", screens[0]);
			Assert.Contains("Title \"Chest of Coins\"", screens[0]);
			Assert.Contains("refused", player.Log);
			Assert.Contains("Coins \"1000\"", screens[1]);
			Assert.Contains("Title \"Handful of Gems\"", screens[2]);

			// An empty product list, passed through GAMESERVICES_PRODUCTS, makes the store fail to
			// connect; Retry hides the message and Cancel returns to the main menu.
			player.products = Path.Combine(player.dataPath, "NoProducts.txt");
			Directory.CreateDirectory(player.dataPath);
			File.WriteAllText(player.products, "");
			screens = player.Run("wait 3", "press Store", "wait 11", "screen", "press Retry", "wait 1", "screen", "wait 10", "press Cancel", "wait 0.2", "screen");
			Assert.Contains("IAPMessageText \"Failed to connect to store\"", screens[0]);
			Assert.DoesNotContain("IAPMessage", screens[1]);
			Assert.Contains("MainMenu \"\"", screens[2]);
		}
	}

	[Fact]
	public void PromotionOfferShowsPromo1AndCancelReturnsToTheMainMenu()
	{
		using (PlayerRun player = new PlayerRun())
		{
			string[] screens = player.Run("wait 3", "press Offer", "wait 0.5", "screen", "press Cancel", "wait 0.2", "screen", "press Offer", "wait 0.5", "screen");

			Assert.Contains("Title \"Special Offer\"", screens[0]);
			Assert.Contains("Description \"% 500\"", screens[0]);
			Assert.Contains("MainMenu \"\"", screens[1]);
			// Shown again, it still has one purchase button
			Assert.Single(Regex.Matches(screens[2], "IAPProductButton_-1 "));
		}
	}

	[Fact]
	public void RatingRequestOpensTheStorePageAndIsNotAskedAgain()
	{
		using (PlayerRun player = new PlayerRun())
		{
			// Cancel, Already and OK each close the request back to the main menu; OK writes the
			// store-page URL to standard output.
			string[] screens = player.Run("wait 3", "press Rate", "press Cancel", "wait 0.2", "screen", "press Rate", "press Already", "wait 0.2", "screen", "press Rate", "press OK", "wait 0.2", "screen");
			Assert.Contains("MainMenu \"\"", screens[0]);
			Assert.Contains("MainMenu \"\"", screens[1]);
			Assert.DoesNotContain("RequestRating", screens[1]);
			Assert.Contains("MainMenu \"\"", screens[2]);
			Assert.Contains("OpenURL market://details?id=com.PrireRio.StuntTruckRacing", player.Output);

			// Once the request is answered, a view count of 9 no longer shows it, unlike at a
			// first start.
			player.Save(db => db.SetValue("MainMenu_NumberOfViews", 9));
			Assert.Contains("MainMenu \"\"", player.Run("wait 3", "screen")[0]);
		}
	}

	[Fact]
	public void WatchingAnAdAddsGemsThenTheButtonWaitsFiveMinutes()
	{
		using (PlayerRun player = new PlayerRun())
		{
			// The ad adds 10 gems, 35 to 45, and the button then counts down from "4:5" with its
			// disabled value.
			string[] screens = player.Run("wait 3", "screen", "press WatchUnityAd", "wait 5", "screen");

			Assert.Contains("AwardGems \"+10\"", screens[0]);
			Assert.Contains("Gems \"45\"", screens[1]);
			Assert.Contains("WatchUnityAd \"4:5", screens[1]);
			Assert.Contains("[WatchAdDisabled]", screens[1]);
		}
	}
}
