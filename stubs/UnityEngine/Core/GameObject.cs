// Stand-in for the game engine (UnityEngine): GameObject (components, activation, tags, Find, messages)
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		Transform m_transform;
		bool m_activeSelf = true;
		string m_tag = "Untagged";
		internal bool m_dontDestroy;
		internal bool m_isAsset;
		/// <summary>
		/// Any int is kept as the layer here, while Unity accepts only layers 0 to 31 and logs an
		/// error for others.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_isAsset = StandIn.Player.BuildingPrefab;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (!m_isAsset) StandIn.Player.Register(this);
			m_transform.DoAwake();
			if (components != null) foreach (var t in components) AddComponent(t);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }
		/// <summary>
		/// Any string is stored as the tag here and null becomes "Untagged", while Unity throws for
		/// a tag that is not defined in the project.
		/// </summary>
		public string tag { get { return m_tag; } set { m_tag = value ?? "Untagged"; } }
		public bool CompareTag(string tag) { return m_tag == tag; }

		// Activation
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed || m_isAsset) return false;
				for (var t = m_transform; t != null; t = t.parent) if (!t.m_gameObject.m_activeSelf) return false;
				return true;
			}
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			m_activeSelf = value;
			RefreshActivation();
		}
		public void SetActiveRecursively(bool state)
		{
			foreach (var go in Subtree(true)) go.m_activeSelf = state;
			RefreshActivation();
		}
		internal void RefreshActivation()
		{
			foreach (var go in Subtree(true).ToList())
			{
				bool act = go.activeInHierarchy;
				foreach (var c in go.m_components.ToArray())
				{
					if (c.m_destroyed) continue;
					if (act && !c.m_awoken) c.DoAwake(); else c.RefreshLive();
				}
				if (!act) foreach (var c in go.m_components.ToArray()) (c as MonoBehaviour)?.StopAllCoroutines();
			}
		}
		internal IEnumerable<GameObject> Subtree(bool includeInactive)
		{
			if (!includeInactive && !m_activeSelf) yield break;
			yield return this;
			foreach (var ch in m_transform.m_children.ToArray())
				foreach (var g in ch.m_gameObject.Subtree(includeInactive)) yield return g;
		}

		// Components
		public Component AddComponent(Type componentType)
		{
			if (componentType == null) return null;
			if (componentType == typeof(Transform)) return m_transform;
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && req != componentType && GetComponent(req) == null) AddComponent(req);
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.m_gameObject = this;
			m_components.Add(c);
			if (!m_isAsset) StandIn.Player.Register(c);
			if (activeInHierarchy) c.DoAwake();
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className) { return AddComponent(TypeByName(className)); }

		static readonly Dictionary<string, Type> s_typeNames = new Dictionary<string, Type>();
		internal static Type TypeByName(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			Type t;
			lock (s_typeNames)
			{
				if (s_typeNames.TryGetValue(name, out t)) return t;
				foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
					t = types.FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x));
					if (t != null) break;
				}
				s_typeNames[name] = t;
			}
			return t;
		}

		public Component GetComponent(Type type)
		{
			if (type == null) return null;
			foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { return GetComponent(TypeByName(type)); }
		public Component[] GetComponents(Type type) { return m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() { return m_components.Where(c => !c.m_destroyed && c is T).Cast<T>().ToArray(); }

		public Component GetComponentInChildren(Type type)
		{
			foreach (var go in Subtree(false)) { var c = go.GetComponent(type); if (c != null) return c; }
			return null;
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return Subtree(includeInactive).SelectMany(go => go.GetComponents(type)).ToArray();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		/// <summary>
		/// Inactive parents are searched too in this stub, while Unity's GetComponentInParent
		/// returns components only from active GameObjects.
		/// </summary>
		public Component GetComponentInParent(Type type)
		{
			for (var t = m_transform; t != null; t = t.parent) { var c = t.m_gameObject.GetComponent(type); if (c != null) return c; }
			return null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		// Messages
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Send(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			for (var t = m_transform; t != null; t = t.parent) any |= t.m_gameObject.Send(methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool any = false;
			foreach (var go in Subtree(false).ToList()) any |= go.Send(methodName, parameter);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		bool Send(string methodName, object value)
		{
			if (!activeInHierarchy) return false;
			bool any = false;
			foreach (var c in m_components.ToArray())
				if (c is MonoBehaviour && !c.m_destroyed && Messages.Has(c.GetType(), methodName)) { any = true; Messages.Invoke(c, methodName, value, true, true); }
			return any;
		}

		// Finding
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			int slash = name.IndexOf('/', 1 < name.Length && name[0] == '/' ? 1 : 0);
			if (name.StartsWith("/")) name = name.Substring(1);
			if (slash < 0)
				return StandIn.Player.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
			slash = name.IndexOf('/');
			string rootName = name.Substring(0, slash), rest = name.Substring(slash + 1);
			foreach (var g in StandIn.Player.SceneObjects())
			{
				if (g.name != rootName) continue;
				var t = g.transform.Find(rest);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return StandIn.Player.SceneObjects().Where(g => g.m_tag == tag && g.activeInHierarchy).ToArray(); }

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			go.AddComponent("MeshFilter");
			go.AddComponent("MeshRenderer");
			go.GetComponent<MeshRenderer>().sharedMaterial = new Material(new Shader("Diffuse")) { name = "Default-Diffuse" };   // as the engine gives a primitive
			go.AddComponent(type == PrimitiveType.Sphere ? "SphereCollider" : type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? "CapsuleCollider" : type == PrimitiveType.Cube ? "BoxCollider" : "MeshCollider");
			return go;
		}

		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			Disable();
			// the children go last added first, as a scene's objects go last made first: a window opened under the HUD goes before the hidden ones it was copied from
			foreach (var ch in m_transform.m_children.ToArray().Reverse()) ch.m_gameObject.DestroyNow();
			foreach (var c in m_components.ToArray()) c.DestroyNow();
			m_transform.SetParentRaw(null);
			m_transform.m_destroyed = true;
			m_destroyed = true;
		}

		// As the engine does, the whole hierarchy is deactivated (OnDisable everywhere in it) before any of it is destroyed (OnDestroy).
		void Disable()
		{
			foreach (var c in m_components.ToArray()) if (c is Behaviour b && b.m_live) { b.m_live = false; if (b is MonoBehaviour) Messages.Call(b, "OnDisable"); }
			foreach (var ch in m_transform.m_children.ToArray()) ch.m_gameObject.Disable();
		}
	}

	public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }
}
