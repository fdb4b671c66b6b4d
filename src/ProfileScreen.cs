/*
 * Shows a player's profile: picture, name, referral code, coins, age, location, match statistics
 * and a list of fandom badges built from pooled FandomSlot objects. RefreshInfo fills the header
 * from a PlayerData, while RebuildFandomList only stores the badge list. Update builds the slots
 * two frames after the enter animation ends, with a loading icon shown meanwhile. Two stacks let a
 * caller save the current player and badges before showing another profile, then pop them when
 * going back. Leaving the screen returns the badge slots to the pool, and the search field filters
 * slots by name.
 */
using System;
using System.Collections.Generic;
using Lean;
using UnityEngine;
using UnityEngine.UI;

using Utility;

[AddComponentMenu("Core/ProfileScreen")]
public class ProfileScreen : BaseScreen
{
    [SerializeField]
    private FandomSlot fandomSlot;
    [SerializeField]
    private InputField searchText;
    [SerializeField]
    private GameObject maleIcon;
    [SerializeField]
    private GameObject femaleIcon;
    [SerializeField]
    private Button searchButton;

    [SerializeField]
    private NavBar navBar;

    [SerializeField]
    private Image myImage;

    [SerializeField]
    private Text myNameText;

    [SerializeField]
    private Text myTitleText;

    [SerializeField]
    private Text myCoinText;

    [SerializeField]
    private Text myAgeText;

    [SerializeField]
    private Text locationText;

    [SerializeField]
    private Text winCount;

    [SerializeField]
    private Text loseCount;

    [SerializeField]
    private Text drawCount;

    [SerializeField]
    private Text matchCount;

    [SerializeField]
    private Text wuzzCount;

    [SerializeField]
    private Button editProfileButton;

    [SerializeField]
    private Sprite defaultProfPic;

    [SerializeField]
    private VerticalLayoutGroup fandomGroup;

    [SerializeField]
    private GameObject fandomLabel;

    [SerializeField]
    private GameObject loadingIcon;

    /// <summary>
    /// Created in Initiate, which must run before badges are built or cleared.
    /// </summary>
    private ComponentPool fandomSlotPool;

    /// <summary>
    /// Copied from the shown PlayerData in RefreshInfo. AddFriend reads currentFBID.
    /// </summary>
    public string currentID;
    public string currentFBID;
    public string currentName;

    private Data.PlayerData data;
    private List<Data.Badge> badges;

    private Stack<Data.PlayerData> dataStack =
        new Stack<Data.PlayerData>();

    private Stack<List<Data.Badge>> badgeStack =
        new Stack<List<Data.Badge>>();

    /// <summary>
    /// A frame countdown: -1 means idle, OnEnterCameraEnd sets it to 2, and each Update lowers it
    /// until 0 triggers the build. The build then sets it back to -1.
    /// </summary>
    private int isBuildingFandomList = -1;

    /// <summary>
    /// Saves the shown player so that a later RefreshInfo call with pop set to true can restore it.
    /// </summary>
    public void PushDataStack()
    {
        dataStack.Push(data);
    }

    public void PushBadgeStack()
    {
        badgeStack.Push(badges);
    }

    public void ClearStack()
    {
        dataStack.Clear();
        badgeStack.Clear();
    }

