// Host API for the console player (not part of Unity): scenes in build order, frames, input and screen size.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class EngineHost
	{
		static List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static int pendingLevel = -1;
		static int loading;
		static double fixedTime;

		public static bool QuitRequested { get; internal set; }

		public static void AddScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }

		internal static int SceneIndex(string name) { return scenes.FindIndex(s => s.Key == name); }

		// Destroys the scene's objects and builds the next; what the build makes wakes once all of it is made
		public static void LoadScene(int index)
		{
			DestroyAll();
			Application.loadedLevel = index;
			Application.loadedLevelName = scenes[index].Key;
			loading++;
			try
			{
				scenes[index].Value();
			}
			finally
			{
				loading--;
			}
			foreach (GameObject go in objects.ToArray())
			{
				Awaken(go);
			}
		}

		static void DestroyAll()
		{
			// Every root object goes, with its children; Unity keeps objects marked
			// DontDestroyOnLoad across a scene load.
			foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToArray())
			{
				Object.DestroyImmediate(go);
			}
			coroutines.Clear();
			destroyQueue.Clear();
		}

		internal static void Awaken(GameObject go)
		{
			if (loading > 0 || !go.inScene || !go.activeInHierarchy)
			{
				return;
			}
			foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
			{
				if (!mb.awoken && !mb.destroyed)
				{
					mb.awoken = true;
					mb.Call("Awake");
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				Awaken(child.gameObject);
			}
		}

		static List<MonoBehaviour> Live()
		{
			return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => m.awoken).ToList();
		}

		static void Send(List<MonoBehaviour> list, string message)
		{
			foreach (MonoBehaviour mb in list)
			{
				if (mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
				{
					mb.Call(message);
				}
			}
		}

		// One frame as Unity runs it: Start, fixed steps, Update, coroutines, OnGUI, end of frame, destroys, level load
		public static void Frame(float dt)
		{
			Time.frameCount++;
			Time.frameDelta = dt;
			Time.realtimeSinceStartup += dt;
			Time.time += Time.deltaTime;
			foreach (MonoBehaviour mb in Live())
			{
				if (!mb.started && mb.enabled && !mb.destroyed)
				{
					mb.started = true;
					mb.Call("Start");
				}
			}
			List<MonoBehaviour> live = Live();
			fixedTime += Time.deltaTime;
			// Nothing caps how many fixed steps one frame may run, so a long dt runs them all;
			// Unity limits this catch-up through Time.maximumDeltaTime.
			while (fixedTime >= Time.fixedDeltaTime - 1e-6)
			{
				fixedTime -= Time.fixedDeltaTime;
				Time.inFixedStep = true;
				Send(live, "FixedUpdate");
				Time.inFixedStep = false;
			}
			Send(live, "Update");
			Resume(false);
			Send(live, "OnGUI");
			Resume(true);
			foreach (Object o in destroyQueue.ToArray())
			{
				Object.DestroyImmediate(o);
			}
			destroyQueue.Clear();
			Input.mouseBefore = Input.mouse;
			if (pendingLevel >= 0)
			{
				int level = pendingLevel;
				pendingLevel = -1;
				LoadScene(level);
			}
		}

		static void Resume(bool endOfFrame)
		{
			coroutines.RemoveAll(c => c.owner == null || !c.owner.gameObject.activeInHierarchy);
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.endOfFrame == endOfFrame && (endOfFrame || c.frame < Time.frameCount && Time.time >= c.until))
				{
					c.Step();
				}
			}
		}

		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
			{
				Input.keys.Add(key);
			}
			else
			{
				Input.keys.Remove(key);
			}
		}

		public static void SetMouse(float x, float y, bool down)
		{
			Input.mousePosition = new Vector3(x, y, 0);
			Input.mouse = down;
		}

		public static void SetScreen(int width, int height)
		{
			Screen.width = width;
			Screen.height = height;
		}

		// A clean engine for a new run in the same process
		public static void Reset()
		{
			DestroyAll();
			scenes.Clear();
			pendingLevel = -1;
			QuitRequested = false;
			fixedTime = 0;
			Time.time = 0;
			Time.frameCount = 0;
			Time.timeScale = 1;
			// A fixed seed, so every reset replays the same random numbers; Unity seeds its
			// generator differently on each run.
			Random.rng = new System.Random(1);
			PlayerPrefs.Forget();
			Input.keys.Clear();
			Input.mouse = Input.mouseBefore = false;
		}
	}
}
