/*
 * Drives the UI kit through whole engine frames. Each test builds a camera holding the UISystem,
 * adds element objects and names a base element. It then runs one frame so Start has run, and taps
 * by setting the mouse and stepping frames. RecordingController logs each message its elements
 * send it, and for a toggle it also logs the MusicEnabled value stored at that moment, so the
 * assertions show what reached the controller and in which state. RecordingLevel logs each state
 * it enters, so the last test can check the order of the level's states.
 */
using System.Collections.Generic;
using ProGamesKit;
using ProGamesKit.UI;
using UnityEngine;
using Xunit;

public class RecordingController : UIController
{
	public List<string> messages = new List<string>();

	/// <summary>
	/// The database value is read when the message arrives, so the log shows whether the toggle had
	/// already stored its state before sending.
	/// </summary>
	public override void ProcessMessage(UIElement sender, string message)
	{
		messages.Add(sender.name + " " + message + (sender is UIToggle ? " " + GameDatabase.Instance.GetValue<bool>("MusicEnabled") : ""));
	}
}

public class KitUITests : EngineTest
{
	UISystem ui;

	public KitUITests()
	{
		GameObject camera = new GameObject("UICamera", typeof(Camera), typeof(UISystem));
		// Orthographic size 10 makes the view 20 world units tall; elements differ only in their x
		// position.
		camera.GetComponent<Camera>().orthographicSize = 10;
		ui = camera.GetComponent<UISystem>();
	}

	static T Add<T>(string name, Component parent, float x = 0) where T : UIElement
	{
		GameObject go = new GameObject(name, typeof(T));
		// A null parent leaves the object at the root, as for screens and dialogs.
		go.transform.parent = parent == null ? null : parent.transform;
		go.transform.position = new Vector3(x, 0, 0);
		return go.GetComponent<T>();
	}

	// A touch that begins beganAbove pixels over the element and ends on it
	static void Tap(UIElement e, float beganAbove = 0)
	{
		// The first frame presses at a point beganAbove pixels higher and the second releases on
		// the element. Each Frame ends by copying the mouse state into Input.mouseBefore, so the
		// second frame sees a change from down to up.
		Vector3 p = UISystem.InputCamera.WorldToScreenPoint(e.transform.position);
		EngineHost.SetMouse(p.x, p.y + beganAbove, true);
		EngineHost.Frame(1 / 60f);
		EngineHost.SetMouse(p.x, p.y, false);
		EngineHost.Frame(1 / 60f);
	}

	[Fact]
	public void NestedButtonMessageReachesItsController()
	{
		RecordingController screen = Add<RecordingController>("Screen", null);
		UIElement panel = Add<UIElement>("Panel", screen);
		UIButton button = Add<UIButton>("Play", panel);
		ui.initialBaseElement = screen;
		// One frame first, so the behaviours' Start methods have run before the tap.
		EngineHost.Frame(1 / 60f);

		Tap(button);

		Assert.Equal(new[] { "Play OnButtonPressed" }, screen.messages);
	}

	[Fact]
	public void DialogButtonReachesTheModalListenerAndOnlyTheDialogTakesInput()
	{
		RecordingController screen = Add<RecordingController>("Screen", null, -5);
		UIButton behind = Add<UIButton>("Behind", screen, -5);
		UIController dialog = Add<UIController>("Dialog", null, 5);
		UIButton ok = Add<UIButton>("OK", dialog, 5);
		ui.initialBaseElement = screen;
		EngineHost.Frame(1 / 60f);
		// With the modal dialog set, the tap on Behind must be ignored and the OK press must
		// arrive at the screen, the modal listener, as the only logged message.
		ui.ModalListner = screen;
		dialog.Show();
		ui.ModalDialog = dialog;

		Tap(behind);
		Tap(ok);

		Assert.Equal(new[] { "OK OnButtonPressed" }, screen.messages);
	}

	[Fact]
	public void ToggleStoresItsStateBeforeItsMessage()
	{
		RecordingController screen = Add<RecordingController>("Screen", null);
		UIToggle music = Add<UIToggle>("Music", screen);
		music.gameDatabaseKey = "MusicEnabled";
		// Starts on, so one tap turns it off; the logged False shows the database already held the
		// new state when OnToggle arrived.
		music.toggleState = true;
		ui.initialBaseElement = screen;
		EngineHost.Frame(1 / 60f);

		Tap(music);

		Assert.Equal(new[] { "Music OnToggle False" }, screen.messages);
		Assert.False(music.toggleState);
	}

