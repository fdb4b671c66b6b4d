/*
 * Shows one day of a reward calendar. Set writes the amount and the "DAY n" label, uses the
 * claimed or unclaimed background, and shows the unlocked marker only for claimed days other than
 * today.
 */
using UnityEngine;
using UnityEngine.UI;
using Utility;

public class DailyRewardSlot : MonoBehaviour
{

    [SerializeField]
    private Sprite[] coinIcon;
    [SerializeField]
    private Sprite[] gemsIcon;

    [SerializeField]
    private Sprite bgClaimed;
    [SerializeField]
    private Sprite bgUnClaimed;

    [SerializeField]
    private Image bg;
    [SerializeField]
    private Image icon;

    [SerializeField]
    private Text text;
    [SerializeField]
    private Text day;

    [SerializeField]
    private GameObject unlockedIcon;

    void Start()
    {

    }

    public void Set(string _icon, string _text, bool claimed, int _day, bool isToday = false)
    {
        // A name containing "gem" wins over "coin", and a name with neither keeps the previous
        // sprite.
        if(_icon.IndexOf("coin") >= 0)
        {
            icon.overrideSprite = coinIcon[0];
        }
        if (_icon.IndexOf("gem") >= 0)
        {
            icon.overrideSprite = gemsIcon[0];
        }

        text.text = _text;

        bg.overrideSprite = claimed ? bgClaimed : bgUnClaimed;
        day.text = "DAY " + _day;

        unlockedIcon.SetActive(claimed && !isToday);
    }
}
