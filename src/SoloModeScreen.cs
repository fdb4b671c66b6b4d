using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Linq;
using Lean;
using System.Collections.Generic;
using DG.Tweening;
using MiniJSON;
using Utility;

[AddComponentMenu("Core/Solo Mode Screen")]
public class SoloModeScreen : BaseScreen {
	
	public static bool busy = false;
	
	private float _mtp;
	
	private string[] letters;
	private List<object> tempAnswers = new List<object>();
	[HideInInspector]
	public string setID;
	private float timer;
	private int rightAnswerIndex;
	private int opponentAnswer;
	private int questionCounter;

	[HideInInspector]
	public int hintPrice;
	
	private int TimeLeft;
	private bool frozen;

	public bool isSolo;
	
	[SerializeField]
	private NavBar navbar;

	[SerializeField]
	private int maxAnswerWidth = 7;

	[SerializeField]
	private int maxLetterCount = 20;

	[HideInInspector]
	public float multiplier{
		get{
			return _mtp;
		}
		set{
			_mtp = value;
			
			print("MTP = "+_mtp.ToString());
		}
	}

	[SerializeField]
	private Image myAvatar;

	[SerializeField]
	private Image themAvatar;

	[SerializeField]
	private Text myCurrentScore;

	[SerializeField]
	private Text themCurrentScore;
	
	[SerializeField]
	private Text timeLeftText;

	[SerializeField]
	private Text progressText;

	[SerializeField]
	private Image quizImage;

	[SerializeField]
	private Text categoryText;

	[SerializeField]
	private Text quizText;

	[SerializeField]
	private Text quizImageText;

	[SerializeField]
	private RectTransform[] answerLine;

	[SerializeField]
	private RectTransform[] line;

	[SerializeField]
	private Button freezeBtn;

	[SerializeField]
	private Button removeBtn;

	[SerializeField]
	private Button switchBtn;

	[SerializeField]
	private LetterSlot letterSlot;

	[SerializeField]
	private AnswerSlot answerSlot;

	[SerializeField]
	private InGamePopUp popUp;

	[SerializeField]
	private GameObject fatScreenOnly;

	[SerializeField]
	private GameObject slimScreenOnly;

	[SerializeField]
	private Text HintPrice;

	[SerializeField]
	private Text HintPrice2;

	[SerializeField]
	private Button resetBtn=null;

	[SerializeField]
	private Button eraseBtn=null;

	[SerializeField]
	private Button resetChromeBtn=null;

	[SerializeField]
	private Button eraseChromeBtn=null;
	
	[SerializeField]
	private Button reloadBtn=null;
	
	[SerializeField]
	private GameObject deviceContainer=null;
	
	[SerializeField]
	private GameObject chromebookContainer=null;

	private string questionString;
	private List<LetterSlot> letterSlots = new List<LetterSlot>(); 
	private List<AnswerSlot> answerSlots = new List<AnswerSlot>(); 

	private Utility.ComponentPool answerSlotPool;

	private List<object> currentRoundTimeStamps = new List<object>();
	private List<List<object>> timeStamps = new List<List<object>>();

	private Stack<LetterSlot> letterStack = new Stack<LetterSlot>();

	private DateTime localStart;
	private DateTime localEnd; 
	
	private DateTime remoteStart; 
	private DateTime remoteEnd; 
	
	private int totalScore;
	private List<Sprite> quizImages = new List<Sprite>(){};
	
	private List<int> powerUpUsed = new List<int>(){-1,-1,-1};

	private int i;

	private float inactiveTime;
	
	public override void Initiate ()
	{
		base.Initiate ();

		navbar.Initiate();

		answerSlotPool = new Utility.ComponentPool(answerSlot);

		// Letter tiles are created once and spread round-robin over the rows, then reused for
		// every question.
		for (int i = 0; i < maxLetterCount; ++i) {
			LetterSlot instance = Instantiate (letterSlot);
			letterSlots.Add (instance);
			instance.transform.SetParent (line [i % line.Length].transform);
			instance.rectTransform.offsetMax = Vector3.zero;
			instance.rectTransform.offsetMin = Vector3.zero;
			instance.rectTransform.localPosition = Vector3.zero;
			instance.rectTransform.localScale = Vector3.one;
		}

		float ratio = (float)Screen.width / (float)Screen.height;

		// Aspect ratios wider than this threshold use the fat-screen layout, and anything else
		// uses the slim one.
		fatScreenOnly.SetActive (ratio > 0.748129675810474f);
		slimScreenOnly.SetActive (!fatScreenOnly.activeSelf);

		letters = "A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z".Split (',');
	}



	private Dictionary<string,object> CurrentQuestion
	{
		get{
			return Quiz.instance.questions[questionCounter] as Dictionary<string,object>;
		}
	}

	private void DecreaseTime()
	{
		// While the result popup is open, the tick timer resets instead of counting down.
		if (popUp.gameObject.activeInHierarchy) {
			timer = 0;

			return;
		}


		--TimeLeft;

		if (TimeLeft <= 0)
		{
            TimeLeft = 0;
            timer = 0f;
		}
	}



	public void SetAnswer(List<object> _lastAnswer, bool _isNewMatch)
	{
		if (_lastAnswer == null)
			_lastAnswer = new List<object> ();
		tempAnswers = _lastAnswer;
		List<object> tempTime = new List<object> ();


		for (int i = 0; i < tempAnswers.Count; ++i) {
			List<object> sub = new List<object> ();
			// Stored answers hold the milliseconds left. They are rebuilt as a (now, now +
			// elapsed) pair so the timestamp path can score them. For example, 45000 left gives a
			// 15000 ms span.
			float ms = 60000 - float.Parse(tempAnswers[i].ToString());

			DateTime end = DateTime.Now + TimeSpan.FromMilliseconds(ms);

			sub.Add(DateTime.Now);
			sub.Add(end);
			tempTime.Add(sub);
		}
		SetTimeStamp (tempTime, _isNewMatch);
	}