	[Fact]
	public void TapPressesOnlyShownUnclippedButtonsWhereTheTouchBegan()
	{
		RecordingController screen = Add<RecordingController>("Screen", null);
		UIButton shown = Add<UIButton>("Shown", screen, -6);
		UIButton locked = Add<UIButton>("Locked", screen, 0);
		// Not shown with its parent, so the button stays hidden when the screen appears and a tap
		// on it does nothing.
		locked.showWithParent = false;
		UIButton clipped = Add<UIButton>("Clipped", screen, 6);
		ui.initialBaseElement = screen;
		EngineHost.Frame(1 / 60f);
		// These bounds are centred at x = -6 and are 4 wide, so they reach from -8 to -4; the
		// button at x = 6 lies outside them and is clipped.
		clipped.ClipAgainstWorldBounds(new Bounds(new Vector3(-6, 0, 0), new Vector3(4, 4, 10)));

		Tap(locked);
		Tap(clipped);
		// This touch begins 200 pixels above the button and ends on it; a press counts only where
		// the touch began, so only the next tap is logged.
		Tap(shown, 200);
		Tap(shown);

		Assert.Equal(new[] { "Shown OnButtonPressed" }, screen.messages);
		Assert.True(locked.IsHidden);
	}

	[Fact]
	public void DisabledHoldButtonIsNotHeld()
	{
		RecordingController screen = Add<RecordingController>("Screen", null);
		UIRepeatButton accelerate = Add<UIRepeatButton>("Accelerate", screen);
		accelerate.PressEnabled = false;
		ui.initialBaseElement = screen;
		EngineHost.Frame(1 / 60f);

		Vector3 p = UISystem.InputCamera.WorldToScreenPoint(accelerate.transform.position);
		EngineHost.SetMouse(p.x, p.y, true);
		// The mouse stays down through the frame with no release, which is the input that would
		// hold an enabled hold button.
		EngineHost.Frame(1 / 60f);

		Assert.False(accelerate.ButtonHeld);
	}

	[Fact]
	public void NavigationButtonHidesTheScreenAndShowsItsTarget()
	{
		RecordingController menu = Add<RecordingController>("MainMenu", null);
		UIButton garage = Add<UIButton>("Garage", menu);
		// NavigateTo takes the target screen's name from gameDatabaseValue. The test expects the
		// menu to hide, the garage screen to show and no message to reach the menu's controller.
		garage.onPressedMessage = "NavigateTo";
		garage.gameDatabaseValue = "GarageMenu";
		RecordingController target = Add<RecordingController>("GarageMenu", null);
		ui.initialBaseElement = menu;
		EngineHost.Frame(1 / 60f);

		Tap(garage);

		Assert.True(menu.IsHidden);
		Assert.True(target.IsVisible);
		Assert.Empty(menu.messages);
	}

	// The menus' item selectors
	[Fact]
	public void SwipeSelectorGivenNewItemsRemovesTheOldOnes()
	{
		RacingSwipeSelector selector = Add<RacingSwipeSelector>("Selector", null);
		UIElement old = Add<UIElement>("Old", null);
		selector.InitialiseItemList(new[] { old }, 16f);
		selector.InitialiseItemList(new[] { Add<UIElement>("New", null) }, 16f);
		// The frame runs the queued destroys; old == null uses the overloaded equality of
		// UnityEngine.Object, which is true for a destroyed object.
		EngineHost.Frame(1 / 60f);

		Assert.True(old == null);
	}

	[Fact]
	public void ListSelectorGivenNoItemsShowsNoArrows()
	{
		RacingListSelector selector = Add<RacingListSelector>("Selector", null);
		selector.nextButtonTemplate = selector.prevButtonTemplate = Add<UIButton>("Arrow", null);
		selector.CreateItemList(new List<object>(), 0);
		EngineHost.Frame(1 / 60f);

		// The arrows are found by their names ListNext and ListPrev; with an empty list neither
		// may be shown.
		Assert.True(UISystem.Element("ListNext").IsHidden);
		Assert.True(UISystem.Element("ListPrev").IsHidden);
	}
}

public class RecordingLevel : Level
{
	public List<string> states = new List<string>();

	public override void OnInitialiseStateEnter() { states.Add("Initialise"); }
	/// <summary>
	/// Moves on at the first update, so PreGame follows Initialise without waiting.
	/// </summary>
	public override void OnInitialiseStateUpdate(float deltaTime) { ChangeState("PreGame"); }
	public override void OnPreGameStateEnter() { states.Add("PreGame"); }
	public override void OnPlayingStateEnter() { states.Add("Playing"); }
	public override void OnPlayingStateUpdate(float deltaTime)
	{
		// As RacingLevel does when the truck crashes and runs out of time in one update
		ChangeState("Crashed");
		// Asking again for the state just requested must not enter Crashed a second time; the
		// expected list holds Crashed once.
		ChangeState("Crashed");
	}
	public override void OnCrashedStateEnter() { states.Add("Crashed"); }
	public override void OnPostLevelStateEnter() { states.Add("PostLevel"); }
}

public class LevelTests : EngineTest
{
	[Fact]
	public void StatesRunFromInitialiseThroughTheRaceToPostLevel()
	{
		RecordingLevel level = new GameObject("Level", typeof(RecordingLevel)).GetComponent<RecordingLevel>();
		// Ten seconds of frames at 60 per second; the expected list shows the level reaches
		// PostLevel by itself within them.
		for (int i = 0; i < 60 * 10; i++)
		{
			EngineHost.Frame(1 / 60f);
		}

		Assert.Equal(new[] { "Initialise", "PreGame", "Playing", "Crashed", "PostLevel" }, level.states);
	}
}
