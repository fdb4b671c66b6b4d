/*
 * Drives whole sessions through the login paths and checks what each one leaves on screen and in
 * Quiz.instance. A guest can be upgraded to Facebook from the profile or from a feature that asks
 * for login, and keeps the same player id. Saved logins resume on Restart. The main menu shows the
 * server's counts and falls back to cached data when an update fails. The daily reward shows once
 * a day. Settings switch language, sound and links and keep mute across a restart. Logging out
 * clears the player and stays logged out.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// J1-J4, J30, J31: logging in, resuming, the main menu's status, the daily reward, settings, logging out.
	public class LoginTests
	{
		[Fact]
		public void FacebookLoginUpgradesAGuestAndFollowsALoginPrompt()
		{
			using (var run = new GameRun())
			{
				run.LoginAsGuest();
				// The guest's id must survive the upgrade, as checked after the Facebook name
				// appears.
				var id = Quiz.instance.playerID;
				run.WaitFor("guestNameText \"Guest " + id + "\"");
				run.Tap("profile/loginBtn");
				run.WaitFor("myNameText \"Local Player\"");
				Assert.Equal(id, Quiz.instance.playerID);
				Assert.DoesNotContain("guestNameText", run.Show());
			}
			using (var run = new GameRun())
			{
				run.LoginAsGuest();
				// Solo play needs Facebook, so a guest gets the login prompt, and logging in there
				// goes straight on to the solo screen.
				run.Tap("MainMenu/soloButton");
				run.WaitFor("Log in with Facebook to use this feature.");
				run.Tap("LOG IN");
				run.WaitFor("screen: SoloPackageScreen");
				Assert.False(Quiz.instance.isGuest);
			}
			using (var run = new GameRun())
			{
				run.LoginAsGuest();
				// The inbox prompt works the same way. Once the inbox is closed, the menu shows
				// the Facebook name and no login buttons.
				run.Tap("Canvas/Quiz/MainMenu/inboxButton");
				run.WaitFor("Log in with Facebook to use this feature.");
				run.Tap("LOG IN");
				run.WaitFor("Canvas/Quiz/inbox/close");
				run.Tap("Canvas/Quiz/inbox/close");
				run.WaitFor("myNameText \"Local Player\"");
				Assert.DoesNotContain("LOG IN WITH FACEBOOK", run.Show());
			}
		}

		[Fact]
		public void FailedProfileRequestClosesOnCloseAndLeavesTheLoginButtons()
		{
			using (var run = new GameRun())
			{
				run.WaitFor("LOG IN WITH FACEBOOK");
				// The tap goes straight to the player once the game is idle, so the logout below
				// lands between the login and the profile request.
				run.Player.RunUntil(() => !Quiz.busy, 5);
				run.Player.Tap("LOG IN WITH FACEBOOK");
				Facebook.Unity.FB.LogOut(); // the session ends before the profile request: it fails
				run.WaitFor("An active access token must be used");
				// Closing the error dialog must remove its message and bring the title screen's
				// login buttons back.
				run.Tap("screenButton/dialog/leftButton");
				run.Wait(0.5);
				Assert.DoesNotContain("An active access token must be used", run.Show());
				Assert.Contains("LOG IN WITH FACEBOOK", run.Show());
			}
		}

		[Fact]
		public void GuestAndFacebookLoginsResumeOnTheNextStart()
		{
			using (var run = new GameRun())
			{
				run.LoginAsGuest();
				var id = Quiz.instance.playerID;
				// Restart starts the game again on the same data, so the guest name shown must
				// carry the id saved before.
				run.Restart();
				run.WaitFor("guestNameText \"Guest " + id + "\"");
				Assert.DoesNotContain("PLAY AS GUEST", run.Show());
			}
			using (var run = new GameRun())
			{
				run.LoginWithFacebook();
				run.Restart();
				run.WaitFor("myNameText \"Local Player\"");
				Assert.DoesNotContain("PLAY AS GUEST", run.Show());
			}
		}

		[Fact]
		public void MainMenuShowsTheCountsTheServerHolds()
		{
			using (var run = new GameRun())
			{
				run.LoginWithFacebook();
				run.WaitFor("dailyReward/closeButton");
				run.Tap("dailyReward/closeButton");
				// A new Facebook player starts with 520 coins, 20 gems and no badges, and has a
				// six-character title of capitals and digits.
				Assert.Contains("coinButton \"520\"", run.Show());
				Assert.Contains("gemsButton \"20\"", run.Show());
				Assert.Contains("\"0 BADGES\"", run.Show());
				Assert.Matches("myTitleText \"[A-Z0-9]{6}\"", run.Show());
				// Gifts claimed from their pushes (welcome and one sent now) and a match started on another
				// device that waits for this player's turn: the menu counts them when the app comes back.
				run.Server.SendGift(Quiz.instance.playerID, "REFERRAL");
				// The match is created with this device's id as the player, so it counts as
				// started on another device.
				run.Api("createMatchUrl/" + ConnectionManager.instance.deviceID + "/9001/movies/en");
				run.Wait(3);
				// OnApplicationPause(false) is the message Unity sends when the app comes back to
				// the foreground.
				EngineLoop.Broadcast("OnApplicationPause", false);
				// Two inbox items are the welcome gift and the REFERRAL gift sent above.
				run.WaitFor("inboxNumber/Text \"2\"");
				run.WaitFor("versusNumber \"1\"");
			}
		}

		[Fact]
		public void MainMenuGoesOnFromTheCachedDataWhenTheUpdateFails()
		{
			using (var run = new GameRun())
			{
				// With getNumber down, the daily reward popup must still come up from the data
				// already held.
				run.Server.Down.Add("getNumber");
				run.LoginWithFacebook();
				run.WaitFor("day/Text \"DAY 7\"");
			}
		}

		[Fact]
		public void DailyRewardPopupShowsOncePerDayAndCloses()
		{
			using (var run = new GameRun())
			{
				run.LoginWithFacebook();
				run.WaitFor("day/Text \"DAY 7\"");
				Assert.Contains("coinButton \"520\"", run.Show());
				// The fourth reward slot of the popup reads 1.
				Assert.Contains("DailyRewardSlot(Clone)[3]/text/Text \"1\"", run.Show());
				run.Tap("dailyReward/closeButton");
				Assert.DoesNotContain("DAY 1", run.Show());
				// A restart on the same day must show no popup and must not add the reward again,
				// so the coins stay at 520.
				run.Restart();
				run.WaitFor("myNameText \"Local Player\"");
				run.Wait(1);
				Assert.DoesNotContain("DAY 1", run.Show());
				Assert.Contains("coinButton \"520\"", run.Show());
			}
		}

		[Fact]
		public void SettingsSwitchLanguageAndSoundAndOpenLinks()
		{
			using (var run = new GameRun())
			{
				run.LoginAsGuest();
				var audio = SoundManager.instance.GetComponent<AudioSource>();
				// The first pass picks Bahasa Indonesia and expects its quit prompt. The second
				// pass goes back to English. SOUND is tapped once per pass, so it mutes and then
				// unmutes.
				foreach (var quit in new[] { "Keluar dari permainan?", "Quit the game?" })
				{
					run.Tap("MainMenu/navBar/settings");
					run.WaitFor("BAHASA INDONESIA");
					run.Wait(0.5);
					run.Tap(quit == "Quit the game?" ? "ENGLISH" : "BAHASA INDONESIA");
					// Counts the clicks played so far, to compare with the count after SOUND and
					// WEBSITE.
					int played = audio.Played.Count;
					run.Tap("SOUND");
					run.Tap("WEBSITE");
					// Muted, the taps after SOUND make no click; unmuted again, they do.
					Assert.Equal(quit == "Quit the game?", audio.Played.Count > played + 1);
					run.Tap("SettingScreen/close");
					run.Wait(1);
					// Escape on the main menu asks to quit in the language just chosen.
					run.Player.Key("Escape");
					run.WaitFor(quit);
					run.Tap("screenButton/dialog/rightButton");
				}
				// WEBSITE was tapped once per pass, so the same link was opened twice.
				Assert.Equal(new[] { "http://superfan.welrorix.com/", "http://superfan.welrorix.com/" }, Application.OpenedUrls);
				// Muted, then the next start: the screen opens with the OFF label lit, as its toggle shows.
				run.Tap("MainMenu/navBar/settings");
				run.WaitFor("BAHASA INDONESIA");
				// After mute and unmute in the loop, this third SOUND tap leaves the game muted
				// before the restart.
				run.Tap("SOUND");
				run.Restart();
				run.WaitFor("MainMenu/navBar/settings");
				run.Tap("MainMenu/navBar/settings");
				run.WaitFor("BAHASA INDONESIA");
				// The ON and OFF labels are private fields of SettingScreen, read by reflection.
				// White marks the lit one.
				var labels = typeof(SettingScreen).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				Assert.True(((UnityEngine.UI.Text)labels.First(f => f.Name == "soundOffText").GetValue(Quiz.instance.settingScreen)).color == Color.white);
				Assert.False(((UnityEngine.UI.Text)labels.First(f => f.Name == "soundOnText").GetValue(Quiz.instance.settingScreen)).color == Color.white);
			}
		}

		[Fact]
		public void LogOutReturnsToTheTitleScreenAndStaysOut()
		{
			using (var run = new GameRun())
			{
				run.LoginWithFacebook();
				run.WaitFor("dailyReward/closeButton");
				run.Tap("dailyReward/closeButton");
				run.Tap("MainMenu/navBar/settings");
				run.WaitFor("LOG OUT");
				run.Wait(0.5);
				run.Tap("LOG OUT");
				run.WaitFor("PLAY AS GUEST");
				// Logging out must return to the title screen and clear the player id.
				Assert.Equal("TitleScreen", run.Player.CurrentScreen);
				Assert.Null(Quiz.instance.playerID);
				// After a restart there is no saved login to resume, so the title screen stays.
				run.Restart();
				run.WaitFor("LOG IN WITH FACEBOOK");
				run.Wait(1);
				Assert.Equal("TitleScreen", run.Player.CurrentScreen);
			}
		}
	}
}
