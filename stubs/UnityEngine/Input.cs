// Stand-in for UnityEngine.Input: keys, named buttons, axes and the mouse, set by the host or
// tests through Press/Hold; a pressed key or button is down for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None, Tab, Return, KeypadEnter, BackQuote, UpArrow, DownArrow, LeftArrow, RightArrow, R, F4, LeftAlt, RightAlt, Escape, Space, Backspace }

	public static class Input
	{
		static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		/// <summary>Presses a key (a KeyCode name) or named button for one frame.</summary>
		public static void Press(string name)
		{
			down.Add(name);
			held.Add(name);
			pressed.Add(name);
		}
		static readonly HashSet<string> pressed = new HashSet<string>();

		/// <summary>Holds an axis, or a key or button (non-zero is down), at a value until changed.</summary>
		public static void Hold(string name, float value)
		{
			axes[name] = value;
			if (value != 0 && held.Add(name))
				down.Add(name);
			else if (value == 0)
				held.Remove(name);
		}

		// A held mouse axis moves the pointer too (Unity's mouse axes are the pointer's movement
		// in pixels times 0.1), unless the cursor is locked.
		internal static void BeginFrame()
		{
			if (Cursor.lockState != CursorLockMode.Locked)
				mousePosition += new Vector3(GetAxisRaw("Mouse X") * 10, GetAxisRaw("Mouse Y") * 10, 0);
		}

		internal static void EndFrame()
		{
			down.Clear();
			held.ExceptWith(pressed);
			pressed.Clear();
		}

		internal static void Reset()
		{
			held.Clear(); down.Clear(); axes.Clear(); pressed.Clear();
			mousePosition = default;
		}

		public static bool GetKey(KeyCode key) => held.Contains(key.ToString());
		public static bool GetKeyDown(KeyCode key) => down.Contains(key.ToString());
		public static bool GetButtonDown(string name) => down.Contains(name);
		public static float GetAxisRaw(string name) => axes.TryGetValue(name, out float v) ? v : 0f;
		public static bool GetMouseButtonDown(int button) => down.Contains("Mouse" + button);
		public static bool anyKeyDown => down.Count > 0;
		public static Vector3 mousePosition { get; set; }
	}
}
