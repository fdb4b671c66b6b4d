// Stand-in for the game's server: a loopback HTTP service (ASP.NET minimal API) that speaks the game's protocol
// (form field `request` = Base64 of AES with Config.SUPERFUN_KEY, binary daily answers = raw AES with Config.OBNOBEX_KEY,
// every answer = Base64 of AES of JSON with a fresh IV), keeps its state in memory and queues pushes per registration id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Utility;

namespace GameServer
{
	public partial class Server
	{
		// Every game endpoint lives at "api/<ConnectionManager field name>/<path segments>".
		public const string ApiPrefix = "api/";
		static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

		WebApplication app;
		readonly object gate = new object();
		readonly Dictionary<string, Func<Req, object>> api = new Dictionary<string, Func<Req, object>>();
		readonly Dictionary<string, List<string>> pushes = new Dictionary<string, List<string>>();
		readonly Dictionary<string, Dictionary<string, object>> appRequests = new Dictionary<string, Dictionary<string, object>>();
		public readonly List<string> Logs = new List<string>();
		public string Url { get; private set; }
		// A test's own switch: requests to these endpoint fields answer 503, as a dropped connection would.
		public readonly HashSet<string> Down = new HashSet<string>();

		public static Server Start(int port, string dataFile = null)
		{
			var s = new Server();
			s.Load(dataFile ?? Path.Combine(AppContext.BaseDirectory, "serverdata.json"));
			s.Routes();
			var b = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = new string[0], ContentRootPath = AppContext.BaseDirectory });
			b.Logging.ClearProviders().AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
			b.WebHost.UseUrls("http://127.0.0.1:" + port);
			// Embedded in the host or a test, the server must not take over Ctrl+C; Main handles it.
			b.Services.AddSingleton<IHostLifetime, Lifetime>();
			s.app = b.Build();
			s.app.MapGet("/push/{id}", (string id) => Results.Text(s.TakePushes(id), "application/json"));
			s.app.MapGet("/img/{**name}", (string name) => Results.Bytes(Png, "image/png"));
			// graph.facebook.com comes here too (the host's `redirects` setting): "<user id>/picture" is the image above, and a
			// numeric id is an app request, kept for every install on this machine.
			s.app.MapMethods("/img/{id:long}", new[] { "GET", "POST", "DELETE" }, s.AppRequest);
			// The page a shared result links to (ConnectionManager.shareLandingPage); the game opens the same link by its path.
			s.app.MapGet("/share/index/{**rest}", () => Results.Content("<!DOCTYPE html><title>Quiz result</title><p>Open this link on your phone to play this category.</p>", "text/html"));
			s.app.Map("/" + ApiPrefix + "{field}/{**rest}", s.Handle);
			s.app.StartAsync().GetAwaiter().GetResult();
			var addr = s.app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
			s.Url = addr.TrimEnd('/') + "/";
			return s;
		}

		public void Stop()
		{
			if (app == null) return;
			app.StopAsync().GetAwaiter().GetResult();
			((IDisposable)app).Dispose();
			app = null;
		}

		public static void Main(string[] args)
		{
			string data = null;
			int port = -1;
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port") port = int.Parse(args[++i]);
				else if (args[i] == "--data") data = args[++i];
			}
			data = data ?? Path.Combine(AppContext.BaseDirectory, "serverdata.json");
			if (port < 0) port = (int?)JsonNode.Parse(File.ReadAllText(data))["port"] ?? 5080;
			var s = Start(port, data);
			Console.WriteLine("Game server stand-in listening on " + s.Url);
			var quit = new System.Threading.ManualResetEventSlim();
			Console.CancelKeyPress += (o, e) => { e.Cancel = true; quit.Set(); };
			quit.Wait();
			s.Stop();
		}

		class Lifetime : IHostLifetime
		{
			public Task WaitForStartAsync(System.Threading.CancellationToken t) { return Task.CompletedTask; }
			public Task StopAsync(System.Threading.CancellationToken t) { return Task.CompletedTask; }
		}

		// One request: its path segments after the field, the decrypted JSON body and the plain `param` field.
		class Req
		{
			public string[] Seg;
			public JsonNode Body;
			public string Param;
			public string this[int i] { get { return i < Seg.Length ? Seg[i] : null; } }
		}

		class Fail : Exception { public Fail(string m) : base(m) { } }

		async Task Handle(HttpContext ctx)
		{
			var field = (string)ctx.Request.RouteValues["field"];
			Func<Req, object> h;
			if (!api.TryGetValue(field, out h)) { ctx.Response.StatusCode = 404; return; }
			if (Down.Contains(field)) { ctx.Response.StatusCode = 503; return; }
			var req = new Req { Seg = ((string)ctx.Request.RouteValues["rest"] ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray() };
			object reply = null;
			try
			{
				if (ctx.Request.HasFormContentType)
				{
					var form = await ctx.Request.ReadFormAsync();
					var file = form.Files.GetFile("request");
					if (file != null)
					{
						var ms = new MemoryStream();
						await file.CopyToAsync(ms);
						// Binary answers: raw IV+cipher with the second key; each argument is itself a JSON text.
						var outer = ParseJson(AES.Decrypt(ms.ToArray(), Config.OBNOBEX_KEY)).AsObject();
						var body = new JsonObject();
						foreach (var kv in outer.ToList()) body[kv.Key] = kv.Value is JsonValue v && v.TryGetValue(out string str) ? ParseJson(str) : kv.Value?.DeepClone();
						req.Body = body;
					}
					else if (!string.IsNullOrEmpty(form["request"])) req.Body = Open(form["request"]);
					req.Param = form["param"];
				}
			}
			catch (Exception e) { reply = Err("Bad request: " + e.Message); }
			string text;
			lock (gate)
			{
				try
				{
					if (reply == null)
					{
						Sweep();
						reply = h(req);
					}
				}
				catch (Fail f) { reply = Err(f.Message); }
				catch (Exception e) { reply = Err("Server error: " + e.Message); }
				text = Seal(reply);
			}
			ctx.Response.ContentType = "text/plain";
			await ctx.Response.WriteAsync(text);
		}

		public static string Seal(object reply)
		{
			return Base64.Encode(AES.Encrypt(JsonSerializer.Serialize(reply, JsonOut), Config.SUPERFUN_KEY));
		}

		public static JsonNode Open(string base64)
		{
			return ParseJson(AES.Decrypt(Base64.Decode(base64), Config.SUPERFUN_KEY));
		}

		// Trailing whitespace and control characters are cut before parsing.
		static JsonNode ParseJson(string s)
		{
			int n = s.Length;
			while (n > 0 && s[n - 1] <= ' ') n--;
			return JsonNode.Parse(s.Substring(0, n));
		}

		static Dictionary<string, object> Err(string message)
		{
			return new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", message } } } };
		}

		// Builds a reply object from key/value pairs.
		static Dictionary<string, object> D(params object[] kv)
		{
			var d = new Dictionary<string, object>();
			for (int i = 0; i + 1 < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
			return d;
		}

		static Dictionary<string, object> Ok(params object[] kv)
		{
			var d = D(kv);
			d["status"] = 1;
			return d;
		}

		// Queues a push for every registration id of the player; the push stand-in polls GET /push/{regId}.
		void Push(Player p, Dictionary<string, object> message)
		{
			if (p == null || p.Bot) return;
			var json = JsonSerializer.Serialize(message, JsonOut);
			lock (pushes)
				foreach (var reg in p.RegIds)
				{
					List<string> q;
					if (!pushes.TryGetValue(reg, out q)) pushes[reg] = q = new List<string>();
					q.Add(json);
				}
		}

		// POST stores an app request (the Facebook stand-in's form fields), GET answers it, DELETE removes it.
		async Task<IResult> AppRequest(HttpContext ctx, string id)
		{
			var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
			lock (appRequests)
			{
				Dictionary<string, object> r;
				if (ctx.Request.Method == "POST")
				{
					appRequests[id] = r = form.ToDictionary(f => f.Key, f => (object)f.Value.ToString());
					r["id"] = id;
				}
				else if (!appRequests.TryGetValue(id, out r))
					return Results.Json(Err("Unsupported " + ctx.Request.Method.ToLowerInvariant() + " request. Object with ID '" + id + "' does not exist."), statusCode: 400);
				else if (ctx.Request.Method == "DELETE" && appRequests.Remove(id)) r = D("success", true);
				return Results.Json(r);
			}
		}

		string TakePushes(string regId)
		{
			lock (pushes)
			{
				List<string> q;
				if (!pushes.TryGetValue(regId, out q)) return "[]";
				pushes.Remove(regId);
				return "[" + string.Join(",", q) + "]";
			}
		}

		// Image names in the data file become URLs served by this server (a tiny PNG), so clients can load them.
		string Img(string name)
		{
			if (string.IsNullOrEmpty(name)) return "";
			return name.Contains("://") ? name : Url + "img/" + Uri.EscapeDataString(name);
		}
	}
}
