// The start: the scenes of the game and the level editor (the objects each holds, with their inspector values).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	static Obj GameManagers(string flow) { return O("GameManagers", C("GameFlowManager", "UsedGameflow", flow)); }
	// A UI widget as the scene holds it: the engine fills a serialized class field (the window options) even when left at its defaults.
	static Comp W(string type, float x, float y, float w, float h, params object[] values)
	{
		return UI(type, x, y, w, h, new object[] { "RenderWindow.WindowOptions.ScreenWidth", false }.Concat(values).ToArray());
	}

	// The managers that the client's init scene holds: they move under the kept "__Managers" folder.
	static readonly Obj[] Managers =
	{
		O("ServerManager", C("ServerManager"), C("Login")),
		O("SceneData", C("SceneData", "DownloadManager", "@DownloadManager", "BackgroundDownloadManager", "@BackgroundDownloadManager",
			"DownloadFailureHandlerGameObject", "@DownloadFailureHandler")),
		// the sync manager moves its object into the level folder (dropped at each level change): an object of its own
		O("SyncManager", C("SyncManager")),
		O("DownloadManager", C("AssetBundleDownloadManager")),
		O("BackgroundDownloadManager", C("AssetBundleDownloadManager")),
		O("DownloadFailureHandler", C("DownloadFailureHandler", "DownloadManagerGameObject", "@DownloadManager")),
		O("XMLBundleManager", C("XMLBundleManager")),
		O("LoadingScreen", W("UIContainer", 0, 0, 800, 600), C("UILoading", "LoadingDefault", "@LoadingScreen/LoadingDefault")),
		O("LoadingScreen/LoadingDefault", W("UIContainer", 0, 0, 800, 600)),
		O("PerformanceTools", C("PerformanceToolsManager")),
		// the slash-command line (SlashCommands: its text field, inside the "SlashCommands" container)
		O("SlashCommands", W("UIContainer", 0, 560, 800, 30, "Display", false)),
		O("SlashCommands/CommandLine", W("UITextField", 0, 0, 800, 30), C("SlashCommands")),
		// the warning popup (UIWarningMsg): its title, the two backgrounds and the quit button
		O("WarningMsg", W("UIContainer", 200, 200, 400, 200, "Display", false), C("UIWarningMsg")),
		O("WarningMsg/YellowBG", W("UILabel", 0, 0, 400, 200)),
		O("WarningMsg/OrangeBG", W("UILabel", 0, 0, 400, 200)),
		O("WarningMsg/Title", W("UILabel", 20, 20, 360, 120)),
		O("WarningMsg/Quit", W("UIButton", 150, 150, 100, 30, "Content", new GUIContent("OK"))),
		O("DebugTools", W("UIContainer", 0, 0, 200, 20), C("DebugToolsManager", "DebugToolPrefab", O("DebugTool", W("UIButton", 0, 0, 200, 20)))),
		O("DebugTools/DebugError", W("UIContainer", 0, 20, 400, 40, "Display", false)),
		O("DebugTools/DebugError/DebugErrorLabel", W("UILabel", 0, 0, 400, 40)),
	};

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

	// The avatar editor: the selection and creation screens come in its bundles (AvatarSelectionScene, PlayerSelection, Customization).
	static readonly Obj[] AvatarEditor =
	{
		O("CustomizationGUI", W("UIContainer", 0, 0, 800, 600), C("CustomizationGUI", "OnSelect", Sound("OnSelect"), "OnAccept", Sound("OnAccept"),
			"OnPlay", Sound("OnPlay"), "OnError", Sound("OnError"), "OnOpenWindow", Sound("OnOpenWindow"), "OnCreate", Sound("OnCreate"), "OnRandom", Sound("OnRandom"))),
		Tagged("ViewPortCam", "MainCamera", C("Camera")),
		O("PaperDollCam", C("Camera")),
	};

	static void AddGameScenes(Dictionary<string, Obj[]> scenes)
	{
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
