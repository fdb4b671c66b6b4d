/*
 * Shows a leaderboard screen that switches between monthly and all-time rankings, for either a
 * local or a global audience chosen by IsLocal. Which period is selected lives in the buttons'
 * interactable flags: ShowMonthly and ShowAlltime set them, and ShowLocal and ShowGlobal read
 * monthlyBtn to pick GetMonthlyLeaderBoard or GetAllTimeLeaderBoard. Those fetch through
 * ConnectionManager, cache each parsed board by region key, and hand it to BuildLeaderBoard, which
 * fills pooled slot rows and then scrolls to the player's row. Both caches are emptied on enable
 * and on preload, so each visit fetches again.
 */
using Data;
using Data.DailyLeaderboard;
using DG.Tweening;
using Facebook.Unity;
using Lean;
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utility;

[AddComponentMenu("Core/Daily LeaderBoard")]
public class DailyLeaderBoardScreen : BaseScreen
{
    [SerializeField]
    private DailyLeaderBoardSlot individualSlot;
    [SerializeField]
    private VerticalLayoutGroup leaderBoardGroup;
    [SerializeField]
    private NavBar navBar;
    [SerializeField]
    private Image banner;
    [SerializeField]
    private Sprite bannerGlobal;
    [SerializeField]
    private Sprite bannerLocal;
    [SerializeField]
    private Button allTimeBtn;
    [SerializeField]
    private Button monthlyBtn;
    [SerializeField]
    private Button topTenBtn;
    [SerializeField]
    private Button myRankBtn;
    [SerializeField]
    private Text regionText;

    /// <summary>
    /// Picks the request language ("id" or "en"), the banner, the heading text and the cache key
    /// used by ShowTop10 and ShowMyRank; it is read at each call rather than stored, so changing it
    /// affects the next load.
    /// </summary>
    public bool IsLocal;

    /// <summary>
    /// Created in Initiate from individualSlot; ClearLeaderBoardList and BuildLeaderBoard both use
    /// it, so Initiate must run before either.
    /// </summary>
    ComponentPool individualPool;

    Vector2 v2;

    /// <summary>
    /// Parsed monthly boards keyed by region: "all" for global and "id" for local views. A present
    /// entry is reused instead of fetched until OnEnable or OnPreloadScreen clears the dictionary.
    /// </summary>
    Dictionary<String, DailyPersonalBoard> cachedMonthlyData = new Dictionary<string, DailyPersonalBoard>();
    /// <summary>
    /// Same scheme for all-time boards, except that the local key is the player's country code.
    /// </summary>
    Dictionary<String, DailyPersonalBoard> cachedAllTimeData = new Dictionary<string, DailyPersonalBoard>();

    /// <summary>
    /// Last-in, first-out store of category settings written by SetScreen and the public push and
    /// pop methods; popping an empty stack throws InvalidOperationException.
    /// </summary>
    Stack<object> dataStack = new Stack<object>();

    public void pushStack(object data)
    {
        this.dataStack.Push(data);
    }

    public object popStack()
    {
        return this.dataStack.Pop();
    }

    public void ClearStack()
    {
        this.dataStack.Clear();
    }

    public override void Initiate()
    {
        base.Initiate();

        if (navBar != null)
        {
            navBar.Initiate();
            // Removing the old listeners first keeps the back button bound to Back only once, even
            // if Initiate runs again.
            navBar.back.onClick.RemoveAllListeners();
            navBar.back.onClick.AddListener(Back);
        }

        individualPool = new ComponentPool(individualSlot);
    }

    /// <summary>
    /// Fetches the monthly board unless it is cached under region; region serves only as the cache
    /// key, since the request always sends "all" with a language set by IsLocal. Rows are cleared
    /// up front, so the list stays empty while a request is in flight.
    /// </summary>
    void GetMonthlyLeaderBoard(Action onComplete = null, String region = "all", int count = 20, bool loadDataOnly = false)
    {
        ClearLeaderBoardList();
        // An empty region falls back to "id", the key ShowLocal, ShowTop10 and ShowMyRank use.
        if (string.IsNullOrEmpty(region))
        {
            region = "id";
        }
        if (!this.cachedMonthlyData.ContainsKey(region))
        {
            String period = "monthly";

            ConnectionManager.instance.GetDailyLeaderBoard(this.IsLocal ? "id" : "en", "all", period, count,
            (String result) =>
            {
                this.cachedMonthlyData[region] = new DailyPersonalBoard(Json.Deserialize(result) as Dictionary<String, object>, "list");
                // A reply that arrives after the all-time view was chosen is only cached.
                if (!loadDataOnly && !this.monthlyBtn.interactable)
                {
                    this.ClearLeaderBoardList();
                    this.BuildLeaderBoard(this.cachedMonthlyData[region]);
                }
                SafeInvoke(onComplete);
            },
            (String error) =>
            {
                // On failure a popup offers a retry, which repeats this call with the same
                // arguments, or a close button that only dismisses it.
                ConnectionManager.instance.ShowPopUp(error,
                    null,
                    () =>
                    {
                        this.GetMonthlyLeaderBoard(onComplete, region, count, loadDataOnly);
                    },
                    LeanLocalization.GetTranslationText("RetryButton"),
                    () =>
                    {
                        ConnectionManager.instance.ClosePopUp();
                    },
                    LeanLocalization.GetTranslationText("CloseButton"));
            });
        }
        else
        {

            // A cache hit completes at once: onComplete runs before the rows are rebuilt.
            SafeInvoke(onComplete);

            this.ClearLeaderBoardList();

            this.BuildLeaderBoard(this.cachedMonthlyData[region]);
        }
    }

