/*
 * Builds a player profile from a parsed JSON dictionary that comes in one of two shapes. One has a
 * nested "core_player_data" object with the id under "player_id"; the other is flat, with the id
 * under "id". Profile and area fields come from the core part, while coin, gold, code, stats and
 * powerup come from the top level. Missing country and region codes and an unparsable birthday are
 * replaced with fixed defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Utility;

namespace Data
{
	public sealed class PlayerData
	{
		public string 	PlayerId;
		public string 	FacebookId;
		public string 	Name;
		public Language Language;
		public DateTime Birthday;
		public Gender	Gender;
		public string	HomeTown;

		public Area Country;
		public Area Region;
		public Area City;
		public Area District;

		public int Coin;
		public int Gems;
		public int Slot;
		public int TempSlot;

		public int BadgeCount;
		public string ReferalCode;
		public Stats Status;
		public List<int> PowerUp;

		// Fandom
		public int FandomScore;
		public int FandomLevel;

		public PlayerData(Dictionary<string, object> json)
		{
			Dictionary<string, object> core_player_data;

			if (json.ContainsKey("core_player_data"))
			{
				core_player_data = json.Field<Dictionary<string, object>>("core_player_data");
				PlayerId = core_player_data.Field<string>("player_id");
			}
			else
			{
				core_player_data = json;
				PlayerId = core_player_data.Field<string>("id");
			}

			// Player Core Data
			FacebookId = core_player_data.Field<string>("facebook_id");
			Name = core_player_data.Field<string>("name");
			Language = core_player_data.Field<string>("language").ToLanguageEnum();
			Gender = core_player_data.Field<string>("gender").ToGenderEnum();
			HomeTown = core_player_data.Field<string>("hometown");
            Country = new Area { Code = core_player_data.Field<string>("country_code"), Name = core_player_data.Field<string>("country_name") };
            // The country code falls back from "country_code" to "country" and then to "id".
            if (string.IsNullOrEmpty(Country.Code))
            {
                Country.Code = core_player_data.Field<string>("country");
                if (string.IsNullOrEmpty(Country.Code)) Country.Code = "id";
                Logger.Log("COUNTRY CODE SET TO : " + Country.Code);
            }
            Region = new Area { Code = core_player_data.Field<string>("region_code"), Name = core_player_data.Field<string>("region_name") };
            // An empty region code gets a fixed default code.
            if (string.IsNullOrEmpty(Region.Code))
            {
                Region.Code = "1664";
                Logger.Log("REGION CODE SET TO : " + Region.Code);
            }
            City = new Area { Code = core_player_data.Field<string>("city_code"), Name = core_player_data.Field<string>("city_name") };
            District = new Area { Code = core_player_data.Field<string>("district_code"), Name = core_player_data.Field<string>("district_name") };
            Slot = core_player_data.Field<int>("slot");
            TempSlot = core_player_data.Field<int>("temp_slot");

			// Player Game Data
			Coin = json.Field<int>("coin");
			// The gems count is stored under the "gold" key.
			Gems = json.Field<int>("gold");
			ReferalCode = json.Field<string>("code");
			try
			{
				// The format accepts both "1990-3-7" and "1990-03-07". A null or malformed value
				// throws, and the birthday becomes the DateTime default, 0001-01-01.
				Birthday = DateTime.ParseExact(core_player_data.Field<string>("birthday"), "yyyy-M-d", CultureInfo.InvariantCulture);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning(e.Message);
				Birthday = new DateTime();
			}

			// Stats are read from "player_stats" when that key exists, otherwise from "stats".
			var stats = json.ContainsKey("player_stats") ? json.Field<Dictionary<string, object>>("player_stats") : json.Field<Dictionary<string, object>>("stats");
			Status = new Stats
			{
				Challenge = stats.Field<int>("challenge"),
				Accepted = stats.Field<int>("accept"),
				Rejected = stats.Field<int>("reject"),
				GaveUp = stats.Field<int>("giveup"),
				Expired = stats.Field<int>("expired"),
				ChickenOut = stats.Field<int>("chickenout"),
				Win = stats.Field<int>("win"),
				Lose = stats.Field<int>("lose"),
				Draw = stats.Field<int>("draw")
			};

			// Each powerup element is converted with Convert.ToInt32; without the key, the list is
			// three zeros.
			if (json.ContainsKey("powerup"))
				PowerUp = json.Field<List<object>>("powerup").ConvertAll<int>(Convert.ToInt32);
			else
				PowerUp = new List<int> { 0 , 0 , 0 };
		}

		public sealed class Area
		{
			public string Code;
			public string Name;
		}

		public sealed class Stats
		{
			public int Challenge;
			public int Accepted;
			public int Rejected;
			public int GaveUp;
			public int Expired;
			public int ChickenOut;
			/// <summary>
			/// Sums the four non-played outcomes: for example, 2 rejected, 1 gave up, 0 chicken out
			/// and 3 expired give 6. Matches counts only wins, losses and draws.
			/// </summary>
			public int Wuzz { get { return Rejected + GaveUp + ChickenOut + Expired; } }
			public int Win;
			public int Lose;
			public int Draw;
			public int Matches { get { return Win + Lose + Draw; } }
		}
	}
}
