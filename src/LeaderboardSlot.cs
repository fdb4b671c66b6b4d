/*
 * A leaderboard row is filled either from a personal entry (one player) or an area entry (a region
 * or country). Property setters push each value straight into the UI, and the code setter hides
 * the battle button on the local player's own row. Tapping a profile fetches opponent details and
 * then badges, one after the other, and opens the profile screen only once both succeed; each
 * failure offers a retry. Start wires the battle button, which warns when slots are full or the
 * opponent was last active three or more days ago, and StartBattle copies the row into Quiz before
 * creating a match.
 */
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using Data;
using Utility;
using Lean;

public class LeaderBoardSlot : MonoBehaviour
{
    [SerializeField]
    private Text Name;
    [SerializeField]
    private Image image;
    [SerializeField]
    private Text Rank;
    [SerializeField]
    private Text Score;
    [SerializeField]
    private Text Region;
    [SerializeField]
    private Text Level;
    [SerializeField]
    private Text LastLogin;
    [SerializeField]
    private Button battle;
    [SerializeField]
    private Image maleIcon;
    [SerializeField]
    private Image femaleIcon;
    [Header("Frame")]
    [SerializeField]
    private Image playerFrame;
    [SerializeField]
    private Sprite enemyFrameImg;
    [SerializeField]
    private Sprite playerFrameImg;

    private string _imgLink;
    private string _code;

    public bool isRegional = false;

    /// <summary>
    /// Time since this player's last update, set by the personal FillWith. The battle handler in
    /// Start checks it; area rows keep the default zero, so they never trigger the warning.
    /// </summary>
    [HideInInspector]
    public TimeSpan playerlastUpdate;

    [HideInInspector]
    public string code {
        get { return _code; }
        set {
            _code = value;
            if (battle != null)
                battle.gameObject.SetActive(Quiz.instance.playerID != value);
        }
    }

    [HideInInspector]
    public string gender {
        set {
            if (maleIcon != null)
                maleIcon.gameObject.SetActive(value == "male");
            if (femaleIcon != null)
                femaleIcon.gameObject.SetActive(value == "female");
        }
    }

    [HideInInspector]
    public string imageLink {
        get { return _imgLink; }
        set {
            if (string.IsNullOrEmpty(value))
            {
                image.transform.parent.parent.gameObject.SetActive(false);
                return;
            }
            image.transform.parent.parent.gameObject.SetActive(true);

            _imgLink = value;
			// The image stays hidden while it downloads, and the spinner shows in its place.
			image.enabled = false;
            if (image.GetComponentInChildren<Rotator>(true) == null) {
            	LoadingIndicator.Create(image.transform);
            } else {
            	image.GetComponentInChildren<Rotator>(true).gameObject.SetActive(true);
            }

			var url = "https://graph.facebook.com/{0}/picture?width=50&height=50".With(_imgLink);

            SpriteCache.GetSprite(url, (sprite) =>
            {
                // A download for a link the row no longer shows is dropped.
                if (_imgLink != value)
                    return;
                image.enabled = true;
                image.overrideSprite = sprite;
                if (image.GetComponentInChildren<Rotator>() != null) {
	            	image.GetComponentInChildren<Rotator>().gameObject.SetActive(false);
	            }
            }, false);
        }
    }

    [HideInInspector]
    public string nameInBoard {
        get { return Name.text; }
        set { Name.text = value; }
    }

    [HideInInspector]
    public string score {
        get { return Score.text; }
        set { Score.text = value; }
    }

    [HideInInspector]
    public string region {
        get { return Region.text; }
        set { Region.text = value; Region.gameObject.SetActive(!string.IsNullOrEmpty(value)); }
    }

    [HideInInspector]
    public string rank {
        get { return Rank.text; }
        set { Rank.text = value; }
    }

    [HideInInspector]
    public string level {
        // The getter strips the "LVL " prefix that the setter adds: setting "7" shows "LVL 7", and
        // reading it back gives "7". Returns null when there is no Level text.
        get { return Level != null ? Level.text.Replace("LVL ", string.Empty) : null; }
        set {
            if (Level != null)
                Level.text = "LVL {0}".With(value); 
        }
    }

