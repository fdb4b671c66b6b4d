/*
 * Drives one clickable package tile in the solo quiz menu, where the tile's own UI objects hold
 * its state. Prices live in child Text labels, status is read back from which icons are active,
 * and progress comes from a "done/total" label. Screen code fills the public fields and setters,
 * and Start wires the Button. A click then does one of three things: it opens an ended package's
 * result, it drills into a group, or it checks a dependency and a price before asking the
 * sub-package screen to create a match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lean;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu ("Slots/Solo PackageSlot")]
public class SoloPackageSlot : MonoBehaviour
{
    /// <summary>
    /// Score handed to the end-game view when an ended tile is clicked on the sub-package screen.
    /// </summary>
    [HideInInspector]
    public string lastScore;

    /// <summary>
    /// Total question count, written into the progress label by the status setter.
    /// </summary>
    [HideInInspector]
    public string maxQuestion;

    /// <summary>
    /// Package code sent with tree-list and match requests. Sibling tiles also compare their
    /// dependency against it.
    /// </summary>
    [HideInInspector]
    public string code;

    [HideInInspector]
    public string id;

    /// <summary>
    /// Code of a sibling package that must be at least half done before this one can be started.
    /// </summary>
    [HideInInspector]
    public string dependency;

    /// <summary>
    /// Match identifier passed with code to CreateSoloMatch.
    /// </summary>
    [HideInInspector]
    public string matchID;

    [HideInInspector]
    public string desc;

    [HideInInspector]
    public string language;

    [SerializeField]
    private Image idIndicator;

    [SerializeField]
    private Text text;

    /// <summary>
    /// The gem price is stored only as the text of priceInGems' third child label. Reading it
    /// parses that text, so a non-numeric label throws, and a tile with no priceInGems reads as
    /// free. Writing to a tile without a price object does nothing.
    /// </summary>
    [HideInInspector]
    public int gemsNeeded {
        get
        {
            if (priceInGems == null)
                return 0;
            else
                return int.Parse (priceInGems.transform.GetChild (2).GetComponent<Text> ().text);
        }
        set
        {
            if (priceInGems != null)
                priceInGems.transform.GetChild (2).GetComponent<Text> ().text = value.ToString ();
        }
    }

    /// <summary>
    /// Coin price, kept the same way as gemsNeeded, in the third child label of priceInCoin.
    /// </summary>
    [HideInInspector]
    public int coinNeeded {
        get
        {
            if (priceInCoin == null)
                return 0;
            else
                return int.Parse (priceInCoin.transform.GetChild (2).GetComponent<Text> ().text);
        }
        set
        {
            if (priceInCoin != null)
                priceInCoin.transform.GetChild (2).GetComponent<Text> ().text = value.ToString ();
        }
    }

    /// <summary>
    /// Raw package data forwarded to SetPackageList when an old-API tile is clicked.
    /// </summary>
    [HideInInspector]
    public Dictionary<string, object> payLoad;

    /// <summary>
    /// Chooses the old-API path on click: the tile switches screens and passes payLoad instead of
    /// requesting a tree list or creating a match.
    /// </summary>
    [HideInInspector]
    public bool usingOldAPI;

    // NEW API Data In here
    [HideInInspector]
    public string status {
        // Status is derived from the icons rather than stored, so the getter only reflects what a
        // setter last switched on.
        get
        {
            // Checks run in priority order, so an active locked icon wins over every other icon.
            // When no icon is active, the getter returns null.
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
        // Toggles each present UI object for the given status and leaves missing ones alone.
        set
        {
            // Renames the GameObject to the package label text, which keeps tiles findable by
            // package name in the hierarchy.
            name = package;
            if (lockedIcon != null)
                lockedIcon.SetActive (value == "locked" || value == "online");
            if (unLockedIcon != null)
                unLockedIcon.SetActive (!lockedIcon.activeSelf);
            if (endedIcon != null)
                endedIcon.SetActive (value == "end");
            // Exactly one offer widget shows for an "online" tile. The claim label shows when both
            // prices are 0, the coin price when only coins cost something, and the gem price when
            // only gems do. If both prices are above 0, none of them shows.
            if (claimLabel != null)
                claimLabel.SetActive (value == "online" && gemsNeeded == 0 && coinNeeded == 0);
            if (priceInCoin != null)
                priceInCoin.SetActive (value == "online" && gemsNeeded == 0 && coinNeeded > 0);
            if (priceInGems != null)
                priceInGems.SetActive (value == "online" && gemsNeeded > 0 && coinNeeded == 0);
            // With maxQuestion "10", "end" writes "10/10" and any other status except "play"
            // writes "0/10". "play" keeps whatever progress text is already there.
            if (progressText != null)
            {
                if (value == "end")
                    progressText.text = "{0}/{0}".With (maxQuestion);
                else if (value != "play")
                    progressText.text = "0/{0}".With (maxQuestion);
            }
        }
    }
    // END

    // OLD API DATA in here
    [HideInInspector]
    public bool isEnded {
        // Old-API ended flag, read from whether the ended icon is visible in the hierarchy.
        get
        {
            return endedIcon.activeInHierarchy;
        }
        // Marking a tile ended hides the lock and the progress panel. Clearing the flag shows both
        // of them.
        set
        {
            endedIcon.SetActive (value);
            lockedIcon.SetActive (!value);
            progressText.transform.parent.gameObject.SetActive (!value);
        }
    }

    /// <summary>
    /// Old-API flag, read from the visibility of the progress label's parent panel.
    /// </summary>
    [HideInInspector]
    public bool isInProgress {
        get
        {
            return progressText.transform.parent.gameObject.activeInHierarchy;
        }
        // In progress shows the progress panel and hides both the lock and the ended icon.
        // Clearing it does the reverse.
        set
        {
            lockedIcon.SetActive (!value);
            endedIcon.SetActive (!value);
            progressText.transform.parent.gameObject.SetActive (value);
        }
    }
    // End

    private ArrayList colorCode = new ArrayList { "green", "purple", "gold", "orange" };

    /// <summary>
    /// Picks the background sprite for child 0 by position in colorCode, so "purple" uses
    /// colors[1]. "green" and any unknown name both fall through to colors[0], so colors needs at
    /// least as many entries as colorCode.
    /// </summary>
    [HideInInspector]
    public string color {
        set
        {
            if (colorCode.IndexOf (value) > 0)
            {
                transform.GetChild (0).GetComponent<Image> ().overrideSprite = colors [colorCode.IndexOf (value)];
            }
            else
            {
                transform.GetChild (0).GetComponent<Image> ().overrideSprite = colors [0];
            }
        }
    }

    /// <summary>
    /// Its parent object is the progress panel, whose active state encodes the "play" and
    /// in-progress states.
    /// </summary>
    [SerializeField]
    private Text progressText;

    [SerializeField]
    private Image image;

    [SerializeField]
    private Image categoryImage;

    /// <summary>
    /// Text in "done/total" form. A dependent tile parses it on click to judge whether this package
    /// is half finished.
    /// </summary>
    [HideInInspector]
    public string progress {
        get
        {
            return this.progressText.text;
        }
        set
        {
            this.progressText.text = value;
        }
    }

    /// <summary>
    /// Last link actually requested. It guards against reloading the same image and against late
    /// callbacks.
    /// </summary>
    private string _imgLink;

    /// <summary>
    /// Group tiles load into categoryImage and content tiles load into image, and each follows the
    /// same steps.
    /// </summary>
    [HideInInspector]
    public string imageLink {
        get {
            return _imgLink;
        }
        set {
            // An empty link hides the image and shows the text label. A link equal to the current
            // one also only re-enables the label, with no new request.
            if(isGroup)
            {
                this.categoryImage.enabled = !string.IsNullOrEmpty(value);

                if (string.IsNullOrEmpty(value) || _imgLink == value)
                {
                    text.enabled = true;
                    return;
                }

                // The link is recorded before the request so the callback can tell whether it is
                // still current.
                _imgLink = value;
                text.enabled = false;
                categoryImage.enabled = false;

                // Reuses an existing spinner (a Rotator child) if one is there, and creates one
                // only the first time.
                if (categoryImage.GetComponentInChildren<Rotator>() == null)
                {
                    LoadingIndicator.Create(categoryImage.transform);
                }
                else
                {
                    categoryImage.GetComponentInChildren<Rotator> ().gameObject.SetActive (true);
                }

                // A callback for a link that has since been replaced is ignored; the current
                // one hides the spinner and shows the image.
                Utility.SpriteCache.GetSprite(_imgLink, (sprite) => {
                    if (_imgLink != value) return;
                    this.categoryImage.overrideSprite = sprite;
                    if (categoryImage.GetComponentInChildren<Rotator>() != null)
                    {
                        categoryImage.GetComponentInChildren<Rotator>().gameObject.SetActive(false);
                    }
                    this.categoryImage.enabled = true;
                });
            }else
            {
                // Content-tile branch, identical to the group branch but targeting image.
                this.image.enabled = !string.IsNullOrEmpty (value);

                if (string.IsNullOrEmpty (value) || _imgLink == value)
                {
                    text.enabled = true;
                    return;
                }

                _imgLink = value;
                text.enabled = false;
                image.enabled = false;

                if (image.GetComponentInChildren<Rotator>() == null)
                {
                    LoadingIndicator.Create(image.transform);
                }
                else
                {
                    image.GetComponentInChildren<Rotator> ().gameObject.SetActive (true);
                }
                // Late callbacks for a replaced link are dropped. The current callback hides the
                // spinner and shows the sprite.
                Utility.SpriteCache.GetSprite (_imgLink, (sprite) => {
                    if (_imgLink != value) return;
                    this.image.overrideSprite = sprite;
                    if (image.GetComponentInChildren<Rotator>() != null)
                    {
                        image.GetComponentInChildren<Rotator>().gameObject.SetActive(false);
                    }
                    this.image.enabled = true;
                });
            }
        }
    }

    /// <summary>
    /// Package list screen that owns this tile. Group clicks push depth onto it and feed it the
    /// fetched list.
    /// </summary>
    [HideInInspector]
    public SoloPackageScreen soloPackageScreen;

    [SerializeField]
    private GameObject featuredLabel;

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

    /// <summary>
    /// Background sprites indexed in the same order as colorCode.
    /// </summary>
    [SerializeField]
    private Sprite[] colors;

    [HideInInspector]
    public bool featured {
        get
        {
            return featuredLabel.activeSelf;
        }
        set
        {
            featuredLabel.SetActive (value);
        }
    }

    /// <summary>
    /// Marks a category that opens a nested list instead of a playable package. It also selects
    /// which image imageLink loads into.
    /// </summary>
    [HideInInspector]
    public bool isGroup;

    /// <summary>
    /// Code of the enclosing group. When it is empty, the root depth "0" is used.
    /// </summary>
    [HideInInspector]
    public string parent;

    /// <summary>
    /// The visible label text doubles as the package name, the GameObject name and the selected
    /// category name.
    /// </summary>
    [HideInInspector]
    public string package {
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
    /// Registers the click handler once. Every decision is made at click time from the tile's
    /// current fields and icon states.
    /// </summary>
    private void Start()
    {
        this.GetComponent<Button> ().onClick.AddListener (() =>
        {
            // An ended tile clicked on the sub-package screen only shows its last result and
            // starts nothing new.
            if(status == "end" && Quiz.instance.currScreen == Quiz.instance.subSoloPackageScreen)
            {
                Quiz.instance.selectedCategoryName = text.text;
                Quiz.instance.selectedCategoryCode = id;
                Quiz.instance.soloModeScreen.ShowEndGame(Quiz.instance.subSoloPackageScreen.transform, lastScore, text.text);
            }else {

                // Recorded before branching so the sub-package screen knows which tile started the
                // action.
                Quiz.instance.subSoloPackageScreen.selectedSlot = this;
                Quiz.instance.selectedCategoryName = text.text;

                if (Quiz.instance.currScreen == Quiz.instance.soloPackageScreen)
                {

                    // Old API: the click opens the sub-package screen with this tile's payload.
                    if (usingOldAPI)
                    {
                        Logger.Log ("OLD API click");
                        Quiz.instance.ChangeScreen (Quiz.instance.subSoloPackageScreen, true,false,false);
                        
                        Quiz.instance.subSoloPackageScreen.SetPackageList(payLoad, code);
                    }

                    else
                    {
                        // Group: records the return depth first, then asks the server for the
                        // children of this code and hands the result to the package screen. Errors
                        // are only logged.
                        if(isGroup)
                        {
                            Logger.Log ("create slot group");
                            string p = string.IsNullOrEmpty(parent) ? "0" : parent;
                            Logger.Log ("parent : " + p);

                            soloPackageScreen.AddDepth (p);

                            ConnectionManager.instance.GetSoloTreePackageList(code, (res) => 
                                {
                                    soloPackageScreen.OnGetPackageListSuccess(res);
                                },(err) => 
                                {
                                    Logger.Log(err);
                                });
                        }
                        else {
                            Logger.Log ("create slot content");
                            // Starting at 1 means a missing dependency, an unparsable progress
                            // label or a sibling that can't be found all let the click through.
                            float tempProgress = 1f;

                            int index = -1;
                            // Menghitung presentase progress saat ini
                            if (!string.IsNullOrEmpty (dependency))
                            {
                                // Cari Package Dependencynya
                                for (int i = 0; i < transform.parent.childCount; i++)
                                {
                                    // Searches sibling tiles for the one whose code matches
                                    // dependency. The first match wins.
                                    if (transform.parent.GetChild (i).GetComponent<SoloPackageSlot> ().code == dependency)
                                    {
                                        index = i;
                                        break;
                                    }
                                }

                                if (index >= 0)
                                {
                                    string progress = transform.parent.GetChild (index).GetComponent<SoloPackageSlot> ().progress;

                                    if (progress.IndexOf ('/') > 0)
                                    {
                                        var tmpPrg = progress.Split ('/');
                                        if (tmpPrg.Length == 2)
                                        {
                                            // For example, "3/10" gives 0.3 and blocks the click,
                                            // while "5/10" gives 0.5 and allows it. A non-numeric
                                            // part makes int.Parse throw.
                                            tempProgress = (int.Parse (tmpPrg [0]) * 1.0f) / int.Parse (tmpPrg [1]);
                                        }
                                    }
                                }

                                // A blocking popup names the dependency package. index is always
                                // valid here, because tempProgress only drops below 1 after a
                                // sibling was found.
                                if (tempProgress < 0.5f)
                                {
                                    ConnectionManager.instance.ShowPopUp (Lean.LeanLocalization.GetTranslationText ("NeedToFinishPackage").With (
                                        transform.parent.GetChild (index).GetComponent<SoloPackageSlot> ().package),
                                        null,
                                        ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText ("CloseButton"));
                                    return;
                                }
                            }

                            // Only priced packages go through the purchase flow. Free ones go
                            // straight to match creation.
                            if (coinNeeded > 0 || gemsNeeded > 0)
                            {
                                // A visible lock means the package isn't bought yet. An unlocked
                                // priced tile starts a match without charging again.
                                if (lockedIcon.activeInHierarchy)
                                {
                                    // Either shortfall blocks the purchase. When both prices are
                                    // set, the message quotes the coin price.
                                    if ((coinNeeded > 0 && Quiz.instance.playerData.Coin < coinNeeded) ||
                                        (gemsNeeded > 0 && Quiz.instance.playerData.Gems < gemsNeeded))
                                    {
                                        // Offers a button that leads to the store screen instead
                                        // of a purchase.
                                        ConnectionManager.instance.ShowPopUp (Lean.LeanLocalization.GetTranslationText ("NotEnoughPackageSlot").With (
                                            coinNeeded > 0 ? coinNeeded : gemsNeeded,
                                            coinNeeded > 0 ? "COINS" : "GEMS"), 
                                            null, null, null, () => 
                                                {
                                                    Quiz.instance.ChangeScreen (Quiz.instance.storeScreen, true,
                                                        false,
                                                        false);
                                                }, "BUY {0}".With (coinNeeded > 0 ? "COINS" : "GEMS"), true);
                                    }
                                    else
                                    {
                                        // Asks for confirmation. "No" only closes the popup, and
                                        // "Yes" creates the match.
                                        ConnectionManager.instance.ShowPopUp (
                                            Lean.LeanLocalization.GetTranslationText ("OpenPackageSlot").With (
                                                coinNeeded > 0 ? coinNeeded : gemsNeeded,
                                                coinNeeded > 0 ? "COINS" : "GEMS"), 
                                            null, 
                                            ConnectionManager.instance.ClosePopUp,
                                            Lean.LeanLocalization.GetTranslationText ("NoButton"), 
                                            () => 
                                            {
                                                // On Yes
                                                Quiz.instance.selectedCategoryCode = id;
                                                Quiz.instance.subSoloPackageScreen.CreateSoloMatch(code, matchID);

                                                // The spend event reports the currency, whether the
                                                // mode is solo or daily together with the code, and
                                                // the amount.
                                                Quiz.GAV4LogEvent(
                                                    "fb_mobile_spent_credits", 
                                                    coinNeeded > 0 ? "COINS" : "GEMS", 
                                                    (Quiz.instance.soloModeScreen.isSolo ? "Solo " : "Daily ") + code, coinNeeded > 0 ? coinNeeded : gemsNeeded);

                                            }, Lean.LeanLocalization.GetTranslationText ("YesButton"));
                                    }
                                }
                                else
                                {
                                    // Already-unlocked priced package: starts the match directly.
                                    Quiz.instance.selectedCategoryCode = id;
                                    Quiz.instance.subSoloPackageScreen.CreateSoloMatch(code, matchID);
                                }

                            }
                            else
                            {
                                // Free package: starts the match directly.
                                Quiz.instance.selectedCategoryCode = id;
                                Quiz.instance.subSoloPackageScreen.CreateSoloMatch(code, matchID);
                            }
                        }
                    }
                    
                }
                else
                {
                    // Reached when the click comes from any screen other than the package list. It
                    // runs the same dependency and price checks as the content path above.
                    Logger.Log ("OLD API click content");
                    // Menghitung presentase progress saat ini
                    float tempProgress = 1f;

                    // Finds the dependency sibling and reads its progress, with 1 kept as the
                    // pass-through default.
                    int index = -1;
                    if (!string.IsNullOrEmpty (dependency))
                    {
                        // Cari Package Dependencynya
                        for (int i = 0; i < transform.parent.childCount; i++)
                        {
                            if (transform.parent.GetChild (i).GetComponent<SoloPackageSlot> ().code == dependency)
                            {
                                index = i;
                                break;
                            }
                        }

                        if (index >= 0)
                        {
                            string progress = transform.parent.GetChild (index).GetComponent<SoloPackageSlot> ().progress;

                            if (progress.IndexOf ('/') > 0)
                            {
                                var tmpPrg = progress.Split ('/');
                                if (tmpPrg.Length == 2)
                                {
                                    tempProgress = (int.Parse (tmpPrg [0]) * 1.0f) / int.Parse (tmpPrg [1]);
                                }
                            }
                        }

                        // Below half progress, shows the popup naming the dependency and stops.
                        if (tempProgress < 0.5f)
                        {
                            ConnectionManager.instance.ShowPopUp (Lean.LeanLocalization.GetTranslationText ("NeedToFinishPackage").With (
                                transform.parent.GetChild (index).GetComponent<SoloPackageSlot> ().package),
                                null,
                                ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText ("CloseButton"));
                            return;
                        }
                    }

                    // Priced packages take the purchase flow, while free ones start a match at
                    // once.
                    if (coinNeeded > 0 || gemsNeeded > 0)
                    {
                        // A locked tile either routes to the store or asks to confirm spending. An
                        // unlocked one starts directly.
                        if (lockedIcon.activeInHierarchy)
                        {
                            if ((coinNeeded > 0 && Quiz.instance.playerData.Coin < coinNeeded) ||
                                (gemsNeeded > 0 && Quiz.instance.playerData.Gems < gemsNeeded))
                            {
                                ConnectionManager.instance.ShowPopUp (Lean.LeanLocalization.GetTranslationText ("NotEnoughPackageSlot").With (
                                    coinNeeded > 0 ? coinNeeded : gemsNeeded,
                                    coinNeeded > 0 ? "COINS" : "GEMS"), 
                                    null, null, null, () => 
                                        {
                                            Quiz.instance.ChangeScreen (Quiz.instance.storeScreen, true,
                                                false,
                                                false);
                                        }, "BUY {0}".With (coinNeeded > 0 ? "COINS" : "GEMS"), true);
                            }
                            else
                            {
                                ConnectionManager.instance.ShowPopUp (
                                    Lean.LeanLocalization.GetTranslationText ("OpenPackageSlot").With (
                                        coinNeeded > 0 ? coinNeeded : gemsNeeded,
                                        coinNeeded > 0 ? "COINS" : "GEMS"), 
                                    null, 
                                    ConnectionManager.instance.ClosePopUp,
                                    Lean.LeanLocalization.GetTranslationText ("NoButton"), 
                                    () => 
                                    {
                                        // On Yes
                                        Quiz.instance.selectedCategoryCode = id;
                                        Quiz.instance.subSoloPackageScreen.CreateSoloMatch(code, matchID);

                                        Quiz.GAV4LogEvent(
                                            "fb_mobile_spent_credits", 
                                            coinNeeded > 0 ? "COINS" : "GEMS", 
                                            (Quiz.instance.soloModeScreen.isSolo ? "Solo " : "Daily ") + code, coinNeeded > 0 ? coinNeeded : gemsNeeded);

                                    }, Lean.LeanLocalization.GetTranslationText ("YesButton"));
                            }
                        }
                        else
                        {
                            // Unlocked priced package: creates the match without charging.
                            Quiz.instance.selectedCategoryCode = id;
                            Quiz.instance.subSoloPackageScreen.CreateSoloMatch(code, matchID);
                        }

                    }
                    else
                    {
                        // Free package: creates the match.
                        Quiz.instance.selectedCategoryCode = id;
                        Quiz.instance.subSoloPackageScreen.CreateSoloMatch(code, matchID);
                    }
                }
            }
        });
    }
}
