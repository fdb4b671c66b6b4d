using UnityEngine;

public class Alert : MonoBehaviour
{

    RectTransform rectTransform;
    [SerializeField]
    float goalScale = 1.2f;

    // Use this for initialization
    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        // Scale swings between 1 and goalScale; with 1.2 it goes 1 → 1.2 → 1 every 0.4 s.
        float scale = 1 + Mathf.PingPong(Time.time, (goalScale - 1));
        rectTransform.localScale = new Vector3(scale, scale, 1);
    }
}
