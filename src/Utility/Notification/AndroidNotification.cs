using System;
using System.Collections.Generic;
using MiniJSON;
using PushService;
using UnityEngine;

namespace Utility.Notification
{
	// Push notifications through the push service: match pushes are queued for Quiz to read, an inbox
	// gift's template code is sent to Quiz's OnInboxCodeReceived (kept in PlayerPrefs "PushInbox" until a player is signed in).
	public class AndroidNotification : INotification
	{
		// Pushes go to the notification of the latest Initiate (one per running game).
		static AndroidNotification current;
		readonly List<string> received = new List<string>();
		bool hasFocus = true;

		public void Initiate(string senderId, Action<string> onRegistered, Action<string> onError)
		{
			if (string.IsNullOrEmpty(senderId))
			{
				onError.SafeInvoke("No push sender id");
				return;
			}
			current = this;
			// Once per process, though a restart in the same process puts this class's statics back.
			Push.OnMessage -= Deliver;
			Push.OnMessage += Deliver;
			try
			{
				// The push service runs beside the game server.
				Push.Register(Misc.SuperFanAPI.Host, onRegistered);
			}
			catch (Exception e)
			{
				onError.SafeInvoke(e.Message);
			}
		}

		static void Deliver(string json) { current.OnMessage(json); }

		public void SetApplicationFocus(bool focus)
		{
			hasFocus = focus;
		}

		public int NotificationCount { get { return received.Count; } }

		public string GetNotification(int index)
		{
			return received[index];
		}

		public void ClearAllNotifications()
		{
			received.Clear();
		}

		void OnMessage(string json)
		{
			var message = Json.Deserialize(json) as Dictionary<string, object>;
			if (message == null) return;
			// Out of focus the device shows the push in its notification tray.
			if (!hasFocus && !string.IsNullOrEmpty(message.Field<string>("message")))
				Debug.Log("[Notification] " + message.Field<string>("message"));
			if (message.Field<string>("type") == "inbox")
			{
				var code = message.Field<string>("template_code");
				if (string.IsNullOrEmpty(code)) return;
				// Claims need the signed-in player's deviceID; before sign-in the main menu claims it later.
				if (Quiz.instance && Quiz.instance.signedIn)
					EngineLoop.SendMessageTo(Quiz.instance.name, "OnInboxCodeReceived", code);
				else
				{
					PlayerPrefs.SetString("PushInbox", code);
					PlayerPrefs.Save();
				}
			}
			else
				received.Add(json);
		}
	}
}
