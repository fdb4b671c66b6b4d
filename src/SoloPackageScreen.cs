/*
 * Shows the solo quiz packages fetched from the server, either as a tree browsed one level at a
 * time or, once switched, as a flat old-style list. GetPackageList starts a request behind an
 * input overlay and spinner, and a successful reply goes to OnGetPackageListSuccess. That method
 * empties the pooled slots, reads the score multiplier and hint price, and fills one slot per
 * valid package through CreateSlots. AddDepth pushes parent codes that Back pops to refetch the
 * level above, and preload or a language change resets both to the root. Slot progress comes from
 * cached match JSON, which SaveProgress updates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Lean;
using Utility;
using System.Linq;
using System.Globalization;
using Data;
using Debug = Logger;

[AddComponentMenu("Core/Solo Package Screen")]
public class SoloPackageScreen : BaseScreen
{
	[SerializeField] private SoloPackageSlot groupSlot;
	[SerializeField] private SoloPackageSlot contentSlot;
	[SerializeField] private VerticalLayoutGroup packageGroup;
	[SerializeField] private NavBar navBar;
	[SerializeField] private VerticalLayoutGroup scrollableGroup;
	[SerializeField] private GameObject loadingIcon;
	[SerializeField] private Button indonesia;
	[SerializeField] private Button english;
	[SerializeField] private GameObject btnOverlay;

	private SoloPackageSlot selectedSlot;
	private ComponentPool groupSlotPool;
	private ComponentPool contentSlotPool;
	public List<object> progress;

	private int depthIndex;
	private Stack<string> parentStack;

	public bool usingOldAPI;

	public override void Initiate ()
	{
		base.Initiate ();

		navBar.Initiate ();

		navBar.back.onClick.RemoveAllListeners ();
		// Listeners are removed first so that calling Initiate again does not stack a second Back
		// handler.
		navBar.back.onClick.AddListener (Back);
		
		groupSlotPool = new ComponentPool (groupSlot);
		contentSlotPool = new ComponentPool (contentSlot);

		depthIndex = 0;

		parentStack = new Stack<string> ();

		Quiz.instance.selectedCategoryLanguage = PlayerPrefs.GetString ("LastCategoryLanguage", CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
		// Only the button for the language not in use is clickable. For example, with "id" stored,
		// English is enabled and Indonesian is disabled. With no stored value, the device
		// culture's two-letter code is used.
		english.interactable = Quiz.instance.selectedCategoryLanguage == "id";
		indonesia.interactable = !english.interactable;
	}

	private void GetPackageList (Action onComplete = null, bool isOldAPI = false)
	{
        // The overlay blocks taps while a request is pending. It is hidden again by
        // OnGetPackageListSuccess or by the error handler.
        btnOverlay.SetActive(true);
        loadingIcon.SetActive (true);

		if (isOldAPI) {
			ConnectionManager.instance.GetSoloPackageList (delegate(string result) {
				loadingIcon.SetActive (false);

                UnityEngine.Debug.Log(result);

				OnGetPackageListSuccess (result, true);

				onComplete.SafeInvoke ();
			}, delegate(string error) {
                btnOverlay.SetActive(false);
                loadingIcon.SetActive (false);
				onComplete.SafeInvoke ();
				ConnectionManager.instance.ShowPopUp (error, null, delegate {
					// Retry sends the same old-list request again with the same completion
					// callback.
					GetPackageList (onComplete, true);
				}, LeanLocalization.GetTranslationText ("RetryButton"), ConnectionManager.instance.ClosePopUp, LeanLocalization.GetTranslationText ("CloseButton"), false);
			});
		} else {
			// The tree request starts at the root parent code "0".
			ConnectionManager.instance.GetSoloTreePackageList ("0", delegate(string result) {
				loadingIcon.SetActive (false);
				OnGetPackageListSuccess (result);

				onComplete.SafeInvoke ();
			}, delegate(string error) {
                btnOverlay.SetActive(false);
				loadingIcon.SetActive (false);

				if (string.IsNullOrEmpty (error)) {
					Logger.Log ("empty response");
				}

				onComplete.SafeInvoke ();
				ConnectionManager.instance.ShowPopUp (error, null, delegate {
					GetPackageList(onComplete, false);
				}, LeanLocalization.GetTranslationText ("RetryButton"), ConnectionManager.instance.ClosePopUp, LeanLocalization.GetTranslationText ("CloseButton"), false);
			});
		}
	}

	public override void OnPreloadScreen (Action onComplete = null)
	{
		Quiz.instance.selectedCategoryLanguage = PlayerPrefs.GetString ("LastCategoryLanguage", CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
		english.interactable = Quiz.instance.selectedCategoryLanguage == "id";
		indonesia.interactable = !english.interactable;

		// The start time is kept so OnEnterCameraEnd can log how long the package list took to
		// show.
		Quiz.lastTime = Time.realtimeSinceStartup;

		// onComplete runs before the fetch, so the screen transition does not wait for the
		// network.
		onComplete.SafeInvoke ();

		depthIndex = 0;
		parentStack.Clear ();

		GetPackageList (null, false);
	}

	public override void OnEnterCameraEnd ()
	{
		base.OnEnterCameraEnd ();
		
		var time = Time.realtimeSinceStartup - Quiz.lastTime;

		if (Quiz.instance.playerData != null) {
			Quiz.GAV4LogEvent ("LOADING_TIMES", "PACKAGE_LIST_LOADING", Quiz.instance.playerData.Name, time);
		}

		AdsManager.instance.RefreshAd ();
	}

	public override void OnPreEnterCamera ()
	{
		base.OnPreEnterCamera ();

		navBar.RefreshInfo (false, false);
	}

	public void OnToggleId ()
	{
		// Taps are ignored while the game is busy, so a switch never interrupts other work.
		if (Quiz.busy) {
			return;
		}

		ClearPackageList ();

		indonesia.interactable = false;
		english.interactable = !indonesia.interactable;

		Quiz.instance.selectedCategoryLanguage = "id";
		PlayerPrefs.SetString ("LastCategoryLanguage", "id");

		// A new language starts at the tree root, so the navigation history is dropped.
		depthIndex = 0;
		parentStack.Clear ();

		GetPackageList (null, false);
	}

	public void OnToggleEn ()
	{
		if (Quiz.busy) {
			return;
		}

		ClearPackageList ();

		english.interactable = false;
		indonesia.interactable = !english.interactable;

		Quiz.instance.selectedCategoryLanguage = "en";
		PlayerPrefs.SetString ("LastCategoryLanguage", "en");

		depthIndex = 0;
		parentStack.Clear ();

		GetPackageList (null, false);
	}

	private void ClearPackageList ()
	{
		// The loop ends only if each Put takes the slot out from under packageGroup. isGroup sends
		// each slot back to the pool it came from.
		while (packageGroup.transform.childCount > 0) {
			var slot = packageGroup.transform.GetChild (0).GetComponent<SoloPackageSlot> ();

			if (slot.isGroup) {
				groupSlotPool.Put (slot);
			} else {
				contentSlotPool.Put (slot);
			}
		}
	}

	public void OnGetPackageListSuccess (string result, bool isOldAPI = false)
	{
		// A reply that arrives after the screen was hidden is dropped.
		if (!gameObject.activeInHierarchy) {
			return;
		}

		ClearPackageList ();
		btnOverlay.SetActive(false);

		// A reply that is not a JSON object is treated as an empty dictionary, which gives zero
		// packages.
		var data = (MiniJSON.Json.Deserialize (result) as Dictionary<string, object> ?? new Dictionary<string, object> ());

		Quiz.instance.soloModeScreen.multiplier = data.Field<int> ("multiplier");
		// A missing or zero multiplier falls back to 2.
		if (Quiz.instance.soloModeScreen.multiplier == 0f) {
			Quiz.instance.soloModeScreen.multiplier = 2f;
		}

		// Without a powerups object, the previous hint price is kept in memory and in PlayerPrefs.
		if (data.Field<Dictionary<string, object>>("powerups") != null) {
			Quiz.instance.soloModeScreen.hintPrice = data.Field<Dictionary<string, object>>("powerups").Field<Dictionary<string, object>>("hint").Field<int>("coin");
			PlayerPrefs.SetInt("hintPrice", Quiz.instance.soloModeScreen.hintPrice);
			PlayerPrefs.Save();
		}

		// Every top-level value becomes a PackageList, including entries such as multiplier or
		// powerups, and invalid ones are counted here as well.
		var packages = data.Select (pair => new PackageList(pair.Value as Dictionary<string, object>)).ToList();

		// Exactly one entry from the tree list makes the screen switch to the flat old list and
		// refetch. usingOldAPI stays true from then on.
		if (packages.Count == 1 && !isOldAPI) {
			usingOldAPI = true;
			GetPackageList(isOldAPI: true);
			return;
		} else {
			foreach (var package in data.Select(pair => new PackageList(pair.Value as Dictionary<string, object>))) {
				if (package.isValid == false) {
					// Entries that PackageList marks invalid produce no slot.
					continue;
				}

				CreateSlots (package, package.payload);
			} 
		}

		if (progress != null) {
			// Pending progress is shown once, after the list is built, and then cleared.
			ConnectionManager.instance.ShowProgress (progress);
			progress = null;
		}
	}

	private void CreateSlots (PackageList packages, Dictionary<string, object> payLoad, bool unlock = false)
	{
		var isGroup = packages.type == "group";
        Debug.Log(usingOldAPI.ToString());
		// In old-list mode every package uses the group slot layout.
		if (isGroup || usingOldAPI) {
			var slot = groupSlotPool.Get<SoloPackageSlot>();
			slot.transform.SetParent (packageGroup.transform, false);
			slot.transform.localScale = Vector3.one;
			slot.isGroup = true;
			slot.parent = packages.parent;
			slot.matchID = packages.Code;		
			slot.package = packages.Name;
			slot.code = packages.Code;
			slot.desc = packages.Description;
			slot.imageLink = packages.Image != null ? packages.Image.AbsoluteUri : null;
			slot.featured = packages.Featured;
			slot.language = Quiz.instance.selectedCategoryLanguage;
			slot.color = packages.color;
			slot.dependency = packages.dependency;
			slot.payLoad = payLoad;
			slot.soloPackageScreen = this;
			slot.usingOldAPI = usingOldAPI;

			// Progress and status are only set for packages that have a code.
			if (!string.IsNullOrEmpty (packages.Code)) {
				var cache = StringCache.Load (packages.Code);

				var parsedResult = MiniJSON.Json.Deserialize (cache) as Dictionary<string, object>;
				// The cached match JSON for this code supplies the answered results and the
				// question list.
				packages.Progress = (parsedResult == null ? null : parsedResult.Field<List<object>>("result"));
				packages.Questions = (parsedResult == null ? null : parsedResult.Field<List<object>>("questions"));

				// The progress label shows answered over total questions. With 5 cached results
				// and no question list it reads "5/20", and with no cache it reads "0/20".
				var progress = (packages.Progress == null ? "0" : packages.Progress.Count.ToString()) + "/";
				progress += (packages.Questions == null ? "20" : packages.Questions.Count.ToString());
				slot.progress = progress;

				// An online package with a real code, not "0", is shown as "play". Any other
				// package shows its raw status.
				slot.status = packages.Code != "0" && packages.status == "online" ? "play" : packages.status;
			}
		} else {
			var slot = contentSlotPool.Get<SoloPackageSlot>();
			slot.transform.SetParent (packageGroup.transform, false);
			slot.transform.localScale = Vector3.one;
			slot.isGroup = false;
			slot.parent = packages.parent;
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
			slot.imageLink = packages.Image != null ? packages.Image.AbsoluteUri : null;

			// A finished package keeps the full count its status set; its local progress is deleted on submit.
			if (!string.IsNullOrEmpty (packages.Code) && packages.status != "end") {
				var cache = StringCache.Load (packages.Code);

				var parsedResult = MiniJSON.Json.Deserialize (cache) as Dictionary<string, object>;
				// When the cache has no "result" list, the "timeStamps" list is counted as
				// answered progress instead.
				packages.Progress = (parsedResult == null ? null : parsedResult.Field<List<object>>("result") ?? parsedResult.Field<List<object>>("timeStamps"));
				packages.Questions = (parsedResult == null ? null : parsedResult.Field<List<object>>("questions"));

				var progress = (packages.Progress == null ? "0" : packages.Progress.Count.ToString()) + "/";
				progress += (packages.Questions == null ? "20" : packages.Questions.Count.ToString());
				slot.progress = progress;
			}
		}
	}

	public void AddDepth(string parent)
	{
		// The parent code stored here is the one Back later pops, so Back can reload the level
		// above.
		parentStack.Push (parent);
        Debug.Log(parentStack.Peek());
		depthIndex++;
	}

	public override void OnLeaveCameraEnd ()
	{
		base.OnLeaveCameraEnd ();

		if (Quiz.isQuitting) {
			return;
		}

		// Slots are returned to their pools when the screen leaves, unless the app is quitting.
		ClearPackageList ();
	}

	public void Back ()
	{
        Debug.Log(usingOldAPI.ToString());
        // The old list has no levels, so back always leaves the screen.
        if (usingOldAPI) {
			Quiz.instance.GotoPrevScreen ();
		} else {
			if (depthIndex > 0) {
				var parent = parentStack.Pop ();
                Debug.Log(parent);
				depthIndex--;
				// The popped parent code is the level to reload. For example, after AddDepth("0")
				// and AddDepth("7"), the first Back requests parent "7" and the second requests
				// parent "0".
				ConnectionManager.instance.GetSoloTreePackageList (parent, delegate(string result) {
                    Debug.Log(result);
					OnGetPackageListSuccess(result);
				}, delegate(string error) {
                    Debug.Log(error);
					ConnectionManager.instance.ShowPopUp (error, null, delegate {
						// Retry pushes the popped parent back and raises the depth again, so the
						// next Back pops and requests the same level.
						AddDepth (parent);
						Back ();
					}, LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, LeanLocalization.GetTranslationText("CloseButton"));
				});
			} else {
				Quiz.instance.GotoPrevScreen ();
			}
		}
	}

	public void SaveProgress (string matchID, List<object> result)
	{
		Dictionary<string, object> row = null;

		var data = StringCache.Load (matchID);

		if (string.IsNullOrEmpty (data)) {
			// With no cached match for this ID, only a popup is shown and nothing is saved.
			ConnectionManager.instance.ShowPopUp (LeanLocalization.GetTranslationText ("MatchNotFound"), null, ConnectionManager.instance.ClosePopUp, "CLOSE", null);
			return;
		} else {
			row = MiniJSON.Json.Deserialize (data) as Dictionary<string, object>;
			// Only the "result" list is replaced, and the other cached fields stay as they were.
			// CreateSlots counts this list to build the progress label.
			row ["result"] = result;

			StringCache.Save (matchID, MiniJSON.Json.Serialize (row));
		}		
	}

	public void UpdateSubSoloPackage ()
	{
		// Without arguments this fetches the tree from the root, whatever depth the screen is at.
		GetPackageList();
	}

	private void Update ()
	{
		if (Quiz.busy) {
			return;
		}

		// Escape acts as back unless a popup is open, so it does not close the list underneath a
		// popup.
		if (Input.GetKeyDown(KeyCode.Escape) && !ConnectionManager.instance.popupIsVisible) {
			Back();
		}
	}
}
