/*
 * Shows the levels of one tier as swipeable buttons and handles choosing, buying and starting
 * them. LoadLevelDefs builds a static list of level headers once, and the tier menu and splash
 * loader share it. OnShow filters that list by the tier stored by the tier menu and builds one
 * button per level. SetupLevelItem then picks each button's message from its purchase, clear and
 * coin state, and ProcessMessage acts on that message.
 */
using UnityEngine;
using ProGamesKit;
using ProGamesKit.UI;
using System.Collections.Generic;
using System;
using System.Linq;

public class RacingLevelMenu : UIController
{
	public CameraWarpPoint cameraWarpPoint;
	public UIElement currentLevelMenu;
	public UIElement tierNameElement;
	/// <summary>
	/// Each level button's onPressedMessage holds one of these three constants. SetupLevelItem
	/// chooses which one, and ProcessMessage switches on it.
	/// </summary>
	const string levelSelectedMessage = "itemSelected";
	const string requestLevelPurchaseMessage = "requestItemPurchase";
	const string insufficientFundsMessage = "insufficientFunds";
	string levelSceneName = "LevelLoading";
	public string onPurchaseSound = "cashTill";
	int selectedTier = 0;
	/// <summary>
	/// Indexed by tier number, so the entry order must match the tier values in the level headers.
	/// CreateLevelItem applies an icon only when the tier is below this array's length, 5.
	/// </summary>
	string[] tierIconNames = new string[]{"Forest", "Snow", "Desert", "City", "Forest"};
	string[] tierNames = new string[]{"Forest", "Snow", "Desert", "City", " Forest Extreme"};
	/// <summary>
	/// A purchase request sets this and the OK that follows reads it. Together with
	/// lastPressedLevelButton, it carries the pending purchase from one message to the next.
	/// </summary>
	LevelDefinition<string> lastLevelDef;
	UIButton lastPressedLevelButton;
	
	const string lastShownLevelIndexKey = "RacingLevelMenu_LastShownLevel";
	int[] lastShownLevelIndex = new int[5];
	
