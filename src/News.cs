/*
 * Builds a news panel from a dictionary of entries and remembers which entry ids the player has
 * seen. Initialize returns existing slots to the pool and sorts entries by id, newest first. It
 * fills pooled NewsSlot views, collapsing ones already seen. It then shows the panel if anything
 * was unread and writes the seen ids back to PlayerPrefs as a JSON array. ContainUnread reads that
 * same stored array, so its answer depends on whether Initialize has saved yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Utility;

public class News : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// PlayerPrefs key holding a JSON array of seen news ids, read by ContainUnread and read and
    /// written by Initialize.
    /// </summary>
    public const string OLD_NEWS_LIST_KEY = "OldNewsList";

    #endregion

    #region Serialized Variables

    [SerializeField] private NewsSlot slot;
    [SerializeField] private RectTransform newsList;

    #endregion

    #region Variables

    private ComponentPool pool;
    private List<Dictionary<string, object>> newsData;

    #endregion

    #region Properties

    public bool IsInitialized { get { return newsData != null; } }

    public bool IsEmpty { get { return newsData == null || newsData.Count == 0; } }

    public bool ContainUnread
    {
        get
        {
            if (IsEmpty)
            {
                // No data, including before Initialize has run, counts as unread.
                return true;
            }

            var oldNewsList = (Json.Deserialize(
                PlayerPrefs.GetString(OLD_NEWS_LIST_KEY, "[]")) as List<object>).ConvertAll(Convert.ToInt32);
            return newsData.Any(news => !oldNewsList.Contains(news.Field<int>("id")));
        }
    }

    #endregion

    #region MonoBehaviour

    void Awake()
    {
        pool = new ComponentPool(slot);
    }

    #endregion

    private void ClearNewsList()
    {
        // Always takes child 0, so the loop ends only if Put detaches the slot from newsList.
        while (newsList.transform.childCount > 0)
        {
            var newsSlot = newsList.transform.GetChild(0).GetComponent<NewsSlot>();
            pool.Put(newsSlot);
        }
    }

    public void Initialize(Dictionary<string, object> data)
    {
        // Covers calls made before Awake has run.
        if (pool == null)
        {
            pool = new ComponentPool(slot);
        }

        newsData = data == null || data.Count == 0 ?
            new List<Dictionary<string, object>>() : 
            data.Values.ToList().ConvertAll(entry => entry as Dictionary<string, object>);
            
        ClearNewsList();
            
        var oldNewsList = (Json.Deserialize(
                PlayerPrefs.GetString(OLD_NEWS_LIST_KEY, "[]")) as List<object>).ConvertAll(Convert.ToInt32);
        var sorted = newsData.OrderByDescending(entry => entry.Field<int>("id")).ToList();
        foreach (var item in sorted)
        {
            var newsSlot = pool.Get<NewsSlot>();
            newsSlot.transform.SetParent(newsList.transform, false);
            newsSlot.transform.localScale = Vector3.one;
            var isOld = oldNewsList.Contains(item.Field<int>("id"));
            // Already-seen items collapse, except the first (latest) one shown.
            var minimize = isOld && sorted.IndexOf(item) > 0;
            newsSlot.Show(
                item.Field<string>("title"),
                item.Field<string>("image"),
                item.Field<string>("description"),
                minimize);
            if (!isOld)
            {
                oldNewsList.Add(item.Field<int>("id"));
            }
        }

        // Runs before the save below, so it compares against the ids stored before this call.
        if (ContainUnread)
        {
            Show();
        }
        
        PlayerPrefs.SetString(OLD_NEWS_LIST_KEY, Json.Serialize(oldNewsList));
        PlayerPrefs.Save();
    }

    public void Show()
    {
        gameObject.SetActive(true);
        transform.SetAsLastSibling();
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