	public void SetTimeStamp(List<object> _timeStamps, bool _isNewMatch)
	{		
		if (_timeStamps == null)
			_timeStamps = new List<object> ();
		totalScore = 0;
		timeStamps = new List<List<object>> ();

		for (int i = 0; i < _timeStamps.Count; ++i) {
			Logger.Log((i+1).ToString()+" : "+Json.Serialize(_timeStamps[i]));
			timeStamps.Add (Json.Deserialize(Json.Serialize(_timeStamps[i])) as List<object>);
		}

		for (int i = 0; i < timeStamps.Count; ++i) {
			List<object> timeStampList = timeStamps[i];
			// A round saved with an odd count stopped while running. Its open start is dropped so
			// it does not count.
			if (timeStampList.Count % 2 == 1) {
				timeStampList.RemoveAt (timeStampList.Count - 1);
			}
			// Score per round is the seconds left times multiplier, floored. For example, 40000 ms
			// at multiplier 1.5 gives 60.
			totalScore += Mathf.FloorToInt(CalculateTimeLeftFromTimeStamps (timeStampList) * multiplier / 1000);
		}

		if (timeStamps.Count > 0) {
			currentRoundTimeStamps = timeStamps [timeStamps.Count - 1];
		}

		Logger.Log ("TotalScore: "+totalScore.ToString());

		Logger.Log ("Round " + timeStamps.Count.ToString () + (_isNewMatch ? "NEW MATCH" : "OLD MATCH"));

		// Rounds already finished decide which question comes next, so restoring timestamps also
		// resumes the position.
		questionCounter = timeStamps.Count;
		isNewMatch = _isNewMatch;
	}

	private List<object> hintUsed;
	public void SetUsedHint(List<object> _hintUsed)
	{
		hintUsed = _hintUsed;
	}

	public override void OnPreEnterCamera ()
	{		
		base.OnPreEnterCamera ();

		resetBtn.gameObject.SetActive(false);
		eraseBtn.gameObject.SetActive(false);

		resetChromeBtn.gameObject.SetActive(false);
		eraseBtn.gameObject.SetActive(false);
		
		deviceContainer.SetActive(false);
		chromebookContainer.SetActive(false);
		
		if(!Quiz.instance.haveKeyboard && !Quiz.instance.isTouchScreen){}





		//New Round Here
		if (tempAnswers.Count >= Quiz.instance.questions.Count || timeStamps.Count >= Quiz.instance.questions.Count) {//All Game Is Over
			return;
		}

		quizText.text = "Loading Question";
		quizImageText.text = "Loading Image Question";
		Data.PlayerData playerData = Quiz.instance.playerData;
		if (playerData != null) {
			if (playerData.PowerUp != null && playerData.PowerUp.Count >= 3) {
				freezeBtn.gameObject.SetActive (Convert.ToInt32 (playerData.PowerUp [0]) > 0);
				removeBtn.gameObject.SetActive (Convert.ToInt32 (playerData.PowerUp [1]) > 0);
				switchBtn.gameObject.SetActive (Convert.ToInt32 (playerData.PowerUp [2]) > 0);
			}
			else
			{
				freezeBtn.gameObject.SetActive(false);
				removeBtn.gameObject.SetActive(false);
				switchBtn.gameObject.SetActive(false);
			}
		}


		#region Load Images
		quizImages.Clear ();

		for(int i = 0; i < 3; ++i)
		{
			powerUpUsed[i] = -1;
		}
		#endregion

		myCurrentScore.text = Quiz.instance.myLastScore.ToString ();
		themCurrentScore.text = Quiz.instance.rivalLastScore.ToString ();
		categoryText.text = Quiz.instance.selectedCategoryName;	

		categoryText.transform.parent.gameObject.SetActive (!string.IsNullOrEmpty (categoryText.text));

		Quiz.instance.answersToSubmit.Clear ();
		popUp.Hide();
		AdsManager.instance.HideAd ();

		if (PlayerPrefs.GetInt ("NotificationCode.DAILY_HINT", 0) > 0) {
			StartCoroutine(Plugins.Android.Local.Notification.Cancel(800));
			PlayerPrefs.SetInt ("NotificationCode.DAILY_HINT", 0);
			PlayerPrefs.Save();
		}
	}

	public override void OnEnterCameraEnd ()
	{
		base.OnEnterCameraEnd ();
		if (questionCounter >= Quiz.instance.questions.Count) {
			BuildAnswerAndSubmit ();
		}

		SoundManager.instance.PlayBGM (SoundManager.BGMType.SOLO);
	}

	public override void OnPreloadScreen (Action onComplete = null)
	{
		base.OnPreloadScreen ();

		if(!Facebook.Unity.FB.IsInitialized)
		{
			return;
		}

		GetInfo (onComplete);
	}

	private void GetInfo(Action OnComplete = null)
	{
		ConnectionManager.instance.GetMatchInfo(isSolo?"Solo":"Daily", things=>{
			OnGetInfo(things, OnComplete);
		}, error=>{
			ConnectionManager.instance.ShowPopUp(
				error, null, 
				()=>{GetInfo(OnComplete);},LeanLocalization.GetTranslationText("RetryButton"),
				()=>{Application.Quit();},LeanLocalization.GetTranslationText("QuitButton")
				);
		});
	}

	private void OnGetInfo(string result, Action onComplete = null)
	{
		Dictionary<string, object> _result = Json.Deserialize(result) as Dictionary<string,object>;

		if (_result.Field<Dictionary<string, object>> ("powerups") != null) {
			hintPrice = _result.Field<Dictionary<string, object>> ("powerups").Field<Dictionary<string, object>> ("hint").Field<int> ("coin");
			HintPrice.text = hintPrice.ToString();
			HintPrice2.text = hintPrice.ToString();

			PlayerPrefs.Save();
		}


		ConnectionManager.instance.ShowPopUp ();

		loadingImages = true;
		ConnectionManager.instance.busy = true;
		Queue<string> images = new Queue<string> (Quiz.instance.questions.Select(q=>(q as Dictionary<string,object>).Field<string>("quest_image")));

		GetImage (images, onComplete);
	}

	private void LogQuestionLoadTime()
	{
		float loadDuration = Time.realtimeSinceStartup - Quiz.lastTime;
		Quiz.GAV4LogEvent("LOADING_TIMES", quizImages.Count > 0 ? "REQUEST_QUESTION_WITH_IMAGES_LOADING":"REQUEST_QUESTION_LOADING",Quiz.instance.playerData == null ? "Guest":Quiz.instance.playerData.Name,loadDuration,true);
	}

