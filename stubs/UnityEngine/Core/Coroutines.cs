// Stand-in for the game engine (UnityEngine): coroutines, yield instructions and Invoke timers
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class YieldInstruction { }
	public sealed partial class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
	public sealed partial class WaitForFixedUpdate : YieldInstruction { }
	public sealed partial class WaitForEndOfFrame : YieldInstruction { }

	public sealed partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_method;
		internal bool m_done;
		internal StandIn.Scheduler.Wait m_wait;
		internal float m_until;
		internal int m_frame;
		internal object m_waitOn;
		internal readonly List<Coroutine> m_waiters = new List<Coroutine>();
		internal void Stop() { m_done = true; StandIn.Scheduler.s_routines.Remove(this); }
	}
}

namespace UnityEngine.StandIn
{
	internal static class Scheduler
	{
		internal enum Wait { Frame, Fixed, EndOfFrame, Child, Until }
		internal static readonly List<Coroutine> s_routines = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if (owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { m_owner = owner, m_routine = routine, m_method = method };
			s_routines.Add(c);
			Resume(c);
			return c;
		}

		static void Resume(Coroutine c)
		{
			if (c.m_done) return;
			if (!c.m_owner) { c.Stop(); return; }
			bool more;
			try { more = c.m_routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (c.m_done) return;
			if (!more) { Finish(c); return; }
			var y = c.m_routine.Current;
			c.m_wait = Wait.Frame; c.m_frame = Time.frameCount + 1; c.m_until = 0f; c.m_waitOn = null;
			if (y is WaitForSeconds) c.m_until = Time.time + ((WaitForSeconds)y).m_Seconds;
			else if (y is WaitForFixedUpdate) c.m_wait = Wait.Fixed;
			else if (y is WaitForEndOfFrame) c.m_wait = Wait.EndOfFrame;
			else if (y is IEnumerator) y = Start(c.m_owner, (IEnumerator)y, null);
			if (y is Coroutine && !((Coroutine)y).m_done) { c.m_wait = Wait.Child; ((Coroutine)y).m_waiters.Add(c); }
			else if (y is WWW || y is AsyncOperation) { c.m_wait = Wait.Until; c.m_waitOn = y; }
		}

		static void Finish(Coroutine c)
		{
			c.Stop();
			foreach (var w in c.m_waiters.ToArray()) if (!w.m_done) Resume(w);
			c.m_waiters.Clear();
		}

		internal static void Stop(MonoBehaviour owner, string method, IEnumerator routine)
		{
			foreach (var c in s_routines.ToArray())
				if (c.m_owner == (object)owner && (method == null || c.m_method == method) && (routine == null || c.m_routine == routine)) c.Stop();
		}

		internal static void RunPhase(Wait phase)
		{
			foreach (var c in s_routines.ToArray())
			{
				if (c.m_done || c.m_wait != phase && !(phase == Wait.Frame && c.m_wait == Wait.Until)) continue;
				if (c.m_wait == Wait.Frame && (Time.frameCount < c.m_frame || Time.time < c.m_until)) continue;
				if (c.m_wait == Wait.Until && !IsDone(c.m_waitOn)) continue;
				Resume(c);
			}
		}
		static bool IsDone(object o)
		{
			var w = o as WWW;
			if (w != null) return w.isDone;
			var a = o as AsyncOperation;
			return a == null || a.isDone;
		}

		// Invoke / InvokeRepeating
		class Invocation { public MonoBehaviour owner; public string method; public float time, repeat; }
		static readonly List<Invocation> s_invokes = new List<Invocation>();
		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			s_invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + delay, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string method) { s_invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method)); }
		internal static bool IsInvoking(MonoBehaviour owner, string method) { return s_invokes.Exists(i => i.owner == (object)owner && (method == null || i.method == method)); }
		internal static void RunInvokes()
		{
			foreach (var i in s_invokes.ToArray())
			{
				if (!s_invokes.Contains(i) || Time.time < i.time) continue;
				if (!i.owner) { s_invokes.Remove(i); continue; }
				if (i.repeat > 0f) i.time += i.repeat; else s_invokes.Remove(i);
				// A method name the owner does not have is skipped silently here, while Unity logs
				// an error saying the method couldn't be called.
				Messages.Invoke(i.owner, i.method, null, false, true);
			}
		}
	}
}
