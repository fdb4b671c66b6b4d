// Stand-in for the Unity engine's script attributes and small enums/exceptions used by scripts.
using System;

namespace UnityEngine
{
	public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
	/// <summary>
	/// Drops its text, which Unity keeps in a public field.
	/// </summary>
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	public class MultilineAttribute : Attribute { }
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	public sealed class ExecuteInEditMode : Attribute { }

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public class UnityException : Exception { public UnityException(string message) : base(message) { } }
}
