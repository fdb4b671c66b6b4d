// Stand-in for the GCM push service behind the game's Utility.Notification: registers this install (id kept in the data folder) and delivers the pushes the server stand-in queues for that id, polled over loopback.
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace PushService
{
	public static class Push
	{
		// Each delivered push as the JSON text of one message object; raised on the main thread.
		public static event Action<string> OnMessage;

		static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(10) };
		static CancellationTokenSource poll;

		// Loads or creates this install's id (persistentDataPath/push-registration-id), answers it on the main thread and starts polling serverUrl + "push/<id>".
		public static void Register(string serverUrl, Action<string> onRegistered)
		{
			Stop();
			EngineLoop.OnReset -= Stop;
			EngineLoop.OnReset += Stop;
			var file = Path.Combine(Application.persistentDataPath, "push-registration-id");
			string id = File.Exists(file) ? File.ReadAllText(file).Trim() : null;
			if (string.IsNullOrEmpty(id))
			{
				id = "gcm-" + Guid.NewGuid().ToString("N");
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, id);
			}
			Console.WriteLine("[Push] registered " + id);
			EngineLoop.Post(() => onRegistered?.Invoke(id));
			if (string.IsNullOrEmpty(serverUrl)) return;
			var url = serverUrl.TrimEnd('/') + "/push/" + Uri.EscapeDataString(id);
			poll = new CancellationTokenSource();
			var token = poll.Token;
			Task.Run(() => Poll(url, token));
		}

		// Ends polling (also on EngineLoop.Reset).
		public static void Stop()
		{
			poll?.Cancel();
			poll = null;
		}

		static async Task Poll(string url, CancellationToken token)
		{
			while (!token.IsCancellationRequested)
			{
				try
				{
					var res = await http.GetAsync(url, token);
					if (res.IsSuccessStatusCode)
					{
						using (var doc = JsonDocument.Parse(await res.Content.ReadAsStringAsync(token)))
							if (doc.RootElement.ValueKind == JsonValueKind.Array)
								foreach (var m in doc.RootElement.EnumerateArray())
								{
									var json = m.GetRawText();
									EngineLoop.Post(() => { if (!token.IsCancellationRequested) OnMessage?.Invoke(json); });
								}
					}
				}
				catch (Exception) { }
				try { await Task.Delay(1000, token); } catch (OperationCanceledException) { }
			}
		}
	}
}