	private void GetImage(Queue<string> images, Action onComplete)
	{
		
		// Fewer queued images than questions left means the current question's image is in place.
		// Play can start while later images keep loading.
		if(images.Count < Quiz.instance.questions.Count - questionCounter)
		{
			ConnectionManager.instance.busy = false;
			if(loadingImages){
				loadingImages = false;
				navbar.RefreshInfo(true, true);
				onComplete.SafeInvoke ();	
				onComplete = null;
				NextQuestion ();
				ConnectionManager.instance.ClosePopUp ();
			}
		}
		else
		{
			loadingImages = true;
		}

		if (images.Count == 0) {
			loadingImages = false;
			navbar.RefreshInfo(true, true);
			onComplete.SafeInvoke ();	
			onComplete = null;
			NextQuestion ();
			ConnectionManager.instance.ClosePopUp ();
			return;
		}

		// Images for already answered questions, and questions without an image, are added as
		// null. This keeps quizImages indexed by question number.
		if (string.IsNullOrEmpty (images.First ()) || images.Count > Quiz.instance.questions.Count - questionCounter) 
		{
			quizImages.Add (null);
			images.Dequeue ();
			if (images.Count > 0) {
				GetImage (images, onComplete);
			} else 
			{
				if(loadingImages){
					loadingImages = false;
					navbar.RefreshInfo(true, true);
					onComplete.SafeInvoke ();	
					onComplete = null;
					NextQuestion ();
					ConnectionManager.instance.ClosePopUp ();
				}
			}
			return;
		}

		Utility.SpriteCache.GetSprite (images.First (), sprite=>{
			if(sprite == null)
			{
				if(Quiz.GAv4 != null)
				{
					Quiz.GAv4.LogException ("Failed To Load Image: {0}".With(images.First()));
				}

				// A failed download keeps the queue with the failing entry first, so ReloadImages
				// retries from there.
				failedToLoadImages = images;
				reloadBtn.interactable = true;

				if(images.Count == Quiz.instance.questions.Count - questionCounter){
					loadingImages = false;
				navbar.RefreshInfo(true, true);
				onComplete.SafeInvoke ();	
				onComplete = null;
					NextQuestion();
					ConnectionManager.instance.ClosePopUp();
				}

			}
			else
			{
				quizImages.Add(sprite);
				images.Dequeue();
				if(images.Count > 0){
					GetImage (images, onComplete);
				}
				else
				{
					if(loadingImages){
					loadingImages = false;
					navbar.RefreshInfo(true, true);
					onComplete.SafeInvoke ();	
					onComplete = null;
						NextQuestion();
						ConnectionManager.instance.ClosePopUp();
					}
				}
			}
		},Input.GetKey(KeyCode.Alpha9));
	}

	IEnumerator GotoNextQuestion()
	{		
		busy = true;

		// Busy blocks input for one frame before the slots start flipping out.
		yield return 0;

		busy = false;
		
		for (int i = 0; i < answerSlots.Count; ++i) {

			answerSlots[i].isHint = false;
			answerSlots[i].GetComponent<SlotFlipper>().FlipOut(i * 0.5f);
		}
		
		for(int i = 0; i < letterSlots.Count; ++i){			
			letterSlots[i].GetComponent<SlotFlipper>().FlipOut(i * 0.5f);			
		}


		Quiz.instance.dailyPackageScreen.SaveProgress (Quiz.instance.matchID, timeStamps);

		Quiz.instance.dailyPackageScreen.SaveHint (Quiz.instance.matchID, null);

		int scoreAdd = Mathf.FloorToInt(CalculateTimeLeftFromTimeStamps (currentRoundTimeStamps) * multiplier / 1000);

		// A solved round always earns at least 1 point, even with no time left.
		if (scoreAdd <= 0) {
			scoreAdd = 1;
		}
		totalScore += scoreAdd;
		popUp.Show (this.transform,Mathf.FloorToInt(CalculateTimeLeftFromTimeStamps (currentRoundTimeStamps) / 1000), scoreAdd, totalScore, 0, false);
	}

	/// <summary>
	/// Returns the milliseconds left out of 60000, using the same pairing rule as Update. For
	/// [10:00:00, 10:00:20] that is 60000 - 20000 = 40000. An odd trailing entry is ignored, and
	/// any MaxValue pair costs 60000, giving 0.
	/// </summary>
	public int CalculateTimeLeftFromTimeStamps(List<object> _timeStamps)
	{
		int ms = 0;
		for(int i = 0; i < _timeStamps.Count; i+= 2)
		{
			if(i < (_timeStamps.Count - 1)){

				if (Convert.ToDateTime (_timeStamps [i + 1]) != DateTime.MaxValue && Convert.ToDateTime (_timeStamps [i]) != DateTime.MaxValue) {
					TimeSpan diff2 = Convert.ToDateTime (_timeStamps [i + 1]) - Convert.ToDateTime (_timeStamps [i]);
					Logger.Log (_timeStamps [i + 1] + " - " + _timeStamps [i] + "\n" + diff2.TotalMilliseconds);
					Logger.Log ("---------------------------------------");
					
					float _val = (float)diff2.TotalMilliseconds;
					// A stop earlier than its start, for example after a clock change, counts as
					// zero instead of adding time back.
					if (_val < 0) {
						_val = 0;
					}
                    
					ms += Mathf.FloorToInt (_val);
				} else {
					ms += 60000;
				}
			}
		}

		ms = 60000 - ms;
		// Clamped to 0..60000, so more than a minute of spans still scores 0 and not a negative
		// value.
		ms = Mathf.FloorToInt ((float)Mathf.Clamp (ms, 0, 60000));

		return ms;
	}

	public void ShowEndGame(Transform newParent, string score, string packageName)
	{
		popUp.Show (newParent,0,0, int.Parse (score), 0, true);
	}

