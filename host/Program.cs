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

static class Host
{
	// An object of a scene: "UI/Labels/Files" makes the parents too. A component is its type name and
	// inspector values as name/value pairs: "@Path" names an object of the scene (or a component of
	// it, by the field's type), an Obj builds a prefab, "A.B" sets a member of a member.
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
	};

	static Obj GameManagers(string flow) { return O("GameManagers", C("GameFlowManager", "UsedGameflow", flow)); }

	// The managers that the client's first scene holds: they move under the kept "__Managers" folder.
	static readonly Obj[] Managers =
	{
		O("ServerManager", C("ServerManager"), C("Login")),
		O("SceneData", C("SceneData", "DownloadManager", "@DownloadManager", "BackgroundDownloadManager", "@BackgroundDownloadManager",
			"DownloadFailureHandlerGameObject", "@DownloadFailureHandler"), C("RoomManager"), C("SyncManager")),
		O("DownloadManager", C("AssetBundleDownloadManager")),
		O("BackgroundDownloadManager", C("AssetBundleDownloadManager")),
		O("DownloadFailureHandler", C("DownloadFailureHandler", "DownloadManagerGameObject", "@DownloadManager")),
		O("XMLBundleManager", C("XMLBundleManager")),
		O("LoadingScreen", UI("UIContainer", 0, 0, 800, 600), C("UILoading")),
		O("DebugTools", UI("UIContainer", 0, 0, 200, 20), C("DebugToolsManager", "DebugToolPrefab", O("DebugTool", UI("UIButton", 0, 0, 200, 20)))),
		O("DebugTools/DebugError", UI("UIContainer", 0, 20, 400, 40, "Display", false)),
		O("DebugTools/DebugError/DebugErrorLabel", UI("UILabel", 0, 0, 400, 40)),
	};

	// The login screen (LoginGUI): user name and server, the login button sends OnLoginClick to it.
	static readonly Obj[] LoginScreen =
	{
		O("LoginScreen", UI("UIContainer", 200, 150, 400, 300), C("LoginGUI")),
		O("LoginScreen/1_SelectionScreen", UI("UIContainer", 0, 0, 400, 240)),
		O("LoginScreen/1_SelectionScreen/4_HostTextArea", UI("UITextField", 20, 40, 360, 30)),
		O("LoginScreen/1_SelectionScreen/5_ErrorMessageArea", UI("UILabel", 20, 180, 360, 50)),
		O("LoginScreen/1_SelectionScreen/6_UserNameTextArea", UI("UITextField", 20, 100, 360, 30)),
		O("LoginScreen/2_LoginButton", UI("UIButton", 150, 250, 100, 40, "MessageOnClick", "OnLoginClick", "Content", new GUIContent("Login"))),
		O("LoginScreen/3_LoginIcon", UI("UILabel", 260, 250, 40, 40)),
	};

	// The avatar editor: the selection and creation screens come in its bundles (AvatarSelectionScene, PlayerSelection, Customization).
	static readonly Obj[] AvatarEditor =
	{
		O("CustomizationGUI", UI("UIContainer", 0, 0, 800, 600), C("CustomizationGUI", "OnSelect", Sound("OnSelect"), "OnAccept", Sound("OnAccept"),
			"OnPlay", Sound("OnPlay"), "OnError", Sound("OnError"), "OnOpenWindow", Sound("OnOpenWindow"), "OnCreate", Sound("OnCreate"), "OnRandom", Sound("OnRandom"))),
		Tagged("ViewPortCam", "MainCamera", C("Camera")),
		O("PaperDollCam", C("Camera")),
	};

	static readonly Dictionary<string, Obj[]> Scenes = new Dictionary<string, Obj[]>
	{
		// game
		["ServerLoadWebConfig"] = new[] { GameManagers("ServerPlusLoginScreen"), O("WebConfigurationLoader", C("WebConfigurationLoader", "LevelToLoadWhenDone", "ServerInit")) },
		["ServerInit"] = Managers,
		["MQGameLogin"] = LoginScreen,
		["MQGameAvatarEditor"] = AvatarEditor,
		// editor
		["LEInit"] = new[] { GameManagers("LevelEditor") }.Concat(Managers).ToArray(),
		// downloader
		["Downloader"] = new[]
		{
			GameManagers("Downloader"),
			O("DownloaderMain", C("SceneData", "DownloadManager", "@AssetBundleDownloadManager", "BackgroundDownloadManager", "@AssetBundleDownloadManager",
				"DownloadFailureHandlerGameObject", "@DownloadFailureHandler"), C("DownloaderGUI"),
				C("DownloaderMain", "MyAssetBundleDownloadManager", "@AssetBundleDownloadManager", "MyDownloadFailureHandler", "@DownloadFailureHandler")),
			O("AssetBundleDownloadManager", C("AssetBundleDownloadManager")),
			O("DownloadFailureHandler", C("DownloadFailureHandler", "DownloadManagerGameObject", "@AssetBundleDownloadManager")),
			O("UI/Labels/_Title", C("GUIText")), O("UI/Labels/Files", C("GUIText")), O("UI/Labels/Bytes", C("GUIText")),
			O("UI/Labels/Status", C("GUIText")), O("UI/Labels/Warning", C("GUIText")),
			O("UI/Progress Bars/File Progress", C("GUITexture", "pixelInset", new Rect(340, 300, 105, 10))),
			O("UI/Progress Bars/Bytes Progress", C("GUITexture", "pixelInset", new Rect(340, 320, 105, 10))),
			O("UI/ConfirmationMsg", UI("UIContainer", 250, 200, 300, 150), C("UIConfirmation")),
		}.Concat(Enumerable.Range(0, 16).Select(i => O("UI/Monkey Animation/V2_MonkeyRun_" + i.ToString("00"), C("GUITexture", "pixelInset", new Rect(370, 220, 64, 64))))).ToArray(),
		// launcher: the screen's forms draw themselves (UiComponent) at their dimensions
		["Launcher"] = new[]
		{
			O("Launcher", C("Launcher", "patcher", "@Patcher", "uiController", "@UI", "settings", "@Settings", "version", "1.0.0", "baseUrl", Web)),
			O("Patcher", C("Patcher", "launcher", "@Launcher", "settings", "@Settings", "patchBaseUrl", Web + "/Game/dlc")),
			O("Settings", C("Settings", "winSettingsPath", "/run/settings.txt", "osxSettingsPath", "/run/settings.txt")),
			O("UI", C("UiController", "launcher", "@Launcher", "progressBar", "@UI/ProgressBar", "debugFooter", "@UI/DebugFooter", "playButton", "@UI/PlayButton",
				"loggedIn", "@UI/LoggedIn", "loginForm", "@UI/LoginForm", "settingsButton", "@UI/SettingsButton", "settingsMenu", "@UI/SettingsMenu")),
			O("UI/LoginForm", C("LoginForm", "uiController", "@UI", "dimensions", new Rect(500, 150, 280, 260), "fieldDimensions", new Rect(0, 0, 240, 30),
				"usernameOffset", new Rect(20, 20, 0, 0), "passwordOffset", new Rect(20, 70, 0, 0), "rememberUsernameDimensions", new Rect(20, 110, 20, 20),
				"rememberPasswordDimensions", new Rect(140, 110, 20, 20), "loginButtonOffset", new Rect(20, 140, 240, 40), "forgotTextDimensions", new Rect(20, 190, 120, 20),
				"forgotUsernameDimensions", new Rect(70, 190, 70, 20), "forgotPasswordDimensions", new Rect(160, 190, 70, 20), "createAccountDimensions", new Rect(20, 220, 240, 20))),
			O("UI/LoggedIn", C("LoggedIn", "uiController", "@UI", "dimensions", new Rect(500, 150, 280, 260))),
			O("UI/PlayButton", C("PlayButton", "uiController", "@UI", "dimensions", new Rect(560, 480, 160, 60))),
			O("UI/SettingsButton", C("SettingsButton", "uiController", "@UI", "dimensions", new Rect(740, 20, 40, 40))),
			O("UI/SettingsMenu", C("SettingsMenu", "uiController", "@UI", "dimensions", new Rect(200, 100, 400, 400))),
			O("UI/ProgressBar", C("ProgressBar", "uiController", "@UI", "dimensions", new Rect(20, 550, 520, 30)), C("Flasher")),
			O("UI/DebugFooter", C("DebugFooter", "uiController", "@UI", "dimensions", new Rect(0, 585, 800, 15))),
		},
		// the launcher's own updater (a program of its own: it starts the launcher when that is up to date)
		["LauncherPatcher"] = new[]
		{
			O("LauncherPatcher", C("Settings", "winSettingsPath", "/run/settings.txt", "osxSettingsPath", "/run/settings.txt"),
				C("LauncherPatcherUi", "progressBarDimensions", new Rect(0, 0, 400, 20), "progressBarInnerDimenions", new Rect(0, 0, 400, 20), "messageDimensions", new Rect(0, 0, 400, 20)),
				C("LauncherPatcher", "settings", "@LauncherPatcher", "ui", "@LauncherPatcher", "baseUrl", Web)),
		},
	};

	static Assembly s_game;

	static Type TypeOf(string name)
	{
		return s_game.GetType(name) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + name);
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
		return go.GetComponent(t) ?? go.AddComponent(t);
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
			value = type == typeof(GameObject) ? (object)go : go.GetComponent(type);
		}
		else if (s != null && type.IsEnum) value = Enum.Parse(type, s);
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
			Console.WriteLine("usage: Host game|editor|downloader|launcher   (commands on standard input: key K, click X Y, type TEXT, wait N, controls, quit)");
			return 2;
		}
		s_game = Assembly.Load("Game");
		Player.RunFolder = Path.Combine(AppContext.BaseDirectory, "run");
		Player.Levels.AddRange(levels);
		Player.SceneBuilder = Build;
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
					case "type": GUIDriver.QueueText(arg); break;
					case "wait": for (int n = int.Parse(arg); n > 0 && !Player.QuitRequested; n--) Frame(); break;
					case "controls": Console.WriteLine(GUIDriver.DumpControls()); break;
					case "quit": Player.Quit(); break;
					default: Console.WriteLine("Host: unknown command " + w[0] + " (key, click, type, wait, controls, quit)"); break;
				}
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) { Console.WriteLine("Host: " + line + ": " + e.Message); }
			if (GUIDriver.Pending > 0) { while (GUIDriver.Pending > 0) Frame(); Frame(); }
		}
		Player.Quit();
		return 0;
	}
}
