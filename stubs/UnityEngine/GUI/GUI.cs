// Stand-in for the game engine (UnityEngine): GUI, GUIUtility and TextEditor, the immediate-mode controls; they hit-test Event.current and are recorded for StandIn.GUIDriver
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public static partial class GUIUtility
	{
		struct Clip { public Rect rect; public Vector2 offset; } // visible rect and local origin, before GUI.matrix
		static readonly List<Clip> clips = new List<Clip>();
		static readonly Dictionary<int, object> stateObjects = new Dictionary<int, object>();
		internal static int hotControl, lastId;
		public static int keyboardControl { get; set; }

		internal static void ResetPass() { clips.Clear(); clips.Add(new Clip { rect = new Rect(-1e6f, -1e6f, 2e6f, 2e6f) }); lastId = 0; }
		static Clip Top { get { if (clips.Count == 0) ResetPass(); return clips[clips.Count - 1]; } }
		internal static void PushClip(Rect r, Vector2 scroll)
		{
			Clip c = Top;
			Rect b = new Rect(r.x + c.offset.x, r.y + c.offset.y, r.width, r.height);
			clips.Add(new Clip { rect = Rect.MinMaxRect(Mathf.Max(b.xMin, c.rect.xMin), Mathf.Max(b.yMin, c.rect.yMin), Mathf.Min(b.xMax, c.rect.xMax), Mathf.Min(b.yMax, c.rect.yMax)), offset = b.position - scroll });
		}
		internal static void PopClip() { if (clips.Count > 1) clips.RemoveAt(clips.Count - 1); }

		static Vector2 Unmatrix(Vector2 p) { return GUI.matrix.inverse.MultiplyPoint3x4(p); }
		public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) { return Unmatrix(screenPoint) - Top.offset; }
		// a screen point (top-left origin) in the current group, far away when the group clips it
		internal static Vector2 ToLocal(Vector2 screen)
		{
			Vector2 b = Unmatrix(screen);
			Clip c = Top;
			return b.x >= c.rect.xMin && b.x < c.rect.xMax && b.y >= c.rect.yMin && b.y < c.rect.yMax ? b - c.offset : new Vector2(-1e7f, -1e7f);
		}
		internal static bool Visible(Rect r)
		{
			Clip c = Top;
			return r.xMax + c.offset.x > c.rect.xMin && r.x + c.offset.x < c.rect.xMax && r.yMax + c.offset.y > c.rect.yMin && r.y + c.offset.y < c.rect.yMax;
		}
		internal static Rect ToScreen(Rect r)
		{
			Vector2 o = Top.offset;
			float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
			for (int i = 0; i < 4; i++)
			{
				Vector3 p = GUI.matrix.MultiplyPoint3x4(new Vector3(((i & 1) == 0 ? r.xMin : r.xMax) + o.x, ((i & 2) == 0 ? r.yMin : r.yMax) + o.y, 0f));
				x0 = Mathf.Min(x0, p.x); y0 = Mathf.Min(y0, p.y); x1 = Mathf.Max(x1, p.x); y1 = Mathf.Max(y1, p.y);
			}
			return Rect.MinMaxRect(x0, y0, x1, y1);
		}

		public static object GetStateObject(Type t, int controlID)
		{
			object o;
			if (!stateObjects.TryGetValue(controlID, out o) || o.GetType() != t) stateObjects[controlID] = o = Activator.CreateInstance(t);
			return o;
		}

		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { AroundPivot(Quaternion.Euler(0f, 0f, angle), Vector3.one, pivotPoint); }
		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) { AroundPivot(Quaternion.identity, new Vector3(scale.x, scale.y, 1f), pivotPoint); }
		static void AroundPivot(Quaternion q, Vector3 s, Vector2 pivot)
		{
			Vector3 p = new Vector3(pivot.x + Top.offset.x, pivot.y + Top.offset.y, 0f);
			GUI.matrix = Matrix4x4.TRS(p, q, s) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}

	public partial class TextEditor
	{
		internal int cursor = int.MaxValue;
		internal Rect position;
		internal GUIStyle style;
		internal string text = "";
		public void MoveCursorToPosition(Vector2 cursorPosition)
		{
			// The cursor is placed by a fixed character width past the left padding: the style's
			// CharWidth, or 7 without a style. Unity measures the real glyphs instead. For
			// example, with no style and x = 30, the cursor is round(30 / 7) = 4.
			float cw = style == null ? 7f : style.CharWidth, x = cursorPosition.x - position.x - (style == null ? 0 : style.padding.left);
			cursor = x >= text.Length * cw ? text.Length : Math.Max(0, (int)Math.Round(x / cw));
		}
	}

	public static partial class GUI
	{
		static GUISkin s_skin, s_default;
		static Matrix4x4 s_matrix = Matrix4x4.identity;
		static string s_nextName;
		static readonly Dictionary<string, int> s_nameToId = new Dictionary<string, int>();
		static readonly Dictionary<int, string> s_idToName = new Dictionary<int, string>();
		static readonly Event s_idle = new Event { type = EventType.Layout };
		internal static List<string> recorded; // set during Repaint

		public static GUISkin skin { get { return s_skin ?? (s_skin = s_default ?? (s_default = new GUISkin())); } set { s_skin = value; } }
		public static Matrix4x4 matrix { get { return s_matrix; } set { s_matrix = value; } }
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static int depth { get; set; }
		public static string tooltip { get; set; } = "";

		internal static void ResetPass()
		{
			s_skin = null; s_matrix = Matrix4x4.identity; color = backgroundColor = Color.white; enabled = true; tooltip = ""; s_nextName = null;
			GUIUtility.ResetPass();
		}

		static Event Ev { get { return Event.current ?? s_idle; } }
		static bool Contains(Rect r) { return r.Contains(Ev.mousePosition); }
		static bool Hit(Rect r) { return enabled && Contains(r); }
		static GUIContent C(string text) { return new GUIContent(text); }

		static int NewId()
		{
			int id = ++GUIUtility.lastId, old;
			string oldName;
			if (s_nextName != null)
			{
				if (s_nameToId.TryGetValue(s_nextName, out old)) s_idToName.Remove(old);
				if (s_idToName.TryGetValue(id, out oldName)) s_nameToId.Remove(oldName);
				s_nameToId[s_nextName] = id; s_idToName[id] = s_nextName; s_nextName = null;
			}
			return id;
		}
		public static void SetNextControlName(string name) { s_nextName = name; }
		public static void FocusControl(string name) { int id; GUIUtility.keyboardControl = name != null && s_nameToId.TryGetValue(name, out id) ? id : 0; }
		public static string GetNameOfFocusedControl() { string n; return s_idToName.TryGetValue(GUIUtility.keyboardControl, out n) ? n : ""; }

		static void Record(string kind, Rect r, GUIContent c, string flags)
		{
			if (c != null && !string.IsNullOrEmpty(c.tooltip) && Contains(r)) tooltip = c.tooltip;
			if (recorded == null || !GUIUtility.Visible(r)) return;
			Rect s = GUIUtility.ToScreen(r);
			string line = string.Format(CultureInfo.InvariantCulture, "{0} {1:0.##},{2:0.##},{3:0.##},{4:0.##} \"{5}\"", kind, s.x, s.y, s.width, s.height, c == null || c.text == null ? "" : c.text.Replace("\n", "\\n"));
			if (c != null && c.image != null) line += " image=" + c.image.name;
			recorded.Add(line + flags + (enabled ? "" : " disabled"));
		}

		// press inside, release: true on MouseUp inside the rect where it was pressed
		static bool Press(int id, Rect r)
		{
			Event e = Ev;
			if (e.type == EventType.MouseDown && Hit(r)) { GUIUtility.hotControl = id; e.Use(); }
			else if (e.type == EventType.MouseUp && GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; e.Use(); return Contains(r); }
			return false;
		}

		public static void Label(Rect position, string text) { Label(position, C(text), skin.label); }
		public static void Label(Rect position, Texture image) { Label(position, new GUIContent(image), skin.label); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, C(text), style); }
		/// <summary>
		/// The style is ignored, while Unity draws the label with it.
		/// </summary>
		public static void Label(Rect position, GUIContent content, GUIStyle style) { Record("Label", position, content, ""); }
		public static void Box(Rect position, string text) { Box(position, C(text), skin.box); }
		public static void Box(Rect position, string text, GUIStyle style) { Box(position, C(text), style); }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { Record("Box", position, content, ""); }
		public static void DrawTexture(Rect position, Texture image) { DrawTexture(position, image, ScaleMode.StretchToFill, true, 0f); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { DrawTexture(position, image, scaleMode, true, 0f); }
		/// <summary>
		/// Scale mode, alpha blending and aspect are ignored, while Unity uses them to draw the
		/// texture.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { Record("Texture", position, new GUIContent(image), ""); }

		public static bool Button(Rect position, string text) { return Button(position, C(text), skin.button); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, C(text), style); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { bool r = Press(NewId(), position); Record("Button", position, content, ""); return r; }
		public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return Toggle(position, value, C(text), style); }
		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
		{
			if (Press(NewId(), position)) value = !value;
			Record("Toggle", position, content, value ? " on" : " off");
			return value;
		}

		public static int SelectionGrid(Rect position, int selected, GUIContent[] contents, int xCount, GUIStyle style)
		{
			int id = NewId(), n = contents == null ? 0 : contents.Length, hit = -1;
			if (n == 0) return selected;
			xCount = Math.Max(1, xCount);
			int rows = (n + xCount - 1) / xCount;
			float hs = Math.Max(style.margin.left, style.margin.right), vs = Math.Max(style.margin.top, style.margin.bottom);
			float w = (position.width - (xCount - 1) * hs) / xCount, h = (position.height - (rows - 1) * vs) / rows;
			Rect[] cells = new Rect[n];
			for (int i = 0; i < n; i++)
			{
				cells[i] = new Rect(position.x + (i % xCount) * (w + hs), position.y + (i / xCount) * (h + vs), w, h);
				if (Contains(cells[i])) hit = i;
			}
			Event e = Ev;
			if (e.type == EventType.MouseDown && enabled && hit >= 0) { GUIUtility.hotControl = id; e.Use(); }
			else if (e.type == EventType.MouseUp && GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; e.Use(); if (hit >= 0) selected = hit; }
			for (int i = 0; i < n; i++) Record("SelectionGrid", cells[i], contents[i], i == selected ? " selected" : "");
			return selected;
		}

		public static string TextField(Rect position, string text) { return Edit("TextField", position, text, -1, skin.textField, false, '\0'); }
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return Edit("TextField", position, text, maxLength, style, false, '\0'); }
		public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style) { return Edit("PasswordField", position, password, maxLength, style, false, maskChar); }
		public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) { return Edit("TextArea", position, text, maxLength, style, true, '\0'); }

		static TextEditor Editor(int id, Rect r, GUIStyle style, string text)
		{
			TextEditor ed = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), id);
			ed.position = r; ed.style = style; ed.text = text;
			return ed;
		}
		// focus by a click; while focused, KeyDown events edit the text at the cursor
		static string Edit(string kind, Rect r, string text, int maxLength, GUIStyle style, bool multiline, char mask)
		{
			int id = NewId();
			if (text == null) text = "";
			if (maxLength >= 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
			Event e = Ev;
			if (e.type == EventType.MouseDown && Hit(r))
			{
				GUIUtility.keyboardControl = id;
				Editor(id, r, style, text).MoveCursorToPosition(e.mousePosition);
				e.Use();
			}
			else if (e.type == EventType.KeyDown && GUIUtility.keyboardControl == id && enabled)
			{
				TextEditor ed = Editor(id, r, style, text);
				int c = Mathf.Clamp(ed.cursor, 0, text.Length);
				bool used = true;
				// Only these keys and printable characters are handled, while Unity's editor also
				// handles selection, clipboard shortcuts and up/down movement.
				switch (e.keyCode)
				{
					case KeyCode.Backspace: if (c > 0) text = text.Remove(--c, 1); break;
					case KeyCode.Delete: if (c < text.Length) text = text.Remove(c, 1); break;
					case KeyCode.LeftArrow: c = Math.Max(0, c - 1); break;
					case KeyCode.RightArrow: c = Math.Min(text.Length, c + 1); break;
					case KeyCode.Home: c = 0; break;
					case KeyCode.End: c = text.Length; break;
					default:
						char ch = e.character;
						used = ch >= ' ' && ch != (char)127 || ch == '\n' && multiline;
						if (used && (maxLength < 0 || text.Length < maxLength)) text = text.Insert(c++, ch.ToString());
						break;
				}
				ed.cursor = c; ed.text = text;
				if (used) e.Use();
			}
			Record(kind, r, C(mask != '\0' ? new string(mask, text.Length) : text), GUIUtility.keyboardControl == id ? " focused" : "");
			return text;
		}

		// sliders (size 0) and scrollbars: a press or drag maps the mouse position to a value
		static float Drag(string kind, Rect r, float value, float size, float a, float b, bool horizontal)
		{
			int id = NewId();
			Event e = Ev;
			bool set = false;
			if (e.type == EventType.MouseDown && Hit(r)) { GUIUtility.hotControl = id; set = true; }
			else if (e.type == EventType.MouseDrag && GUIUtility.hotControl == id) set = true;
			else if (e.type == EventType.MouseUp && GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; e.Use(); }
			if (set)
			{
				Vector2 m = GUIUtility.ScreenToGUIPoint(e.screenMouse); // unclipped: a held drag follows the mouse outside the group
				float t = Mathf.Clamp01(horizontal ? (m.x - r.x) / r.width : (m.y - r.y) / r.height);
				value = a + t * (b - a) - size * 0.5f * Math.Sign(b - a);
				e.Use();
			}
			float lo = Mathf.Min(a, b), hi = Mathf.Max(lo, Mathf.Max(a, b) - size);
			value = Mathf.Clamp(value, lo, hi);
			Record(kind, r, C(value.ToString("0.###", CultureInfo.InvariantCulture)), "");
			return value;
		}
		/// <summary>
		/// The slider and thumb styles are ignored, so the thumb takes no width from the range,
		/// unlike Unity, which sizes the thumb from its style.
		/// </summary>
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) { return Drag("HorizontalSlider", position, value, 0f, leftValue, rightValue, true); }
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue, GUIStyle slider, GUIStyle thumb) { return Drag("VerticalSlider", position, value, 0f, topValue, bottomValue, false); }
		public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue, GUIStyle style) { return Drag("HorizontalScrollbar", position, value, size, leftValue, rightValue, true); }
		public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue, GUIStyle style) { return Drag("VerticalScrollbar", position, value, size, topValue, bottomValue, false); }

		public static void BeginGroup(Rect position) { GUIUtility.PushClip(position, Vector2.zero); }
		public static void BeginGroup(Rect position, Texture image) { Record("Group", position, new GUIContent(image), ""); GUIUtility.PushClip(position, Vector2.zero); }
		public static void EndGroup() { GUIUtility.PopClip(); }
	}
}
