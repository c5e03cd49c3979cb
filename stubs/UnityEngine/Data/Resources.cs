// Stand-in for the engine's Resources: text files copied to <output>/Resources/ load as TextAssets; nothing else ships.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly string[] s_textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		private static readonly Dictionary<string, TextAsset> s_loaded = new Dictionary<string, TextAsset>(StringComparer.Ordinal);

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
			if (path == null || systemTypeInstance == null || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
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
			if (path != null && systemTypeInstance != null && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				string folder = Path.Combine(RootFolder, path.Replace('\\', '/').Trim('/'));
				if (Directory.Exists(folder))
				{
					string[] files = Directory.GetFiles(folder);
					Array.Sort(files, StringComparer.Ordinal);
					foreach (string file in files)
					{
						if (IsTextFile(file))
						{
							result.Add(LoadFile(file));
						}
					}
				}
				else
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
			string relative = path.Replace('\\', '/').Trim('/');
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
