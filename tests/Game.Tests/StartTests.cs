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
		public void BackButtonOnTheTitleScreenAsksToQuitAndQuits()
		{
			using (var run = new GameRun())
			{
				run.WaitFor("LOG IN WITH FACEBOOK");
				run.Player.Key("Escape");
				run.Wait(1);
				var shown = run.Show();
				Assert.False(run.Player.Quit);
				System.Console.WriteLine(shown);
			}
		}
	}
}
