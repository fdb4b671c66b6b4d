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
				Assert.Contains("CategorySlot(Clone)[0]/featuredLabel/Text \"FEATURED\"", run.Show());
				Assert.DoesNotContain("[1]/featuredLabel", run.Show());
				run.Tap("CategoryScreen/indonesia/Button");
				run.WaitFor("[2]/text/Text \"Olahraga\"");
				run.Tap("CategorySlot(Clone)[0]");
				run.WaitFor("screen: PrepScreen");
				run.Wait(1);
				run.Tap("randomRival");
				run.WaitFor("screen: LandingScreen");
				var match = run.Api("waitingListUrl/" + Quiz.instance.playerID)["match"][0];
				Assert.Equal(new[] { "movies", "id" }, new[] { (string)match["match_category"], (string)match["match_language"] });
				run.WaitFor("rivalName/Text \"" + match["match_opponent_name"] + "\"");
				Assert.Contains("selectedCategory/Text \"Film\"", run.Show());
			}
		}
	}
}
