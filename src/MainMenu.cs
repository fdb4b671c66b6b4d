/*
 * Drives the main menu screen: on Initiate it shows the menu and refreshes player data, either by
 * fetching the full record from the server or by applying the cached record and merging in fresh
 * balances and badge, inbox and versus counts. Once a record is applied with no pending callback,
 * the UI refreshes and a chain follows: daily login reward, then the rate-app prompt, then news,
 * whose fetch retries every 30 seconds on failure. The onRefresh field carries a caller's callback
 * across the asynchronous reply. badgeNumber, set from the server update, decides whether cached
 * badges can be reused when the profile opens.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Plugins.Android;
using Plugins.Android.Local;
using Utility;
using Data;
using Lean;
using DG.Tweening;
using System;

public class MainMenu : BaseScreen
{
    [SerializeField]
    private GameObject welcomeScreen;
    [SerializeField]
    private GameObject mainMenu;
    [SerializeField]
    private NavBar navBar;
    [SerializeField]
    private Text numOfBadges;
    [SerializeField]
    private Profile profile;
    [SerializeField]
    private InputField refCode;
    [SerializeField]
    private Button refCodeSubmitBtn;
    [SerializeField]
    private Button newsButton;
    [SerializeField]
    private GameObject versusNotif;
    [SerializeField]
    private Text versusNumber;
    [SerializeField]
    private Text inboxNumber;
    [SerializeField]
    private GameObject newsNotif;
    /// <summary>
    /// One WaitForSeconds instance reused by every news retry instead of allocating a new one each
    /// time.
    /// </summary>
    WaitForSeconds wait30Seconds = new WaitForSeconds(30);
    /// <summary>
    /// Handle of the pending news retry, kept so GetNews can stop it and leave at most one retry
    /// waiting.
    /// </summary>
    Coroutine retryGetNews;
    bool gotReferer = true;

    /// <summary>
    /// Number of pending versus items, written by the versus update handlers and read by other
    /// screens through this public field.
    /// </summary>
    public int versusCount;
    /// <summary>
    /// Badge count from the server update; only the cached-record path of RefreshInfo sets it, and
    /// GetBadges compares the cached badge list against it.
    /// </summary>
    int badgeNumber;

    /// <summary>
    /// Callback for the refresh in progress; each RefreshInfo call overwrites it, so only the
    /// latest caller's callback can run.
    /// </summary>
    System.Action onRefresh;

    /// <summary>
    /// Sets up the nav bar before Play, because Play refreshes info and that ends in nav bar
    /// refresh calls.
    /// </summary>
    public override void Initiate()
    {
        base.Initiate();

        navBar.Initiate();
        Play();
    }

    /// <summary>
    /// Starts the news step that ends the daily login and rate-app chain.
    /// </summary>
    public void GetNews()
    {
        Logger.Log("GETTING NEWS");
        // Cancels any waiting retry first so a manual call and a scheduled retry don't both fetch.
        if (retryGetNews != null)
            StopCoroutine(retryGetNews);
        ConnectionManager.instance.GetNews((result) =>
        {
            GetNewsSuccess(result);
        }, (error) =>
        {
            // On failure, waits 30 seconds and calls GetNews again, so this repeats until a fetch
            // succeeds.
            retryGetNews = StartCoroutine(RetryGetNews());

        }, false);

    }

    /// <summary>
    /// Guests first get a login prompt; the inbox is opened only from the login callback, after
    /// RefreshInfo has run for the new account.
    /// </summary>
    public void GetInbox()
    {
        if (Quiz.instance.isGuest)
        {
            ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("LoginPrompt"), null, () =>
            {
                ConnectionManager.instance.ClosePopUp();
                // Replaces whatever onLoggedIn callback was set before, so after login the helper
                // runs this inbox flow.
                Quiz.instance.GetComponent<FBHelper>().onLoggedIn = () =>
                {
                    RefreshInfo();
                    Logger.Log("GETTING Inbox");
                    Quiz.instance.inbox.Show();

                    ConnectionManager.instance.GetInbox((result) =>
                    {
                        GetInboxSuccess(result);
                    }, (error) =>
                    {
                        Logger.Log(error);
                    }, true);
                };
                Quiz.instance.GetComponent<FBHelper>().LoginFacebook();

            }, LeanLocalization.GetTranslationText("LoginButton"));
        }
        else
        {
            // The panel is shown at once and filled in when the reply arrives; a failed fetch is
            // only logged, leaving the panel as it was.
            Logger.Log("GETTING Inbox");
            Quiz.instance.inbox.Show();
            ConnectionManager.instance.GetInbox((result) =>
            {
                GetInboxSuccess(result);
            }, (error) =>
            {
                Logger.Log(error);
            }, false);
        }
    }

    /// <summary>
    /// Feeds the parsed reply straight to the inbox panel, which reads the fields it needs.
    /// </summary>
    public void GetInboxSuccess(string result)
    {
        Logger.Log(result);

        var dict = Json.Deserialize(result) as Dictionary<string, object>;
        Quiz.instance.inbox.Initialize(dict);
    }   

    /// <summary>
    /// Guests skip this. A stored daily reward record is applied once and then deleted; either way
    /// the chain continues to CheckRateUs.
    /// </summary>
    void GetDailyLogin()
    {
        if (Quiz.instance.isGuest)
            return;

        var res = StringCache.Load("DailyRewardData");

        Logger.Log("Daily Data : " + res);
        if (!string.IsNullOrEmpty(res))
        {
            Logger.Log("GETTING DAILY LOGIN");
            var dict = Json.Deserialize(res) as Dictionary<string, object>;
            // currday records which day was claimed and is also used in the analytics label, e.g.
            // 3 gives "DAY 3".
            DailyLogin.dayClaimed = dict.Field<int>("currday");

            // Balances are overwritten only when the record carries them, so a reward without coin
            // keeps the current coin value.
            if (dict.ContainsKey("coin"))
            {
                Quiz.instance.playerData.Coin = dict.Field<int>("coin");
            }
            if (dict.ContainsKey("gold"))
            {
                Quiz.instance.playerData.Gems = dict.Field<int>("gold");
            }
            ConnectionManager.instance.ShowDailyLogin(dict.Field<List<object>>("dailydata"));
            Quiz.GAV4LogEvent("PLAYER", "DAILY LOGIN", "DAY " + dict.Field<int>("currday").ToString(), 0f, true);

            // Deleting the record keeps the same reward popup from showing on the next refresh.
            StringCache.Delete("DailyRewardData");
        }
        else
        {
            // With no reward record, a stored next-check time is parsed and its time left is
            // logged; positive or not, CheckRateUs runs next.
            var nextTimeString = PlayerPrefs.GetString("nextDailyLoginCheck", null);
            DateTime nextTime;
            if (!string.IsNullOrEmpty(nextTimeString) && DateTime.TryParse(nextTimeString, out nextTime))
            {
                var diff = nextTime - DateTime.UtcNow;
                Logger.Log("{0} or {1} seconds left".With(diff.ToString(), diff.TotalSeconds.ToString()));
                if (diff.TotalSeconds > 0)
                {
                    CheckRateUs();
                    return;
                }
            }

            CheckRateUs();
        }
    }

    /// <summary>
    /// Coroutine behind the news retry: one 30 second wait, then a fresh GetNews, which schedules
    /// the next retry if needed.
    /// </summary>
    IEnumerator RetryGetNews()
    {
        yield return wait30Seconds;
        GetNews();
    }

    /// <summary>
    /// A stored PushInbox value is claimed before the refresh so the refreshed counts can include
    /// what was claimed.
    /// </summary>
    public override void OnPreEnterCamera()
    {
        base.OnPreEnterCamera();

        var pushInbox = PlayerPrefs.GetString("PushInbox", string.Empty);
        if (!string.IsNullOrEmpty(pushInbox))
        {
            Logger.Log("Have inbox from FB");
            Quiz.instance.ClaimInbox(pushInbox, true);
        }
        else
        {
            Logger.Log("No inbox from FB");
        }

        RefreshInfo();
    }

    /// <summary>
    /// Unity calls this with false when the app resumes, so balances and counts are fetched again
    /// after returning from the background.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (isPaused == false)
        {
            RefreshInfo();
        }
    }

    /// <summary>
    /// Passes no callback, so the applied record follows the full path of UI refresh, daily login,
    /// rate prompt and news.
    /// </summary>
    public void RefreshInfo()
    {
        RefreshInfo(null, true);
        profile.RefreshInfo();
    }

    /// <summary>
    /// With no player ID only the nav bar and profile are refreshed. With no cached record the full
    /// record is fetched. Otherwise the cache is applied and merged with a server update.
    /// </summary>
    public void RefreshInfo(System.Action callBack, bool syncToServer)
    {
        Logger.Log("Refreshing Info");

        // Without a server sync the nav bar shows local values at once, before any reply arrives.
        if (!syncToServer)
        {
            navBar.RefreshInfo(false, false);
        }

        onRefresh = callBack;


        Logger.Log("player ID : " + Quiz.instance.playerID);
        if (!string.IsNullOrEmpty(Quiz.instance.playerID))
        {
            string cachedData = StringCache.Load("playerData");
            Logger.Log("cached data : " + cachedData);
            if (string.IsNullOrEmpty(cachedData))
            {
                Logger.Log("Loading playerdata from server");
                ConnectionManager.instance.GetPlayerDetail((result) =>
                {
                    GetPlayerDetailSuccess(result);
                },
            (string error) =>
            {
                // Retry calls the no-argument overload, which sets onRefresh to null, so the
                // callback passed in here does not survive a retry.
                ConnectionManager.instance.ShowPopUp(error, null, () => { RefreshInfo(); },
                    LeanLocalization.GetTranslationText("RetryButton"), Application.Quit, LeanLocalization.GetTranslationText("QuitButton"), false);
            }, true);
            }
            else
            {
                // Hides the versus and inbox badges while the update is pending so old counts are
                // not shown.
                versusNotif.SetActive(false);
                inboxNumber.transform.parent.gameObject.SetActive(false);
                ConnectionManager.instance.GetUpdatesFromServer(8291, (result) =>
                {
                    Logger.Log("magical bit :" + result);
                    // Must run before the balances below: it replaces playerData with a new object
                    // built from the cache, which would discard coin and gold set earlier.
                    GetPlayerDetailSuccess(cachedData, false);

                    Dictionary<string, object> local_json = Json.Deserialize(cachedData) as Dictionary<string, object>;
                    Dictionary<string, object> server_json = Json.Deserialize(result) as Dictionary<string, object>;

                    // Server balances overwrite the cached ones both in the record saved below and
                    // in the live playerData.
                    local_json["coin"] = server_json.Field<int>("coin");
                    local_json["gold"] = server_json.Field<int>("gold");

                    Quiz.instance.playerData.Coin = server_json.Field<int>("coin");
                    Quiz.instance.playerData.Gems = server_json.Field<int>("gold");

                    numOfBadges.text = server_json.Field<int>("badge").ToString() + " BADGES";
                    badgeNumber = server_json.Field<int>("badge");

                    if (!Quiz.instance.isGuest)
                    {
                        var inboxCount = server_json.Field<int>("inbox_count");
                        inboxNumber.transform.parent.gameObject.SetActive(server_json.Field<int>("inbox_count") > 0);
                        // Counts above nine are capped in the label: 12 shows "9+", 5 shows "5";
                        // with zero the badge stays hidden.
                        inboxNumber.text = inboxCount > 9 ? "9+" : inboxCount.ToString();
                    }

                    GetVersusCountSuccess(result);
                    // Saving the merged record lets the next cached refresh start from the server
                    // balances.
                    StringCache.Save("playerData", Json.Serialize(local_json));

                    navBar.RefreshInfo(false, true);
                    onRefresh.SafeInvoke();
                }, (error) =>
                {
                    // Without the update the cached record is applied as it is.
                    GetPlayerDetailSuccess(cachedData, false);
                    onRefresh.SafeInvoke();
                }, Misc.SuperFanAPI.CACHE_EXPIRE, false);
            }
        }
        else
        {
            navBar.RefreshInfo(false, true);
            profile.RefreshInfo();
        }
    }

    /// <summary>
    /// The seamless form updates only the count and label and leaves the notification's visibility
    /// alone. A failed request calls this again with the same flag, repeating until one succeeds.
    /// </summary>
    public void UpdateVersusCount(bool seamless = false)
    {
        ConnectionManager.instance.GetUpdatesFromServer(64, (result) =>
        {
            // on success
            if (!seamless)
            {
                GetVersusCountSuccess(result);
            }
            else
            {
                Dictionary<string, object> dict = Json.Deserialize(result) as Dictionary<string, object>;
                versusCount = dict.Field<int>("versus");
                versusNumber.text = versusCount.ToString();
            }
        }, (error) =>
        {
            UpdateVersusCount(seamless);
        }, Misc.SuperFanAPI.CACHE_EXPIRE, false);
    }

    /// <summary>
    /// Upper-cases whatever is typed, so "ab12" becomes "AB12" before it is submitted.
    /// </summary>
    public void OnRefCodeChange(string s)
    {
        refCode.text = s.ToUpper();
    }

    /// <summary>
    /// Hides the welcome screen and shows the menu before refreshing, so the refresh results land
    /// on the visible menu.
    /// </summary>
    public void Play()
    {
        welcomeScreen.SetActive(false);
        mainMenu.SetActive(true);

        RefreshInfo();
    }

    /// <summary>
    /// Stores the login reply's id as guestID only when none is saved yet ("0" is the default), so
    /// a later login keeps the first id.
    /// </summary>
    void OnLoginSuccess(string res)
    {
        Dictionary<string, object> json = Json.Deserialize(res) as Dictionary<string, object>;

        if (PlayerPrefs.GetString("guestID", "0") == "0")
            PlayerPrefs.SetString("guestID", json.Field<string>("id"));

        welcomeScreen.SetActive(false);
        mainMenu.SetActive(true);

        RefreshInfo();
    }

    /// <summary>
    /// Clears the solo flag before switching, because the daily package screen and the solo package
    /// screen share soloModeScreen.
    /// </summary>
    public void PlayDaily()
    {
        Quiz.instance.soloModeScreen.isSolo = false;
        Quiz.instance.ChangeScreen(Quiz.instance.dailyPackageScreen, true, false);
    }

    /// <summary>
    /// Guests must log in first; the solo flag is set just before changing to the solo package
    /// screen in both branches.
    /// </summary>
    public void PlaySinglePlayer()
    {
        if (Quiz.instance.isGuest)
        {
            ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("LoginPrompt"), null, () =>
            {
                ConnectionManager.instance.ClosePopUp();
                Quiz.instance.GetComponent<FBHelper>().onLoggedIn = () =>
                {
                    Quiz.instance.soloModeScreen.isSolo = true;
                    Quiz.instance.ChangeScreen(Quiz.instance.soloPackageScreen, true, false);
                };
                Quiz.instance.GetComponent<FBHelper>().LoginFacebook();

            }, LeanLocalization.GetTranslationText("LoginButton"));
        }
        else
        {
            Quiz.instance.soloModeScreen.isSolo = true;
            Quiz.instance.ChangeScreen(Quiz.instance.soloPackageScreen, true, false);
        }
    }

    /// <summary>
    /// Same login gate as solo play, leading to the home screen.
    /// </summary>
    public void PlayMultiplayer()
    {
        if (Quiz.instance.isGuest)
        {
            ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("LoginPrompt"), null, () =>
            {
                ConnectionManager.instance.ClosePopUp();
                Quiz.instance.GetComponent<FBHelper>().onLoggedIn = () =>
                {
                    Quiz.instance.ChangeScreen(Quiz.instance.homeScreen, true, false);
                };
                Quiz.instance.GetComponent<FBHelper>().LoginFacebook();

            }, LeanLocalization.GetTranslationText("LoginButton"));
        }
        else
            Quiz.instance.ChangeScreen(Quiz.instance.homeScreen, true, false);
    }

    void CheckRateUs()
    {
        // "Later" raises the play count, while "OK" marks the app as rated; both close the popup
        // and then go on to load the news.
        if (RateApp.IsShowTime && !RateApp.IsAlreadyRated)
        {
            ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("RateApp"), null, () =>
            {
                ConnectionManager.instance.ClosePopUp();
                // Marking the app as rated before opening the store page keeps the prompt from
                // appearing on the next check.
                RateApp.IsAlreadyRated = true;
                Application.OpenURL("https://play.google.com/store/apps/details?id=com.welrorix.iamsuperfan");
                GetNews();
            },
                LeanLocalization.GetTranslationText("RateOK"), () =>
                {
                    ConnectionManager.instance.ClosePopUp();
                    RateApp.PlayCount++;
                    GetNews();
                }, LeanLocalization.GetTranslationText("RateLater"), false);
        }
        else
        {
            GetNews();
        }
    }

    /// <summary>
    /// Schedules the repeating daily reminder, refreshes the ad and starts the main menu music once
    /// the camera transition has finished.
    /// </summary>
    public override void OnEnterCameraEnd()
    {
        base.OnEnterCameraEnd();

        Notification.RepeatingNotify(1130, 06, 00, "Your FREE DAILY QUESTIONS is ready, don't forget to claim it TODAY", 86400);

        AdsManager.instance.RefreshAd();
        SoundManager.instance.PlayBGM(SoundManager.BGMType.MAIN_MENU);
    }

    public override void OnLeaveCameraEnd()
    {
        base.OnLeaveCameraEnd();
    }

    public void Refresh()
    {
    }

    /// <summary>
    /// Server replies go through here, so the record is also written to the cache.
    /// </summary>
    void GetPlayerDetailSuccess(string res)
    {
        GetPlayerDetailSuccess(res, true);
    }

    /// <summary>
    /// Parses the record into a new PlayerData object and either runs the pending callback or does
    /// the full UI refresh.
    /// </summary>
    void GetPlayerDetailSuccess(string res, bool isFromServer)
    {
        if (isFromServer)
            StringCache.Save("playerData", res);

        var dict = Json.Deserialize(res) as Dictionary<string, object>;
        Quiz.instance.playerData = new PlayerData(dict);

        // A pending callback replaces the normal UI refresh and daily login check, and is cleared
        // so it runs only once. A cached record leaves it to its caller, which runs it once the
        // server balances are applied.
        if (onRefresh != null)
        {
            if (isFromServer)
            {
                onRefresh();
                onRefresh = null;
            }
        }
        else
        {
            Logger.Log("Cache coin : " + Quiz.instance.playerData.Coin);
            versusNotif.SetActive(false);
            // SendMessage makes the nav bar run its OnEnable logic again; DontRequireReceiver
            // avoids an error if it has no such method.
            navBar.SendMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
            navBar.RefreshInfo(false, true);
            profile.RefreshInfo();


            // Starts the chain of daily login, rate prompt and news.
            GetDailyLogin();
        }
    }

    /// <summary>
    /// A versus count above zero shows the notification with that number; zero hides it.
    /// </summary>
    void GetVersusCountSuccess(string res)
    {
        var dict = Json.Deserialize(res) as Dictionary<string, object>;
        if (dict.Field<int>("versus") > 0)
        {
            versusNotif.SetActive(true);
            versusCount = dict.Field<int>("versus");
            // The label is read from the field as a string, while versusCount keeps the integer
            // value.
            versusNumber.text = dict.Field<string>("versus");
        }
        else
        {
            versusNotif.SetActive(false);
        }
    }

    /// <summary>
    /// Passes itself as the failure handler, so each failed request starts another one.
    /// </summary>
    void GetVersusCountFailed(string error)
    {
        ConnectionManager.instance.GetUpdatesFromServer(255,
            GetVersusCountSuccess,
            GetVersusCountFailed, Misc.SuperFanAPI.CACHE_EXPIRE, true);
    }

    /// <summary>
    /// Ignored while Quiz is busy. The screen changes at once, and stats and badges arrive
    /// afterwards.
    /// </summary>
    public void OpenProfile()
    {
        if (Quiz.busy) return;

        Quiz.instance.ChangeScreen(Quiz.instance.profileScreen, true, false);

        ConnectionManager.instance.GetPlayerStats((res) =>
        {
            Logger.Log("profile res : " + res);
            var dict = Json.Deserialize(res) as Dictionary<string, object>;

            var cacheData = StringCache.Load("playerData");

            Logger.Log("cache player data profile : " + cacheData);

            // The stats are merged only into an existing cached record; with no cache, playerData
            // is left as it is and the profile shows it.
            if (!string.IsNullOrEmpty(cacheData))
            {

                var playerStat = dict.Field<Dictionary<string, object>>("player_stats");

                var cacheDataDict = Json.Deserialize(cacheData) as Dictionary<string, object>;

                var cacheStat = cacheDataDict.Field<Dictionary<string, object>>("player_stats");

                if (cacheStat == null)
                {
                    // A record without stats gets all nine keys first, so the assignments below
                    // always find a map to write into.
                    cacheDataDict.Add("player_stats", new Dictionary<string, object>()
                    {
                        {"challenge", string.Empty},
                        {"accept", string.Empty},
                        {"reject", string.Empty},
                        {"giveup", string.Empty},
                        {"expired", string.Empty},
                        {"chickenout", string.Empty},
                        {"win", string.Empty},
                        {"lose", string.Empty},
                        {"draw", string.Empty}
                    });

                    cacheStat = cacheDataDict.Field<Dictionary<string, object>>("player_stats");
                }

                // Each counter is overwritten with the server value, e.g. win 12 in the reply
                // becomes win 12 in the cache.
                cacheStat["challenge"] = playerStat.Field<int>("challenge");
                cacheStat["accept"] = playerStat.Field<int>("accept");
                cacheStat["reject"] = playerStat.Field<int>("reject");
                cacheStat["giveup"] = playerStat.Field<int>("giveup");
                cacheStat["expired"] = playerStat.Field<int>("expired");
                cacheStat["chickenout"] = playerStat.Field<int>("chickenout");
                cacheStat["win"] = playerStat.Field<int>("win");
                cacheStat["lose"] = playerStat.Field<int>("lose");
                cacheStat["draw"] = playerStat.Field<int>("draw");

                StringCache.Save("playerData", Json.Serialize(cacheDataDict));
                // PlayerData is rebuilt from the merged record so the profile shows the new stats.
                Quiz.instance.playerData = new PlayerData(cacheDataDict);
            }

            Quiz.instance.profileScreen.RefreshInfo(Quiz.instance.playerData, false);
            // Badges load only after the stats have been applied.
            GetBadges();
        }, (error) =>
        {
            ConnectionManager.instance.ShowPopUp(error, null, () => { OpenProfile(); },
            LeanLocalization.GetTranslationText("RetryButton"), Application.Quit, LeanLocalization.GetTranslationText("QuitButton"), false);
        }, false);
    }

    /// <summary>
    /// Cached badges are reused only when their count equals badgeNumber. For example, 7 cached and
    /// 7 on the server uses the cache, while 7 against 8 fetches again.
    /// </summary>
    void GetBadges()
    {
        var cache = StringCache.Load("playerBadges");

        if (!string.IsNullOrEmpty(cache))
        {
            var json = Json.Deserialize(cache) as Dictionary<string, object>;

            // An unparsable cache counts as an empty list, which matches only a badgeNumber of
            // zero.
            var list = (json == null) ? new List<object>() : json.Field<List<object>>("badges");

            var cacheList = list.Select(data => new Badge(data as Dictionary<string, object>)).ToList();

            if (cacheList.Count == badgeNumber)
            {
                GetBadgeSuccess(cache);
                return;
            }
        }
        // The profile builds its badge list once one is stored, so the old list is dropped until
        // the fetch answers.
        Quiz.instance.profileScreen.RebuildFandomList(null);
        ConnectionManager.instance.GetBadges((result) =>
        {
            GetBadgeSuccess(result);
        }, (error) =>
        {
            ConnectionManager.instance.ShowPopUp(error, null, () => { GetBadges(); },
            LeanLocalization.GetTranslationText("RetryButton"), Application.Quit, LeanLocalization.GetTranslationText("QuitButton"), false);
        },false,true);
    }

    /// <summary>
    /// Replaces the shared badge list and rebuilds the profile's list from it; an unparsable reply
    /// gives an empty list.
    /// </summary>
    void GetBadgeSuccess(string res)
    {
        var json = Json.Deserialize(res) as Dictionary<string, object>;
        var badges = (json == null) ? new List<object>() : json.Field<List<object>>("badges");
        Quiz.instance.Badges = badges.Select(data => new Badge(data as Dictionary<string, object>)).ToList();

        Quiz.instance.profileScreen.RebuildFandomList(Quiz.instance.Badges, false);
    }

    public void SumbitQuestion()
    {
        Quiz.instance.SubmitQuestion();
    }

    /// <summary>
    /// Shows a reward popup for each balance that grew, computed from the reply's totals. For
    /// example, curcoin 150 against a current 100 shows 50. Closing a popup refreshes info.
    /// </summary>
    public void SubmitReferal()
    {
        ConnectionManager.instance.SubmitReferalCode(refCode.text,
            (success) =>
            {
                Logger.Log("Success :" + success);
                var result = Json.Deserialize(success) as Dictionary<string, object>;

                var diffCoin = result.Field<int>("curcoin") - Quiz.instance.playerData.Coin;
                var diffGold = result.Field<int>("curgold") - Quiz.instance.playerData.Gems;

                if (diffCoin > 0)
                {
                    ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("MessageCodeCoin").With(diffCoin.ToString()),
                        null, () => { ConnectionManager.instance.ClosePopUp(); RefreshInfo(); },
                        LeanLocalization.GetTranslationText("CloseButton"), null, null, false);
                }

                if (diffGold > 0)
                {
                    ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("MessageCodeGem").With(diffGold.ToString()),
                       null, () => { ConnectionManager.instance.ClosePopUp(); RefreshInfo(); },
                       LeanLocalization.GetTranslationText("CloseButton"), null, null, false);
                }
            },
            (error) =>
            {
                Logger.Log("Error :" + error);
                ConnectionManager.instance.ShowPopUp(error, null, () => { ConnectionManager.instance.ClosePopUp(); },
                        LeanLocalization.GetTranslationText("CloseButton"), null, null, false);
            });
    }

    /// <summary>
    /// Clears the selected category so the daily leaderboard opens with none selected.
    /// </summary>
    public void OpenLeaderboard()
    {
        Quiz.instance.selectedCategoryCode = string.Empty;
        Quiz.instance.ChangeScreen(Quiz.instance.dailyLeaderBoardScreen, true, false);
    }

    /// <summary>
    /// Sets the no-argument RefreshInfo as the login callback, so logging in leads to the full
    /// refresh path.
    /// </summary>
    public void LoginFacebook()
    {
        Quiz.instance.GetComponent<FBHelper>().onLoggedIn = RefreshInfo;
        Quiz.instance.GetComponent<FBHelper>().LoginFacebook();
    }

    /// <summary>
    /// Shows and enables the news button only when there is news, and opens the panel on its own
    /// only when something is unread.
    /// </summary>
    public void GetNewsSuccess(string result)
    {
        var dict = Json.Deserialize(result) as Dictionary<string, object>;
        Quiz.instance.news.Initialize(dict);

        newsButton.gameObject.SetActive(!Quiz.instance.news.IsEmpty);
        newsButton.interactable = !Quiz.instance.news.IsEmpty;

        if (Quiz.instance.news.ContainUnread)
        {
            Quiz.instance.news.Show();
        }
    }

    /// <summary>
    /// Opens the panel with its current content right away and reloads it when the reply arrives.
    /// Errors are only logged, and the button state is left alone.
    /// </summary>
    public void OnNewsClicked()
    {
        // refresh content

        Quiz.instance.news.Show();
        ConnectionManager.instance.GetNews((result) =>
        {
            var dict = Json.Deserialize(result) as Dictionary<string, object>;
            Quiz.instance.news.Initialize(dict);
        }, (error) =>
        {
            Logger.Log(error);
        }, false);
    }

    public void OnCodeInfoClicked()
    {
        Logger.Log("Show Info Code");
        ConnectionManager.instance.ShowReferalInfo();
    }

    // Update is called once per frame
    void Update()
    {
        // Guests can neither type nor submit a code, and submitting also needs non-empty text;
        // both are rechecked every frame.
        refCode.interactable = !Quiz.instance.isGuest;
        refCodeSubmitBtn.interactable = refCode.text.Length > 0 && !Quiz.instance.isGuest;

        // While busy, Escape is ignored entirely.
        if (Quiz.busy) return;

        // Escape closes the topmost open panel in the order settings, news, inbox; with none open
        // it asks whether to quit. It does nothing while a popup is visible.
        if (Input.GetKeyDown(KeyCode.Escape) && !ConnectionManager.instance.popupIsVisible)
        {
            if (Quiz.instance.settingScreen.gameObject.activeInHierarchy)
            {
                Quiz.instance.settingScreen.Close();
            }
            else if (Quiz.instance.news.gameObject.activeInHierarchy)
            {
                Quiz.instance.news.Close();
            }
            else if (Quiz.instance.inbox.gameObject.activeInHierarchy)
            {
                Quiz.instance.inbox.Close();
            }
            else
            {
                ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("quityesno"),
                    null, () => { ConnectionManager.instance.ClosePopUp(); },
                    LeanLocalization.GetTranslationText("no"),
                     () => { Application.Quit(); },
                    LeanLocalization.GetTranslationText("yes"), false);
            }
        }
    }
}
