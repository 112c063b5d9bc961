// ProGamesKit UI: buttons. A tap (press and release inside) sends "OnButtonPressed"; toggles and hold buttons build on it.
using System.Collections.Generic;
using UnityEngine;

namespace ProGamesKit.UI
{
	public class UIButton : UIElement
	{
		public string onPressedMessage;
		public string gameDatabaseKey;
		public string gameDatabaseValue;
		public string frameNamePressed;
		public List<UIEffect> activateEffects = new List<UIEffect>();
		protected bool pressed;
		bool touchBeganInside;

		// A selector turns PressAllowed off for its items and hands them its own touches
		public bool PressAllowed { get; set; } = true;
		public bool PressEnabled { get; set; } = true;

		public override bool ProcessInput(InputManager.Touch touch)
		{
			if (!PressEnabled || !AllowInput)
			{
				return false;
			}
			bool inside = ScreenRect.Contains(touch.position);
			if (touch.phase == TouchPhase.Began)
			{
				touchBeganInside = inside;
			}
			// A press its selector handed on stands when the selector's own touch reaches it unallowed
			if (touch.phase == TouchPhase.Began && PressAllowed)
			{
				pressed = inside;
				UpdatePressedFrameSprite(pressed, true);
			}
			else if (touch.phase == TouchPhase.Ended)
			{
				// Only fires on a release inside. That needs a standing press, or, when pressing
				// is allowed, a touch that began inside. A touch that began outside never fires.
				bool fire = inside && (pressed || PressAllowed && touchBeganInside);
				// Any release clears the press, fired or not, so dragging off the button cancels
				// it.
				pressed = false;
				UpdatePressedFrameSprite(false, true);
				if (fire)
				{
					OnPressed();
				}
				return fire;
			}
			// True while a touch holds the button, false otherwise.
			return pressed;
		}

		// Navigation buttons name their screen in gameDatabaseValue
		protected virtual void OnPressed()
		{
			// NavigateTo goes straight to UISystem, so these buttons never send "OnButtonPressed".
			if (onPressedMessage == "NavigateTo")
			{
				UISystem.Instance.NavigateTo(gameDatabaseValue);
			}
			else
			{
				ProcessMessage(this, "OnButtonPressed");
			}
		}

		public void UpdatePressedFrameSprite(bool isPressed, bool immediate)
		{
			CreateFrameSprites(isPressed && !string.IsNullOrEmpty(frameNamePressed) ? frameNamePressed : frameName);
		}
	}

	// Flips its state, stores it in the GameDatabase under gameDatabaseKey, then sends "OnToggle"; shows the stored state
	public class UIToggle : UIButton
	{
		public bool toggleState;
		public string frameNameOff;

		protected override void OnShow()
		{
			bool stored;
			// Only overwrites toggleState when the key is stored. Otherwise the value set on the
			// object stays.
			if (GameDatabase.Instance.TryGetValue(gameDatabaseKey, out stored))
			{
				toggleState = stored;
			}
			base.OnShow();
		}

		protected override void OnPressed()
		{
			toggleState = !toggleState;
			GameDatabase.Instance.SetValue(gameDatabaseKey, toggleState);
			ProcessMessage(this, "OnToggle");
		}

		public override void UpdateUI(float deltaTime)
		{
			CreateFrameSprites(toggleState ? frameName : frameNameOff);
		}
	}

	// Held while a touch that began on it lasts
	public class UIRepeatButton : UIButton
	{
		public bool ButtonHeld { get { return pressed && IsVisible; } }

		public override bool ProcessInput(InputManager.Touch touch)
		{
			if (touch.phase == TouchPhase.Began)
			{
				// Enabled and input state are checked only when the touch begins. PressAllowed is
				// ignored, and OnPressed never runs.
				pressed = PressEnabled && AllowInput && ScreenRect.Contains(touch.position);
			}
			else if (touch.phase == TouchPhase.Ended)
			{
				pressed = false;
			}
			return pressed;
		}
	}
}
