// Stand-in for the game's server: the account endpoints (version, sign-in, daily reward, numbers, profile, news,
// inbox, referral, slots, store, trades, purchases, logger). Paths: api/<field>/<the segments ConnectionManager appends>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		void Routes()
		{
			api["versionCheckUrl"] = r => Ok("version", Int(data, "version", int.Parse(Config.version)), "description", "ok");
			api["loginUrl"] = Login;
			api["subLoginUrl"] = GuestLogin;
			api["dailyLoginUrl"] = DailyLogin;
			api["logoutUrl"] = Logout;
			api["getNumber"] = Number;
			api["profileUpdateUrl"] = UpdateProfile;
			api["countryListUrl"] = r => Numbered(Arr(data, "countries").Select(c => (object)D("name", Str(c, "name"), "code", Str(c, "code"))));
			api["regionListUrl"] = r => Numbered(Arr(Country(r[0]), "regions").Select(c => (object)D("name", Str(c, "name"), "code", Str(c, "code"))));
			api["getNews"] = r => Numbered(Arr(data, "news").Select(n => (object)D("id", Int(n, "id"), "title", Tr(n["title"], r[1]), "image", Img(Str(n, "image")), "description", Tr(n["description"], r[1]))));
			api["getInbox"] = GetInbox;
			api["setReadInbox"] = ClaimInbox;
			api["createTemplate"] = CreateTemplate;
			api["submitReferalCode"] = Referral;
			api["buyTemporarySlot"] = BuyTempSlot;
			api["claimVideoAdsUrl"] = VideoSlot;
			api["getStoreInventory"] = Store;
			api["tradeGemsToGold"] = Trade;
			api["confirmTransaction"] = ConfirmTx;
			api["logger"] = r =>
			{
				if (Logs.Count > 1000) Logs.RemoveAt(0);
				Logs.Add(r[0] + " " + (r[1] ?? "").Replace('+', ' ') + ": " + r.Param);
				return Ok();
			};
			PlayRoutes();
		}

		// Lists the client walks by "1".."N" keys (regions, countries, news, inbox).
		static Dictionary<string, object> Numbered(IEnumerable<object> items)
		{
			var d = new Dictionary<string, object>();
			foreach (var i in items) d[(d.Count + 1).ToString()] = i;
			return d;
		}

		// Binds an install (its push registration id and the deviceID it will send) to a player.
		void Bind(Player p, string regId, string deviceKey)
		{
			if (!string.IsNullOrEmpty(regId))
			{
				foreach (var o in players) o.RegIds.Remove(regId);
				p.RegIds.Add(regId);
			}
			if (!string.IsNullOrEmpty(deviceKey)) devices[deviceKey] = p;
			p.LastUpdate = DateTime.UtcNow;
		}

		// POST loginUrl/<guestID|0> {access_token, facebookID, device:{device_id, platform}}
		object Login(Req r)
		{
			var fb = Str(r.Body, "facebookID");
			if (string.IsNullOrEmpty(fb)) throw new Fail("Facebook sign-in failed");
			var reg = Str(r.Body?["device"], "device_id");
			var p = players.FirstOrDefault(o => o.Fb == fb && !o.Bot);
			if (p == null)
			{
				// A guest signing in with Facebook keeps its progress.
				Player prev;
				if (!devices.TryGetValue(r[0] ?? "", out prev)) prev = players.FirstOrDefault(o => o.Id == r[0] || (o.GuestCode != null && o.GuestCode == r[0]));
				bool fresh = prev == null || !prev.Guest;
				p = fresh ? NewPlayer(false) : prev;
				p.Guest = false;
				p.GuestCode = null;
				p.Fb = fb;
				// The Graph profile the real server reads with the token comes from the data file here.
				var user = data["facebook_users"]?[fb];
				p.Name = Str(user, "name") ?? "Player " + fb.Substring(Math.Max(0, fb.Length - 4));
				p.Gender = Str(user, "gender") ?? p.Gender;
				p.Birthday = Str(user, "birthday") ?? p.Birthday;
				p.Hometown = Str(user, "hometown") ?? p.Hometown;
				if (fresh) Gift(p, SetStr("welcome_gift"));
			}
			p.Token = Str(r.Body, "access_token");
			Bind(p, reg, fb + "-" + reg);
			// Gifts not yet claimed are pushed again to the install that just signed in.
			foreach (var g in p.Gifts.ToList()) { p.Gifts.Remove(g); Gift(p, g); }
			return Profile(p);
		}

		// POST subLoginUrl/ID/0 {access_token: guestCode or "", device:{device_id, platform}}
		object GuestLogin(Req r)
		{
			var code = Str(r.Body, "access_token");
			Player p;
			if (string.IsNullOrEmpty(code))
			{
				p = NewPlayer(true);
				p.GuestCode = Guid.NewGuid().ToString("N");
				p.Name = "Guest " + p.Id;
			}
			else
			{
				p = players.FirstOrDefault(o => o.Guest && o.GuestCode == code);
				if (p == null) return D("status", 420, "description", "Your guest session has ended");
			}
			Bind(p, Str(r.Body?["device"], "device_id"), null);
			return Profile(p);
		}

		// GET dailyLoginUrl/D: grants today's reward once a day; consecutive days walk the reward cycle.
		object DailyLogin(Req r)
		{
			var p = Who(r[0]);
			var today = Day();
			var cycle = Arr(data, "daily_login").ToList();
			if (p.Guest || p.LoginDay == today || cycle.Count == 0) return Ok();
			p.Streak = p.LoginDay == Time(DateTime.UtcNow.AddDays(-1), "yyyy-MM-dd") ? p.Streak + 1 : 1;
			p.LoginDay = today;
			int day = (p.Streak - 1) % cycle.Count + 1;
			var prize = cycle[day - 1];
			if (Str(prize, "prize_type").StartsWith("gem")) p.Gold += Int(prize, "value"); else p.Coin += Int(prize, "value");
			return Ok("currday", day, "coin", p.Coin, "gold", p.Gold,
				"dailydata", cycle.Select(c => (object)D("prize_type", Str(c, "prize_type"), "value", Str(c, "value"))).ToList());
		}

		// GET logoutUrl/D: the install stops receiving this player's pushes.
		object Logout(Req r)
		{
			var p = Who(r[0]);
			if (r[0] != p.Id)
			{
				devices.Remove(r[0]);
				if (r[0].StartsWith(p.Fb + "-")) p.RegIds.Remove(r[0].Substring(p.Fb.Length + 1));
			}
			return Ok();
		}

		// GET getNumber/<bits>/<deviceID or player id>: 1 coin, 2 gold, 4 referral code, 32 badge count, 64 versus turns,
		// 2048 profile, 4096 stats, 8192 claimable inbox items.
		object Number(Req r)
		{
			int bits;
			if (!int.TryParse(r[0], out bits)) throw new Fail("Bad request");
			var p = Who(r[1]);
			var d = Ok();
			if ((bits & 1) != 0) d["coin"] = p.Coin;
			if ((bits & 2) != 0) d["gold"] = p.Gold;
			if ((bits & 4) != 0) d["code"] = p.Code;
			if ((bits & 32) != 0) d["badge"] = Badges(p).Count;
			if ((bits & 64) != 0) d["versus"] = matches.Count(m => m.Active && m.TurnPlayer == p && (m.P1 == p || m.Status != "new"));
			if ((bits & 2048) != 0)
			{
				d["core_player_data"] = Core(p);
				d["id"] = p.Id;
				d["facebook_id"] = p.Fb;
				d["name"] = p.Name;
			}
			if ((bits & 4096) != 0) d["player_stats"] = StatsOf(p);
			if ((bits & 8192) != 0) d["inbox_count"] = p.Inbox.Count(i => !i.Claimed && i.Expires > DateTime.UtcNow);
			return d;
		}

		// POST profileUpdateUrl/D {data:{birthday "yyyy-M-d", gender, country, region, city, district}}
		object UpdateProfile(Req r)
		{
			var p = Who(r[0]);
			var d = r.Body?["data"];
			DateTime birthday;
			if (!DateTime.TryParseExact(Str(d, "birthday"), "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.None, out birthday)) throw new Fail("Please choose a valid birthday");
			var gender = Str(d, "gender");
			if (gender != "male" && gender != "female") throw new Fail("Please choose your gender");
			var country = Country(Str(d, "country"));
			if (country == null) throw new Fail("Please choose your country");
			var region = Str(d, "region") ?? "";
			if (Arr(country, "regions").Any() && !Arr(country, "regions").Any(g => Str(g, "code") == region)) throw new Fail("Please choose your region");
			p.Birthday = Str(d, "birthday");
			p.Gender = gender;
			p.Country = Str(country, "code");
			p.Region = Arr(country, "regions").Any() ? region : "";
			return Ok("core_player_data", Core(p));
		}

		object GetInbox(Req r)
		{
			var p = Who(r[0]);
			return Numbered(p.Inbox.OrderBy(i => i.Id).Select(i => (object)D("id", i.Id, "inbox_id", i.Key,
				"inbox_title", D("en", Tr(i.Template["title"], "en"), "id", Tr(i.Template["title"], "id")),
				"inbox_content", D("en", Tr(i.Template["content"], "en"), "id", Tr(i.Template["content"], "id")),
				"image", Img(Str(i.Template, "image")), "status", i.Claimed ? 2 : 1, "expiration_date", Time(i.Expires),
				"reward_type", Str(i.Template, "reward_type"), "reward_value", Int(i.Template, "reward_value"), "package", Str(i.Template, "package") ?? "")));
		}

		// GET setReadInbox/D/<inbox_id>: claims the gift; status 200 marks the slot as claimed on the client.
		object ClaimInbox(Req r)
		{
			var p = Who(r[0]);
			var item = p.Inbox.FirstOrDefault(i => i.Key == r[1]);
			if (item == null) throw new Fail("This gift was not found");
			if (item.Claimed) throw new Fail("This gift has already been claimed");
			if (item.Expires <= DateTime.UtcNow) throw new Fail("This gift has expired");
			int v = Int(item.Template, "reward_value");
			switch (Str(item.Template, "reward_type"))
			{
				case "coin": p.Coin += v; break;
				case "gem": case "gold": p.Gold += v; break;
				case "package": p.Unlocked.Add(Str(item.Template, "package")); break;
			}
			item.Claimed = true;
			return D("status", 200, "coin", p.Coin, "gold", p.Gold);
		}

		// POST createTemplate/D {data:{code, text}}: turns a gift sent to this player (by push) into an inbox item.
		object CreateTemplate(Req r)
		{
			var p = Who(r[0]);
			var code = Str(r.Body?["data"], "code");
			if (!p.Gifts.Remove(code)) return Ok("inbox_id", "");
			var t = Find("inbox", code);
			var item = new InboxItem { Id = nextInbox++, Key = Rid(), Template = t, Expires = DateTime.UtcNow.AddDays(Int(t, "days", Set("inbox_days", 7))) };
			p.Inbox.Add(item);
			return Ok("inbox_id", item.Key);
		}

		// POST submitReferalCode {data:{id, player_coin, player_gold, code}}: the new player gets the referral reward,
		// the code's owner an inbox gift.
		object Referral(Req r)
		{
			var d = r.Body?["data"];
			var p = ById(Str(d, "id"));
			var owner = players.FirstOrDefault(o => o.Code == (Str(d, "code") ?? "").Trim().ToUpperInvariant());
			if (owner == null) throw new Fail("This referral code does not exist");
			if (owner == p) throw new Fail("You cannot use your own referral code");
			if (p.Referred) throw new Fail("You have already used a referral code");
			p.Referred = true;
			p.Coin += Set("referral_coin", 0);
			p.Gold += Set("referral_gold", 0);
			Gift(owner, SetStr("referral_gift"));
			return Ok("curcoin", p.Coin, "curgold", p.Gold);
		}

		// POST buyTemporarySlot {player_id}: one more versus match for coins (the price is the waiting list's "coin").
		object BuyTempSlot(Req r)
		{
			var p = ById(Str(r.Body, "player_id"));
			int price = Set("temp_slot_price", 50);
			if (p.Coin < price) throw new Fail("Not enough coins for a slot");
			p.Coin -= price;
			p.TempSlot++;
			return Ok("coin", p.Coin, "gold", p.Gold, "temp_slot", p.TempSlot, "slot", FreeSlots(p));
		}

		// POST claimVideoAdsUrl {player_id, ads_id}: one more versus match for a watched video, a few a day.
		object VideoSlot(Req r)
		{
			var p = ById(Str(r.Body, "player_id"));
			if (p.Today("video_slot") >= Set("video_slots_per_day", 3)) throw new Fail("No more video slots today");
			p.CountToday("video_slot");
			p.TempSlot++;
			return Ok("coin", p.Coin, "gold", p.Gold, "temp_slot", p.TempSlot, "slot", FreeSlots(p));
		}

		object Store(Req r)
		{
			Who(r[0]);
			var d = D("server_time", Time(DateTime.UtcNow));
			foreach (var i in Arr(data, "store"))
				d[(d.Count).ToString()] = D("code", Str(i, "code"), "type", Str(i, "type"), "value", Str(i, "value"), "image", Img(Str(i, "image")),
					"gold", Str(i, "gold") ?? "0", "price", Str(i, "price") ?? "");
			return d;
		}

		int HintPrice(Player p) { return Set("hint_price", 10) + Set("hint_price_step", 0) * p.Today("hint"); }

		// GET tradeGemsToGold/D/<sku>: coins for gems (or for a watched video), or D/hint: a word-puzzle hint for coins.
		object Trade(Req r)
		{
			var p = Who(r[0]);
			if (r[1] == "hint")
			{
				int price = HintPrice(p);
				if (p.Coin < price) throw new Fail("Not enough coins for a hint");
				p.Coin -= price;
				p.CountToday("hint");
				return Ok("price", HintPrice(p), "coin", p.Coin, "gold", p.Gold);
			}
			var item = Find("store", r[1]);
			if (item == null) throw new Fail("This item is not for sale");
			if (Str(item, "type") != "coin") throw new Fail("Gems are bought in the store");
			int remaining;
			if (r[1].Contains("video"))
			{
				if (p.Today(r[1]) >= Int(item, "limit", 3)) throw new Fail("No more videos today");
				p.CountToday(r[1]);
				remaining = Int(item, "limit", 3) - p.Today(r[1]);
			}
			else
			{
				int cost = Int(item, "gold");
				if (cost <= 0 || p.Gold < cost) throw new Fail("Not enough gems");
				p.Gold -= cost;
				remaining = p.Gold / cost;
			}
			p.Coin += Int(item, "value");
			return Ok("remaining", remaining, "coin", p.Coin, "gold", p.Gold);
		}

		// POST confirmTransaction/D/<google|ios> {data: the purchase's JSON, signature}: credits a paid item once per order.
		object ConfirmTx(Req r)
		{
			var p = Who(r[0]);
			if (string.IsNullOrEmpty(Str(r.Body, "signature"))) throw new Fail("The purchase could not be verified");
			JsonNode purchase;
			try { purchase = JsonNode.Parse(Str(r.Body, "data") ?? ""); }
			catch (Exception) { throw new Fail("The purchase could not be verified"); }
			var item = Find("store", Str(purchase, "productId"));
			if (item == null) throw new Fail("This item is not for sale");
			var order = Str(purchase, "orderId") ?? Str(purchase, "purchaseToken") ?? "";
			if (orders.Add(order))
			{
				if (Str(item, "type") == "gold") p.Gold += Int(item, "value"); else p.Coin += Int(item, "value");
			}
			return Ok("coin", p.Coin, "gold", p.Gold);
		}
	}
}
