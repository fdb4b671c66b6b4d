/*
 * Drives the rival-selection screen. It fetches the player's game friends and then their
 * challengers from ConnectionManager, keeps each list in a timestamped cache, and renders both
 * into grids using RivalSlot instances from one shared pool. OnPreloadScreen chooses between
 * re-rendering the caches and fetching again. A successful friend fetch always chains into a
 * challenger fetch, so the two lists refresh together. Random matching and match creation copy the
 * server's JSON reply into Quiz.instance and then switch to the landing screen, and every failed
 * request offers a retry popup.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Lean;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;

using Utility;
using Data;

[AddComponentMenu("Core/Choose Rival")]
public class PrepScreen : BaseScreen
{
    [SerializeField]
    private RivalSlot rivalSlot;

    [SerializeField]
    private GridLayoutGroup FBFriendsGroup;

    [SerializeField]
    private GridLayoutGroup ChallengerGroup;

    [SerializeField]
    private NavBar navBar;

    [SerializeField]
    private VerticalLayoutGroup scrollableGroup;
    [SerializeField]
    private GameObject general;
    [SerializeField]
    private GameObject fandom;
    [SerializeField]
    private Text generalCategoryText;        
    [SerializeField]
    private Text categoryText;

    [SerializeField]
    private Button friendButton;
    [SerializeField]
    private Button challengeButton;

    [SerializeField]
    private GameObject loadingIconFrienemies;
    [SerializeField]
    private GameObject loadingIconChallenger;
    [SerializeField]
    private GameObject inviteBtn;

    [HideInInspector]
    public float xp;
    [HideInInspector]
    public float maxXp;
    [HideInInspector]
    public int level;

    /// <summary>
    /// One pool serves both grids. It is created in Initiate, so Initiate must run before any
    /// render or clear.
    /// </summary>
    private ComponentPool rivalSlotPool;    
    /// <summary>
    /// Set by CreateMatch and read in OnCreateMatch to choose the analytics event name, because the
    /// success callback only receives the response string.
    /// </summary>
    private bool isRandom;

    /// <summary>
    /// OnPreloadScreen compares only the friend cache's timestamp against this period. The
    /// challenge cache's timestamp is written but not checked there.
    /// </summary>
    private readonly TimeSpan CACHE_EXPIRATION_PERIOD =
        TimeSpan.FromMinutes(10);

    /// <summary>
    /// Filled by RequestGameFriends. Its timestamp starts at 1970, so the first visit always counts
    /// as expired.
    /// </summary>
    private readonly FriendDataCache friendCache =
        new FriendDataCache();

    private readonly FriendDataCache challengeCache =
        new FriendDataCache();

    public override void Initiate()
    {
        base.Initiate();

        navBar.Initiate();

        rivalSlotPool = new ComponentPool(rivalSlot);
    }

    /// <summary>
    /// The two tabs are exclusive: the button for the list being shown is disabled, and the other
    /// one is enabled.
    /// </summary>
    public void ShowFriendList()
    {        
        FBFriendsGroup.gameObject.SetActive(true);
        ChallengerGroup.gameObject.SetActive(false);
        friendButton.interactable = false;
        challengeButton.interactable = true;
    }

    public void ShowChallengerList()
    {
        FBFriendsGroup.gameObject.SetActive(false);
        ChallengerGroup.gameObject.SetActive(true);
        friendButton.interactable = true;
        challengeButton.interactable = false;
    }

    /// <summary>
    /// Hides the invite button while loading; it comes back only when the challenger request that
    /// follows succeeds. On success this rebuilds the friend cache from the "friends" array,
    /// renders it, calls onComplete and then starts RequestGameChallenger.
    /// </summary>
    void RequestGameFriends(Action onComplete = null)
    {    
        loadingIconFrienemies.SetActive(true);
        inviteBtn.SetActive(false);
                
        // friends
        ConnectionManager.instance.GetGameFriends(
            result =>
            {
                loadingIconFrienemies.SetActive(false);

                // A reply that is not a JSON object gives an empty list, which clears the cache
                // and leaves the grid empty.
                var dict = Json.Deserialize(result) as
                    Dictionary<string, object>;

                var list = dict == null ? new List<object>() :
                    dict.Field<List<object>>("friends");

                // The timestamp is set before the list is filled, so even an empty reply counts as
                // fresh for the next ten minutes.
                friendCache.timeStamp = DateTime.UtcNow;
                friendCache.cache.Clear();

                // Each element is cast to a dictionary, so an entry of another shape throws an
                // InvalidCastException inside this callback.
                foreach (Dictionary<string, object> data in list)
                {
                    friendCache.cache.Add(new FriendData
                    {
                        Name = data.Field<string>("name"),
                        FbId = data.Field<string>("facebook_id"),
                        SfId = data.Field<string>("id"),
                    });
                }

                // The grid is emptied first, so a reply that lands after the player left does not
                // add to what the next visit renders.
                RenderFriendsFromCache(friendCache, FBFriendsGroup);

                onComplete.SafeInvoke();

                // Challengers are fetched only after the friend fetch succeeds. If the friend
                // fetch fails, the challenger list stays as it was.
                RequestGameChallenger();

            },
            error =>
            {
                loadingIconFrienemies.SetActive(false);
                
                // Retry sends the whole request again with the same onComplete. Close only
                // dismisses the popup, leaving the grid unchanged and the invite button hidden.
                ConnectionManager.instance.ShowPopUp(error,
                null,
                () => { RequestGameFriends(onComplete); },
                LeanLocalization.GetTranslationText("RetryButton"),
                new Action(ConnectionManager.instance.ClosePopUp),
                LeanLocalization.GetTranslationText("CloseButton"), false);
            }
        );        
    }

    /// <summary>
    /// Same flow as RequestGameFriends, but for challengers. The reply is still read from its
    /// "friends" key.
    /// </summary>
    void RequestGameChallenger(Action onComplete = null)
    {
        loadingIconChallenger.SetActive(true);

        // challenger
        ConnectionManager.instance.GetGameChallengers(
            result =>
            {
                loadingIconChallenger.SetActive(false);
                // Brings back the invite button that RequestGameFriends hid.
                inviteBtn.SetActive(true);

                var dict = Json.Deserialize(result) as
                    Dictionary<string, object>;

                var list = dict == null ? new List<object>() :
                    dict.Field<List<object>>("friends");

                challengeCache.timeStamp = DateTime.UtcNow;
                challengeCache.cache.Clear();

                foreach (Dictionary<string, object> data in list)
                {
                    challengeCache.cache.Add(new FriendData
                    {
                        Name = data.Field<string>("name"),
                        FbId = data.Field<string>("facebook_id"),
                        SfId = data.Field<string>("id"),
                    });
                }

                RenderFriendsFromCache(challengeCache, ChallengerGroup);

                onComplete.SafeInvoke();

            },
            error =>
            {
                loadingIconChallenger.SetActive(false);
                
                ConnectionManager.instance.ShowPopUp(error,
                null,
                () => { RequestGameChallenger(onComplete); },
                LeanLocalization.GetTranslationText("RetryButton"),
                new Action(ConnectionManager.instance.ClosePopUp),
                LeanLocalization.GetTranslationText("CloseButton"), false);
            }
        );         
    }

    /// <summary>
    /// onComplete is called before any network work starts, so the screen transition never waits on
    /// the server. If Facebook is not initialised, the lists are not touched at all and the friends
    /// tab is not selected.
    /// </summary>
    public override void OnPreloadScreen(Action onComplete = null)
    {
        // Start time for the LOADING_TIMES event that OnEnterCameraEnd logs.
        Quiz.lastTime = Time.realtimeSinceStartup;

        if (!FB.IsInitialized)
        {
            onComplete.SafeInvoke();
            return;
        }

        // Example: if the friend list was fetched 4 minutes ago, 4 is under 10, so both cached
        // lists are re-rendered without a request. At 11 minutes both are fetched again. The 1970
        // default makes the difference huge on a first visit.
        if (DateTime.UtcNow.Subtract(friendCache.timeStamp) <
                CACHE_EXPIRATION_PERIOD)
        {
            RenderFriendsFromCache(friendCache, FBFriendsGroup);
            RenderFriendsFromCache(challengeCache, ChallengerGroup);

            onComplete.SafeInvoke();
        }
        else
        {
            onComplete.SafeInvoke();

            RequestGameFriends();
        }

        // The friends tab is selected on every load that gets past the Facebook check, whichever
        // tab the previous visit showed.
        ShowFriendList();
    }

    public override void OnEnterCameraEnd()
    {
        base.OnEnterCameraEnd();

        // Seconds between Quiz.lastTime being set, in OnPreloadScreen or RandomRival, and the end
        // of the enter animation.
        var delta = Time.realtimeSinceStartup - Quiz.lastTime;
        Quiz.GAV4LogEvent("LOADING_TIMES", "LIST_FRIEND_LOADING", Quiz.instance.playerData.Name, delta, true);
    }

    public override void OnPreEnterCamera()
    {
        base.OnPreEnterCamera();

        navBar.RefreshInfo(false, true);
        generalCategoryText.text = Quiz.instance.selectedCategoryName;
    }

    public void ShowFandom(bool val)
    {
        // The general and fandom headers are exclusive. The category text in the fandom header is
        // refreshed only when that header is shown.
        fandom.SetActive(val);
        general.SetActive(!val);

        if(val)
        {
            categoryText.text = Quiz.instance.selectedCategoryName;
        }
    }

    private void ClearSlots(Type type,
        GridLayoutGroup parent, ComponentPool pool)
    {
        // The true argument includes inactive children, so hidden slots are returned to the pool
        // as well.
        var components = parent.GetComponentsInChildren(
            type, true);

        foreach (var component in components)
        {
            pool.Put<Component>(component);
        }
    }

    public override void OnLeaveCameraEnd()
    {
        base.OnLeaveCameraEnd();

        // Nothing is returned to the pool once Quiz.isQuitting is set.
        if (Quiz.isQuitting) return;

        // Both grids are emptied on leaving, but the caches are kept. That is what lets
        // OnPreloadScreen re-render them without a request.
        ClearSlots(typeof(RivalSlot), FBFriendsGroup, rivalSlotPool);
        ClearSlots(typeof(RivalSlot), ChallengerGroup, rivalSlotPool);
    }

    /// <summary>
    /// Rebuilds a grid from scratch. For a cache of 3 entries, the grid ends with exactly 3 active
    /// slots however many it held before.
    /// </summary>
    private void RenderFriendsFromCache(FriendDataCache cache,
        GridLayoutGroup group)
    {
        ClearSlots(typeof(RivalSlot), group, rivalSlotPool);

        foreach (var data in cache.cache)
        {
            var slot = rivalSlotPool.Get<RivalSlot>();
            // Passing false keeps the slot's local layout values, and the scale is forced to one
            // so every slot enters the grid at the same size.
            slot.transform.SetParent(group.transform, false);
            slot.transform.localScale = Vector3.one;

            slot.RivalName = data.Name;
            slot.RivalFBId = data.FbId;
            slot.RivalId = data.SfId;

            slot.gameObject.SetActive(true);
        }
    }

    private class FriendData
    {
        public string Name;
        public string FbId;
        public string SfId;
    }

    private class FriendDataCache
    {
        public readonly List<FriendData> cache =
            new List<FriendData>();

        /// <summary>
        /// The 1970 default works as a "never fetched" marker that OnPreloadScreen treats as
        /// expired.
        /// </summary>
        public DateTime timeStamp = new DateTime(1970, 1, 1);
    }

    /// <summary>
    /// Empties the lists and expires them, so the next visit fetches them again.
    /// </summary>
    public void ClearCache()
    {
        friendCache.cache.Clear();
        challengeCache.cache.Clear();
        // Resetting only the friend timestamp is enough: OnPreloadScreen checks just that one, and
        // the friend fetch it triggers also pulls challengers.
        friendCache.timeStamp = new DateTime(1970, 1, 1);
    }

    #region Matching Management

    public void RandomRival()
    {
        // Ignored while Quiz.busy is set, so taps during another request do nothing.
        if (Quiz.busy) return;

        // Reset here so the delta logged in OnCreateMatch covers both finding the opponent and
        // creating the match.
        Quiz.lastTime = Time.realtimeSinceStartup;

        ConnectionManager.instance.GetRandomOpponent(
            new Action<string>(OnGetRandomOpponent),
            new Action<string>(GetRandomOpponentFailed)
        );
    }

    void GetRandomOpponentFailed(string errorTxt)
    {
        ConnectionManager.instance.ShowPopUp(errorTxt,
            null,
            delegate () {
                // Retry repeats only the opponent lookup with the same callbacks, so each further
                // failure comes back here.
                ConnectionManager.instance.GetRandomOpponent(
                    new Action<string>(OnGetRandomOpponent),
                    new Action<string>(GetRandomOpponentFailed)
                );
            },
            LeanLocalization.GetTranslationText("RetryButton"),
            new Action(ConnectionManager.instance.ClosePopUp),
            LeanLocalization.GetTranslationText("CloseButton"),
            false);
    }

    void OnGetRandomOpponent(string res)
    {
        ConnectionManager.instance.ShowPopUp();

        var dictionary = Json.Deserialize(res) as Dictionary<string, object>;

        // The rival fields are set on Quiz.instance before CreateMatch is called; CreateMatch
        // itself receives no rival arguments.
        Quiz.instance.rivalFBID = dictionary.Field<string>("facebook_id");
        Quiz.instance.rivalID = dictionary.Field<string>("id");
        Quiz.instance.rivalName = dictionary.Field<string>("name");

        // Any previous match result is cleared and dropped before a new match starts.
        // OnCreateMatch repeats this step for matches started with a friend.
        if (Quiz.instance.lastMatchResult != null)
        {
            Quiz.instance.lastMatchResult.Clear();
            Quiz.instance.lastMatchResult = null;
        }

        CreateMatch(true);
    }

    public void CreateMatch(bool _isRandom = false)
    {
        isRandom = _isRandom;

        ConnectionManager.instance.CreateMatch(
            new Action<string>(OnCreateMatch),
            new Action<string>(CreateMatchFailed)
        );
    }

    void OnCreateMatch(string res)
    {
        Quiz.GAV4LogEvent("PLAYER", isRandom? "PLAY_CATEGORY_RANDOM" : "PLAY_CATEGORY_FRIEND", Quiz.instance.selectedCategoryCode, Time.realtimeSinceStartup - Quiz.lastTime, true);

        var dictionary = Json.Deserialize(res) as Dictionary<string, object>;

        // Per-match state is reset before the server values are applied; a newly created match
        // always starts on the player's turn.
        Quiz.instance.myLastScore = 0;
        Quiz.instance.rivalLastScore = 0;
        Quiz.instance.round = 0;
        Quiz.instance.myTurn = true;
        
        // The multiplier is parsed from its string form, so a number or a numeric string both
        // work. For example, 1.5 becomes 1.5f, and a missing key gives 1.
        Quiz.instance.roundScoreMultiplier = dictionary.ContainsKey("multiplier")?float.Parse(dictionary["multiplier"].ToString()):1;

        Quiz.instance.matchID = dictionary.Field<string>("match_id");
        Quiz.instance.questions = dictionary.Field<List<object>>("questions");
        Quiz.instance.myTurn = true;
        Quiz.instance.matchStatus = null;
        Quiz.instance.rivalLevel = dictionary.Field<int>("opponent_level");
        Quiz.instance.playerLevel = dictionary.Field<int>("player_level");
        // -1 marks a pot that the server did not send.
        Quiz.instance.playerMatchPoint = dictionary.ContainsKey("player_pot") ? dictionary.Field<int>("player_pot") : -1;
        Quiz.instance.rivalMatchPoint = dictionary.ContainsKey("opponent_pot") ? dictionary.Field<int>("opponent_pot") : -1;

        if (Quiz.instance.lastMatchResult != null)
        {
            Quiz.instance.lastMatchResult.Clear();
            Quiz.instance.lastMatchResult = null;
        }

        // Flags the home screen for a refresh before switching to the landing screen.
        Quiz.updateHomeScreen = true;
        Quiz.instance.ChangeScreen(Quiz.instance.landingScreen, true);
    }

    void CreateMatchFailed(string errorTxt)
    {
        ConnectionManager.instance.ShowPopUp(errorTxt,
            null,
            delegate () {
                ConnectionManager.instance.CreateMatch(
                    new Action<string>(OnCreateMatch),
                    new Action<string>(CreateMatchFailed)
                );
            },
            LeanLocalization.GetTranslationText("RetryButton"),
            new Action(ConnectionManager.instance.ClosePopUp),
            LeanLocalization.GetTranslationText("CloseButton"),
            false);
    }

    public void FBInvite()
    {
        if (Quiz.busy) return;

        // ConnectionManager stays busy until the Facebook request dialog calls back, whatever the
        // result.
        ConnectionManager.instance.busy = true;

        Quiz.GAV4LogEvent("CHALLENGE", "INVITE_V2", Quiz.instance.playerData.Name, 0, true);

        // This JSON payload is sent along with the app request and carries the category, the
        // inviting player and the language.
        var dictionary = new Dictionary<string, object>()
        {
            { "match_category", Quiz.instance.selectedCategoryCode },
            { "match_player", Quiz.instance.playerID },
            { "match_language", Quiz.instance.selectedCategoryLanguage }
          
        };

        var msg = LeanLocalization.GetTranslationText("InviteText");

        var data = Json.Serialize(dictionary);

        // The "app_non_users" filter offers only people who do not yet use the app.
        FB.AppRequest(
            message: msg,
            filters: new[] { "app_non_users" },
            data: data,
            callback: delegate (IAppRequestResult result) {
                ConnectionManager.instance.busy = false;

            }
        );
    }

    #endregion

    private void Update()
    {
        if (Quiz.busy) return;

        // The back key goes to the previous screen, unless a popup is visible or Quiz.busy is set.
        if (Input.GetKeyDown(KeyCode.Escape) &&
            !ConnectionManager.instance.popupIsVisible)
        {
            Quiz.instance.GotoPrevScreen();
        }
    }
}
