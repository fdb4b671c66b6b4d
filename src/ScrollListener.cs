using UnityEngine;
using UnityEngine.UI;

// Sits on a scroll view and tells when the player has scrolled down to the end of the list.
public class ScrollListener : MonoBehaviour
{
	// True for one frame when the view reaches the bottom, so each arrival asks for one more page.
	[HideInInspector] public bool isEndOfList;

	ScrollRect scrollRect;
	bool wasAtEnd = true;

	void Update()
	{
		if (scrollRect == null) scrollRect = GetComponent<ScrollRect>();
		// 1 is the top and 0 the bottom of the content.
		bool atEnd = scrollRect != null && scrollRect.verticalNormalizedPosition <= 0.01f;
		isEndOfList = atEnd && !wasAtEnd;
		wasAtEnd = atEnd;
	}
}
