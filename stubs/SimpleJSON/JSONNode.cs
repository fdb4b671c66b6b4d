// Stand-in for the SimpleJSON library's JSONNode: parses JSON text (System.Text.Json) and reads object members and integer values.
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
	public class JSONNode
	{
		readonly JsonElement e;

		JSONNode(JsonElement e) { this.e = e; }

		public static JSONNode Parse(string s)
		{
			using (var doc = JsonDocument.Parse(s)) return new JSONNode(doc.RootElement.Clone());
		}

		// A missing member reads as an empty node (AsInt 0).
		public JSONNode this[string k] => new JSONNode(e.ValueKind == JsonValueKind.Object && e.TryGetProperty(k, out var v) ? v : default);

		public int AsInt
		{
			get
			{
				switch (e.ValueKind)
				{
					case JsonValueKind.Number: return (int)e.GetDouble();
					case JsonValueKind.String: return double.TryParse(e.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (int)d : 0;
					case JsonValueKind.True: return 1;
					default: return 0;
				}
			}
		}
	}
}
