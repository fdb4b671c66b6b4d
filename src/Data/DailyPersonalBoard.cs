using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using Utility;

namespace Data.DailyLeaderboard
{
	// The daily packages' leaderboard; listKey picks the rows: "list" (the top) or "nearby" (around the player).
	public class DailyPersonalBoard
	{
		public List<Entry> Entries;
		public Entry Me;
		// The whole answer as JSON, so another section can be read again later.
		public string raw;

		public DailyPersonalBoard(Dictionary<string, object> json, string listKey)
		{
			raw = Json.Serialize(json);
			var list = json.Field<List<object>>(listKey);
			Entries = list == null ? null : list.OfType<Dictionary<string, object>>().Select(Data.Leaderboard.PersonalBoard.Read<Entry>).ToList();
			Me = Data.Leaderboard.PersonalBoard.Read<Entry>(json.Field<Dictionary<string, object>>("me"));
		}

		// The rows read as the category board's rows, as their own types.
		public class Entry : Data.Leaderboard.PersonalBoard.Entry { }

		public class Area : Data.Leaderboard.PersonalBoard.Area { }
	}
}
