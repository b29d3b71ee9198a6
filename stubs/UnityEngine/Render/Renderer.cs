// Stand-in for the game engine (UnityEngine): renderers, lights and projectors (state kept, nothing drawn)
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Renderer : Component
	{
		Material[] m_shared = new Material[0];
		bool m_instanced;
		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		/// <summary>
		/// Unity counts a renderer as visible only when some camera sees it; here it is enough that
		/// the renderer is enabled and its object is active in the hierarchy.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }

		public Material sharedMaterial
		{
			get { return m_shared.Length > 0 ? m_shared[0] : null; }
			set { if (m_shared.Length == 0) m_shared = new Material[1]; else m_shared = (Material[])m_shared.Clone(); m_shared[0] = value; }
		}
		public Material[] sharedMaterials { get { return (Material[])m_shared.Clone(); } set { m_shared = (Material[])(value ?? new Material[0]).Clone(); m_instanced = false; } }
		// The first read of material(s) gives this renderer its own copies, kept from then on.
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set { sharedMaterial = value; m_instanced = true; }
		}
		public Material[] materials
		{
			get { Instance(); return (Material[])m_shared.Clone(); }
			set { m_shared = (Material[])(value ?? new Material[0]).Clone(); m_instanced = true; }
		}
		void Instance()
		{
			if (m_instanced) return;
			m_instanced = true;
			m_shared = (Material[])m_shared.Clone();
			for (int i = 0; i < m_shared.Length; i++)
				if (m_shared[i] != null) { var m = (Material)m_shared[i].CloneAsset(); m.name = m_shared[i].name + " (Instance)"; m_shared[i] = m; }
		}

		internal virtual Bounds LocalBounds
		{
			get { var mf = GetComponent<MeshFilter>(); return mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero); }
		}
		public Bounds bounds { get { return Geometry.WorldBounds(transform, LocalBounds); } }
	}

	public partial class MeshRenderer : Renderer { }

	public partial class SkinnedMeshRenderer : Renderer
	{
		public Transform[] bones = new Transform[0];
		public Mesh sharedMesh;
		public bool updateWhenOffscreen;
		internal override Bounds LocalBounds { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero); } }
	}

	public partial class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[0];
		public void SetVertexCount(int count) { System.Array.Resize(ref m_positions, System.Math.Max(0, count)); }
		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
			m_positions[index] = position;
		}
	}

	public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

	public partial class Light : Behaviour
	{
		public Color color = new Color(1f, 1f, 1f, 1f);
		public float intensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
		public int cullingMask = -1;
		public LightRenderMode renderMode;
	}

	public partial class Projector : Behaviour
	{
		public float farClipPlane = 100f;
		public float orthographicSize = 10f;
	}

	internal static class Geometry
	{
		// World bounds enclosing a local box carried through the transform.
		internal static Bounds WorldBounds(Transform t, Bounds local)
		{
			if (t == null) return local;
			Vector3 c = local.center, e = local.extents;
			Vector3 min = Vector3.zero, max = Vector3.zero;
			for (int i = 0; i < 8; i++)
			{
				var p = t.TransformPoint(new Vector3(c.x + ((i & 1) != 0 ? e.x : -e.x), c.y + ((i & 2) != 0 ? e.y : -e.y), c.z + ((i & 4) != 0 ? e.z : -e.z)));
				if (i == 0) { min = max = p; } else { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}
}
