// Stand-in for the VMAX ads SDK (VMAXPlugin, WalletElement, RewardVideo, VMaxIcon, native ad component): ads always fill (an empty ad spot id fails), showing is a console line, and the SDK's callbacks go by name to the handler object via EngineLoop.SendMessageTo.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VMAXPlugin
{
	public const int UX_BANNER = 0, UX_INTERSTITIAL = 1, UX_FRAME = 2, UX_NATIVE = 3, ORIENTATION_AUTO = -1;
	// Currency one finished rewarded video awards, and the length of a video.
	public static int RewardPerVideo = 1, VideoMillis = 30000;
	static bool sdkReady;

	string spot, handler, rewardWallet, offerWallet;
	int ux, code, refreshSecs = 30, position, orientation = ORIENTATION_AUTO, watched, total;
	bool offerwall, listening, refresh, paused, destroyed, cached, loaded, bannerOn;
	float loadedAt;

	public NativeAdComponent NativeAdComponent { get; } = new NativeAdComponent();

	public VMAXPlugin(string adSpotId, int uxType, bool isOfferwall)
	{
		spot = adSpotId;
		ux = uxType;
		offerwall = isOfferwall;
	}

	public static void initVmaxSdk()
	{
		sdkReady = true;
		Console.WriteLine("[VMAX] SDK initialised");
	}

	internal static void Message(string handler, string method, string arg, SendMessageOptions options = SendMessageOptions.RequireReceiver)
	{
		if (!string.IsNullOrEmpty(handler)) EngineLoop.Post(() => EngineLoop.SendMessageTo(handler, method, arg, options));
	}

	void Send(string method, string arg, SendMessageOptions options = SendMessageOptions.RequireReceiver)
	{
		if (listening && !destroyed) Message(handler, method, arg, options);
	}

	// Native ads report their request code as JSON.
	string Code => ux == UX_NATIVE ? "{\"requestCode\":" + code + "}" : code.ToString();
	string Kind => ux == UX_BANNER ? "banner" : ux == UX_NATIVE ? "native" : offerwall || offerWallet != null ? "offerwall" : rewardWallet != null ? "rewarded video" : ux == UX_FRAME ? "frame" : "interstitial";

	public void setAdSpotId(string id) => spot = id;
	public void setUxType(int t) => ux = t;
	public void setAppOrientation(int o) => orientation = o;
	public void setCallbackHandlerName(string n) => handler = n;
	public void setRequestCode(int c) => code = c;
	public void setRefresh(bool r) => refresh = r;
	public void setRefreshRate(int s) => refreshSecs = s;
	public void setAdListener() => listening = true;
	public void setPosition(int p) => position = p;
	public void initRewardedVideo(string walletElementName) => rewardWallet = walletElementName;
	public void initOfferwall(string walletElementName) => offerWallet = walletElementName;
	public int getWatchedMillis() => watched;
	public int getTotalDurationMillis() => total;
	public void onPause() => paused = true;
	public void onResume() => paused = false;

	bool NoFill(string callback)
	{
		if (sdkReady && !string.IsNullOrEmpty(spot) && !destroyed) return false;
		Console.WriteLine("[VMAX] no " + Kind + " ad for ad spot '" + spot + "'");
		Send(callback, Code);
		return true;
	}

	// A banner loads and shows in place; a full-screen ad loads and plays.
	public void loadAd()
	{
		if (NoFill("didFailedToLoadAd")) return;
		loaded = true;
		loadedAt = Time.realtimeSinceStartup;
		Send("adViewDidLoadAd", Code);
		if (ux == UX_BANNER) ShowBanner();
		else Play();
	}

	public void loadAdWithOrientation(int o)
	{
		orientation = o;
		loadAd();
	}

	public void cacheAd()
	{
		if (NoFill("didFailedToCacheAd")) return;
		cached = true;
		Console.WriteLine("[VMAX] " + Kind + " ad cached on " + spot);
		Send("adViewDidCacheAd", Code);
	}

	public void cacheAdWithOrientation(int o)
	{
		orientation = o;
		cacheAd();
	}

	public void showAd()
	{
		if (!cached)
		{
			Console.WriteLine("[VMAX] no cached ad to show on " + spot);
			if (rewardWallet != null) Send("onRewardVideoPlaybackError", "No ad is cached");
			else Send("didFailedToLoadAd", Code);
			return;
		}
		cached = false;
		loaded = true;
		loadedAt = Time.realtimeSinceStartup;
		if (ux == UX_BANNER) ShowBanner();
		else Play();
	}

	void Play()
	{
		Console.WriteLine("[VMAX] " + Kind + " ad shown on " + spot);
		// The overlay callbacks reach only a handler that has them (the sample screen); the game's AdsManager has none.
		Send("willPresentOverlay", Code, SendMessageOptions.DontRequireReceiver);
		if (rewardWallet != null && offerWallet == null)
		{
			watched = total = VideoMillis;
			WalletElement.Award(rewardWallet, RewardPerVideo);
			var rv = RewardVideo.For(rewardWallet);
			if (rv != null && rv.listening) Message(rv.handler, "onRewardVideoCompleted", RewardPerVideo.ToString());
			else Send("onRewardVideoCompleted", RewardPerVideo.ToString());
		}
		Send("willDismissOverlay", Code, SendMessageOptions.DontRequireReceiver);
	}

	void ShowBanner()
	{
		bannerOn = true;
		Console.WriteLine("[VMAX] banner " + spot + " shown at position " + position);
	}

	public void showBanner()
	{
		if (loaded && !destroyed && !bannerOn) ShowBanner();
	}

	public void hideBanner()
	{
		if (bannerOn) Console.WriteLine("[VMAX] banner " + spot + " hidden");
		bannerOn = false;
	}

	public void cancelAd()
	{
		hideBanner();
		cached = loaded = false;
	}

	public void onDestroy()
	{
		cancelAd();
		destroyed = true;
	}

	// A shown banner with refresh on loads a new ad every refresh period.
	public void Update()
	{
		if (ux != UX_BANNER || !bannerOn || !refresh || paused || destroyed || Time.realtimeSinceStartup - loadedAt < refreshSecs) return;
		loadedAt = Time.realtimeSinceStartup;
		Console.WriteLine("[VMAX] banner " + spot + " refreshed");
		Send("adViewDidLoadAd", Code);
	}
}