    /// <summary>
    /// Mirrors GetMonthlyLeaderBoard for the all-time period, with region again used only as the
    /// cache key; on a cache hit it builds from the cache without invoking onComplete.
    /// </summary>
    void GetAllTimeLeaderBoard(Action onComplete = null, String region = "all", int count = 20, bool loadDataOnly = false)
    {
        ClearLeaderBoardList();
        if (!this.cachedAllTimeData.ContainsKey(region))
        {
            String period = "all";

            ConnectionManager.instance.GetDailyLeaderBoard(this.IsLocal ? "id" : "en", "all", period, count,
            (String result) =>
            {
                this.cachedAllTimeData[region] = new DailyPersonalBoard(Json.Deserialize(result) as Dictionary<String, object>, "list");
                // A reply that arrives after the monthly view was chosen is only cached; otherwise
                // the list is cleared again, as on the monthly path.
                if (!loadDataOnly && this.monthlyBtn.interactable)
                {
                    this.ClearLeaderBoardList();
                    this.BuildLeaderBoard(this.cachedAllTimeData[region]);
                }
                SafeInvoke(onComplete);
            },
            (String error) =>
            {
                ConnectionManager.instance.ShowPopUp(
                    error,
                    null,
                    () =>
                    {
                        // The retry reloads with loadDataOnly false, so a successful retry can
                        // draw rows.
                        this.GetAllTimeLeaderBoard(onComplete, region, count, false);
                    },
                    LeanLocalization.GetTranslationText("RetryButton"),
                    () =>
                    {
                        ConnectionManager.instance.ClosePopUp();
                    },
                    LeanLocalization.GetTranslationText("CloseButton"));
            });
        }
        else
        {
            this.BuildLeaderBoard(this.cachedAllTimeData[region]);
        }
    }

    public override void OnPreloadScreen(Action onComplete = null)
    {
        // Start time for the load duration that OnEnterCameraEnd logs.
        Quiz.lastTime = Time.realtimeSinceStartup;
        if (regionText != null)
        {
            regionText.text = (this.IsLocal) ? "INDONESIAN LEADERBOARD" : "GLOBAL LEADERBOARD";
        }
        banner.overrideSprite = (this.IsLocal) ? bannerLocal : bannerGlobal;
        // Emptying both caches forces ShowMonthly to fetch fresh data rather than reuse an earlier
        // visit's board.
        if (this.cachedMonthlyData != null)
        {
            this.cachedMonthlyData.Clear();
        }
        if (this.cachedAllTimeData != null)
        {
            this.cachedAllTimeData.Clear();
        }
        // onComplete goes to the monthly load, not to the base call, so it fires only after the
        // fresh monthly data has been received.
        this.ShowMonthly(onComplete, 20, false);
        base.OnPreloadScreen();

    }

	/// <summary>
	/// Clears both caches each time the object is enabled, so boards from an earlier activation are
	/// not reused.
	/// </summary>
	private void OnEnable()
	{
        if (this.cachedMonthlyData != null)
		{
            this.cachedMonthlyData.Clear();
		}
        if (this.cachedAllTimeData != null)
		{
            this.cachedAllTimeData.Clear();
		}
	}

	public override void OnEnterCameraEnd()
    {
        base.OnEnterCameraEnd();

        // Example: lastTime 10.0 and a current time of 12.5 log 2.5 seconds from preload to the
        // end of the camera entry.
        float elapsedTime = Time.realtimeSinceStartup - Quiz.lastTime;
        Quiz.GAV4LogEvent("LOADING_TIMES", "PLAYER_LOCAL_LEADERBOARD_LOADING", Quiz.instance.playerData.Name, elapsedTime);
    }

    public override void OnPreEnterCamera()
    {
        base.OnPreEnterCamera();
        if (navBar != null)
        {
            navBar.RefreshInfo(false, true);
        }

    }

