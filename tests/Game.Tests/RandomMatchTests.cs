/*
 * Checks two ways into a versus match. In the first, a random opponent is challenged after picking
 * the first category in Indonesian. The server must record the match as movies in language id, and
 * the landing screen must show the opponent's name and the Indonesian category name. In the
 * second, a match made through the API against a guest with no Facebook login opens from its
 * waiting slot and can be played.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RandomMatchTests
	{
		[Fact]
		public void ARandomOpponentIsChallengedInTheChosenCategoryAndLanguage()
		{
			using (var run = new GameRun())
			{
				run.LoginWithFacebook();
				run.Tap("MainMenu/versusButton");
				run.WaitFor("screen: HomeScreen");
				run.Wait(1);
				run.Tap("emptySlot");
				run.WaitFor("CategorySlot(Clone)[2]");
				run.Wait(1);
				// Only the first category carries the FEATURED label.
				Assert.Contains("CategorySlot(Clone)[0]/featuredLabel/Text \"FEATURED\"", run.Show());
				Assert.DoesNotContain("[1]/featuredLabel", run.Show());
				// Switching to Indonesian relabels the categories, so the third slot reads
				// Olahraga.
				run.Tap("CategoryScreen/indonesia/Button");
				run.WaitFor("[2]/text/Text \"Olahraga\"");
				run.Tap("CategorySlot(Clone)[0]");
				run.WaitFor("screen: PrepScreen");
				run.Wait(1);
				run.Tap("randomRival");
				run.WaitFor("screen: LandingScreen");
				var match = run.Api("waitingListUrl/" + Quiz.instance.playerID)["match"][0];
				// The first category is movies, and choosing Indonesian stores the language code
				// id.
				Assert.Equal(new[] { "movies", "id" }, new[] { (string)match["match_category"], (string)match["match_language"] });
				// The opponent name comes from the server's match record.
				run.WaitFor("rivalName/Text \"" + match["match_opponent_name"] + "\"");
				Assert.Contains("selectedCategory/Text \"Film\"", run.Show());
			}
		}

		[Fact]
		public void AMatchAgainstARivalWithoutFacebookCanBePlayed()
		{
			using (var run = new GameRun())
			{
				// An empty access token with a device id logs in a guest, whose player id comes
				// back in the reply.
				string guest = (string)run.Api("subLoginUrl/0/0", new { access_token = "", device = new { device_id = "device-guest" } })["id"];
				// The Facebook user is registered before login, so the match can be created for
				// them in advance.
				string me = run.OtherPlayer(Facebook.Unity.FB.StandIn.UserId);
				run.Api("createMatchUrl/" + me + "/" + guest + "/movies/en");
				run.LoginWithFacebook();
				run.Go("MainMenu/versusButton", "HomeScreen");
				run.WaitFor("WaitingSlot(Clone)/playPanel/playBtn");
				run.Player.RunFrame(); // a slot's tap is wired in its Start, the frame after it shows
				run.Go("WaitingSlot(Clone)", "LandingScreen");
				run.WaitFor("rivalName/Text \"Guest ");
				run.Wait(1);
				run.Go("playBtn", "InGameScreen");
			}
		}
	}
}
