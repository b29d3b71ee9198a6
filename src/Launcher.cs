/*
 * Drives the launcher window. On start it loads saved settings into the login and settings forms.
 * It then moves between the logged-out, logged-in and settings views by fading UI groups and
 * switching the avatar's state. Login stores the account fields and sets up both tracking objects.
 * Logout and ResetSavedLogin clear those fields, and each of these writes the settings file back
 * through Settings, so the remembered username, token and display choices survive a restart.
 * LaunchGame builds the game's command line from the stored session values and a placeholder
 * template, starts the process and quits.
 */
using UnityEngine;
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using LitJson;

public class Launcher : MonoBehaviour {
	/// <summary>
	/// State names passed to the avatar's SetState; the *_ANIMATION names below go to PlayAnimation
	/// instead.
	/// </summary>
	public const string LOGGED_OUT_STATE = "LoggedOut";
	public const string LOGGED_IN_STATE = "LoggedIn";
	public const string SETTINGS_STATE = "Settings";
	public const string LOGIN_ANIMATION = "Hello01";
	public const string LOGOUT_ANIMATION = "Angry";
	public const string SETTINGS_ANIMATION = "ScratchArse";
	public const string PLAY_GAME_ANIMATION = "AvatarCheer";
	public const string ERROR_ANIMATION = "Cry";

	/// <summary>
	/// Supplies the game install path that StartGame makes absolute and puts into the executable
	/// and argument templates.
	/// </summary>
	public Patcher patcher;
	public string baseUrl;
	public string launcherUrl;
	public string version;
	public string username;
	public string uuid;
	public string authToken;
	public string signupExperience;
	public bool isMember;
	public string trackingShortId;
	public bool isFirstTimeLogin;
	public bool rememberUsername;
	public bool rememberPassword;
	public ulong analyticsId;

	public UiController uiController;
	public Settings settings;
	public StateBasedAnimationController avatar;

	/// <summary>
	/// Per-platform executable and argument templates. %gamePath% becomes the full game path and
	/// %args% the expanded arguments string. On macOS the game is started through open, with its
	/// path quoted and the game arguments after --args.
	/// </summary>
	public string winExe = "%gamePath%/Drararex.exe";
	public string winArguments = "%args%";

	public string osxExe = "open";
	public string osxArguments = "\"%gamePath%\" --args %args%";

	/// <summary>
	/// Template for the game's own arguments. StartGame replaces whichever known placeholders
	/// appear here; the rest, such as %screen-width% in the default, are simply not used. Example:
	/// authToken abc and host h give "+autologin +pk=abc +host=h".
	/// </summary>
	public string arguments = "+autologin +pk=%loginPk% +host=%host%";
	public string backgroundScene = "Scenes/DLC/DLC_CRS_Temple01";
	/// <summary>
	/// The game's resolution, kept and saved as "WxH" text. The launcher window itself is always
	/// forced to 800x600.
	/// </summary>
	public string resolution = "1024x768";
	public bool fullscreen = true;
	public bool onGameClosePopup = true;
	/// <summary>
	/// Holds the int value of Settings.GraphicsQuality. It is saved as the enum name and read back
	/// with Settings.ConvertGraphicsQuality.
	/// </summary>
	public int graphicsQuality = (int) Settings.GraphicsQuality.Auto;
	public bool enableBackgroundScene = true;

	private const int WIDTH = 800;
	private const int HEIGHT = 600;

	/// <summary>
	/// Set in Login. Before any login it keeps DateTime's default, which StartGame would format as
	/// 0001-01-01T00:00:00.
	/// </summary>
	private DateTime dtRegistrationDate;
	private OmnitureLauncherTracking omnitureTracking;
	public KontagentLauncherTracking kontagentTracking;


