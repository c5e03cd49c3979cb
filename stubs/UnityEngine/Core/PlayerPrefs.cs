// Stand-in for the engine's PlayerPrefs: one JSON file "PlayerPrefs.json" under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>
	/// Unity's PlayerPrefs also has SetFloat, GetFloat and DeleteKey; this stub holds only int and
	/// string values.
	/// </summary>
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		static readonly object s_lock = new object();
		static Store s_store;
		static string s_loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		// Loads lazily, and again when persistentDataPath points somewhere else.
		static Store Data
		{
			get
			{
				string path = FilePath;
				if (s_store == null || s_loadedFrom != path)
				{
					s_loadedFrom = path;
					s_store = null;
					if (File.Exists(path))
					{
						try
						{
							s_store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
						}
						catch (JsonException e)
						{
							Debug.LogWarning("PlayerPrefs: unreadable " + path + ": " + e.Message);
						}
					}
					if (s_store == null)
					{
						s_store = new Store();
					}
				}
				return s_store;
			}
		}

		static void Write()
		{
			string path = FilePath;
			Store data = Data;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented));
		}

		static void RemoveKey(Store data, string key)
		{
			data.ints.Remove(key);
			data.strings.Remove(key);
		}

		public static void SetInt(string key, int value)
		{
			lock (s_lock)
			{
				Store data = Data;
				RemoveKey(data, key);
				data.ints[key] = value;
				// The file is rewritten on every set in this stub, while Unity keeps changes in
				// memory until Save or application quit.
				Write();
			}
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			lock (s_lock)
			{
				int value;
				return Data.ints.TryGetValue(key, out value) ? value : defaultValue;
			}
		}

		public static void SetString(string key, string value)
		{
			lock (s_lock)
			{
				Store data = Data;
				RemoveKey(data, key);
				data.strings[key] = value ?? "";
				Write();
			}
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			lock (s_lock)
			{
				string value;
				return Data.strings.TryGetValue(key, out value) ? value : defaultValue;
			}
		}

		public static bool HasKey(string key)
		{
			lock (s_lock)
			{
				Store data = Data;
				return data.ints.ContainsKey(key) || data.strings.ContainsKey(key);
			}
		}

		public static void DeleteAll()
		{
			lock (s_lock)
			{
				s_store = new Store();
				s_loadedFrom = FilePath;
				Write();
			}
		}

		public static void Save()
		{
			lock (s_lock)
			{
				Write();
			}
		}
	}
}
