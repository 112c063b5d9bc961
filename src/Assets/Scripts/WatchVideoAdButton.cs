/*
 * A button for a rewarded video ad that becomes usable five minutes after the last recorded view,
 * and only when GameServices reports ready. The last view is kept in PlayerPrefs as a UTC tick
 * count. Pressing it with the "WatchUnityAd" message shows the ad. The callback grants the gems,
 * stamps the time, saves, refreshes and plays a payout sound. While usable the state is rechecked
 * every 30 seconds, otherwise every second to drive the countdown. Input is swallowed while the ad
 * is unavailable.
 */
using UnityEngine;
using System;
using ProGamesKit;
using ProGamesKit.UI;

public class WatchVideoAdButton : UIButton {

    public UIElement awardGemsText;

	const string lastViewTimeKey = "LastAdViewTimeTicksUTC";
	int awardGems;
	bool isAvailable;
	float timeSinceRefresh;

	public TimeSpan GetTimeSinceLastAdView() {
		if (PlayerPrefs.HasKey(lastViewTimeKey)) {
			long lastViewTicks = long.Parse(PlayerPrefs.GetString(lastViewTimeKey));
			return TimeSpan.FromTicks(DateTime.UtcNow.Ticks - lastViewTicks);
		}
		
		// With no stored view the elapsed time counts as 24 hours, so the ad is offered at once at
		// the top reward.
		return new TimeSpan(24, 0, 0);
	}
	
	public void SetTimeAtLastAdViewToNow() {		
		Debug.Log("Setting last ad view time!");
		PlayerPrefs.SetString(lastViewTimeKey, DateTime.UtcNow.Ticks.ToString());
	}

	protected override void OnShow()
	{
		RefreshVisibility();
		base.OnShow();
	}

	public override void UpdateUI(float deltaTime) {
		timeSinceRefresh += deltaTime;

		if (IsHidden)
			return;

		if (isAvailable) {
			if (timeSinceRefresh > 30)
				RefreshVisibility();
		} else {
			if (timeSinceRefresh >= 1) {
				RefreshVisibility();
			}
		}
		
		base.UpdateUI(deltaTime);
	}
	
	public override bool ProcessInput(InputManager.Touch touch)
	{
		if (isAvailable)
			return base.ProcessInput(touch);
		return false;
	}

	void RefreshVisibility() {
		TimeSpan t = GetTimeSinceLastAdView();

		int minutesSinceAdView = (int)t.TotalMinutes;
		bool adReady = minutesSinceAdView >= 5 && GameServices.IsReady();
		if (adReady) {
			// Award is (minutes - 3) / 60 with integer division, clamped to 2 through 10. Five
			// minutes gives 0, raised to 2. 600 minutes gives 9, and 24 hours gives 23, capped at
			// 10.
			awardGems = Mathf.Clamp( (1 + (minutesSinceAdView - 4)) / 60, 2, 10);

			TextValue = string.Empty;
			awardGemsText.TextValue = "+" + awardGems.ToString();
			frameName = "WatchAdOff";
			CreateFrameSprites(frameName);
			isAvailable = true;
		}
		else {
			awardGems = 0;

			// Countdown shows minutes and seconds left: 3 minutes 20 seconds elapsed displays
			// "1:40".
			TimeSpan timeUntilAvailable = new TimeSpan(0, 5, 0) - t;
		
			frameName = "WatchAdDisabled";
			CreateFrameSprites(frameName);
			if (GameServices.IsReady())
				TextValue = string.Format("{0}:{1:00}",  timeUntilAvailable.Minutes, timeUntilAvailable.Seconds);
			else
				TextValue = "...";
			awardGemsText.TextValue = string.Empty;
			isAvailable = false;
		}

		timeSinceRefresh = 0;
	}

	public override void ProcessMessage (UIElement sender, string message)
	{
		Debug.Log(sender.gameObject.name + ", " + message);
		
		// Only the "WatchUnityAd" message is acted on. Every other message is logged and then
		// dropped without reaching the base class.
		if (sender is UIButton) {
			UIButton ui = (UIButton)sender;
			string onPressedMessage = ui.onPressedMessage;
			
			Debug.Log(onPressedMessage);
			if (onPressedMessage == "WatchUnityAd") {
				// The reward runs only when the ad service invokes this callback. It uses the
				// award worked out at the last refresh.
				System.Action callback = delegate() {
					GemsManager.AddGems(awardGems);
					SetTimeAtLastAdViewToNow();
					GameDatabase.Instance.Save();
					
					RefreshVisibility();
					SoundManager.Instance.PlaySound("cashPayout");
				};

				GameServices.ShowUnityAd(callback);
				return;
			}
		}
	}
}
