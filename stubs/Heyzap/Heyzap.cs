// Stand-in for the Heyzap ads SDK: starts, fetches a video ad that then reports available, shows video and banner ads as console lines, and tells the banner listener.
using System;
using UnityEngine;

namespace Heyzap
{
	public static class HeyzapAds
	{
		public const int FLAG_NO_OPTIONS = 0;
		internal static bool started;

		/// <summary>
		/// The options flags are ignored here, while the Heyzap SDK reads them as start-up
		/// settings.
		/// </summary>
		public static void Start(string publisherId, int options)
		{
			started = true;
			Console.WriteLine("[Heyzap] started for " + publisherId);
		}
	}

	public static class HZVideoAd
	{
		static bool available;

		public static void Fetch()
		{
			if (!HeyzapAds.started) return;
			EngineLoop.Post(() => available = true);
		}

		public static bool IsAvailable() => available;

		public static void Show()
		{
			Console.WriteLine(available ? "[Heyzap] video ad shown" : "[Heyzap] no video ad to show");
			available = false;
		}
	}

	public class HZBannerShowOptions
	{
		public const string POSITION_BOTTOM = "bottom";
		public string Position = POSITION_BOTTOM;
		public string Tag = "default";
	}

	public static class HZBannerAd
	{
		public delegate void AdDisplayListener(string state, string tag);
		static AdDisplayListener listener;
		static bool shown;

		public static void SetDisplayListener(AdDisplayListener l) => listener = l;

		public static void ShowWithOptions(HZBannerShowOptions o)
		{
			if (!HeyzapAds.started || shown) return;
			shown = true;
			Console.WriteLine("[Heyzap] banner shown at the " + o.Position + " (" + o.Tag + ")");
			EngineLoop.Post(() => listener?.Invoke("loaded", o.Tag));
		}

		public static void Hide()
		{
			if (shown) Console.WriteLine("[Heyzap] banner hidden");
			shown = false;
		}
	}
}
