/*
 * Drives one quiz package button whose UI children double as its state: prices are stored in and
 * parsed from label text, and status is read back from which icons are active. Setting status
 * arranges the lock, end, claim and price badges and, when the free claim label shows, schedules a
 * local reminder. Start wires the button so a click shows an ended package's result, asks for
 * login and payment, or goes straight to creating the daily match through the shared Quiz
 * instance. OnEnable restores the layout captured in Start whenever the slot is shown again.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections;
using Utility;

[AddComponentMenu("Slots/PackageSlot")]
public class PackageSlot : MonoBehaviour
{

    [HideInInspector]
    public string maxQuestion;

    [HideInInspector]
    public string lastscore;

    [HideInInspector]
    public float multiplier;

    [HideInInspector]
    public string code;

    [HideInInspector]
    public string id;

    [HideInInspector]
    public string matchID;

    [HideInInspector]
    public string desc;

    [HideInInspector]
    public string language;

    [HideInInspector]
    public int gemsNeeded
    {
        get
        {
            // The price lives only in the third child's Text; int.Parse throws if that text is
            // empty or not a whole number, so the label must hold a number before status or the
            // click handler reads it.
            return int.Parse(priceInGems.transform.GetChild(2).GetComponent<Text>().text);
        }
        set
        {
            priceInGems.transform.GetChild(2).GetComponent<Text>().text = value + "";
        }
    }

    [HideInInspector]
    public int coinNeeded
    {
        get
        {
            return int.Parse(priceInCoin.transform.GetChild(2).GetComponent<Text>().text);
        }
        set
        {
            priceInCoin.transform.GetChild(2).GetComponent<Text>().text = value + "";
        }
    }
    /// <summary>
    /// get or set package current status
    /// </summary>

    [HideInInspector]
    public string status
    {
        // Checks run in a fixed order, so an active lock icon wins over every other marker; null
        // comes back when no marker is active in the hierarchy, which also happens whenever the
        // slot itself is inactive.
        get
        {
            if (lockedIcon.activeInHierarchy)
                return "locked";

            if (endedIcon.activeInHierarchy)
                return "end";

            if (progressText.transform.parent.gameObject.activeInHierarchy)
                return "play";

            if (claimLabel.activeInHierarchy)
                return "online";
            return null;
        }
        set
        {
            // gemsNeeded and coinNeeded must be set before status, because the badge choice below
            // reads them back from the price labels; the object is also renamed after the package
            // text.
            gameObject.name = package;
            // Both locked and online show the lock icon, and the unlocked icon is always the
            // opposite of it.
            lockedIcon.SetActive(value == "locked" || value == "online");
            unLockedIcon.SetActive(!lockedIcon.activeSelf);
            endedIcon.SetActive(value == "end");
            // For an online slot the claim label shows when both prices are 0, coins when only
            // coins cost and gems when only gems cost; with both prices above 0 none of the three
            // shows.
            claimLabel.SetActive(value == "online" && gemsNeeded == 0 && coinNeeded == 0);
            priceInCoin.SetActive(value == "online" && gemsNeeded == 0 && coinNeeded > 0);
            priceInGems.SetActive(value == "online" && gemsNeeded > 0 && coinNeeded == 0);
            // A play slot keeps whatever the progress setter wrote; end shows the maximum on both
            // sides and every other state restarts the count at 0.
            if (value == "end")
                progressText.text = "{0}/{0}".With(maxQuestion);
            else if (value != "play")
                progressText.text = "0/{0}".With(maxQuestion);
            // The claim label is checked in the hierarchy, so no reminder is scheduled while the
            // slot is inactive.
            if (claimLabel.activeInHierarchy)
            {
                DateTime today = System.DateTime.Now;
                // The target is 21:00 local time today; if that has passed the span is negative
                // and one day is added, e.g. at 22:30 the span is -1.5 h, becomes 22.5 h and the
                // reminder fires in 81000 seconds, while at 18:00 it fires in 10800 seconds.
                DateTime tomorrow = new DateTime(today.Year, today.Month, today.Day, 21, 0, 0, 0, DateTimeKind.Local);
                TimeSpan remainTime = tomorrow - today;
                TimeSpan secondsInDay = new TimeSpan(1, 0, 0, 0);
                if (remainTime.TotalSeconds < 0)
                {
                    remainTime = remainTime.Add(secondsInDay);
                }
                // Id 1120 is the same notification the click handler cancels when a match without
                // a matchID is started.
                Plugins.Android.Local.Notification.DelayedNotify(1120, (int)remainTime.TotalSeconds, "Your FREE DAILY QUESTIONS is going to EXPIRE, don't forget to claim it TODAY");
            }
        }
    }
    /// <summary>
    /// get or set package is ended
    /// </summary>
    [HideInInspector]
    public bool isEnded
    {
        get
        {
            return endedIcon.activeInHierarchy;
        }
        set
        {
            // Setting either value also reveals the progress panel.
            endedIcon.SetActive(value);
            progressText.transform.parent.gameObject.SetActive(true);
        }
    }

    [HideInInspector]
    public string progress
    {
        set
        {
            progressText.text = value;
        }
    }

    [HideInInspector]
    public string color
    {
        set
        {
            // Index 0 (normal) and -1 (an unknown name) both fall to colors[0], so colors needs a
            // sprite for each index of colorCode that is used.
            if (colorCode.IndexOf(value) > 0)
            {
                transform.GetChild(0).GetComponent<Image>().overrideSprite = colors[colorCode.IndexOf(value)];
            }
            else
            {
                transform.GetChild(0).GetComponent<Image>().overrideSprite = colors[0];
            }
        }
    }

    string _imgLink;
    [HideInInspector]
    public string imageLink
    {
        get
        {
            return _imgLink;
        }

        set
        {
            // The image shows only for a non-empty link and the package text is re-enabled each
            // time; an empty or unchanged link returns here before any new request.
            image.enabled = !string.IsNullOrEmpty(value);
            text.enabled = true;
            if (string.IsNullOrEmpty(value) || _imgLink == value) return;
            _imgLink = value;
            image.enabled = false;
            // A spinner is created under the image the first time and reused on later loads.
            if (image.GetComponentInChildren<Rotator>() == null)
                LoadingIndicator.Create(image.transform);
            else
                image.GetComponentInChildren<Rotator>().gameObject.SetActive(true);
            // The callback hides the spinner and swaps the text for the sprite; a callback for a
            // link that has since been replaced is ignored.
            Utility.SpriteCache.GetSprite(_imgLink, delegate (Sprite sprite)
            {
                if (_imgLink != value) return;
                if (image.GetComponentInChildren<Rotator>() != null)
                    image.GetComponentInChildren<Rotator>().gameObject.SetActive(false);

                image.overrideSprite = sprite;
                image.enabled = true;
                text.enabled = false;
            }, false);
        }
    }

    [HideInInspector]
    public bool featured
    {
        get
        {
            return featuredLabel.activeSelf;
        }
        set
        {
            featuredLabel.SetActive(value);
        }
    }

    [HideInInspector]
    public bool X2Score
    {
        get
        {
            return X2ScoreLabel.activeSelf;
        }
        set
        {
            X2ScoreLabel.SetActive(value);
        }
    }

    [HideInInspector]
    public string package
    {
        get
        {
            return text.text;
        }
        set
        {
            text.text = value;
        }
    }
    /// <summary>
    /// Holds the package name, which is both what the package property reads and writes and the
    /// label hidden once an image has loaded.
    /// </summary>
    [SerializeField]
    private Text text;

    [SerializeField]
    private GameObject featuredLabel;

    [SerializeField]
    private GameObject X2ScoreLabel;

    [SerializeField]
    private GameObject lockedIcon;

    [SerializeField]
    private GameObject unLockedIcon;

    [SerializeField]
    private GameObject endedIcon;

    [SerializeField]
    private GameObject claimLabel;

    [SerializeField]
    private GameObject priceInCoin;

    [SerializeField]
    private GameObject priceInGems;

    [SerializeField]
    private Text progressText;

    [SerializeField]
    private Image image;

    [SerializeField]
    private Sprite[] colors;

    /// <summary>
    /// A name's position in this list picks its sprite from colors.
    /// </summary>
    ArrayList colorCode = new ArrayList { "normal", "rare", "special", "legend" };

    Transform content;

    /// <summary>
    /// Stays 0 until Start has run, so the first OnEnable leaves the preferred height alone.
    /// </summary>
    float initialHeight;

    void OnEnable()
    {
        // Clearing the shared flag here re-enables clicks on every slot, and the content child is
        // snapped back to its parent's origin.
        wait = false;
        // OnEnable runs before Start on the first activation, so content may still be unassigned
        // here.
        if (content == null) content = transform.GetChild(0);
        content.localPosition = Vector3.zero;
        if (initialHeight > 0) GetComponent<LayoutElement>().preferredHeight = initialHeight;
    }

    /// <summary>
    /// Static, so one value is shared by all PackageSlot instances; while it is true every slot
    /// ignores clicks.
    /// </summary>
    private static bool wait;
    // Use this for initialization
    void Start()
    {
        content = transform.GetChild(0);
        GetComponent<Button>().onClick.AddListener(() =>
        {
            if (wait) return;
            // An ended package only shows its final result with lastscore; no match is created.
            if (endedIcon.activeInHierarchy)
            {
                Quiz.instance.selectedCategoryName = text.text;
                Quiz.instance.selectedCategoryCode = id;
                Quiz.instance.soloModeScreen.ShowEndGame(Quiz.instance.dailyPackageScreen.transform, lastscore, text.text);
                return;
            }
            Quiz.instance.dailyPackageScreen.selectedSlot = this;
            Quiz.instance.selectedCategoryName = text.text;
            // The payment flow applies only to a priced slot whose lock icon is showing; free or
            // already opened slots take the else branch.
            if ((coinNeeded > 0 || gemsNeeded > 0) && lockedIcon.activeInHierarchy)
            {
                if (Quiz.instance.isGuest)
                {
                    // Guests must log in first; the check and offer in onLoggedIn mirror the
                    // non-guest branch, reading prices and balances when login completes.
                    ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("LoginPrompt"), null, () =>
                    {
                        ConnectionManager.instance.ClosePopUp();
                        Quiz.instance.GetComponent<FBHelper>().onLoggedIn = () =>
                        {
                            if (coinNeeded > 0 && Quiz.instance.playerData.Coin < coinNeeded || gemsNeeded > 0 && Quiz.instance.playerData.Gems < gemsNeeded)
                            {
                                ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("NotEnoughPackageSlot").With((coinNeeded > 0 ? coinNeeded : gemsNeeded).ToString(), coinNeeded > 0 ? "COINS" : "GEMS"), null, null, null, () =>
                                {
                                    Quiz.instance.ChangeScreen(Quiz.instance.storeScreen);
                                }, "BUY {0}".With(coinNeeded > 0 ? "COINS" : "GEMS"), true);
                            }
                            else
                            {
                                ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("OpenPackageSlot").With((coinNeeded > 0 ? coinNeeded : gemsNeeded).ToString(), coinNeeded > 0 ? "COINS" : "GEMS"), null,
                                    () =>
                                    {
                                        ConnectionManager.instance.ClosePopUp();
                                    }, Lean.LeanLocalization.GetTranslationText("NoButton"),
                                    () =>
                                    {
                                        Quiz.instance.selectedCategoryCode = id;
                                        Quiz.instance.dailyPackageScreen.CreateDailyMatch(code, matchID);
                                        Quiz.GAV4LogEvent("fb_mobile_spent_credits", coinNeeded > 0 ? "COINS" : "GEMS", (Quiz.instance.soloModeScreen.isSolo ? "Solo " : "Daily ") + code, coinNeeded > 0 ? coinNeeded : gemsNeeded, true);
                                    }, Lean.LeanLocalization.GetTranslationText("YesButton"), false);
                            }
                        };
                        Quiz.instance.GetComponent<FBHelper>().LoginFacebook();
                    }, Lean.LeanLocalization.GetTranslationText("LoginButton"), null, null, true);
                }
                else
                {
                    // Affordability is checked per currency, e.g. coinNeeded 50 with 30 coins
                    // opens the not-enough popup whose button leads to the store, while with 80
                    // coins the confirm popup opens.
                    if (coinNeeded > 0 && Quiz.instance.playerData.Coin < coinNeeded || gemsNeeded > 0 && Quiz.instance.playerData.Gems < gemsNeeded)
                    {
                        ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("NotEnoughPackageSlot").With((coinNeeded > 0 ? coinNeeded : gemsNeeded).ToString(), coinNeeded > 0 ? "COINS" : "GEMS"), null, null, null,
                            () =>
                            {
                                Quiz.instance.ChangeScreen(Quiz.instance.storeScreen);
                            }, "BUY {0}".With(coinNeeded > 0 ? "COINS" : "GEMS"), true);
                    }
                    else
                    {
                        ConnectionManager.instance.ShowPopUp(Lean.LeanLocalization.GetTranslationText("OpenPackageSlot").With((coinNeeded > 0 ? coinNeeded : gemsNeeded).ToString(), coinNeeded > 0 ? "COINS" : "GEMS"), null,
                            () =>
                            {
                                ConnectionManager.instance.ClosePopUp();
                            }, Lean.LeanLocalization.GetTranslationText("NoButton"),
                            () =>
                            {
                                // Only the Yes choice sets the category, creates the match and
                                // logs the amount and currency spent.
                                Quiz.instance.selectedCategoryCode = id;
                                Quiz.instance.dailyPackageScreen.CreateDailyMatch(code, matchID);
                                Quiz.GAV4LogEvent("fb_mobile_spent_credits", coinNeeded > 0 ? "COINS" : "GEMS", (Quiz.instance.soloModeScreen.isSolo ? "Solo " : "Daily ") + code, coinNeeded > 0 ? coinNeeded : gemsNeeded, true);
                            }, Lean.LeanLocalization.GetTranslationText("YesButton"), false);
                    }
                }
            }
            else
            {
                // Starting a match without a matchID cancels the pending daily reminder scheduled
                // by the status setter.
                if (string.IsNullOrEmpty(matchID))
                    StartCoroutine(Plugins.Android.Local.Notification.Cancel(1120));
                Quiz.instance.selectedCategoryCode = id;
                Quiz.instance.dailyPackageScreen.CreateDailyMatch(code, matchID);
            }
        });
        // Captured once, for OnEnable to restore on later activations.
        initialHeight = GetComponent<LayoutElement>().preferredHeight;
    }
    // Update is called once per frame
    void Update()
    {
        if (Quiz.busy) return;
    }
}