	public void Start() {

		// The trackers are created first because Login and ResetSavedLogin use them.
		omnitureTracking = new OmnitureLauncherTracking(this);
		kontagentTracking = new KontagentLauncherTracking(this);
		ForceCorrectWindowSize();
		Debug.Log("Version: " + this.version);
		Debug.Log("Platform: " + Application.platform);
		Debug.Log("Presistent data path: " + Application.persistentDataPath);
		Debug.Log("Dry run: " + Settings.dryRun);
		Debug.Log("Commandline arguments: " + System.Environment.CommandLine);

		//Load the scene!
		if (enableBackgroundScene) {
			Application.LoadLevelAdditive(backgroundScene);
		}

		// Settings are loaded before the forms are shown, so the saved username, token flag and
		// display options already fill the forms.
		LoadLocalSettings();

		uiController.debugFooter.UpdateLauncherVersion(version);

		// A zero duration hides the logged-in group at once; the login form is then brought in
		// from opacity 0 over a duration of 1.
		this.HideLoggedInForm(0.0f);
		this.ShowLoginForm(0.0f, 1.0f);
	}

	/// <summary>
	/// If avatar was null until now, earlier state calls only logged and returned, so the
	/// logged-out state is applied here.
	/// </summary>
	public void RegisterAvatar(GameObject avatar) {
		Debug.Log("Avatar registered " + avatar.name);
		this.avatar = avatar.GetComponent<StateBasedAnimationController>();
		Debug.Log("avatar is " + this.avatar);
		SetAvatarAnimationState(LOGGED_OUT_STATE);
	}

	public void PlayAvatarAnimation(string name) {
		// Silently ignored when no avatar is set or the name is null or empty.
		if (avatar == null || string.IsNullOrEmpty(name)) {
			return;
		}

		Debug.Log("Avatar animation is now " + name);
		avatar.PlayAnimation(name);
	}

	/// <summary>
	/// Copies the session values into fields first, because UpdateLocalSettings, the trackers and
	/// StartGame read them from there. registrationDate arrives as text for
	/// Variables.UnixTimeStampToDateTime. The tracker's session id, key, url and enabled flag are
	/// set before TrackLogin is called on it.
	/// </summary>
	public void Login(string username, string uuid, string authToken, bool rememberUsername, bool rememberPassword, bool isFirstTimeLogin, string trackingShortId, ulong analyticsId, bool analyticsEnabled, string analyticsBaseUrl, string analyticsApiKey, bool firstLoginToday, string gender, string dob, string registrationDate, bool isMember, string signupExperience = "") {
		this.username = username;
		this.uuid = uuid;
		this.analyticsId = analyticsId;
		this.authToken = authToken;
		this.rememberUsername = rememberUsername;
		this.rememberPassword = rememberPassword;
		this.isMember = isMember;
		this.signupExperience = signupExperience;
		this.trackingShortId = trackingShortId;
		this.isFirstTimeLogin = isFirstTimeLogin;
		uiController.loggedIn.username = username;
		omnitureTracking.SetVisitorId(this.uuid);

		kontagentTracking.sessionId = this.analyticsId;
		kontagentTracking.apiKey = analyticsApiKey;
		kontagentTracking.baseUrl = analyticsBaseUrl;
		kontagentTracking.enabled = analyticsEnabled;

		// Tells the play button and progress bar that a user is logged in.
		UpdateFooterUserLoggedIn(true);

		HideLoginForm(1.0f);
		ShowLoggedInForm(1.0f, false);

		// Saves now, so a remembered username and token (per the two remember flags) are on disk
		// even if the game is never launched.
		UpdateLocalSettings();
		Debug.Log("raw reg date" + registrationDate);
		// Kept in a field because StartGame later passes it as %analyticsAccountCreated%.
		dtRegistrationDate = Variables.UnixTimeStampToDateTime(registrationDate);
		Debug.Log("reg date" + dtRegistrationDate);
		omnitureTracking.TrackLogin(this.signupExperience, dtRegistrationDate);
		kontagentTracking.TrackLogin(firstLoginToday, dob, gender);

		PlayAvatarAnimation(LOGIN_ANIMATION);
	}

