/*
 * Drives the home screen by fetching the waiting list, player coins and match history in parallel,
 * then filling pooled challenge, waiting and history slot views from the JSON replies. Each fetch
 * reports into one shared status dictionary. Once no stage is still Started, CheckStageStatus
 * either runs the completion callback or shows a retry/quit popup that reloads only the failed
 * stages. Badges load alongside from a string cache or the server. Escape handling, the refresh on
 * regaining focus, and the buttons all route through the Quiz singleton, and several of them do
 * nothing while Quiz.busy is set.
 */
using Data;
using MiniJSON;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Lean;
using System;
using Utility;

[AddComponentMenu("Core/DuelListScreen")]
public class HomeScreen : BaseScreen
{
	/// <summary>
	/// Each value is one server fetch, which LoadDataInParalel maps to a load call and a method
	/// that processes the reply.
	/// </summary>
	private enum DataStage
	{
		WaitingList,
		PlayerDetail,
		History
	}
	
	/// <summary>
	/// A stage stays Started until its success or error callback fires.
	/// </summary>
	private enum LoadingStatus
	{
		Started,
		Success,
		Failure
	}

    [SerializeField]
    NavBar navBar;

    [SerializeField]
    Button newsButton;

    [SerializeField]
    Profile profile;

    [SerializeField]
    VerticalLayoutGroup challengeScrollRect;

    [SerializeField]
    VerticalLayoutGroup waitingScrollRect;

    [SerializeField]
    ChallengeSlot challengeSlot;

    [SerializeField]
    WaitingSlot waitingSlot;

    [SerializeField]
    HistorySlot historySlot;

    [SerializeField]
    VerticalLayoutGroup scrollableGroup;

    [SerializeField]
    Text numOfBadges;

    [SerializeField]
    Text activeSlot;

    [SerializeField]
    Text noActiveSlot;

    [SerializeField]
    EmptySlot emptySlot;

    [SerializeField]
    GameObject[] temporarySlot;

    [SerializeField]
    GameObject challengeBar;

    [SerializeField]
    GameObject waitingBar;

    [SerializeField]
    GameObject historyBar;

    [SerializeField]
    GameObject newsBtn;

	/// <summary>
	/// Created in Initiate from the slot prefabs. ClearSlots returns shown slots to these pools and
	/// Get reuses them, so Initiate must run before any load callback.
	/// </summary>
	Utility.ComponentPool challengeSlotPool;
	Utility.ComponentPool waitSlotPool;
	Utility.ComponentPool historySlotPool;

	/// <summary>
	/// Holds realtimeSinceStartup from the moment focus was lost, and stays zero until the first
	/// loss.
	/// </summary>
	float lostFocusPeriod = 0;
	
	public override void Initiate()
	{
		base.Initiate();
		navBar.Initiate();
        challengeSlotPool = new Utility.ComponentPool(challengeSlot);
        waitSlotPool = new Utility.ComponentPool(waitingSlot);
        historySlotPool = new Utility.ComponentPool(historySlot);
	}

	/// <summary>
	/// Runs after every single stage callback. With three stages where two succeeded and one is
	/// still Started, it does nothing. If that last one then fails, the popup appears, and Retry
	/// reloads only that stage with a fresh status dictionary, so stages that already succeeded are
	/// not fetched again.
	/// </summary>
	void CheckStageStatus(Action onComplete, Dictionary<DataStage, LoadingStatus> status)
	{
		// Check if all stages have finished before taking further action
		bool allHasBeenStarted = status.All((e) => e.Value != LoadingStatus.Started);
		
		if(allHasBeenStarted)
		{
			// Check if all stages return SUCCESS before invoking onComplete callback
			bool allSuccess = status.All((e) => e.Value == LoadingStatus.Success);
			
			if(allSuccess) 
				onComplete.SafeInvoke();
			else
			{
				// Notify player that there is loading problem

                string noConnect = Lean.LeanLocalization.GetTranslationText(UnityEngine.Random.value > 0.5? "NoConnection":"NoConnection1");

                // The lambda given with the retry label closes the popup if it is still open and
                // restarts the failed stages with the same onComplete. Application.Quit is given
                // with the quit label.
                ConnectionManager.instance.ShowPopUp(noConnect, null, () => {
                    if (ConnectionManager.instance.popupIsVisible)
                        ConnectionManager.instance.ClosePopUp();

                    var failedStages = status
                        .Where((e) => e.Value == LoadingStatus.Failure)
                        .Select((e) => e.Key)
                        .ToArray();

                    LoadDataInParalel(onComplete, failedStages);
                },
                 LeanLocalization.GetTranslationText("RetryButton"), Application.Quit, LeanLocalization.GetTranslationText("QuitButton"), false);
					
                
			}
		}
	}

