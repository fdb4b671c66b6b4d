/*
 * Runs one versus quiz round of three questions against a rival. OnPreloadScreen loads each
 * question's image in order into quizImages, retrying on failure, then shows the first question.
 * NextQuestion fills the question and answer buttons, and PlayEnterAnimation keeps input locked
 * for two seconds. Update counts TimeLeft down once per second. A click, a key press or a timeout
 * goes to CheckAnswers, which colours the buttons, scores the answer, queues it in
 * Quiz.instance.answersToSubmit and, after a one-second leave animation, moves on or opens the
 * result screen. ConnectionManager.instance.busy and transition gate input between these steps.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Facebook.Unity;
using Facebook.MiniJSON;
using Lean;
using DG.Tweening;

using Utility;
using Data;

[AddComponentMenu("Core/InGameScreen")]
public class InGameScreen : BaseScreen {
	[SerializeField] private Image myAvatar;
	[SerializeField] private Image themAvatar;

	[SerializeField] private Text myCurrentScore;
	[SerializeField] private Text themCurrentScore;

	[SerializeField] private Text timeLeftText;

	[SerializeField] private Image quizImage;
	[SerializeField] private Text quizText;
	[SerializeField] private Text quizImageText;
    /// <summary>
    /// These arrays are indexed in parallel with answers: NextQuestion reads myAnswers, themAnswers
    /// and answerOptions at every index below answers.Length, and Remove and the keyboard use
    /// indices 0 to 3.
    /// </summary>
    [SerializeField] private Image[] answers;
    [SerializeField] private Image[] myAnswers;
    [SerializeField] private Image[] themAnswers;
    [SerializeField] private GameObject[] indicatorOptions;

    [SerializeField] private Button freezeBtn;
    [SerializeField] private Button removeBtn;
    [SerializeField] private Button switchBtn;

    private int _timeLeft;
    /// <summary>
    /// The setter also writes the label, so every change shows at once. OnApplicationFocus can push
    /// the value below zero, and the next DecreaseTime clamps it back to 0.
    /// </summary>
    private int TimeLeft { get { return _timeLeft; } set { _timeLeft = value; timeLeftText.text = value.ToString(); } }

	int maxQuestion;

	/// <summary>
	/// Holds one entry per question in question order, with null where a question has no image.
	/// NextQuestion and Switch index it by question number.
	/// </summary>
	List<Sprite> quizImages;
    List<Dictionary<string, object>> answerOptions;
	int rightAnswerIndex;
    int opponentAnswer;

    /// <summary>
    /// Holds one slot for each of the three questions: -1 means no power-up, 0 freeze, 1 remove and
    /// 2 switch.
    /// </summary>
    List<int> powerUpUsed;

    int questionCounter;
	int i;

    bool loadingImages = false;
	bool transition;
    bool frozen;

    /// <summary>
    /// Holds the realtimeSinceStartup value from when the app lost focus.
    /// </summary>
    float inactiveTime;

    /// <summary>
    /// Holds the part of the current second still left, counting from 1 down to 0. CheckAnswers
    /// adds it to TimeLeft for the score and duration.
    /// </summary>
    float timer;

	/// <summary>
	/// questionCounter is -1 from OnPreEnterCamera until the images finish loading, so this must
	/// not be read in that window.
	/// </summary>
	Dictionary<string, object> CurrentQuestion {
		get {
			return Quiz.instance.questions[questionCounter] as Dictionary<string, object>;
		}
	}

    static readonly Color WRONG_ANSWER = new Color (209f / 255, 65f / 255, 65f / 255);
    static readonly Color RIGHT_ANSWER = new Color (150f / 255, 197f / 255, 83f / 255);

    /// <summary>
    /// powerUpUsed has three slots, matching the three questions CheckAnswers plays before the
    /// result screen.
    /// </summary>
    public InGameScreen() {
        quizImages = new List<Sprite> ();
        answerOptions = new List<Dictionary<string, object>> ();
        powerUpUsed = new List<int>(){ -1, -1, -1 };
    }

    /// <summary>
    /// Called by Update each time timer runs out. Setting timer to 0 before CheckAnswers makes the
    /// time bonus and duration for a timeout come from TimeLeft alone, which is 0. The -1 index
    /// means no choice, so no own marker is shown and "-" is recorded.
    /// </summary>
    private void DecreaseTime() {
		TimeLeft--;
		if (TimeLeft <= 0) {
			TimeLeft = 0;
            timer = 0;
            SoundManager.instance.playSound(SoundManager.instance.timeUp);
			CheckAnswers (-1); 
		} 
	}

	/// <summary>
	/// Resets the screen before it shows. Power-up buttons follow PowerUp entries 0 to 2 (freeze,
	/// remove, switch) and are hidden if fewer than three entries exist. The avatars stay hidden
	/// until their sprites arrive.
	/// </summary>
	public override void OnPreEnterCamera() {
        base.OnPreEnterCamera ();
        quizText.text = "Loading Question";
		quizImageText.text = "Loading Image Question";

		var player = Quiz.instance.playerData;
		if (player.PowerUp != null && player.PowerUp.Count >= 3) {
			freezeBtn.gameObject.SetActive (System.Convert.ToInt32 (player.PowerUp [0]) > 0);
			removeBtn.gameObject.SetActive (System.Convert.ToInt32 (player.PowerUp [1]) > 0);
			switchBtn.gameObject.SetActive (System.Convert.ToInt32 (player.PowerUp [2]) > 0);
		} else {
			freezeBtn.gameObject.SetActive (false);
			removeBtn.gameObject.SetActive (false);
			switchBtn.gameObject.SetActive (false);
		}

		foreach (Image i in answers) {
			i.gameObject.SetActive (true);
			i.color = Color.white;
			i.transform.FindChild ("Text").GetComponent<Text> ().text = "-";
		}

		quizImages.Clear ();
		questionCounter = -1;

        // Clears the power-up record of the previous round.
        for (i = 0; i < 3; i++) {
            powerUpUsed[i] = -1;
        }

        var url1 = "https://graph.facebook.com/{0}/picture?width=50&height=50".With(Quiz.instance.rivalFBID);
        var url2 = "https://graph.facebook.com/{0}/picture?width=50&height=50".With(Quiz.instance.playerFBID);

        themAvatar.enabled = false;
        SpriteCache.GetSprite (url1, (sprite) => {
            themAvatar.overrideSprite = sprite;
            themAvatar.enabled = true;
        });

        myAvatar.enabled = false;
        SpriteCache.GetSprite (url2, (sprite) => {
            myAvatar.overrideSprite = sprite;
            myAvatar.enabled = true;
        });

        myCurrentScore.text = Quiz.instance.myLastScore.ToString();
        themCurrentScore.text = Quiz.instance.rivalLastScore.ToString();
        
		TimeLeft = 20;
        Quiz.instance.answersToSubmit.Clear();
        AdsManager.instance.HideAd();
        SoundManager.instance.PlayBGM(SoundManager.BGMType.VERSUS);
    }

	/// <summary>
	/// Returns without calling onComplete if Facebook is not initialized or there are no questions.
	/// Every question's image is queued, including questions[3], which Switch uses. busy stays set
	/// until loading ends, so answers are ignored.
	/// </summary>
	public override void OnPreloadScreen (System.Action onComplete = null) {
        if (!FB.IsInitialized || Quiz.instance.questions == null)
			return;

        ConnectionManager.instance.ShowPopUp ();
		loadingImages = true;

		ConnectionManager.instance.busy = true;

		GetImage(new Queue<string> (
			Quiz.instance.questions.Select (q => (q as Dictionary<string, object>).Field<string> ("quest_image"))), onComplete);
	}

    /// <summary>
    /// Reports the real time elapsed since Quiz.lastTime.
    /// </summary>
    private void LogQuestionLoadTime()
    {
        var duration = Time.realtimeSinceStartup - Quiz.lastTime;
        Quiz.GAV4LogEvent("LOADING_TIMES", quizImages.Count > 0 ? "REQUEST_QUESTION_WITH_IMAGES_LOADING" : "REQUEST_QUESTION_LOADING", Quiz.instance.playerData.Name, duration, true);
    }

	/// <summary>
	/// Works through the queue recursively and removes the head only after it succeeds. An empty or
	/// null entry adds a null image. On a failed load, Retry calls this again with the same head,
	/// and Quit exits the app. For example, entries "a", "" and "b" give quizImages of sprite a,
	/// null and sprite b.
	/// </summary>
	private void GetImage(Queue<string> images, System.Action onComplete) {
		if (images.Count == 0) {
            ConnectionManager.instance.busy = false;
			loadingImages = false;
			// The counter is set to 0 only here, just before NextQuestion first reads
			// CurrentQuestion.
			questionCounter = 0;
            Logger.Log ("Done Loading images, quizImages count: {0}".With(quizImages.Count));
            LogQuestionLoadTime();
			NextQuestion ();
            ConnectionManager.instance.ClosePopUp();
            onComplete.SafeInvoke();
        } else if (string.IsNullOrEmpty (images.First ())) {
			quizImages.Add (null);
			images.Dequeue ();
			GetImage (images, onComplete);
		} else
			SpriteCache.GetSprite (images.First (), (sprite) => {
				if (sprite == null) {
                    if (Quiz.GAv4)
                        Quiz.GAv4.LogException("Cant Load Image: {0}".With(images.First()), true);
					ConnectionManager.instance.ShowPopUp (LeanLocalization.GetTranslationText ("FailedToLoadImage"), null, () => {
						GetImage (images, onComplete);
                    }, LeanLocalization.GetTranslationText ("RetryButton"), () => Application.Quit(), LeanLocalization.GetTranslationText ("QuitButton"), false);
				} else {
					quizImages.Add (sprite);
					images.Dequeue ();
					GetImage (images, onComplete);
				}
			});
	}

	/// <summary>
	/// Shows the question image when one was loaded for this index, and otherwise the text panel.
	/// Every call restarts the clock at 20 seconds and clears frozen and busy.
	/// </summary>
	private void NextQuestion() {
		TimeLeft = 20;

		Logger.Log ("quizImages.Count > quizCtr && quizImages[quizCtr] != null, is {0}".With (quizImages.Count > questionCounter && quizImages[questionCounter] != null));
		quizImage.gameObject.SetActive (false);
		quizText.transform.parent.gameObject.SetActive (false);
		var theQuestion = CurrentQuestion.Field<string> ("quest_text");
		if (quizImages.Count > questionCounter && quizImages[questionCounter] != null) {
			quizImageText.text = theQuestion;
			quizImage.overrideSprite = quizImages [questionCounter];
			quizImage.gameObject.SetActive (true);
		} else {
			quizText.text = theQuestion;
			quizText.transform.parent.gameObject.SetActive (true);
		}

		answerOptions.Clear ();
		// The labels are the keys of quest_options in its enumeration order, and button i shows
		// the option at position i.
		foreach (var a in CurrentQuestion.Field<Dictionary<string, object>> ("quest_options"))
			answerOptions.Add (new Dictionary<string, object> {
				{ "label", a.Key },
				{ "text", a.Value }
			});

		string theRightAnswer = CurrentQuestion.Field<string> ("quest_answer");
		// This is the position of the option whose label matches quest_answer, or -1 if none
		// matches.
		rightAnswerIndex = answerOptions.FindIndex (answer => string.Compare (theRightAnswer, answer.Field<string> ("label")) == 0);

		// Also reactivates buttons hidden by Remove on the previous question.
		for (i = 0; i < answers.Length; ++i) {
			myAnswers [i].gameObject.SetActive (false);
			themAnswers [i].gameObject.SetActive (false);

			answers [i].gameObject.SetActive (true);
			answers [i].color = Color.white;
			var text = answers [i].transform.FindChild ("Text").GetComponent<Text> ();
			text.text = answerOptions [i].Field<string> ("text");
		}

        ConnectionManager.instance.busy = false;
        frozen = false;
        Logger.Log(string.Format("PlayEnterAnimation"));
		PlayEnterAnimation ();
	}

	/// <summary>
	/// Holds no tweens. It only keeps transition true for one second, which stops the clock in
	/// Update and keyboard input, before running onComplete.
	/// </summary>
	public void PlayLeaveAnimation(System.Action onComplete = null) {
		transition = true;

		Sequence seq = DOTween.Sequence ();
		seq.InsertCallback (1f, () => {
			transition = false;
            onComplete.SafeInvoke();
        });

		seq.Play ();
    }

	/// <summary>
	/// Fades the question in over 0.75 s. The answers then pop in from scale zero starting at 1 s,
	/// 0.2 s apart: with four answers they start at 1.0, 1.2, 1.4 and 1.6 s and end by 2.0 s. At 2
	/// s the buttons turn interactive and transition clears.
	/// </summary>
	public void PlayEnterAnimation(System.Action onComplete = null) {
		transition = true;
		Sequence seq = DOTween.Sequence ();

        foreach (var go in indicatorOptions) {
            go.SetActive(false);
        }

		if (quizImage.gameObject.activeInHierarchy) {
			var c = quizImage.color;
			c.a = 0;
			quizImage.color = c;
			seq.Insert (0f, quizImage.DOFade (1f, 0.75f));
		} else {
			var c = quizText.color;
			c.a = 0;
			quizText.color = c;
			seq.Insert (0f, quizText.DOFade (1f, 0.75f));
		}

		float time = 1f;
		foreach (var a in answers) {
			var c = a.color;
			c.a = 1;
			a.color = c;

			a.transform.localScale = Vector3.zero;
			a.GetComponent<Button> ().interactable = false;
			seq.Insert (time, a.transform.DOScale (Vector3.one, 0.4f).SetEase (Ease.OutBack));
			time += 0.2f;
		}

		seq.InsertCallback (2f, () => {
			foreach (var a in answers) {
				a.GetComponent<Button> ().interactable = true;
			}

			transition = false;

            // Key-number hints appear only when a keyboard is present or the screen is not touch.
            if (Quiz.instance.haveKeyboard || !Quiz.instance.isTouchScreen) {
                foreach (var go in indicatorOptions) {
                    go.SetActive(true);
                }
            }
            onComplete.SafeInvoke();
		});

		seq.Play ();
	}

	/// <summary>
	/// Ignored while busy, which covers image loading, the time from an answer until the next
	/// question, and a switch in progress.
	/// </summary>
	public void OnAnswerClicked(int index) {
		if (ConnectionManager.instance.busy)
			return;

        foreach (var go in indicatorOptions) {
            go.SetActive(false);
        }

		CheckAnswers (index);
	}

	/// <summary>
	/// Sets busy first, so a second click or key press for the same question is dropped.
	/// </summary>
	private void CheckAnswers(int index) {
		ConnectionManager.instance.busy = true;

        if (index > -1)
        {
            myAnswers[index].gameObject.SetActive(true);
            SoundManager.instance.playSound(rightAnswerIndex == index ? SoundManager.instance.correct : SoundManager.instance.wrong);
        }

        // The rival's choice is shown only when the question carries opponent_answer, matched to a
        // button by label.
        if (CurrentQuestion.ContainsKey("opponent_answer"))
        {
            Dictionary<string, object> opponentAnswerData = CurrentQuestion.Field<Dictionary<string, object>>("opponent_answer");
            foreach (Dictionary<string, object> answer in answerOptions)
            {
                if (string.Compare(answer.Field<string>("label"), opponentAnswerData.Field<string>("answer")) == 0)
                {
                    opponentAnswer = answerOptions.IndexOf(answer);
                    break;
                }
            }

            themAnswers[opponentAnswer].gameObject.SetActive(true);
        }

		for (i = 0; i < answers.Length; ++i) {
			if (i == rightAnswerIndex)
				answers [i].color = RIGHT_ANSWER;
			else if (i == index)
				answers [i].color = WRONG_ANSWER;
			else
				answers [i].color = Color.white;
		}

		float roundScoreMultiplier = Quiz.instance.roundScoreMultiplier;
		// One point per 500 milliseconds left. Example: 7 whole seconds plus timer 0.4 gives (7000 +
		// 400) / 500 = 14.8, rounded to 15.
		int timeBonus = Mathf.RoundToInt((TimeLeft * 1000 + timer * 1000) / 500);
		// Only a right answer scores, and the float product is truncated. For example, a bonus of
		// 15 times a multiplier of 1.5 gives 22.5, stored as 22.
		int actualScore = rightAnswerIndex == index ? (int)Mathf.Max(0, timeBonus * roundScoreMultiplier) : 0;
		
		Quiz.instance.myLastScore += actualScore;
		myCurrentScore.text = Quiz.instance.myLastScore.ToString ();
        // "duration" holds the milliseconds left, not those used: 7 s plus a timer of 0.4 gives
        // 7400.
        var answerData = new Dictionary<string, object> {
            { "id", CurrentQuestion.Field<string>("quest_id") },
            { "answer", index >= 0 ? answerOptions[index].Field<string> ("label") : "-" },
            { "duration", Mathf.FloorToInt(TimeLeft * 1000 + timer * 1000) },
            { "timeLeft", TimeLeft },
            { "result", LeanLocalization.GetTranslationText(rightAnswerIndex == index ? "correct" : "wrong") },
            { "color", rightAnswerIndex == index ? "green" : "red" },
            { "score", actualScore },
            { "powerup", powerUpUsed },
        };

        Quiz.instance.answersToSubmit.Add(answerData);
        Quiz.GAV4LogEvent("ANSWERS", rightAnswerIndex == index ? "ANSWER_CORRECTLY" : "ANSWER_INCORRECTLY", (Quiz.instance.questions[questionCounter] as Dictionary<string, object>)["quest_code"].ToString(), TimeLeft, true);

        // After the one-second pause, questions 0 to 2 are played in turn. After the third, the
        // versus count is updated, the result screen opens and the rival is notified.
        PlayLeaveAnimation(() => {
            ConnectionManager.instance.busy = false;

            questionCounter++;
            if (questionCounter < 3) {
				NextQuestion ();
            }
			else {
				Quiz.instance.mainMenu.UpdateVersusCount (true);
                Quiz.instance.ChangeScreen(Quiz.instance.resultScreen, true, false, false);
                ConnectionManager.instance.SendNotificationToFB(Quiz.instance.rivalFBID);
            }
        });
    }

    /// <summary>
    /// Sends the rival a Facebook app request that carries the match id, and keeps busy set until
    /// the callback returns.
    /// </summary>
    void sendPoke()
    {
        ConnectionManager.instance.busy = true;

        FB.AppRequest(
            message: LeanLocalization.GetTranslationText("PokeText"),
            actionType: OGActionType.TURN,
            objectId: null,
            to: new string[] { Quiz.instance.rivalFBID },
            data: Json.Serialize(new Dictionary<string, object>() { { "match_id", Quiz.instance.matchID } }),
            callback: delegate (IAppRequestResult result) { ConnectionManager.instance.busy = false; },
            title: "Poke");
    }

    /// <summary>
    /// Stops the clock for the rest of this question: with frozen set, Update no longer lowers
    /// timer, so it never reaches zero. NextQuestion clears the flag. The button stays hidden until
    /// OnPreEnterCamera runs again.
    /// </summary>
    public void Freeze()
    {
        Quiz.GAV4LogEvent("POWERUP", "USE_POWER_UP_PAUSE", (Quiz.instance.questions[questionCounter] as Dictionary<string, object>)["quest_code"].ToString(), 0f, true);

        powerUpUsed[questionCounter] = 0;

        freezeBtn.gameObject.SetActive(false);
        frozen = true;
    }

    /// <summary>
    /// Hides the pair of buttons that doesn't hold the right answer, leaving the right answer and
    /// its pair neighbour. For example, a right index of 3 hides buttons 0 and 1 and leaves 2 and
    /// 3.
    /// </summary>
    public void Remove()
    {
        Quiz.GAV4LogEvent("POWERUP", "USE_POWER_UP_REMOVE", (Quiz.instance.questions[questionCounter] as Dictionary<string, object>)["quest_code"].ToString(), 0f, true);
        powerUpUsed[questionCounter] = 1;

        removeBtn.gameObject.SetActive(false);

        if (rightAnswerIndex < 2)
        {
            answers[2].gameObject.SetActive(false);
            answers[3].gameObject.SetActive(false);
        }
        else
        {
            answers[0].gameObject.SetActive(false);
            answers[1].gameObject.SetActive(false);
        }
    }

    public void Switch()
    {
        // Like an answer, a switch is ignored while another answer or switch is still leaving.
        if (ConnectionManager.instance.busy)
            return;

        Quiz.GAV4LogEvent("POWERUP", "USE_POWER_UP_SWITCH", (Quiz.instance.questions[questionCounter] as Dictionary<string, object>)["quest_code"].ToString(), 0f, true);
        powerUpUsed[questionCounter] = 2;

        switchBtn.gameObject.SetActive(false);

        // Uses questions[3] and its image as the replacement question, so the round needs at least
        // four questions. Answers are ignored until NextQuestion shows it.
        Quiz.instance.questions[questionCounter] = Quiz.instance.questions[3];
        // NextQuestion then reads the same questionCounter, so the replacement shows in the
        // current slot with a fresh 20 seconds. NextQuestion also clears busy.
        quizImages[questionCounter] = quizImages[3];
        ConnectionManager.instance.busy = true;
        PlayLeaveAnimation(NextQuestion);
    }

    /// <summary>
    /// On regaining focus, the time spent away is added to timer. Whole seconds come off TimeLeft
    /// and the fraction is kept. For example, a timer of 0.3 with 5.9 s away gives 6.2, so TimeLeft
    /// drops by 6 and timer becomes 0.2.
    /// </summary>
    void OnApplicationFocus(bool isFocused)
    {
        if (isFocused)
        {
            var duration = Time.realtimeSinceStartup - inactiveTime;
            timer += duration;
            TimeLeft -= Mathf.FloorToInt(timer);
            timer = timer % 1f;
        }
        else
        {
            inactiveTime = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Keys 1 to 4 on the main row or keypad answer buttons 0 to 3. They are skipped during
    /// animations, and OnAnswerClicked still applies the busy check.
    /// </summary>
    void CheckKeyboardInput()
    {
        if (transition)
            return;

        if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1)) OnAnswerClicked(0);
        if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2)) OnAnswerClicked(1);
        if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3)) OnAnswerClicked(2);
        if (Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4)) OnAnswerClicked(3);
    }

    /// <summary>
    /// Runs the keyboard check before the pause check. The clock halts while Quiz.busy is set,
    /// while images load or during an animation. When timer reaches zero, one second comes off
    /// TimeLeft and timer refills to 1.
    /// </summary>
    void Update() {
        CheckKeyboardInput();

        if (Quiz.busy || loadingImages || transition) {
			return;
		}

        if (timer <= 0f) {
			DecreaseTime();
			timer = 1f;
		} else if (!frozen) {
			timer -= Time.deltaTime;
		}
	}
}
