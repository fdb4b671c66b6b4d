using UnityEngine;
using UnityEngine.SceneManagement;

public class GameSceneLoader : MonoBehaviour {

	// Use this for initialization
	void Start () {
        
        // Moves straight on to the "Game" scene as soon as this object starts.
        SceneManager.LoadScene("Game");
    }

    // Update is called once per frame
    void Update (){
		
	}
}
