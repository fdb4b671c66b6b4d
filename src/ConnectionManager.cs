using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using MiniJSON;
using System.Collections.Generic;
using Utility;
using Misc;

[AddComponentMenu ("Misc/Connection Manager")]
public class ConnectionManager : MonoBehaviour
{
    private static ConnectionManager _instance;

    public static ConnectionManager instance
    {
        get
        {
            return _instance;
        }
    }

    [SerializeField]
    private PopUp popUp;

    [SerializeField]
    private Text popUpText;

    [SerializeField]
    private Button PopUpFullScreenButton;

    public string realDeviceID = "DummyRegId";

    private string _deviceID = "device123";

    public string deviceID
    {
        get
        {

            if (Quiz.instance.isGuest)
            {
                Logger.Log("Is Guest");
                return Quiz.instance.playerID;
            }

            Logger.Log("Not Guest");
            return _deviceID;
        }
        set
        {
            if (!Quiz.instance.isGuest)
            {
                Logger.Log("set dev id");
                _deviceID = value;
            }
            Logger.Log(value + " | " + _deviceID);
        }
    }

    public float timeOut;

    public float loadingProgress
    {
        set
        {
            popUp.loadingProgress = value;
        }
    }

    [HideInInspector] public bool busy = false;

    public bool popupIsVisible
    {
        get
        {
            return popUp.gameObject.activeInHierarchy;
        }
    }
		
	[Header ("Live, Test or Local?")]
	[Tooltip ("true = liveServerUrl, false = testServerUrl")][SerializeField]
    public bool isLive;
    [Tooltip ("true = localServer, false = onlineServerUrl, may be overriden by isLive")][SerializeField]
    public bool isLocal;

    [Header ("Server URLs")]
    [SerializeField]
    private string liveServerUrl;

	[SerializeField]
	private string testServerUrl;

    [SerializeField]
    private string localServerUrl;

    private string serverUrl
    {
        get
        {
            return isLive ? liveServerUrl : (isLocal ? localServerUrl : testServerUrl);
        }
    }

	[Header ("API URLs")]

    [SerializeField]
    private string logger;

    [SerializeField]
    private string loginUrl;

    [SerializeField]
    private string subLoginUrl;

    [SerializeField]
    private string dailyLoginUrl;

    [SerializeField]
    private string logoutUrl;

    [SerializeField]
    private string acceptMatchUrl;

    [SerializeField]
    private string rejectMatchUrl;

	[SerializeField]
	private string giveupMatchUrl;

    [SerializeField]
    private string profileUpdateUrl;

    [SerializeField]
    private string waitingListUrl;

    [SerializeField]
    private string historyUrl;

    [SerializeField]
    private string categoryListUrl;

    [SerializeField]
    private string getRandomOpponentUrl;

    [SerializeField]
    private string createMatchUrl;

    [SerializeField]
    private string requestQuestionUrl;

    [SerializeField]
    private string getQuestionUrl;

    [SerializeField]
    private string submitAnswerUrl;

    [SerializeField]
    private string getBadgesUrl;

    [SerializeField]
    private string getGameFriendsUrl;

    [SerializeField]
    private string getGameChallengersUrl;

    [SerializeField]
    private string claimVideoAdsUrl;

    [SerializeField]
    private string getMatchDetailUrl;

    [SerializeField]
    private string feedbackUrl;

    [SerializeField]
    private string versionCheckUrl;

    [SerializeField]
    private string buyTemporarySlot;

    [SerializeField]
    private string countryListUrl;

    [SerializeField]
    private string regionListUrl;

    [SerializeField]
    private string getNews;

    [SerializeField]
    private string getLeaderBoard;

    [SerializeField]
    private string getStoreInventory;

    [SerializeField]
    private string getPackageList;

    [SerializeField]
    private string getFinishedPackageList;

    [SerializeField]
    private string createDailyMatch;
    [SerializeField]
    private string submitDailyMatchAnswer;
    [SerializeField]
    private string submitDailyMatchAnswerBinary;
    [SerializeField]
    private string getDailyLeaderBoard;

    [SerializeField]
    private string getSoloPackageList;
    [SerializeField]
    private string getSoloTreePackageList;
    [SerializeField]
    private string createSoloMatch;
    [SerializeField]
    private string submitSoloMatchAnswer;

    [SerializeField]
    private string confirmTransaction;

    [SerializeField]
    private string tradeGemsToGold;

    [SerializeField]
    private string getMatchInfo;
    
    [SerializeField]
    private string submitReferalCode;
    [SerializeField]
    private string getNumber;

    [SerializeField]
    private string getInbox;
    [SerializeField]
    private string setReadInbox;

    [SerializeField]
    private string createTemplate;

	public string shareLandingPage;

    void Awake(){
        _instance = this;
        SuperFanAPI.Host = serverUrl;
        Application.logMessageReceived += HandleLog;
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (Application.platform == RuntimePlatform.WindowsEditor)
            return;
        if (logString.IndexOf("EGL_BAD_NATIVE_WINDOW") >= 0)
            return;
        if (type == LogType.Error || type == LogType.Exception)
        {
            Log(logString, stackTrace);
        }
    }

