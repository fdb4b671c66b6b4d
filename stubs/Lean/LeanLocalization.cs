// Stand-in for the Lean Localization plug-in: the scene's localization component, phrases read from translations.json shipped beside the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Lean
{
	public class LeanLocalization : MonoBehaviour
	{
		const string DefaultLanguage = "English";
		public static LeanLocalization Instance;
		static Dictionary<string, Dictionary<string, string>> languages;

		// Language name -> (phrase -> text), loaded once from the file copied to the output folder.
		static Dictionary<string, Dictionary<string, string>> Languages
		{
			get
			{
				return languages ?? (languages = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(
					File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "translations.json"))));
			}
		}

		public string CurrentLanguage = DefaultLanguage;

		void OnEnable() { Instance = this; }

		void OnDestroy() { if (Instance == this) Instance = null; }

		public static LeanLocalization GetInstance() { return Instance; }

		public void SetLanguage(string newLanguage)
		{
			if (newLanguage != null && Languages.ContainsKey(newLanguage))
				CurrentLanguage = newLanguage;
			else
				Debug.LogWarning("LeanLocalization: unknown language " + newLanguage);
		}

		// The current language's text for the phrase, or null when the phrase has none (callers test for null).
		public static string GetTranslationText(string phrase)
		{
			Dictionary<string, string> texts;
			string text;
			var language = Instance != null ? Instance.CurrentLanguage : DefaultLanguage;
			return phrase != null && Languages.TryGetValue(language, out texts) && texts.TryGetValue(phrase, out text) ? text : null;
		}
	}
}
