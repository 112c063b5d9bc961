// The game's scenes in build order, built in code with the objects, fields and named UI elements that Unity's
// scene files hold for the scripts. UI elements live in the view of a fixed UI camera (16:9, 10 units half height).
using System;
using System.Linq;
using ProGamesKit.Sprite;
using ProGamesKit.UI;
using UnityEngine;

/// <summary>
/// Every scene method builds its objects through the helpers below. The helpers share the ui and
/// templates fields. UICamera sets ui, so it must run before any Screen or Tallies call in the same
/// scene. Templates sets templates, so it must run before any Selector call.
/// </summary>
static class Scenes
{
	/// <summary>
	/// UICamera replaces this with a fresh root each time it runs, so it holds the current scene's
	/// UI root. Screen and Tallies parent to it; while it is null, the objects they make land at
	/// the scene root.
	/// </summary>
	static Transform ui;
	/// <summary>
	/// Templates sets this. Selector reads its ListNextTemplate and ListPrevTemplate children, so
	/// it is only usable in a scene that called Templates first.
	/// </summary>
	static Transform templates;

	/// <summary>
	/// Each name is paired with the method that builds that scene's objects.
	/// </summary>
	public static void Register()
	{
		EngineHost.AddScene("Splash", Splash);
		EngineHost.AddScene("MainMenu", MainMenu);
		EngineHost.AddScene("LevelLoading", LevelLoading);
		EngineHost.AddScene("Level", Level);
	}

	static void Splash()
	{
		// The UI camera comes first so that ui is set before Screen parents the splash screen to
		// it.
		UISystem system = UICamera();
		UIController screen = Screen<UIController>("Splash");
		system.initialBaseElement = screen;
		// The splash controller sits at the scene root. Its loading label hangs under the screen
		// at y -6, in the lower part of the view, which spans -10 to 10.
		SplashMenuController splash = Add<SplashMenuController>("SplashMenu", null, 0, 0);
		splash.loadingMessageElement = Label("Loading", screen, 0, -6, "Loading");
		splash.spriteSheets.Add("Vehicles");
	}

