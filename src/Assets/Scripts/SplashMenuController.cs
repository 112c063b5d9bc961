/*
 * Starts in-app purchases and preloads sprite sheets, level headers and vehicle resources in a
 * coroutine, then loads the next scene in build order. Update animates the loading text until
 * loading ends.
 */
using UnityEngine;
using ProGamesKit.UI;
using System.Collections.Generic;
using System.Collections;
using ProGamesKit.Sprite;
using System;
using ProGamesKit;

public class SplashMenuController : MonoBehaviour
{
	public UIElement loadingMessageElement;
	public float minDisplayTime = 1;
	public float waitUntilLoadTime = 0.5f;
	bool loaded;
	
	public List<string> spriteSheets = new List<string>();

	protected void Start()
	{
		GameServices.InitIAP();
		
		StartCoroutine(LoadItems());
	}
	
	protected void Update()
	{
		if (loadingMessageElement != null && !loaded)
		{
			string result = loadingMessageElement.TextValue;
			
			// Adds one dot per frame and resets once the text passes 10 characters. Starting from
			// "Loading" (7 characters), that shows up to four dots.
			if (result.Length > 10)
			{
				result = "Loading";
			}
			else
			{
				result += ".";
			}

			loadingMessageElement.TextValue = result;
		}
	}
	
	protected void LoadLevel()
	{
		Application.LoadLevel(Application.loadedLevel + 1);
	}
	
	protected IEnumerator LoadItems()
	{
		yield return new WaitForSeconds(waitUntilLoadTime);
		
		foreach (string sheetName in spriteSheets)
		{
			try
			{
				SpriteSheet.FindSheet(sheetName);
			}
			catch (Exception e)
			{
				Debug.LogError("Failed to load sprite sheet \"" + sheetName + "\"");
				Debug.LogException(e);
				// A failed sheet is skipped without waiting a frame.
				continue;
			}
			
			yield return new WaitForEndOfFrame();
		}
		RacingLevelMenu.LoadLevelDefs();
		
		yield return new WaitForEndOfFrame();
		
		VehicleSpawner.LoadStaticResources();
		
		loaded = true;
		LoadLevel();
		
		yield break;
	}

}
