// Round numbers beyond the game's three (0-2); EIGHT marks a finished match opened from the history.
public static class ROUND
{
	public const int EIGHT = 8;
}
