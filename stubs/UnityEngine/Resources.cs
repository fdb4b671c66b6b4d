// Stand-in for the Unity engine's Resources: objects the host registers under a path, loaded by that path.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();
		public static void Register(string path, Object obj) { registry[path] = obj; }
		public static Object Load(string path) { return registry.TryGetValue(path, out var o) && o ? o : null; }
	}
}
