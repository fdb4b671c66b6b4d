using UnityEngine;

// Build settings of the game.
public static class Config
{
	// Ads come from VMAX; false would use Heyzap.
	public const bool USE_VMAX = true;
	// 32-byte AES keys of the server protocol: requests and answers, and the binary daily answers.
	public const string SUPERFUN_KEY = "Spogs0SHYXQ2FNtgBphUhyUXpYFzSIwN";
	public const string OBNOBEX_KEY = "1IMGRPMylvSW8gJGgF4IXXlzsaFjli5f";
	// The splash screen's background.
	public static Color BACKGROUND_COLOR = new Color(0.12f, 0.1f, 0.24f);
	// The build's version number; a server version above it asks for an update.
	public const string version = "10";
}
