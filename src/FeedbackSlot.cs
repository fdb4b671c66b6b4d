/*
 * Shows the review of one question with like and dislike toggles that work as an exclusive pair.
 * Both reset when the slot is enabled, and switching one on turns the other off and plays the
 * rating sound.
 */
using UnityEngine;
using UnityEngine.UI;


[AddComponentMenu("Slots/Feedback")]
public class FeedbackSlot : MonoBehaviour
{
    // Editor
    public Text questionText;
    public Text answerText;
    public Text yourAnswerText;
    public Text scoreText;
    public Text timeText;
    public Toggle likeButton;
    public Toggle dislikeButton;

    void Start()
    {

    }

    void OnEnable()
    {
        dislikeButton.isOn = false;
        likeButton.isOn = false;
    }

    /// <summary>
    /// A false value does nothing, so only switching a toggle on affects its partner.
    /// </summary>
    public void Like(bool val)
    {
        if(val)
        {
            dislikeButton.isOn = !val;
            if (!dislikeButton.isOn)
            {
                SoundManager.instance.playSound(SoundManager.instance.rated);
            }
        }
    }

    public void DisLike(bool val)
    {
        if(val)
        {
            likeButton.isOn = !val;

            if (!likeButton.isOn)
            {
                SoundManager.instance.playSound(SoundManager.instance.rated);
            }
        }
    }
}
