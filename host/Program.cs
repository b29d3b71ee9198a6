// The start: does the engine player's part for the game's programs. The scenes are not part of the
// project, so this builds in code the objects that each scene holds (name, tag, components and the
// inspector values the code reads), runs the engine stand-in's frame loop and feeds it the commands
// read from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	// An object of a scene: "UI/Labels/Files" makes the parents too. A component is its type name and
	// inspector values as name/value pairs: "@Path" names an object of the scene (or a component of
	// it, by the field's type; an array of them for an array or list field), an Obj builds a prefab, "A.B" sets a member of a member.
	class Obj { public string Path, Tag; public Comp[] Comps; }
	class Comp { public string Type; public object[] Values; }
	static Obj O(string path, params Comp[] comps) { return new Obj { Path = path, Comps = comps }; }
	static Obj Tagged(string path, string tag, params Comp[] comps) { return new Obj { Path = path, Tag = tag, Comps = comps }; }
	static Comp C(string type, params object[] values) { return new Comp { Type = type, Values = values }; }
	static Comp UI(string type, float x, float y, float w, float h, params object[] values)
	{
		return C(type, new object[] { "RenderWindow.WindowParams", new Rect(x, y, w, h) }.Concat(values).ToArray());
	}
	static Obj Sound(string name) { return O(name, C("AudioSource"), C("SoundScript")); }

	const string Web = "http://127.0.0.1:8080";   // the server stand-in's web side (stubs/GameServer)

	// The levels of each program, as its build settings list them: the first one is loaded at start.
	static readonly Dictionary<string, string[]> Programs = new Dictionary<string, string[]>
	{
		["game"] = new[] { "ServerLoadWebConfig", "ServerInit", "MQGameLogin", "MQGameAvatarEditor", "LEMap", "ServerPlay", "MQGameSceneMenu", "MonkeyBlaster" },
		["editor"] = new[] { "LEInit", "MQGameLogin", "MQGameAvatarEditor", "LEMap", "ServerPlay" },
		["downloader"] = new[] { "Downloader" },
		["launcher"] = new[] { "Launcher" },
		["launcherpatcher"] = new[] { "LauncherPatcher" },
	};

	static readonly Dictionary<string, Obj[]> Scenes = new Dictionary<string, Obj[]>();

	static Host()
	{
		Player.RunFolder = Path.Combine(AppContext.BaseDirectory, "run");   // the tables read resources from it
		AddGameScenes(Scenes);
		AddDownloaderScenes(Scenes);
		AddLauncherScenes(Scenes);
		AddEditorScenes(Scenes);
		AddPlayScenes(Scenes);
		AddMonkeyBlasterScenes(Scenes);
		AddMenus(Scenes);
	}

	static Assembly s_game;

	static Type TypeOf(string name)
	{
		return (s_game ?? (s_game = Assembly.Load("Game"))).GetType(name) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + name);
	}

	static void Build(string scene)
	{
		Obj[] objs;
		if (!Scenes.TryGetValue(scene, out objs)) { Debug.Log("Host: scene " + scene + " holds nothing here"); return; }
		var made = new Dictionary<string, GameObject>();
		var roots = new List<GameObject>();
		var values = new List<KeyValuePair<Component, object[]>>();
		foreach (Obj o in objs) Make(o.Path, made, roots);
		foreach (Obj o in objs)
		{
			GameObject go = made[o.Path];
			if (o.Tag != null) go.tag = o.Tag;
			foreach (Comp c in o.Comps) { Component added = Add(go, c, scene + ":" + o.Path); if (added != null) values.Add(new KeyValuePair<Component, object[]>(added, c.Values)); }
		}
		foreach (var v in values) Set(v.Key, v.Value, made);
		foreach (GameObject root in roots) root.SetActive(true);
	}

	static GameObject Make(string path, Dictionary<string, GameObject> made, List<GameObject> roots)
	{
		GameObject go;
		if (made.TryGetValue(path, out go)) return go;
		int cut = path.LastIndexOf('/');
		go = new GameObject(path.Substring(cut + 1));
		if (cut < 0) { go.SetActive(false); roots.Add(go); }
		else go.transform.parent = Make(path.Substring(0, cut), made, roots).transform;
		return made[path] = go;
	}

	static Component Add(GameObject go, Comp c, string where)
	{
		Type t = TypeOf(c.Type);
		if (t == null) { Console.WriteLine("Host: " + where + ": " + c.Type + " is not in the build yet"); return null; }
		Component existing = go.GetComponent(t);
		if (existing != null) return existing;
		Component added = go.AddComponent(t);
		Deserialize(added, 0);
		return added;
	}

	// A scene's objects come out of the engine's deserializer: their serialized fields (public or
	// [SerializeField]) of string, array, List<T> and [Serializable] class types are never null.
	static void Deserialize(object o, int depth)
	{
		for (Type t = o.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(Members | BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || f.GetValue(o) != null) continue;
				Type ft = f.FieldType;
				if (ft == typeof(string)) { f.SetValue(o, ""); continue; }
				if (!Serializable(ft)) continue;
				object value = ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft);
				f.SetValue(o, value);
				if (depth < 4 && !ft.IsArray && !ft.IsGenericType) Deserialize(value, depth + 1);
			}
	}

	static bool Serializable(Type t)
	{
		if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
		if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Element(t.GetGenericArguments()[0]);
		return t.IsClass && t.Assembly != typeof(object).Assembly && !typeof(UnityEngine.Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
			&& t.IsSerializable && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null;
	}

	static bool Element(Type t)
	{
		return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(t)
			|| (t.IsSerializable && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t) && !t.IsArray && !t.IsGenericType);
	}

	static void Set(object target, object[] pairs, Dictionary<string, GameObject> made)
	{
		for (int i = 0; i + 1 < pairs.Length; i += 2)
		{
			string name = (string)pairs[i];
			try
			{
				object owner = target;
				string[] parts = name.Split('.');
				for (int p = 0; p < parts.Length - 1; p++)
				{
					object inner = Get(owner, parts[p]);
					if (inner == null) { inner = Activator.CreateInstance(MemberType(owner, parts[p])); Put(owner, parts[p], inner); }
					if (inner.GetType().IsValueType) throw new InvalidOperationException(parts[p] + " is a value type");
					owner = inner;
				}
				string last = parts[parts.Length - 1];
				Put(owner, last, Convert(pairs[i + 1], MemberType(owner, last), made));
			}
			catch (Exception e) { Console.WriteLine("Host: cannot set " + target.GetType().Name + "." + name + ": " + e.Message); }
		}
	}

	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
	static MemberInfo Member(object owner, string name)
	{
		for (Type t = owner.GetType(); t != null; t = t.BaseType)
		{
			MemberInfo m = (MemberInfo)t.GetField(name, Members | BindingFlags.DeclaredOnly) ?? t.GetProperty(name, Members | BindingFlags.DeclaredOnly);
			if (m != null) return m;
		}
		throw new MissingMemberException(owner.GetType().Name, name);
	}
	static Type MemberType(object owner, string name) { MemberInfo m = Member(owner, name); return m is FieldInfo ? ((FieldInfo)m).FieldType : ((PropertyInfo)m).PropertyType; }
	static object Get(object owner, string name) { MemberInfo m = Member(owner, name); return m is FieldInfo ? ((FieldInfo)m).GetValue(owner) : ((PropertyInfo)m).GetValue(owner); }
	static void Put(object owner, string name, object value)
	{
		MemberInfo m = Member(owner, name);
		if (m is FieldInfo) ((FieldInfo)m).SetValue(owner, value); else ((PropertyInfo)m).SetValue(owner, value);
	}

	static object Convert(object value, Type type, Dictionary<string, GameObject> made)
	{
		string s = value as string;
		Obj prefab = value as Obj;
		if (prefab != null)
			value = Player.CreatePrefab(prefab.Path, go => { foreach (Comp c in prefab.Comps) { Component added = Add(go, c, "prefab " + prefab.Path); if (added != null) Set(added, c.Values, made); } });
		else if (s != null && s.StartsWith("@"))
		{
			GameObject go;
			if (!made.TryGetValue(s.Substring(1), out go)) go = GameObject.Find(s.Substring(1));
			if (go == null) throw new ArgumentException("no object " + s);
			value = type == typeof(GameObject) ? (object)go : type == typeof(GameObject[]) ? new[] { go } : go.GetComponent(type);
		}
		else if (s != null && type.IsEnum) value = Enum.Parse(type, s);
		else if (value is string[] && type.IsArray && type != typeof(string[]))   // an array of scene objects: "@Path" each
		{
			string[] paths = (string[])value;
			Array items = Array.CreateInstance(type.GetElementType(), paths.Length);
			for (int i = 0; i < paths.Length; i++) items.SetValue(Convert(paths[i], type.GetElementType(), made), i);
			value = items;
		}
		else if (value is object[] elements && type.IsArray && type.GetElementType() != typeof(object))
		{
			// an array of scene objects or values: each element converted as a single value is (null leaves an empty slot)
			Array array = Array.CreateInstance(type.GetElementType(), elements.Length);
			for (int i = 0; i < elements.Length; i++) array.SetValue(Convert(elements[i], type.GetElementType(), made), i);
			value = array;
		}
		else if (value is string[] && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))   // a list of them
		{
			var list = (System.Collections.IList)Activator.CreateInstance(type);
			foreach (string path in (string[])value) list.Add(Convert(path, type.GetGenericArguments()[0], made));
			value = list;
		}
		if (value == null || type.IsInstanceOfType(value)) return value;
		return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
	}

	static void Frame()
	{
		Player.Step();
		Thread.Sleep((int)(Player.FrameTime * 1000));
	}

	static int Main(string[] args)
	{
		string[] levels;
		if (args.Length < 1 || !Programs.TryGetValue(args[0], out levels))
		{
			Console.WriteLine("usage: Host game|editor|downloader|launcher|launcherpatcher   (commands on standard input: key K, keydown K, keyup K, click X Y, down X Y, up X Y, move X Y, type TEXT, wait N, controls, where NAME, quit)");
			return 2;
		}
		Player.Levels.AddRange(levels);
		// Started without the launcher's arguments, the game and the editor run as the engine editor's
		// play mode: not a standalone player, so the login screen comes up instead of the auto-login.
		Player.IsEditor = args.Length == 1 && (args[0] == "game" || args[0] == "editor");
		Player.SceneBuilder = Build;
		// The project's layer names (its settings): housing objects are on 20, the layer HousingEditor casts
		// its rays on; the front-wall blocks that HousingManager puts on 16 are its "Interactive" layer; the
		// other named layers take layers that no code uses by number.
		LayerMask.SetLayerName(20, "HousingObjects");
		LayerMask.SetLayerName(12, "Slave");
		LayerMask.SetLayerName(13, "NPC");
		LayerMask.SetLayerName(16, "Interactive");
		GUIDriver.Install();
		Application.LoadLevel(levels[0]);
		Frame();
		string line;
		while (!Player.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string[] w = line.Trim().Split(new[] { ' ' }, 2);
			string arg = w.Length > 1 ? w[1] : "";
			try
			{
				switch (w[0])
				{
					case "": break;
					case "key": GUIDriver.QueueKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
					case "click":
						string[] xy = arg.Split(' ');
						GUIDriver.QueueClick(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
						break;
					case "down": case "up": case "move":
						string[] at = arg.Split(' ');
						float ax = float.Parse(at[0], CultureInfo.InvariantCulture), ay = float.Parse(at[1], CultureInfo.InvariantCulture);
						if (w[0] == "down") GUIDriver.QueueMouseDown(ax, ay); else if (w[0] == "up") GUIDriver.QueueMouseUp(ax, ay); else GUIDriver.QueueMove(ax, ay);
						break;
					case "keydown": GUIDriver.QueueKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
					case "keyup": GUIDriver.QueueKeyUp((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
					case "type": GUIDriver.QueueText(arg); break;
					case "wait": for (int n = int.Parse(arg); n > 0 && !Player.QuitRequested; n--) Frame(); break;
					case "controls": Console.WriteLine(GUIDriver.DumpControls()); break;
					case "where":   // the scene objects whose name holds the text, with their world position
						foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.activeInHierarchy && g.name.Contains(arg)))
						{
							Component status = go.GetComponent("EnemyController") != null ? go.GetComponent("InterObjStatus") : null;   // an enemy's health
							Component ai = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().GetField("DebugCurrentState") != null);   // an AI state machine's state
							Console.WriteLine("where: " + go.name + " " + go.transform.position.ToString("F2") + (status != null ? " health " + Get(status, "Health") : "") + (ai != null ? " state " + Get(ai, "DebugCurrentState") : ""));
						}
						break;
					case "quit": Player.Quit(); break;
					default: Console.WriteLine("Host: unknown command " + w[0] + " (key, keydown, keyup, click, down, up, move, type, wait, controls, where, quit)"); break;
				}
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) { Console.WriteLine("Host: " + line + ": " + e.Message); }
			if (GUIDriver.Pending > 0) { while (GUIDriver.Pending > 0) Frame(); Frame(); }
		}
		Player.Quit();
		return 0;
	}
}
