// Jobs 23-27: own and other players' profiles, profile edit, category and daily leaderboards.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
	public class ProfileTests
	{
		const string Board = "Canvas/Quiz/LeaderBoardScreen/scroll/viewport/leaderBoardGroup/LeaderBoardSlot(Clone)";
		const string Daily = "Canvas/Quiz/DailyLeaderBoardScreen/scroll/viewport/leaderBoardGroup/DailyLeaderBoardSlot(Clone)";
		const string Fandom = "Canvas/Quiz/ProfileScreen/fandomGroup/VerticalLayoutGroup/FandomSlot(Clone)/";
		const string Edit = "Canvas/Quiz/editProfile/";

		// A request in the game's protocol to the server stand-in (GET, or POST with an encrypted body).
		static Dictionary<string, object> Answers(JsonNode questions, int score, int count)
		{
			var data = new Dictionary<string, object>();
			foreach (var q in questions.AsArray())
				if (data.Count < count)
					data[(data.Count + 1).ToString()] = new Dictionary<string, object> { { "id", (string)q["quest_id"] }, { "answer", (string)q["quest_answer"] }, { "score", score }, { "duration", 5000 } };
			return new Dictionary<string, object> { { "data", data } };
		}

		// `who` (a player id) challenges `rival` in a category (movies) and answers every question right in `rounds` rounds, each time until
		// the rival has played; a bot challenger (900x) plays on by itself, so its match is waited for to the end.
		static void Versus(GameRun run, string who, string rival, int rounds, string category = "movies")
		{
			var id = (string)run.Api("createMatchUrl/" + who + "/" + rival + "/" + category + "/en")["match_id"];
			for (int r = 0; r < rounds; r++)
			{
				run.PlayTurn(who, id, 100);
				run.WaitTurn(who, id, who.StartsWith("900"));
			}
		}

		// `who` plays the daily package D1, each right answer scoring `score`.
		static void DailyScore(GameRun run, string who, int score)
		{
			var m = run.Api("createDailyMatch/" + who + "/D1");
			run.Api("submitDailyMatchAnswer/" + who + "/" + (string)m["match_id"], Answers(m["questions"], score, 99));
		}

		// Waits for the text, then for the screen change to end (taps during one are dropped) and new rows to start.
		static void Settled(GameRun run, string text)
		{
			run.WaitFor(text);
			run.Player.RunUntil(() => !Quiz.inTransition, 5);
			run.Wait(0.2);
		}

		[Fact]
		public void OwnProfileShowsStatsAndBadges()
		{
			using (var run = new GameRun())
			{
				run.LoginAsGuest();
				Versus(run, Quiz.instance.playerID, "9003", 3);
				run.Tap("MainMenu/profileButton");
				run.WaitFor("Movies Fans");
				var shown = run.Show();
				Assert.Contains("myNameText/Text \"" + Quiz.instance.playerData.Name + "\"", shown);
				Assert.Contains("winCount/Text \"1\"", shown);
				Assert.Contains("matchCount/Text \"1\"", shown);
				Assert.Contains("xpText/Text \"900/", shown);
				Assert.Contains("myAgeText/Text \"Classified\"", shown);
				Assert.Contains("editProfileButton", shown);
				// The badge search: its button opens the field, and what is typed there filters the badges by name.
				run.Tap("ProfileScreen/searchButton");
				run.Player.Type("ProfileScreen/searchText", "music");
				Assert.DoesNotMatch("searchButton|Movies Fans", run.Show());
				run.Player.Type("ProfileScreen/searchText", "MOV");
				Assert.Contains("Movies Fans", run.Show());
				// A round in another category: the menu counts its badge and the profile lists it.
				Versus(run, Quiz.instance.playerID, "9002", 1, "music");
				run.Go("ProfileScreen/navBar/back/Button", "MainMenu");
				run.WaitFor("\"2 BADGES\"");
				run.Tap("MainMenu/profileButton");
				run.WaitFor("Music Fans");
			}
		}

		[Fact]
		public void AnotherPlayersProfileOpensFromALeaderboardRowWithoutEdit()
		{
			using (var run = new GameRun())
			{
				run.LoginAsGuest();
				Versus(run, "9002", "9003", 1);
				DailyScore(run, "9002", 50);
				// A birthday still to come this year (tomorrow, unless today is the last day of the year).
				var next = DateTime.Now.AddDays(1);
				run.Api("profileUpdateUrl/9002", new { data = new { birthday = "1992-" + next.Month + "-" + next.Day, gender = "female", country = "id", region = "1665" } });
				DailyScore(run, Quiz.instance.playerID, 10);
				run.Tap("MainMenu/leaderboardButton");
				Settled(run, "Sari Bot");
				// The guest's row has no picture; the all-time board reuses its row for Sari Bot's, which shows hers again.
				run.Tap("allTimeBtn");
				run.Wait(1);
				// The badges fail once: the popup's retry asks for them again and the profile opens.
				run.TapWhileBadgesFail(Daily + "[0]/picture");
				run.WaitFor("Movies Fans");
				var shown = run.Show();
				Assert.Contains("myNameText/Text \"Sari Bot\"", shown);
				Assert.Contains("locationText/Text \"Indonesia, Jawa Barat\"", shown);
				Assert.Contains("myAgeText/Text \"" + (DateTime.Now.Year - 1992 - (next.Year == DateTime.Now.Year ? 1 : 0)) + "\"", shown);
				Assert.DoesNotContain("editProfileButton", shown);
				run.Tap("ProfileScreen/addFriend");
				Assert.Contains("fb://profile?app_scoped_user_id=100000000000902", UnityEngine.Application.OpenedUrls);
				// Then the guest's own profile, which has no Facebook picture: the bot's picture is not kept.
				var pic = (UnityEngine.UI.Image)typeof(ProfileScreen).GetField("myImage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Quiz.instance.profileScreen);
				run.Player.RunUntil(() => pic.enabled, 5);
				var sari = pic.overrideSprite;
				run.Go("ProfileScreen/navBar/back/Button", "DailyLeaderBoardScreen");
				run.Go("DailyLeaderBoardScreen/navBar/back/Button", "MainMenu");
				run.Tap("MainMenu/profileButton");
				run.WaitFor("myNameText/Text \"" + Quiz.instance.playerData.Name + "\"");
				Assert.NotSame(sari, pic.overrideSprite);
			}
		}

		[Fact]
		public void EditedProfileIsSavedAndShown()
		{
			using (var run = new GameRun())
			{
				run.LoginAsGuest();
				run.Tap("MainMenu/profileButton");
				Settled(run, "editProfileButton");
				run.Tap("editProfileButton");
				run.Tap("FEMALE");
				// Day 31, then February of 1999: the day is cut to 28.
				foreach (var pick in new[] { "dateMenu|30", "monthMenu|1", "yearMenu|13", "countryMenu|2", "regionMenu|1" })
				{
					var p = pick.Split('|');
					run.Tap(Edit + p[0]);
					run.Wait(0.5);
					run.Tap(Edit + p[0] + "/pullDownList/pullDownScroll/PulldownSlot(Clone)[" + p[1] + "]");
				}
				Assert.Contains("dateMenu/selectedLabel/Text \"28\"", run.Show());
				run.Tap("SAVE");
				run.WaitFor("locationText/Text \"Singapore, East\"");
				Assert.Contains("myAgeText/Text \"" + (DateTime.Now.Year - 1999 - (DateTime.Now < new DateTime(DateTime.Now.Year, 2, 28) ? 1 : 0)) + "\"", run.Show());
				var core = run.Api("getNumber/2048/" + Quiz.instance.playerID)["core_player_data"];
				Assert.Equal("1999-2-28|female|sg|2002", (string)core["birthday"] + "|" + core["gender"] + "|" + core["country_code"] + "|" + core["region_code"]);
				// Only the country changed: the region the editor then shows is the one sent.
				run.Tap("editProfileButton");
				run.Tap(Edit + "countryMenu");
				run.Wait(0.5);
				run.Tap(Edit + "countryMenu/pullDownList/pullDownScroll/PulldownSlot(Clone)[1]");
				run.WaitFor("regionMenu/selectedLabel/Text \"Kuala Lumpur\"");
				run.Tap("SAVE");
				run.WaitFor("locationText/Text \"Malaysia, Kuala Lumpur\"");
				Assert.Equal("3001", (string)run.Api("getNumber/2048/" + Quiz.instance.playerID)["core_player_data"]["region_code"]);
			}
		}

		[Fact]
		public void CategoryLeaderboardWantsAFullProfileThenShowsPlayersAndAreas()
		{
			using (var run = new GameRun())
			{
				run.LoginAsGuest();
				Versus(run, "9001", "9003", 1);
				Versus(run, Quiz.instance.playerID, "9002", 1);
				run.Tap("MainMenu/profileButton");
				Settled(run, "leaderBtn");
				run.Tap(Fandom + "leaderBtn/Button");
				run.WaitFor("Complete your profile");
				run.Tap("EDIT");
				run.Tap("SAVE");
				run.Wait(1);
				run.Tap(Fandom + "leaderBtn/Button");
				run.WaitFor("screen: LeaderBoardScreen");
				run.WaitFor("Budi Bot");
				var shown = run.Show();
				int mine = run.Api("getLeaderBoard/player/" + Quiz.instance.playerID + "/movies/en/all")["me"]["rank"].GetValue<int>();
				Assert.Contains("Name/Text \"" + Quiz.instance.playerData.Name + "\"", shown);
				Assert.Contains("[" + (mine - 1) + "]/Rank/Text \"" + mine + "\"", shown);
				Assert.Contains("Lee Bot", shown);
				// Scope and tab switched back before the replies arrive: the late replies add no rows to the board shown.
				run.Player.Tap("localIndiBtn");
				run.Player.Tap("globalIndiBtn");
				run.Player.Tap("grupBtn");
				run.Player.Tap("indiBtn");
				run.Wait(1);
				Assert.Equal(shown.Split("/Name/Text").Length, run.Show().Split("/Name/Text").Length);
				run.Tap("grupBtn");
				run.WaitFor("Name/Text \"Singapore\"");
				shown = run.Show();
				Assert.Contains("Name/Text \"Indonesia\"", shown);
				// An area row shows its name, rank and points: no level, last login or challenge of a player row.
				Assert.DoesNotMatch("/(Level|LastLogin|battle)/", shown);
				run.Tap("localIndiBtn");
				run.WaitFor("Name/Text \"DKI Jakarta\"");
				run.Tap("indiBtn");
				run.WaitFor("Budi Bot");
				Assert.DoesNotContain("Lee Bot", run.Show());
				// The badges fail once: the popup's retry asks for them again and the row's profile opens.
				run.TapWhileBadgesFail(Board + "[0]/picture");
				run.WaitFor("Movies Fans");
			}
		}

		[Fact]
		public void DailyLeaderboardRanksByRegionAndShowsTheRowsNearMe()
		{
			using (var run = new GameRun())
			{
				// The local Facebook player lives in Singapore: the Indonesian board lists it after its rows.
				const string fb = "100000000000001";
				run.OtherPlayer(fb);
				run.Api("profileUpdateUrl/" + fb + "-device-" + fb, new { data = new { birthday = "1995-4-7", gender = "male", country = "sg", region = "2002" } });
				run.LoginWithFacebook();
				DailyScore(run, "9001", 30);
				DailyScore(run, "9003", 40);
				DailyScore(run, "9002", 25);
				DailyScore(run, Quiz.instance.playerID, 20);
				run.WaitFor("dailyReward/closeButton");
				run.Tap("dailyReward/closeButton");
				run.Tap("MainMenu/leaderboardButton");
				run.WaitFor("GLOBAL LEADERBOARD");
				Settled(run, Daily + "[3]/Name/Text \"Local Player\"");
				Assert.Contains(Daily + "[0]/Name/Text \"Lee Bot\"", run.Show());
				Assert.Contains(Daily + "[3]/Score/Text \"80\"", run.Show());
				// The rows near the 4th: the 2nd to the 4th, the player's own once.
				run.Tap("myRankBtn");
				Assert.Contains(Daily + "[2]/Name/Text \"Local Player\"", run.Show());
				Assert.DoesNotContain(Daily + "[3]", run.Show());
				Assert.Contains("myRankBtn/Button \"myRankBtn\" (disabled)", run.Show());
				run.Tap("topTenBtn");
				Assert.Contains("topTenBtn/Button \"topTenBtn\" (disabled)", run.Show());
				// Back to monthly before the all-time reply arrives: that reply adds no rows to the monthly board.
				run.Player.Tap("allTimeBtn");
				run.Player.Tap("monthlyBtn");
				run.Wait(1);
				Assert.Contains(Daily + "[3]/Name/Text \"Local Player\"", run.Show());
				Assert.DoesNotContain(Daily + "[4]", run.Show());
				run.Tap("allTimeBtn");
				Assert.Contains("monthlyBtn/Button \"monthlyBtn\"\n", run.Show());
				Settled(run, Daily + "[0]/Name/Text \"Lee Bot\"");
				run.Player.Key("Escape");
				Settled(run, "screen: MainMenu");
				run.Tap("MainMenu/dailyButton");
				Settled(run, "screen: PackageScreen");
				run.Tap("PackageScreen/indonesia");
				run.Wait(1);
				run.Tap("PackageScreen/leaderboardButton");
				run.WaitFor("INDONESIAN LEADERBOARD");
				Settled(run, Daily + "[2]/Name/Text \"Local Player\"");
				Assert.DoesNotContain("Lee Bot", run.Show());
				run.Tap("myRankBtn");
				Assert.Contains("Local Player", run.Show());
				run.Tap("topTenBtn");
				Assert.Contains(Daily + "[0]/Name/Text \"Budi Bot\"", run.Show());
				// J12: a row's battle challenges its player; the board has no category, so the server picks one.
				run.Tap(Daily + "[0]/battle/Button");
				run.WaitFor("rivalName/Text \"Budi Bot\"");
				Assert.Equal("9001", (string)run.Api("waitingListUrl/" + Quiz.instance.playerID)["match"][0]["match_opponent"]);
			}
		}
	}
}
