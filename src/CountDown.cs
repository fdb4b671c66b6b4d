/*
 * Shows a countdown to the next daily reset. StartCountDown asks ConnectionManager for match info
 * in Solo or Daily mode. OnGetInfo turns the reply into timeLeft and starts CountingDown, which
 * ticks once a second. At zero, CountingDown asks the daily package screen for its package list
 * and requests match info again, so the cycle repeats. Each failed request offers a retry through
 * StartCountDown or quits the application.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections;
using Utility;

public class CountDown : MonoBehaviour
{
    [SerializeField]
    private Text countDownText;

    /// <summary>
    /// Created once and reused for every tick, so no new wait object is made each second.
    /// </summary>
    private WaitForSeconds wfs = new WaitForSeconds(1f);
    private TimeSpan oneSecond = new TimeSpan(0, 0, 1);
    private TimeSpan timeLeft;

    private void Start()
    {
    }

    public void StartCountDown()
    {
        if (ConnectionManager.instance.popupIsVisible)
        {
            ConnectionManager.instance.ClosePopUp();
        }

        ConnectionManager.instance.GetMatchInfo(Quiz.instance.soloModeScreen.isSolo ? "Solo" : "Daily", (res) => OnGetInfo(res), (err) =>
        {
            ConnectionManager.instance.ShowPopUp(err, null, () =>
            {
                StartCountDown();
            }
            , Lean.LeanLocalization.GetTranslationText("RetryButton"), Application.Quit, Lean.LeanLocalization.GetTranslationText("QuitButton"), false);
        }
        , false, false);
    }

    private void OnGetInfo(string res)
    {
        // Stops any earlier countdown so only one coroutine decrements timeLeft.
        StopAllCoroutines();


        var dict = MiniJSON.Json.Deserialize(res) as System.Collections.Generic.Dictionary<string, object>;
        var lastdaydatetime = DateTime.Parse(dict.Field<string>("datetime"));
        var hitTime = DateTime.Parse(dict.Field<string>("hittimestamp"));

        // Rounds the server time up to the next midnight: a datetime of 21:30:00 becomes the
        // following day at 00:00:00, so timeLeft starts at 2h30m.
        var newdttime = lastdaydatetime.AddDays(1);
        newdttime = newdttime.AddHours(-newdttime.Hour);
        newdttime = newdttime.AddMinutes(-newdttime.Minute);
        newdttime = newdttime.AddSeconds(-newdttime.Second);
        newdttime = newdttime.AddMilliseconds(-newdttime.Millisecond);
        timeLeft = newdttime - DateTime.Parse(dict.Field<string>("datetime"));
        // The time since hittimestamp is taken off and two minutes are added: with 10 minutes
        // elapsed, 2h30m becomes 2h22m.
        var ts = DateTime.UtcNow - hitTime;

        timeLeft -= ts;
        timeLeft += new TimeSpan(0, 2, 0);
        Logger.Log("TS :" + ts.ToString());

        // Unity cannot start a coroutine on an inactive object, so the countdown only begins while
        // this one is active.
        if (gameObject.activeInHierarchy)
        {

            StartCoroutine(CountingDown());
        }
    }

    private IEnumerator CountingDown()
    {
        // Checked before each wait, so a timeLeft of zero or less goes straight to the refresh
        // below.
        while (timeLeft.TotalSeconds > 0)
        {
            yield return wfs;
            timeLeft = timeLeft.Subtract(oneSecond);

            if (countDownText.IsActive())
            {
                // Total hours, so a wait over a day (up to a day plus two minutes) keeps its days.
                countDownText.text = "{0}:{1}:{2}".With(((int)timeLeft.TotalHours).ToString("00"), timeLeft.Minutes.ToString("00"), timeLeft.Seconds.ToString("00"));
            }
        }

        // OnGetInfo, reached through this second request, starts the countdown for the next
        // period.
        Quiz.instance.dailyPackageScreen.GetPackageListSeamless(true);
        ConnectionManager.instance.GetMatchInfo(Quiz.instance.soloModeScreen.isSolo ? "Solo" : "Daily", (res) => OnGetInfo(res), (err) =>
        {
            ConnectionManager.instance.ShowPopUp(err, null, () =>
            {
                StartCountDown();
            }
           , Lean.LeanLocalization.GetTranslationText("RetryButton"), Application.Quit, Lean.LeanLocalization.GetTranslationText("QuitButton"), false);
        }
        , false, true);

    }


}
