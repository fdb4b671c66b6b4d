using UnityEngine;

namespace Plugins.Android.GCM
{
	// What the device offers for input: a phone or tablet has a touch screen and no keyboard, a desktop the reverse.
	public static class GCMBridge
	{
		static bool IsHandheld
		{
			get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
		}

		public static bool HaveKeyboard() { return !IsHandheld; }

		public static bool IsTouchScreen() { return IsHandheld; }
	}
}
