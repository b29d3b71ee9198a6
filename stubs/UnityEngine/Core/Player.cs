// Stand-in for the game engine (UnityEngine): the player's host API (scene registry, frame loop, level loading)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.StandIn
{
	public static partial class Player
	{
		public static Action<string> SceneBuilder;
		public static List<string> Levels = new List<string>();
		public static Action FrameStartHook, FrameEndHook;
		public static Action<Action> GUIHook;
		public static float FrameTime = 1f / 30f;
		public static bool QuitRequested;
		// True when the player runs as the editor's play mode (Application.isEditor).
		public static bool IsEditor;
		// While true, new GameObjects are assets (prefabs): not in the scene, not awoken.
		public static bool BuildingPrefab;

		static string s_runFolder;
		public static string RunFolder
		{
			get { if (s_runFolder == null) RunFolder = Path.Combine(Directory.GetCurrentDirectory(), "run"); return s_runFolder; }
			set { s_runFolder = Path.GetFullPath(value); Directory.CreateDirectory(s_runFolder); }
		}

		public static GameObject CreatePrefab(string name, Action<GameObject> build)
		{
			bool was = BuildingPrefab;
			BuildingPrefab = true;
			try { var go = new GameObject(name); if (build != null) build(go); return go; }
			finally { BuildingPrefab = was; }
		}
		public static void AddResource(string path, Object asset) { Resources.s_registered[path] = asset; }

		// Scene registry
		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<Component> s_components = new List<Component>();
		internal static void Register(GameObject go) { s_objects.Add(go); }
		internal static void Register(Component c) { s_components.Add(c); }
		internal static IEnumerable<GameObject> SceneObjects() { return s_objects.Where(g => !g.m_destroyed && !g.m_isAsset).ToArray(); }
		internal static IEnumerable<Object> AllLive(Type type)
		{
			if (typeof(GameObject).IsAssignableFrom(type)) return SceneObjects().Where(g => g.activeInHierarchy);
			return s_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c) && c.m_gameObject.activeInHierarchy).ToArray();
		}
		static MonoBehaviour[] Behaviours() { return s_components.OfType<MonoBehaviour>().ToArray(); }
		static void Each(string message)
		{
			foreach (var b in Behaviours()) if (b.m_live && b.m_started && Messages.Has(b.GetType(), message)) Messages.Call(b, message);
		}

		// Destroy queue
		static readonly List<KeyValuePair<Object, float>> s_destroy = new List<KeyValuePair<Object, float>>();
		internal static void QueueDestroy(Object obj, float delay) { s_destroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }
		static void RunDestroys()
		{
			foreach (var p in s_destroy.ToArray())
				if (p.Value <= Time.time) { s_destroy.Remove(p); if (p.Key) p.Key.DestroyNow(); }
		}

		// Levels
		static string s_pendingLevel;
		static bool s_pendingAdditive;
		internal static void RequestLevel(string name, bool additive) { s_pendingLevel = name; s_pendingAdditive = additive; }
		internal static bool LevelPending { get { return s_pendingLevel != null; } }
		static void LoadPendingLevel()
		{
			string name = s_pendingLevel;
			bool additive = s_pendingAdditive;
			s_pendingLevel = null;
			if (!additive)
			{
				foreach (var go in SceneObjects().Where(g => g.transform.parent == null && !g.m_dontDestroy && (g.hideFlags & HideFlags.DontSave) == 0).Reverse()) go.DestroyNow();
				Application.s_loadedLevelName = name;
				Application.s_loadedLevel = Levels.IndexOf(name);
			}
			if (SceneBuilder != null) SceneBuilder(name);
			if (!additive)
				foreach (var b in Behaviours()) if (b.m_live && Messages.Has(b.GetType(), "OnLevelWasLoaded")) Messages.Invoke(b, "OnLevelWasLoaded", Application.s_loadedLevel, true, true);
		}

		// Application.Quit asks; the frame ends, then the player quits.
		static bool s_quitAsked;
		internal static void AskQuit() { s_quitAsked = true; }
		// Quits now: OnApplicationQuit to every script, then every object is destroyed (as a scene's, the last made first).
		public static void Quit()
		{
			if (QuitRequested) return;
			QuitRequested = true;
			foreach (var b in Behaviours()) if (!b.m_destroyed && b.m_awoken) Messages.Call(b, "OnApplicationQuit");
			foreach (var go in SceneObjects().Where(g => g.transform.parent == null).Reverse()) go.DestroyNow();
		}

		static void RunStarts()
		{
			for (int round = 0; round < 16; round++)
			{
				var pending = Behaviours().Where(b => b.m_live && !b.m_started).ToArray();
				if (pending.Length == 0) return;
				foreach (var b in pending) if (b.m_live && !b.m_started) { b.m_started = true; Messages.Call(b, "Start"); }
			}
		}

		// Each script's GUI.depth, as its last OnGUI left it: the lowest depth is drawn last (on top)
		// and gets the input events first.
		static readonly Dictionary<Behaviour, int> s_guiDepth = new Dictionary<Behaviour, int>();
		// Each script numbers its GUI controls in a range of its own, so that a control keeps its id
		// whatever order the scripts run in (drawing and input passes run them in opposite orders).
		static readonly Dictionary<Behaviour, int> s_guiIds = new Dictionary<Behaviour, int>();
		static int s_nextGuiIds;

		static void CallAllOnGUI()
		{
			var scripts = Behaviours().Where(b => b.m_live && b.m_started && Messages.Has(b.GetType(), "OnGUI")).ToList();
			Func<Behaviour, int> depth = b => { int d; return s_guiDepth.TryGetValue(b, out d) ? d : 0; };
			bool drawing = Event.current == null || Event.current.type == EventType.Repaint || Event.current.type == EventType.Layout;
			foreach (var b in drawing ? scripts.OrderByDescending(depth) : scripts.OrderBy(depth))
			{
				if (!b.m_live) continue;
				GUI.depth = 0;
				int ids;
				if (!s_guiIds.TryGetValue(b, out ids)) s_guiIds[b] = ids = (++s_nextGuiIds) * 100000;
				GUIUtility.lastId = ids;
				Messages.Call(b, "OnGUI");
				s_guiDepth[b] = GUI.depth;
			}
			s_guiDepth.Keys.Where(b => !b.m_live).ToList().ForEach(b => { s_guiDepth.Remove(b); s_guiIds.Remove(b); });
		}

		public static void Step()
		{
			if (FrameStartHook != null) FrameStartHook();
			if (s_pendingLevel != null) LoadPendingLevel();
			Time.BeginFrame(FrameTime);
			RunStarts();
			while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time)
			{
				Time.s_fixedTime += Time.fixedDeltaTime;
				Time.s_inFixed = true;
				try { Each("FixedUpdate"); Physics.Simulate(); Scheduler.RunPhase(Scheduler.Wait.Fixed); }
				finally { Time.s_inFixed = false; }
			}
			RunStarts();
			Each("Update");
			Scheduler.RunPhase(Scheduler.Wait.Frame);
			Scheduler.RunInvokes();
			Each("LateUpdate");
			if (GUIHook != null) GUIHook(CallAllOnGUI); else CallAllOnGUI();
			Scheduler.RunPhase(Scheduler.Wait.EndOfFrame);
			RunDestroys();
			s_objects.RemoveAll(g => g.m_destroyed);
			s_components.RemoveAll(c => c.m_destroyed);
			if (FrameEndHook != null) FrameEndHook();
			if (s_quitAsked) Quit();
		}
	}
}
