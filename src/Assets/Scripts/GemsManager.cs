using ProGamesKit;

// The player's gems, kept in the GameDatabase
public static class GemsManager
{
	/// <summary>
	/// Every change reads and writes this one key, so the total is shared by all callers.
	/// </summary>
	const string totalKey = "TotalGems";

	public static int GetTotalGems()
	{
		return GameDatabase.Instance.GetValue<int>(totalKey);
	}

	public static void AddGems(int amount)
	{
		GameDatabase.Instance.SetValue(totalKey, GetTotalGems() + amount);
	}

	public static void SubtractGems(int amount)
	{
		// A negative amount adds gems instead. Nothing here stops the stored total from going
		// below zero.
		AddGems(-amount);
	}

	// Only a player with no gems stored yet gets them
	public static void SetStartingGems(int amount)
	{
		GameDatabase.Instance.SetValueIfKeyUnique(totalKey, amount);
	}
}
