using UnityEngine;
using ProGamesKit.UI;

public class InsufficientFundsController : UIController
{
	public UIElement buyCoinsButton;
	public UIElement message;
	public UIElement price;
	
	public string Message
	{
		set
		{
			this.message.TextValue = value;
		}
	}
	
	public int Price
	{
		set
		{
			// Shown as plain digits, e.g. 250 becomes "250".
			this.price.TextValue = value.ToString();
		}
	}
	
	protected override void OnShow ()
	{
		// Register as the holder of the modal dialog.
		UISystem.Instance.ModalDialog = this;

		// Show the buy coins button, if it's been set.
		if (this.buyCoinsButton)
		{
			this.buyCoinsButton.Show();
		}
		
		base.OnShow ();
	}
	
	protected override void OnHide ()
	{
		// Unregister as the holder of the modal dialog.
		UISystem.Instance.ModalDialog = null;
		
		base.OnHide ();
	}
}
