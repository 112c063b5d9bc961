// ProGamesKit levels: a level's header (name, description, cost, tier, sort) around its content.
using System;

namespace ProGamesKit
{
	[Serializable]
	public class LevelDefinition<T>
	{
		public string name;
		public string description;
		public int cost;
		public int tier;
		public int sort;
		public T level;
	}

	// A level file: the header with its landscape
	[Serializable]
	public class LevelDefinitionSplineLandscape : LevelDefinition<SplineLandscape> { }

	// The settings the level editor made the level with
	[Serializable]
	public class LevelEditorSettings
	{
		// Set only while the level editor runs
		public static LevelEditorSettings Instance;

		public float timeBetweenCheckpoints = 30f;
		public float trackLengthInMetres = 1000f;
	}
}
