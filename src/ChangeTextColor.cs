/*
 * Recolours a Text every frame from the interactable state of the Button on its parent object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeTextColor : MonoBehaviour {

    [SerializeField]
    Color altColor = Color.black;
    Button button;
    Text text;
    Color c;

    // Use this for initialization
    void Start()
    {
        button = transform.parent.GetComponent<Button>();
        text = GetComponent<Text>();
        c = text.color;
    }

    // Update is called once per frame
    void Update()
    {
        if(button != null)
        {
            // Black counts as no alternate colour. In that case only alpha changes: 0.5 when
            // interactable, 1 when not. Otherwise the text uses altColor while interactable and
            // its starting colour while not.
            if (altColor == Color.black)
            {
                c.a = button.interactable ? 0.5f : 1f;
                text.color = c;
            }
            else
            {
                text.color = button.interactable ? altColor : c;
            }
        }
    }
}
