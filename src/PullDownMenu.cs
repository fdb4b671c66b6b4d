/*
 * Runs a dropdown built from a dictionary whose keys are "0", "1" and so on, each entry holding
 * "name" and "code". Setting data fills pooled slots and selects the first entry; selectedCode
 * maps a code to its name label, falling back to entry "0". OpenMenu raises OnOpen, shows the list
 * and scrolls to the selection a frame later. Slots get this menu, and CloseMenu with a code sets
 * the selection and raises OnClose.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Utility;

public class PullDownMenu : MonoBehaviour {
	
	[SerializeField] private Text selectedLabel;
	[SerializeField] private Transform pullDownList;
	[SerializeField] private RectTransform pullDownScroll;
	[SerializeField] private PulldownSlot slot;

	/// <summary>
	/// CreateList reads list.Count consecutive keys starting at "0".
	/// </summary>
	private Dictionary<string, object> _data;
	private Utility.ComponentPool pool;
	private bool listCreated = false;


	public Action<string> OnClose;
	public Action OnOpen;


	private string _selectedCode;
	public string selectedCode{
		get{
			return _selectedCode;
		}
		set{
			_selectedCode = value;
			// A code not found in the entries falls back to entry "0", so a null code selects the
			// first entry; data must already be set and non-empty.
			int index = _data.FindIndex( "code", value);
			if (index >= 0) {
				Dictionary<string, object> child = _data.Field<Dictionary<string, object>> (index.ToString ());
				selectedText = child.Field<string> ("name");
			}
			else {
				_selectedCode = _data.Field<Dictionary<string, object>> ("0").Field<string> ("code");
				selectedText = _data.Field<Dictionary<string, object>> ("0").Field<string> ("name");
			}
		}
	}

	public string selectedText{
		get{
			return selectedLabel.text;
		}
		set{
			selectedLabel.text = value;
		}
	}

	public Dictionary<string, object> data{
		set{
			_data = value;
			CreateList(_data);
		}
		get{
			return _data;
		}
	}

	void ClearSlots (System.Type type, VerticalLayoutGroup parent, Utility.ComponentPool pool) {
		// Inactive children are included, so every existing slot returns to the pool before
		// refilling.
		var childs = parent.GetComponentsInChildren(type, true);
		foreach (var child in childs) {
			pool.Put(child);
		}
	}

	void Start () {
		CloseMenu(null, null);
	}

	void CreateList(Dictionary<string, object> list){
		if (pool == null)
			pool = new Utility.ComponentPool(slot);
		if (!listCreated) {
			ClearSlots (typeof(PulldownSlot), pullDownScroll.GetComponent<VerticalLayoutGroup>(), pool);
			for (int i=0; i<list.Count; i++) {
				var child = list.Field<Dictionary<string, object>>(i.ToString());
				var obj = pool.Get<PulldownSlot>();
				obj.Show(child.Field<string>("name"), child.Field<string>("code"), this);
				obj.transform.SetParent(pullDownScroll);
				obj.transform.localScale = Vector3.one;
				obj.transform.localPosition = Vector3.zero;
				obj.gameObject.SetActive(true);
				// Each new data set resets the selection to the first entry.
				if (i==0){
					selectedCode = child.Field<string>("code"); 
				}
			}
		}

        var scrollRect = GetComponentInChildren<ScrollRect>();
        if (scrollRect != null)
        {
            // 1 is the top of the scroll range.
            scrollRect.verticalNormalizedPosition = 1;
        }
	}

	Transform FindChild(string val){
		for (int i=0; i<pullDownScroll.childCount; i++){
			if (pullDownScroll.GetChild(i).GetComponent<PulldownSlot>().code==val)
				return pullDownScroll.GetChild(i);
		}
		return null;
	}

	public void OpenMenu(){
		if (OnOpen!=null)
			OnOpen();
		this.transform.SetAsLastSibling();
		pullDownList.gameObject.SetActive(true);
		StartCoroutine(GoToSelected());
	}
	IEnumerator GoToSelected(){
		// Waits one frame so the freshly shown list has positions before they are read.
		yield return 0;

		Transform tr = FindChild (selectedCode);
		if (tr != null) {
			var rekt = tr.GetComponent<RectTransform> ();

			var scroller = GetComponentInChildren<ScrollRect> ();

			// Example: a slot at local y of -200 in a content height of 1000 gives 1 + (-200 /
			// 1000) = 0.8. The result is not clamped.
			scroller.verticalNormalizedPosition = 1 + ((rekt.localPosition.y*1)/rekt.parent.GetComponent<RectTransform> ().rect.height);

		}
	}

	/// <summary>
	/// Parameterless overload for UI events; hides the list without changing the selection.
	/// </summary>
	public void CloseMenu() { CloseMenu(null, null); }
	public void CloseMenu(string str, string code){
		pullDownList.gameObject.SetActive(false);

		// Only with a code does selection change; str replaces the label and OnClose receives the
		// code.
		if (code != null) {
			selectedCode = code;
			selectedLabel.text = str;
			if (OnClose != null)
				OnClose(code);
		}
	}
}
