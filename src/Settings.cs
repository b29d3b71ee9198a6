/*
 * Reads and writes the JSON settings file used by both the launcher and the patcher. The file path
 * is fixed in Awake, relative to the executable's folder. The first successful read is parsed with
 * LitJson and cached, and later callers get that same object back, so edits made to it are seen by
 * every reader. Writing serializes a given object back to the same path unless dry-run is on. When
 * the file is absent, the getters return null and callers fall back to CreateDefaultLocalSettings.
 */
using UnityEngine;
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using LitJson;

public class Settings : MonoBehaviour {
	public enum GraphicsQuality {
		Low, Medium, High, Auto
	}

	public const float TRANSITION_DURATION = 1.0f;
	public const float TRANSPARENT = 0.0f;
	public const float OPAQUE = 1.0f;

	public const string DEFAULT_RESOLUTION = "1024x768";
	public const int DEFAULT_GRAPHICS_QUALITY = (int) GraphicsQuality.Auto;

	/// <summary>
	/// Relative to the executable's folder: one level up on Windows, three levels up on macOS.
	/// </summary>
	public string winSettingsPath = "/../settings.txt";
	public string osxSettingsPath = "/../../../settings.txt";

	/// <summary>
	/// True in the Unity editor, where the settings file is never written.
	/// </summary>
	public static bool dryRun = Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor;

	public string settingsPath;
	private LocalSettings cached;

	//Guards access to cached, so we don't read and write it from two different threads
	private object cacheLock = new object();

	private string commandlinePath = System.IO.Path.GetDirectoryName(System.Environment.GetCommandLineArgs()[0]);

	public class LauncherSettings {
		public string baseUrl = "http://www.game-qa.example";
		public string launcherUrl = "/en/dlc/login";
		public string username = string.Empty;
		public string newsUrl = "%baseUrl%/api/json/dlc/news";
		public string defaultNews = "No news!";
		public string resolution = "1024x768";
		public string graphicsQuality = "Auto";
		public string authToken = string.Empty;
		public string fullscreen = "true";
		public string onGameClosePopup = "true";
	}

	public class PatcherSettings {
		public string baseUrl = "http://www.game-qa.example/Game/dlc";
		public string urlFormat = "{0}/game/{1}/{2}.zip";
		public string environment = "qa2";

		/// <summary>
		/// An empty environment name means live; any other text must exactly match a
		/// Patcher.Environment name, or Enum.Parse throws.
		/// </summary>
		public Patcher.Environment env {
			get {
				return !string.IsNullOrEmpty(environment) ? (Patcher.Environment) Enum.Parse(typeof(Patcher.Environment), environment) : Patcher.Environment.live;
			}
		}
	}

	public class LocalSettings {
		public LauncherSettings launcher;
		public PatcherSettings patcher;
	}

	/// <summary>
	/// Enum.Parse is case-sensitive, so "High" gives 2, while "high" throws and falls back to Auto
	/// (3).
	/// </summary>
	public static int ConvertGraphicsQuality(string val) {
		try {
			return (int) Enum.Parse(typeof(GraphicsQuality), val);
		} catch (Exception e) {
			Debug.Log("Unable to convert graphics quality: " + e);
			return DEFAULT_GRAPHICS_QUALITY;
		}
	}

	public void Awake() {

		settingsPath = (Application.platform == RuntimePlatform.OSXPlayer ? osxSettingsPath : winSettingsPath);
		Debug.Log("On awake, settings path set to: " + settingsPath);
	}

	public LauncherSettings GetLocalLauncherSettings() {
		LocalSettings fullSettings = GetLocalSettings();
		return fullSettings != null ? fullSettings.launcher : null;
	}

	public PatcherSettings GetLocalPatcherSettings() {
		LocalSettings fullSettings = GetLocalSettings();
		return fullSettings != null ? fullSettings.patcher : null;
	}

	public LocalSettings CreateDefaultLocalSettings() {
		return new LocalSettings {
			launcher = new LauncherSettings(),
			patcher = new PatcherSettings()
		};
	}

	public LocalSettings GetLocalSettings() {
		return GetLocalSettings(GetLocalSettingsPath());
	}

	public string GetLocalSettingsPath() {
		return commandlinePath + this.settingsPath;
	}

	/// <summary>
	/// A missing or empty file returns null and is not cached, so a later call checks the disk
	/// again. Once parsed, the file is not re-read during this run, even after WriteSettings.
	/// </summary>
	private LocalSettings GetLocalSettings(string path) {
		lock(this.cacheLock) {
			if (cached != null) {
				return cached;
			}
			Debug.Log("Getting local settings from" + path);

			if (!File.Exists(path)) {
				Debug.Log("No local settings file");
				return null;
			}

			string fullPath = System.IO.Path.GetFullPath(path);
			Debug.Log("Fullpath is " + fullPath);
			string localSettingsStr = File.ReadAllText(fullPath, System.Text.Encoding.UTF8);

			if (string.IsNullOrEmpty(localSettingsStr)) {
				return null;
			}

			Debug.Log("Local settings loaded");

			cached = JsonMapper.ToObject<LocalSettings>(localSettingsStr);
		}

		return cached;
	}

	public void WriteLocalSettings(LocalSettings settings, bool dryRun) {
		WriteSettings(GetLocalSettingsPath(), settings, dryRun);
	}

	/// <summary>
	/// Serializes the whole object, so both the launcher and patcher sections are written; the path
	/// is made absolute before logging and writing.
	/// </summary>
	private void WriteSettings(string path, LocalSettings settings, bool dryRun) {
		string txt = JsonMapper.ToJson(settings);
		string fullPath = System.IO.Path.GetFullPath(path);
		Debug.Log("New settings file '" + fullPath + "'");
		
		if (dryRun) {
			Debug.Log("Not writing settings file because in dry-run mode.");
		} else {
			File.WriteAllText(fullPath, txt);
		}
		
	}
}
