/*
 * Runs the in-game HUD. Showing it also shows the coin and gem tallies. Button presses are routed
 * by the sender's name to pause, editing or a faded restart. Prompts are separate UI elements
 * looked up by name, then shown or hidden.
 */
using UnityEngine;
using ProGamesKit;
using ProGamesKit.UI;

public class InGameHUDController : UIController
{
	public UIElement promptsParent;
	public UITimeDisplay raceTimer;
	
	public CoinsTally coinsTally;
	
	protected override void OnShow ()
	{
		CoinsTally.Instance.Show();
		GemsTally.Instance.Show();
		
		base.OnShow ();
	}
	
	public override void ProcessMessage(UIElement sender, string message)
	{
		// Only button-press messages are routed by sender name; any other message goes to the base
		// controller.
		if (message == "OnButtonPressed")
		{
			switch (sender.name)
			{
			case "Pause" :
				Level.Instance.PauseGame();
				break;
			
			case "Editor" :
				Level.Instance.StartEditing();
				break;
			
			case "Restart" :
				// The handler is attached before FadeOut starts, so the scene reload runs once the
				// fade-out finishes.
				RacingFadeToBlack.Instance.OnOut += this.OnFadedOutRestart;
				RacingFadeToBlack.Instance.FadeOut();
				break;
			
			default :
				base.ProcessMessage(sender, message);
				break;
			}
		}
		else
		{
			base.ProcessMessage(sender, message);
		}
	}
	
	#region Event Handlers
	
	private void OnFadedOutRestart (object sender, System.EventArgs e)
	{
		// Reloads the current scene by its name, which restarts the race.
		Application.LoadLevel(Application.loadedLevelName);
	}
	
	#endregion
	
	#region Prompts
	
	public void ShowPrompt (string promptName)
	{
		UIElement prompt = UISystem.Element(promptName);
		
		// Show is called only on a hidden prompt, so a prompt that is already visible is left as
		// it is.
		if (prompt.IsHidden)
			prompt.Show();
	}
	
	public void ShowPrompt (string promptName, string promptText)
	{
		UIElement prompt = UISystem.Element(promptName);
		
		// Set the text of the message
		prompt.TextValue = promptText;
		if (prompt.IsHidden)
			prompt.Show();
	}
	
	public void HidePrompt (string promptName)
	{
		UIElement prompt = UISystem.Element(promptName);
		
		// Only idle elements are asked to hide, so a prompt in the middle of a transition is left
		// alone.
		if (prompt.IsIdle)
			prompt.RequestHide();
	}
	
	public void HideAllPrompts ()
	{
		foreach (UIElement element in promptsParent.ChildElements)
		{
			if (element.IsIdle)
				element.RequestHide();
		}
	}
	
	#endregion

}
