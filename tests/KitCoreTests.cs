/*
 * Checks the saved key-value database and the countdown watch through their public calls. The
 * database tests use the EngineTest base, so each one starts with an empty save folder, and Reload
 * stands for a restart of the game in which only what Save wrote survives. The StopWatch test
 * needs no engine and runs on its own.
 */
using ProGamesKit;
using Xunit;

public class GameDatabaseTests : EngineTest
{
	[Fact]
	public void MissingKeysGiveDefaultsAndTryGetFails()
	{
		GameDatabase db = GameDatabase.Instance;
		Assert.False(db.GetValue<bool>("AdFree"));
		Assert.Null(db.GetValue<string>("SelectedDriverHead"));
		int[] shown;
		Assert.False(db.TryGetValue("RacingLevelMenu_LastShownLevel", out shown));
	}

	[Fact]
	public void StringTrueReadsAsBoolAndWrongTypesFail()
	{
		GameDatabase db = GameDatabase.Instance;
		db.SetValue("Level01_Purchased", "true");
		bool purchased;
		Assert.True(db.TryGetValue("Level01_Purchased", out purchased));
		Assert.True(purchased);
		int number;
		// The same stored string "true" converts to bool but not to int, so TryGetValue fails
		// instead of giving a number.
		Assert.False(db.TryGetValue("Level01_Purchased", out number));
	}

	[Fact]
	public void SetValueIfKeyUniqueLeavesExistingValues()
	{
		GameDatabase db = GameDatabase.Instance;
		Assert.True(db.SetValueIfKeyUnique("Mountains01_Cleared", true));
		Assert.False(db.SetValueIfKeyUnique("Mountains01_Cleared", false));
		Assert.True(db.GetValue<bool>("Mountains01_Cleared"));
	}

	[Fact]
	public void SavedValuesKeepTheirTypesAcrossAReload()
	{
		GameDatabase db = GameDatabase.Instance;
		db.SetValue("Mountains01_BestTime", 42.25f);
		db.SetValue("NumberOfPlays", 3);
		db.SetValue("SelectedVehicle", "JumboRC");
		db.SetValue("GarageController_LastShownItem", new[] { 1, 2, 3 });
		db.SetValue("Unsaved", 1);
		db.Save();
		// Set after Save, so Reload drops it and the TryGetValue below fails.
		db.SetValue("AfterSave", 1);
		Reload();

		db = GameDatabase.Instance;
		Assert.Equal(42.25f, db.GetValue<float>("Mountains01_BestTime"));
		Assert.Equal(3, db.GetValue<int>("NumberOfPlays"));
		Assert.Equal("JumboRC", db.GetValue<string>("SelectedVehicle"));
		Assert.Equal(new[] { 1, 2, 3 }, db.GetValue<int[]>("GarageController_LastShownItem"));
		int after;
		Assert.False(db.TryGetValue("AfterSave", out after));
	}
}

public class StopWatchTests
{
	[Fact]
	public void CountDownRunsOnlyAfterStartAndStopsAtZero()
	{
		StopWatch watch = new StopWatch(1f, true, true);
		watch.Update(0.5f);
		Assert.Equal(1f, watch.CurrentTime);
		watch.Start();
		watch.Update(0.25f);
		Assert.Equal(0.75f, watch.CurrentTime);
		// Counting down from 1: nothing passes before Start, 0.25 leaves 0.75, and 5 more stops at
		// 0 instead of going negative. After AddTime(2), another 0.5 leaves 1.5, so the watch
		// keeps running after it reached zero.
		watch.Update(5f);
		Assert.Equal(0f, watch.CurrentTime);
		watch.AddTime(2f);
		watch.Update(0.5f);
		Assert.Equal(1.5f, watch.CurrentTime);
	}
}
