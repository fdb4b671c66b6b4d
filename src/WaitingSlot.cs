/*
 * Shows one pending match in a list and opens it. Assigning waitingData fills the slot: Refresh
 * caches the match fields, sets the name, category, indicator and turn widgets, and loads the
 * rival and category pictures asynchronously behind a spinner. Clicking the slot or its play
 * button passes the cached values to Quiz and switches to the landing screen. Other entry points
 * fetch the opponent's details and then their badges for the profile screen, open their profile
 * page, or send a poke request.
 */
using UnityEngine;
using UnityEngine.UI;
using Lean;
using System.Collections.Generic;
using System.Linq;
using Data;
using MiniJSON;
using Facebook.Unity;
using Utility;

[AddComponentMenu("Slots/WaitingSlot")]
public class WaitingSlot : MonoBehaviour
{
	[SerializeField]
	Image p1Indicator;
	[SerializeField]
	Image p1IndicatorIcon;
	[SerializeField]
	Image idIndicator;
	[SerializeField]
	Text themNameField;
	[SerializeField]
	Image rivalImage;

	[SerializeField]
	Image categoryImage;
	[SerializeField]
	Text categoryNameField;

	[SerializeField]
	GameObject waitingBar;
	[SerializeField]
	GameObject playBtn;

	Dictionary<string,object> _waitData;
	/// <summary>
	/// Setting a non-null dictionary refreshes the slot at once; setting null keeps the old widgets
	/// and cached fields.
	/// </summary>
	[HideInInspector]public Dictionary<string,object> waitingData{
		get{ 
			return _waitData;
		}
		set {
			_waitData = value;
			if (_waitData != null)
				Refresh ();
		}
	}
	int lastRound;
	int myLastScore;
	int themLastScore;
	string themFBID;
	string themID;
	string matchID;
	string categoryImageUrl;
	string status;
	bool myTurn;

	Dictionary<string, object> matchResult;
	// Use this for initialization
	void Start ()
	{
		// The slot itself and the play button both lead to the same landing handler.
		GetComponent<Button> ().onClick.AddListener (GotoLanding);
		playBtn.GetComponent<Button> ().onClick.AddListener (GotoLanding);
	}

	public void OnPlayerProfile(){
		PlayerDetail ();
	}

	/// <summary>
	/// Starts a two-step chain: the details fill the profile screen, then badges are fetched, and
	/// the screen switches only after the badges arrive.
	/// </summary>
	void PlayerDetail(){
		ConnectionManager.instance.GetOpponentDetail (OnPlayerDetailSuccess, OnPlayerDetailFail, themID);
	}

	void OnPlayerDetailSuccess(string res){
		PlayerData data = new PlayerData (Json.Deserialize (res) as Dictionary<string,object>);
		Quiz.instance.profileScreen.RefreshInfo (data, false);
		ConnectionManager.instance.GetOpponentBadges (OnGetBadge, OnGetBadgeFail, themID);
	}

	/// <summary>
	/// Retry re-runs the whole detail fetch; Close only dismisses the popup.
	/// </summary>
	void OnPlayerDetailFail(string err){
		ConnectionManager.instance.ShowPopUp (
			LeanLocalization.GetTranslationText ("CannotOpenDetail"),
			null,
			PlayerDetail, LeanLocalization.GetTranslationText ("RetryButton"),
			ConnectionManager.instance.ClosePopUp, LeanLocalization.GetTranslationText ("CloseButton"), false
		);
	}

	void OnGetBadge(string res){
		List<Badge> badges = (Json.Deserialize (res) as Dictionary<string, object>)
			.Field<List<object>> ("badges")
			.Select (data => new Badge (data as Dictionary<string, object>))
			.ToList ();
		Quiz.instance.profileScreen.RebuildFandomList (badges, false);
		Quiz.instance.ChangeScreen (Quiz.instance.profileScreen, true);
	}

	/// <summary>
	/// Retry here refetches only the badges, since the details were already applied.
	/// </summary>
	void OnGetBadgeFail(string err){
		ConnectionManager.instance.ShowPopUp (
			LeanLocalization.GetTranslationText ("CannotOpenDetail"),
			null,
			() => ConnectionManager.instance.GetOpponentBadges (OnGetBadge, OnGetBadgeFail, themID), LeanLocalization.GetTranslationText ("RetryButton"),
			ConnectionManager.instance.ClosePopUp, LeanLocalization.GetTranslationText ("CloseButton"), false
		);
	}

	/// <summary>
	/// Same body as Poke. Returns at once when Quiz.busy is set. Otherwise it marks the connection
	/// busy until the request callback fires, whatever the result, and sends the match id as the
	/// request data.
	/// </summary>
	void _Poke()
	{
		if(Quiz.busy)
			return;
		ConnectionManager.instance.busy = true;
		Dictionary<string,object> extraData = new Dictionary<string, object>{
			{"match_id",matchID}
		};
		FB.AppRequest (
			LeanLocalization.GetTranslationText("PokeText"),
			OGActionType.TURN, null, new string[]{ themFBID },
			Json.Serialize (extraData), "Poke", result => {
				ConnectionManager.instance.busy = false;
			}
		);
	}

