/*
 * Extension methods that call an Action with zero, one or two arguments only when the delegate is
 * not null.
 */
using System;

namespace Utility
{
	public static class ActionExtension
	{
		public static void SafeInvoke (this Action action)
		{
			if (action != null)
				action ();
		}

		public static void SafeInvoke<T> (this Action<T> action, T a)
		{
			if (action != null)
				action (a);
		}

		public static void SafeInvoke<T, U> (this Action<T, U> action, T a, U b)
		{
			if (action != null)
				action (a, b);
		}
	}
}
