using UnityEngine;
using UnityEngine.UI;

public class AlternateImage : MonoBehaviour {

    Button button;
    Image image;
    Sprite originalSprite;

    [SerializeField]
    Sprite alternateSprite;

	// Use this for initialization
	void Start ()
    {
        // Expects a Button on the parent and an Image on this object. The sprite in the editor
        // counts as the interactable state.
        button = transform.parent.GetComponent<Button>();
        image = GetComponent<Image>();
        originalSprite = image.sprite;
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Checked every frame, so the sprite follows interactable without events.
        image.sprite = button.interactable ? originalSprite : alternateSprite;
    }
}
