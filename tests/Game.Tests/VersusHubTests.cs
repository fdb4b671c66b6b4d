/*
 * Builds versus-match history through the game's API, then checks what the versus hub shows for
 * each match state. Lines of the form "path \"text\"" are matched against run.Show(). History
 * slots list the newest match first, so [4] is the first match played and [0] the last.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class VersusHubTests
	{
		[Fact]
		public void HubShowsChallengesOngoingMatchesHistoryAndFreeSlots()
		{
			using (var run = new GameRun())
			{
				run.LoginWithFacebook();
				string me = Quiz.instance.playerID, rival = run.OtherPlayer("100000000000002");
				// Creates a movies/en match between the two players and returns its match_id.
				Func<string, string, string> match = (a, b) => (string)run.Api("createMatchUrl/" + a + "/" + b + "/movies/en")["match_id"];
				// Three finished matches of three rounds each; the expected scores 90, 45 and 63
				// are nine times the per-turn values 10, 5 and 7.
				foreach (var (mine, theirs) in new[] { (10, 5), (5, 10), (7, 7) })
				{
					var m = match(me, rival);
					for (int r = 0; r < 3; r++) { run.PlayTurn(me, m, mine); run.PlayTurn(rival, m, theirs); }
				}
				var rejected = match(me, rival);
				// Rejected by the rival after one turn, so it shows WUZZ in history slot [0].
				run.PlayTurn(me, rejected, 5);
				run.Api("rejectMatchUrl/" + rival + "/" + rejected);
				// Giving up puts CHICKEN in history slot [1].
				run.Api("giveupMatchUrl/" + me + "/" + match(me, rival));
				// Started and played by the rival, so it appears as a challenge to this player.
				run.PlayTurn(rival, match(rival, me), 5);
				// The match with 9001 has no turns yet, so it shows a play button in WaitingSlot
				// [1].
				match(me, "9001");
				// This player has taken a turn, so WaitingSlot [0] waits on the rival and has no
				// play panel.
				run.PlayTurn(me, match(me, rival), 5);

				run.Tap("MainMenu/versusButton");
				run.WaitFor("screen: HomeScreen");
				run.WaitFor("HistorySlot(Clone)[4]");
				var shown = run.Show();
				foreach (var row in new[] { "ChallengeSlot(Clone)/themNameField/Text \"Player 0002\"", "WaitingSlot(Clone)[1]/themNameField/Text \"Budi Bot\"", "[1]/playPanel/playBtn",
					"WaitingSlot(Clone)[0]/themNameField/Text \"Player 0002\"",
					"[0]/wuzz/Text \"WUZZ\"", "[1]/chickenOut/Text \"CHICKEN\"", "[2]/themScoreField/Text \"63\"", "[2]/draw/Text \"DRAW\"",
					"[3]/myScoreField/Text \"45\"", "[3]/lose/Text \"LOSE\"", "[4]/myScoreField/Text \"90\"", "[4]/win/Text \"WIN\"",
					"activeSlot/Text \"1\"", "You have 2 active matches" })
					Assert.Contains(row, shown);
				Assert.DoesNotContain("WaitingSlot(Clone)[0]/playPanel", shown);
				run.Tap("WaitingSlot(Clone)[0]/facebookPage");
				Assert.Contains("http://facebook.com/app_scoped_user_id/100000000000002", Application.OpenedUrls);
				// A failed badge request's Retry asks for the badges again and opens the rival's profile.
				run.WaitFor("DAY 1");
				run.Tap("dailyReward/closeButton");
				foreach (var slot in new[] { "ChallengeSlot(Clone)", "WaitingSlot(Clone)[0]", "HistorySlot(Clone)[0]" })
				{
					run.TapWhileBadgesFail(slot + "/rivalImage");
					run.WaitFor("screen: ProfileScreen");
					// Returning to the hub before each slot keeps the next slot's rival image on
					// screen.
					run.Go("ProfileScreen/navBar/back", "HomeScreen");
				}
				run.Go("HomeScreen/profile/back", "MainMenu");
			}
		}
	}
}
