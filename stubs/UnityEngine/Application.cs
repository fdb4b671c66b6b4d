// Stand-in for the Unity engine's Application: log callback, OpenURL/Quit (reported on the console), platform, data paths.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11, WebGLPlayer = 17 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static readonly List<string> OpenedUrls = new List<string>();
		public static string DataFolder = "./data";
		[ThreadStatic] static bool raising;

		/// <summary>
		/// Always Android here; Unity reports the platform the game actually runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string persistentDataPath { get { return Dir("persistent"); } }
		public static string temporaryCachePath { get { return Dir("cache"); } }

		static string Dir(string sub)
		{
			var p = Path.GetFullPath(Path.Combine(DataFolder, sub));
			Directory.CreateDirectory(p);
			return p;
		}

		/// <summary>
		/// Only prints and records the URL, where Unity opens it.
		/// </summary>
		public static void OpenURL(string url)
		{
			Console.WriteLine("[OpenURL] " + url);
			OpenedUrls.Add(url);
		}

		public static void Quit()
		{
			Console.WriteLine("[Quit]");
			PlayerPrefs.Save();
			EngineLoop.QuitRequested = true;
		}

		internal static void Raise(string condition, string stackTrace, LogType type)
		{
			if (raising || logMessageReceived == null) return;
			raising = true;
			try { logMessageReceived(condition, stackTrace, type); }
			catch (Exception e) { Console.WriteLine("[Exception in log handler] " + e); }
			finally { raising = false; }
		}
	}
}
