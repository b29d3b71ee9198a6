// Stand-in for the game engine (UnityEngine): Event and EventType of the immediate-mode GUI
using System;

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8,
		DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14, DragExited = 15, ContextClick = 16
	}

	public sealed partial class Event
	{
		public static Event current { get; set; }

		EventType _type = EventType.Ignore;
		internal Vector2 screenMouse; // top-left origin, before GUI.matrix
		internal char character;
		public EventType type { get { return _type; } set { _type = value; } }
		public int button { get; set; }
		public KeyCode keyCode { get; set; }
		public bool isKey { get { return _type == EventType.KeyDown || _type == EventType.KeyUp; } }
		public bool isMouse { get { return _type >= EventType.MouseDown && _type <= EventType.MouseDrag || _type == EventType.ContextClick; } }

		// in the coordinates of the current group / scroll view; far away when outside its clip
		internal Vector2 mousePosition { get { return GUIUtility.ToLocal(screenMouse); } }

		public void Use()
		{
			if (_type != EventType.Repaint && _type != EventType.Layout) _type = EventType.Used; // drawing passes cannot be used up
		}

		// "End", "a", "return", "#tab" (modifier prefixes & ^ % # are accepted and ignored)
		public static Event KeyboardEvent(string key)
		{
			Event e = new Event { type = EventType.KeyDown };
			string k = key.TrimStart('&', '^', '%', '#');
			KeyCode code;
			if (k.Length == 1) { e.character = k[0]; e.keyCode = StandIn.GUIDriver.KeyFor(k[0]); }
			else if (string.Equals(k, "enter", StringComparison.OrdinalIgnoreCase)) e.keyCode = KeyCode.KeypadEnter;
			else if (Enum.TryParse(k, true, out code)) e.keyCode = code;
			else if (k.Length > 0) throw new ArgumentException("Unable to find key name that matches '" + k + "'");
			return e;
		}
	}
}
