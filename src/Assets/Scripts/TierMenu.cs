/*
 * Shows one swipeable button per tier with the share of its levels cleared, and passes the chosen
 * tier to the level menu. OnShow loads RacingLevelMenu's shared header cache, builds a button for
 * every entry in tierNames and restores the swipe to the last chosen tier. Pressing a tier stores
 * its index under lastShownTierSelectionKey, which RacingLevelMenu.OnShow reads, then navigates to
 * that menu.
 */
using UnityEngine;
using ProGamesKit;
using ProGamesKit.UI;
using System.Collections.Generic;
using System.Linq;

public class TierMenu : UIController
{
	public CameraWarpPoint cameraWarpPoint;
	public UIElement tierNameElement;
	public UIElement tierPercentElement;
	const string tierSelectedMessage = "TierMenu_TierSelected";

	string[] tierIconNames = new string[]{"Forest", "Snow", "Desert", "City", "Forest"};
	string[] tierNames = new string[]{"Forest", "Snow", "Desert", "City", " Forest Extreme"};
	/// <summary>
	/// RacingLevelMenu reads the chosen tier from this same key, and this menu writes it when a
	/// tier is pressed.
	/// </summary>
	public const string lastShownTierSelectionKey = "RacingLevelMenu_LastShownTier";
	public RacingSwipeSelector tierSelector;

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
				case tierSelectedMessage:
				{
					// gameDatabaseValue holds the tier index set in CreateTier, so parsing it
					// gives the tier number.
					GameDatabase.Instance.SetValue(lastShownTierSelectionKey, int.Parse(gameDatabaseValue));
					UISystem.Instance.NavigateTo("RacingLevelMenu");
				}
				return;
			}
		}
		
		base.ProcessMessage(sender, message);
	}
	
	public override void UpdateUI(float deltaTime)
	{
		base.UpdateUI(deltaTime);
	}

	protected override void OnShow()
	{
		UISystem.Instance.ModalListner = this;
		
		Camera.main.GetComponent<CameraWarpController>().WarpToPoint(cameraWarpPoint);

		int selectedTier;
		if (!GameDatabase.Instance.TryGetValue<int>(lastShownTierSelectionKey, out selectedTier))
		{
			selectedTier = 0;
		}
		
		RacingLevelMenu.LoadLevelDefs();

		List<UIElement> itemList = new List<UIElement>();
		
		// The number of buttons follows tierNames (5 entries), whichever tiers the level data
		// actually uses.
		for (int i = 0; i < tierNames.Length; i++)
		{
			string tierName = tierNames[i];
			
			itemList.Add(CreateTier(tierName, i));
		}
		
		tierSelector.InitialiseItemList(itemList.ToArray(), 16f);
		
		tierSelector.SetSwipeOffsetToIndex(selectedTier);
		
		CoinsTally.Instance.Show();
		GemsTally.Instance.Show();
		
		base.OnShow();
	}
	protected override void OnHide()
	{
		UISystem.Instance.ModalListner = null;
		// Hides the selector explicitly along with the menu.
		tierSelector.RequestHide();
		base.OnHide();
	}
	
	/// <summary>
	/// Counts the tier's levels that have true stored under their _Cleared key and turns that into
	/// a rounded percentage. It then clones TierItemTemplate under this menu with the tier's icon,
	/// name and percentage. Example: 2 of 3 levels cleared gives 2/3*100 = 66.67, shown as 67%.
	/// </summary>
	UIElement CreateTier(string tierName, int tierIndex)
	{
		LevelDefinition<string>[] levelsInTier = RacingLevelMenu.LevelDefs.Where(l => l.tier == tierIndex).ToArray();
		int maxLevels = levelsInTier.Length;
		int levelsCleared = 0;
		foreach(LevelDefinition<string> def in levelsInTier)
		{
			bool cleared;
			string clearedKey = def.level + "_Cleared";
			if (!GameDatabase.Instance.TryGetValue<bool>(clearedKey, out cleared))
			{
				cleared = false;
			}
			if (cleared)
			{
				levelsCleared++;
			}
		}
		
		int percent = Mathf.RoundToInt((float)levelsCleared / maxLevels * 100);
		
		GameObject tierButtonTemplate = UISystem.Instance.GetElement("TierItemTemplate").transform.gameObject;
		
		UIElement buttonTemplate = tierButtonTemplate.GetComponent<UIElement>();
		buttonTemplate.RequestHide();
		
		GameObject newElement = Instantiate(tierButtonTemplate,
										   Vector3.zero,
										   Quaternion.identity) as GameObject;

		UIButton newButton = newElement.GetComponent<UIButton>();
										   
		newElement.transform.parent = transform;
		
		newElement.name = "TierSelectorButton";
		
		newElement.transform.localPosition = new Vector3(0, -1.0f, -0.1f);
		
		if (tierIndex < tierIconNames.Length)
		{
			newButton.frameName = tierIconNames[tierIndex];
			newButton.frameNamePressed = tierIconNames[tierIndex];
			newButton.maintainFrameAspect = true;
		}
					
		newButton.onPressedMessage = tierSelectedMessage;
		newButton.gameDatabaseValue = tierIndex.ToString();
		

		newButton.transform.FindChild("Title").GetComponent<UIElement>().TextValue = tierName;
		newButton.transform.FindChild("Value").GetComponent<UIElement>().TextValue = percent.ToString() + "%";

		return newButton;
	}
}
