// Stand-in for the Facebook SDK for Unity (Facebook.Unity): signs in one local user named by settings, answers /me from it, keeps app requests at graph.facebook.com (which the host's `redirects` setting points at the server stand-in, so every install on this machine reads them), records app requests, shares and app events, and answers the app link given in settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Json = global::MiniJSON.Json;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
	public enum HttpMethod { GET, POST, DELETE }
	public enum OGActionType { SEND, ASKFOR, TURN }

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}
	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }
	public interface IAppRequestResult : IResult { }
	public interface IShareResult : IResult { }
	public interface IAppLinkResult : IResult { string Url { get; } string TargetUrl { get; } }

	class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult, IAppLinkResult
	{
		public string Error { get; }
		/// <summary>
		/// Cancelled is always false here because no dialog is ever shown to close. The SDK reports
		/// true when the player cancels a login, share or request dialog.
		/// </summary>
		public bool Cancelled => false;
		public string RawResult { get; }
		public IDictionary<string, object> ResultDictionary { get; }
		public string Url { get; }
		public string TargetUrl { get; }

		public Result(Dictionary<string, object> d, string url = null)
		{
			ResultDictionary = d;
			RawResult = d == null ? "" : Json.Serialize(d);
			Url = TargetUrl = url;
		}

		public Result(string error)
		{
			Error = error;
			RawResult = Json.Serialize(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", error } } } });
		}
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; }
		public string UserId { get; }

		internal AccessToken(string userId)
		{
			UserId = userId;
			TokenString = "local-token-" + userId;
		}
	}

	public static class Utilities
	{
		public static string ToJson(this IDictionary<string, object> d) => Json.Serialize(d);
	}

	public static class FB
	{
		// Settings the host fills, and what the game asked for.
		public static class StandIn
		{
			public static string UserId = "100000000000001";
			public static string UserName = "Local Player";
			// The link the app was opened with: a shared link, or an invite "...?request_ids=ID1,ID2". Empty: none.
			public static string AppLinkUrl = "";
			public static readonly List<Dictionary<string, object>> AppRequests = new List<Dictionary<string, object>>();
			public static readonly List<Dictionary<string, object>> Shares = new List<Dictionary<string, object>>();
			public static readonly List<Dictionary<string, object>> AppEvents = new List<Dictionary<string, object>>();

			// Back to a fresh start (not initialised, nothing recorded; the saved login stays, and the app requests sent are kept
			// at graph.facebook.com); also run by EngineLoop.Reset.
			public static void Reset()
			{
				IsInitialized = false;
				AccessToken.CurrentAccessToken = null;
				AppRequests.Clear(); Shares.Clear(); AppEvents.Clear();
			}
		}

		static readonly HttpClient http = new HttpClient();

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

		// The login survives a restart, as the SDK's saved token does.
		static string SessionFile => Path.Combine(Application.persistentDataPath, "facebook-session");

		static void Answer<T>(FacebookDelegate<T> callback, string what, T result) where T : IResult
		{
			Console.WriteLine("[FB] " + what + " -> " + (result.Error ?? result.RawResult));
			if (callback != null) EngineLoop.Post(() => callback(result));
		}

		static void Record(List<Dictionary<string, object>> list, string what, Dictionary<string, object> entry)
		{
			list.Add(entry);
			Console.WriteLine("[FB] " + what + " " + Json.Serialize(entry));
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			EngineLoop.OnReset -= StandIn.Reset;
			EngineLoop.OnReset += StandIn.Reset;
			IsInitialized = true;
			AccessToken.CurrentAccessToken = File.Exists(SessionFile) && File.ReadAllText(SessionFile).Trim() == StandIn.UserId ? new AccessToken(StandIn.UserId) : null;
			Console.WriteLine("[FB] Init" + (IsLoggedIn ? ", logged in as " + StandIn.UserId : ""));
			if (onInitComplete != null) EngineLoop.Post(() => onInitComplete());
		}

		public static void ActivateApp() => LogAppEvent("fb_mobile_activate_app");

		/// <summary>
		/// Login succeeds at once with no dialog and reports every permission asked for as granted.
		/// The SDK's login can fail or be cancelled, and the player can decline permissions.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (!IsInitialized) throw new InvalidOperationException("FB.Init() has not been called");
			var token = AccessToken.CurrentAccessToken = new AccessToken(StandIn.UserId);
			Directory.CreateDirectory(Path.GetDirectoryName(SessionFile));
			File.WriteAllText(SessionFile, token.UserId);
			Answer(callback, "Login", (ILoginResult)new Result(new Dictionary<string, object> {
				{ "user_id", token.UserId }, { "access_token", token.TokenString }, { "permissions", string.Join(",", permissions ?? new string[0]) } }));
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			if (File.Exists(SessionFile)) File.Delete(SessionFile);
			Console.WriteLine("[FB] LogOut");
		}

		// Answers "/me?fields=..." from the local user; GET of an app request id (its data) and DELETE of one go to graph.facebook.com.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			// Only "me" and numeric request ids are answered here; any other path, or a POST, gets
			// an error result, whereas the Graph API serves many more objects and edges.
			var parts = query.Split('?');
			var path = parts[0].Trim('/');
			Result r;
			if (!IsLoggedIn) r = new Result("An active access token must be used to query information about the current user.");
			else if (path == "me" && method == HttpMethod.GET)
			{
				var me = new Dictionary<string, object> { { "id", StandIn.UserId }, { "name", StandIn.UserName } };
				var fields = parts.Length > 1 ? parts[1].Split('&').Where(p => p.StartsWith("fields=")).Select(p => p.Substring(7).Split(',')).FirstOrDefault() : null;
				r = new Result(fields == null ? me : fields.Where(me.ContainsKey).ToDictionary(f => f, f => me[f]));
			}
			else if (method != HttpMethod.POST && long.TryParse(path, out _))
			{
				Graph(method.ToString(), path, null, g => Answer(callback, "API " + method + " " + query, (IGraphResult)g));
				return;
			}
			else r = new Result("Unsupported " + method.ToString().ToLowerInvariant() + " request. Object with ID '" + path + "' does not exist.");
			Answer(callback, "API " + method + " " + query, (IGraphResult)r);
		}

		/// <summary>
		/// excludeIds and maxRecipients are dropped here, while the SDK passes them on to the
		/// request dialog.
		/// </summary>
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
			=> SendRequest(message, null, null, to, filters, data, title, callback);

		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
			=> SendRequest(message, actionType, objectId, to, null, data, title, callback);

		static void SendRequest(string message, OGActionType? actionType, string objectId, IEnumerable<string> to, IEnumerable<object> filters, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			var id = System.Random.Shared.NextInt64(100000000000000, 999999999999999).ToString();
			var toList = to?.Cast<object>().ToList() ?? new List<object>();
			Record(StandIn.AppRequests, "AppRequest", new Dictionary<string, object> {
				{ "request", id }, { "message", message }, { "action_type", actionType?.ToString() }, { "object_id", objectId },
				{ "to", toList }, { "filters", filters?.ToList() }, { "data", data }, { "title", title } });
			var fields = new Dictionary<string, string> { { "from", StandIn.UserId }, { "to", string.Join(",", toList) }, { "message", message ?? "" }, { "data", data ?? "" } };
			Graph("POST", id, fields, g => Answer(callback, "AppRequest", (IAppRequestResult)(g.Error != null ? g
				: new Result(new Dictionary<string, object> { { "request", id }, { "to", toList } }))));
		}

		// A call to graph.facebook.com/<path> (redirected as the engine's WWW is); the JSON answer, or its error, comes to `done`.
		static void Graph(string method, string path, Dictionary<string, string> form, Action<Result> done)
		{
			var req = new HttpRequestMessage(new System.Net.Http.HttpMethod(method), WWW.Redirect("https://graph.facebook.com/" + path));
			if (form != null) req.Content = new FormUrlEncodedContent(form);
			http.SendAsync(req).ContinueWith(t =>
			{
				Result r;
				try
				{
					var d = (Dictionary<string, object>)Json.Deserialize(t.Result.Content.ReadAsStringAsync().Result);
					r = d.TryGetValue("error", out var e) ? new Result((string)((Dictionary<string, object>)e)["message"]) : new Result(d);
				}
				catch (Exception e) { r = new Result(e.GetBaseException().Message); }
				done(r);
			});
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			Record(StandIn.Shares, "ShareLink", new Dictionary<string, object> {
				{ "content_url", contentURL?.ToString() }, { "title", contentTitle }, { "description", contentDescription }, { "photo_url", photoURL?.ToString() } });
			Answer(callback, "ShareLink", (IShareResult)new Result(new Dictionary<string, object> { { "postId", StandIn.UserId + "_" + StandIn.Shares.Count } }));
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
			=> Record(StandIn.AppEvents, "LogAppEvent", new Dictionary<string, object> { { "event", logEvent }, { "value", valueToSum }, { "parameters", parameters } });

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			var url = StandIn.AppLinkUrl;
			Answer(callback, "GetAppLink", (IAppLinkResult)(string.IsNullOrEmpty(url) ? new Result((Dictionary<string, object>)null)
				: new Result(new Dictionary<string, object> { { "url", url }, { "target_url", url } }, url)));
		}
	}
}
