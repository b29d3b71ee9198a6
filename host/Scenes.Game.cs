// The start: the scenes of the game and the level editor (the objects each holds, with their inspector values).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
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

	static void AddGameScenes(Dictionary<string, Obj[]> scenes)
	{
		foreach (var scene in new Dictionary<string, Obj[]>
		{
		// game
			["ServerLoadWebConfig"] = new[] { GameManagers("ServerPlusLoginScreen"), O("WebConfigurationLoader", C("WebConfigurationLoader", "LevelToLoadWhenDone", "ServerInit")) },
			["ServerInit"] = Managers,
			["MQGameLogin"] = LoginScreen,
			["MQGameAvatarEditor"] = AvatarEditor,
			// editor
			["LEInit"] = new[] { GameManagers("LevelEditor") }.Concat(Managers).ToArray(),
		}) scenes.Add(scene.Key, scene.Value);
	}
}