public class NativeAdComponent
{
	public event EventHandler AdViewDidCacheAd, AdViewDidFailedToCacheAd;
	internal Button icon;

	// Renders the cached native ad into the registered icon; without one it fails.
	public void OnAdCached(VMAXPlugin p, string requestCode)
	{
		if (icon == null)
		{
			Console.WriteLine("[VMAX] native ad has no registered icon");
			AdViewDidFailedToCacheAd?.Invoke(p, EventArgs.Empty);
			return;
		}
		Console.WriteLine("[VMAX] native ad rendered into " + icon.name);
		AdViewDidCacheAd?.Invoke(p, EventArgs.Empty);
	}
}

public static class VMaxIcon
{
	public static void RegisterIcon(VMAXPlugin p, Button icon) => p.NativeAdComponent.icon = icon;
}

public class RewardVideo
{
	static readonly Dictionary<string, RewardVideo> byWallet = new Dictionary<string, RewardVideo>();
	internal string handler;
	internal bool listening, noFillPopup;

	public RewardVideo(string walletElementName) => byWallet[walletElementName] = this;
	internal static RewardVideo For(string wallet) => byWallet.TryGetValue(wallet, out var r) ? r : null;
	public void setDelegate() => listening = true;
	public void setCallbackHandlerName(string n) => handler = n;
	public void setNoFillPopupEnabled(bool b) => noFillPopup = b;
}

// Virtual currency per wallet name, kept in memory.
public class WalletElement
{
	static readonly Dictionary<string, long> balances = new Dictionary<string, long>();
	readonly string name;
	string handler, icon;
	bool listening;

	public WalletElement(string name)
	{
		this.name = name;
		if (!balances.ContainsKey(name)) balances[name] = 0;
	}

	public void setCallbackHandlerName(string n) => handler = n;
	public void setWalletListener() => listening = true;
	public void setCurrencyIcon(string icon) => this.icon = icon;
	public void getTotalVirtualCurrency() => Report("onUpdateVirtualCurrency", balances[name].ToString());

	public void spendVirtualCurrency(string amount)
	{
		if (!long.TryParse(amount, out long a) || a <= 0) Report("onUpdateFailedVirtualCurrency", "Invalid amount '" + amount + "'");
		else if (a > balances[name]) Report("onUpdateFailedVirtualCurrency", "Not enough " + name + ": " + balances[name]);
		else { balances[name] -= a; getTotalVirtualCurrency(); }
	}

	public void awardVirtualCurrency(string amount)
	{
		if (!long.TryParse(amount, out long a) || a <= 0) Report("onUpdateFailedVirtualCurrency", "Invalid amount '" + amount + "'");
		else { balances[name] += a; getTotalVirtualCurrency(); }
	}

	// A finished rewarded video credits the wallet; the game reads it with getTotalVirtualCurrency.
	internal static void Award(string wallet, long a) => balances[wallet] = (balances.TryGetValue(wallet, out long b) ? b : 0) + a;

	void Report(string method, string arg)
	{
		Console.WriteLine("[VMAX] wallet " + name + ": " + method + " " + arg);
		if (listening) VMAXPlugin.Message(handler, method, arg);
	}
}
