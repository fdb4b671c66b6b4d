using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Plugins.Android.Local
{
	// Local notifications the device shows at a set time; a new one replaces the one with the same id.
	public static class Notification
	{
		class Scheduled { public int Id; public DateTime FireAt; public string Message; public int IntervalSeconds; }

		// Pending notifications by id, kept while the game runs.
		static readonly Dictionary<int, Scheduled> Pending = new Dictionary<int, Scheduled>();

		public static void DelayedNotify(int id, int delaySeconds, string message)
		{
			Schedule(new Scheduled { Id = id, FireAt = DateTime.Now.AddSeconds(delaySeconds), Message = message });
		}

		// Every intervalSeconds, first at the next hour:minute of local time.
		public static void RepeatingNotify(int id, int hour, int minute, string message, int intervalSeconds)
		{
			var at = DateTime.Today.AddHours(hour).AddMinutes(minute);
			if (at <= DateTime.Now) at = at.AddDays(1);
			Schedule(new Scheduled { Id = id, FireAt = at, Message = message, IntervalSeconds = intervalSeconds });
		}

		// Cancelling takes a frame, as the device call does.
		public static IEnumerator Cancel(int id)
		{
			yield return null;
			if (Pending.Remove(id)) Debug.Log("Local notification " + id + " cancelled");
		}

		static void Schedule(Scheduled n)
		{
			Pending[n.Id] = n;
			Debug.Log("Local notification " + n.Id + " at " + n.FireAt.ToString("yyyy-MM-dd HH:mm:ss") + (n.IntervalSeconds > 0 ? " every " + n.IntervalSeconds + "s" : "") + ": " + n.Message);
		}
	}
}
