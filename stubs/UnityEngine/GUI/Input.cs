// Stand-in for the game engine (UnityEngine): KeyCode, Input (keyboard, mouse, the axes and buttons of the project's input settings, touch), fed by StandIn.GUIDriver
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
		RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
		AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public partial struct Touch
	{
		public TouchPhase phase;
	}

	public static partial class Input
	{
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		internal static Vector2 guiMouse; // top-left origin
		// Button and axis names of the project's input settings (the run folder's ProjectSettings/InputManager.txt, read at
		// the first look-up as the engine reads its input manager settings at start): name -> negative keys, positive keys
		static Dictionary<string, KeyCode[][]> s_axes;
		internal static Dictionary<string, KeyCode[][]> axes { get { return s_axes ?? (s_axes = ReadSettings(Path.Combine(StandIn.Player.RunFolder, "ProjectSettings", "InputManager.txt"))); } }

		// One button or axis a line, "Name: negative keys | positive keys" (KeyCode names, comma-separated); a button names only
		// its keys ("Jump: Space"). Lines starting with # are comments.
		internal static Dictionary<string, KeyCode[][]> ReadSettings(string path)
		{
			var read = new Dictionary<string, KeyCode[][]>(StringComparer.OrdinalIgnoreCase);
			if (!File.Exists(path)) { Debug.LogWarning("Input: no input settings at " + path); return read; }
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				int colon = line.IndexOf(':');
				if (line.Length == 0 || line.StartsWith("#") || colon < 0) continue;
				string[] sides = line.Substring(colon + 1).Split('|');
				read[line.Substring(0, colon).Trim()] = new[] { sides.Length > 1 ? Keys(sides[0]) : new KeyCode[0], Keys(sides[sides.Length - 1]) };
			}
			return read;
		}
		static KeyCode[] Keys(string list)
		{
			var keys = new List<KeyCode>();
			foreach (string name in list.Split(',')) if (name.Trim().Length > 0) keys.Add((KeyCode)Enum.Parse(typeof(KeyCode), name.Trim(), true));
			return keys.ToArray();
		}

		public static bool eatKeyPressOnTextFieldFocus = true;

		public static Vector3 mousePosition { get { return new Vector3(guiMouse.x, Screen.height - guiMouse.y, 0f); } }
		public static bool anyKeyDown { get { return down.Count > 0; } }
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new ArgumentOutOfRangeException("index"); }

		// keys that type a character do not reach the game while a text field has keyboard focus
		static bool Eaten(KeyCode k) { return eatKeyPressOnTextFieldFocus && GUIUtility.keyboardControl != 0 && StandIn.GUIDriver.CharFor(k) >= ' '; }
		public static bool GetKey(KeyCode key) { return held.Contains(key) && !Eaten(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key) && !Eaten(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key) && !Eaten(key); }
		public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }

		static readonly KeyCode[][] none = { new KeyCode[0], new KeyCode[0] };
		static KeyCode[][] Axis(string name)
		{
			KeyCode[][] a;
			return axes.TryGetValue(name, out a) ? a : none; // names the input settings do not hold stay idle

		}
		static bool Any(KeyCode[] keys, Func<KeyCode, bool> test) { foreach (KeyCode k in keys) if (test(k)) return true; return false; }
		public static float GetAxisRaw(string axisName)
		{
			KeyCode[][] a = Axis(axisName);
			return (Any(a[1], GetKey) ? 1f : 0f) - (Any(a[0], GetKey) ? 1f : 0f);
		}
		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }
		public static bool GetButton(string buttonName) { KeyCode[][] a = Axis(buttonName); return Any(a[0], GetKey) || Any(a[1], GetKey); }
		public static bool GetButtonDown(string buttonName) { KeyCode[][] a = Axis(buttonName); return Any(a[0], GetKeyDown) || Any(a[1], GetKeyDown); }
	}
}