	static void MainMenu()
	{
		// The menu camera is orthographic with a half height of 11. The views it warps between are
		// plain root objects. For example, MainMenuView sits at 0,0 and GarageView 40 units to the
		// right.
		MainCamera(11, typeof(CameraWarpController));
		CameraWarpPoint mainPoint = WarpPoint("MainMenuView", 0, 0);
		CameraWarpPoint garagePoint = WarpPoint("GarageView", 40, 0);
		// The spawner sits 2 units below the garage view's centre. With no RacingLevel it builds
		// the truck itself on Start, so the truck shows in the garage and driver views at x 40 and
		// 44.
		VehicleSpawner spawner = Add<VehicleSpawner>("VehicleSpawner", null, 40, -2);
		// This call also creates ui, which Templates and Tallies below need.
		RouteController route = UICamera(typeof(RouteController)).GetComponent<RouteController>();
		// Templates must run before the garage and driver Selector calls, which look up the list
		// button templates.
		Templates();
		Tallies(true);
		Add<RacingFadeToBlack>("FadeToBlack", null, 0, 0);

		MainMenuController main = Screen<MainMenuController>("MainMenu");
		main.cameraWarpPoint = mainPoint;
		main.menuSprites = new GameObject("MenuSprites").transform;
		Add<WorldSprite>("Logo", main.menuSprites, 0, 5);
		// The buttons form two columns, at x -12 and x -6. Their rows run 2 units apart, from y 4
		// down to y -4 or -6.
		Nav("Play", main, -12, 4, "TierMenu");
		Nav("Classic", main, -12, 2, "LevelMenu");
		Nav("Garage", main, -12, 0, "GarageMenu");
		Nav("Drivers", main, -12, -2, "DriverMenu");
		Nav("Settings", main, -12, -4, "SettingsMenu");
		Nav("Store", main, -6, 4, "StoreMenu");
		Nav("GemStoreButton", main, -6, 2, "GemStore");
		Nav("Offer", main, -6, 0, "OfferPromotion");
		Nav("Rate", main, -6, -2, "RequestRating");
		// The level name is stored as the button's gameDatabaseValue and goes with its
		// SetNextLevel message.
		Button("SetNextLevel", main, -6, -4, "SetNextLevel", "Mountains01");
		Button("UnlockAll", main, -6, -6, "UnlockAll");
		Button("Quit", main, 14, -8, "ApplicationQuit");
		Button("Facebook", main, 14, 4, "Facebook");
		WatchVideoAdButton ad = Element<WatchVideoAdButton>("WatchUnityAd", main, 14, 1);
		ad.onPressedMessage = "WatchUnityAd";
		ad.awardGemsText = Label("AwardGems", ad, 0, -1);
		// These toggles, and the driver, settings and pause ones, share the MusicEnabled and
		// SoundEnabled keys, so they all show the same setting.
		main.musicToggle = Toggle("Music", main, -12, -8);
		main.soundToggle = Toggle("Sound", main, -8, -8);

		TierMenu tiers = Screen<TierMenu>("TierMenu");
		tiers.cameraWarpPoint = WarpPoint("TierView", 0, 30);
		tiers.tierNameElement = Label("TierName", tiers, 0, 6);
		tiers.tierPercentElement = Label("TierPercent", tiers, 0, -6);
		tiers.tierSelector = Element<RacingSwipeSelector>("TierSelector", tiers, 0, 0);
		Nav("Back", tiers, -14, -8, "MainMenu");

		// Its Back button returns to TierMenu, not to MainMenu.
		RacingLevelMenu levels = Screen<RacingLevelMenu>("RacingLevelMenu");
		levels.cameraWarpPoint = WarpPoint("LevelView", 40, 30);
		levels.currentLevelMenu = Element<UIElement>("LevelList", levels, 0, 0);
		levels.tierNameElement = Label("TierName", levels, 0, 6);
		levels.levelSelector = Element<RacingSwipeSelector>("LevelSelector", levels, 0, 0);
		Nav("Back", levels, -14, -8, "TierMenu");

		LevelMenuController classic = Screen<LevelMenuController>("LevelMenu");
		classic.levelSceneName = "LevelLoading";
		// There are five names, matching the five crumbs built below.
		classic.tierNames = new[] { "Forest", "Snow", "Desert", "City", "Forest Extreme" };
		classic.backButton = Nav("Back", classic, -14, -8, "MainMenu");
		classic.buyButton = Nav("Buy", classic, 14, -8, "StoreMenu");
		classic.prevTier = Button("PrevTier", classic, -15, 0, "TierPrev");
		classic.nextTier = Button("NextTier", classic, 15, 0, "TierNext");
		classic.purchaseMessage = Label("PurchaseMessage", classic, 0, -6);
		classic.tierTitle = Label("TierTitle", classic, 0, -7);
		classic.tierMarker = Label("TierMarker", classic, 0, -9);
		// The crumbs are for i = 0..4. Each x is (i - 2) * 2.5, giving -5, -2.5, 0, 2.5 and 5.
		// Each crumb is 2 wide, which leaves a 0.5 gap between neighbours. Button i sends the
		// message "Tier" + i.
		classic.tierCrumbs = Enumerable.Range(0, 5).Select(i => (UIElement)Button("Tier" + i, classic, (i - 2) * 2.5f, -8.5f, "Tier" + i, null, 2)).ToArray();

		GarageController garage = Screen<GarageController>("GarageMenu");
		garage.cameraWarpPoint = garagePoint;
		garage.spawner = spawner;
		// The selector is a 6 by 6 frame at the screen's centre. The price and title below sit at
		// y -3 and 3, on its bottom and top edges.
		garage.upgradeItemSelector = Selector("ItemSelector", garage);
		Element<UIButton>("ItemPrice", garage.upgradeItemSelector, 0, -3);
		Label("ItemTitle", garage.upgradeItemSelector, 0, 3);
		// The upgrade button and meter start hidden when the garage opens.
		garage.currentItemUpgradeElement = Hidden(Button("Upgrade", garage, 0, -5.5f, ""));
		garage.currentItemUpgradeMeter = Hidden(Element<UISegmentMeter>("UpgradeMeter", garage, 0, -7));
		// A tap on a meter opens its category
		garage.carHandlingMeter = Element<UISegmentMeter>("Handling", Button("HandlingUpgrade", garage, -13, 3, "ShowHandlingUpgrade"), 0, 0);
		// Each meter sits at 0,0 inside its button, so it fills the button's spot. The buttons are
		// stacked 2 units apart at x -13.
		garage.carPowerMeter = Element<UISegmentMeter>("Power", Button("PowerUpgrade", garage, -13, 1, "ShowPowerUpgrade"), 0, 0);
		garage.carGripMeter = Element<UISegmentMeter>("Grip", Button("GripUpgrade", garage, -13, -1, "ShowGripUpgrade"), 0, 0);
		Nav("Back", garage, -14, -8, "MainMenu");

		DriverMenuController drivers = Screen<DriverMenuController>("DriverMenu");
		// The driver view is 4 units right of the garage view, and both screens share the one
		// spawner and its truck.
		drivers.cameraWarpPoint = WarpPoint("DriverView", 44, 0);
		drivers.spawner = spawner;
		drivers.headSelector = Selector("HeadSelector", drivers);
		drivers.chickTitle = Label("DriverName", drivers, 0, 5);
		drivers.chickDescription = Label("DriverDescription", drivers, 0, -5);
		drivers.backButton = Nav("Back", drivers, -14, -8, "MainMenu");
		// These toggles are not stored on the controller. They still read and write the shared
		// Enabled keys.
		Toggle("Music", drivers, 10, -8);
		Toggle("Sound", drivers, 14, -8);

		SettingsMenuController settings = Screen<SettingsMenuController>("SettingsMenu");
		settings.cameraWarpPoint = WarpPoint("SettingsView", 0, -30);
		settings.musicToggle = Toggle("Music", settings, -3, 0);
		settings.soundToggle = Toggle("Sound", settings, 3, 0);
		settings.backButton = Nav("Back", settings, -14, -8, "MainMenu");

		// Both stores share one layout and differ only in the product filter.
		Store("StoreMenu", "coin");
		Store("GemStore", "gem");

		OfferPromotionController offer = Screen<OfferPromotionController>("OfferPromotion");
		Label("OfferTitle", offer, 0, 6, "Special offer!");
		Button("Cancel", offer, 0, -7, "Cancel");

		RequestRatingController rating = Screen<RequestRatingController>("RequestRating");
		Label("RateMessage", rating, 0, 4, "Enjoying Stunt Truck Racing? Please rate it!");
		Button("OK", rating, -5, -2, "OK");
		Button("Already", rating, 0, -2, "Already");
		Button("Cancel", rating, 5, -2, "Cancel");

		// Dialogs are 20 by 10 frames, smaller than the full 36 by 20 screens.
		ConfirmPurchaseController confirm = Screen<ConfirmPurchaseController>("ConfirmPurchase", 20, 10);
		confirm.message = Label("ConfirmMessage", confirm, 0, 2);
		confirm.price = Label("ConfirmPrice", confirm, 0, 0);
		Button("OK", confirm, -3, -3, "OK");
		Button("Cancel", confirm, 3, -3, "Cancel");
		// The buy button navigates to the store that sells the missing currency.
		Insufficient("InsufficientFunds", "You need more coins!", "BuyCoins", "StoreMenu");
		Insufficient("InsufficientGems", "You need more gems!", "BuyGems", "GemStore");
		IAPMessageController message = Screen<IAPMessageController>("IAPMessage", 20, 10);
		message.message = Label("IAPMessageText", message, 0, 2);
		Button("Retry", message, -3, -3, "Retry");
		Button("Cancel", message, 3, -3, "Cancel");

		// The route is wired last, once the screens it points to exist.
		route.defaultElement = main;
		route.ratingRequestElement = rating;
		route.promoOfferElement = offer;
	}

