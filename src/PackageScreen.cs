/*
 * Drives the daily quiz package list screen: it fetches the package list for the chosen language
 * (English or Indonesian), turns each valid package entry into a pooled PackageSlot, and switches
 * between the open packages and a paged list of finished ones. Language choice is kept in the two
 * toggle buttons' interactable flags: the selected language's button is non-interactable, and
 * other methods read those flags to choose caches, leaderboard scope and slot language.
 * Finished-package responses are cached per language as raw JSON strings and merged page by page
 * as the user scrolls, with Update starting each next page. Match data is kept in StringCache
 * under its match id, so CreateDailyMatch can resume a match without a network call, and
 * SaveProgress and SaveHint update that same cached entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Lean;
using System.Globalization;
using System;
using System.Linq;

using Utility;
using Data;

[AddComponentMenu("Core/Package Screen")]
public class PackageScreen : BaseScreen
{
	[SerializeField]
	PackageSlot packageSlot;
	[SerializeField]
	VerticalLayoutGroup packageGroup;
	[SerializeField]
	VerticalLayoutGroup finishedGroup;
	[SerializeField]
	Text finishedNumber;
	[SerializeField]
	GameObject finishedButton;
	[SerializeField]
	NavBar navBar;
	[SerializeField]
	VerticalLayoutGroup scrollableGroup;
	[SerializeField]
	Button indonesia;
	[SerializeField]
	Button english;
	[SerializeField]
	CountDown countDown;
	[SerializeField]
	GameObject emptyNotif;
	[SerializeField]
	GameObject finishedNotif;
	[SerializeField]
	Text finishedCountTitle;
	[SerializeField]
	Text finishedCountText;
	[SerializeField]
	Button loadMore;
	[SerializeField]
	ScrollListener scrollListener;
	[SerializeField]
	GameObject loadingIcon;
	[SerializeField]
	GameObject btnOverlay;

	[HideInInspector]
	public PackageSlot selectedSlot;

	//LAST DATA CACHE
	//=============================
	string globalFinishedString;
	/// <summary>
	/// Raw JSON of the finished list kept per language: the global one while English is selected,
	/// the local one while Indonesian is. LoadMoreFinishedPackageList merges new pages into the
	/// cached string, and ShowFinishedPackages redraws from it without a request. OnPreloadScreen
	/// resets both to null.
	/// </summary>
	string localFinishedString;
	//=============================
	int totalFinishedPackage;
	/// <summary>
	/// Set while a load-more request is running, so Update does not start a second request on every
	/// frame while the list end stays in view.
	/// </summary>
	bool isLoading = false;
	public bool isShowingFinishedPackage { get { return Quiz.instance.currScreen == Quiz.instance.dailyPackageScreen && finishedGroup.gameObject.activeInHierarchy; } }

	ComponentPool packageSlotPool;

	/// <summary>
	/// Set from outside and shown once by WaitForPopUp after a non-seamless list refresh, then
	/// cleared so it is not shown again.
	/// </summary>
	public List<object> progress;

	public override void Initiate()
	{
		base.Initiate();

		navBar.Initiate();

		packageSlotPool = new ComponentPool(packageSlot);

		// English is the default: its button is disabled to mark it as the selected language, and
		// the Indonesian button stays enabled.
		english.interactable = false;
		indonesia.interactable = !english.interactable;
		Quiz.instance.selectedCategoryLanguage = "en";
	}

	public void OpenLeaderboard()
	{
		if (Quiz.instance.isGuest)
		{
			// Guests must log in first. The leaderboard opens from the login callback, so closing
			// the prompt without logging in leaves the screen unchanged.
			ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("LoginPrompt"), null, () => 
				{
				ConnectionManager.instance.ClosePopUp();
				Quiz.instance.GetComponent<FBHelper>().onLoggedIn = () => 
				{
					// The Indonesian button is disabled only while Indonesian is selected, so the
					// leaderboard shows the local scope in that case.
					Quiz.instance.dailyLeaderBoardScreen.IsLocal = !indonesia.interactable;
					Quiz.instance.selectedCategoryCode = string.Empty;
					Quiz.instance.ChangeScreen(Quiz.instance.dailyLeaderBoardScreen);
				};
				Quiz.instance.GetComponent<FBHelper>().LoginFacebook();
			}, Lean.LeanLocalization.GetTranslationText("LoginButton"));
		}
		else
		{
			Quiz.instance.dailyLeaderBoardScreen.IsLocal = !indonesia.interactable;
			Quiz.instance.selectedCategoryCode = string.Empty;
			Quiz.instance.ChangeScreen(Quiz.instance.dailyLeaderBoardScreen);
		}
	}

	public void GetPackageList(Action onComplete = null)
	{
		// The overlay blocks input until the list arrives. The success path hides it in
		// OnGetPackageListSuccess and the error path hides it directly.
		btnOverlay.SetActive(true);
		loadingIcon.SetActive(true);
		ConnectionManager.instance.GetDailyPackageList(result => 
			{
			loadingIcon.SetActive(false);
			OnGetPackageListSuccess(result);
			onComplete.SafeInvoke();
		}, error => 
			{
			btnOverlay.SetActive(false);
			loadingIcon.SetActive(false);
			onComplete.SafeInvoke();
			//retry action
			ConnectionManager.instance.ShowPopUp(error, null, ()=>GetPackageList(onComplete), Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"));
		});
	}

	/// <summary>
	/// Refreshes the list without the overlay or loading icon. The screen is redrawn only when
	/// updateList is true, and a failed request is retried with updateList false, so a retry never
	/// redraws.
	/// </summary>
	public void GetPackageListSeamless(bool updateList = false)
	{
		ConnectionManager.instance.GetDailyPackageList(result => 
			{
				Logger.Log("DAILY PACKAGE UPDATED");
				if(updateList) OnGetPackageListSuccess(result, true);
			}, error => 
			{
				GetPackageListSeamless(false);
		}, true);
	}

	public void GetFinishedPackageList(Action onComplete = null)
	{
		// Always requests the first page of 10 finished packages. Later pages come from
		// LoadMoreFinishedPackageList.
		ConnectionManager.instance.GetFinishedDailyPackageList(0, 10, result => 
			{
			OnGetFinishedPackageListSuccess(result);
			onComplete.SafeInvoke();
		}, error => 
			{
			onComplete.SafeInvoke();
			//retry action
			ConnectionManager.instance.ShowPopUp(error, null, ()=>GetFinishedPackageList(onComplete), Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"));
		});
	}

	public void LoadMoreFinishedPackageList(bool isFromScroll = false)
	{
		isLoading = true;
		// The cache of the selected language is parsed again so new pages can be appended to it.
		// Its "total_left" is dropped so the value from the new page is kept after the merge.
		var oldJSON = MiniJSON.Json.Deserialize(english.interactable ?  localFinishedString : globalFinishedString) as Dictionary<string, object>;
		oldJSON.Remove("total_left");

		// The number of slots already shown serves as the page offset, e.g. 10 slots shown
		// requests items 10 to 19.
		ConnectionManager.instance.GetFinishedDailyPackageList(finishedGroup.transform.childCount, 10, result => 
			{
				isLoading = false;
				var handledJSON = MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;

				// On duplicate keys the entry from the old page wins, because it comes first in
				// the Concat. For example, old {a, b} plus new {c, total_left} gives {a, b, c,
				// total_left}.
				oldJSON = oldJSON.Concat(handledJSON).GroupBy(d => d.Key).ToDictionary(d => d.Key, d => d.First().Value);
				OnGetFinishedPackageListSuccess(MiniJSON.Json.Serialize(oldJSON));
		}, error => 
			{
				isLoading = false;
				// Loads started by scrolling fail without a popup; Update starts them again when
				// the list end is next reached.
				if(!isFromScroll)
				{
					//retry action
					ConnectionManager.instance.ShowPopUp(error, null, ()=>GetFinishedPackageList(), Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"));
				}
		});
	}

	public override void OnPreloadScreen(Action onComplete = null)
	{
		localFinishedString = null;
		globalFinishedString = null;
		// The saved choice wins; otherwise the device culture is used. Any value but "id" becomes
		// "en", e.g. "fr" gives English.
		Quiz.instance.selectedCategoryLanguage = PlayerPrefs.GetString("LastCategoryLanguage", CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
		Quiz.instance.selectedCategoryLanguage = Quiz.instance.selectedCategoryLanguage == "id" ? "id" : "en";
		english.interactable = Quiz.instance.selectedCategoryLanguage == "id";
		indonesia.interactable = !english.interactable;
			
		loadMore.gameObject.SetActive(false);
		emptyNotif.SetActive(false);
		finishedNotif.SetActive(false);

		// Start time for the loading-time event that OnEnterCameraEnd logs.
		Quiz.lastTime = Time.realtimeSinceStartup;

		// Called before the list request, so the screen transition does not wait for the network.
		onComplete.SafeInvoke();

		GetPackageList();
	}

	public override void OnEnterCameraEnd()
	{
		base.OnEnterCameraEnd();
		var diff = Time.realtimeSinceStartup - Quiz.lastTime;
		if(Quiz.instance.playerData != null) Quiz.GAV4LogEvent("LOADING_TIMES", "PACKAGE_LIST_LOADING", Quiz.instance.playerData.Name, diff);
		AdsManager.instance.RefreshAd();

		SoundManager.instance.PlayBGM(SoundManager.BGMType.MAIN_MENU);
	}

	public override void OnPreEnterCamera()
	{
		base.OnPreEnterCamera();

		navBar.RefreshInfo();
	}

	//ID BUTTON FUNCTION
	public void OnToggleId()
	{
		// Toggles are ignored while the app is busy, so the language cannot change in the middle
		// of an operation.
		if (Quiz.busy)
			return;
		indonesia.interactable = false;
		english.interactable = !indonesia.interactable;
		Quiz.instance.selectedCategoryLanguage = "id";
		PlayerPrefs.SetString("LastCategoryLanguage", "id");
		ClearPackageList();
		GetPackageList();   
	}

	public void LoginFB()
	{
		Quiz.instance.GetComponent<FBHelper>().LoginFacebook();
	}

	//EN BUTTON FUNCTION (DEFAULT)
	public void OnToggleEn()
	{
		if (Quiz.busy)
			return;
		english.interactable = false;
		indonesia.interactable = !english.interactable;
		Quiz.instance.selectedCategoryLanguage = "en";
		PlayerPrefs.SetString("LastCategoryLanguage", "en");
		ClearPackageList();
		GetPackageList();
	}

	/// <summary>
	/// Returns every slot in both groups to the pool. Each loop ends only because Put moves the
	/// first child out of its group, which lowers childCount.
	/// </summary>
	void ClearPackageList()
	{
		while (packageGroup.transform.childCount > 0)
		{
			var slot = packageGroup.transform.GetChild(0).GetComponent<PackageSlot>();
			packageSlotPool.Put(slot);
		}

		while (finishedGroup.transform.childCount > 0)
		{
			var slot = finishedGroup.transform.GetChild(0).GetComponent<PackageSlot>();
			packageSlotPool.Put(slot);
		}
	}

	void OnGetPackageListSuccess(string result, bool seamless = false)
	{
		// A response that arrives after the screen is hidden is dropped, so slots are not built on
		// an inactive screen.
		if(!gameObject.activeInHierarchy)
		{
			return;
		}

		ClearPackageList();

		btnOverlay.SetActive(false);

		finishedNotif.SetActive(false);

		// A seamless refresh keeps the countdown that is already running.
		if(countDown && !seamless)
		{
			countDown.StartCountDown();	
		}
		if (string.IsNullOrEmpty(result))
		{
			emptyNotif.SetActive(true);
			loadMore.gameObject.SetActive(false);
			return;
		}

		emptyNotif.SetActive(false);

		loadMore.gameObject.SetActive(true);

		var json = MiniJSON.Json.Deserialize(result) as Dictionary<string, object> ?? new Dictionary<string, object>();

		// A missing or zero multiplier falls back to 2.
		Quiz.instance.soloModeScreen.multiplier = json.Field<int>("multiplier");

		if(Quiz.instance.soloModeScreen.multiplier == 0)
		{
			Quiz.instance.soloModeScreen.multiplier = 2f;
		}

		// The hint price is stored in PlayerPrefs only when the response contains "powerups".
		if(json.Field<Dictionary<string, object>>("powerups") != null)
		{
			Quiz.instance.soloModeScreen.hintPrice = json.Field<Dictionary<string, object>>("powerups").Field<Dictionary<string, object>>("hint").Field<int>("coin");
			PlayerPrefs.SetInt("hintPrice", Quiz.instance.soloModeScreen.hintPrice);
			PlayerPrefs.Save();
		}

		// Every top-level value is wrapped as a PackageList, including scalar fields such as
		// "multiplier". Only entries whose isValid is true become slots.
		var packages = json.Select(pair => new PackageList(pair.Value as Dictionary<string, object>));

		foreach (var package in packages)
		{
			if (package.isValid)
				CreateSlots(package);
		}

		scrollableGroup.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
		emptyNotif.SetActive(packageGroup.transform.childCount == 0);
		loadMore.gameObject.SetActive(false);
		// The badge is capped at two digits: 150 shows "99+", 42 shows "42".
		finishedNumber.text = json.Field<int>("total_done") > 99 ? "99+" : json.Field<int>("total_done").ToString();
		finishedButton.transform.parent.gameObject.SetActive(json.Field<int>("total_done") > 0);
		totalFinishedPackage = json.Field<int>("total_done");
		if(!seamless) 
		{
			Logger.Log("coroutine refresh");
			// The pending progress popup waits until any connection popup closes.
			StartCoroutine(WaitForPopUp());
		}
	}

	/// <summary>
	/// Redraws the finished list from a full JSON string, either a fresh first page, a merged set
	/// of pages, or the cache. The string is stored under the current language first.
	/// </summary>
	void OnGetFinishedPackageListSuccess(string result)
	{
		ClearPackageList();

		if(!english.interactable)
		{
			globalFinishedString = result;
		}
		else
		{
			localFinishedString = result;
		}

		Logger.Log("F : " + result);

		var json = MiniJSON.Json.Deserialize(result) as Dictionary<string, object> ?? new Dictionary<string, object>();

		var packages = json.Select(pair => new PackageList(pair.Value as Dictionary<string, object>));

		foreach (var package in packages)
		{
			if (package.isValid)
				CreateSlots(package, true);
		}

		// The load-more button and the notification appear only while the server reports finished
		// packages still left to fetch.
		loadMore.gameObject.SetActive(json.Field<int>("total_left") > 0);

		finishedCountTitle.text = Lean.LeanLocalization.GetTranslationText("CongratLabel");
		finishedCountText.text = Lean.LeanLocalization.GetTranslationText("FinishedNotifLabel").With(totalFinishedPackage);
		if(!finishedNotif.activeInHierarchy)
		{
			finishedNotif.SetActive(json.Field<int>("total_left") > 0);
		}

		// The scroll position resets only while fewer than one page is shown, so a merged page
		// does not jump the view back to the top.
		if(finishedGroup.transform.childCount < 10)
		{
			scrollableGroup.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
		}
	}

	IEnumerator WaitForPopUp()
	{
		while (ConnectionManager.instance.popupIsVisible)
			yield return null;

		if (progress != null)
		{
			ConnectionManager.instance.ShowProgress(progress);
			progress = null;
		}
	}

	/// <summary>
	/// Fills a pooled slot from the package data and the match cached in StringCache under its
	/// MatchID. The slot goes to the finished group when its status is "end" and to the open group
	/// otherwise.
	/// </summary>
	void CreateSlots(PackageList packages, bool isFinishedPackage = false)
	{
		var slot = packageSlotPool.Get<PackageSlot>();
		slot.matchID = packages.MatchID;
		slot.package = packages.Name;
		slot.code = packages.Code;
		slot.id = packages.Id;
		slot.desc = packages.Description;
		slot.imageLink = packages.Image != null ? packages.Image.AbsoluteUri : null;
		slot.featured = packages.Featured;

		slot.language = Quiz.instance.selectedCategoryLanguage;

		slot.coinNeeded = packages.coin;
		slot.gemsNeeded = packages.gold;

		slot.color = packages.color;

		slot.lastscore = packages.lastScore;

		slot.maxQuestion = packages.maxQuestion;

		slot.multiplier = packages.multiplier;
		slot.X2Score = Mathf.RoundToInt(packages.multiplier) == 2;

		var jsonString = StringCache.Load(packages.MatchID);

		var json = MiniJSON.Json.Deserialize(jsonString) as Dictionary<string, object>;

		if(json == null)
		{
			packages.Progress = null;
		}
		else if(json.ContainsKey("result"))
		{
			// A non-empty "result" list counts as progress; otherwise the "timeStamps" list is
			// used.
			packages.Progress = json.Field<List<object>>("result") != null && json.Field<List<object>>("result").Count > 0 ?
				json.Field<List<object>>("result") : json.Field<List<object>>("timeStamps");
		}
		else
		{
			packages.Progress = json.Field<List<object>>("timeStamps");
		}

		packages.Questions = json == null ? null : json.Field<List<object>>("questions");

		// Progress text is answered/total, e.g. 3 entries out of 10 cached questions gives "3/10".
		// With no cached match it reads "0/" followed by the slot's maxQuestion.
		var progress = (packages.Progress == null ? "0" : packages.Progress.Count.ToString()) + "/";
		progress += packages.Questions == null ? slot.maxQuestion : packages.Questions.Count.ToString();

		slot.progress = progress;

		// A package that is online and has a match id other than "0" is shown as "play".
		slot.status = packages.MatchID != "0" && packages.status == "online" ? "play" : packages.status;

		if (slot.status != "end")
			slot.transform.SetParent(packageGroup.transform, false);
		else
			slot.transform.SetParent(finishedGroup.transform, false);

		slot.transform.localScale = Vector3.one;

		// Building an open package switches the view back to the open list.
		if(!isFinishedPackage)
		{
			HideFinishedPackages();
		}

		// Overwrites the badge with the number of slots in the finished group, capped at "99+".
		finishedNumber.text = finishedGroup.transform.childCount > 99 ? "99+" : finishedGroup.transform.childCount.ToString();
	}

	public void ShowFinishedPackages()
	{
		finishedButton.transform.parent.gameObject.SetActive(false);
		packageGroup.gameObject.SetActive(false);
		finishedGroup.gameObject.SetActive(true);

		countDown.gameObject.SetActive(false);

		// Uses the cached response of the current language when one exists, and fetches the first
		// page otherwise.
		if(string.IsNullOrEmpty(english.interactable ? localFinishedString : globalFinishedString))
		{
			GetFinishedPackageList();
		}
		else
		{
			OnGetFinishedPackageListSuccess(english.interactable ? localFinishedString : globalFinishedString);
		}

		scrollableGroup.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
	}

	public void HideFinishedPackages(bool showPackage = false)
	{
		finishedButton.transform.parent.gameObject.SetActive(true);
		packageGroup.gameObject.SetActive(true);
		finishedGroup.gameObject.SetActive(false);

		// Restarts the countdown only if it was hidden, so it is not reset while it is already
		// visible.
		if(!countDown.gameObject.activeInHierarchy)
		{
			countDown.gameObject.SetActive(true);
			countDown.StartCountDown();
		}

		scrollableGroup.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
	}

	public override void OnLeaveCameraEnd()
	{
		base.OnLeaveCameraEnd();

		// Skipped during app quit.
		if (Quiz.isQuitting)
			return;

		ClearPackageList();
	}

	public void CreateDailyMatch(string pkgCode, string matchID = null)
	{
		if (string.IsNullOrEmpty(pkgCode))
			return;
		
		// Needs a selected slot, because OnCreateMatch reads its multiplier. A match cached under
		// matchID is resumed with no request and is not treated as a new match.
		if (selectedSlot != null)
		{
		    string res = null;
		    if (!string.IsNullOrEmpty(matchID))
            {
                res = StringCache.Load(matchID);
            }

            if (!string.IsNullOrEmpty(res))
            {
                OnCreateMatch(res, false);
            }
            else
            {
	            ConnectionManager.instance.ShowPopUp();
                ConnectionManager.instance.CreateDailyMatch(pkgCode, OnCreateMatch, OnCreateMatchFailed);
            }
		}
	}

    /// <summary>
    /// Updates the cached match entry: it reads the JSON, replaces "timeStamps", and writes it
    /// back. A missing entry shows a popup and saves nothing.
    /// </summary>
    public void SaveProgress(string matchID, List<List<object>> result)
    {
        Dictionary<string, object> json = null;
        var jsonString = StringCache.Load(matchID);
        if (string.IsNullOrEmpty(jsonString))
        {
            ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("MatchNotFound"), null, ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"), null, null, false);
            return;
        }

        json = MiniJSON.Json.Deserialize(jsonString) as Dictionary<string, object>;
        json["timeStamps"] = result;
        StringCache.Save(matchID, MiniJSON.Json.Serialize(json));
    }

    public void SaveHint(string matchID, List<object> hintUsed)
    {
        Dictionary<string, object> json = null;
        var jsonString = StringCache.Load(matchID);
        if (string.IsNullOrEmpty(jsonString))
        {
            ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("MatchNotFound"), null, ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"), null, null, false);
            return;
        }

        json = MiniJSON.Json.Deserialize(jsonString) as Dictionary<string, object>;
        // Same read-modify-write as SaveProgress, but replaces "hintUsed".
        json["hintUsed"] = hintUsed;
        StringCache.Save(matchID, MiniJSON.Json.Serialize(json));
    }

	/// <summary>
	/// A server-created match also refreshes the package list in the background and is treated as a
	/// new match.
	/// </summary>
	void OnCreateMatch(string res)
	{
        GetPackageListSeamless();
        OnCreateMatch(res, true);
	}

    void OnCreateMatch(string res, bool newMatch)
    {
        var json = MiniJSON.Json.Deserialize(res) as Dictionary<string, object>;
        Quiz.instance.questions = json.Field<List<object>>("questions");
        Quiz.instance.matchID = json.Field<string>("match_id");
        // The raw response is cached under its match id, which lets CreateDailyMatch resume the
        // match later and lets SaveProgress and SaveHint find it.
        StringCache.Save(json.Field<string>("match_id"), res);
		// A slot multiplier of zero or less keeps the value set by the package list.
		if(selectedSlot.multiplier > 0)
		{
			Quiz.instance.soloModeScreen.multiplier = selectedSlot.multiplier;
		}
		Logger.Log(json);
		if(json != null)
		{
			// Finished answers in "result" take priority; otherwise play resumes from the recorded
			// timestamps.
			if(json.ContainsKey("result") && json.Field<List<object>>("result") != null && json.Field<List<object>>("result").Count > 0)
			{
				Quiz.instance.soloModeScreen.SetAnswer(json.Field<List<object>>("result"), newMatch);
			}
			else            
			{
				Quiz.instance.soloModeScreen.SetTimeStamp(json.Field<List<object>>("timeStamps"), newMatch);
			}
		}
		Quiz.instance.soloModeScreen.SetUsedHint(json.Field<List<object>>("hintUsed"));
        Quiz.instance.ChangeScreen(Quiz.instance.soloModeScreen);
    }

    void OnCreateMatchFailed(string err)
    {
        ConnectionManager.instance.ShowPopUp(err, null, () => 
        {
            // Retries with the code of the selected slot instead of the code the first call used.
            ConnectionManager.instance.CreateDailyMatch(selectedSlot.code, OnCreateMatch, OnCreateMatchFailed);
        }, Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"));
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !ConnectionManager.instance.popupIsVisible)
        {
            navBar.GotoPrevScreen();
        }
        // Loads the next finished page when the list end is in view and no request is already
        // running.
        if(finishedNotif.activeInHierarchy && scrollListener.isEndOfList && !isLoading)
        {
            LoadMoreFinishedPackageList(true);
        }
    }
}
