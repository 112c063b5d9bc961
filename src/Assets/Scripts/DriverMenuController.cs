using System;
using UnityEngine;
using ProGamesKit;
using ProGamesKit.UI;
using System.Linq;
using System.Collections.Generic;
public class DriverMenuController : UIController
{
	//
	// Public Shared
	//
	public class Achievement
	{
		public string name;
		public string key;
		public string sprite;
		public string description;
		public Achievement(string name, string key, string sprite, string description)
		{
			this.name = name;
			this.key = key;
			this.sprite = sprite;
			this.description = description;
		}
	}
	/// <summary>
	/// List order is selector order; OnShow finds the start item by sprite.
	/// </summary>
	public static List<Achievement> achievements = new List<Achievement>()
	{
		new Achievement("Blue Helmet", "BlueHelmet", "Character_Helmet_BlueBlack", "The go-to helmet for stunt truck racers"),
		new Achievement("Bear", "BearHead", "Character_Helmet_Bear", "Cute and cuddly, until he runs you over"),
		new Achievement("Afro Helmet", "AfroHelmet", "Character_Helmet_Afro", "Some very groovy extra padding"),
		new Achievement("Bird Man", "BirdMan", "BirdMan", "Note: Wings may not help achieve big air"),
		new Achievement("Dirt Bandit", "DirtBandit", "Character_Helmet_BanditDark", "The dirt bandit probably deserves his own game!"),
		new Achievement("King Helmet", "KingHelmet", "Character_Helmet_BanditKing", "King of the open road!"),
		new Achievement("Sir Knight", "KnightHelmet", "Character_Helmet_Knight", "No seatbelts here, just plate armor"),
		new Achievement("Black Knight", "BlackKnightHelmet", "Character_Helmet_BlackKnight", "I crashed? It's just a flesh wound"),
		new Achievement("Mad Max", "MadMaxHelmet", "Character_Helmet_MadMax", "The original road warrior"),
		new Achievement("Red Plumber", "RedPlumberHead", "Character_Helmet_Plumber", "Who needs karts when you can have a truck?"),
		new Achievement("Sir Bandington", "SirBandingtonHelmet", "Character_Helmet_SirBandington", "He has the monopoly on racing parts"),
		new Achievement("Stabby The Clown", "StabbyClownHead", "Character_Helmet_StabbyTheClown", "Clown cars have never been more disturbing"),
		new Achievement("Riley", "RileyHead", "Character_Helmet_GMRiley", "Angry artists always alliterate"),
		new Achievement("Devon", "DevonHead", "Character_Helmet_GMDevon", "Where in the world is my build Morgan?!"),
		new Achievement("Quinn", "QuinnHead", "Character_Helmet_GMQuinn", "I would have gotten away with it too, if it weren't for you meddling artists."),
		new Achievement("Rowan", "RowanHead", "Character_Helmet_GMRowan", "No blood in these veins. Just coffee."),
	};

	//
	// Public Statemachine Variables
	//
	public UIElement backButton = null;
	public UIElement chickTitle = null;
	public UIElement chickDescription = null;
	public int numItemsX = 4;
	public int numItemsY = 4;
	public float itemSpacingX = 2f;
	public float itemSpacingY = 2f;
	public bool debugShowAll = false;
	public VehicleSpawner spawner;
	public CameraWarpPoint cameraWarpPoint;
	public RacingListSelector headSelector;
	private UIElement currentHeadButton;

	//
	// Protected UI
	//
	protected void HideChickPanel()
	{
		if (chickTitle != null)
			chickTitle.TextValue = string.Empty;
		if (chickDescription != null)
			chickDescription.TextValue = string.Empty;
	}

