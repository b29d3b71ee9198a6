// Stand-in for the game engine (UnityEngine): physics kept plain: colliders keep their bounds, casts test those bounds, bodies fall and move by their velocity and are pushed out of solid colliders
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

		// Moves the transform; a downward move stops on the top of the first solid collider below,
		// and the controller's scripts get OnControllerColliderHit for it during the move.
		public CollisionFlags Move(Vector3 motion)
		{
			var t = transform;
			Vector3 start = t.position;
			CollisionFlags flags = CollisionFlags.None;
			RaycastHit hit = new RaycastHit();
			if (motion.y < 0f)
			{
				var b = bounds;
				var foot = new Vector3(b.center.x + motion.x, b.min.y + 0.01f, b.center.z + motion.z);
				if (Physics.Cast(new Ray(foot, Vector3.down), -motion.y + 0.01f, Physics.DefaultRaycastLayers, this, out hit))
				{
					motion.y = -(hit.distance - 0.01f);
					flags |= CollisionFlags.Below;
				}
			}
			t.position = start + motion;
			collisionFlags = flags;
			velocity = Time.deltaTime > 0f ? (t.position - start) / Time.deltaTime : Vector3.zero;
			if (hit.collider != null)
				gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit { collider = hit.collider, normal = hit.normal }, SendMessageOptions.DontRequireReceiver);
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

		// The contacts of the physics step, which the player runs after FixedUpdate: from the overlap of
		// world bounds, OnTriggerEnter/Stay/Exit between a trigger and a body (a character controller, or
		// a collider of a Rigidbody), OnCollisionEnter/Stay/Exit between two solid colliders of which one
		// has a non-kinematic Rigidbody. Colliders of one object or one Rigidbody never touch. A pair whose
		// collider is destroyed, disabled or deactivated is dropped without an exit, as the engine does.
		static readonly HashSet<(Collider A, Collider B, bool Trigger)> s_contacts = new HashSet<(Collider A, Collider B, bool Trigger)>();
		// The velocity a body hit a solid collider with (the collision's impactForceSum), by contact.
		static readonly Dictionary<(Collider A, Collider B, bool Trigger), Vector3> s_impacts = new Dictionary<(Collider A, Collider B, bool Trigger), Vector3>();
		const float Friction = 0.6f;   // the default material's dynamic friction

		internal static void Simulate()
		{
			// a non-kinematic Rigidbody falls with gravity and moves by its velocity over the step
			foreach (var body in Object.FindObjectsOfType<Rigidbody>())
			{
				if (body.isKinematic) continue;
				if (body.useGravity) body.velocity += gravity * Time.fixedDeltaTime;
				body.transform.position += body.velocity * Time.fixedDeltaTime;
			}
			var colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (c.attachedRigidbody == null || c.attachedRigidbody.detectCollisions)).ToArray();
			var bounds = colliders.ToDictionary(c => c, c => c.bounds);
			var touching = new HashSet<(Collider A, Collider B, bool Trigger)>();
			foreach (var a in colliders.Where(c => c is CharacterController || c.attachedRigidbody != null))
				foreach (var b in colliders)
				{
					if (a == b || a.gameObject == b.gameObject || (a.attachedRigidbody != null && a.attachedRigidbody == b.attachedRigidbody)) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && !Dynamic(a) && !Dynamic(b)) continue;
					if (!bounds[a].Intersects(bounds[b])) continue;
					touching.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b, trigger) : (b, a, trigger));
				}
			foreach (var c in s_contacts.Where(c => !touching.Contains(c)).ToArray())
			{
				s_contacts.Remove(c);
				if (c.A && c.B && c.A.enabled && c.B.enabled && c.A.gameObject.activeInHierarchy && c.B.gameObject.activeInHierarchy) Send(c, "Exit");
			}
			s_impacts.Clear();
			foreach (var c in touching) if (!c.Trigger) Resolve(c, !s_contacts.Contains(c));
			foreach (var c in touching) Send(c, s_contacts.Add(c) ? "Enter" : "Stay");
		}

		// A body that went into a solid collider without a moving body of its own is pushed back out along the
		// axis of least overlap; its velocity into the surface stops, and while it rests on it friction slows it.
		static void Resolve((Collider A, Collider B, bool Trigger) c, bool entering)
		{
			Collider moving = Dynamic(c.A) ? c.A : c.B, other = moving == c.A ? c.B : c.A;
			if (Dynamic(other)) return;
			Rigidbody body = moving.attachedRigidbody;
			Bounds m = moving.bounds, o = other.bounds;
			int axis = 0; float best = float.MaxValue, sign = 1f;
			for (int i = 0; i < 3; i++)
			{
				float up = o.max[i] - m.min[i], down = m.max[i] - o.min[i];
				if (Mathf.Min(up, down) < best) { best = Mathf.Min(up, down); axis = i; sign = up < down ? 1f : -1f; }
			}
			Vector3 n = Vector3.zero; n[axis] = sign;
			s_impacts[c] = body.velocity;
			body.transform.position += n * best;
			Vector3 v = body.velocity;
			float into = Vector3.Dot(v, n);
			if (into < 0f) v -= n * into;
			if (!entering)
			{
				Vector3 along = v - n * Vector3.Dot(v, n);
				float slow = Friction * gravity.magnitude * Time.fixedDeltaTime;
				v -= along.magnitude > slow ? along.normalized * slow : along;
			}
			body.velocity = v;
		}
		static bool Dynamic(Collider c) { return c.attachedRigidbody != null && !c.attachedRigidbody.isKinematic; }

		// Each side's scripts get the other collider (a trigger message) or a Collision naming it: on the
		// collider's object, or on its Rigidbody's object, and on both for a trigger of a child of a Rigidbody.
		static void Send((Collider A, Collider B, bool Trigger) c, string phase)
		{
			foreach (var side in new[] { new[] { c.A, c.B }, new[] { c.B, c.A } })
			{
				Collider self = side[0], other = side[1];
				Vector3 impact;
				s_impacts.TryGetValue(c, out impact);
				object arg = c.Trigger ? (object)other : new Collision { collider = other, impactForceSum = impact };
				string message = (c.Trigger ? "OnTrigger" : "OnCollision") + phase;
				Rigidbody body = self.attachedRigidbody;
				if (body == null || (c.Trigger && self.isTrigger && body.gameObject != self.gameObject)) self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
				if (body != null) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			}
		}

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
