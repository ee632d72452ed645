// Stand-in for the game engine's Input, Touch, TouchPhase and KeyCode. Nothing is read from a
// device: the start (and the tests) feed it with the setters below, empty by default. Key and
// mouse-button presses and releases count for the frame that follows them (EngineLoop.Step).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static Touch[] s_touches = new Touch[0];
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
		static readonly bool[] s_mouseHeld = new bool[3];

		public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
		public static int touchCount { get { return s_touches.Length; } }
		public static Touch GetTouch(int index) { return s_touches[index]; }

		/// Where the pointer is, in pixels from the bottom left.
		public static Vector3 mousePosition { get; set; }

		/// The text being composed by an input method (empty by default).
		public static string compositionString { get; set; } = string.Empty;

		public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
		public static bool GetKey(string name) { return GetKey(KeyOf(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyOf(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(KeyOf(name)); }

		public static bool GetMouseButton(int button) { return button >= 0 && button < s_mouseHeld.Length && s_mouseHeld[button]; }

		/// The touches on the screen from now on (until set again).
		public static void SetTouches(params Touch[] current) { s_touches = current ?? new Touch[0]; }

		/// Presses (down) or releases a key; GetKeyDown / GetKeyUp see it during the next frame.
		public static void SetKey(KeyCode key, bool down)
		{
			if (down && s_held.Add(key)) s_down.Add(key);
			if (!down && s_held.Remove(key)) s_up.Add(key);
		}

		public static void SetMouseButton(int button, bool down) { s_mouseHeld[button] = down; }

		/// Called by EngineLoop at the end of a frame: presses and releases have been seen.
		internal static void EndFrame()
		{
			s_down.Clear();
			s_up.Clear();
		}

		/// "w", "page up", "return" ... as the engine names keys.
		static KeyCode KeyOf(string name)
		{
			KeyCode key;
			if (Enum.TryParse(name.Replace(" ", string.Empty), true, out key)) return key;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		/// In pixels from the bottom left.
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	/// The engine's key numbers.
	public enum KeyCode
	{
		None = 0,
		Return = 13,
		Escape = 27,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		PageUp = 280,
		PageDown = 281,
		Menu = 319,
	}
}
