/*
 * Exposes this object's Button, looked up on first access and then cached.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmptySlot : MonoBehaviour
{
    private Button start;
    public Button Start
    {
        get
        {
            return start ?? (start = GetComponent<Button>());
        }
    }
}
