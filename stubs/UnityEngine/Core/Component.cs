// Stand-in for the game engine (UnityEngine): Component, Behaviour and MonoBehaviour (life cycle, coroutines, Invoke)
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject != null ? m_gameObject.transform : null; } }
		public override string name { get { return m_gameObject != null ? m_gameObject.name : base.name; } set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; } }
		public bool active { get { return m_gameObject.active; } set { m_gameObject.active = value; } }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
		public bool CompareTag(string tag) { return m_gameObject.CompareTag(tag); }

		public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
		public Component[] GetComponents(Type type) { return m_gameObject.GetComponents(type); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type) { return m_gameObject.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_gameObject.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component GetComponentInParent(Type type) { return m_gameObject.GetComponentInParent(type); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
		public void SendMessageUpwards(string methodName) { m_gameObject.SendMessageUpwards(methodName); }
		public void SendMessageUpwards(string methodName, object value) { m_gameObject.SendMessageUpwards(methodName, value); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, value, options); }
		public void BroadcastMessage(string methodName) { m_gameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { m_gameObject.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, parameter, options); }

		// Life cycle, driven by GameObject and the player.
		internal void DoAwake()
		{
			if (m_awoken) return;
			m_awoken = true;
			if (this is MonoBehaviour) Messages.Call(this, "Awake");
			RefreshLive();
		}
		internal virtual void RefreshLive() { }
		internal override void DestroyNow()
		{
			// Destroying a Transform is silently ignored here, while Unity refuses it with an
			// error that tells the caller to destroy the GameObject instead.
			if (m_destroyed || this is Transform) return;
			bool wasLive = this is Behaviour b && b.m_live;
			m_destroyed = true;
			if (wasLive) { ((Behaviour)this).m_live = false; Messages.Call(this, "OnDisable"); }
			if (m_awoken && this is MonoBehaviour) Messages.Call(this, "OnDestroy");
			(this as MonoBehaviour)?.StopAllCoroutines();
			(this as MonoBehaviour)?.CancelInvoke();
			if (m_gameObject != null) m_gameObject.m_components.Remove(this);
		}
	}

	public partial class Behaviour : Component
	{
		bool m_enabled = true;
		internal bool m_live;
		public bool enabled { get { return m_enabled; } set { if (m_enabled == value) return; m_enabled = value; RefreshLive(); } }
		internal override void RefreshLive()
		{
			if (m_destroyed || m_gameObject == null) return;
			bool live = m_enabled && m_awoken && m_gameObject.activeInHierarchy;
			if (live == m_live) return;
			m_live = live;
			if (this is MonoBehaviour) Messages.Call(this, live ? "OnEnable" : "OnDisable");
		}
	}

	public partial class MonoBehaviour : Behaviour
	{
		internal bool m_started;

		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) { return StandIn.Scheduler.Start(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var r = Messages.Invoke(this, methodName, value, value != null, false) as IEnumerator;
			return r == null ? null : StandIn.Scheduler.Start(this, r, methodName);
		}
		public void StopCoroutine(string methodName) { StandIn.Scheduler.Stop(this, methodName, null); }
		public void StopCoroutine(IEnumerator routine) { StandIn.Scheduler.Stop(this, null, routine); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
		public void StopAllCoroutines() { StandIn.Scheduler.Stop(this, null, null); }

		public void Invoke(string methodName, float time) { StandIn.Scheduler.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { StandIn.Scheduler.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { StandIn.Scheduler.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { StandIn.Scheduler.CancelInvoke(this, methodName); }
		public bool IsInvoking() { return StandIn.Scheduler.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return StandIn.Scheduler.IsInvoking(this, methodName); }
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
