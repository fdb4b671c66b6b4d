/*
 * Edits the player's birthday, gender, country and region through pull-down menus and sends them
 * with ConnectionManager.UpdateProfile. Show fills the menus from a bundled country list, from
 * generated day, year and month lists and from Quiz.instance.playerData, and it asks the server
 * for the regions of the current country. Picking a country fetches its regions again. Country and
 * region picks are written into playerData as soon as they are made. Birthday and gender are only
 * built in Submit and, on success, stored and shown by the profile screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Utility;
using System.Globalization;
using Facebook.Unity;
using Data;


[AddComponentMenu("Misc/Edit Profile")]
public class EditProfile : MonoBehaviour
{
    [SerializeField]
    private Button MaleBtn;
    [SerializeField]
    private Button FemaleBtn;

    [SerializeField]
    private PullDownMenu dateMenu;
    [SerializeField]
    private PullDownMenu monthMenu;
    [SerializeField]
    private PullDownMenu yearMenu;
    [SerializeField]
    private PullDownMenu countryMenu;
    [SerializeField]
    private PullDownMenu regionMenu;
    private string countryCode = string.Empty;
    private string regionCode = string.Empty;
    private string countryList;
    [SerializeField]
    private TextAsset countryListFile;
    /// <summary>
    /// Guards the one-time build of the country menu, whose data is reindexed in place.
    /// </summary>
    private bool countryCreated = false;

    private DateTimeFormatInfo dtfi;
    private string birthday = "other";
    private string gender = "male";
    private CultureInfo ci;

    private DateTime today = DateTime.Today;

    private void Start()
    {
        // Every menu closes all five menus when it opens, and closing the day, month or year menu
        // re-clamps the day to the month's length.
        dateMenu.OnOpen = OnOpenDropDown;
        yearMenu.OnOpen = OnOpenDropDown;
        monthMenu.OnOpen = OnOpenDropDown;
        regionMenu.OnOpen = OnOpenDropDown;
        countryMenu.OnOpen = OnOpenDropDown;

        dateMenu.OnClose = RestrictMaxDate;
        monthMenu.OnClose = RestrictMaxDate;
        yearMenu.OnClose = RestrictMaxDate;
    }

    public void Show()
    {
        if (!countryCreated)
        {
            var dict = MiniJSON.Json.Deserialize(countryListFile.text) as Dictionary<string, object>;
            // The region request runs while the menus are filled; its reply later fills regionMenu
            // through OnGetRegionSuccess.
            ConnectionManager.instance.GetRegionList(Quiz.instance.playerData.Country.Code, OnGetRegionSuccess, OnGetRegionFail);

            // make country list index starts from 0
            for (int i = 0; i < dict.Count - 1; i++)
            {
                // Count grows by one on the first pass. With keys 1, 2 and 3, the loop writes keys
                // 0, 1 and 2 from keys 1, 2 and 3, and the removal below drops key 3.
                dict[i.ToString()] = dict[(i + 1).ToString()];
            }

            // remove latest index so that country list starts from 0 to dict.Count-1
            dict.Remove((dict.Count - 1).ToString());

            countryMenu.data = dict;
            countryMenu.OnClose = SetCountryCode;

            countryCreated = true;
        }

        if (!string.IsNullOrEmpty(Quiz.instance.playerData.Country.Code))
        {
            countryMenu.selectedCode = Quiz.instance.playerData.Country.Code;
        }
        else
        {
            // With no stored country, the first entry after reindexing is preselected.
            countryMenu.selectedCode = countryMenu.data.Field<Dictionary<string, object>>("0").Field<string>("code");
        }



        Dictionary<string, object> timeData = new Dictionary<string, object>();
        // Day keys 0 to 30 map to names and integer codes 1 to 31; RestrictMaxDate later trims the
        // pick to the month's length.
        for (int j = 0; j < 31; j++)
        {
            timeData.Add(j.ToString(), new Dictionary<string, object>() { { "name", (j + 1).ToString() }, { "code", j + 1 } });
        }
        var birthDay = new DateTime();
        string[] dummBirthDay = null;
        // dummBirthDay stays null, so each menu below takes its pick from this birthday.
        birthDay = Quiz.instance.playerData.Birthday;

        dateMenu.data = timeData;
        if (dummBirthDay != null && dummBirthDay.Length > 2)
        {
            dateMenu.selectedCode = dummBirthDay[2];
        }
        else
        {
            dateMenu.selectedCode = birthDay.Day.ToString();
        }

        timeData = new Dictionary<string, object>();

        // 87 years, running from 100 years ago up to 14 years ago; with today in year Y, key "86"
        // is Y-100 and key "0" is Y-14.
        for (int i = 0; i < 87; i++)
        {
            timeData.Add((86 - i).ToString(), new Dictionary<string, object>() { { "name", (today.Year - 100 + i).ToString() }, { "code", today.Year - 100 + i } });
        }

        yearMenu.data = timeData;

        if (dummBirthDay != null && dummBirthDay.Length > 0)
        {
            yearMenu.selectedCode = dummBirthDay[0];
        }
        else
        {
            yearMenu.selectedCode = birthDay.Year.ToString();
        }

        //Default year 2000
        if (string.IsNullOrEmpty(yearMenu.selectedCode))
            yearMenu.selectedCode = "2000";
        timeData = new Dictionary<string, object>();

        // Month names follow the saved language: Indonesian for id and English otherwise.
        dtfi = CultureInfo.GetCultureInfo(PlayerPrefs.GetString("language", "en") == "id" ? "id-ID" : "en-US").DateTimeFormat;
        for (int j = 0; j < dtfi.MonthNames.Length; j++)
        {
            // MonthNames has thirteen entries and the last is empty for these cultures, so this
            // leaves keys 0 to 11 with string codes 1 to 12.
            if (dtfi.MonthNames[j].Length > 0)
                timeData.Add(j.ToString(), new Dictionary<string, object>() { { "name", dtfi.MonthNames[j].ToString() }, { "code", (j + 1).ToString() } });
        }

        monthMenu.data = timeData;
        if (dummBirthDay != null && dummBirthDay.Length > 1)
        {
            monthMenu.selectedCode = dummBirthDay[1];
        }
        else
        {
            monthMenu.selectedCode = birthDay.Month.ToString();
        }

        //Default month April
        if (string.IsNullOrEmpty(monthMenu.selectedCode))
            monthMenu.selectedCode = "April";

        // Each gender button is shown when it is not the current gender, so the hidden one marks
        // the current choice; Submit reads it back the same way.
        MaleBtn.gameObject.SetActive(Quiz.instance.playerData.Gender != Data.Gender.Male);
        FemaleBtn.gameObject.SetActive(Quiz.instance.playerData.Gender != Data.Gender.Female);

        gameObject.SetActive(true);
    }

    private void OnOpenDropDown()
    {
        dateMenu.CloseMenu();
        monthMenu.CloseMenu();
        yearMenu.CloseMenu();
        countryMenu.CloseMenu();
        regionMenu.CloseMenu();
    }

    private void RestrictMaxDate(string str = "")
    {
        // The month is the position of the selected code in the month data plus one; if that comes
        // out as 0, January is used. February of a non-leap year has 28 days, so a selected 31
        // drops to 28. Day and year codes must parse as integers.
        var month = monthMenu.data.FindIndex("code", monthMenu.selectedCode) + 1;
        var maxDay = DateTime.DaysInMonth(int.Parse(yearMenu.selectedCode), month > 0 ? month : 1);
        if (int.Parse(dateMenu.selectedCode) > maxDay)
        {
            dateMenu.selectedCode = maxDay.ToString();
            dateMenu.selectedText = maxDay.ToString();
        }
    }

    private void SetCountryCode(string str)
    {
        regionMenu.CloseMenu();

        // An empty code goes through the empty-reply path of OnGetRegionSuccess, which leaves the
        // region data as it is, and the region is labelled Other.
        if (string.IsNullOrEmpty(str))
        {
            OnGetRegionSuccess("{}");
            regionMenu.selectedText = "Other";
        }
        else
        {
            ConnectionManager.instance.GetRegionList(str, OnGetRegionSuccess, OnGetRegionFail);
        }

        countryCode = str;
        // playerData changes at once, before Submit, so later region requests and retries use this
        // code.
        Quiz.instance.playerData.Country.Code = str;
    }

    private void SetRegionCode(string str)
    {
        regionCode = str;
        Quiz.instance.playerData.Region.Code = str;
    }

    private void OnGetRegionSuccess(string res)
    {
        // An empty JSON array is treated like an empty object, so neither reaches the parsing
        // below.
        if (res == "[]")
        {
            res = "{}";
        }

        if (!string.IsNullOrEmpty(res) && res != "{}")
        {
            var dict = MiniJSON.Json.Deserialize(res) as Dictionary<string, object>;

            // make region list index starts from 0
            for (int i = 0; i < dict.Count - 1; i++)
            {
                dict[i.ToString()] = dict[(i + 1).ToString()];
            }

            // remove latest index so that region list starts from 0 to dict.Count-1
            dict.Remove((dict.Count - 1).ToString());

            regionMenu.data = dict;

            if (!string.IsNullOrEmpty(Quiz.instance.playerData.Region.Code))
            {
                regionMenu.selectedCode = Quiz.instance.playerData.Region.Code;
            }
            else
            {
                regionMenu.selectedCode = regionMenu.data.Field<Dictionary<string, object>>("0").Field<string>("code");
            }
            // The preselected region is written into playerData at once; OnClose is attached
            // afterwards so that later picks do the same.
            SetRegionCode(regionMenu.selectedCode);

            regionMenu.OnClose = SetRegionCode;
        }

    }

    private void OnGetRegionFail(string err)
    {
        ConnectionManager.instance.ShowPopUp(err, null, () =>
        {
            // Retry replaces the error popup with a new one and repeats the request for the
            // country now in playerData.
            if (ConnectionManager.instance.popupIsVisible)
            {
                ConnectionManager.instance.ClosePopUp();
            }
            ConnectionManager.instance.ShowPopUp();
            ConnectionManager.instance.GetRegionList(Quiz.instance.playerData.Country.Code, OnGetRegionSuccess, OnGetRegionFail);
        }
           , Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"), false);
    }

    public void Close(string res = null)
    {
        ConnectionManager.instance.ClosePopUp();
        gameObject.SetActive(false);
    }

    public void Submit()
    {
        // Year and day come from the shown text and the month from its code, giving the yyyy-M-d
        // form that SubmitSuccess parses back.
        birthday = "{0}-{1}-{2}".With(yearMenu.selectedText, monthMenu.selectedCode, dateMenu.selectedText);
        // The male button is visible only while female is chosen.
        gender = MaleBtn.gameObject.activeSelf ? "female" : "male";
        Quiz.instance.playerData.Gender = gender.ToGenderEnum();
        Quiz.instance.playerData.Region.Name = regionMenu.selectedText;
        Quiz.instance.playerData.Country.Name = countryMenu.selectedText;

        ConnectionManager.instance.UpdateProfile(birthday, gender, Quiz.instance.playerData.Country.Code, Quiz.instance.playerData.Region.Code, string.Empty, string.Empty, SubmitSuccess, OnSubmitFail);
    }

    private void SubmitSuccess(string res)
    {
        try
        {
            // If the string does not parse, Birthday is reset to DateTime's default rather than
            // failing the save.
            Quiz.instance.playerData.Birthday = DateTime.ParseExact(birthday, "yyyy-M-d", System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception e)
        {
            Logger.Log(e.Message);
            Quiz.instance.playerData.Birthday = default(DateTime);
        }

        // Deletes the cached playerData entry before the profile screen is refreshed from the
        // in-memory data.
        StringCache.Delete("playerData");
        Quiz.instance.profileScreen.RefreshInfo(Quiz.instance.playerData);
        Close();
    }

    private void OnSubmitFail(string err)
    {
        ConnectionManager.instance.ShowPopUp(err, null, () =>
        {
            if (ConnectionManager.instance.popupIsVisible)
            {
                // Retry closes a visible popup at once, shows a new one and resends the values
                // kept from Submit.
                ConnectionManager.instance.ClosePopupImmediately();
            }
            ConnectionManager.instance.ShowPopUp();
            ConnectionManager.instance.UpdateProfile(birthday, gender, Quiz.instance.playerData.Country.Code, Quiz.instance.playerData.Region.Code, string.Empty, string.Empty, SubmitSuccess, OnSubmitFail);
        }
           , Lean.LeanLocalization.GetTranslationText("RetryButton"), ConnectionManager.instance.ClosePopUp, Lean.LeanLocalization.GetTranslationText("CloseButton"), false);
    }

    public void ChangeMale()
    {
        // Pressing a gender button hides it and shows the other.
        MaleBtn.gameObject.SetActive(false);
        FemaleBtn.gameObject.SetActive(true);
    }

    public void ChangeFemale()
    {
        FemaleBtn.gameObject.SetActive(false);
        MaleBtn.gameObject.SetActive(true);
    }
}
