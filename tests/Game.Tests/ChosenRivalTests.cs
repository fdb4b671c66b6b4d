using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ChosenRivalTests
	{
		[Fact]
		public void AFriendAPastChallengerAndARematchAreChallenged()
		{
			using (var run = new GameRun())
			{
				string rival = run.OtherPlayer("100000000000002"), me = run.OtherPlayer(Facebook.Unity.FB.StandIn.UserId);
				run.Api("giveupMatchUrl/" + me + "/" + run.Api("createMatchUrl/" + me + "/9002/music/en")["match_id"]);
				run.LoginWithFacebook();
				run.Tap("MainMenu.PlayMultiplayer");
				run.WaitFor("screen: HomeScreen");
				run.Wait(1);
				run.Tap("emptySlot");
				run.WaitFor("CategorySlot(Clone)[2]");
				run.Wait(1);
				run.Tap("CategorySlot(Clone)[0]");
				run.WaitFor("screen: PrepScreen");
				run.WaitFor("FBFriendsGroup/GridLayoutGroup/RivalSlot(Clone) \"Player 0002\"");
				run.Wait(1);
				run.Tap("FBFriendsGroup/GridLayoutGroup/RivalSlot(Clone)");
				run.WaitFor("rivalName/Text \"Player 0002\"");
				run.Wait(1);
				run.Tap("LandingScreen.Rematch");
				run.Wait(1);
				run.Tap("LandingScreen/navBar/back/Button");
				run.WaitFor("WaitingSlot(Clone)[1]/themNameField/Text \"Player 0002\"");
				run.Wait(1);
				run.Tap("WaitingSlot(Clone)[0]");
				run.WaitFor("screen: LandingScreen");
				run.Wait(1);
				run.Tap("LandingScreen.OtherOpponent");
				run.WaitFor("screen: PrepScreen");
				run.Wait(1);
				run.Tap("challengeButton/Button");
				run.WaitFor("ChallengerGroup/GridLayoutGroup/RivalSlot(Clone) \"Sari Bot\"");
				run.Tap("ChallengerGroup/GridLayoutGroup/RivalSlot(Clone)");
				run.WaitFor("rivalName/Text \"Sari Bot\"");
				Assert.Equal(new[] { "Sari Bot", "Player 0002", "Player 0002" }, run.Api("waitingListUrl/" + me)["match"].AsArray().Select(m => (string)m["match_opponent_name"]));
			}
		}
	}
}
