// Stand-in for the game engine (UnityEngine): older engine names the game still calls (memory profiler, asset-inclusive object search, box extents, controller hit normal)
using System;

namespace UnityEngine
{
	public static class Profiler
	{
		// Bytes held by the managed heap.
		public static uint usedHeapSize { get { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); } }
	}

	public partial class Object
	{
		// The stand-in keeps no assets apart from live objects, so this is the live search.
		public static Object[] FindObjectsOfTypeIncludingAssets(Type type) { return FindObjectsOfType(type); }
	}

	public partial class BoxCollider
	{
		public Vector3 extents { get { return size * 0.5f; } }
	}

	public partial class ControllerColliderHit
	{
		public Vector3 normal { get; internal set; }
	}
}
