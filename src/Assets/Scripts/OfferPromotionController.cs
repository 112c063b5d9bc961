#region

using ProGamesKit;
using ProGamesKit.UI;
using UnityEngine;

#endregion

/// <summary>
/// A UI Controller which displays a promotions and let you buy things from the main menu.
///
/// Example Usage:
/// ===============
/// 
/// // Trigger the offer.
/// UISystem.Instance.NavigateTo("OfferPromotion");
/// </summary>
public class OfferPromotionController : UIController
{
    /// <summary>
    /// Compared with store product ids ignoring case.
    /// </summary>
    private const string productId = "promo1";
    private UIButton button;

    #region Public Methods

    /// <summary>
    /// Messages are never passed on to the base handler here.
    /// </summary>
    public override void ProcessMessage(UIElement sender, string message)
    {
        // Determine if the message is a button press.
        if (sender.GetType() == typeof (UIButton))
        {
            UIButton uiButton = (UIButton) sender;
            string onPressedMessage = uiButton.onPressedMessage;
            string gameDatabaseValue = uiButton.gameDatabaseValue;
            string gameDatabaseKey = uiButton.gameDatabaseKey;

            // Keep track of the number of clicks on 'continue'.
            int numViews = GameDatabase.Instance.GetValue<int>(MainMenuController.numberOfViewsGameDatabaseKey);
            // Counts every button press, not only purchase and cancel. The count is saved only in
            // the two cases below.
            GameDatabase.Instance.SetValue(MainMenuController.numberOfViewsGameDatabaseKey, numViews + 1);

            switch (uiButton.onPressedMessage)
            {
                case "Store_Purchase":
                    // Saved before the purchase call, so the count is stored whatever the purchase
                    // does.
                    GameDatabase.Instance.Save();
                    GameServices.IAPPurchaseConsumableItem(gameDatabaseValue);
                    UISystem.Instance.NavigateTo("MainMenu");
                    break;

                case "Cancel":
                    GameDatabase.Instance.Save();
                    UISystem.Instance.NavigateTo("MainMenu");
                    break;
            }
        }
    }

    protected override void OnShow()
    {
        if (GameServices.AvailableProducts != null && GameServices.AvailableProducts.Count > 0)
        {
            IAPProduct product = GameServices.AvailableProducts.Find(p =>
                    string.Equals(p.productId.ToLower(), productId.ToLower()));
			if (product != null)
			{
				// A fresh button is made on each show, and OnHide destroys it.
				button = PurchaseController.CreatePurchaseItem(product, -1, transform);
			}
        }

        base.OnShow();
    }

    protected override void OnHide()
    {
        // A new button is made at each show
        if (button != null)
        {
            Destroy(button.gameObject);
        }
        base.OnHide();
    }

    #endregion
}
