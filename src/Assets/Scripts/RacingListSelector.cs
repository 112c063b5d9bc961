/*
 * A carousel that shows one item of a list at a time. CreateItemList stores the items and clamps
 * the starting index. For the current item, subscribers to OnNewItemGenerated build the UIElement
 * and hand it back in args.outElement. Next and previous buttons are made once, from templates. In
 * horizontal mode there is also one crumb per item plus a marker at the current crumb. Navigation
 * arrives as "ListPrev", "ListNext" or "Crumb" messages from those child buttons, or through
 * swipeOffset in UpdateUI. Each route changes currentItemIndex and then calls CreateCurrentItem.
 * The focused element's button presses are allowed only inside ProcessInput.
 */
using System;
using UnityEngine;
using ProGamesKit;
using ProGamesKit.UI;
using System.Collections.Generic;

public class RacingListSelector : UIElement {

    public Bounds clippingBounds;

	public event ListSelectorHandler OnNewItemGenerated;
	public event ListSelectorHandler OnItemFocussed;

	public int CurrentItemIndex { get {
			return currentItemIndex;
		} }

	public float selectorItemWidth = 6;
	public float selectorItemHeight = 6;
	public float crumbSpacing = 1;
	public Orientation orientation;
	public bool useSwipe;

	public UIButton nextButtonTemplate;
	public UIButton prevButtonTemplate;
	public UIElement crumbTemplate;
	public UIElement markerTemplate;
	UIButton nextButton;
	UIButton prevButton;
	int currentItemIndex;
    object[] itemList;
    UIElement[] crumbs;
	UIElement[] itemListElements;
	UIElement crumbMarker;

	float swipeOffset, swipeMomentum;
	float heldMovement;
	float heldTime;
	
	UIElement currentFocusElement;

	public enum Orientation
	{
		Horizontal,
		Vertical
	}

	protected override void OnShow ()
	{
		currentFocusElement = null;
        // Clipping box is centred on the selector: one item wide, two items high and 10 deep.
        clippingBounds = new Bounds(transform.position, new Vector3(selectorItemWidth,
            selectorItemHeight * 2, 10));
		base.OnShow ();
	}

	protected override void OnHide ()
	{
		base.OnHide ();
	}

	public override void ProcessMessage (UIElement sender, string message)
	{
		// This is an exact type match, so messages from subclasses of UIButton go straight to the
		// base handler.
		if (sender.GetType() == typeof(UIButton)) {
			UIButton ui = (UIButton)sender;
			switch (ui.onPressedMessage) {
			case "ListPrev":
				if (currentItemIndex > 0) {
					currentItemIndex--;
					swipeOffset = 0;
					CreateCurrentItem();
				}
				break;
			case "ListNext":
				if (currentItemIndex < itemList.Length - 1) {
					currentItemIndex++;
					swipeOffset = 0;
					CreateCurrentItem();
				}
				break;
			case "Crumb":
				// Crumb buttons carry their own index as a string in gameDatabaseValue, set in
				// SetupCrumbs. Out-of-range indices are ignored.
				int crumbIndex = int.Parse(ui.gameDatabaseValue);
				if (crumbIndex >= 0 && crumbIndex < itemList.Length) {
					currentItemIndex = crumbIndex;
					CreateCurrentItem();
				}
				break;
			default:
				base.ProcessMessage(sender, message);
				break;
			}
		} else {
			base.ProcessMessage(sender, message);
		}
	}

	public override void UpdateUI (float deltaTime)
	{
		if (itemList != null && useSwipe) {
			float buttonHalfSize = selectorItemWidth / 2;
			
			// Momentum decays to 97% each frame and is added to the offset in proportion to
			// deltaTime.
			swipeOffset += swipeMomentum * deltaTime;
			swipeMomentum *= 0.97f;

			// The offset may go one item width past centre toward a neighbour that exists. Toward
			// a missing neighbour the limit is 0.
			float lowerLimit = (currentItemIndex < itemList.Length - 1 ? -selectorItemWidth : 0);
			float upperLimit = (currentItemIndex > 0 ? selectorItemWidth : 0);

			if (swipeOffset < lowerLimit)
			{
				if (currentItemIndex < itemList.Length - 1)
				{
					currentItemIndex++;
					// Crossing a limit moves to the neighbour and shifts the offset by two widths
					// to keep it continuous. With width 6, an offset of -6.5 becomes 5.5 on the
					// next item, inside its upper limit of 6.
					swipeOffset += (selectorItemWidth * 2);
					CreateCurrentItem();
				}
				else
				{
					swipeOffset = lowerLimit;
                    swipeMomentum = 0;
				}
			}
			else if (swipeOffset > upperLimit)
			{
				if (currentItemIndex > 0)
				{
					currentItemIndex--;
					swipeOffset -= (selectorItemWidth * 2);
					CreateCurrentItem();
				}
				else
				{
					swipeOffset = upperLimit;
                    swipeMomentum = 0;
				}
			}

			if (currentFocusElement != null)
			{
				// The focused element follows the swipe, is clipped to the selector's box and has
				// presses turned off every frame.
				currentFocusElement.transform.localPosition = new Vector3(swipeOffset, 0.1f, 0);
                currentFocusElement.ClipAgainstWorldBounds(clippingBounds);

                if(currentFocusElement is UIButton)
                {
                    (currentFocusElement as UIButton).PressAllowed = false;
                }
			}
		}

		base.UpdateUI (deltaTime);
	}

