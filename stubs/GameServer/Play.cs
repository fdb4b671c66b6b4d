// Stand-in for the game's server: play endpoints (categories, versus matches with bot opponents, daily and solo
// word-puzzle packages, badges, leaderboards). Scores are the client's for correct answers, nothing for wrong ones.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
	public partial class Server
	{
		void PlayRoutes()
		{
			api["categoryListUrl"] = r => Numbered(Arr(data, "categories").Select(c => (object)D("id", Str(c, "id"), "code", Str(c, "code"),
				"name", Tr(c["name"], r[1]), "description", Tr(c["description"], r[1]), "image", Img(Str(c, "image")), "featured", (bool?)c["featured"] ?? false)));
			api["getBadgesUrl"] = r => Ok("badges", Badges(r[1] != null ? ById(r[1]) : Who(r[0])));
			api["getRandomOpponentUrl"] = RandomOpponent;
			api["createMatchUrl"] = CreateMatch;
			api["getGameFriendsUrl"] = r =>
			{
				var me = players.FirstOrDefault(p => p.Token != null && p.Token == Str(r.Body, "access_token"));
				if (me == null) throw new Fail("Please sign in with Facebook again");
				return Ok("friends", players.Where(p => p != me && !p.Guest && !p.Bot && p.Fb != "").Select(Friend).ToList());
			};
			api["getGameChallengersUrl"] = r =>
			{
				var me = Who(r[0]);
				return Ok("friends", matches.Where(m => m.No(me) > 0).OrderByDescending(m => m.Updated).Select(m => m.Other(me)).Distinct().Select(Friend).ToList());
			};
			api["waitingListUrl"] = r =>
			{
				var me = Who(r[0]);
				return Ok("coin", Set("temp_slot_price", 50), "slot", FreeSlots(me), "match", matches.Where(m => m.Active && (m.P1 == me || (m.P2 == me && m.Status != "new")))
					.OrderByDescending(m => m.Updated).Select(m => (object)Entry(m, me)).ToList());
			};
			api["historyUrl"] = r =>
			{
				var me = Who(r[0]);
				int n;
				if (!int.TryParse(r[1], out n)) n = 5;
				return Ok("histories", matches.Where(m => !m.Active && (m.P1 == me || (m.P2 == me && m.Result.Count > 0)))
					.OrderByDescending(m => m.Updated).Take(n).Select(m => (object)Detail(m, me)).ToList());
			};
			api["getMatchDetailUrl"] = r => { var me = Who(r[0]); return Ok("match", Detail(MatchOf(r[1], me), me)); };
			api["acceptMatchUrl"] = r =>
			{
				var me = Who(r[0]);
				var m = MatchOf(r[1], me);
				if (m.P2 != me || m.Status != "challenge") throw new Fail("This challenge is no longer open");
				UseSlot(me);
				m.Status = "play";
				m.Updated = DateTime.UtcNow;
				me.AddStat("accept");
				Notify(m, m.P1, 2);
				return Ok();
			};
			api["rejectMatchUrl"] = r => Quit(r, true);
			api["giveupMatchUrl"] = r => Quit(r, false);
			api["requestQuestionUrl"] = r =>
			{
				var me = Who(r[0]);
				var m = MatchOf(r[1], me);
				if (!m.Active || m.TurnPlayer != me) throw new Fail("It is not your turn in this match");
				return Ok("questions", m.Qs[m.Round - 1].Select(q => (object)VQ(q, m.Lang)).ToList(), "multiplier", 1 << (m.Round - 1), "result", m.Result);
			};
			api["getQuestionUrl"] = r =>
			{
				var me = Who(r[0]);
				var m = MatchOf(r[1], me);
				return Ok("questions", Enumerable.Range(1, 3).Select(i => (object)(m.Result.ContainsKey(i.ToString())
					? m.Qs[i - 1].ToDictionary(q => Str(q, "id"), q => (object)VQ(q, m.Lang)) : new Dictionary<string, object>())).ToList());
			};
			api["submitAnswerUrl"] = SubmitAnswer;
			api["feedbackUrl"] = r =>
			{
				var d = r.Body?["data"];
				Feedback.Add(D("player", Who(r[0]).Id, "match", Str(d, "matchid"), "type", d?["type"]?.ToJsonString(), "quest", d?["quest"]?.ToJsonString(), "text", d?["text"]?.ToJsonString()));
				return Ok();
			};
			api["getPackageList"] = r =>
			{
				var me = Who(r[0]);
				me.PkgLang = r[1] == "id" ? "id" : "en";
				var d = Ok("multiplier", Set("daily_multiplier", 2), "powerups", D("hint", D("coin", HintPrice(me))), "total_done", puzzles.Count(z => z.P == me && !z.Solo && z.Done));
				foreach (var pkg in Arr(data, "daily")) d[Str(pkg, "code")] = Package(pkg, me, false, "");
				return d;
			};
			api["getFinishedPackageList"] = r =>
			{
				var me = Who(r[0]);
				int start, count;
				if (!int.TryParse(r[2], out start)) start = 0;
				if (!int.TryParse(r[3], out count)) count = 10;
				var done = puzzles.Where(z => z.P == me && !z.Solo && z.Done).OrderByDescending(z => z.Finished).ToList();
				var d = Ok("total_left", Math.Max(0, done.Count - start - count));
				foreach (var z in done.Skip(start).Take(count))
				{
					var e = Package(z.Pkg, me, false, "", r[1]);
					e["match_id"] = z.Id;
					e["status"] = "end";
					e["last_score"] = z.Score;
					d[z.Id] = e;
				}
				return d;
			};
			api["getMatchInfo"] = r => Ok("datetime", Time(DateTime.UtcNow), "type", r[1], "powerups", D("hint", D("coin", HintPrice(Who(r[0])))));
			api["createDailyMatch"] = r => CreatePuzzle(r, false);
			api["createSoloMatch"] = r => CreatePuzzle(r, true);
			api["submitDailyMatchAnswer"] = r => SubmitPuzzle(r, false);
			api["submitDailyMatchAnswerBinary"] = r => SubmitPuzzle(r, false);
			api["submitSoloMatchAnswer"] = r => SubmitPuzzle(r, true);
			api["getSoloTreePackageList"] = r =>
			{
				var me = Who(r[0]);
				me.PkgLang = r[1] == "id" ? "id" : "en";
				var items = r[2] == null || r[2] == "0" ? Arr(data, "solo") : Arr(Solo(r[2]), "contents");
				var d = Ok("multiplier", Set("solo_multiplier", 1), "powerups", D("hint", D("coin", HintPrice(me))));
				foreach (var pkg in items) d[Str(pkg, "code")] = Package(pkg, me, true, r[2] == "0" ? "" : r[2]);
				return d;
			};
			api["getSoloPackageList"] = r =>
			{
				var me = Who(r[0]);
				me.PkgLang = r[1] == "id" ? "id" : "en";
				var d = Ok("multiplier", Set("solo_multiplier", 1), "powerups", D("hint", D("coin", HintPrice(me))));
				foreach (var g in Arr(data, "solo").Where(g => Str(g, "type") == "group"))
				{
					var e = Package(g, me, true, "");
					e["contents"] = Arr(g, "contents").ToDictionary(c => Str(c, "code"), c => (object)Package(c, me, true, Str(g, "code")));
					d[Str(g, "code")] = e;
				}
				return d;
			};
			api["getDailyLeaderBoard"] = DailyBoard;
			api["getLeaderBoard"] = Board;
		}

		static Dictionary<string, object> Friend(Player p) { return D("name", p.Name, "facebook_id", p.Fb, "id", p.Id); }

		Match MatchOf(string id, Player me)
		{
			var m = matches.FirstOrDefault(x => x.Id == id);
			if (m == null || m.No(me) == 0) throw new Fail("This match was not found");
			return m;
		}

		// A versus question in the match language: options label -> text, the answer is a label.
		Dictionary<string, object> VQ(JsonNode q, string lang)
		{
			return D("quest_id", Str(q, "id"), "quest_code", Str(q, "code"), "quest_text", Tr(q["text"], lang), "quest_image", Img(Str(q, "image")),
				"quest_options", ((JsonObject)q["options"]).ToDictionary(o => o.Key, o => (object)Tr(o.Value, lang)), "quest_answer", Str(q, "answer"));
		}

		// The match as a player sees it: an open challenge is "challenge" only for the challenged player.
		static string StatusFor(Match m, Player me)
		{
			return m.Status == "new" || m.Status == "challenge" ? (m.Status == "challenge" && m.P2 == me ? "challenge" : "play") : m.Status;
		}

		int LevelIn(Player p, Match m) { return Level(p.XpOf(Str(m.Cat, "code"), m.Lang)); }

		Dictionary<string, object> Entry(Match m, Player me)
		{
			var them = m.Other(me);
			int n = m.No(me);
			return D("match_id", m.Id, "match_status", StatusFor(m, me), "match_turn", m.TurnPlayer == me ? "yes" : "no", "match_result", m.Result,
				"match_opponent", them.Id, "match_opponent_fb", them.Fb, "match_opponent_name", them.Name,
				"category_name", Tr(m.Cat["name"], m.Lang), "category_image", Img(Str(m.Cat, "image")), "category_code", Str(m.Cat, "code"), "match_category", Str(m.Cat, "code"),
				"match_player_score", m.Score[n - 1], "match_opponent_score", m.Score[2 - n], "match_player_level", LevelIn(me, m), "match_opponent_level", LevelIn(them, m),
				"match_player_id", n, "match_language", m.Lang, "match_round", m.Round);
		}

		Dictionary<string, object> Detail(Match m, Player me)
		{
			return D("match_id", m.Id, "match_1p", m.P1.Id, "match_2p", m.P2.Id, "match_status", StatusFor(m, me),
				"category_name", Tr(m.Cat["name"], m.Lang), "category_image", Img(Str(m.Cat, "image")), "category_code", Str(m.Cat, "code"), "match_category", Str(m.Cat, "code"),
				"category_language", m.Lang, "match_language", m.Lang, "match_round", m.Round, "match_turn", m.Turn,
				"match_1p_score", m.Score[0].ToString(), "match_2p_score", m.Score[1].ToString(), "match_1p_name", m.P1.Name, "match_2p_name", m.P2.Name,
				"match_1p_facebook", m.P1.Fb, "match_2p_facebook", m.P2.Fb, "match_1p_level", LevelIn(m.P1, m), "match_2p_level", LevelIn(m.P2, m), "match_result", m.Result);
		}

		object RandomOpponent(Req r)
		{
			var me = Who(r[0]);
			var pool = players.Where(p => p != me && !p.Guest).ToList();
			if (pool.Count == 0) throw new Fail("No opponent is available right now");
			var o = pool[rnd.Next(pool.Count)];
			return Ok("id", o.Id, "facebook_id", o.Fb, "name", o.Name);
		}

		// GET createMatchUrl/D/<rivalID>/<categoryCode>/<lang>: three rounds of four questions (the fourth is the Switch spare).
		// Without a category (a daily leaderboard row's battle: the empty segment drops) the match gets one at random.
		object CreateMatch(Req r)
		{
			var me = Who(r[0]);
			var rival = ById(r[1]);
			if (rival == me) throw new Fail("You cannot challenge yourself");
			var cats = Arr(data, "categories").ToList();
			var cat = r[3] == null ? cats[rnd.Next(cats.Count)] : Find("categories", r[2]);
			if (cat == null) throw new Fail("This category was not found");
			var pool = Arr(cat, "questions").OrderBy(q => rnd.Next()).ToList();
			if (pool.Count < 4) throw new Fail("This category has too few questions");
			UseSlot(me);
			var m = new Match { Id = Rid(), P1 = me, P2 = rival, Cat = cat, Lang = (r[3] ?? r[2]) == "id" ? "id" : "en" };
			m.Qs = Enumerable.Range(0, 3).Select(i => Enumerable.Range(0, 4).Select(k => pool[(4 * i + k) % pool.Count]).ToList()).ToArray();
			matches.Add(m);
			me.AddStat("challenge");
			return Ok("match_id", m.Id, "questions", m.Qs[0].Select(q => (object)VQ(q, m.Lang)).ToList(), "multiplier", 1,
				"player_level", LevelIn(me, m), "opponent_level", LevelIn(rival, m));
		}

		// Reject (the challenged player declines) or give up (either player leaves a running match).
		object Quit(Req r, bool reject)
		{
			var me = Who(r[0]);
			var m = MatchOf(r[1], me);
			if (!m.Active) throw new Fail("This match has already ended");
			if (reject || (m.Status == "challenge" && m.P2 == me))
			{
				if (m.P2 != me || m.Status != "challenge") throw new Fail("This challenge is no longer open");
				m.Status = "reject";
				m.Turn = 2;
				me.AddStat("reject");
				Notify(m, m.P1, 3);
			}
			else
			{
				me.AddStat(m.Played(me) ? "giveup" : "chickenout");
				m.Status = "giveup";
				m.Turn = m.No(me);
				Notify(m, m.Other(me), 6);
			}
			m.Updated = DateTime.UtcNow;
			return Ok();
		}

		// POST submitAnswerUrl/D/<matchID> {data:{"1".."3":{id, answer, score, duration, powerup}}}
		object SubmitAnswer(Req r)
		{
			var me = Who(r[0]);
			var m = MatchOf(r[1], me);
			if (!m.Active || m.TurnPlayer != me) throw new Fail("It is not your turn in this match");
			var answers = (r.Body?["data"] as JsonObject)?.OrderBy(a => a.Key).Select(a => a.Value).ToList();
			if (answers == null || answers.Count < 3) throw new Fail("Three answers are expected");
			var badge = PlayRound(m, me, answers);
			BotLater(m);
			int n = m.No(me);
			var info = m.Status != "end" ? (m.Active ? "" : m.Status) : m.Score[n - 1] > m.Score[2 - n] ? "win" : m.Score[n - 1] < m.Score[2 - n] ? "lose" : "draw";
			var d = Ok("result", m.Result, "info", info);
			if (badge != null) d["badges"] = D("1", badge);
			return d;
		}

		Dictionary<string, object> PlayRound(Match m, Player p, List<JsonNode> answers)
		{
			var qs = m.Qs[m.Round - 1];
			var mine = new Dictionary<string, object>();
			int sum = 0;
			for (int i = 0; i < 3; i++)
			{
				var a = answers[i];
				var q = qs.FirstOrDefault(x => Str(x, "id") == Str(a, "id"));
				if (q == null) throw new Fail("This question is not part of the round");
				int point = Str(a, "answer") == Str(q, "answer") ? Math.Max(0, Int(a, "score")) : 0;
				sum += point;
				mine[(i + 1).ToString()] = D("id", Str(q, "id"), "answer", Str(a, "answer") ?? "-", "point", point.ToString(), "duration", Int(a, "duration").ToString());
			}
			var key = m.Round.ToString();
			if (!m.Result.ContainsKey(key)) m.Result[key] = new Dictionary<string, object>();
			((Dictionary<string, object>)m.Result[key])[p.Id] = mine;
			m.Score[m.No(p) - 1] += sum;
			m.Updated = p.LastUpdate = DateTime.UtcNow;
			var badge = Gain(p, m.Cat, m.Lang, sum);
			// Each round: player one, then player two; after the third round the match ends.
			if (m.Turn == 1)
			{
				m.Turn = 2;
				Notify(m, m.P2, m.Status == "new" ? 1 : 4);
				if (m.Status == "new") m.Status = "challenge";
			}
			else if (m.Round < 3)
			{
				m.Round++;
				m.Turn = 1;
				Notify(m, m.P1, 4);
			}
			else
			{
				m.Status = "end";
				int c = m.Score[0].CompareTo(m.Score[1]);
				m.P1.AddStat(c > 0 ? "win" : c < 0 ? "lose" : "draw");
				m.P2.AddStat(c < 0 ? "win" : c > 0 ? "lose" : "draw");
				Notify(m, m.P1, 5);
			}
			return badge;
		}

		// A bot takes its turn a short while after it comes, as a remote player would: it accepts a challenge, then answers
		// with its skill as the chance of being right; the other player learns of it by push, as from a person.
		void BotLater(Match m)
		{
			if (!m.Active || !m.TurnPlayer.Bot) return;
			var bot = m.TurnPlayer;
			int round = m.Round;
			Task.Delay(TimeSpan.FromSeconds(Set("bot_turn_seconds", 2))).ContinueWith(t =>
			{
				lock (gate)
				{
					if (!m.Active || m.TurnPlayer != bot || m.Round != round) return;
					if (m.Status == "challenge")
					{
						m.Status = "play";
						bot.AddStat("accept");
						Notify(m, m.P1, 2);
					}
					var answers = m.Qs[m.Round - 1].Take(3).Select(q =>
					{
						bool right = rnd.NextDouble() < bot.Skill;
						int left = rnd.Next(4000, 19000);
						var wrong = ((JsonObject)q["options"]).Select(o => o.Key).Where(k => k != Str(q, "answer")).ToList();
						return (JsonNode)new JsonObject { ["id"] = Str(q, "id"), ["answer"] = right || wrong.Count == 0 ? Str(q, "answer") : wrong[rnd.Next(wrong.Count)],
							["score"] = right ? (int)Math.Round(left / 500.0) << (m.Round - 1) : 0, ["duration"] = left };
					}).ToList();
					PlayRound(m, bot, answers);
					BotLater(m);
				}
			});
		}

		JsonNode Solo(string code, IEnumerable<JsonNode> list = null)
		{
			foreach (var p in list ?? Arr(data, "solo"))
			{
				if (Str(p, "code") == code) return p;
				var inner = Solo(code, Arr(p, "contents"));
				if (inner != null) return inner;
			}
			return null;
		}

		Puzzle Current(Player me, JsonNode pkg, bool solo)
		{
			return puzzles.LastOrDefault(z => z.P == me && z.Solo == solo && z.Pkg == pkg && (solo || z.Day == Day()));
		}

		// A package entry with the player's state: online (not started; priced ones show their price), play, end.
		Dictionary<string, object> Package(JsonNode pkg, Player me, bool solo, string parent, string lang = null)
		{
			lang = lang ?? me.PkgLang;
			var d = D("code", Str(pkg, "code"), "id", Str(pkg, "id") ?? Str(pkg, "code"), "name", Tr(pkg["name"], lang), "description", Tr(pkg["description"], lang),
				"image", Img(Str(pkg, "image")), "featured", (bool?)pkg["featured"] ?? false, "coin", Int(pkg, "coin"), "gold", Int(pkg, "gold"),
				"color", Str(pkg, "color") ?? (solo ? "green" : "normal"), "multiplier", Int(pkg, "multiplier", Set(solo ? "solo_multiplier" : "daily_multiplier", 1)),
				"max_question", Arr(pkg, "questions").Count(), "parent", parent, "dependency", Str(pkg, "dependency") ?? "");
			if (Str(pkg, "type") == "group")
			{
				d["type"] = "group";
				d["status"] = "online";
				return d;
			}
			var z = Current(me, pkg, solo);
			d["match_id"] = z == null ? "0" : z.Id;
			d["last_score"] = z == null ? 0 : z.Score;
			d["status"] = z == null ? (Priced(pkg) && me.Unlocked.Contains(Str(pkg, "code")) ? "play" : "online") : z.Done ? "end" : "play";
			return d;
		}

		static bool Priced(JsonNode pkg) { return Int(pkg, "coin") > 0 || Int(pkg, "gold") > 0; }

		// GET createDailyMatch/D/<code> or createSoloMatch/D/<code>: charges a priced package once, in the language the
		// player last listed packages in; an unfinished match of the package is answered again.
		object CreatePuzzle(Req r, bool solo)
		{
			var me = Who(r[0]);
			var pkg = solo ? Solo(r[1]) : Find("daily", r[1]);
			if (pkg == null || Str(pkg, "type") == "group") throw new Fail("This package was not found");
			var z = Current(me, pkg, solo);
			if (z != null && z.Done && !solo) throw new Fail("You have finished this package today");
			if (z == null || z.Done)
			{
				var code = Str(pkg, "code");
				if (Priced(pkg) && !me.Unlocked.Contains(code))
				{
					if (me.Coin < Int(pkg, "coin")) throw new Fail("Not enough coins");
					if (me.Gold < Int(pkg, "gold")) throw new Fail("Not enough gems");
					me.Coin -= Int(pkg, "coin");
					me.Gold -= Int(pkg, "gold");
					if (solo) me.Unlocked.Add(code);
				}
				z = new Puzzle { Id = solo ? code : "d" + Rid(), P = me, Pkg = pkg, Solo = solo, Lang = me.PkgLang, Day = Day(), Qs = Arr(pkg, "questions").ToList() };
				puzzles.Add(z);
			}
			var qs = z.Qs.Select(q => (object)D("quest_id", Str(q, "id"), "quest_code", Str(q, "code"), "quest_text", Tr(q["text"], z.Lang),
				"quest_image", Img(Str(q, "image")), "quest_answer", Tr(q["answer"], z.Lang))).ToList();
			return Ok("match_id", z.Id, "code", z.Id, "questions", qs, "coin", me.Coin, "gold", me.Gold);
		}

		// POST submit{Daily,Solo}MatchAnswer/D/<matchID> {data:{"1".."N":{id, answer, score, duration, powerup}}}
		object SubmitPuzzle(Req r, bool solo)
		{
			var me = Who(r[0]);
			var z = puzzles.FirstOrDefault(x => x.P == me && x.Solo == solo && x.Id == r[1] && !x.Done);
			if (z == null) throw new Fail("This match was not found or is already finished");
			var answers = r.Body?["data"] as JsonObject;
			if (answers == null) throw new Fail("No answers were sent");
			int total = 0, right = 0;
			foreach (var a in answers.Select(a => a.Value))
			{
				var q = z.Qs.FirstOrDefault(x => Str(x, "id") == Str(a, "id"));
				if (q == null || !string.Equals((Str(a, "answer") ?? "").Trim(), Tr(q["answer"], z.Lang).Trim(), StringComparison.OrdinalIgnoreCase)) continue;
				total += Math.Max(0, Int(a, "score"));
				right++;
			}
			z.Done = true;
			z.Score = total;
			z.Finished = me.LastUpdate = DateTime.UtcNow;
			var d = Ok("score", total);
			var badge = Gain(me, Find("categories", Str(z.Pkg, "category")), z.Lang, total);
			if (badge != null) d["badges"] = D("1", badge);
			if (solo)
			{
				int prize = right * Int(z.Pkg, "prize_per_answer", Set("solo_prize_per_answer", 5));
				me.Coin += prize;
				d["prize"] = prize;
				d["coin"] = me.Coin;
			}
			return d;
		}

		Dictionary<string, object> Row(Player p, int rank, int points, int exp)
		{
			return D("player_id", p.Id, "name", p.Name, "facebook_id", p.Fb, "last_update", Time(p.LastUpdate, "yyyy-MM-ddTHH:mm:ssZ"),
				"country_code", p.Country, "country_name", CountryName(p.Country), "region_code", p.Region, "region_name", RegionName(p.Country, p.Region),
				"exp", exp, "level", Level(exp), "points", points, "rank", rank, "gender", p.Gender);
		}

		// GET getLeaderBoard/<player|region|country>/D/<category>/<lang>/<all|countryCode>: ranked by the category badge's XP.
		object Board(Req r)
		{
			var me = Who(r[1]);
			string cat = r[2], lang = r[3], where = r[4] ?? "all";
			var fans = players.Where(p => p.XpOf(cat, lang) > 0).ToList();
			if (r[0] == "player")
			{
				var rows = fans.Where(p => where == "all" || p.Country == where).OrderByDescending(p => p.XpOf(cat, lang)).ThenBy(p => p.Name).ToList();
				int mine = rows.IndexOf(me);
				int xp = me.XpOf(cat, lang);
				return Ok("list", rows.Take(50).Select((p, i) => (object)Row(p, i + 1, p.XpOf(cat, lang), p.XpOf(cat, lang))).ToList(),
					"me", D("rank", mine >= 0 ? mine + 1 : rows.Count + 1, "exp", xp, "level", Level(xp), "points", xp));
			}
			bool regions = r[0] == "region";
			var country = where == "all" ? me.Country : where;
			var groups = (regions ? fans.Where(p => p.Country == country).GroupBy(p => p.Region) : fans.GroupBy(p => p.Country))
				.Select(g => new { code = g.Key, pts = g.Sum(p => p.XpOf(cat, lang)), count = g.Count() })
				.OrderByDescending(g => g.pts).ThenBy(g => g.code).ToList();
			var own = regions ? me.Region : me.Country;
			return Ok("list", groups.Select((g, i) => (object)D("code", g.code, "name", regions ? RegionName(country, g.code) : CountryName(g.code),
				"rank", i + 1, "points", g.pts, "players", g.count, "exp", g.pts)).ToList(), "rank", groups.FindIndex(g => g.code == own) + 1);
		}

		// GET getDailyLeaderBoard/D/<id|en>/all/<monthly|all>/<count>[/<package id or category>]: ranked by daily-package
		// scores; "id" keeps the players of Indonesia.
		object DailyBoard(Req r)
		{
			var me = Who(r[0]);
			bool local = r[1] == "id";
			var from = r[3] == "monthly" ? new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1) : DateTime.MinValue;
			int count;
			if (!int.TryParse(r[4], out count)) count = 20;
			var cat = r[5];
			var rows = puzzles.Where(z => !z.Solo && z.Done && z.Finished >= from && (cat == null || Str(z.Pkg, "id") == cat || Str(z.Pkg, "code") == cat || Str(z.Pkg, "category") == cat))
				.GroupBy(z => z.P).Where(g => !local || g.Key.Country == "id")
				.Select(g => new { p = g.Key, pts = g.Sum(z => z.Score) }).OrderByDescending(g => g.pts).ThenBy(g => g.p.Name).ToList();
			int mine = rows.FindIndex(g => g.p == me);
			Func<int, object> row = i => Row(rows[i].p, i + 1, rows[i].pts, TotalXp(rows[i].p));
			int from5 = Math.Max(0, Math.Min(mine < 0 ? rows.Count : mine, rows.Count) - 2);
			return Ok("list", Enumerable.Range(0, Math.Min(count, rows.Count)).Select(row).ToList(),
				"nearby", Enumerable.Range(from5, Math.Min(5, rows.Count - from5)).Select(row).ToList(),
				"me", D("rank", mine >= 0 ? mine + 1 : rows.Count + 1, "exp", TotalXp(me), "level", Level(TotalXp(me)), "points", mine >= 0 ? rows[mine].pts : 0));
		}
	}
}
