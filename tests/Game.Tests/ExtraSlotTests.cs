/*
 * Fills a Facebook player's three match slots with matches against bot ids, then checks that an
 * empty slot offers one more slot for 50 coins or for a video. Each unlock is checked on screen
 * and through the server API. A coin purchase takes 520 down to 470, and later 420, and records a
 * SLOT app event. A video unlock raises the server's slot count and leaves the coins alone.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ExtraSlotTests
	{
		[Fact]
		public void FullSlotsOfferAnExtraSlotForCoinsOrAVideo()
		{
			using (var run = new GameRun())
			{
				run.LoginWithFacebook();
				string me = Quiz.instance.playerID;
				// Three waiting matches use up every slot, so tapping an empty one brings up the
				// purchase popup instead of the category list.
				foreach (var bot in new[] { "9001", "9002", "9003" }) run.Api("createMatchUrl/" + me + "/" + bot + "/movies/en");
				run.Tap("MainMenu/versusButton");
				run.WaitFor("activeSlot/Text \"0\"");
				run.Wait(1);
				run.Tap("emptySlot");
				run.WaitFor("Get 1 extra match slot for 50 coins");
				run.Tap("moreSlotPopUp/buyWithCoin");
				run.WaitFor("screen: CategoryScreen");
				run.WaitFor("coinButton \"470\"");
				// The server's balance must match the one on screen: 470 is the start of 520 less
				// the 50-coin price.
				Assert.Equal(470, (int)run.Api("getNumber/3/" + me)["coin"]);
				// The purchase's event carries the time it took, a positive number of seconds.
				var buy = Facebook.Unity.FB.StandIn.AppEvents.Last(e => (string)e["event"] == "SLOT");
				Assert.Equal("UNLOCK_SLOT_BUY", ((System.Collections.Generic.Dictionary<string, object>)buy["parameters"])["Action"]);
				Assert.True((float)buy["value"] > 0, "elapsed " + buy["value"]);

				// A fourth match fills the slot just bought, so the next empty-slot tap offers the
				// popup again.
				run.Api("createMatchUrl/" + me + "/9001/music/en");
				run.Wait(1);
				run.Tap("CategoryScreen/navBar/back/Button");
				run.WaitFor("activeSlot/Text \"0\"");
				run.Wait(1);
				run.Tap("emptySlot");
				run.Tap("moreSlotPopUp/watchVideoButton/Button");
				run.WaitFor("screen: CategoryScreen");
				// The video unlock counts as one extra slot on the server and costs no coins.
				Assert.Equal(1, (int)run.Api("waitingListUrl/" + me)["slot"]);
				Assert.Equal(470, (int)run.Api("getNumber/3/" + me)["coin"]);

				run.Wait(1);
				run.Tap("CategoryScreen/navBar/back/Button");
				run.WaitFor("activeSlot/Text \"1\"");
				// Back on the home screen, the temporary slot offers the same two ways in. The
				// coin one moves the count from 1 to 2 and the balance from 470 to 420, and the
				// video one moves the count to 3.
				Assert.Contains("temporarySlot0/buyText/Text \"BUY FOR 50 COINS\"", run.Show());
				run.Tap("temporarySlot0/buyWithCoin");
				run.WaitFor("activeSlot/Text \"2\"");
				Assert.Contains("coinButton \"420\"", run.Show());
				run.Tap("temporarySlot0/watchVideo");
				run.WaitFor("activeSlot/Text \"3\"");
				Assert.Equal(3, (int)run.Api("waitingListUrl/" + me)["slot"]);
				// The video's callbacks all had a receiver: nothing went to the game's error log.
				Assert.DoesNotContain(run.Server.Logs, l => l.Contains("no receiver"));
			}
		}
	}
}