	public void BuildAnswerAndSubmit()
	{
		List<object> submit = new List<object> ();
		for (int i = 0; i < Quiz.instance.questions.Count; ++i) {

			// Every question needs a timestamps entry, so this runs only after all rounds are
			// done. powerUpUsed is the same list for every answer.
			Dictionary<string, object> answer = new Dictionary<string, object> (){
				{"id",(Quiz.instance.questions [i] as Dictionary<string,object>).Field<string>("quest_id")},
				{"answer",(Quiz.instance.questions [i] as Dictionary<string,object>).Field<string>("quest_answer")},
				{"duration",CalculateTimeLeftFromTimeStamps(timeStamps[i]).ToString()},
				{"score",Mathf.FloorToInt(CalculateTimeLeftFromTimeStamps(timeStamps[i])* multiplier / 1000)},
				{"powerup",powerUpUsed}
			};
			submit.Add (answer);
		}

		if (isSolo) {
			SubmitSoloAnswers(submit);
		} else {
			SubmitDailyAnswers(submit);
		}
	}

	public void GoToLogin()
	{
		Quiz.instance.GetComponent<FBHelper>().onLoggedIn = ()=>{
			BuildAnswerAndSubmit();
		};

		Quiz.instance.GetComponent<FBHelper>().LoginFacebook();
	}

	private void SubmitSoloAnswers(List<object> payload)
	{
		ConnectionManager.instance.SubmitSoloAnswer (payload, result=>{

			Utility.RateApp.PlayCount++;
			
			int submitTime = PlayerPrefs.GetInt("submittedAnswers", 0);
			if(submitTime == 0){
				Quiz.GAV4LogEvent("fb_mobile_tutorial_completion","Solo",string.IsNullOrEmpty(Quiz.instance.selectedCategoryName) ? Quiz.instance.selectedCategoryCode:Quiz.instance.selectedCategoryName);
			}
			
			submitTime++;
			PlayerPrefs.SetInt("submittedAnswers",submitTime);
			PlayerPrefs.Save();

			Utility.StringCache.Delete(Quiz.instance.matchID);
			var parent = Quiz.instance.subSoloPackageScreen.selectedSlot.parent;
			ConnectionManager.instance.GetSoloTreePackageList(string.IsNullOrEmpty(parent) ? "0" : parent, null, null, true);
			Dictionary<string, object> _result = Json.Deserialize(result) as Dictionary<string,object>;
			
			if (_result.ContainsKey("badges") && _result.Field<Dictionary<string, object>>("badges") != null) {
				List<object> _progress = new List<object>();
				for(int i = 0; i < _result.Field<Dictionary<string, object>>("badges").Count;++i)
				{
					_progress.Add(_result.Field<Dictionary<string, object>>("badges").Field<Dictionary<string, object>>((i+1).ToString()));
				}
				Quiz.instance.soloPackageScreen.progress = _progress;
			} else {
				Quiz.instance.soloPackageScreen.progress = null;
			}
			popUp.Show(this.transform, 0, 0, totalScore, _result.Field<int> ("prize"), true);

		}, error=>{
			ConnectionManager.instance.ShowPopUp(error, null, ()=>{
				SubmitSoloAnswers (payload);
			}, LeanLocalization.GetTranslationText ("RetryButton"),()=>{
				ConnectionManager.instance.ClosePopUp();
				GoToPrevScreen ();
			}, LeanLocalization.GetTranslationText ("CloseButton"));
		});
	}

	public void GoToPrevScreen()
	{
		AdsManager.instance.ShowAd ();
		Quiz.instance.GotoPrevScreen ();
	}

	private void SubmitDailyAnswers(List<object> payload)
	{
		ConnectionManager.instance.SubmitDailyAnswer (payload, result=>{
			int submitTime = PlayerPrefs.GetInt("submittedAnswers", 0);
			Utility.RateApp.PlayCount++;
			
			if(submitTime == 0){
				Quiz.GAV4LogEvent("fb_mobile_tutorial_completion","Daily",string.IsNullOrEmpty(Quiz.instance.selectedCategoryName) ? Quiz.instance.selectedCategoryCode:Quiz.instance.selectedCategoryName);
			}
			
			submitTime++;
			PlayerPrefs.SetInt("submittedAnswers",submitTime);
			PlayerPrefs.Save();
			Dictionary<string, object> _result = Json.Deserialize(result) as Dictionary<string,object>;
			
			if (_result.ContainsKey("badges") && _result.Field<Dictionary<string, object>>("badges") != null) {
				List<object> _progress = new List<object>();
				for(int i = 0; i < _result.Field<Dictionary<string, object>>("badges").Count;++i)
				{
					_progress.Add(_result.Field<Dictionary<string, object>>("badges").Field<Dictionary<string, object>>((i+1).ToString()));
				}
				Quiz.instance.dailyPackageScreen.progress = _progress;
			} else {
				Quiz.instance.dailyPackageScreen.progress = null;
			}
			Utility.StringCache.Delete(Quiz.instance.matchID);

			Quiz.instance.dailyPackageScreen.GetPackageListSeamless(true);
			popUp.Show(this.transform, 0, 0, totalScore, 0, true);

		}, error=>{
			ConnectionManager.instance.ShowPopUp(error, null, ()=>{
				SubmitDailyAnswers (payload);
			}, LeanLocalization.GetTranslationText ("RetryButton"),()=>{
				ConnectionManager.instance.ClosePopUp();
				GoToPrevScreen ();
			}, LeanLocalization.GetTranslationText ("CloseButton"));
		});
	}

	public void ReloadImages()
	{
		
		Logger.Log("RELOAD "+failedToLoadImages.Peek());
		reloadBtn.interactable = false;
		GetImage (failedToLoadImages,null);
		
	}
	
