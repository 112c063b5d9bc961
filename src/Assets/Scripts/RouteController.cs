/*
 * Chooses which UI element the UISystem shows first when this object wakes. A route stored under
 * databaseKey can replace the default element. It is reset to the default element's name right
 * after being read, so it applies to one load only. The main-menu view count is then increased,
 * and on certain counts a rating prompt or a promotion offer takes priority over the route.
 */
using UnityEngine;
using ProGamesKit;
using ProGamesKit.UI;
using System.Linq;



[RequireComponent(typeof(UISystem))]
public class RouteController : MonoBehaviour
{
	public UIElement defaultElement;
	public UIElement ratingRequestElement;
	public UIElement promoOfferElement;
	
	
	public static string databaseKey = "MainMenuRoute";
	private void Awake()
	{
		var uiSystem = GetComponent<UISystem>();
		UIElement initialBaseElement = defaultElement;
		
		GameDatabase gameDatabase = GameDatabase.Instance;
		if (gameDatabase != null)
		{
			string elementName = gameDatabase.GetValue<string>(databaseKey);
			
			if (elementName != null)
			{
				UIElement uiElement = uiSystem.GetElement(elementName);
				
				if (uiElement != null)
				{
					initialBaseElement = uiElement;
				}
			}
			
			gameDatabase.SetValue(databaseKey, defaultElement.name);
		}
		
		int numMainMenuViews = IncrementMainMenuViews();

		// Rating is checked first; 22 is not one of its trigger counts, so the two offers never
		// compete.
		if (CheckForRatingRequest(numMainMenuViews))
		{
			uiSystem.initialBaseElement = ratingRequestElement;
		}
		else if (CheckForPromoRequest(numMainMenuViews))
		{
			uiSystem.initialBaseElement = promoOfferElement;
		}
		else
		{
			uiSystem.initialBaseElement = initialBaseElement;
		}
	}
	static int IncrementMainMenuViews()
	{
		int numMainMenuViews = GameDatabase.Instance.GetValue<int>(MainMenuController.numberOfViewsGameDatabaseKey);
		numMainMenuViews++;
		GameDatabase.Instance.SetValue(MainMenuController.numberOfViewsGameDatabaseKey, numMainMenuViews);
		
		return numMainMenuViews;
	}
	public static bool CheckForRatingRequest(int numMainMenuViews)
	{
		bool hasProvidedRating = GameDatabase.Instance.GetValue<bool>(RequestRatingController.hasProvidedRatingKey);
		if (!hasProvidedRating)
		{
			// Needs an exact match, so the prompt appears on the 10th, 40th and 80th view while no
			// rating is recorded.
			int[] triggerAmounts = new int[]{10, 40, 80};
			if (triggerAmounts.Contains(numMainMenuViews))
			{
				return true;
			}
		}
		
		return false;
	}
	public static bool CheckForPromoRequest(int numMainMenuViews)
	{
		bool adFree = false;
		// A missing AdFree entry counts as not ad-free; the offer appears only on the 22nd view.
		if (!GameDatabase.Instance.TryGetValue<bool>("AdFree", out adFree))
		{
			adFree = false;
		}
		
		if (!adFree)
		{
			int[] triggerAmounts = new int[]{22};
			if (triggerAmounts.Contains(numMainMenuViews))
			{
				return true;
			}
		}
		
		return false;
	}
}