	void Start(){
        ClosePopupImmediately();
	}

    public void ShowProgress(List<object> list)
    {
        StringCache.Delete("playerBadges");
        popUp.ShowPopUp(string.Empty, false, false, list);
    }

    public void ShowDailyLogin(List<object> list)
    {
        popUp.transform.SetAsLastSibling();
        popUp.ShowDailyReward(list);
    }

    public void ShowPopUp(string text)
    {
        popUpText.text = text;
        popUp.transform.SetAsLastSibling();
        popUp.ShowPopUp(text, true, false);
    }

    public void ShowPopUp()
    {
        popUp.transform.SetAsLastSibling();
        popUp.ShowPopUp(string.Empty, true, true);
    }

    public void ShowReferalInfo()
    {
        popUp.ShowReferalCodeInfo();
    }

    public void ShowPopUp(string text, System.Action OnTap, System.Action onRightButton = null, string rightText = null, System.Action onLeftButton = null, string leftText = null, bool showCloseBtn = false)
    {
        Logger.Log(text);
        popUpText.text = text;
        popUp.transform.SetAsLastSibling();
        popUp.ShowPopUp(text, false, false, null, onRightButton, onLeftButton, rightText, leftText, showCloseBtn);
    }

    public void ClosePopUp()
    {
        popUp.ClosePopup();
        busy = false;
    }

    public void ClosePopupImmediately()
    {
        Logger.Log("Close Immediately");
        popUp.ClosePopupImmediately();
        busy = false;
    }

    public void ClosePopUp(bool isDailyReward)
    {
        if (isDailyReward)
            popUp.CloseDailyReward();
        busy = false;
    }

    private void ProcessResult(string response, System.Action<string> onSuccess, System.Action<string> onError, bool notify = true, bool isImmediate = false)
    {
        Logger.Log("r : " + response);
        if (notify)
        {
            if (isImmediate)
                ClosePopupImmediately();
            else
                ClosePopUp();
        }
        

        object obj = Json.Deserialize(response);

        if (obj == null)
        {
            onError.SafeInvoke(response);
            return;
        }

        if (obj is Dictionary<string, object>)
        {
            int status = (obj as Dictionary<string, object>).ContainsKey("status") ? (obj as Dictionary<string, object>).Field<int>("status") : -1;

            if ((obj as Dictionary<string, object>).ContainsKey("error"))
            {
                onError.SafeInvoke(response);
            }
            else if (status >= 0 && status != 1 && status != 200)
            {
                if (status == 0)
                    onError.SafeInvoke((obj as Dictionary<string, object>).Field<string>("description"));
                else if (status == 402 || status == 409)
                    onSuccess.SafeInvoke(response);
                else if (status == 666)
                {
                    ShowPopUp((obj as Dictionary<string, object>).Field<string>("description"), null, () =>
                    {
                        Application.Quit();
                    }, Lean.LeanLocalization.GetTranslationText("QuitButton"));
                }
                else if (status == 420)
                {
                    PlayerPrefs.DeleteKey("guestCode");
                    PlayerPrefs.SetInt("LoginGuest", 0);
                    Quiz.instance.titleScreen.ShowLoginButtons();
                }
                else
                    onError.SafeInvoke(Lean.LeanLocalization.GetTranslationText("E" + status));
            }
            else
                onSuccess.SafeInvoke(response);
        }
        else
            onSuccess.SafeInvoke(response);
    }

    private void ProcessError(string error, System.Action<string> onError)
    {
        Logger.Log("err : " + error);
        ClosePopUp();
        busy = false;
        onError.SafeInvoke(Lean.LeanLocalization.GetTranslationText(Random.value > 0.5f ? "NoConnection" : "NoConnection1"));
    }

    private IEnumerator DelayInvoke(System.Action onReady)
    {
        int frame = 0;
        while (frame < 2)
        {
            ++frame;
            yield return null;
        }
        onReady.SafeInvoke();
    }
   
    public void VersionCheck(System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
        StartCoroutine(DelayInvoke(() =>
            {
                SuperFanAPI.Get(versionCheckUrl.BuildPath(new string[] { "Android".ToLower() }),
                (data) =>
                {

                    Logger.Log("v check : " + data);

                    Dictionary<string, object> dict = Json.Deserialize(data) as Dictionary<string, object>;
                    if (dict == null || dict.Field<int>("status") == 666)
                    {
                        if (dict != null)
                            dict["status"] = 666;
                        onError.Invoke(data);
                    }
                    else if (dict == null || dict.Field<int>("status") != 1)
                    {
                        ConnectionManager.instance.Log("VersionCheck", data);
                        onError.Invoke(data);
                    }
                    else if (int.Parse(Config.version) < dict.Field<int>("version"))
                    {
                        dict["status"] = -1;
                        onError.Invoke(Json.Serialize(dict));                        
                    }
                    else
                    {
                        onSuccess.Invoke(dict.Field<string>("description"));
                    }
                }, (err) =>
                    {
                        ProcessError(err, onError);
                    }, false);
            }));
        
    }

