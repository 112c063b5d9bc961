using System;
using UnityEngine;
using ProGamesKit;

// Loads a level file (Levels/<name>) and places its items' prefabs (LandscapeItems/<typeName>) on the ground
public class LevelGenerator
{
	const string levelsFolder = "Levels/";
	const string itemsFolder = "LandscapeItems/";

	// The level's landscape, or null when there is no such level
	public SplineLandscape LoadLevel(string levelName)
	{
		TextAsset textAsset = Resources.Load(levelsFolder + levelName, typeof(TextAsset)) as TextAsset;
		if (textAsset == null)
		{
			return null;
		}

		LevelDefinitionSplineLandscape levelDefinition;
		try
		{
			levelDefinition = Serializer.Deserialize<LevelDefinitionSplineLandscape>(textAsset.text);
		}
		catch (Exception e)
		{
			Debug.LogError("Level \"" + levelName + "\" could not be read: " + e.Message);
			return null;
		}

		SplineLandscape landscape = levelDefinition.level;
		if (landscape == null)
		{
			return null;
		}

		foreach (LandscapeNode node in landscape.nodes)
		{
			foreach (LandscapeItemPlaced item in node.items)
			{
				PlaceItem(landscape, item);
			}
		}

		return landscape;
	}

	// The item's prefab at its x, its height above the ground there
	void PlaceItem(SplineLandscape landscape, LandscapeItemPlaced item)
	{
		GameObject prefab = Resources.Load(itemsFolder + item.typeName) as GameObject;
		if (prefab == null)
		{
			Debug.LogWarning("No prefab for landscape item \"" + item.typeName + "\"");
			return;
		}

		float groundY = landscape.GetPosition(item.pos.x).y;
		Vector3 position = new Vector3(item.pos.x, groundY + item.pos.y, 0f);
		UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
	}
}
