using UnityEngine;

namespace Utility
{
	// When to ask the player to rate the app: after every few finished games, until the player has rated it.
	public static class RateApp
	{
		const int GAMES_BETWEEN_ASKS = 5;

		public static bool IsShowTime
		{
			get { return PlayCount > 0 && PlayCount % GAMES_BETWEEN_ASKS == 0; }
		}

		public static bool IsAlreadyRated
		{
			get { return PlayerPrefs.GetInt("RateAppRated", 0) == 1; }
			set { PlayerPrefs.SetInt("RateAppRated", value ? 1 : 0); PlayerPrefs.Save(); }
		}

		// Finished games; "later" also counts one, so the next ask waits for more games.
		public static int PlayCount
		{
			get { return PlayerPrefs.GetInt("RateAppPlayCount", 0); }
			set { PlayerPrefs.SetInt("RateAppPlayCount", value); PlayerPrefs.Save(); }
		}
	}
}
