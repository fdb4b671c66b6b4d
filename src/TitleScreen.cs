using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Data;
using Facebook.Unity;
using UnityEngine;
using Utility;

// The login screen after the splash: log in with Facebook or play as a guest. A player still logged
// in (Facebook, or a guest with a kept guest code) is resumed without the buttons. After a login the
// daily login reward is fetched for the main menu, which comes next.
[AddComponentMenu("Core/Title Screen")]
public class TitleScreen : BaseScreen
{
	// Holds the "log in with Facebook" and "play as guest" buttons (LoginFacebook, PlayAsGuest).
	[SerializeField] GameObject loginButtons;

	// True while a kept login is being resumed without the buttons.
	bool resuming;

	public override void OnPreEnterCamera()
	{
		base.OnPreEnterCamera();
		resuming = false;
		loginButtons.SetActive(false);
	}

	public override void OnEnterCameraEnd()
	{
		base.OnEnterCameraEnd();
		StartCoroutine(Resume());
	}

	IEnumerator Resume()
	{
		// The start-up steps (push registration, version check, Facebook) come first.
		do yield return null; while (Quiz.instance.IsInitialLoading);
		resuming = true;
		if (FB.IsLoggedIn)
			LoginFacebook();
		else if (PlayerPrefs.GetInt("LoginGuest", 0) == 1 && !string.IsNullOrEmpty(PlayerPrefs.GetString("guestCode", string.Empty)))
			PlayAsGuest();
		else
			ShowLoginButtons();
	}

	void Update()
	{
		// A resumed login that failed and whose message was closed leaves the choice to the player.
		if (resuming && !Quiz.instance.signedIn && !Quiz.busy && !ConnectionManager.instance.popupIsVisible)
			ShowLoginButtons();
		// The back key asks whether to quit, as on the main menu.
		if (Input.GetKeyDown(KeyCode.Escape) && !Quiz.inTransition && !ConnectionManager.instance.popupIsVisible)
			ConnectionManager.instance.ShowPopUp("quityesno".L(), null, ConnectionManager.instance.ClosePopUp, "no".L(), Application.Quit, "yes".L());
	}

	// Also called when the server no longer knows the guest (status 420): back to this screen and its buttons.
	public void ShowLoginButtons()
	{
		resuming = false;
		Quiz.instance.signedIn = false;
		if (Quiz.instance.currScreen != this)
		{
			Quiz.instance.isGuest = false;
			Quiz.instance.playerID = null;
			Quiz.instance.StartCoroutine(Go(this));
			return;
		}
		loginButtons.SetActive(true);
	}

	// Taps are taken only while no message or loading popup covers the buttons.
	public void LoginFacebook()
	{
		if (ConnectionManager.instance.popupIsVisible) return;
		var fb = Quiz.instance.GetComponent<FBHelper>();
		fb.onLoggedIn = OnLoggedIn;
		fb.LoginFacebook();
	}

	public void PlayAsGuest()
	{
		if (!ConnectionManager.instance.popupIsVisible) GuestSignIn();
	}

	void GuestSignIn()
	{
		ConnectionManager.instance.GuestSignIn(OnGuestSignIn, error =>
			ConnectionManager.instance.ShowPopUp(error, null, GuestSignIn, "RetryButton".L(), ConnectionManager.instance.ClosePopUp, "CloseButton".L()));
	}

	// The answer is the player's data plus "guest_code", the token that resumes this guest next time.
	void OnGuestSignIn(string res)
	{
		var json = res.jsonDecode();
		Quiz.instance.playerData = new PlayerData(json);
		Quiz.instance.isGuest = true;
		Quiz.instance.playerID = Quiz.instance.playerData.PlayerId;
		Quiz.instance.signedIn = true;
		PlayerPrefs.SetString("guestCode", json.Field<string>("guest_code"));
		PlayerPrefs.SetInt("LoginGuest", 1);
		// A later Facebook login names this guest, so the server can carry it over.
		PlayerPrefs.SetString("guestID", Quiz.instance.playerID);
		StringCache.Save("playerData", res);
		PlayerPrefs.Save();
		OnLoggedIn();
	}

	void OnLoggedIn()
	{
		resuming = false;
		loginButtons.SetActive(false);
		// Guests get no daily reward; others ask once a day (until nextDailyLoginCheck).
		DateTime next;
		if (Quiz.instance.isGuest || DateTime.TryParse(PlayerPrefs.GetString("nextDailyLoginCheck", string.Empty), out next) && next > DateTime.UtcNow)
		{
			Quiz.instance.StartCoroutine(Go(Quiz.instance.mainMenu));
			return;
		}
		ConnectionManager.instance.GetDailyLogin(res =>
		{
			// Only a reward granted now is shown by the main menu.
			var days = res.jsonDecode().Field<List<object>>("dailydata");
			if (days != null && days.Count > 0) StringCache.Save("DailyRewardData", res);
			PlayerPrefs.SetString("nextDailyLoginCheck", DateTime.UtcNow.Date.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
			PlayerPrefs.Save();
			Quiz.instance.StartCoroutine(Go(Quiz.instance.mainMenu));
		}, error => Quiz.instance.StartCoroutine(Go(Quiz.instance.mainMenu)));
	}

	// A screen change asked for during another one would be dropped, so it waits for its end.
	static IEnumerator Go(BaseScreen screen)
	{
		while (Quiz.inTransition) yield return null;
		Quiz.instance.ChangeScreen(screen);
	}
}