	private void UpdateFooterUserLoggedIn(bool loggedIn) {
		uiController.playButton.userLoggedIn = loggedIn;
		uiController.progressBar.SetUserLoggedIn(loggedIn);
	}

	public void Logout() {
		// Clears the token and ids first; the username stays in its field and is saved again only
		// if rememberUsername is still set.
		ResetSavedLogin();
		uiController.loginForm.EnableLoginButton();
		UpdateFooterUserLoggedIn(false);

		UpdateLocalSettings();

		HideLoggedInForm(1.0f);
		ShowLoginForm(0.0f, 1.0f);
		PlayAvatarAnimation(LOGOUT_ANIMATION);
	}

	/// <summary>
	/// Clears uuid, token and analytics id, and points both trackers at the emptied values. It also
	/// stops the login form from using a saved token and empties its password, then writes settings
	/// so the stored token becomes empty.
	/// </summary>
	public void ResetSavedLogin(bool save = false) {
		uuid = string.Empty;
		authToken = string.Empty;
		analyticsId = 0;
		omnitureTracking.SetVisitorId(uuid);

		kontagentTracking.sessionId = analyticsId;

		uiController.loginForm.doAuthLogin = false;
		uiController.loginForm.password = string.Empty;

		UpdateLocalSettings();
	}

	/// <summary>
	/// Writes settings; the file write is skipped when Settings.dryRun is set, which is the case in
	/// the editor.
	/// </summary>
	public void UpdateLocalSettings() {
		UpdateLocalSettings(Settings.dryRun);
	}

	public void ShowSettingsMenu() {
		ShowSettingsMenu(1.0f);
	}

	public void ShowLoggedInForm() {
		ShowLoggedInForm(1.0f, true);
	}

	/// <summary>
	/// Fades the settings menu in and the logged-in group out, then switches the avatar to its
	/// settings state.
	/// </summary>
	public void ShowSettingsMenu(float duration) {
		UiComponent.TransitionGameObjectComponents(uiController.settingsMenu.gameObject, duration, 0.0f, 1.0f);
		UiComponent.TransitionGameObjectComponents(uiController.loggedIn.gameObject, duration, 0.0f);

		SetAvatarAnimationState(SETTINGS_STATE);
	}

	/// <summary>
	/// Login passes false and leaves the settings menu untouched; the public overload also fades
	/// the menu out.
	/// </summary>
	private void ShowLoggedInForm(float duration, bool transitionSettings = true) {
		UiComponent.TransitionGameObjectComponents(uiController.loggedIn.gameObject, duration, 1.0f);
		if (transitionSettings) {
			UiComponent.TransitionGameObjectComponents(uiController.settingsMenu.gameObject, duration, 0.0f);
		}

		SetAvatarAnimationState(LOGGED_IN_STATE);
	}

	private void HideLoggedInForm(float duration) {
		UiComponent.TransitionGameObjectComponents(uiController.loggedIn.gameObject, duration, 0.0f);
	}

	private void HideLoginForm(float duration) {
		UiComponent.TransitionGameObjectComponents(uiController.loginForm.gameObject, duration, 0.0f);
	}

	private void ShowLoginForm(float duration) {
		UiComponent.TransitionGameObjectComponents(uiController.loginForm.gameObject, duration, 1.0f);

		SetAvatarAnimationState(LOGGED_OUT_STATE);
	}

	private void ShowLoginForm(float opacity, float duration) {
		UiComponent.TransitionGameObjectComponents(uiController.loginForm.gameObject, duration, opacity, 1.0f);

		SetAvatarAnimationState(LOGGED_OUT_STATE);
	}

	/// <summary>
	/// Marks the game as ready to play for the play button and progress bar, and shows the
	/// installed version in the debug footer.
	/// </summary>
	public void GameUpToDate(string version) {
		uiController.debugFooter.UpdateGameVersion(version);
		uiController.playButton.gameUpToDate = true;
		uiController.progressBar.SetGameUpToDate(true);
	}

