/*
 * Spins the object by v: continuously, scaled per second, when updateRate is negative; otherwise
 * in whole v steps every updateRate seconds.
 */
using UnityEngine;

public class Rotator : MonoBehaviour {
	
	[SerializeField] private Vector3 v;
	
	private float timer;
	[SerializeField] private float updateRate = -1;
	
	void Update () {
		if (updateRate<0)
			transform.Rotate (v * Time.deltaTime);
		else {
			if (timer < 0) {
				transform.Rotate (v);
				timer = updateRate;
			}
			timer -= Time.deltaTime;
		}
	}
}
