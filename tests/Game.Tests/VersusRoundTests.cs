// J14-J18: a versus round against a server bot, and what the Landing screen offers around it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Facebook.Unity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class VersusRoundTests
	{
		static Dictionary<string, object> Q(int i) { return (Dictionary<string, object>)Quiz.instance.questions[i]; }

		// What the screen shows once the question's options can be tapped.
		static string Ready(GameRun run)
		{
			string shown = null;
			Assert.True(run.Player.RunUntil(() => (shown = run.Show()).Contains("/answers0 ") && !Regex.IsMatch(shown, @"answers\d ""[^""]*"" \(disabled\)") && !ConnectionManager.instance.busy, 10), run.Show());
			return shown;
		}

		// Taps the right (or a wrong) option of the question shown.
		static void Answer(GameRun run, bool right)
		{
			var shown = Ready(run);
			var q = Quiz.instance.questions.Cast<Dictionary<string, object>>().First(x => shown.Contains("quizText/Text \"" + x["quest_text"] + "\""));
			var text = ((Dictionary<string, object>)q["quest_options"])[(string)q["quest_answer"]];
			run.Tap("answers" + Enumerable.Range(0, 4).First(i => shown.Contains("answers" + i + " \"" + text + "\"") == right));
		}

		static int Sum(string shown, string pattern) { return Regex.Matches(shown, pattern).Sum(m => int.Parse(m.Groups[1].Value)); }

		// From Landing: plays the round's questions, checks the result screen's scores, and returns to Landing past the badge popup.
		static string PlayRound(GameRun run, int round, params bool[] rights)
		{
			run.WaitFor("/playBtn \"playBtn\"\n", 30);
			run.Go("playBtn", "InGameScreen");
			foreach (var r in rights.Skip(round == 1 ? 2 : 0).Take(round == 1 ? 0 : 3)) Answer(run, r);
			if (round == 1)
			{
				Answer(run, true);
				Answer(run, false);
				var spare = (string)Q(3)["quest_text"];
				Ready(run);
				run.Tap("freezeBtn");
				run.Tap("removeBtn");
				Assert.Equal(2, Regex.Matches(run.Show(), "/answers\\d ").Count);
				run.Tap("switchBtn");
				run.WaitFor("quizText/Text \"" + spare + "\"");
				Answer(run, true);
			}
			Assert.True(run.Player.RunUntil(() => run.Player.CurrentScreen == "ResultScreen" && !Quiz.inTransition, 15), run.Show());
			var result = run.Show();
			Assert.Equal(round == 1 ? 2 : 3, Regex.Matches(result, "yourAnswerText/Text \"Correct\"").Count);
			int score = Sum(result, @"feedbackSlots\d/scoreText/Text ""(\d+)""");
			Assert.Contains("ResultScreen/scoreText/Text \"" + Quiz.instance.myLastScore + "\"", result);
			run.Go("ResultScreen/continueBtn", "LandingScreen");
			run.WaitFor("rounds" + (round - 1) + "/myScore/Text \"" + score + "\"");
			run.WaitFor("+" + score + " XP");
			run.Tap("progress/continueBtn");
			return result;
		}

		// A copy of the server's content whose bots always answer right (or whose questions each have their own image).
		static GameServer.Server RightBots(bool images = false)
		{
			var data = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(GameServer.Server).Assembly.Location), "serverdata.json")));
			foreach (var b in data["bots"].AsArray()) b["skill"] = 1;
			if (images) foreach (var c in data["categories"].AsArray()) foreach (var q in c["questions"].AsArray()) q["image"] = "q" + q["id"] + ".png";
			var file = Path.GetTempFileName();
			File.WriteAllText(file, data.ToJsonString());
			return GameServer.Server.Start(0, file);
		}

		// Landing shows the match's totals as the server holds them (the player is player one); returns them.
		static string[] SameTotals(GameRun run)
		{
			var m = run.Api("getMatchDetailUrl/" + Quiz.instance.playerID + "/" + Quiz.instance.matchID)["match"];
			var totals = new[] { (string)m["match_1p_score"], (string)m["match_2p_score"] };
			Assert.Contains("playerScore/Text \"" + totals[0] + "\"", run.Show());
			Assert.Contains("rivalScore/Text \"" + totals[1] + "\"", run.Show());
			return totals;
		}

		[Fact]
		public void AWholeMatchOfThreeRoundsAgainstABotIsWonAndTheWinIsShared()
		{
			using (var run = new GameRun(server: RightBots()))
			{
				run.StartRandomMatch();
				Time.timeScale = 4;
				PlayRound(run, 1);
				for (int round = 2; round <= 3; round++)
				{
					// The bot plays a short while after the round; its push refreshes the hub, where it is my turn again.
					run.Go("LandingScreen/navBar/back", "HomeScreen");
					run.WaitFor("WaitingSlot(Clone)/playPanel/playBtn", 30);
					run.Player.RunFrame(); // a new slot's tap is wired in its Start, the frame after it shows
					run.Go("WaitingSlot(Clone)", "LandingScreen");
					SameTotals(run);
					PlayRound(run, round, true, true, true);
				}
				// The bot's last turn is still to come: no result yet.
				Assert.Contains("LandingScreen/waitBtn", run.Show());
				Assert.DoesNotContain("YOU WIN", run.Show());
				run.Go("LandingScreen/navBar/back", "HomeScreen");
				run.WaitFor("HistorySlot(Clone)", 30);
				run.Player.RunFrame();
				run.Go("HistorySlot(Clone)", "LandingScreen");
				var totals = SameTotals(run);
				var shown = run.Show();
				Assert.Contains("YOU WIN", shown);
				Assert.Equal(int.Parse(totals[1]), Sum(shown, @"rounds\d/themScore/Text ""(\d+)"""));
				Assert.NotEqual("0", totals[1]);
				run.Tap("shareBtn");
				var share = FB.StandIn.Shares.Last();
				string url = (string)share["content_url"];
				Assert.EndsWith("/" + Quiz.instance.playerID + "/movies/" + Quiz.instance.selectedCategoryLanguage + "/result", url);
				Assert.Contains(Quiz.instance.rivalName, (string)share["description"]);
				Assert.Contains(totals[0], (string)share["description"]);
				Assert.Contains(totals[1], (string)share["description"]);
				// A friend opens the shared link: the server's page answers it, and the game challenges the player who shared it.
				using (var http = new System.Net.Http.HttpClient()) Assert.Contains("Quiz result", http.GetStringAsync(url).Result);
				EngineLoop.Reset();
				using (var friend = new GameRun(null, run.Server))
				{
					FB.StandIn.UserId = "100000000000002";
					FB.StandIn.AppLinkUrl = url;
					friend.WaitFor("LOG IN WITH FACEBOOK");
					friend.Tap("LOG IN WITH FACEBOOK");
					friend.WaitFor("rivalName/Text \"Local Player\"");
				}
			}
		}

		[Fact]
		public void ASwitchedQuestionComesWithItsOwnImageAndAnswersCountTheTimeLeftToTheMillisecond()
		{
			using (var run = new GameRun(server: RightBots(true)))
			{
				run.StartRandomMatch();
				run.Go("playBtn", "InGameScreen");
				Ready(run);
				var spare = Q(3);
				run.Tap("switchBtn");
				run.Player.Tap("answers0"); // while the switched question is still leaving: not an answer to it
				Assert.Empty(Quiz.instance.answersToSubmit);
				run.WaitFor("quizImageText/Text \"" + spare["quest_text"] + "\"");
				Sprite image = null;
				Utility.SpriteCache.GetSprite((string)spare["quest_image"], s => image = s);
				Assert.Same(image, ((UnityEngine.UI.Image)typeof(InGameScreen).GetField("quizImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Quiz.instance.ingameScreen)).overrideSprite);
				for (int i = 0; i < 3; i++)
				{
					var shown = Ready(run);
					var q = Quiz.instance.questions.Cast<Dictionary<string, object>>().First(x => shown.Contains("quizImageText/Text \"" + x["quest_text"] + "\""));
					var text = ((Dictionary<string, object>)q["quest_options"])[(string)q["quest_answer"]];
					run.Wait(0.3); // answered partway through a second
					run.Tap("answers" + Enumerable.Range(0, 4).First(k => shown.Contains("answers" + k + " \"" + text + "\"")));
				}
				// The part of a second left counts too: the times left are not all whole seconds.
				var answers = Quiz.instance.answersToSubmit.Cast<Dictionary<string, object>>().ToList();
				Assert.Equal(3, answers.Count);
				Assert.Contains(answers, a => (int)a["duration"] % 1000 > 1);
			}
		}

		[Fact]
		public void GivingUpAMatchAsksFirstAndLeavesNoActiveMatch()
		{
			using (var run = new GameRun())
			{
				run.WelcomeGiftClaimed(); // no push of it closes the give-up dialog
				run.StartRandomMatch();
				run.Tap("giveUpBtn");
				run.WaitFor(Lean.LeanLocalization.GetTranslationText("rejectYesNo"));
				run.Tap("rightButton");
				run.Wait(1);
				Assert.Equal("LandingScreen", run.Player.CurrentScreen);
				run.Tap("giveUpBtn");
				run.Tap("leftButton");
				run.WaitFor("screen: HomeScreen");
				run.WaitFor("No active matches");
			}
		}

		[Fact]
		public void AfterARoundTheRivalIsPokedAndTheRoundIsReviewedAndRated()
		{
			using (var run = new GameRun())
			{
				run.StartRandomMatch();
				Time.timeScale = 4;
				var result = PlayRound(run, 1);
				// J16: now the rival's turn; Poke sends a Facebook request to the rival naming this match.
				run.Tap("waitBtn");
				var poke = FB.StandIn.AppRequests.Last();
				Assert.Equal(Quiz.instance.rivalFBID, ((List<object>)poke["to"]).Single());
				Assert.Contains("\"match_id\":\"" + Quiz.instance.matchID + "\"", (string)poke["data"]);
				// J17: an unplayed round's icon is ignored; the played one opens my answers for rating.
				run.Tap("rounds1/Mine/myWinning0");
				run.Wait(1);
				Assert.Equal("LandingScreen", run.Player.CurrentScreen);
				run.Go("rounds0/Mine/myWinning0", "ResultScreen");
				var review = run.Show();
				foreach (var line in Regex.Matches(result, "feedbackSlots\\d/(questionText|scoreText|yourAnswerText)/Text .*").Select(m => m.Value))
					Assert.Contains(line, review);
				// Each answer's time left is the one the round showed (its duration is the time left, in milliseconds).
				foreach (Match m in Regex.Matches(result, @"feedbackSlots(\d)/timeText/Text ""(\d+)"""))
					Assert.InRange(int.Parse(Regex.Match(review, "feedbackSlots" + m.Groups[1].Value + @"/timeText/Text ""(\d+)""").Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[2].Value) + 1);
				Assert.DoesNotContain("rivalName", review);
				run.Tap("feedbackSlots0/likeButton");
				run.Tap("feedbackSlots0/dislikeButton");
				run.Tap("feedbackSlots2/likeButton");
				Assert.Contains("feedbackSlots0/likeButton/Toggle [ ]", run.Show());
				var codes = new[] { Q(0)["quest_code"], Q(2)["quest_code"] };
				run.Go("ResultScreen/continueBtn", "LandingScreen");
				Assert.True(run.Player.RunUntil(() => run.Server.Feedback.Count > 0, 5));
				var fb = run.Server.Feedback.Single();
				Assert.Equal(Quiz.instance.matchID, fb["match"]);
				Assert.Equal("[\"dislike\",\"like\"]", fb["type"]);
				Assert.Equal("[\"" + codes[0] + "\",\"" + codes[1] + "\"]", fb["quest"]);
			}
		}
	}
}