	static void LevelLoading()
	{
		Add<SceneLoader>("SceneLoader", null, 0, 0);
	}

	static void Level()
	{
		// The race camera has a half height of 9, a closer view than the menu's 11.
		MainCamera(9, typeof(CameraFollow2), typeof(CameraShake));
		// Wheel bodies are created in FSWorldComponent.PhysicsWorld, so the physics object is part
		// of every level.
		Add<FSWorldComponent>("Physics", null, 0, 0);
		RacingLevel level = Add<RacingLevel>("RacingLevel", null, 0, 0);
		Add<VehicleSpawner>("VehicleSpawner", null, 0, 0);
		// Left of everything until it has a target
		Add<BoundaryWall>("BoundaryWall", null, -1000, 0);
		UISystem system = UICamera();
		// The returned coins tally goes to the HUD. With false, the tallies are not kept in view.
		CoinsTally coins = Tallies(false);
		Add<RacingFadeToBlack>("FadeToBlack", null, 0, 0);

		InGameHUDController hud = Screen<InGameHUDController>("HUD");
		system.initialBaseElement = hud;
		level.hud = hud;
		hud.coinsTally = coins;
		// The prompts are all hidden children of one parent, so the HUD can reach them through
		// hud.promptsParent.
		hud.promptsParent = Element<UIElement>("Prompts", hud, 0, 0);
		Hidden(Label("Checkpoint", hud.promptsParent, 0, 3));
		Hidden(Label("CheckpointCoins", hud.promptsParent, 0, 1.5f));
		Hidden(Label("Countdown", hud.promptsParent, 0, 0));
		hud.raceTimer = Hidden(Element<UITimeDisplay>("RaceTimer", hud.promptsParent, -14, 8.5f));
		// These top-right buttons sit 4 units apart at y 8.5 and carry no message.
		Button("Pause", hud, 15, 8.5f, "");
		Button("Restart", hud, 11, 8.5f, "");
		Button("Editor", hud, 7, 8.5f, "");
		Element<UIRaceProgressMeter>("Progress", hud, 0, 8.5f).frameSize = new Vector2(10, 1);
		// The input object sits at the scene root. Its accelerate and brake buttons sit in the
		// HUD's bottom corners, at x 14 and -14.
		VehicleInput input = Add<VehicleInput>("VehicleInput", null, 0, 0);
		input.buttonAccelerate = Element<UIRepeatButton>("Accelerate", hud, 14, -7);
		input.buttonBrake = Element<UIRepeatButton>("Brake", hud, -14, -7);
		RacingStuntSystem stunts = Add<RacingStuntSystem>("StuntSystem", null, 0, 0);
		stunts.stuntDisplay = Hidden(Label("Stunt", hud, 0, 5.5f));
		stunts.stuntDisplayValue = Hidden(Label("StuntValue", hud, 0, 4.5f));

		// The pause screen takes its name from ProGamesKit.Level.PauseMenuName, not from a
		// literal.
		PauseMenuController pause = Screen<PauseMenuController>(ProGamesKit.Level.PauseMenuName);
		Button("Resume", pause, 0, 4, "");
		Button("Restart", pause, 0, 2, "");
		Button("Quit", pause, 0, 0, "");
		Button("TestFinished", pause, 0, -2, "");
		pause.musicToggle = Toggle("Music", pause, -3, -5);
		pause.soundToggle = Toggle("Sound", pause, 3, -5);

		PostGameMenuController post = Screen<PostGameMenuController>(ProGamesKit.Level.GameOverMenuName);
		Label("GameOverHeader", post, 0, 6);
		// The win and lose labels share the spot at 0,4 and both start hidden.
		post.winElement = Hidden(Label("Win", post, 0, 4, "Well driven!"));
		post.loseElement = Hidden(Label("Lose", post, 0, 4, "Better luck next time"));
		post.completionBonusElement = Hidden(Label("CompletionBonus", post, 0, 2));
		post.totalCoinsElement = Hidden(Label("TotalCoins", post, 0, 0));
		post.restartButton = Button("Restart", post, -5, -5, "");
		post.quitButton = Button("Quit", post, 0, -5, "");
		Button("Garage", post, 5, -5, "");
	}