	public void LaunchWebsite() {
		Application.OpenURL(baseUrl);
	}

	public void LaunchUrl(string url) {
		// Placeholders in url are expanded by Variables.ReplaceUrlVariables before the browser is
		// opened.
		url = Variables.ReplaceUrlVariables(url);
		Debug.Log("Launching url " + url);

		Application.OpenURL(url);
	}

	public void UpdateStatusText(string txt) {
		uiController.progressBar.UpdateStatusMessage(txt);
	}

	public void UpdateStatusProgress(int percent) {
		uiController.progressBar.UpdateProgress(percent);
	}

	/// <summary>
	/// Process.Start returns once the game process is created, so the launcher quits right after
	/// starting it.
	/// </summary>
	public void LaunchGame(string token, string host, int width, int height) {
		StartGame(token, host, width, height);
		QuitLauncher();
	}

	private void StartGame(string token, string host, int width, int height) {
		// Records the requested size as the saved resolution before building the command; for
		// example, 1280 and 720 give "1280x720".
		resolution = width + "x" + height;
		UpdateLocalSettings();

		// Only the macOS player uses the open-based templates; Windows and the editors use the
		// Windows ones.
		string gameExe = (Application.platform == RuntimePlatform.OSXPlayer) ? osxExe : winExe;
		string gameArguments = Application.platform == RuntimePlatform.OSXPlayer ? osxArguments : winArguments;

		string gamePath = System.IO.Path.GetFullPath(patcher.getGamePath());

		// %fullscreen% becomes "+fullscreen" or nothing, booleans become lowercase text, and a
		// null trackingShortId becomes the text "null".
		string gameArgs = arguments
			.Replace("%screen-width%", width.ToString())
			.Replace("%screen-height%", height.ToString())
			.Replace("%host%", host)
			.Replace("%sid%", token)
			.Replace("%graphicsQuality%", this.graphicsQuality.ToString())
			.Replace("%fullscreen%", fullscreen ? "+fullscreen" : string.Empty)
			.Replace("%analyticsSid%", kontagentTracking.sessionId.ToString())
			.Replace("%analyticsAccountCreated%", dtRegistrationDate.ToString("yyyy-MM-ddTHH:mm:ss"))
			.Replace("%loginPk%", this.authToken)
			.Replace("%username%", this.username)
			.Replace("%onGameClosePopup%", this.onGameClosePopup.ToString().ToLower())
			.Replace("%trackingShortId%", trackingShortId != null ? trackingShortId : "null")
			.Replace("%firstTimeLogin%", isFirstTimeLogin ? "true" : "false");

		// Example on macOS with the default templates: gameExe stays "open", and the arguments
		// become the quoted game path, then --args, then gameArgs.
		gameExe = gameExe.Replace("%gamePath%", gamePath);
		gameArguments = gameArguments.Replace("%gamePath%", gamePath).Replace("%args%", gameArgs);

		Debug.Log("Launching " + gameExe);

		System.Diagnostics.Process.Start(gameExe, gameArguments);
	}

	private void QuitLauncher() {
		Application.Quit();
	}

	private void UpdateLocalSettings(bool dryRun) {
		// Starts from the cached settings object when a file was loaded, so the launcher fields
		// are updated in place and the patcher section is kept. Without a file it starts from
		// defaults.
		Settings.LocalSettings settingsObj = settings.GetLocalSettings();
		if (settingsObj == null) {
			Debug.Log("No local settings found. Using the internal default local settings.");
			settingsObj = settings.CreateDefaultLocalSettings();
		}
		// Username and token are written only when their remember flags are set, otherwise as
		// empty text, which LoadLocalSettings treats as absent.
		settingsObj.launcher.username = rememberUsername ? this.username : string.Empty;
		settingsObj.launcher.resolution = resolution;
		// Example: 3 is written as "Auto".
		settingsObj.launcher.graphicsQuality = ((Settings.GraphicsQuality) graphicsQuality).ToString();
		settingsObj.launcher.authToken = rememberPassword ? this.authToken : string.Empty;
		// Booleans are written as lowercase text to match the == "true" checks in
		// LoadLocalSettings.
		settingsObj.launcher.fullscreen = fullscreen.ToString().ToLower();
		settingsObj.launcher.onGameClosePopup = onGameClosePopup.ToString().ToLower();
		settings.WriteLocalSettings(settingsObj, dryRun);
	}

