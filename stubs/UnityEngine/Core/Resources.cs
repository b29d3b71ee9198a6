// Stand-in for the game engine (UnityEngine): Resources (assets registered by the host or files in the run folder's "Resources") and TextAsset
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public partial class TextAsset : Object
	{
		byte[] m_bytes;
		internal TextAsset(string name, byte[] bytes) { this.name = name; m_bytes = bytes; }
		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
		public byte[] bytes { get { return m_bytes; } }
		public override string ToString() { return text; }
	}

	public sealed partial class Resources
	{
		internal static readonly Dictionary<string, Object> s_registered = new Dictionary<string, Object>();
		static readonly string[] s_textExtensions = { ".txt", ".xml", ".json", ".bytes", ".html", ".htm", ".csv", ".yaml" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o;
			if (s_registered.TryGetValue(path, out o) && o && systemTypeInstance.IsInstanceOfType(o)) return o;
			// Only text assets are read from disk here, while Unity loads any asset type from
			// Resources.
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			string basePath = Path.Combine(StandIn.Player.RunFolder, "Resources", path);
			foreach (var ext in s_textExtensions)
				if (File.Exists(basePath + ext))
				{
					var t = new TextAsset(Path.GetFileName(path), File.ReadAllBytes(basePath + ext));
					s_registered[path] = t;
					return t;
				}
			return null;
		}
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		/// <summary>
		/// Unloads nothing, unlike Unity.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}
}
