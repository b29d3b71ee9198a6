// The start: the scenes of the desktop launcher (the objects they hold, with their inspector values).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	static void AddLauncherScenes(Dictionary<string, Obj[]> scenes)
	{
		foreach (var scene in new Dictionary<string, Obj[]>
		{
		// launcher: the screen's forms draw themselves (UiComponent) at their dimensions
			["Launcher"] = new[]
			{
				// Play starts the installed game (the patch's game/Drararex.exe, a shell script here) through sh, as osxExe "open" does on a Mac
				O("Launcher", C("Launcher", "patcher", "@Patcher", "uiController", "@UI", "settings", "@Settings", "version", "1.0.0", "baseUrl", Web,
					"arguments", "+autologin +sid=%sid% +host=%host% +screen-width=%screen-width% +screen-height=%screen-height% +quality=%graphicsQuality% %fullscreen% +ongameclosepopup=%onGameClosePopup%", "winExe", "/bin/sh", "winArguments", "%gamePath%/Drararex.exe %args%")),
				O("Patcher", C("Patcher", "launcher", "@Launcher", "settings", "@Settings", "patchBaseUrl", Web + "/Game/dlc")),
				O("Settings", C("Settings", "winSettingsPath", "/run/settings.txt", "osxSettingsPath", "/run/settings.txt")),
				O("UI", C("UiController", "launcher", "@Launcher", "progressBar", "@UI/ProgressBar", "debugFooter", "@UI/DebugFooter", "playButton", "@UI/PlayButton",
					"loggedIn", "@UI/LoggedIn", "loginForm", "@UI/LoginForm", "settingsButton", "@UI/LoggedIn/SettingsButton", "settingsMenu", "@UI/SettingsMenu", "errorFlasher", "@UI/ProgressBar")),
				O("UI/LoginForm", C("LoginForm", "uiController", "@UI", "dimensions", new Rect(500, 150, 280, 260), "fieldDimensions", new Rect(0, 0, 240, 30),
					"usernameOffset", new Rect(20, 20, 0, 0), "passwordOffset", new Rect(20, 70, 0, 0), "rememberUsernameDimensions", new Rect(20, 110, 20, 20),
					"rememberPasswordDimensions", new Rect(140, 110, 20, 20), "loginButtonOffset", new Rect(20, 140, 240, 40), "forgotTextDimensions", new Rect(20, 190, 120, 20),
					"forgotUsernameDimensions", new Rect(70, 190, 70, 20), "forgotPasswordDimensions", new Rect(160, 190, 70, 20), "createAccountDimensions", new Rect(20, 220, 240, 20))),
				O("UI/LoggedIn", C("LoggedIn", "uiController", "@UI", "dimensions", new Rect(500, 150, 280, 260), "welcomeDimensions", new Rect(20, 20, 240, 30),
					"newsDimensions", new Rect(20, 60, 240, 120), "logoutDimensions", new Rect(20, 200, 100, 20))),
				O("UI/PlayButton", C("PlayButton", "uiController", "@UI", "dimensions", new Rect(560, 480, 160, 60), "playButtonOffset", new Rect(0, 0, 160, 60))),
				// the settings button is reached from the logged-in panel (fading with it), as the settings screen's Save and Cancel go back to that panel
				O("UI/LoggedIn/SettingsButton", C("SettingsButton", "uiController", "@UI", "dimensions", new Rect(740, 20, 40, 40), "settingsButtonDimensions", new Rect(0, 0, 40, 40))),
				// the settings screen, hidden until its button: its choosers (graphics, resolution, full screen; the on-close popup for members), each list opening under its button, and Save and Cancel
				O("UI/SettingsMenu", C("SettingsMenu", "uiController", "@UI", "opacity", 0f, "dimensions", new Rect(200, 100, 400, 400), "graphicsSettingsDimensions", new Rect(150, 40, 200, 30),
					"resolutionSettingsDimensions", new Rect(150, 90, 200, 30), "fullscreenSettingsDimensions", new Rect(150, 140, 200, 30), "onGameClosePopupDimensions", new Rect(150, 190, 200, 30),
					"dropdownListYOffset", 30f, "dropdownScrollbaroffset", 15f, "saveButtonDimensions", new Rect(40, 340, 140, 40), "cancelButtonDimensions", new Rect(220, 340, 140, 40))),
				O("UI/ProgressBar", C("ProgressBar", "uiController", "@UI", "dimensions", new Rect(20, 550, 520, 30), "messageDimensions", new Rect(0, 0, 520, 15),
					"progressBarInnerDimensions", new Rect(0, 18, 520, 12)), C("Flasher")),
				O("UI/DebugFooter", C("DebugFooter", "uiController", "@UI", "dimensions", new Rect(0, 585, 800, 15))),
			},
			// the launcher's own updater (a program of its own: it starts the launcher when that is up to date); the launcher
		// is installed in launcher/ beside the host's folder, as the game patch's game/ is
			["LauncherPatcher"] = new[]
			{
				O("LauncherPatcher", C("Settings", "winSettingsPath", "/run/settings.txt", "osxSettingsPath", "/run/settings.txt"),
					C("LauncherPatcherUi", "progressBarDimensions", new Rect(0, 0, 400, 20), "progressBarInnerDimenions", new Rect(0, 0, 400, 20), "messageDimensions", new Rect(0, 0, 400, 20)),
					C("LauncherPatcher", "settings", "@LauncherPatcher", "ui", "@LauncherPatcher", "baseUrl", Web,
						"launcherPathWin", "/../launcher", "launcherExePathWin", "/launcher.exe")),
			},
		}) scenes.Add(scene.Key, scene.Value);
	}
}
