// Stand-in for the game's server: the in-memory state (players, versus matches, daily/solo puzzles, inbox) and the
// content read from serverdata.json (categories, questions, packages, news, inbox gifts, store, countries, bots).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// Keeps the server's state in memory (players, versus matches, puzzles, feedback) beside the
	/// content parsed from the data file, and shapes players and badges into reply dictionaries.
	/// Load parses the file once and turns each entry under "bots" into a player through NewPlayer,
	/// which numbers players from 1001 and draws a six-character code until no other player holds
	/// it. Daily counters key on the UTC date, so they start again at zero when the date changes.
	/// Sweep marks active matches idle longer than the match_expire_hours setting (72 by default)
	/// as expired, adds an "expired" stat to the player whose turn it was, and pushes code 7 to
	/// both players. Gift adds a template only when the inbox list has it and the player is not a
	/// bot.
	/// </summary>
	class Player
	{
		public string Id, Fb = "", Name, Gender = "", Birthday = "", Lang = "en", Hometown = "", Country = "id", Region = "1664";
		public string Code, GuestCode, Token, PkgLang = "en", LoginDay;
		public bool Guest, Bot, Referred;
		public double Skill;
		public int Coin, Gold, Slot, TempSlot, Streak;
		public int[] PowerUp; // freeze, remove two, switch
		public DateTime LastUpdate = DateTime.UtcNow;
		public readonly HashSet<string> RegIds = new HashSet<string>(), Unlocked = new HashSet<string>();
		public readonly Dictionary<string, int> Stats = new Dictionary<string, int>(), Xp = new Dictionary<string, int>(), Counters = new Dictionary<string, int>();
		public readonly List<InboxItem> Inbox = new List<InboxItem>();
		public readonly List<string> Gifts = new List<string>();

		public int Stat(string k) { int n; return Stats.TryGetValue(k, out n) ? n : 0; }
		public void AddStat(string k) { Stats[k] = Stat(k) + 1; }
		public int Today(string what) { int n; return Counters.TryGetValue(Server.Day() + what, out n) ? n : 0; }
		public void CountToday(string what) { Counters[Server.Day() + what] = Today(what) + 1; }
		public int XpOf(string cat, string lang) { int n; return Xp.TryGetValue(cat + "|" + lang, out n) ? n : 0; }
	}

	class InboxItem
	{
		public int Id;
		public string Key;
		public JsonNode Template;
		public DateTime Expires;
		public bool Claimed;
	}

	class Match
	{
		public string Id, Lang, Status = "new";
		public Player P1, P2;
		public JsonNode Cat;
		public int Round = 1, Turn = 1;
		public int[] Score = new int[2];
		public List<JsonNode>[] Qs;
		// round "1".."3" -> player id -> answer "1".."3" -> {id, answer, point, duration}
		public readonly Dictionary<string, object> Result = new Dictionary<string, object>();
		public DateTime Created = DateTime.UtcNow, Updated = DateTime.UtcNow;

		public bool Active { get { return Status == "new" || Status == "challenge" || Status == "play"; } }
		public int No(Player p) { return p == P1 ? 1 : p == P2 ? 2 : 0; }
		public Player Other(Player p) { return p == P1 ? P2 : P1; }
		public Player TurnPlayer { get { return Turn == 1 ? P1 : P2; } }
		public bool Played(Player p) { return Result.Values.Any(r => ((Dictionary<string, object>)r).ContainsKey(p.Id)); }
	}

	class Puzzle
	{
		public string Id, Lang, Day;
		public Player P;
		public JsonNode Pkg;
		public bool Solo, Done;
		public int Score;
		public List<JsonNode> Qs;
		public DateTime Finished;
	}

	public partial class Server
	{
		JsonNode data;
		int[] levels;
		readonly List<Player> players = new List<Player>();
		readonly Dictionary<string, Player> devices = new Dictionary<string, Player>();
		readonly List<Match> matches = new List<Match>();
		readonly List<Puzzle> puzzles = new List<Puzzle>();
		public readonly List<Dictionary<string, object>> Feedback = new List<Dictionary<string, object>>();
		readonly HashSet<string> orders = new HashSet<string>();
		readonly Random rnd = new Random();
		int nextId = 1000, nextInbox = 1;

		void Load(string file)
		{
			data = JsonNode.Parse(File.ReadAllText(file));
			levels = Arr(data, "levels").Select(n => (int)n).ToArray();
			foreach (var b in Arr(data, "bots"))
			{
				var p = NewPlayer(false);
				p.Id = Str(b, "id");
				p.Bot = true;
				p.Fb = Str(b, "facebook_id") ?? "";
				p.Name = Str(b, "name");
				p.Gender = Str(b, "gender") ?? "";
				p.Birthday = Str(b, "birthday") ?? "";
				p.Country = Str(b, "country") ?? "id";
				p.Region = Str(b, "region") ?? "";
				p.Skill = (double?)b["skill"] ?? 0.5;
			}
		}

		public static string Day() { return DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }
		static string Time(DateTime t, string format = "yyyy-MM-dd HH:mm:ss") { return t.ToString(format, CultureInfo.InvariantCulture); }

		static IEnumerable<JsonNode> Arr(JsonNode n, string k) { return (n?[k] as JsonArray) ?? new JsonArray(); }
		static string Str(JsonNode n, string k) { var v = n?[k]; return v is JsonValue ? v.ToString() : null; }
		static int Int(JsonNode n, string k, int def = 0) { double d; return double.TryParse(Str(n, k), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : def; }
		// A text in the data file is either a plain string or {"en":..,"id":..}.
		static string Tr(JsonNode n, string lang)
		{
			if (n is JsonObject o) return Str(o, lang) ?? Str(o, "en") ?? "";
			return n?.ToString() ?? "";
		}
		int Set(string k, int def) { return Int(data["settings"], k, def); }
		string SetStr(string k) { return Str(data["settings"], k); }
		JsonNode Find(string list, string code) { return Arr(data, list).FirstOrDefault(n => Str(n, "code") == code); }

		Player NewPlayer(bool guest)
		{
			var p = new Player { Id = (++nextId).ToString(), Guest = guest, Coin = Set("start_coin", 500), Gold = Set("start_gold", 10), Slot = Set("slots", 3),
				PowerUp = Enumerable.Repeat(Set("start_powerups", 1), 3).ToArray() };
			do p.Code = new string(Enumerable.Range(0, 6).Select(i => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[rnd.Next(32)]).ToArray());
			while (players.Any(o => o.Code == p.Code));
			players.Add(p);
			return p;
		}

		// A deviceID path segment: "<facebookId>-<regId>" of a signed-in install, or a player id (guests, opponents).
		Player Who(string device)
		{
			Player p;
			if (device != null && devices.TryGetValue(device, out p)) return p;
			p = players.FirstOrDefault(o => o.Id == device);
			if (p == null) throw new Fail("Unknown player, please sign in again");
			return p;
		}

		Player ById(string id)
		{
			var p = players.FirstOrDefault(o => o.Id == id) ?? players.FirstOrDefault(o => !string.IsNullOrEmpty(id) && o.Fb == id);
			if (p == null) throw new Fail("Unknown player");
			return p;
		}

		string Rid() { return Guid.NewGuid().ToString("N").Substring(0, 12); }

		JsonNode Country(string code) { return Find("countries", code); }
		string CountryName(string code) { return Str(Country(code), "name") ?? ""; }
		string RegionName(string country, string region) { return Str(Arr(Country(country), "regions").FirstOrDefault(r => Str(r, "code") == region), "name") ?? ""; }

		int Level(int xp) { return Math.Max(1, levels.Count(l => l <= xp)); }
		int LevelMin(int level) { return levels.Length == 0 ? 0 : levels[Math.Min(level, levels.Length) - 1]; }
		int LevelMax(int level) { return level < levels.Length ? levels[level] : LevelMin(level) * 2 + 100; }

		Dictionary<string, object> Badge(JsonNode cat, string lang, int xp)
		{
			int lv = Level(xp);
			return D("id", Str(cat, "id"), "code", Str(cat, "code"), "name", Tr(cat["name"], lang), "description", Tr(cat["description"], lang),
				"lang", lang, "image", Img(Str(cat, "image")), "exp", xp, "min", LevelMin(lv), "max", LevelMax(lv), "level", lv);
		}

		List<object> Badges(Player p)
		{
			var list = new List<object>();
			foreach (var cat in Arr(data, "categories"))
				foreach (var lang in new[] { "en", "id" })
					if (p.XpOf(Str(cat, "code"), lang) > 0) list.Add(Badge(cat, lang, p.XpOf(Str(cat, "code"), lang)));
			return list;
		}

		// Adds XP to a category badge and answers the badge-progress entry the client shows after play.
		Dictionary<string, object> Gain(Player p, JsonNode cat, string lang, int points)
		{
			int old = p.XpOf(Str(cat, "code"), lang);
			if (cat == null || old + points <= 0) return null;
			p.Xp[Str(cat, "code") + "|" + lang] = old + Math.Max(0, points);
			var b = Badge(cat, lang, old + Math.Max(0, points));
			b["point"] = Math.Max(0, points);
			b["next"] = (int)b["level"] + 1;
			b["oldmin"] = old == 0 ? -1 : LevelMin(Level(old));
			return b;
		}

		int TotalXp(Player p) { return p.Xp.Values.Sum(); }

		Dictionary<string, object> Core(Player p)
		{
			return D("player_id", p.Id, "facebook_id", p.Fb, "name", p.Name, "language", p.Lang, "gender", p.Gender, "hometown", p.Hometown,
				"country_code", p.Country, "country_name", CountryName(p.Country), "region_code", p.Region, "region_name", RegionName(p.Country, p.Region),
				"city_code", "", "city_name", "", "district_code", "", "district_name", "", "slot", p.Slot, "temp_slot", p.TempSlot, "birthday", p.Birthday);
		}

		Dictionary<string, object> StatsOf(Player p)
		{
			var d = new Dictionary<string, object>();
			foreach (var k in new[] { "challenge", "accept", "reject", "giveup", "expired", "chickenout", "win", "lose", "draw" }) d[k] = p.Stat(k);
			return d;
		}

		// The full player record, as the login answers and the client caches it.
		Dictionary<string, object> Profile(Player p)
		{
			var d = Ok("core_player_data", Core(p), "id", p.Id, "facebook_id", p.Fb, "name", p.Name, "coin", p.Coin, "gold", p.Gold, "code", p.Code,
				"player_stats", StatsOf(p), "badge", Badges(p).Count, "powerup", p.PowerUp);
			if (p.Guest) d["guest_code"] = p.GuestCode;
			return d;
		}

		// Versus slots: the base ones, then one-off temporary ones.
		IEnumerable<Match> ActiveOf(Player p) { return matches.Where(m => m.Active && (m.P1 == p || (m.P2 == p && m.Status == "play"))); }
		int FreeSlots(Player p) { return Math.Max(0, p.Slot - ActiveOf(p).Count()) + p.TempSlot; }
		void UseSlot(Player p)
		{
			if (p.Bot || ActiveOf(p).Count() < p.Slot) return;
			if (p.TempSlot <= 0) throw new Fail("All your versus slots are in use");
			p.TempSlot--;
		}

		// Matches whose turn was not played in time expire; the player whose turn it was loses by default.
		void Sweep()
		{
			var limit = DateTime.UtcNow.AddHours(-Set("match_expire_hours", 72));
			foreach (var m in matches.Where(m => m.Active && m.Updated < limit).ToList())
			{
				m.Status = "expired";
				m.Updated = DateTime.UtcNow;
				m.TurnPlayer.AddStat("expired");
				Notify(m, m.P1, 7);
				Notify(m, m.P2, 7);
			}
		}

		void Notify(Match m, Player to, int code)
		{
			Push(to, D("type", "match", "match_id", m.Id, "code", code, "message", Str(data["push_text"], code.ToString()) ?? ""));
		}

		// An inbox gift: the player's install gets the template code by push and claims it through createTemplate.
		public void SendGift(string playerId, string templateCode)
		{
			lock (gate) Gift(ById(playerId), templateCode);
		}

		void Gift(Player p, string template)
		{
			if (p.Bot || Find("inbox", template) == null) return;
			p.Gifts.Add(template);
			Push(p, D("type", "inbox", "template_code", template, "message", Tr(Find("inbox", template)["title"], p.Lang)));
		}
	}
}
