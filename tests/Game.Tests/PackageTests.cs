/*
 * Plays daily and solo packages end to end against servers whose content each test edits. Server
 * loads serverdata.json, applies the edit, writes the result to a temp file and starts a server on
 * a free port. LoggedIn logs in on that server and dismisses the daily reward. Spell, Solve and
 * Text drive and read the puzzle through the text dump from run.Show(). The tests cover buying and
 * playing packages, scores and timers, badge progress, paging of finished packages, locked solo
 * packages and their unlock, failed requests with retry, answer layout and hints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Daily and solo packages and their word puzzle (jobs J19-J22).
	public class PackageTests
	{
		// A server whose content the test changes.
		static GameServer.Server Server(Action<JsonNode> edit)
		{
			// The edit works on the parsed tree in place. Writing it to a new temp file leaves the
			// shared serverdata.json unchanged for other tests.
			var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "serverdata.json")));
			edit(data);
			var file = Path.GetTempFileName();
			File.WriteAllText(file, data.ToJsonString());
			// Port 0 lets the server take any free port, so tests don't clash.
			return GameServer.Server.Start(0, file);
		}

		static void Keep(JsonNode pkg, int questions)
		{
			// Drops questions from the end until at most `questions` remain. A package with fewer
			// questions is left as it is.
			var qs = pkg["questions"].AsArray();
			while (qs.Count > questions) qs.RemoveAt(qs.Count - 1);
		}

		static GameRun LoggedIn(GameServer.Server server)
		{
			var run = new GameRun(server: server);
			// The reward popup is closed and a second passes before the run is handed back, so the
			// caller starts on an idle main menu.
			run.WelcomeGiftClaimed(); // no later push of it closes a package's price dialog
			run.LoginWithFacebook();
			run.WaitFor("dailyReward/closeButton");
			run.Tap("dailyReward/closeButton");
			run.Wait(1);
			return run;
		}

		static string Text(GameRun run, string path)
		{
			// Matches the path anywhere in a line, followed by any non-space suffix, then a space
			// and a quoted text. For example, "navBar/coinButton" finds the line ending
			// "navBar/coinButton "470"" and returns 470. On a miss, the failure message carries
			// the whole dump.
			var m = Regex.Match(run.Show(), Regex.Escape(path) + "\\S* \"([^\"]*)\"");
			Assert.True(m.Success, path + " not shown\n" + run.Show());
			return m.Groups[1].Value;
		}

		// Taps a free letter tile for each letter of the word.
		static void Spell(GameRun run, string word)
		{
			// Spaces and punctuation are skipped, so "LION KING" taps L, I, O, N, K, I, N, G.
			foreach (var c in word.Where(char.IsLetterOrDigit))
			{
				// Takes the first button line whose path has a LetterSlot clone and whose text is
				// exactly this letter. A failing assert dumps the screen.
				var m = Regex.Match(run.Show(), "button (\\S+/LetterSlot\\(Clone\\)\\S*) \"" + c + "\"\n");
				Assert.True(m.Success, "no tile " + c + "\n" + run.Show());
				run.Tap(m.Groups[1].Value);
			}
			run.Wait(0.3);
		}

		// Solves the question shown, then goes on from the result popup; returns the points it showed.
		static int Solve(GameRun run, string answer)
		{
			run.WaitFor("LetterSlot");
			Spell(run, answer);
			run.WaitFor("nextButton");
			// The score is read before Next is tapped, while the result popup is still shown.
			int points = int.Parse(Text(run, "result1/currentScoreText"));
			run.Tap("nextButton");
			run.Wait(1);
			return points;
		}

		[Fact]
		public void DailyPackage()
		{
			// Starting with 150 coins pays for one 100-coin package but not a second, as the last
			// step checks. Short question lists keep the plays brief.
			using (var run = LoggedIn(Server(d => { d["settings"]["start_coin"] = 150; d["daily"][1]["coin"] = 100; Keep(d["daily"][0], 1); Keep(d["daily"][2], 2); })))
			{
				run.Tap("MainMenu/dailyButton");
				run.WaitFor("Music Legends");
				run.Wait(1.5);
				// The countdown runs to the next UTC midnight plus two minutes and is allowed 5
				// seconds either way. At 22:00 UTC, for example, it should read about 2:02:00,
				// which is 7320 seconds.
				var left = DateTime.UtcNow.Date.AddDays(1).AddMinutes(2) - DateTime.UtcNow;
				Assert.InRange(TimeSpan.Parse(Text(run, "countDownText")).TotalSeconds, left.TotalSeconds - 5, left.TotalSeconds + 5);
				int coin = int.Parse(Text(run, "navBar/coinButton"));

				// A priced package: confirmed, paid in coins, played (a wrong answer, erased, then the right one).
				run.Tap("packageGroup/Music Legends");
				Assert.Equal("Open this package for 100 COINS?", Text(run, "dialog/message"));
				run.Tap("YES");
				run.WaitFor("Bamboo instrument");
				run.WaitFor("SoloModeScreen/navbar/coinButton \"" + (coin - 100) + "\"");
				// A question's clock starts between 50 and 60 seconds.
				Assert.InRange(int.Parse(Text(run, "timeLeftText")), 50, 60);
				// ANGKLUNG spelled backwards fills the answer without solving it, so no Next
				// button appears.
				Spell(run, "GNULKGNA");
				Assert.Equal("G", Text(run, "answerLine0/AnswerSlot(Clone)[0]"));
				Assert.DoesNotContain("nextButton", run.Show());
				// Erase clears only the last filled slot, the fourth of the second answer line.
				// Reset then clears the rest.
				run.Tap("eraseBtn");
				Assert.Equal("", Text(run, "answerLine1/AnswerSlot(Clone)[3]"));
				run.Tap("resetBtn");
				Assert.Equal("", Text(run, "answerLine0/AnswerSlot(Clone)[0]"));
				Spell(run, "ANGKLUNG");
				// The time text is the seconds left, an escaped line break, then that number "x
				// 3". With "45\n45 x 3", the points must fall between 135 and 137.
				var time = Text(run, "result1/timeleftText").Split("\\n");
				Assert.Equal(time[0] + " x 3", time[1]);
				int points = int.Parse(Text(run, "result1/currentScoreText"));
				Assert.InRange(points, 3 * int.Parse(time[0]), 3 * int.Parse(time[0]) + 2);
				run.WaitFor("nextButton");
				run.Tap("nextButton");
				run.WaitFor("Instrument with 88 keys");
				Spell(run, "PIANO");
				points += int.Parse(Text(run, "result1/currentScoreText"));
				run.WaitFor("nextButton");
				// The second result shows the sum of both questions' points, and the end popup
				// repeats it.
				Assert.Equal(points.ToString(), Text(run, "result2/totalScoreText"));
				run.Tap("nextButton");
				run.WaitFor("dailyEnd/close");
				Assert.Equal(points.ToString(), Text(run, "dailyEnd/dailyFinalScoreText"));
				run.Wait(2);
				run.Tap("dailyEnd/close");
				// Back on the list: the package is finished, its badge progress shows.
				run.WaitFor("BadgeProgressSlot");
				Assert.Equal("Music Fans", Text(run, "BadgeProgressSlot(Clone)/nameText"));
				Assert.Equal("1", Text(run, "finishedPanel/finishedNumber"));
				// A finished package leaves the package group. The finished count rises to 1 and
				// later 2.
				Assert.DoesNotContain("packageGroup/Music Legends", run.Show());
				run.Wait(1);
				run.Tap("progress/continueBtn");
				run.Wait(1);

				// A free package, its answers sent in the plain form this time.
				typeof(ConnectionManager).GetField("submitDailyMatchAnswerBinary", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ConnectionManager.instance, "");
				run.Tap("packageGroup/Movie Night");
				run.WaitFor("A lion cub");
				run.Wait(1);
				Spell(run, "LION KING");
				run.WaitFor("nextButton");
				points = int.Parse(Text(run, "result1/currentScoreText"));
				run.Tap("nextButton");
				run.WaitFor("dailyEnd/close");
				Assert.Equal(points.ToString(), Text(run, "dailyEnd/dailyFinalScoreText"));
				run.Wait(1);
				run.Tap("dailyEnd/close");
				run.WaitFor("BadgeProgressSlot");
				Assert.Equal("Movies Fans", Text(run, "BadgeProgressSlot(Clone)/nameText"));
				Assert.Equal("2", Text(run, "finishedPanel/finishedNumber"));
				run.Wait(1);
				run.Tap("progress/continueBtn");
				run.Wait(1);

				// Too few coins for a priced package offers the store.
				run.Tap("packageGroup/Sports Day");
				// The 100 coins spent earlier leave too few for another priced package.
				Assert.Equal("You need 100 COINS to open this package.", Text(run, "dialog/message"));
				run.Tap("BUY COINS");
				run.WaitFor("screen: StoreScreen");
			}
		}

		[Fact]
		public void FinishedDailyPackagesArePagedAsTheListScrollsToItsEnd()
		{
			var server = Server(d =>
			{
				// Builds eleven one-question copies of the first daily package, coded F0 to F10
				// and named Pack 0 to Pack 10.
				var daily = d["daily"].AsArray();
				var pkg = daily[0];
				Keep(pkg, 1);
				daily.Clear();
				for (int i = 0; i < 11; i++)
				{
					var p = pkg.DeepClone();
					p["code"] = "F" + i;
					p["name"] = "Pack " + i;
					daily.Add(p);
				}
			});
			using (var run = LoggedIn(server))
			{
				var cm = ConnectionManager.instance;
				// Each package is finished through ConnectionManager with score 10 + i, so Pack
				// 3's final score is 13.
				for (int i = 0; i < 11; i++)
				{
					bool done = false;
					cm.CreateDailyMatch("F" + i, res =>
					{
						var m = MiniJSON.Json.Deserialize(res) as Dictionary<string, object>;
						var q = (m["questions"] as List<object>)[0] as Dictionary<string, object>;
						Quiz.instance.matchID = m["match_id"].ToString();
						var answer = new Dictionary<string, object> { { "id", q["quest_id"] }, { "answer", q["quest_answer"] }, { "score", 10 + i }, { "duration", "30000" } };
						cm.SubmitDailyAnswer(new List<object> { answer }, r => done = true, Assert.Fail);
					}, Assert.Fail);
					// RunUntil runs frames until the submit callback sets done. Assert.Fail
					// catches any failed request.
					Assert.True(run.Player.RunUntil(() => done));
				}
				run.Tap("MainMenu/dailyButton");
				run.WaitFor("finishedPanel/finishedNumber \"11\"");
				run.Tap("finishedPanel/finishedButton");
				run.WaitFor("finishedGroup/Pack 10");
				run.Wait(0.5);
				// The first page shows ten of the eleven, from Pack 10 down, with Pack 0 missing.
				Assert.Equal(10, Regex.Matches(run.Show(), "button \\S+/finishedGroup/Pack").Count);
				Assert.Contains("11", Text(run, "finishedNotif/finishedCountText"));
				Assert.DoesNotContain("finishedGroup/Pack 0", run.Show());
				// Scrolling to the bottom lets the ScrollListener report the end of the list, and
				// the next page brings Pack 0 in.
				Quiz.instance.dailyPackageScreen.GetComponentInChildren<ScrollListener>().GetComponent<UnityEngine.UI.ScrollRect>().verticalNormalizedPosition = 0;
				run.WaitFor("finishedGroup/Pack 0");
				Assert.Equal(11, Regex.Matches(run.Show(), "button \\S+/finishedGroup/Pack").Count);
				run.Tap("finishedGroup/Pack 3");
				run.WaitFor("dailyEnd/close");
				Assert.Equal("13", Text(run, "dailyEnd/dailyFinalScoreText"));
				Assert.Equal("Pack 3", Text(run, "dailyEnd/dailyCategoryText"));
			}
		}

		// Waits for a solo tile, then taps one.
		static void Open(GameRun run, string shown, string tile)
		{
			// Waiting for `shown` first makes sure the list has loaded before `tile` is tapped.
			run.WaitFor("VerticalLayoutGroup/" + shown);
			run.Wait(0.3);
			run.Tap("VerticalLayoutGroup/" + tile);
		}

		// Opens Landmarks, which needs half of Capitals, from the solo list's root; checks Capitals' tile and goes back.
		static void OpenLandmarks(GameRun run, string capitals)
		{
			Open(run, "World Tour", "World Tour");
			Open(run, "Landmarks", "Landmarks");
			Assert.Equal(capitals, Text(run, "Capitals/progressText"));
			run.WaitFor("Home of the Eiffel Tower");
			run.Wait(1);
			run.Tap("SoloModeScreen/navbar/back/Button");
		}

		[Fact]
		public void SoloPackages()
		{
			// Capitals is cut to two questions, so one solved question is half of it.
			using (var run = LoggedIn(Server(d => Keep(d["solo"][0]["contents"][0], 2))))
			{
				// A failed list request leaves the screen usable once its popup is closed.
				run.Server.Down.Add("getSoloTreePackageList");
				run.Tap("MainMenu/soloButton");
				run.WaitFor("RETRY");
				run.Tap("CLOSE");
				// The private overlay must be inactive after the popup closes, or the screen would
				// stay blocked.
				var overlay = (GameObject)typeof(SoloPackageScreen).GetField("btnOverlay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Quiz.instance.soloPackageScreen);
				Assert.False(overlay.activeSelf);
				run.Server.Down.Remove("getSoloTreePackageList");
				// Go taps the button and waits for the named screen.
				run.Go("SoloPackageScreen/navBar/back/Button", "MainMenu");
				run.Tap("MainMenu/soloButton");
				// The root lists Heroes and World Tour. Inside World Tour, Heroes is gone and
				// Landmarks is still locked.
				Open(run, "Heroes", "World Tour");
				Open(run, "Landmarks", "Landmarks");
				Assert.DoesNotContain("Heroes", run.Show());
				Assert.Equal("Finish at least half of Capitals first to unlock this package.", Text(run, "dialog/message"));
				run.Tap("CLOSE");

				// A failed creation is retried as a solo match.
				var url = typeof(ConnectionManager).GetField("createSoloMatch", BindingFlags.NonPublic | BindingFlags.Instance);
				// A route the server does not know makes match creation fail. The right route is
				// restored before RETRY.
				url.SetValue(ConnectionManager.instance, "api/none");
				run.Tap("VerticalLayoutGroup/Capitals");
				run.WaitFor("RETRY");
				url.SetValue(ConnectionManager.instance, "api/createSoloMatch");
				run.Tap("RETRY");
				run.WaitFor("Capital of Indonesia");
				run.Wait(1);
				Solve(run, "JAKARTA");

				// Half done: the progress is kept and the package that needs it opens.
				run.WaitFor("Capital of Japan");
				run.Wait(1);
				run.Tap("SoloModeScreen/navbar/back/Button");
				OpenLandmarks(run, "1/2");
				Open(run, "World Tour", "World Tour");
				Open(run, "Capitals", "Capitals");
				run.WaitFor("Capital of Japan");
				run.Wait(1);
				Spell(run, "TOKYO");
				run.WaitFor("nextButton");
				Assert.Equal("+1", Text(run, "result1/currentScoreText")); // resumed: its clock ran out when it was left
				run.Tap("nextButton");
				run.WaitFor("soloEnd/close");
				// Finishing Capitals pays a 10-coin prize.
				Assert.Equal("10", Text(run, "soloEnd/soloCoinPrizeText"));

				// Finished: its tile shows it done and the package that needs it opens; one Back leaves the list.
				run.Tap("soloEnd/close");
				OpenLandmarks(run, "2/2");
				run.WaitFor("VerticalLayoutGroup/World Tour");
				// The list is back at its root, so one Back reaches the main menu.
				run.Go("SoloPackageScreen/navBar/back/Button", "MainMenu");
			}
		}

		[Fact]
		public void LongWordLateInTheAnswerIsSplitInItsMiddle()
		{
			// The answer's last word is too long to fit where it falls on the line.
			using (var run = LoggedIn(Server(d => { Keep(d["daily"][0], 1); d["daily"][0]["questions"][0]["answer"]["en"] = "BATTLE OF SURABAYA"; })))
			{
				run.Tap("MainMenu/dailyButton");
				run.WaitFor("packageGroup/Movie Night");
				run.Wait(0.5);
				run.Tap("packageGroup/Movie Night");
				run.WaitFor("A lion cub");
				run.WaitFor("LetterSlot");
				// The eighth slot of the second answer line holds a hyphen where the long word is
				// split.
				Assert.Equal("-", Text(run, "answerLine1/AnswerSlot(Clone)[7]"));
				Spell(run, "BATTLE OF SURABAYA");
				run.WaitFor("nextButton");
			}
		}

		[Fact]
		public void HintTakesCoinsAndTooFewCoinsOfferTheStore()
		{
			// The balance is read, not assumed. The second hint fails only when that balance is
			// under 25, which is 10 for the first hint plus 15 for the next.
			using (var run = LoggedIn(Server(d => { d["settings"]["start_coin"] = 0; Keep(d["daily"][0], 1); })))
			{
				run.Tap("MainMenu/dailyButton");
				run.WaitFor("packageGroup/Movie Night");
				int coin = int.Parse(Text(run, "navBar/coinButton"));
				run.Wait(0.5);
				run.Tap("packageGroup/Movie Night");
				run.WaitFor("A lion cub");
				run.Wait(1);
				// The first hint costs 10 and shows the answer's first letter. The next one costs
				// 15.
				Assert.Equal("10", Text(run, "SoloModeScreen/hint"));
				run.Tap("SoloModeScreen/hint");
				run.WaitFor("SoloModeScreen/navbar/coinButton \"" + (coin - 10) + "\"");
				Assert.Equal("L", Text(run, "answerLine0/AnswerSlot(Clone)[0]"));
				Assert.Equal("15", Text(run, "SoloModeScreen/hint"));
				run.Tap("SoloModeScreen/hint");
				Assert.Equal("Not enough coins. A hint costs 15 coins.", Text(run, "dialog/message"));
				run.Tap("BUY COINS");
				run.WaitFor("screen: StoreScreen");
			}
		}
	}
}
