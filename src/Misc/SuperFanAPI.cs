/*
 * Sends API calls through Hatetepe. Call builds the URL, turns args into the submitted fields and
 * wraps onComplete in a handler that decodes the reply first. Get and Post only fill in defaults
 * and pick the method.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Utility;

namespace Misc
{
	public static class SuperFanAPI
	{
		// Request field name on each call to authenticate secured API calls
		private const string REQUEST_FIELD = "request";
		// Hold value of API host
		public static string Host = string.Empty;
		public const int CACHE_EXPIRE = -1, SHORT_EXPIRE = 300, MEDIUM_EXPIRE = 1800, LONG_EXPIRE = 10800; // cache spans of Hatetepe: -1 reads no cache, others are max ages in seconds

		#region Main Method

		public enum Method
		{
			GET,
			POST
		}

		public static readonly Dictionary<string, object> EMPTY_ARGS = new Dictionary<string, object>();

		#endregion

		#region Client Methods

		public static void Get(string path, Action<string> onComplete, Action<string> onError, bool notify = true, string text = null, int span = CACHE_EXPIRE)
		{
			Get(path, EMPTY_ARGS, onComplete, onError, notify, text, span);
		}

		public static void Get(string path, Dictionary<string, object> args, Action<string> onComplete, Action<string> onError, bool notify = true, string text = null, int span = CACHE_EXPIRE)
		{
			Call(path, args, onComplete, onError, span, Method.GET, notify, text);
		}

		public static void Post(string path, Action<string> onComplete, Action<string> onError, bool notify = true, string text = null, int span = CACHE_EXPIRE)
		{
			Post(path, EMPTY_ARGS, onComplete, onError, notify, text, false, span);
		}

		public static void Post(string path, Dictionary<string, object> args, Action<string> onComplete, Action<string> onError, bool notify = true, string text = null, bool isBinary = false, int span = CACHE_EXPIRE)
		{
			Call(path, args, onComplete, onError, span, Method.POST, notify, text, isBinary);
		}

		public static void Call(string path, Dictionary<string, object> args, Action<string> onComplete, Action<string> onError, int span, Method method = Method.GET, bool notify = true, string text = null, bool isBinary = false)
		{
			string pathway = string.Empty;

			// A path containing "superfan" is used as the full URL; any other path is joined to
			// Host, and backslashes from Path.Combine become forward slashes.
			if(path.IndexOf("superfan") >= 0)
			{
				pathway = path;
			}
			else
			{
				pathway = Path.Combine(Host, path).Replace("\\", "/");
			}

			Dictionary<string, string> submit;

			// Binary posts send each value as its own JSON string, without the Base64 and AES
			// step.
			if(isBinary)
			{
				submit = new Dictionary<string, string>();
				foreach(KeyValuePair<string, object> pair in args)
				{
					submit.Add(pair.Key, Facebook.MiniJSON.Json.Serialize(pair.Value));
				}
			}
			else
			{
				// Check of EMPTY_ARGS reference
				if(args == EMPTY_ARGS)
				{
					// Reuse a single Dictionary instance to prevent redundant allocation
					submit = Hatetepe.EMPTY_ARGS;
				}
				else
				{
					// Create new Dictionary instance and add encrypted data to it
					submit = new Dictionary<string, string>() { { REQUEST_FIELD, Utility.Base64.Encode(Utility.AES.Encrypt(Facebook.MiniJSON.Json.Serialize(args), Config.SUPERFUN_KEY)) } };
				}
			}

			// Every reply goes through Utility.Base64.Decode and Utility.AES.Decrypt before
			// reaching onComplete. If decoding fails, the path and raw reply are logged, onError
			// is not called, and the exception goes on to the caller of the handler.
			Action<string> handler = (string response) =>
			{
				string decrypted = string.Empty;
				try
				{
					decrypted = Utility.AES.Decrypt(Utility.Base64.Decode(response), Config.SUPERFUN_KEY);
				}
				catch(System.Exception exc)
				{
					UnityEngine.Debug.LogErrorFormat("Invalid Response: {0}", pathway);
					UnityEngine.Debug.LogErrorFormat("Invalid Response: {0}", response);

					ConnectionManager.instance.Log("Invalid Response: {0}".With(pathway), response);

					// Prevent fail handling and rethrow exception so APP crashed automatically
					throw exc;
				}

				// Invoke callback
				onComplete.SafeInvoke(decrypted);
			};

			// Any other Method value sends nothing.
			switch(method)
			{
			case Method.GET:
				Hatetepe.Get(pathway, submit, handler, onError, span, notify, text);
				break;

			case Method.POST:
				Hatetepe.Post(pathway, submit, handler, onError, span, notify, text, isBinary);
				break;
			}
		}

		#endregion
	}
}