	static GameObject MainCamera(float size, params Type[] types)
	{
		// The Camera component is added first, then any extra component types. Moving the camera
		// to z -10 puts it in front of the objects that Obj places at z 0.
		GameObject camera = Obj("Main Camera", null, 0, 0, new[] { typeof(Camera) }.Concat(types).ToArray());
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 0, -10);
		camera.GetComponent<Camera>().orthographicSize = size;
		return camera;
	}

	// The fixed UI camera with the UISystem, and the root the screens hang from
	static UISystem UICamera(params Type[] types)
	{
		// A half height of 10 gives the UI view 20 units from bottom to top. Each call makes a new
		// UI root, so a scene's screens hang under its own root.
		GameObject camera = Obj("UICamera", null, 0, 0, new[] { typeof(Camera), typeof(UISystem) }.Concat(types).ToArray());
		camera.GetComponent<Camera>().orthographicSize = 10;
		ui = new GameObject("UI").transform;
		return camera.GetComponent<UISystem>();
	}

	static CameraWarpPoint WarpPoint(string name, float x, float y)
	{
		return Add<CameraWarpPoint>(name, null, x, y);
	}

	// The menus keep them in view; in a race they show when the totals change
	static CoinsTally Tallies(bool keepVisible)
	{
		// The tallies sit near the top of the view, at x 10 and x 15. Their numeric displays sit
		// at 0,0 on each tally.
		CoinsTally coins = Add<CoinsTally>("CoinsTally", ui, 10, 9);
		coins.keepVisible = keepVisible;
		Element<UINumericDisplay>("Coins", coins, 0, 0);
		GemsTally gems = Add<GemsTally>("GemsTally", ui, 15, 9);
		gems.keepVisible = keepVisible;
		Element<UINumericDisplay>("Gems", gems, 0, 0);
		return coins;
	}

	// What the menus clone: never shown themselves
	static void Templates()
	{
		templates = Element<UIElement>("Templates", ui, 0, 0).transform;
		// The item templates are 6 by 4 buttons. Each gets a Title and a Value label.
		TitleAndValue(Element<UIButton>("TierItemTemplate", templates, 0, 0, 6, 4));
		TitleAndValue(Element<UIButton>("LevelItemTemplate", templates, 0, 0, 6, 4));
		// The Locked label sits 2.5 right of centre, inside the template's 6-wide frame. It starts
		// hidden.
		UIButton level = Element<UIButton>("LevelTemplate", templates, 0, 0, 6, 0.8f);
		level.gameDatabaseKey = "NextLevelName";
		Hidden(Label("Locked", level, 2.5f, 0));
		Element<UILabel>("LevelTemplate_Stats", templates, 0, 0, 6, 0.5f);
		Element<UIButton>("CategoryTemplate", templates, 0, 0, 3.6f, 1.6f);
		Element<UIButton>("GarageItemTemplate", templates, 0, 0, 4, 4);
		Element<UIButton>("HeadSelectTemplate", templates, 0, 0, 4, 4);
		UIButton product = Element<UIButton>("IAPProductTemplate", templates, 0, 0, 6, 8);
		TitleAndValue(product);
		Label("Description", product, 0, -2);
		Element<UIElement>("Icon", product, 0, 2);
		// A list shows these itself when there is a next or previous item
		Hidden(Element<UIButton>("ListNextTemplate", templates, 0, 0, 2, 1));
		Hidden(Element<UIButton>("ListPrevTemplate", templates, 0, 0, 2, 1));
	}

	/// <summary>
	/// The title and value labels sit 1 unit above and 1 unit below the button's centre.
	/// </summary>
	static void TitleAndValue(UIButton button)
	{
		Label("Title", button, 0, 1);
		Label("Value", button, 0, -1);
	}

	/// <summary>
	/// The selector is a 6 by 6 frame at its parent's centre. If templates is still null, the
	/// FindChild calls throw.
	/// </summary>
	static RacingListSelector Selector(string name, UIElement parent)
	{
		RacingListSelector selector = Element<RacingListSelector>(name, parent, 0, 0, 6, 6);
		selector.nextButtonTemplate = templates.FindChild("ListNextTemplate").GetComponent<UIButton>();
		selector.prevButtonTemplate = templates.FindChild("ListPrevTemplate").GetComponent<UIButton>();
		return selector;
	}

	/// <summary>
	/// The store screen is named by name, and the filter picks which products it lists.
	/// </summary>
	static void Store(string name, string filter)
	{
		PurchaseController store = Screen<PurchaseController>(name);
		store.productFilter = filter;
		store.adFreeMessage = Hidden(Label("AdFree", store, 0, 7, "Any purchase removes the ads"));
		Nav("Back", store, -14, -8, "MainMenu");
	}

	/// <summary>
	/// buyName names the dialog's buy button, and store names the screen that button opens.
	/// </summary>
	static void Insufficient(string name, string text, string buyName, string store)
	{
		InsufficientFundsController dialog = Screen<InsufficientFundsController>(name, 20, 10);
		dialog.message = Label("Message", dialog, 0, 2, text);
		dialog.buyCoinsButton = Nav(buyName, dialog, -3, -3, store);
		Button("Cancel", dialog, 3, -3, "Cancel");
	}

	/// <summary>
	/// The parent is set before the position, so x and y are local to the parent. A null parent
	/// leaves the object at the scene root. z is always 0.
	/// </summary>
	static GameObject Obj(string name, Component parent, float x, float y, params Type[] types)
	{
		GameObject go = new GameObject(name, types);
		go.transform.parent = parent == null ? null : parent.transform;
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	static T Add<T>(string name, Component parent, float x, float y) where T : Component
	{
		// The object's name and the component type both come from the caller.
		return Obj(name, parent, x, y, typeof(T)).GetComponent<T>();
	}

	static T Element<T>(string name, Component parent, float x, float y, float width = 3.6f, float height = 1.6f) where T : UIElement
	{
		// Each element's frame name is its object name. The default frame is 3.6 by 1.6.
		T element = Add<T>(name, parent, x, y);
		element.frameName = name;
		element.frameSize = new Vector2(width, height);
		return element;
	}

	static T Screen<T>(string name, float width = 36, float height = 20) where T : UIElement
	{
		// A screen's default 36 by 20 frame covers the UI view. At a half height of 10, a 16:9
		// view is 20 tall and about 35.6 wide.
		return Element<T>(name, ui, 0, 0, width, height);
	}

	static UILabel Label(string name, Component parent, float x, float y, string text = "")
	{
		UILabel label = Element<UILabel>(name, parent, x, y);
		// The text defaults to empty, for labels whose controllers fill them in.
		label.TextValue = text;
		return label;
	}

	static UIButton Button(string name, Component parent, float x, float y, string message, string value = null, float width = 3.6f)
	{
		// Only the width can be changed here; the height stays at the default 1.6.
		UIButton button = Element<UIButton>(name, parent, x, y, width);
		button.onPressedMessage = message;
		button.gameDatabaseValue = value;
		return button;
	}

	// Opens the screen of that name
	static UIButton Nav(string name, Component parent, float x, float y, string screen)
	{
		// The target screen's name travels as the button's gameDatabaseValue with a NavigateTo
		// message.
		return Button(name, parent, x, y, "NavigateTo", screen);
	}

	// "Music" or "Sound", stored under MusicEnabled / SoundEnabled
	static UIToggle Toggle(string name, Component parent, float x, float y)
	{
		UIToggle toggle = Element<UIToggle>(name, parent, x, y);
		// For "Music", the key is MusicEnabled. The frames become MusicOn and MusicOff, replacing
		// the "Music" frame that Element set.
		toggle.gameDatabaseKey = name + "Enabled";
		toggle.frameName = name + "On";
		toggle.frameNameOff = name + "Off";
		return toggle;
	}

	// Left hidden when its parent shows
	static T Hidden<T>(T element) where T : UIElement
	{
		// The same element is returned, so this can wrap a creation call.
		element.showWithParent = false;
		return element;
	}
}