    public void SetScreen(Sprite iconSprite, String selectedCategoryName, String description, String selectedCategory, String lang, bool push = true)
    {
        // Nothing is pushed or popped while the settings screen is open.
        if (Quiz.instance.settingScreen.gameObject.activeInHierarchy)
            return;
        if (push)
        {
            dataStack.Push(new Dictionary<string, object>()
            {
                { "icon", iconSprite },
                { "name", selectedCategoryName },
                { "desc", description },
                { "cat", selectedCategory },
                { "lang", lang }
            });
        }
        else
        {
            // With push false the latest entry is taken off the stack and read back by the same
            // keys used when pushing.
            Dictionary<String, System.Object> temp = dataStack.Pop() as Dictionary<String, System.Object>;
            iconSprite = temp.Field<Sprite>("icon");
            selectedCategoryName = temp.Field<string>("name");
            description = temp.Field<string>("desc");
            selectedCategory = temp.Field<string>("cat");
            lang = temp.Field<string>("lang");
        }
    }

    /// <summary>
    /// Marks all-time as chosen by disabling its button and enabling the monthly one, then loads 20
    /// rows through ShowLocal or ShowGlobal, which read that flag.
    /// </summary>
    public void ShowAlltime()
    {
        if (this.monthlyBtn != null)
        {
            this.monthlyBtn.interactable = true;
        }
        if (this.allTimeBtn != null)
        {
            this.allTimeBtn.interactable = false;
        }
        if (this.IsLocal)
        {
            this.ShowLocal(20);
        }
        else
        {
            this.ShowGlobal(20);
        }
    }

    /// <summary>
    /// Rebuilds from the cached monthly reply's raw JSON using its "list" rows; the monthly board
    /// for "id" or "all" must already be cached, since the dictionary indexer throws otherwise.
    /// </summary>
    public void ShowTop10()
    {
        this.ClearLeaderBoardList();
        this.topTenBtn.interactable = false;
        this.myRankBtn.interactable = true;
        this.BuildLeaderBoard(new DailyPersonalBoard(Json.Deserialize(cachedMonthlyData[(this.IsLocal) ? "id" : "all"].raw) as Dictionary<String, object>, "list"));
    }
    /// <summary>
    /// Same as ShowTop10 but reads the "nearby" rows; the two buttons' flags mark which of the pair
    /// is showing.
    /// </summary>
    public void ShowMyRank()
    {
        this.ClearLeaderBoardList();
        this.topTenBtn.interactable = true;
        this.myRankBtn.interactable = false;
        this.BuildLeaderBoard(new DailyPersonalBoard(Json.Deserialize(cachedMonthlyData[(this.IsLocal) ? "id" : "all"].raw) as Dictionary<String, object>, "nearby"));
    }
    public void ShowMonthly(int count = 20)
    {
        this.ShowMonthly(null, count, false);
    }
    /// <summary>
    /// Selects monthly by making monthlyBtn non-interactable, the flag that ShowLocal, ShowGlobal
    /// and the fetch callbacks test, then loads.
    /// </summary>
    public void ShowMonthly(Action OnComplete, int count = 20, bool loadDataOnly = false)
    {
        if (this.monthlyBtn != null)
        {
            this.monthlyBtn.interactable = false;
        }
        if (this.allTimeBtn != null)
        {
            this.allTimeBtn.interactable = true;
        }
        if (this.IsLocal)
        {
            this.ShowLocal(OnComplete, count, loadDataOnly);
        }
        else
        {
            this.ShowGlobal(OnComplete, count, loadDataOnly);
        }
    }

    /// <summary>
    /// The banner is set after the load starts; on a cache hit the rows are already rebuilt by
    /// then.
    /// </summary>
    public void ShowLocal(int count = 20)
    {
        this.ShowLocal(null, count);
        banner.overrideSprite = bannerLocal;
    }

    public void ShowGlobal(int count = 20)
    {
        this.ShowGlobal(null, count);
        banner.overrideSprite = bannerGlobal;
    }

    public void ShowGlobal(Action OnComplete, int count = 20, bool loadDataOnly = false)
    {
        // A non-interactable monthly button means monthly is selected; global loads use the
        // default "all" cache key.
        if (this.monthlyBtn.interactable == false)
        {
            this.GetMonthlyLeaderBoard(OnComplete, count: count, loadDataOnly: loadDataOnly);
        }
        else
        {
            this.GetAllTimeLeaderBoard(OnComplete, count: count, loadDataOnly: loadDataOnly);
        }
    }

    public void ShowLocal(Action OnComplete, int count = 20, bool loadDataOnly = false)
    {
        if (this.monthlyBtn.interactable == false)
        {
            this.GetMonthlyLeaderBoard(OnComplete, "id", count, loadDataOnly);
        }
        else
        {
            // Local all-time boards are cached under the player's country code, or under an empty
            // string when playerData is null.
            this.GetAllTimeLeaderBoard(OnComplete, Quiz.instance.playerData != null ? Quiz.instance.playerData.Country.Code : string.Empty, count, loadDataOnly);
        }
    }

