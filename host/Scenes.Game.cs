// The start: the scenes of the game and the level editor (the objects each holds, with their inspector values).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	static Obj GameManagers(string flow) { return O("GameManagers", C("GameFlowManager", "UsedGameflow", flow)); }
	// A UI widget as the scene holds it: the engine fills a serialized class field (the window options, a label's content) even when left at its defaults.
	static Comp W(string type, float x, float y, float w, float h, params object[] values)
	{
		object[] content = type == "UILabel" || type == "UIText" || type == "UIBox" ? new object[] { "Content", new GUIContent() } : new object[0];
		return UI(type, x, y, w, h, new object[] { "RenderWindow.WindowOptions.ScreenWidth", false }.Concat(content).Concat(values).ToArray());
	}

	// A prefab with children (each part's path starts with the root's name), built when the table is read.
	static GameObject Tree(string root, params Obj[] parts)
	{
		return Player.CreatePrefab(root, go =>
		{
			var made = new Dictionary<string, GameObject> { [root] = go };
			foreach (Obj o in parts) Make(o.Path, made, null);
			foreach (Obj o in parts)
				foreach (Comp c in o.Comps) { Component added = Add(made[o.Path], c, "prefab " + o.Path); if (added != null) Set(added, c.Values, made); }
		});
	}

	// The loading screen that UILoading puts over its default one: the parts it finds by name.
	static readonly GameObject LoadingScreenPrefab = Tree("LoadingScreenDefault",
		O("LoadingScreenDefault", W("UIContainer", 0, 0, 800, 600)),
		O("LoadingScreenDefault/0_Background", W("UILabel", 0, 0, 800, 600)),
		O("LoadingScreenDefault/1_LeftFoliage", W("UILabel", 0, 0, 300, 600), C("UITransitionHandler")),
		O("LoadingScreenDefault/2_RightFoliage", W("UILabel", 500, 0, 300, 600), C("UITransitionHandler")),
		O("LoadingScreenDefault/3_GreenBackground", W("UILabel", 0, 0, 800, 600)),
		O("LoadingScreenDefault/4_ProgressBarContainer", W("UIContainer", 150, 520, 500, 40)),
		O("LoadingScreenDefault/4_ProgressBarContainer/ProgressBar", W("UILabel", 0, 0, 500, 20)),
		O("LoadingScreenDefault/4_ProgressBarContainer/ProgressBarText", W("UILabel", 0, 20, 500, 20)),
		O("LoadingScreenDefault/5_HintContainer", W("UIContainer", 150, 400, 500, 100)),
		O("LoadingScreenDefault/5_HintContainer/0_Title", W("UILabel", 0, 0, 500, 30)),
		O("LoadingScreenDefault/5_HintContainer/1_Text", W("UILabel", 0, 30, 500, 70)),
		O("LoadingScreenDefault/8_EventMSGContainer", W("UIContainer", 250, 450, 300, 100, "Display", false)),
		O("LoadingScreenDefault/9_LoginError", W("UILabel", 150, 300, 500, 40)),
		O("LoadingScreenDefault/11_LevelTitleHighlight", W("UILabel", 150, 100, 500, 40)),
		O("LoadingScreenDefault/12_LevelTitle", W("UILabel", 150, 100, 500, 40)),
		O("LoadingScreenDefault/ControlHintDisplay", W("UILabel", 150, 400, 500, 100)),
		O("LoadingScreenDefault/GameIntroText", W("UILabel", 150, 400, 500, 100)));

	// Managers that a part adds to each init scene (the game's and the level editor's, whose Play enters a level too).
	static void AddInitManagers(Dictionary<string, Obj[]> scenes, IEnumerable<Obj> managers)
	{
		foreach (string scene in scenes.Where(s => s.Value.Any(o => o.Path == "XMLBundleManager")).Select(s => s.Key).ToList())
			scenes[scene] = scenes[scene].Concat(managers).ToArray();
	}

	// The managers that the client's init scene holds: they move under the kept "__Managers" folder.
	static readonly Obj[] Managers =
	{
		// the error texts: the notifier reads them from the login on, before XMLBundleManager's own copy is made; it wakes before
		// SceneData, so it loads them at the first level (BundledXML), once XMLBundleManager's copy has read and unloaded the bundle
		O("ErrorMessages", C("ErrorMessagesXML")),
		O("ServerManager", C("ServerManager"), C("Login")),
		O("SceneData", C("SceneData", "DownloadManager", "@DownloadManager", "BackgroundDownloadManager", "@BackgroundDownloadManager",
			"DownloadFailureHandlerGameObject", "@DownloadFailureHandler"), C("CoroutineManagerFactory")),   // kept with SceneData: the avatars' mesh combines run on it
		// the sync manager moves its object into the level folder (dropped at each level change): an object of its own
		O("SyncManager", C("SyncManager")),
		O("DownloadManager", C("AssetBundleDownloadManager")),
		O("BackgroundDownloadManager", C("AssetBundleDownloadManager")),
		O("DownloadFailureHandler", C("DownloadFailureHandler", "DownloadManagerGameObject", "@DownloadManager")),
		O("XMLBundleManager", C("XMLBundleManager")),
		O("AnimationBankManager", C("AnimationBankManager")), O("IconBankManager", C("IconBankManager", "PlaceHolderIcon", new Texture2D(1, 1))), O("SoundBank", C("SoundBank")),
		O("InventoryManager", C("InventoryManager")),
		O("CrispManager", C("CrispDownloader"), C("CrispManager")),
		O("MusicBank", C("MusicBank", "Musics", new[] { AudioClip.Create("MU_Level_Up", 22050, 1, 22050, false, false) })),   // the event musics (a silent placeholder), kept with the banks   // the chat filter and the download of its white lists (both move to the kept managers)
		O("PoolManager", C("PoolManager", "AvatarSoundParent", "@PoolManager/AvatarSounds", "MainSoundParent", "@PoolManager/MainSounds", "AvatarFXParent", "@PoolManager/AvatarFX", "MainFXParent", "@PoolManager/MainFX")),
		O("PoolManager/AvatarSounds"), O("PoolManager/MainSounds"), O("PoolManager/AvatarFX"), O("PoolManager/MainFX"),
		O("LoadingScreen", W("UIContainer", 0, 0, 800, 600), C("UILoading", "LoadingDefault", "@LoadingScreen/LoadingDefault", "LoadingScreenDefault", LoadingScreenPrefab)),
		O("LoadingScreen/LoadingDefault", W("UIContainer", 0, 0, 800, 600)),
		O("PerformanceTools", C("PerformanceToolsManager")),
		O("Profiler", C("ProfilerManager")),   // the admin console's profiling runs (/startprofiler, /startprofiler_lt, /startprofiler_nc)
		// the warning popup (UIWarningMsg): its title, the two backgrounds (drawn under the rest) and the quit button (its click sends QuitMenu to the popup)
		O("WarningMsg", W("UIContainer", 200, 200, 400, 200, "Display", false), C("UIWarningMsg", "OrangeButtonTexture", Textures(2), "YellowButtonTexture", Textures(2))),
		O("WarningMsg/YellowBG", W("UILabel", 0, 0, 400, 200, "Display", false, "Depth", 2)),
		O("WarningMsg/OrangeBG", W("UILabel", 0, 0, 400, 200, "Display", false, "Depth", 2)),
		O("WarningMsg/Title", W("UILabel", 20, 20, 360, 120)),
		O("WarningMsg/Quit", W("UIButton", 150, 150, 100, 30, "ObjectToMessage", "@WarningMsg", "MessageOnClick", "QuitMenu", "Content", new GUIContent("OK"))),
		O("DebugTools", W("UIContainer", 0, 0, 200, 20, "Display", false), C("DebugToolsManager", "DebugToolPrefab", O("DebugTool", W("UIButton", 0, 0, 200, 20)))),
		O("DebugTools/DebugError", W("UIContainer", 0, 20, 400, 40, "Display", false)),
		O("DebugTools/DebugError/DebugErrorLabel", W("UILabel", 0, 0, 400, 40)),
	};

	static List<Texture2D> Textures(int n) { return Enumerable.Range(0, n).Select(i => new Texture2D(1, 1)).ToList(); }

	// The login screen (LoginGUI): user name and server, the login button sends OnLoginClick to it.
	static readonly Obj[] LoginScreen =
	{
		O("LoginScreen", W("UIContainer", 200, 150, 400, 300), C("LoginGUI")),
		O("LoginScreen/1_SelectionScreen", W("UIContainer", 0, 0, 400, 240)),
		O("LoginScreen/1_SelectionScreen/4_HostTextArea", W("UITextField", 20, 40, 360, 30)),
		O("LoginScreen/1_SelectionScreen/5_ErrorMessageArea", W("UILabel", 20, 180, 360, 50)),
		O("LoginScreen/1_SelectionScreen/6_UserNameTextArea", W("UITextField", 20, 100, 360, 30)),
		O("LoginScreen/2_LoginButton", W("UIButton", 150, 250, 100, 40, "MessageOnClick", "OnLoginClick", "Content", new GUIContent("Login"))),
		O("LoginScreen/3_LoginIcon", W("UILabel", 260, 250, 40, 40)),
	};

	// A character slot of the selection screen (UISelectionPlayer): its buttons send their message to it, with the slot's name as data.
	// The slot and its labels take no hover: the HUD's options window, drawn before the selection screen, lies over them.
	static Obj[] Slot(int n)
	{
		string p = "PlayerSelection/Player" + n;
		float x = 40 + 250 * (n - 1);
		return new[]
		{
			O(p, W("UIContainer", x, 300, 220, 200, "TriggerTooltip", false)),
			O(p + "/Name", W("UILabel", 0, 0, 220, 30, "TriggerTooltip", false)),
			O(p + "/Level", W("UILabel", 0, 30, 220, 30, "TriggerTooltip", false)),
			O(p + "/SelectedLabel", W("UILabel", 0, 60, 220, 30, "TriggerTooltip", false, "Content", new GUIContent("Selected"))),
			O(p + "/MembershipLock", W("UILabel", 0, 60, 220, 30, "TriggerTooltip", false, "Content", new GUIContent("Members only"))),
			O(p + "/SelectButton", W("UIButton", 0, 100, 220, 30, "MessageOnClick", "SelectionPlayer", "Content", new GUIContent("Select"))),
			O(p + "/PlayButton", W("UIButton", 0, 100, 220, 30, "MessageOnClick", "Play", "Content", new GUIContent("Play"))),
			O(p + "/CreateButton", W("UIButton", 0, 100, 220, 30, "MessageOnClick", "Create", "MessageDataOnClick", n.ToString(), "Content", new GUIContent("Create"))),
			O(p + "/DeleteButton", W("UIButton", 0, 140, 220, 30, "MessageOnClick", "Delete", "Content", new GUIContent("Delete"))),
		};
	}

	// A sound of the selection screen: one silent clip of a second, as a placeholder of the art.
	static Obj Voice(string name)
	{
		return O(name, C("AudioSource"), C("SoundScript", "AudioClips", new[] { new RandomAudioClip { Sound = AudioClip.Create(name, 22050, 1, 22050, false, false) } }));
	}

	// The selection screen's bundle (PlayerSelection): the parts UISelectionPlayer finds by name; its monkeys are placeholders (no model, still poses).
	static GameObject PlayerSelectionPrefab()
	{
		AnimationClip pose = new AnimationClip();
		GameObject monkey = Tree("VisualMonkey", O("VisualMonkey", C("Animation"), C("SkinnedMeshCombiner"), C("CustomAvatarController")), O("VisualMonkey/Body", C("SkinnedMeshRenderer")));
		// the selected slot's effect is never pooled (PoolMaxInstance -1): with no player yet, PoolManager hands out no pool instance
		ParticleScript selected = Tree("FX_Selected", O("FX_Selected", C("ParticleScript", "PoolMaxInstance", -1))).GetComponent<ParticleScript>();
		Player.AddResource("AvatarEditor/FX_Selected", selected.gameObject);
		// the body part list: blank default legs and torso (www/Bundles/AV_*), no head shape or hair of either gender (an empty name is no part to download),
		// one per face and hair choice of the creation screen
		string[] none = { "", "", "", "" };
		Player.AddResource("AvatarEditor/BodyPart", Tree("BodyPart", O("BodyPart", C("BodyPart", "LegsDefault", "AV_LegsDefault", "TorsoDefault", "AV_TorsoDefault",
			"HairMale", none, "HairFemale", none, "HeadShapeMale", none, "HeadShapeFemale", none))));
		foreach (string part in new[] { "AV_LegsDefault", "AV_TorsoDefault" }) Player.AddResource("AvatarEditor/" + part, Tree(part, O(part, C("SkinnedMeshRenderer"))));
		Obj[] parts =
		{
			O("PlayerSelection", W("UIContainer", 0, 0, 800, 600, "TriggerTooltip", false), C("UISelectionPlayer", "VisualMonkey", monkey, "FxCreation", O("FxCreation"), "PaperDollMonkey", O("PaperDollMonkey"),
				"CheerSound", Voice("CheerSound"), "CrySound", Voice("CrySound"), "PickMeSound", Voice("PickMeSound"), "SelectedVfx", selected,
				"MonkeyNormalAnim", pose, "PickMeAnim", pose, "LookAnim", pose, "MonkeySelectedAnim", pose, "MonkeyUnselectedAnim", pose)),
			O("PlayerSelection/DeleteConfirmation", W("UIContainer", 200, 150, 400, 300, "Display", false)),
			O("PlayerSelection/DeleteConfirmation/MonkeyName", W("UILabel", 20, 20, 360, 60)),
			O("PlayerSelection/DeleteConfirmation/TextField", W("UITextField", 20, 100, 360, 30)),
			O("PlayerSelection/DeleteConfirmation/OkButton", W("UIButton", 150, 240, 100, 40, "MessageOnClick", "DeleteAvatar", "Content", new GUIContent("OK"))),
			O("PlayerSelection/ErrorMsg", W("UIContainer", 200, 200, 400, 200)),
			O("PlayerSelection/ErrorMsg/Title", W("UIText", 20, 20, 360, 120, "Content", new GUIContent("Type the word delete to confirm."))),
			O("PlayerSelection/ErrorMsg/Yes", W("UIButton", 150, 150, 100, 30, "MessageOnClick", "Confirmation", "Content", new GUIContent("OK"))),
			// the exit confirmation (Escape), drawn over the slots under its buttons: its question, Yes quits, No closes it
			O("PlayerSelection/ExitGameConfirmation", W("UIContainer", 200, 200, 400, 200, "Depth", 0)),
			O("PlayerSelection/ExitGameConfirmation/Question", W("UILabel", 20, 20, 360, 100, "Content", new GUIContent("Quit the game?"))),
			O("PlayerSelection/ExitGameConfirmation/Yes", W("UIButton", 80, 150, 100, 30, "MessageOnClick", "OnQuitGameButtonPressed", "MessageDataOnClick", "true", "Content", new GUIContent("Yes"))),
			O("PlayerSelection/ExitGameConfirmation/No", W("UIButton", 220, 150, 100, 30, "MessageOnClick", "OnQuitGameButtonPressed", "Content", new GUIContent("No"))),
			O("PlayerSelection/PopupMsg", W("UIContainer", 200, 20, 400, 60)),
			O("PlayerSelection/PopupMsg/0_Title", W("UILabel", 0, 0, 400, 60), C("UIPopupMessage")),
			// where the members-only popup opens (ContextualPopup.OpenAvatar): shown when the popup is in it, over the slots
			O("PlayerSelection/ContextualPopupMenu", W("UIContainer", 200, 150, 400, 300, "Display", false, "Depth", 0)),
			O("PlayerSelection/TribeSelection", W("UIContainer", 200, 150, 400, 300, "Display", false)),
			O("PlayerSelection/TribeSelection/ConfirmationButton", W("UIButton", 150, 240, 100, 40, "Content", new GUIContent("OK"))),
			O("PlayerSelection/TribeSelectionConfirmation", W("UIContainer", 200, 150, 400, 300, "Display", false)),
			O("PlayerSelection/LoadingTimer", W("UIContainer", 300, 250, 200, 100, "Display", false)),
			O("PlayerSelection/LoadingTimer/Background", W("UILabel", 0, 0, 200, 100)),
		};
		return Tree("PlayerSelection", parts.Concat(Slot(1)).Concat(Slot(2)).Concat(Slot(3)).Concat(SpecialGifting()).ToArray());
	}

	// The avatar editor: the selection and creation screens come in its bundles (AvatarSelectionScene, PlayerSelection, Customization).
	static readonly Obj[] AvatarEditor =
	{
		// under the HUD (depth 2), whose options window opens over it; neither full-screen container is a tooltip of its own
		O("CustomizationGUI", W("UIContainer", 0, 0, 800, 600, "Depth", 3, "TriggerTooltip", false), C("CustomizationGUI", "OnSelect", Voice("OnSelect"), "OnAccept", Voice("OnAccept"),
			"OnPlay", Voice("OnPlay"), "OnError", Voice("OnError"), "OnOpenWindow", Voice("OnOpenWindow"), "OnCreate", Voice("OnCreate"), "OnRandom", Voice("OnRandom"))),
		Tagged("ViewPortCam", "MainCamera", C("Camera")),
		O("PaperDollCam", C("Camera")),
		// the delete window's model, dressed as the character to delete (UISelectionPlayer finds it by name)
		O("PaperDollMonkey", C("Animation"), C("SkinnedMeshCombiner"), C("CustomAvatarController")),
		O("PaperDollMonkey/Body", C("SkinnedMeshRenderer")),
	};

	static void AddGameScenes(Dictionary<string, Obj[]> scenes)
	{
		// the avatar editor's bundles (www/Bundles/<name>.1.unity3d name these resources)
		Player.AddResource("AvatarEditor/AvatarSelectionScene", Tree("AvatarSelectionScene"));
		Player.AddResource("AvatarEditor/PlayerSelection", PlayerSelectionPrefab());
		AddAvatarEditorPrefabs();
		foreach (var scene in new Dictionary<string, Obj[]>
		{
		// game
			["ServerLoadWebConfig"] = new[] { O("WebConfigurationLoader", C("WebConfigurationLoader", "LevelToLoadWhenDone", "ServerInit")) },
			// the flow manager wakes first: the connection (made as the server manager wakes) then registers its callbacks with it
			["ServerInit"] = new[] { GameManagers("ServerPlusLoginScreen") }.Concat(Managers).ToArray(),
			["MQGameLogin"] = LoginScreen,
			["MQGameAvatarEditor"] = AvatarEditor,
			// editor
			["LEInit"] = new[] { GameManagers("LevelEditor") }.Concat(Managers).ToArray(),
		}) scenes.Add(scene.Key, scene.Value);
	}
}
