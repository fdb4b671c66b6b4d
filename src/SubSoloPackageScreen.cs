/*
 * Lists the solo quiz packages inside one parent package and starts or resumes a solo match for
 * the selected slot. OnEnterCameraEnd refreshes player info and then calls GetPackageList, which
 * picks the entry whose code matches currentPackageCode and passes its contents to SetPackageList.
 * SetPackageList fills pooled slots one coroutine at a time. Match data is cached in StringCache
 * under the match code: OnCreateMatch writes it, SaveProgress updates its "result", and
 * CreateSoloMatch reads it to resume. ClearPackageList returns slots to the pool when the screen
 * is left.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using Data;
using Utility;
using MiniJSON;

[AddComponentMenu("Core/Sub Solo Package Screen")]
public class SubSoloPackageScreen : BaseScreen
{
	[SerializeField] SoloPackageSlot packageSlot;
	[SerializeField] VerticalLayoutGroup packageGroup;
	[SerializeField] NavBar navBar;
	[SerializeField] VerticalLayoutGroup scrollableGroup;
	[HideInInspector] public SoloPackageSlot selectedSlot;

	ComponentPool packageSlotPool;
	/// <summary>
	/// Shown once through ConnectionManager after the next list build, then cleared.
	/// </summary>
	public List<object> progress;
	public string currentPackageCode;

	public override void Initiate ()
	{
		base.Initiate ();

		navBar.Initiate ();

		// The navbar's back handlers are replaced so that back always goes through this screen's
		// busy check.
		navBar.back.onClick.RemoveAllListeners ();
		navBar.back.onClick.AddListener (Back);

		packageSlotPool = new ComponentPool (packageSlot);

		Quiz.instance.selectedCategoryLanguage = "en";
	}

	public override void OnEnterCameraEnd ()
	{
		base.OnEnterCameraEnd ();

		// Time since Quiz.lastTime, reported as the package-list loading time.
		float delay = Time.realtimeSinceStartup - Quiz.lastTime;

		Quiz.instance.mainMenu.RefreshInfo (() => {
			navBar.RefreshInfo (true, true);
			GetPackageList (currentPackageCode);
		}, true);

		if (Quiz.instance.playerData != null) {
			Quiz.GAV4LogEvent ("LOADING_TIMES", "PACKAGE_LIST_LOADING", Quiz.instance.playerData.Name, delay, true);
		}

		SoundManager.instance.PlayBGM (SoundManager.BGMType.MAIN_MENU);
	}

	public override void OnPreEnterCamera ()
	{
		base.OnPreEnterCamera ();
		navBar.RefreshInfo (false, true);


	}

	void ClearPackageList ()
	{
		// Relies on Put moving each slot out of packageGroup; otherwise the loop would never end.
		while (packageGroup.transform.childCount > 0) {
			var go = packageGroup.transform.GetChild (0).GetComponent<SoloPackageSlot> ();
			packageSlotPool.Put (go);
		}
	}

	/// <summary>
	/// Each entry starts its own coroutine, so slots are filled on a later frame, after this method
	/// returns.
	/// </summary>
	public void SetPackageList (Dictionary<string, object> json, string code)
	{
		currentPackageCode = code;
		ClearPackageList ();

		foreach (var i in json.Select(pair => new PackageList(pair.Value as Dictionary<string, object>))) {
			StartCoroutine (CreateSlots (i));
		}

		if (progress != null) {
			ConnectionManager.instance.ShowProgress (progress);
			progress = null;
		}
	}

	/// <summary>
	/// Takes a pooled slot, waits one frame, then parents it and copies the package fields. The
	/// progress text is cached result (or timeStamps) count over question count: 5 answers out of
	/// 20 cached questions gives "5/20", and no cached data gives "0/20".
	/// </summary>
	IEnumerator CreateSlots (PackageList packages, bool unlock = false)
	{
		var slot = packageSlotPool.Get<SoloPackageSlot> ();
		yield return 0;

		slot.transform.SetParent (packageGroup.transform, false);
		slot.transform.localScale = Vector3.one;

		slot.matchID = packages.Code;
		slot.package = packages.Name;
		slot.code = packages.Code;
		slot.id = packages.Id;
		slot.desc = packages.Description;
		slot.featured = packages.Featured;
		slot.language = Quiz.instance.selectedCategoryLanguage;
		slot.coinNeeded = packages.coin;
		slot.gemsNeeded = packages.gold;
		slot.color = packages.color;
		slot.lastScore = packages.lastScore;
		slot.maxQuestion = packages.maxQuestion;
		slot.dependency = packages.dependency;
		slot.status = packages.status;
		if (!string.IsNullOrEmpty (packages.Code)) {

			var cache = StringCache.Load (packages.Code);

			var parsedResult = cache.jsonDecode ();

			packages.Progress = parsedResult == null ? null : (parsedResult.Field<List<object>> ("result") ?? parsedResult.Field<List<object>> ("timeStamps"));
			packages.Questions = parsedResult == null ? null : parsedResult.Field<List<object>> ("questions");

			string progress = (packages.Progress == null ? "0" : packages.Progress.Count.ToString ()) + "/";

			progress += packages.Questions == null ? "20" : packages.Questions.Count.ToString ();

			slot.progress = progress;
		}
		slot.status = packages.status;
		slot.imageLink = packages.Image != null ? packages.Image.AbsoluteUri : null;
	}

	public override void OnLeaveCameraEnd ()
	{
		base.OnLeaveCameraEnd ();

		// Nothing is returned to the pool while the application is quitting.
		if (Quiz.isQuitting) {
			return;
		}

		ClearPackageList ();
	}

	public void Back ()
	{
		if (Quiz.busy)
			return;
		Quiz.instance.GotoPrevScreen ();
	}

	/// <summary>
	/// Fetches every solo package and keeps only the one matching currentPackageCode; pkgCode is
	/// used only when retrying after an error.
	/// </summary>
	void GetPackageList (string pkgCode)
	{
		ConnectionManager.instance.GetSoloPackageList ((result) => {
			var res = result.jsonDecode ();

			foreach (var i in res.Select(pair => pair.Value as Dictionary<string, object>)) {
				if (i.Field<string> ("code") == currentPackageCode) {
					SetPackageList (i.Field<Dictionary<string, object>> ("contents"), currentPackageCode);
				}
			}

		}, error => {
			ConnectionManager.instance.ShowPopUp (error, null, () => {
				GetPackageList (pkgCode);
			}, "RetryButton".L (), ConnectionManager.instance.ClosePopUp, "CloseButton".L (), false);
		});
	}

	/// <summary>
	/// Does nothing without a package code or a selected slot. A match cached under matchID is
	/// resumed as not new; otherwise a new match is requested from the server behind a popup.
	/// </summary>
	public void CreateSoloMatch (string pkgCode, string matchID = null)
	{
		if (string.IsNullOrEmpty (pkgCode))
			return;

		if (selectedSlot != null) {

			string lastMatch = null;

			if (!string.IsNullOrEmpty (matchID)) {
				lastMatch = StringCache.Load (matchID);
			}

			if (!string.IsNullOrEmpty (lastMatch)) {
				Logger.Log ("Continue");
				OnCreateMatch (lastMatch, false);
			} else {
				ConnectionManager.instance.ShowPopUp ();
				ConnectionManager.instance.CreateSoloMatch (pkgCode, OnCreateMatch, OnCreateMatchFailed);
			}
		} 
	}

	/// <summary>
	/// Overwrites only the "result" field of the cached match and keeps the rest of the stored
	/// response.
	/// </summary>
	public void SaveProgress (string matchID, List<object> result)
	{
		Dictionary<string, object> json = null;

		string matchData = StringCache.Load (matchID);

		if (string.IsNullOrEmpty (matchData)) {
			ConnectionManager.instance.ShowPopUp ("MatchNotFound".L (), null, ConnectionManager.instance.ClosePopUp, "CloseButton".L ());
			return;
		} else {
			json = matchData.jsonDecode ();
		}

		json ["result"] = result;

		StringCache.Save (matchID, Json.Serialize (json));
	}

	void OnCreateMatch (string res)
	{
		OnCreateMatch (res, true);
	}

	/// <summary>
	/// Caches the raw response under its match code, so a later CreateSoloMatch with that code
	/// resumes it. A non-empty result restores answers; otherwise the timestamps are used.
	/// </summary>
	void OnCreateMatch (string res, bool isNewMatch)
	{
		var json = res.jsonDecode ();

		Quiz.instance.questions = json.Field<List<object>> ("questions");
		Quiz.instance.matchID = json.Field<string> ("code");
		StringCache.Save (json.Field<string> ("code"), res);

		if (json.ContainsKey ("result") && json.Field<List<object>> ("result").Count > 0) {
			Quiz.instance.soloModeScreen.SetAnswer (json.Field<List<object>> ("result"), isNewMatch);
		} else {
			Quiz.instance.soloModeScreen.SetTimeStamp (json.Field<List<object>> ("timeStamps"), isNewMatch);
		}

		Quiz.instance.soloModeScreen.SetUsedHint (json.Field<List<object>> ("hintUsed"));

		Quiz.instance.ChangeScreen (Quiz.instance.soloModeScreen, true, false, false);
	}

	/// <summary>
	/// Retry uses selectedSlot.code, not the code originally passed to CreateSoloMatch.
	/// </summary>
	void OnCreateMatchFailed (string err)
	{
		ConnectionManager.instance.ShowPopUp (err, null, () => {
			ConnectionManager.instance.CreateSoloMatch (selectedSlot.code, OnCreateMatch, OnCreateMatchFailed);
		}, "RetryButton".L (), ConnectionManager.instance.ClosePopUp, "CloseButton".L (), false);
	}

	void Update ()
	{
		if (Quiz.busy)
			return;

		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (!ConnectionManager.instance.popupIsVisible)
				Back ();
		}
	}
}