	/// <summary>
	/// Builds the opponent's profile address from their Facebook id and opens it outside the app.
	/// </summary>
	public void ViewFacebookPage(){
		string UrlString = "http://facebook.com/app_scoped_user_id/" + themFBID;
		Application.OpenURL(UrlString);
	}
	/// <summary>
	/// Copies the values cached by Refresh into Quiz and resets both match points to -1. Levels and
	/// category fields are read straight from waitingData, so waitingData must already be set.
	/// </summary>
	void GotoLanding()
	{
		SoundManager.instance.playSound (SoundManager.instance.accept);
		Quiz.instance.myTurn = myTurn;
		Quiz.instance.lastMatchResult = matchResult;
		Quiz.instance.round = lastRound;
		Quiz.instance.myLastScore = myLastScore;
		Quiz.instance.rivalLastScore = themLastScore;
		Quiz.instance.rivalName = themNameField.text;
		Quiz.instance.rivalLevel = waitingData.Field<int> ("match_opponent_level");
		Quiz.instance.playerLevel = waitingData.Field<int> ("match_player_level");
		Quiz.instance.playerMatchPoint = -1;
		Quiz.instance.rivalMatchPoint = -1;
		Quiz.instance.matchID = matchID;
		Quiz.instance.rivalFBID = themFBID;
		Quiz.instance.rivalID = themID;
		Quiz.instance.selectedCategoryCode = waitingData.Field<string> ("category_code");
		Quiz.instance.selectedCategoryName = waitingData.Field<string> ("category_name");
		Quiz.instance.selectedCategoryLanguage = waitingData.Field<string> ("match_language");
		Quiz.instance.matchStatus = status;
		Quiz.instance.ChangeScreen (Quiz.instance.landingScreen, true);
	}

	public void Poke()
	{
		if(Quiz.busy)
			return;
		ConnectionManager.instance.busy = true;
		Dictionary<string,object> extraData = new Dictionary<string, object>{
			{"match_id",matchID}
		};
		FB.AppRequest (
			LeanLocalization.GetTranslationText("PokeText"),
			OGActionType.TURN, null, new string[]{ themFBID },
			Json.Serialize (extraData), "Poke", result => {
				ConnectionManager.instance.busy = false;
			}
		);
	}

	void Refresh()
	{
		// Any match_turn value other than "yes" counts as the opponent's turn.
		myTurn = waitingData.Field<string>("match_turn") == "yes";
		matchID = waitingData.Field<string>("match_id");
		matchResult = waitingData.Field<Dictionary<string, object>> ("match_result");
		categoryImageUrl = waitingData.Field<string>("category_image");
		themNameField.text = waitingData.Field<string>("match_opponent_name");
		categoryNameField.text = waitingData.Field<string>("category_name");
		themFBID = waitingData.Field<string> ("match_opponent_fb");
		themID = waitingData.Field<string> ("match_opponent");
		status = waitingData.Field<string> ("match_status");
		myLastScore = waitingData.Field<int> ("match_player_score");
		themLastScore = waitingData.Field<int> ("match_opponent_score");
		// Stored as the previous round: a match_round of 3 gives lastRound 2.
		lastRound = waitingData.Field<int> ("match_round") - 1;
		p1Indicator.gameObject.SetActive(waitingData.Field<int>("match_player_id") == 1);
		// The icon follows the indicator's activeInHierarchy, so it stays hidden while the
		// indicator's parent is inactive, even for player 1.
		p1IndicatorIcon.gameObject.SetActive (p1Indicator.gameObject.activeInHierarchy);
		idIndicator.gameObject.SetActive(waitingData.Field<string>("match_language") == "id");

		// Only one of the waiting bar and the play button's parent is shown, depending on whose
		// turn it is.
		waitingBar.SetActive (!myTurn);
		playBtn.transform.parent.gameObject.SetActive (myTurn);

		// The picture is hidden while it loads. An existing Rotator child is reused as the
		// spinner; otherwise LoadingIndicator adds one.
		if (!string.IsNullOrEmpty (themFBID))
		{
			string pic = "https://graph.facebook.com/{0}/picture?width=50&height=50".With (themFBID);
			rivalImage.enabled = false;
			if(rivalImage.GetComponentInChildren<Rotator>() == null)
				LoadingIndicator.Create (rivalImage.transform);
			else
				rivalImage.GetComponentInChildren<Rotator> ().gameObject.SetActive (true);
			// When the sprite arrives, the spinner is hidden and the image is shown again.
			SpriteCache.GetSprite(pic, sprite => {
				if(rivalImage.GetComponentInChildren<Rotator>() != null)
					rivalImage.GetComponentInChildren<Rotator>().gameObject.SetActive(false);
				rivalImage.overrideSprite = sprite;
				rivalImage.enabled = true;
			});
		}

		// The category picture uses the same loading pattern; an empty URL leaves the previous
		// picture as it was.
		if (!string.IsNullOrEmpty (categoryImageUrl)) {
			categoryImage.enabled = false;
			if(categoryImage.GetComponentInChildren<Rotator>() == null)
				LoadingIndicator.Create (categoryImage.transform);
			else
				categoryImage.GetComponentInChildren<Rotator> ().gameObject.SetActive (true);
			SpriteCache.GetSprite (categoryImageUrl, sprite => {
				if(categoryImage.GetComponentInChildren<Rotator>() != null)
					categoryImage.GetComponentInChildren<Rotator>().gameObject.SetActive(false);
				categoryImage.overrideSprite = sprite;
				categoryImage.enabled = true;
			});
		}
	}
}
