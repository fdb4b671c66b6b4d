/*
 * Backs the temporary-slot offer: it shows the coin price and buys a slot with coins or after a
 * rewarded video. Both purchase routes end in OnBuy.
 */
using System.Collections.Generic;
using Lean;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu ("Slots/TempFreeSlot")]
public class TempFreeSlot : MonoBehaviour
{
    [SerializeField]
    private Text buyText;

    /// <summary>
    /// Does nothing until Quiz and the localization system exist. A missing translation is
    /// formatted as an empty string.
    /// </summary>
    public void Refresh()
    {
        if (Quiz.instance == null || LeanLocalization.GetInstance () == null)
        {
            return;
        }

        string text = LeanLocalization.GetTranslationText ("BuyWithCoins");
        buyText.text = (text ?? string.Empty).With (Quiz.instance.tempSlotPrice);
    }

    public void WatchVideo()
    {
        AdsManager.instance.WatchVideoAds(()=> {
            // Claims the slot only after the ad finishes. Success and failure share OnBuy.
            ConnectionManager.instance.ClaimVideoAdsSlot("DummyTag", OnBuy, OnBuy);
        },"FreeSlot");
    }

    public void BuyWithCoin()
    {
        ConnectionManager.instance.BuyTemporarySlot (OnBuy, OnBuy);
    }
    
    /// <summary>
    /// Shows the server's error.message in a popup. Otherwise it flags the home screen for an
    /// update and refreshes it.
    /// </summary>
    private void OnBuy(string res){
        Dictionary<string,object> result = Json.Deserialize(res) as Dictionary<string,object>;
        
        if(result.ContainsKey("error")){
            ConnectionManager.instance.ShowPopUp((result["error"] as Dictionary<string,object>)["message"].ToString(),null,ConnectionManager.instance.ClosePopUp,LeanLocalization.GetTranslationText ("CloseButton"));
        }else{
            Quiz.updateHomeScreen = true;
            Quiz.instance.RefreshScreen(Quiz.instance.homeScreen);
        }
    }
}
