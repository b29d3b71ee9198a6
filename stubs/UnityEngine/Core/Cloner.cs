// Stand-in for the game engine (UnityEngine): Instantiate, copying a GameObject hierarchy and its serialized fields
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Vector3? pos, Quaternion? rot)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			var src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) { var copy = original.CloneAsset(); copy.name = original.name + "(Clone)"; return copy; }
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			bool building = StandIn.Player.BuildingPrefab;
			StandIn.Player.BuildingPrefab = true;
			GameObject root;
			try { root = CloneTree(src, map); }
			finally { StandIn.Player.BuildingPrefab = building; }
			foreach (var kv in new List<KeyValuePair<object, object>>(map))
				if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map, 0);
			root.name = src.name + "(Clone)";
			root.transform.localPosition = pos ?? src.transform.position;
			root.transform.localRotation = rot ?? src.transform.rotation;
			if (!building)
			{
				foreach (var go in root.Subtree(true))
				{
					go.m_isAsset = false;
					StandIn.Player.Register(go);
					foreach (var c in go.m_components) StandIn.Player.Register(c);
				}
				root.RefreshActivation();
			}
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name);
			go.tag = src.tag; go.layer = src.layer; go.hideFlags = src.hideFlags;
			if (!src.activeSelf) go.SetActive(false);
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (var c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_gameObject = go;
				if (c is Behaviour) ((Behaviour)n).enabled = ((Behaviour)c).enabled;
				go.m_components.Add(n);
				map[c] = n;
			}
			foreach (var ch in src.transform.m_children)
				CloneTree(ch.m_gameObject, map).transform.SetParentRaw(go.transform);
			return go;
		}

		static readonly object Skip = new object();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			for (var t = src.GetType(); t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(Flags))
				{
					if (!engine && (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsDefined(typeof(CompilerGeneratedAttribute), false))) continue;
					if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					var v = CloneValue(f.GetValue(src), f.FieldType, map, depth, engine);
					if (v != Skip) f.SetValue(dst, v);
				}
			}
		}

		static object CloneValue(object v, Type type, Dictionary<object, object> map, int depth, bool engine)
		{
			if (v == null) return null;
			object m;
			if (v is Object) return map.TryGetValue(v, out m) ? m : v;
			if (type.IsValueType || v is string) return v;
			if (depth > 7) return engine ? v : Skip;
			// This stub reuses one clone when a plain serializable object is reached twice, so
			// shared references stay shared; Unity's serializer copies such objects inline, giving
			// each field its own separate copy.
			if (map.TryGetValue(v, out m)) return m;
			var vt = v.GetType();
			if (vt.IsArray && vt.GetArrayRank() == 1)
			{
				var a = (Array)v;
				var e = vt.GetElementType();
				var r = Array.CreateInstance(e, a.Length);
				map[v] = r;
				for (int i = 0; i < a.Length; i++) { var x = CloneValue(a.GetValue(i), e, map, depth + 1, engine); if (x == Skip) return Skip; r.SetValue(x, i); }
				return r;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				var e = vt.GetGenericArguments()[0];
				var r = (IList)Activator.CreateInstance(vt);
				map[v] = r;
				foreach (var item in (IList)v) { var x = CloneValue(item, e, map, depth + 1, engine); if (x == Skip) return Skip; r.Add(x); }
				return r;
			}
			if (engine && vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				var ga = vt.GetGenericArguments();
				var r = (IDictionary)Activator.CreateInstance(vt);
				map[v] = r;
				foreach (DictionaryEntry kv in (IDictionary)v) r[CloneValue(kv.Key, ga[0], map, depth + 1, true)] = CloneValue(kv.Value, ga[1], map, depth + 1, true);
				return r;
			}
			bool engineClass = vt.Assembly == typeof(Object).Assembly;
			if (vt.IsClass && !typeof(Delegate).IsAssignableFrom(vt) && (engineClass || !engine && vt == type && (vt.Attributes & TypeAttributes.Serializable) != 0 && !vt.IsAbstract && !(vt.Namespace ?? "").StartsWith("System")))
			{
				var r = RuntimeHelpers.GetUninitializedObject(vt);
				if (!engineClass) try { r = Activator.CreateInstance(vt, true); } catch (MissingMethodException) { }
				map[v] = r;
				CopyFields(v, r, map, depth + 1);
				return r;
			}
			return engine ? v : Skip;
		}
	}
}
