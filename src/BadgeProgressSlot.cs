/*
 * Animates one badge's XP bar. Show sets the labels, the starting fill and a target fill that
 * includes the gained XP. Once BadgesPopUpScreen.ready is true, Update moves the fill over one
 * second of frame time. Each Show raises the shared BadgesPopUpScreen.stillCounting and the
 * finished animation lowers it once, so the popup can count rows still animating. When the fill
 * reaches full, the bounds move to the next rank's range, a sound plays and the two rank labels
 * slide apart with a dash between them.
 */
using UnityEngine;
using UnityEngine.UI;
using Utility;

[AddComponentMenu("Slots/BadgeProgress")]
public class BadgeProgressSlot : MonoBehaviour {

    [SerializeField] private Text nameText;
    [SerializeField] private Text xpText;
    [SerializeField] private Text xpAddText;
    [SerializeField] private Text rankText;
    [SerializeField] private Text rankNextText;
    [SerializeField] private Text dash;
    [SerializeField] private Transform xpBar;
    [SerializeField] private Image iconImage;
    [SerializeField] private Image idIndicator;
    [SerializeField] private Image newIndicator;
    [SerializeField] private AudioSource audioSource;
    private float lerp;
    private int xp, xpAdd, minXp, maxXp, nextMaxXp, rank;
    private float currentScale, targetScale, lerp2;
    private string iconUrl;
    private Vector3 v3;
    private Vector3 left = Vector3.left * 40;
    private Vector3 right = Vector3.right * 40;
    private float xpRange;

    void Start () {
        
        
	}

    public void Show(string _name, string code, string lang, int _xp, int _xpAdd, int _minXP, int _maxXP, int _nextMaxXP, int _rank, string iconUrl, bool isNew)
    {

        BadgesPopUpScreen.stillCounting++;

        xp = _xp;
        xpAdd = _xpAdd;
        rank = _rank;
        maxXp = _maxXP;
        minXp = _minXP;
        nextMaxXp = _nextMaxXP;
        nameText.text = Lean.LeanLocalization.GetTranslationText("fans").With(_name);
        xpAddText.text = "+{0} XP".With(xpAdd.ToString());
        // A rank of zero or less is shown as 1, with 2 as the next rank.
        if (rank <= 0) rank = 1;
        xpRange = maxXp - minXp;
        v3 = xpBar.localScale;
        // The fill is the fraction of the current rank range already earned: xp 150 in a range of
        // 100 to 200 gives 0.5.
        v3.x = (xp - minXp) * 1f / xpRange;
        xpBar.localScale = v3;
        idIndicator.gameObject.SetActive(lang == "id");
        newIndicator.gameObject.SetActive(isNew);
        rankText.text = rank.ToString();
        rankNextText.text = (rank + 1).ToString();
        rankText.transform.parent.localPosition = Vector3.zero;
        rankNextText.transform.parent.localPosition = Vector3.zero;

        lerp = 0;
        lerp2 = 0;
        currentScale = (xp - minXp) * 1f / xpRange;
        targetScale = (xp + xpAdd - minXp) * 1f / xpRange;
        rankNextText.transform.parent.gameObject.SetActive(false);
        dash.gameObject.SetActive(false);
        xpText.text = xp.ToString() + "/" + maxXp.ToString();

        iconImage.enabled = false;

        // An existing loading indicator is reused, even an inactive one, so repeated Show calls do
        // not stack spinners. With an empty iconUrl the icon stays hidden behind the indicator.
        if (iconImage.GetComponentInChildren<Rotator>(true) == null)
            LoadingIndicator.Create(iconImage.transform);
        else
            iconImage.GetComponentInChildren<Rotator>(true).gameObject.SetActive(true);

        if(!string.IsNullOrEmpty(iconUrl))
            Utility.SpriteCache.GetSprite(iconUrl, sprite => {
                if (iconImage.GetComponentInChildren<Rotator>() != null)
                    iconImage.GetComponentInChildren<Rotator>().gameObject.SetActive(false);
                iconImage.overrideSprite = sprite;
                iconImage.enabled = true;
            });
    }

    void Update () {

        if (!BadgesPopUpScreen.ready) return;

        if(lerp2 < 1)
        {
            lerp2 += Time.deltaTime;
            // lerp2 passes 1 only once, so the shared counter is lowered exactly once per Show.
            if (lerp2 >= 1)
            {
                BadgesPopUpScreen.stillCounting--;
            }
            v3 = xpBar.localScale;
            // With a zero or negative range the fill is not lerped.
            if(xpRange > 0)
            v3.x = Mathf.Lerp(currentScale, targetScale, lerp2);
            xpBar.localScale = v3;
            // The bar stays continuous on rollover because both ends are recomputed for the new
            // range. Example: 150 XP, +80, range 100 to 200, next max 400. The fill reaches 1 at
            // lerp2 0.625. The new ends are -0.25 and 0.15, whose lerp at 0.625 is 0, and the bar
            // finishes at 0.15.
            if (xpBar.localScale.x >= 1)
            {
                rankNextText.transform.parent.gameObject.SetActive(true);
                minXp = maxXp;
                maxXp = nextMaxXp;
                xpRange = maxXp - minXp;
                currentScale = (xp - minXp) * 1f / xpRange;
                targetScale = (xp + xpAdd - minXp) * 1f / xpRange;
                audioSource.Play();
            }
        }

        if (rankNextText.transform.parent.gameObject.activeInHierarchy)
        {
            // A rate of 2.5 makes the labels slide 40 units apart in 0.4 seconds.
            lerp += Time.deltaTime * 2.5f;
            lerp = Mathf.Clamp01(lerp);
            rankText.transform.parent.localPosition = Vector3.Lerp(Vector3.zero, left, lerp);
            rankNextText.transform.parent.localPosition = Vector3.Lerp(Vector3.zero, right, lerp);
        }

        dash.gameObject.SetActive(rankNextText.gameObject.activeInHierarchy);

    }
}