    /// <summary>
    /// With pop true and a non-empty stack, the popped entry replaces _data; with an empty stack,
    /// _data is used. A null result leaves every field untouched.
    /// </summary>
    public void RefreshInfo(Data.PlayerData _data, bool pop = false)
    {
        if (Quiz.instance == null) return;

        data = _data;

        if (pop && dataStack.Count > 0)
        {
            data = dataStack.Pop();
        }

        if (data == null) return;

        // profile pict
        if (myImage)
        {
            var fbID = data.FacebookId;

            if (string.IsNullOrEmpty(fbID))
            {
                myImage.overrideSprite = defaultProfPic;
            }
            else
            {
                // Asks the Facebook Graph API for a 130 by 130 picture of this id.
                var url = "https://graph.facebook.com/{0}/picture?width=130&height=130".With(fbID);                

                // The image stays hidden until the sprite callback runs. It then shows the fetched
                // sprite, or the default picture if none came back.
                myImage.enabled = false;
                Utility.SpriteCache.GetSprite(url, (sprite) => {
                    if (sprite == null)
                    {
                        myImage.overrideSprite = defaultProfPic;
                    }
                    else
                    {
                        myImage.overrideSprite = sprite;
                    }

                    myImage.enabled = true;
                });
            }
        }

        if (myNameText)
        {
            myNameText.text = data.Name;
        }

        if (myTitleText)
        {
            // The referral code comes from the local player, not from data, so it is the same on
            // any profile shown.
            myTitleText.text = LeanLocalization.GetTranslationText("ReferalLabel") + " " +
            Quiz.instance.playerData.ReferalCode;
        }
        if (myCoinText)
            myCoinText.text = data.Coin +"";

        currentID = data.PlayerId;
        currentFBID = data.FacebookId;
        currentName = data.Name;

        if (myAgeText != null)
            myAgeText.text = data.Birthday == new DateTime() ? "Classified" : (DateTime.Now.Year - data.Birthday.Year - (DateTime.Now < data.Birthday.AddYears(DateTime.Now.Year - data.Birthday.Year) ? 1 : 0)).ToString();

        if (locationText != null)
        {
            var country = data.Country.Name;
            var region = data.Region.Name;
            var city = data.City.Name;
            var district = data.District.Name;
            locationText.text = string.Empty;
            if(!string.IsNullOrEmpty(country))
            {
                locationText.text = country;
            }
            // The region is added after a comma only when the country has a code. HomeTown is used
            // only when the text is still empty.
            if(!string.IsNullOrEmpty(region) && !string.IsNullOrEmpty(data.Country.Code))
            {
                locationText.text += ", " + region;
            }
            if(string.IsNullOrEmpty(locationText.text))
            {
                locationText.text = data.HomeTown;
            }
        }

        winCount.text = data.Status.Win.ToString();
        loseCount.text = data.Status.Lose.ToString();
        drawCount.text = data.Status.Draw.ToString();
        wuzzCount.text = data.Status.Wuzz.ToString();
        matchCount.text = data.Status.Matches.ToString();
        // The edit button appears only on the local player's own profile.
        editProfileButton.gameObject.SetActive(data.PlayerId == Quiz.instance.playerID);

        maleIcon.SetActive(data.Gender == Data.Gender.Male);
        femaleIcon.SetActive(data.Gender == Data.Gender.Female);
    }

    public override void Initiate()
    {
        base.Initiate();

        fandomSlotPool = new ComponentPool(fandomSlot);

        navBar.Initiate();
        // Replaces any existing back handlers with Back, which ignores presses while Quiz.busy is
        // set.
        navBar.back.onClick.RemoveAllListeners();
        navBar.back.onClick.AddListener(Back);        
    }

    public void OnSearchTextChanged(string text)
    {
        // Case-insensitive substring match on fandomName. An empty search text shows every slot,
        // since IndexOf of an empty string is 0.
        for(int i=0;i<fandomGroup.transform.childCount;i++)
        {
            fandomGroup.transform.GetChild(i).gameObject.SetActive(
                (fandomGroup.transform.GetChild(i).GetComponent<FandomSlot>().fandomName.ToLower().IndexOf(text.ToLower()) >= 0)
                );
        }
    }

    /// <summary>
    /// Only stores the list. The slots are built later by Update, after OnEnterCameraEnd starts the
    /// countdown.
    /// </summary>
    public void RebuildFandomList(List<Data.Badge> _badges, bool pop = false)
    {
        if (pop && badgeStack.Count > 0)
        {
            _badges = badgeStack.Pop();
        }

        badges = _badges;
    }

