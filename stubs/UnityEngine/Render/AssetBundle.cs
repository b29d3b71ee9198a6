// Stand-in for the game engine (UnityEngine): asset bundles hold the objects put in them; the licensed cache stays locked
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public sealed partial class AssetBundle : Object
	{
		internal List<Object> m_assets = new List<Object>();
		internal Object m_main;
		public Object mainAsset { get { return m_main; } }

		public Object Load(string name, Type type)
		{
			foreach (var o in m_assets) if (o != null && o.name == name && type.IsInstanceOfType(o)) return o;
			return null;
		}
		public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest { asset = Load(name, type) }; }
		// Forgets its objects; those already handed out stay alive.
		public void Unload(bool unloadAllLoadedObjects) { m_assets.Clear(); m_main = null; }
	}

	public sealed partial class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	// The engine's download cache needs a paid licence, checked by Authorize. The stand-in holds no
	// licence: Authorize refuses, so caching stays off and holds nothing.
	public sealed partial class Caching
	{
		public static bool enabled { get { return false; } }
		public static long spaceFree { get { return 0; } }
		public static long spaceOccupied { get { return 0; } }
		public static bool Authorize(string name, string domain, long size, string signature) { return false; }
		public static bool Authorize(string name, string domain, long size, int expiration, string signature) { return false; }
		public static bool CleanCache() { return false; }
	}
}

namespace UnityEngine.StandIn
{
	public static partial class AssetBundles
	{
		// A bundle built from objects: the first is its main asset.
		public static AssetBundle Create(params Object[] assets)
		{
			var b = new AssetBundle();
			foreach (var o in assets) if (o != null) b.m_assets.Add(o);
			b.m_main = b.m_assets.Count > 0 ? b.m_assets[0] : null;
			return b;
		}
		// A bundle file is a plain list: one Resources path a line, the first line the main asset.
		// WWW.assetBundle makes its bundle with this.
		public static AssetBundle FromBytes(string url, byte[] bytes)
		{
			var found = new List<Object>();
			foreach (var line in Encoding.UTF8.GetString(bytes ?? new byte[0]).Split('\n'))
			{
				var path = line.Trim();
				if (path.Length == 0 || path.StartsWith("#")) continue;
				var o = Resources.Load(path);
				if (o == null) { Debug.LogError("Asset bundle " + url + ": no resource " + path); return null; }
				found.Add(o);
			}
			if (found.Count == 0) { Debug.LogError("Asset bundle " + url + " is empty or not a bundle list"); return null; }
			var b = Create(found.ToArray());
			b.name = url;
			return b;
		}
	}
}
