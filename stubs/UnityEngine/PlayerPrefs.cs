// Stand-in for Unity's UnityEngine.PlayerPrefs (no engine here): kept in memory, read lazily from and written on Save() to a JSON file at FilePath (this stand-in's own setting).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
		static string s_FilePath = DefaultPath();
		static Store s_Store;

		static string DefaultPath()
		{
			string env = Environment.GetEnvironmentVariable("ZOOMBINIS_PLAYERPREFS");
			if (!string.IsNullOrEmpty(env))
				return env;
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zoombinis", "playerprefs.json");
		}

		public static string FilePath
		{
			get { return s_FilePath; }
			set
			{
				s_FilePath = value;
				s_Store = null;
			}
		}

		static Store Data
		{
			get
			{
				if (s_Store == null)
					s_Store = File.Exists(s_FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(s_FilePath), s_Options) : new Store();
				return s_Store;
			}
		}

		static void Remove(string key)
		{
			Data.floats.Remove(key);
			Data.strings.Remove(key);
		}

		public static void SetFloat(string key, float value)
		{
			Remove(key);
			Data.floats[key] = value;
		}

		public static void SetString(string key, string value)
		{
			Remove(key);
			Data.strings[key] = value ?? "";
		}

		public static float GetFloat(string key, float defaultValue)
		{
			float v;
			return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static string GetString(string key)
		{
			string v;
			return Data.strings.TryGetValue(key, out v) ? v : "";
		}

		public static bool HasKey(string key)
		{
			return Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
		}

		public static void DeleteKey(string key) { Remove(key); }

		public static void DeleteAll()
		{
			s_Store = new Store();
		}

		/// <summary>
		/// Nothing reaches the file unless Save is called, unlike Unity, which also saves the prefs
		/// when the application quits.
		/// </summary>
		public static void Save()
		{
			string dir = Path.GetDirectoryName(s_FilePath);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			File.WriteAllText(s_FilePath, JsonSerializer.Serialize(Data, s_Options));
		}
	}
}
