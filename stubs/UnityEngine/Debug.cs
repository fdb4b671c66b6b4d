// Stand-in for the Unity engine's Debug log: writes to the console and raises Application.logMessageReceived.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		public static void Log(object message) { Write(message, LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }

		public static void LogException(Exception e)
		{
			Console.WriteLine("[Exception] " + e);
			Application.Raise(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
		}

		static void Write(object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
			// Plain Log messages get an empty stack trace here, while Unity passes one by default.
			Application.Raise(text, type == LogType.Log ? "" : new StackTrace(2, true).ToString(), type);
		}
	}
}
