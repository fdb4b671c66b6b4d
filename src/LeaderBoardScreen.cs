/*
 * Shows the selected quiz category's leaderboard as either player rows or area rows, over either
 * the whole world or the player's own country. The current tab and scope are held only in button
 * states: a non-interactable indiBtn means the individual tab, and a non-interactable localIndiBtn
 * means the local scope. ShowIndiGroup and ShowGlobalGroup set the tab, ShowGlobal and ShowLocal
 * set the scope, and both then call a Get method. That method either sends a request through
 * ConnectionManager or reuses a board cached per region, and a Build method fills the layout group
 * from pooled slots and scrolls to the player's own row. SetScreen keeps a stack of header data,
 * so screens that return here can restore an earlier category header.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Utility;

[AddComponentMenu("Core/LeaderBoard")]
public class LeaderBoardScreen : BaseScreen
{

    #region FIELDS

    [SerializeField]
    LeaderBoardSlot individualSlot;
    [SerializeField]
    LeaderBoardSlot regionalSlot;

    [SerializeField]
    VerticalLayoutGroup leaderBoardGroup;

    [SerializeField]
    NavBar navBar;

    [SerializeField]
    Text title;
    [SerializeField]
    Text desc;
    [SerializeField]
    Image icon;

    [SerializeField]
    Button globalIndiBtn;
    [SerializeField]
    Button localIndiBtn;
    [SerializeField]
    Button grupBtn;
    [SerializeField]
    Button indiBtn;

    /// <summary>
    /// Derived from button state rather than stored, so it changes as soon as ShowLocal or
    /// ShowGlobal toggles the buttons.
    /// </summary>
    public bool IsLocal { get { return !localIndiBtn.interactable; } }

    ComponentPool individualPool;
    ComponentPool regionalPool;

    Vector2 v2;

    /// <summary>
    /// Both caches are keyed by the region argument, either "all" or the player's country code, and
    /// are emptied on every preload.
    /// </summary>
    Dictionary<string, Data.Leaderboard.PersonalBoard> cachedIndiData = new Dictionary<string, Data.Leaderboard.PersonalBoard>();
    Dictionary<string, Data.Leaderboard.AreaBoard> cachedGroupData = new Dictionary<string, Data.Leaderboard.AreaBoard>();

    /// <summary>
    /// Holds header dictionaries built by SetScreen when push is true, along with anything pushed
    /// through pushStack.
    /// </summary>
    Stack<object> dataStack = new Stack<object>();

    #endregion

    #region CALLS

    public void pushStack(object data)
    {
        dataStack.Push(data);
    }

    public object popStack()
    {
        // Stack.Pop throws InvalidOperationException when the stack is empty, so every pop needs a
        // matching earlier push.
        return dataStack.Pop();
    }

    public void ClearStack()
    {
        dataStack.Clear();
    }

    public override void Initiate()
    {
        base.Initiate();
        navBar.Initiate();
        // Removing the listeners first means a repeated Initiate still leaves a single Back
        // handler on the button.
        navBar.back.onClick.RemoveAllListeners();
        navBar.back.onClick.AddListener(Back);
        // Each pool is built from its slot, so area rows and player rows are recycled separately.
        individualPool = new ComponentPool(individualSlot);
        regionalPool = new ComponentPool(regionalSlot);
    }

    void GetIndividualLeaderBoard(Action onComplete = null, string region = "all")
    {
        // The preload call (with onComplete) only fills the cache, so it leaves the drawn board.
        if (onComplete == null)
            ClearLeaderBoardList();
        // On a cache hit no request is sent. The board is redrawn from the cache, or the callback
        // runs at once on the preload path.
        if (!cachedIndiData.ContainsKey(region))
        {
            string type = "player";
            string category = Quiz.instance.selectedCategoryCode;
            string language = Quiz.instance.selectedCategoryLanguage;
            ConnectionManager.instance.GetLeaderBoard(type, category, language, region,
                (result) => {
                    Dictionary<string, object> _json = Json.Deserialize(result) as Dictionary<string, object>;
                    Data.Leaderboard.PersonalBoard data = new Data.Leaderboard.PersonalBoard(_json);
                    cachedIndiData[region] = data;
                    // A non-null onComplete means the preload path, which only fills the cache.
                    // The board is drawn by the ShowIndiGroup call made before this request. A reply
                    // for a tab or scope no longer selected is only cached.
                    if (onComplete == null && !indiBtn.interactable && region == (IsLocal ? Quiz.instance.playerData.Country.Code : "all"))
                    {
                        ClearLeaderBoardList();
                        BuildIndividualLeaderBoard(data);
                    }
                    onComplete.SafeInvoke();
                },
                (error) =>
                {
                    // Retry calls this method again with the same callback and region, so a
                    // preload that succeeds on retry still completes.
                    ConnectionManager.instance.ShowPopUp(error, null, () => { GetIndividualLeaderBoard(onComplete, region); }, Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"), false);                 
                });
        }
        else if (onComplete == null)
            BuildIndividualLeaderBoard(cachedIndiData[region]);  
        else
            onComplete();
    }

    /// <summary>
    /// Unlike the individual version, this always clears the drawn list first, even when a callback
    /// is given.
    /// </summary>
    void GetGroupLeaderBoard(Action onComplete = null, string region = "all")
    {
        ClearLeaderBoardList();
        if (!cachedGroupData.ContainsKey(region))
        {
            // Local scope asks for regions inside the player's country, and global scope asks for
            // countries. In both cases the region argument is the cache key.
            string type = IsLocal ? "region" : "country";
            string category = Quiz.instance.selectedCategoryCode;
            string language = Quiz.instance.selectedCategoryLanguage;
            ConnectionManager.instance.GetLeaderBoard(type, category, language, region,
                (result) => {
                    Dictionary<string, object> _json = Json.Deserialize(result) as Dictionary<string, object>;
                    Data.Leaderboard.AreaBoard data = new Data.Leaderboard.AreaBoard(_json);
                    // The group cache is keyed only by region; "region" and "country" types share
                    // a key only when the region string matches. A reply for a tab or scope no
                    // longer selected is only cached.
                    cachedGroupData[region] = data;
                    // The board is drawn only if the group tab is still showing (indiBtn
                    // interactable) and the scope still matches this region.
                    if (indiBtn.interactable && region == (IsLocal ? Quiz.instance.playerData.Country.Code : "all"))
                    {
                        ClearLeaderBoardList();
                        BuildAreaLeaderBoard(data);
                    }
                    onComplete.SafeInvoke();
                },
                (error) =>
                {
                    // Retry calls this method again with the same callback and region.
                    ConnectionManager.instance.ShowPopUp(error, null, () => { GetGroupLeaderBoard(onComplete, region); }, Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"), false);
                });
        }
        else
            BuildAreaLeaderBoard(cachedGroupData[region]);
    }

    public override void OnPreloadScreen(Action onComplete = null)
    {
        // Records the start time so OnEnterCameraEnd can log how long the screen took from preload
        // to entry.
        Quiz.lastTime = Time.realtimeSinceStartup;

        if (cachedIndiData != null) cachedIndiData.Clear();
        if (cachedGroupData != null) cachedGroupData.Clear();
        // Resets the screen to the individual tab and loads it with null, which draws the board.
        // The call on the next line then requests "all" again with the callback, which only fills
        // the cache.
        ShowIndiGroup();
        GetIndividualLeaderBoard(onComplete, "all");
    }

    public override void OnEnterCameraEnd()
    {
        base.OnEnterCameraEnd();
        // Elapsed real time since OnPreloadScreen, unaffected by the game's time scale.
        float diffTime = Time.realtimeSinceStartup - Quiz.lastTime;
        Quiz.GAV4LogEvent("LOADING_TIMES", "PLAYER_LOCAL_LEADERBOARD_LOADING", Quiz.instance.playerData.Name, diffTime, true);
    }

    public override void OnPreEnterCamera()
    {
        base.OnPreEnterCamera();

        navBar.RefreshInfo(false, true);
    }

    public void SetScreen(Sprite iconSprite, string selectedCategoryName, string description, string selectedCategory, string lang, bool push = true)
    {
        // While the settings screen is active, nothing is pushed, popped or shown.
        if (Quiz.instance.settingScreen.gameObject.activeInHierarchy) return;

        if (push)
        {
            // Push
            Dictionary<string, object> dataSet = new Dictionary<string, object>();
            dataSet.Add("icon", iconSprite);
            dataSet.Add("name", selectedCategoryName);
            dataSet.Add("desc", description);
            dataSet.Add("cat", selectedCategory);
            dataSet.Add("lang", lang);
            dataStack.Push(dataSet);
        }
        else
        {
            // Pop
            Dictionary<string, object> dataPop = dataStack.Pop() as Dictionary<string, object>;

            iconSprite = dataPop.Field<Sprite>("icon");
            selectedCategoryName = dataPop.Field<string>("name");
            description = dataPop.Field<string>("desc");
            selectedCategory = dataPop.Field<string>("cat");
            lang = dataPop.Field<string>("lang");
        }

        icon.overrideSprite = iconSprite;
        title.text = selectedCategoryName;
        desc.text = description;
    }

    public void ShowGlobalGroup()
    {
        // Area boards are scoped by country, so the group tab cannot open until the player has set
        // one.
        if (string.IsNullOrEmpty(Quiz.instance.playerData.Country.Code))
        {
            ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("HaveNotSetCountry"), null, Quiz.instance.ProfileEdit, "EDIT", ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"), false);
        }
        else
        {
            // Sets the group tab, then reloads whichever scope is currently selected.
            indiBtn.interactable = true;
            grupBtn.interactable = false;
            if (IsLocal)
                ShowLocal();
            else
                ShowGlobal();
        }
    }

    public void ShowIndiGroup()
    {
        indiBtn.interactable = false;
        grupBtn.interactable = true;
        if (IsLocal)
            ShowLocal();
        else
            ShowGlobal();
    }

    public void ShowGlobal()
    {
        // Scope buttons are set before loading, because IsLocal and the cache key checks read
        // them.
        globalIndiBtn.interactable = false;
        localIndiBtn.interactable = true;
        if (!indiBtn.interactable)
            GetIndividualLeaderBoard(null, "all");
        else
            GetGroupLeaderBoard(null, "all");
    }

    public void ShowLocal()
    {
        // Local scope needs the country code as its region. Without one, a popup offers a profile
        // edit and the scope stays unchanged.
        if (string.IsNullOrEmpty(Quiz.instance.playerData.Country.Code))
        {
            ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("CountryNotSet"), null, Quiz.instance.ProfileEdit, "EDIT", ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"), false);
        }
        else
        {
            globalIndiBtn.interactable = true;
            localIndiBtn.interactable = false;
            if (!indiBtn.interactable)
                GetIndividualLeaderBoard(null, Quiz.instance.playerData.Country.Code);
            else
                GetGroupLeaderBoard(null, Quiz.instance.playerData.Country.Code);
        }
    }

    void ClearLeaderBoardList()
    {
        // The loop relies on each Put taking the slot out of leaderBoardGroup. If a slot stayed a
        // child, childCount would never drop.
        while (leaderBoardGroup.transform.childCount > 0)
        {
            LeaderBoardSlot slot = leaderBoardGroup.transform.GetChild(0).GetComponent<LeaderBoardSlot>();
            // The slot's own isRegional flag routes it back to the pool it came from.
            if (slot.isRegional)
                regionalPool.Put(slot);
            else
                individualPool.Put(slot);
        }
    }

    void BuildAreaLeaderBoard (Data.Leaderboard.AreaBoard data)
    {
        List<Data.Leaderboard.AreaBoard.Entry> _entries = new List<Data.Leaderboard.AreaBoard.Entry>();
        _entries.AddRange(data.Entries);
        // When the player's area ranks below the listed rows, a row is appended for it. For
        // example, with 10 entries and Rank 57, an 11th row showing rank 57 is added. It takes the
        // region when local or the country when global, and uses the player's FandomScore as its
        // points.
        if (data.Rank > _entries.Count)
            _entries.Add(new Data.Leaderboard.AreaBoard.Entry() {
                Area  = new Data.Leaderboard.AreaBoard.Area
                {
                    Code = IsLocal ? Quiz.instance.playerData.Region.Code : Quiz.instance.playerData.Country.Code,
                    Name = IsLocal ? Quiz.instance.playerData.Region.Name : Quiz.instance.playerData.Country.Name
                },
                Rank = data.Rank,
                Points = Quiz.instance.playerData.FandomScore,
                Players = 0,
                Exp = 0
            });
        foreach (Data.Leaderboard.AreaBoard.Entry entry in _entries)
        {
            LeaderBoardSlot _slot = regionalPool.Get<LeaderBoardSlot>();
            // Passing false keeps the pooled slot's local layout instead of keeping its world
            // position.
            _slot.transform.SetParent(leaderBoardGroup.transform, false);
            _slot.transform.localScale = Vector3.one;
            _slot.FillWith(entry, IsLocal);
        }
        // Scrolls to the row whose code matches the player's region in local scope, or the
        // player's country in global scope.
        StartCoroutine(GoToSelected(IsLocal ? Quiz.instance.playerData.Region.Code : Quiz.instance.playerData.Country.Code));
    }

    void BuildIndividualLeaderBoard(Data.Leaderboard.PersonalBoard data)
    {
        List<Data.Leaderboard.PersonalBoard.Entry> _entries = new List<Data.Leaderboard.PersonalBoard.Entry>();
        _entries.AddRange(data.Entries);
        // Same rule for players. With 20 entries, Me.Rank 25 appends the player as a 21st row,
        // while Me.Rank 20 or below appends nothing.
        if (data.Me.Rank > _entries.Count)
            _entries.Add(new Data.Leaderboard.PersonalBoard.Entry() {
                PlayerId = Quiz.instance.playerData.PlayerId,
                Name = Quiz.instance.playerData.Name,
                FacebookId = Quiz.instance.playerData.FacebookId,
                Country = new Data.Leaderboard.PersonalBoard.Area
                {
                    Code = Quiz.instance.playerData.Country.Code,
                    Name = Quiz.instance.playerData.Country.Name
                },
                Region = new Data.Leaderboard.PersonalBoard.Area
                {
                    Code = Quiz.instance.playerData.Region.Code,
                    Name = Quiz.instance.playerData.Region.Name
                },
                Exp = data.Me.Exp,
                Level = data.Me.Level,
                Points = data.Me.Points,
                Rank = data.Me.Rank
            });
        foreach (Data.Leaderboard.PersonalBoard.Entry entry in _entries)
        {
            LeaderBoardSlot _slot = individualPool.Get<LeaderBoardSlot>();
            _slot.transform.SetParent(leaderBoardGroup.transform, false);
            _slot.transform.localScale = Vector3.one;
            _slot.FillWith(entry, IsLocal);
        }
        // Looks for a slot whose code equals the player's ID.
        StartCoroutine(GoToSelected(Quiz.instance.playerID));
    }

    public override void OnLeaveCameraEnd()
    {
        base.OnLeaveCameraEnd();
        if (Quiz.isQuitting)
            return;
    }

    void Back()
    {
        // Navigation is ignored while Quiz.busy is set.
        if (Quiz.busy)
            return;
        Quiz.instance.GotoPrevScreen();
    }

    IEnumerator GoToSelected(string code)
    {
        // Waits one frame so the layout group has placed the new slots before their positions are
        // read.
        yield return 0;

        Transform tr = FindChild(code);
        if (tr != null)
        {
            RectTransform rt = tr.GetComponent<RectTransform>();
            // Expects the ScrollRect to sit three parents above the slot.
            ScrollRect rc = tr.parent.parent.parent.GetComponent<ScrollRect>();

            // Offsets 0.4 by the row's y position as a fraction of the content height, then clamps
            // to 0–1. For example, y = -300 and height 1000 give 0.4 - 0.3 = 0.1.
            rc.verticalNormalizedPosition = Mathf.Clamp01(0.4f + rt.localPosition.y * 1.0f / rt.parent.GetComponent<RectTransform>().rect.height);
        }
    }

    /// <summary>
    /// Linear scan that returns the first slot whose code equals val, or null if none matches. Any
    /// child without a LeaderBoardSlot would throw here.
    /// </summary>
    Transform FindChild(string val)
    {
        for (int i = 0; i < leaderBoardGroup.transform.childCount; i++)
        {
            if (leaderBoardGroup.transform.GetChild(i).GetComponent<LeaderBoardSlot>().code == val)
            {
                return leaderBoardGroup.transform.GetChild(i);
            }
        }
        return null;
    }

    void Update()
    {
        // Escape goes back only when no ConnectionManager popup is open, so it does not skip past
        // a retry or error dialog.
        if (Input.GetKeyDown(KeyCode.Escape))
            if (!ConnectionManager.instance.popupIsVisible)
                Back();
    }
    #endregion

}
