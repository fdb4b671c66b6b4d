/*
 * Lists inbox messages as pooled InboxSlot rows. Show opens the panel with a loading icon, and
 * Initialize later receives a dictionary whose values are message entries. Initialize returns
 * earlier rows to the pool and fills one row per entry, newest id first, with Indonesian or
 * English text. An empty-state label replaces the list when no rows remain.
 */
using UnityEngine;
using System;

using System.Linq;
using System.Collections.Generic;

using Utility;

public class Inbox : MonoBehaviour {
	[SerializeField] InboxSlot slot;
	[SerializeField] GameObject emptyText;
	[SerializeField] RectTransform inboxList;
	[SerializeField] GameObject loadingIcon;
	private ComponentPool pool;

	List<Dictionary<string, object>> inboxData;

	/// <summary>
	/// True once Initialize has run at least once, even with empty data.
	/// </summary>
	public bool IsInitialized {
		get {
			return inboxData != null;
		}
	}

	void Awake () {
		pool = new ComponentPool (slot);
	}

	/// <summary>
	/// Always takes child 0, so the loop ends only if pool.Put moves that slot out of inboxList.
	/// </summary>
	void ClearInboxList() {
		while (inboxList.transform.childCount > 0) {
			InboxSlot slot = inboxList.transform.GetChild (0).GetComponent<InboxSlot>();
			pool.Put<InboxSlot>(slot);
		}
	}

	/// <summary>
	/// Null or empty data gives an empty list, and values that are not dictionaries become null
	/// entries. The pool is created here as well, in case this runs before Awake.
	/// </summary>
	public void Initialize(Dictionary<string, object> data) {
		loadingIcon.SetActive (false);

		if (pool == null) {
			pool = new ComponentPool (slot);
		}

		inboxData = data == null || data.Count == 0 ? new List<Dictionary<string, object>> () : data.Values.ToList ().ConvertAll<Dictionary<string, object>> (entry => entry as Dictionary<string, object>);
		ClearInboxList();
		inboxList.gameObject.SetActive (true);
		foreach (var entry in inboxData.OrderByDescending(entry => entry.Field<int>("id"))) {
			InboxSlot slot = pool.Get<InboxSlot> ();
			slot.transform.SetParent (inboxList.transform, false);
			slot.transform.localScale = Vector3.one;

			string title;
			string content;

			string currentLanguage = Lean.LeanLocalization.Instance.CurrentLanguage;

            // The "Indonesia" language reads the "id" text, and any other language reads "en".
            title = entry.Field<Dictionary<string, object>>("inbox_title").Field<string>(currentLanguage == "Indonesia" ? "id" : "en");
            content = entry.Field<Dictionary<string, object>>("inbox_content").Field<string>(currentLanguage == "Indonesia" ? "id" : "en");

			DateTime expDate;
			// An expiration date that cannot be parsed becomes DateTime.MinValue.
			if (!DateTime.TryParse (entry.Field<string> ("expiration_date"), out expDate))
				expDate = DateTime.MinValue;

			slot.Show (title,
				entry.Field<string> ("image"),
				content,
				entry.Field<string> ("inbox_id"),
				entry.Field<int> ("status"),
				expDate,
				entry.Field<string> ("reward_type"),
				entry.Field<int> ("reward_value"),
				entry.Field<string> ("package"));
		}

		inboxList.gameObject.SetActive (inboxList.transform.childCount > 0);
		emptyText.SetActive (inboxList.transform.childCount == 0);
	}

	/// <summary>
	/// The loading icon stays until Initialize hides it. SetAsLastSibling draws the panel above its
	/// siblings.
	/// </summary>
	public void Show() {
		loadingIcon.SetActive (true);
		emptyText.SetActive(false);
		gameObject.SetActive (true);
		transform.SetAsLastSibling ();
	}

	public void Close() {
		gameObject.SetActive (false);
	}
}