    /// <summary>
    /// isLocal chooses the entry's region name over its country name.
    /// </summary>
    public void FillWith(Leaderboard.PersonalBoard.Entry data, bool isLocal)
    {
        nameInBoard = data.Name;
        code = data.PlayerId;
        region = isLocal ? data.Region.Name : data.Country.Name;
        imageLink = data.FacebookId;
        rank = data.Rank.ToString();
        score = data.Points.ToString();
        level = data.Level.ToString();
        this.gender = data.Gender.ToGenderString();

        // Highlight my own name in board
        Color color = this.GetComponent<Image>().color;
        // Only the local player's own row gets an opaque background; every other row's background
        // is fully transparent.
        color.a = (data.PlayerId == Quiz.instance.playerID) ? 1.0f : 0f;
        this.GetComponent<Image>().color = color;

        // change character frame
        playerFrame.sprite = (data.PlayerId == Quiz.instance.playerID) ? playerFrameImg : enemyFrameImg;

        DateTime lastUpdatedTime;
        DateTime now = DateTime.UtcNow;
        TimeSpan dateDiff = new TimeSpan();
        
        //convert last login to date format and then get the time diff
        DateTime.TryParse(data.PlayerLastUpdate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out lastUpdatedTime); //2015-06-10T01:53:34Z //2015-06-10T05:33:47.107Z
        dateDiff = now - lastUpdatedTime;

        playerlastUpdate = dateDiff;

        // The local player's own row always shows the one-second text, whatever the timestamp
        // says.
        if (this.code == Quiz.instance.playerID)
        {
            LastLogin.text = LeanLocalization.GetTranslationText("SecondLogin").With("1");
        }
        else
        {
            // The text uses the largest non-zero unit. For example, 2h 15m gives HoursLogin "2",
            // 1h 40m gives HourLogin, and 45s gives SecondsLogin "45". Zero or one second, and any
            // timestamp less than a day in the future (negative parts), all end up as SecondLogin.
            if (dateDiff.Days == 0)//today = hours/minutes ago
            {
                if (dateDiff.Hours > 0)//ex 3 hours ago
                {
                    Logger.Log(data.Name + " - " + dateDiff.Hours + " hour(s) ago");
                    if (dateDiff.Hours > 1)
                    {
                        LastLogin.text = LeanLocalization.GetTranslationText("HoursLogin").With(dateDiff.Hours.ToString());
                    }
                    else
                    {
                        LastLogin.text = LeanLocalization.GetTranslationText("HourLogin").With("1");
                    }
                }
                else//ex 3 minutes ago
                {
                    if (dateDiff.Minutes > 0)
                    {
                        Logger.Log(data.Name + " - " + dateDiff.Minutes + " minute(s) ago");
                        if (dateDiff.Minutes > 1)
                        {
                            LastLogin.text = LeanLocalization.GetTranslationText("MinutesLogin").With(dateDiff.Minutes.ToString());
                        }
                        else
                        {
                            LastLogin.text = LeanLocalization.GetTranslationText("MinuteLogin").With("1");
                        }
                    }
                    else//less than minutes = seconds ago
                    {
                        if (dateDiff.Seconds > 1)
                        {
                            Logger.Log(data.Name + " - " + dateDiff.Seconds + " seconds ago");
                            LastLogin.text = LeanLocalization.GetTranslationText("SecondsLogin").With(dateDiff.Seconds.ToString());
                        }
                        else
                        {
                            Logger.Log(data.Name + " 1 second ago");
                            LastLogin.text = LeanLocalization.GetTranslationText("SecondLogin").With("1");
                        }
                    }
                }
            }
            else//a day or more = day(s) ago
            {
                Logger.Log(data.Name + " - " + dateDiff.Days + " day(s) ago");
                if (dateDiff.Days > 1)
                {
                    LastLogin.text = LeanLocalization.GetTranslationText("DaysLogin").With(dateDiff.Days.ToString());
                }
                else
                {
                    LastLogin.text = LeanLocalization.GetTranslationText("DayLogin").With("1");
                }
            }
        }
    }

