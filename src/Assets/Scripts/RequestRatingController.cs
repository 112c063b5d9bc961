/*
 * Handles the buttons of the rate-the-game prompt, and each handled choice returns to the main
 * menu. Every UIButton press first adds one to the stored main-menu view count. OK and Already
 * both set the has-provided-rating flag, which stops RouteController from showing this prompt
 * again; OK also opens the store page, while Cancel only saves.
 */
using UnityEngine;
using ProGamesKit;
using ProGamesKit.UI;


public class RequestRatingController : UIController
{
	public const string hasProvidedRatingKey = "Rating_HasProvidiedRating";
	
	public override void ProcessMessage(UIElement sender, string message)
	{
		if (sender.GetType() == typeof(UIButton))
		{
			UIButton uiButton = (UIButton)sender;
			string onPressedMessage = uiButton.onPressedMessage;
			string gameDatabaseValue = uiButton.gameDatabaseValue;
			string gameDatabaseKey = uiButton.gameDatabaseKey;
			
			int numMainMenuViews = GameDatabase.Instance.GetValue<int>(MainMenuController.numberOfViewsGameDatabaseKey);
			numMainMenuViews += 1;
			GameDatabase.Instance.SetValue(MainMenuController.numberOfViewsGameDatabaseKey, numMainMenuViews);
			
			// Other messages are ignored and are not passed to the base controller.
			switch (uiButton.onPressedMessage)
			{
			case "OK":
				{
					GameDatabase.Instance.SetValue(hasProvidedRatingKey, true);
					GameDatabase.Instance.Save();
					
					Application.OpenURL("market://details?id=com.PrireRio.StuntTruckRacing");
					
					UISystem.Instance.NavigateTo("MainMenu");
				}
				break;
				
			case "Already":
				{
					GameDatabase.Instance.SetValue(hasProvidedRatingKey, true);
					GameDatabase.Instance.Save();
					UISystem.Instance.NavigateTo("MainMenu");
				}
				break;
				
			case "Cancel":
				{
					GameDatabase.Instance.Save();
					UISystem.Instance.NavigateTo("MainMenu");
				}
				break;
			}
		}
	}
	
	protected override void OnShow()
	{
		base.OnShow();
	}
	
	protected override void OnHide()
	{
		base.OnHide();
	}
}