    public void BuildingFandomList(List<Data.Badge> badges)
    {
        if (badges == null) return;

        Logger.Log("Building Badges");

        // Matches the number of children to the number of badges. For 5 badges and 3 children, two
        // slots are taken from the pool; for 2 badges and 5 children, the first child is handed
        // back three times.
        var diff = badges.Count - fandomGroup.transform.childCount;

        if (diff > 0)
        {
            while (diff-- > 0)
            {
                var slot = fandomSlotPool.Get<FandomSlot>();
                slot.transform.SetParent(fandomGroup.transform, false);
                slot.transform.localScale = Vector3.one;
                slot.gameObject.SetActive(true);
            }
        }
        else if (diff < 0)
        {
            while (diff++ < 0)
            {
                fandomSlotPool.Put(fandomGroup.transform.GetChild(0).
                    GetComponent<FandomSlot>());
            }
        }

        var i = 0;
        var count = badges.Count;

        // Slot i receives badge i, so the slots on screen follow the order of the list.
        while (count-- > 0)
        {
            var badge = badges[i];

            var slot = fandomGroup.transform.GetChild(i).
                GetComponent<FandomSlot>();

            slot.fandomName = badge.Name;
            slot.fandomCode = badge.Code;
            slot.fandomLanguage = Data.StringLanguageExt.ToCodeString(badge.Language);
            slot.fandomDesc = badge.Description;

            slot.xp = badge.Exp;
            slot.minXp = badge.Min;
            slot.maxXp = badge.Max;
            slot.rank = badge.Level;

            // Badge.Image must not be null. Its absolute URI is stored as the icon address before
            // Invalidate refreshes the slot.
            slot.iconUrl = badge.Image.AbsoluteUri;
            slot.Invalidate();

            i++;
        }

        loadingIcon.SetActive(false);
        // Stops Update from building again until the next enter.
        isBuildingFandomList = -1;
    }

    public override void OnPreEnterCamera()
    {
        base.OnPreEnterCamera();

        navBar.RefreshInfo(false, true);
    }

    public override void OnEnterCameraEnd()
    {
        base.OnEnterCameraEnd();

        loadingIcon.SetActive(true);
        // The build waits two frames (see Update), with the loading icon visible in the meantime.
        isBuildingFandomList = 2;
    }

    public override void OnLeaveCameraEnd()
    {
        base.OnLeaveCameraEnd();

        ClearBadges();
    }

    public void Back()
    {
        if (Quiz.busy) return;

        Quiz.instance.GotoPrevScreen();
    }

    public void OnSearch()
    {
        searchText.gameObject.SetActive(true);
        searchButton.gameObject.SetActive(false);
    }

    public void OpenPopUp(string str, Action OnBuy)
    {
        Quiz.instance.ShowPopUp(str, OnBuy);
    }

    public void EditProfile()
    {
        Quiz.instance.ProfileEdit();
    }

    public void AddFriend()
    {
        Logger.Log("Add Friend : " + currentFBID);

        // Opens the Facebook app's profile page for the Facebook id of the profile being shown.
        var fburl = "fb://profile?app_scoped_user_id=" + currentFBID;
        Application.OpenURL(fburl);
    }

    public void ClearBadges()
    {
        // Keeps handing the first child to the pool until the group reports no children.
        while (fandomGroup.transform.childCount > 0)
        {
            var child = fandomGroup.transform.GetChild(0);
            fandomSlotPool.Put(child.GetComponent<FandomSlot>());
        }
    }

    private void Update()
    {
        if (Quiz.busy) return;

        if (Input.GetKeyDown(KeyCode.Escape) &&
            !ConnectionManager.instance.popupIsVisible)
        {
            Back();
        }

        // While the countdown is above 0 it only ticks down; at 0 it builds the stored badge list.
        if (isBuildingFandomList >= 0)
        {
            if (isBuildingFandomList > 0)
            {
                isBuildingFandomList--;
            }
            else
            {
                BuildingFandomList(badges);
            }
        }
    }
}