	public void NextQuestion (bool rebuild = true)
	{
		//New Round Here
		if (tempAnswers.Count >= Quiz.instance.questions.Count || timeStamps.Count >= Quiz.instance.questions.Count) {//All Game Is Over
			Quiz.GAV4LogEvent(isSolo?"SOLO PACKAGE":"DAILY PACKAGE",string.IsNullOrEmpty(Quiz.instance.selectedCategoryName) ? Quiz.instance.selectedCategoryCode:Quiz.instance.selectedCategoryName,questionCounter.ToString());
			BuildAnswerAndSubmit();
			return;
		}
		
		
		// An image that has not loaded yet for this question stops the round here. The reload
		// button is shown and nothing is built.
		if(quizImages.Count <= questionCounter)
		{
			reloadBtn.transform.parent.gameObject.SetActive(true);
			reloadBtn.interactable = true;
			quizImage.enabled = false;
			quizImage.gameObject.SetActive(true);
			quizText.transform.parent.gameObject.SetActive(false);
			quizImageText.gameObject.SetActive(false);
			
			return;
		}
		reloadBtn.transform.parent.gameObject.SetActive(false);
		quizImage.enabled = true;
		
		quizImageText.gameObject.SetActive(true);
		
		currentRoundTimeStamps = new List<object> ();
		Logger.Log ("NEW ROUND------------------------");
		
		deviceContainer.SetActive(false);
		chromebookContainer.SetActive(false);


		// A resumed old match gets no fresh clock. The MaxValue start makes the first span cost
		// the whole minute once it closes.
		if(isNewMatch){
			TimeLeft = 60;
			currentRoundTimeStamps.Add(DateTime.Now);
		}
		else
		{
			TimeLeft = 0;
			currentRoundTimeStamps.Add(DateTime.MaxValue);
		}

		// Only the first question after loading can be treated as an old match. Every later
		// question starts a new clock.
		isNewMatch = true;

		quizImage.gameObject.SetActive (false);
		quizText.transform.parent.gameObject.SetActive (false);


		

		Quiz.GAV4LogEvent(isSolo?"SOLO PACKAGE":"DAILY PACKAGE",string.IsNullOrEmpty(Quiz.instance.selectedCategoryName) ? (Quiz.instance.selectedCategoryCode):Quiz.instance.selectedCategoryName,questionCounter.ToString());
		

		string quiz = CurrentQuestion.Field<string> ("quest_text");
		if (quizImages.Count > questionCounter) {

			if(quizImages[questionCounter] != null || loadingImages)
			{
				quizImageText.text = quiz;

				quizImage.overrideSprite = quizImages[questionCounter];
				quizImage.gameObject.SetActive (true);
			}
			else
			{
				quizText.text = quiz;
				quizText.transform.parent.gameObject.SetActive(true);
			}

		} else {
			quizText.text = quiz;
			quizText.transform.parent.gameObject.SetActive(true);
		}
		
		questionString = CurrentQuestion.Field<string> ("quest_answer").ToUpper();
		
#if UNITY_EDITOR
		if(Input.GetKey(KeyCode.Alpha1))
		{
			questionString = "DUDE, WHERE'S MY CAR";
		}
		if(Input.GetKey(KeyCode.Alpha2))
		{
			questionString = "MOBIL-MOBILAN";
		}
		if(Input.GetKey(KeyCode.Alpha3))
		{
			questionString = "BATTLE OF SURABAYA";
		}
#endif

		// Words longer than maxAnswerWidth get "- " inserted near their own middle.
		if (questionString.Length > maxAnswerWidth) {
			string[] words = questionString.Split (' ');
			for (int i = 0; i < words.Length; ++i) {
				if (words [i].Length > maxAnswerWidth) {
					string set = string.Empty;
					for (int j = 0; j < i; ++j) {
						set += words [j] + " ";
					}
					words [i] = words [i].Insert (Mathf.FloorToInt ((float)(words [i].Length / 2)), "- ");
				}
			}

			questionString = string.Empty;
			for (int i = 0; i < words.Length; ++i) {
				questionString += words [i];
				if(i < words.Length - 1){
					questionString += " ";
				}
			}

		}

		// Collapses a doubled hyphen, which appears when the answer already held a hyphen at the
		// insert point.
		questionString = questionString.Replace ("--", "-");

		ConnectionManager.instance.busy = false;

		frozen = false;		
		letterStack.Clear ();

		while(answerLine[0].childCount > 0)
		{
			AnswerSlot AS = answerLine[0].GetChild(0).GetComponent<AnswerSlot>();
			answerSlotPool.Put(AS);
			AS.transform.SetParent(null);
			AS.gameObject.SetActive(false);
		}

		while(answerSlots.Count > 0)
		{
			answerSlots.RemoveAt(0);
		}

		while(answerLine[1].childCount > 0)
		{
			AnswerSlot AS = answerLine[1].GetChild(0).GetComponent<AnswerSlot>();
			answerSlotPool.Put(AS);
			AS.transform.SetParent(null);
			AS.gameObject.SetActive(false);
		}


		// splitIndex is the character position where answer slots move to the second row. The slot
		// just before it, the space, is hidden. It stays -1 for short answers, so every slot goes
		// to row 1.
		int splitIndex = -1;
		int splitElements = 0;
		if (questionString.Length > maxAnswerWidth) {
			if (questionString.Length > maxAnswerWidth) {
				string[] words = questionString.Split (' ');

				for (int i = 0; i < words.Length; ++i) {
					splitElements += (words [i].Length + 1);
					if (splitElements >= maxAnswerWidth) {
						splitIndex = splitElements;
						break;
					}

					if(i < (words.Length - 1) && splitElements + words[i+1].Length > maxAnswerWidth){
						splitIndex = splitElements;
						break;
					}
				}
			}
		}

		if(hintUsed == null){
			hintUsed = new List<object>();
		}

		// Padded with false so hintUsed can be indexed at every answer position, including
		// restored partial hint lists.
		while(hintUsed.Count < questionString.Length) {
			hintUsed.Add(false);
		}

		List<string> buildAnswer = new List<string>();
		if (rebuild) {
			System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex (@"[^a-zA-Z0-9]");
			string answer = rgx.Replace (questionString, string.Empty);

			// The tile set is the answer's letters and digits, then random letters up to
			// maxLetterCount. An answer longer than maxLetterCount loses its tail tiles.
			for (int i = 0; i < maxLetterCount; ++i) {
				if (i < answer.Length) {
					if (answer [i].ToString ().isAlphaNumeric ()) {
						buildAnswer.Add (answer [i].ToString ());
						continue;
					}
				} 
				buildAnswer.Add (letters [Mathf.FloorToInt (UnityEngine.Random.value * letters.Length)]);
			}

			// Swaps each index with a random one to shuffle the tiles, so the answer order is not
			// visible.
			for (int i = 0; i < maxLetterCount; ++i) {
				int rand = Mathf.FloorToInt (UnityEngine.Random.value * maxLetterCount);
				string temp = buildAnswer [rand];
				buildAnswer [rand] = buildAnswer [i];
				buildAnswer [i] = temp;
			}
		}

		for (int i = 0; i < maxLetterCount; ++i) {
			letterSlots[i].letter = rebuild ? buildAnswer [i] : string.Empty;
			letterSlots[i].GetComponent<SlotFlipper>().FlipIn(i * 0.5f);
		}



		for (int i = 0; i < questionString.Length; ++i) {			

			AnswerSlot instance = answerSlotPool.Get<AnswerSlot>(null);
			instance.transform.SetParent (answerLine [i < splitIndex ? 0 : 1].transform);
			instance.rectTransform.offsetMax = Vector3.zero;
			instance.rectTransform.offsetMin = Vector3.zero;
			instance.rectTransform.localPosition = Vector3.zero;
			instance.rectTransform.localScale = Vector3.one;
			instance.gameObject.SetActive(!(i == splitIndex - 1));

			answerSlots.Add (instance);

			
			answerSlots[i].isAlphaNumeric = questionString [i].ToString ().isAlphaNumeric();
			answerSlots[i].letterSlot = null;
			answerSlots[i].letter = answerSlots[i].isAlphaNumeric ? string.Empty : questionString [i].ToString();
			// Restored hints are filled again by locking the first still-clickable tile with the
			// matching letter. This keeps one tile per hinted slot.
			answerSlots[i].isHint = (bool)hintUsed[i];

			if(answerSlots[i].isHint)
			{
				for(int j = 0; j < letterSlots.Count; ++j)
				{
					if(answerSlots[i].isAlphaNumeric)
					{
						if(letterSlots[j].letter == questionString[i].ToString() && letterSlots[j].GetComponent<Button>().interactable)
						{
							letterSlots[j].GetComponent<Button>().interactable = false;
							letterSlots[j].GetComponent<SlotFlipper>().FlipOut(0);		
							answerSlots[i].letterSlot = letterSlots[j];
							hintUsed[i] = true;
							break;
						}
					}
				}
			}

			answerSlots[i].GetComponent<SlotFlipper>().FlipIn(i * 0.5f);



		}

		PlayEnterAnimation ();


		progressText.text = "{0}/{1}".With ((timeStamps.Count + 1).ToString(), Quiz.instance.questions.Count.ToString());

		localStart = DateTime.Now;
		remoteStart = Utility.DateTimeExtension.GetNetworkTime();

		Logger.Log ("Local Start : " + localStart.Second.ToString ());
		Logger.Log ("Remote Start : " + remoteStart.Second.ToString ());

		// Schedules one local notification, with id 800, 43200 s ahead, holding this question's
		// answer. It is cancelled when a round is solved or the screen reopens.
		if (PlayerPrefs.GetInt ("NotificationCode.DAILY_HINT", 0) == 0) {
			PlayerPrefs.SetInt("NotificationCode.DAILY_HINT",1);
			PlayerPrefs.Save();
			Plugins.Android.Local.Notification.DelayedNotify(800, 43200, "The ANSWER for {0} is {1}".With(
				CurrentQuestion.Field<string>("quest_text"),CurrentQuestion.Field<string>("quest_answer")
				));
		}



	}