	public void BuyTemporarySlot (System.Action<string> onSuccess, System.Action<string> onError)
	{
		busy = true;
		ShowPopUp ();

		Dictionary<string, object> data = new Dictionary<string, object> () {
			{ "player_id", Quiz.instance.playerID }
		};

		SuperFanAPI.Post (buyTemporarySlot, data,
			(res) => {
				ProcessResult (res, onSuccess, onError);
			}, (err) => {
				ProcessError (err, onError);
			});
	}
    
    public void SignIn(System.Action<string> onSuccess, System.Action<string> onError, bool notify = true)
    {
        busy = notify;
        Dictionary<string, object> userData = new Dictionary<string, object>()
        {
			{ "access_token", Facebook.Unity.AccessToken.CurrentAccessToken.TokenString },
			{ "facebookID", Quiz.instance.playerFBID },
            { "device", new Dictionary<string, object>()
                    {
                        {"device_id", realDeviceID },
                        {"platform", "Android" }
                    }
            }
        };

        Logger.Log(Json.Serialize(userData));

        Logger.Log(Facebook.Unity.Utilities.ToJson(userData));
        Logger.Log(loginUrl.BuildPath(new string[]{ PlayerPrefs.GetString("guestID", "0") }));

        SuperFanAPI.Post(loginUrl.BuildPath(new string[] { PlayerPrefs.GetString("guestID", "0") }), userData,
            (res) =>
            {
                ProcessResult(res, onSuccess, onError, notify);
            }, (err) =>
            {
                Logger.Log(err);
                ProcessError(err, onError);
            }, notify);
    }
		
	public void LinkToFB (System.Action<string> onSuccess, System.Action<string> onError)
	{
		busy = true;
		Dictionary<string, object> userData = new Dictionary<string, object> () {
			{ "access_token", Facebook.Unity.AccessToken.CurrentAccessToken.TokenString },
			{ "facebookID", Quiz.instance.playerFBID },
			{ "device", new Dictionary<string, object> () {
					{ "device_id", realDeviceID },
					{ "platform", "Android" }
				}
			}
		};

		Logger.Log (Json.Serialize (userData));

		Logger.Log (Facebook.Unity.Utilities.ToJson (userData));
		Logger.Log (loginUrl.BuildPath (new string[] { PlayerPrefs.GetString ("guestCode", string.Empty) }));

		SuperFanAPI.Post (loginUrl.BuildPath (new string[] { PlayerPrefs.GetString ("guestCode", "0") }), userData,
			(res) => {
				ProcessResult (res, onSuccess, onError);
			}, (err) => {
				Logger.Log (err);
				ProcessError (err, onError);
			});
	}

    public void GuestSignIn(System.Action<string> onSuccess, System.Action<string> onError, bool notify = true)
    {
        busy = notify;
        Logger.Log("Guest ID : " + PlayerPrefs.GetString("guestCode", string.Empty));
        Dictionary<string, object> userData = new Dictionary<string, object>()
        {
            { "access_token", PlayerPrefs.GetString("guestCode", string.Empty)},
            { "device", new Dictionary<string, object>()
                    {
                        {"device_id", realDeviceID },
                        {"platform", "Android" }
                    }
            }
        };

        Logger.Log(Facebook.Unity.Utilities.ToJson(userData));
        Logger.Log(subLoginUrl.BuildPath(new string[]{"ID", "0"}));
        SuperFanAPI.Post(subLoginUrl.BuildPath(new string[] { "ID", "0" }), userData,
            (res) =>
            {
                ProcessResult(res, onSuccess, onError, notify);
                
            }, (err) =>
            {
                Logger.Log(err);
                    ProcessError(err, onError);

            }, notify);
    }

    public void GetDailyLogin(System.Action<string> onSuccess, System.Action<string> onError, bool notify = true)
    {
        SuperFanAPI.Get(dailyLoginUrl.BuildPath(new string[] { deviceID }),
            (res) =>
            {
                ProcessResult(res, onSuccess, onError, notify);
            }, (err) =>
            {
                ProcessError(err, onError);
            }, notify);
    }

