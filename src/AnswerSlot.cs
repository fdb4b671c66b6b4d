/*
 * Shows one answer position that is filled from a LetterSlot. Assigning letterSlot copies that
 * slot's letter and picks the filled or hint sprite. Clicking a filled, non-hint position hands
 * the letter back by flipping the LetterSlot in and clearing both sides. isHint must be set before
 * letterSlot, because the setter reads it when choosing the sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class AnswerSlot : MonoBehaviour {
    [SerializeField] Text text;
    [SerializeField] GameObject bg;
    [SerializeField] Sprite empty, filled, hint;
    [SerializeField] Color hintColor;
    private bool _isHint = false;

    [HideInInspector]
    public bool isHint;

    public string letter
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

    LetterSlot _letterSlot;
    /// <summary>
    /// The letter is copied once on assignment, so later changes to the LetterSlot's letter do not
    /// show here. Both branches leave the button interactable.
    /// </summary>
    public LetterSlot letterSlot
    {
        get
        {
            return _letterSlot;
        }
        set
        {
            _letterSlot = value;

            if (_letterSlot != null)
            {
                bg.GetComponent<Image>().overrideSprite = isHint ? hint : filled;
                text.text = _letterSlot.letter;
                GetComponent<Button>().interactable = true;
            }
            else
            {
                bg.GetComponent<Image>().overrideSprite = empty;
                text.text = null;
                GetComponent<Button>().interactable = true;
            }

        }
    }

    public bool isAlphaNumeric
    {
        get
        {
            return bg.activeInHierarchy;
        }
        set
        {
            bg.SetActive(value);
            // This checks activeInHierarchy rather than value, so under an inactive parent the
            // text gets hintColor even when value is true.
            if (bg.activeInHierarchy)
                text.color = Color.white;
            else
                text.color = hintColor;
        }
    }

    public RectTransform rectTransform
    {
        get
        {
            return GetComponent<RectTransform>();
        }
    }

    public void Clicked()
    {
        if (SoloModeScreen.busy)
            return;

        if (letterSlot == null || isHint)
            return;

        letterSlot.GetComponent<SlotFlipper>().FlipIn(0);
        letterSlot.letter = null;
        // Going through the property re-enables the button, so the line that disables it must come
        // after this one.
        letterSlot = null;

        bg.GetComponent<Image>().overrideSprite = empty;
        GetComponent<Button>().interactable = false;
    }

    void Start()
    {
    }
}