	public void PlayLeaveAnimation(Action onComplete = null)
	{
		transition = true;
		Sequence seq = DOTween.Sequence ();
		seq.InsertCallback (1, ()=>{
			transition = false;
			onComplete.SafeInvoke();
		});
		seq.Play ();
	}

	public void Back()
	{
		if (Quiz.busy || busy) {
			return;
		}
		
		
		AdsManager.instance.ShowAd ();

		if (Quiz.instance.currScreen == Quiz.instance.soloModeScreen) {
			Quiz.instance.GotoPrevScreen ();
		} else {
			popUp.Hide();
		}
	}

	public void PlayEnterAnimation(Action onComplete = null)
	{
		transition = true;
		Sequence seq = DOTween.Sequence ();
		if (quizImage.gameObject.activeInHierarchy) {
			Color cTmp = quizImage.color;
			cTmp.a = 0;
			quizImage.color = cTmp;
			seq.Insert (0, quizImage.DOFade (1, 0.75f));
		} else {
			Color cTmp = quizText.color;
			cTmp.a = 0;
			quizText.color = cTmp;
			seq.Insert (0, quizText.DOFade (1, 0.75f));
		}
		seq.InsertCallback (2, ()=>{
			transition = false;
			onComplete.SafeInvoke();
		});
		seq.Play ();
	}

	
	public bool AddLetter(LetterSlot caller)
	{

		resetBtn.gameObject.SetActive(true);
		resetChromeBtn.gameObject.SetActive(true);

		if(Quiz.instance.haveKeyboard || !Quiz.instance.isTouchScreen)
		{
			chromebookContainer.SetActive(true);
		}
		else
		{
			deviceContainer.SetActive(true);
		}
		
		// Places the tile in the first empty letter slot. isFull stays true only when no such slot
		// was found.
		bool isFull = true;
		for (int i = 0; i < answerSlots.Count; ++i) {

			if (answerSlots [i].isAlphaNumeric && answerSlots [i].letterSlot == null) 
			{
				if(!answerSlots[i].isHint){

					eraseBtn.gameObject.SetActive(true);
					eraseChromeBtn.gameObject.SetActive(true);

					if(Quiz.instance.haveKeyboard || !Quiz.instance.isTouchScreen)
					{
						chromebookContainer.SetActive(true);
					}
					else
					{
						deviceContainer.SetActive(true);
					}
				}

				answerSlots [i].letterSlot = caller;
				isFull = false;
				break;
			}

		}

		// The round is won only when every letter slot is filled and each placed tile matches the
		// answer character at the same index.
		bool checkVictory = true;
		bool inputIsFull = true;
		for (int i = 0; i < answerSlots.Count; ++i) {
			if (answerSlots [i].letterSlot == null && answerSlots[i].isAlphaNumeric) {
				inputIsFull = false;
				checkVictory = false;
				continue;
			}

			if(answerSlots[i].letterSlot != null){
				if(questionString[i].ToString() != answerSlots[i].letterSlot.letter)
				{
					checkVictory = false;
				}
			}
		}

		if (inputIsFull && checkVictory) {
			questionCounter ++;

			if(timer < 0)
			{
				timer = 0;
			}

            float timeAdded = ((float)TimeLeft * 1000) + timer;
			// Closes the running span at the moment of the win. If it is already closed, as during
			// a hint, nothing is added, so pairs stay aligned.
			if (currentRoundTimeStamps.Count % 2 != 0) {
				currentRoundTimeStamps.Add (DateTime.Now);
			}

			localEnd = DateTime.Now;


            remoteEnd = Utility.DateTimeExtension.GetNetworkTime();

			Logger.Log ("Local time : " + (localEnd - localStart).TotalSeconds.ToString());
			Logger.Log ("Remote time : " + (remoteEnd - remoteStart).TotalSeconds.ToString ());

			// Only rounds whose network-measured time is at most 65 s are checked. The local run
			// being more than 3 s shorter than the network run sets the cheater flag.
			if ((remoteEnd - remoteStart).TotalSeconds <= 65) {
				if ((localEnd - localStart).TotalSeconds < (remoteEnd - remoteStart).TotalSeconds - 3) {
					Logger.Log ("Cheater Detected");
					ConnectionManager.instance.Log ("CHEAT DETECTED", "LOCAL TIME: {0} - REMOTE TIME: {1}".With((localEnd - localStart).TotalSeconds.ToString(),(remoteEnd - remoteStart).TotalSeconds));
					Quiz.cheater = true;
				}
			}

			// The finished round is stored before the coroutine scores currentRoundTimeStamps.
			// This keeps the score and the saved progress on the same list.
			timeStamps.Add (currentRoundTimeStamps);
			while(hintUsed.Count > 0){
				hintUsed.RemoveAt(0);
			}
            
            StartCoroutine(GotoNextQuestion());

			if (PlayerPrefs.GetInt ("NotificationCode.DAILY_HINT", 0) > 0) {
				StartCoroutine(Plugins.Android.Local.Notification.Cancel(800));
				PlayerPrefs.SetInt ("NotificationCode.DAILY_HINT", 0);
				PlayerPrefs.Save();
			}

		}
		return isFull;
	}

