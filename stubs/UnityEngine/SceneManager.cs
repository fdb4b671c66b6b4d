// Stand-in for the Unity engine's SceneManager: a scene load at the end of the frame, built by the host's SceneBuilder.
using System;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static Action<string> SceneBuilder;
		internal static string pending;
		public static void LoadScene(string sceneName) { pending = sceneName; }
	}
}
