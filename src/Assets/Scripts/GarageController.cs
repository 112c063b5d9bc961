using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

using ProGamesKit;
using ProGamesKit.UI;

/// <summary>
/// GarageController connects UI elements to vehicle and part managers.
/// </summary>
public class GarageController : UIController
{
	/// <summary>
	/// The camera warp point that the camera will warp to when this controller is shown.
	/// </summary>
	public CameraWarpPoint cameraWarpPoint;
		
	/// <summary>
	/// A reference to the VehicleSpawner that the garage can interact with.
	/// </summary>
	public VehicleSpawner spawner;
	
	/// <summary>
	/// A reference to the UIButton that buys the next upgrade level
	/// of the currently shown item.
	/// </summary>
	public UIButton currentItemUpgradeElement;
	
	/// <summary>
	/// A reference to the UISegmentMeter that can display the upgrade level
	/// of the selected item.
	/// </summary>
	public UISegmentMeter currentItemUpgradeMeter;
	
	public RacingListSelector upgradeItemSelector;
	
	/// <summary>
	/// A reference to the handling meter, which refreshes with the changes
	/// to the current car.
	/// </summary>
	public UISegmentMeter carHandlingMeter;
	
	/// <summary>
	/// A reference to the power meter, which refreshes with the changes
	/// to the current car.
	/// </summary>
	public UISegmentMeter carPowerMeter;
	
	/// <summary>
	/// A reference to the grip meter, which refreshes with the changes
	/// to the current tyres.
	/// </summary>
	public UISegmentMeter carGripMeter;

	/// <summary>
	/// Sound that plays when the part is purchased.
	/// </summary>
	public string onPurchaseSound = "cashTill";
	
	/// <summary>
	/// Sound that plays when the vehicle is purchased.
	/// </summary>
	public string onPurchaseVehicleSound = "CarPurchase";
	
	/// <summary>
	/// Keeps track of which category is selected.
	/// </summary>
	int currentCategoryIndex = 0;
	
	/// <summary>
	/// Keeps track of which item is selected.
	/// </summary>
	int currentItemIndex = 0;
	
	/// <summary>
	/// Keeps the y position of the category buttons.
	/// </summary>
	float categoryButtonsY = 8.5f;
	
	float categoryButtonsWidth = 14f;
	/// <summary>
	/// These category arrays are parallel and indexed by currentCategoryIndex; all must keep five
	/// entries in the same order.
	/// </summary>
	string[] categoryNames = new string[] { "Car", "Wheels", "Engine", "Panel Kit", "Driver" };
	string[] categoryButtonFrameNames = new string[] { "Car", "Wheel", "Engine", "Paint", "Driver" };
	/// <summary>
	/// Empty means the category has no upgrade meter; the meter is hidden.
	/// </summary>
	string[] categoryUpgradeOnNames = new string[] { "Upgrade_onhandling", "Upgrade_ongrip", "Upgrade_onpower", string.Empty, string.Empty };
	string[] categoryPartTypes = new string[] { "Car", "Wheel", "Engine", "PanelKit", "DriverHead" };

	
	int[] lastShownItemIndex = new int[5];
	const string categorySelectedMessage = "categoryselected";
	const string itemSelectedMessage = "itemSelected";
	const string requestItemPurchaseMessage = "requestItemPurchase";
	
	const string itemPurchasedMessage = "itemPurchased";
	const string itemUpgradedMessage = "itemUpgraded";
	const string insufficientFundsMessage = "insufficientFunds";
	const string insufficientGemsMessage = "insufficientGems";
	
	const string lastShownItemIndexKey = "GarageController_LastShownItem";
	const string lastShownCategoryIndexKey = "GarageController_LastShownCategory";
	
	UIButton[] categoryButtons;
	Transform categoryButtonsParent;
	
	List<VehicleParts.Part> categoryItems;
	UIElement currentItemButton;
	
	UIButton currentItemPriceElement;
	UIElement currentItemTitleElement;
	
