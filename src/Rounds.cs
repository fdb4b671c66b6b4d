/*
 * Shows both players' scores and three round markers per side, using win, lose or not-answered
 * sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[AddComponentMenu("Slots/RoundSlot")]
public class Rounds : MonoBehaviour {
	
	[SerializeField]private Text myScore;
	[SerializeField]private Text themScore;
	
	[SerializeField]private Image[] myWinning;
	[SerializeField]private Image[] themWinning;

	public Sprite winSprite, loseSprite, notAnswered;


	void Start () {

	}

	public void ShowResult(int _myScore, int _themScore,
	                       List<bool> myResult,
	                       List<bool> themResult) {

		myScore.text = _myScore.ToString();
		themScore.text = _themScore.ToString();
		for (int i = 0; i < 3; i++)
		{
			// A null list or one with fewer than 3 entries marks all three rounds not answered;
			// entries past the third are ignored. Both image arrays need at least 3 elements.
			myWinning[i].sprite = (myResult == null || myResult.Count < 3) ? notAnswered : myResult[i] ? winSprite : loseSprite ;
			themWinning[i].sprite = (themResult == null || themResult.Count < 3) ? notAnswered : themResult[i] ? winSprite : loseSprite ;
		}
        this.gameObject.SetActive(true);
	}
}
