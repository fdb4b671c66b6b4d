/*
 * Opens the game through a shared result link and checks that a music match against the linked
 * rival is created at login. It then sends a Facebook invite whose request data holds that match's
 * category, player and language. A second install on the same server, started from the invite's
 * request id, must get a match against the first player in the same category. It must also remove
 * the invite from the server.
 */
using System;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class InviteTests
	{
		[Fact]
		public void ASharedLinkAndAnInviteOpenAMatch()
		{
			var run = new GameRun();
			// The rival is registered under a Facebook user id, and the share link below names
			// that player.
			string rival = run.OtherPlayer("100000000000002");
			FB.StandIn.AppLinkUrl = run.Server.Url + "share/index/" + rival + "/music/en/result";
			run.WaitFor("LOG IN WITH FACEBOOK");
			run.Tap("LOG IN WITH FACEBOOK");
			run.WaitFor("rivalName/Text \"Player 0002\"");
			run.Wait(1);
			string me = Quiz.instance.playerID;
			Assert.Equal("music", (string)run.Api("waitingListUrl/" + me)["match"][0]["match_category"]);
			run.Tap("LandingScreen.OtherOpponent");
			run.WaitFor("PrepScreen/inviteBtn");
			run.Wait(1);
			run.Tap("PrepScreen/inviteBtn");
			// Exactly one app request must have been sent, aimed only at friends who don't have
			// the app yet.
			var invite = FB.StandIn.AppRequests.Single();
			string id = (string)invite["request"], data = (string)invite["data"];
			Assert.Equal(new object[] { "app_non_users" }, invite["filters"]);
			Assert.Equal("{\"match_category\":\"music\",\"match_player\":\"" + me + "\",\"match_language\":\"en\"}", data);
			// The first run must go idle before its engine state is reset for the second install.
			Assert.True(run.Player.RunUntil(() => !Quiz.busy, 5));

			// Another install (data folder, Facebook user) opened by the invite reads it from graph.facebook.com.
			EngineLoop.Reset();
			using (var other = new GameRun(null, run.Server))
			{
				FB.StandIn.UserId = "100000000000002";
				FB.StandIn.AppLinkUrl = "https://fb.me/quiz?request_ids=" + id;
				other.WaitFor("LOG IN WITH FACEBOOK");
				other.Tap("LOG IN WITH FACEBOOK");
				other.WaitFor("rivalName/Text \"Local Player\"");
				using (var http = new System.Net.Http.HttpClient())
					Assert.True(other.Player.RunUntil(() => !http.GetAsync(run.Server.Url + "img/" + id).Result.IsSuccessStatusCode, 5), "the invite was not deleted");
				var match = other.Api("waitingListUrl/" + Quiz.instance.playerID)["match"][0];
				Assert.Equal(new[] { me, "music" }, new[] { (string)match["match_opponent"], (string)match["match_category"] });
			}
		}
	}
}