	public RacingSwipeSelector levelSelector;
	static List<LevelDefinition<string>> levelDefs;
	public static List<LevelDefinition<string>> LevelDefs 
	{
		get {return levelDefs;}
	}
	const string levelHeadersFileName = "LevelHeaders";
	int lastPressedLevelIndex;
	/// <summary>
	/// Builds the header cache once. In the editor it scans every text asset under
	/// Resources/Levels, keeps those that parse, orders them by tier then sort, and passes the list
	/// to SaveLevelHeadersToFile. Otherwise it reads the single LevelHeaders resource, and a failed
	/// read gives an empty list.
	/// </summary>
	public static void LoadLevelDefs()
	{
		if (levelDefs == null)
		{
			if (Application.isEditor)
			{
				levelDefs = new List<LevelDefinition<string>>();
				UnityEngine.Object[] textAssets = Resources.LoadAll("Levels", typeof(TextAsset));
	
				foreach (UnityEngine.Object o in textAssets)
				{
					Debug.Log("Loading level header info: \"" + o.name + "\"");
					LevelDefinition<string> levelHeader = LoadLevelHeader(o as TextAsset, o.name);
					if (levelHeader != null)
					{
						levelDefs.Add(levelHeader);
					}
				}
	
				levelDefs = levelDefs.OrderBy(l => l.tier).
									  ThenBy(l => l.sort).
									  ToList();
	
				SaveLevelHeadersToFile(levelHeadersFileName, levelDefs);
			}
			else
			{
				levelDefs = LoadLevelHeadersFromResource(levelHeadersFileName) ?? new List<LevelDefinition<string>>();
			}
			
			// Remove negative sorts which will be levels out of the list.
			levelDefs = levelDefs.Where(ld => ld.sort >= 0).ToList();
		}
	}
	/// <summary>
	/// Deserializes the whole level file but keeps only its header fields. The asset name, not the
	/// file's name field, becomes the level key behind the _Purchased, _Cleared and _BestTime
	/// entries. Any exception is logged and returns null, which the caller skips.
	/// </summary>
	protected static LevelDefinition<string> LoadLevelHeader(TextAsset textAsset, string levelName)
	{
		try
		{
			LevelDefinitionSplineLandscape levelDefinition = Serializer.Deserialize<LevelDefinitionSplineLandscape>(textAsset.text);
			
			LevelDefinition<string> result = new LevelDefinition<string>()
			{
				cost = levelDefinition.cost, 
				description = levelDefinition.description,
				level = levelName,
				name = levelDefinition.name,
				sort = levelDefinition.sort,
				tier = levelDefinition.tier,
			};
			
			return result;
		}
		catch (Exception e)
		{
			Debug.Log(e);
			return null;
		}
	}
	public static bool SaveLevelHeadersToFile(string fileName, List<LevelDefinition<string>> levelHeaders)
	{
		try
		{
			string filePath = Application.dataPath + "/Resources/" + fileName + ".txt";
			Debug.Log("Saving Level Header " + filePath);

			string result = Serializer.Serialize<List<LevelDefinition<string>>>(levelHeaders);

			return true;
		}
		catch (Exception e)
		{
			Debug.LogError(e);
			return false;
		}
	}
	/// <summary>
	/// A missing resource leaves textAsset null, so reading .text throws. That exception is caught
	/// and null is returned, which LoadLevelDefs turns into an empty list.
	/// </summary>
	public static List<LevelDefinition<string>> LoadLevelHeadersFromResource(string resourceName)
	{
		try
		{
			Debug.Log("Loading Level Headers from resource " + resourceName);
			TextAsset textAsset = Resources.Load(resourceName) as TextAsset;
			List<LevelDefinition<string>> result = Serializer.Deserialize<List<LevelDefinition<string>>>(textAsset.text);
			return result;
		}
		catch (Exception e)
		{
			Debug.Log(e);
			return null;
		}
	}
	
	
	/// <summary>
	/// Handles only senders whose exact runtime type is UIButton; subclasses and unmatched messages
	/// go to the base controller. The switch reads the button's onPressedMessage, not the message
	/// argument.
	/// </summary>
	public override void ProcessMessage(UIElement sender, string message)
	{
		GameDatabase gameDatabase = GameDatabase.Instance;
		
		if (sender.GetType() == typeof(UIButton))
		{
			UIButton uiButton = (UIButton)sender;
			string onPressedMessage = uiButton.onPressedMessage;
			string gameDatabaseValue = uiButton.gameDatabaseValue;
			string gameDatabaseKey = uiButton.gameDatabaseKey;
			
			switch (uiButton.onPressedMessage)
			{
				case levelSelectedMessage:
				{
					int levelIndex;
					LevelDefinition<string> levelDef = GetLevelDefFromDBVal(gameDatabaseValue, out levelIndex);
					
					GameDatabase.Instance.SetValue("NextLevelName", levelDef.level);
					lastPressedLevelButton = uiButton;
					lastPressedLevelIndex = levelIndex;
					
					RacingFadeToBlack.Instance.OnOut += OnFadedOutGoToLevel;
					RacingFadeToBlack.Instance.FadeOut();
				}
				return;
				
				case requestLevelPurchaseMessage:
				{
					int levelIndex;
					LevelDefinition<string> levelDef = GetLevelDefFromDBVal(gameDatabaseValue, out levelIndex);
					
					lastLevelDef = levelDef;
					lastPressedLevelButton = uiButton;
					lastPressedLevelIndex = levelIndex;
					
					MainMenuController.ShowConfirmDialog("Would you like to purchase this level?", levelDef.cost, 0);
				}
				return;
				
				case "OK":
				{
					MainMenuController.HideConfirmDialog();
					
					gameDatabase.SetValue(lastLevelDef.level + "_Purchased", true);
					CoinsManager.SubtractCoins(lastLevelDef.cost);
					
					if (!string.IsNullOrEmpty(onPurchaseSound))
					{
						SoundManager.Instance.PlaySound(onPurchaseSound);
					}
					
					// Running setup again on the same button switches its message to
					// levelSelectedMessage and replaces the cost text, so the next press starts
					// the level.
					SetupLevelItem(lastPressedLevelButton, lastLevelDef.name, lastLevelDef);
					
					GenerateLevelPreview(lastPressedLevelButton, true);
					GameDatabase.Instance.Save();
				}
				return;

				case insufficientFundsMessage:
				{
					MainMenuController.ShowInsufficientFundsDialog();
				}
				return;
				
				case "Cancel":
				{
					MainMenuController.HideAllDialogs();
				}
				return;
			}
		}
		
		base.ProcessMessage(sender, message);
	}