	public override bool ProcessInput (InputManager.Touch touch) {
		Vector3 pos = transform.position;
		float halfX = selectorItemWidth / 2;
		float halfY = selectorItemHeight / 2;
		Rect selectorScreenRect = GetScreenSpaceRect(
			new Vector3(pos.x - halfX, pos.y - halfY, 0), 
			new Vector3(pos.x + halfX,pos.y + halfY, 0));

		InputManager.Touch heldTouch;
		// Presses reach the focused button only while a touch is held inside the selector's screen
		// rectangle. The flag is switched on just for that call and then off again.
		if (InputManager.IsHeldWithin(selectorScreenRect, out heldTouch)) {
			if (heldTouch.phase != TouchPhase.Ended) {
				if (currentFocusElement != null && currentFocusElement is UIButton) {
                    
                    UIButton button = (currentFocusElement as UIButton);
                    button.PressAllowed = true;
					button.ProcessInput(touch);
                    button.PressAllowed = false;
				}
			}
		}
		
		return base.ProcessInput(touch);
	}
	
	public void CreateItemList(List<object> items, int selectedItemIndex) {
		// An empty list gives index 0. CreateCurrentItem then skips the event and SetupCrumbs
		// builds no crumbs. A non-empty list clamps the index, so 7 with three items becomes 2.
		itemList = items.ToArray();
		
		if (itemList.Length > 0) {
			currentItemIndex = Mathf.Clamp(selectedItemIndex, 0, itemList.Length - 1);
		} else {
			currentItemIndex = 0;
		}
		
		itemListElements = new UIElement[itemList.Length];

		CreateCurrentItem();
		SetupCrumbs();
	}

	void CreateCurrentItem() {
		// If no handler is attached, or the list is empty, currentFocusElement keeps its previous
		// value. OnShow is the place that clears it.
		if (OnNewItemGenerated != null && itemList.Length > 0) {
			object currentItem = itemList[currentItemIndex];
			var args = new ListSelectorEventArgs();
			args.listItem = currentItem;
			args.listItemIndex = currentItemIndex;
			OnNewItemGenerated(currentItem, args);
			currentFocusElement = args.outElement;
			
			if (currentFocusElement != null && currentFocusElement is UIButton) {
				(currentFocusElement as UIButton).PressAllowed = false;
			}
		}
		
		// The new focus element starts centred, slightly above the selector plane, before any
		// swipe moves it.
		if (currentFocusElement != null)
			currentFocusElement.transform.localPosition = new Vector3(0, 0.1f, 0);
					
		SetupNextPrevButtons();
	}