	public void ResetLetters()
	{
		if (Quiz.busy || busy) {
			return;
		}
		deviceContainer.SetActive(false);
		chromebookContainer.SetActive(false);
		for(int i = 0; i < answerSlots.Count; ++i)
		{
			if (answerSlots [i].isAlphaNumeric && !answerSlots[i].isHint) {
				ResetLetter (i);
			}
		}
	}

	public void EraseLetters()
	{
		if (Quiz.busy || busy) {
			return;
		}
		for(i = answerSlots.Count - 1; i >= 0; --i)
		{
			
			if (answerSlots [i].isAlphaNumeric && !answerSlots[i].isHint && answerSlots[i].letterSlot != null) {
				ResetLetter (i);
				break;
			}
		}

		// The loop variable is the field i, so after a break it holds the erased index. Index 0
		// means the first slot was just cleared and the controls are hidden.
		if (i == 0) {
			deviceContainer.SetActive(false);
			chromebookContainer.SetActive(false);
		}
	}
	
	private void ResetLetter(int index, bool instant = true, bool restoreLetterSlot = true)
	{

		LetterSlot temp = answerSlots [index].letterSlot;
		answerSlots [index].letterSlot = null;
		
		// The non-instant branch indexes with the field i, not index.
		if (!instant) {
			answerSlots[i].GetComponent<SlotFlipper> ().FlipIn (i * 0.5f);
		} else {
			answerSlots[index].gameObject.SetActive(true);
			answerSlots[index].transform.localEulerAngles = Vector3.zero;
			answerSlots[index].enabled = true;
		}

		if (temp != null && restoreLetterSlot) {
			temp.gameObject.SetActive(true);
			temp.transform.localEulerAngles = Vector3.zero;
			temp.enabled = true;
			// Reassigning the letter is kept to refresh the tile's display through the LetterSlot
			// setter.
			temp.letter = temp.letter;
		}
	}

	public void Hint()
	{
		if (Quiz.busy || busy) {
			return;
		}

		if(Quiz.instance.isGuest){
			ConnectionManager.instance.ShowPopUp (LeanLocalization.GetTranslationText ("LoginPrompt"), null, ()=>{
				ConnectionManager.instance.ClosePopUp();
				Quiz.instance.GetComponent<FBHelper>().onLoggedIn = ()=>{
					Hint();
				};
				
				Quiz.instance.GetComponent<FBHelper>().LoginFacebook();
			}, LeanLocalization.GetTranslationText ("LoginButton"), null, null, true);
			return;
		}
		if(Quiz.instance.playerData.Coin < hintPrice)
		{
			ConnectionManager.instance.ShowPopUp (Utility.StringExtension.With(LeanLocalization.GetTranslationText ("NotEnoughCoin"),hintPrice.ToString()), null,null,null,()=>{
				Quiz.instance.ChangeScreen(Quiz.instance.storeScreen, true, false, false);
			}, LeanLocalization.GetTranslationText ("BuyCoinButton"), true);

			return;
		}


		// Pauses the round clock while the purchase runs by closing the open span. An even count
		// means it is already paused.
		if(currentRoundTimeStamps.Count % 2 == 1)
		{
			currentRoundTimeStamps.Add(DateTime.Now);
		}

		ConnectionManager.instance.ShowPopUp ();	
		ConnectionManager.instance.PurchaseHint (OnBuyHintSuccess, OnBuyHintFailed); 
	}

	private void OnBuyHintFailed(string error)
	{

		// Both the success and failure paths restart the clock by opening a new span. They only do
		// so when it is paused, so a span is never opened twice.
		if(currentRoundTimeStamps.Count % 2 == 0)
		{
			currentRoundTimeStamps.Add(DateTime.Now);
		}

		if (error.ToLower ().IndexOf ("not enough") < 0) {
			ConnectionManager.instance.ShowPopUp (
				error,null, 
				Hint, Lean.LeanLocalization.GetTranslationText("RetryButton"),
				()=>{ConnectionManager.instance.ClosePopUp();},Lean.LeanLocalization.GetTranslationText("CloseButton")
				);
		} else {
			ConnectionManager.instance.ShowPopUp (
				error,null, 
				null,null,
				()=>{
					Quiz.instance.ChangeScreen(Quiz.instance.storeScreen, true, false, false);
				}, Lean.LeanLocalization.GetTranslationText("BuyCoinButton"),true
				);
		}
	}
	
