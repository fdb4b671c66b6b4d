/*
 * Plays SoundManager's click sound when the Button is clicked or the Toggle on the same object
 * changes; the component removes itself if it finds neither.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[AddComponentMenu("Misc/Click Sound")]
public class ClickSound : MonoBehaviour
{
	SoundManager soundManager;

	// Use this for initialization
	void Start()
	{
		Button button = GetComponent<Button>();
		Toggle toggle = GetComponent<Toggle>();

		if (button == null && toggle == null)
		{
			Destroy(this);
			return;
		}

		if (button != null)
			button.onClick.AddListener(delegate { OnClick(); });
		if (toggle != null)
			toggle.onValueChanged.AddListener(delegate { OnClick(); });

		// SoundManager.instance is read once here, so it must exist by the time Start runs.
		soundManager = SoundManager.instance;
	}

    void OnClick()
    {
        soundManager.playSound(soundManager.click);
    }
}
