/*
 * Fills a scroll list with one reward slot per day from server data, recycling slot objects
 * through a ComponentPool. dayClaimed decides which slots show as claimed, so it must be set
 * before content is assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility;

public class DailyLogin : MonoBehaviour
{
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private DailyRewardSlot slotPrefab;

    public static DailyLogin instance;
    private ComponentPool slotPool;

    public static int dayClaimed;
    [HideInInspector]
    public List<object> content
    {
        set
        {
            if (value == null)
                return;

            if (slotPool == null)
                slotPool = new ComponentPool(slotPrefab);

            DailyRewardSlot slot = null;
            // Returns every current child to the pool; this loop ends only if Put moves the slot
            // out of content.
            while (scrollRect.content.transform.childCount > 0)
            {
                slot = scrollRect.content.transform.GetChild(0).GetComponent<DailyRewardSlot>();
                slotPool.Put(slot);
            }

            for (int i = 0; i < value.Count; i++)
            {
                slot = slotPool.Get<DailyRewardSlot>(PrepareSlot);
                var dict = value[i] as Dictionary<string, object>;
                // Days are 1-based: with dayClaimed 3, days 1 to 3 are claimed and day 3 is marked
                // as the current one.
                slot.Set(dict.Field<string>("prize_type"), dict.Field<string>("value"), dayClaimed >= i + 1,
                    i + 1, dayClaimed == i + 1);
            }
        }
    }

    private void PrepareSlot(DailyRewardSlot slot)
    {
        slot.transform.SetParent(scrollRect.content.transform);
        // SetParent keeps world scale by default, so local scale is reset to one.
        slot.transform.localScale = Vector3.one;
        slot.gameObject.SetActive(true);
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
    }

    public void Close()
    {
        Logger.Log("CLOSE");
        Quiz.instance.mainMenu.RefreshInfo(null, false);
        ConnectionManager.instance.ClosePopUp(true);
    }
}
