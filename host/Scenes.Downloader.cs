// The start: the scene of the asset downloader (the objects it holds, with their inspector values).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	static void AddDownloaderScenes(Dictionary<string, Obj[]> scenes)
	{
		// main assets of the placeholder bundles www/Audio/MUS_Default and www/Bundles.vgmt/chickenZapper1 (a silent clip, an empty item prefab)
		Player.AddResource("Audio/MUS_Default", AudioClip.Create("MUS_Default", 0, 1, 44100, false, false));
		Player.AddResource("VirtualGoods/chickenZapper1", Player.CreatePrefab("chickenZapper1", go => { }));
		foreach (var scene in new Dictionary<string, Obj[]>
		{
		// downloader
			["Downloader"] = new[]
			{
				GameManagers("Downloader"),
				// the error texts wake before SceneData, as in the game's init scene: XMLBundleManager's copy reads and unloads their bundle alone
				Managers.First(o => o.Path == "ErrorMessages"),
				O("BackgroundDownloadManager", C("AssetBundleDownloadManager")),
				// the downloader's list goes through a manager of its own (SceneData's second one, so it hears of every bundle): the XML loaders and
				// the failure handler's retries ask single bundles of SceneData's first manager, and each request resets a manager's counts
				O("DownloaderMain", C("SceneData", "DownloadManager", "@AssetBundleDownloadManager", "BackgroundDownloadManager", "@BackgroundDownloadManager",
					"DownloadFailureHandlerGameObject", "@DownloadFailureHandler"), C("DownloaderGUI"),
					C("DownloaderMain", "MyAssetBundleDownloadManager", "@BackgroundDownloadManager", "MyDownloadFailureHandler", "@DownloadFailureHandler")),
				O("AssetBundleDownloadManager", C("AssetBundleDownloadManager")),
				O("DownloadFailureHandler", C("DownloadFailureHandler", "DownloadManagerGameObject", "@AssetBundleDownloadManager")),
				O("UI/Labels/_Title", C("GUIText")), O("UI/Labels/Files", C("GUIText")), O("UI/Labels/Bytes", C("GUIText")),
				O("UI/Labels/Status", C("GUIText")), O("UI/Labels/Warning", C("GUIText")),
				O("UI/Progress Bars/File Progress", C("GUITexture", "pixelInset", new Rect(340, 300, 105, 10))),
				O("UI/Progress Bars/Bytes Progress", C("GUITexture", "pixelInset", new Rect(340, 320, 105, 10))),
				// the confirmation: hidden until DownloaderGUI opens it (a refused log-in never does), in front of the warning popup, which tells of a lost bundle too
				O("UI/ConfirmationMsg", W("UIContainer", 250, 200, 300, 150, "Display", false, "Depth", 0), C("UIConfirmation")),
				O("UI/ConfirmationMsg/Background", W("UILabel", 0, 0, 300, 150, "Content", new GUIContent(""))),
				O("UI/ConfirmationMsg/Title", W("UIText", 10, 10, 280, 80, "Content", new GUIContent(""))),
				O("UI/ConfirmationMsg/Yes", W("UIButton", 40, 100, 100, 30, "MessageOnClick", "Confirmation", "MessageDataOnClick", "true")),
				O("UI/ConfirmationMsg/No", W("UIButton", 160, 100, 100, 30, "MessageOnClick", "Confirmation", "MessageDataOnClick", "false")),
			}
			// the client's managers (log-in, XML bundles, loading screen, warning popup, tools), not its SceneData and download managers (the downloader holds its own):
			// the notifier shows a refused log-in on the popup; a lost bundle is retried, then told to the downloader's confirmation and to the popup
			.Concat(Managers.Where(o => !new[] { "ErrorMessages", "SceneData", "DownloadManager", "BackgroundDownloadManager", "DownloadFailureHandler" }.Contains(o.Path)))
			.Concat(LoadingScreenTemplate()).Concat(Enumerable.Range(0, 16).Select(i => O("UI/Monkey Animation/V2_MonkeyRun_" + i.ToString("00"), C("GUITexture", "pixelInset", new Rect(370, 220, 64, 64))))).ToArray(),
		}) scenes.Add(scene.Key, scene.Value);
	}

	// The loading screen's default prefab (UILoading.LoadingScreenDefault: InstantiateLoadingScreen finds these children by name)
	// as a hidden scene object that Instantiate copies; without it every finished download stops at UILoading.SetDownloadInfos.
	static IEnumerable<Obj> LoadingScreenTemplate()
	{
		var labels = new[] { "5_HintContainer/0_Title", "5_HintContainer/1_Text", "12_LevelTitle", "11_LevelTitleHighlight", "ControlHintDisplay", "GameIntroText",
			"0_Background", "3_GreenBackground", "4_ProgressBarContainer/ProgressBar", "4_ProgressBarContainer/ProgressBarText", "9_LoginError" };
		yield return O("LoadingScreenDefault", W("UIContainer", 0, 0, 800, 600, "Display", false));
		foreach (var c in new[] { "8_EventMSGContainer", "5_HintContainer", "4_ProgressBarContainer" }) yield return O("LoadingScreenDefault/" + c, W("UIContainer", 0, 0, 800, 600));
		foreach (var l in labels) yield return O("LoadingScreenDefault/" + l, W("UILabel", 0, 0, 100, 20, "Content", new GUIContent("")));
		foreach (var f in new[] { "1_LeftFoliage", "2_RightFoliage" }) yield return O("LoadingScreenDefault/" + f, W("UILabel", 0, 0, 100, 20, "Content", new GUIContent("")), C("UITransitionHandler"));
		yield return O("LoadingScreen", C("UILoading", "LoadingScreenDefault", "@LoadingScreenDefault"));
	}
}