    /// <summary>
    /// Area rows get no avatar and no region. Level, gender and last login are not touched, so they
    /// keep whatever a previous fill set.
    /// </summary>
    public void FillWith(Leaderboard.AreaBoard.Entry data, bool isLocal)
    {
        nameInBoard = data.Area.Name;
        code = data.Area.Code;
        region = string.Empty;
        imageLink = string.Empty;
        rank = data.Rank.ToString();
        score = data.Points.ToString();

        // Highlight my own name in board
        Color color = this.GetComponent<Image>().color;
        if (isLocal)
        {
            // 80/255 (about 0.31 alpha) gives a translucent highlight when the area is the
            // player's region (local board) or country.
            color.a = (data.Area.Code == Quiz.instance.playerData.Region.Code) ? 80.0f / 255.0f : 0f;
        }
        else
        {
            color.a = (data.Area.Code == Quiz.instance.playerData.Country.Code) ? 80.0f / 255.0f : 0f;
        }
        this.GetComponent<Image>().color = color;
    }

    public void OnPlayerProfile()
    {
        PlayerDetail();
    }

    private void PlayerDetail()
    {
        ConnectionManager.instance.GetOpponentDetail(OnPlayerDetailSuccess, OnPlayerDetailFail, code);
    }

    private void OnPlayerDetailSuccess(string res)
    {
        // The badge request starts only after the details load, and the screen changes only in
        // OnGetBadge.
        var playerData = new PlayerData(Json.Deserialize(res) as Dictionary<string, object>);

        Quiz.instance.profileScreen.RefreshInfo(playerData, false);
        ConnectionManager.instance.GetOpponentBadges(OnGetBadge, OnGetBadgeFail, code);
    }

    private void OnPlayerDetailFail(string err)
    {
        // Retry reruns PlayerDetail, starting again from the detail request.
        ConnectionManager.instance.ShowPopUp(
            LeanLocalization.GetTranslationText("CannotOpenDetail"), null,
            PlayerDetail, LeanLocalization.GetTranslationText("RetryButton"),
            ConnectionManager.instance.ClosePopUp, LeanLocalization.GetTranslationText("CloseButton"), false);
    }

    private void OnGetBadge(string res)
    {
        // Each element of the "badges" array becomes a Badge.
        var badges = (Json.Deserialize(res) as Dictionary<string, object>).Field<List<object>>("badges").Select((data) => new Badge(data as Dictionary<string, object>)).ToList();

        Quiz.instance.profileScreen.RebuildFandomList(badges, false);
        Quiz.instance.ChangeScreen(Quiz.instance.profileScreen, true, false, false);
    }

    private void OnGetBadgeFail(string err)
    {
        // Retry repeats the badge request for the same player.
        ConnectionManager.instance.ShowPopUp(LeanLocalization.GetTranslationText("CannotOpenDetail"), null, () => ConnectionManager.instance.GetOpponentBadges(OnGetBadge, OnGetBadgeFail, code),
                    LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp,
                    LeanLocalization.GetTranslationText("CloseButton"), false);
    }

    void Start()
    {
        // The listener is added once; rows without a battle button skip it.
        if (battle != null)
        {
            battle.onClick.AddListener(() =>
            {
                if (Quiz.isSlotFull)
                {
                    // StartBattle is passed to the popup instead of being run right away.
                    Quiz.instance.ShowPopUp(LeanLocalization.GetTranslationText("Slotisfull"), StartBattle);
                }
                else
                {
                    //Cek last update player yg mau di Challenge
                    if (playerlastUpdate.Days >= 3)
                    {
                        var stringreturn = LeanLocalization.GetTranslationText("ChallengeWarning");
                        ConnectionManager.instance.ShowPopUp(stringreturn, null, () =>
                        {
                            StartBattle();
                        }, 
                        LeanLocalization.GetTranslationText("ChallengeAnywayButton"), 
                        () =>
                        {
                            ConnectionManager.instance.ClosePopUp();
                        }, LeanLocalization.GetTranslationText("ChallengeCancelButton"), false);
                    } else {
                    	StartBattle();
                    }
                }
            });
        }
    }

    /// <summary>
    /// StartBattle reads the properties set by FillWith, so it has to come after a fill. rivalFBID
    /// gets the last non-empty image link.
    /// </summary>
    private void StartBattle()
    {
        //set rival name
        Quiz.instance.rivalName = nameInBoard;

        //set rival id
        Quiz.instance.rivalID = code;

        Quiz.instance.rivalFBID = _imgLink;

        //create match
        Quiz.instance.prepScreen.CreateMatch(false);
    }
}
