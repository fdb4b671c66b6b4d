/*
 * Drives one shop entry that works in one of three modes: a store purchase, a trade of gems for
 * coins, or a free reward after a video ad. Set picks the mode, the gem cost, and the icon size
 * from the leading number of the amount. Buy later reads which mode label is active to decide what
 * to do. The trade and video paths both end in Trade, which calls TradeGemsToCoins for the sku and
 * refreshes the navbar. Trade also re-queries the inventory when none remain.
 */
using UnityEngine;
using UnityEngine.UI;


public class CoinShopSlot : MonoBehaviour
{
    [SerializeField] GameObject smallIcon, medIcon, bigIcon, buyText, tradeText, videoText;
    [SerializeField] Text coinAmountText, priceText;
    [SerializeField] Image gemIcon;
    [SerializeField] Item item;

    bool bypassVideo = false;

    CanvasGroup cg;
    /// <summary>
    /// This stays -1 when the amount has no leading integer, and Buy then passes no amount to the
    /// store.
    /// </summary>
    float amountInFloat = -1f;
    int goldNeeded;

    public string sku;
    // Use this for initialization
    void Start()
    {
        cg = GetComponent<CanvasGroup>();
    }

    public void Set(string _sku, string price, string amount, string iconsize, string _goldNeeded, bool isTrade, bool isRewardedVideo)
    {
        amountInFloat = -1;

        if (string.IsNullOrEmpty(iconsize))
        {
            iconsize = "small";
        }
        if (string.IsNullOrEmpty(amount))
        {
            amount = "Value";
        }
        else 
        {
            try
            {
                // The icon size follows the first word of amount and overrides any size passed in:
                // "9 Coins" is small, "25 Coins" medium and "150 Coins" large. A non-numeric first
                // word keeps the given size.
                int am = int.Parse(amount.Split(' ')[0]);
                amountInFloat = am;
                if (am < 10)
                    iconsize = "small";
                else if (am < 100)
                    iconsize = "medium";
                else
                    iconsize = "large";
            }
            catch
            {

            }

        }

        if (string.IsNullOrEmpty(_goldNeeded))
            _goldNeeded = "-1";

        // An empty or non-numeric cost becomes -1.
        if (!int.TryParse(_goldNeeded, out goldNeeded))
            goldNeeded = -1;

        // The video flag outranks the trade flag, so exactly one of the three labels is active.
        buyText.SetActive(!isTrade && !isRewardedVideo);
        tradeText.SetActive(isTrade && !isRewardedVideo);
        videoText.SetActive(isRewardedVideo);

        smallIcon.SetActive(iconsize == "small");
        medIcon.SetActive(iconsize == "medium");
        bigIcon.SetActive(iconsize == "large");
        gemIcon.gameObject.SetActive(isTrade && !isRewardedVideo);

        sku = _sku;

        priceText.text = isRewardedVideo ? Lean.LeanLocalization.GetTranslationText("ShopFree") : price;
        coinAmountText.text = amount;
        // Fetches the CanvasGroup directly, because cg is only assigned in Start and may still be
        // null here.
        GetComponent<CanvasGroup>().alpha = 1;
    }

    public enum Item
    {
        coin = 0,
        gems = 1,
        trade = 2,
    }
    
    public void Buy()
    {
        if (tradeText.activeInHierarchy)
        {
            // With too few gems only a notice is shown. Otherwise the confirmation quotes the cost
            // and the amount rounded to an integer.
            if (goldNeeded > Quiz.instance.playerData.Gems)
            {
                ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("NotEnoughGems").With(goldNeeded.ToString()), null, ConnectionManager.instance.ClosePopUp,
                    Lean.LeanLocalization.GetTranslationText("OkButton"));
            } else
            {
                ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("TradeGems").With(goldNeeded.ToString(), Mathf.RoundToInt(amountInFloat).ToString()), null, ConnectionManager.instance.ClosePopUp,
                    Lean.LeanLocalization.GetTranslationText("NoButton"), Trade, Lean.LeanLocalization.GetTranslationText("YesButton"));
            }

        } else if (buyText.activeInHierarchy)
        {
            Quiz.instance.storeScreen.Buy(sku, amountInFloat > 0 ? amountInFloat.ToString() : null);
        }
        else
        {
            if (bypassVideo)
            {
                Trade();
                return;
            }

            AdsManager.instance.WatchVideoAds(() => { Trade(); }, "FreeSlot");
#pragma warning disable
            if (!Config.USE_VMAX) Heyzap.HZVideoAd.Fetch();
#pragma warning restore
        }
    }

    void Trade()
    {
        ConnectionManager.instance.ShowPopUp();
        ConnectionManager.instance.TradeGemsToCoins(sku, (string result) =>
        {
            Debug.Log(result);
            var res = MiniJSON.Json.Deserialize(result) as System.Collections.Generic.Dictionary<string, object>;
#pragma warning disable
            // When the response reports no trades remaining, the store's inventory is queried
            // again.
            if (res.Field<int>("remaining") <= 0) Quiz.instance.storeScreen.QueryInventory();
#pragma warning restore
            ConnectionManager.instance.ClosePopUp();
            Quiz.instance.storeScreen.navbar.RefreshInfo(true, false);
        }, (string error) =>
        {
            print(error);
            // An empty error closes the popup and re-queries the inventory. Any other error offers
            // Retry, which calls Trade again.
            if (string.IsNullOrEmpty(error))
            {
                ConnectionManager.instance.ClosePopUp();
                Quiz.instance.storeScreen.QueryInventory();
            }
            else
            {
                ConnectionManager.instance.ShowPopUp(error, null, Trade, Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp,
                    Lean.LeanLocalization.GetTranslationText("CloseButton"));
            }
        });
    }

    void Update()
    {
        if (cg == null)
            return;

        // Non-video slots are forced visible and clickable every frame, while a video slot's
        // CanvasGroup is left as other code sets it.
        if (!videoText.activeInHierarchy)
        {
            cg.alpha = 1f;
            cg.interactable = true;
        }
    }
}
