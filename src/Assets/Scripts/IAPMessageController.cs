using UnityEngine;
using ProGamesKit.UI;

public class IAPMessageController : UIController
{
	public UIElement message;
	
	public string Message
	{
		set
		{
			this.message.TextValue = value;
		}
	}

	public override void ProcessMessage (UIElement sender, string message)
	{
		// Process messages from buttons.
		if (sender.GetType() == typeof(UIButton))
		{
			// Exact type match, so subclasses of UIButton fall through and are ignored.
			UIButton button = (UIButton)sender;
	
			// Get the message from the button.
			string onPressedMessage = button.onPressedMessage;
			string gameDatabaseValue = button.gameDatabaseValue;
			string gameDatabaseKey = button.gameDatabaseKey;
			
			// Forward overall button messages to suitable targets.
			switch (button.onPressedMessage)
			{
				// Only Retry and Cancel go on to the modal listener; every other button message is
				// dropped here.
				case "Retry":
				case "Cancel":
					// Forwards the original sender and message unchanged.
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