	public override void ProcessMessage(UIElement sender, string message)
	{
		// Process messages from buttons.
		if (sender.GetType() == typeof(UIButton))
		{
			UIButton button = (UIButton)sender;
	
			// Get the message from the button.
			string onPressedMessage = button.onPressedMessage;
			string gameDatabaseValue = button.gameDatabaseValue;
			string gameDatabaseKey = button.gameDatabaseKey;
			
			// Generate a key name for the upgrades.
			string upgradeLevelGameDatabaseKey;
			
			// Build some references to the current values that we need to work with.
			GameDatabase gameDatabaseInstance = GameDatabase.Instance;
			// Read before the switch, so categoryItems and currentItemIndex must be valid for
			// every button press, category buttons included.
			VehicleParts.Part currentPart = categoryItems[currentItemIndex];
			
			switch (button.onPressedMessage)
			{
				case categorySelectedMessage:
					// Make sure that we generate the list of items and change to this category
					// when a category button is pressed.
					currentCategoryIndex = categoryNames.ToList().IndexOf(sender.name);
					CreateCategoryOptions();
					break;
					
				case itemSelectedMessage:
					ApplyCurrentItem();
					break;
					
				case requestItemPurchaseMessage:
					MainMenuController.ShowConfirmDialog("Would you like to purchase " + currentPart.name + "?", currentPart.cost, currentPart.costGems);
					break;
					
				case itemUpgradedMessage:
					// Level 2 to 3 on a part with 5 increments and cost 2000 charges 2000 / 5 * 3
					// = 1200.
					upgradeLevelGameDatabaseKey = currentPart.PurchaseKey + "_UpgradeLevel";
					
					int newUpgradeLevel = gameDatabaseInstance.GetValue<int>(upgradeLevelGameDatabaseKey) + 1;
					int upgradeCost = GetUpgradeCost(currentPart, newUpgradeLevel);
					
					// Save the information to the database.
					gameDatabaseInstance.SetValue(upgradeLevelGameDatabaseKey, newUpgradeLevel);
					CoinsManager.SubtractCoins(upgradeCost);
					
					ApplyCurrentItem();
					
					if (string.IsNullOrEmpty(this.onPurchaseSound) == false)
						SoundManager.Instance.PlaySound(this.onPurchaseSound);
					break;
					
				// Reached through ConfirmPurchaseController, which hands OK to the modal listener
				// set in OnShow.
				case "OK":
	
					// Save the information to the database.
					MainMenuController.HideConfirmDialog();
					gameDatabaseInstance.SetValue(currentPart.PurchaseKey + "_Purchased", true);
					// Both prices are charged; the unused one is zero.
					CoinsManager.SubtractCoins(currentPart.cost);
					GemsManager.SubtractGems(currentPart.costGems);
					
					// Initialise the upgrade level.
					if (currentPart.increments > 0)
						gameDatabaseInstance.SetValue(currentPart.PurchaseKey + "_UpgradeLevel", 0);
					
					// Applied straight away, so a bought part is also fitted.
					ApplyCurrentItem();
					
					// Play sound for the right occasion.
					string soundname = this.onPurchaseSound;
					if (currentPart.GetType() == typeof(VehicleParts.VehicleSetup))
						soundname = this.onPurchaseVehicleSound;
						
					if (string.IsNullOrEmpty(soundname) == false)
						SoundManager.Instance.PlaySound(soundname);
					
					// Save immediately.
					GameDatabase.Instance.Save();
					break;
					
				case insufficientFundsMessage:
					MainMenuController.ShowInsufficientFundsDialog();
					break;
				
				case insufficientGemsMessage:
					MainMenuController.ShowInsufficientGemsDialog();
					break;
					
				case "Cancel":
					MainMenuController.HideAllDialogs();
					break;
					
				case "ShowHandlingUpgrade":
					this.ShowHandlingUpgrade();
					break;
				
				case "ShowGripUpgrade":
					this.ShowGripUpgrade();
					break;
					
				case "ShowPowerUpgrade":
					this.ShowPowerUpgrade();
					break;
					
				default:
					base.ProcessMessage(sender, message);
					break;
			}
		}
		else
		{
			base.ProcessMessage(sender, message);
		}
	}
	
	public override void UpdateUI (float deltaTime)
	{
		base.UpdateUI (deltaTime);
	}
	
