// Stand-in for the Unity engine's WWW and WWWForm: real HTTP through one shared HttpClient, run off the main thread and polled by the game (isDone / yield return).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		string err;
		byte[] body;
		long received, length = -1;
		Texture2D tex;

		public string url { get; private set; }
		// Hosts that this machine stands in for: a URL starting with a key is fetched from its value (the host's settings fill it).
		public static readonly Dictionary<string, string> Redirects = new Dictionary<string, string>();
		public bool isDone { get { return done; } }
		public override bool keepWaiting { get { return !done; } }
		public float progress { get { return done ? 1 : length > 0 ? (float)Interlocked.Read(ref received) / length : 0; } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done && body != null ? body : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture
		{
			get
			{
				// This stub builds the texture once and returns the same object on every later
				// read, while in Unity each read of texture allocates a new Texture2D. Before the
				// request is done, this stub returns null.
				if (tex == null && done) { tex = new Texture2D(8, 8); tex.LoadImage(bytes); }
				return tex;
			}
		}

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		// No body (null or empty) means GET.
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Task.Run(() => Fetch(postData, headers));
		}

		async Task Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				bool post = postData != null && postData.Length > 0;
				using (var req = new HttpRequestMessage(post ? HttpMethod.Post : HttpMethod.Get, Redirect(url)))
				{
					if (post)
					{
						req.Content = new ByteArrayContent(postData);
						req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
					}
					if (headers != null)
						foreach (var h in headers)
						{
							if (req.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
							{
								req.Content.Headers.Remove(h.Key);
								req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
							else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					using (var res = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
					{
						length = res.Content.Headers.ContentLength ?? -1;
						var ms = new MemoryStream();
						using (var s = await res.Content.ReadAsStreamAsync(cancel.Token))
						{
							var buf = new byte[16384];
							int n;
							while ((n = await s.ReadAsync(buf, 0, buf.Length, cancel.Token)) > 0)
							{
								ms.Write(buf, 0, n);
								Interlocked.Add(ref received, n);
							}
						}
						body = ms.ToArray();
						if (!res.IsSuccessStatusCode) err = (int)res.StatusCode + " " + res.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				err = cancel.IsCancellationRequested ? "Request aborted" : e is TaskCanceledException ? "Request timeout" : e.Message;
			}
			// As in Unity, the outcome shows at the start of a frame, never in the frame the request began nor halfway through one.
			EngineLoop.Post(() => done = true);
		}

		// The address a URL is fetched from on this machine (Redirects applied).
		public static string Redirect(string url)
		{
			foreach (var r in Redirects) if (url.StartsWith(r.Key)) url = r.Value + url.Substring(r.Key.Length);
			return url;
		}

		public void Dispose() { if (!done) cancel.Cancel(); }

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
		public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<(string name, byte[] data, string file, string mime)> files = new List<(string, byte[], string, string)>();
		readonly string boundary = Guid.NewGuid().ToString("N");

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			files.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
		}

		public Dictionary<string, string> headers
		{
			get
			{
				return new Dictionary<string, string> { { "Content-Type", files.Count > 0 ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded" } };
			}
		}

		public byte[] data
		{
			get
			{
				if (files.Count == 0)
				{
					var sb = new StringBuilder();
					foreach (var f in fields)
						sb.Append(sb.Length > 0 ? "&" : "").Append(WebUtility.UrlEncode(f.Key)).Append('=').Append(WebUtility.UrlEncode(f.Value));
					return Encoding.UTF8.GetBytes(sb.ToString());
				}
				var ms = new MemoryStream();
				Action<string> put = s => { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
				foreach (var f in fields)
					put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + f.Value + "\r\n");
				foreach (var f in files)
				{
					put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.file + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n");
					ms.Write(f.data, 0, f.data.Length);
					put("\r\n");
				}
				put("--" + boundary + "--\r\n");
				return ms.ToArray();
			}
		}
	}
}
