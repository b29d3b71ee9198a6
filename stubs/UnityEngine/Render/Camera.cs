// Stand-in for the game engine (UnityEngine): cameras (real screen/viewport/world conversions, nothing drawn), frustum tests, render settings
using System.Linq;

namespace UnityEngine
{
	public partial class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;

		public float fov { get { return fieldOfView; } set { fieldOfView = value; } }

		// The first enabled camera tagged MainCamera.
		public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }
		public static Camera[] allCameras { get { return FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray(); } }

		float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public Rect pixelRect
		{
			get
			{
				float w = TargetWidth, h = TargetHeight;
				float x0 = Mathf.Clamp01(rect.xMin) * w, y0 = Mathf.Clamp01(rect.yMin) * h, x1 = Mathf.Clamp01(rect.xMax) * w, y1 = Mathf.Clamp01(rect.yMax) * h;
				return new Rect(x0, y0, x1 - x0, y1 - y0);
			}
		}
		public float aspect { get { var r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }

		// Nothing is drawn.
		public void Render() { }
		/// <summary>
		/// RenderDontRestore is as empty as Render.
		/// </summary>
		public void RenderDontRestore() { }

		// Half extents of the view at distance z along the camera's forward axis.
		Vector2 HalfSize(float z)
		{
			float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}
		Vector3 CamPos { get { return transform.position; } }
		Quaternion CamRot { get { return transform.rotation; } }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var local = Quaternion.Inverse(CamRot) * (position - CamPos);
			float z = local.z;
			var half = HalfSize(orthographic ? 1f : z);
			if (half.x == 0f || half.y == 0f) return new Vector3(0.5f, 0.5f, z);
			return new Vector3(local.x / half.x * 0.5f + 0.5f, local.y / half.y * 0.5f + 0.5f, z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			var half = HalfSize(position.z);
			var local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
			return CamPos + CamRot * local;
		}
		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			var r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			var r = pixelRect;
			return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
		public Ray ViewportPointToRay(Vector3 position)
		{
			var from = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic) return new Ray(from, CamRot * Vector3.forward);
			return new Ray(from, from - CamPos);
		}
		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

		// Inward-facing planes: left, right, bottom, top, near, far.
		internal Plane[] FrustumPlanes()
		{
			Vector3 Corner(float x, float y, float z) { return ViewportToWorldPoint(new Vector3(x, y, z)); }
			float n = nearClipPlane, f = farClipPlane;
			Vector3 nbl = Corner(0, 0, n), nbr = Corner(1, 0, n), ntl = Corner(0, 1, n), ntr = Corner(1, 1, n);
			Vector3 fbl = Corner(0, 0, f), fbr = Corner(1, 0, f), ftl = Corner(0, 1, f), ftr = Corner(1, 1, f);
			Vector3 fwd = CamRot * Vector3.forward, inside = (nbl + ntr + fbl + ftr) * 0.25f;
			var planes = new[]
			{
				new Plane(nbl, fbl, ftl), new Plane(nbr, ntr, ftr), new Plane(nbl, nbr, fbr), new Plane(ntl, ftl, ftr),
				new Plane(fwd, nbl), new Plane(-fwd, fbl)
			};
			for (int i = 0; i < 4; i++) if (planes[i].GetDistanceToPoint(inside) < 0f) planes[i] = new Plane(-planes[i].normal, -planes[i].distance);
			return planes;
		}
	}

	public static partial class GeometryUtility
	{
		public static Plane[] CalculateFrustumPlanes(Camera camera) { return camera.FrustumPlanes(); }
		// False only when the box lies wholly behind one of the planes.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (var p in planes)
			{
				var n = p.normal;
				var far = new Vector3(n.x >= 0 ? bounds.max.x : bounds.min.x, n.y >= 0 ? bounds.max.y : bounds.min.y, n.z >= 0 ? bounds.max.z : bounds.min.z);
				if (p.GetDistanceToPoint(far) < 0f) return false;
			}
			return true;
		}
	}

	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

	public sealed partial class RenderSettings : Object
	{
		public static bool fog;
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity = 0.01f;
		public static float fogStartDistance;
		public static float fogEndDistance = 300f;
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	// The six levels of the stock quality list: Fastest, Fast, Simple, Good, Beautiful, Fantastic.
	public sealed partial class QualitySettings : Object
	{
		/// <summary>
		/// The level starts fixed at 3, whereas Unity starts from the project's quality settings.
		/// SetQualityLevel clamps to the six stock levels, not to the list a project defines.
		/// </summary>
		static int s_level = 3;
		public static int GetQualityLevel() { return s_level; }
		public static void SetQualityLevel(int index) { s_level = Mathf.Clamp(index, 0, 5); }
	}
}
