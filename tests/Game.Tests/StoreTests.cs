/*
 * Checks the in-game store through a scripted GameRun, reading coin and gem totals from the text
 * that run.Show() prints for the navbar buttons. Each test opens the store from a fresh logged-in
 * run, then compares totals before and after a purchase, trade or video.
 */
using System.Text.RegularExpressions;
using OnePF;
using Xunit;

namespace Game.Tests
{
	public class StoreTests
	{
		const string Store = "Canvas/Quiz/StoreScreen/", Coins = Store + "navbar/coinButton", Gems = Store + "navbar/gemsButton";

		/// <summary>
		/// Pulls the quoted digits after the named button in the shown screen; if the button or its
		/// number is absent the group is empty and int.Parse throws.
		/// </summary>
		static int Count(GameRun run, string button) => int.Parse(Regex.Match(run.Show(), "button " + Regex.Escape(button) + " \"(\\d+)\"").Groups[1].Value);

		// Logs in with Facebook (its welcome gift claimed first), closes the daily reward and opens the store from the navbar's coin counter.
		static GameRun OpenStore()
		{
			var run = new GameRun();
			run.WelcomeGiftClaimed();
			run.LoginWithFacebook();
			run.WaitFor("dailyReward/closeButton");
			run.Tap("dailyReward/closeButton");
			run.Tap("Canvas/Quiz/MainMenu/navBar/coinButton");
			// A store price label appearing is taken as the sign the store screen has loaded.
			run.WaitFor("priceText/Text \"Rp 59.000\"");
			return run;
		}

		[Fact]
		public void GemsBoughtWithMoneyFailUnpaidAndArriveOncePaidAndVerified()
		{
			using (var run = OpenStore())
			{
				// The store opens with the gems tab already selected, shown as its disabled
				// button.
				Assert.Contains("gemsButton \"GEMS\" (disabled)", run.Show());
				run.Tap(Store + "coinsButton");
				Assert.Contains("coinsButton \"COINS\" (disabled)", run.Show());
				Assert.Contains("gems/CoinShopSlot(Clone)[0] \"10 Gems\"", run.Show());
				int gems = Count(run, Gems);
				run.Tap(Store + "gems/CoinShopSlot(Clone)[0]");
				// With no paid result the purchase must leave the gem total unchanged and show no
				// popup.
				run.Wait(1);
				Assert.Equal(gems, Count(run, Gems));
				Assert.DoesNotContain("PopUp/screenButton", run.Show());

				// From here the test payment succeeds, so slot [1] must add 50 gems.
				OpenIAB.TestPaid = true;
				run.Tap(Store + "gems/CoinShopSlot(Clone)[1]");
				run.WaitFor("gemsButton \"" + (gems + 50) + "\"");
			}
		}

		[Fact]
		public void GemsTradeForCoinsUntilTooFewAndAVideoEarnsCoins()
		{
			using (var run = OpenStore())
			{
				int coins = Count(run, Coins), gems = Count(run, Gems);
				run.Tap(Store + "coins/CoinShopSlot(Clone)[0]");
				run.WaitFor("Trade 5 gems for 100 coins?");
				run.Tap("YES");
				run.WaitFor("coinButton \"" + (coins + 100) + "\"");
				Assert.Contains("gemsButton \"" + (gems - 5) + "\"", run.Show());
				// Slot [1] needs 20 gems; the test relies on the gems left after the trade being
				// fewer.
				run.Tap(Store + "coins/CoinShopSlot(Clone)[1]");
				run.WaitFor("Not enough gems. You need 20 gems.");
				run.Tap("OK");
				run.Tap(Store + "coins/CoinShopSlot(Clone)[2]");
				// Slot [2] pays 20 coins, so the total reaches the start plus 100 plus 20.
				run.WaitFor("coinButton \"" + (coins + 120) + "\"");
			}
		}
	}
}
