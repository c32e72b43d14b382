// Stand-in for Unity's UnityEngine.Application (no engine here): LoadLevel runs a scene builder registered with RegisterScene (this stand-in's own addition); the log event is raised by Debug.
using System;
using System.IO;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static string loadedLevelName { get; internal set; } = "";

		public static bool isEditor { get { return false; } }

		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); } }

		public static string persistentDataPath { get { return Path.GetDirectoryName(PlayerPrefs.FilePath); } }

		public static void LoadLevel(string name)
		{
			EngineLoop.RequestLevel(name);
		}

		public static void RegisterScene(string sceneName, Action builder)
		{
			EngineLoop.RegisterScene(sceneName, builder);
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler != null)
				handler(condition, stackTrace, type);
		}
	}
}
