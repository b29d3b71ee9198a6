// Stand-in for the game engine (UnityEngine): GUIStyle, GUIStyleState, GUIContent, GUISkin, Font and the text enums; text is measured plainly (7 px a character, 16 px a line)
using System;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public partial class Font : Object
	{
		public Material material { get; set; }
	}

	[Serializable]
	public partial class GUIContent
	{
		public string text;
		public Texture image;
		public string tooltip;
		public static GUIContent none { get { return new GUIContent(""); } }
		public GUIContent() : this("", null, "") { }
		public GUIContent(string text) : this(text, null, "") { }
		public GUIContent(Texture image) : this("", image, "") { }
		public GUIContent(string text, Texture image) : this(text, image, "") { }
		public GUIContent(string text, string tooltip) : this(text, null, tooltip) { }
		public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
	}

	[Serializable]
	public partial class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	[Serializable]
	public partial class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
		public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
		public RectOffset border = new RectOffset(), margin = new RectOffset(), padding = new RectOffset(), overflow = new RectOffset();
		public Font font;
		public int fontSize;
		public TextAnchor alignment;
		public bool wordWrap;
		public ImagePosition imagePosition;
		public Vector2 contentOffset;
		public float fixedWidth, fixedHeight;
		public bool stretchWidth = true;

		public GUIStyle() { }
		internal GUIStyle(string name, int pad, int margin, TextAnchor alignment, bool wordWrap)
		{
			this.name = name; padding = new RectOffset(pad, pad, pad, pad); this.margin = new RectOffset(margin, margin, margin, margin);
			this.alignment = alignment; this.wordWrap = wordWrap;
		}

		/// <summary>
		/// This stub does not read glyph metrics from the font. Every character counts as 0.6 of
		/// fontSize, or 7 px when no size is set, and a line counts as 1.3 of fontSize, or 16 px.
		/// Unity measures text with the style's font, so sizes and wrap points differ from the
		/// engine.
		/// </summary>
		internal float CharWidth { get { return fontSize > 0 ? fontSize * 0.6f : 7f; } }
		public float lineHeight { get { return fontSize > 0 ? Mathf.Round(fontSize * 1.3f) : 16f; } }

		Vector2 Combine(GUIContent content, Vector2 text)
		{
			Texture img = content == null ? null : content.image;
			Vector2 i = img == null ? Vector2.zero : new Vector2(img.width, img.height);
			Vector2 s;
			switch (img == null ? ImagePosition.TextOnly : imagePosition)
			{
				case ImagePosition.ImageLeft: s = new Vector2(i.x + text.x, Mathf.Max(i.y, text.y)); break;
				case ImagePosition.ImageAbove: s = new Vector2(Mathf.Max(i.x, text.x), i.y + text.y); break;
				case ImagePosition.ImageOnly: s = i; break;
				default: s = text; break;
			}
			s.x += padding.horizontal; s.y += padding.vertical;
			if (fixedWidth > 0f) s.x = fixedWidth;
			if (fixedHeight > 0f) s.y = fixedHeight;
			return s;
		}

		static string Text(GUIContent content) { return content == null || content.text == null ? "" : content.text; }

		public Vector2 CalcSize(GUIContent content)
		{
			string[] lines = Text(content).Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Math.Max(longest, l.Length);
			return Combine(content, new Vector2(longest * CharWidth, lines.Length * lineHeight));
		}

		// lines of the text when wrapped at width (greedy, by words)
		internal int LineCount(string text, float width)
		{
			int max = Math.Max(1, (int)(width / CharWidth)), n = 0;
			foreach (string para in text.Split('\n'))
			{
				if (!wordWrap) { n++; continue; }
				int len = 0; n++;
				foreach (string w in para.Split(' '))
				{
					int wl = w.Length;
					if (len > 0 && len + 1 + wl > max) { n++; len = 0; }
					else if (len > 0) len++;
					while (wl > max) { n++; wl -= max; }
					len += wl;
				}
			}
			return n;
		}

		public float CalcHeight(GUIContent content, float width)
		{
			float w = width - padding.horizontal;
			if (content != null && content.image != null && imagePosition == ImagePosition.ImageLeft) w -= content.image.width;
			return Combine(content, new Vector2(0f, LineCount(Text(content), w) * lineHeight)).y;
		}

		public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
		{
			maxWidth = CalcSize(content).x;
			minWidth = maxWidth;
			if (wordWrap && fixedWidth <= 0f)
			{
				int longest = 0;
				foreach (string w in Text(content).Split(' ', '\n')) longest = Math.Max(longest, w.Length);
				minWidth = Math.Min(maxWidth, longest * CharWidth + padding.horizontal);
			}
		}
	}

	public sealed partial class GUISettings
	{
		public Color cursorColor = Color.white;
	}

	public sealed partial class GUISkin : Object
	{
		/// <summary>
		/// Each built-in style here has equal padding and margin on all sides, a fixed alignment
		/// and no background textures, unlike Unity's default skin, which loads its styles and
		/// backgrounds from the engine's built-in resources.
		/// </summary>
		public GUIStyle box = new GUIStyle("box", 4, 4, TextAnchor.UpperCenter, false);
		public GUIStyle button = new GUIStyle("button", 4, 4, TextAnchor.MiddleCenter, false);
		public GUIStyle label = new GUIStyle("label", 2, 4, TextAnchor.UpperLeft, true);
		public GUIStyle textField = new GUIStyle("textfield", 3, 4, TextAnchor.UpperLeft, false);
		public GUIStyle textArea = new GUIStyle("textarea", 3, 4, TextAnchor.UpperLeft, true);
		public GUIStyle toggle = new GUIStyle("toggle", 2, 4, TextAnchor.UpperLeft, false);
		public GUIStyle horizontalSlider = new GUIStyle("horizontalslider", 0, 4, TextAnchor.UpperLeft, false) { fixedHeight = 12f };
		public GUIStyle horizontalSliderThumb = new GUIStyle("horizontalsliderthumb", 0, 0, TextAnchor.UpperLeft, false) { fixedWidth = 10f, fixedHeight = 12f };
		public GUIStyle verticalSlider = new GUIStyle("verticalslider", 0, 4, TextAnchor.UpperLeft, false) { fixedWidth = 12f };
		public GUIStyle verticalSliderThumb = new GUIStyle("verticalsliderthumb", 0, 0, TextAnchor.UpperLeft, false) { fixedWidth = 12f, fixedHeight = 10f };
		public GUIStyle horizontalScrollbar = new GUIStyle("horizontalscrollbar", 0, 4, TextAnchor.UpperLeft, false) { fixedHeight = 15f };
		public GUIStyle verticalScrollbar = new GUIStyle("verticalscrollbar", 0, 4, TextAnchor.UpperLeft, false) { fixedWidth = 15f };
		public GUISettings settings = new GUISettings();
	}
}
