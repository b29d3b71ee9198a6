// Stand-in for the game engine (UnityEngine): physics kept plain: colliders keep their bounds, casts test those bounds, bodies keep their state
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class PhysicMaterial : Object
	{
	}

	public partial class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public PhysicMaterial material;
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.one); } }
		public Bounds bounds { get { return Geometry.WorldBounds(transform, LocalBounds); } }
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			return Physics.Test(this, ray, distance, ref hitInfo);
		}
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
	}

	public partial class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		internal override Bounds LocalBounds { get { return new Bounds(center, Vector3.one * (2f * radius)); } }
	}

	public partial class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;
		internal override Bounds LocalBounds
		{
			get { var s = Vector3.one * (2f * radius); s[direction] = Mathf.Max(height, 2f * radius); return new Bounds(center, s); }
		}
	}

	public partial class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		internal override Bounds LocalBounds
		{
			get
			{
				var m = sharedMesh;
				if (m == null) { var mf = GetComponent<MeshFilter>(); m = mf != null ? mf.sharedMesh : null; }
				return m != null ? m.bounds : new Bounds(Vector3.zero, Vector3.zero);
			}
		}
	}

	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public partial class CharacterController : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public bool detectCollisions = true;
		public CollisionFlags collisionFlags { get; private set; }
		public bool isGrounded { get { return (collisionFlags & CollisionFlags.Below) != 0; } }
		public Vector3 velocity { get; private set; }
		internal override Bounds LocalBounds
		{
			get { return new Bounds(center, new Vector3(2f * radius, Mathf.Max(height, 2f * radius), 2f * radius)); }
		}

		// Moves the transform; a downward move stops on the top of the first solid collider below.
		public CollisionFlags Move(Vector3 motion)
		{
			var t = transform;
			Vector3 start = t.position;
			CollisionFlags flags = CollisionFlags.None;
			if (motion.y < 0f)
			{
				var b = bounds;
				var foot = new Vector3(b.center.x + motion.x, b.min.y + 0.01f, b.center.z + motion.z);
				RaycastHit hit;
				if (Physics.Cast(new Ray(foot, Vector3.down), -motion.y + 0.01f, Physics.DefaultRaycastLayers, this, out hit))
				{
					motion.y = -(hit.distance - 0.01f);
					flags |= CollisionFlags.Below;
				}
			}
			t.position = start + motion;
			collisionFlags = flags;
			velocity = Time.deltaTime > 0f ? (t.position - start) / Time.deltaTime : Vector3.zero;
			return flags;
		}
	}

	public partial class ControllerColliderHit
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126 }

	public partial class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public bool isKinematic;
		public bool useGravity = true;
		public bool detectCollisions = true;
		public bool freezeRotation;
		public RigidbodyConstraints constraints;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }

		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(float x, float y, float z, ForceMode mode) { AddForce(new Vector3(x, y, z), mode); }
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic) return;
			switch (mode)
			{
				case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
				case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				default: velocity += force; break;
			}
		}
		public void MovePosition(Vector3 position) { transform.position = position; }
	}

	public partial struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public partial class Collision
	{
		public Collider collider;
		public Vector3 impactForceSum;
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public static partial class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		// Every live, enabled collider on a layer of the mask.
		static IEnumerable<Collider> Candidates(int layerMask)
		{
			return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
		}

		// Ray against the collider's world bounds: the hit is where the ray enters the box.
		internal static bool Test(Collider c, Ray ray, float maxDistance, ref RaycastHit hit)
		{
			var b = c.bounds;
			float d;
			if (b.Contains(ray.origin) || !b.IntersectRay(ray, out d) || d > maxDistance) return false;
			hit.collider = c;
			hit.distance = d;
			hit.point = ray.GetPoint(d);
			hit.normal = BoxNormal(b, hit.point, -ray.direction);
			return true;
		}
		static Vector3 BoxNormal(Bounds b, Vector3 p, Vector3 fallback)
		{
			Vector3 local = p - b.center, e = b.extents;
			int axis = -1; float best = float.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				float gap = Mathf.Abs(e[i] - Mathf.Abs(local[i]));
				if (gap < best) { best = gap; axis = i; }
			}
			if (best > 1e-3f) return fallback.normalized;
			var n = Vector3.zero; n[axis] = local[axis] >= 0f ? 1f : -1f;
			return n;
		}

		// Casts hit triggers too (the engine's default), except for a character controller's move.
		internal static bool Cast(Ray ray, float maxDistance, int layerMask, Collider ignore, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			bool any = false;
			foreach (var c in Candidates(layerMask))
			{
				if (c == ignore || (ignore != null && c.isTrigger)) continue;
				var h = new RaycastHit();
				if (Test(c, ray, maxDistance, ref h) && (!any || h.distance < hitInfo.distance)) { hitInfo = h; any = true; }
			}
			return any;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Cast(ray, Mathf.Infinity, DefaultRaycastLayers, null, out hitInfo); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) { return Cast(ray, distance, layerMask, null, out hitInfo); }

		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			foreach (var c in Candidates(layerMask))
			{
				var h = new RaycastHit();
				if (Test(c, ray, distance, ref h)) hits.Add(h);
			}
			return hits.ToArray();
		}
	}
}
