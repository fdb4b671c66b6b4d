/*
 * Shows one fandom on the profile screen. The caller sets the public fields, then Invalidate
 * renders the name, rank, XP text, progress bar and icon. Start wires two buttons. Accept copies
 * the fandom and the profile's current player into Quiz.instance, then either opens the prep
 * screen for the player's own profile or creates a match against that player; when Quiz.isSlotFull
 * is true, it asks through a popup first. The leaderboard button stores the category, plus this
 * fandom's XP and rank in the player data, then opens the leaderboard screen.
 */
using UnityEngine;
using Utility;
using UnityEngine.UI;


[AddComponentMenu("Slots/Fandom")]
public class FandomSlot : MonoBehaviour
{
    // Editor
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text xpText;
    [SerializeField]
    private Text rankText;
    [SerializeField]
    private Transform xpBar;
    [SerializeField]
    private Button acceptBtn;
    [SerializeField]
    private Button leaderBtn;
    [SerializeField]
    private Image iconImage;
    [SerializeField]
    private Image idIndicator;

    [HideInInspector]
    public string fandomName;
    [HideInInspector]
    public string fandomCode;
    [HideInInspector]
    public string fandomLanguage;

    [HideInInspector]
    public string fandomDesc;

    [HideInInspector]
    public int xp;

    [HideInInspector]
    public int minXp;
    [HideInInspector]
    public int maxXp;

    [HideInInspector]
    public int nextMaxXp;

    [HideInInspector]
    public int rank;

    // For loading
    [HideInInspector]
    public string iconUrl;

    private Vector3 v3;

    void Start()
    {
        acceptBtn.onClick.AddListener(() =>
        {

            if (Quiz.isSlotFull)
                Quiz.instance.profileScreen.OpenPopUp(Lean.LeanLocalization.GetTranslationText("Slotisfull"), () => GotoPrepScreen());
            else
                GotoPrepScreen();
        });

        leaderBtn.onClick.AddListener(() =>
        {
            Quiz.instance.selectedCategoryCode = fandomCode;
            Quiz.instance.selectedCategoryName = fandomName;
            Quiz.instance.selectedCategoryLanguage = fandomLanguage;
            Quiz.instance.playerData.FandomScore = xp;
            Quiz.instance.playerData.FandomLevel = rank;
            Quiz.instance.leaderBoardScreen.SetScreen(iconImage.overrideSprite, fandomName, fandomDesc, fandomCode, fandomLanguage);
            Quiz.instance.ChangeScreen(Quiz.instance.leaderBoardScreen, true, false, false);
        });
    }

    /// <summary>
    /// The prep screen's xp, maxXp and level, and the rival fields, are set before either branch
    /// below runs.
    /// </summary>
    void GotoPrepScreen()
    {
        Quiz.instance.selectedCategoryCode = fandomCode;
        Quiz.instance.selectedCategoryName = fandomName;
        Quiz.instance.selectedCategoryImage = iconUrl;
        Quiz.instance.selectedCategoryLanguage = fandomLanguage;
        Quiz.instance.prepScreen.xp = xp;
        Quiz.instance.prepScreen.maxXp = maxXp;
        Quiz.instance.prepScreen.level = rank;
        Quiz.instance.prepScreen.ShowFandom(true);

        Quiz.instance.rivalID = Quiz.instance.profileScreen.currentID;
        Quiz.instance.rivalFBID = Quiz.instance.profileScreen.currentFBID;
        Quiz.instance.rivalName = Quiz.instance.profileScreen.currentName;

        // If the profile on screen belongs to the local player, the prep screen is opened instead
        // of creating a match against oneself.
        if (Quiz.instance.rivalID == Quiz.instance.playerID)
            Quiz.instance.ChangeScreen(Quiz.instance.prepScreen, true, false, false);
        else
            Quiz.instance.prepScreen.CreateMatch();
    }

    public void Share()
    {
    }

    /// <summary>
    /// Call after setting the public fields. A rank below 1 is set to 1 and stored back into the
    /// field.
    /// </summary>
    public void Invalidate()
    {
        nameText.text = Lean.LeanLocalization.GetTranslationText("fans").With(fandomName);

        if (rank <= 0)
            rank = 1;

        var progressLength = maxXp-minXp;

        v3 = xpBar.localScale;
        // Bar width is the fraction of the level range reached. For example, xp 150 with minXp 100
        // and maxXp 300 gives (150 - 100) / 200 = 0.25.
        v3.x = ((xp-minXp)*1.0f/progressLength);
        xpBar.localScale = v3;

        idIndicator.gameObject.SetActive(fandomLanguage == "id");

        rankText.text = rank.ToString();
        xpText.text = xp.ToString() + "/" + maxXp.ToString();

        // The icon stays hidden behind the loading indicator until its sprite arrives. With an
        // empty iconUrl, no download starts and both stay that way.
        iconImage.enabled = false;

        if (iconImage.GetComponentInChildren<Rotator>(true) == null)
        {
            LoadingIndicator.Create(iconImage.transform);
        }
        else
        {
            iconImage.GetComponentInChildren<Rotator>(true).gameObject.SetActive(true);
        }

        if (!string.IsNullOrEmpty(iconUrl))
        {
            SpriteCache.GetSprite(iconUrl, (sprite) =>
            {
                iconImage.overrideSprite = sprite;

                if (iconImage.GetComponentInChildren<Rotator>() != null)
                {
                    iconImage.GetComponentInChildren<Rotator>().gameObject.SetActive(false);
                }

                iconImage.enabled = true;
            }, false);
        }
    }
}
