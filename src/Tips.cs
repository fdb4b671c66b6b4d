/*
 * Shows localized tips "Tip1" onward in a strip that can be dragged sideways. A drag past a
 * quarter of the width swaps in nextText, and a shorter drag snaps back. With no input, the tip
 * changes every timeBeforeTextChange seconds. lerpTimer below 1 means an animation is running, and
 * input is read only when it is not.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Lean;

public class Tips : MonoBehaviour {

	[SerializeField]
	private Text currentText;
	[SerializeField]
	private Text nextText;
	[SerializeField]
	private int timeBeforeTextChange = 3;
	private const int tipsCount = 30;

	private int currentTips = 0;
	private int lastTick = 999;
	private float canvasToScreenRatio;

	private Vector3 leftPost = new Vector3(-465,-20,0);
	private Vector3 rightPost = new Vector3(465,-20,0);
	private RectTransform rT;
	private bool randomizeText = false;

	private float lerpTimer = 0;
	private float changeTextTimer = 0;

	private Vector3 targetPost;
	private Vector3 currentPost;
	private Vector3 v3;
	private Vector2 mousePost;
		
	void Awake()
	{
		rT = currentText.transform.parent.GetComponent<RectTransform>();
		// Converts screen pixels to canvas units for drag distances; it is computed once, so later
		// screen resizes are not seen.
		canvasToScreenRatio = rT.root.GetComponent<CanvasScaler>().referenceResolution.x / Screen.width;
	}

	// Use this for initialization
	void Start () {
		currentTips = Mathf.FloorToInt((UnityEngine.Random.value * tipsCount) +1);
		currentText.text = LeanLocalization.GetTranslationText("Tip" + currentTips);
		RandomizeNextText();
	}

	void OnDisable()
	{
		lastTick = Time.frameCount;
	}

	void OnEnable()
	{
		// If re-enabled within 5 frames of being disabled, the current tip and its position are
		// kept.
		if (Time.frameCount - lastTick < 5) return;

		currentPost = Vector3.zero;
		targetPost = currentPost;
		rT.localPosition = Vector3.zero;
		lerpTimer = 0;

		currentTips = Mathf.FloorToInt((UnityEngine.Random.value * tipsCount) +1);
		currentText.text = LeanLocalization.GetTranslationText("Tip" + currentTips);
		RandomizeNextText();
		changeTextTimer = timeBeforeTextChange;
	}

	void RandomizeNextText()
	{
		int rand = Mathf.FloorToInt((UnityEngine.Random.value * tipsCount ) +1);
		// Avoids showing the same tip twice in a row, wrapping around: 30 becomes 1.
		if (rand == currentTips) rand = (rand % tipsCount) + 1;
		currentTips = rand;
		nextText.text = LeanLocalization.GetTranslationText("Tip" + rand);
	}

	void Update()
	{
		if (lerpTimer >=1)
		{
			if (Input.GetMouseButtonDown(0))
			{
				mousePost = Input.mousePosition;
			}

			if (Input.GetMouseButton(0))
			{
				v3 = rT.localPosition;
				v3.x = (Input.mousePosition.x - mousePost.x) * canvasToScreenRatio;
				nextText.GetComponent<RectTransform>().localPosition = v3.x < 0 ? rightPost : leftPost;	
				rT.localPosition = v3;
				changeTextTimer = timeBeforeTextChange;
			}

			if (Input.GetMouseButtonUp(0) || changeTextTimer <=0)
			{
				// The drag is taken as a fraction of the 465 offset. A 70-unit drag gives 0.15,
				// which snaps back starting from 0.85.
				lerpTimer = Mathf.Abs(v3.x / 465);
				if (changeTextTimer <= 0)
				{
					// Setting just over 0.25 forces a swap; since v3.x is 0 with no drag, the text
					// leaves to the left.
					lerpTimer = 0.251f;
					changeTextTimer = timeBeforeTextChange;
					nextText.GetComponent<RectTransform>().localPosition = rightPost;	
				}
				if (lerpTimer > 0.25f)
				{
					currentPost = Vector3.zero;
					targetPost = v3.x > 0 ? rightPost : leftPost;
					targetPost.y = 0; 
					randomizeText = true;
				} else
				{
					randomizeText = false;
					lerpTimer = 1 - lerpTimer;
					targetPost = Vector3.zero;
					currentPost = v3.x > 0 ? rightPost : leftPost;
					currentPost.y = 0; 
				}
			}
		}

		if (changeTextTimer > 0)
		{
			changeTextTimer -= Time.deltaTime;
		}

		if (lerpTimer < 1)
		{
		// Each animation takes one third of a second.
		lerpTimer += Time.deltaTime * 3;
		if (lerpTimer >=1)
		{
				if (randomizeText)
				{
				currentText.text = nextText.text;
				RandomizeNextText();
			}
				rT.localPosition = Vector3.zero;
				lerpTimer = 1;
		} else
		{
			rT.localPosition = Vector3.Lerp(currentPost, targetPost, lerpTimer);
		}
		}
	}
}
