using System;
using System.Collections.Generic;

namespace Utility
{
	// Short forms the screens use on strings: a translated phrase, a JSON object, an image address.
	public static class StringHelper
	{
		// The phrase in the current language; a phrase with no translation shows as its key.
		public static string L(this string key)
		{
			return Lean.LeanLocalization.GetTranslationText(key) ?? key;
		}

		// The JSON object in the text, or null when the text is empty or not a JSON object.
		public static Dictionary<string, object> jsonDecode(this string json)
		{
			return string.IsNullOrEmpty(json) ? null : MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		}

		// An absolute address, or null when the text is empty or not one.
		internal static Uri ToUri(this string url)
		{
			Uri uri;
			return Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri : null;
		}
	}
}
