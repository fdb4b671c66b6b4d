// Jobs 23-27: profiles, profile edit and leaderboards.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	public class ProfileTests
	{
		readonly ITestOutputHelper o;
		public ProfileTests(ITestOutputHelper o) { this.o = o; }

		// A request in the game's protocol to the server stand-in (GET, or POST with an encrypted body).
		static JsonNode Api(GameRun run, string path, object body = null)
		{
			using (var http = new HttpClient())
			{
				var url = run.Server.Url + "api/" + path;
				var reply = body == null ? http.GetStringAsync(url).Result
					: http.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string> { { "request", GameServer.Server.Seal(body) } })).Result.Content.ReadAsStringAsync().Result;
				return GameServer.Server.Open(reply);
			}
		}

		// Plays a versus match for `who` (a player id) against `rival` in a category; bots play their turns at once.
		static void Versus(GameRun run, string who, string rival, string cat, bool right)
		{
			var m = Api(run, "createMatchUrl/" + who + "/" + rival + "/" + cat + "/en");
			var qs = m["questions"].AsArray();
			var data = new Dictionary<string, object>();
			for (int i = 0; i < 3; i++)
				data[(i + 1).ToString()] = new Dictionary<string, object> { { "id", (string)qs[i]["quest_id"] }, { "answer", right ? (string)qs[i]["quest_answer"] : "x" }, { "score", 20 }, { "duration", 5000 } };
			Api(run, "submitAnswerUrl/" + who + "/" + (string)m["match_id"], new Dictionary<string, object> { { "data", data } });
		}

		// Plays the daily package D1 for `who`, each right answer scoring `score`.
		static void Daily(GameRun run, string who, int score)
		{
			var m = Api(run, "createDailyMatch/" + who + "/D1");
			var data = new Dictionary<string, object>();
			foreach (var q in m["questions"].AsArray())
				data[(data.Count + 1).ToString()] = new Dictionary<string, object> { { "id", (string)q["quest_id"] }, { "answer", (string)q["quest_answer"] }, { "score", score }, { "duration", 5000 } };
			Api(run, "submitDailyMatchAnswer/" + who + "/" + (string)m["match_id"], new Dictionary<string, object> { { "data", data } });
		}

		[Fact]
		public void ExploreDaily()
		{
			using (var run = new GameRun())
			{
				run.WaitFor("PLAY AS GUEST");
				run.Tap("Canvas/Quiz/TitleScreen/loginButtons/Guest");
				run.WaitFor("screen: MainMenu");
				var me = Quiz.instance.playerID;
				Daily(run, "9001", 10);
				Daily(run, "9003", 30);
				Daily(run, me, 20);
				run.Wait(1);
				run.Tap("MainMenu.OpenLeaderboard");
				run.Wait(2);
				o.WriteLine(run.Show());
				run.Tap("DailyLeaderBoardScreen.ShowMyRank");
				run.Wait(1);
				o.WriteLine(run.Show());
				run.Tap("DailyLeaderBoardScreen.ShowLocal");
				run.Wait(1);
				o.WriteLine(run.Show());
				run.Tap("Canvas/Quiz/DailyLeaderBoardScreen/scroll/viewport/leaderBoardGroup/DailyLeaderBoardSlot(Clone)[0]/picture");
				run.Wait(2);
				o.WriteLine(run.Show());
			}
		}

		[Fact]
		public void Explore()
		{
			using (var run = new GameRun())
			{
				run.WaitFor("PLAY AS GUEST");
				run.Tap("Canvas/Quiz/TitleScreen/loginButtons/Guest");
				run.WaitFor("screen: MainMenu");
				var me = Quiz.instance.playerID;
				Versus(run, "9001", "9002", "movies", true);
				Versus(run, me, "9003", "movies", true);
				run.Wait(1);
				o.WriteLine(run.Show());
				run.Tap("MainMenu.OpenProfile");
				run.Wait(3);
				run.Tap("Canvas/Quiz/ProfileScreen/fandomGroup/VerticalLayoutGroup/FandomSlot(Clone)/leaderBtn");
				run.Wait(1);
				o.WriteLine(run.Show());
				run.Tap("Canvas/Quiz/PopUp/screenButton/dialog/rightButton");
				run.Wait(1);
				const string E = "Canvas/Quiz/editProfile/";
				run.Tap("FEMALE");
				run.Tap(E + "dateMenu");
				run.Tap(E + "dateMenu/pullDownList/pullDownScroll/PulldownSlot(Clone)[30]");
				run.Tap(E + "monthMenu");
				run.Tap(E + "monthMenu/pullDownList/pullDownScroll/PulldownSlot(Clone)[1]");
				run.Tap(E + "yearMenu");
				o.WriteLine(run.Show());
				run.Tap(E + "yearMenu/pullDownList/pullDownScroll/PulldownSlot(Clone)[13]");
				run.Tap(E + "countryMenu");
				run.Tap(E + "countryMenu/pullDownList/pullDownScroll/PulldownSlot(Clone)[2]");
				run.Wait(1);
				run.Tap(E + "regionMenu");
				o.WriteLine(run.Show());
				run.Tap(E + "regionMenu/pullDownList/pullDownScroll/PulldownSlot(Clone)[1]");
				run.Tap("SAVE");
				run.Wait(2);
				o.WriteLine(run.Show());
				run.Tap("Canvas/Quiz/ProfileScreen/fandomGroup/VerticalLayoutGroup/FandomSlot(Clone)/leaderBtn");
				run.Wait(3);
				o.WriteLine(run.Show());
			}
		}
	}
}
