/*
 * Show fills a news item's title, text and optional picture (loaded through SpriteCache), then
 * opens it collapsed or expanded. imgLink is kept so Maximize knows whether a picture exists.
 * Minimize and Maximize switch the body, the picture and which of the two buttons is visible, and
 * ToggleShow uses the max button's visibility as its only state.
 */
using UnityEngine;
using UnityEngine.UI;
using Utility;

/// <summary>
/// News slot shows a news item that can be minimized and maximized
/// </summary>
[AddComponentMenu("Slots/News")]
public class NewsSlot : MonoBehaviour
{
	[SerializeField]
	private Button minBtn;
	[SerializeField]
	private Button maxBtn;

	[SerializeField]
	private Text title;
	[SerializeField]
	private Text text;

	[SerializeField]
	private Image pic;

	private string imgLink;

	public void Show(string _title, string imageLink, string desc, bool minimize = false)
	{
		// update variables locally
		imgLink = imageLink;

		// show imagery
		if (string.IsNullOrEmpty(imageLink))
		{
			pic.gameObject.SetActive(false);
		}	
		else
		{
			pic.gameObject.SetActive(true);
			// The picture object is made visible before the sprite arrives; the callback only
			// swaps the sprite.
			SpriteCache.GetSprite(imageLink, (sprite)=>
			{
				pic.overrideSprite = sprite;
			}, false);
		}

		// print variables
		title.text = _title;
		text.text = desc;
		gameObject.SetActive(true);

		if (minimize)
		{
			Minimize();
		}
		else
		{
			Maximize ();
		}
	}

	public void Minimize() {
		pic.gameObject.SetActive(false);
		// This hides the text's parent container, so the whole body area collapses, not just the
		// label.
		text.transform.parent.gameObject.SetActive(false);
		minBtn.gameObject.SetActive(false);
		maxBtn.gameObject.SetActive(true);
	}

	public void Maximize() {
		// The picture comes back only if Show was given a link.
		pic.gameObject.SetActive(!string.IsNullOrEmpty(imgLink));
		text.transform.parent.gameObject.SetActive(true);
		minBtn.gameObject.SetActive(true);
		maxBtn.gameObject.SetActive(false);
	}

	public void ToggleShow() {
		// A hidden max button means the item is expanded, so it collapses. activeInHierarchy is
		// also false while the slot is inactive, which leads to Minimize.
		if (!maxBtn.gameObject.activeInHierarchy) {
			Minimize();
		} else {
			Maximize();
		}
	}
}
