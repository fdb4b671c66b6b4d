/*
 * Shows badge progress results a page at a time: Show fills a pooled list of BadgeProgressSlot
 * objects from dictionaries in a shared list, and Continue asks for the next page from where
 * counter stopped. Opening and closing are driven by swapping the action delegate, which Update
 * calls each frame: Growing then Moving on open, Closing on animated close. The ready flag mutes
 * the audio until the slide-in ends, and Update stops the sound once stillCounting is at or below
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Utility;

[AddComponentMenu("Core/BadgeProgress")]
public class BadgesPopUpScreen : MonoBehaviour
{
	[SerializeField]
	private BadgeProgressSlot slot;
	[SerializeField]
	private VerticalLayoutGroup group;
	[SerializeField]
	private Transform glow;
	[SerializeField]
	private Transform content;
	[SerializeField]
	private AudioSource audioSource;
	public static int stillCounting;

	private Action<float> action;

	/// <summary>
	/// Count of entries shown so far, so it is also the start index for the next page.
	/// </summary>
	private int counter = 0;

	/// <summary>
	/// Animation progress from 0 to 1; each phase adds dT * 2, so it lasts half a second.
	/// </summary>
	private float lerp;
	private Vector3 v3;
	private List<object> list;
	public static bool ready = false;


	private Utility.ComponentPool _pool;
	private Utility.ComponentPool pool
	{
		get
		{
			return _pool ?? (_pool = new Utility.ComponentPool(slot));
		}
	}

  void		Start()
  {
		ready = false;
  }

	public void Close( bool instant = true )
  {
    if (instant)
      gameObject.SetActive(false);
    else
    {
			action = Closing;
			lerp = 1;
    }
  }

  public void Show(List<object> _list, int start = 0, int count = 6)
  {
    if (start == 0)
	  counter = 0;

    // The stored list is checked before it is replaced: if no list was ever shown the screen hides
    // at once, otherwise it animates out.
    if (_list == null || counter >= _list.Count)
    {
	  Close(list == null);
      return;
    }

    list = _list;

    // Always reads child 0, so the loop ends only when Put takes the slot out of group.
    while (group.transform.childCount > 0)
    {
      BadgeProgressSlot oldSlot = group.transform.GetChild(0).GetComponent<BadgeProgressSlot>();
      pool.Put(oldSlot);
    }

	stillCounting = 0;
    for (int i = 0; i < count; i++)
    {
      if (i + start >= list.Count)
        break;

			counter++;
      BadgeProgressSlot newSlot = pool.Get<BadgeProgressSlot>();
      Dictionary<string, object> json = list[i + start] as Dictionary<string, object>;
      // Example: min 100, max 300 gives next 500, the same value passed below as max * 2 - min.
      if (!json.ContainsKey("next"))
        json["next"] = json.Field<int>("max") + (json.Field<int>("max") - json.Field<int>("min"));
      newSlot.Show(json.Field<string>("name"),
				json.Field<string>("code"),
				json.Field<string>("lang"),
                json.Field<int>("exp"),
                json.Field<int>("point"),
                json.Field<int>("min"),
                json.Field<int>("max"),
                json.Field<int>("max") * 2 - json.Field<int>("min"),
                json.Field<int>("level"),
                json.Field<string>("image"),
                json.Field<int>("oldmin") < 0);
      newSlot.transform.SetParent(group.transform, false);
      newSlot.transform.localScale = Vector3.one;
      newSlot.gameObject.SetActive(true);
    }

    // A screen that is already open gets its new page without replaying the open animation.
    if (!gameObject.activeInHierarchy)
    {
		glow.localScale = Vector3.zero;
		content.localPosition = Vector3.left * 560;
		lerp = 0;
		action = Growing;

		gameObject.SetActive(true);
		ready = false;
    }
    else
    {
    	ready = true;
    }

	audioSource.Play();
  }

  /// <summary>
  /// Continuing with the last badges, used in Button
  /// </summary>
  public void Continue()
  {
    Show(list, counter, 6);
  }

	void Growing( float dT)
	{
		lerp += dT * 2;
		glow.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, Mathf.Clamp01(lerp));
		if (lerp >= 1)
		{
			lerp = 0;
			action = Moving;
		}
	}

	void Moving( float dT)
	{
		lerp += dT * 2;
		v3 = Vector3.zero;
		v3.x = Mathfx.Berp(-560, 0, lerp);
		content.localPosition = v3;
		if (lerp >= 1)
		{
			lerp = 0;
			ready = true;
			action = null;
		}
	}

	/// <summary>
	/// Runs lerp from 1 back down, reversing both the slide and the glow.
	/// </summary>
	void Closing( float dT )
	{
		lerp -= dT * 2;
		v3 = Vector3.zero;
		v3.x = Mathfx.Berp(-560, 0, lerp);
		content.localPosition = v3;
		glow.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, Mathf.Clamp01(lerp));
		if (lerp <= 0)
		{
			lerp = 0;
          	// Hides the parent object too, not only this screen.
          	transform.parent.gameObject.SetActive(false);
            gameObject.SetActive(false);
            action = null;
          }
	}


	void Update()
	{
		if (action != null)
			action(Time.deltaTime);

		audioSource.mute = !ready;

		if (audioSource.isPlaying && BadgesPopUpScreen.stillCounting <= 0)
		{
			audioSource.Stop();
		}
	}
}
