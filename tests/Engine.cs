// Test support: each in-process test starts from a clean engine and an empty save folder.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Engine state and the UNITY_DATA_PATH variable are shared by the whole process, so tests run one
/// at a time. Each instance gets its own new folder, so one test's saves never reach another.
/// </summary>
public abstract class EngineTest : IDisposable
{
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "str-test-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", dataPath);
		Reload();
	}

	// What a new start of the game sees: only what was saved
	protected static void Reload()
	{
		EngineHost.Reset();
		ProGamesKit.GameDatabase.Forget();
	}

	public void Dispose()
	{
		EngineHost.Reset();
		if (Directory.Exists(dataPath))
		{
			Directory.Delete(dataPath, true);
		}
	}
}
