/*
 * Settings screen that mirrors the sound and language choices between the UI and PlayerPrefs and
 * handles sign-out. OnPreEnterCamera restores the toggle sprites and label colours from
 * SoundManager and the stored "language" key, and ToggleLanguage and ToggleSound flip those same
 * values. Signing out goes through ConnectionManager, clears stored player data and returns to the
 * previous screen, as does the Escape key when Quiz is not busy.
 */
using UnityEngine;
using Facebook.Unity;
using MiniJSON;
using UnityEngine.UI;
using Lean;
using Utility;
using System;

[AddComponentMenu("Core/SettingScreen")]
public class SettingScreen : BaseScreen {

    [SerializeField]
    private Text version;

    [SerializeField]
    private Button SoundToggle;

    [SerializeField]
    private Button Indonesia;

    [SerializeField]
    private Button English;

    [SerializeField]
    private Button signOut;

    [Header("Toggle")]
    [SerializeField]
    private Sprite soundOnImg;
    [SerializeField]
    private Sprite soundOffImg;

    [SerializeField]
    private Text soundOnText;
    [SerializeField]
    private Text soundOffText;

    [SerializeField]
    private Sprite languageOnImg;
    [SerializeField]
    private Sprite languageOffImg;

    [SerializeField]
    private Text langID;
    [SerializeField]
    private Text langEN;


    static System.Action mn;

    public override void Initiate () {
        base.Initiate();
    }

    public override void OnPreEnterCamera () {
        base.OnPreEnterCamera();
        SoundToggle.gameObject.GetComponent<Image>().sprite = SoundManager.instance.muted ?soundOffImg:soundOnImg;
        // The selected option's label is white and the other one dark grey, 53/255 on each
        // channel.
        soundOnText.color = SoundManager.instance.muted ? new Color(53/255.0f,53/255.0f,53/255.0f) : Color.white;
        soundOffText.color = SoundManager.instance.muted ? Color.white : new Color(53/255.0f,53/255.0f,53/255.0f);

        // Only an exact "en" selects English; any other value, including the empty string
        // GetString returns for a missing key, falls back to Indonesian and stores "id", so
        // afterwards the key holds one of the two.
        if(PlayerPrefs.GetString("language") == "en"){
            Lean.LeanLocalization.Instance.SetLanguage("English");
            PlayerPrefs.SetString("language", "en");
            English.image.sprite = languageOnImg;
            Indonesia.image.sprite = languageOffImg;
            langEN.color = Color.white;
            langID.color = new Color(53/255.0f,53/255.0f,53/255.0f);
        } else {
            Lean.LeanLocalization.Instance.SetLanguage("Indonesia");
            PlayerPrefs.SetString("language", "id");
            Indonesia.image.sprite = languageOnImg;
            English.image.sprite = languageOffImg;
            langID.color = Color.white;
            langEN.color = new Color(53/255.0f,53/255.0f,53/255.0f);
        }

        // Sign-out is disabled while the player is a guest.
        signOut.interactable = !Quiz.instance.isGuest;
    }

    public override void OnLeaveCameraEnd () {
        base.OnLeaveCameraEnd();
    }

    public void ToggleLanguage(){
        // This tests for "id" rather than "en", so a missing key switches to Indonesian; once
        // OnPreEnterCamera has set the key, each call alternates between the two languages.
        if(PlayerPrefs.GetString("language") == "id"){
            Lean.LeanLocalization.Instance.SetLanguage("English");
            PlayerPrefs.SetString("language", "en");
            English.image.sprite = languageOnImg;
            Indonesia.image.sprite = languageOffImg;
            langEN.color = Color.white;
            langID.color = new Color(53/255.0f,53/255.0f,53/255.0f);
        } else {
            Lean.LeanLocalization.Instance.SetLanguage("Indonesia");
            PlayerPrefs.SetString("language", "id");
            Indonesia.image.sprite = languageOnImg;
            English.image.sprite = languageOffImg;
            langID.color = Color.white;
            langEN.color = new Color(53/255.0f,53/255.0f,53/255.0f);
        }
    }

    public void OpenURL(string url){
        Application.OpenURL(url);
    }

	public void FBLogOut() {
 		ConnectionManager.instance.SignOut(OnLogOut, OnLogOutError);
	}

    /// <summary>
    /// The popup's single Close button only dismisses the popup.
    /// </summary>
    void OnLogOutError(string err){
        ConnectionManager.instance.ShowPopUp(err, null, () => {
            ConnectionManager.instance.ClosePopUp();
        },LeanLocalization.GetTranslationText("CloseButton"));
    }

	/// <summary>
	/// Clears what belongs to the signed-out player: the ID, the cached player data, the stored
	/// keys for details, daily-login and store-list checks, and the prep screen cache. It also
	/// restores deviceID to realDeviceID before logging out of Facebook and returning to the
	/// previous screen.
	/// </summary>
	void OnLogOut(string res){
        Logger.Log ("SIGNED OUT");
        Quiz.GAV4LogEvent( "PLAYER", "LOGOUT", string.Empty );
        Quiz.instance.playerID = null;
        Utility.StringCache.Delete("playerData");
        PlayerPrefs.DeleteKey("LastPlayerDetail");
        PlayerPrefs.DeleteKey("LastGetDetails");
        PlayerPrefs.DeleteKey("nextDailyLoginCheck");
        PlayerPrefs.DeleteKey("nextStoreListCheck");

        ConnectionManager.instance.deviceID = ConnectionManager.instance.realDeviceID;
        Quiz.instance.prepScreen.ClearCache();
        Facebook.Unity.FB.LogOut();
        Close();
	}

	//LOAD PREV SCREEN
	public void Close(){
        Quiz.instance.GotoPrevScreen();
	}

	public void ToggleSound(){
		// Flips SoundManager.muted and stores 1 for sound on or 0 for off under "sound";
		// PlayerPrefs.Save writes it to disk at once instead of waiting for the application to
		// quit.
		if(SoundManager.instance.muted){
			SoundManager.instance.muted = false;
			PlayerPrefs.SetInt("sound", 1);
            PlayerPrefs.Save();
            SoundToggle.gameObject.GetComponent<Image>().sprite = soundOnImg;
            soundOnText.color = Color.white;
            soundOffText.color = new Color(53/255.0f,53/255.0f,53/255.0f);
		}else{
			SoundManager.instance.muted = true;
			PlayerPrefs.SetInt("sound", 0);
            PlayerPrefs.Save();
            SoundToggle.gameObject.GetComponent<Image>().sprite = soundOffImg;
            soundOnText.color = new Color(53/255.0f,53/255.0f,53/255.0f);
            soundOffText.color = Color.white;
		}
	}

	void Update(){
        // While Quiz.busy is set, the Escape key, which is also the Android back button, is
        // ignored.
        if(Quiz.busy) return;

        if(Input.GetKeyDown(KeyCode.Escape)){
            Close();
		}
	}

}
