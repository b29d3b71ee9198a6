// Stand-in for the game engine (UnityEngine): gizmos and immediate-mode GL draw nothing; calls are accepted and checked for pairing
namespace UnityEngine
{
	public sealed partial class Gizmos
	{
		public static Color color = new Color(1f, 1f, 1f, 1f);
		/// <summary>
		/// These draw nothing here, unlike Unity, where gizmos draw in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public sealed partial class GL
	{
		public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1;
		static bool s_open;
		public static void LoadPixelMatrix() { }
		public static void Begin(int mode) { if (s_open) Debug.LogError("GL.Begin without GL.End"); s_open = true; }
		public static void End() { if (!s_open) Debug.LogError("GL.End without GL.Begin"); s_open = false; }
		public static void Color(Color c) { }
		public static void Vertex3(float x, float y, float z) { }
	}
}
