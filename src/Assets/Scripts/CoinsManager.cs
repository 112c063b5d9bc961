using ProGamesKit;

// The player's coins, kept in the GameDatabase
public static class CoinsManager
{
	const string totalKey = "TotalCoins";

	public static int GetTotalCoins()
	{
		return GameDatabase.Instance.GetValue<int>(totalKey);
	}

	public static void AddCoins(int amount)
	{
		// Negative amounts subtract; the total is not clamped here.
		GameDatabase.Instance.SetValue(totalKey, GetTotalCoins() + amount);
	}

	public static void SubtractCoins(int amount)
	{
		// Callers are expected to have checked the balance first.
		AddCoins(-amount);
	}

	// Only a player with no coins stored yet gets them
	public static void SetStartingCoins(int amount)
	{
		GameDatabase.Instance.SetValueIfKeyUnique(totalKey, amount);
	}
}
