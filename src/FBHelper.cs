/*
 * Runs the Facebook login flow and the sign-in that follows it. LoginFacebook asks for the read
 * permissions and OnFBLogin sorts the result into error, cancel or success; success fetches the
 * user's id through GetMyDetails and OnMe, which then calls ConnectionManager.SignIn.
 * OnSignInSuccess fills the player state and asks the SDK for an app link. OnAppLink, ParseUrl and
 * OnProccessRequestID may set up a match against a rival, or else they end in OnLoggedIn. All
 * state is shared through Quiz.instance, ConnectionManager.instance and PlayerPrefs; the
 * ConnectionManager popup is shown while a request runs and is closed or replaced by its callback.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using Lean;
using MiniJSON;
using Data;
using Utility;



[AddComponentMenu("Utility/FB Helper")]
public class FBHelper : MonoBehaviour
{
    /// <summary>
    /// One-shot callback: OnLoggedIn invokes it and then sets it to null, so a caller must assign
    /// it again before each login flow it wants to hear about.
    /// </summary>
    public Action onLoggedIn = null;

    /// <summary>
    /// Passed unchanged to LogInWithReadPermissions, so this list is exactly what the login dialog
    /// requests.
    /// </summary>
    readonly List<string> FbPermissions = new List<string>()
    {
        "public_profile"
        ,"email"
        ,"user_friends"
        ,"user_hometown"
        ,"user_location"
        ,"user_birthday"
    };

    // Use this for initialization
    void Start()
    {
        // Starts the coroutine that waits for Quiz to finish its initial loading.
        StartCoroutine(WaitInitialLoadingFinish());
    }

    /// <summary>
    /// With an existing SDK session it skips the dialog and goes straight to fetching the profile;
    /// otherwise it only closes the loading popup.
    /// </summary>
    void ValidateFBLogin ()
    {
        if (FB.IsLoggedIn)
        {
            GetMyDetails();
            return;
        }

        ConnectionManager.instance.ClosePopUp();
    }

    IEnumerator WaitInitialLoadingFinish()
    {
        // Yields one frame before the first check of IsInitialLoading, then one more frame for
        // each check that is still true.
        yield return null;

        while (Quiz.instance.IsInitialLoading)
        {
            yield return null;
        }
    }

    public void LoginFacebook()
    {
        Logger.Log("Login via Helper");
        FB.LogInWithReadPermissions(FbPermissions, OnFBLogin);
        // The popup is shown after the SDK call starts; OnFBLogin later closes it or replaces it
        // with an error prompt.
        ConnectionManager.instance.ShowPopUp();
    }

    void OnFBLogin(ILoginResult result)
    {
        // Error path: logs out to drop any partial session, then shows Retry (runs LoginFacebook
        // again) and Close; Close records an FBLoginFailed app event with the error text, logs out
        // again and closes the popup.
        if (result.Error != null)
        {
            Logger.Log("Login via Helper Failed");
            FB.LogOut();

            ConnectionManager.instance.ShowPopUp(result.Error, null, LoginFacebook, LeanLocalization.GetTranslationText("RetryButton"), () =>
            {
                Dictionary<string, object> param = new Dictionary<string, object>()
                {
                    { "error", result.Error }
                };

                FB.LogAppEvent(
                    "FBLoginFailed"
                    , 1.0f
                    , param
                );

                FB.LogOut();
                ConnectionManager.instance.ClosePopUp();
            }
            , LeanLocalization.GetTranslationText("CloseButton"), false);

            ConnectionManager.instance.Log("OnMe", result.Error);
        }
        else if (result.Cancelled)
        {
            // A cancel gets no prompt: logout, then the popup is closed.
            FB.LogOut();
            Logger.Log("Login via Helper Cancelled");
            ConnectionManager.instance.ClosePopUp();
        }
        else
        {
            // isGuest is cleared before the profile request; OnSignInSuccess clears it again once
            // the server sign-in succeeds.
            Quiz.instance.isGuest = false;
            GetMyDetails();
        }
    }

    /// <summary>
    /// Also the Retry target after a failed /me call or a failed sign-in; only the id field is
    /// requested, and the answer goes to OnMe.
    /// </summary>
    void GetMyDetails()
    {
        Logger.Log("Login via Helper Success");
        Logger.Log("Getting Player Details");
        ConnectionManager.instance.ShowPopUp();
        FB.API("/me?fields=id", Facebook.Unity.HttpMethod.GET, OnMe);
    }

    void OnLog(string res)
    {
    }

    void OnMe(IGraphResult result)
    {
        // The SDK callback form passes no override string, so the JSON always comes from the Graph
        // result.
        OnMe(result, null);
    }

    void OnMe(IGraphResult result, string overrideString)
    {
        // The success branch runs when the result has no error, when result is null, or when
        // overrideString is non-empty; the dictionary is read from overrideString only when result
        // is null, otherwise from ResultDictionary.
        if ((result != null && result.Error == null) || (result == null || !string.IsNullOrEmpty(overrideString)))
        {
            if (!string.IsNullOrEmpty(overrideString))
            {
                Logger.Log(overrideString);
            }

            // Quiz.lastTime is stamped here; OnSignInSuccess and OnCreateMatch report the seconds
            // elapsed since this point.
            Quiz.lastTime = Time.realtimeSinceStartup;
            var dict = (result == null ? Json.Deserialize(overrideString) : result.ResultDictionary) as Dictionary<string, object>;
            Quiz.instance.playerFBID = dict["id"].ToString();
            string LastGetDetails = PlayerPrefs.GetString("LastGetDetails", string.Empty);
            DateTime lastGetDate = new DateTime();
            // The 999-day default makes the refresh branch win when no stamp is stored or it fails
            // to parse.
            TimeSpan timeSpan = new TimeSpan(999, 0, 0, 0);
            Logger.Log(LastGetDetails);
            Logger.Log(DateTime.UtcNow.ToString());
            if (DateTime.TryParse(LastGetDetails, out lastGetDate))
            {
                timeSpan = DateTime.UtcNow - lastGetDate;
            }

            // Example: a stamp from 30 hours ago gives TotalHours 30 ≥ 24, so a new stamp is
            // written and LastPlayerDetail is cleared; a stamp from 2 hours ago stores the
            // serialized /me dictionary in LastPlayerDetail instead.
            if (timeSpan.TotalHours >= 24 || lastGetDate == new DateTime())
            {
                PlayerPrefs.SetString("LastGetDetails", DateTime.UtcNow.ToString());
                PlayerPrefs.SetString("LastPlayerDetail", string.Empty);
            }
            else
            {
                PlayerPrefs.SetString("LastPlayerDetail", Json.Serialize(dict));
            }

            PlayerPrefs.Save();
            // On failure the prompt's Retry runs GetMyDetails; Close logs the error under
            // "SignIn", records an FBGetMyDetailFailed event, logs out and closes the popup.
            ConnectionManager.instance.SignIn(OnSignInSuccess, (string error) =>
            {
                ConnectionManager.instance.ShowPopUp(error, null, GetMyDetails, LeanLocalization.GetTranslationText("RetryButton"), () =>
                {
                    Dictionary<string, object> param = new Dictionary<string, object>()
                    {
                        { "error", error }
                    };

                    ConnectionManager.instance.Log("SignIn", error);

                    FB.LogAppEvent(
                        "FBGetMyDetailFailed"
                        , 1.0f
                        , param
                    );

                    FB.LogOut();
                    ConnectionManager.instance.ClosePopUp();
                }
                , LeanLocalization.GetTranslationText("CloseButton"), false);
            }, true);
        }
        else
        {
            // Here result is non-null, because a null result takes the first branch. This Android
            // error text triggers a logout and a fresh login with no prompt; any other error gets
            // a Retry/Close popup.
            if (result.Error.Contains("java.io.FileNotFoundException"))
            {
                FB.LogOut();
                LoginFacebook();
            }
            else
            {
                ConnectionManager.instance.ShowPopUp(result.Error, null, GetMyDetails, LeanLocalization.GetTranslationText("RetryButton"), () =>
                {
                    Dictionary<string, object> param = new Dictionary<string, object>()
                    {
                        { "error", result.Error }
                    };

                    FB.LogAppEvent(
                        "FBLoginFailed"
                        , 1.0f
                        , param
                    );

                    FB.LogOut();
                    ConnectionManager.instance.ClosePopUp();
                }
                , LeanLocalization.GetTranslationText("CloseButton"), false);
            }
            ConnectionManager.instance.Log("OnMe", result.Error);
        }
    }

    void OnSignInSuccess(string res)
    {
        Logger.Log("sign in FB : " + res);
        Quiz.instance.isGuest = false;
        Quiz.instance.playerData = new PlayerData(Json.Deserialize(res) as Dictionary<string, object>);
        Quiz.instance.playerID = Quiz.instance.playerData.PlayerId;
        Quiz.instance.signedIn = true;
        // The device id is rebuilt as "<facebook id>-<real device id>", e.g. ids 42 and abc give
        // "42-abc", and it is saved as guestID.
        ConnectionManager.instance.deviceID = Utility.StringExtension.With("{0}-{1}", Quiz.instance.playerFBID, ConnectionManager.instance.realDeviceID);
        Logger.Log(ConnectionManager.instance.deviceID);
        PlayerPrefs.SetString("guestID", ConnectionManager.instance.deviceID);
        // Elapsed time is passed as now minus lastTime, in seconds.
        Quiz.GAV4LogEvent("PLAYER", "LOGIN", string.Empty, Time.realtimeSinceStartup - Quiz.lastTime);
        // Clears the guest-mode markers; the raw sign-in response is cached under "playerData"
        // before the PlayerPrefs save.
        PlayerPrefs.SetInt("LoginGuest", 0);
        PlayerPrefs.DeleteKey("guestCode");

        Utility.StringCache.Save("playerData", res);
        PlayerPrefs.Save();

        // The app-link check decides whether login ends in OnLoggedIn or goes on into a match
        // flow.
        FB.GetAppLink(this.OnAppLink);
    }

    void OnAppLink(IAppLinkResult appLinkResult)
    {
        // Order of checks: an empty raw result finishes at once; a target URL with request_ids
        // goes to the Graph API; any other target URL, or else the plain URL, goes to ParseUrl;
        // with neither, login finishes.
        if (string.IsNullOrEmpty(appLinkResult.RawResult))
        {
            Logger.Log("APPLINK - Empty AppLink Result");
            OnLoggedIn();

            return;
        }

        var targetUrl = WWW.UnEscapeURL(appLinkResult.TargetUrl);
        var url = WWW.UnEscapeURL(appLinkResult.Url);
        Logger.Log("APPLINK - targetUrl: " + targetUrl);
        Logger.Log("APPLINK - Url: " + url);

        if (!string.IsNullOrEmpty(targetUrl))
        {
            if (targetUrl.Contains("request_ids"))
            {
                // Example: "...?a=1&request_ids=11,22" gives the query "a=1&request_ids=11,22",
                // then {a:"1", request_ids:"11,22"}, then ids [11,22]. A pair without '=' makes
                // v[1] throw, and a repeated key makes ToDictionary throw.
                var temp = targetUrl.Split(new char[] { '?' }).Last();
                var parameters = temp.Split(new char[] { '&' }).Select(x => x.Split(new char[] { '=' })).ToDictionary(k => k[0], v => v[1]);
                foreach (var param in parameters)
                {
                    if (param.Key != "request_ids")
                    {
                        continue;
                    }

                    string[] ids = param.Value.Split(new char[] { ',' });
                    Logger.Log("APPLINK - request ids: " + string.Join(",", ids));
                    // Only the last id is fetched; its callback sends a DELETE for every listed id
                    // before it handles the fetched request, and break stops the loop after the
                    // request_ids key.
                    FB.API(ids.Last(), HttpMethod.GET, graphResult =>
                    {
                        foreach (var item in ids)
                        {
                            FB.API(item, HttpMethod.DELETE, null, null);
                        }

                        OnProccessRequestID(graphResult);
                    }, null);
                    break;
                }
            }
            else
            {
                this.ParseUrl(targetUrl);
            }
        }
        else if (!string.IsNullOrEmpty(url))
        {
            this.ParseUrl(url);
        }
        else
        {
            OnLoggedIn();
        }
    }

    void ParseUrl(string url)
    {
        // The text after "/share/index/" must split on '/' into more than three parts: rival id,
        // category code, language, then at least one more. Example: ".../share/index/77/sci/en/x"
        // gives rival 77, sci and en, while ".../77/sci/en" has only three parts and just finishes
        // login, as does a link whose rival id is the player's own.
        var urlSplit = url.Split(new string[] { "/share/index/" }, StringSplitOptions.None);
        if (urlSplit.Length < 2)
        {
            OnLoggedIn();
            return;
        }

        urlSplit = urlSplit[1].Split(new char[] { '/' });

        if (urlSplit.Length > 3 && urlSplit[0] != Quiz.instance.playerID)
        {
            string rivalID = urlSplit[0];
            string selectedCategoryCode = urlSplit[1];
            string selectedCategoryLanguage = urlSplit[2];
            Logger.Log(Utility.StringExtension.With("APPLINK - RivalID: {0}, CategoryCode: {1}, CategoryLanguage: {2}", rivalID, selectedCategoryCode, selectedCategoryLanguage));

            Quiz.instance.rivalID = rivalID;
            Quiz.instance.selectedCategoryCode = selectedCategoryCode;
            Quiz.instance.selectedCategoryLanguage = selectedCategoryLanguage;
            // OnLoggedIn is the failure callback here, so a failed opponent lookup still completes
            // login.
            ConnectionManager.instance.GetOpponentDetail(this.OnGetOpponentDetail, this.OnLoggedIn, rivalID);
        }
        else
        {
            this.OnLoggedIn();
        }
    }


    void OnGetOpponentDetail(string res)
    {
        // Stores the rival's Facebook id and name, then creates the match; a failure there also
        // ends in OnLoggedIn.
        var dic = Json.Deserialize(res) as Dictionary<string, object>;
        Quiz.instance.rivalFBID = dic.Field<string>("facebook_id");
        Quiz.instance.rivalName = dic.Field<string>("name");
        ConnectionManager.instance.CreateMatch(this.OnCreateMatch, this.OnLoggedIn);
    }

    void OnProccessRequestID(IGraphResult graphResult)
    {
        if (graphResult.ResultDictionary == null)
        {
            this.OnLoggedIn();
            return;
        }
        // The "data" field holds a JSON string that is parsed a second time. A match_category plus
        // match_player pair starts the opponent flow, with language "en" by default; match_id
        // loads that match through Quiz's own handlers, which bypass OnLoggedIn.
        var cDatas = graphResult.ResultDictionary["data"].ToString();
        var data = Json.Deserialize(cDatas) as Dictionary<string, object>;
        Logger.Log("APPLINK - graphResult: " + graphResult.RawResult);
        Logger.Log("APPLINK - data: " + cDatas);
        if (data.ContainsKey("match_category") && data.ContainsKey("match_player"))
        {
            string rivalID = data.Field<string>("match_player");
            string selectedCategoryCode = data.Field<string>("match_category");
            string selectedCategoryLanguage = data.ContainsKey("match_language") ? data.Field<string>("match_language") : "en";
            Logger.Log(Utility.StringExtension.With("APPLINK - RivalID: {0}, CategoryCode: {1}, CategoryLanguage: {2}", rivalID, selectedCategoryCode, selectedCategoryLanguage));
            Quiz.instance.selectedCategoryCode = selectedCategoryCode;
            Quiz.instance.selectedCategoryLanguage = selectedCategoryLanguage;
            Quiz.instance.rivalID = rivalID;
            ConnectionManager.instance.GetOpponentDetail(this.OnGetOpponentDetail, this.OnLoggedIn, rivalID);
        }
        else if (data.ContainsKey("match_id"))
        {
            var matchID = data.Field<string>("match_id");
            Logger.Log("APPLINK - MatchID: " + matchID);
            ConnectionManager.instance.GetMatchDetail(matchID, Quiz.instance.OnGetMatchData, Quiz.instance.OnGetMatchDataFailed);
        }
        else
        {
            this.OnLoggedIn();
        }
    }

    void OnCreateMatch(string res)
    {
        // Fills the match state from the response and opens the landing screen; onLoggedIn is not
        // invoked on this path.
        Quiz.GAV4LogEvent("PLAY", "PLAY_CATEGORY_FRIEND", Quiz.instance.selectedCategoryCode, Time.realtimeSinceStartup - Quiz.lastTime);
        var dic = Json.Deserialize(res) as Dictionary<string, object>;
        Quiz.instance.matchStatus = null;
        Quiz.instance.myTurn = true;
        Quiz.updateHomeScreen = true;

        // A missing multiplier defaults to 1, and missing pot values to -1.
        Quiz.instance.roundScoreMultiplier = dic.ContainsKey("multiplier") ? float.Parse(dic["multiplier"].ToString()) : 1;
        Quiz.instance.matchID = dic["match_id"].ToString();
        Quiz.instance.questions = dic["questions"] as List<object>;
        Quiz.instance.rivalLevel = dic.Field<int>("opponent_level");
        Quiz.instance.playerLevel = dic.Field<int>("player_level");
        Quiz.instance.playerMatchPoint = dic.ContainsKey("player_pot") ? dic.Field<int>("player_pot") : -1;
        Quiz.instance.rivalMatchPoint = dic.ContainsKey("opponent_pot") ? dic.Field<int>("opponent_pot") : -1;
        Quiz.instance.ChangeScreen(Quiz.instance.landingScreen, true, false, false);
    }

    /// <summary>
    /// The optional string parameter lets this method serve as an Action&lt;string&gt; failure
    /// callback for ConnectionManager calls; updateHomeScreen is set even when no callback is
    /// assigned.
    /// </summary>
    void OnLoggedIn(string res = null)
    {
        Quiz.updateHomeScreen = true;
        if (this.onLoggedIn != null)
        {
            this.onLoggedIn();
            this.onLoggedIn = null;
        }
    }

    public void AddFriend(string fbID)
    {
        Logger.Log("Add Friend : " + fbID);
        string endpoint = "http://facebook.com/app_scoped_user_id/" + fbID;
        // Opens the profile page for the given app-scoped id with Application.OpenURL.
        Application.OpenURL(endpoint);
    }

    // Update is called once per frame
    void Update()
    {
        if (Quiz.busy)
        {
            return;
        }
    }
}
