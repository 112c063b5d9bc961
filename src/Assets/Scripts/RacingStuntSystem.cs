/*
 * Shows a stunt's name and score on two UI elements, then hides them after a countdown. AddStunt
 * raises OnStuntAdded, whose handler (subscribed in Awake) fills and shows the display and starts
 * a timer that Update runs down. Hiding clears the remembered name, so a repeated stunt shows
 * again only after the timeout.
 */
using UnityEngine;
using ProGamesKit;
using ProGamesKit.UI;
using System.Collections.Generic;
using System.Linq;

public class RacingStuntSystem : MonoBehaviour
{
	public UIElement stuntDisplay;
	public UIElement stuntDisplayValue;

	public List<string> stunts;

	private float stuntMessageTimer;

	string currentStuntName = string.Empty;

	public delegate void StuntHandler(string stuntName, int stuntValue, System.EventArgs e);
	public event StuntHandler OnStuntAdded;

	public static RacingStuntSystem Instance
	{
		get; private set;
	}
	
	void Awake()
	{
		// Each Awake overwrites Instance, so the last component to wake wins.
		Instance = this;
		stunts = new List<string>();
		OnStuntAdded += on_stunt_added;
		stuntMessageTimer = 0f;
	}

	void Update()
	{
		if (stuntMessageTimer > 0f)
		{
			// Once the timer reaches zero or below it stops counting, so the hide runs once per
			// shown stunt.
			stuntMessageTimer -= Time.deltaTime;
			if (stuntMessageTimer <= 0f)
			{
				HideStuntDisplay();
			}
		}
	}

	public void AddStunt(string stuntName, int stuntValue)
	{
		// if successive stunts are of same type they don't count.
		string previousStunt = stunts.LastOrDefault();
		
		// For example, "Flip" then "Flip" within 1.5 seconds fires once. An empty name never fires
		// while the name is cleared.
		if (currentStuntName != stuntName && OnStuntAdded != null)
		{
			OnStuntAdded(stuntName, stuntValue, null);
		}
		currentStuntName = stuntName;
	}

	public void on_stunt_added(string stuntName, int stuntValue, System.EventArgs e)
	{
		ShowStuntDisplay(stuntName, stuntValue);
		// Each new stunt restarts the 1.5 second countdown rather than adding to it.
		stuntMessageTimer = 1.5f;
	}

	private void ShowStuntDisplay (string promptText, int scoreValue)
	{
		stuntDisplay.TextValue = promptText;
		stuntDisplayValue.TextValue = scoreValue.ToString();
		
		if (stuntDisplay.IsHidden)
		{
			stuntDisplay.Show();
		}

		if (stuntDisplayValue.IsHidden)
		{
			stuntDisplayValue.Show ();
		}
	}

	private void HideStuntDisplay ()
	{
		currentStuntName = string.Empty;

		if (stuntDisplay.IsIdle)
		{
			stuntDisplay.RequestHide();
		}

		if (stuntDisplayValue.IsIdle)
		{
			stuntDisplayValue.RequestHide();
		}
	}
}
