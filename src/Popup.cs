/*
 * Runs a shared modal popup that switches between a dialog, a tips panel, a progress panel, a
 * daily reward view and a referral code info view. ShowPopUp rebuilds the message and up to two
 * buttons on every call. While a daily reward is showing, ShowPopUp does nothing and ordinary
 * closes leave the popup open until the daily reward path closes it. Closing waits three frames in
 * a coroutine held in co, and every Show method stops a pending close so new content is not
 * hidden. Escape presses the close button, else the right button, else the left.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
 
public class PopUp : MonoBehaviour {
 
	[SerializeField] private GameObject icon;
	[SerializeField] private GameObject tips;
	[SerializeField] private GameObject dialog;
	[SerializeField] private GameObject progress;
    [SerializeField] private GameObject dailyReward;
    [SerializeField] private GameObject referalCodeInfo;
    [SerializeField] private GameObject watchVideoPopup;
	
	[SerializeField] private Text message;
	[SerializeField] private Text leftButtonText;
	[SerializeField] private Text rightButtonText;

    [Header("Code Info")]
    [SerializeField]
    private GameObject closeBtn;
    [SerializeField]
    private Button infoCodeOkBtn;
    [SerializeField]
    private Image loadingBar;

    [Header("Watch Video")]
    [SerializeField]
    private Button watchVideoBtn;
    [SerializeField]
    private Button payCoinBtn;

	private Button leftButton;
	private Button rightButton;
    private Button screenButton;

    /// <summary>
    /// True from ShowDailyReward until CloseDailyReward or a completed ClosePopUp(true); blocks
    /// ShowPopUp and ordinary closes meanwhile.
    /// </summary>
    private bool dailyRewardIsShowing = false;
    /// <summary>
    /// Set by ShowReferalCodeInfo so that Escape also closes the code info.
    /// </summary>
    private bool codeInfoIsShowing = false;

    /// <summary>
    /// The pending delayed close, or null; at most one runs at a time.
    /// </summary>
    private Coroutine co;
	
    /// <summary>
    /// Write-only; sets the loading bar's image fill, where 0 is empty and 1 is full.
    /// </summary>
    public float loadingProgress
    {
        set
        {
            loadingBar.fillAmount = value;
        }
    }

	void Start () {
		// Each button is the parent of its label; the full-screen button is the grandparent of the
		// message text.
		leftButton = leftButtonText.transform.parent.GetComponent<Button>();
		rightButton = rightButtonText.transform.parent.GetComponent<Button>();
        screenButton = message.transform.parent.parent.GetComponent<Button>();
        dailyReward.SetActive(false);
        tips.SetActive(false);
        progress.SetActive(false);
        tips.SetActive(false);
        referalCodeInfo.SetActive(false);
        dailyRewardIsShowing = false;
        // OK on the code info closes through the normal delayed path.
        infoCodeOkBtn.onClick.AddListener(() => { ClosePopUp(false); });
	}
    public void CloseDailyReward()
    {
        dailyRewardIsShowing = false;
        dailyReward.SetActive(false);
        gameObject.SetActive(false);
    }
    public void ClosePopup()
    {
        ClosePopUp(false);
    }
    public void ClosePopUp(bool isDailyReward, bool immediateClose = false)
    {
        Logger.Log("CLOSING POP UP IN 3 FRAMES");
        // A coroutine cannot start on an inactive object, so closes are skipped when hidden; a
        // call while a close is pending is also ignored.
        if (gameObject.activeInHierarchy && co == null)
            co = StartCoroutine(_ClosePopUp(isDailyReward));
    }

    public void ClosePopupImmediately()
    {
        // Hides at once unless a daily reward is showing; a pending delayed close is left running.
        if (!dailyRewardIsShowing)
        {
            Logger.Log("Close Immediately");

            gameObject.SetActive(false);               
        }
        else
        {
            Logger.Log("Daily reward showing");
        }
    }

    IEnumerator _ClosePopUp(bool isDailyReward)
    {
        // Three frames pass before hiding; a Show call during them stops this coroutine and the
        // popup stays.
        yield return 0;
        yield return 0;
        yield return 0;

        Logger.Log("CLOSE POP UP");
        // An ordinary close hides only when no daily reward is shown; a daily reward close clears
        // the flag and always hides.
        if (isDailyReward || !dailyRewardIsShowing)
        {
            if(isDailyReward)
            {
                dailyRewardIsShowing = false;
                Logger.Log("daily reward close");
            }
 
            gameObject.SetActive(false);
        }
        // Cleared so a later ClosePopUp can start a new close.
        co = null;
    }

    public void ShowDailyReward(List<object> list)
    {
        dailyRewardIsShowing = true;
        // The reward list is handed to DailyLogin before the view is activated.
        dailyReward.GetComponent<DailyLogin>().content = list;
        tips.SetActive(false);
        progress.SetActive(false);
        referalCodeInfo.SetActive(false);
        dailyReward.SetActive(true);
        gameObject.SetActive(true);
        Logger.Log("OPEN POP UP");
        if (co != null)
        {
            StopCoroutine(co);
            co = null;
        }
    }

    public void ShowPopUp(string text, bool showIcon, bool isTips, List<object> progressList = null, System.Action onRightButton = null, System.Action onLeftButton = null, string rightText = null, string leftText = null, bool showCloseBtn = false)
    {
        // The whole call is dropped while a daily reward is showing, so its arguments are lost.
        if (!dailyRewardIsShowing)
        {
            dailyReward.SetActive(false);
            loadingProgress = 0;

            // Buttons are fetched again here in case this runs before Start.
            if (leftButton == null)
            {
                leftButton = leftButtonText.transform.parent.GetComponent<Button>();
            }
            if (rightButton == null)
            {
                rightButton = rightButtonText.transform.parent.GetComponent<Button>();
            }
            if (screenButton == null)
            {
                screenButton = message.transform.parent.parent.GetComponent<Button>();
            }

            closeBtn.SetActive(showCloseBtn);
            icon.SetActive(showIcon);
            // Panel choice: tips when isTips and no progressList; dialog when neither; with a
            // progressList both are hidden and the progress panel shows instead.
            tips.SetActive(isTips && progressList == null);
            dialog.SetActive(!isTips && progressList == null);
            referalCodeInfo.SetActive(false);
            codeInfoIsShowing = false;
            message.text = text;

            // Every call removes old listeners, so callbacks from an earlier popup cannot fire;
            // the screen button is left with none.
            screenButton.onClick.RemoveAllListeners();

            leftButton.onClick.RemoveAllListeners();
            leftButton.gameObject.SetActive(false);

            rightButton.onClick.RemoveAllListeners();
            rightButton.gameObject.SetActive(false);

            // A button appears only when its callback is given. For example, passing only
            // onRightButton shows a single right button with rightText. The buttons do not close
            // the popup; their callbacks must.
            if (onLeftButton != null)
            {
                leftButtonText.text = leftText;
                leftButton.gameObject.SetActive(true);
                leftButton.onClick.AddListener(delegate
                {
                    onLeftButton.SafeInvoke();
                    
                });
            }

            if (onRightButton != null)
            {
                rightButtonText.text = rightText;
                rightButton.gameObject.SetActive(true);
                rightButton.onClick.AddListener(delegate
                {
                    onRightButton.SafeInvoke();

                });
            }

            gameObject.SetActive(true);
            // The progress panel is filled by BadgesPopUpScreen.Show with the list.
            if (progressList != null)
            {
                progress.GetComponent<BadgesPopUpScreen>().Show(progressList);
            }
            else
                progress.SetActive(false);
            if (co != null) {
                StopCoroutine(co);
                co = null;
            }
        }
    }

    public void ShowReferalCodeInfo()
    {
        tips.SetActive(false);
        progress.SetActive(false);
        // Only tips, progress and the watch-video view are hidden; the dialog and daily reward
        // views keep their state.
        watchVideoPopup.SetActive(false);
        referalCodeInfo.SetActive(true);

        infoCodeOkBtn.gameObject.SetActive(true);

        codeInfoIsShowing = true;

        gameObject.SetActive(true);
        // A pending close is stopped, so it cannot hide this info.
        if (co != null)
        {
            StopCoroutine(co);
            co = null;
        }
    }

    public void ShowWatchVideo(System.Action onWatch, System.Action onPay)
    {
    }

	// Update is called once per frame
	void Update () {
		
		// Sending submitHandler acts like pressing the chosen button, so its listeners run just as
		// on a click.
		if (Input.GetKeyDown(KeyCode.Escape)) {
            if (closeBtn.activeInHierarchy)
            {
                ExecuteEvents.Execute(closeBtn,
                                     new BaseEventData(UnityEngine.EventSystems.EventSystem.current),
                                     ExecuteEvents.submitHandler);
            }
            else
            if (rightButton.gameObject.activeInHierarchy)
            {
                ExecuteEvents.Execute(rightButton.gameObject,
                                     new BaseEventData(UnityEngine.EventSystems.EventSystem.current),
                                     ExecuteEvents.submitHandler);
            }
            else if (leftButton.gameObject.activeInHierarchy)
            {
                ExecuteEvents.Execute(leftButton.gameObject,
                                     new BaseEventData(UnityEngine.EventSystems.EventSystem.current),
                                     ExecuteEvents.submitHandler);
            }

            // The code info view is additionally closed through the delayed path.
            if (codeInfoIsShowing)
            {
                codeInfoIsShowing = false;
                ClosePopup();
            }
		}
	}
}
