// Test helper: the server stand-in on a free loopback port and the game scene built as the host builds it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	public sealed class GameRun : IDisposable
	{
		public readonly GameServer.Server Server;
		public Player Player { get; private set; }
		public readonly string DataFolder;

		public GameRun(string dataFolder = null, GameServer.Server server = null)
		{
			Server = server ?? GameServer.Server.Start(0);
			DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "quiz-test-" + Guid.NewGuid().ToString("N"));
			Player = Player.Start(null, DataFolder, Server.Url);
		}

		// Closes the game and starts it again on the same data folder and server: this install's next start.
		public void Restart() { Player = Player.Start(null, DataFolder, Server.Url); }

		public string Show() { return Player.Show(); }

		public void Wait(double seconds) { Player.RunFor(seconds); }

		// Runs frames until the screen shows the text; fails with what it shows.
		public void WaitFor(string text, double seconds = 15)
		{
			string shown = null;
			if (!Player.RunUntil(() => (shown = Show()).Contains(text), seconds))
				Assert.Fail("'" + text + "' not shown; screen:\n" + Show());
		}

		// Taps as a player does: once no request or screen change holds the input (the game drops taps then).
		public void Tap(string what)
		{
			Player.RunUntil(() => !Quiz.busy, 5);
			Player.Tap(what);
			Player.RunFor(0.1);
		}

		// Taps once nothing is busy, then waits until the screen shows and its change has ended.
		public void Go(string what, string screen)
		{
			Player.RunUntil(() => !Quiz.busy, 15);
			Tap(what);
			if (!Player.RunUntil(() => Player.CurrentScreen == screen && !Quiz.inTransition, 15))
				Assert.Fail(screen + " not shown; screen:\n" + Show());
		}

		// Logs in with Facebook and challenges a random opponent (a bot) in the first category; returns on Landing with Play enabled.
		public void StartRandomMatch()
		{
			LoginWithFacebook();
			WaitFor("DAY 1"); // a new player's daily reward; it would hold back every other popup
			Tap("dailyReward/closeButton");
			Go("MainMenu/versusButton", "HomeScreen");
			WaitFor("HomeScreen/emptySlot");
			Go("HomeScreen/emptySlot", "CategoryScreen");
			WaitFor("CategorySlot(Clone)[0]");
			Player.RunFrame(); // a slot's tap is wired in its Start, the frame after it shows
			Go("CategorySlot(Clone)[0]", "PrepScreen");
			Go("PrepScreen/general/randomRival", "LandingScreen");
			WaitFor("/playBtn \"playBtn\"\n", 30);
		}

		// Taps what opens another player's profile while the badge request fails, then the error's Retry once it answers again.
		public void TapWhileBadgesFail(string what)
		{
			Server.Down.Add("getBadgesUrl");
			Tap(what);
			WaitFor(Lean.LeanLocalization.GetTranslationText("CannotOpenDetail"));
			Server.Down.Remove("getBadgesUrl");
			Tap("RETRY");
		}

		// Logs in from the title screen's buttons; returns once the main menu shows (its screen change ended).
		public void LoginAsGuest() { Login("PLAY AS GUEST"); }
		public void LoginWithFacebook() { Login("LOG IN WITH FACEBOOK"); }

		void Login(string button)
		{
			WaitFor(button);
			Tap(button);
			if (!Player.RunUntil(() => Player.CurrentScreen == "MainMenu" && !Quiz.inTransition, 15))
				Assert.Fail("main menu not shown; screen:\n" + Show());
		}

		// Another client's call to the server stand-in in the game's protocol: GET, or POST of the encrypted `request` field.
		public JsonNode Api(string path, object body = null)
		{
			using (var http = new HttpClient())
				return GameServer.Server.Open(body == null ? http.GetStringAsync(Server.Url + "api/" + path).Result : http.PostAsync(Server.Url + "api/" + path,
					new FormUrlEncodedContent(new Dictionary<string, string> { { "request", GameServer.Server.Seal(body) } })).Result.Content.ReadAsStringAsync().Result);
		}

		// Signs in another Facebook player over HTTP; its player id is also its deviceID in paths.
		public string OtherPlayer(string fbId)
		{
			return (string)Api("loginUrl/0", new { facebookID = fbId, access_token = "token-" + fbId, device = new { device_id = "device-" + fbId } })["id"];
		}

		// Signs in a Facebook player (this install's by default) over HTTP, as OtherPlayer does, and claims its welcome gift
		// there; returns its id. No push of the gift then comes after this install signs in as that player: the game's claim
		// of it closes whatever dialog is open, so a test that waits for a dialog would race it.
		public string WelcomeGiftClaimed(string fbId = null)
		{
			fbId = fbId ?? Facebook.Unity.FB.StandIn.UserId;
			string id = OtherPlayer(fbId);
			Api("createTemplate/" + fbId + "-device-" + fbId, new { data = new { code = "WELCOME" } });
			return id;
		}

		// Plays a player's turn in a match: all three answers right, `score` points each.
		public JsonNode PlayTurn(string playerId, string matchId, int score)
		{
			var q = Api("requestQuestionUrl/" + playerId + "/" + matchId)["questions"].AsArray();
			return Api("submitAnswerUrl/" + playerId + "/" + matchId, new { data = Enumerable.Range(0, 3).ToDictionary(i => (i + 1).ToString(),
				i => new { id = (string)q[i]["quest_id"], answer = (string)q[i]["quest_answer"], score, duration = 5000 }) });
		}

		// Runs frames until the rival has played and the turn is the player's again, or (toEnd) until the match is over;
		// a bot plays its turn a short while after it comes.
		public void WaitTurn(string playerId, string matchId, bool toEnd = false)
		{
			Assert.True(Player.RunUntil(() =>
			{
				var m = Api("getMatchDetailUrl/" + playerId + "/" + matchId)["match"];
				bool active = (string)m["match_status"] == "play" || (string)m["match_status"] == "challenge";
				return !active || !toEnd && (int)m["match_turn"] == ((string)m["match_1p"] == playerId ? 1 : 2);
			}, 30), "the rival did not play in match " + matchId);
		}

		public void Dispose()
		{
			EngineLoop.Reset();
			Server.Stop();
		}
	}
}
