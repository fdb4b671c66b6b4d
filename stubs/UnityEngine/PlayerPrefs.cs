// Stand-in for the Unity engine's PlayerPrefs: int/string values kept in DataFolder/playerprefs.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string loadedFrom;

		static string FilePath { get { return Path.GetFullPath(Path.Combine(Application.DataFolder, "playerprefs.json")); } }

		static Dictionary<string, object> Values
		{
			get
			{
				// The values are loaded again whenever Application.DataFolder changes, so each
				// data folder keeps its own prefs, while Unity keeps one store per application.
				if (values != null && loadedFrom == FilePath) return values;
				loadedFrom = FilePath;
				values = new Dictionary<string, object>();
				if (File.Exists(loadedFrom))
					foreach (var p in JsonDocument.Parse(File.ReadAllText(loadedFrom)).RootElement.EnumerateObject())
						values[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32() : (object)p.Value.GetString();
				return values;
			}
		}

		internal static void Unload() { values = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }
		public static void DeleteKey(string key) { Values.Remove(key); }

		public static void Save()
		{
			var path = FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, JsonSerializer.Serialize(Values));
		}
	}
}
