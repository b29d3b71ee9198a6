// Stand-in for the game engine (UnityEngine): GUILayout and GUILayoutOption, placing controls in order (vertical and horizontal groups, areas, scroll views) and drawing them through GUI
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class GUILayoutOption
	{
		internal enum Kind { MinWidth, MaxWidth, MinHeight, MaxHeight, ExpandWidth, ExpandHeight }
		internal readonly Kind kind;
		internal readonly float value;
		internal GUILayoutOption(Kind kind, float value) { this.kind = kind; this.value = value; }
	}

	public static partial class GUILayout
	{
		// x, y: origin; cx, cy: cursor; width, height: room (-1 unknown); w, h: used extent
		sealed class Group
		{
			public bool horizontal, area, scroll;
			public float x, y, cx, cy, width = -1f, height = -1f, w, h, natural, extra;
			public int index, expanding;
			public Rect view;
		}
		static readonly List<Group> s_stack = new List<Group>();
		// from the last Layout pass: horizontal group -> (natural width, expanding children); scroll view -> content size
		static readonly Dictionary<int, Vector2> s_measured = new Dictionary<int, Vector2>();
		static int s_count;

		internal static void ResetPass() { s_stack.Clear(); s_count = 0; s_stack.Add(new Group { width = Screen.width, height = Screen.height }); }
		static Group Top { get { if (s_stack.Count == 0) ResetPass(); return s_stack[s_stack.Count - 1]; } }
		static bool IsLayout { get { return Event.current != null && Event.current.type == EventType.Layout; } }
		static float RoomW(Group p) { return p.horizontal ? -1f : p.width; }
		static float RoomH(Group p) { return p.height < 0f ? -1f : p.horizontal ? p.height : Mathf.Max(0f, p.y + p.height - p.cy); }

		static void Place(Group g, float w, float h, RectOffset m)
		{
			if (g.horizontal) { g.cx += w + m.horizontal; g.w = g.cx - g.x; g.h = Mathf.Max(g.h, h + m.vertical); }
			else { g.cy += h + m.vertical; g.h = g.cy - g.y; g.w = Mathf.Max(g.w, w + m.horizontal); }
		}

		static Rect GetRect(GUIContent content, GUIStyle style, GUILayoutOption[] options)
		{
			Group g = Top;
			Vector2 size = style.CalcSize(content);
			float w = size.x, minW = 0f, maxW = float.MaxValue, minH = 0f, maxH = float.MaxValue;
			bool expand = style.stretchWidth && style.fixedWidth <= 0f, expandH = false;
			if (options != null)
				foreach (GUILayoutOption o in options)
				{
					if (o == null) continue;
					switch (o.kind)
					{
						case GUILayoutOption.Kind.MinWidth: minW = o.value; break;
						case GUILayoutOption.Kind.MaxWidth: maxW = o.value; break;
						case GUILayoutOption.Kind.MinHeight: minH = o.value; break;
						case GUILayoutOption.Kind.MaxHeight: maxH = o.value; break;
						case GUILayoutOption.Kind.ExpandWidth: expand = o.value != 0f; break;
						case GUILayoutOption.Kind.ExpandHeight: expandH = o.value != 0f; break;
					}
				}
			RectOffset m = style.margin;
			if (g.horizontal) { g.natural += w + m.horizontal; if (expand) { g.expanding++; w += g.extra; } }
			else if (expand && g.width >= 0f) w = g.width - m.horizontal;
			w = Mathf.Clamp(w, minW, Mathf.Max(minW, maxW));
			float h = style.fixedHeight > 0f ? style.fixedHeight : style.wordWrap ? style.CalcHeight(content, w) : size.y;
			if (expandH && RoomH(g) >= 0f) h = Mathf.Max(h, RoomH(g) - m.vertical);
			h = Mathf.Clamp(h, minH, Mathf.Max(minH, maxH));
			Rect r = new Rect(g.cx + m.left, g.cy + m.top, w, h);
			Place(g, w, h, m);
			return r;
		}

		static Group Push(bool horizontal)
		{
			Group p = Top, g = new Group { horizontal = horizontal, x = p.cx, y = p.cy, cx = p.cx, cy = p.cy, width = RoomW(p), height = RoomH(p), index = s_count++ };
			Vector2 m;
			if (horizontal && g.width >= 0f && !IsLayout && s_measured.TryGetValue(g.index, out m) && m.y > 0f) g.extra = Mathf.Max(0f, (g.width - m.x) / m.y);
			s_stack.Add(g);
			return g;
		}
		static Group Pop()
		{
			Group g = Top;
			if (s_stack.Count > 1) s_stack.RemoveAt(s_stack.Count - 1);
			if (IsLayout) s_measured[g.index] = g.horizontal ? new Vector2(g.natural, g.expanding) : new Vector2(g.w, g.h);
			return g;
		}
		static void End(bool horizontal)
		{
			if (Top.area || Top.scroll || s_stack.Count <= 1) return;
			Group g = Pop();
			Place(Top, g.w, g.h, s_zero);
			if (Top.horizontal) Top.natural += g.w;
		}
		static readonly RectOffset s_zero = new RectOffset();

		/// <summary>
		/// The options are ignored in this stub, so a vertical group is never sized by MinWidth,
		/// MaxHeight or ExpandWidth, unlike Unity, where GUILayout options given to BeginVertical
		/// size the group.
		/// </summary>
		public static void BeginVertical(params GUILayoutOption[] options) { Push(false); }
		public static void EndVertical() { End(false); }
		/// <summary>
		/// The options are ignored here as well, so a horizontal group always takes the room its
		/// parent gives it, unlike Unity, which applies the given GUILayout options to the group.
		/// </summary>
		public static void BeginHorizontal(params GUILayoutOption[] options) { Push(true); }
		public static void EndHorizontal() { End(true); }

		public static void BeginArea(Rect screenRect)
		{
			GUIUtility.PushClip(screenRect, Vector2.zero);
			s_stack.Add(new Group { area = true, width = screenRect.width, height = screenRect.height, index = s_count++ });
		}
		public static void EndArea()
		{
			while (s_stack.Count > 1) if (Pop().area) break;
			GUIUtility.PopClip();
		}

		/// <summary>
		/// In this stub alwaysShowHorizontal and the options are ignored, and only a vertical
		/// scrollbar is ever drawn; Unity also draws a horizontal scrollbar when the content is
		/// wider than the view or when one is asked for.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
		{
			Group p = Top;
			Vector2 content;
			s_measured.TryGetValue(s_count, out content);
			float w = RoomW(p), h = RoomH(p);
			if (w < 0f) w = content.x + 15f;
			if (h < 0f) h = content.y;
			Rect view = new Rect(p.cx, p.cy, w, h);
			bool bar = alwaysShowVertical || content.y > h;
			float inner = bar ? w - 15f : w;
			if (bar) scrollPosition.y = GUI.VerticalScrollbar(new Rect(view.xMax - 15f, view.y, 15f, h), scrollPosition.y, h, 0f, Mathf.Max(h, content.y), GUI.skin.verticalScrollbar);
			scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Mathf.Max(0f, content.y - h));
			scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Mathf.Max(0f, content.x - inner));
			GUIUtility.PushClip(new Rect(view.x, view.y, inner, h), scrollPosition);
			s_stack.Add(new Group { scroll = true, view = view, width = inner, index = s_count++ });
			return scrollPosition;
		}
		public static void EndScrollView()
		{
			if (!Top.scroll) return;
			Group g = Pop();
			GUIUtility.PopClip();
			Place(Top, g.view.width, g.view.height, s_zero);
			if (Top.horizontal) Top.natural += g.view.width;
		}

		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { Box(new GUIContent(text), style, options); }
		public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { GUI.Box(GetRect(content, style, options), content, style); }
		public static bool Button(string text, params GUILayoutOption[] options)
		{
			GUIContent c = new GUIContent(text);
			return GUI.Button(GetRect(c, GUI.skin.button, options), c, GUI.skin.button);
		}
		public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options)
		{
			Rect r = GetRect(new GUIContent(string.IsNullOrEmpty(text) ? " " : text), style, options);
			return GUI.TextField(r, text, maxLength, style);
		}

		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(GUILayoutOption.Kind.MinWidth, minWidth); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(GUILayoutOption.Kind.MaxWidth, maxWidth); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(GUILayoutOption.Kind.MinHeight, minHeight); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(GUILayoutOption.Kind.MaxHeight, maxHeight); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.Kind.ExpandWidth, expand ? 1f : 0f); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(GUILayoutOption.Kind.ExpandHeight, expand ? 1f : 0f); }
	}
}
