/*
 * Creates a loading spinner from the Loading resource prefab under a parent, centred at unit
 * scale, and returns it to the caller.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingIndicator : MonoBehaviour
{
    public static GameObject Create(Transform parent)
    {
        GameObject prefab = Resources.Load("Loading") as GameObject;
        prefab = Instantiate(prefab);
        prefab.transform.SetParent(parent);
        prefab.transform.localPosition = Vector3.zero;
        prefab.transform.localScale = Vector3.one;

        // Takes the parent's size and keeps the shorter side, so 200 by 120 gives 120 by 120; a
        // zero sizeDelta falls back to 80 by 80.
        if (parent.GetComponent<RectTransform>().sizeDelta != Vector2.zero)
        {
            prefab.GetComponent<RectTransform>().sizeDelta = parent.GetComponent<RectTransform>().sizeDelta;
            Vector2 iSize = prefab.GetComponent<RectTransform>().sizeDelta;
            if (iSize.x > iSize.y) iSize.x = iSize.y;
            else iSize.y = iSize.x;
            prefab.GetComponent<RectTransform>().sizeDelta = iSize;
        }
        else
        {
            prefab.GetComponent<RectTransform>().sizeDelta = Vector2.one * 80;
        }

        return prefab;
    }

    private void Start()
    {

    }
}
