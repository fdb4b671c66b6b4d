/*
 * Turns decoded leaderboard JSON into typed objects. The personal board holds player rows plus the
 * caller's own row, and the area board holds region or country rows plus the caller's area rank.
 * Both get their row lists from Rows, which keeps only the items that are dictionaries, so a stray
 * non-object item is dropped instead of being read. Every value is taken by key through Field.
 */
using System.Collections.Generic;
using System.Linq;
using Utility;

namespace Data
{
	// The category leaderboards: one of players, one of regions or countries.
	public static class Leaderboard
	{
		/// <summary>
		/// When Field yields null for key, an empty list comes back, so Entries is never null. For
		/// example, a list holding [row, 5, row] gives two rows.
		/// </summary>
		static List<Dictionary<string, object>> Rows(Dictionary<string, object> json, string key)
		{
			var list = json.Field<List<object>>(key);
			return list == null ? new List<Dictionary<string, object>>() : list.OfType<Dictionary<string, object>>().ToList();
		}

		public class PersonalBoard
		{
			public List<Entry> Entries;
			public Entry Me;

			public PersonalBoard(Dictionary<string, object> json)
			{
				Entries = Rows(json, "list").Select(Read<Entry>).ToList();
				Me = Read<Entry>(json.Field<Dictionary<string, object>>("me"));
			}

			/// <summary>
			/// The method is generic over Entry types with a parameterless constructor, so a
			/// derived entry can reuse this one key mapping. Country and Region always get an Area
			/// object, even when their codes are absent.
			/// </summary>
			internal static T Read<T>(Dictionary<string, object> e) where T : Entry, new()
			{
				return new T
				{
					PlayerId = e.Field<string>("player_id"),
					Name = e.Field<string>("name"),
					FacebookId = e.Field<string>("facebook_id"),
					PlayerLastUpdate = e.Field<string>("last_update"),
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
				public string PlayerId, Name, FacebookId, PlayerLastUpdate;
				public Area Country, Region;
				public int Exp, Level, Points, Rank;
				public Gender Gender;
			}

			public class Area { public string Code, Name; }
		}

		public class AreaBoard
		{
			public List<Entry> Entries;
			// The rank of the player's own region or country.
			public int Rank;

			public AreaBoard(Dictionary<string, object> json)
			{
				Entries = Rows(json, "list").Select(e => new Entry
				{
					Area = new Area { Code = e.Field<string>("code"), Name = e.Field<string>("name") },
					Rank = e.Field<int>("rank"),
					Points = e.Field<int>("points"),
					Players = e.Field<int>("players"),
					Exp = e.Field<int>("exp")
				}).ToList();
				// This rank is read from the top level of the answer, not from any row in the
				// list.
				Rank = json.Field<int>("rank");
			}

			public class Entry
			{
				public Area Area;
				public int Rank, Points, Players, Exp;
			}

			public class Area { public string Code, Name; }
		}
	}
}
