// Stand-in for the game engine (UnityEngine): textures as blank placeholders of the asked size (pixels kept, nothing drawn)
using System;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12 }

	public partial class Texture : Object
	{
		protected int m_width, m_height;
		public int width { get { return m_width; } }
		public int height { get { return m_height; } }
	}

	public partial class Texture2D : Texture
	{
		Color[] m_pixels;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_width = Math.Max(0, width); m_height = Math.Max(0, height);
			this.format = format;
			m_pixels = new Color[m_width * m_height];
		}

		internal override Object CloneAsset() { var c = (Texture2D)base.CloneAsset(); c.m_pixels = (Color[])m_pixels.Clone(); return c; }

		public Color GetPixel(int x, int y)
		{
			// Out-of-range coordinates are always clamped here, whereas Unity clamps or repeats
			// them by the texture's wrap mode.
			if (m_width == 0 || m_height == 0) return new Color(0, 0, 0, 0);
			x = Mathf.Clamp(x, 0, m_width - 1); y = Mathf.Clamp(y, 0, m_height - 1);
			return m_pixels[y * m_width + x];
		}
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
			m_pixels[y * m_width + x] = color;
		}
		public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }
		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length < m_pixels.Length) throw new ArgumentException("SetPixels: array is too small");
			Array.Copy(colors, m_pixels, m_pixels.Length);
		}
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("SetPixels: array is too small");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		/// <summary>
		/// Apply does nothing; SetPixel already writes into the kept pixels, so reads see changes
		/// without it.
		/// </summary>
		public void Apply() { }
		// Nothing is drawn, so the screen (or the active render texture) reads back blank.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, new Color(0, 0, 0, 0));
		}
	}

	public partial class RenderTexture : Texture
	{
		public int depth;
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth) { m_width = width; m_height = height; this.depth = depth; }
	}

	// A movie plays nothing: it keeps its audio track and its playing state.
	public partial class MovieTexture : Texture
	{
		public AudioClip audioClip;
		public float duration = -1f;
		bool m_playing;
		public void Play() { m_playing = true; }
		public void Stop() { m_playing = false; }
	}
}