	//
	// Unity UI
	//
	public override void ProcessMessage(ProGamesKit.UI.UIElement sender, string message)
	{
		// Every UIButton press ends here, matched or not; base never sees it.
		if (sender.GetType() == typeof(ProGamesKit.UI.UIButton))
		{
			UIButton btn = (UIButton)sender;
			string pressedMessage = btn.onPressedMessage;

			// Reset chick panel
			HideChickPanel();

			// Find the achievement class
			Achievement achievement = achievements.Find((Achievement a) => { return a.key == pressedMessage; });
			// A pressed key selects the head: shows its text, stores its sprite and respawns the
			// vehicle so it shows.
			if (achievement != null)
			{
				// Set the text
				if (chickTitle != null)
					chickTitle.TextValue = achievement.name;

				if (chickDescription != null)
					chickDescription.TextValue = achievement.description;

				// Save the new head sprite
				GameDatabase.Instance.SetValue("SelectedDriverHead", achievement.sprite);

				// Respawn the vehicle
				spawner.Respawn();
			}
			return;
		}
		// Toggles
		else if (message.Contains("OnToggle"))
		{
			switch (sender.name)
			{
				case "Music":
					{
						// Copies the stored flag into SoundManager and saves it.
						SoundManager.Instance.ForceMusicEnabled = GameDatabase.Instance.GetValue<bool>("MusicEnabled");
						GameDatabase.Instance.Save();
						return;
					}
				case "Sound":
					{
						SoundManager.Instance.SoundEnabled = GameDatabase.Instance.GetValue<bool>("SoundEnabled");
						GameDatabase.Instance.Save();
						return;
					}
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
		// Center the camera to this point
		Camera.main.GetComponent<CameraWarpController>().WarpToPoint(cameraWarpPoint);

		// Normally you wouldn't call this, but we are "faking" this UIController and therefore
		//	we need to push or pop our viewstack manually because of our dummy onshow and onhide calls
		UISystem.Instance.ModalListner = this;

		HideChickPanel();

		MainMenuController.RefreshAdmobStatus(true);

		// Subscribed before CreateItemList so the item it generates gets a button; OnHide
		// unsubscribes so showing again does not add a second handler.
		headSelector.OnNewItemGenerated += headSelector_OnNewItemGenerated;

		List<object> achList = achievements.Select((Achievement a) => { return (object)a; }).ToList();

		// If the stored sprite matches no entry, startIndex is -1.
		string headSpriteName = GameDatabase.Instance.GetValue<string>("SelectedDriverHead");
		Achievement selHead = achievements.Where((Achievement a) => { return a.sprite == headSpriteName; }).FirstOrDefault();
		int startIndex = achievements.IndexOf(selHead);

		headSelector.CreateItemList(achList, startIndex);

		// Always call the base class
		base.OnShow();
	}

	private void headSelector_OnNewItemGenerated(object listItem, RacingListSelector.ListSelectorEventArgs e)
	{
		Achievement achievement = listItem as Achievement;

		// Update the text panel
		chickTitle.TextValue = achievement.name;
		chickDescription.TextValue = achievement.description;

		// Remove the old button
		if (currentHeadButton != null)
			GameObject.DestroyImmediate(currentHeadButton.gameObject);

		// Create the new button from the head template
		Transform headTemplateTransform = UISystem.Instance.GetElement("HeadSelectTemplate").transform;
		// The template stays in the scene and is only hidden; copies are shown on their own below.
		headTemplateTransform.GetComponent<UIElement>().RequestHide();

		GameObject newItemButton = Instantiate(headTemplateTransform.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
		UIButton newIButton = newItemButton.GetComponent<UIButton>();

		// Parent and position the new button
		newItemButton.transform.parent = this.headSelector.transform;
		newItemButton.name = "TierSelectorButton";
		// Slightly in front of the selector at z -0.1.
		newItemButton.transform.localPosition = new Vector3(0, 0, -0.1f);

		//
		// Setup the new button
		//
		newIButton.frameName = achievement.sprite;
		newIButton.frameNamePressed = achievement.sprite;
		newIButton.maintainFrameAspect = true;
		// Pressing the head button sends its key back to ProcessMessage, which selects it.
		newIButton.onPressedMessage = achievement.key;

		newIButton.InitUI();
		newIButton.Show();

		// Save the reference
		currentHeadButton = newIButton;

		// Handed back to the selector as the element shown for this item.
		e.outElement = newIButton;
	}

	protected override void OnHide()
	{
		// Clear our event listner on the UI System
		//  Do this before calling the base.
		UISystem.Instance.ModalListner = null;

		headSelector.OnNewItemGenerated -= headSelector_OnNewItemGenerated;

		// Always call the base class before finishing
		base.OnHide();
	}

	protected void SetupButtons()
	{
		// Safe clear just in case
		DestroyButtons();

		// Create a new empty container and attach to this gameobject
		GameObject container = new GameObject("buttons", typeof(ProGamesKit.UI.UIElement));
		Transform cTrans = container.transform;
		cTrans.parent = transform;
		cTrans.localPosition = Vector3.zero;

		ProGamesKit.UI.UIElement screen = container.GetComponent<ProGamesKit.UI.UIElement>();
		screen.InitUI();
		screen.Show();

		// Get the Achievement Template
		Transform templateTransform = ProGamesKit.UI.UISystem.Instance.GetElement("AchievementTemplate").transform;
		templateTransform.GetComponent<ProGamesKit.UI.UIElement>().RequestHide(); // Hide by default

		// Loop creating items dynamically
		float halfX = ((float)(numItemsX - 1) / 2) * -itemSpacingX;	// We spawn centered
		float halfY = ((float)(numItemsY - 1) / 2) * itemSpacingY;	// We spawn centered
		int counter = 0;
		for (int y = 0; y < numItemsY; y++)
		{
			for (int x = 0; x < numItemsX; x++)
			{
				// Cells past the list stay empty; the 4 by 4 default fits all 16 entries.
				if (counter < achievements.Count)
				{
					// Calcualte the local pos of all buttons as we go
					Vector3 newLocalPos = new Vector3(halfX + (x * itemSpacingX), halfY - (y * itemSpacingY), 0f);

					// Create a duplicated item
					GameObject item = Instantiate(templateTransform.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
					ProGamesKit.UI.UIButton iButton = item.GetComponent<ProGamesKit.UI.UIButton>();

					// Parent and position the new object
					item.transform.parent = cTrans;
					item.name = "Item";
					iButton.transform.localPosition = newLocalPos;

					//
					// Setup Item
					//
					Achievement achievement = achievements[counter];

					// Locked heads keep the template's frame and message; a head counts as
					// unlocked when "COL_" plus its key holds any non-empty string.
					if (!string.IsNullOrEmpty(GameDatabase.Instance.GetValue<string>("COL_" + achievement.key)) || debugShowAll)
					{
						iButton.frameName = achievement.sprite;
						iButton.frameNamePressed = achievement.sprite;
						iButton.onPressedMessage = achievement.key;
					}

					iButton.InitUI();
					iButton.Show();
					++counter;
				}
			}
		}
	}

	protected void DestroyButtons()
	{
		Transform t = transform.FindChild("buttons");
		if (t != null)
			Destroy(t.gameObject);
	}

}
