using UnityEngine;
using System.Collections.Generic;
using ProGamesKit;
using ProGamesKit.UI;

/// <summary>
/// Lays all items out in one row under a shared parent and scrolls that parent. The crumb marker
/// follows the fractional index.
/// </summary>
public class RacingSwipeSelector : UIElement
{
	public float selectorWidth = 6.0f;			// Outer-most bound for left/right items (used to clip the item slots).
	public float selectorHeight = 5.0f;			// Outer of images etc to clip.

	public float crumbSpacing = 1.0f;

	public UIElement crumbTemplate;				// Crumb for each selectable item (optional).
	public UIElement markerTemplate;			// Crumb marker (optional)

	private UIElement crumbMarker;				// Drawn ontop of the current crumbs.
	private UIElement[] crumbs;					// List of element crumbs (for each option).
	private UIElement itemListParent;			// Root of all the items in the selector.
	private UIElement[] itemListElements;		// The items to swipe through.
	private float itemSpacing;					// World distance between each item.
	private float swipeOffset;					// Current distance from centre.
	private float swipeMomentum;				// Inertia of the members.
	private float heldMovement;					// Current movement before considered dragged.
	private float heldTime;						// Time dragged.
	private float touchTimeOut;					// Time for tap on items after they've dragged.
	public Bounds clippingBounds;				// Clip for all the members.

	#region Item List

	// Create a list of UI items to select from.
	public void InitialiseItemList(UIElement[] itemList, float itemSpacing)
	{
		// The caller's elements are reparented under ItemList and are destroyed with it on the
		// next call or on hide.
		itemListElements = itemList;
		this.itemSpacing = itemSpacing;

		if (itemListParent != null)
			Destroy(itemListParent.gameObject);

		itemListParent = new GameObject("ItemList", typeof(UIElement)).GetComponent<UIElement>();
		itemListParent.transform.parent = transform;
		itemListParent.transform.localPosition = new Vector3 (0, 0, -1);

		for (int i = 0; i < itemListElements.Length; i++)
		{
			UIElement itemElement = itemListElements[i];
			itemElement.transform.parent = itemListParent.transform;
			// Item i sits at x = i * itemSpacing, so an offset of -i * itemSpacing centres it.
			itemElement.transform.localPosition = new Vector3 (i * itemSpacing, 0, -1);
		}

		itemListParent.InitUI();
		itemListParent.Show();

		// swipeOffset is kept, and the next UpdateUI clamps it into the new list's range.
		swipeMomentum = 0;
		touchTimeOut = 0;

		SetupCrumbs ();
	}

	#endregion
	#region Overrides

	protected override void OnShow()
	{
		// Make the bounds around us for clipping elements.
		clippingBounds = new Bounds(transform.position, new Vector3(selectorWidth, selectorHeight, 10));
		base.OnShow();
	}

	protected override void OnHide()
	{
		// Hiding destroys every item. UpdateUI does nothing until InitialiseItemList is called
		// again.
		if (itemListParent != null)
		{
			Destroy(itemListParent.gameObject);
			itemListParent = null;
		}
		base.OnHide();
	}

	public override void ProcessMessage (UIElement sender, string message)
	{
		// Handle button messages here.
		if (sender.GetType() == typeof(UIButton))
		{
			UIButton button = (UIButton)sender;
			switch (button.onPressedMessage)
			{
				case "Crumb":
				// Crumb messages are consumed without reaching base. The parse throws
				// FormatException on a non-integer value.
				int.Parse(button.gameDatabaseValue);
				return;
				default:
				break;
			}
		}

		base.ProcessMessage(sender, message);
	}

	public override void UpdateUI (float deltaTime)
	{
		if (itemListParent != null && itemListElements != null)
		{
			// Handle clicking
			if (touchTimeOut > 0)
			{
				touchTimeOut -= deltaTime;
			}

			// Handle inertia/clamping.
			swipeOffset += swipeMomentum * deltaTime;
			// Decays 3% per call whatever deltaTime is.
			swipeMomentum *= 0.97f; // Should use damping, but this is working well.

			// Calculate range clamps.	
			float objectListLimit = -(itemSpacing * (itemListElements.Length - 1));
			float maxDistRight = 0.0f; // Stops sliding right past the centre.
			if (swipeOffset < objectListLimit)
			{
				swipeOffset = objectListLimit;
				swipeMomentum = 0;
			}
			else if (swipeOffset > maxDistRight)
			{
				swipeOffset = maxDistRight;
				swipeMomentum = 0;
			}

			// Apply swipe/momentum offset.
			Vector3 pos = itemListParent.transform.localPosition;
			pos.x = swipeOffset;
			itemListParent.transform.localPosition = pos;

			// Clip members.
			for (int i = 0; i < itemListElements.Length; i++)
			{
				itemListElements[i].ClipAgainstWorldBounds(clippingBounds);

				// If UI item is a selectable button also disable touch..
				if (itemListElements[i] is UIButton)
				{
					(itemListElements[i] as UIButton).PressAllowed = false;
				}
			}

			if (crumbMarker != null)
			{
				// The marker moves between crumbs while swiping. With offset -4.5 and spacing 3,
				// the index is 1.5, halfway between crumbs 1 and 2.
				crumbMarker.transform.localPosition = GetLocalCrumbPosForIndex(GetNormalisedIndexForSwipeOffset(swipeOffset)) + new Vector3 (0, 0, -0.2f);
			}
		}
		base.UpdateUI (deltaTime);
	}

