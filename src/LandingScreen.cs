/*
 * Shows the state of one match between the local player and a rival: names, levels, match points,
 * profile pictures and a breakdown of three rounds of three questions each. OnPreEnterCamera
 * rebuilds the view on every entry from the shared Quiz.instance state (lastMatchResult,
 * matchStatus, myTurn, scores) and decides which buttons and result banners are visible. Button
 * handlers call ConnectionManager or the Facebook SDK to accept, reject, give up, poke, share or
 * fetch questions. Success callbacks update Quiz.instance and move on through
 * Quiz.instance.ChangeScreen. Update enables the play button only after the SpriteCache callbacks
 * for the profile pictures have set their ready flags.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Data;
using System;
using Facebook.Unity;
using Lean;
using Utility;


/// <summary>
/// A BaseScreen for a single match; Initiate wires the nav bar, and OnPreEnterCamera must run on
/// each entry to refresh every field below from Quiz.instance.
/// </summary>
[AddComponentMenu("Core/ResultScreen")]
public class LandingScreen : BaseScreen
{
	public static LandingScreen instance;
	
	[Header("Setup")]

	[SerializeField]
	private Image playerImage;
	[SerializeField]
	private Image rivalImage;
	[SerializeField]
	private Text playerScore;
	[SerializeField]
	private Text rivalScore;
	[SerializeField]
	private Text playerName;
	[SerializeField]
	private Text rivalName;
	[SerializeField]
	private Text playerLevel;
	[SerializeField]
	private Text playerMatchPoint;
	[SerializeField]
	private Text rivalLevel;
	[SerializeField]
	private Text rivalMatchPoint;
	[SerializeField]
	private Text selectedCategory;
	[SerializeField]
	private Text matchPoint;
	[SerializeField]
	private Image vsImage;
	[SerializeField]
	private Rounds roundSlot;
	[SerializeField]
	private VerticalLayoutGroup roundGroup;
	/// <summary>
	/// One Rounds view per round, indexed 0 to 2; OnPreEnterCamera indexes exactly three entries,
	/// and GetQuestion uses rounds[0].notAnswered as the sprite that marks an unanswered question.
	/// </summary>
	[SerializeField]
	private Rounds[] rounds;
	/// <summary>
	/// Visible only until some round has a result entry; its activeSelf then chooses the give-up
	/// prompt wording and whether the chicken-out button may show.
	/// </summary>
	[SerializeField]
	private Button rejectBtn;
	[SerializeField]
	private Button chickenOutBtn;
	[SerializeField]
	private GameObject playBtn;
	[SerializeField]
	private GameObject waitBtn;
	[SerializeField]
	private GameObject shareBtn;
	[SerializeField]
	private GameObject giveUpBtn;
	[SerializeField]
	private GameObject resultGroup;
	[SerializeField]
	private GameObject playerWin;
	[SerializeField]
	private GameObject opponentWin;
	[SerializeField]
	private GameObject playerChickenOut;
	[SerializeField]
	private GameObject opponentChickenOut;
	[SerializeField]
	private GameObject incomingChallenge;
	[SerializeField]
	private NavBar navBar;
	[SerializeField]
	private BadgesPopUpScreen badgePopUp;

	#region PRIVATE_VARIABLES
	/// <summary>
	/// Cleared on each entry and set by the picture-loading callbacks; Update combines both flags
	/// to gate the play button.
	/// </summary>
	private bool playerImageReady;
	private bool rivalImageReady;

	/// <summary>
	/// Loop counter kept as a field and shared by the round loop, the badge loop and
	/// OnGetQuestions, so none of those loops may run inside another.
	/// </summary>
	private int i;


	/// <summary>
	/// Per-question win flags for the round being shown; the same two list objects are cleared and
	/// refilled for each round that has a result before being handed to Rounds.ShowResult.
	/// </summary>
	private List<bool> meWins = new List<bool>()
	{
		false, false, false
	};

	private List<bool> rivalWins = new List<bool>()
	{
		false, false, false
	};

	/// <summary>
	/// One-based round number picked in GetQuestion; OnGetQuestionSuccess uses it as the
	/// lastMatchResult key and, minus one, as the index into the fetched question list.
	/// </summary>
	int selectedRound;
	/// <summary>
	/// True when the tapped icon's parent is named "Mine"; decides whether the player's or the
	/// rival's answers are shown.
	/// </summary>
	bool isPlayer;
	#endregion


	[System.Serializable]
	private struct RoundResult 
	{
		[SerializeField]
		private Image[] meWin;
		[SerializeField]
		private Image[] themWin;
	}

	/// <summary>
	/// RemoveAllListeners comes before AddListener so calling Initiate more than once leaves a
	/// single Back handler on the back button.
	/// </summary>
	public override void Initiate()
	{
		base.Initiate();
		navBar.Initiate();
		navBar.back.onClick.RemoveAllListeners();
		navBar.back.onClick.AddListener(Back);
	}

	/// <summary>
	/// Change to incoming challenge group from home screen
	/// </summary>
	public void ShowIncomingChallenge()
	{
		// The group toggles follow the screen change, so they are the state left once the change
		// returns.
		Quiz.instance.ChangeScreen(Quiz.instance.landingScreen, true, false, false);
		incomingChallenge.SetActive(true);
		playBtn.SetActive(false);
		waitBtn.SetActive(false);
		giveUpBtn.SetActive(false);
		resultGroup.SetActive(false);
	}

	/// <summary>
	/// Sends a Facebook app request to the rival carrying the match id as JSON data;
	/// ConnectionManager.instance.busy stays set until the callback runs, whatever the result.
	/// </summary>
	public void Poke()
	{
		if (Quiz.busy)
			return;

		ConnectionManager.instance.busy = true;
		Dictionary<string, object> data = new Dictionary<string, object>()
		{
			{ "match_id", Quiz.instance.matchID }
		};

		FB.AppRequest(
		LeanLocalization.GetTranslationText("PokeText"), //message
		OGActionType.TURN,
		null, //objectId
		new[] { Quiz.instance.rivalFBID }, //to
		MiniJSON.Json.Serialize(data),  //data
		"Poke",
		(IAppRequestResult result) => //callback
		{
			ConnectionManager.instance.busy = false;
		}
		);
	}

	/// <summary>
	/// Called by AcceptButton in Incoming Challenge group, sends a request to make the challenge turned to ongoing
	/// </summary>
	public void AcceptChallenge()
	{
		SoundManager.instance.playSound(SoundManager.instance.accept);
		// On success ChallengeAccepted runs; on failure ShowError shows the server text.
		ConnectionManager.instance.AcceptMatch(ChallengeAccepted, ShowError);
	}

	/// <summary>
	/// Called after pressing accept challenge button and the error says okay
	/// </summary>
	/// <param name="res"></param>
	private void ChallengeAccepted(string res)
	{
		// Flags the home screen for refresh and drops any cached questions, so StartGame fetches
		// this match's questions from the server.
		Quiz.updateHomeScreen = true;
		giveUpBtn.SetActive(true);
		playBtn.SetActive(true);
		incomingChallenge.SetActive(false);
		if (Quiz.instance.questions != null)
		{
			Quiz.instance.questions.Clear();
			Quiz.instance.questions = null;
		}	
	}

	/// <summary>
	/// Reject the challenge
	/// </summary>
	public void RejectChallenge()
	{
		// The chicken-out sound plays only when that button is showing, that is once a round has a
		// result and it is the player's turn.
		if (chickenOutBtn.gameObject.activeInHierarchy)
			SoundManager.instance.playSound(SoundManager.instance.chickenOut);
		
		ConnectionManager.instance.RejectMatch(ChallengeRejected, ShowError);
	}

	public void GiveUpChallenge()
	{
		// Asks for confirmation first; the wording uses the reject key while no round has a
		// result, otherwise the give-up key. "No" closes the popup, "yes" runs _GiveUp.
		ConnectionManager.instance.ShowPopUp(
			LeanLocalization.GetTranslationText(rejectBtn.gameObject.activeSelf ? "rejectYesNo" : "giveUpyesno"), 
			null, 
			ConnectionManager.instance.ClosePopUp, 
			LeanLocalization.GetTranslationText("no"), 
			_GiveUp, 
			LeanLocalization.GetTranslationText("yes"),
			false);
	}

	private void _GiveUp()
	{
		if (chickenOutBtn.gameObject.activeInHierarchy)
			SoundManager.instance.playSound(SoundManager.instance.chickenOut);
		
		// Both give-up and reject end in ChallengeRejected on success.
		ConnectionManager.instance.GiveUpMatch(ChallengeRejected, ShowError);
	}

	/// <summary>
	/// Change to home screen
	/// </summary>
	/// <param name="res"></param>
	private void ChallengeRejected(string res)
	{
		// Same cleanup as an accepted challenge, then returns to the home screen.
		Quiz.updateHomeScreen = true;
		if (Quiz.instance.questions != null)
		{
			Quiz.instance.questions.Clear();
			Quiz.instance.questions = null;
		}	

		Quiz.instance.ChangeScreen(Quiz.instance.homeScreen, true, false, false);
	}

	/// <summary>
	/// Error pop up
	/// </summary>
	/// <param name="res"></param>
	private void ShowError(string res)
	{
		// Single close button; the second button slot is left empty.
		ConnectionManager.instance.ShowPopUp(
			res,
			null,
			ConnectionManager.instance.ClosePopUp, 
			LeanLocalization.GetTranslationText("CloseButton"), 
			null, 
			null, 
			false
		);
	}

	public override void OnPreEnterCamera()
	{
		base.OnPreEnterCamera();


		// Hidden first and shown again at the end only when the result group is active.
		matchPoint.transform.parent.gameObject.SetActive(false);

		navBar.RefreshInfo(false, true); //refresh token panel stats

		// The nav bar is refreshed even when no Quiz instance exists; everything after needs one.
		if (Quiz.instance == null) return;

		AdsManager.instance.HideAd();

		rivalScore.text = Quiz.instance.rivalLastScore.ToString();
		rivalName.text = Quiz.instance.rivalName;
		rivalLevel.text = "LVL {0}".With(Quiz.instance.rivalLevel.ToString());
		rivalMatchPoint.text = Quiz.instance.rivalMatchPoint.ToString();
		// A negative match point hides its panel; for example -1 hides it while 0 shows "0".
		rivalMatchPoint.transform.parent.gameObject.SetActive(Quiz.instance.rivalMatchPoint >= 0);
		playerScore.text = Quiz.instance.myLastScore.ToString();
		playerName.text = Quiz.instance.playerData != null ? Quiz.instance.playerData.Name : string.Empty;
		playerLevel.text = "LVL {0}".With(Quiz.instance.playerLevel.ToString());
		playerMatchPoint.text = Quiz.instance.playerMatchPoint.ToString();
		playerMatchPoint.transform.parent.gameObject.SetActive(Quiz.instance.playerMatchPoint >= 0);
		selectedCategory.text = Quiz.instance.selectedCategoryName;


		// With no rival Facebook id no rival picture is requested, so there is none to wait for.
		rivalImageReady = string.IsNullOrEmpty(Quiz.instance.rivalFBID);
		playerImageReady = false;

		// The player's 130-pixel picture is always requested; the rival's 50-pixel picture only
		// when a rival id exists.
		string profilePicURL = "https://graph.facebook.com/{0}/picture?width=130&height=130".With(Quiz.instance.playerFBID);
		playerImage.enabled = false;
		Utility.SpriteCache.GetSprite(profilePicURL, (sprite) =>
		{
			playerImage.overrideSprite = sprite;
			playerImage.enabled = true;
			playerImageReady = true;
		}, false);

		rivalImage.enabled = false;
		if (!string.IsNullOrEmpty(Quiz.instance.rivalFBID))
		{
			string rivalPicURL = "https://graph.facebook.com/{0}/picture?width=50&height=50".With(Quiz.instance.rivalFBID);
			Utility.SpriteCache.GetSprite(rivalPicURL, (sprite) =>
			{
				rivalImage.overrideSprite = sprite;
				rivalImage.enabled = true;
				rivalImageReady = true;
			}, false);

		}

		// ended becomes true for a finished status; myTotalScore sums the player's match_point
		// values over all rounds.
		bool ended = false;
		int myTotalScore = 0;
		rejectBtn.gameObject.SetActive(true);

		// Rounds are keyed "1" to "3" in lastMatchResult; each holds one dictionary per user id,
		// and each of those holds questions "1" to "3" with a "point" and an optional
		// "match_point".
		for (i = 0; i < 3; i++)
		{
			rounds[i].gameObject.SetActive(false);
			int myScore = 0;
			int rivalScore = 0;

			if (Quiz.instance.lastMatchResult != null)
			{
				if (Quiz.instance.lastMatchResult.ContainsKey((i + 1).ToString()))
				{
					var round = Quiz.instance.lastMatchResult[(i + 1).ToString()] as Dictionary<string, object>;
					
					// Any round with a result hides the reject button, so only an unplayed match
					// can be rejected.
					rejectBtn.gameObject.SetActive(false);

					meWins.Clear();
					rivalWins.Clear();

					Dictionary<string, object> list;

					if (round.ContainsKey(Quiz.instance.playerID))
					{
						list = round[Quiz.instance.playerID] as Dictionary<string, object>;

						for (int j = 0; j < 3; j++)
						{
							// A nonzero point counts as a correct answer; for example points 1, 0,
							// 2 give myScore 3 and flags true, false, true.
							int point = int.Parse((list[(j + 1).ToString()] as Dictionary<string, object>)["point"].ToString());

							meWins.Add(point == 0 ? false : true);
							
							if((list[(j + 1).ToString()] as Dictionary<string, object>).ContainsKey("match_point"))
							{
								// Only the player's match points are summed; for example 10, -5
								// and 0 across questions give 5.
								myTotalScore += int.Parse((list[(j + 1).ToString()] as Dictionary<string, object>)["match_point"].ToString());
							}

							myScore += point;
						}
					}

					// Without a rival entry rivalWins stays empty after the clear and rivalScore
					// stays 0.
					if (round.ContainsKey(Quiz.instance.rivalID))
					{
						list = round[Quiz.instance.rivalID] as Dictionary<string, object>;

						for (int j = 0; j < 3; j++)
						{
							int point = int.Parse((list[(j + 1).ToString()] as Dictionary<string, object>)["point"].ToString());
							rivalWins.Add(point == 0 ? false : true);
							rivalScore += point;
						}
					}

					rounds[i].ShowResult(myScore, rivalScore, meWins, rivalWins);
				}
				else
				{
					// A round with no entry, or no result data at all, is drawn as 0 to 0 with no
					// flags.
					rounds[i].ShowResult(0, 0, null, null);
				}
			}
			else
			{
				rounds[i].ShowResult(0, 0, null, null);
			}

			// The status does not depend on the round, so any listed status sets ended on the
			// first pass.
			if (Quiz.instance.matchStatus == "end" || Quiz.instance.matchStatus == "reject" || Quiz.instance.matchStatus == "win" || 
			Quiz.instance.matchStatus == "lose" || Quiz.instance.matchStatus == "draw" || Quiz.instance.matchStatus == "giveup" || 
			Quiz.instance.matchStatus == "chicken" || Quiz.instance.matchStatus == "wuzz" || Quiz.instance.matchStatus == "expired")
			{
				ended = true;
			}
		}

		// Each line reads visibility set just above it, so order matters: give-up reads the wait
		// button, share reads the win banner, chicken-out reads the reject and play buttons.
		// Example: player's turn, not ended gives play and give-up shown, wait hidden.
		playBtn.SetActive(Quiz.instance.myTurn && !ended);
		waitBtn.SetActive(!Quiz.instance.myTurn && !ended);
		giveUpBtn.SetActive(!waitBtn.activeInHierarchy && !ended);
		resultGroup.SetActive(ended);
		playerWin.SetActive(ended && Quiz.instance.matchStatus == "win");
		shareBtn.SetActive(playerWin.activeInHierarchy);
		opponentWin.SetActive(ended && Quiz.instance.matchStatus == "lose");
		playerChickenOut.SetActive(Quiz.instance.matchStatus == "wuzz");
		opponentChickenOut.SetActive(Quiz.instance.matchStatus == "chicken");
		incomingChallenge.SetActive(false);

		chickenOutBtn.gameObject.SetActive(!rejectBtn.gameObject.activeSelf && playBtn.activeInHierarchy);


		// Sound and the RESULT event happen only when arriving from the result screen, so
		// reopening a finished match later repeats neither.
		if (resultGroup.activeInHierarchy && Quiz.instance.lastScreen == Quiz.instance.resultScreen)
		{
			string result = Quiz.instance.matchStatus;

			switch (result)
			{
				case "end":
					// For "end" the outcome is read from the two totals; its sound is played once
					// below.
					result = Quiz.instance.myLastScore > Quiz.instance.rivalLastScore ? "WIN" : Quiz.instance.myLastScore < Quiz.instance.rivalLastScore ? "LOSE" : "DRAW";
					break;

				default:
					// Other statuses are uppercased; "win" becomes "WIN" and plays the win sound,
					// while "giveup" becomes "GIVEUP", plays no sound and is still logged.
					result = result.ToUpper();
					break;
			}

			if (result == "WIN")
				SoundManager.instance.playSound(SoundManager.instance.win);

			else if (result == "LOSE")
				SoundManager.instance.playSound(SoundManager.instance.lose);

			else if (result == "DRAW")
				SoundManager.instance.playSound(SoundManager.instance.draw);
			
			// The elapsed value is now minus lastTime. For example, starting at 100 s and ending at
			// 160 s gives 60.
			Quiz.GAV4LogEvent("RESULT", result, Quiz.instance.selectedCategoryCode, Time.realtimeSinceStartup - Quiz.lastTime, true); // GAV4

			// Main-menu music resumes after the result sound.
			SoundManager.instance.PlayBGM(SoundManager.BGMType.MAIN_MENU);
		}

		matchPoint.transform.parent.gameObject.SetActive(resultGroup.activeInHierarchy);
		// Non-negative totals get a plus sign: 5 shows "+5", 0 shows "+0", -3 shows "-3".
		matchPoint.text = (myTotalScore < 0 ? "" : "+") + myTotalScore.ToString();
		// The versus image and the match-point panel are shown alternately.
		vsImage.gameObject.SetActive(!matchPoint.transform.parent.gameObject.activeInHierarchy);

		// Badges are keyed "1" to n; they are collected in key order and handed to ShowProgress,
		// again only when coming from the result screen.
		if (Quiz.instance.lastMatchResult != null && Quiz.instance.lastMatchResult.ContainsKey("badges") && Quiz.instance.lastMatchResult.Field<Dictionary<string, object>>("badges").Count > 0 && Quiz.instance.lastScreen == Quiz.instance.resultScreen)
		{
			List<object> data = new List<object>();
			for (i = 0; i < Quiz.instance.lastMatchResult.Field<Dictionary<string, object>>("badges").Count; i++)
			{
				data.Add(Quiz.instance.lastMatchResult.Field<Dictionary<string, object>>("badges").Field<Dictionary<string, object>>((i + 1).ToString()));
			}
			ConnectionManager.instance.ShowProgress(data);
		}
	}

	public void OtherOpponent()
	{
		// With all slots full the popup shows first and its callback opens the prep screen;
		// otherwise the prep screen opens at once.
		if (Quiz.isSlotFull)
		{
			Quiz.instance.ShowPopUp(LeanLocalization.GetTranslationText("Slotisfull"), () => { Quiz.instance.ChangeScreen(Quiz.instance.prepScreen, true, false, false); });
		}
		else
		{
			Quiz.instance.ChangeScreen(Quiz.instance.prepScreen, true, false, false);
		}
	}

	public void GoToLeaderBoard()
	{
		// Uses the badge whose code matches the selected category; with no badge or no image URL
		// nothing happens.
		Badge b = Quiz.instance.Badges.Where((badge) => badge.Code == Quiz.instance.selectedCategoryCode).FirstOrDefault();

		if (b == null) return;

		string url = b.Image.AbsoluteUri;
		string badgeDesc = b.Description;

		if (string.IsNullOrEmpty(url)) return;

		// The leaderboard is filled and shown inside the callback, so the screen change waits
		// until the badge sprite is available.
		Utility.SpriteCache.GetSprite(url, (sprite) =>
			{
				Quiz.instance.leaderBoardScreen.SetScreen(sprite,
				Quiz.instance.selectedCategoryName,
				badgeDesc,
				Quiz.instance.selectedCategoryCode, Quiz.instance.selectedCategoryLanguage, true);

				Quiz.instance.ChangeScreen(Quiz.instance.leaderBoardScreen, true, false, false);

			}, false);
	}

	/// <summary>
	/// Called from the helper functions action and link, opens up the Facebook Dialog box.
	/// </summary>
	public void FacebookShare()
	{
		// The title gets the category name; the text gets category, rival name and both scores in
		// that order.
		string linkname = LeanLocalization.GetTranslationText("FBShareTitle").With(Quiz.instance.selectedCategoryName);
		string linkdescription = LeanLocalization.GetTranslationText("FBShareText").With(Quiz.instance.selectedCategoryName, rivalName.text, Quiz.instance.myLastScore.ToString(), Quiz.instance.rivalLastScore.ToString());
		// The link path is landing page, player id, category code, language and "result"; the
		// callback clears ConnectionManager.instance.busy whatever the outcome.
		FB.ShareLink(
		   new Uri("{0}/{1}/{2}/{3}/{4}".With(ConnectionManager.instance.shareLandingPage, Quiz.instance.playerID, Quiz.instance.selectedCategoryCode, Quiz.instance.selectedCategoryLanguage, "result")),
		   linkname,
		   linkdescription,
		   new Uri("http://quizgame.example/share_win.png"),
		   (IShareResult result) =>
		   {
			   ConnectionManager.instance.busy = false;
		   });

	}

	/// <summary>
	/// Back to category screen, but first warns the player if the slots are full
	/// </summary>
	public void BackToCategories()
	{
		if (Quiz.isSlotFull)
		{
			Quiz.instance.ShowPopUp(LeanLocalization.GetTranslationText("Slotisfull"), () => { Quiz.instance.ChangeScreen(Quiz.instance.categoryScreen, true, false, false); });
		}
		else
		{
			Quiz.instance.ChangeScreen(Quiz.instance.categoryScreen, true, false, false);
		}
	}

	/// <summary>
	/// Clicked from rematch button, starts a new game with the same category and opponent
	/// </summary>
	public void Rematch()
	{
		if (Quiz.isSlotFull)
		{
			// Rematch runs OnBuy after the slot warning is dismissed.
			Quiz.instance.ShowPopUp(LeanLocalization.GetTranslationText("Slotisfull"), () => { OnBuy(); });
		}
		else
		{
			OnBuy();
		}
	}

	void OnBuy()
	{
		// Resets scores, round, turn and results before CreateMatch so the new match starts at
		// round 0 on the player's turn with no earlier results.
		Quiz.instance.myLastScore = 0;
		Quiz.instance.rivalLastScore = 0;
		Quiz.instance.round = 0;
		Quiz.instance.myTurn = true;
		if (Quiz.instance.lastMatchResult != null)
		{
			Quiz.instance.lastMatchResult.Clear();
			Quiz.instance.lastMatchResult = null;
		}
		Quiz.instance.prepScreen.CreateMatch(false);
	}

	/// <summary>
	/// play btn, get the question then show the ingame screen
	/// </summary>
	public void StartGame()
	{
		// Sound and start time are set before the busy check; Quiz.lastTime is the start point for
		// the elapsed value logged with RESULT.
		SoundManager.instance.playSound(SoundManager.instance.accept);
		Quiz.lastTime = Time.realtimeSinceStartup;

		if (Quiz.busy)
			return;

		if (Quiz.instance.questions != null)
		{
			// Cached questions are reused; the null argument skips parsing.
			OnGetQuestions(null);
		}
		else
		{
			ConnectionManager.instance.GetMatchQuestion(OnGetQuestions, GetQuestionFailed);
		}
	}

	private void OnGetQuestions(string res)
	{
		if (res != null)
		{
			var data = MiniJSON.Json.Deserialize(res) as Dictionary<string, object>;

			Quiz.instance.questions = data["questions"] as List<object>;

			// Without a server multiplier it is 2 to the power of the round: round 0 gives 1,
			// round 1 gives 2, round 2 gives 4.
			Quiz.instance.roundScoreMultiplier = data.ContainsKey("multiplier") ? float.Parse(data["multiplier"].ToString()) : (int)Mathf.Pow(2f, Quiz.instance.round);

			var matchResult = data["result"] as Dictionary<string, object>;

			if (matchResult != null)
			{
				// Round keys are one-based, so round 0 reads entry "1"; the rival's answers for
				// questions "1" to "3" are stored on the first three questions as
				// "opponent_answer".
				if (matchResult.ContainsKey((Quiz.instance.round + 1).ToString()))
				{
					if ((matchResult[(Quiz.instance.round + 1).ToString()] as Dictionary<string, object>).ContainsKey(Quiz.instance.rivalID))
					{
						for (i = 0; i < 3; i++)
						{
							var list = (matchResult[(Quiz.instance.round + 1).ToString()] as Dictionary<string, object>)[Quiz.instance.rivalID] as Dictionary<string, object>;
							var answers = list[(i + 1).ToString()] as Dictionary<string, object>;
							
							(Quiz.instance.questions[i] as Dictionary<string, object>)["opponent_answer"] = answers;
						}
					}
				}
			}
		}

		Quiz.instance.ChangeScreen(Quiz.instance.ingameScreen, true, false, false);
	}

	private void GetQuestionFailed(string errorTxt)
	{
		// Retry runs StartGame again, which replays the accept sound and resets the start time.
		ConnectionManager.instance.ShowPopUp(
				errorTxt,
				null,
				RetryGetQuestions,
				LeanLocalization.GetTranslationText("RetryButton"),
				ConnectionManager.instance.ClosePopUp,
				LeanLocalization.GetTranslationText("CloseButton"),
				false
			);
	}

	private void RetryGetQuestions()
	{
		StartGame();
	}

	public void Back()
	{
		if (Quiz.busy)
			return;

		Quiz.instance.ChangeScreen(Quiz.instance.homeScreen, false, false, false);
	}

	public void OpenSetting()
	{
		Quiz.instance.ChangeScreen(Quiz.instance.settingScreen, true, false, false);
	}

	public void GetQuestion(int round)
	{
		// The round icon is read from the UI element selected at the time of the tap.
		Image selectedIcon = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<Image>();
		isPlayer = selectedIcon.transform.parent.name == "Mine";
		// Ignored when the icon is still the unanswered sprite, or on the player's turn for the
		// current or a later round; with Quiz.instance.round 1, round 2 is ignored and round 1 is
		// fetched.
		if (selectedIcon.sprite == rounds[0].notAnswered || round >= Quiz.instance.round + 1 && Quiz.instance.myTurn)
			return;

		selectedRound = round;
		ConnectionManager.instance.GetQuestion(OnGetQuestionSuccess, OnGetQuestionFailed);
	}

	/// <summary>
	/// Method to go to the result screen to view the answer of the question
	/// </summary>
	private void OnGetQuestionSuccess(string res)
	{
		// The fetched list has one entry per round, each keyed by question id; the ids answered in
		// selectedRound pick the three questions, in answer order.
		var data = MiniJSON.Json.Deserialize(res) as Dictionary<string, object>;
		Quiz.instance.questions = data.Field<List<object>>("questions");

		var questions = Quiz.instance.lastMatchResult[selectedRound.ToString()] as Dictionary<string, object>;

		Dictionary<string, object> myAnswers = null;
		Dictionary<string, object> rivalAnswers = null;

		Dictionary<string, object> answer;

		List<object> newList = new List<object>();

		if (Quiz.instance.answersToSubmit != null)
			Quiz.instance.answersToSubmit.Clear();

		if (questions.ContainsKey(Quiz.instance.playerID))
			myAnswers = questions[Quiz.instance.playerID] as Dictionary<string, object>;

		if (questions.ContainsKey(Quiz.instance.rivalID))
			rivalAnswers = questions[Quiz.instance.rivalID] as Dictionary<string, object>;

		for(int i = 0; i < 3; i++)
		{
			answer = new Dictionary<string, object>();
			int _score;
			int _timeLeft;
			string _id;


			if (isPlayer)
			{
				_score = int.Parse((myAnswers[(i + 1).ToString()] as Dictionary<string, object>).Field<string>("point"));
				// The duration is the time left in milliseconds. For example, a duration of 7500
				// gives 7 after integer division.
				_timeLeft = int.Parse((myAnswers[(i + 1).ToString()] as Dictionary<string, object>).Field<string>("duration")) / 1000;
				_id = (myAnswers[(i + 1).ToString()] as Dictionary<string, object>).Field<string>("id");
			}

			else
			{
				_score = int.Parse((rivalAnswers[(i + 1).ToString()] as Dictionary<string, object>).Field<string>("point"));
				_timeLeft = int.Parse((rivalAnswers[(i + 1).ToString()] as Dictionary<string, object>).Field<string>("duration")) / 1000;
				_id = (rivalAnswers[(i + 1).ToString()] as Dictionary<string, object>).Field<string>("id");
			}

			Dictionary<string, object> question = (Quiz.instance.questions[selectedRound - 1] as Dictionary<string, object>).Field<Dictionary<string, object>>(_id.ToString());
			newList.Add(question);
			answer.Add("score", _score.ToString());
			// A positive score gives the localized "correct" text and green, otherwise "wrong" and
			// red.
			answer.Add("result", LeanLocalization.GetTranslationText(_score > 0 ? "correct" : "wrong"));
			answer.Add("color", _score > 0 ? "green" : "red");
			answer.Add("timeLeft", _timeLeft);
			// Each entry records whose answers it shows, the player or the rival.
			answer.Add("id", isPlayer ? Quiz.instance.playerID : Quiz.instance.rivalID);

			Quiz.instance.answersToSubmit.Add(answer);
		}

		// The full list is replaced by only the three selected questions before the result screen
		// opens.
		Quiz.instance.questions.Clear();
		Quiz.instance.questions = newList;

		Quiz.instance.ChangeScreen(Quiz.instance.resultScreen, true, false, false);
	}

	private void OnGetQuestionFailed(string err)
	{
		ConnectionManager.instance.ShowPopUp(
				err,
				null,
				delegate
				{
					// Retry repeats the request with the same selectedRound and isPlayer.
					ConnectionManager.instance.GetQuestion(OnGetQuestionSuccess, OnGetQuestionFailed);
				},
				LeanLocalization.GetTranslationText("RetryButton"),
				ConnectionManager.instance.ClosePopUp,
				LeanLocalization.GetTranslationText("CloseButton"),
				false
			);
	}

	void Update()
	{
		// Escape acts as back only when no popup is showing; Back itself returns while Quiz.busy
		// is set.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (!ConnectionManager.instance.popupIsVisible)
			{
				Back();
			}
		}
		
		// Play stays disabled until both profile pictures have loaded in this visit; a rival with
		// no Facebook id has no picture to wait for.
		playBtn.GetComponent<Button>().interactable = playerImageReady & rivalImageReady;
	}
}
