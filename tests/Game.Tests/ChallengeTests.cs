/*
 * Runs two installs of the game against one server to check that a challenge opened from a
 * Facebook app request link can be accepted, and that another challenge can be turned down from
 * the hub. The rival's run logs in as a second Facebook user, makes two matches against the first
 * player and pokes one of them, which leaves exactly one app request. After EngineLoop.Reset, a
 * fresh run that shares the rival's Server opens that request's link, accepts the poked match and
 * then rejects the other one. Each step is confirmed by the match status the server reports.
 */
using System;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ChallengeTests
	{
		[Fact]
		public void AChallengeIsAcceptedFromAPokeLinkAndRejectedFromTheHub()
		{
			// The rival's install pokes me from its hub; my install (another data folder and Facebook user) opens the poke.
			var rivals = new GameRun();
			string me = rivals.WelcomeGiftClaimed(); // no push of it closes the give-up dialog
			FB.StandIn.UserId = "100000000000002";
			rivals.LoginWithFacebook();
			string rival = Quiz.instance.playerID;
			// Each call makes a new movies match from the rival to me, plays the rival's turn in
			// it and returns the match id, so the match waits on me.
			Func<string> challenge = () => { var m = (string)rivals.Api("createMatchUrl/" + rival + "/" + me + "/movies/en")["match_id"]; rivals.PlayTurn(rival, m, 5); return m; };
			string poked = challenge();
			rivals.Go("MainMenu/versusButton", "HomeScreen");
			rivals.WaitFor("WaitingSlot(Clone)/waitingBar/pokeBtn");
			rivals.Tap("WaitingSlot(Clone)/waitingBar/pokeBtn");
			// Single also asserts that the poke sent exactly one app request, and its id is what
			// the second install's link carries.
			var request = (string)FB.StandIn.AppRequests.Single()["request"];
			// The second challenge is made only after Quiz.busy clears, so it starts after the
			// poke's work is done.
			Assert.True(rivals.Player.RunUntil(() => !Quiz.busy, 5));
			string other = challenge();

			EngineLoop.Reset();
			// Passing rivals.Server lets both installs read and change the same matches, while the
			// null argument gives this run its own setup.
			using (var run = new GameRun(null, rivals.Server))
			{
				FB.StandIn.AppLinkUrl = "https://fb.me/quiz?request_ids=" + request;
				run.WaitFor("LOG IN WITH FACEBOOK");
				run.Tap("LOG IN WITH FACEBOOK");
				run.WaitFor("screen: LandingScreen");
				run.Wait(1);
				run.Tap("incomingChallenge/accept");
				run.WaitFor("LandingScreen/playBtn");
				// Accepting from the link puts the poked match into the play status.
				Assert.Equal("play", (string)run.Api("getMatchDetailUrl/" + me + "/" + poked)["match"]["match_status"]);

				run.Tap("LandingScreen/navBar/back/Button");
				run.WaitFor("ChallengeSlot(Clone)/reject");
				run.Wait(1);
				run.Tap("ChallengeSlot(Clone)/reject/Button");
				run.WaitFor("Give up this match?");
				run.Tap("YES");
				run.Wait(2);
				Assert.DoesNotContain("ChallengeSlot(Clone)/reject", run.Show());
				Assert.Contains("wuzz/Text \"WUZZ\"", run.Show());
				// Only the second match, never opened from a link, gets the reject status, so the
				// two paths stay apart.
				Assert.Equal("reject", (string)run.Api("getMatchDetailUrl/" + me + "/" + other)["match"]["match_status"]);
			}
		}
	}
}
