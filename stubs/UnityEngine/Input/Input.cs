// Stand-in for the Unity engine's Input: keys, buttons, axes, mouse and touches set by the start or a test through
// the stand-in setters (SetKey, SetButton, SetAxis, SetMouseButton, mousePosition, SetTouches); the Down/Up states are
// worked out once per frame on EngineLoop.FrameStep, so a key set before a frame reads as pressed down in that frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_keysLastFrame = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_keysUp = new HashSet<KeyCode>();
		static readonly HashSet<string> s_buttons = new HashSet<string>();
		static readonly HashSet<string> s_buttonsLastFrame = new HashSet<string>();
		static readonly HashSet<string> s_buttonsDown = new HashSet<string>();
		static readonly HashSet<string> s_buttonsUp = new HashSet<string>();
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		static Touch[] s_touches = new Touch[0];

		static Input()
		{
			EngineLoop.FrameStep += OnFrame;
		}

		// ---- stand-in setters ----

		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed)
			{
				s_keys.Add(key);
			}
			else
			{
				s_keys.Remove(key);
			}
		}

		public static void SetButton(string buttonName, bool pressed)
		{
			if (pressed)
			{
				s_buttons.Add(buttonName);
			}
			else
			{
				s_buttons.Remove(buttonName);
			}
		}

		public static void SetAxis(string axisName, float value)
		{
			s_axes[axisName] = value;
		}

		// Buttons 0, 1, 2 are the keys Mouse0, Mouse1, Mouse2.
		public static void SetMouseButton(int button, bool pressed)
		{
			SetKey(KeyCode.Mouse0 + button, pressed);
		}

		public static void SetTouches(params Touch[] touches)
		{
			s_touches = touches != null ? (Touch[])touches.Clone() : new Touch[0];
		}

		static void OnFrame(float deltaTime)
		{
			Advance(s_keys, s_keysLastFrame, s_keysDown, s_keysUp);
			Advance(s_buttons, s_buttonsLastFrame, s_buttonsDown, s_buttonsUp);
		}

		static void Advance<T>(HashSet<T> now, HashSet<T> last, HashSet<T> down, HashSet<T> up)
		{
			down.Clear();
			up.Clear();
			foreach (T item in now)
			{
				if (!last.Contains(item))
				{
					down.Add(item);
				}
			}
			foreach (T item in last)
			{
				if (!now.Contains(item))
				{
					up.Add(item);
				}
			}
			last.Clear();
			last.UnionWith(now);
		}

		// ---- keys ----

		public static bool GetKey(KeyCode key)
		{
			return s_keys.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_keysDown.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return s_keysUp.Contains(key);
		}

		public static bool GetKey(string name)
		{
			KeyCode key;
			// Unknown key names give false here, where Unity throws an ArgumentException.
			return TryKey(name, out key) && GetKey(key);
		}

		public static bool GetKeyDown(string name)
		{
			KeyCode key;
			return TryKey(name, out key) && GetKeyDown(key);
		}

		public static bool GetKeyUp(string name)
		{
			KeyCode key;
			return TryKey(name, out key) && GetKeyUp(key);
		}

		static bool TryKey(string name, out KeyCode key)
		{
			key = KeyCode.None;
			if (string.IsNullOrEmpty(name))
			{
				return false;
			}
			switch (name.ToLowerInvariant())
			{
				case "space": key = KeyCode.Space; return true;
				case "return": case "enter": key = KeyCode.Return; return true;
				case "escape": key = KeyCode.Escape; return true;
				case "left": key = KeyCode.LeftArrow; return true;
				case "right": key = KeyCode.RightArrow; return true;
				case "left shift": key = KeyCode.LeftShift; return true;
				case "left ctrl": key = KeyCode.LeftControl; return true;
				case "[": key = KeyCode.LeftBracket; return true;
				case "]": key = KeyCode.RightBracket; return true;
				case "mouse 0": key = KeyCode.Mouse0; return true;
				case "mouse 1": key = KeyCode.Mouse1; return true;
				case "mouse 2": key = KeyCode.Mouse2; return true;
			}
			if (name.Length == 1 && char.IsLetterOrDigit(name[0]))
			{
				char ch = char.ToLowerInvariant(name[0]);
				key = char.IsDigit(ch) ? KeyCode.Alpha0 + (ch - '0') : (KeyCode)ch;
				return true;
			}
			return System.Enum.TryParse(name, true, out key);
		}

		// ---- buttons and axes ----

		public static bool GetButton(string buttonName)
		{
			// Any name not currently pressed gives false, where Unity throws ArgumentException for
			// a button not set up in the input settings.
			return s_buttons.Contains(buttonName);
		}

		public static float GetAxis(string axisName)
		{
			float value;
			// Returns the set value as is, with no smoothing, and 0 for an unknown axis, where
			// Unity smooths GetAxis toward its input, leaves only GetAxisRaw unsmoothed, and
			// throws for an axis not set up.
			return s_axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static float GetAxisRaw(string axisName)
		{
			return GetAxis(axisName);
		}

		// ---- mouse ----

		public static Vector3 mousePosition { get; set; }

		// ---- touches ----

		public static int touchCount
		{
			get { return s_touches.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])s_touches.Clone(); }
		}

		public static Touch GetTouch(int index)
		{
			return s_touches[index];
		}
	}
}