    public void PreSignIn(System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
        Dictionary<string, object> userData = new Dictionary<string, object>()
        {
			{ "access_token", PlayerPrefs.GetString("guestID", string.Empty) },
			{ "device", new Dictionary<string, object>() {
					{ "device_id", deviceID },
					{ "platform", "Android" }
			    }
			}
		};

        SuperFanAPI.Post(subLoginUrl, userData,
            (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
            {
                ProcessError(err, onError);
            });
    }
		
	public void UpdateProfile (string birthday, string gender, string country, string region, string city, string district, 
		System.Action<string> onSuccess, System.Action<string> onError)
	{
		busy = true;
		Dictionary<string, object> data = new Dictionary<string, object> () {
			{ "data", new Dictionary<string, object> () {
					{ "birthday", birthday },
					{ "gender", gender },
					{ "country", country },
					{ "region", region },
					{ "city", city },
					{ "district", district }
				}
			}
		};

		SuperFanAPI.Post (profileUpdateUrl.BuildPath (new string[] { deviceID }), data,
			(res) => {
				ProcessResult (res, onSuccess, onError);
			}, (err) => {
				ProcessError (err, onError);
			});
	}
		
	public void SignOut (System.Action<string> onSuccess, System.Action<string> onError)
	{
		busy = true;
		ShowPopUp ();

		SuperFanAPI.Get (logoutUrl.BuildPath (new string[] { deviceID }),
			(res) => {
				ProcessResult (res, onSuccess, onError);
			}, (err) => {
				ProcessError (err, onError);
			});
	}

    public void Log(string action, string message)
    {
        if (Quiz.GAv4)
            Quiz.GAv4.LogException("{0} : {1}".With(action, message));

        if(string.IsNullOrEmpty(deviceID))
            deviceID = "DummyDeviceID";
        Logger.Log("Log : " + logger.BuildPath(new string[]{ deviceID, WWW.EscapeURL(action) }));
        var data = new WWWForm();
        data.AddField("param", message);
        StartCoroutine(SubmitLog(logger.BuildPath(new string[]{ deviceID, WWW.EscapeURL(action) }),data));
    }

    public void Log(string action, List<string> listToSend)
    {
        StartCoroutine(DelayLog(action, listToSend, 1f));
    }

    private IEnumerator SubmitLog(string url, WWWForm data)
    {
        var www = new WWW(serverUrl + url, data);
        yield return www;
        Logger.Log("e: " + www.error + " | r: " + www.text);
    }

    private IEnumerator DelayLog(string action, List<string> listData, float delay)
    {
        for (int i = 0; i < listData.Count; i++)
        {
            yield return new WaitForSeconds(delay);
            Logger.Log(listData[i]);
            if (Quiz.GAv4)
                Quiz.GAv4.LogException("{0} : {1}".With(action + (i + 1), listData[i]));
            if(string.IsNullOrEmpty(deviceID))
                deviceID = "DummyDeviceID";
            string url = logger.BuildPath(new string[]{ deviceID, WWW.EscapeURL(action + (i+1)) });
            var data = new WWWForm();
            data.AddField("param", listData[i]);
            var www = new WWW(serverUrl + url, data);
            yield return www;
        }
    }

    public void GetNews(System.Action<string> onSuccess, System.Action<string> onError, bool notify = false)
    {
        SuperFanAPI.Get(getNews.BuildPath(new string[] { deviceID, PlayerPrefs.GetString("language", "en")}), 
            (res) =>
            {
                ProcessResult(res, onSuccess, onError, notify);
            }, (err) =>
            {
                ProcessError(err, onError);
            }, notify, null, SuperFanAPI.MEDIUM_EXPIRE);
    }

    public void GetLeaderBoard(string level, string categoryCode, string language, string region, System.Action<string> onSuccess, System.Action<string> onError)
    {
        if (string.IsNullOrEmpty(categoryCode))
        {
            ShowPopUp(Lean.LeanLocalization.GetTranslationText("MissingCategory"), null, () =>
                {
                    ClosePopUp();
                }, Lean.LeanLocalization.GetTranslationText("CloseButton"));
            return;
        }
        Logger.Log(getLeaderBoard.BuildPath(new string[]{ level,deviceID, categoryCode,language, region}));
        SuperFanAPI.Get(getLeaderBoard.BuildPath(new string[]{ level, deviceID, categoryCode, language, region})
            ,(res)=>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
            {
                ProcessError(err, onError);
            });
    }

    public void GetPlayerCoins(System.Action<string> onSuccess, System.Action<string> onError)
    {
        GetPlayerCoins(onSuccess, onError, false, SuperFanAPI.CACHE_EXPIRE);
    }

    public void GetPlayerCoins(System.Action<string> onSuccess, System.Action<string> onError, int span = SuperFanAPI.CACHE_EXPIRE)
    {
        GetPlayerCoins(onSuccess, onError, false, span);
    }

    public void GetPlayerCoins(System.Action<string> onSuccess, System.Action<string> onError, bool notify, int span)
    {
        GetUpdatesFromServer(3, onSuccess, onError, span, notify);
    }

    public void GetPlayerDetail(System.Action<string> onSuccess, System.Action<string> onError, bool notify = true)
    {
        GetPlayerDetail(6151, onSuccess, onError, notify);
	}

    public void GetPlayerStats(System.Action<string> onSuccess, System.Action<string> onError, bool notify = true)
    {
        Logger.Log("GETTING PLAYER STATS");
        GetPlayerDetail(4096, onSuccess, onError, notify);
    }

	public void GetPlayerDetail (int fields, System.Action<string> onSuccess, System.Action<string> onError, bool notify)
	{
		busy = notify;
		if (notify)
			ShowPopUp ();	
        Logger.Log("URL : " + getNumber.BuildPath(new string[] { fields.ToString(), deviceID }));
		SuperFanAPI.Get (getNumber.BuildPath (new string[] { fields.ToString (), deviceID }),
			(res) => {
				ProcessResult (res, onSuccess, onError, notify);
            }, (err) =>
                {
				    ProcessError (err, onError);
                }, notify, null, SuperFanAPI.MEDIUM_EXPIRE);
	}

    public void GetOpponentDetail(System.Action<string> onSuccess, System.Action<string> onError, string id)
    {
        busy = true;
        ShowPopUp();
        int fields = 6144;
        SuperFanAPI.Get(getNumber.BuildPath(new string[] {fields.ToString(), string.Empty, id}),
            (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }

    public void GetInbox(System.Action<string> onSuccess, System.Action<string> onError, bool notify = true)
    {
        busy = notify;
        string lang = PlayerPrefs.GetString("language");
        SuperFanAPI.Get(getInbox.BuildPath(new string[] {deviceID, lang}), 
            (res) =>
            {
                ProcessResult(res, onSuccess, onError, notify);
            },
            (err) =>
            {
                ProcessError(err, onError);
            }, notify);
    }

    public void ClaimInbox(string id, System.Action<string> onSuccess, System.Action<string> onError)
    {
        Logger.Log(setReadInbox.BuildPath(new string[] {deviceID, id}));
        SuperFanAPI.Get(setReadInbox.BuildPath(new string[] {deviceID, id}),
            (res) =>
            {
                Logger.Log("Result " + res);
                ProcessResult(res, onSuccess, onError);
            },
            (err) =>
            {
                Logger.Log("Error " + err);
                ProcessError(err, onError);
            }, false);
    }

    public void SubmitFeedback(string matchID, List<object> like, List<object> questCode, List<object> feedbackText, System.Action<string> onSuccess, System.Action<string> onError)
    {
        ShowPopUp();
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            {
                "data", new Dictionary<string, object>()
                {
                    {"matchid", matchID},
                    {"type", like},
                    {"quest", questCode},
                    {"text", feedbackText}
                }
            }
        };

        SuperFanAPI.Post(feedbackUrl.BuildPath(new string[] { deviceID }), data,
            (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }

    public void SubmitReferalCode(string refCode, System.Action<string> onSuccess, System.Action<string> onError)
    {
        ShowPopUp();
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            {
                "data", new Dictionary<string, object>()
                {
                    {"id", Quiz.instance.playerID},
                    {"player_coin", Quiz.instance.playerData.Coin},
                    {"player_gold",Quiz.instance.playerData.Gems},
                    {"code", refCode}
                }
            }
        };

        SuperFanAPI.Post(submitReferalCode, data,
            (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }

    public void ClaimVideoAdsSlot(string adsID, System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;

        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { "player_id", Quiz.instance.playerID },
            { "ads_id", adsID }
        };

		SuperFanAPI.Post (claimVideoAdsUrl, data,
            (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }

    public void GetWaitingList(System.Action<string> onSuccess, System.Action<string> onError)
    {
        SuperFanAPI.Get(waitingListUrl.BuildPath(new string[]{deviceID}),
            (res)=>
            {
                ProcessResult(res, onSuccess, onError, false);
            }, (err) =>
                {
                    ProcessError(err, onError);
                }, false);
    }

    public void GetCountryList(System.Action<string> onSuccess, System.Action<string> onError )
    {
        busy = true;
        SuperFanAPI.Get(countryListUrl, (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }

    public void GetRegionList(string countryCode, System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
        SuperFanAPI.Get(regionListUrl.BuildPath(new string[] { countryCode}),
            (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }

    public void AcceptMatch(System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
        SuperFanAPI.Get(acceptMatchUrl.BuildPath(new string[]{deviceID, Quiz.instance.matchID}), 
            (res) =>
            {
                ProcessResult(res, onSuccess, onError); 
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }

    public void RejectMatch(System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
		SuperFanAPI.Get(rejectMatchUrl.BuildPath(new string[]{ deviceID, Quiz.instance.matchID }),
            (res) =>
            {
				ProcessResult (res, onSuccess, onError);
            }, (err) =>
				{
					ProcessError (err, onError);
				});
		Quiz.GAV4LogEvent("CHALLENGE", "REJECT_CHALLENGE", Quiz.instance.rivalName);
    }

	public void GiveUpMatch (System.Action<string> onSuccess, System.Action<string> onError)
	{
        busy = true;
		SuperFanAPI.Get (giveupMatchUrl.BuildPath (new string[] { deviceID, Quiz.instance.matchID }),
			(res) => {
				ProcessResult (res, onSuccess, onError);
			}, (err) => {
				ProcessError (err, onError);
			});
		Quiz.GAV4LogEvent("CHALLENGE", "REJECT_CHALLENGE_V2", string.Empty);	
	}

    public void GetCategoryList(System.Action<string> onSuccess, System.Action<string> onError)
    {
		SuperFanAPI.Get(categoryListUrl.BuildPath(new string[]{deviceID, Quiz.instance.selectedCategoryLanguage}),
            (res)=>
            {
				ProcessResult (res, onSuccess, onError, false);
            }, (err) =>
                {
                    ProcessError(err, onError);
                }, false, null, SuperFanAPI.MEDIUM_EXPIRE);
    }

	public void GetHistory (System.Action<string> onSuccess, System.Action<string> onError, int count = 5)
	{
		busy = true;
		SuperFanAPI.Get (historyUrl.BuildPath (new string[] { deviceID, count.ToString() }),
			(res) => {
				ProcessResult (res, onSuccess, onError);
            }, (err) =>
                {
                    Logger.Log(err);
				    ProcessError (err, onError);
                });
	}

    public void GetUpdatesFromServer(int numberToGet, System.Action<string> onSuccess, System.Action<string> onError, int span, bool notify = true)
    {
        busy = notify;
        Logger.Log("url : " + getNumber.BuildPath(new string[]{ numberToGet.ToString(), deviceID}));
        SuperFanAPI.Get(getNumber.BuildPath(new string[]{ numberToGet.ToString(), deviceID}),
            (res)=>
            {
                ProcessResult(res, onSuccess, onError, notify, true);
            }, (err) =>
                {
                    ProcessError(err, onError);
                }, notify, null, span);
    }

    private IEnumerator InvokeOnPlayerData(System.Action onReady)
    {
        while (!Quiz.instance.signedIn)
        {
            yield return null;
        }
        yield return 0;
        onReady.SafeInvoke();
    }

    public void GetStoreInventory(System.Action<string> onSuccess, System.Action<string> onError)
    {
        Logger.Log("store : " + getStoreInventory.BuildPath(new string[] { deviceID }));
        SuperFanAPI.Get(getStoreInventory.BuildPath(new string[]{ deviceID }),
            (res) =>
            {
                ProcessResult(res, onSuccess, onError, false);
            }, (err) =>
                {
                    ProcessError(err, onError);
                }, false);
    }

    public void VerifyTx(string data, string sig, System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
        Dictionary<string, object> postData = new Dictionary<string, object>()
        {
            { "data", data },
            { "signature", sig }
        };

        bool isGoogle =
#if UNITY_ANDROID
            true;
#else
            false;
#endif
        
        SuperFanAPI.Post(confirmTransaction.BuildPath(new string[]{deviceID, isGoogle ? "google" : "ios" }), postData, 
            (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
            {
                ProcessError(err, onError);
            });
    }

    public void TradeGemsToCoins(string sku, System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
        Logger.Log("Claim video url : " + tradeGemsToGold.BuildPath(new string[]{ deviceID, sku }));
        SuperFanAPI.Get(tradeGemsToGold.BuildPath(new string[]{ deviceID, sku}),
            (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }

	public void PurchaseHint(System.Action<string> onSuccess, System.Action<string> onError)
	{
		busy = true;
		SuperFanAPI.Get (tradeGemsToGold.BuildPath (new string[] { deviceID, "hint" }), (res) => {
			ProcessResult (res, onSuccess, onError);
		}, (err) => {
			ProcessError (err, onError);
		});
	}

    public void GetDailyLeaderBoard(string language, string region,  string timeSpan, int count, System.Action<string> onSuccess, System.Action<string> onError)
    {
        Logger.Log("daily board : " + getDailyLeaderBoard.BuildPath(new string[]{ deviceID, language, region, timeSpan, count.ToString()}));
        SuperFanAPI.Get(getDailyLeaderBoard.BuildPath(new string[] { deviceID, language, region, timeSpan, count.ToString(), Quiz.instance.selectedCategoryCode }),
            (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }

    public void GetDailyPackageList(System.Action<string> onSuccess, System.Action<string> onError, bool forceUpdate = false)
    {
        if (!forceUpdate)
            busy = true;
          
        Logger.Log(getPackageList.BuildPath(new string[]{ deviceID, Quiz.instance.selectedCategoryLanguage}));
        SuperFanAPI.Get(getPackageList.BuildPath(new string[]{ deviceID, Quiz.instance.selectedCategoryLanguage}), 
            (res) =>
            {
                if (!forceUpdate)
                    busy = false;
                
                ProcessResult(res, onSuccess, onError, false);    
            }, (err) =>
            {
                ProcessError(err, onError);
            }, false, null, 
            forceUpdate ? SuperFanAPI.CACHE_EXPIRE : SuperFanAPI.LONG_EXPIRE);
    }

    public void GetFinishedDailyPackageList(int start, int end, System.Action<string> onSuccess, System.Action<string> onError)
    {
        SuperFanAPI.Get(getFinishedPackageList.BuildPath(new string[]{deviceID, Quiz.instance.selectedCategoryLanguage, start.ToString(), end.ToString()}),
            (res) =>
            {
                ProcessResult(res, onSuccess, onError, false);
            }, (err) =>
                {
                    ProcessError(err, onError);
                }, false);
    }

    public void GetSoloPackageList(System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
        Debug.Log(getSoloPackageList.BuildPath(new string[]{deviceID, Quiz.instance.selectedCategoryLanguage}));
        SuperFanAPI.Get(getSoloPackageList.BuildPath(new string[]{ deviceID, Quiz.instance.selectedCategoryLanguage}), 
            (res) =>
            {
                busy = false;
                ProcessResult(res, onSuccess, onError, false);    
            }, (err) =>
            {
                ProcessError(err, onError);
            }, false, null, SuperFanAPI.MEDIUM_EXPIRE);
    }

    public void GetSoloTreePackageList(string packageCode, System.Action<string> onSuccess, System.Action<string> onError, bool forceUpdate = false)
    {
        busy = true;
        Logger.Log(getSoloTreePackageList.BuildPath(new string[]{ deviceID, Quiz.instance.selectedCategoryLanguage, packageCode}));
        SuperFanAPI.Get(getSoloTreePackageList.BuildPath(new string[]{ deviceID, Quiz.instance.selectedCategoryLanguage, packageCode}), 
            (res) =>
            {
                busy = false;
                ProcessResult(res, onSuccess, onError, false);    
            }, (err) =>
                {
                    ProcessError(err, onError);
                }, false, null, forceUpdate ? SuperFanAPI.CACHE_EXPIRE : SuperFanAPI.MEDIUM_EXPIRE);
    }

    public void CreateDailyMatch(string pkgCode, System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
        SuperFanAPI.Get(createDailyMatch.BuildPath(new string[]{deviceID, pkgCode}),
            (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }

    public void CreateSoloMatch(string pkgCode, System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
        SuperFanAPI.Get(createSoloMatch.BuildPath(new string[]{deviceID, pkgCode}),
            (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }

    public void GetMatchDetail(string matchID, System.Action<string> onSuccess, System.Action<string> onError)
    {
        StartCoroutine(InvokeOnPlayerData(() =>
                {
                    busy = true;
                    SuperFanAPI.Get(getMatchDetailUrl.BuildPath(new string[] { deviceID, matchID }),
                        (res) =>
                        {
                            ProcessResult(res, onSuccess, onError);
                        },
                        (err) =>
                        {
                            ProcessError(err, onError);
                        });
                }));
    }

    public void GetMatchInfo(string tipe, System.Action<string> onSuccess, System.Action<string> onError)
    {
        GetMatchInfo(tipe, onSuccess, onError, true);
    }

    public void GetMatchInfo(string tipe, System.Action<string> onSuccess, System.Action<string> onError, bool notify, bool forceUpdate = false)
    {
        StartCoroutine(InvokeOnPlayerData(() =>
            {
                busy = notify;
                SuperFanAPI.Get(getMatchInfo.BuildPath(new string[]{deviceID, tipe}), 
                    (res) =>
                    {
                        Logger.Log("Get match info : " + res);
                        Dictionary<string, object> data = Json.Deserialize(res) as Dictionary<string, object>;
                        Dictionary<string, object> timeData = Json.Deserialize(
                            StringCache.Load(
                                System.IO.Path.Combine(SuperFanAPI.Host, 
                            getMatchInfo.BuildPath(new string[]{ deviceID, tipe})).Replace("\\", "/"))) as Dictionary<string, object>;
                        if (data != null && timeData != null)
                        {
                            data.Add("hittimestamp", timeData.Field<string>("timestamp"));
                            res = Json.Serialize(data);
                        }
                        Logger.Log("Get match info after : " + res);
                        ProcessResult(res, onSuccess, onError, notify, true);
                    },
                    (err) =>
                    {
                        ProcessError(err, onError);
                    }, notify, null, tipe == "Daily" ? forceUpdate ? SuperFanAPI.CACHE_EXPIRE : 
                        SuperFanAPI.SHORT_EXPIRE : SuperFanAPI.CACHE_EXPIRE);
            }));
    }

	public void GetBadges (System.Action<string> onSuccess, System.Action<string> onError, bool notify = true, bool forceUpdate = false)
	{
		busy = notify;
        Logger.Log("GETTING PLAYER BADGES : " + getBadgesUrl.BuildPath(new string[]{deviceID}));
		SuperFanAPI.Get(getBadgesUrl.BuildPath(new string[] { deviceID}),
			(res) => {
				ProcessResult(res, onSuccess, onError, notify);
			}, (err) => {
				ProcessError(err, onError);
            }, notify, null, forceUpdate ? SuperFanAPI.CACHE_EXPIRE : SuperFanAPI.MEDIUM_EXPIRE);
	}

    public void GetOpponentBadges(System.Action<string> onSuccess, System.Action<string> onError, string id = null)
    {
        busy = true;
        SuperFanAPI.Get(getBadgesUrl.BuildPath(new string[] { deviceID, id }),
            (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }

    public void GetRandomOpponent(System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
        SuperFanAPI.Get(getRandomOpponentUrl.BuildPath(new string[]{deviceID, Quiz.instance.selectedCategoryLanguage, Quiz.instance.selectedCategoryCode}),
            (res)=>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }

    public void GetMatchQuestion(System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
        SuperFanAPI.Get(requestQuestionUrl.BuildPath(new string[]{deviceID, Quiz.instance.matchID}),
            (res)=>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }

    public void GetQuestion(System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
		SuperFanAPI.Get(getQuestionUrl.BuildPath(new string[] { deviceID, Quiz.instance.matchID }),
			(res) => {
				ProcessResult(res, onSuccess, onError);
			}, (err) => {
				ProcessError(err, onError);
			});
    }

    public void CreateMatch(System.Action<string> onSuccess, System.Action<string> onError)
    {
		busy = true;
		string rivalID = Quiz.instance.rivalID;
		string catCode = Quiz.instance.selectedCategoryCode;
		string lang = Quiz.instance.selectedCategoryLanguage;
		SuperFanAPI.Get(createMatchUrl.BuildPath(new string[] { deviceID, rivalID, catCode, lang}),
			(res) => {
				ProcessResult(res, onSuccess, onError);
			}, (err) => {
				ProcessError(err, onError);
			});
    }

    public void SendNotificationToFB(string playerFBId)
    {
        string ms = "It's your turn versus @[" + Quiz.instance.playerFBID + "]";
       
    }

    public  void GetGameFriends(System.Action<string> onSuccess, System.Action<string> onError)
    {
      
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { "access_token", Facebook.Unity.AccessToken.CurrentAccessToken.TokenString }
        };
        SuperFanAPI.Post(getGameFriendsUrl, data,
            (res) =>
            {
                ProcessResult(res, onSuccess, onError, false);
            }, (err) =>
                {
                    ProcessError(err, onError);
                }, false);
    }

    // func to get a list of all opponents played with.
    public void GetGameChallengers(System.Action<string> onSuccess, System.Action<string> onError)
    {
        SuperFanAPI.Get(getGameChallengersUrl.BuildPath(new string[]{deviceID}),
            (res) =>
            {
                ProcessResult(res, onSuccess, onError, false);
            }, (err) =>
                {
                    ProcessError(err, onError);
                }, false);
    }

    public void SubmitAnswer(System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
        int i = 0;
        Dictionary<string, object> answers = new Dictionary<string, object>();
        foreach(Dictionary<string, object> ans in Quiz.instance.answersToSubmit)
        {
            i++;
            answers.Add(i.ToString(),
                new Dictionary<string, object> {
                    { "id", ans.Field<string>("id") },
                    { "answer", ans.Field<string>("answer") },
                    { "score", ans.Field<string>("score") },
                    { "duration", ans.Field<string>("duration") },
                    { "powerup", new List<object> { 0, 0, 0 } }
        });
        }
        
		
		Dictionary<string, object> data = new Dictionary<string, object>()
        {
			{ "data", answers }
		};

        SuperFanAPI.Post(submitAnswerUrl.BuildPath(new string[] { deviceID, Quiz.instance.matchID }), data,
            (res) =>
            {
                ProcessResult(res, onSuccess, onError, true, true);
            }, (err) =>
				{
					ProcessError(err, onError);
				});
    }

	public void SubmitDailyAnswer (List<object> answersToSubmit, System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
        int i = 0;
        Dictionary<string, object> answers = new Dictionary<string, object>();
        foreach(Dictionary<string, object> ans in answersToSubmit)
        {
            i++;
            answers.Add(i.ToString(), new Dictionary<string, object> {
                {"id", ans.Field<string>("id")},
                {"answer", ans.Field<string>("answer")},
                {"score", ans.Field<string>("score")},
                {"duration", ans.Field<string>("duration")},
                {"powerup", new List<object>{0, 0, 0}}
            });
        }
        
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            {"data", answers}
        };
        if(string.IsNullOrEmpty(submitDailyMatchAnswerBinary))
        {
            SuperFanAPI.Post(submitDailyMatchAnswer.BuildPath(new string[]{deviceID, Quiz.instance.matchID}), data,
                (res) =>
                {
                    ProcessResult(res, onSuccess, onError);
                }, (err) =>
                    {
                        ProcessError(err, onError);
                    });
        }
        else
        {
            SuperFanAPI.Post(submitDailyMatchAnswerBinary.BuildPath(new string[]{deviceID, Quiz.instance.matchID}), data,
                (res) =>
                {
                    ProcessResult(res, onSuccess, onError);
                }, (err) =>
                    {
                        ProcessError(err, onError);
                    }, true, null, true);
        }
    }

    public void SubmitSoloAnswer(List<object> answersToSubmit, System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;
        int i = 0;
        Dictionary<string, object> answers = new Dictionary<string, object>();
        foreach(Dictionary<string, object> ans in answersToSubmit)
        {
            i++;
            answers.Add(i.ToString(), new Dictionary<string, object> {
                {"id", ans.Field<string>("id")},
                {"answer", ans.Field<string>("answer")},
                {"score", ans.Field<string>("score")},
                {"duration", ans.Field<string>("duration")},
                {"powerup", new List<object>{0, 0, 0}}
            });
        }
        
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            {"data", answers}
        };

		SuperFanAPI.Post(submitSoloMatchAnswer.BuildPath(new string[]{deviceID, Quiz.instance.matchID}), data,
            (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
				{
					ProcessError(err, onError);
				});
    }

    public void CreateTemplate(string templateCode, string[] textReplace, System.Action<string> onSuccess, System.Action<string> onError)
    {
        busy = true;

        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            {
                "data", new Dictionary<string, object>()
                {
                    { "code", templateCode },
                    { "text", textReplace}
                }
            }
        };

        SuperFanAPI.Post(createTemplate.BuildPath(new string[] { deviceID}), data,
            (res) =>
            {
                ProcessResult(res, onSuccess, onError);
            }, (err) =>
                {
                    ProcessError(err, onError);
                });
    }
}