	/// <summary>
	/// Turns a button's gameDatabaseValue, the level's position within the selected tier, back into
	/// its header by repeating OnShow's filter. Example: with selectedTier 2 and value "3", it
	/// returns the fourth tier-2 level in tier-then-sort order. A non-numeric value returns null,
	/// and the failed parse sets levelIndex to 0.
	/// </summary>
	LevelDefinition<string> GetLevelDefFromDBVal(string dbVal, out int levelIndex)
	{
		levelIndex = -1;
		
		LevelDefinition<string> levelDef = null;
		
		if (int.TryParse(dbVal, out levelIndex))
		{
			LevelDefinition<string>[] items = LevelDefs.Where(l => l.tier == selectedTier).ToArray();
		
			levelDef = items[levelIndex];
		}
		
		return levelDef;
	}
	void OnFadedOutGoToLevel(object sender, EventArgs e)
	{
		GameDatabase.Instance.Save();
		SoundManager.Instance.StopMusic();
		Application.LoadLevel(levelSceneName);
	}
	
	public override void UpdateUI(float deltaTime)
	{
		base.UpdateUI(deltaTime);
	}
	
	protected override void OnShow()
	{
		UISystem.Instance.ModalListner = this;
		
		Camera.main.GetComponent<CameraWarpController>().WarpToPoint(cameraWarpPoint);
		
		
		if (!GameDatabase.Instance.TryGetValue<int>(TierMenu.lastShownTierSelectionKey, out selectedTier))
		{
			selectedTier = 0;
		}
		
		// A stored array of a different length is resized to tierNames.Length. Resizing keeps the
		// existing entries and pads with zeros, so indexing by any tier below that length stays in
		// range.
		if (!GameDatabase.Instance.TryGetValue<int[]>(lastShownLevelIndexKey, out lastShownLevelIndex))
		{
			lastShownLevelIndex = new int[5];
		}
		else if (lastShownLevelIndex.Length != tierNames.Length)
		{
			Array.Resize<int>(ref lastShownLevelIndex, tierNames.Length);
		}

		LoadLevelDefs();
		
		LevelDefinition<string>[] items = LevelDefs.Where(l => l.tier == selectedTier).ToArray();
		
		List<UIElement> itemList = new List<UIElement>();
		
		for (int i = 0; i < items.Length; i++)
		{
			LevelDefinition<string> levelDef = items[i];
			
			// The loop index i becomes the button's gameDatabaseValue, and GetLevelDefFromDBVal
			// later resolves it with the same tier filter.
			itemList.Add(CreateLevelItem(levelDef.name, i, levelDef));
		}
		
		levelSelector.InitialiseItemList(itemList.ToArray(), 16f);
		
		levelSelector.SetSwipeOffsetToIndex(lastShownLevelIndex[selectedTier]);
		
		CoinsTally.Instance.Show();
		GemsTally.Instance.Show();
		
		for (int i = 0; i < items.Length; i++)
		{
			LevelDefinition<string> item = items[i];

			UIButton itemButton = itemList[i] as UIButton;
			// Reads purchase state back from the message SetupLevelItem assigned: owned levels get
			// levelSelectedMessage, locked ones another message.
			bool isPurchased = itemButton.onPressedMessage == levelSelectedMessage;
			
			GenerateLevelPreview(itemButton, isPurchased);
		}
		
		
		base.OnShow();
	}
	protected override void OnHide()
	{
		UISystem.Instance.ModalListner = null;
		base.OnHide();
	}
	
