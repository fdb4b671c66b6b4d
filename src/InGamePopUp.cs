/*
 * Shows the result popup after each quiz question and the final panel at the end of a package.
 * Update calls whichever animation step is held in action, passing the frame time. Each step
 * advances lerp by twice the time, so a move takes half a second, and clears action when done.
 * Show either sets up the end panel for solo or daily mode, which slides in from y 1000 while the
 * leaderboard loads, or takes the per-question path: result1 pops in, and after one second result2
 * slides in. Hide slides everything back out and then moves the solo quiz on.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Utility;

public class InGamePopUp : MonoBehaviour
{
    [SerializeField]
    private Text currentScoreText;
    [SerializeField]
    private Text timeleftText;
    [SerializeField]
    private Text totalScoreText;
    [SerializeField]
    private Text dailyFinalScoreText;
    [SerializeField]
    private Text dailyCategoryText;
    [SerializeField]
    private Text soloFinalScoreText;
    [SerializeField]
    private Text soloCategoryText;
    [SerializeField]
    private Text soloCoinPrizeText;
    [SerializeField]
    private GameObject result1;
    [SerializeField]
    private GameObject result2;
    [SerializeField]
    private GameObject dailyEnd;
    [SerializeField]
    private GameObject soloEnd;
    [SerializeField]
    private DailyLeaderBoardScreen dailyLeaderBoard;
    [SerializeField]
    private Image loadingBar;
    [SerializeField]
    private AudioClip correctSound;
    [SerializeField]
    private AudioClip packageEndSound;
    private AudioSource audioSource;

    [Header("Popup Next")]
    [SerializeField]
    private GameObject overlay;
    [SerializeField]
    private Text nextQuizTitleText;
    [SerializeField]
    private Text timeLeftTitleText;
    [SerializeField]
    private Text youGotText;
    [SerializeField]
    private Text nextQuizTotalScoreText;
    [SerializeField]
    private Text homeButtonText;
    [SerializeField]
    private Text nextButtonText;

    [Header("Result Daily")]
    [SerializeField]
    private Text dailyTitleText;
    [SerializeField]
    private Text congratText;
    [SerializeField]
    private Text youFinishedText;
    [SerializeField]
    private Text yourScoreText;
    [SerializeField]
    private Text yourRankText;
    [SerializeField]
    private Text shareText;

    /// <summary>
    /// Current animation step, run by Update with Time.deltaTime; null means nothing is animating.
    /// </summary>
    private System.Action<float> action;
    private Vector3 v3;
    /// <summary>
    /// Progress of the current animation, clamped to 0..1 where it is used.
    /// </summary>
    private float lerp;
    /// <summary>
    /// Read by Hiding to choose between submitting answers and the next question; it is set only in
    /// ShowingPopUp.
    /// </summary>
    bool isEnd;

    WaitForSeconds wait1Second = new WaitForSeconds(1);

    public float loadingProgress
    {
        set
        {
            // Fill of the loading bar; Show resets it to 0.
            loadingBar.fillAmount = value;
        }
    }

    private void Awake()
    {
        result1.SetActive(false);
        result2.SetActive(false);
        dailyEnd.SetActive(false);
        soloEnd.SetActive(false);
        // The popup starts hidden, so Start, and with it dailyLeaderBoard.Initiate, runs only when
        // the popup is first shown.
        gameObject.SetActive(false);
        audioSource = GetComponent<AudioSource>();
    }

    public void Show(Transform newParent, int _timeleft, int _currentScore, int _totalScore, int prize = 0, bool _isEnd = false)
    {
        loadingProgress = 0;

        // Keeps the local y after reparenting and centres x.
        transform.SetParent(newParent);
        v3 = transform.localPosition;
        v3.x = 0;
        transform.localPosition = v3;

        overlay.SetActive(false);

        // Labels are read again from LeanLocalization on every show, so a language change is
        // picked up.
        nextQuizTitleText.text = Lean.LeanLocalization.GetTranslationText("ResultTitleLabel");
        timeLeftTitleText.text = Lean.LeanLocalization.GetTranslationText("TimeLeftLabel");
        youGotText.text = Lean.LeanLocalization.GetTranslationText("YouGotLabel");
        nextQuizTotalScoreText.text = Lean.LeanLocalization.GetTranslationText("TotalScoreLabel");
        homeButtonText.text = Lean.LeanLocalization.GetTranslationText("HomeLabel");
        nextButtonText.text = Lean.LeanLocalization.GetTranslationText("NextLabel");

        dailyTitleText.text = Lean.LeanLocalization.GetTranslationText("ResultTitleLabel");
        congratText.text = Lean.LeanLocalization.GetTranslationText("CongratLabel");
        youFinishedText.text = Lean.LeanLocalization.GetTranslationText("YouFinishedLabel");
        yourScoreText.text = Lean.LeanLocalization.GetTranslationText("YourScoreLabel");
        yourRankText.text = Lean.LeanLocalization.GetTranslationText("YourRankLabel");
        shareText.text = Lean.LeanLocalization.GetTranslationText("ShareLabel");

        if (_isEnd)
        {
            v3 = Vector3.zero;
            v3.y = 1000;
            dailyEnd.transform.localPosition = v3;
            soloEnd.transform.localPosition = v3;
            dailyCategoryText.text = Quiz.instance.selectedCategoryName;
            soloCategoryText.text = Quiz.instance.selectedCategoryName;
            // With no time left, +1 is shown instead of the current score.
            currentScoreText.text = _timeleft > 0 ? _currentScore.ToString() : "+1";
            totalScoreText.text = _totalScore.ToString();
            dailyFinalScoreText.text = _totalScore.ToString();
            soloFinalScoreText.text = _totalScore.ToString();
            //switching display
            result1.SetActive(false);
            result2.SetActive(false);
            soloCoinPrizeText.text = prize.ToString();

            if (Quiz.instance.soloModeScreen.isSolo)
            {
                soloEnd.SetActive(true);
                soloEnd.transform.localPosition = v3;
            }
            else
            {
                dailyEnd.SetActive(true);
                dailyEnd.transform.localPosition = v3;
            }


            // Starting at -0.5, clamped to 0, holds the panel at y 1000 for 0.25 s before the 0.5
            // s slide.
            lerp = -0.5f;
            action = ShowingResult3;

            gameObject.SetActive(true);
            // Started after SetActive(true), because Unity won't run coroutines on an inactive
            // object.
            StartCoroutine(DelayedShowLeaderBoard());
            audioSource = GetComponent<AudioSource>();
            audioSource.clip = packageEndSound;
            audioSource.Play();
        }
        else
        {
            result1.SetActive(true);
            result2.SetActive(false);
            dailyEnd.SetActive(false);
            soloEnd.SetActive(false);
            result2.transform.localPosition = Vector3.zero;
            // Restores full alpha after the previous show faded result1 out.
            result1.GetComponent<Image>().CrossFadeAlpha(1, 0.1f, true);

            gameObject.SetActive(true);
            StartCoroutine(ShowingPopUp(_timeleft, _currentScore, _totalScore, _isEnd));

            lerp = 0;
            action = ShowingResult1;

            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }

            audioSource.clip = correctSound;
            audioSource.Play();
        }
    }

    IEnumerator DelayedShowLeaderBoard()
    {
        // Waiting one frame lets Start run first on the popup's first show, so the leaderboard is
        // initiated before ShowMonthly.
        yield return 0;
        dailyLeaderBoard.ShowMonthly(() =>
        {
            dailyLeaderBoard.ClearLeaderBoardList();
            dailyLeaderBoard.ShowTop10();
        }, 10, true);


    }

    void ShowingResult1(float dT)
    {
        // Scale goes from 0.25 to 1 over 0.5 s through Mathfx.Berp, equally on all three axes.
        lerp += dT * 2;
        v3 = Vector3.one * .25f;
        v3.y = Mathfx.Berp(.25f, 1, Mathf.Clamp01(lerp));
        v3.x = v3.y;
        v3.z = v3.y;
        result1.transform.localScale = v3;
        if (lerp > 1)
        {
            lerp = 1;
            action = null;
        }
    }

    IEnumerator ShowingPopUp(int _timeleft, int _currentScore, int _totalScore, bool _isEnd = false)
    {
        currentScoreText.text = _timeleft > 0 ? _currentScore.ToString() : "+1";
        totalScoreText.text = _totalScore.ToString();
        dailyFinalScoreText.text = _totalScore.ToString();
        dailyCategoryText.text = Quiz.instance.selectedCategoryName;
        soloFinalScoreText.text = _totalScore.ToString();
        soloCategoryText.text = Quiz.instance.selectedCategoryName;

        if (_timeleft > 0)
        {
            // The first line is the time left and the second is the time left times the
            // multiplier: 7 with multiplier 2 shows 7, then 7 x 2.
            timeleftText.text = "{0}\n{0} x {1}".With(_timeleft.ToString(), Quiz.instance.soloModeScreen.multiplier.ToString());
        }
        else timeleftText.text = "0\n+1";

        yield return wait1Second;
        // After one second, result1 fades out over 0.5 s while result2 starts sliding in.
        result1.GetComponent<Image>().CrossFadeAlpha(0, 0.5f, true);

        v3 = Vector3.zero;
        v3.y = 1000;
        isEnd = _isEnd;
        if (!isEnd)
        {
            // result2 starts 1000 units up and ShowingResult2 brings it down to 0; the overlay is
            // shown along with it.
            result2.transform.localPosition = v3;
            result2.SetActive(true);
            lerp = 0;
            overlay.SetActive(true);
            action = ShowingResult2;
        }
        else
        {
            if (Quiz.instance.soloModeScreen.isSolo)
            {
                soloEnd.transform.localPosition = v3;
                soloEnd.SetActive(true);
            }
            else
            {
                dailyEnd.transform.localPosition = v3;
                dailyEnd.SetActive(true);
            }

            lerp = 0;
            action = ShowingResult3;
        }

    }

    public void Hide()
    {
        // Does nothing while hidden; otherwise runs Hiding from lerp 1 down to 0.
        if (!gameObject.activeInHierarchy) return;
        lerp = 1;
        action = Hiding;
    }

    void ShowingResult2(float dT)
    {
        lerp += dT * 2;
        v3 = Vector3.zero;
        // y moves from 1000 to 0 as lerp goes from 0 to 1.
        v3.y = Mathfx.Berp(1000, 0, Mathf.Clamp01(lerp));
        result2.transform.localPosition = v3;
        if (lerp > 1)
        {
            lerp = 1;
            action = null;
        }
    }

    void ShowingResult3(float dT)
    {
        lerp += dT * 2;
        v3 = Vector3.zero;
        v3.y = Mathfx.Berp(1000, 0, Mathf.Clamp01(lerp));
        // Only the panel for the current mode moves.
        if (Quiz.instance.soloModeScreen.isSolo)
        {
            soloEnd.transform.localPosition = v3;
        }
        else
        {
            dailyEnd.transform.localPosition = v3;
        }

        if (lerp > 1)
        {
            lerp = 1;
            action = null;
        }
    }

    void Hiding(float dT)
    {
        // Runs the slide backwards, taking result2 and the mode's end panel back up to y 1000.
        lerp -= dT * 2;
        v3 = Vector3.zero;
        v3.y = Mathfx.Berp(1000, 0, Mathf.Clamp01(lerp));
        result2.transform.localPosition = v3;
        if (Quiz.instance.soloModeScreen.isSolo)
        {
            soloEnd.transform.localPosition = v3;
        }
        else
        {
            dailyEnd.transform.localPosition = v3;
        }

        if (lerp <= 0)
        {
            lerp = 0;

            gameObject.SetActive(false);
            action = null;

            // The quiz moves on only when the solo mode screen is current.
            if (Quiz.instance.currScreen == Quiz.instance.soloModeScreen)
            {
                if (isEnd)
                    Quiz.instance.soloModeScreen.BuildAnswerAndSubmit();
                else
                    Quiz.instance.soloModeScreen.NextQuestion(true);
            }
        }
    }

    private void Update()
    {
        if (action != null)
            action(Time.deltaTime);
    }

    private void Start()
    {
        // Runs on the first show, since Awake deactivates the popup.
        dailyLeaderBoard.Initiate();
    }
}
