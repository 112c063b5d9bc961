// Stand-in for the Unity engine: time, application, resources, player prefs, input, cameras, logging and plain art types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		internal static float frameDelta;
		internal static bool inFixedStep;
		static float scale = 1;

		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta * scale; } }
		public static float unscaledDeltaTime { get { return frameDelta; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float time { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }

		// 0 stops the fixed steps and the scaled clock
		public static float timeScale { get { return scale; } set { scale = Math.Max(0, value); } }
	}

	public static class Application
	{
		public static bool isEditor { get { return false; } }
		public static int targetFrameRate { get; set; }
		/// <summary>
		/// Unity points this at the game's data folder, while here it is the folder the program
		/// runs from.
		/// </summary>
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; }

		public static string persistentDataPath
		{
			get
			{
				// Unity picks a per-platform folder from the player settings, while here an
				// environment variable wins, and otherwise a hidden folder in the user's home is
				// used.
				string path = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
				return string.IsNullOrEmpty(path) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".stunt-truck-racing") : path;
			}
		}

		// Loads at the end of the frame, as Unity does
		public static void LoadLevel(int index) { EngineHost.pendingLevel = index; }
		public static void LoadLevel(string name) { EngineHost.pendingLevel = EngineHost.SceneIndex(name); }

		public static void Quit()
		{
			PlayerPrefs.Save();
			EngineHost.QuitRequested = true;
		}

		/// <summary>
		/// The link is only printed here, while Unity opens it in the system's browser.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { Write(message); }
		public static void LogWarning(object message) { Write(message); }
		public static void LogError(object message) { Write(message); }
		public static void LogException(Exception e) { Write(e); }

		static void Write(object message)
		{
			Exception e = message as Exception;
			string text = e == null ? Convert.ToString(message) : e.GetType().Name + ": " + e.Message + " " + e.StackTrace;
			// Warnings, errors and exceptions all go to standard error just like plain logs, with
			// no level marked and line breaks turned into spaces, unlike Unity, which records the
			// log type of each message.
			Console.Error.WriteLine(text.Replace("\r", "").Replace('\n', ' '));
		}
	}

	// Assets under Resources/ beside the game: text files are TextAssets, *.prefab files are prefabs
	public static class Resources
	{
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type type)
		{
			string dir = Path.Combine(Root, Path.GetDirectoryName(path));
			if (!Directory.Exists(dir))
			{
				return null;
			}
			foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f))
			{
				Object asset;
				if (!loaded.TryGetValue(file, out asset))
				{
					asset = file.EndsWith(".prefab") ? Prefab(file) : new TextAsset(File.ReadAllText(file));
					asset.name = Path.GetFileNameWithoutExtension(file);
					loaded[file] = asset;
				}
				if (type.IsInstanceOfType(asset))
				{
					return asset;
				}
			}
			return null;
		}

		public static Object[] LoadAll(string path, Type type)
		{
			string dir = Path.Combine(Root, path);
			if (!Directory.Exists(dir))
			{
				return new Object[0];
			}
			return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f)
				.Select(f => Load(Path.ChangeExtension(Path.GetRelativePath(Root, f), null), type))
				.Where(o => o != null).Distinct().ToArray();
		}

		// One component a line: TypeName field=value ...
		static GameObject Prefab(string file)
		{
			GameObject go = new GameObject(Path.GetFileNameWithoutExtension(file), false);
			foreach (string line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0))
			{
				string[] words = line.Trim().Split(' ');
				Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Exported)
					.First(t => t.Name == words[0] && typeof(Component).IsAssignableFrom(t));
				Component c = go.GetComponent(type) ?? go.AddComponent(type);
				foreach (string word in words.Skip(1))
				{
					string[] kv = word.Split(new[] { '=' }, 2);
					var field = type.GetField(kv[0]);
					var property = type.GetProperty(kv[0]);
					Type ft = field != null ? field.FieldType : property.PropertyType;
					object value = ft.IsEnum ? Enum.Parse(ft, kv[1]) : Convert.ChangeType(kv[1], ft, System.Globalization.CultureInfo.InvariantCulture);
					if (field != null)
					{
						field.SetValue(c, value);
					}
					else
					{
						property.SetValue(c, value);
					}
				}
			}
			return go;
		}

		static Type[] Exported(System.Reflection.Assembly a)
		{
			try
			{
				return a.GetExportedTypes();
			}
			catch (Exception)
			{
				return new Type[0];
			}
		}
	}

	public class TextAsset : Object
	{
		public string text { get; private set; }

		public TextAsset(string text) { this.text = text; }
	}

	// Kept in one file under persistentDataPath
	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> Prefs
		{
			get
			{
				if (prefs == null)
				{
					prefs = new Dictionary<string, string>();
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath))
						{
							string[] kv = line.Split(' ');
							prefs[Uri.UnescapeDataString(kv[0])] = Uri.UnescapeDataString(kv[1]);
						}
					}
				}
				return prefs;
			}
		}

		internal static void Forget() { prefs = null; }

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static string GetString(string key) { string v; return Prefs.TryGetValue(key, out v) ? v : ""; }
		public static void SetString(string key, string value) { Prefs[key] = value; }

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, Prefs.Select(p => Uri.EscapeDataString(p.Key) + " " + Uri.EscapeDataString(p.Value)));
		}
	}

	public enum KeyCode { None, LeftArrow, RightArrow, UpArrow, DownArrow, Space, Escape }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	// The host sets the keys and the mouse before each frame
	public static class Input
	{
		internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static bool mouse, mouseBefore;

		public static Vector3 mousePosition { get; internal set; }

		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		/// <summary>
		/// Only button 0 is tracked, so buttons 1 and 2 always read as up, unlike Unity, which also
		/// reports the right and middle buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && mouse; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouse && !mouseBefore; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !mouse && mouseBefore; }
	}

	public static class Screen
	{
		/// <summary>
		/// These start at 1280 by 720 and change only when set from inside this assembly, while
		/// Unity reports the real window size.
		/// </summary>
		public static int width { get; internal set; } = 1280;
		public static int height { get; internal set; } = 720;
	}

	// Orthographic and unrotated, as this 2D game uses it
	public class Camera : Behaviour
	{
		public float orthographicSize = 5;

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera"); } }

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 d = p - transform.position;
			return new Vector3((d.x / (orthographicSize * aspect) + 1) / 2 * Screen.width, (d.y / orthographicSize + 1) / 2 * Screen.height, d.z);
		}
	}

	// Art and sound have no output here: these keep their state only
	public enum WrapMode { Default, Once, Loop }

	public class AnimationClip : Object
	{
		public WrapMode wrapMode { get; set; }
	}

	// Every clip is blank, so it ends at once
	public class Animation : Behaviour
	{
		public AnimationClip clip = new AnimationClip();
		public bool isPlaying { get { return false; } }

		public bool Play() { return true; }
		public bool Play(string animation) { return true; }
		public void Stop() { }
	}

	public class ParticleSystem : Component
	{
		public float emissionRate { get; set; }

		public void Play() { }
	}

	public class Material : Object { }

	public class Texture : Object { }

	public enum TextureFormat { ARGB32 }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { }

		public void SetPixels(Color[] colors) { }
		public void Apply() { }
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyleState normal { get; } = new GUIStyleState();
	}

	public static class GUI
	{
		public static int depth { get; set; }

		public static void Label(Rect position, Texture image, GUIStyle style) { }
	}
}
