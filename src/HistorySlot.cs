/*
 * Shows one past match in the history list. Assigning historyData, a parsed JSON object, runs
 * Refresh. Refresh works out whether the local player was the first player, reads names and scores
 * from the matching side's keys, turns on one result marker, replaces status with that marker's
 * label, and starts the rival and category image downloads. Clicking the slot copies these values
 * into Quiz.instance and opens the landing screen. OnPlayerProfile runs the same
 * detail-then-badges chain as DailyLeaderBoardSlot, but for the rival's id.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Utility;
using System.Linq;

[AddComponentMenu("Slots/HistorySlot")]
public class HistorySlot : MonoBehaviour
{
    // Editor
    [SerializeField]
    private Image p1Indicator;
    [SerializeField]
    private Image p1IndicatorIcon;
    [SerializeField]
    private Image idIndicator;
    [SerializeField]
    private Text themNameField;
    [SerializeField]
    private Text myScoreField;
    [SerializeField]
    private Text themScoreField;
    [SerializeField]
    private Image rivalImage;
    [SerializeField]
    private Image categoryImage;
    [SerializeField]
    private Text categoryNameField;

    [SerializeField]
    private GameObject win;
    [SerializeField]
    private GameObject lose;
    [SerializeField]
    private GameObject draw;
    [SerializeField]
    private GameObject chickenOut;
    [SerializeField]
    private GameObject wuzz;

    // internal State

    private Dictionary<string, object> _historyData;

    /// <summary>
    /// Parsed from the score labels in Refresh. They decide the result marker and are handed to
    /// Quiz on click.
    /// </summary>
    private int myLastScore;
    private int themLastScore;
    /// <summary>
    /// Starts as match_status from the data, then Refresh replaces it with the shown result:
    /// "chicken", "wuzz", "win", "lose" or "draw".
    /// </summary>
    private string status;

    /// <summary>
    /// The other player's Facebook id and player id, taken from the side opposite the local player.
    /// </summary>
    private string themFBID;
    private string themID;

    private string matchID;
    private string categoryCode;
    private string categoryImageUrl;

    [HideInInspector]
    public Dictionary<string, object> historyData
    {
        get
        {
            return _historyData;
        }
        set
        {
            _historyData = value;
            if (_historyData != null)
            {
                Refresh();
            }
        }
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(GoToLandingScreen);
    }

    void GoToLandingScreen()
    {
        // Reads historyData again at click time, so the dictionary must still be assigned.
        Quiz.instance.playerIs1P = historyData.Field<string>("match_1p") == Quiz.instance.playerID;

        Quiz.instance.lastMatchResult = historyData.Field<Dictionary<string, object>>("match_result");

        Quiz.instance.round = ROUND.EIGHT;
        Quiz.instance.myLastScore = myLastScore;
        Quiz.instance.rivalLastScore = themLastScore;
        Quiz.instance.rivalName = themNameField.text;
        Quiz.instance.matchID = matchID;
        Quiz.instance.rivalFBID = themFBID;
        Quiz.instance.rivalID = themID;

        var is1P = historyData.Field<string>("match_1p") == Quiz.instance.playerID;
        // Levels come from the raw data rather than from Refresh. When the local player is first,
        // rivalLevel is match_2p_level and playerLevel is match_1p_level.
        Quiz.instance.rivalLevel = historyData.Field<int>(is1P ? "match_2p_level" : "match_1p_level");
        Quiz.instance.playerLevel = historyData.Field<int>(is1P ? "match_1p_level" : "match_2p_level");

        Quiz.instance.playerMatchPoint = -1;
        Quiz.instance.rivalMatchPoint = -1;

        Quiz.instance.selectedCategoryCode = categoryCode;
        Quiz.instance.selectedCategoryLanguage = historyData.Field<string>("match_language");
        Quiz.instance.selectedCategoryName = categoryNameField.text;
        // This is the result label written by Refresh, not the raw match_status.
        Quiz.instance.matchStatus = status;

        Quiz.instance.ChangeScreen(Quiz.instance.landingScreen, true, false, false);
    }

    void ChangeActiveState(GameObject target, bool active)
    {
        // Skips SetActive when the object's own state already matches, even under an inactive
        // parent.
        if (target.activeSelf == active)
            return;

        target.SetActive(active);
    }

    public void OnPlayerProfile()
    {
        PlayerDetail();
    }

    void PlayerDetail()
    {
        // Uses themID, which only Refresh sets, so historyData must be assigned first.
        ConnectionManager.instance.GetOpponentDetail(OnPlayerDetailSuccess, OnPlayerDetailFail, themID);
    }

    void OnPlayerDetailSuccess(string res)
    {
        Data.PlayerData playerData = new Data.PlayerData(MiniJSON.Json.Deserialize(res) as System.Collections.Generic.Dictionary<string, object>);

        Quiz.instance.profileScreen.RefreshInfo(playerData,false);
        ConnectionManager.instance.GetOpponentBadges(OnGetBadge, OnGetBadgeFail, themID);
    }

    void OnPlayerDetailFail(string err)
    {
        ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("CannotOpenDetail"), null, () => PlayerDetail(), Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"));
    }

    void OnGetBadge(string res)
    {
        System.Collections.Generic.Dictionary<string, object> data = MiniJSON.Json.Deserialize(res) as System.Collections.Generic.Dictionary<string, object>;

        System.Collections.Generic.List<object> badges = data.Field<System.Collections.Generic.List<object>>("badges");

        System.Collections.Generic.List<Data.Badge> myBadges = new System.Collections.Generic.List<Data.Badge>(from badge in badges
                                                                                                                 select new Data.Badge(badge as System.Collections.Generic.Dictionary<string, object>));

        Quiz.instance.profileScreen.RebuildFandomList(myBadges, false);
        Quiz.instance.ChangeScreen(Quiz.instance.profileScreen,true,false,false);
    }

    void OnGetBadgeFail(string err)
    {
        // Retry repeats only the badge request, for the same rival.
        ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("CannotOpenDetail"), null, () => ConnectionManager.instance.GetOpponentBadges(OnGetBadge, OnGetBadgeFail, themID), Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"));
    }

    void Refresh()
    {
        // is1P is true when match_1p equals the local player's id. Every "my" and "their" key
        // below is chosen from it.
        var is1P = historyData.Field<string>("match_1p") == Quiz.instance.playerID;

        matchID = historyData.Field<string>("match_id");
        categoryNameField.text = historyData.Field<string>("category_name");
        categoryCode = historyData.Field<string>("match_category");

        categoryImageUrl = historyData.Field<string>("category_image");

        status = historyData.Field<string>("match_status");

        myScoreField.text = historyData.Field<string>(is1P ? "match_1p_score" : "match_2p_score");
        themNameField.text = historyData.Field<string>(is1P ? "match_2p_name" : "match_1p_name");
        themScoreField.text = historyData.Field<string>(is1P ? "match_2p_score" : "match_1p_score");

        themFBID = historyData.Field<string>(is1P ? "match_2p_facebook" : "match_1p_facebook");
        themID = historyData.Field<string>(is1P ? "match_2p" : "match_1p");

        // Both score labels must hold integer text because int.Parse reads them back. For example,
        // "7" and "5" give myLastScore 7 and themLastScore 5.
        myLastScore = int.Parse(myScoreField.text);
        themLastScore = int.Parse(themScoreField.text);

        p1Indicator.gameObject.SetActive(is1P);
        p1IndicatorIcon.gameObject.SetActive(is1P);
        idIndicator.gameObject.SetActive(historyData.Field<string>("match_language") == "id");

        // All five markers are cleared first so a reused slot keeps no marker from earlier data.
        // Each case below then turns on exactly one.
        ChangeActiveState(win, false);
        ChangeActiveState(lose, false);
        ChangeActiveState(draw, false);
        ChangeActiveState(chickenOut, false);
        ChangeActiveState(wuzz, false);

        switch (status)
        {
            // A rejected match shows chickenOut for the first player and wuzz for the second.
            case "reject":
                ChangeActiveState(chickenOut, is1P);
                ChangeActiveState(wuzz, !is1P);
                status = chickenOut.activeSelf ? "chicken" : "wuzz";
                break;
            case "giveup":
            case "expired":
                // With match_turn 1 and the local player first, both sides of == are true, so
                // isChickenOut is false and wuzz shows. With match_turn 2, the same player gets
                // chickenOut. A second player always gets the opposite.
                var isChickenOut = !(is1P == (historyData.Field<int>("match_turn") == 1));
                ChangeActiveState(chickenOut, isChickenOut);
                ChangeActiveState(wuzz, !isChickenOut);
                status = chickenOut.activeSelf ? "chicken" : "wuzz";
                break;
            default:
                // With 7 against 5, win turns on; 5 against 7 turns on lose; equal scores turn on
                // draw. status then follows whichever marker is active.
                ChangeActiveState(win, myLastScore > themLastScore);
                ChangeActiveState(lose, myLastScore < themLastScore);
                ChangeActiveState(draw, myLastScore == themLastScore);
                if (win.activeSelf)
                {
                    status = "win";
                }
                else if (lose.activeSelf)
                {
                    status = "lose";
                }
                else if (draw.activeSelf)
                {
                    status = "draw";
                }
                break;
        }

        // Only an active Rotator child is found here. When none is active, LoadingIndicator.Create
        // is called on the image's transform.
        rivalImage.enabled = false;

        if (rivalImage.GetComponentInChildren<Rotator>() == null)
        {
            LoadingIndicator.Create(rivalImage.transform);
        }
        else
        {
            rivalImage.GetComponentInChildren<Rotator>().gameObject.SetActive(true);
        }

        // With no rival Facebook id, no download starts and the image stays disabled.
        if (!string.IsNullOrEmpty(themFBID))
        {
            string imgLink = "https://graph.facebook.com/{0}/picture?width=50&height=50".With(themFBID);
            SpriteCache.GetSprite(imgLink, (sprite) =>
            {
                if (rivalImage.GetComponentInChildren<Rotator>() != null)
                {
                    rivalImage.GetComponentInChildren<Rotator>().gameObject.SetActive(false);
                }

                rivalImage.overrideSprite = sprite;
                rivalImage.enabled = true;
            }, false);
        }

        // The category image follows the same steps of hiding, showing the indicator and
        // downloading, using the category_image URL.
        categoryImage.enabled = false;

        if (categoryImage.GetComponentInChildren<Rotator>() == null)
        {
            LoadingIndicator.Create(categoryImage.transform);
        }
        else
        {
            categoryImage.GetComponentInChildren<Rotator>().gameObject.SetActive(true);
        }

        if (!string.IsNullOrEmpty(categoryImageUrl))
        {
            SpriteCache.GetSprite(categoryImageUrl, (sprite) =>
            {
                if (categoryImage.GetComponentInChildren<Rotator>() != null)
                {
                    categoryImage.GetComponentInChildren<Rotator>().gameObject.SetActive(false);
                }

                categoryImage.overrideSprite = sprite;
                categoryImage.enabled = true;
            }, false);
        }
    }
}
