// Stand-in for the engine's Resources: text files copied to <output>/Resources/ load as TextAssets, and the assets
// that the engine's side (the start, a test) has put under a path with Provide load as the engine's project assets do.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly string[] s_textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		private static readonly Dictionary<string, TextAsset> s_loaded = new Dictionary<string, TextAsset>(StringComparer.Ordinal);

		private static readonly SortedDictionary<string, Object> s_provided = new SortedDictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		// Puts an asset under a path (e.g. "Data/Tracks/Part1"). An object tree leaves the scene, as a prefab is
		// no scene object: it is not updated, found or unloaded, and Instantiate makes scene objects of it.
		public static void Provide(string path, Object asset)
		{
			GameObject go = asset as GameObject;
			if ((object)go == null && asset is Component)
			{
				go = ((Component)asset).gameObject;
			}
			EngineLoop.TakeOutOfScene(go, asset as ScriptableObject);
			s_provided[Normalize(path)] = go ?? asset;
		}

		internal static void ClearProvided()
		{
			s_provided.Clear();
		}

		// A provided asset as the type asked: a prefab also answers the component of that type on its root.
		private static Object AsType(Object asset, Type type)
		{
			if (asset == null)
			{
				return null;
			}
			if (type.IsInstanceOfType(asset))
			{
				return asset;
			}
			GameObject go = asset as GameObject;
			return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
		}

		private static string Normalize(string path)
		{
			return path.Replace('\\', '/').Trim('/');
		}

		private static string RootFolder
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null || systemTypeInstance == null)
			{
				return null;
			}
			Object provided;
			if (s_provided.TryGetValue(Normalize(path), out provided))
			{
				return AsType(provided, systemTypeInstance);
			}
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				return null;
			}
			string folder;
			string fileName;
			if (!SplitPath(path, out folder, out fileName) || !Directory.Exists(folder))
			{
				return null;
			}
			string found = null;
			foreach (string file in Directory.GetFiles(folder))
			{
				if (IsTextFile(file) && Path.GetFileNameWithoutExtension(file) == fileName)
				{
					found = file;
					break;
				}
			}
			if (found == null)
			{
				foreach (string file in Directory.GetFiles(folder))
				{
					if (IsTextFile(file) && string.Equals(Path.GetFileNameWithoutExtension(file), fileName, StringComparison.OrdinalIgnoreCase))
					{
						found = file;
						break;
					}
				}
			}
			return found == null ? null : LoadFile(found);
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> result = new List<Object>();
			if (path == null || systemTypeInstance == null)
			{
				return result.ToArray();
			}
			string folder = Normalize(path);
			foreach (KeyValuePair<string, Object> entry in s_provided)
			{
				Object asset = AsType(entry.Value, systemTypeInstance);
				if (asset != null && (folder.Length == 0 || entry.Key.Equals(folder, StringComparison.OrdinalIgnoreCase)
					|| entry.Key.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase)))
				{
					result.Add(asset);
				}
			}
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				string directory = Path.Combine(RootFolder, folder);
				if (Directory.Exists(directory))
				{
					string[] files = Directory.GetFiles(directory);
					Array.Sort(files, StringComparer.Ordinal);
					foreach (string file in files)
					{
						if (IsTextFile(file))
						{
							result.Add(LoadFile(file));
						}
					}
				}
				else if (!s_provided.ContainsKey(folder)) // an asset provided at the path itself is listed above
				{
					Object single = Load(path, systemTypeInstance);
					if (single != null)
					{
						result.Add(single);
					}
				}
			}
			return result.ToArray();
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			Object[] found = LoadAll(path, typeof(T));
			T[] result = new T[found.Length];
			for (int i = 0; i < found.Length; i++)
			{
				result[i] = (T)found[i];
			}
			return result;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> result = new List<Object>(EngineLoop.FindObjects(type, true));
			foreach (TextAsset asset in s_loaded.Values)
			{
				if (asset != null && type.IsInstanceOfType(asset))
				{
					result.Add(asset);
				}
			}
			return result.ToArray();
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			Object[] found = FindObjectsOfTypeAll(typeof(T));
			T[] result = new T[found.Length];
			for (int i = 0; i < found.Length; i++)
			{
				result[i] = (T)found[i];
			}
			return result;
		}

		// Nothing is held that could be unloaded; the operation completes on the next frame of the loop.
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation operation = new AsyncOperation();
			Action<float> onFrame = null;
			onFrame = delegate(float deltaTime)
			{
				EngineLoop.FrameStep -= onFrame;
				operation.Complete();
			};
			EngineLoop.FrameStep += onFrame;
			return operation;
		}

		private static bool SplitPath(string path, out string folder, out string fileName)
		{
			string relative = Normalize(path);
			int slash = relative.LastIndexOf('/');
			fileName = slash < 0 ? relative : relative.Substring(slash + 1);
			folder = slash < 0 ? RootFolder : Path.Combine(RootFolder, relative.Substring(0, slash));
			return fileName.Length > 0;
		}

		private static bool IsTextFile(string file)
		{
			string extension = Path.GetExtension(file);
			foreach (string text in s_textExtensions)
			{
				if (string.Equals(extension, text, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		// The engine hands back the same asset for each load of a file.
		private static TextAsset LoadFile(string file)
		{
			TextAsset asset;
			if (s_loaded.TryGetValue(file, out asset) && asset != null)
			{
				return asset;
			}
			asset = new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file));
			s_loaded[file] = asset;
			return asset;
		}
	}
}
