using UnityEngine;
using UnityEngine.UI;
using System;
using Utility;

[AddComponentMenu("Core/Base")]
public class BaseScreen : MonoBehaviour
{
	private RectTransform _rectTransform;
	public RectTransform rectTransform
  {
    get
    {
			// Cached after the first lookup so later reads skip GetComponent.
			return _rectTransform ?? (_rectTransform = GetComponent<RectTransform>());
    }
  }

	public bool isComingFromPopUp;
	protected static void SafeInvoke(Action action) { action.SafeInvoke(); }

	public virtual void Initiate()
	{
	}

	/// <summary>
	/// When PreloadScreen( callback )
	/// </summary>
	public virtual void OnPreloadScreen( Action onComplete = null )
	{
		// The default has nothing to load, so it reports completion at once.
		onComplete.SafeInvoke();
	}

	/// <summary>
	/// When PreEnterCamera()
	/// </summary>
	public virtual void OnPreEnterCamera()
	{
	  	base.gameObject.SetActive(true);
		
		ScrollRect sr = GetComponentInChildren<ScrollRect>();
		// Each entry scrolls the list back to the top, since the reset may not take effect while
		// hidden.
		if (sr != null) sr.verticalNormalizedPosition = 1;
	}

	/// <summary>
	/// When EnterCameraEnd()
	/// </summary>
  	public virtual void OnEnterCameraEnd()
  	{
  	}

  	/// <summary>
  	/// When PreLeaveCamera()
  	/// </summary>
  	public virtual void OnPreLeaveCamera()
	{
  	}

  	/// <summary>
  	/// When LeaveCameraEnd()
  	/// </summary>
  	public virtual void OnLeaveCameraEnd()
	{
		isComingFromPopUp = false;
	  	gameObject.SetActive(false); // often times there is delay in this (i.e. ScrollRect doesn't reset position instantly), to be resolved in OnEnterCamera
  	}
}
