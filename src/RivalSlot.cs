/*
 * One rival in a list: setting the Facebook id loads that user's Graph profile picture behind a
 * spinner, the name lives in a child called Name, and a click copies name, id and Facebook id into
 * the shared Quiz instance before creating a match.
 */
using UnityEngine;
using UnityEngine.UI;
using Utility;

[AddComponentMenu("Slots/RivalSlot")]
public class RivalSlot : MonoBehaviour
{

    [HideInInspector]
    public string RivalId;

    [HideInInspector]
    public string RivalFBId
    {
        get
        {
            return fbID;
        }
        set
        {
            fbID = value;
            // The id is inserted into the Graph picture URL, and the callback shows whatever
            // sprite arrives for this request.
            string link = "https://graph.facebook.com/{0}/picture".With(fbID);
            pic.enabled = false;
            if (pic.GetComponentInChildren<Rotator>() == null)
                LoadingIndicator.Create(pic.transform);
            else
                pic.GetComponentInChildren<Rotator>().gameObject.SetActive(true);
            Utility.SpriteCache.GetSprite(link, delegate (Sprite sprite)
            {
                if (pic.GetComponentInChildren<Rotator>() != null)
                    pic.GetComponentInChildren<Rotator>().gameObject.SetActive(false);

                pic.overrideSprite = sprite;
                pic.enabled = true;
            }, false);
        }
    }

    [HideInInspector]
    public string RivalName
    {
        get
        {
            return transform.FindChild("Name").GetComponent<Text>().text;
        }
        set
        {
            transform.FindChild("Name").GetComponent<Text>().text = value;
        }
    }
    [SerializeField]
    private Image pic;

    private string fbID;

    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(delegate
        {
            // Clicks are ignored while Quiz is busy; lastTime is stamped before CreateMatch(false)
            // runs.
            if (Quiz.busy) return;
            Quiz.instance.rivalName = RivalName;
            Quiz.instance.rivalID = RivalId;
            Quiz.instance.rivalFBID = RivalFBId;
            Quiz.lastTime = Time.realtimeSinceStartup;
            Quiz.instance.prepScreen.CreateMatch(false);
        });
    }
}
