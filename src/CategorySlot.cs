/*
 * Backs one category tile whose properties write straight into its UI widgets, so the label, rank
 * text and featured label hold the state. A click copies the code, image link, name and featured
 * flag into Quiz.instance. It then opens the prep screen, or creates the match at once when a
 * rival is already chosen.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Slots/CategorySlot")]
public class CategorySlot : MonoBehaviour
{
    [SerializeField] Image idIndicator;
    [SerializeField] Text text;
    [SerializeField] GameObject featuredLabel;
    [SerializeField] Image image;
    [SerializeField] Text rankText;
    string _imgLink;

    [HideInInspector]
    public string code;

    [HideInInspector]
    public string desc;

    [HideInInspector]
    public string language
    {
        set
        {
            // This property is write-only, and only the language code "id" shows the indicator.
            idIndicator.gameObject.SetActive(value == "id");
        }
    }

    [HideInInspector]
    public string imageLink
    {
        get
        {
            return _imgLink;
        }
        set
        {
            // An empty or repeated link is ignored. Reassigning the same URL does not reload, and
            // an empty one keeps the previous image.
            if (string.IsNullOrEmpty(value) || _imgLink == value)
                return;

            _imgLink = value;

            image.enabled = false;

            if (image.GetComponentInChildren<Rotator>() == null)
                LoadingIndicator.Create(image.transform);
            else
                image.GetComponentInChildren<Rotator>().gameObject.SetActive(true);

            Utility.SpriteCache.GetSprite(_imgLink, sprite => {
                if (image.GetComponentInChildren<Rotator>() != null)
                    image.GetComponentInChildren<Rotator>().gameObject.SetActive(false);
                image.enabled = true;
                image.overrideSprite = sprite;
            }, isImageRounded: false);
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
    public string category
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

    [HideInInspector]
    public int rank
    {
        get
        {
            // The getter parses the label back, so it throws FormatException if the label holds
            // anything but an integer.
            return int.Parse(rankText.text);
        }
        set
        {
            rankText.text = value.ToString();
        }
    }

    public void ShowDescription()
    {
        Quiz.instance.categoryScreen.ShowDescription(category, desc, image.sprite);
    }

    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            Quiz.instance.selectedCategoryCode = code;
            Quiz.instance.selectedCategoryImage = imageLink;
            Quiz.instance.selectedCategoryName = category;
            Quiz.instance.selectedCategoryFeatured = featured;

            // An empty rivalID goes through the prep screen. A set rivalID skips it and calls
            // CreateMatch directly.
            if (string.IsNullOrEmpty(Quiz.instance.rivalID))
            {
                Quiz.instance.ChangeScreen(Quiz.instance.prepScreen);
                Quiz.instance.prepScreen.ShowFandom(false);
            } else
            {
                Quiz.instance.prepScreen.CreateMatch(false);
            }
        });
    }
}
