// Stand-in for the game engine (UnityEngine): materials, shaders and property blocks (properties kept, nothing drawn)
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Shader : Object
	{
		static readonly Dictionary<string, float> s_globalFloats = new Dictionary<string, float>();
		internal Shader(string name) { this.name = name; }
		public static void SetGlobalFloat(string propertyName, float value) { s_globalFloats[propertyName] = value; }
	}

	public partial class Material : Object
	{
		Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		Dictionary<string, float> m_floats = new Dictionary<string, float>();
		Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> m_scales = new Dictionary<string, Vector2>();
		public Shader shader;

		// The text form names the shader: Shader "Name" { ... }
		public Material(string contents)
		{
			// Unity compiles the shader text; this stub only takes the name between the first two
			// quotes, or the whole text when there are none.
			string n = contents ?? "";
			int a = n.IndexOf('"'), b = a >= 0 ? n.IndexOf('"', a + 1) : -1;
			shader = new Shader(b > a ? n.Substring(a + 1, b - a - 1) : n);
			name = shader.name;
		}
		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); }

		internal override Object CloneAsset() { var c = (Material)base.CloneAsset(); c.CopyPropertiesFromMaterial(this); return c; }

		public void CopyPropertiesFromMaterial(Material mat)
		{
			shader = mat.shader;
			m_colors = new Dictionary<string, Color>(mat.m_colors);
			m_floats = new Dictionary<string, float>(mat.m_floats);
			m_textures = new Dictionary<string, Texture>(mat.m_textures);
			m_offsets = new Dictionary<string, Vector2>(mat.m_offsets);
			m_scales = new Dictionary<string, Vector2>(mat.m_scales);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		public bool HasProperty(string propertyName)
		{
			// Unity answers by whether the shader declares the property. Here only a color, float
			// or texture set on this material counts, and offsets and scales do not count.
			return m_colors.ContainsKey(propertyName) || m_floats.ContainsKey(propertyName) || m_textures.ContainsKey(propertyName);
		}
		public Color GetColor(string propertyName) { Color c; return m_colors.TryGetValue(propertyName, out c) ? c : new Color(1f, 1f, 1f, 1f); }
		public void SetColor(string propertyName, Color color) { m_colors[propertyName] = color; }
		public float GetFloat(string propertyName) { float f; m_floats.TryGetValue(propertyName, out f); return f; }
		public void SetFloat(string propertyName, float value) { m_floats[propertyName] = value; }
		public Texture GetTexture(string propertyName) { Texture t; m_textures.TryGetValue(propertyName, out t); return t; }
		public void SetTexture(string propertyName, Texture texture) { m_textures[propertyName] = texture; }
		public Vector2 GetTextureOffset(string propertyName) { Vector2 v; m_offsets.TryGetValue(propertyName, out v); return v; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { m_offsets[propertyName] = offset; }
		public Vector2 GetTextureScale(string propertyName) { Vector2 v; return m_scales.TryGetValue(propertyName, out v) ? v : new Vector2(1f, 1f); }
		public void SetTextureScale(string propertyName, Vector2 scale) { m_scales[propertyName] = scale; }
		// Nothing is drawn: there is no pass to activate.
		public bool SetPass(int pass) { return true; }
	}

	public sealed partial class MaterialPropertyBlock
	{
		readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		public void AddColor(string name, Color value) { m_colors[name] = value; }
	}
}
