// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, styles): records what OnGUI draws each frame and plays back the host's clicks, selections and typing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIStyleState { public Color textColor = Color.black; }

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public int fontSize;
		public TextAnchor alignment;
		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			normal.textColor = other.normal.textColor;
			fontSize = other.fontSize;
			alignment = other.alignment;
		}
	}

	public class GUISkin
	{
		public GUIStyle button = new GUIStyle { alignment = TextAnchor.MiddleCenter };
		public GUIStyle label = new GUIStyle();
		public GUIStyle textField = new GUIStyle();
		public GUIStyle toggle = new GUIStyle();
	}

	public class GUILayoutOption { }

	public class GUIControl
	{
		public string Kind;
		public string Text;
		public string[] Options;
		public int Selected;
	}

	public static class GUI
	{
		public static GUISkin skin = new GUISkin();
		// What OnGUI drew in the last frame, in draw order.
		public static List<GUIControl> Controls = new List<GUIControl>();
		static Dictionary<int, object> pending = new Dictionary<int, object>(), input = new Dictionary<int, object>();

		static GUI()
		{
			EngineLoop.BeforeGUI += BeginFrame;
			EngineLoop.OnReset += Reset;
		}

		// Start of an OnGUI pass: input queued by the host applies to this pass only.
		static void BeginFrame()
		{
			Controls.Clear();
			input = pending;
			pending = new Dictionary<int, object>();
		}

		static void Reset()
		{
			Controls.Clear();
			pending.Clear();
			input.Clear();
		}

		public static void Click(int index) { Queue(index, "Button", true); }
		public static void Select(int index, int option) { Queue(index, "SelectionGrid", option); }
		public static void SetText(int index, string text) { Queue(index, "TextField", text ?? ""); }

		static void Queue(int index, string kind, object value)
		{
			if (index < 0 || index >= Controls.Count || Controls[index].Kind != kind)
				throw new ArgumentException("GUI control " + index + " is not a " + kind);
			pending[index] = value;
		}

		internal static object Draw(string kind, string text, string[] options = null, int selected = 0)
		{
			int index = Controls.Count;
			Controls.Add(new GUIControl { Kind = kind, Text = text, Options = options, Selected = selected });
			object v;
			return input.TryGetValue(index, out v) ? v : null;
		}

		/// <summary>
		/// Position and style are ignored and nothing is drawn; the result comes only from a click
		/// the host queued with Click for this control's draw index.
		/// </summary>
		public static bool Button(Rect position, string text, GUIStyle style) { return Draw("Button", text) != null; }
		public static void Label(Rect position, string text, GUIStyle style) { Draw("Label", text); }
		public static string TextField(Rect position, string text, GUIStyle style) { return (string)Draw("TextField", text) ?? text; }
	}

	public static class GUILayout
	{
		/// <summary>
		/// xCount and style are ignored; the grid's value changes only through Select.
		/// </summary>
		public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options)
		{
			var v = GUI.Draw("SelectionGrid", null, texts, selected);
			return v == null ? selected : (int)v;
		}
	}
}
