// Stand-in for the game engine (UnityEngine): finding and calling script message methods (Awake, Update, SendMessage...) by reflection
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static MethodInfo Find(Type type, string name)
		{
			lock (s_cache)
			{
				Dictionary<string, MethodInfo> byName;
				if (!s_cache.TryGetValue(type, out byName)) s_cache[type] = byName = new Dictionary<string, MethodInfo>();
				MethodInfo m;
				if (byName.TryGetValue(name, out m)) return m;
				for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
					foreach (var mi in t.GetMethods(Flags))
						if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition && (m == null || mi.GetParameters().Length == 0)) m = mi;
				byName[name] = m;
				return m;
			}
		}
		internal static bool Has(Type type, string name) { return Find(type, name) != null; }
		internal static void Call(Component c, string name) { Invoke(c, name, null, false, true); }

		internal static object Invoke(object target, string name, object arg, bool hasArg, bool startCoroutine)
		{
			var m = Find(target.GetType(), name);
			if (m == null) return null;
			var ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				var pt = ps[0].ParameterType;
				if (arg == null && pt.IsValueType) arg = Activator.CreateInstance(pt);
				else if (arg != null && !pt.IsInstanceOfType(arg) && arg is IConvertible && typeof(IConvertible).IsAssignableFrom(pt))
					try { arg = Convert.ChangeType(arg, pt); } catch (Exception) { }
				args = new[] { arg };
			}
			object r = null;
			try { r = m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (ArgumentException e) { Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + ": " + e.Message); }
			var mb = target as MonoBehaviour;
			if (startCoroutine && r is IEnumerator && mb != null) { StandIn.Scheduler.Start(mb, (IEnumerator)r, name); return null; }
			return r;
		}
	}
}
