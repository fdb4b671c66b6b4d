/*
 * Central singleton MonoBehaviour that owns every game screen, runs the startup sequence, and
 * turns match data and push notifications into screen changes. On Start it destroys editor-placed
 * children and creates fresh instances of each screen prefab. It then runs a queue of init steps
 * (notification registration, ads, analytics, version check, Facebook), one coroutine per step;
 * each step dequeues itself and starts the next only on success. Navigation keeps a stack whose
 * top is the current screen, and ChangeScreen pushes or pops it and tweens screens in and out,
 * with the static inTransition flag rejecting overlapping changes. OnGetMatchData copies server
 * match fields into public state, mapped to the local player's side.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Data;
using Facebook.MiniJSON;
using Facebook.Unity;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Lean;
using Plugins.Android.GCM;
using Utility;
using Utility.Notification;

[AddComponentMenu("Core/Quiz")]
public class Quiz : MonoBehaviour
{
	/// <summary>
	/// Copied into Logger.enable in Awake, so it switches Logger output on or off for the whole
	/// session.
	/// </summary>
	[SerializeField]
	private bool enableLog;
	public bool devBuild;

	/// <summary>
	/// Seconds a standard transition waits before both slide tweens start.
	/// </summary>
	private const float PRE_TRANSITION_DELAY = 0.1f;
	/// <summary>
	/// Duration in seconds of each slide tween, both in the standard transition and in the
	/// settings-screen slides.
	/// </summary>
	private const float TRANSITION_DELAY = 0.25f;

	#region Public Static Members
	/// <summary>
	/// Assigned in Awake; this class itself reaches its own state through it, for example in
	/// OnGetMatchData and ChangeScreen.
	/// </summary>
	public static Quiz instance;
	public static bool isSlotFull;
	/// <summary>
	/// Set to true here whenever match info may have changed (new match data, or a match
	/// notification while the home screen is not showing); this class never clears it.
	/// </summary>
	public static bool updateHomeScreen;
	public static bool cheatAppDetected;
	public static bool cheater;
	public static bool isQuitting;
    /// <summary>
    /// Null until the InitGoogleAnalytics loading step runs, which is why GAV4LogEvent and
    /// ChangeScreen check it before logging.
    /// </summary>
    public static GoogleAnalyticsV4 GAv4;

    /// <summary>
    /// True from the start of ChangeScreen until a tween completion handler or an early return
    /// inside ChangeScreen sets it back to false.
    /// </summary>
    public static bool inTransition;
	#endregion

	#region Screen Prefab
	public ProfileScreen profileScreen;
	public LandingScreen landingScreen;
	public InGameScreen ingameScreen;
	public CategoryScreen categoryScreen;
	public HomeScreen homeScreen;
	public PrepScreen prepScreen;
	public TitleScreen titleScreen;
	public SettingScreen settingScreen;
	public ResultScreen resultScreen;
	public SplashScreen splashScreen;
	public StoreScreen storeScreen;
	public LeaderBoardScreen leaderBoardScreen;
	public PackageScreen dailyPackageScreen;
    public SoloPackageScreen soloPackageScreen;
    public SubSoloPackageScreen subSoloPackageScreen;
    public DailyLeaderBoardScreen dailyLeaderBoardScreen;
	public SoloModeScreen soloModeScreen;
	public MainMenu mainMenu;

	public News news;
	public Inbox inbox;
	#endregion

	#region Variables
	[HideInInspector] public float roundScoreMultiplier = 1f;

	/// <summary>
	/// The rival fields are filled by OnGetMatchData from whichever side of the match the local
	/// player is not on.
	/// </summary>
	[HideInInspector] public string rivalName;
	[HideInInspector] public string rivalFBID;
	[HideInInspector] public string rivalID;
	[HideInInspector] public int rivalLevel;
	[HideInInspector] public int rivalMatchPoint;

	/// <summary>
	/// playerID is compared with the match's first-player id to find the local side; leaving the
	/// settings screen with it empty sends the player to the title screen.
	/// </summary>
	[HideInInspector] public string playerFBID;
	[HideInInspector] public string playerID;
	[HideInInspector] public string matchID;
	[HideInInspector] public int playerLevel;
	[HideInInspector] public int playerMatchPoint;

	[HideInInspector] public string selectedCategoryCode;
	[HideInInspector] public string selectedCategoryName;
	/// <summary>
	/// Defaults to "en" and is overwritten from "category_language" by OnGetMatchData.
	/// </summary>
	[HideInInspector] public string selectedCategoryLanguage = "en";
	[HideInInspector] public string selectedCategoryImage;
	[HideInInspector] public bool selectedCategoryFeatured;
	[HideInInspector] public bool signedIn;

	/// <summary>
	/// OnGetMatchData clears this list and sets it to null, so questions from a previous match are
	/// not reused.
	/// </summary>
	[HideInInspector] public List<object> questions;
	[HideInInspector] public int myLastScore;
	[HideInInspector] public int rivalLastScore;
	[HideInInspector] public List<object> answersToSubmit = new List<object>();

	[HideInInspector] public PlayerData playerData;
	[HideInInspector] public List<Badge> Badges;

	/// <summary>
	/// True when match_turn equals the local side's number: 1 for the first player, 2 for the
	/// second.
	/// </summary>
	[HideInInspector] public bool myTurn;
	[HideInInspector] public bool playerIs1P;
	/// <summary>
	/// Zero-based: OnGetMatchData stores the server's match_round minus one, so server round 3
	/// becomes 2.
	/// </summary>
	[HideInInspector] public int round;
	[HideInInspector] public int tempSlotPrice;
	[HideInInspector] public bool freeCoinEnable = true;

	/// <summary>
	/// Holds the server status, or the value OnGetMatchData derives from it ("win", "lose", "draw",
	/// "chicken", "wuzz").
	/// </summary>
	private string _matchStatus;

	[HideInInspector]
	public string matchStatus
	{
		get { return _matchStatus; }
		set
		{
			_matchStatus = value;
		}
	}

	[HideInInspector] public Dictionary<string, object> lastMatchResult;

	/// <summary>
	/// OnApplicationFocus checks this and skips its version check while a request or a screen
	/// transition is running.
	/// </summary>
	public static bool busy
	{
		get { return ConnectionManager.instance.busy || inTransition; }
	}

	/// <summary>
	/// Server time minus DateTime.UtcNow at the moment the Daily match info arrives: a server clock
	/// 5 s ahead gives +5 s. Set to zero when every retry in GetClientServerDeltaTime fails.
	/// </summary>
	[HideInInspector]
	public TimeSpan clientServerDeltaTime;


	[SerializeField]
	private MoreSlotPopUp moreSlotPopUp;
	[SerializeField]
	private EditProfile editProfile;

	public bool isGuest;
	public bool haveKeyboard;
	public bool isTouchScreen;

	/// <summary>
	/// The screen that was on top when the latest ChangeScreen began; the tween callbacks use it to
	/// find the outgoing screen.
	/// </summary>
	[HideInInspector]
	public BaseScreen lastScreen;

	#endregion

	#region ScreenMovementVariables
	/// <summary>
	/// Screens slide between showPosition and points 640 units to either side; new instances are
	/// parked at leftPosition.
	/// </summary>
	private Vector3 showPosition = Vector3.zero;
	private Vector3 leftPosition = Vector3.left * 640f;
	private Vector3 rightPosition = Vector3.right * 640f;
	/// <summary>
	/// The top is the current screen and the one below it is the previous screen; popping returns
	/// to the screen below.
	/// </summary>
	private Stack<BaseScreen> screenStack = new Stack<BaseScreen>();
	#endregion

	#region LoadingSequence

	/// <summary>
	/// The head of this queue is the step in progress. A step is dequeued only when it succeeds, so
	/// a retry after failure runs the same step again. The run order comes from this list, not from
	/// the enum's numeric values.
	/// </summary>
	Queue<InitLoadSequence> loadSequence = new Queue<InitLoadSequence>(new InitLoadSequence[] {
		InitLoadSequence.InitNotification,
		InitLoadSequence.InitAdsService,
		InitLoadSequence.InitGoogleAnalytics,
		InitLoadSequence.VersionCheck,
		InitLoadSequence.InitFacebook});

	/// <summary>
	/// Polled in FixedUpdate for pending payloads, told about focus changes, and registered in the
	/// InitNotification step.
	/// </summary>
	INotification notification = new AndroidNotification();

	#endregion

	public INotification Notification
	{
		get { return notification; }
	}

	/// <summary>
	/// ElementAt(0) on a Stack enumerates from the most recently pushed item, so this is the top of
	/// the stack; null when the stack is empty.
	/// </summary>
	public BaseScreen currScreen
	{
		get
		{
			if (screenStack.Count > 0)
				return screenStack.ElementAt(0);
			else
				return null;
		}
	}

	/// <summary>
	/// Second item from the top, or null when fewer than two screens are stacked.
	/// </summary>
	[HideInInspector]
	public BaseScreen prevScreen
	{
		get
		{
			if (screenStack.Count > 1)
				return screenStack.ElementAt(1);
			else
				return null;
		}
	}

    /// <summary>
    /// Sends the event to Google Analytics when it is set up, converting seconds to whole
    /// milliseconds (1.2345 becomes 1234). It also logs a Facebook app event with Action and Label
    /// when the SDK is initialized and LogFB is true, passing time unchanged as the value.
    /// </summary>
    public static void GAV4LogEvent(string eventCategory, string eventAction, string eventLabel, float time = 0, bool LogFB = true)
    {
        if (GAv4)
            GAv4.LogEvent(eventCategory, eventAction, eventLabel, Mathf.FloorToInt(time * 1000f));

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("Action", eventAction);
        dict.Add("Label", eventLabel);
        if(Facebook.Unity.FB.IsInitialized && LogFB)
            Facebook.Unity.FB.LogAppEvent(eventCategory, time, dict);
        
    }

    void Awake()
	{
        Logger.enable = enableLog;

		instance = this;
		Camera.main.backgroundColor = Color.white;

		news.gameObject.SetActive(false);
		inbox.gameObject.SetActive(false);

		// Uses the stored language, or the device culture's two-letter code on first run; anything
		// other than "id" or "Indonesia" is stored as "en", so "fr" becomes "en".
		string playerLanguage = PlayerPrefs.GetString("language", System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
		PlayerPrefs.SetString("language", playerLanguage == "id" || playerLanguage == "Indonesia" ? "id" : "en");
		PlayerPrefs.Save();

        Logger.Log("TESTING CACHED PLAYER DETAIL");
        // A cached player entry is kept only if it has "core_player_data" and "code" and the
        // former has "region_code", and only if PlayerData accepts it without throwing; otherwise
        // the cache entry is deleted.
        string cachedPlayerDetailStr = StringCache.Load("playerData");
        if (!string.IsNullOrEmpty(cachedPlayerDetailStr))
        {
            Dictionary<string, object> playerDetailJson = Json.Deserialize(cachedPlayerDetailStr) as Dictionary<string, object>;

            if (playerDetailJson.ContainsKey("core_player_data") == false ||
                playerDetailJson.ContainsKey("code") == false ||
                (playerDetailJson.ContainsKey("core_player_data") && playerDetailJson.Field<Dictionary<string, object>>("core_player_data").ContainsKey("region_code") == false))
            {
                Logger.Log("Clearing old cache");
                StringCache.Delete("playerData");
            }
            else
            {
                try
                {
                    instance.playerData = new PlayerData(playerDetailJson);
                    Logger.Log("VALID DATA : " + Json.Serialize(playerDetailJson));
                }
                catch
                {
                    Logger.Log("Obsolete cache, DELETE");
                    StringCache.Delete("playerData");
                }
            }
        }
        else
        {
            Logger.Log("NO CACHED DATA");
        }

        // Device input capabilities are read once here through the GCM bridge plugin.
        haveKeyboard = GCMBridge.HaveKeyboard();
        isTouchScreen = GCMBridge.IsTouchScreen();

        Logger.Log("Have Keys : " + haveKeyboard + " | Touch screen : " + isTouchScreen);
    }

    public void onUpdateFailedVirtualCurrency(string errormsg)
    {
        Logger.Log("Update VC Fail : " + errormsg);
    }

    void InitAdsService()
    {
        AdsManager.instance.Initialize();
    }

    void InitGoogleAnalytics()
    {
        GoogleAnalyticsV4 GAv4 = GoogleAnalyticsV4.getInstance();
        GAv4.enableAdId = true;

        GAv4.StartSession();
        GAv4.UncaughtExceptionReporting = true;
        Quiz.GAv4 = GAv4;
    }

    /// <summary>
    /// Collects every direct child not tagged DontRemoveFromParent, then destroys them, removing
    /// screens placed in the scene before InitFreshScreens creates new ones.
    /// </summary>
    void CleanEditScreens()
    {
        List<GameObject> screenList = new List<GameObject>();
        for (int i = 0, n = transform.childCount; i < n; i++)
        {
            Transform child = transform.GetChild(i);

            if (!child.CompareTag("DontRemoveFromParent"))
            {
                screenList.Add(child.gameObject);
            }
        }

        foreach (var screen in screenList)
        {
            Destroy(screen);
        }
        screenList.Clear();
    }

	List<BaseScreen> listAllScreen = new List<BaseScreen>();

    /// <summary>
    /// Each prefab field is reassigned to its new instance, so after this call the fields point at
    /// live clones rather than prefabs. Every clone is parented to this object, stretched to fill
    /// it (zero offsets), parked at leftPosition, renamed, deactivated and then told to Initiate.
    /// </summary>
    void InitFreshScreens()
    {
        List<BaseScreen> screenList;

        screenList = new List<BaseScreen>()
        {
            (titleScreen = Instantiate(titleScreen)), 
			(homeScreen = Instantiate(homeScreen)), 
			(settingScreen = Instantiate(settingScreen)),
            (categoryScreen = Instantiate(categoryScreen)),
            (prepScreen = Instantiate(prepScreen)),
            (landingScreen = Instantiate(landingScreen)),
            (ingameScreen = Instantiate(ingameScreen)),
            (profileScreen = Instantiate(profileScreen)),
            (resultScreen = Instantiate(resultScreen)),
			(leaderBoardScreen = Instantiate(leaderBoardScreen)),
			(splashScreen = Instantiate(splashScreen)),
			(soloModeScreen = Instantiate(soloModeScreen)),
			(dailyPackageScreen = Instantiate(dailyPackageScreen)),
			(dailyLeaderBoardScreen = Instantiate(dailyLeaderBoardScreen)),
            (soloPackageScreen = Instantiate(soloPackageScreen)),
            (subSoloPackageScreen = Instantiate(subSoloPackageScreen)),
            (mainMenu = Instantiate(mainMenu)),
			(storeScreen = Instantiate(storeScreen))
        };

        listAllScreen = screenList;

        foreach(var screen in screenList)
        {
            screen.rectTransform.SetParent(transform, false);

            screen.rectTransform.offsetMax = Vector3.zero;
            screen.rectTransform.offsetMin = Vector3.zero;

            screen.rectTransform.localScale = Vector3.one;
            screen.rectTransform.anchoredPosition = leftPosition;

            // Stripping "(Clone)" keeps the names used in log lines and in the From/To names
            // readable.
            screen.name = screen.name.Replace("(Clone)", string.Empty).Trim();
            screen.gameObject.SetActive(false);
            screen.Initiate();
        }

        // Popups start hidden; ShowPopUp and ProfileEdit show them on demand.
        moreSlotPopUp.gameObject.SetActive(false);
        editProfile.gameObject.SetActive(false);
    }

	public bool IsInitialLoading
	{
		get { return isInitialLoading; }
	}

	bool isInitialLoading;

	/// <summary>
	/// Creates the screens, then starts the loading queue, sets the localization language and shows
	/// the splash screen.
	/// </summary>
	IEnumerator Start()
	{
		VMAXPlugin.initVmaxSdk();

        CleanEditScreens();
        InitFreshScreens();

		// Waits one frame, after which Unity has finished destroying the children removed by
		// CleanEditScreens.
		yield return 0;

		isInitialLoading = true;
		StartCoroutine(DoLoadingSequence(OnComplete, loadSequence));
		// Maps the stored code to the localization name: "en" selects English, anything else
		// selects Indonesia.
		LeanLocalization.Instance.SetLanguage(PlayerPrefs.GetString("language", "en") == "en" ? "English" : "Indonesia");
		// The stack is empty here, so there is no outgoing screen and only the splash screen
		// slides in.
		ChangeScreen(splashScreen);
	}

	/// <summary>
	/// Passed to DoLoadingSequence and called once the queue empties, ending the initial-loading
	/// state.
	/// </summary>
	public void OnComplete()
	{
		isInitialLoading = false;
	}

	void RetryVersionCheckInit()
	{
		RetryVersionCheck(true);
	}

	/// <summary>
	/// Closes any open popup, resumes tweens paused by OnVersionCheckFail and repeats the version
	/// check. With isInit, success removes the VersionCheck step and continues loading; failure
	/// goes back to OnVersionCheckFail, so the loop lasts until success or quit.
	/// </summary>
	void RetryVersionCheck(bool isInit)
	{
		if (ConnectionManager.instance.popupIsVisible) ConnectionManager.instance.ClosePopUp();
		DOTween.PlayAll();
		ConnectionManager.instance.VersionCheck(
			result =>
			{
				if (isInit)
				{
					Logger.Log("Move To Next");

					if (loadSequence.Count > 0)
					{
						loadSequence.Dequeue();
						StartCoroutine(DoLoadingSequence(OnComplete, loadSequence));
					}
				}
			},
            err => {
                OnVersionCheckFail(err, isInit);
            });
	}

	void OnLog(string res)
	{

	}

	/// <summary>
	/// Pauses all tweens, then picks a popup from the JSON error. A missing "status" key gives the
	/// no-connection retry popup; status 0 shows the server description with retry; -1 asks for an
	/// update and opens the store page; 666 shows the description with quit only.
	/// </summary>
	void OnVersionCheckFail(string errMsg, bool isInit)
	{
        DOTween.PauseAll();

        try
        {
            var resDict = Json.Deserialize(errMsg) as Dictionary<string, object>;
            if (!resDict.ContainsKey("status")) {
                ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("NoConnection1"), null, () => {
                    ConnectionManager.instance.ClosePopupImmediately();
                    RetryVersionCheck(isInit);
                }, LeanLocalization.GetTranslationText("RetryButton"), Application.Quit, LeanLocalization.GetTranslationText("QuitButton"));
                    return;
            }

            var status = resDict.Field<int>("status");
			switch (status)
			{
				case 0:
					ConnectionManager.instance.ShowPopUp(resDict.Field<string>("description"), null, ()=>RetryVersionCheck(isInit), LeanLocalization.GetTranslationText("RetryButton"), Application.Quit, LeanLocalization.GetTranslationText("QuitButton"));
					break;

				case -1:
					ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("PleaseUpdate"), null, () =>
					{
						Application.OpenURL("https://play.google.com/store/apps/details?id=com.welrorix.iamsuperfan");
					}, LeanLocalization.GetTranslationText("UpdateButton"), Application.Quit, LeanLocalization.GetTranslationText("QuitButton"));
					break;

				case 666:
					ConnectionManager.instance.ShowPopUp(resDict.Field<string>("description"), null, Application.Quit, LeanLocalization.GetTranslationText("QuitButton"), null);
					break;

				default:
					var errStr = "Unknown VersionCheck Status Code: {0}".With(status);
					Debug.LogWarningFormat(errStr);
					// This exception is caught by the catch below, as is any parse failure, so an
					// unknown code ends in the generic retry popup.
					throw new UnityException(errStr);
			}
		}
		catch
		{
			ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("NoConnection"), null, () => RetryVersionCheck(isInit), LeanLocalization.GetTranslationText("RetryButton"), Application.Quit, LeanLocalization.GetTranslationText("QuitButton"));
		}        
	}

	/// <summary>
	/// Needs a device id, which the notification step sets on successful registration. A successful
	/// claim empties "PushInbox" and refreshes the main menu when asked.
	/// </summary>
	public void ClaimInbox(string templateCode, bool isFromMainMenu = false)
	{
		if (!string.IsNullOrEmpty(ConnectionManager.instance.deviceID))
		{
			Logger.Log("Claim Inbox : " + templateCode);
			ConnectionManager.instance.CreateTemplate(
			templateCode, null, (res) =>
			{
				Logger.Log("Claim success : " + res);
				if (isFromMainMenu) mainMenu.RefreshInfo();

                //For reset pref
				PlayerPrefs.SetString("PushInbox", string.Empty);
			}, (err) =>
			{
				Logger.Log("Claim Error : " + err);
				// On failure the code is kept under "PushInbox", so the main menu claims it again
				// the next time it opens.
				PlayerPrefs.SetString("PushInbox", templateCode);
			});
		}
		else
			Logger.Log("No Device ID");
	}

	/// <summary>
	/// Each failure calls this again with one fewer retry, so 3 allows up to three requests before
	/// the delta is set to zero.
	/// </summary>
	void GetClientServerDeltaTime(int retries)
	{
		if (retries <= 0)
		{
			clientServerDeltaTime = TimeSpan.Zero;
			return;
		}

		retries--;
		ConnectionManager.instance.GetMatchInfo("Daily", (result) =>
		{
			OnGetInfo(result);
		}, (error) =>
		{
			GetClientServerDeltaTime(retries);
		}, false ,false);
	}

	private void OnGetInfo(string res)
	{
		Logger.Log(res);

		var resJson = Json.Deserialize(res) as Dictionary<string, object>;

		// A positive delta means the server clock is ahead of the client's UTC clock.
		var serverTime = DateTime.Parse(resJson.Field<string>("datetime"));
		this.clientServerDeltaTime = serverTime - DateTime.UtcNow;
	}

	/// <summary>
	/// Handles only the queue's head step and does not dequeue on entry; each success path dequeues
	/// and starts a new coroutine for the next head. An empty queue starts clock sync with three
	/// tries and then calls onComplete.
	/// </summary>
	IEnumerator DoLoadingSequence(System.Action onComplete, Queue<InitLoadSequence> sequence)
	{
		if (sequence.Count == 0)
		{
			GetClientServerDeltaTime(3);
			onComplete.SafeInvoke();
			yield break;
		}

		InitLoadSequence currentProgress = sequence.First();

		switch (currentProgress)
		{
            case InitLoadSequence.InitNotification:
                {
                    Logger.Log("Initiating Notification");

                    string projNo = "YOUR_GCM_SENDER_ID";
                    // On registration the returned id becomes both device ids; on error a popup's
                    // retry reruns this same step because it is still at the head.
                    this.notification.Initiate(
                        projNo,
                        (regId) =>
                        {
                            ConnectionManager.instance.realDeviceID = regId;
                            ConnectionManager.instance.deviceID = regId;

                            //Move to the next step
                            if (sequence.Count > 0)
                            {
                                sequence.Dequeue();
                                StartCoroutine(DoLoadingSequence(onComplete, sequence));
                            }
                        }, 
                        (error) =>
                        {
                            Logger.Log("Error init notif");

                            ConnectionManager.instance.ShowPopUp(error, null, () =>
                            {
                                ConnectionManager.instance.ClosePopupImmediately();
                                StartCoroutine(DoLoadingSequence(onComplete, sequence));
                            }, LeanLocalization.GetTranslationText("RetryButton"), Application.Quit, LeanLocalization.GetTranslationText("QuitButton"));
                        }
                    );
                    break;
                }

			case InitLoadSequence.InitAdsService:
				{
					Logger.Log("Initiating Ads");

					this.InitAdsService();

					Logger.Log("Ads Initiated");

					// Waits one frame after starting the ads service before moving on.
					yield return null;

					Logger.Log("Move To Next");

					//Move to the next step
					if (sequence.Count > 0)
					{
						sequence.Dequeue();
						StartCoroutine(DoLoadingSequence(onComplete, sequence));
					}
					break;
				}

            case InitLoadSequence.InitGoogleAnalytics:
                {
                    Logger.Log("Initiating Google Analytics");

                    this.InitGoogleAnalytics();

                    yield return null;

                    Logger.Log("Move To Next");

                    //Move to the next step
                    if (sequence.Count > 0)
                    {
                        sequence.Dequeue();
                        StartCoroutine(DoLoadingSequence(onComplete, sequence));
                    }
                    break;
                }

            case InitLoadSequence.VersionCheck:
				{
                            // Failure goes to OnVersionCheckFail with isInit true, so a later
                            // retry can still continue the loading queue.
                            ConnectionManager.instance.VersionCheck(
                            result =>
                            {
                                Logger.Log("Move To Next " + result);

                                //Move to the next step
                                if (sequence.Count > 0)
								{
									sequence.Dequeue();
									StartCoroutine(DoLoadingSequence(onComplete, sequence));
								}
							},
                            err => {
                                OnVersionCheckFail(err, true);
                            });
					break;
				}
			case InitLoadSequence.InitFacebook:
				{
					Logger.Log("Init Facebook");

					// Activates at once if the SDK is already up; otherwise waits for FB.Init. A
					// failed init shows a quit-only popup and loading stops there.
					if (FB.IsInitialized)
					{
						FB.ActivateApp();

						//Move to the next step
						if (sequence.Count > 0)
						{
							sequence.Dequeue();
							StartCoroutine(DoLoadingSequence(onComplete, sequence));
						}
					}
					else
					{
						//Handle FB.Init
						FB.Init(() =>
						{
							if (FB.IsInitialized)
							{
								FB.ActivateApp();

								Logger.Log("Move To Next");

								//Move to the next step
								if (sequence.Count > 0)
								{
									sequence.Dequeue();
									StartCoroutine(DoLoadingSequence(onComplete, sequence));
								}
							}
							else
							{
								ConnectionManager.instance.ShowPopUp("Failed to Initialize the Facebook SDK", null, Application.Quit, LeanLocalization.GetTranslationText("QuitButton"), null);
								Logger.Log("Failed to Initialize the Facebook SDK");
							}
						}, (isGameShown) =>
						{
							// Freezes game time while the SDK hides the game and restores it when
							// the game is shown again.
							Time.timeScale = isGameShown ? 1 : 0;
						});
					}
					break;
				}
		}
	}

	public static float lastTime = 0;

	/// <summary>
	/// One-way switch: logs only on the first call, and nothing here turns free coins back on.
	/// </summary>
	public void DisableFreeCoin()
	{
		if (this.freeCoinEnable)
		{
			Logger.Log("No free coins");
			this.freeCoinEnable = false;
		}
	}

	void OnApplicationQuit()
	{
		isQuitting = true;
	}

	/// <summary>
	/// Forwards focus to the notification service. On regaining focus while idle, logged in and
	/// past the title and splash screens, it repeats the version check with isInit false, so
	/// failures show popups without touching the loading queue.
	/// </summary>
	void OnApplicationFocus(bool focus)
	{
		this.notification.SetApplicationFocus(focus);

        if (!busy && focus && FB.IsLoggedIn && currScreen != titleScreen && currScreen != splashScreen)
        {
            ConnectionManager.instance.VersionCheck(res =>
            {
                ConnectionManager.instance.busy = false;
            },
            err =>
            {
                OnVersionCheckFail(err, false);
            });
        }

    }

    /// <summary>
    /// Tells the ads manager about pause and resume; the null check on the banner only logs.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
			Logger.Log("PAUSE");
            if (AdsManager.instance.vMaxBanner == null) Logger.Log("banner null");
            AdsManager.instance.OnPause(true);
        }
        else
        {
			Logger.Log("RESUME");
            AdsManager.instance.OnPause(false);
        }
    }


	/// <summary>
	/// Only the first pending payload is handled each physics step; ClearAllNotifications then
	/// empties the rest.
	/// </summary>
	void FixedUpdate()
	{
        if(this.notification.NotificationCount > 0)
        {
            this.OnNotificationReceived(this.notification.GetNotification(0));
            this.notification.ClearAllNotifications();
        }
	}

    void OnInboxCodeReceived(string templateCode)
    {
        ClaimInbox(templateCode);
    }

	/// <summary>
	/// Acts only on payloads with a non-empty match_id. Codes 1–7, 666 and 777 refresh the home
	/// screen if it is showing, or else set updateHomeScreen, and the main menu also updates its
	/// versus count. Code 111 and other codes do nothing.
	/// </summary>
	void OnNotificationReceived(string payload)
    {
        Dictionary<string, object> data = Json.Deserialize(payload) as Dictionary<string, object>;
        string matchId = data != null ? data.Field<string>("match_id") : string.Empty;
        if (!string.IsNullOrEmpty(matchId))
        {
            int code = data.Field<int>("code");
            switch (code)
            {
				//Update this match info
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 666:
                case 777:
                    {
                        if (this.currScreen == this.homeScreen)
                        {
                            this.homeScreen.Refresh(null);
                        }
						else if (this.currScreen == this.mainMenu)
						{
							this.mainMenu.UpdateVersusCount(false);
							updateHomeScreen = true;
						}
						else
						{
							updateHomeScreen = true;
						}
                        break;
                    }

			//Leaderboard
                case 111:
                    {
                        break;
                    }
            }
        }
    }

	/// <summary>
	/// Takes the "match" object and sets is1P by comparing match_1p with the player id; every
	/// player and rival field is then read from that side.
	/// </summary>
	public void OnGetMatchData (string res)
	{
		var jsonResult = Json.Deserialize(res) as Dictionary<string, object>;
		jsonResult = jsonResult.Field<Dictionary<string, object>>("match");
		var is1P = jsonResult.Field<string>("match_1p") == instance.playerID;

		matchID = jsonResult.Field<string>("match_id");
		matchStatus = jsonResult.Field<string>("match_status");
		selectedCategoryName = jsonResult.Field<string>("category_name");
		selectedCategoryCode = jsonResult.Field<string>("category_code");
		selectedCategoryLanguage = jsonResult.Field<string>("category_language");

		round = jsonResult.Field<int>("match_round") - 1;

		myTurn = is1P ? jsonResult.Field<int>("match_turn") == 1 : jsonResult.Field<int>("match_turn") == 2;

		myLastScore = jsonResult.Field<int>(is1P ? "match_1p_score" : "match_2p_score");
		rivalLastScore = jsonResult.Field<int>(is1P ? "match_2p_score" : "match_1p_score");

		rivalName = jsonResult.Field<string>(is1P ? "match_2p_name" : "match_1p_name");
		rivalFBID = jsonResult.Field<string>(is1P ? "match_2p_facebook" : "match_1p_facebook");
		rivalID = jsonResult.Field<string>(is1P ? "match_2p" : "match_1p");

		rivalLevel = jsonResult.Field<int>(is1P ? "match_2p_level" : "match_1p_level");
		playerLevel = jsonResult.Field<int>(is1P ? "match_1p_level" : "match_2p_level");

		// A missing pot key stores -1 for that side.
		if (jsonResult.ContainsKey(is1P ? "match_1p_pot" : "match_2p_pot"))
			playerMatchPoint = jsonResult.Field<int>(is1P ? "match_1p_pot" : "match_2p_pot");
		else
			playerMatchPoint = -1;

		if (jsonResult.ContainsKey(is1P ? "match_2p_pot" : "match_1p_pot"))
			rivalMatchPoint = jsonResult.Field<int>(is1P ? "match_2p_pot" : "match_1p_pot");
		else
			rivalMatchPoint = -1;

		lastMatchResult = jsonResult.Field<Dictionary<string, object>>("match_result");

		// "reject" becomes "chicken" for the first player and "wuzz" for the second. For giveup or
		// expired, offlineVictor is true when it is the rival's turn: first player with turn 2
		// gives "chicken", second player with turn 2 gives "wuzz". "end" compares scores. Other
		// statuses stay as sent.
		switch (matchStatus)
		{
			case "reject":
				matchStatus = is1P ? "chicken" : "wuzz";
				break;

			case "giveup":
			case "expired":
				bool offlineVictor = !(is1P == (jsonResult.Field<int>("match_turn") == 1));
				matchStatus = offlineVictor ? "chicken" : "wuzz";
				break;

			case "end":
				if (myLastScore > rivalLastScore) matchStatus = "win";
				if (myLastScore < rivalLastScore) matchStatus = "lose";
				if (myLastScore == rivalLastScore) matchStatus = "draw";
				break;
		}

		if (instance.questions != null)
		{
			instance.questions.Clear();
			instance.questions = null;
		}

        updateHomeScreen = true;

		// A challenge (any letter case) is shown on the landing screen without a screen change;
		// any other status moves to the landing screen as if from a popup.
		if (matchStatus.ToLower() == "challenge")
		{
            Quiz.GAV4LogEvent("CHALLENGE", "GOT_CHALLENGE_V2", rivalName, 0, true);
			landingScreen.ShowIncomingChallenge();
		}
		else
		{
			ChangeScreen(landingScreen, true, true);
		}
	}

	/// <summary>
	/// Shows the failure text in a popup and reloads the home screen if it is current.
	/// </summary>
	public void OnGetMatchDataFailed (string res)
	{
		ConnectionManager.instance.ShowPopUp(res, null, ConnectionManager.instance.ClosePopUp, null, null, null, false);

		if (currScreen == homeScreen)
		{
			RefreshScreen(currScreen);
		}
	}

	public void ShowPopUp(string str = null, Action onBuy = null)
	{
		moreSlotPopUp.Show(str, onBuy);
	}

	public void ProfileEdit()
	{
		this.editProfile.Show();
		this.editProfile.transform.SetAsLastSibling();
	}

	/// <summary>
	/// Runs the leave hooks, then the enter hooks, without moving the screen; OnEnterCameraEnd runs
	/// only after the preload callback fires.
	/// </summary>
	public void RefreshScreen(BaseScreen screen)
	{
		//Disable interaction
		screen.OnPreLeaveCamera();
		screen.OnLeaveCameraEnd();

		//Reenable and reload
		screen.OnPreEnterCamera();
		screen.OnPreloadScreen(screen.OnEnterCameraEnd);
	}

	/// <summary>
	/// Goes back with a pop when a previous screen exists; otherwise pushes the main menu from the
	/// left.
	/// </summary>
	public void GotoPrevScreen()
	{
		if (prevScreen != null)
		{
			ChangeScreen(prevScreen, false, false, true);
		}
		else
		{
			ChangeScreen(mainMenu, false);
		}
	}

	public void ChangeScreen(BaseScreen destScreen, bool fromRight = true, bool isFromPopUp = false, bool pop = false)
	{
		// Requests made during a transition are dropped, not queued. The transition's completion
		// handler clears inTransition, or the change itself when it ends early.
		if (inTransition)
			return;

		inTransition = true;

		// The leaderboard needs country, region, gender and birthday; if any is missing, a popup
		// offers profile editing and the change is cancelled.
		if (destScreen == leaderBoardScreen)
		{
			//Go To Profile Screen
			if (string.IsNullOrEmpty(instance.playerData.Country.Code) ||
				string.IsNullOrEmpty(instance.playerData.Region.Code) ||
				instance.playerData.Gender == PlayerGender.Unspecified ||
				instance.playerData.Birthday == default(DateTime))
			{
				ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("CountryNotSet"), null, instance.ProfileEdit, "EDIT", ConnectionManager.instance.ClosePopUp, LeanLocalization.GetTranslationText("CloseButton"), false);
				inTransition = false;
				return;
			}
		}

		// Lowered to 0.033 here; set back to 0.33 on the same-screen exit and at the end of the
		// method.
		Time.maximumDeltaTime = 0.033f;

		lastScreen = currScreen;

		if (GAv4)
			GAv4.LogScreen(destScreen.name.Replace("(Clone)", string.Empty));

		Dictionary<string, object> eventParams = new Dictionary<string, object>();

		if (lastScreen != null)
		{
			eventParams.Add("From", lastScreen.name);
		}

		eventParams.Add("To", destScreen.name);



		// Set before both the refresh and the push or pop, so the screen sees it in its hooks.
		destScreen.isComingFromPopUp = isFromPopUp;

        // Changing to the current screen refreshes it in place and leaves the stack unchanged.
        if (currScreen == destScreen)
        {
            this.RefreshScreen(destScreen);
            Time.maximumDeltaTime = 0.33f;
            inTransition = false;
            return;
        }


		// A pop removes the current top, which expects destScreen to be the screen below it, as
		// GotoPrevScreen passes. A profile screen reached by popping is refreshed, and a
		// leaderboard is reset.
		if (!pop)
		{
			this.screenStack.Push(destScreen);
		}
		else
		{
			this.screenStack.Pop();

			if (destScreen == this.profileScreen)
			{
				this.profileScreen.RefreshInfo(null, true);
				this.profileScreen.RebuildFandomList(null, true);
			}

			if (destScreen == this.leaderBoardScreen)
			{
				this.leaderBoardScreen.SetScreen(null, null, null, null, null, false);
			}
		}

		// Settings slides in from the left on top of the current screen (last sibling). The screen
		// below it gets no leave hooks and stays in place.
		if (currScreen == settingScreen)
		{
			currScreen.OnPreEnterCamera();
			currScreen.OnPreloadScreen(() =>
			{
				currScreen.rectTransform.SetAsLastSibling();
				currScreen.rectTransform.anchoredPosition = leftPosition;
				currScreen.rectTransform.DOAnchorPos(showPosition, TRANSITION_DELAY).SetEase(Ease.Linear).OnComplete(() =>
				{
					currScreen.OnEnterCameraEnd();
					inTransition = false;
				});
			});
		}
		else
			if (lastScreen == settingScreen)
		{
			this.lastScreen.OnPreLeaveCamera();
			lastScreen.rectTransform.DOAnchorPos(leftPosition, TRANSITION_DELAY).SetEase(Ease.Linear).OnComplete(() =>
			{
				this.lastScreen.OnLeaveCameraEnd();
				inTransition = false;

				if (string.IsNullOrEmpty(instance.playerID) && currScreen != titleScreen) ChangeScreen(titleScreen);
			});
		}
		else
		{
			// Standard case: the incoming screen starts off to one side and preloads; then both
			// screens tween together after PRE_TRANSITION_DELAY, the outgoing one moving to the
			// opposite side.
			Logger.Log("to screen " + destScreen.name);

			currScreen.OnPreEnterCamera();
			currScreen.rectTransform.anchoredPosition = fromRight ? rightPosition : leftPosition;
			currScreen.OnPreloadScreen(() =>
			{
				var seq = DOTween.Sequence();
				seq.Insert(PRE_TRANSITION_DELAY, currScreen.rectTransform.DOAnchorPos(this.showPosition, TRANSITION_DELAY).SetEase(Ease.Linear));

				if (this.lastScreen != null)
				{
					Vector3 targetPos = fromRight ? leftPosition : rightPosition;
					this.lastScreen.OnPreLeaveCamera();
					seq.Insert(PRE_TRANSITION_DELAY, lastScreen.rectTransform.DOAnchorPos(targetPos, TRANSITION_DELAY).SetEase(Ease.Linear));
				}

				seq.OnComplete(() =>
				{
					currScreen.OnEnterCameraEnd();
					inTransition = false;
					if (lastScreen != null) this.lastScreen.OnLeaveCameraEnd();

					// Reaching the main menu collapses the stack to just the main menu and clears
					// the profile and leaderboard stacks, so going back from there refreshes the
					// main menu instead of leaving it.
					if (currScreen == this.mainMenu)
					{
						//Internal Prev Screen memory
						BaseScreen mainmenu = screenStack.Pop();
						screenStack.Clear();
						screenStack.Push(mainmenu);

						profileScreen.ClearStack();
						leaderBoardScreen.ClearStack();
					}

					// Moving forward away from the profile screen saves its data and badge stacks
					// for a later return.
					if (!pop && lastScreen == this.profileScreen)
					{
						this.profileScreen.PushDataStack();
						this.profileScreen.PushBadgeStack();
					}
				});
			});
		}

		Time.maximumDeltaTime = 0.33f;
	}

	public void SubmitQuestion()
	{
		Application.OpenURL("http://superfan.welrorix.com/");
	}

	private BaseScreen GetFalseScreen() { return null; }

    /// <summary>
    /// Tags for the loading steps; DoLoadingSequence switches on them, and the order they run in
    /// comes from loadSequence.
    /// </summary>
    private enum InitLoadSequence
    {
        InitAdsService = 0,
        InitGoogleAnalytics = 1,
        VersionCheck = 2,
        InitNotification = 3,
        InitFacebook = 4,
    }

}
