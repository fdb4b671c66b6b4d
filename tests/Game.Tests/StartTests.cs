/*
 * Starts the game and checks its first screens. A plain start reaches the title with both login
 * buttons and an fps display, even when the Facebook SDK is already initialized. Back on the title
 * asks before quitting. A higher server version stops the game at the update popup. With no
 * server, RETRY appears, and it succeeds once a server listens.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartReachesTheTitleScreenWithItsLoginButtons()
		{
			using (var run = new GameRun())
			{
				run.WaitFor("screen: TitleScreen");
				run.WaitFor("LOG IN WITH FACEBOOK");
				Assert.Contains("PLAY AS GUEST", run.Show());
				Assert.Contains("fps", run.Show());
			}
		}

		[Fact]
		public void StartEndsWhenTheFacebookSdkIsAlreadyInitialized()
		{
			using (var run = new GameRun())
			{
				// FB.Init is called before the game's own start is done, and the start must still
				// reach the login buttons.
				Facebook.Unity.FB.Init();
				run.WaitFor("LOG IN WITH FACEBOOK");
			}
		}

		[Fact]
		public void BackButtonOnTheTitleScreenAsksToQuitAndQuits()
		{
			using (var run = new GameRun())
			{
				run.WaitFor("LOG IN WITH FACEBOOK");
				run.Player.Key("Escape");
				run.WaitFor("Quit the game?");
				// Quit stays false until YES is tapped.
				Assert.False(run.Player.Quit);
				run.Tap("YES");
				Assert.True(run.Player.Quit);
			}
		}
	

		[Fact]
		public void HigherServerVersionShowsTheUpdatePopupAndStops()
		{
			var data = JsonNode.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "serverdata.json")));
			// The server reports one version above Config.version. The game must stop at UPDATE
			// and never show the login buttons.
			data["version"] = int.Parse(Config.version) + 1;
			var file = Path.GetTempFileName();
			File.WriteAllText(file, data.ToJsonString());
			using (var run = new GameRun(server: GameServer.Server.Start(0, file)))
			{
				run.WaitFor("UPDATE");
				run.Wait(2);
				Assert.DoesNotContain("LOG IN WITH FACEBOOK", run.Show());
			}
		}

		[Fact]
		public void NoServerShowsNoConnectionAndRetryGoesOnOnceItAnswers()
		{
			// Binding to port 0 and stopping again gives a free port with nothing listening on it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			// A fresh temp data folder means no saved login or cache is used.
			var player = Host.Player.Start(null, Path.Combine(Path.GetTempPath(), "quiz-test-" + System.Guid.NewGuid().ToString("N")), "http://127.0.0.1:" + port + "/");
			Assert.True(player.RunUntil(() => player.Show().Contains("RETRY"), 15), player.Show());
			// The server starts on that same port, so the RETRY tap reaches it.
			var server = GameServer.Server.Start(port);
			try
			{
				player.Tap("RETRY");
				Assert.True(player.RunUntil(() => player.Show().Contains("LOG IN WITH FACEBOOK"), 15), player.Show());
			}
			finally { EngineLoop.Reset(); server.Stop(); }
		}
	}
}
