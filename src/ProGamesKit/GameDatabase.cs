// ProGamesKit: the saved game state, string-keyed values kept as invariant strings in PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace ProGamesKit
{
	public class GameDatabase
	{
		const string prefsKey = "GameDatabase";
		static GameDatabase instance;
		Dictionary<string, string> values;

		public static GameDatabase Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GameDatabase();
					instance.Load();
				}
				return instance;
			}
		}

		internal static void Forget() { instance = null; }

		// Loads once; later calls keep what is in memory
		public void Load()
		{
			if (values != null)
			{
				return;
			}
			values = new Dictionary<string, string>();
			foreach (string line in PlayerPrefs.GetString(prefsKey).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = line.Split('=');
				values[Uri.UnescapeDataString(kv[0])] = Uri.UnescapeDataString(kv[1]);
			}
		}

		// SetValue keeps PlayerPrefs current, so they reach disk here or when the game ends
		public void Save()
		{
			PlayerPrefs.Save();
		}

		public T GetValue<T>(string key)
		{
			T value;
			TryGetValue(key, out value);
			return value;
		}

		// False when the key is missing or its value is not a T
		public bool TryGetValue<T>(string key, out T value)
		{
			string text;
			value = default(T);
			if (!values.TryGetValue(key, out text))
			{
				return false;
			}
			try
			{
				value = IsPlain(typeof(T)) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : Serializer.Deserialize<T>(text);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void SetValue<T>(string key, T value)
		{
			values[key] = IsPlain(typeof(T)) ? Convert.ToString(value, CultureInfo.InvariantCulture) : Serializer.Serialize(value);
			PlayerPrefs.SetString(prefsKey, string.Join("\n", values.Select(v => Uri.EscapeDataString(v.Key) + "=" + Uri.EscapeDataString(v.Value))));
		}

		public bool SetValueIfKeyUnique<T>(string key, T value)
		{
			if (values.ContainsKey(key))
			{
				return false;
			}
			SetValue(key, value);
			return true;
		}

		static bool IsPlain(Type t) { return t.IsPrimitive || t == typeof(string); }
	}
}
