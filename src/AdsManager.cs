/*
 * Runs banner and rewarded video ads through one of two SDKs, chosen by Config.USE_VMAX: VMAX when
 * set, Heyzap otherwise. Initialize has to run before any VMAX call, because both plugins stay
 * null until then; isInitialized gates Update, OnPause and OnApplicationQuit. A video request goes
 * from WatchVideoAds to either an immediate show or a cache request behind a loading popup. The
 * plugin callbacks (adViewDidCacheAd, onVideoView, onRewardVideoCompleted) then show the ad and
 * run the stored onWatch reward callback. Whether a video is cached is kept in the PlayerPrefs key
 * "videoAdCached" across launches. Banner visibility follows Quiz.instance.currScreen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lean;
using UnityEngine;
using UnityEngine.UI;
using Heyzap;

public class AdsManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first AdsManager to wake; later instances only log and leave it unchanged.
    /// </summary>
    public static AdsManager instance;
    /// <summary>
    /// When true, a video is cached only when the player asks to watch one, behind a loading popup,
    /// instead of being cached at startup and again after each completion.
    /// </summary>
    public bool isLazyLoad;
    /// <summary>
    /// Set when a lazy load is cancelled or a cache fails. While it is set, adViewDidCacheAd does
    /// not auto-show, and WatchVideoAds shows an already cached ad at once.
    /// </summary>
    private bool saveForLater = false;
    private VMAXPlugin _vMaxBanner, _vMaxVideo;
    [HideInInspector]
    public VMAXPlugin vMaxBanner
    {
        get { return _vMaxBanner; }
        set
        {
            _vMaxBanner = value;
            Logger.Log("Set Banner");
            if (value == null)
            {
                Logger.Log("Banner set to null");
            }
            else
            {
                Logger.Log("Banner set");
            }
        }
    }
    [HideInInspector]
    public VMAXPlugin vMaxVideo
    {
        get { return _vMaxVideo; }
        set
        {
            _vMaxVideo = value;
            Logger.Log("Set Video");
            if (value == null)
            {
                Logger.Log("Video set to null");
            }
            else
            {
                Logger.Log("Video set");
            }
        }
    }

    /// <summary>
    /// bannerLoaded becomes true once either SDK reports a loaded banner, and ShowAd does nothing
    /// until then.
    /// </summary>
    private bool bannerLoaded, isTestingVidAds, isWatchingVidAds;

    /// <summary>
    /// lastUpdated is the time of the last banner load, which RefreshAd compares against 30 s.
    /// getVideoTime marks the start of a lazy video request and is the base of the cancel, success
    /// and failure durations sent to analytics.
    /// </summary>
    private DateTime lastUpdated, getVideoTime;
    private bool isInitialized = false;

    /// <summary>
    /// True once a video is cached, either in this session or, via the PlayerPrefs flag, in an
    /// earlier one. It is cleared when the ad is shown or caching fails.
    /// </summary>
    public bool vMaxVideoReady;
    /// <summary>
    /// Reward callback stored by WatchVideoAds; onRewardVideoCompleted invokes it once and then
    /// clears it.
    /// </summary>
    private Action onWatch;
    private string reward;
    /// <summary>
    /// Tracks banner visibility so ShowAd does not show it twice; HideAd resets it.
    /// </summary>
    private bool isAdShown;

    private void Awake()
    {
        if (instance == null)
        {
            Logger.Log("Ads Manager null");
            instance = this;
            bannerLoaded = false;
            isTestingVidAds = false;
            isWatchingVidAds = false;
            isInitialized = false;
        }
        else {
            Logger.Log("Ads Manager exist");
        }
    }

    private void Start()
    {

    }

    /// <summary>
    /// The VMAX plugins are updated every frame, but only after Initialize has created them.
    /// </summary>
    private void Update()
    {
        if (isInitialized)
        {
            vMaxBanner.Update();
            vMaxVideo.Update();
        }
    }

    /// <summary>
    /// VMAX path: builds and configures the banner and video plugins and starts the banner load.
    /// Heyzap path: registers the banner listener before starting the SDK.
    /// </summary>
    public void Initialize()
    {
        if (Config.USE_VMAX)
        {
            // Banner
            vMaxBanner = new VMAXPlugin("YOUR_VMAX_BANNER_ADSPOT_ID", VMAXPlugin.UX_BANNER, false);
            vMaxBanner.setAppOrientation(VMAXPlugin.ORIENTATION_AUTO);
            vMaxBanner.setCallbackHandlerName(name);
            // Request code 2 marks banner callbacks; adViewDidLoadAd compares against "2".
            vMaxBanner.setRequestCode(2);
            vMaxBanner.setRefresh(true);
            // The plugin refreshes the banner every 30 s itself; RefreshAd uses the same 30 s
            // threshold after a resume.
            vMaxBanner.setRefreshRate(30);
            vMaxBanner.setAdListener();
            vMaxBanner.setPosition(8);
            vMaxBanner.loadAd();

            // Video
            string placementId = "FreeSlot";
            // The same placement id is used for the wallet element, the reward video and
            // initRewardedVideo, and it is the default reward of WatchVideoAds.
            WalletElement walletElement = new WalletElement(placementId);
            walletElement.setCallbackHandlerName(name);
            walletElement.setWalletListener();
            RewardVideo rewardVideo = new RewardVideo(placementId);
            rewardVideo.setDelegate();
            rewardVideo.setCallbackHandlerName(name);
            rewardVideo.setNoFillPopupEnabled(true);
            vMaxVideo = new VMAXPlugin("YOUR_VMAX_VIDEO_ADSPOT_ID", VMAXPlugin.UX_INTERSTITIAL, false);
            vMaxVideo.setCallbackHandlerName(name);
            // Request code 4 marks video callbacks; adViewDidCacheAd compares against "4".
            vMaxVideo.setRequestCode(4);
            vMaxVideo.setAdListener();
            vMaxVideo.initRewardedVideo(placementId);
            // There are three startup states. Lazy: nothing is cached yet. Eager with the flag at
            // 0: caching starts now. Flag at 1: the ad cached in an earlier launch is treated as
            // ready without a new request.
            if (isLazyLoad)
            {
                vMaxVideoReady = false;
                saveForLater = false;
            }
            else
            if (PlayerPrefs.GetInt("videoAdCached",0) == 0)
            {
                Logger.Log("Get Video Ad");
                vMaxVideo.cacheAd();
            }
            else
            {
                Logger.Log("Video Cached");
                vMaxVideoReady = true;
            }

            // Set only on the VMAX path, so under Heyzap the VMAX calls in Update and OnPause
            // never run.
            isInitialized = true;
        }
        else {
            Heyzap.HZBannerAd.SetDisplayListener((string state, string tag) => {
                switch (state)
                {
                    case "loaded":
                        bannerLoaded = true;
                        // A loaded Heyzap banner is hidden on the landing, ingame and result
                        // screens and shown on any other screen.
                        if (new BaseScreen[] { Quiz.instance.landingScreen, Quiz.instance.ingameScreen, Quiz.instance.resultScreen }.Contains(Quiz.instance.currScreen)) HideAd();
                        else ShowAd();
                        break;
                    case "error":
                        break;
                    case "click":
                        break;
                    default:
                        break;
                }
            });

            HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", HeyzapAds.FLAG_NO_OPTIONS);
        }
    }

    public void WatchVideoAds(Action _onWatch = null, string _reward = "FreeSlot")
    {
        // Shows the ad left cached after an earlier cancelled or failed lazy load, with this
        // call's completion callback and reward.
        if (saveForLater && vMaxVideoReady)
        {
            Logger.Log("Video Ready");
            onWatch = _onWatch;
            reward = _reward;
            // The loading popup stays over the ad; its cancel button only closes it, and
            // onRewardVideoCompleted closes it if it is still open.
            ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("LoadVideoAds"), null, null, null, () => {
                Logger.Log("Close popup load");
                ConnectionManager.instance.ClosePopUp();
            }, LeanLocalization.GetTranslationText("CancelVideoAds"));
            vMaxVideo.showAd();
            vMaxVideoReady = false;
            saveForLater = false;
            // The cached ad is consumed, so the flag is reset and the next launch will not count
            // it as ready.
            PlayerPrefs.SetInt("videoAdCached", 0);
        }
        else
        {
            Logger.Log("Get Video");
            isTestingVidAds = false;
            if (Config.USE_VMAX)
            {
                // Lazy path: shows a loading popup and starts caching. adViewDidCacheAd shows the
                // ad if saveForLater is still false and the player is on the store or home screen.
                // Cancelling the popup logs the wait and sets saveForLater, which stops the
                // auto-show.
                if (isLazyLoad)
                {
                    getVideoTime = DateTime.UtcNow;
                    ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("LoadVideoAds"), null, null, null, () =>
                    {
                        Logger.Log("Close popup load");
                        TimeSpan timeSpan = new TimeSpan();
                        timeSpan = DateTime.UtcNow - getVideoTime;
                        Logger.Log("Close popup Video : " + timeSpan.Milliseconds);
                        Quiz.GAV4LogEvent("CANCELLED_REWARDED_VIDEO_DURATION", "VIDEO_ADS_LOADING", Convert.ToString(timeSpan.Milliseconds), 0f, true);
                        ConnectionManager.instance.ClosePopUp();
                        saveForLater = true;
                    }, LeanLocalization.GetTranslationText("CancelVideoAds"));
                    vMaxVideo.cacheAd();


                }
                else
                {
                    // Eager path: shows the ad directly and marks the cache as consumed;
                    // onRewardVideoCompleted then requests the next one.
                    vMaxVideo.showAd();
                    saveForLater = false;
                    vMaxVideoReady = false;
                    PlayerPrefs.SetInt("videoAdCached", 0);
                }
            }
            else
            {
                HZVideoAd.Show();
            }
            onWatch = _onWatch;
            reward = _reward;
        }
    }

    /// <summary>
    /// Forwards pause and resume to both plugins. On resume, RefreshAd either reloads a banner
    /// older than 30 s or reapplies the screen rule.
    /// </summary>
    public void OnPause(bool isPaused)
    {
        if (!isInitialized)
            return;

        if (isPaused)
        {
            Logger.Log("Paused");
            vMaxBanner.onPause();
            vMaxVideo.onPause();
        }
        else
        {
            Logger.Log("Resume");
            vMaxBanner.onResume();
            vMaxVideo.onResume();
            RefreshAd();
        }
    }

    void OnApplicationQuit()
    {
        Logger.Log("QUIT");
        if (isInitialized)
        {
            vMaxBanner.onDestroy();
            vMaxVideo.onDestroy();
        }
        // Cleared on every quit, so the next launch does not treat an ad as already cached.
        PlayerPrefs.SetInt("videoAdCached", 0);
    }

    void adViewDidLoadAd(string requestCode)
    {
        Logger.Log("Ads loaded");
        // Only the banner request code is handled here. The load time is stored so RefreshAd can
        // tell how old the banner is.
        if (requestCode == "2")
        {
            bannerLoaded = true;
            lastUpdated = DateTime.UtcNow;
            // The banner is hidden on the splash, ingame, soloMode, landing and result screens and
            // shown elsewhere; RefreshAd uses the same list.
            if (Quiz.instance.currScreen == Quiz.instance.splashScreen || Quiz.instance.currScreen == Quiz.instance.ingameScreen || Quiz.instance.currScreen == Quiz.instance.soloModeScreen || Quiz.instance.currScreen == Quiz.instance.landingScreen || Quiz.instance.currScreen == Quiz.instance.resultScreen) HideAd();
            else ShowAd();
        }
    }

    /// <summary>
    /// Starts caching without a popup and clears saveForLater. In lazy mode, a cache success while
    /// on the store or home screen then auto-shows the ad.
    /// </summary>
    public void GetInstantAd()
    {
        isTestingVidAds = true;
        saveForLater = false;
        Logger.Log("Get Video : " + DateTime.Now);
        vMaxVideo.cacheAd();
    }

    public void onRewardVideoPlaybackError(string error)
    {
        ConnectionManager.instance.ShowPopUp(error, null, ConnectionManager.instance.ClosePopUp, LeanLocalization.GetTranslationText("CloseButton"));
    }

    public void onRewardVideoInterrupted(string message)
    {
        ConnectionManager.instance.ShowPopUp(message, null, ConnectionManager.instance.ClosePopUp, LeanLocalization.GetTranslationText("CloseButton"));
    }

    public void onRewardVideoCompleted(string reward)
    {
        // Eager mode immediately requests the next ad so one is ready for the following watch.
        if (!isLazyLoad)
        {
            vMaxVideoReady = false;
            vMaxVideo.cacheAd();
        }
        if (onWatch != null)
        {
            onWatch();
            onWatch = null;
        }
        Logger.Log("Complete");
        if (ConnectionManager.instance.popupIsVisible) {
            ConnectionManager.instance.ClosePopupImmediately();
        }
    }

    public void onVideoView(string requestCode)
    {
        // Only a fully watched ad counts. For example, 29000 of 30000 ms shows VideoNotFinished
        // and gives no reward, while 30000 of 30000 goes on to the reward path.
        if (vMaxVideo.getWatchedMillis() < vMaxVideo.getTotalDurationMillis())
        {
            ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("VideoNotFinished"), null, ConnectionManager.instance.ClosePopUp, LeanLocalization.GetTranslationText("CloseButton"));
        }
        else
        {
            onRewardVideoCompleted("coin");
        }
    }

    // Called on successfull caching the Ad on the device
    public void adViewDidCacheAd(string requestCode)
    {
        // The flag is persisted as 1 so an eager start on the next launch marks the video ready at
        // once.
        if (requestCode == "4")
        {
            Logger.Log("Ads Cached");
            vMaxVideoReady = true;
            PlayerPrefs.SetInt("videoAdCached", 1);
            // Auto-shows only in lazy mode, when the request was not cancelled, and while the
            // player is still on the store or home screen.
            if (isLazyLoad && !saveForLater && (Quiz.instance.currScreen == Quiz.instance.storeScreen ||  Quiz.instance.currScreen == Quiz.instance.homeScreen))
            {
                TimeSpan timeSpan = new TimeSpan();
                timeSpan = DateTime.UtcNow - getVideoTime;
                Logger.Log("Show Video : " + timeSpan.Milliseconds);
                Quiz.GAV4LogEvent("SUCCESSFUL_REWARDED_VIDEO_DURATION", "VIDEO_ADS_LOADING", Convert.ToString(timeSpan.Milliseconds), 0f, true);
                vMaxVideo.showAd();
                isWatchingVidAds = true;
            }
        }
    }

    // Called on error while loading the Ad
    public void didFailedToLoadAd(string requestCode)
    {
        Logger.Log("Ads Load Failed " + requestCode);
        vMaxBanner.loadAd();
    }

    // Called on error while caching the Ad
    public void didFailedToCacheAd(string requestCode)
    {
        Logger.Log("Ads Cache Failed " + requestCode);
        vMaxVideoReady = false;
        TimeSpan timeSpan = new TimeSpan();
        timeSpan = DateTime.UtcNow - getVideoTime;
        Logger.Log("Failed to get Video : " + timeSpan.Milliseconds);
        Quiz.GAV4LogEvent("FAILED_REWARDED_VIDEO_DURATION", "VIDEO_ADS_LOADING", Convert.ToString(timeSpan.Milliseconds), 0f, true);
        // On the store screen, the loading popup is replaced with the failure message.
        if (Quiz.instance.currScreen == Quiz.instance.storeScreen)
        {
            ConnectionManager.instance.ClosePopupImmediately();
            ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("VideoAdFailed"), null, ConnectionManager.instance.ClosePopUp, LeanLocalization.GetTranslationText("CloseButton"));
        }
        saveForLater = true;
        // Any pending retry is stopped first, so a failure leaves a single scheduled retry.
        if (adsRetry != null) StopCoroutine(adsRetry);
        adsRetry = StartCoroutine(RetryCacheAdsIn30Sec());
    }

    private Coroutine adsRetry = null;

    /// <summary>
    /// Makes one cache attempt after 30 s. If that attempt also fails, didFailedToCacheAd schedules
    /// the next one.
    /// </summary>
    IEnumerator RetryCacheAdsIn30Sec()
    {
        adsRetry = null;
        yield return new WaitForSeconds(30f);
        Logger.Log("Retrying to cache Ads");
        vMaxVideo.cacheAd();
    }

    IEnumerator RetryLoadBannerIn30Sec()
    {
        yield return new WaitForSeconds(30f);
        vMaxBanner.loadAd();
    }

    /// <summary>
    /// Does nothing until a banner has loaded, while it is already shown, or on WebGL. Under VMAX
    /// it turns refresh back on together with showing.
    /// </summary>
    public void ShowAd()
    {
        if (bannerLoaded)
        {
            if (isAdShown || Application.platform == RuntimePlatform.WebGLPlayer) {
                Logger.Log("Skip showing Ad, already Shown");
                return;
            }
            if (Config.USE_VMAX)
            {
                vMaxBanner.showBanner();
                vMaxBanner.setRefresh(true);
            }
            else {
                HZBannerShowOptions options = new HZBannerShowOptions();
                options.Position = HZBannerShowOptions.POSITION_BOTTOM;
                options.Tag = "AdMob";
                HZBannerAd.ShowWithOptions(options);
            }
            isAdShown = true;
        }
    }

    /// <summary>
    /// Turns VMAX refresh off while the banner is hidden, and clears isAdShown so the next ShowAd
    /// displays it again.
    /// </summary>
    public void HideAd()
    {
        if (Application.platform == RuntimePlatform.WebGLPlayer) return;
        if (Config.USE_VMAX)
        {
            vMaxBanner.hideBanner();
            vMaxBanner.setRefresh(false);
        }
        else {
            HZBannerAd.Hide();
        }
        isAdShown = false;
    }

    public void RefreshAd()
    {
        TimeSpan timeSpan = DateTime.UtcNow - lastUpdated;
        Logger.Log("last update : " + timeSpan.Seconds + " ago");
        // At 45 s since the last load, the banner is reloaded and adViewDidLoadAd applies
        // visibility; at 10 s only the screen rule is applied. Before any load, lastUpdated is the
        // DateTime default, so the elapsed time is huge and a reload follows.
        if (timeSpan.TotalSeconds > 30)
        {
            Logger.Log("more than 30s");
            vMaxBanner.loadAd();
        }
        else
        {
            Logger.Log("below 30s");
            if (Quiz.instance.currScreen == Quiz.instance.splashScreen || Quiz.instance.currScreen == Quiz.instance.ingameScreen || Quiz.instance.currScreen == Quiz.instance.soloModeScreen || Quiz.instance.currScreen == Quiz.instance.landingScreen || Quiz.instance.currScreen == Quiz.instance.resultScreen) HideAd();
            else ShowAd();
        }
    }
}