	/// <summary>
	/// Clones the LevelItemTemplate element, hides the template itself, and parents the clone under
	/// currentLevelMenu. The local selectedTier shadows the field and takes the level's own tier,
	/// which picks the frame icon.
	/// </summary>
	UIElement CreateLevelItem(string levelName, int levelIndex, LevelDefinition<string> levelDef)
	{
		int selectedTier = levelDef.tier;
		
		GameObject levelButtonTemplate = UISystem.Instance.GetElement("LevelItemTemplate").transform.gameObject;
		
		UIElement buttonTemplate = levelButtonTemplate.GetComponent<UIElement>();
		buttonTemplate.RequestHide();
		
		GameObject newElement = Instantiate(levelButtonTemplate,
										   Vector3.zero,
										   Quaternion.identity) as GameObject;

		UIButton newButton = newElement.GetComponent<UIButton>();
										   
		newElement.transform.parent = currentLevelMenu.transform;
		
		newElement.name = levelName;
		
		newElement.transform.localPosition = new Vector3(0, -1.0f, -0.1f);
		
		if (selectedTier < tierIconNames.Length)
		{
			newButton.frameName = tierIconNames[selectedTier];
			newButton.frameNamePressed = tierIconNames[selectedTier];
			newButton.maintainFrameAspect = true;
		}
					
		newButton.onPressedMessage = levelSelectedMessage;
		newButton.gameDatabaseValue = levelIndex.ToString();
		
		newButton.transform.FindChild("Title").GetComponent<UIElement>().TextValue = levelName;
		
		SetupLevelItem(newButton, levelName, levelDef);
		
		return newButton;
	}
	
	/// <summary>
	/// A level counts as owned when its cost is 0 or any value is stored under its _Purchased key.
	/// Owned levels show the formatted best time if cleared with a time, "Completed!" if cleared
	/// without one, and otherwise nothing. Locked levels show the cost and get the purchase message
	/// when coins cover it; for example, cost 500 with 300 coins gives insufficientFundsMessage.
	/// </summary>
	void SetupLevelItem(UIButton newButton, string levelName, LevelDefinition<string> levelDef)
	{
		string valueText = string.Empty;
		string gameDatabaseValue = string.Empty;
		int coinTotal = 0;

		try
		{
			// If reading the total throws, coinTotal stays 0, so every locked level with a cost
			// above 0 gets the insufficient-funds message.
			coinTotal = CoinsManager.GetTotalCoins();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		
		bool purchased;
		
		if (levelDef.cost == 0 ||
			GameDatabase.Instance.TryGetValue<bool>(levelDef.level + "_Purchased", out purchased))
		{
			bool cleared;
			string clearedKey = levelDef.level + "_Cleared";
			string bestTimeKey = levelDef.level + "_BestTime";
			
			if (!GameDatabase.Instance.TryGetValue<bool>(clearedKey, out cleared))
			{
				cleared = false;
			}
			
			purchased = true;
			
			if (cleared)
			{
				float bestTime;
				if (!GameDatabase.Instance.TryGetValue<float>(bestTimeKey, out bestTime))
				{
					valueText = "Completed!";
				}
				else
				{
					valueText = UITimeDisplay.GetFormattedTime(bestTime);
				}
			}
			else
			{
				valueText = string.Empty;
			}
					
			newButton.onPressedMessage = levelSelectedMessage;
			gameDatabaseValue = levelSelectedMessage;

		}
		else
		{
			purchased = false;
			valueText = "~ " + levelDef.cost.ToString();
			
			if (coinTotal >= levelDef.cost)
			{
				newButton.onPressedMessage = requestLevelPurchaseMessage;
				gameDatabaseValue = requestLevelPurchaseMessage;
			}
			else
			{
				newButton.onPressedMessage = insufficientFundsMessage;
				gameDatabaseValue = insufficientFundsMessage;
			}
		}
		
		newButton.transform.FindChild("Value").GetComponent<UIElement>().TextValue = valueText;
	}
	
	void GenerateLevelPreview(UIButton button, bool purchased)
	{
		if (!purchased)
		{
			button.SetFrameTint(new Color(0.15f, 0.15f, 0.15f));
		}
		else
		{
			button.SetFrameTint(Color.white);
		}
	}
}
