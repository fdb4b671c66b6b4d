/*
 * Shows the quiz category list in English ("en") or Indonesian ("id"), filling pooled CategorySlot
 * objects from a JSON dictionary. GetCategory caches the raw JSON per language, so switching back
 * to a language already loaded does not fetch again. OnPreloadScreen lets the screen transition go
 * on before the list arrives. The time from preload to the end of the camera entry is logged as a
 * loading time.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using MiniJSON;
using Data;
using Utility;

[AddComponentMenu("Core/Category")]
public class CategoryScreen : BaseScreen
{
  [SerializeField]
  private CategorySlot categorySlot;
  [SerializeField]
  private VerticalLayoutGroup categoryGroup;

  [SerializeField]
  private NavBar navBar;
	
  [SerializeField]
  private VerticalLayoutGroup scrollableGroup;

  [SerializeField]
  private Button indonesia;
  [SerializeField]
  private Button english;

  [SerializeField]
  private Text popUpTitle;
  [SerializeField]
  private Text popUpDesc;
  [SerializeField]
  private Image popUpImage;

  [SerializeField]
  private GameObject loadingIcon;
  [SerializeField]
  private GameObject btnOverlay;
  private string enCategoryString;
  private string idCategoryString;

	private Utility.ComponentPool categorySlotPool;

  public override void Initiate()
  {
    base.Initiate();
    navBar.Initiate();

    navBar.back.onClick.RemoveAllListeners();
    navBar.back.onClick.AddListener(Back);
	
	// The pool must exist before ClearCategoryList or OnGetCategorySuccess runs, so Initiate has
	// to come first.
	categorySlotPool = new Utility.ComponentPool(categorySlot);
		
		// The default is the device's two-letter language code, which may be neither "en" nor
		// "id". For "fr", English stays non-interactable and Indonesian stays clickable.
		Quiz.instance.selectedCategoryLanguage = PlayerPrefs.GetString("LastCategoryLanguage", CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
    english.interactable = Quiz.instance.selectedCategoryLanguage == "id";
    indonesia.interactable = !english.interactable;
  }

  	private void GetCategory(Action onComplete = null)
  	{
    	btnOverlay.SetActive(true);
    	loadingIcon.SetActive(true);
    	// Since && binds tighter than ||, this fetches when the language is not "en" or "id",
    	// which is never cached, or when the chosen language's cache is still empty.
    	if (Quiz.instance.selectedCategoryLanguage != "en" && Quiz.instance.selectedCategoryLanguage != "id" || Quiz.instance.selectedCategoryLanguage == "en" && string.IsNullOrEmpty(enCategoryString) || Quiz.instance.selectedCategoryLanguage == "id" && string.IsNullOrEmpty(idCategoryString))
    	{
			ConnectionManager.instance.GetCategoryList(
				(string result) =>
				{
				    loadingIcon.SetActive(false);
            		OnGetCategorySuccess(result);
	            	onComplete.SafeInvoke();
				},
				(string error) =>
				{
					// Pop up appear whether API call fail or timeout
					btnOverlay.SetActive(false);
	            	loadingIcon.SetActive(false);
					// Retry calls GetCategory again with the same onComplete; Close only dismisses
					// the popup and leaves the list empty.
					ConnectionManager.instance.ShowPopUp(error, null, () =>
		            {
		              	GetCategory(onComplete);
		            }, Lean.LeanLocalization.GetTranslationText("RetryButton"), () =>
		            {
		              	ConnectionManager.instance.ClosePopUp();
		            }, Lean.LeanLocalization.GetTranslationText("CloseButton"), false);
				});
    	}
    	else
    	{
            loadingIcon.SetActive(false);
            // A cached string is parsed again each time, rebuilding every slot.
            OnGetCategorySuccess(Quiz.instance.selectedCategoryLanguage == "en" ? enCategoryString : idCategoryString);
            onComplete.SafeInvoke();
    	}
  	}

  	public override void OnPreloadScreen(Action onComplete = null)
  	{
    	Quiz.instance.selectedCategoryLanguage = PlayerPrefs.GetString("LastCategoryLanguage", CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
    	english.interactable = Quiz.instance.selectedCategoryLanguage == "id";
    	indonesia.interactable = !english.interactable;
		Quiz.lastTime = Time.realtimeSinceStartup;

        // onComplete runs before the category fetch starts, so the caller does not wait for
        // network data.
        onComplete.SafeInvoke();
    	GetCategory();
  	}

  	public override void OnEnterCameraEnd()
  	{
		base.OnEnterCameraEnd();
		var duration = Time.realtimeSinceStartup - Quiz.lastTime;
		Quiz.GAV4LogEvent( "LOADING_TIMES", "CATEGORY_LOADING", Quiz.instance.playerData.Name, duration, true);
  	}
  
  	public override void OnPreEnterCamera()
  	{
    	base.OnPreEnterCamera();
    	navBar.RefreshInfo( false, true);
		CloseDescription();
  	}

  	public void OnToggleId()
  	{
    	if (Quiz.busy) return;
    	indonesia.interactable = false;
    	english.interactable = !indonesia.interactable;
    	Quiz.instance.selectedCategoryLanguage = "id";
    	PlayerPrefs.SetString("LastCategoryLanguage", "id");
    	ClearCategoryList();
    	GetCategory();
  	}

  	public void OnToggleEn()
  	{
    	if (Quiz.busy) return;
    	english.interactable = false;
    	indonesia.interactable = !english.interactable;
    	Quiz.instance.selectedCategoryLanguage = "en";
    	PlayerPrefs.SetString("LastCategoryLanguage", "en");
    	ClearCategoryList();
    	GetCategory();
  	}

  	private void ClearCategoryList()
  	{
		// Always reads child 0, so the loop ends only when Put takes the slot out of
		// categoryGroup.
		while(categoryGroup.transform.childCount > 0)
		{
			CategorySlot slot = categoryGroup.transform.GetChild(0).GetComponent<CategorySlot>();
			categorySlotPool.Put(slot);
		}
	}

	private void OnGetCategorySuccess(string result)
	{
		ClearCategoryList();
		btnOverlay.SetActive(false);
		// Cache the data of retrieved categories
		if ( Quiz.instance.selectedCategoryLanguage == "en")
		{
			enCategoryString = result;
		}
		else if ( Quiz.instance.selectedCategoryLanguage == "id")
		{
			idCategoryString = result;
		}
		// JSON that is not an object parses to an empty dictionary, which leaves the list empty.
		var data = (Json.Deserialize(result) as Dictionary<string, object>) ?? new Dictionary<string, object>();

		// Each value of the top-level object becomes one Category, and the keys are ignored.
		foreach (var category in data.Select(pair => new Category(pair.Value as Dictionary<string, object>)))
		{
			CategorySlot obj = categorySlotPool.Get<CategorySlot>();
			obj.transform.SetParent(categoryGroup.transform, false);
			obj.transform.localScale = Vector3.one;

			obj.category = category.Name;
			obj.code = category.Code;
			obj.desc = category.Description;
			obj.imageLink = category.Image.AbsoluteUri;
			obj.featured = category.Featured;
			obj.language = Quiz.instance.selectedCategoryLanguage;

			// The rank is the Level of the first badge whose Id matches the category, or 1 if
			// there is none.
			obj.rank = Quiz.instance.Badges.Where(badge => badge.Id == category.Id).Select(badge => badge.Level).DefaultIfEmpty(1).First();
		}
  	}

  	public override void OnLeaveCameraEnd()
  	{
    	base.OnLeaveCameraEnd();

		// Nothing is returned to the pool while the app is quitting.
		if (Quiz.isQuitting) return;
		
		ClearCategoryList();
  	}

  	public void ShowDescription(string title, string desc, Sprite image)
  	{
    	popUpDesc.text = desc;
    	popUpTitle.text = title;
    	popUpImage.sprite = image;
    	popUpDesc.transform.parent.gameObject.SetActive(true);
  	}

  	public void CloseDescription()
  	{
    	popUpDesc.transform.parent.gameObject.SetActive(false);
  	}

  	private void Back()
  	{
    	if (Quiz.busy) return;
    	Quiz.instance.GotoPrevScreen();
  	}

  	private void Update()
  	{
    	// Escape acts as Back only while no connection popup is visible, so the key does not go to
    	// both.
    	if (Input.GetKeyDown(KeyCode.Escape)
        	&& !ConnectionManager.instance.popupIsVisible)
    	{
      		Back();
      		return;
    	}
  	}
}
