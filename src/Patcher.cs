/*
 * Unity component that checks the installed game version against the server and, when a newer one
 * exists, downloads and installs the patch. Awake creates the VersionManager and Installer, and
 * Start applies local settings and builds PatchUtils. PatchGame then starts a callback chain:
 * OnPackageInfo either finishes in OnUpToDate or starts DownloadPatch. DownloadPatch leads to
 * OnPatchDownloaded and the Installer, which reports back through the progress, failure and
 * success callbacks. currentVersion and latestVersion carry state between callbacks, and Update
 * pushes progress to the launcher each frame.
 */
using UnityEngine;
using System.IO;
using Versioning;

public class Patcher : MonoBehaviour {
    public bool isUpToDate = false;
    /// <summary>
    /// Fraction from 0 to 1, written by download and installer callbacks and turned into a
    /// percentage by Update.
    /// </summary>
    public float progress = 0;

    public string patchBaseUrl;
    public string patchUrlFormat = "{0}/game/{1}/{2}.zip";

	public enum Environment { mainline, qa, qa2, stage, live };
	public Environment environment = Environment.mainline;

	/*
	 * These paths represent the path to the game relative to the launcher
	 * from where the launcher would find it after it has been patched
	 */
	public string osxGamePath = "/../../../Drararex.app";
	/// <summary>
	/// getGamePath joins the executable's directory, launcherPath and one of these paths, e.g.
	/// /apps/launcher + /. + /../game.
	/// </summary>
	public string winGamePath = "/../game";
	public string launcherPath = "/.";

	/*
	 * This is the command that is run against the game after installation
	 */
	public string osxPostInstallCommand = "chmod";
	//							775 so that all users (i.e. mobile) can execute with own credentials
	public string osxPostInstallCommandArguments = "-R 775 %path%";

	/// <summary>
	/// Empty by default, so outside the OSX player the Installer skips the post-install step.
	/// </summary>
	public string winPostInstallCommand = string.Empty;
	public string winPostInstallCommandArguments = string.Empty;
	
	/*
	 * Must override all these
	 */
	public string onCheckStatus       = "Checking for a newer version of the game";
	public string onDownloadStatus    = "Downloading patch";
	public string onInstallingStatus  = "Installing patch";
	public string onUpToDateStatus    = "Up to date";
	public string onErrorStatus       = "An error occurred";
	
	/// <summary>
	/// Directory of the first command-line argument, the running executable's path; evaluated when
	/// the component is created.
	/// </summary>
	private string commandlinPath = Path.GetDirectoryName(
            System.Environment.GetCommandLineArgs()[0]
            );


    private PackageInfo currentVersion;

    /**
     * Checks out the environment to see if the game really
     * needs an install/update
     */
	public void Awake() {
        versionManager = new VersionManager();
        // The Installer reports back only through this component's private callbacks.
        installer = new Installer(OnProgressUpdate, OnInstallFailed, OnInstallSucceeded);
    }
    
    public void Start()
    {
        // Local settings, when present, replace the inspector values before PatchUtils is built
        // from them; Update needs patchUtils, which Unity's Start-before-Update order provides.
        Settings.PatcherSettings pSettings = settings.GetLocalPatcherSettings();
        
        if(pSettings != null) { 
            patchBaseUrl = pSettings.baseUrl;
            patchUrlFormat = pSettings.urlFormat;
            environment = pSettings.env;
        }

        patchUtils = new PatchUtils(patchBaseUrl, patchUrlFormat, environment);

        PatchGame();
    }

    // Handle the logic involved with checking and updating the game
	public void PatchGame() {
		// Resets state for a fresh check; the result arrives asynchronously in OnPackageInfo or
		// OnInstallFailed.
		isUpToDate = false;
		
        SetStatus(onCheckStatus);
        OnProgressUpdate(0f);

		currentVersion = versionManager.GetCurrentVersionInfo(patchUtils.GetCurrentInfoPath());
        // The debug footer gets null when no local version file was read.
        launcher.uiController.debugFooter.UpdateGameVersion(currentVersion != null ? currentVersion.game.version : null);

        StartCoroutine(versionManager.GetLatestVersionInfo(
                    patchUtils.GetLatestInfoUrl("gamePatcher-"+launcher.version),
                    OnPackageInfo,
                    OnInstallFailed));
	}
	
    private void SetStatus(string status) {
        Debug.Log("Status is now " + status);
        launcher.UpdateStatusText(status);
    }
    
    private void OnProgressUpdate(float status) {
        this.progress = status;
    }
    
    /// <summary>
    /// Shared failure path for version lookup, download and install; the message is appended to the
    /// error status and progress drops to 0.
    /// </summary>
    private void OnInstallFailed(string message) {
        SetStatus(onErrorStatus + ": " + message);
        OnProgressUpdate(0);
    }