	private void OnBuyHintSuccess(string res)
	{

		ConnectionManager.instance.ClosePopUp ();
		navbar.RefreshInfo (true, false);
		if(currentRoundTimeStamps.Count % 2 == 0)
		{
			currentRoundTimeStamps.Add(DateTime.Now);
		}

		Dictionary<string, object> _result = Json.Deserialize (res) as Dictionary<string,object>;
		hintPrice = _result.Field<int> ("price");

		HintPrice.text = hintPrice.ToString ();
		HintPrice2.text = hintPrice.ToString ();

		PlayerPrefs.SetInt ("hintPrice", hintPrice);
		PlayerPrefs.Save ();

		Quiz.GAV4LogEvent("POWERUP","USE_POWER_UP_HINT",(Quiz.instance.questions[questionCounter] as Dictionary<string,object>)["quest_code"].ToString());

		FillOneAnswer ();
	}

	private void FillOneAnswer()
	{
		// Finds the first letter slot that is empty or wrong. A wrong tile is removed first.
		// firstEmpty stays 0 when every slot is correct.
		int firstEmpty = 0;
		for (int i = 0; i < answerSlots.Count; ++i) 
		{
			if(answerSlots[i].isAlphaNumeric && answerSlots[i].letterSlot == null)
			{
				firstEmpty = i;
				break;
			}
			
			
			if (answerSlots [i].isAlphaNumeric && answerSlots[i].letterSlot.letter != questionString[i].ToString()) {

				if (answerSlots[i].letterSlot != null) {
					answerSlots [i].Clicked ();
				}
				firstEmpty = i;
				break;
			}
		}

		for(int j = 0; j < letterSlots.Count; ++j)
		{
			if(answerSlots[firstEmpty].isAlphaNumeric){
				if(letterSlots[j].letter == questionString[firstEmpty].ToString()){

					// If the needed tile is already used further right, it is released there so it
					// can fill this slot.
					for(int k = firstEmpty + 1; k < answerSlots.Count; ++k)
					{
						if(answerSlots[k].letterSlot == letterSlots[j] && !letterSlots[j].GetComponent<Button>().interactable)
						{
							answerSlots[k].Clicked();
							break;
						}
					}

					if(letterSlots[j].GetComponent<Button>().interactable)
					{
						hintUsed[firstEmpty] = true;
						answerSlots[firstEmpty].isHint = true;
						letterSlots[j].Clicked();

						break;
					}
				}
			}
		}		

		Quiz.instance.dailyPackageScreen.SaveHint(Quiz.instance.matchID,hintUsed);
	}

	void OnApplicationFocus(bool isFocused)
	{
		// Gaining focus while paused opens a span with MaxValue, and losing focus while running
		// closes one with MaxValue. Either way the round is charged a full minute.
		if (isFocused) {
			if (currentRoundTimeStamps.Count % 2 == 0) {
				currentRoundTimeStamps.Add (DateTime.MaxValue);
			}
		} else {
			if(currentRoundTimeStamps.Count % 2 == 1){
				currentRoundTimeStamps.Add(DateTime.MaxValue);
			}
		}
	}

	private void CheckKeyboardInput()
	{
		if (Input.GetKey (KeyCode.Space)) {
			return;
		}
		if (Input.GetKeyDown (KeyCode.Backspace)) {
			EraseLetters();
		}

		if (Input.GetKeyDown (KeyCode.Delete)) {
			ResetLetters ();
		}


		string s = Input.inputString;
		
		if (s.Length > 0) {
			foreach(LetterSlot lSlot in letterSlots){
				if(s.ToUpper() == lSlot.letter){
					lSlot.Clicked();
					return;
				}
			}			
		}
	}

	private bool loadingImages;

	private bool transition = false;

	public bool isNewMatch = true;

	private Queue<string> failedToLoadImages;

	

	private void Update()
	{
		CheckKeyboardInput ();

		if (!loadingImages) {
			TimeSpan answerDuration = TimeSpan.Zero;
			// Timestamps alternate start/stop: even index opens a running span, odd index closes
			// it. A trailing unpaired start means the clock is still running, so the span up to
			// now is counted.
			for (int i = 0; i < currentRoundTimeStamps.Count; i += 2) {
				if (i < (currentRoundTimeStamps.Count - 1)) {
					if (Convert.ToDateTime (currentRoundTimeStamps [i + 1]) != DateTime.MaxValue && Convert.ToDateTime (currentRoundTimeStamps [i]) != DateTime.MaxValue) {
						answerDuration += (Convert.ToDateTime (currentRoundTimeStamps [i + 1]) - Convert.ToDateTime (currentRoundTimeStamps [i]));
					} else {
						answerDuration += TimeSpan.FromSeconds (60);
					}
				} else {
					answerDuration += (DateTime.Now - Convert.ToDateTime (currentRoundTimeStamps [i]));
				}
			}
        
			// Seconds shown are 60 minus elapsed, rounded up. For example, 12.3 s elapsed shows 47
			// and never goes below 0.
			int second = 60 - Mathf.CeilToInt ((float)answerDuration.TotalSeconds);
			if (second < 0) {
				second = 0;
			}
			timeLeftText.text = second.ToString ();
		}



		if (Quiz.busy || busy || loadingImages || transition || ConnectionManager.instance.popupIsVisible) {

			if (loadingImages) {
				ConnectionManager.instance.loadingProgress = Utility.TextureCache.progress;
			}
			return;
		}

		if (Input.GetKeyDown (KeyCode.Escape) && !ConnectionManager.instance.popupIsVisible) {
			Back();
		}

		// Ticks TimeLeft once per second of unfrozen time. Unlike the shown seconds, this is not
		// based on timestamps.
		if (timer <= 0f)
		{
			DecreaseTime();
			timer += 1f;
		}
		else if (!frozen)
		{
			timer-= Time.deltaTime;
		}
		
	}
}
