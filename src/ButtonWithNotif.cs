/*
 * Moves a notification badge to hoverPos when OnHover is called and back to defPos when OnExit is
 * called.
 */
using UnityEngine;

public class ButtonWithNotif : MonoBehaviour
{

    [SerializeField]
    RectTransform notif;
    [SerializeField]
    Vector2 defPos, hoverPos;

    // Use this for initialization
    void Start ()
    {

    }

    public void OnHover()
    {
        notif.anchoredPosition = hoverPos;
    }

    public void OnExit()
    {
        notif.anchoredPosition = defPos;
    }
}
