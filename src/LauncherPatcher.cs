/*
 * Updates the launcher itself before running it. Start reads the patcher section of the settings,
 * or defaults, and builds a PatchUtils for that base url and environment. It then compares the
 * launcher version recorded on disk with the latest one fetched from the server. When they differ,
 * it downloads the platform zip and hands it to Installer together with a package record holding
 * the new launcher entry. When they match, or once an install succeeds, it starts the launcher
 * executable and quits; status text and progress go to LauncherPatcherUi.
 */
using UnityEngine;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

public class LauncherPatcher : MonoBehaviour {
	public Settings settings;
	/// <summary>
	/// Filled as {0} environment base url, {1} platform and {2} version; for example, base B with
	/// environment qa2, win32 and 1.2 give B/qa2/launcher/win32/1.2.zip.
	/// </summary>
	public string patchUrlFormat = "{0}/launcher/{1}/{2}.zip";
	/// <summary>
	/// Sent as srcVersion "launcherPatcher-1.0.0" in the latest-info request.
	/// </summary>
	public string version = "1.0.0";

	public string patchBaseUrl;

	public string baseUrl;
	public LauncherPatcherUi ui;

	public string onErrorStatus = "An error occurred";
	public string onInstallCompleteStatus = "Installation complete";
	public string onCheckingForUpdatesStatus = "Checking for updates";
	public string onDownloadStatus = "Dowloading an update to the launcher";
	public string onInstallingStatus = "Installing update";

	/// <summary>
	/// Appended to PatchUtils.GetMainInstallPath(), which already ends in "/.". So "./.." yields
	/// "/../.." (two levels above the executable's folder) and "." yields "/.." (one level).
	/// </summary>
	public string launcherPathWin = "./..";
	public string launcherPathOsx = ".";

	public string launcherExePathWin = "/launcher/launcher.exe";
	public string launcherExePathOsx = "/launcher.app";

	/// <summary>
	/// In the editors this is "."; elsewhere it is the executable's folder plus a slash.
	/// </summary>
	public string commandlinPath = Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor ? "." : System.IO.Path.GetDirectoryName(System.Environment.GetCommandLineArgs()[0]) + '/';

	public Patcher.Environment environment;

	private Versioning.PackageInfo currentVersion;
	private Versioning.PackageInfo latestVersion;
	private Versioning.VersionManager versionManager;
	private Installer installer;
	private PatchUtils patchUtils;

	public void Awake() {
		versionManager = new Versioning.VersionManager();
		// Installer gets the progress, failure and success callbacks here, before Start begins
		// patching.
		installer = new Installer(OnProgressUpdate, OnInstallFailed, OnInstallSucceeded);
	}

	public void Start() {
		Screen.SetResolution(470, 100, false);
		Screen.fullScreen = false;
		Debug.Log("Version: " + this.version);
		Debug.Log("Platform: " + Application.platform);
		Debug.Log("Presistent data path: " + Application.persistentDataPath);
		Debug.Log("Dry run: " + Settings.dryRun);
		Debug.Log("CLI: " + System.Environment.CommandLine);

		Settings.PatcherSettings localPatcherSettings = settings.GetLocalPatcherSettings();
		// Defaults are used in memory only; nothing is written to the settings file here.
		if (localPatcherSettings == null) {
			Settings.LocalSettings localSettings = settings.CreateDefaultLocalSettings();
			localPatcherSettings = localSettings.patcher;
		}

		patchBaseUrl = localPatcherSettings.baseUrl;
		environment = localPatcherSettings.env;
		patchUtils = new PatchUtils(patchBaseUrl, patchUrlFormat, environment);

		Debug.Log("CLI Path: " + commandlinPath);
		Debug.Log("CLI Path absolute: " + System.IO.Path.GetFullPath(commandlinPath));

		PatchLauncher();

	}

	/// <summary>
	/// Unity calls Start before the first Update, so patchUtils exists here. While a download runs,
	/// its 0 to 1 progress drives the bar.
	/// </summary>
	public void Update() {
		if (!patchUtils.IsPatching()) {
			return;
		}

		ui.progress = patchUtils.GetProgress();
	}

	private void PatchLauncher() {
		SetStatus(onCheckingForUpdatesStatus);
		OnProgressUpdate(0.0f);
		// Reads the locally recorded version first, then fetches the latest info asynchronously;
		// the result arrives in OnPackageInfo or OnLatestInfoDownloadFail.
		currentVersion = versionManager.GetCurrentVersionInfo(patchUtils.GetCurrentInfoPath());
		StartCoroutine(versionManager.GetLatestVersionInfo(patchUtils.GetLatestInfoUrl("launcherPatcher-" + this.version), OnPackageInfo, OnLatestInfoDownloadFail));
	}

