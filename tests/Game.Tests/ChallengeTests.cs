using System;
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
			using (var run = new GameRun())
			{
				string rival = run.OtherPlayer("100000000000002"), me = run.OtherPlayer(FB.StandIn.UserId);
				Func<string> challenge = () => { var m = (string)run.Api("createMatchUrl/" + rival + "/" + me + "/movies/en")["match_id"]; run.PlayTurn(rival, m, 5); return m; };
				string poked = challenge(), other = challenge();
				FB.StandIn.Requests["777"] = "{\"match_id\":\"" + poked + "\"}";
				FB.StandIn.AppLinkUrl = "https://fb.me/quiz?request_ids=777";
				run.WaitFor("LOG IN WITH FACEBOOK");
				run.Tap("LOG IN WITH FACEBOOK");
				run.WaitFor("screen: LandingScreen");
				run.Wait(1);
				run.Tap("incomingChallenge/accept");
				run.WaitFor("LandingScreen/playBtn");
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
				Assert.Equal("reject", (string)run.Api("getMatchDetailUrl/" + me + "/" + other)["match"]["match_status"]);
			}
		}
	}
}
