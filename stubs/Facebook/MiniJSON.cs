// Stand-in for the Facebook SDK's bundled MiniJSON (Facebook.MiniJSON.Json): the same JSON reading and writing as MiniJSON.Json.
namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json) => global::MiniJSON.Json.Deserialize(json);
		public static string Serialize(object obj) => global::MiniJSON.Json.Serialize(obj);
	}
}
