/*
 * Static HTTP helper over Unity's WWW with a response cache in StringCache keyed by the full
 * request URL. Get appends the arguments as a query string, Post sends form fields or an
 * AES-encrypted binary body, and Put posts with a method-override header. Every call hands its WWW
 * to one shared, hidden RequestHelper MonoBehaviour whose coroutine may answer from the cache,
 * depending on span. Otherwise the coroutine polls until the request finishes or
 * ConnectionManager.timeOut passes, and it caches each successful non-empty response with a UTC
 * timestamp.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

namespace Utility
{
    public static class Hatetepe
    {
        #region request helper class

        /// <summary>
        /// A MonoBehaviour is needed so that static code can start coroutines.
        /// </summary>
        class RequestHelper : MonoBehaviour
        {
            #region MonoBehaviour For Coroutine

            public static RequestHelper Acquire()
            {
                // Reuses any RequestHelper already in the scene; otherwise it creates one on a new
                // GameObject that survives scene loads.
                RequestHelper helper = FindObjectOfType<RequestHelper>();
                if (helper == null)
                {
                    helper = (new GameObject()).AddComponent<RequestHelper>();
                    helper.name = "HatetepeRequestHelper";
                    DontDestroyOnLoad(helper);
                }

                return helper;
            }

            #endregion

            #region Perform the request
            
            public void Make(WWW www, Action<string> onComplete, Action<string> onError, bool notify, string text, int span)
            {
                StartCoroutine(Do(www, onComplete, onError, notify, text, span));
            }
            
            IEnumerator Do (WWW www, Action<string> onComplete, Action<string> onError, bool notify, string text, int span)
            {
                string tag = www.url;
                var useCacheData = true;
                var tempData = string.Empty;
                var savedData = StringCache.Load(tag);
                
                // Span rules: -1 skips the cache read; 5 keeps cached data within the same UTC day
                // of year; 300, 1800 and 10800 are maximum ages in seconds. Any other value, or a
                // timestamp that fails to parse, leaves useCacheData true and serves the cache.
                if (!string.IsNullOrEmpty(savedData) && span != -1)
                {
                    Logger.Log("Cached Data | url : " + tag + " | data : " + savedData);
                    var savedDataJson = Json.Deserialize(savedData) as Dictionary<string, object>;
                    tempData = savedDataJson.Field<string>("data");
                    DateTime lastGetDate = new DateTime();
                    DateTime nowGetDate = DateTime.UtcNow;
                    TimeSpan timeSpan = new TimeSpan();
                    // Example: with span 300, data saved 250 seconds ago is returned from the
                    // cache, while data saved 400 seconds ago triggers a real request.
                    if (DateTime.TryParse(savedDataJson.Field<string>("timestamp"), out lastGetDate))
                    {
                        timeSpan = nowGetDate - lastGetDate;
                        switch (span) {
                            case 5:
                                Logger.Log("before : " + lastGetDate.ToString() + " | day : " + lastGetDate.DayOfYear);
                                Logger.Log("now : " + nowGetDate.ToString() + " | day : " + nowGetDate.DayOfYear);
                                // Only the day of year is compared: data saved at 23:59 is
                                // refetched at 00:01, two minutes later.
                                if (nowGetDate.DayOfYear != lastGetDate.DayOfYear)
                                {
                                    useCacheData = false;
                                }
                                break;

                            case 300:
                                Logger.Log(Utility.StringExtension.With("{0} or {1} seconds passed", timeSpan.ToString(), timeSpan.TotalSeconds.ToString()));
                                if (timeSpan.TotalSeconds > 300)
                                {
                                    useCacheData = false;
                                }
                                Logger.Log("Time span : " + timeSpan.TotalSeconds);
                                break;

                            case 1800:
                                Logger.Log(Utility.StringExtension.With("{0} or {1} seconds passed", timeSpan.ToString(), timeSpan.TotalSeconds.ToString()));
                                if (timeSpan.TotalSeconds > 1800)
                                {
                                    useCacheData = false;
                                }
                                break;

                            case 10800:
                                Logger.Log(Utility.StringExtension.With("{0} or {1} seconds passed", timeSpan.ToString(), timeSpan.TotalSeconds.ToString()));
                                if (timeSpan.TotalSeconds > 10800)
                                {
                                    useCacheData = false;
                                }
                                break;
                        }
                    }
                    if (useCacheData)
                    {
                        string cachedData = savedDataJson.Field<string>("data");
                        onComplete.SafeInvoke(cachedData);
                        yield break;
                    }
                }
            
            

                // The timer sums Time.deltaTime, so the timeout follows frame time; with notify
                // set, the popup is shown again on every waiting frame.
                float timer = 0f;
				
				while (!www.isDone)
				{
                    if(notify)
                    {
                        ConnectionManager.instance.ShowPopUp();
                    }
					
                    ConnectionManager.instance.loadingProgress = www.progress;
					
					timer += Time.deltaTime;
					
					// On timeout the WWW is disposed and onError receives a fixed message; nothing
					// is cached.
					if (timer > ConnectionManager.instance.timeOut)
					{
						www.Dispose();
						onError.SafeInvoke("The request time has run out, try again later");
						yield break;
					}
					yield return null;
				}
				
				string err = www.error;
				string res = www.text;
                
				www.Dispose();
				
				if (string.IsNullOrEmpty(err))
				{
					// With no onComplete, a successful response is not cached either.
					if (onComplete == null)
                    {
                        yield break;
                    }

                    // An empty body reaches onComplete as null and is not cached.
                    if (string.IsNullOrEmpty(res))
                    {
                        onComplete.SafeInvoke(null);
                        yield break;
                    }

                    // A response equal to the stale cached data is still cached with a fresh
                    // timestamp and passed to onComplete.
                    if (string.Compare(tempData, res) == 0)
                    {
                        Logger.Log("Same Data");
                    }
                    
                    this.CacheApi(tag, res);
                    onComplete.SafeInvoke(res);
				}
				else
				{
					// A failed request leaves the cache untouched, and stale cached data is not
					// offered as a fallback.
					onError.SafeInvoke(err);
				}
			}
            #endregion
            
            /// <summary>
            /// Stores {timestamp, data} as JSON under the URL; Do later parses the timestamp back
            /// with DateTime.TryParse.
            /// </summary>
            public void CacheApi(string tag, string dataToSave)
            {
                Dictionary<string, object> dict = new Dictionary<string, object> {
                    { "timestamp", DateTime.UtcNow },
                    { "data", dataToSave }
                };
                Logger.Log("Save API response | url " + tag + " | " + Json.Serialize(dict));
                StringCache.Save(tag, Json.Serialize(dict));
            }
        }
        
        #endregion

        #region static request APIs

        private static RequestHelper instance;
        private static RequestHelper Request
        {
            // The helper is acquired on first use and reused for every later request.
            get { return instance ?? (instance = RequestHelper.Acquire()); }
        }

        /// <summary>
        /// Shared by all argument-less overloads, so entries must never be added to it.
        /// </summary>
        public static readonly Dictionary<string, string> EMPTY_ARGS = new Dictionary<string, string>(); 
        
        public static void Get(string url, Action<string> onComplete, Action<string> onError, int span, bool notify = true)
        {
            Get(url, EMPTY_ARGS, onComplete, onError, span, notify);
        }
        
        public static void Get(string url, Dictionary<string, string> args, Action<string> onComplete, Action<string> onError, int span, bool notify = true, string text = null)
        {
            if (args.Count > 0)
            {
                // Keys and values are joined as they are, with no escaping: {a:1, b:2} gives
                // "url?a=1&b=2".
                string parameters = string.Join("&", args.Select(arg => StringExtension.With("{0}={1}", arg.Key, arg.Value)).ToArray());
                url = StringExtension.With("{0}?{1}", url, parameters);
            }
            
            WWW www = new WWW(url);
            Request.Make(www, onComplete, onError, notify, text, span);
        }

        public static void Post(string url, Action<string> onComplete, Action<string> onError, int span, bool notify = true, string text = null, bool isBinary = false)
        {
            Post(url, EMPTY_ARGS, onComplete, onError, span, notify, text, isBinary);
        }

        public static void Post(string url, Dictionary<string, string> args, Action<string> onComplete, Action<string> onError, int span, bool notify = true, string text = null, bool isBinary = false)
        {
            WWWForm form = new WWWForm();
            WWW www;
            Dictionary<string, string> dict = null;
            // Binary mode serializes the args to JSON, encrypts them with AES.Encrypt and the
            // Config key, and sends them as the "request" field; otherwise the args become form
            // fields, and with no args a one-byte zero array is the body.
            if (isBinary)
            {
                Logger.Log ("Sending Answers as binary");
                Logger.Log (Json.Serialize (args));
                form.AddBinaryData ("request", AES.Encrypt(Json.Serialize (args), Config.OBNOBEX_KEY));
                www = new WWW (url, form);
                dict = form.headers;
                Logger.Log (Json.Serialize (dict));
            }
            else
            {
                var data = new byte[1];
                if (args.Count > 0)
                {
                    foreach (var arg in args)
                    {
                        Logger.Log (Json.Serialize (arg.Key + " : " + arg.Value));
                        form.AddField (arg.Key, arg.Value);
                    }

                    data = form.data;
                    dict = form.headers;
                }
                else
                {
                    dict = form.headers;
                }

                Logger.Log (Json.Serialize (args));
                www = new WWW(url, data, dict);
            }
            Request.Make(www, onComplete, onError, notify, text, span);
        }

        public static void Put(string url, Action<string> onComplete, Action<string> onError, bool notify = true, string text = null)
        {
            // The text argument is not forwarded, and span keeps the default of -1.
            Put(url, EMPTY_ARGS, onComplete, onError, notify);
        }

        public static void Put(string url, Dictionary<string, string> args, Action<string> onComplete, Action<string> onError, bool notify = true, string text = null, int span = -1)
        {
            WWWForm form = new WWWForm();
            byte[] data;
            Dictionary<string, string> dict;
            if (args.Count > 0)
            {
                foreach (var arg in args)
                {
                    form.AddField (arg.Key, arg.Value);
                }

                data = form.data;
                dict = form.headers;
            }
            else
            {
                data = new byte[1];
                dict = form.headers;
            }

            // The server reads PUT from this header while WWW itself posts the body; span -1 skips
            // the cache read, but a successful response is still cached.
            dict["X-HTTP-Method-Override"] = "PUT";
            WWW www = new WWW(url, data, dict);
            Request.Make(www, onComplete, onError, notify, text, span);
        }
        
        #endregion
    }
}
