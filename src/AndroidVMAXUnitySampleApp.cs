/*
 * Runs an ad SDK test screen for Unity through immediate-mode GUI. OnGUI redraws every frame: it
 * reads the selected ad kind and orientation and writes the typed ad spot id into static zone
 * strings. Start must create vmaxPlugin and walletElement1 before OnGUI uses them, and it hands
 * both this GameObject's name as their callback target. Buttons push the spot id and UX type into
 * the plugin, then load, cache, show or hide ads. The Reward Video and Offerwall buttons replace
 * vmaxPlugin with a fresh instance. The public single-string methods are the callback targets, and
 * the cache callbacks branch on the adType last picked in the GUI.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class contains the most basic functionality for vmax sdk.
/// 
/// </summary>
public class AndroidVMAXUnitySampleApp : MonoBehaviour
{

    /// <summary>
    /// The zone strings start empty and change only through the GUI text fields, so Start builds
    /// its first plugin with whatever BILLBOARD_ZONE holds at that moment.
    /// </summary>
    public static string BILLBOARD_ZONE = "";
    public static string BANNER_ZONE = "";
    public static string NATIVE_ZONE = "";
    static int type = -1;
    /// <summary>
    /// Amount typed in the Currency field, passed as raw text to spend and award with no parsing.
    /// </summary>
    public static string currency = "";

    WalletElement walletElement1;
    VMAXPlugin vmaxPlugin;

    public GUIStyle myLabelStyle;
    public GUIStyle myButtonStyle;
    public GUIStyle myToggleStyle;
    public GUIStyle myTextfieldStyle;
    public GUIStyle compileLabelStyle;

    public Button mNativeIcon;

    /// <summary>
    /// The array index is adTypeSelected: 0 Banner, 1 Interstitial, 2 Frame, 3 Native. Every switch
    /// and if chain below depends on this order.
    /// </summary>
    static string[] adOptions = new string[]{ "Banner", "Interstitial", "Frame", "Native" };
    /// <summary>
    /// Index 1 Portrait is passed as orientation 1 and index 2 Landscape as 0 in LoadAd and Cache
    /// Ad; index 0 None uses the calls without orientation.
    /// </summary>
    static string[] orientationOptions = new string[]
				{  "None", "Portrait", "Landscape" };
    private int orientationTypeSelected = 0;
    private int pluginTypeSelected = 0;
    public bool isFrameAd=false;
    bool toggleBoolIncent;
    bool toggleBoolNonIncent; 
    bool orientation;
    bool orientationNone = true;
    bool orientationChanged;
    bool orientationPortrait;
    bool orientationLandscape;
    bool isSetUXforBanner;
    bool isSetUXforInterstitial;
    bool isSetUXforFrame;

    /// <summary>
    /// UX constant chosen in OnGUI. Frame stores UX_INTERSTITIAL here, so InitializeVmaxAd and the
    /// cache callbacks treat a frame like a full screen ad.
    /// </summary>
    int adType;
    bool isBannerAd;

    string walletElementName = "Gold Coins";
    /// <summary>
    /// Set from BILLBOARD_ZONE at construction, then overwritten every OnGUI with the zone of the
    /// selected ad kind.
    /// </summary>
    public string adSpotId = BILLBOARD_ZONE;
    /// <summary>
    /// Starts on 1, so the screen opens with Interstitial selected.
    /// </summary>
    int adTypeSelected = 1;


    int fontSize = 20;
    /// <summary>
    /// Banner position, applied before a banner load and again when a banner cache callback
    /// arrives.
    /// </summary>
    int position = 8;
    public int ro = -1;

    /// <summary>
    /// Method for initialize vmax ad with adspot id and ux type.
    /// </summary>
    /// <param name="adSpotId">Ad spot identifier.</param>
    /// <param name="type">Type.</param>
    private void InitializeVmaxAd(string adSpotId, int type)
    {
        // Called before each load, cache, reward and offerwall action, so the plugin uses the spot
        // id and type picked on the current frame.
        vmaxPlugin.setAdSpotId(adSpotId);
        vmaxPlugin.setUxType(type);
    }

    // Use this for initialization
    public void Start()
    {

        // The SDK is initialised before any wallet or plugin object is created.
        VMAXPlugin.initVmaxSdk();
        walletElement1 = new WalletElement(walletElementName);
        // Callbacks are addressed by GameObject name, so the object must keep this name and the
        // callback methods below must stay public on it.
        walletElement1.setCallbackHandlerName(gameObject.name);
        walletElement1.setWalletListener();
        walletElement1.setCurrencyIcon("coin");
        vmaxPlugin = new VMAXPlugin(AndroidVMAXUnitySampleApp.BILLBOARD_ZONE, VMAXPlugin.UX_INTERSTITIAL, false);
        vmaxPlugin.setAppOrientation(VMAXPlugin.ORIENTATION_AUTO);
        vmaxPlugin.setCallbackHandlerName(gameObject.name);
        // Request code 1 here; the offerwall path uses 2 and the native path 3, which
        // adViewDidCacheAd checks in its JSON.
        vmaxPlugin.setRequestCode(1);
        vmaxPlugin.setAdListener();
        if (vmaxPlugin == null)
        {
            Debug.Log("vmaxPlugin is null = " + vmaxPlugin);
        }

    }

    // Update is called once per frame
    void Update()
    {
        // In Unity the Android back button also reports as Escape, so back quits the app.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Application.Quit();
        }

    }

    void Awake()
    {
        // Keeps this object alive across scene loads so the name given to the SDK still resolves
        // to it.
        DontDestroyOnLoad(this);
    }

    void OnGUI()
    {

        // Styles are rebuilt on every OnGUI call, because GUI.skin can only be read inside OnGUI.
        compileLabelStyle = new GUIStyle(GUI.skin.label);
        compileLabelStyle.fontSize = 20;

        myLabelStyle = new GUIStyle(GUI.skin.label);
        myLabelStyle.fontSize = 30;

        myButtonStyle = new GUIStyle(GUI.skin.button);
        myButtonStyle.fontSize = 30;

        myToggleStyle= new GUIStyle(GUI.skin.toggle);
        myToggleStyle.fontSize = 30;

        myTextfieldStyle= new GUIStyle(GUI.skin.textField);
        myTextfieldStyle.fontSize = 30;
        // One row of buttons, since the column count equals the option count; the clicked index is
        // returned.
        adTypeSelected = GUILayout.SelectionGrid(adTypeSelected, adOptions, adOptions.Length, myButtonStyle);
        // Runs every frame, so the plugin's UX type and adSpotId follow the selection without any
        // button press. adSpotId is read before the text field, so it holds the text from the
        // previous frame.
        switch (adTypeSelected)
        {
            case 0:
                vmaxPlugin.setUxType(VMAXPlugin.UX_BANNER);
                adType = VMAXPlugin.UX_BANNER;
                adSpotId = AndroidVMAXUnitySampleApp.BANNER_ZONE;
              // The text field edits the static zone directly. Interstitial and Frame share
              // BILLBOARD_ZONE.
              AndroidVMAXUnitySampleApp.BANNER_ZONE= GUI.TextField(new Rect(250, 100, 200, 50), AndroidVMAXUnitySampleApp.BANNER_ZONE,myTextfieldStyle);
                break;
            case 1:
                vmaxPlugin.setUxType(VMAXPlugin.UX_INTERSTITIAL);
                adType = VMAXPlugin.UX_INTERSTITIAL;
                adSpotId = AndroidVMAXUnitySampleApp.BILLBOARD_ZONE;
                AndroidVMAXUnitySampleApp.BILLBOARD_ZONE = GUI.TextField(new Rect(250, 100, 200, 50), AndroidVMAXUnitySampleApp.BILLBOARD_ZONE, myTextfieldStyle);
                break;
            case 2:
                vmaxPlugin.setUxType(VMAXPlugin.UX_FRAME);
                adType = VMAXPlugin.UX_INTERSTITIAL;
                adSpotId = AndroidVMAXUnitySampleApp.BILLBOARD_ZONE;
                AndroidVMAXUnitySampleApp.BILLBOARD_ZONE = GUI.TextField(new Rect(250, 100, 200, 50), AndroidVMAXUnitySampleApp.BILLBOARD_ZONE, myTextfieldStyle);
                break;
            case 3:
                vmaxPlugin.setUxType(VMAXPlugin.UX_NATIVE);
                adType = VMAXPlugin.UX_NATIVE;
                adSpotId = AndroidVMAXUnitySampleApp.NATIVE_ZONE;
                AndroidVMAXUnitySampleApp.NATIVE_ZONE = GUI.TextField(new Rect(250, 100, 200, 50), AndroidVMAXUnitySampleApp.NATIVE_ZONE, myTextfieldStyle);
                break;
        }

        orientationTypeSelected = GUILayout.SelectionGrid(orientationTypeSelected, orientationOptions, orientationOptions.Length, myButtonStyle);

        GUI.Label(new Rect(25, 100, 250, 50), "AdSpot Id :", myLabelStyle);


        // InitializeVmaxAd sets the UX type from adType, which is interstitial for Frame, so the
        // case 2 call that resets UX_FRAME must come after it.
        if (GUI.Button(new Rect(10, 175, Screen.width - 20, 50), "Load Ad", myButtonStyle))
        {
            InitializeVmaxAd(adSpotId, adType);
            switch (adTypeSelected)
            {
                case 0:
                    // Banners refresh and get their position before loading; the other kinds keep
                    // the refresh value they last had.
                    vmaxPlugin.setRefresh(true);
                    vmaxPlugin.setPosition(position);
                    vmaxPlugin.setUxType(VMAXPlugin.UX_BANNER);
                    LoadAd();
                    Debug.Log("adTypeSelected == 0 UX_BANNER");
                    break;
                case 1:
                    vmaxPlugin.setUxType(VMAXPlugin.UX_INTERSTITIAL);
                    Debug.Log("adTypeSelected == 1 UX_INTERSTITIAL");
                    LoadAd();
                    break;
                case 2:
                    vmaxPlugin.setUxType(VMAXPlugin.UX_FRAME);
                    Debug.Log("adTypeSelected == 2 UX_FRAME");
                    LoadAd();
                    break;
                case 3:
                    // Native ads go through caching in LoadNativeAd rather than LoadAd.
                    LoadNativeAd();
                    Debug.Log("adTypeSelected == 3 UX_NATIVE");
                    break;
            }

        }

        if (GUI.Button(new Rect(10, 230, Screen.width - 20, 50), "Cache Ad", myButtonStyle))
        {
            InitializeVmaxAd(adSpotId, adType);

            // Caching always turns refresh off, including for banners, so a later Load Ad of a
            // non-banner keeps refresh off.
            vmaxPlugin.setRefresh(false);
            if (adTypeSelected == 2)
            {
                vmaxPlugin.setUxType(VMAXPlugin.UX_FRAME);
            }
            else if (adTypeSelected == 1)
            {
                vmaxPlugin.setUxType(VMAXPlugin.UX_INTERSTITIAL);
            }
            else if (adTypeSelected == 3)
            {
                vmaxPlugin.setUxType(VMAXPlugin.UX_NATIVE);
            }
            else {
                vmaxPlugin.setUxType(VMAXPlugin.UX_BANNER);
            }
            // Same orientation mapping as LoadAd: Portrait passes 1, Landscape passes 0, None
            // caches without orientation.
            if (orientationTypeSelected == 1)
            {
                vmaxPlugin.cacheAdWithOrientation(1);
            }
            else if (orientationTypeSelected == 2)
            {
                vmaxPlugin.cacheAdWithOrientation(0);
            }

            else
            {
                vmaxPlugin.cacheAd();
            }
        }

        if (GUI.Button(new Rect(10, 285, Screen.width - 20, 50), "Show Ad", myButtonStyle))
        {
            // Shows whatever the current vmaxPlugin instance last cached or loaded.
            vmaxPlugin.showAd();
        }

        if (GUI.Button(new Rect(10, 340, Screen.width - 20, 50), "Reward Video", myButtonStyle))
        {
            // The current plugin's ad is cancelled before vmaxPlugin is replaced below.
            vmaxPlugin.cancelAd();
            InitializeVmaxAd(adSpotId, adType);
            RewardVideo rewardObj = new RewardVideo(walletElementName);
            rewardObj.setDelegate();
            rewardObj.setCallbackHandlerName(gameObject.name);
            // The new plugin always targets BILLBOARD_ZONE as interstitial, whatever is selected.
            // Because it replaces vmaxPlugin, later Show, Cache and Banner buttons act on it.
            vmaxPlugin=new VMAXPlugin(AndroidVMAXUnitySampleApp.BILLBOARD_ZONE, VMAXPlugin.UX_INTERSTITIAL, false);
            vmaxPlugin.setAppOrientation(VMAXPlugin.ORIENTATION_AUTO);
            vmaxPlugin.setCallbackHandlerName(gameObject.name);
            vmaxPlugin.setRequestCode(1);
            vmaxPlugin.setAdListener();
           // The rewarded setup is tied to the same wallet element name as the RewardVideo object
           // before loadAd runs.
           vmaxPlugin.initRewardedVideo(walletElementName);
			vmaxPlugin.loadAd ();
        }

        if (GUI.Button(new Rect(10, 400, Screen.width - 20, 50), "Offerwall", myButtonStyle))
        {
            vmaxPlugin.cancelAd();
            InitializeVmaxAd(adSpotId, adType);
            Offerwall offerwallObj = new Offerwall(walletElementName);
            // Unlike the other constructions, the third argument is true here, and the request
            // code is 2.
            vmaxPlugin=new VMAXPlugin(AndroidVMAXUnitySampleApp.BILLBOARD_ZONE, VMAXPlugin.UX_INTERSTITIAL, true);

            vmaxPlugin.setAppOrientation(VMAXPlugin.ORIENTATION_AUTO);
            vmaxPlugin.setCallbackHandlerName(gameObject.name);
            vmaxPlugin.setRequestCode(2);
            vmaxPlugin.setAdListener();

            vmaxPlugin.initOfferwall(walletElementName);
            vmaxPlugin.loadAd();

        }

        if (GUI.Button(new Rect(10, 475, Screen.width - 20, 50), "Get Total Virtual Currency", myButtonStyle))
        {
            walletElement1.getTotalVirtualCurrency();
        }
        GUI.Label(new Rect(25, 550, 250, 100), "Currency :", myLabelStyle);
        // The typed value is kept in the static currency field and read by the spend and award
        // buttons below.
        currency = GUI.TextField(new Rect(250, 550, 200, 50), currency, myTextfieldStyle);

        if (GUI.Button(new Rect(10, 600, Screen.width - 20, 50), "Spend Virtual Currency", myButtonStyle))
        {
            walletElement1.spendVirtualCurrency(currency);
        }
      

        if (GUI.Button(new Rect(10, 700, Screen.width - 20, 50), "Award Virtual Currency", myButtonStyle))
        {
            walletElement1.awardVirtualCurrency(currency);
        }
        if (GUI.Button(new Rect(10, 800, Screen.width - 20, 50), "Hide Banner", myButtonStyle))
        {
            vmaxPlugin.hideBanner();
        }

        if (GUI.Button(new Rect(10, 900, Screen.width - 20, 50), "Show Banner", myButtonStyle))
        {
            vmaxPlugin.showBanner();
        }

    }


    /// <summary>
    /// Registers mNativeIcon with the plugin and caches with request code 3 and refresh off. A null
    /// icon is only logged and is still registered. The result arrives in adViewDidCacheAd, whose
    /// native branch accepts only code 3.
    /// </summary>
    private void LoadNativeAd()
    {
        if (mNativeIcon == null)
        {
            Debug.Log("mNativeIcon is null");
        }
        vmaxPlugin.setUxType(VMAXPlugin.UX_NATIVE);
        VMaxIcon.RegisterIcon(vmaxPlugin, mNativeIcon);
        vmaxPlugin.setRequestCode(3);
        vmaxPlugin.setAppOrientation(VMAXPlugin.ORIENTATION_AUTO);
        vmaxPlugin.setCallbackHandlerName(gameObject.name);
        vmaxPlugin.setAdListener();
        vmaxPlugin.setRefresh(false);
        vmaxPlugin.cacheAd();
    }
    /// <summary>
    /// Loads the Ad in ad spot
    /// </summary>
    private void LoadAd()
    {
        // orientationTypeSelected 1 (Portrait) loads with 1, 2 (Landscape) loads with 0, and 0
        // (None) uses plain loadAd.
        if (orientationTypeSelected == 1)
        {
            vmaxPlugin.loadAdWithOrientation(1);
            Debug.Log("Load ad with orientation 1");
        }
        else if (orientationTypeSelected == 2)
        {
            vmaxPlugin.loadAdWithOrientation(0);
            Debug.Log("Load ad with orientation 0");
        }
        else
        {
            Debug.Log("Load ad without orientation");
            vmaxPlugin.loadAd();
        }
    }


    /// <summary>
    /// listen and invoked when full screen ad successfully cached
    /// </summary>
    /// <param name="requestCode"> contains requestCode</param>
    public void adViewDidCacheAd(string requestCode)
    {
        Debug.Log("adViewDidCacheAd requestCode = " + requestCode);
        // The branch follows the adType currently selected in the GUI, not anything in the
        // message.
        if (adType == VMAXPlugin.UX_BANNER)
        {
            Debug.Log("banner ad cached called requestCode : " + requestCode);
            // A cached banner has its position reapplied from position.
            vmaxPlugin.setPosition(position);
        }
        else if (adType == VMAXPlugin.UX_NATIVE)
        {
            // In the native branch the argument is parsed as JSON. For example, {"requestCode":3}
            // wires the handlers and notifies the native component; any other code is ignored.
            var jsonObject = SimpleJSON.JSONNode.Parse(requestCode);
            if (jsonObject["requestCode"].AsInt == 3)
            {
                Debug.Log("Native adViewDidCacheAd== " + requestCode);
                // Handlers are detached first, so repeat caches keep one of each.
                vmaxPlugin.NativeAdComponent.AdViewDidCacheAd -= HandleAdViewDidCacheAd;
                vmaxPlugin.NativeAdComponent.AdViewDidFailedToCacheAd -= HandleAdViewDidFailedToCacheAd;
                vmaxPlugin.NativeAdComponent.AdViewDidCacheAd += HandleAdViewDidCacheAd;
                vmaxPlugin.NativeAdComponent.AdViewDidFailedToCacheAd += HandleAdViewDidFailedToCacheAd;
                // Hands the plugin and the raw JSON text to the native component. The HandleAdView
                // methods below log its cache outcome.
                vmaxPlugin.NativeAdComponent.OnAdCached(vmaxPlugin, requestCode);
            }
        }
        else
        {
            Debug.Log("Full screen ad cached called requestCode : " + requestCode);

        }
        Debug.Log("adViewDidCacheAd requestCode"+ requestCode);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Skips the pause and resume calls until Start has created the plugin.
        if (vmaxPlugin != null)
        {
            if (pauseStatus)
            {
                //App went to background
                vmaxPlugin.onPause();

            }
            else
            {
                //App resumed
                vmaxPlugin.onResume();

            }
        }
    }


    /// <summary>
    /// listen and invoked when ad failed to load when using loadAd method.
    /// </summary>
    /// <param name="requestCode">contains requestCode
    /// </param>
    public void didFailedToLoadAd(string requestCode)
    {
        Debug.Log("didFailedToLoadAd requestCode : " + requestCode);
    }

    /// <summary>
    /// listen and invoked when ad state changed to load when using loadAd method.
    /// </summary>
    /// <param name="requestCode">contains requestCode
    /// </param>
    public void AdStateChanged(string requestCode)
    {
        Debug.Log("AdStateChanged requestCode : " + requestCode);
    }

    /// <summary>
    /// listen and invoked when loadAd method successfully load ad
    /// </summary>
    /// <param name="requestCode">contains requestCode</param>
    public void adViewDidLoadAd(string requestCode)
    {
        Debug.Log("adViewDidLoadAd requestCode : " + requestCode);
    }

    /// <summary>
    /// listen and invoked when full screen ad failed to loaded in ad spot
    /// </summary>
    /// <param name="unusedMessae"> contains unusedMessage</param>
    public void didFailedToCacheAd(string unusedMessae)
    {
        // Banner or full screen is decided from the current GUI selection, so the log names the
        // selected kind rather than the request that failed.
        if (adType == VMAXPlugin.UX_BANNER)
        {
            Debug.Log("banner ad cache failed");

        }
        else
        {
            Debug.Log("Full screen ad cached failed " + unusedMessae);
        }
    }

    /// <summary>
    /// listen and invoked when full screen video completed successfully.
    /// </summary>
    /// <param name="requestCode"> contains requestCode</param>
    public void onVideoCompleted(string requestCode)
    {

        Debug.Log("unity dev onVideoCompleted: " + requestCode);

    }

    /// <summary>
    /// listen and invoked when ad receives any kind of click even
    /// </summary>
    /// <param name="unusedMessae"> contains unusedMessage</param>
    public void didInteractWithAd(string unusedMessae)
    {

        Debug.Log("didInteractWithAd");


    }
    /// <summary>
    /// listen and invoked when ad spot `gets` disapper
    /// </summary>
    /// <param name="unusedMessae"> contains unusedMessage</param>
    public void willDismissOverlay(string unusedMessae)
    {


        Debug.Log("willDismissOverlay");


    }

    /// <summary>
    /// listen and invoked when ad receives any kind of click event, where user will taken out of app
    /// </summary>
    /// <param name="unusedMessae">contains unusedMessage</param>
    public void willLeaveApp(string unusedMessae)
    {
        Debug.Log("willLeaveApp");

    }

    /// <summary>
    /// listen and invoked when ad is going to take over
    /// </summary>
    /// <param name="unusedMessae"> contains unusedMessage</param>
    public void willPresentOverlay(string unusedMessae)
    {

        Debug.Log("willPresentOverlay");


    }

    public void onConnectionFailure(string unusedMessae)
    {
        Debug.Log("onConnectionFailure");
    }

    public void onUpdateVirtualCurrency(string virtualCurrency)
    {
        Debug.Log("onUpdateVirtualCurrency Called : " + virtualCurrency);
    }
    public void onUpdateFailedVirtualCurrency(string errormsg)
    {

        Debug.Log("onUpdateFailedVirtualCurrency Called : " + errormsg);
    }

    public void onRewardVideoPlaybackError(string error)
    {

        Debug.Log("onRewardVideoPlaybackError : " + error);
    }

    public void onRewardVideoInterrupted(string message)
    {

        Debug.Log("onRewardVideoInterrupted : " + message);

    }

    public void onRewardVideoCompleted(string reward)
    {
        Debug.Log("onRewardVideoCompleted : " + reward);
    }



    /// <summary>
    /// Attached to the native component's cache failure event in adViewDidCacheAd.
    /// </summary>
    void HandleAdViewDidFailedToCacheAd(object sender, System.EventArgs e)
    {
        Debug.Log("Ad failed to render by provided element!");
    }

    /// <summary>
    /// Attached to the native component's cache success event in adViewDidCacheAd.
    /// </summary>
    void HandleAdViewDidCacheAd(object sender, System.EventArgs e)
    {
        Debug.Log("Ad is cached!!");
    }
}
