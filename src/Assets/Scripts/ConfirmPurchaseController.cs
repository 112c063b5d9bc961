using UnityEngine;
using ProGamesKit.UI;

// The purchase question: a modal dialog like IAPMessageController, with a price, that hands OK and Cancel to the modal listener
public class ConfirmPurchaseController : IAPMessageController
{
	public UIElement price;
	
	// "~ N" for coins, "% N" for gems
	public void SetPriceText (int priceCoins, int priceGems)
	{
		string text = (priceCoins > 0 || priceGems == 0) ? "~ " + priceCoins : string.Empty;
		if (priceGems > 0)
		{
			text = (text + " % " + priceGems).Trim();
		}
		this.price.TextValue = text;
	}

	public override void ProcessMessage (UIElement sender, string message)
	{
		// Only an exact UIButton with the OK message goes to the modal listener; a UIButton
		// subclass goes to base.
		if (sender.GetType() == typeof(UIButton) && ((UIButton)sender).onPressedMessage == "OK")
		{
			UISystem.Instance.ModalListner.ProcessMessage(sender, message);
		}
		else
		{
			// Cancel is forwarded as in any message dialog
			base.ProcessMessage(sender, message);
		}
	}
}
