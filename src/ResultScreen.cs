/*
 * Shows the outcome of a quiz match and, when the match was just played, sends the player's
 * answers to the server first. OnPreloadScreen decides whether to submit, SubmitAnswer retries
 * through a popup until the server answers, and OnSubmitSuccess stores the parsed result, badges
 * and status on the shared Quiz instance. OnPreEnterCamera fills one feedback slot per question by
 * pairing Quiz.instance.questions and answersToSubmit by index. Continue optionally sends like or
 * dislike feedback, clears the question list and returns to the landing screen.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Utility;
using Facebook.Unity;
using MiniJSON;
using Lean;
using DG.Tweening;

[AddComponentMenu("Core/ResultScreen")]
public class ResultScreen :BaseScreen {

    /// <summary>
    /// When non-empty, OnSubmitSuccess parses this text instead of the server response.
    /// </summary>
    [SerializeField]
    private string overrideResult;

    [SerializeField]
    private Text scoreText;

    [SerializeField]
	private Image playerImage;

    [SerializeField]
    private Image rivalImage;


    [SerializeField]
    private Text playerName;

    [SerializeField]
    private Text rivalName;

    [SerializeField]
    private GameObject loginButton;

    /// <summary>
    /// Its length sets how many entries of questions and answersToSubmit are read, so both lists
    /// need at least that many items.
    /// </summary>
    [SerializeField]
    private FeedbackSlot[] feedbackSlots;

    private int i;

    /// <summary>
    /// True when the screen was opened from the landing screen, so an earlier result is reviewed
    /// instead of a new one submitted; it enables the like and dislike buttons and the feedback
    /// sending in Continue.
    /// </summary>
    private bool isFromLanding;

    private static readonly Color WRONG_ANSWER = new Color(238/255.0f, 88/255.0f, 88/255.0f);
    private static readonly Color RIGHT_ANSWER = new Color(150/255.0f, 197/255.0f, 83/255.0f);

    public override void OnPreEnterCamera(){
        base.OnPreEnterCamera();

        if( Quiz.instance == null || Quiz.instance.playerData == null ){
            return;
        }

        isFromLanding = Quiz.instance.prevScreen == Quiz.instance.landingScreen;

        string url = "https://graph.facebook.com/{0}/picture?width=50&height=50";

        SpriteCache.GetSprite( url.With(Quiz.instance.rivalFBID), (Sprite sprite) => {
            rivalImage.overrideSprite = sprite;
        });

        SpriteCache.GetSprite( url.With(Quiz.instance.playerFBID), (Sprite sprite) => {
            playerImage.overrideSprite = sprite;
        });

        rivalName.text = Quiz.instance.rivalName;
        playerName.text = Quiz.instance.playerData.Name;

        int totalScore = 0;

        for( i = 0 ; i < feedbackSlots.Length ; i++ ){
            Dictionary<string,object> question = Quiz.instance.questions[i] as Dictionary<string,object>;
            Dictionary<string,object> submit = Quiz.instance.answersToSubmit[i] as Dictionary<string,object>;
            FeedbackSlot slot = feedbackSlots[i];
            Dictionary<string,object> options = question.Field<Dictionary<string,object>>("quest_options");
            // The correct answer is a code that is used as a key into the options dictionary to
            // get the answer text shown.
            string rightAnswerCode = question.Field<string>("quest_answer");
            slot.questionText.text = question.Field<string>("quest_text");
            slot.answerText.text = options.Field<string>(rightAnswerCode);//rightanswer
            slot.timeText.text = submit.Field<string>("timeLeft");//time
            slot.scoreText.text = submit.Field<string>("score");//score
            slot.yourAnswerText.text = submit.Field<string>("result");//submited result
            // Only the value "red" marks the answer wrong; any other value, including a missing
            // one, gets the right-answer colour.
            slot.yourAnswerText.color = submit.Field<string>("color") == "red" ? WRONG_ANSWER : RIGHT_ANSWER;
            slot.dislikeButton.gameObject.SetActive( isFromLanding );
            slot.likeButton.gameObject.SetActive( isFromLanding );
            totalScore += int.Parse(slot.scoreText.text);

            // These two lines run for every slot, so the visibility left in place comes from the
            // last slot: when reviewing from the landing screen only the panel matching that
            // submission's id is shown, otherwise both are.
            rivalName.transform.parent.parent.gameObject.SetActive(!isFromLanding || submit.Field<string>("id") != Quiz.instance.playerID);
            playerName.transform.parent.parent.gameObject.SetActive(!isFromLanding || submit.Field<string>("id") == Quiz.instance.playerID);

            // The option texts are already copied into the slot, so the option dictionary inside
            // the shared question data is emptied.
            if( options != null ){
                options.Clear();
            }
        }

        Quiz.updateHomeScreen = true;

        // The score shown follows whichever name panel ended up active: the player's last score if
        // the player panel is visible, the rival's otherwise.
        scoreText.text = playerName.gameObject.activeInHierarchy ? Quiz.instance.myLastScore.ToString() : Quiz.instance.rivalLastScore.ToString();

        Quiz.lastTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Resets Quiz.lastTime before each attempt so the load time logged in OnSubmitSuccess covers
    /// only the request that succeeded; on error a popup with a Retry button calls this method
    /// again with the same onComplete.
    /// </summary>
    void SubmitAnswer(System.Action onComplete = null){
        Quiz.lastTime = Time.realtimeSinceStartup;

        ConnectionManager.instance.SubmitAnswer( (string result) => {
            RateApp.PlayCount ++;
            OnSubmitSuccess(result);
            onComplete.SafeInvoke();
        }, (string error) => {
            ConnectionManager.instance.ShowPopUp(error, null, () => {
                SubmitAnswer(onComplete);
            },LeanLocalization.GetTranslationText("RetryButton"));
        });
    }

    /// <summary>
    /// Coming from the landing screen completes at once, otherwise onComplete runs after the server
    /// accepts the answers. Without Quiz or player data, onComplete is not called here.
    /// </summary>
    public override void OnPreloadScreen (System.Action onComplete = null) {
        if( Quiz.instance == null || Quiz.instance.playerData == null ){
            return;
        }

        if( Quiz.instance.prevScreen == Quiz.instance.landingScreen ){
            onComplete.SafeInvoke();
        } else {
            SubmitAnswer(onComplete);
        }
    }

    /// <summary>
    /// Builds parallel lists with one feedback, question code and reason per rated slot and sends
    /// them only if a slot was rated; the question list is cleared and the landing screen opened in
    /// both cases.
    /// </summary>
    public void Continue(){
        if( isFromLanding ){
            List<object> feedbackOptions = new List<object>();
            List<object> questionCodes = new List<object>();
            List<object> reasonCodes = new List<object>();
            for( i = 0 ; i < feedbackSlots.Length ; i ++ ){
                if( feedbackSlots[i].dislikeButton.isOn || feedbackSlots[i].likeButton.isOn ) {
                    if( Quiz.instance.questions == null ){
                        continue;
                    }
                    Dictionary<string, object> question = Quiz.instance.questions[i] as Dictionary<string, object>;
                    // If both buttons are on, like wins. For example, slot 0 liked and slot 2
                    // disliked give ["like","dislike"], their two question codes and two
                    // "NO_REASON" entries.
                    feedbackOptions.Add( feedbackSlots[i].likeButton.isOn ? "like" : "dislike");
                    questionCodes.Add( question.Field<string>("quest_code" ) );
                    reasonCodes.Add("NO_REASON");
					Quiz.GAV4LogEvent("USER_SUBMITTED", feedbackOptions[feedbackOptions.Count-1].ToString(), questionCodes[questionCodes.Count-1].ToString());
                }
            }

            if( feedbackOptions.Count > 0 && questionCodes.Count > 0 ){
                Quiz.lastTime = Time.realtimeSinceStartup;
                ConnectionManager.instance.SubmitFeedback(Quiz.instance.matchID, feedbackOptions, questionCodes, reasonCodes, OnFeedBackSuccess, OnFeedBackFailed);
            }
        }

        if( Quiz.instance.questions != null ){
            Quiz.instance.questions.Clear();
            Quiz.instance.questions = null;
        }

        Quiz.instance.ChangeScreen(Quiz.instance.landingScreen, true, false, false);
    }

     void OnFeedBackSuccess(string res){
        float delta = Time.realtimeSinceStartup - Quiz.lastTime;
        Quiz.GAV4LogEvent( "LOADING_TIMES", "FEEDBACK_LOADING", Quiz.instance.playerData.Name, delta );
    }

     void OnFeedBackFailed(string res){

    }

    /// <summary>
    /// The "result" object becomes lastMatchResult, a non-null "badges" object is copied into it
    /// under the same key, and "info" becomes matchStatus, after which it is no longer the player's
    /// turn.
    /// </summary>
    void OnSubmitSuccess (string res) {
        if(!string.IsNullOrEmpty(overrideResult)){
            res = overrideResult;
        }
        float delta = Time.realtimeSinceStartup - Quiz.lastTime;
        Quiz.GAV4LogEvent( "LOADING_TIMES", "SUBMIT_ANSWER_LOADING", Quiz.instance.playerData.Name, delta );
        Dictionary<string,object> res_result = Json.Deserialize(res) as Dictionary<string,object>;
        Quiz.instance.lastMatchResult = res_result.Field<Dictionary <string,object>>("result");

        if(res_result.ContainsKey("badges") && res_result.Field<Dictionary <string, object>>("badges") != null ){
            Quiz.instance.lastMatchResult["badges"] = res_result.Field<Dictionary <string, object>>("badges");
        }

        Quiz.instance.matchStatus = res_result.Field<string>("info");
        Quiz.instance.myTurn = false;
        // The status is checked as a lowercase substring of "winlosedraw": "Draw" becomes "draw",
        // found at index 7, so nothing is logged, while a status not in that string is reported as
        // UnknownResult.
        if( "winlosedraw".IndexOf(Quiz.instance.matchStatus.ToLower()) < 0 ){
            ConnectionManager.instance.Log( "UnknownResult", res_result.Field<string>("info") );
        }

    }


}
