using UnityEngine;
using ProGamesKit.UI;

public class ConfirmPurchaseController : UIController
{
	public UIElement message;
	public UIElement price;
	
	public string Message
	{
		set
		{
			this.message.TextValue = value;
		}
	}
	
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
		// Process messages from buttons.
		if (sender.GetType() == typeof(UIButton))
		{
			UIButton button = (UIButton)sender;
			
			// Forward the answer to whoever asked.
			switch (button.onPressedMessage)
			{
				case "OK":
				case "Cancel":
					UISystem.Instance.ModalListner.ProcessMessage(sender, message);
					break;
			}
		}
	}
	
	protected override void OnShow ()
	{
		// Register as the holder of the modal dialog.
		UISystem.Instance.ModalDialog = this;
		
		base.OnShow ();
	}
	
	protected override void OnHide ()
	{
		// Unregister as the holder of the modal dialog.
		UISystem.Instance.ModalDialog = null;
		
		base.OnHide ();
	}
}
