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
			Entries = list == null ? null : list.OfType<Dictionary<string, object>>().Select(Read).ToList();
			Me = Read(json.Field<Dictionary<string, object>>("me"));
		}

		static Entry Read(Dictionary<string, object> e)
		{
			return new Entry
			{
				PlayerId = e.Field<string>("player_id"),
				Name = e.Field<string>("name"),
				FacebookId = e.Field<string>("facebook_id"),
				Country = new Area { Code = e.Field<string>("country_code"), Name = e.Field<string>("country_name") },
				Region = new Area { Code = e.Field<string>("region_code"), Name = e.Field<string>("region_name") },
				Exp = e.Field<int>("exp"),
				Level = e.Field<int>("level"),
				Points = e.Field<int>("points"),
				Rank = e.Field<int>("rank"),
				Gender = e.Field<string>("gender").ToGenderEnum()
			};
		}

		public class Entry
		{
			public string PlayerId, Name, FacebookId;
			public Area Country, Region;
			public int Exp, Level, Points, Rank;
			public Gender Gender;
		}

		public class Area { public string Code, Name; }
	}
}
