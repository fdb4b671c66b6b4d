// Stand-in for the Unity engine's Input: keys and mouse buttons pressed by the host for one frame.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public static class Input
	{
		static readonly object gate = new object();
		static HashSet<KeyCode> pending = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; set; }
		public static string inputString { get; private set; } = "";

		public static void PressKey(KeyCode key) { lock (gate) pending.Add(key); }

		internal static void NextFrame()
		{
			lock (gate)
			{
				up = down;
				down = pending;
				pending = new HashSet<KeyCode>();
			}
			up.ExceptWith(down);
			var sb = new StringBuilder();
			foreach (var k in down)
				if (k >= KeyCode.A && k <= KeyCode.Z || k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9 || k == KeyCode.Space || k == KeyCode.Backspace || k == KeyCode.Return)
					sb.Append(k == KeyCode.Return ? '\n' : (char)k);
			inputString = sb.ToString();
		}

		internal static void Clear()
		{
			lock (gate) { pending.Clear(); down.Clear(); up.Clear(); }
			inputString = "";
			mousePosition = Vector3.zero;
		}

		/// <summary>
		/// True only on the frame after PressKey, the same as GetKeyDown; Unity's GetKey stays true
		/// for every frame the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
	}
}