	private void SetAvatarAnimationState(string name) {
		if (avatar == null) {
			Debug.Log("Avatar is null");
			return;
		}
		Debug.Log("Avatar state is now " + name);
		avatar.SetState(name);
	}

	private void ForceCorrectWindowSize() {
		// Fixed 800x600 windowed size for the launcher, independent of the game resolution saved
		// in settings.
		Screen.SetResolution(WIDTH, HEIGHT, false);
		Screen.fullScreen = false;
	}

	private void LoadLocalSettings() {// Default values
		// Default news is set before the early return, so it shows even without a settings file;
		// in that case every other field keeps its inspector value.
		uiController.loggedIn.news = "No news!";

		Settings.LauncherSettings localSettings = settings.GetLocalLauncherSettings();
		if (localSettings == null) {
			return;
		}

		baseUrl = localSettings.baseUrl;
		launcherUrl = localSettings.launcherUrl;
		uiController.loggedIn.news = localSettings.defaultNews;
		if (!string.IsNullOrEmpty(localSettings.username)) {
			uiController.loginForm.username = localSettings.username;
			uiController.loginForm.rememberUsername = true;
		} else {
			uiController.loginForm.rememberUsername = false;
		}

		// A saved token switches the form to token login, turns remember password on and puts a
		// fixed non-empty value in the password field.
		if (!string.IsNullOrEmpty(localSettings.authToken)) {
			authToken = localSettings.authToken;
			uiController.loginForm.doAuthLogin = true;
			uiController.loginForm.password = "password";
			uiController.loginForm.rememberPassword = true;
		} else {
			uiController.loginForm.doAuthLogin = false;
			uiController.loginForm.rememberPassword = false;
		}

		if (!string.IsNullOrEmpty(localSettings.graphicsQuality)) {
			// Names that do not parse fall back to Auto inside ConvertGraphicsQuality.
			this.graphicsQuality = Settings.ConvertGraphicsQuality(localSettings.graphicsQuality);
			uiController.settingsMenu.UpdateGraphicsSettings(this.graphicsQuality);
		}

		if (!string.IsNullOrEmpty(localSettings.resolution)) {
			this.resolution = localSettings.resolution;
			uiController.settingsMenu.UpdateResolutionSettings(this.resolution);
		}

		if (!string.IsNullOrEmpty(localSettings.fullscreen)) {
			this.fullscreen = localSettings.fullscreen == "true";
			uiController.settingsMenu.UpdateFullscreenSettings(this.fullscreen);
		}

		if (!string.IsNullOrEmpty(localSettings.fullscreen)) {
			this.fullscreen = localSettings.fullscreen == "true";
			uiController.settingsMenu.UpdateFullscreenSettings(this.fullscreen);
		}

		if (!string.IsNullOrEmpty(localSettings.onGameClosePopup)) {
			// Only the exact text "true" turns the popup on; any other non-empty text turns it
			// off.
			this.onGameClosePopup = localSettings.onGameClosePopup == "true";
			uiController.settingsMenu.UpdateOnGameClosePopupSettings(this.onGameClosePopup);
		}

		// The menu's quality is synced even when nothing was saved, so it matches this field's
		// current value.
		uiController.settingsMenu.graphicsQuality = this.graphicsQuality;

		uiController.loggedIn.LoadNews(localSettings.newsUrl);
	}
}
