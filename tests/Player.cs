// Test support: runs the console player as a process with its own save folder and returns what it printed.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

public class PlayerRun : IDisposable
{
	public readonly string dataPath = Path.Combine(Path.GetTempPath(), "str-play-" + Guid.NewGuid().ToString("N"));
	public string Log { get; private set; }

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
		using (Process process = Process.Start(info))
		{
			var log = process.StandardError.ReadToEndAsync();
			process.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
			process.StandardInput.Close();
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			Log = log.Result;
			return output.Split(new[] { "scene " }, StringSplitOptions.None).Skip(1).Select(s => "scene " + s).ToArray();
		}
	}

	public void Dispose()
	{
		if (Directory.Exists(dataPath))
		{
			Directory.Delete(dataPath, true);
		}
	}
}
