/*
 * Rotates a slot between face-on and flippedAngle, enabling itself to animate and disabling itself
 * when done.
 */
using UnityEngine;

public class SlotFlipper : MonoBehaviour {
	
	[SerializeField]
	private Vector3 flippedAngle = new Vector3(0, 90, 0);
	
	Vector3 dest, src;
	[SerializeField]
	private float lerpTimer;
	// Use this for initialization
	void Start () {
		
	}
	
	public void FlipIn(float delay)
	{
		dest = Vector3.zero;
		src = flippedAngle;
		// A negative timer is the delay; it rises 10 units per second, so delay 0.5 waits 0.05 s
		// and the turn then takes 0.1 s.
		lerpTimer = -delay;
		transform.eulerAngles = src;
		enabled = true;
	}
	
	public void FlipOut(float delay)
	{
		src = Vector3.zero;
		dest = flippedAngle;
		if (transform.eulerAngles == dest)
			return;
		transform.eulerAngles = src;
		lerpTimer = -delay;
		enabled = true;
	}
	// Update is called once per frame
	void Update () {
		// Only flip-ins pause while Quiz is busy, since a flip-out starts from zero.
		if (Quiz.busy && src.sqrMagnitude > 0)
			return;

		lerpTimer += Time.deltaTime * 10;
		if (lerpTimer < 0)
			return;
		transform.eulerAngles = Vector3.Lerp (src, dest, Mathf.Clamp01(lerpTimer));
		if (lerpTimer >= 1)
		{ 
			lerpTimer = 1;
			enabled = false;
		}
	}
}