    public void SumbitQuestion()
    {
        Quiz.instance.SubmitQuestion();
    }

    /// <summary>
    /// Starts every stage without waiting, so replies can arrive in any order. An empty stages
    /// array starts nothing and never calls onComplete.
    /// </summary>
    void LoadDataInParalel(Action onComplete, params DataStage[] stages)
	{
		// ToDictionary throws on duplicate keys, so each stage may be passed at most once.
		var status = stages.ToDictionary((stage) => stage, (stage) => LoadingStatus.Started);

		foreach(var entry in status)
		{
            Logger.Log("Load Data : " + entry.Key.ToString());
			// Copied to a local inside the loop so each callback closure marks its own stage.
			var stage = entry.Key;
			Action<string> procMethod;
			Action<Action<string>, Action<string>> loadMethod;

			switch(stage)
			{
                case DataStage.WaitingList:
                        procMethod = GetWaitingListSuccess;
                        loadMethod = ConnectionManager.instance.GetWaitingList;
                    break;

                case DataStage.PlayerDetail:
                        procMethod = GetPlayerDetailSuccess;
                        loadMethod = ConnectionManager.instance.GetPlayerCoins;
                    break;

				case DataStage.History:
						procMethod = GetHistorySuccess;
						// The lambda adapts GetHistory's three-argument call to the two-callback
						// shape loadMethod expects.
						loadMethod = (onSuccess, onError) => ConnectionManager.instance.GetHistory(onSuccess, onError, 5);
					break;
				default:
					// Reached only if DataStage gains a value without a case here.
					throw new UnityException("Unknown DataStage {0}".With(stage));
			}

			loadMethod(
				(result) => 
				{
					Logger.Log("Success Loading Stage => {0}".With(stage));
					// The reply is processed before the stage is marked Success, so the slots are
					// filled before onComplete can run.
					procMethod.SafeInvoke(result);
					status[stage] = LoadingStatus.Success;
					CheckStageStatus(onComplete, status);
				}, 
				(errMsg) => 
				{
					Logger.Log("Failed Loading Stage => {0}".With(stage));
					status[stage] = LoadingStatus.Failure;
					CheckStageStatus(onComplete, status);
				});
		}
	}
	
