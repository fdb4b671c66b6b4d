using UnityEngine;

[AddComponentMenu("Misc/Tutorial")]
public class Tutorial : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Seen state is keyed by the parent object's name, so tutorials under same-named parents
		// share one flag.
		if (PlayerPrefs.GetInt(transform.parent.name, 0) == 1)
		{
			GameObject.Destroy(gameObject);
		}
	}

	// Update is called once per frame
	void Update ()
	{
		// Any click or tap dismisses the overlay and records it as seen for good.
		if (Input.GetMouseButtonUp(0))
		{
			PlayerPrefs.SetInt(transform.parent.name, 1);
			PlayerPrefs.Save();
			GameObject.Destroy(gameObject);
		}
	}
}
