// Stand-in for the OpenIAB (OnePF) billing plugin: init, sku mapping, inventory with the store's prices, consume; a purchase fails as not paid unless a test sets OpenIAB.TestPaid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace OnePF
{
	public enum OptionsVerifyMode { VERIFY_EVERYTHING, VERIFY_SKIP, VERIFY_ONLY_KNOWN }
	public enum SearchStrategy { INSTALLER, BEST_FIT, INSTALLER_THEN_BEST_FIT }

	public class Options
	{
		public int checkInventoryTimeoutMs, discoveryTimeoutMs;
		public bool checkInventory;
		public OptionsVerifyMode verifyMode;
		public SearchStrategy storeSearchStrategy;
		public string[] availableStoreNames, prefferedStoreNames;
		public Dictionary<string, string> storeKeys;
	}

	public static class OpenIAB_Android { public const string STORE_GOOGLE = "com.google.play"; }
	public static class OpenIAB_iOS { public const string STORE = "appstore"; }

	public class SkuDetails
	{
		public string Sku { get; internal set; }
		public string Price { get; internal set; }
		public override string ToString() => Sku + " " + Price;
	}

	public class Purchase
	{
		public string Sku { get; internal set; }
		public string OriginalJson { get; internal set; }
		public string Signature { get; internal set; }
		public override string ToString() => OriginalJson;
	}

	public class Inventory
	{
		readonly List<Purchase> purchases;
		readonly List<SkuDetails> skus;
		internal Inventory(List<Purchase> p, List<SkuDetails> s) { purchases = p; skus = s; }
		public List<Purchase> GetAllPurchases() => purchases.ToList();
		public List<SkuDetails> GetAllAvailableSkus() => skus.ToList();
		public override string ToString() => "purchases: " + string.Join(", ", purchases) + "; skus: " + string.Join(", ", skus);
	}

	public static class OpenIABEventManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<Inventory> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<Purchase> purchaseSucceededEvent;
		public static event Action<int, string> purchaseFailedEvent;
		public static event Action<Purchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		// A new scene in the same process (tests) starts with no listeners, as a fresh process does.
		internal static void Clear()
		{
			billingSupportedEvent = null; billingNotSupportedEvent = null; queryInventorySucceededEvent = null; queryInventoryFailedEvent = null;
			purchaseSucceededEvent = null; purchaseFailedEvent = null; consumePurchaseSucceededEvent = null; consumePurchaseFailedEvent = null;
		}
		internal static void BillingSupported() => EngineLoop.Post(() => billingSupportedEvent?.Invoke());
		internal static void InventoryOk(Inventory i) => EngineLoop.Post(() => queryInventorySucceededEvent?.Invoke(i));
		internal static void InventoryFailed(string e) => EngineLoop.Post(() => queryInventoryFailedEvent?.Invoke(e));
		internal static void PurchaseOk(Purchase p) => EngineLoop.Post(() => purchaseSucceededEvent?.Invoke(p));
		internal static void PurchaseFailed(int c, string e) => EngineLoop.Post(() => purchaseFailedEvent?.Invoke(c, e));
		internal static void ConsumeOk(Purchase p) => EngineLoop.Post(() => consumePurchaseSucceededEvent?.Invoke(p));
		internal static void ConsumeFailed(string e) => EngineLoop.Post(() => consumePurchaseFailedEvent?.Invoke(e));
	}

	public static class OpenIAB
	{
		// The store's catalogue (store sku -> displayed price), filled by the host; only these skus are on sale.
		public static readonly Dictionary<string, string> StorePrices = new Dictionary<string, string>();
		// Only a test's own call sets this; then a purchase is paid. EngineLoop.Reset clears it.
		public static bool TestPaid;

		static bool initialized;
		static readonly Dictionary<string, string> skuMap = new Dictionary<string, string>();
		static readonly List<Purchase> owned = new List<Purchase>();

		static void Reset()
		{
			initialized = TestPaid = false;
			owned.Clear();
			OpenIABEventManager.Clear();
		}

		static string StoreSku(string sku) => skuMap.TryGetValue(sku, out var s) ? s : sku;

		/// <summary>
		/// The storeName argument is ignored, so one mapping serves every store, while OpenIAB
		/// keeps a separate sku mapping for each store.
		/// </summary>
		public static void mapSku(string sku, string storeName, string storeSku) => skuMap[sku] = storeSku;

		/// <summary>
		/// The options are ignored and billing is always reported as supported, with no store
		/// discovery or key check as OpenIAB does.
		/// </summary>
		public static void init(Options options)
		{
			EngineLoop.OnReset -= Reset;
			EngineLoop.OnReset += Reset;
			initialized = true;
			Console.WriteLine("[Billing] init: billing supported");
			OpenIABEventManager.BillingSupported();
		}

		public static void queryInventory(string[] skus)
		{
			if (!initialized) { OpenIABEventManager.InventoryFailed("Billing is not initialised"); return; }
			var details = skus.Where(s => s != null && StorePrices.ContainsKey(StoreSku(s))).Select(s => new SkuDetails { Sku = s, Price = StorePrices[StoreSku(s)] }).ToList();
			OpenIABEventManager.InventoryOk(new Inventory(owned, details));
		}

		public static void purchaseProduct(string sku, string developerPayload = "")
		{
			if (!initialized) { OpenIABEventManager.PurchaseFailed(-1, "Billing is not initialised"); return; }
			if (!TestPaid)
			{
				Console.WriteLine("[Billing] purchase of " + sku + " not paid");
				OpenIABEventManager.PurchaseFailed(6, "Purchase of " + sku + " failed: not paid");
				return;
			}
			var token = Guid.NewGuid().ToString("N");
			var json = OrderJson(sku, developerPayload, token);
			// The signature is a Base64 SHA-256 hash of the order JSON, not one made with a
			// store's signing key as on a real store.
			var p = new Purchase { Sku = sku, OriginalJson = json, Signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(json))) };
			owned.Add(p);
			Console.WriteLine("[Billing] purchase of " + sku + " paid (test)");
			OpenIABEventManager.PurchaseOk(p);
		}

		static string OrderJson(string sku, string payload, string token) =>
			System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, object> {
				{ "orderId", "TEST." + token.Substring(0, 16) }, { "productId", StoreSku(sku) }, { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
				{ "purchaseState", 0 }, { "developerPayload", payload }, { "purchaseToken", token } });

		public static void consumeProduct(Purchase purchase)
		{
			if (owned.Remove(purchase)) OpenIABEventManager.ConsumeOk(purchase);
			else OpenIABEventManager.ConsumeFailed("Item not owned: " + purchase?.Sku);
		}
	}
}
