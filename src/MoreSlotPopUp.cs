/*
 * Shows a popup offering an extra slot, paid either with coins or by watching a video ad. Show
 * stores an optional callback, fills the message and the localized price text from
 * Quiz.instance.tempSlotPrice, and brings the popup to the front. BuyWithCoin and WatchVideo set
 * Quiz.updateHomeScreen, start an asynchronous request through ConnectionManager and close the
 * popup at once. Results arrive later in the private handlers: success runs the stored callback,
 * and failure opens a ConnectionManager popup with a retry button. Closing also prepares the next
 * video ad.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using MiniJSON;

[AddComponentMenu("PopUp/MoreSlot PopUp")]
public class MoreSlotPopUp : MonoBehaviour {

	[SerializeField] private Text text;
	[SerializeField] private Text moreslot;
	[SerializeField] private Button watchVideoButton;

    /// <summary>
    /// Set by each Show call and replaced, possibly with null, on the next one; the success
    /// handlers read it after the popup is already hidden.
    /// </summary>
    private Action onBuy;
	void Start () {
	}
	
	public void Show(string str, Action _onBuy = null) {
        onBuy = _onBuy;
        text.text = str;
		// The message label is hidden when str is null or empty, so only the price line shows.
		text.gameObject.SetActive(!String.IsNullOrEmpty(str));
		moreslot.text = Lean.LeanLocalization.GetTranslationText("Buyslotwithcoin").With(Quiz.instance.tempSlotPrice.ToString());
        transform.SetAsLastSibling();
        gameObject.SetActive(true);
	}
	
	public void ClosePopUp() {
		gameObject.SetActive(false);
		// After hiding, the next video ad is prepared: with vMax a ready ad is re-cached and its
		// ready flag cleared; otherwise Heyzap fetches one.
		if (Config.USE_VMAX) {
			if (AdsManager.instance.vMaxVideoReady)
			{
				AdsManager.instance.vMaxVideo.cacheAd();
				AdsManager.instance.vMaxVideoReady = false;
			}
		}
		else
			Heyzap.HZVideoAd.Fetch();		
	}

	public void Buy5Slot() {
	}

    public void BuyWithCoin()
    {
        Quiz.updateHomeScreen = true;
        // The popup closes right away; OnBuySuccess or OnBuyFailed handles the answer whenever it
        // arrives.
        ConnectionManager.instance.BuyTemporarySlot(OnBuySuccess, OnBuyFailed);
        ClosePopUp();
    }
	public void WatchVideo() {
        Quiz.updateHomeScreen = true;
        // The claim request is sent from the delegate handed to AdsManager, not directly from this
        // method.
        AdsManager.instance.WatchVideoAds(delegate
            {
                ConnectionManager.instance.ClaimVideoAdsSlot("DummyTag", OnAdsClaimSlotSuccess, OnAdsClaimSlotError);
            }, "FreeSlot");
		ClosePopUp();
	}
    private void OnAdsClaimSlotSuccess(string res)
    {

        if (onBuy != null)
        {
            onBuy();
        }
    }
    private void OnAdsClaimSlotError(string err)
    {
        // Retry resends the same claim with the same handlers, so repeated failures come back
        // through this method; Close only dismisses the popup.
        ConnectionManager.instance.ShowPopUp(err, null, delegate
        {
            ConnectionManager.instance.ClaimVideoAdsSlot("DummyTag", OnAdsClaimSlotSuccess, OnAdsClaimSlotError);
        }
        , Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"), false);
    }
    private void OnBuyFailed(string res)
    {
        // Retry calls BuyWithCoin again, which resends the purchase and sets updateHomeScreen
        // again.
        ConnectionManager.instance.ShowPopUp(res, null,
            BuyWithCoin
            , Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"), false);
    }
    void OnBuySuccess(string res)
    {

        Quiz.GAV4LogEvent("SLOT", "UNLOCK_SLOT_BUY", string.Empty, Time.realtimeSinceStartup - Quiz.lastTime, true);

        Dictionary<string, object> response = Json.Deserialize(res) as Dictionary<string, object>;

                // A successful call can still carry an "error" object; its "message" is shown and
                // the method returns, so coins stay unchanged and onBuy does not run.
                if (response.ContainsKey("error"))
                {
                    ConnectionManager.instance.ShowPopUp((response["error"] as Dictionary<string, object>)["message"].ToString(), null,
                        ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"), null, null, false);
                    return;
                }
                else
                {
                    // The server's coin total replaces the local value; the price is not
                    // subtracted locally.
                    Quiz.instance.playerData.Coin = response.Field<int>("coin");
                }
			// Without a callback, the home screen is refreshed instead.
			if(onBuy != null)
			{
				onBuy();
			}
			else
				Quiz.instance.RefreshScreen(Quiz.instance.homeScreen);
    }

    void Update()
    {
        // With vMax the video button is always enabled; otherwise it follows Heyzap availability,
        // checked every frame.
        if (Config.USE_VMAX)
        {
            watchVideoButton.GetComponent<Button>().interactable = true;
        }
        else
            watchVideoButton.GetComponent<Button>().interactable = Heyzap.HZVideoAd.IsAvailable();
		// While Quiz.busy is set, Escape is ignored, but button interactivity is still updated
		// above.
		if (Quiz.busy) return;
		if (Input.GetKeyDown(KeyCode.Escape)) {
			ClosePopUp();
		}
	}
}
