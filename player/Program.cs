// The console player: plays Unity's part. It builds the game's scenes, runs frames of 1/60 s while a command
// needs them, turns typed commands into input and prints what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using ProGamesKit.UI;
using UnityEngine;

static class Program
{
	/// <summary>
	/// One frame of game time; every command is played out as a whole number of these.
	/// </summary>
	const float frameTime = 1f / 60f;

	static void Main()
	{
		// float.Parse and the {0:F1} formats below use the invariant culture, so "0.5" reads and
		// prints the same on any system locale.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		Scenes.Register();
		EngineHost.LoadScene(0);
		// One frame before the first command, so the loaded scene has run once before any input
		// arrives.
		EngineHost.Frame(frameTime);
		string line;
		// The loop ends on end of input or once the game asks to quit, including a "quit" command.
		while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string rest = string.Join(" ", words.Skip(1));
			try
			{
				switch (words.Length == 0 ? "" : words[0])
				{
					case "":
						break;
					case "wait":
						Run(float.Parse(rest));
						break;
					case "press":
						Press(rest, 0);
						break;
					case "swipe":
						// The last word is dx and the words between are the element name: "swipe
						// Next Page -200" drags "Next Page" 200 pixels left.
						Press(string.Join(" ", words.Skip(1).Take(words.Length - 2)), float.Parse(words.Last()));
						break;
					case "hold":
						// Any direction other than "left" holds the right arrow.
						KeyCode key = words[1] == "left" ? KeyCode.LeftArrow : KeyCode.RightArrow;
						float seconds = float.Parse(words[2]);
						EngineHost.SetKey(key, true);
						Run(seconds);
						EngineHost.SetKey(key, false);
						break;
					case "screen":
						PrintScreen();
						break;
					case "quit":
						Application.Quit();
						break;
					default:
						Console.WriteLine("Unknown command: " + line);
						break;
				}
			}
			// A command without its number or direction
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
			{
				Console.WriteLine("Bad command: " + line);
			}
		}
		// Unity keeps PlayerPrefs when the game closes
		PlayerPrefs.Save();
	}

	static void Run(float seconds)
	{
		// Frames are rounded from seconds: 0.5 s gives 30 frames, 0.001 s gives none. Stops early
		// once a quit is requested.
		for (int i = 0; i < Mathf.RoundToInt(seconds * 60) && !EngineHost.QuitRequested; i++)
		{
			EngineHost.Frame(frameTime);
		}
	}

	// A tap at the element's place on screen, or a drag of dx pixels from there
	static void Press(string name, float dx)
	{
		UIElement[] shown = UnityEngine.Object.FindObjectsOfType<UIElement>().Where(e => e.name == name && e.IsVisible).ToArray();
		UIController dialog = UISystem.Instance == null ? null : UISystem.Instance.ModalDialog;
		// With a modal dialog open, an element inside it wins over a same-named one behind it;
		// among equals the last found is used.
		UIElement element = shown.LastOrDefault(e => dialog == null || dialog.Contains(e)) ?? shown.LastOrDefault();
		if (element == null)
		{
			Console.WriteLine(name + " is not shown");
			return;
		}
		if (!OnScreen(element))
		{
			Console.WriteLine(name + " is not on screen");
			return;
		}
		Vector3 p = UISystem.InputCamera.WorldToScreenPoint(element.transform.position);
		// Press, then one frame so the press is seen on its own before any movement.
		EngineHost.SetMouse(p.x, p.y, true);
		EngineHost.Frame(frameTime);
		const int steps = 10;
		// A drag moves in 10 even steps with a frame each: dx 100 moves 10 pixels per frame. A tap
		// (dx 0) skips straight to release.
		for (int i = 1; dx != 0 && i <= steps; i++)
		{
			EngineHost.SetMouse(p.x + dx * i / steps, p.y, true);
			EngineHost.Frame(frameTime);
		}
		EngineHost.SetMouse(p.x + dx, p.y, false);
		EngineHost.Frame(frameTime);
	}

	static bool OnScreen(UIElement e)
	{
		Vector3 p = UISystem.InputCamera.WorldToScreenPoint(e.transform.position);
		return p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
	}

	// The scene, the main camera, the fade to black when there is one, then each shown element, indented under its parent: name "text" [frame]
	static void PrintScreen()
	{
		Console.WriteLine("scene " + Application.loadedLevelName);
		Camera main = Camera.main;
		if (main != null)
		{
			Console.WriteLine(string.Format("camera {0:F1} {1:F1} size {2:F1}", main.transform.position.x, main.transform.position.y, main.orthographicSize));
		}
		if (RacingFadeToBlack.Instance != null && RacingFadeToBlack.Instance.testColor.a > 0)
		{
			Console.WriteLine(string.Format("fade {0:F2}", RacingFadeToBlack.Instance.testColor.a));
		}
		foreach (UIElement root in UnityEngine.Object.FindObjectsOfType<UIElement>().Where(e => e.ParentElement == null))
		{
			Print(root, "");
		}
		Console.WriteLine();
	}

	static void Print(UIElement e, string indent)
	{
		// A hidden element hides its whole subtree; an off-screen one is left out but its children
		// are still visited.
		if (!e.IsVisible)
		{
			return;
		}
		Color tint = e.FrameTint;
		// Shown only when red or alpha is below 1, as for an unbought garage item (alpha 0.7).
		string dim = tint.r < 1 || tint.a < 1 ? string.Format(" tint {0:F2} {1:F2}", tint.r, tint.a) : "";
		if (OnScreen(e))
		{
			Console.WriteLine(indent + e.name + " \"" + e.TextValue + "\" [" + e.CurrentFrame + "]" + dim);
		}
		foreach (UIElement child in e.ChildElements)
		{
			Print(child, indent + "  ");
		}
	}
}
