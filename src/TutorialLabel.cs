/*
 * Stores inspector-set label data: multiline text, one of four directions, an object per direction
 * and a UI Text reference; Start does nothing.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Makes Unity run this component's callbacks in the editor as well as in play mode.
/// </summary>
[ExecuteInEditMode()]
[AddComponentMenu("Misc/Tutorial Label")]

public class TutorialLabel : MonoBehaviour {
	enum dir {up,down,left,right};
	[Multiline()]
	[SerializeField]
	string str;
	[SerializeField]
	dir direction;
	[SerializeField]
	GameObject up;
	[SerializeField]
	GameObject down;
	[SerializeField]
	GameObject left;
	[SerializeField]
	GameObject right;
	[SerializeField]
	Text text;

	void Start () {
	}
}
