// Stand-in for the Facebook SDK for Unity (Facebook.Unity): signs in one local user named by settings, answers /me and app-request lookups from it, records app requests, shares and app events, and answers the app link given in settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
			// App request id -> its data string, answered by FB.API(id); AppRequest adds the requests it sends.
			public static readonly Dictionary<string, string> Requests = new Dictionary<string, string>();
			public static readonly List<Dictionary<string, object>> AppRequests = new List<Dictionary<string, object>>();
			public static readonly List<Dictionary<string, object>> Shares = new List<Dictionary<string, object>>();
			public static readonly List<Dictionary<string, object>> AppEvents = new List<Dictionary<string, object>>();

			// Back to a fresh start (not initialised, nothing recorded; the saved login and Requests stay); also run by EngineLoop.Reset.
			public static void Reset()
			{
				IsInitialized = false;
				AccessToken.CurrentAccessToken = null;
				Requests.Clear(); AppRequests.Clear(); Shares.Clear(); AppEvents.Clear();
			}
		}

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

		// Answers "/me?fields=..." from the local user, GET of an app request id with its data, DELETE of an app request id.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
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
			else if (method == HttpMethod.DELETE && StandIn.Requests.Remove(path)) r = new Result(new Dictionary<string, object> { { "success", true } });
			else if (method == HttpMethod.GET && StandIn.Requests.TryGetValue(path, out var data)) r = new Result(new Dictionary<string, object> { { "id", path }, { "data", data } });
			else r = new Result("Unsupported " + method.ToString().ToLowerInvariant() + " request. Object with ID '" + path + "' does not exist.");
			Answer(callback, "API " + method + " " + query, (IGraphResult)r);
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
			=> SendRequest(message, null, null, to, filters, data, title, callback);

		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
			=> SendRequest(message, actionType, objectId, to, null, data, title, callback);

		static void SendRequest(string message, OGActionType? actionType, string objectId, IEnumerable<string> to, IEnumerable<object> filters, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			var id = System.Random.Shared.NextInt64(100000000000000, 999999999999999).ToString();
			StandIn.Requests[id] = data;
			var toList = to?.Cast<object>().ToList() ?? new List<object>();
			Record(StandIn.AppRequests, "AppRequest", new Dictionary<string, object> {
				{ "request", id }, { "message", message }, { "action_type", actionType?.ToString() }, { "object_id", objectId },
				{ "to", toList }, { "filters", filters?.ToList() }, { "data", data }, { "title", title } });
			Answer(callback, "AppRequest", (IAppRequestResult)new Result(new Dictionary<string, object> { { "request", id }, { "to", toList } }));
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