	public override bool ProcessInput (InputManager.Touch touch)
	{
		Vector3 pos = transform.position;
		float halfW = selectorWidth / 2;
		float halfH = selectorHeight / 2; 
		Rect screenRect = GetScreenSpaceRect(new Vector3(pos.x - halfW, pos.y - halfH, 0), new Vector3(pos.x + halfW, pos.y + halfH, 0));

		InputManager.Touch heldTouch;
		if (InputManager.IsHeldWithin(screenRect, out heldTouch))
		{
			// Handle swipe and momentum whilst touch is held down.
			if (heldTouch.phase != TouchPhase.Ended)
			{
				// Determine input movement.
				Camera cam = UISystem.InputCamera;
				// Falls back to 1/60 so a zero touch deltaTime cannot divide by zero.
				float time = heldTouch.deltaTime != 0 ? heldTouch.deltaTime : (1.0f / 60.0f);
				// Momentum is replaced, not accumulated, on each held event, then clamped to ±50.
				swipeMomentum = heldTouch.deltaPosition.x / cam.orthographicSize / 2 / cam.aspect / time;
				swipeMomentum = Mathf.Clamp(swipeMomentum, -50, 50);
				// Summed speed over the whole hold. A total under 10 on release counts as a tap.
				heldMovement += Mathf.Abs(swipeMomentum);
				heldTime += time;
				return true;
			}
			else // On Release.
			{
				// A tap needs little movement, at least one held event, and no successful press in
				// the last second.
				if (heldMovement < 10 && heldTime > 0 && touchTimeOut <= 0)
				{
					// do a touch on the item now and shut off..
					for (int i = 0; i < itemListElements.Length; i++)
					{
						UIButton button = itemListElements[i] as UIButton;
						if (button == null)
						{
							continue;
						}

						// Re-enable touch input and process this input.
						button.PressAllowed = true;
						// Every button gets the touch. Any that handles it starts the one-second
						// timeout.
						if (button.ProcessInput(touch))
						{
							touchTimeOut = 1.0f;
						}
						button.PressAllowed = false;
					}
				}
				heldMovement = 0;
				heldTime = 0;
			}
		}
		else
		{
			// A touch outside resets movement but leaves heldTime as it is.
			heldMovement = 0;
		}

		return base.ProcessInput (touch);
	}

	#endregion
	#region Crumbs

	// Build all crumbs based on current preferences.
	private void SetupCrumbs ()
	{
		if (crumbTemplate == null)
		{
			return;
		}
		
		if (crumbMarker != null)
		{
			DestroyImmediate(crumbMarker.gameObject);
		}

		// Create the marker.
		if (markerTemplate != null)
		{
			GameObject crumbMarkGO = Instantiate(markerTemplate.gameObject) as GameObject;
			crumbMarkGO.transform.parent = transform;
			crumbMarkGO.name = "CrumbMarker";
			crumbMarker = crumbMarkGO.GetComponent<UIElement>();
			crumbMarker.InitUI();
			crumbMarker.Show();
		}

		// Create crumbs for available options.
		if (crumbs != null)
		{
			for (int i = 0; i < crumbs.Length; i++)
			{
				DestroyImmediate(crumbs[i].gameObject);
			}
		}
		// Requires InitialiseItemList to have set itemListElements.
		crumbs = new UIElement[itemListElements.Length];
		for (int i = 0; i < itemListElements.Length; i++)
		{
			GameObject crumbGO = Instantiate(crumbTemplate.gameObject) as GameObject;
			crumbGO.transform.parent = transform;
			crumbGO.name = "Crumb" + i;
			crumbGO.transform.localPosition = GetLocalCrumbPosForIndex(i);
			UIElement crumb = crumbGO.GetComponent<UIElement>();

			// Setup buttons and track.
			if (crumb.GetType() == typeof(UIButton))
			{
				UIButton crumbButton = crumb as UIButton;
				crumbButton.onPressedMessage = "Crumb";
				crumbButton.gameDatabaseValue = i.ToString();
			}

			crumb.InitUI();
			crumb.Show();
			crumbs[i] = crumb;
		}

		UISystem.Instance.RefreshChildren();
	}

	private Vector3 GetLocalCrumbPosForIndex (float index)
	{
		// Same centring as the list selector: x = spacing * (index - (n - 1) / 2).
		Vector3 gameObjectLoc = new Vector3 (-crumbSpacing * itemListElements.Length / 2, -(selectorHeight / 2 + crumbSpacing * 1.5f), -0.3f);

		gameObjectLoc.x += crumbSpacing / 2;
		gameObjectLoc.x += crumbSpacing * index;
		return gameObjectLoc;
	}

	#endregion
	#region Selection

	// Retrieve the current index in the list of options, can be fractional when swiping.
	public float GetNormalisedIndexForSwipeOffset(float offset)
	{
		// Inverse of GetSwipeOffsetForIndex. Offset -6 with spacing 3 gives 2. A spacing of zero
		// yields infinity or NaN.
		return -(offset / itemSpacing);
	}

	// Return the offset to apply to the object list to select a specific option.
	public float GetSwipeOffsetForIndex(float index)
	{
		return -(index * itemSpacing);
	}

	public void SetSwipeOffsetToIndex(int index)
	{
		// Momentum is untouched. An out-of-range index is clamped by the next UpdateUI.
		swipeOffset = GetSwipeOffsetForIndex(index);
	}

	#endregion
};