	void SetupNextPrevButtons() {
		// The buttons are created only on the first call and reused after that. Vertical mode puts
		// next below and previous above. Horizontal mode puts next right of the item, and previous
		// left of it at the mirrored offset.
		if (nextButton == null) {
			GameObject nextGO = (GameObject)Instantiate(nextButtonTemplate.gameObject, Vector3.zero, nextButtonTemplate.transform.rotation);
			nextGO.transform.parent = transform;
			nextGO.name = "ListNext";
			nextButton = nextGO.GetComponent<UIButton>();

			switch (orientation) {
				case Orientation.Vertical:
					nextGO.transform.localPosition = new Vector3(0, -selectorItemHeight / 2, -0.4f);
					break;
				case Orientation.Horizontal:
					nextGO.transform.localPosition = new Vector3(selectorItemWidth / 2 + (nextButton.frameSize.x / 2) + 0.1f, 0, -0.4f);
					break;
			}
			
			nextButton.onPressedMessage = "ListNext";
            nextButton.InitUI();
            UISystem.Instance.RefreshChildren();				
		}

		if (prevButton == null) {
			GameObject prevGO = (GameObject)Instantiate(prevButtonTemplate.gameObject, Vector3.zero, prevButtonTemplate.transform.rotation);
			prevGO.transform.parent = transform;
			prevGO.name = "ListPrev";
			prevButton = prevGO.GetComponent<UIButton>();
			prevButton.onPressedMessage = "ListPrev";
			switch (orientation) {
				case Orientation.Vertical:
					prevGO.transform.localPosition = new Vector3(0, selectorItemHeight / 2, -0.3f);
					break;
				case Orientation.Horizontal:
					prevGO.transform.localPosition = new Vector3(-(selectorItemWidth / 2 + (nextButton.frameSize.x / 2) + 0.1f), 0, -0.3f);
					break;
			}

            prevButton.InitUI();
			UISystem.Instance.RefreshChildren();
		}

		// With no list yet, next stays hidden. Previous depends only on the index.
		bool nextIsVisable = false;
		bool prevIsVisable = currentItemIndex > 0;

		if (itemList != null) {
			nextIsVisable = currentItemIndex < itemList.Length - 1;
		}

		if (nextIsVisable) {
			if (nextButton.IsHidden)
				nextButton.Show();
		} else {
			nextButton.RequestHide();
		}

		if (prevIsVisable) {
			if (prevButton.IsHidden)
				prevButton.Show();
		} else {
			prevButton.RequestHide();
		}

		if (crumbMarker != null) {
			crumbMarker.transform.localPosition = GetLocalCrumbPosForIndex(currentItemIndex) + new Vector3(0, 0, -0.2f);
		}
	}

	/// <summary>
	/// Crumbs exist only in horizontal mode with a template. This needs itemList set, which is why
	/// CreateItemList calls it after storing the items. Old marker and crumbs are destroyed
	/// immediately, so rebuilding replaces them.
	/// </summary>
	void SetupCrumbs() {
		if (crumbTemplate == null || orientation == Orientation.Vertical)
			return;
		
		if (crumbMarker != null)
			DestroyImmediate(crumbMarker.gameObject);

		if (markerTemplate != null) {
			GameObject cmGO = (GameObject)Instantiate(markerTemplate.gameObject);
			cmGO.transform.parent = transform;
			cmGO.name = "CrumbMarker";
			crumbMarker = cmGO.GetComponent<UIElement>();
			crumbMarker.transform.localPosition = GetLocalCrumbPosForIndex(currentItemIndex) + new Vector3(0, 0, -0.2f);

			crumbMarker.InitUI();
			crumbMarker.Show();
		}
		
		if (crumbs != null) {
			foreach (UIElement entry in crumbs) {
				DestroyImmediate(entry.gameObject);
			}
		}

		crumbs = new UIElement[itemList.Length];
		for (int i = 0; i < itemList.Length; i++) {
			GameObject crumbGO = (GameObject)Instantiate(crumbTemplate.gameObject);
			crumbGO.transform.parent = transform;
			crumbGO.name = "Crumb" + i;

			crumbGO.transform.localPosition = GetLocalCrumbPosForIndex(i);
			UIElement crumbUI = crumbGO.GetComponent<UIElement>();
			// Only crumbs whose type is exactly UIButton get the "Crumb" message and index. Other
			// crumbs are display only.
			if (crumbUI.GetType() == typeof(UIButton)) {
				UIButton crumbButton = crumbUI as UIButton;
				crumbButton.onPressedMessage = "Crumb";
				crumbButton.gameDatabaseValue = i.ToString();
			}
			crumbUI.InitUI();
			crumbUI.Show();
			crumbs[i] = crumbUI;
		}

		UISystem.Instance.RefreshChildren();
	}

	Vector3 GetLocalCrumbPosForIndex(int index) {
		// The crumbs are centred horizontally: x = -spacing*n/2 + spacing/2 + spacing*index. With
		// three items and spacing 1 this gives -1, 0 and 1. The row sits 1.5 spacings below the
		// item's lower edge.
		Vector3 result = new Vector3(-crumbSpacing * itemList.Length / 2, -(selectorItemHeight / 2 + (crumbSpacing * 1.5f)), -0.3f);
		result.x += crumbSpacing / 2;
		result.x += crumbSpacing * index;
		return result;
	}

	public class ListSelectorEventArgs : EventArgs
	{
		public int listItemIndex;
		public object listItem;
		public UIElement outElement;
	}

	public delegate void ListSelectorHandler(object listItem, ListSelectorEventArgs e);
}
