// Stand-in for the Unity engine's Screen: the player window size (a portrait phone by default; the host may change it).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 720;
		public static int height { get; set; } = 1280;
	}
}
