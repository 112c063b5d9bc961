/*
 * Shows the stored coin total in a child numeric display, counting up toward it and sliding the
 * tally. Each Update reads the total from CoinsManager and steps the shown number toward it.
 * Whenever the shown number changes, the tally holds at its starting height for a second, then
 * eases 3 units up unless keepVisible is set.
 */
using ProGamesKit;
using ProGamesKit.UI;
using UnityEngine;

public class CoinsTally : MonoBehaviour {
    public bool keepVisible;
    public bool showBuyButton;
    public UIButton buyButton;
	UINumericDisplay uiElement;

	int lastDisplayedValue, currentValue, targetValue;
	float originalY, targetY, holdTimer;
	bool anchorApplied;
	float timeSiceLastIncrement;

	public static CoinsTally Instance { get; private set; }

	void Awake() {
		uiElement = GetComponentInChildren<UINumericDisplay>();
		anchorApplied = false;
		Instance = this;
	}

	public void Show() {
		uiElement.Show();
	}

	void InitPos() {
		originalY = transform.position.y;
		UpdateTarget();
		// -1 makes the first UpdateElement write the value, so the starting total appears at once
		// without counting up.
		lastDisplayedValue = -1;
		currentValue = targetValue;
		anchorApplied = true;
	}

	void Update() {
		if (!anchorApplied)
			InitPos();
	
		UpdateTarget();

		if (holdTimer <= 0) {
			targetY = originalY + 3;
		} else {
			holdTimer -= Time.deltaTime;
		}
		
		if (currentValue < targetValue) {
			int difference = targetValue - currentValue;
			float timeRequiredTil;
			int jumpAmount = 1;
			// Larger gaps count faster. With a zero wait, a step lands every second frame, because
			// the timer restarts at 0. A gap of 50 adds one coin each time more than 0.05 s has
			// passed.
			if (difference > 1000) {
				timeRequiredTil = 0;
				jumpAmount = 23;
			} else if (difference > 100) {
				timeRequiredTil = 0;
				jumpAmount = 6;
			} else if (difference > 10) {
				timeRequiredTil = 0.05f;
			} else {
				timeRequiredTil = 0.3f;
			}
			
			if (timeSiceLastIncrement > timeRequiredTil) {
				timeSiceLastIncrement = 0;
				currentValue += jumpAmount;
			} else {
				timeSiceLastIncrement += Time.deltaTime;
			}
		}

		// A falling total is not animated; it snaps down at once.
		if (currentValue > targetValue) {
			currentValue = targetValue;
		}

		UpdateElement();
	}

	public void HoldDown() {
		targetY = originalY;
		holdTimer = 1;
	}
	
	void UpdateTarget() {
		targetValue = CoinsManager.GetTotalCoins();
	}
	
	void UpdateElement() {
		if (currentValue != lastDisplayedValue) {
			uiElement.Value = currentValue;
			lastDisplayedValue = currentValue;
			targetY = originalY;
			holdTimer = 1;

			if (buyButton != null && showBuyButton) {
				buyButton.Show();
				buyButton.AllowInput = true;
			}
		}

        if (keepVisible)
        {
            targetY = originalY;
        }

		Vector3 pos = transform.position;
		// Eases 1/16 of the remaining distance to targetY each frame.
		transform.position = new Vector3(pos.x, (pos.y * 15 + targetY) / 16, pos.z);
	}
}
