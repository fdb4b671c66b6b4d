// Stand-in for the Unity engine's Time: frame and real time taken from a Stopwatch.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastFrame;

		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1;
		public static float maximumDeltaTime { get; set; } = 1f / 3;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

		internal static void NextFrame()
		{
			double now = clock.Elapsed.TotalSeconds;
			deltaTime = (float)Math.Min(now - lastFrame, maximumDeltaTime) * timeScale;
			lastFrame = now;
			time += deltaTime;
			frameCount++;
		}

		internal static void Restart()
		{
			// Restart sets realtimeSinceStartup back to zero, which Unity never does.
			clock.Restart();
			lastFrame = 0;
			deltaTime = time = 0;
			frameCount = 0;
			timeScale = 1;
			maximumDeltaTime = 1f / 3;
		}
	}
}
