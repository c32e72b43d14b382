// Stand-in for Unity's UnityEngine.Debug (no engine here): writes to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Write(message, "", LogType.Log); }

		public static void LogWarning(object message) { Write(message, "", LogType.Warning); }

		public static void LogError(object message) { Write(message, Environment.StackTrace, LogType.Error); }

		public static void LogException(Exception exception)
		{
			Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}

		/// <summary>
		/// Break does nothing here; in Unity it pauses the editor.
		/// </summary>
		public static void Break()
		{
		}

		static void Write(object message, string stackTrace, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text + (type == LogType.Exception ? Environment.NewLine + stackTrace : ""));
			Application.RaiseLog(text, stackTrace, type);
		}
	}
}
