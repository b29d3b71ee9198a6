/*
 * Builds patch server urls and local install paths from the executable's folder, and runs one
 * patch download at a time through a WWW request whose progress callers can poll.
 */
using UnityEngine;
using System.Collections;

class PatchUtils {
	public delegate void OnDownloadSuccess(ref byte[] patch);
	public delegate void OnDownloadFail(string error);

	public string latestVersionUrl = "/current.txt";
	public string currentVersionInfoPath;
	public string launcherPath = "/.";

	/// <summary>
	/// Relative to the main install path: one level up on Windows, three levels up on macOS.
	/// </summary>
	public string winCurrentVersionInfoPath = "/../current.txt";
	public string osxCurrentVersionInfoPath = "/../../../current.txt";

	/// <summary>
	/// The executable's folder without a trailing slash; launcherPath "/." is appended to it to
	/// form the main install path.
	/// </summary>
	public string commandlinPath = System.IO.Path.GetDirectoryName(System.Environment.GetCommandLineArgs()[0]);

	private WWW patchGetter;
	private Versioning.VersionManager versionManager;
	private Installer installer;
	private string patchBaseUrl;
	private Patcher.Environment environment;
	private string patchUrlFormat;

	public PatchUtils(string patchBaseUrl, string patchUrlFormat, Patcher.Environment env) {
		this.patchBaseUrl = patchBaseUrl;
		this.patchUrlFormat = patchUrlFormat;
		this.environment = env;
		this.currentVersionInfoPath = Application.platform == RuntimePlatform.OSXPlayer ? osxCurrentVersionInfoPath : winCurrentVersionInfoPath;

		Debug.Log("Current version info path: " + currentVersionInfoPath);
	}

	/// <summary>
	/// True only while DownloadPatch holds a request; its finally block clears the field.
	/// </summary>
	public bool IsPatching() {
		return patchGetter != null;
	}

	public float GetProgress() {
		return patchGetter != null ? patchGetter.progress : 0;
	}

	public static bool IsUpToDate(Versioning.AppInfo current, Versioning.AppInfo latest) {
		return false;
	}

	/// <summary>
	/// A second call while one download is running fails at once through onFail. Yielding the WWW
	/// suspends until it finishes, and the bytes are handed over only when no error text is
	/// reported. The finally block disposes the request and resets the field so the next download
	/// can start.
	/// </summary>
	public IEnumerator DownloadPatch(string patchUrl, OnDownloadSuccess onSuccess, OnDownloadFail onFail) {
		Debug.Log("Downloading patch " + patchUrl);
		if (patchGetter != null) {
			onFail("Cannot download patch. Another patch is downloading");
			yield break;
		}

		patchGetter = new WWW(patchUrl);
		
		try {
			yield return patchGetter;
			
			if (!patchGetter.isDone) {
				yield return patchGetter;
			}
			
			if (string.IsNullOrEmpty(patchGetter.error)) {
				byte[] patch = patchGetter.bytes;
				onSuccess(ref patch);
			} else {
				onFail("Failed to install patch: " + patchGetter.error);
			}
		} finally {
			patchGetter.Dispose();
			patchGetter = null;
		}
	}

	public string GetPatchUrl(string platform, string version) {
		return string.Format(this.patchUrlFormat, GetPatchBaseUrl(), platform, version);
	}

	public string GetCurrentInfoPath() {
		return GetMainInstallPath() + currentVersionInfoPath;
	}

	public string GetMainInstallPath() {
		return commandlinPath + launcherPath;
	}

	public string GetLatestInfoUrl(string srcVersion) {
		// The cachebust value has hour precision (yyyyMMddHH), so requests within the same hour
		// share a url and each new hour gets a fresh one.
		return GetPatchBaseUrl() + latestVersionUrl + "?srcVersion=" + srcVersion + "&cachebust=" + System.DateTime.Now.ToString("yyyyMMddHH");
	}

	public string GetPatchBaseUrl() {
		// The environment enum is written by its member name, for example qa2.
		return this.patchBaseUrl + '/' + environment;
	}

	public static string GetPlatform() {
		// Only the macOS player gets "osx"; everything else, including the editors, gets "win32".
		return (Application.platform == RuntimePlatform.OSXPlayer ? "osx" : "win32");
	}
}