    private void OnInstallSucceeded(string gamePath) {
        OnUpToDate();
    }
    
    // package info can be null at this point
	private void OnPackageInfo(PackageInfo info ) {
        Debug.Log("Package info received");

		// A null info covers both a failed request and unreadable data.
		if (info == null) {
            Debug.Log("Nothing to compare the current version to");
            OnInstallFailed("Could not retrieve latest patch information. Try again later");
            return;
		}
			
		// With no local version file an empty package is used, whose game version parses as 0.0,
		// so any parseable newer version triggers a patch.
		if(currentVersion == null) {
			currentVersion = VersionManager.CreateEmptyPackageInfo();
		}
		
		// Compare versioning info
		AppInfo current = currentVersion == null ? null : currentVersion.game;
		AppInfo latest = info.game;

		if (VersionManager.IsUpToDate(current, latest)) {
            latestVersion = currentVersion;
            Debug.Log("Installation is up to date: currentVersion=" + currentVersion + " latestVersion=" + latestVersion);
            OnUpToDate();
			return;
		} else {
            // latestVersion is the same object as currentVersion here, so replacing game changes
            // both, while the launcher entry from the local file is kept.
            latestVersion = currentVersion;
			latestVersion.game = info.game;
            Debug.Log("Installation needs patching");
			DownloadPatch(latestVersion);
		}
    }
	
	/**
	 * DO THE THING!
	 **/ 
    private void DownloadPatch(PackageInfo packageInfo) {
		SetStatus(onDownloadStatus);

        // PatchUtils builds the patch URL from the platform and the new game version.
        string platform = PatchUtils.GetPlatform();
		Debug.Log (packageInfo);
		string version = packageInfo.game.version;
        string url = patchUtils.GetPatchUrl(platform, version);
        
		StartCoroutine(patchUtils.DownloadPatch(url, OnPatchDownloaded, OnInstallFailed));
    }
    
    private void OnPatchDownloaded(ref byte[] patch) {
        SetStatus(onInstallingStatus);

		Installer.Script postInstallScript;
		// Only the OSX player uses the OSX command; every other platform, the editor included,
		// uses the Windows values.
		if(Application.platform == RuntimePlatform.OSXPlayer) {
			postInstallScript = new Installer.Script(osxPostInstallCommand, osxPostInstallCommandArguments);
		} else {
			postInstallScript = new Installer.Script(winPostInstallCommand, winPostInstallCommandArguments);
		}

        // Combines the current package with the new game info; this object is what the Installer
        // writes as the new version file.
        PackageInfo info = currentVersion;
        info.game = latestVersion.game;
        latestVersion = info;

        // The outcome reaches this component through the Installer callbacks; Settings.dryRun
        // decides whether files and the process are really touched.
        installer.InstallTo(getGamePath(), patchUtils.GetCurrentInfoPath(), ref patch, postInstallScript, latestVersion, Settings.dryRun);
    }
    public string getGamePath() {
        string gamePath = (Application.platform == RuntimePlatform.OSXPlayer) ? osxGamePath : winGamePath;
        return commandlinPath + launcherPath + gamePath;
    }
    
    private bool HasAllInfo() {
        return latestVersion != null && currentVersion != null;
    }

    private PackageInfo latestVersion;
    private VersionManager versionManager;
    private Installer installer;

    /// <summary>
    /// Relies on latestVersion having been set in OnPackageInfo; the new current game version is
    /// then reported to the launcher.
    /// </summary>
    private void OnUpToDate() {
        OnProgressUpdate(1);
        currentVersion = latestVersion;
        SetStatus(onUpToDateStatus);
        this.isUpToDate = true;
        Debug.Log("OnUpToDate: currentVersion=" + currentVersion);
        launcher.GameUpToDate(currentVersion.game.version);
    }

	// Unity Overrides

    public GUIStyle debugStyle;
    public Settings settings;
    private PatchUtils patchUtils;
    public Launcher launcher;

    private bool stopSendingProgressUpdates = false;
    public void Update () {
        // While PatchUtils reports a download in progress, its progress replaces the installer's
        // value.
        if(patchUtils.IsPatching()) {
            OnProgressUpdate (patchUtils.GetProgress ());
        }

        if (stopSendingProgressUpdates) return;
        // The cast truncates, e.g. 0.999 gives 99; the frame that first sends 100 also sets the
        // flag, and every later frame returns before sending.
        int progressPercent = (int)(progress * 100);
        if(progressPercent == 100) 
        {
            stopSendingProgressUpdates = true;
        }
        launcher.UpdateStatusProgress (progressPercent);
    }
}
