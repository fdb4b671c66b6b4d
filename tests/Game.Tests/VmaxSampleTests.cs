/*
 * Runs the VMAX sample scene in the engine host and checks its ad and virtual-currency callbacks
 * by collecting every log message. The wallet steps parse the current balance from the log, then
 * expect each award or spend to show up as an exact change from it.
 */
using System.Collections.Generic;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class VmaxSampleTests
	{
		[Fact]
		public void SampleScreenLoadsShowsAdsAndKeepsTheWalletFromItsInput()
		{
			var log = new List<string>();
			// Every message is recorded; the handler is removed in finally so later tests do not
			// add to this list.
			Application.LogCallback keep = (m, s, t) => log.Add(m);
			Application.logMessageReceived += keep;
			try
			{
				// A fresh temporary data directory per run keeps saved state from carrying over.
				var p = Player.Start(null, Path.Combine(Path.GetTempPath(), "vmax-test-" + System.Guid.NewGuid().ToString("N")), null, "AndroidVMAXUnitySampleApp");
				p.RunFor(0.2);
				p.Tap("Load Ad");
				p.RunFor(0.2);
				// Loading before a zone id is typed must fail.
				Assert.Contains("didFailedToLoadAd requestCode : 1", log);
				p.Type("1", "zone-1");
				p.Tap("2 1");
				p.RunFor(0.2);
				p.Tap("Cache Ad");
				p.RunFor(0.2);
				p.Tap("Show Ad");
				p.RunFor(0.2);
				Assert.Contains("Full screen ad cached called requestCode : 1", log);
				Assert.Contains("willDismissOverlay", log);
				p.Tap("0 2");
				p.RunFor(0.1);
				p.Tap("Load Ad");
				p.RunFor(0.2);
				Assert.Contains("adViewDidLoadAd requestCode : 1", log);
				p.Tap("0 3");
				p.RunFor(0.1);
				p.Type("1", "zone-3");
				p.RunFor(0.1);
				p.Tap("Cache Ad");
				p.RunFor(0.2);
				Assert.Contains("adViewDidCacheAd requestCode = {\"requestCode\":1}", log);
				p.Tap("0 1");
				p.RunFor(0.1);

				p.Tap("Get Total Virtual Currency");
				p.RunFor(0.2);
				// The starting balance is the number after ": " in the latest
				// onUpdateVirtualCurrency message.
				int start = int.Parse(log.FindLast(m => m.StartsWith("onUpdateVirtualCurrency")).Split(": ")[1]);
				p.Tap("Reward Video");
				p.RunFor(0.2);
				Assert.Contains("onRewardVideoCompleted : 1", log);
				p.Type("11", "7");
				p.RunFor(0.1);
				p.Tap("Award Virtual Currency");
				p.RunFor(0.2);
				p.Tap("Spend Virtual Currency");
				p.RunFor(0.2);
				// The video adds 1 and the award adds 7, giving start + 8; spending the same 7
				// then leaves start + 1.
				Assert.Equal("onUpdateVirtualCurrency Called : " + (start + 8), log[log.FindLastIndex(m => m.StartsWith("onUpdate")) - 1]);
				Assert.Equal("onUpdateVirtualCurrency Called : " + (start + 1), log.FindLast(m => m.StartsWith("onUpdate")));
				p.Type("11", "50");
				p.RunFor(0.1);
				p.Tap("Spend Virtual Currency");
				p.RunFor(0.2);
				// Spending 50 must fail while the balance stays at start + 1, so the test assumes
				// start + 1 is below 50.
				Assert.Equal("onUpdateFailedVirtualCurrency Called : Not enough Gold Coins: " + (start + 1), log.FindLast(m => m.StartsWith("onUpdate")));
			}
			finally
			{
				Application.logMessageReceived -= keep;
				// Resets the engine loop so the next test starts without this player's state.
				EngineLoop.Reset();
			}
		}
	}
}
