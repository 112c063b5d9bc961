// Test support: runs the console player as a process with its own save folder and returns what it printed.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ProGamesKit;
using UnityEngine;

public class PlayerRun : IDisposable
{
	/// <summary>
	/// One folder per instance, so tests never share saves.
	/// </summary>
	public readonly string dataPath = Path.Combine(Path.GetTempPath(), "str-play-" + Guid.NewGuid().ToString("N"));

	// Standard output and standard error (the game's log lines) of the last run
	public string Output { get; private set; }
	public string Log { get; private set; }

	// The store's product list for the runs, when set
	public string products;

	// From the main menu to the first tier's levels, and on into the first race (the countdown over)
	public static readonly string[] ToLevels = { "wait 3", "press Play", "wait 1", "press TierSelectorButton", "wait 1" };
	public static readonly string[] ToRace = ToLevels.Concat(new[] { "press Mountains", "wait 6" }).ToArray();

	// Each `screen` command's output, in order
	public string[] Run(params string[] commands)
	{
		ProcessStartInfo info = new ProcessStartInfo("dotnet", "player.dll")
		{
			WorkingDirectory = AppContext.BaseDirectory,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false
		};
		info.Environment["UNITY_DATA_PATH"] = dataPath;
		if (products != null)
		{
			info.Environment["GAMESERVICES_PRODUCTS"] = products;
		}
		using (Process process = Process.Start(info))
		{
			// Standard error is read in the background while standard output is read here; reading
			// them one after the other can stall the child once the unread pipe fills.
			var log = process.StandardError.ReadToEndAsync();
			// A closing quit, so the process ends after the last command.
			process.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
			process.StandardInput.Close();
			Output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			Log = log.Result;
			// Output is split at each "scene " and the marker is put back; text before the first
			// screen is dropped.
			return Output.Split(new[] { "scene " }, StringSplitOptions.None).Skip(1).Select(s => "scene " + s).ToArray();
		}
	}

	// Saves values as an earlier run of the game would have left them
	public void Save(Action<GameDatabase> set)
	{
		Use(() =>
		{
			set(GameDatabase.Instance);
			GameDatabase.Instance.Save();
		});
	}

	// A value the runs saved
	public T Saved<T>(string key)
	{
		T value = default(T);
		Use(() => value = GameDatabase.Instance.GetValue<T>(key));
		return value;
	}

	/// <summary>
	/// Points the in-process database at this run's folder. The cached database is forgotten before
	/// and after, so neither side sees the other folder.
	/// </summary>
	void Use(Action action)
	{
		string before = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", dataPath);
		EngineHost.Reset();
		GameDatabase.Forget();
		action();
		GameDatabase.Forget();
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", before);
	}

	public void Dispose()
	{
		if (Directory.Exists(dataPath))
		{
			Directory.Delete(dataPath, true);
		}
	}
}
