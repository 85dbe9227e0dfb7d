// Stand-in for Unity's UnityEngine.PlayerPrefs (key-value store kept in a JSON file in Application.persistentDataPath), written from how src/ calls it.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private sealed class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		private static Store s_Store;
		private static string s_LoadedFrom;

		private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		private static Store Data
		{
			get
			{
				string path = FilePath;
				if (s_Store != null && s_LoadedFrom == path) return s_Store;
				s_LoadedFrom = path;
				s_Store = null;
				try
				{
					if (File.Exists(path)) s_Store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
				}
				catch (Exception e)
				{
					Debug.LogWarning("PlayerPrefs: cannot read " + path + ": " + e.Message);
				}
				s_Store ??= new Store();
				return s_Store;
			}
		}

		/// <summary>Forgets the in-memory values; the next access reads the file again.</summary>
		internal static void ResetInMemory()
		{
			s_Store = null;
			s_LoadedFrom = null;
		}

		private static void RemoveKey(Store d, string key)
		{
			d.ints.Remove(key);
			d.floats.Remove(key);
			d.strings.Remove(key);
		}

		public static void SetInt(string key, int value)
		{
			Store d = Data;
			RemoveKey(d, key);
			d.ints[key] = value;
		}

		public static int GetInt(string key, int defaultValue) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;

		public static int GetInt(string key) => GetInt(key, 0);

		public static void SetFloat(string key, float value)
		{
			Store d = Data;
			RemoveKey(d, key);
			d.floats[key] = value;
		}

		public static float GetFloat(string key, float defaultValue) => Data.floats.TryGetValue(key, out float v) ? v : defaultValue;

		public static float GetFloat(string key) => GetFloat(key, 0f);

		public static void SetString(string key, string value)
		{
			Store d = Data;
			RemoveKey(d, key);
			d.strings[key] = value ?? "";
		}

		public static string GetString(string key, string defaultValue) => Data.strings.TryGetValue(key, out string v) ? v : defaultValue;

		public static string GetString(string key) => GetString(key, "");

		public static bool HasKey(string key)
		{
			Store d = Data;
			return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key);
		}

		public static void DeleteKey(string key) => RemoveKey(Data, key);

		public static void DeleteAll()
		{
			Store d = Data;
			d.ints.Clear();
			d.floats.Clear();
			d.strings.Clear();
		}

		/// <summary>
		/// In this stub, values reach the JSON file only when Save is called. Unity also writes the
		/// preferences to disk by itself when the application quits.
		/// </summary>
		public static void Save()
		{
			Store d = Data;
			try
			{
				Directory.CreateDirectory(Application.persistentDataPath);
				File.WriteAllText(FilePath, JsonConvert.SerializeObject(d, Formatting.Indented));
			}
			catch (Exception e)
			{
				Debug.LogError("PlayerPrefs: cannot write " + FilePath + ": " + e.Message);
			}
		}
	}
}
