// Stand-in for the game engine (UnityEngine): meshes (vertex data kept, bounds computed) and mesh filters
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		Vector4[] m_tangents = new Vector4[0];
		Color[] m_colors = new Color[0];
		Vector2[] m_uv = new Vector2[0], m_uv1 = new Vector2[0];
		List<int[]> m_triangles = new List<int[]> { new int[0] };
		List<int[]> m_strips = new List<int[]> { null };
		Bounds m_bounds;

		internal override Object CloneAsset()
		{
			var c = (Mesh)base.CloneAsset();
			c.m_triangles = new List<int[]>(m_triangles); c.m_strips = new List<int[]>(m_strips);
			return c;
		}

		// Arrays are copies both ways, as the engine hands them out.
		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
		public Vector3[] normals { get { return (Vector3[])m_normals.Clone(); } set { m_normals = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
		public Vector4[] tangents { get { return (Vector4[])m_tangents.Clone(); } set { m_tangents = (Vector4[])(value ?? new Vector4[0]).Clone(); } }
		public Color[] colors { get { return (Color[])m_colors.Clone(); } set { m_colors = (Color[])(value ?? new Color[0]).Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
		public Vector2[] uv1 { get { return (Vector2[])m_uv1.Clone(); } set { m_uv1 = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
		public int vertexCount { get { return m_vertices.Length; } }
		public int subMeshCount { get { return m_triangles.Count; } }
		public Bounds bounds { get { return m_bounds; } set { m_bounds = value; } }

		public int[] triangles
		{
			get { var all = new List<int>(); for (int i = 0; i < m_triangles.Count; i++) all.AddRange(GetTriangles(i)); return all.ToArray(); }
			// Unity reports indices that point past the vertex count; this stub stores them
			// unchecked.
			set { m_triangles = new List<int[]> { (int[])(value ?? new int[0]).Clone() }; m_strips = new List<int[]> { null }; RecalculateBounds(); }
		}
		public int[] GetTriangles(int submesh) { return (int[])m_triangles[submesh].Clone(); }
		// Only a sub-mesh set as a strip has one; the others answer an empty strip.
		public int[] GetTriangleStrip(int submesh) { return m_strips[submesh] != null ? (int[])m_strips[submesh].Clone() : new int[0]; }
		public void SetTriangleStrip(int[] triangles, int submesh)
		{
			while (m_triangles.Count <= submesh) { m_triangles.Add(new int[0]); m_strips.Add(null); }
			m_strips[submesh] = (int[])triangles.Clone();
			var list = new List<int>();
			for (int i = 0; i + 2 < triangles.Length; i++)
			{
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				if (a == b || b == c || a == c) continue;
				if ((i & 1) == 0) list.AddRange(new[] { a, b, c }); else list.AddRange(new[] { b, a, c });
			}
			m_triangles[submesh] = list.ToArray();
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0) { m_bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = m_vertices[0], max = m_vertices[0];
			foreach (var v in m_vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			m_bounds = new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public partial class MeshFilter : Component
	{
		Mesh m_sharedMesh, m_instance;
		public Mesh sharedMesh { get { return m_sharedMesh; } set { m_sharedMesh = value; m_instance = null; } }
		// The first read gives this filter its own copy of the shared mesh.
		public Mesh mesh
		{
			get
			{
				if (m_instance == null && m_sharedMesh != null) { m_instance = (Mesh)m_sharedMesh.CloneAsset(); m_instance.name = m_sharedMesh.name + " Instance"; m_sharedMesh = m_instance; }
				return m_sharedMesh;
			}
			set { m_sharedMesh = m_instance = value; }
		}
	}

	public static partial class StaticBatchingUtility
	{
		// Batching only changes how meshes are drawn, and nothing is drawn.
		public static void Combine(GameObject staticBatchRoot) { }
	}
}