	protected override void OnShow ()
	{
		// Register as the holder of the modal dialog.
		UISystem.Instance.ModalListner = this;
		
		MainMenuController.RefreshAdmobStatus(true);
		
		// Warp the camera.
		Camera.main.GetComponent<CameraWarpController>().WarpToPoint(this.cameraWarpPoint);
		
		// Copy across state info.
		if (GameDatabase.Instance.TryGetValue<int>(lastShownCategoryIndexKey, out this.currentCategoryIndex) == false)
			this.currentCategoryIndex = 0;
		if (GameDatabase.Instance.TryGetValue<int[]>(lastShownItemIndexKey, out this.lastShownItemIndex) == false)
			this.lastShownItemIndex = new int[5];
		
		// Subscript to event before creating interface.
		this.upgradeItemSelector.OnNewItemGenerated += this.upgradeItemSelector_OnNewItemGenerated;
		
		// Buttons are built first because CreateCategoryOptions sets their frames.
		this.CreateCategoryButtons();
		this.CreateCategoryOptions();
		
		// Show the tallies involved.
		CoinsTally.Instance.Show();
		GemsTally.Instance.Show();
		
		// Show the vehicle stats.
		this.GenerateVehicleStats();
		
		// Refresh the children after loading the data up.
		UISystem.Instance.RefreshChildren();
		
		base.OnShow ();
	}

	private void upgradeItemSelector_OnNewItemGenerated (object listItem, RacingListSelector.ListSelectorEventArgs e)
	{
		this.currentItemIndex = this.categoryItems.IndexOf(listItem as VehicleParts.Part); // These should both be Part type
		e.outElement = this.CreateCurrentItem();
	}
	
	protected override void OnHide ()
	{
		// Unregister as the holder of the modal dialog.
		UISystem.Instance.ModalListner = null;
		this.upgradeItemSelector.OnNewItemGenerated -= this.upgradeItemSelector_OnNewItemGenerated;
		
		base.OnHide ();
	}
	
	protected void RespawnVehicle()
	{
		GameDatabase.Instance.Save();
		this.spawner.Respawn();
		
		// Recomputed after the respawn since the stats read spawner.VehicleDefinition.
		this.GenerateVehicleStats();
	}
	
	private void GenerateVehicleStats()
	{
		// Only if the attached meter is available.
		if (this.carHandlingMeter != null)
		{
			// We need to calculate a new handling measure so we cant use the 
			// traditional functions for figuring it out.
			VehicleParts.VehicleDefintion vehicleDef = this.spawner.VehicleDefinition;
			VehicleParts.VehicleSetup vehicleSetup = vehicleDef.setupInfo;
			
			float handlingValue = VehicleParts.CalculateUpgradedParam (vehicleSetup, vehicleSetup.handling, vehicleSetup.maxHandling);
			float maxHandling = vehicleSetup.maxHandling;
			// Meters take whole numbers, so values are scaled by 100: handling 0.75 shows as 75.
			this.carHandlingMeter.SetValue(Mathf.RoundToInt(handlingValue * 100f), Mathf.RoundToInt(maxHandling * 100f), 100);
		}
		
		// Only if the attached meter is available.
		if (this.carPowerMeter != null)
		{
			VehicleParts.Engine engine = this.spawner.VehicleDefinition.engine;
			float powerValue = VehicleParts.CalculateUpgradedParam(engine, engine.torque, engine.maxTorque);
			float speedValue = VehicleParts.CalculateUpgradedParam(engine, engine.speed, engine.maxSpeed);
			
			// Torque is scaled by 300 and speed by 85, then averaged: torque 150, speed 85 gives
			// (0.5 + 1) / 2 = 0.75, shown as 75.
			float average = ((powerValue / 300f) + (speedValue / 85f)) / 2f;
			float maxAverage = ((engine.maxTorque / 300f) + (engine.maxSpeed / 85f)) / 2f;
			this.carPowerMeter.SetValue(Mathf.RoundToInt(average * 100f), Mathf.RoundToInt(maxAverage * 100f), 100);
		}
		
		// Only if the attached meter is available.
		if (this.carGripMeter != null)
		{
			// Grip is taken from the front wheel only.
			VehicleParts.Wheel wheelData = this.spawner.VehicleDefinition.wheelFront;
			float gripValue = VehicleParts.CalculateUpgradedParam(wheelData, wheelData.grip, wheelData.maxGrip);
			float maxGripValue = wheelData.maxGrip;
			this.carGripMeter.SetValue(Mathf.RoundToInt(gripValue * 100f), Mathf.RoundToInt(maxGripValue * 100f), 100);
		}
	}
	
