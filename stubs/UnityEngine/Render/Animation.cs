// Stand-in for the game engine (UnityEngine): animation keeps clips and states and runs their clocks; nothing is posed
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
	public enum AnimationBlendMode { Blend = 0, Additive = 1 }
	public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1, BasedOnClipBounds = 2, BasedOnUserBounds = 3 }

	public sealed partial class AnimationEvent
	{
		public string functionName = "";
		public string stringParameter = "";
		public float time;
		public SendMessageOptions messageOptions;
	}

	public sealed partial class AnimationClip : Object
	{
		List<AnimationEvent> m_events = new List<AnimationEvent>();
		public float frameRate = 30f;
		public WrapMode wrapMode;
		// Set by whoever builds the clip (the engine reads it from the curves).
		public float length { get; set; }
		public void AddEvent(AnimationEvent evt) { m_events.Add(evt); }
		internal override Object CloneAsset() { var c = (AnimationClip)base.CloneAsset(); c.m_events = new List<AnimationEvent>(m_events); return c; }
	}

	// A state's clock runs from Time.time while it is enabled; a Once/Clamp state stops at its end.
	[Serializable]
	public sealed partial class AnimationState
	{
		internal Animation m_owner;
		internal bool m_enabled, m_queued;
		internal float m_endedAt, m_queuedAt;
		float m_speed = 1f, m_baseTime, m_startedAt;
		WrapMode m_wrap;
		internal float m_first, m_length;
		public string name;
		public AnimationClip clip;
		public float weight;
		public int layer;
		public AnimationBlendMode blendMode;

		internal AnimationState() { }
		internal AnimationState(Animation owner, AnimationClip clip, string name, float first, float length)
		{
			m_owner = owner; this.clip = clip; this.name = name; m_first = first; m_length = length; m_wrap = clip.wrapMode;
		}

		public static implicit operator bool(AnimationState s) { return !ReferenceEquals(s, null); }

		internal WrapMode EffectiveWrap { get { var w = m_wrap != WrapMode.Default ? m_wrap : m_owner != null ? m_owner.wrapMode : WrapMode.Default; return w == WrapMode.Default ? WrapMode.Once : w; } }
		internal void Refresh()
		{
			if (!m_enabled || EffectiveWrap != WrapMode.Once) return;
			if ((m_speed >= 0f && RawTime >= m_length) || (m_speed < 0f && RawTime <= 0f))
			{
				m_endedAt = m_startedAt + (m_speed > 0f ? m_length - m_baseTime : m_baseTime) / Mathf.Max(Mathf.Abs(m_speed), 1e-6f);
				m_enabled = false; m_baseTime = 0f;
			}
		}
		float RawTime { get { return m_enabled ? m_baseTime + (Time.time - m_startedAt) * m_speed : m_baseTime; } }
		internal void Start() { Start(Time.time); }
		internal void Start(float at) { m_enabled = true; m_queued = false; m_startedAt = at; }

		public bool enabled
		{
			get { Refresh(); return m_enabled; }
			set { Refresh(); if (value == m_enabled) return; m_baseTime = RawTime; m_enabled = value; m_startedAt = Time.time; }
		}
		public float time
		{
			get { Refresh(); return RawTime; }
			set { m_baseTime = value; m_startedAt = Time.time; }
		}
		public float normalizedTime { get { return m_length > 0f ? time / m_length : 0f; } set { time = value * m_length; } }
		public float speed { get { return m_speed; } set { m_baseTime = time; m_startedAt = Time.time; m_speed = value; } }
		public float normalizedSpeed { get { return m_length > 0f ? m_speed / m_length : 0f; } set { speed = value * m_length; } }
		public float length { get { return m_length; } }
		public WrapMode wrapMode { get { return m_wrap; } set { Refresh(); m_wrap = value; } }
		/// <summary>
		/// Both overloads have empty bodies, so the state still covers the whole hierarchy; in
		/// Unity a mixing transform limits the state to that transform (and, when recursive, its
		/// children).
		/// </summary>
		public void AddMixingTransform(Transform mix) { }
		public void AddMixingTransform(Transform mix, bool recursive) { }
	}

	public sealed partial class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> m_states = new List<AnimationState>();
		// The clip list as the scene holds it (the component's Animations): each clip gets a state of its name.
		AnimationClip[] m_Animations;
		public AnimationClip clip;
		public bool playAutomatically = true;
		public bool animatePhysics;
		public WrapMode wrapMode;
		public AnimationCullingType cullingType;

		IEnumerable<AnimationState> Live()
		{
			if (m_Animations != null) { var clips = m_Animations; m_Animations = null; foreach (var c in clips) AddClip(c, c.name); }
			foreach (var s in m_states.ToArray()) { s.m_owner = this; s.Refresh(); }
			// A queued state starts once nothing else on its layer plays, from the moment the last one ended.
			foreach (var q in m_states.ToArray())
			{
				if (!q.m_queued || m_states.Exists(s => s != q && s.m_enabled && s.layer == q.layer)) continue;
				float at = q.m_queuedAt;
				foreach (var s in m_states) if (s != q && s.layer == q.layer && s.m_endedAt > at) at = s.m_endedAt;
				q.time = 0f; q.Start(Mathf.Min(at, Time.time));
			}
			return m_states;
		}
		AnimationState Find(string name) { foreach (var s in Live()) if (s.name == name) return s; return null; }

		public AnimationState this[string name] { get { return Find(name); } }
		public IEnumerator GetEnumerator() { return new List<AnimationState>(Live()).GetEnumerator(); }
		public int GetClipCount() { return m_states.Count; }
		public AnimationClip GetClip(string name) { var s = Find(name); return s != null ? s.clip : null; }

		public void AddClip(AnimationClip clip, string newName) { AddClip(clip, newName, 0, int.MaxValue, false); }
		public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) { AddClip(clip, newName, firstFrame, lastFrame, false); }
		public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame)
		{
			if (clip == null) throw new NullReferenceException("AddClip: the clip is null");
			float rate = clip.frameRate > 0f ? clip.frameRate : 30f;
			float first = Mathf.Clamp(firstFrame / rate, 0f, clip.length), last = Mathf.Clamp(lastFrame / rate, first, clip.length);
			m_states.RemoveAll(s => s.name == newName);
			m_states.Add(new AnimationState(this, clip, newName, first, last - first));
		}
		public void RemoveClip(AnimationClip clip) { m_states.RemoveAll(s => s.clip == clip); }
		public void RemoveClip(string clipName) { m_states.RemoveAll(s => s.name == clipName); }

		public bool isPlaying { get { foreach (var s in Live()) if (s.m_enabled) return true; return false; } }
		public bool IsPlaying(string name) { foreach (var s in Live()) if (s.name == name && s.m_enabled) return true; return false; }

		public bool Play() { return Play(PlayMode.StopSameLayer); }
		public bool Play(PlayMode mode) { return clip != null && Play(DefaultStateName(), mode); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode)
		{
			var st = Find(animation);
			if (st == null) return false;
			foreach (var s in m_states)
				if (s != st && (mode == PlayMode.StopAll || s.layer == st.layer)) { s.m_enabled = false; s.m_queued = false; s.time = 0f; }
			if (!st.m_enabled) st.time = 0f;
			st.weight = 1f;
			st.Start();
			return true;
		}
		/// <summary>
		/// Unlike Unity, which fades the named state in and the others on its layer out over a
		/// default time, this overload starts it at full weight at once.
		/// </summary>
		public void CrossFade(string animation) { Play(animation, PlayMode.StopSameLayer); }
		/// <summary>
		/// The fade length is ignored and the switch is immediate, where Unity would blend over
		/// fadeLength seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength) { Play(animation, PlayMode.StopSameLayer); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }
		public void Blend(string animation) { Blend(animation, 1f, 0.3f); }
		public void Blend(string animation, float targetWeight) { Blend(animation, targetWeight, 0.3f); }
		/// <summary>
		/// The weight jumps straight to targetWeight and fadeLength is ignored; Unity moves the
		/// weight towards the target over fadeLength seconds.
		/// </summary>
		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			var st = Find(animation);
			if (st == null) return;
			st.weight = targetWeight;
			if (!st.m_enabled) st.Start();
		}
		public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }
		public AnimationState PlayQueued(string animation, QueueMode queue) { return PlayQueued(animation, queue, PlayMode.StopSameLayer); }
		public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode)
		{
			var st = Find(animation);
			if (st == null) return null;
			if (queue == QueueMode.PlayNow) { Play(animation, mode); return st; }
			if (!st.m_enabled) { st.m_queued = true; st.m_queuedAt = Time.time; }
			Live();
			return st;
		}
		/// <summary>
		/// The fade length is ignored, so the queued state starts at full weight once its layer is
		/// free, with no blend from the previous one as in Unity.
		/// </summary>
		public AnimationState CrossFadeQueued(string animation, float fadeLength) { return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }
		public void Stop() { foreach (var s in m_states) { s.m_enabled = false; s.m_queued = false; s.time = 0f; } }
		public void Stop(string name) { foreach (var s in m_states) if (s.name == name) { s.m_enabled = false; s.m_queued = false; s.time = 0f; } }
		public void Rewind() { foreach (var s in m_states) s.time = 0f; }
		public void Rewind(string name) { var s = Find(name); if (s != null) s.time = 0f; }
		// Sampling poses the model, and nothing is posed.
		public void Sample() { }
		/// <summary>
		/// This does nothing here; in Unity it keeps the normalized speeds of the states on that
		/// layer in step.
		/// </summary>
		public void SyncLayer(int layer) { }

		string DefaultStateName()
		{
			foreach (var s in m_states) if (s.clip == clip) return s.name;
			AddClip(clip, clip.name);
			return clip.name;
		}

		internal override void RefreshLive()
		{
			bool was = m_live;
			base.RefreshLive();
			if (!was && m_live && playAutomatically && clip != null && !isPlaying) Play();
		}
	}
}
