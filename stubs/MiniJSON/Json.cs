// Stand-in for the MiniJSON library (MiniJSON.Json): JSON text <-> Dictionary<string,object> / List<object> / long / double / string / bool / null, parsed and written by System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		static readonly JsonReaderOptions ReadOptions = new JsonReaderOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
		static readonly JsonWriterOptions WriteOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		// Invalid or empty text gives null. Only the first value is read: trailing characters (e.g. the protocol's
		// decrypted padding bytes) are ignored, as the library does.
		public static object Deserialize(string json)
		{
			if (string.IsNullOrWhiteSpace(json)) return null;
			try
			{
				var reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(json), ReadOptions);
				using (var doc = JsonDocument.ParseValue(ref reader)) return ToObject(doc.RootElement);
			}
			catch (Exception) { return null; }
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var d = new Dictionary<string, object>();
					foreach (var p in e.EnumerateObject()) d[p.Name] = ToObject(p.Value);
					return d;
				case JsonValueKind.Array:
					var l = new List<object>();
					foreach (var i in e.EnumerateArray()) l.Add(ToObject(i));
					return l;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					var raw = e.GetRawText();
					// A number with an exponent but no '.', such as 1e3, is read here as the
					// double 1000, while MiniJSON parses any number without a '.' as a long and so
					// gets 0 for it.
					if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out long n)) return n;
					return e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		public static string Serialize(object obj)
		{
			using (var ms = new MemoryStream())
			{
				using (var w = new Utf8JsonWriter(ms, WriteOptions)) Write(w, obj);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object v)
		{
			switch (v)
			{
				case null: w.WriteNullValue(); break;
				case string s: w.WriteStringValue(s); break;
				case bool b: w.WriteBooleanValue(b); break;
				case char c: w.WriteStringValue(c.ToString()); break;
				case Enum en: w.WriteStringValue(en.ToString()); break;
				// Written without a zone so that DateTime.TryParse reads the same clock value back (Hatetepe's cache stamps).
				case DateTime dt: w.WriteStringValue(dt.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture)); break;
				// A NaN or infinite float or double is written as null here, while MiniJSON writes
				// the value's own "R" text for it.
				case float f: if (float.IsFinite(f)) w.WriteNumberValue(f); else w.WriteNullValue(); break;
				case double db: if (double.IsFinite(db)) w.WriteNumberValue(db); else w.WriteNullValue(); break;
				case decimal m: w.WriteNumberValue(m); break;
				case ulong ul: w.WriteNumberValue(ul); break;
				case sbyte or byte or short or ushort or int or uint or long: w.WriteNumberValue(Convert.ToInt64(v)); break;
				case IDictionary dict:
					w.WriteStartObject();
					foreach (DictionaryEntry kv in dict) { w.WritePropertyName(kv.Key.ToString()); Write(w, kv.Value); }
					w.WriteEndObject();
					break;
				case IEnumerable list:
					w.WriteStartArray();
					foreach (var i in list) Write(w, i);
					w.WriteEndArray();
					break;
				default: w.WriteStringValue(v.ToString()); break;
			}
		}
	}
}
