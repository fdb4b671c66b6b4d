/*
 * Fills the profile panel from Quiz.instance: the guest and login toggles, the picture, the name
 * and the referral code. With a Facebook id, the picture loads asynchronously through SpriteCache
 * while a loading indicator, created once and reused, covers the image.
 */
using UnityEngine;
using UnityEngine.UI;
using Utility;
using MiniJSON;

[AddComponentMenu("Misc/Profile")]
public class Profile : MonoBehaviour {

    [SerializeField] private Text myNameText, myTitleText;
	[SerializeField] private Image myImage;
	[SerializeField] private GameObject bg;
	[SerializeField] private GameObject loginBtn;

    [Header("Guest")]
    [SerializeField] private Text guestNameText;
    [SerializeField] private Sprite defaultProfPic;

	public Button back;

    private GameObject loading;

    /// <summary>
    /// Nothing is shown while Quiz.instance is not set yet.
    /// </summary>
    public void RefreshInfo() {
        if (Quiz.instance == null) return;
        if (bg)
            bg.SetActive(!Quiz.instance.isGuest);
        if (loginBtn)
            loginBtn.SetActive(Quiz.instance.isGuest);
        // The guest toggles above apply even without player data; everything below needs it.
        if (Quiz.instance.playerData == null) return;

        if (myImage)
        {
            // Without a Facebook id the default sprite is used; otherwise a 130 by 130 picture is
            // fetched from the Graph API.
            if (string.IsNullOrEmpty(Quiz.instance.playerFBID))
            {
                myImage.sprite = defaultProfPic;
            }
            else
            {
                string url = "https://graph.facebook.com/{0}/picture?width=130&height=130".With(Quiz.instance.playerFBID);
                // The image stays hidden and the indicator shown until the sprite callback runs.
                myImage.enabled = false;
                if (loading == null)
                    loading = LoadingIndicator.Create(myImage.transform);
                loading.SetActive(true);
                SpriteCache.GetSprite(url, (Sprite sprite) =>
                                      {
                    // Image draws overrideSprite in place of sprite.
                    myImage.overrideSprite = sprite;
                    myImage.enabled = true;
                    loading.SetActive(false);
                });
            }
        }
        if (myNameText)
            myNameText.text = Quiz.instance.playerData.Name;
        // The title label shows the player's referral code, not a title.
        if (myTitleText)
            myTitleText.text =  Quiz.instance.playerData.ReferalCode;
        if (guestNameText)
            guestNameText.text = Quiz.instance.playerData.Name;
	}
}
