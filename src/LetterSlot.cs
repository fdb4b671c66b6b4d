/*
 * Each LetterSlot is a letter tile in solo mode. Assigning a letter shows it and re-enables the
 * tile. Clicked hands the tile to the solo mode screen; when AddLetter returns false, the tile is
 * disabled and flipped out at once.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Slots/LetterSlot")]
public class LetterSlot : MonoBehaviour {
    [SerializeField]
    private Text letterText;

    private string myLetter = string.Empty;

    private SoundManager soundManager;
    private Button button;

    public string letter {
        get { return myLetter; }
        // A null or empty value keeps the previous letter but still re-enables the button, so any
        // assignment resets the tile.
        set {
            if (!string.IsNullOrEmpty(value)) {
                myLetter = value;
                letterText.text = myLetter;
            }
            this.GetComponent<Button>().interactable = true;
        }
    }

    /// <summary>
    /// The RectTransform is looked up with GetComponent on every access.
    /// </summary>
    public RectTransform rectTransform { get { return this.GetComponent<RectTransform>(); } }

    void Start() {
        soundManager = SoundManager.instance;
    }

    public void Clicked() {
        // Clicks are ignored while the solo mode screen is busy.
        if (SoloModeScreen.busy) {
            return;
        }

        // On a false result the tile plays a click, is disabled and flips out with zero delay; on
        // true, any current audio is stopped first.
        if (!Quiz.instance.soloModeScreen.AddLetter(this)) {
            soundManager.playSound(soundManager.click);
            this.GetComponent<Button>().interactable = false;
            this.GetComponent<SlotFlipper>().FlipOut(0f);
        } else {
            soundManager.StopAudio();
            soundManager.playSound(soundManager.click);
        }
    }
}
