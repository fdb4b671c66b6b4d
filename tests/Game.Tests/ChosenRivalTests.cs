/*
 * Checks the ways the player can pick a particular rival, and that a friend list which arrives
 * late is not shown twice. The first test sets up server state before login: a match to 9002 that
 * the player gives up, and a rival's match that the player rejects. It then walks the UI through a
 * friend slot, a rematch, a past challenger and a profile's fandom and leaderboard buttons,
 * checking the opponent names in the server's waiting list. The second test holds the server's
 * private gate lock while the player enters and leaves the prep screen, then enters again and
 * expects a single friend slot.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ChosenRivalTests
	{
		[Fact]
		public void AFriendARematchAPastChallengerAProfileAndALeaderboardRowAreChallenged()
		{
			using (var run = new GameRun())
			{
				string rival = run.OtherPlayer("100000000000002"), me = run.OtherPlayer(Facebook.Unity.FB.StandIn.UserId);
				run.Api("giveupMatchUrl/" + me + "/" + run.Api("createMatchUrl/" + me + "/9002/music/en")["match_id"]);
				var rejected = (string)run.Api("createMatchUrl/" + rival + "/" + me + "/music/en")["match_id"];
				run.PlayTurn(rival, rejected, 10);
				run.Api("rejectMatchUrl/" + me + "/" + rejected);
				run.LoginWithFacebook();
				run.Tap("MainMenu/versusButton");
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
				run.WaitFor("ChallengerGroup/GridLayoutGroup/RivalSlot(Clone)[1] \"Sari Bot\"");
				run.Tap("ChallengerGroup/GridLayoutGroup/RivalSlot(Clone)[1]");
				run.WaitFor("rivalName/Text \"Sari Bot\"");
				// The friend slot and the rematch each made a match against Player 0002 and the
				// past challenger made one against Sari Bot; the expected order puts the newest
				// first.
				Assert.Equal(new[] { "Sari Bot", "Player 0002", "Player 0002" }, run.Api("waitingListUrl/" + me)["match"].AsArray().Select(m => (string)m["match_opponent_name"]));

				// Another player's profile: its fandom's challenge button, then its leaderboard row's battle button.
				foreach (var m in run.Api("waitingListUrl/" + me)["match"].AsArray()) run.Api("giveupMatchUrl/" + me + "/" + m["match_id"]);
				// Each entry is a chain of taps split on '|'; the second opens the rival's
				// leaderboard and then battles its first row.
				foreach (var button in new[] { "FandomSlot(Clone)/acceptBtn/Button", "FandomSlot(Clone)/leaderBtn/Button|LeaderBoardSlot(Clone)[0]/battle/Button" })
				{
					run.Wait(1);
					run.Tap("LandingScreen/navBar/back/Button");
					run.WaitFor("HistorySlot(Clone)[0]/themNameField/Text \"Player 0002\"");
					run.Wait(1);
					run.Tap("HistorySlot(Clone)[0]/rivalImage");
					// Every tap first waits for its target and one more second, as in the steps
					// above.
					foreach (var tap in button.Split('|'))
					{
						run.WaitFor(tap);
						run.Wait(1);
						run.Tap(tap);
					}
					run.WaitFor("selectedCategory/Text \"Music\"");
				}
				// Both profile buttons made a match against Player 0002.
				Assert.Equal(new[] { "Player 0002", "Player 0002" }, run.Api("waitingListUrl/" + me)["match"].AsArray().Select(m => (string)m["match_opponent_name"]));
			}
		}

		[Fact]
		public void FriendsThatArriveAfterThePlayerLeftAreShownOnceOnReturn()
		{
			using (var run = new GameRun())
			{
				// Player 0002 is registered before login, so it is the only friend the prep screen
				// can list.
				run.OtherPlayer("100000000000002");
				run.LoginWithFacebook();
				run.Go("MainMenu/versusButton", "HomeScreen");
				run.WaitFor("HomeScreen/emptySlot");
				run.Go("HomeScreen/emptySlot", "CategoryScreen");
				run.WaitFor("CategorySlot(Clone)[0]");
				run.Player.RunFrame(); // a slot's tap is wired in its Start, the frame after it shows
				// A slow connection: the server answers nothing until the player has left the prep screen again.
				var gate = typeof(GameServer.Server).GetField("gate", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(run.Server);
				// Holding the same lock the server takes blocks its replies until Exit. If the
				// field is renamed, GetField returns null and the test fails with a
				// NullReferenceException.
				Monitor.Enter(gate);
				try
				{
					run.Go("CategorySlot(Clone)[0]", "PrepScreen");
					run.Go("PrepScreen/navBar/back", "CategoryScreen");
				}
				finally { Monitor.Exit(gate); }
				// The held-back replies reach a player who has already left the prep screen.
				run.Wait(2);
				run.Go("CategorySlot(Clone)[0]", "PrepScreen");
				run.WaitFor("FBFriendsGroup/GridLayoutGroup/RivalSlot(Clone)");
				// A second slot would mean that the late reply added the friend again on top of
				// the fresh list.
				Assert.DoesNotContain("FBFriendsGroup/GridLayoutGroup/RivalSlot(Clone)[1]", run.Show());
			}
		}
	}
}