	private void CreateCategoryButtons()
	{
		// Destroyed at once so a single "Categories" object is under this controller.
		if (this.categoryButtonsParent != null)
			DestroyImmediate(this.categoryButtonsParent.gameObject);
			
		this.categoryButtonsParent = new GameObject("Categories", new Type[] { typeof(UIElement) }).transform;
		this.categoryButtonsParent.parent = this.transform;
		
		UIElement parentObjectElement = this.categoryButtonsParent.GetComponent<UIElement>();
		parentObjectElement.anchorX = UIElement.AnchorX.Right;
		parentObjectElement.anchorY = UIElement.AnchorY.Top;
		parentObjectElement.anchorOffsetX = 14f;
		parentObjectElement.anchorOffsetY = 2.5f;
		parentObjectElement.UpdatePosFromAnchor();
		
		parentObjectElement.InitUI();
		parentObjectElement.Show();
		
		this.categoryButtons = new UIButton[this.categoryNames.Length];
		
		Transform template = UISystem.Instance.GetElement("CategoryTemplate").transform;
		template.GetComponent<UIElement>().RequestHide();
		
		// Starts at -7 and steps 14 / 5 + 4 / 3, about 4.13: buttons at about -7, -2.87, 1.27,
		// 5.4, 9.53.
		float x = -(this.categoryButtonsWidth / 2f);
		for (int i = 0; i < this.categoryNames.Length; i ++)
		{
			GameObject categoryObject = GameObject.Instantiate(template.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
			UIButton categoryButton = categoryObject.GetComponent<UIButton>();
			categoryObject.transform.parent = this.categoryButtonsParent;
			categoryObject.name = this.categoryNames[i];
			categoryButton.transform.localPosition = new Vector3(x, 0f, 0f);
			categoryButton.frameName = categoryButtonFrameNames[i] + "Off";
			categoryButton.frameNamePressed = categoryButtonFrameNames[i] + "On";
			categoryButton.maintainFrameAspect = true;
			categoryButton.onPressedMessage = categorySelectedMessage;
			categoryButton.InitUI();
			categoryButton.Show();
			
			this.categoryButtons[i] = categoryButton;
			
			x += categoryButtonsWidth / categoryNames.Length + (4f / 3f);
		}
	}
	
	private void CreateCategoryOptions()
	{
		try
		{
			// Stored before building, so it is kept even if building fails below.
			GameDatabase.Instance.SetValue(lastShownCategoryIndexKey, currentCategoryIndex);
			string currentVehicle = GameDatabase.Instance.GetValue<string>("SelectedVehicle");
			// A stored vehicle that is not in the list gives null; the exception is logged below
			// and the lists keep their previous contents.
			VehicleParts.VehicleSetup vehicleSetupDefinition = VehicleParts.Instance.vehicles
				.Where(v => v.name == currentVehicle)
				.FirstOrDefault();
			int vehicleLevel = vehicleSetupDefinition.level;
			bool allEngines = vehicleSetupDefinition.availableEngines == null;
			Debug.Log("Generating item list for level " + vehicleLevel.ToString() + " vehicle");
			
			// Collect all the parts available for this vehicle
			List<VehicleParts.Part>[] itemLists = new List<VehicleParts.Part>[]
			{
				VehicleParts.Instance.vehicles.Select (p => (VehicleParts.Part)p).ToList(),
				VehicleParts.Instance.wheels.Where (p => vehicleLevel == p.level).Select (p => (VehicleParts.Part)p).ToList(),
				VehicleParts.Instance.engines.Where (p => allEngines || vehicleLevel == p.level && vehicleSetupDefinition.availableEngines.Contains(p.name)).Select (p => (VehicleParts.Part)p).ToList(),
				VehicleParts.Instance.panelKits.Where (p => vehicleLevel == p.level && vehicleSetupDefinition.availablePanelKits.Contains(p.name)).Select (p => (VehicleParts.Part)p).ToList(),
				VehicleParts.Instance.driverheads.Select (p => (VehicleParts.Part)p).ToList()
			};
			
			// Select the list depending on the category.
			this.categoryItems = itemLists[this.currentCategoryIndex];
			
			// The applied part is found by reference, so currentItemIndex is -1 when it is not in
			// this list.
			this.currentItemIndex = this.categoryItems.IndexOf(this.GetCurrentAppliedPartDefForCategory(this.currentCategoryIndex));
			
			this.upgradeItemSelector.CreateItemList(this.categoryItems.Select (l => (object)l).ToList(), this.currentItemIndex);
			
			Debug.Log("Item list length = " + this.categoryItems.Count.ToString());
			
			// Select the appropriate buttons.
			for (int i = 0; (i < categoryButtons.Length); i ++)
			{
				UIButton categoryButton = categoryButtons[i];
				// The selected category shows its On frame and cannot be pressed again.
				if (i == currentCategoryIndex)
				{
					categoryButton.frameName = categoryButtonFrameNames[i] + "On";
					categoryButton.frameNamePressed = categoryButtonFrameNames[i] + "On";
					categoryButton.PressEnabled = false;
					
					// Build sprites immediately to turn off transitions.
					categoryButton.CreateFrameSprites(categoryButtonFrameNames[i] + "On");
				}
				else
				{
					categoryButton.frameName = categoryButtonFrameNames[i] + "Off";
					categoryButton.frameNamePressed = categoryButtonFrameNames[i] + "On";
					categoryButton.PressEnabled = true;
					
					// Build sprites immediately to turn off transitions.
					categoryButton.UpdatePressedFrameSprite(false, true);
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}
	
	/// <summary>
	/// There should only be one item at a time, so destroy the old one.
	/// </summary>
	private UIElement CreateCurrentItem ()
	{
		if (this.currentItemButton != null)
			DestroyImmediate(this.currentItemButton.gameObject);
		
		if (categoryItems == null || categoryItems[currentItemIndex] == null)
			return null;
		
		VehicleParts.Part currentPart = categoryItems[currentItemIndex];
		
		Transform template = UISystem.Instance.GetElement("GarageItemTemplate").transform;
		template.GetComponent<UIElement>().RequestHide();
		
		GameObject itemObject = GameObject.Instantiate(template.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
		UIButton itemButton = itemObject.GetComponent<UIButton>();
		itemObject.transform.parent = this.upgradeItemSelector.transform;
		itemObject.name = currentPart.name;
		itemObject.transform.localPosition = new Vector3(0f, 0f, -0.1f);
		itemButton.frameName = currentPart.icon;
		itemButton.frameNamePressed = string.Empty;
		itemButton.maintainFrameAspect = true;
		itemButton.onPressedMessage = itemSelectedMessage;
		itemButton.InitUI();
		itemButton.Show();
		
		// Set up the price.
		this.currentItemPriceElement = this.upgradeItemSelector.transform.FindChild("ItemPrice").GetComponent<UIButton>();
		this.currentItemTitleElement = this.upgradeItemSelector.transform.FindChild("ItemTitle").GetComponent<UIElement>();
		
		// Defaults.
		int gamePlayersCoins = 0;
		int gamePlayersGems = 0;
		
		this.currentItemTitleElement.TextValue = currentPart.name;
		
		try
		{
			gamePlayersCoins = CoinsManager.GetTotalCoins();
			gamePlayersGems = GemsManager.GetTotalGems();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		
		bool purchased;
		// Free parts, or any stored "_Purchased" value, count as owned; the stored value itself is
		// not read.
		if ((currentPart.cost == 0 && currentPart.costGems == 0) ||
			GameDatabase.Instance.TryGetValue<bool>(currentPart.PurchaseKey + "_Purchased", out purchased))
		{
			purchased = true;
			this.currentItemPriceElement.TextValue = string.Empty;
			itemButton.onPressedMessage = itemSelectedMessage;
			this.currentItemPriceElement.onPressedMessage = itemSelectedMessage;
		}
		else
		{
			purchased = false;
			// Gems take precedence: a part with both prices shows and checks only gems here.
			if (currentPart.costGems > 0)
			{
				// Show the price.
				this.currentItemPriceElement.TextValue = "% " + currentPart.costGems.ToString();
				
				// Can we afford it?
				if (gamePlayersGems >= currentPart.costGems)
				{
					// Button and price label carry the same message, so tapping either does the
					// same thing.
					itemButton.onPressedMessage = requestItemPurchaseMessage;
					this.currentItemPriceElement.onPressedMessage = requestItemPurchaseMessage;
				}
				else
				{
					itemButton.onPressedMessage = insufficientGemsMessage;
					this.currentItemPriceElement.onPressedMessage = insufficientGemsMessage;
				}
			}
			else if (currentPart.cost > 0)
			{
				// Show the price.
				this.currentItemPriceElement.TextValue = "~ " + currentPart.cost.ToString();
				
				// Can we afford it?
				if (gamePlayersCoins >= currentPart.cost)
				{
					itemButton.onPressedMessage = requestItemPurchaseMessage;
					this.currentItemPriceElement.onPressedMessage = requestItemPurchaseMessage;
				}
				else
				{
					itemButton.onPressedMessage = insufficientFundsMessage;
					this.currentItemPriceElement.onPressedMessage = insufficientFundsMessage;
				}
			}
		}
		
		// Build the preview.
		this.GenerateItemPreview(itemButton, purchased);
		
		// Reference the current button.
		this.currentItemButton = itemButton;
		
		// Upgradable part.
		if (purchased && currentPart.increments > 0 && this.currentItemUpgradeElement != null)
		{
			int currentUpgradeLevel = 0;
			
			if (GameDatabase.Instance.TryGetValue<int>(currentPart.PurchaseKey + "_UpgradeLevel", out currentUpgradeLevel) == false)
			{
				// Writes 0 if the level is missing, so the upgrade key always exists once an owned
				// upgradable part is shown.
				GameDatabase.Instance.SetValue(currentPart.PurchaseKey + "_UpgradeLevel", 0);
				currentUpgradeLevel = 0;
			}
			
			int upgradeCost = GetUpgradeCost(currentPart, currentUpgradeLevel + 1);
			
			// At the last level the upgrade button is hidden and sends nothing.
			if (currentUpgradeLevel < currentPart.increments)
			{
				this.currentItemUpgradeElement.PressEnabled = true;
				this.currentItemUpgradeElement.TextValue = "  ~" + upgradeCost.ToString();
				
				if (gamePlayersCoins >= upgradeCost)
				{
					this.currentItemUpgradeElement.onPressedMessage = itemUpgradedMessage;
				}
				else
				{
					this.currentItemUpgradeElement.onPressedMessage = insufficientFundsMessage;
				}
				
				if (this.currentItemUpgradeElement.IsHidden)
					this.currentItemUpgradeElement.Show();
			}
			else
			{
				this.currentItemUpgradeElement.PressEnabled = false;
				this.currentItemUpgradeElement.onPressedMessage = string.Empty;
				this.currentItemUpgradeElement.RequestHide();
			}
			
			if (this.currentItemUpgradeMeter != null)
			{
				string spriteUpgradeMeter = this.categoryUpgradeOnNames[this.currentCategoryIndex];
				if (string.IsNullOrEmpty(spriteUpgradeMeter))
				{
					this.currentItemUpgradeMeter.RequestHide();
				}
				else
				{
					this.currentItemUpgradeMeter.spriteNameOn = spriteUpgradeMeter;
					// Filled from 0 to increments; level 2 of 5 lights two segments.
					this.currentItemUpgradeMeter.SetValue(currentUpgradeLevel, 0, currentPart.increments);
					this.currentItemUpgradeMeter.Show();
				}
			}
		}
		else
		{
			if (this.currentItemUpgradeElement != null)
			{
				this.currentItemUpgradeElement.RequestHide();
			}
			
			if (this.currentItemUpgradeMeter != null)
			{
				this.currentItemUpgradeMeter.RequestHide();
			}
		}
		
		return this.currentItemButton;
	}
	
	/// <summary>
	/// Saves the information from the selected item to the vehicle, and refreshes the
	/// spawned vehicle.
	/// </summary>
	private void ApplyCurrentItem()
	{
		// Get the database to save to.
		GameDatabase gameDatabase = GameDatabase.Instance;
		// Only owned parts carry itemSelectedMessage, so this is reached for owned parts or right
		// after a purchase.
		VehicleParts.Part currentPart = categoryItems[currentItemIndex];
		
		// First work out our options for saving.
		// Ensure that if we're changing vehicle, reset the options.
		string categoryPartType = categoryPartTypes[currentCategoryIndex];
		string partName = currentPart.name;
		
		// Current vehicle to build key from.
		string currentVehicle = gameDatabase.GetValue<string>("SelectedVehicle");
		
		// Update the game database with the selected part id.
		if (categoryPartType == "Car")
		{
			// If we're changing vehicle, reset defaults.
			VehicleParts.VehicleSetup vehiclePart = currentPart as VehicleParts.VehicleSetup;
			
			// Changing vehicle loads that vehicle's default parts; selecting the current vehicle
			// again keeps its parts.
			if (currentVehicle != partName)
			{
				currentVehicle = partName;
				gameDatabase.SetValue("SelectedVehicle", partName);
			
				VehicleParts.Instance.LoadDefaultsForVehicle(currentVehicle);
			}
		}
		else if (categoryPartType == "DriverHead")
		{
			// The head is global, not per vehicle.
			gameDatabase.SetValue("SelectedDriverHead", partName);
		}
		else
		{
			// If we're changing something specific to the car
			gameDatabase.SetValue(currentVehicle + categoryPartType, partName);
		}
		
		// Refresh the interface.
		CreateCurrentItem();
				
		// Rebuild the vehicle, and update the car stats.
		RespawnVehicle();
	}
	
	private int GetUpgradeCost(VehicleParts.Part itemDef, int upgradeLevel)
	{
		// Parts under 1000 coins are priced at 250 per gem, or 1000 if they have no gem price. The
		// total is split over increments with integer division first: 1000 over 3 increments gives
		// 333 per level.
		int totalCost = itemDef.cost;
		if (totalCost < 1000)
		{
			if (itemDef.costGems > 0)
			{
				totalCost = itemDef.costGems * 250;
			} else {               
				totalCost = 1000;
			}
		}
		
		return totalCost / itemDef.increments * upgradeLevel;
	}
	
	/// <summary>
	/// Tints the item preview depending on whether the item has been unlocked.
	/// </summary>
	private void GenerateItemPreview(UIButton button, bool purchased)
	{
		// Set up the tints
		if (purchased == false)
		{
			// 0.7 alpha marks a part as not yet bought.
			button.SetFrameTint(new Color(1f, 1f, 1f, 0.7f));
		}
		else
		{
			button.SetFrameTint(Color.white);
		}
	}
	
	/// <summary>
	/// Selects the currently built vehicle and finds the definition
	/// of the part being applied to it based on the category index.
	/// </summary>
	
	private VehicleParts.Part GetCurrentAppliedPartDefForCategory(int categoryIndex)
	{
		VehicleParts.VehicleDefintion vehicleDef = this.spawner.VehicleDefinition;
		VehicleParts.VehicleSetup setupDef = vehicleDef.setupInfo;
		string partType = categoryPartTypes[categoryIndex];
		
		switch (partType)
		{
			case "Car":
				return setupDef;
				
			case "Wheel":
				return vehicleDef.wheelFront;
				
			case "Engine":
				return vehicleDef.engine;
				
			case "PanelKit":
				return vehicleDef.body;
				
			case "DriverHead":
				return vehicleDef.driverHead;
		}
		
		return null;
	}
	
	private void ShowHandlingUpgrade()
	{
		// Jumps to a category by name; the name must match an entry in categoryNames.
		this.currentCategoryIndex = this.categoryNames.ToList().IndexOf("Car");
		CreateCategoryOptions();
	}
	
	private void ShowGripUpgrade()
	{
		this.currentCategoryIndex = this.categoryNames.ToList().IndexOf("Wheels");
		CreateCategoryOptions();
	}
	
	private void ShowPowerUpgrade()
	{
		this.currentCategoryIndex = this.categoryNames.ToList().IndexOf("Engine");
		CreateCategoryOptions();
	}
}
