/*
 * Show fills one reward message row: its texts, a claim status, an expiry countdown and a sprite
 * picked by reward type, amount and whether time is left. The claim status has no field of its
 * own; it is read back from whether the claim button is active, and the claimed label mirrors it.
 * ShowTime recomputes the remaining time against a server-adjusted clock, and the UpdateTime
 * coroutine reruns it every second until that time reaches zero. Claim stops the countdown and
 * sends the request. ClaimSuccess applies the returned status and balances, and an error popup
 * restarts the countdown when it is closed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Utility;
using MiniJSON;
using Lean;

/// <summary>
/// Inbox slot shows a reward message with its expiry time and a claim button
/// </summary>
[AddComponentMenu("Slots/Inbox")]
public class InboxSlot : MonoBehaviour {
  [SerializeField]
  private Text title;

  [SerializeField]
  private Text text;

  [SerializeField]
  private Text expiryDate;

  [SerializeField]
  private Text amount;

  [SerializeField]
  private Text claimed;

  [SerializeField]
  private Text expired;

  [SerializeField]
  private Color normal;

  [SerializeField]
  private Color almostExpired;

  [SerializeField]
  private Image pic;

  [SerializeField]
  private Button claimBtn;

  [SerializeField]
  private Rotator loadingImage;

  [SerializeField]
	private Sprite coinSImage;
	[SerializeField]
	private Sprite coinSExpiredImage;

	[SerializeField]
	private Sprite coinMImage;
	[SerializeField]
	private Sprite coinMExpiredImage;

	[SerializeField]
	private Sprite coinLImage;
	[SerializeField]
	private Sprite coinLExpiredImage;

	[SerializeField]
	private Sprite gemSImage;
	[SerializeField]
	private Sprite gemSExpiredImage;

	[SerializeField]
	private Sprite gemMImage;
	[SerializeField]
	private Sprite gemMExpiredImage;

	[SerializeField]
	private Sprite gemLImage;
	[SerializeField]
	private Sprite gemLExpiredImage;

	[SerializeField]
	private Sprite packageImage;
	[SerializeField]
	private Sprite packageExpiredImage;


  /// <summary>
  /// Remaining time as of the last ShowTime call; Show picks expired or live sprites from its sign,
  /// so ShowTime has to run before the imagery step.
  /// </summary>
  private TimeSpan ts;

  /// <summary>
  /// 1 means claimable. The getter reads the button's activeInHierarchy, so it returns whatever
  /// ShowTime, Claim or the setter last left there, and 0 while the slot is inactive. The setter
  /// shows the button for 1 and the claimed label for any other value.
  /// </summary>
  private int status {
    get
    {
      return claimBtn.gameObject.activeInHierarchy ? 1 : 0;
    }
    set
    {
      claimBtn.gameObject.SetActive(value == 1);
      claimed.gameObject.SetActive(value != 1);
    }
  }
  private string rewardType;
	private int rewardValue;

  private string imgLink;

  private string id;

  private DateTime expiryTime;

  /// <summary>
  /// A single WaitForSeconds is built once and reused on every tick.
  /// </summary>
  private WaitForSeconds waitOneSec = new WaitForSeconds(1.0f);
  /// <summary>
  /// This handle to the running countdown lets Show and Claim stop it before starting another, so
  /// two coroutines never tick the same row.
  /// </summary>
  private Coroutine updateTime;

  /// <summary>
  /// An _expiryTime of DateTime.MinValue means the message never expires.
  /// </summary>
  public void Show(string _title, string imageLink, string desc, string _id, int _status, DateTime _expiryTime, string _rewardType, int value, string code)
  {
    // update variables locally
    imgLink = imageLink;
    // Set before ShowTime, which reads status to blank the countdown and to decide the claim
    // button.
    status = _status;

    // print variables
    title.text = _title;
    text.text = desc;
    // The object must be active before StartCoroutine below, because Unity will not start a
    // coroutine on an inactive object; the status getter also depends on it.
    gameObject.SetActive(true);

    // register ID
    id = _id;

    // Check expiry date
    if (_expiryTime != DateTime.MinValue)
    {
	    expiryTime = _expiryTime;
	    // Called once right away so the text and ts are correct now, not after the first
	    // one-second wait.
	    ShowTime();
	    if (updateTime != null)
	    {
	    	StopCoroutine(updateTime);
	    }
	    updateTime = StartCoroutine(UpdateTime());
    } else {
	    // Any positive value works here; 999 seconds makes the sprite choice below treat a
	    // non-expiring message as live.
	    ts = TimeSpan.FromSeconds(999);
	    expiryTime = _expiryTime;
	    claimBtn.gameObject.SetActive(status==1);
	    expired.gameObject.SetActive(false);
	    expiryDate.text = " ";
    }

    // show imagery
    if (_rewardType == "coin")
    {
    	amount.text = value.ToString();
    	amount.gameObject.SetActive(true);
        // Size tiers: a value of 5 gets the S sprite, 50 gets M, and 100 or more gets L.
        if (value < 10)
        {
            pic.overrideSprite = ts.TotalSeconds > 0 ? coinSImage : coinSExpiredImage;
        }
        else if (value < 100)
        {
            pic.overrideSprite = ts.TotalSeconds > 0 ? coinMImage : coinMExpiredImage;
        }
        else
        {
            pic.overrideSprite = ts.TotalSeconds > 0 ? coinLImage : coinLExpiredImage;
        }
    }
    else if (_rewardType == "gem")
    {
    	amount.text = value.ToString();
    	amount.gameObject.SetActive(true);
        // Same tiers as coins: under 10, under 100, then everything larger.
        if (value < 10)
        {
            pic.overrideSprite = ts.TotalSeconds > 0 ? gemSImage : gemSExpiredImage;
        }
        else if (value < 100)
        {
            pic.overrideSprite = ts.TotalSeconds > 0 ? gemMImage : gemMExpiredImage;
        }
        else
        {
            pic.overrideSprite = ts.TotalSeconds > 0 ? gemLImage : gemLExpiredImage;
        }
    }
    else if (_rewardType == "package")
    {
    	// Packages show no amount, but the value is still stored below.
    	amount.gameObject.SetActive(false);
        pic.overrideSprite = ts.TotalSeconds > 0 ? packageImage : packageExpiredImage;
    }

	rewardType = _rewardType;
	rewardValue = value;

    // Show always ends with the loading spinner hidden.
    loadingImage.gameObject.SetActive(false);
  }

  private void Start()
  {
  }

  private void ShowTime()
  {
    // Remaining time is expiry minus the current UTC time shifted by the client-server delta. For
    // example, with expiry at 12:00, UTC now 11:00 and a delta of +10 minutes, ts is 50 minutes,
    // so the minutes branch runs and uses the almostExpired colour.
    ts = expiryTime - (DateTime.UtcNow + Quiz.instance.clientServerDeltaTime);
    if (ts.TotalSeconds > 0)
    {
      // For example, 1 day 5 hours is formatted as "01" and "05"; only the last hour uses the
      // warning colour.
      if (ts.TotalDays >= 1)
      {
        expiryDate.text = Lean.LeanLocalization.GetTranslationText("InboxExpiredDays").With(ts.Days.ToString("00"), ts.Hours.ToString("00"));
        expiryDate.color = normal;
      }
      else if (ts.TotalHours >= 1)
      {
        expiryDate.text = Lean.LeanLocalization.GetTranslationText("InboxExpiredHours").With(ts.Hours.ToString("00"), ts.Minutes.ToString("00"));
        expiryDate.color = normal;
      }
      else
      {
        expiryDate.text = Lean.LeanLocalization.GetTranslationText("InboxExpiredMinutes").With(ts.Minutes.ToString("00"), ts.Seconds.ToString("00"));
        expiryDate.color = almostExpired;
      }
    }
    else {
    	// Once the time has run out, the minutes format is reused with zeros.
    	expiryDate.text = Lean.LeanLocalization.GetTranslationText("InboxExpiredMinutes").With("00", "00");
        expiryDate.color = almostExpired;
    }

    // A claimed message shows no countdown text.
    if (status == 0)
    {
      expiryDate.text = " ";
    }

    claimBtn.gameObject.SetActive(ts.TotalSeconds > 0 && status == 1);
    // The expired label appears only for a message that is past its time and not already shown as
    // claimed.
    expired.gameObject.SetActive(ts.TotalSeconds <= 0 && !claimed.gameObject.activeInHierarchy);

  }

  private IEnumerator UpdateTime()
  {
    // The loop ends on the tick where ShowTime leaves ts at or below zero, so the expired state is
    // drawn once before it stops.
    while (ts.TotalSeconds > 0)
    {
      yield return waitOneSec;
      ShowTime();
    }
  }

  public void Claim()
  {
    if (updateTime != null)
    {
      StopCoroutine(updateTime);
    }
    // Hiding the button blocks repeat taps while the request is pending.
    claimBtn.gameObject.SetActive(false);
    loadingImage.gameObject.SetActive(true);
    
    ConnectionManager.instance.ClaimInbox(id, (result) =>
        {
          ClaimSuccess(result);
        }, (error) =>
        {
          ConnectionManager.instance.ShowPopUp(error, null, () =>
              {
                // On failure the countdown restarts, since Claim stopped it; a message without an
                // expiry date has none.
                if (expiryTime != DateTime.MinValue)
                  updateTime = StartCoroutine(UpdateTime());
                loadingImage.gameObject.SetActive(false);
                // This uses ts from the last ShowTime, so an expired message gets no button back.
                claimBtn.gameObject.SetActive(ts.TotalSeconds > 0);
                ConnectionManager.instance.ClosePopUp();
              }, LeanLocalization.GetTranslationText("CloseButton"), null, null, false);
        });
  }

  /// <summary>
  /// The response is a JSON object with "status" and optional "coin" and "gold". The values are
  /// assigned as new balances, not added, and "gold" goes to Gems.
  /// </summary>
  private void ClaimSuccess(string res)
  {
    Logger.Log(res);
    loadingImage.gameObject.SetActive(false);
    var resJson = Json.Deserialize(res) as Dictionary<string, object>;
    // The button was hidden in Claim; a returned status of 1 shows it again, and any other value
    // shows the claimed label.
    status = resJson.Field<int>("status");

    if (resJson.ContainsKey("coin"))
    {
    	Quiz.instance.playerData.Coin = resJson.Field<int>("coin");
    }

    if (resJson.ContainsKey("gold"))
    {
    	Quiz.instance.playerData.Gems = resJson.Field<int>("gold");
    }

    Quiz.instance.mainMenu.RefreshInfo(null, false);
  }
}
