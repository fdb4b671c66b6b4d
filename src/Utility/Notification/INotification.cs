using System;

namespace Utility.Notification
{
	// Push notifications: registration with the push service and the queue of match pushes received.
	public interface INotification
	{
		void Initiate(string senderId, Action<string> onRegistered, Action<string> onError);
		void SetApplicationFocus(bool focus);
		int NotificationCount { get; }
		string GetNotification(int index);
		void ClearAllNotifications();
	}
}
