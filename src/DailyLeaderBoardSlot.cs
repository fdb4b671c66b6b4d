/*
 * Shows one leaderboard row, filled from either a player entry or an area entry through the two
 * FillWith overloads, whose property setters write the labels and switch child objects on or off.
 * Ids are compared with Quiz.instance to highlight the local player's row, or the player's own
 * region or country, with a larger score font and an opaque background, and to hide the battle
 * button on the player's own row. The profile action chains two requests, player detail and then
 * badges, before it opens the profile screen. A failure at either step shows a popup whose retry
 * repeats only that step. The battle button, wired in Start, copies this row's name, code and
 * image link into Quiz.instance as the rival and then creates a match.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Utility;
using Data;

public class DailyLeaderBoardSlot : MonoBehaviour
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
    private Button battle;
    [SerializeField]
    private Image maleIcon;
    [SerializeField]
    private Image femaleIcon;

    public bool isRegional;

    /// <summary>
    /// Holds the last non-empty value given to imageLink. It lets sprite callbacks for an older
    /// link be dropped, and StartBattle reads it as the rival's Facebook id. Assigning an empty
    /// link leaves it unchanged.
    /// </summary>
    private string _imgLink;
    private string _code;

    /// <summary>
    /// Setting the code also shows the battle button only when the code differs from the local
    /// player's id. Quiz.instance must exist whenever the battle button is assigned.
    /// </summary>
    [HideInInspector]
    public string code { get { return _code; } set { _code = value; if (battle != null) { battle.gameObject.SetActive(Quiz.instance.playerID != value); } } }

    /// <summary>
    /// Write-only. The male icon shows only for "male" and the female icon only for "female", so
    /// any other value, null included, hides both.
    /// </summary>
    [HideInInspector]
    public string gender { set { if (maleIcon != null) maleIcon.gameObject.SetActive(value == "male"); if (femaleIcon != null) femaleIcon.gameObject.SetActive(value == "female"); } }

    [HideInInspector]
    public string imageLink
    {
        get
        {
            return _imgLink;
        }
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                (image.transform.parent.parent).gameObject.SetActive(false);
            }

            else
            {
                (image.transform.parent.parent).gameObject.SetActive(true);
                image.enabled = false;
                _imgLink = value;
                // The stored value is a Facebook id, formatted into a Graph picture request for a
                // 50 by 50 pixel image. FillWith passes data.FacebookId here.
                string url = "https://graph.facebook.com/{0}/picture?width=50&height=50".With(_imgLink);
                if (image.GetComponentInChildren<Rotator>(true) == null)
                {
                    LoadingIndicator.Create(image.transform);
                }
                else
                {
                    image.GetComponentInChildren<Rotator>(true).gameObject.SetActive(true);
                }

                // The callback runs whenever the sprite arrives, possibly after the row was
                // refilled with another player; a download for a link the row no longer shows is
                // dropped.
                SpriteCache.GetSprite(url, (sprite) =>
                {
                    if (_imgLink != value)
                        return;

                    // Without the includeInactive flag, only an active Rotator is found, which
                    // normally is the one reactivated above.
                    if (image.GetComponentInChildren<Rotator>() != null)
                    {
                        image.GetComponentInChildren<Rotator>().gameObject.SetActive(false);
                    }

                    image.overrideSprite = sprite;
                    image.enabled = true;
                }, false);
            }
        }
    }

    [HideInInspector]
    public string nameInBoard
    {
        get
        {
            // The getter reads the label itself, so StartBattle's rival name is whatever text the
            // row shows.
            return Name.text;
        }
        set
        {
            Name.text = value;
        }
    }
    [HideInInspector]
    public string score
    {
        get
        {
            return Score.text;
        }
        set
        {
            Score.text = value;
        }
    }
    [HideInInspector]
    public string region
    {
        get
        {
            return Region.text;
        }
        set
        {
            Region.text = value;
            // An empty or null region hides the label; the area overload relies on this to hide
            // it.
            Region.gameObject.SetActive(!string.IsNullOrEmpty(value));
        }
    }
    [HideInInspector]
    public string rank
    {
        get
        {
            return Rank.text;
        }
        set
        {
            Rank.text = value;
        }
    }
    [HideInInspector]
    public string level
    {
        get
        {
            // Strips the "LVL " prefix that the setter adds, so the text "LVL 7" returns "7".
            // Without a Level label, the getter returns null and the setter does nothing.
            return Level != null ? Level.text.Replace("LVL ", string.Empty) : null;
        }
        set
        {
            if (Level != null)
                Level.text = "LVL {0}".With(value);
        }
    }

    /// <summary>
    /// Fills the row from a player entry. With isLocal set, the label shows the entry's region
    /// name, otherwise its country name. The local player's own row gets score font size 48 and a
    /// fully opaque background; every other row gets 32 and alpha 0. The slot must carry its own
    /// Image component.
    /// </summary>
    public void FillWith(DailyLeaderboard.DailyPersonalBoard.Entry data, bool isLocal)
    {
        nameInBoard = data.Name;
        code = data.PlayerId;
        region = isLocal ? data.Region.Name : data.Country.Name;
        imageLink = data.FacebookId;
        rank = data.Rank.ToString();
        score = data.Points.ToString();
        level = data.Level.ToString();
        gender = data.Gender.ToGenderString();
        Score.fontSize = data.PlayerId == Quiz.instance.playerID ? 48 : 32;
        // Only the alpha channel changes; the background's RGB stays as set on the prefab.
        Color temp = GetComponent<Image>().color;
        temp.a = data.PlayerId == Quiz.instance.playerID ? 1 : 0;
        GetComponent<Image>().color = temp;
    }

    /// <summary>
    /// Fills the row from an area entry. Name and code come from the area, and region and image are
    /// set to empty, which hides both. Level and gender are left as they were.
    /// </summary>
    public void FillWith(Leaderboard.AreaBoard.Entry data, bool isLocal)
    {
        nameInBoard = data.Area.Name;
        code = data.Area.Code;
        region = string.Empty;
        imageLink = string.Empty;
        rank = data.Rank.ToString();
        score = data.Points.ToString();
        Color temp = GetComponent<Image>().color;
        // isLocal picks the comparison: the player's region code for local boards, the country
        // code otherwise. A matching row gets the same 48/opaque highlight as the player's own
        // row.
        if (isLocal)
        {
            Score.fontSize = data.Area.Code == Quiz.instance.playerData.Region.Code ? 48 : 32;
            temp.a = data.Area.Code == Quiz.instance.playerData.Region.Code ? 1 : 0;
        }
        else
        {
            Score.fontSize = data.Area.Code == Quiz.instance.playerData.Country.Code ? 48 : 32;
            temp.a = data.Area.Code == Quiz.instance.playerData.Country.Code ? 1 : 0;
        }
        GetComponent<Image>().color = temp;
    }

    /// <summary>
    /// Entry point for the profile action. It starts the detail-then-badges chain for this row's
    /// code.
    /// </summary>
    public void OnPlayerProfile()
    {
        PlayerDetail();
    }

    void PlayerDetail()
    {
        ConnectionManager.instance.GetOpponentDetail(OnPlayerDetailSuccess, OnPlayerDetailFail, code);
    }

    void OnPlayerDetailSuccess(string res)
    {
        // The response must parse as a JSON object. The profile is refreshed first, and the screen
        // change waits for the badge step.
        Data.PlayerData playerData = new Data.PlayerData(MiniJSON.Json.Deserialize(res) as System.Collections.Generic.Dictionary<string, object>);

        Quiz.instance.profileScreen.RefreshInfo(playerData, false);
        ConnectionManager.instance.GetOpponentBadges(OnGetBadge, OnGetBadgeFail, code);
    }

    void OnPlayerDetailFail(string err)
    {
        // Retry calls PlayerDetail again, which reads code at that moment rather than when the
        // request failed.
        ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("CannotOpenDetail"), null, () => PlayerDetail(), Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"));
    }

    /// <summary>
    /// Reads the "badges" array and turns each element into a Badge. It then rebuilds the profile's
    /// fandom list and only then switches to the profile screen, so the switch happens only after
    /// both requests succeed.
    /// </summary>
    void OnGetBadge(string res)
    {
        System.Collections.Generic.Dictionary<string,object> data = MiniJSON.Json.Deserialize(res) as System.Collections.Generic.Dictionary<string, object>;

        System.Collections.Generic.List<object> badges = data.Field<System.Collections.Generic.List<object>>("badges");

        System.Collections.Generic.List<Badge> myBadges = new System.Collections.Generic.List<Badge>(from badge in badges
                                                                                                      select new Badge(badge as System.Collections.Generic.Dictionary<string, object>));

        Quiz.instance.profileScreen.RebuildFandomList(myBadges, false);
        Quiz.instance.ChangeScreen(Quiz.instance.profileScreen, true, false, false);
    }

    void OnGetBadgeFail(string err)
    {
        // Retry repeats the badge request for the same player.
        ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("CannotOpenDetail"), null, () => ConnectionManager.instance.GetOpponentBadges(OnGetBadge, OnGetBadgeFail, code), Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"));
    }

    /// <summary>
    /// The listener is added once in Start. Rows without a battle button skip it.
    /// </summary>
    void Start()
    {
        if (battle != null)
        {
            battle.onClick.AddListener(() =>
            {
                // When Quiz.isSlotFull is true, the battle starts only through the popup's
                // callback instead of at once.
                if (Quiz.isSlotFull)
                {
                    Quiz.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("Slotisfull"), () => StartBattle());
                }

                else
                    StartBattle();

            });
        }
    }

    /// <summary>
    /// The rival fields are written before CreateMatch, which is called last. rivalFBID is the last
    /// non-empty image link this row received.
    /// </summary>
    void StartBattle()
    {
        Quiz.instance.rivalName = nameInBoard;
        Quiz.instance.rivalID = code;
        Quiz.instance.rivalFBID = _imgLink;
        Quiz.instance.prepScreen.CreateMatch();
    }
}
