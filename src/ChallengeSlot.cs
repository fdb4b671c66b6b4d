/*
 * Shows one incoming match challenge held as a JSON dictionary and lets the player accept it,
 * reject it or open the challenger's profile. Assigning challengeData redraws the names, the
 * language flag and both images, and Refresh caches the opponent ids the buttons use later.
 * Accepting copies the match fields into Quiz.instance before calling AcceptMatch, then moves to
 * the landing screen on success. Rejecting asks for confirmation first. Opening the profile chains
 * a detail request and a badge request, and the screen changes only after both succeed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using DG.Tweening;
using Data;

using Json = System.Collections.Generic.Dictionary<string, object>;
using Utility;

[AddComponentMenu("Slots/Challenge")]
public class ChallengeSlot : MonoBehaviour
{
    [SerializeField] private Image idIndicator;
    [SerializeField] private Text themNameField;
    [SerializeField] private Image rivalImage;
    [SerializeField] private Image categoryImage;
    [SerializeField] private Text categoryNameField;
    [SerializeField] private Button accept,reject;

    Json _challengeData;
    string themID,themFBID,matchID,imageUrl;

    [HideInInspector]
    public Json challengeData
    {
        get
        {
            return _challengeData;
        }
        set
        {
            _challengeData = value;
            // Assigning null leaves the previous challenge on screen.
            if (_challengeData != null)
            {
                Refresh();
            }
        }
    }

    // Use this for initialization
    void Start ()
    {
        accept.onClick.AddListener(() =>
        {
            // Taps are ignored while Quiz.busy is set.
            if (Quiz.busy) return;

            Quiz.instance.matchID = challengeData.Field<string>("match_id");
            Quiz.instance.myTurn = true;
            Quiz.instance.matchStatus = challengeData.Field<string>("match_status");
            Quiz.instance.lastMatchResult = challengeData.Field<Json>("match_result");
            Quiz.instance.round = 0;
            Quiz.instance.myLastScore = challengeData.Field<int>("match_player_score");
            Quiz.instance.rivalLastScore = challengeData.Field<int>("match_opponent_score");
            // The rival and category names come from the text fields that Refresh filled, so they
            // match what the player saw.
            Quiz.instance.rivalName = themNameField.text;
            Quiz.instance.rivalLevel = challengeData.Field<int>("match_opponent_level");
            Quiz.instance.playerLevel = challengeData.Field<int>("match_player_level");
            Quiz.instance.playerMatchPoint = -1;
            Quiz.instance.rivalMatchPoint = -1;
            Quiz.instance.selectedCategoryLanguage = challengeData.Field<string>("match_language");
            Quiz.instance.selectedCategoryCode = challengeData.Field<string>("match_category");
            Quiz.instance.selectedCategoryName = categoryNameField.text;
            Quiz.instance.matchID = challengeData.Field<string>("match_id");
            Quiz.instance.rivalFBID = themFBID;
            Quiz.instance.rivalID = themID;

            // Quiz state is written before the request and is not rolled back if the request
            // fails; ShowError only shows the message.
            ConnectionManager.instance.AcceptMatch(ChallengeAccepted, ShowError);
            SoundManager.instance.playSound(SoundManager.instance.accept);
        });

        reject.onClick.AddListener(() => {
            if (Quiz.busy) return;
            // The "no" choice closes the popup and the "yes" choice runs _GiveUp.
            ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("giveUpyesno"), null, ConnectionManager.instance.ClosePopUp, 
                Lean.LeanLocalization.GetTranslationText("no"), _GiveUp, Lean.LeanLocalization.GetTranslationText("yes"));
        });

        // Redraws on start as well; Refresh returns early while no data is set.
        Refresh();
    }

    public void OnPlayerProfile()
    {
        PlayerDetail();
    }

    private void PlayerDetail()
    {
        ConnectionManager.instance.GetOpponentDetail(OnPlayerDetailSuccess, OnPlayerDetailFail, themID);
    }

    private void OnPlayerDetailSuccess(string res)
    {
        PlayerData PD = new PlayerData(MiniJSON.Json.Deserialize(res) as Json);
        // The profile screen is filled here but only shown after the badges also load in
        // OnGetBadge.
        Quiz.instance.profileScreen.RefreshInfo(PD, false);

        ConnectionManager.instance.GetOpponentBadges(OnGetBadge, OnGetBadgeFail, themID);
    }

    private void OnPlayerDetailFail(string err)
    {
        ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("CannotOpenDetail"), null, PlayerDetail,
            Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"));
    }

    private void OnGetBadge(string res)
    {
        // Each entry of the "badges" array is wrapped in a Badge before the list goes to the
        // profile screen.
        var badges = (MiniJSON.Json.Deserialize(res) as Json).Field<List<object>>("badges")
                                                     .Select(data => new Badge(data as Json))
                                                     .ToList();

        Quiz.instance.profileScreen.RebuildFandomList(badges, false);
        Quiz.instance.ChangeScreen(Quiz.instance.profileScreen);
    }

    private void OnGetBadgeFail(string err)
    {
        // Retry repeats only the badge request, since the profile data is already shown.
        ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("CannotOpenDetail"), null, () => { ConnectionManager.instance.GetOpponentBadges(OnGetBadge, OnGetBadgeFail, themID); },
                       Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"));
    }

    private void _GiveUp()
    {
        // Only the match id is copied to Quiz before rejecting, unlike accepting, which copies the
        // full match state.
        Quiz.instance.matchID = challengeData.Field<string>("match_id");
        SoundManager.instance.playSound(SoundManager.instance.chickenOut);
        ConnectionManager.instance.RejectMatch(RefreshScreen, ShowError);
    }

    private void ChallengeAccepted(string res)
    {
        Quiz.updateHomeScreen = true;
        Quiz.instance.ChangeScreen(Quiz.instance.landingScreen);
    }

    private void Refresh()
    {
        if (challengeData == null) return;
        // These keys are read with the dictionary indexer, so a missing key throws
        // KeyNotFoundException and a null value throws on ToString.
        themID = challengeData["match_opponent"].ToString();
        themFBID = challengeData["match_opponent_fb"].ToString();
        themNameField.text = challengeData["match_opponent_name"].ToString();
        categoryNameField.text = challengeData["category_name"].ToString();
        imageUrl = challengeData["category_image"].ToString();
        idIndicator.gameObject.SetActive(challengeData.Field<string>("match_language") == "id");

        if (!string.IsNullOrEmpty(themFBID))
        {
            // The challenger's picture comes from the public Facebook Graph picture endpoint at 50
            // by 50. With no Facebook id, the previous picture stays.
            string url = "https://graph.facebook.com/{0}/picture?width=50&height=50".With(themFBID);
            rivalImage.enabled = false;

            // A spinner is reused if one already exists, and each image stays hidden until its
            // sprite arrives.
            if (rivalImage.GetComponentInChildren<Rotator>() == null)
                LoadingIndicator.Create(rivalImage.transform);
            else
                rivalImage.GetComponentInChildren<Rotator>().gameObject.SetActive(true);

            Utility.SpriteCache.GetSprite(url, sprite => {
                if (rivalImage.GetComponentInChildren<Rotator>() != null)
                    rivalImage.GetComponentInChildren<Rotator>().gameObject.SetActive(false);
                rivalImage.overrideSprite = sprite;
                rivalImage.enabled = true;
            });
        }

        if (!string.IsNullOrEmpty(imageUrl))
        {
            categoryImage.enabled = false;

            if (categoryImage.GetComponentInChildren<Rotator>() == null)
                LoadingIndicator.Create(categoryImage.transform);
            else
                categoryImage.GetComponentInChildren<Rotator>().gameObject.SetActive(true);

            Utility.SpriteCache.GetSprite(imageUrl, sprite => {
                if (categoryImage.GetComponentInChildren<Rotator>() != null)
                    categoryImage.GetComponentInChildren<Rotator>().gameObject.SetActive(false);
                categoryImage.overrideSprite = sprite;
                categoryImage.enabled = true;
            });
        }
    }

    private void RefreshScreen(string res)
    {
        // After a rejection, the home screen is flagged for update and redrawn in place.
        Quiz.updateHomeScreen = true;
        Quiz.instance.RefreshScreen(Quiz.instance.homeScreen);
    }

    private void ShowError(string res)
    {
        ConnectionManager.instance.ShowPopUp(res, null, ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"));
    }
}
