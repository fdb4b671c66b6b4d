/*
 * Drives the top navigation bar: back and settings buttons, plus coin and gem counters whose
 * parent buttons open the store. Initiate wires the listeners and zeroes the counters. RefreshInfo
 * redraws the counters from Quiz.instance.playerData, optionally fetching the totals from the
 * server first and writing them into the cached "playerData" JSON. GotoPrevScreen adds special
 * back rules for a few screens. OpenStore makes guests log in through FBHelper, then calls itself
 * again once login completes.
 */
using UnityEngine;
using UnityEngine.UI;
using Utility;
using System.Collections.Generic;
using MiniJSON;

public class NavBar : MonoBehaviour {
    public Text userCoin, userGems;
	public Button back, settings;

	/// <summary>
	/// Counters start at "0" until RefreshInfo fills them. Old listeners on the buttons are removed
	/// so a second call does not run their actions twice.
	/// </summary>
	public void Initiate () {
		back.onClick.RemoveAllListeners();
		back.onClick.AddListener(GotoPrevScreen);
		if (userCoin != null) 
            userCoin.text = "0";
        if (userGems != null)
            userGems.text = "0";
        // The coin counter's parent object is its tap target; each link of the chain is checked
        // before wiring it.
        if (userCoin != null &&
            userCoin.transform.parent != null &&
            userCoin.transform.parent.GetComponent<Button>() != null)
        {
            userCoin.transform.parent.GetComponent<Button>().onClick.RemoveAllListeners();
            userCoin.transform.parent.GetComponent<Button>().onClick.AddListener(OpenStore);
        }
        // Unity's object bool test is false when userGems is unassigned or destroyed; when set,
        // its parent is expected to carry a Button.
        if (userGems)
        {
            userGems.transform.parent.GetComponent<Button>().onClick.RemoveAllListeners();
            userGems.transform.parent.GetComponent<Button>().onClick.AddListener(OpenStore);
        }
		if (settings)
		{
			settings.onClick.RemoveAllListeners();
			settings.onClick.AddListener(OpenSettings);
		}
	}

	public void GotoPrevScreen(){
        if (Quiz.instance == null) return;
		// ShowAd runs on every back press, before any screen check, including the early returns
		// below.
		AdsManager.instance.ShowAd();
        // On the daily package screen with finished packages shown, back only hides that list and
        // stays on the screen.
        if (Quiz.instance.currScreen == Quiz.instance.dailyPackageScreen && Quiz.instance.dailyPackageScreen.isShowingFinishedPackage)
        {
            Quiz.instance.dailyPackageScreen.HideFinishedPackages(true);
            return;
        }
       
		// Leaving the store back to solo mode clears soloModeScreen.isNewMatch before the
		// navigation below.
		if (Quiz.instance.currScreen == Quiz.instance.storeScreen &&
            Quiz.instance.prevScreen == Quiz.instance.soloModeScreen)
        {
            Quiz.instance.soloModeScreen.isNewMatch = false;
        }

		// From home, back follows history only when the previous screen was the main menu;
		// otherwise it jumps to the main menu directly.
		if (Quiz.instance.currScreen == Quiz.instance.homeScreen) {
			if (Quiz.instance.prevScreen == Quiz.instance.mainMenu)
				Quiz.instance.GotoPrevScreen ();
			else
				Quiz.instance.ChangeScreen (Quiz.instance.mainMenu,true);
			return;
		}

        Quiz.instance.GotoPrevScreen();
    }

	public void OpenStore() {
        if (Quiz.instance == null || Quiz.instance.playerData == null) return;
        // The prompt's button closes it and logs in with OpenStore as the follow-up, so after
        // login this method runs again and opens the store, or prompts again if still a guest.
        if (Quiz.instance.isGuest)
        {
            ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("LoginPrompt"), null,
                delegate
                {
                    ConnectionManager.instance.ClosePopUp();
                    LoginFacebook(OpenStore);
                }
                , Lean.LeanLocalization.GetTranslationText("LoginButton"), null, null, true);
        }
        else if (Quiz.instance.currScreen != Quiz.instance.storeScreen)
			Quiz.instance.ChangeScreen(Quiz.instance.storeScreen);		
	}
	
	void OpenSettings() {
        if (Quiz.instance == null || Quiz.busy) return;
		Quiz.instance.ChangeScreen (Quiz.instance.settingScreen);
	}

    public void Refresh()
    {
        Quiz.instance.homeScreen.Refresh();
    }

    public void RefreshInfo(bool syncToServer = false, bool notify = true)
    {
        if (Quiz.instance == null || Quiz.instance.playerData == null) return;

        // With syncToServer, the counters change only when the GetPlayerCoins result arrives;
        // otherwise they update at once from local data.
        if (syncToServer)
        {
            ConnectionManager.instance.GetPlayerCoins((result) =>
            {
                var rst = Json.Deserialize(result) as Dictionary<string, object>;
                // The cached player JSON is patched in place so it matches the server; the
                // server's "gold" field maps to Gems. Nothing is patched when no cache exists.
                string str = StringCache.Load("playerData");
                if (!string.IsNullOrEmpty(str))
                {
                    var dic = Json.Deserialize(str) as Dictionary<string, object>;
                    dic["coin"] = rst.Field<int>("coin");
                    dic["gold"] = rst.Field<int>("gold");
                    
                    StringCache.Save("playerData", Json.Serialize(dic));
                }
                Quiz.instance.playerData.Coin = rst.Field<int>("coin");
                Quiz.instance.playerData.Gems = rst.Field<int>("gold");
                _RefreshInfo();
            }, null, notify, Misc.SuperFanAPI.CACHE_EXPIRE);
        }
        else
        {
            _RefreshInfo();
        }
    }

    private void _RefreshInfo()
    {
        Logger.Log("Curr Coin :" + Quiz.instance.playerData.Coin);
        if (userCoin)
            userCoin.text = "{0}".With(Quiz.instance.playerData.Coin);
        if (userGems)
            userGems.text = "{0}".With(Quiz.instance.playerData.Gems);
    }

	void LoginFacebook(System.Action toDoNext){
		// After-login action: the caller's action first, else the main menu refresh when the main
		// menu is current, else a local refresh of this bar.
		System.Action toDo = null;
		if (toDoNext != null)
			toDo = toDoNext;
		else if (Quiz.instance.currScreen == Quiz.instance.mainMenu)
			toDo = Quiz.instance.mainMenu.RefreshInfo;
		else
			toDo = () => RefreshInfo(false, true);
		// The callback is stored on FBHelper before login starts, so it is in place when login
		// finishes.
		Quiz.instance.GetComponent<FBHelper> ().onLoggedIn = toDo;
		Quiz.instance.GetComponent<FBHelper> ().LoginFacebook ();
	}
}