    public void ClearLeaderBoardList()
    {
        // Always takes child 0 and relies on Put detaching that slot from the group; if it stayed,
        // childCount would never fall and the loop would not end.
        while (leaderBoardGroup.transform.childCount > 0)
        {
            var nb = leaderBoardGroup.transform.GetChild(0).GetComponent<DailyLeaderBoardSlot>();
            individualPool.Put(nb);
        }
    }

    /// <summary>
    /// Lays out one pooled row per entry, plus the player's own row when needed, then starts the
    /// scroll to the player. Null Entries leaves the list as it is, with no scroll.
    /// </summary>
    void BuildLeaderBoard(DailyPersonalBoard data)
    {
        if (data.Entries == null)
        {
            return;
        }

        List<DailyPersonalBoard.Entry> tempLeaderboard = new List<DailyPersonalBoard.Entry>();
        tempLeaderboard.AddRange(data.Entries);

        // A rank past the end of the list with no row of the player's own (the "nearby" rows hold
        // it) means the player is not among the returned entries, so a row built from local player
        // data and the server's Me values is appended last.
        if (data.Me.Rank > tempLeaderboard.Count && !tempLeaderboard.Any(e => e.PlayerId == Quiz.instance.playerID))
        {
            // Example: 20 entries without the player and Me.Rank 57 give 21 rows, the last ranked
            // 57 with the server's points, level and exp.
            tempLeaderboard.Add(new DailyPersonalBoard.Entry
            {
                PlayerId = Quiz.instance.playerData.PlayerId,
                Name = Quiz.instance.playerData.Name,
                FacebookId = Quiz.instance.playerData.FacebookId,
                Country = new DailyPersonalBoard.Area { Code = Quiz.instance.playerData.Country.Code, Name = Quiz.instance.playerData.Country.Name },
                Region = new DailyPersonalBoard.Area { Code = Quiz.instance.playerData.Region.Code, Name = Quiz.instance.playerData.Region.Name },
                Exp = data.Me.Exp,
                Level = data.Me.Level,
                Points = data.Me.Points,
                Rank = data.Me.Rank
            });
        }

        foreach (var e in tempLeaderboard)
        {
            var nb = individualPool.Get<DailyLeaderBoardSlot>();
            // Passing false keeps the slot's local layout values rather than its world position,
            // and the scale is set to one for each reused slot.
            nb.transform.SetParent(leaderBoardGroup.transform, false);
            nb.transform.localScale = Vector3.one;

            nb.FillWith(e, this.IsLocal);
        }

        // The scroll runs as a coroutine because it has to wait a frame for the new rows to be
        // placed.
        StartCoroutine(GoToSelected(Quiz.instance.playerID));
    }

    public override void OnLeaveCameraEnd()
    {
        base.OnLeaveCameraEnd();
        if (Quiz.isQuitting)
            return;
    }

    private void Back()
    {
        // Navigation is ignored while Quiz.busy is set, for both the nav bar button and Escape.
        if (Quiz.busy)
            return;

        Quiz.instance.GotoPrevScreen();
    }

    IEnumerator GoToSelected(String code)
    {
        // Waiting one frame lets the layout group place the new rows before their positions are
        // read.
        yield return 0;

        Transform tr = FindChild(code);
        if (tr != null)
        {
            RectTransform rt = tr.GetComponent<RectTransform>();

            // Requires the ScrollRect on the row's great-grandparent; any other hierarchy yields
            // null here.
            ScrollRect sr = tr.parent.parent.parent.GetComponent<ScrollRect>();
            // The row's y as a fraction of the group's height, shifted by 0.4 and clamped to 0..1;
            // a row at y -300 in a group 1000 high gives 0.4 - 0.3 = 0.1.
            sr.verticalNormalizedPosition = Mathf.Clamp01(0.4f + rt.localPosition.y * 1f / rt.parent.GetComponent<RectTransform>().rect.height);
        }
    }

    /// <summary>
    /// Linear search comparing each slot's code with val; returns the first match, or null when
    /// none matches.
    /// </summary>
    Transform FindChild(String val)
    {
        for (int i = 0; i < leaderBoardGroup.transform.childCount; i++)
        {
            if (leaderBoardGroup.transform.GetChild(i).GetComponent<DailyLeaderBoardSlot>().code == val)
            {
                return leaderBoardGroup.transform.GetChild(i);
            }
        }

        return null;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape does nothing while a connection popup is showing.
            if (ConnectionManager.instance.popupIsVisible)
            {
                return;
            }
            Back();
        }
    }
}
