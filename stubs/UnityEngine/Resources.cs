// Stand-in for Unity's UnityEngine.Resources (no engine here): assets are read from JSON files under RootPath (this stand-in's own setting) by JsonAssetLoader.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static string s_RootPath = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static string RootPath
		{
			get { return s_RootPath; }
			set
			{
				s_RootPath = value;
				JsonAssetLoader.ClearCache();
			}
		}

		public static Object Load(string path)
		{
			return JsonAssetLoader.Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return JsonAssetLoader.Load(path, typeof(T)) as T;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			string dir = Path.Combine(s_RootPath, path);
			if (Directory.Exists(dir))
			{
				List<string> files = new List<string>(Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories));
				files.Sort(StringComparer.Ordinal);
				foreach (string file in files)
				{
					string rel = Path.GetRelativePath(s_RootPath, file).Replace('\\', '/');
					rel = rel.EndsWith(".prefab.json", StringComparison.Ordinal) ? rel.Substring(0, rel.Length - 12) : rel.Substring(0, rel.Length - 5);
					T asset = JsonAssetLoader.Load(rel, typeof(T)) as T;
					if (asset != null && !list.Contains(asset))
						list.Add(asset);
				}
			}
			else
			{
				T single = Load<T>(path);
				if (single != null)
					list.Add(single);
			}
			return list.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Unloads nothing and returns an operation that is already done, where Unity's call
			// unloads unused assets over later frames.
			return new AsyncOperation { isDone = true };
		}
	}
}
