/*
 * One option in a pull-down menu: Show fills its label, text and code and remembers the menu, and
 * a click hands text and code back to that menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class PulldownSlot : MonoBehaviour
{
    public string code;
    public string text;

    PullDownMenu parentMenu;

    [SerializeField]
    private Text label;

    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(delegate
        {
            parentMenu.CloseMenu(text, code);
        });
    }


    public void Show(string str, string _code, PullDownMenu _parent)
    {
        // Only an exact empty string becomes other; a null str passes through.
        if (str == string.Empty)
            str = "other";
        text = str;
        code = _code;
        parentMenu = _parent;
        label.text = str;
    }
}