	private void OnLatestInfoDownloadFail(string error) {
		Debug.Log("Error when downloading latest info: " + error);
		SetStatus("An error occurred while trying to patch the game. Please try again later.");
	}

	private void OnPackageInfo(Versioning.PackageInfo info) {
		Debug.Log("Package info received");
		if (info == null) {
			Debug.Log("Nothing to compare the current version to");
			OnInstallFailed("Could not retrieve latest patch information. Try again later");
			return;
		}

		// With no local record, the current launcher entry is null, and IsUpToDate compares that
		// null with the latest entry.
		Versioning.AppInfo currentLauncherVersion = currentVersion != null ? currentVersion.launcher : null;
		Versioning.AppInfo latestLauncherVersion = info.launcher;
		if (Versioning.VersionManager.IsUpToDate(currentLauncherVersion, latestLauncherVersion)) {
			Debug.Log("Installation is up to date");
			OnUpToDate();
			return;
		}

		// The record handed to Installer reuses the current one, or an empty one, so its other
		// entries are kept and only the launcher entry is replaced.
		latestVersion = currentVersion != null ? currentVersion : Versioning.VersionManager.CreateEmptyPackageInfo();
		latestVersion.launcher = info.launcher;

		Debug.Log("Installation needs patching");
		DownloadPatch(info);
	}

	private void DownloadPatch(Versioning.PackageInfo packageInfo) {
		SetStatus(onDownloadStatus);

		string platform = PatchUtils.GetPlatform();
		string latestLauncherVersion = packageInfo.launcher.version;
		string patchUrl = patchUtils.GetPatchUrl(platform, latestLauncherVersion);
		StartCoroutine(patchUtils.DownloadPatch(patchUrl, OnPatchDownloaded, OnInstallFailed));
	}

	private void OnPatchDownloaded(ref byte[] patch) {
		SetStatus(onInstallingStatus);

		string launcherPath;
		Installer.Script script = null;

		// On macOS the installer also runs a recursive chmod 775 on the launcher app path; other
		// platforms pass no script.
		if (Application.platform == RuntimePlatform.OSXPlayer) {
			launcherPath = patchUtils.GetMainInstallPath() + launcherPathOsx;
			script = new Installer.Script("chmod", "-R 775 '" + GetMacLauncherPath() + "'");
		} else {
			launcherPath = patchUtils.GetMainInstallPath() + launcherPathWin;
		}

		// Installs under the platform's launcher path, with the info file path and the updated
		// record; Settings.dryRun is passed through.
		installer.InstallTo(launcherPath, patchUtils.GetCurrentInfoPath(), ref patch, script, latestVersion, Settings.dryRun, false);		
	}

	private void SetStatus(string status) {
		Debug.Log("Status is now " + status);
		ui.message = status;
	}

	private void OnProgressUpdate(float status) {
		ui.progress = status;
	}

	private void OnInstallSucceeded(string gamePath) {
		OnUpToDate();
	}

	/// <summary>
	/// Shows the message after the error prefix, for example "An error occurred: ...", and empties
	/// the bar; the patcher does not launch anything after a failure.
	/// </summary>
	private void OnInstallFailed(string message) {
		SetStatus(onErrorStatus + ": " + message);

		OnProgressUpdate(0.0f);
	}

	private void OnUpToDate() {
		OnProgressUpdate(1.0f);
		SetStatus(onInstallCompleteStatus);
		LaunchLauncher();
	}

	private void LaunchLauncher() {
		string launcher;
		// Windows example: executable folder A/B/C gives A/B/C/./../../launcher/launcher.exe,
		// which resolves to A/launcher/launcher.exe.
		if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) {
			launcher = patchUtils.GetMainInstallPath() + launcherPathWin + launcherExePathWin;
			string fullPath = System.IO.Path.GetFullPath(launcher);
			Debug.Log("Launching the launcher: (" + launcher + ") " + fullPath);
			System.Diagnostics.Process.Start(fullPath);		
		} else {
			launcher =  GetMacLauncherPath();
			// Single-quoted because the path is passed as the argument text to open.
			string fullPath = "'" + System.IO.Path.GetFullPath(launcher) + "'";
			Debug.Log("Launching the launcher: (" + launcher + ") open " + fullPath);
			System.Diagnostics.Process.Start("open", fullPath);
		}

		Application.Quit();
	}

	/// <summary>
	/// Three directories above the executable's folder; for example, A/B/C/D gives
	/// A/B/C/D/./../../..//launcher.app, which resolves to A/launcher.app.
	/// </summary>
	private string GetMacLauncherPath() {
		return patchUtils.GetMainInstallPath() + "/../../../" + launcherExePathOsx;
	}
}
