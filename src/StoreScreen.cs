/*
 * Runs the in-app store screen: it fetches the store item list from the game server, registers
 * each item code with OpenIAB, starts billing, and builds coin and gem slots from the result.
 * OnPreloadScreen subscribes the OpenIAB event handlers and starts QueryInventory. OnInventoryGet
 * fills skus and, on the first pass, the billing options that WaitForSKUList hands to
 * OpenIAB.init. The billingSupportedEvent handler then queries the store inventory. Its success
 * handler verifies and consumes owned purchases and rebuilds the slots. OnLeaveCameraEnd removes
 * every handler that OnPreloadScreen added.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Utility;
using OnePF;
using Data;
using MiniJSON;

[AddComponentMenu("Core/Store")]
public class StoreScreen : BaseScreen
{
	/// <summary>
	/// Item codes from the last server response, in key order "1", "2", …; WaitForSKUList treats an
	/// empty list as "server list not loaded yet".
	/// </summary>
	List<string> skus = new List<string> ();

	public NavBar navbar;

	[SerializeField] string googlePublicKeys;
	[SerializeField] RectTransform coins;
	[SerializeField] RectTransform gems;
	[SerializeField] RectTransform others;
	[SerializeField] Button coinsButton;
	[SerializeField] Button gemsButton;
	[SerializeField] Button othersButton;
	[SerializeField] CoinShopSlot coinSlot;
	[SerializeField] CoinShopSlot gemsSlot;
	[SerializeField] GameObject loadingIcon;

	ComponentPool coinPool;
	ComponentPool gemsPool;

	/// <summary>
	/// Decoded server store list; queryInventorySucceededEvent reads item fields from it by the
	/// same 1-based keys that built skus.
	/// </summary>
	Dictionary<string, object> coinStoreList;

	string currentReceipt;
	/// <summary>
	/// Set only by billingSupportedEvent, so it stays false until OpenIAB init succeeds; until then
	/// each server response also rebuilds the pools and billing options.
	/// </summary>
	bool _isInitialized = false;

	private Inventory _inventory;
	private Options options;

	Dictionary<string, object> inv;

	public override void Initiate ()
	{
		navbar.Initiate ();
		OpenGemsStore ();
	}

	/// <summary>
	/// Decides whether to fetch the server store list or query the billing store directly. A stored
	/// next-check time that parses still leaves shouldUpdate true, so the server fetch runs on
	/// every call.
	/// </summary>
	public void QueryInventory ()
	{
		bool shouldUpdate = true;

		var n = PlayerPrefs.GetString ("nextStoreListCheck", null);

		Logger.Log (n);
		Logger.Log (DateTime.UtcNow);

		DateTime next;

		if (!string.IsNullOrEmpty (n) && DateTime.TryParse (n, out next)) {
			TimeSpan t = new TimeSpan ();
			t = next - DateTime.UtcNow;
			Logger.Log ("{0} or {1} seconds left".With (t.ToString (), t.TotalSeconds.ToString ()));
			if (t.TotalSeconds < 0) {
				shouldUpdate = false;
			}

			shouldUpdate = true;
		}

		if (shouldUpdate) {
			loadingIcon.SetActive (true);
			ConnectionManager.instance.GetStoreInventory (OnInventoryGet, OnInventoryFailed);
		} else {
			OpenIAB.queryInventory (skus.ToArray ());
		}
	}

	void OnInventoryFailed (string err)
	{
		loadingIcon.SetActive (false);

		// Retry runs the whole query again; Close only refreshes player info and leaves the store
		// list as it was.
		ConnectionManager.instance.ShowPopUp (err, null, () => {
			QueryInventory ();
		}, "RetryButton".L (), () => {
			RefreshInfo ();
		}, "CloseButton".L (), false);
	}

	void Back ()
	{
		if (Quiz.busy)
			return;
		Quiz.instance.GotoPrevScreen ();
	}

	/// <summary>
	/// Parses the server store list, records when to check it next, and rebuilds skus. On the first
	/// pass it also maps codes and prepares billing options; later passes query the billing
	/// inventory right away.
	/// </summary>
	void OnInventoryGet (string res)
	{
		Logger.Log ("Server Inventory");
		Logger.Log (res);

		loadingIcon.SetActive (false);

		DateTime resetTime;
		var currentTime = DateTime.UtcNow;

		TimeSpan tsOffset = new TimeSpan ();

		inv = res.jsonDecode ();

		// Next check is the next UTC midnight on this device, shifted by the server clock offset:
		// if the device reads 22:00 and server_time is 23:00, the offset is +1h and the next check
		// is stored as 23:00 device time.
		if (DateTime.TryParse (inv.Field<string> ("server_time"), out resetTime)) {
			tsOffset = resetTime - currentTime;

			DateTime nextReset = currentTime.Date.AddDays (1);
			nextReset = nextReset.Subtract (tsOffset);

			Logger.Log (nextReset.ToString ());
			PlayerPrefs.SetString ("nextStoreListCheck", nextReset.ToString ());
			PlayerPrefs.Save ();
		}

		if (skus != null)
			skus.Clear ();
		
		// One code per top-level entry of the response, read from the entries keyed "1", "2", and
		// so on.
		for (int i = 0; i < inv.Count; i++) {
			skus.Add (inv.Field<Dictionary<string, object>> ((i + 1).ToString ()).Field<string> ("code"));
		}

		if (!_isInitialized) {
			for (int i = 0; i < skus.Count; i++) {
				try {
					// Each code is mapped to itself for the current platform's store; a failed
					// mapping is logged and the remaining codes still get mapped.
					if (Application.platform == RuntimePlatform.Android)
						OpenIAB.mapSku (skus [i], OpenIAB_Android.STORE_GOOGLE, skus [i]); 
					if (Application.platform == RuntimePlatform.IPhonePlayer)
						OpenIAB.mapSku (skus [i], OpenIAB_iOS.STORE, skus [i]); 
				} catch (System.Exception e) {
					Logger.Log (e.Message);
				}
			}

			// The pools are created here rather than in Initiate, so they exist only after the
			// first server response.
			coinPool = new Utility.ComponentPool (coinSlot);
			gemsPool = new Utility.ComponentPool (gemsSlot);

			options = new Options ();
			options.checkInventoryTimeoutMs = 20000;
			options.discoveryTimeoutMs = 10000;
			// Inventory checking and signature verification are turned off in OpenIAB; purchases
			// are checked through ConnectionManager.VerifyTx instead.
			options.checkInventory = false;
			options.verifyMode = OptionsVerifyMode.VERIFY_SKIP;
			if (Application.platform == RuntimePlatform.Android)
				options.prefferedStoreNames = new string[]{ OpenIAB_Android.STORE_GOOGLE };
			if (Application.platform == RuntimePlatform.Android)
				options.availableStoreNames = new string[]{ OpenIAB_Android.STORE_GOOGLE };
			if (Application.platform == RuntimePlatform.IPhonePlayer)
				options.prefferedStoreNames = new string[]{ OpenIAB_iOS.STORE };
			if (Application.platform == RuntimePlatform.IPhonePlayer)
				options.availableStoreNames = new string[]{ OpenIAB_iOS.STORE };
			// The Google key is always included, even on iOS, where availableStoreNames limits the
			// choice to the iOS store.
			options.storeKeys = new Dictionary<string, string> {
				{ OpenIAB_Android.STORE_GOOGLE, googlePublicKeys }
			};

			options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
		} else {
			UnityEngine.Debug.Log (Json.Serialize (skus));

			OpenIAB.queryInventory (skus.ToArray ());
		}
	}

	void CreateCoinStore ()
	{
		OpenGemsStore ();
	}

	void CloseAllStore ()
	{
		coins.gameObject.SetActive (false);
		gems.gameObject.SetActive (false);
		others.gameObject.SetActive (false);

		coinsButton.interactable = true;
		gemsButton.interactable = true;
		othersButton.interactable = true;
	}

	/// <summary>
	/// Shows the same two panels as OpenGemsStore; only the disabled tab button differs.
	/// </summary>
	public void OpenCoinStore ()
	{
		CloseAllStore ();

		coins.gameObject.SetActive (true);
		gems.gameObject.SetActive (true);
		coinsButton.interactable = false;
	}

	public void OpenGemsStore ()
	{
		CloseAllStore ();
		coins.gameObject.SetActive (true);
		gems.gameObject.SetActive (true);
		gemsButton.interactable = false;
	}

	public void OpenOthersStore ()
	{
		CloseAllStore ();
		others.gameObject.SetActive (true);
		othersButton.interactable = false;
	}

	/// <summary>
	/// Handlers are added on every preload and removed in OnLeaveCameraEnd; without that pairing,
	/// each visit would add another copy of every callback.
	/// </summary>
	public override void OnPreloadScreen (Action OnComplete = null)
	{
		base.OnPreloadScreen (OnComplete);
		navbar.RefreshInfo (false, true);

		OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

		if (!_isInitialized) {
			QueryInventory ();

			StartCoroutine (WaitForSKUList ());
		} else {
			QueryInventory ();
		}

	}

	/// <summary>
	/// Polls once per frame until OnInventoryGet fills skus. That same call also builds options, so
	/// options is ready by the time init runs.
	/// </summary>
	IEnumerator WaitForSKUList ()
	{
		while (skus.Count == 0) {
			yield return 0;
		}

		OpenIAB.init (options);
	}

	public override void OnLeaveCameraEnd ()
	{
		base.OnLeaveCameraEnd ();
		OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}

	/// <summary>
	/// A non-empty amount must parse as a float, because it is also sent as the value of the
	/// checkout event; a null amount skips that event.
	/// </summary>
	public void Buy (string _sku, string amount = null)
	{
		ConnectionManager.instance.ShowPopUp ();

		OpenIAB.purchaseProduct (_sku, Quiz.instance.playerID);

		Quiz.GAV4LogEvent ("STORE", "PURCHASE", _sku, 0, string.IsNullOrEmpty(amount));

		if (!string.IsNullOrEmpty(amount)) {
			Dictionary<string, object> eventArg = new Dictionary<string, object>();
			eventArg.Add("fb_content_id", _sku);
			Facebook.Unity.FB.LogAppEvent ("fb_mobile_initiated_checkout", float.Parse(amount), eventArg);
		}
	}

	#region EVENT
	/// <summary>
	/// Fires after OpenIAB.init succeeds; it marks the store initialised so later server responses
	/// query the inventory instead of rebuilding options.
	/// </summary>
	private void billingSupportedEvent ()
	{
		_isInitialized = true;
		Logger.Log ("Billing Supported");
		ConnectionManager.instance.ClosePopUp ();

		OpenIAB.queryInventory (skus.ToArray ());
	}

	private void billingNotSupportedEvent (string error)
	{
		Logger.Log ("billingNotSupportedEvent: " + error);

		ConnectionManager.instance.ShowPopUp (error, null, ConnectionManager.instance.ClosePopUp, "CloseButton".L ());
	}

	/// <summary>
	/// Settles owned purchases first, then rebuilds every slot from the server list, using store
	/// prices where the billing store knows the code.
	/// </summary>
	private void queryInventorySucceededEvent (Inventory inventory)
	{
		Logger.Log ("queryInventorySucceededEvent: " + inventory);

		if (inventory != null) {
			_inventory = inventory;

			List<Purchase> m_purchases = _inventory.GetAllPurchases ();

			for (int i = 0; i < m_purchases.Count; i++) {

				Purchase _purchase = m_purchases [i];
				var receipt = _purchase.Signature;

				// Purchases without a signature cannot be verified, so they are consumed without
				// the server check.
				if (string.IsNullOrEmpty (receipt)) {
					ConnectionManager.instance.Log ("FORCE CONSUMING PRODUCT " + _purchase.Sku, "receipt/signature not found");
					OpenIAB.consumeProduct (_purchase);
				} else {
					try {

						ConnectionManager.instance.ShowPopUp ();
						// The purchase is consumed only after the server accepts it. On error,
						// live builds offer Quit, while other builds offer a forced consume.
						ConnectionManager.instance.VerifyTx (_purchase.OriginalJson, receipt, (result) => {
							OpenIAB.consumeProduct (_purchase);
						}, (error) => {
							if (ConnectionManager.instance.isLive) {
								ConnectionManager.instance.ShowPopUp (error, null, () => {
									consumePurchaseSucceededEvent (_purchase);
								}, "RetryButton".L (), Application.Quit, "QuitButton".L (), false);
							} else {
								ConnectionManager.instance.ShowPopUp (error, null, () => {
									consumePurchaseSucceededEvent (_purchase);
								}, "RetryButton".L (), () => OpenIAB.consumeProduct (_purchase), "ForceConsume".L (), false);
							}
						});
					} catch (UnityException ex) {
						ConnectionManager.instance.ShowPopUp (ex.Message, null, Application.Quit, "QuitButton".L (), null, null, false);
					}
				}
			}
			// Returns all shown slots to their pools. The loop ends only because Put moves each
			// slot out of gems; otherwise childCount would never drop.
			while (gems.childCount > 0) {
				gemsPool.Put (gems.GetChild (0).GetComponent<CoinShopSlot> ());
			}
			while (coins.childCount > 0) {
				coinPool.Put (coins.GetChild (0).GetComponent<CoinShopSlot> ());
			}
			for (int i = 0; i < skus.Count; i++) {
				var skuIndex = inv.FindIndex ("code", skus [i]);
				var _item = inv.Field<Dictionary<string, object>> ((i + 1).ToString ());
				SkuDetails details = null;
				for (int j = 0; j < _inventory.GetAllAvailableSkus ().Count; j++) {
					if (_inventory.GetAllAvailableSkus () [j].Sku == _item.Field<string> ("code")) {
						details = _inventory.GetAllAvailableSkus () [j];
						break;
					}
				}
				// The display amount falls back to "Value" when the server gives no value.
				var value = (!string.IsNullOrEmpty (_item.Field<string> ("value"))) ? _item.Field<string> ("value") : "Value";

				Logger.Log ("SKKUUU");

				// "coin" items go to the coins panel and use the server's gold field as the price
				// text when the store has no details. The gem branch below uses the server's
				// "price" field instead. The last two arguments flag a missing store entry and a
				// code that contains "video".
				if (_item.Field<string> ("type") == "coin") {
					var _slot = coinPool.Get<CoinShopSlot> ();
					_slot.Set (_item.Field<string> ("code"), details == null ? _item.Field<string> ("gold") : details.Price, Lean.LeanLocalization.GetTranslationText ("CoinAmount").With (value), _item.Field<string> ("image"), _item.Field<string> ("gold"), details == null, skus [i].IndexOf ("video") >= 0);
					_slot.transform.SetParent (coins.transform, false);
					_slot.transform.localScale = Vector3.one;
					_slot.gameObject.SetActive (true);
				}

				if (_item.Field<string> ("type") == "gold") {
					var _slot = gemsPool.Get<CoinShopSlot> ();
					_slot.Set (_item.Field<string> ("code"), details == null ? _item.Field<string> ("price") : details.Price, Lean.LeanLocalization.GetTranslationText ("GemsAmount").With (value), _item.Field<string> ("image"), _item.Field<string> ("gold"), details == null, skus [i].IndexOf ("video") >= 0);
					_slot.transform.SetParent (gems.transform, false);
					_slot.transform.localScale = Vector3.one;
					_slot.gameObject.SetActive (true);
				}
			}
		}

		// Always runs, even for a null inventory, which resets the visible tabs.
		CreateCoinStore ();
	}

	private void queryInventoryFailedEvent (string error)
	{
		Logger.Log ("queryInventoryFailedEvent: " + error);

	}

	private void purchaseSucceededEvent (Purchase purchase)
	{
		string receipt = purchase.Signature;

		Dictionary<string, object> eventArg = new Dictionary<string, object>();
		eventArg.Add("fb_content_id", purchase.Sku);
		eventArg.Add("fb_success", "TRUE");
		Facebook.Unity.FB.LogAppEvent ("fb_mobile_purchase", 1, eventArg);

		// Same verify-then-consume path as purchases found in the inventory query; the error
		// popup's first button only refreshes player info.
		ConnectionManager.instance.VerifyTx (purchase.OriginalJson, receipt, (result) => {    
			OpenIAB.consumeProduct (purchase);
		}, (error) => {
			ConnectionManager.instance.ShowPopUp (error, null, () => {
				consumePurchaseSucceededEvent (purchase);
			}, "RetryButton".L (), Application.Quit, "QuitButton".L (), false);
		});
	}

	private void purchaseFailedEvent (int errorCode, string errorMessage)
	{
		ConnectionManager.instance.ClosePopUp();

		Dictionary<string, object> eventArg = new Dictionary<string, object>();
		eventArg.Add("fb_description", errorMessage);
		eventArg.Add("fb_success", "FALSE");
		Facebook.Unity.FB.LogAppEvent ("fb_mobile_purchase", 0, eventArg);
		Logger.Log ("purchaseFailedEvent: " + errorMessage);
	}

	private void consumePurchaseSucceededEvent (Purchase purchase)
	{
		Logger.Log ("consumePurchaseSucceededEvent: " + purchase);
		RefreshInfo ();
	}

	public void RefreshInfo ()
	{
		Quiz.instance.mainMenu.RefreshInfo (() => {
			navbar.RefreshInfo (true, true);
		}, true);
	}

	private void consumePurchaseFailedEvent (string error)
	{
		ConnectionManager.instance.ClosePopUp();
		Logger.Log ("consumePurchaseFailedEvent: " + error);

	}

	#endregion
	/// <summary>
	/// Escape goes back through the navbar, but only while no popup is shown and Quiz is not busy.
	/// </summary>
	void Update ()
	{
		if (Quiz.busy)
			return;

		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (!ConnectionManager.instance.popupIsVisible)
				navbar.GotoPrevScreen ();
		}
	}
}