	/// <summary>
	/// On regaining focus, the screen refreshes only if Quiz is not busy and at least 15 seconds
	/// have passed since focus was lost. For example, losing focus at 100s and returning at 110s
	/// gives a diff of 10, so no refresh; returning at 120s refreshes.
	/// </summary>
	void OnApplicationFocus(bool focus)
	{
		if(focus)
		{
			var diff = Time.realtimeSinceStartup - lostFocusPeriod;

			if(Quiz.busy || diff < 15) return;
				
			Refresh();

			return;
		}

		lostFocusPeriod = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Drops any question list held by Quiz, then reloads all three stages. The nav bar and profile
	/// are refreshed, and onComplete is called, only after all three stages succeed.
	/// </summary>
	public void Refresh(Action onComplete = null)
	{
		if(Quiz.instance.questions != null)
		{
			Quiz.instance.questions.Clear();
			Quiz.instance.questions = null;
		}
		
		LoadDataInParalel(() => 
			{
				navBar.RefreshInfo(false, true);
                profile.RefreshInfo();
				onComplete.SafeInvoke();
			}, 
			DataStage.WaitingList, 
			DataStage.PlayerDetail,
			DataStage.History);
	}

	public override void OnPreEnterCamera()
	{
        base.OnPreEnterCamera();
        
        // The rival and category choice are kept only when arriving from the title screen.
        if(Quiz.instance.prevScreen != Quiz.instance.titleScreen)
        {
            Quiz.instance.rivalID = null;
            Quiz.instance.selectedCategoryCode = null;
        }
	}
	
	public override void OnEnterCameraEnd()
	{
		// Quiz.lastTime is set in OnPreloadScreen, so dt covers the time from preload until the
		// camera finishes entering.
		var dt = Time.realtimeSinceStartup - Quiz.lastTime;
		
		Quiz.GAV4LogEvent("LOADING_TIMES", "HOME_SCREEN_LOADING", Quiz.instance.playerData.Name, dt, true);
		ConnectionManager.instance.ClosePopUp();
		AdsManager.instance.RefreshAd();
		
		SoundManager.instance.PlayBGM(SoundManager.BGMType.MAIN_MENU);
	}
	
    public override void OnPreloadScreen(Action onComplete = null)
    {
		Quiz.lastTime = Time.realtimeSinceStartup;

		// The flag is cleared first so later preloads skip the reload until something sets it
		// again. onComplete goes to Refresh, so it waits for all three stages; badge loading is
		// not part of that wait.
		if(Quiz.updateHomeScreen)
		{
			Quiz.updateHomeScreen = false;
			
			Refresh(onComplete);
			
			// GetBadgeSuccess writes this key, so the server is asked for badges only while the
			// cache is empty.
			var cachedBadges = StringCache.Load("playerBadges");
			
			if(string.IsNullOrEmpty(cachedBadges))
			{
				Logger.Log("Load badge from server");
				
    	        ConnectionManager.instance.GetBadges(
    				GetBadgeSuccess, 
    				GetBadgesFailed, 
    				true, 
    				false);
			}
			else
			{
				Logger.Log("Load badge from cache");
				GetBadgeSuccess(cachedBadges);
			}
			return;
		}
		
		onComplete.SafeInvoke();
    }
	
	public override void OnLeaveCameraEnd()
	{
		base.OnLeaveCameraEnd();
		
		if(Quiz.isQuitting) return;
	}

	void ClearSlots(Type type, VerticalLayoutGroup parent, Utility.ComponentPool pool)
	{
		// Passing true includes inactive children, so hidden slots are also returned to the pool.
		// History and waiting slots share waitingScrollRect, and the type filter keeps each clear
		// to its own kind.
		var comps = parent.GetComponentsInChildren(type, true);

		foreach(var comp in comps)
			pool.Put(comp);
	}

	public void GetNewsSuccess(string result)
	{
		Logger.Log("Got News");
		var convertedResult = Json.Deserialize(result) as Dictionary<string, object>;
		Quiz.instance.news.Initialize(convertedResult);

		// The news button is hidden and disabled while there is no news.
		newsButton.gameObject.SetActive(!Quiz.instance.news.IsEmpty);
		newsButton.interactable = !Quiz.instance.news.IsEmpty;

		if(Quiz.instance.news.ContainUnread)
		{
			Logger.Log("Showing News");
			Quiz.instance.news.Show();
		}
	}

	public void OnNewsClicked()
	{
		// Shows the news already held, then reloads it from the server.
		Quiz.instance.news.Show();

		ConnectionManager.instance.GetNews(
			(result) => 
			{
				var convertedResult = Json.Deserialize(result) as Dictionary<string, object>;
				Quiz.instance.news.Initialize(convertedResult);
			},
			(error) => Debug.LogError(error)
		,false);
	}

	void GetWaitingListSuccess(string waitingListJSON)
	{			
		var waitingListResult = Json.Deserialize(waitingListJSON) as Dictionary<string, object>;
        Quiz.instance.tempSlotPrice = waitingListResult.Field<int>("coin");
		// Refreshes the TempFreeSlot children after the new slot price is stored.
		foreach(TempFreeSlot slot in GetComponentsInChildren(typeof(TempFreeSlot), true)) slot.Refresh();
		var waitingList = waitingListResult == null? new List<object>() : waitingListResult.Field<List<object>>("match");

        var entries = waitingList
            .GroupBy((entry) => {
                var convertedEntry = entry as Dictionary<string, object>;

                // An entry counts as a challenge only if its status is "challenge", its
                // match_result is a dictionary and match_turn is "yes". Every other entry becomes
                // a waiting slot.
                return convertedEntry.Field<string>("match_status") == "challenge" &&
                       convertedEntry["match_result"] is Dictionary<string, object> &&
					    convertedEntry.Field<string>("match_turn") == "yes";
            })
            .ToDictionary((g) => g.Key, (g) => g.ToList());

		// A group with no entries is missing from the dictionary, so an empty list stands in for
		// it.
		var challengeSlots = entries.ContainsKey(true)? entries[true] : new List<object>();
		var waitingSlots = entries.ContainsKey(false)? entries[false] : new List<object>();

		Action<Component, Transform> SetSlotAndParent = (slot, parent) => 
		{
			slot.transform.SetParent(parent);
			slot.transform.localScale = Vector3.one;
		};
		
		// Clear Challenge Slot First
		
		ClearSlots(typeof(ChallengeSlot), challengeScrollRect, challengeSlotPool);
		
		challengeBar.SetActive(challengeSlots.Count > 0);
		foreach(var entry in challengeSlots)
		{
			var comp = challengeSlotPool.Get<ChallengeSlot>();
			
			comp.challengeData = entry as Dictionary<string, object>;
			
			SetSlotAndParent(comp, challengeScrollRect.transform);
		}
		
		// Clear WaitingSlot First
		
		ClearSlots(typeof(WaitingSlot), waitingScrollRect, waitSlotPool);

		waitingBar.SetActive(true);

		var numOfActiveSlot = waitingListResult.Field<int>("slot");
		
		// The list is reversed and each slot is then moved to the first sibling, which restores
		// the original order at the top of the group. For example, A,B,C becomes C,B,A, and
		// inserting each at the front yields A,B,C above the history slots.
		waitingSlots.Reverse();
		
		
		foreach(var entry in waitingSlots)
		{
			var comp = waitSlotPool.Get<WaitingSlot>();
			
			comp.waitingData = entry as Dictionary<string, object>;
			
			SetSlotAndParent(comp, waitingScrollRect.transform);
			comp.transform.SetAsFirstSibling();
		}

		// Header Section
		activeSlot.text = numOfActiveSlot.ToString();
		// StartGame reads this flag; zero or fewer free slots counts as full.
		Quiz.isSlotFull = numOfActiveSlot <= 0;
		noActiveSlot.text = LeanLocalization.GetTranslationText(waitingSlots.Count == 0? "NoActiveSlot" : "HaveActiveSlot")
										.With(waitingSlots.Count.ToString());
	}

	void GetBadgeSuccess(string res)
	{	
		// The raw reply is cached before parsing. A cached string passed back in is simply saved
		// again.
		StringCache.Save("playerBadges", res);

		var badgeResult = Json.Deserialize(res) as Dictionary<string, object>;
		var badges = badgeResult == null? new List<object>() : badgeResult.Field<List<object>>("badges");

		Quiz.instance.Badges = badges.Select((data) => new Badge(data as Dictionary<string, object>)).ToList();
	}

	void GetBadgesFailed(string res)
	{		 
		Logger.Log("failed");
	}

	void GetPlayerDetailSuccess(string res)
	{	
		Logger.Log(res);
		var correctRes = Json.Deserialize(res) as Dictionary<string, object>;
		Quiz.instance.playerData.Coin = correctRes.Field<int>("coin");
		// The "gold" field is stored as Gems.
		Quiz.instance.playerData.Gems = correctRes.Field<int>("gold");
		// Re-runs the nav bar's OnEnable handler so it shows the new amounts. DontRequireReceiver
		// avoids an error if no handler exists.
		navBar.SendMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
	}

	void GetHistorySuccess(string res)
	{	
		var historyResult = Json.Deserialize(res) as Dictionary<string, object>;
		var historyData = historyResult == null? new List<object>() : historyResult.Field<List<object>>("histories");

		ClearSlots(typeof(HistorySlot), waitingScrollRect, historySlotPool);

		foreach(var entry in historyData)
		{
			var comp = historySlotPool.Get<HistorySlot>();
				
			// History slots are appended after the waiting slots, which were moved to the front.
			comp.transform.SetParent(waitingScrollRect.transform);
			comp.transform.localScale = Vector3.one;
			comp.historyData = entry as Dictionary<string, object>;
		}
	}
	
	public void Back()
	{
		if (Quiz.busy)
			return;

		// Returns to the previous screen if that was the main menu; otherwise it opens the main
		// menu directly.
		if (Quiz.instance.prevScreen == Quiz.instance.mainMenu)
			Quiz.instance.GotoPrevScreen();
		else
			Quiz.instance.ChangeScreen(Quiz.instance.mainMenu);
	}

	void Update()
	{
		// Escape is ignored while busy or while a connection popup is open. Otherwise it closes
		// settings first, then news, and only then goes back.
		if (Quiz.busy || !Input.GetKeyDown(KeyCode.Escape) || ConnectionManager.instance.popupIsVisible)
			return;

		if(Quiz.instance.settingScreen.gameObject.activeInHierarchy)
			Quiz.instance.settingScreen.Close();
		else if(Quiz.instance.news.gameObject.activeInHierarchy)
			Quiz.instance.news.Close();
		else
			Back();
	}

    public void StartGame()
    {
        if (Quiz.busy)
            return;

        // When slots are full, the popup's callback still leads to the category screen.
        if(Quiz.isSlotFull)
            OpenPopUp(LeanLocalization.GetTranslationText("Slotisfull"), () => Quiz.instance.ChangeScreen(Quiz.instance.categoryScreen));
        else
            Quiz.instance.ChangeScreen(Quiz.instance.categoryScreen);
    }

    public void OpenProfile()
    {
        if (Quiz.busy)
            return;

        // The profile screen is filled with the current player data and badges before switching to
        // it.
        Quiz.instance.profileScreen.RefreshInfo(Quiz.instance.playerData);
        Quiz.instance.profileScreen.RebuildFandomList(Quiz.instance.Badges);
        Quiz.instance.ChangeScreen(Quiz.instance.profileScreen);
    }

    public void OpenPopUp(string str = null, System.Action onBuy = null)
    {
        Quiz.instance.ShowPopUp(str, onBuy);
    }
}
