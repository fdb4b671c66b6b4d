// Test helper: the server stand-in on a free loopback port and the game scene built as the host builds it.
using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	public sealed class GameRun : IDisposable
	{
		public readonly GameServer.Server Server;
		public Player Player { get; private set; }
		public readonly string DataFolder;

		public GameRun(string dataFolder = null, GameServer.Server server = null)
		{
			Server = server ?? GameServer.Server.Start(0);
			DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "quiz-test-" + Guid.NewGuid().ToString("N"));
			Player = Player.Start(null, DataFolder, Server.Url);
		}

		// Closes the game and starts it again on the same data folder and server: this install's next start.
		public void Restart() { Player = Player.Start(null, DataFolder, Server.Url); }

		public string Show() { return Player.Show(); }

		public void Wait(double seconds) { Player.RunFor(seconds); }

		// Runs frames until the screen shows the text; fails with what it shows.
		public void WaitFor(string text, double seconds = 15)
		{
			string shown = null;
			if (!Player.RunUntil(() => (shown = Show()).Contains(text), seconds))
				Assert.Fail("'" + text + "' not shown; screen:\n" + Show());
		}

		public void Tap(string what) { Player.Tap(what); Player.RunFor(0.1); }

		// Taps once nothing is busy, then waits until the screen shows and its change has ended.
		public void Go(string what, string screen)
		{
			Player.RunUntil(() => !Quiz.busy, 15);
			Tap(what);
			if (!Player.RunUntil(() => Player.CurrentScreen == screen && !Quiz.inTransition, 15))
				Assert.Fail(screen + " not shown; screen:\n" + Show());
		}

		// Logs in with Facebook and challenges a random opponent (a bot) in the first category; returns on Landing with Play enabled.
		public void StartRandomMatch()
		{
			LoginWithFacebook();
			if (Player.RunUntil(() => Show().Contains("DailyRewardSlot"), 3)) Tap("DailyLogin.Close"); // it would hold back every other popup
			Go("MainMenu.PlayMultiplayer", "HomeScreen");
			Go("HomeScreen.StartGame", "CategoryScreen");
			WaitFor("CategorySlot(Clone)[0]");
			Wait(0.5); // a slot's tap is wired in its Start, a frame after it shows
			Go("CategorySlot(Clone)[0]", "PrepScreen");
			Go("PrepScreen.RandomRival", "LandingScreen");
			WaitFor("/playBtn \"playBtn\"\n", 30);
		}

		// Logs in from the title screen's buttons; returns once the main menu shows (its screen change ended).
		public void LoginAsGuest() { Login("PLAY AS GUEST"); }
		public void LoginWithFacebook() { Login("LOG IN WITH FACEBOOK"); }

		void Login(string button)
		{
			WaitFor(button);
			Tap(button);
			if (!Player.RunUntil(() => Player.CurrentScreen == "MainMenu" && !Quiz.inTransition, 15))
				Assert.Fail("main menu not shown; screen:\n" + Show());
		}

		public void Dispose()
		{
			EngineLoop.Reset();
			Server.Stop();
		}
	}
}
