/*
 * Applies the sound and music toggles to the sound manager and keeps them in step with the stored
 * settings. OnShow sets each toggle from its stored flag and takes modal listening, which OnHide
 * releases.
 */
using UnityEngine;
using ProGamesKit;
using ProGamesKit.UI;

public class SettingsMenuController : UIController
{
	public UIElement backButton;
	
	public UIToggle soundToggle;
	public UIToggle musicToggle;
	
	public CameraWarpPoint cameraWarpPoint;
	
	public override void ProcessMessage(UIElement sender, string message)
	{
		// Button presses stop here without reaching the base controller.
		if (sender.GetType() == typeof(UIButton))
		{
			UIButton uiButton = (UIButton)sender;
			string onPressedMessage = uiButton.onPressedMessage;
			return;
		}
		else if (message.Contains("OnToggle"))
		{
			switch (sender.name)
			{
				case "Music":
				{
					// Reads the new state back from the game database, not from the toggle, so it
					// depends on the stored MusicEnabled value already holding the change.
					SoundManager.Instance.ForceMusicEnabled = GameDatabase.Instance.GetValue<bool>("MusicEnabled");
					GameDatabase.Instance.Save();
				}
				return;
			
				case "Sound":
				{
					SoundManager.Instance.SoundEnabled = GameDatabase.Instance.GetValue<bool>("SoundEnabled");
					GameDatabase.Instance.Save();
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
		Camera.main.GetComponent<CameraWarpController>().WarpToPoint(cameraWarpPoint);
		UISystem.Instance.ModalListner = this;
		
		if (soundToggle != null)
		{
			soundToggle.toggleState = GameDatabase.Instance.GetValue<bool>("SoundEnabled");
		}
		
		if (musicToggle != null)
		{
			musicToggle.toggleState = GameDatabase.Instance.GetValue<bool>("MusicEnabled");
		}

		MainMenuController.RefreshAdmobStatus(true);
		
		base.OnShow();
	}
	
	protected override void OnHide()
	{
		UISystem.Instance.ModalListner = null;
		base.OnHide();
	}
}
