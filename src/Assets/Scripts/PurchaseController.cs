/*
 * Runs a store screen as a four-state machine ticked from UpdateUI: loading product info, a
 * failed-to-load dialog, browsing, and hidden. OnShow builds the states on the first show and
 * switches back to loading on later shows. OnHide switches to hidden, which destroys the product
 * buttons. Loading takes products from a fixed list in the editor or from GameServices elsewhere,
 * and waits up to ten seconds. It then either builds one button per product matching
 * productFilter, ordered by size, or shows a retry/cancel dialog. Button presses reach the machine
 * only through the retry and cancel flags, while purchases go straight to GameServices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProGamesKit;
using ProGamesKit.UI;
using UnityEngine;

public class PurchaseController : UIController
{
	private FastStateMachine purchaseStateMachine;

	/// <summary>
	/// Null until loading fills it, and kept across shows. A later load can therefore reuse a list
	/// that was non-empty earlier.
	/// </summary>
	private List<IAPProduct> availableProducts;

	private FastStateMachine.State LoadingStoreInfo;

	private FastStateMachine.State FailedLoadingInfo;

	private FastStateMachine.State BrowsingStore;

	private FastStateMachine.State Hidden;

	public UIElement adFreeMessage;

	/// <summary>
	/// Lowercase substring matched against each lowercased product id. With "coin", an id such as
	/// coins_pile is kept and gems_pile is dropped.
	/// </summary>
	public string productFilter = "coin";

	private UIElement currentItemButton;

	/// <summary>
	/// Set by button messages and read by the failed state, which clears both flags every frame
	/// after acting on them.
	/// </summary>
	private bool retryPressed;

	private bool cancelPressed;

	public override void UpdateUI(float deltaTime)
	{
		if (this.purchaseStateMachine != null)
		{
			this.purchaseStateMachine.Update(deltaTime);
		}
		base.UpdateUI(deltaTime);
	}

	public override void ProcessMessage(UIElement sender, string message)
	{
		// Only exact UIButton instances are handled here. Subclasses, other elements and unmatched
		// messages go to the base handler.
		if (sender.GetType() == typeof(UIButton))
		{
			UIButton button = (UIButton)sender;
			string gameDatabaseValue = button.gameDatabaseValue;
			string gameDatabaseKey = button.gameDatabaseKey;
			switch (button.onPressedMessage)
			{
				case "Store_Purchase":
					// Buys the product id that CreatePurchaseItem stored on the button.
					GameServices.IAPPurchaseConsumableItem(gameDatabaseValue);
					return;
				case "Store_Restore":
					return;
				case "Retry":
					this.retryPressed = true;
					return;
				case "Cancel":
					this.cancelPressed = true;
					return;
			}
		}
		base.ProcessMessage(sender, message);
	}

	protected override void OnShow()
	{
		// The states are built on the first show only, and the machine starts in loading. Later
		// shows must switch back to loading explicitly.
		if (this.purchaseStateMachine == null)
		{
			this.LoadingStoreInfo = new FastStateMachine.State(new FastStateMachine.State.StateEntryDelegate(this.OnLoadingStoreInfoEnter), new FastStateMachine.State.StateUpdateDelegate(this.OnLoadingStoreInfoUpdate), new FastStateMachine.State.StateExitDelegate(this.OnLoadingStoreInfoExit));
			this.FailedLoadingInfo = new FastStateMachine.State(new FastStateMachine.State.StateEntryDelegate(this.OnFailedLoadingInfoEnter), new FastStateMachine.State.StateUpdateDelegate(this.OnFailedLoadingInfoUpdate), new FastStateMachine.State.StateExitDelegate(this.OnFailedLoadingInfoExit));
			this.BrowsingStore = new FastStateMachine.State(new FastStateMachine.State.StateEntryDelegate(this.OnBrowsingStoreEnter), new FastStateMachine.State.StateUpdateDelegate(this.OnBrowsingStoreUpdate), new FastStateMachine.State.StateExitDelegate(this.OnBrowsingStoreExit));
			this.Hidden = new FastStateMachine.State(new FastStateMachine.State.StateEntryDelegate(this.OnHiddenEnter), new FastStateMachine.State.StateUpdateDelegate(this.OnHiddenUpdate), new FastStateMachine.State.StateExitDelegate(this.OnHiddenExit));
			this.purchaseStateMachine = new FastStateMachine(this.LoadingStoreInfo);
		}
		else
		{
			this.purchaseStateMachine.ChangeState(this.LoadingStoreInfo);
		}
		// An exception here is logged rather than rethrown, so the rest of OnShow still runs.
		try
		{
			UISystem.Instance.ModalListner = this;
			MainMenuController.HideAllDialogs();
			GameServices.InitIAP();
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
		base.OnShow();
		if (!GameDatabase.Instance.GetValue<bool>("AdFree"))
		{
			this.adFreeMessage.Show();
		}
	}

	protected override void OnHide()
	{
		MainMenuController.HideAllDialogs();
		UISystem.Instance.ModalListner = null;
		// Entering Hidden destroys the product buttons, so the next visit to browsing rebuilds
		// them from scratch.
		this.purchaseStateMachine.ChangeState(this.Hidden);
		base.OnHide();
	}

	public static UIButton CreatePurchaseItem(IAPProduct product, int listIndex, Transform parentTransform)
	{
		// The scene's template is hidden and cloned. Each clone then gets its own texts, position
		// and purchase message.
		Transform template = UISystem.Instance.GetElement("IAPProductTemplate").transform;
		template.GetComponent<UIElement>().RequestHide();
		GameObject item = UnityEngine.Object.Instantiate(template.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
		UIButton button = item.GetComponent<UIButton>();
		UIElement title = button.transform.FindChild("Title").GetComponent<UIElement>();
		UIElement price = button.transform.FindChild("Value").GetComponent<UIElement>();
		UIElement description = button.transform.FindChild("Description").GetComponent<UIElement>();
		UIElement icon = button.transform.FindChild("Icon").GetComponent<UIElement>();
		title.TextValue = product.title.Replace(" (Stunt Truck Racing)", string.Empty);
		price.TextValue = product.price + " " + product.currencyCode;
		string descriptionText = string.Empty;
		// The description prefix is picked from the id. Ids containing "coins" get one marker, ids
		// containing "gems" or "promo" get another, and other ids get none before the amount.
		if (product.productId.ToLower().Contains("coins"))
		{
			descriptionText = "~ ";
		}
		else if (product.productId.ToLower().Contains("gems") || product.productId.ToLower().Contains("promo"))
		{
			descriptionText = "% ";
		}
		descriptionText += GameServices.GetIAPAmountFromDescription(product.productId);
		description.TextValue = descriptionText;
		item.transform.parent = parentTransform;
		item.name = "IAPProductButton_" + listIndex;
		// Index 0 gives x = -11, index 1 gives -3.67 and index 3 gives 10.99. A negative index
		// places the item at 0.
		float x = (listIndex >= 0) ? (-11f + listIndex * 7.33f) : 0f;
		item.transform.localPosition = new Vector3(x, -1f, -0.1f);
		button.InitUI();
		button.gameDatabaseKey = "Purchase";
		button.onPressedMessage = "Store_Purchase";
		button.gameDatabaseValue = product.productId;
		// The icon keeps the template's frame when the title matches no icon name.
		string iconName = PurchaseController.GetIconNameFromTitle(product.title);
		if (!string.IsNullOrEmpty(iconName))
		{
			icon.frameName = iconName;
		}
		button.Show();
		return button;
	}

	private void DestroyAllPurchaseItems()
	{
		// Finds the clones by the name prefix given in CreatePurchaseItem. DestroyImmediate
		// removes them at once rather than at the end of the frame.
		GameObject[] purchaseItems = (from p in base.GetComponentsInChildren<UIButton>()
		where p.gameObject.name.Contains("IAPProductButton")
		select p.gameObject).ToArray<GameObject>();
		foreach (GameObject item in purchaseItems)
		{
			UnityEngine.Object.DestroyImmediate(item);
		}
	}

	/// <summary>
	/// A title containing both "coin" and "gem" counts as coin. A coin or gem title with no size
	/// word returns empty, as does a title with none of the keywords. For example, "Pile of Gems"
	/// gives IAPGemPile, and an "offer" title without coin or gem uses the gem sack icon.
	/// </summary>
	private static string GetIconNameFromTitle(string title)
	{
		string lowerTitle = title.ToLower();
		if (lowerTitle.Contains("coin"))
		{
			if (lowerTitle.Contains("hand"))
			{
				return "IAPCoinHandful";
			}
			if (lowerTitle.Contains("pile"))
			{
				return "IAPCoinPile";
			}
			if (lowerTitle.Contains("sack"))
			{
				return "IAPCoinSack";
			}
			if (lowerTitle.Contains("chest"))
			{
				return "IAPCoinChest";
			}
		}
		else if (lowerTitle.Contains("gem"))
		{
			if (lowerTitle.Contains("hand"))
			{
				return "IAPGemHandful";
			}
			if (lowerTitle.Contains("pile"))
			{
				return "IAPGemPile";
			}
			if (lowerTitle.Contains("sack"))
			{
				return "IAPGemSack";
			}
			if (lowerTitle.Contains("chest"))
			{
				return "IAPGemChest";
			}
		}
		else if (lowerTitle.Contains("offer"))
		{
			return "IAPGemSack";
		}
		return string.Empty;
	}

	private void OnLoadingStoreInfoEnter()
	{
		GameServices.InitIAP();
		// Outside the editor, a product request is made only when GameServices has no cached
		// products. If a cache exists, the update step picks it up.
		if (!Application.isEditor)
		{
			if (GameServices.AvailableProducts == null || GameServices.AvailableProducts.Count <= 0)
			{
				this.availableProducts = GameServices.RequestProductInfo();
			}
		}
		else
		{
			// In the editor, products come from this fixed list and no store request is made.
			this.availableProducts = new List<IAPProduct>
			{
				new IAPProduct("coins_handful", "Handful of Coins", "$0.99", "~ 1000", "USD"),
				new IAPProduct("coins_pile", "Pile of Coins", "$1.50", "~ 20,000", "USD"),
				new IAPProduct("coins_sack", "Sack of Coins", "$8.00", "~ 100,000", "USD"),
				new IAPProduct("coins_chest", "Chest of Coins", "$18.00", "~ 250,000", "USD"),
				new IAPProduct("gems_handful", "Handful of Gems", "$3.50", "% 70", "USD"),
				new IAPProduct("gems_pile", "Pile of Gems", "$7.00", "% 240", "USD"),
				new IAPProduct("gems_sack", "Sack of Gems", "$18.00", "% 1000", "USD"),
				new IAPProduct("gems_chest", "Chest of Gems", "$38.00", "% 5000", "USD")
			};
		}
	}

	private void OnLoadingStoreInfoUpdate(float deltaTime)
	{
		// Checked in order: this controller's list, then GameServices' list, then the timeout. An
		// empty list counts as not loaded, and more than ten seconds in this state moves to the
		// failed state.
		if (this.availableProducts != null && this.availableProducts.Count > 0)
		{
			this.purchaseStateMachine.ChangeState(this.BrowsingStore);
		}
		else if (GameServices.AvailableProducts != null && GameServices.AvailableProducts.Count > 0)
		{
			this.availableProducts = GameServices.AvailableProducts;
			this.purchaseStateMachine.ChangeState(this.BrowsingStore);
		}
		else if (this.purchaseStateMachine.CurrentStateTime > 10f)
		{
			this.purchaseStateMachine.ChangeState(this.FailedLoadingInfo);
		}
	}

	private void OnLoadingStoreInfoExit()
	{
	}

	private void OnFailedLoadingInfoEnter()
	{
		MainMenuController.ShowIAPMessageDialog("Failed to connect to store");
		// Both flags are cleared on entry so that presses made before the dialog opened are
		// ignored.
		this.retryPressed = false;
		this.cancelPressed = false;
	}

	private void OnFailedLoadingInfoUpdate(float dt)
	{
		if (this.retryPressed)
		{
			this.purchaseStateMachine.ChangeState(this.LoadingStoreInfo);
		}
		else if (this.cancelPressed)
		{
			UISystem.Instance.NavigateTo("MainMenu");
		}
		// Cleared every frame, so each press is acted on at most once. Retry wins if both flags
		// were set.
		this.retryPressed = false;
		this.cancelPressed = false;
	}

	private void OnFailedLoadingInfoExit()
	{
		// Closes the failure dialog whether the machine leaves for a retry or for hidden.
		MainMenuController.HideAllDialogs();
	}

	private void OnBrowsingStoreEnter()
	{
		// Products are filtered by productFilter and then sorted by size word. OrderBy is stable,
		// so ties keep the store's order, and each item's list index sets its x position.
		List<IAPProduct> products = (from p in this.availableProducts
		where p.productId.ToLower().Contains(this.productFilter)
		select p).OrderBy((IAPProduct p) => PurchaseController.NameSortValue(p.productId)).ToList<IAPProduct>();
		for (int i = 0; i < products.Count; i++)
		{
			PurchaseController.CreatePurchaseItem(products[i], i, base.transform);
		}
	}

	/// <summary>
	/// Ranks ids by their first matching size word: handful 0, pile 1, sack 2, chest 3, anything
	/// else 4.
	/// </summary>
	private static int NameSortValue(string name)
	{
		string lowerName = name.ToLower();
		if (lowerName.Contains("handful"))
		{
			return 0;
		}
		if (lowerName.Contains("pile"))
		{
			return 1;
		}
		if (lowerName.Contains("sack"))
		{
			return 2;
		}
		if (lowerName.Contains("chest"))
		{
			return 3;
		}
		return 4;
	}

	private void OnBrowsingStoreUpdate(float dt)
	{
	}

	private void OnBrowsingStoreExit()
	{
	}

	private void OnHiddenEnter()
	{
		this.DestroyAllPurchaseItems();
	}

	private void OnHiddenUpdate(float dt)
	{
	}

	private void OnHiddenExit()
	{
	}
}
