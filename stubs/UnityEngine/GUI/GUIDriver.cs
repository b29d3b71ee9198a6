// Stand-in for the game engine (UnityEngine): host API that feeds keys, clicks and text into Input/Event, runs the GUI passes and reports the drawn controls
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	public static class GUIDriver
	{
		// one queued step is applied at the start of each frame
		static readonly Queue<Action> s_steps = new Queue<Action>();
		static readonly List<Event> s_events = new List<Event>();
		static List<string> s_last = new List<string>();

		public static void Install()
		{
			Player.FrameStartHook = FrameStart;
			Player.GUIHook = RunGUI;
			Player.FrameEndHook = FrameEnd;
		}

		public static int Pending { get { return s_steps.Count; } }

		// GUI coordinates: top-left origin
		public static void QueueMove(float x, float y)
		{
			s_steps.Enqueue(() =>
			{
				Input.guiMouse = new Vector2(x, y);
				for (int b = 0; b < 3; b++) if (Input.held.Contains(KeyCode.Mouse0 + b)) Add(EventType.MouseDrag, KeyCode.None, '\0', b);
			});
		}
		public static void QueueMouseDown(float x, float y, int button = 0)
		{
			QueueMove(x, y);
			s_steps.Enqueue(() => { Press(KeyCode.Mouse0 + button, true); Add(EventType.MouseDown, KeyCode.None, '\0', button); });
		}
		public static void QueueMouseUp(float x, float y, int button = 0)
		{
			QueueMove(x, y);
			s_steps.Enqueue(() => { Press(KeyCode.Mouse0 + button, false); Add(EventType.MouseUp, KeyCode.None, '\0', button); });
		}
		// move (one frame), press (next frame), release (the frame after)
		public static void QueueClick(float x, float y, int button = 0)
		{
			QueueMove(x, y);
			s_steps.Enqueue(() => { Press(KeyCode.Mouse0 + button, true); Add(EventType.MouseDown, KeyCode.None, '\0', button); });
			s_steps.Enqueue(() => { Press(KeyCode.Mouse0 + button, false); Add(EventType.MouseUp, KeyCode.None, '\0', button); });
		}

		public static void QueueKeyDown(KeyCode key) { s_steps.Enqueue(() => { Press(key, true); Add(EventType.KeyDown, key, CharFor(key), 0); }); }
		public static void QueueKeyUp(KeyCode key) { s_steps.Enqueue(() => { Press(key, false); Add(EventType.KeyUp, key, '\0', 0); }); }
		public static void QueueKey(KeyCode key) { QueueKeyDown(key); QueueKeyUp(key); }

		// typed characters: all pressed in one frame (KeyDown events carrying .character), released in the next
		public static void QueueText(string text)
		{
			s_steps.Enqueue(() => { foreach (char c in text) { Press(KeyFor(c), true); Add(EventType.KeyDown, KeyFor(c), c, 0); } });
			s_steps.Enqueue(() => { foreach (char c in text) { Press(KeyFor(c), false); Add(EventType.KeyUp, KeyFor(c), '\0', 0); } });
		}

		// one line per control drawn in the last Repaint pass: kind x,y,w,h (screen, top-left origin) "text" [image=...] [flags]
		// the controls of the last Repaint pass, then the GUIText and GUITexture elements on screen
		public static string DumpControls()
		{
			var lines = new List<string>(s_last);
			foreach (GUIElement e in Object.FindObjectsOfType(typeof(GUIElement)))
			{
				if (!e.enabled || !e.gameObject.activeInHierarchy) continue;
				GUIText t = e as GUIText;
				GUITexture tex = e as GUITexture;
				if (t != null) lines.Add("GUIText " + e.name + " \"" + t.text + "\"");
				else if (tex != null) lines.Add("GUITexture " + e.name + " " + tex.pixelInset.x + "," + tex.pixelInset.y + "," + tex.pixelInset.width + "," + tex.pixelInset.height);
			}
			return string.Join("\n", lines);
		}

		static void Press(KeyCode k, bool down)
		{
			if (k == KeyCode.None) return;
			if (down) { Input.held.Add(k); Input.down.Add(k); }
			else { Input.held.Remove(k); Input.up.Add(k); }
		}
		static void Add(EventType type, KeyCode key, char c, int button)
		{
			s_events.Add(new Event { type = type, keyCode = key, character = c, button = button, screenMouse = Input.guiMouse });
		}

		internal static KeyCode KeyFor(char c)
		{
			char l = char.ToLowerInvariant(c);
			if (l >= 'a' && l <= 'z') return KeyCode.A + (l - 'a');
			if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
			if (c == '\n' || c == '\r') return KeyCode.Return;
			return c < 128 && Enum.IsDefined(typeof(KeyCode), (int)c) ? (KeyCode)c : KeyCode.None;
		}
		internal static char CharFor(KeyCode k)
		{
			bool shift = Input.held.Contains(KeyCode.LeftShift) || Input.held.Contains(KeyCode.RightShift);
			if (k >= KeyCode.A && k <= KeyCode.Z) return (char)(shift ? 'A' + (k - KeyCode.A) : 'a' + (k - KeyCode.A));
			if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) return (char)('0' + (k - KeyCode.Keypad0));
			if (k == KeyCode.Return || k == KeyCode.KeypadEnter) return '\n';
			return k >= KeyCode.Space && k < KeyCode.Delete ? (char)k : '\0';
		}

		static void FrameStart()
		{
			Input.down.Clear(); Input.up.Clear();
			if (s_steps.Count > 0) s_steps.Dequeue()();
		}
		static void FrameEnd() { Input.down.Clear(); Input.up.Clear(); }

		static void RunGUI(Action callAllOnGUI)
		{
			Event[] events = s_events.ToArray();
			s_events.Clear();
			try
			{
				// as in the engine, a Layout pass comes before every other event
				foreach (Event e in events) { Pass(new Event { type = EventType.Layout, screenMouse = e.screenMouse }, callAllOnGUI); Pass(e, callAllOnGUI); }
				Pass(new Event { type = EventType.Layout, screenMouse = Input.guiMouse }, callAllOnGUI);
				List<string> drawn = new List<string>();
				GUI.recorded = drawn;
				Pass(new Event { type = EventType.Repaint, screenMouse = Input.guiMouse }, callAllOnGUI);
				s_last = drawn;
			}
			finally { GUI.recorded = null; Event.current = null; }
		}
		static void Pass(Event e, Action callAllOnGUI)
		{
			bool up = e.type == EventType.MouseUp;
			Event.current = e;
			GUI.ResetPass();
			GUILayout.ResetPass();
			callAllOnGUI();
			if (up) GUIUtility.hotControl = 0;
		}
	}
}
