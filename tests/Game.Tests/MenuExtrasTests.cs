using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The main menu's side jobs: news, inbox, referral code, links and rating, pushes, tutorial and tips.
	public class MenuExtrasTests
	{
		const string Dialog = "Canvas/Quiz/PopUp/screenButton/dialog/", News = "Canvas/Quiz/news/newsList/NewsSlot(Clone)";

		// The welcome gift is claimed on the server first unless the test wants it: see GameRun.WelcomeGiftClaimed.
		static GameRun FacebookOnMenu(GameRun run, bool welcomeGift = false)
		{
			if (!welcomeGift) run.WelcomeGiftClaimed();
			run.LoginWithFacebook();
			run.WaitFor("DAY 1");
			run.Tap("dailyReward/closeButton");
			return run;
		}

		static string Nav(string button, int amount) { return "navBar/" + button + " \"" + amount + "\""; }

		[Fact]
		public void UnreadNewsOpensByItselfAndSeenNewsCollapsesExceptTheLatest()
		{
			// FacebookOnMenu claims the welcome gift first: its push, when it came before this sign-in ended, was claimed by
			// the menu, whose refresh opened the news before the daily reward closed; the close then loaded the news again, seen.
			using (var run = FacebookOnMenu(new GameRun()))
			{
				run.WaitFor(News + "[1]/text/Text \"Challenge your friends in three rounds.\"");
				Assert.Contains(News + "[0]/title/Text \"New daily packages\"", run.Show());
				run.Tap("Canvas/Quiz/news/close");
				Assert.DoesNotContain("NewsSlot", run.Show());
				run.Tap("Canvas/Quiz/MainMenu/newsButton/Button");
				run.WaitFor(News + "[1]/maxBtn");
				var shown = run.Show();
				Assert.Contains(News + "[0]/text/Text \"Fresh word puzzles every day.\"", shown);
				Assert.DoesNotContain(News + "[1]/text/Text", shown);
			}
		}

		[Fact]
		public void InboxShowsTheGiftWithItsExpiryAndClaimingAddsItsCoins()
		{
			using (var run = FacebookOnMenu(new GameRun(), true))
			{
				// The welcome gift comes by push; the game has claimed it once it clears PushInbox.
				Assert.True(run.Player.RunUntil(() => UnityEngine.PlayerPrefs.HasKey("PushInbox"), 15));
				run.Tap("Canvas/Quiz/MainMenu/inboxButton");
				run.WaitFor("InboxSlot(Clone)/title/Text \"Welcome gift\"");
				Assert.Matches("InboxSlot\\(Clone\\)/expiryDate/Text \"Expires in (06d 23h|07d 00h)\"", run.Show()); // times go in whole seconds
				int coins = Quiz.instance.playerData.Coin;
				run.Tap("Canvas/Quiz/inbox/inboxList/InboxSlot(Clone)/claimBtn/Button");
				run.WaitFor(Nav("coinButton", coins + 100));
				Assert.Contains("InboxSlot(Clone)/claimed/Text \"CLAIMED\"", run.Show());
				Assert.DoesNotContain("claimBtn", run.Show());
			}
		}

		[Fact]
		public void AFailedClaimOfAGiftWithoutExpiryKeepsItsClaimButton()
		{
			using (var run = FacebookOnMenu(new GameRun()))
			{
				// The inbox answers the list the server holds, without expiry dates.
				var inbox = run.Api("getInbox/" + ConnectionManager.instance.deviceID);
				foreach (var entry in inbox.AsObject().Where(e => e.Value is System.Text.Json.Nodes.JsonObject).ToList())
					entry.Value.AsObject().Remove("expiration_date");
				run.Server.Down.Add("getInbox");
				run.Tap("Canvas/Quiz/MainMenu/inboxButton");
				Quiz.instance.mainMenu.GetInboxSuccess(inbox.ToJsonString());
				run.WaitFor("InboxSlot(Clone)/title/Text \"Welcome gift\"");
				run.Server.Down.Add("setReadInbox");
				run.Tap("Canvas/Quiz/inbox/inboxList/InboxSlot(Clone)/claimBtn/Button");
				run.WaitFor(Dialog + "rightButton");
				run.Tap(Dialog + "rightButton");
				run.Wait(1.5);
				Assert.Contains("InboxSlot(Clone)/claimBtn", run.Show());
				Assert.DoesNotContain("InboxSlot(Clone)/expired", run.Show());
			}
		}

		[Fact]
		public void NewsFetchedAgainWhileARetryWaitsKeepsOneRetryLoop()
		{
			using (var run = new GameRun())
			{
				run.WelcomeGiftClaimed();
				run.Server.Down.Add("getNews");
				run.LoginWithFacebook();
				run.WaitFor("DAY 1");
				// Retries wait 1 s here instead of 30.
				typeof(MainMenu).GetField("wait30Seconds", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.SetValue(Quiz.instance.mainMenu, new WaitForSeconds(1));
				// Closing the daily reward, and each return to the app, refreshes the menu, which fetches the news.
				run.Tap("dailyReward/closeButton");
				run.Wait(0.5);
				EngineLoop.Broadcast("OnApplicationPause", false);
				run.Wait(0.5);
				EngineLoop.Broadcast("OnApplicationPause", false);
				run.Wait(0.5);
				int fetches = 0;
				Application.LogCallback count = (text, trace, type) => { if (text == "GETTING NEWS") fetches++; };
				Application.logMessageReceived += count;
				Logger.enable = true;
				try { run.Wait(4.2); }
				finally { Logger.enable = false; Application.logMessageReceived -= count; }
				Assert.InRange(fetches, 1, 6); // one loop: about one a second
			}
		}

		[Fact]
		public void AGiftWhoseClaimFailsIsClaimedOnceAndAgainWhenTheMenuOpens()
		{
			using (var run = FacebookOnMenu(new GameRun()))
			{
				int claims = 0;
				Application.LogCallback count = (text, trace, type) => { if (text.StartsWith("Claim Inbox : ")) claims++; };
				Application.logMessageReceived += count;
				Logger.enable = true;
				try
				{
					run.Server.Down.Add("createTemplate");
					run.Server.SendGift(Quiz.instance.playerID, "REFERRAL");
					Assert.True(run.Player.RunUntil(() => claims > 0, 15));
					run.Wait(1);
				}
				finally { Logger.enable = false; Application.logMessageReceived -= count; }
				Assert.Equal(1, claims);
				Assert.False(Quiz.busy);
				run.Server.Down.Remove("createTemplate");
				run.Go("MainMenu/versusButton", "HomeScreen");
				run.Go("HomeScreen/navBar/back/Button", "MainMenu");
				run.WaitFor("inboxNumber/Text \"2\""); // with the welcome gift
			}
		}

		[Fact]
		public void ReferralCodeNeedsTextRefusesAnUnknownCodeAndRewardsAnotherPlayersCode()
		{
			var server = GameServer.Server.Start(0);
			var friend = new GameRun(null, server);
			friend.LoginAsGuest();
			string code = Quiz.instance.playerData.ReferalCode;
			using (var run = FacebookOnMenu(new GameRun(null, server)))
			{
				Assert.Contains("refCodeSubmitBtn/Button \"SUBMIT CODE\" (disabled)", run.Show());
				run.Player.Type("Canvas/Quiz/MainMenu/refCode/InputField", "zzzzz9");
				run.Wait(0.1);
				Assert.Contains("refCode/InputField \"ZZZZZ9\"", run.Show());
				run.Tap("Canvas/Quiz/MainMenu/refCodeSubmitBtn/Button");
				run.WaitFor("This referral code does not exist");
				run.Tap(Dialog + "rightButton");
				int coins = Quiz.instance.playerData.Coin, gems = Quiz.instance.playerData.Gems;
				run.Player.Type("Canvas/Quiz/MainMenu/refCode/InputField", code);
				run.Wait(0.1);
				run.Tap("Canvas/Quiz/MainMenu/refCodeSubmitBtn/Button");
				run.WaitFor("Code accepted! You got 5 gems.");
				run.Tap(Dialog + "rightButton");
				run.WaitFor(Nav("coinButton", coins + 100));
				Assert.Contains(Nav("gemsButton", gems + 5), run.Show());
			}
		}

		[Fact]
		public void EarlierClosesUpsetNeitherTheDailyRewardNorTheReferralInfoNorTheNextDialog()
		{
			const string Info = "Give your code to a friend";
			using (var run = new GameRun())
			{
				run.WelcomeGiftClaimed();
				run.LoginWithFacebook();
				run.WaitFor("DAY 1");
				// A normal close leaves the daily reward open; its own close then still closes it.
				ConnectionManager.instance.ClosePopUp();
				run.Wait(0.3);
				Assert.Contains("DAY 1", run.Show());
				run.Player.Tap("PopUp.ClosePopUp true");
				run.Wait(0.3);
				Assert.DoesNotContain("DAY 1", run.Show());
				// The referral info, opened just as a dialog closes, stays open.
				run.Player.Key("Escape");
				run.WaitFor("Quit the game?");
				run.Player.Tap(Dialog + "rightButton");
				run.Player.Tap("Canvas/Quiz/MainMenu/codeInfo");
				run.Wait(0.5);
				Assert.Contains(Info, run.Show());
				// Closed with its OK, it leaves no close behind for the next dialog's Escape.
				run.Tap("infoCodeOkBtn");
				run.Wait(0.3);
				Assert.DoesNotContain(Info, run.Show());
				ConnectionManager.instance.ShowPopUp("First", null, () => ConnectionManager.instance.ShowPopUp("Second", null, ConnectionManager.instance.ClosePopUp, "OK"), "NEXT");
				run.Player.Key("Escape");
				run.Wait(0.5);
				Assert.Contains("Second", run.Show());
			}
		}

		[Fact]
		public void RateNowOpensTheStoreAndClosesThePromptAndSubmitQuestionOpensTheWebsite()
		{
			var data = Path.Combine(Path.GetTempPath(), "quiz-test-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			File.WriteAllText(Path.Combine(data, "playerprefs.json"), "{\"RateAppPlayCount\":5}");
			using (var run = FacebookOnMenu(new GameRun(data)))
			{
				run.WaitFor("Please rate us!");
				run.Tap(Dialog + "rightButton");
				run.Wait(0.5);
				Assert.DoesNotContain("Please rate us!", run.Show());
				run.Tap("Canvas/Quiz/MainMenu/submitQuestion");
				run.Go("MainMenu/versusButton", "HomeScreen");
				run.Tap("Canvas/Quiz/HomeScreen/submitQuestion");
				Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=com.welrorix.iamsuperfan", "http://superfan.welrorix.com/", "http://superfan.welrorix.com/" }, Application.OpenedUrls);
			}
		}

		[Fact]
		public void InboxAndMatchPushesReachTheMenuAndTheDailyReminderIsScheduled()
		{
			var logs = new List<string>();
			using (var run = new GameRun())
			{
				Application.logMessageReceived += (text, trace, type) => logs.Add(text);
				FacebookOnMenu(run);
				Assert.Contains(logs, l => l.StartsWith("Local notification 1130 at ") && l.EndsWith(" 06:00:00 every 86400s: Your FREE DAILY QUESTIONS is ready, don't forget to claim it TODAY"));
				run.Server.SendGift(Quiz.instance.playerID, "GIFTPKG");
				// A bot challenges the player: it creates the match and plays its first round.
				run.PlayTurn("9001", (string)run.Api("createMatchUrl/9001/" + Quiz.instance.playerID + "/movies/en")["match_id"], 0);
				run.WaitFor("versusNotif/versusNumber \"1\"");
				// The gift comes by push; the game claims it into the inbox before the inbox can list it.
				Assert.True(run.Player.RunUntil(() => run.Api("getInbox/" + ConnectionManager.instance.deviceID).ToJsonString().Contains("A free package"), 15));
				run.WaitFor("Canvas/Quiz/news/close"); // unread news opens by itself after the daily reward
				run.Tap("Canvas/Quiz/news/close");
				run.Tap("Canvas/Quiz/MainMenu/inboxButton");
				run.WaitFor("InboxSlot(Clone)[0]/title/Text \"A free package\"");
			}
		}

		[Fact]
		public void TutorialGoesOnATapForGoodAndLoadingTipsMoveOn()
		{
			using (var run = new GameRun())
			{
				run.LoginAsGuest();
				run.WaitFor("Tutorial/label/text \"Tap anywhere to continue\"");
				run.Player.Key("Mouse0");
				run.Wait(0.3);
				Assert.DoesNotContain("Tutorial", run.Show());
				Assert.Equal(1, PlayerPrefs.GetInt("MainMenu", 0));
				ConnectionManager.instance.ShowPopUp();
				run.WaitFor("tips/currentText/Text");
				string next = run.Show().Split('\n').First(l => l.Contains("tips/nextText/Text"));
				run.WaitFor("tips/currentText/Text" + next.Substring(next.IndexOf('"') - 1), 5);
			}
		}
	}
}
