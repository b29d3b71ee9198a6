// Stand-in for the game engine (UnityEngine): Application, RuntimePlatform, SystemLanguage, AsyncOperation
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown, Hungarian = Hugarian }

	public partial class AsyncOperation : YieldInstruction
	{
		internal bool m_done = true;
		public bool isDone { get { return m_done; } }
		public float progress { get { return m_done ? 1f : 0f; } }
	}

	public sealed partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		static LogCallback s_logCallback;
		[ThreadStatic] static bool s_inCallback;
		internal static string s_loadedLevelName = "";
		internal static int s_loadedLevel;

		public static bool isEditor { get { return StandIn.Player.IsEditor; } }
		public static bool isWebPlayer { get { return false; } }
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// Fixed values in this stub; Unity reports the platform, the system language and the
		/// engine version it actually runs with.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static string unityVersion { get { return "4.6.9f1"; } }
		public static int targetFrameRate = -1;
		public static string dataPath { get { return Folder("Data"); } }
		public static string persistentDataPath { get { return Folder("Persistent"); } }
		public static string absoluteURL { get { return new Uri(Path.Combine(dataPath, srcValue)).AbsoluteUri; } }
		public static string srcValue { get { return "game.unity3d"; } }
		static string Folder(string name) { var p = Path.Combine(StandIn.Player.RunFolder, name); Directory.CreateDirectory(p); return p.Replace('\\', '/'); }

		public static string loadedLevelName { get { return s_loadedLevelName; } }
		public static bool isLoadingLevel { get { return StandIn.Player.LevelPending; } }
		public static void LoadLevel(string name) { StandIn.Player.RequestLevel(name, false); }
		public static void LoadLevel(int index) { var n = LevelName(index); if (n != null) StandIn.Player.RequestLevel(n, false); }
		public static void LoadLevelAdditive(string name) { StandIn.Player.RequestLevel(name, true); }
		public static void LoadLevelAdditive(int index) { var n = LevelName(index); if (n != null) StandIn.Player.RequestLevel(n, true); }
		static string LevelName(int index)
		{
			var levels = StandIn.Player.Levels;
			if (index >= 0 && index < levels.Count) return levels[index];
			Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
			return null;
		}

		public static void Quit() { StandIn.Player.AskQuit(); }
		/// <summary>
		/// These calls only write a log line in this stub; Unity opens the URL, calls into the
		/// hosting web page or writes a screenshot file.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void ExternalCall(string functionName, params object[] args) { Debug.Log("Application.ExternalCall: " + functionName + "(" + string.Join(", ", Array.ConvertAll(args ?? new object[0], a => a == null ? "null" : a.ToString())) + ")"); }
		public static void ExternalEval(string script) { Debug.Log("Application.ExternalEval: " + script); }
		public static void CaptureScreenshot(string filename) { Debug.Log("Application.CaptureScreenshot: " + filename); }

		public static void RegisterLogCallback(LogCallback handler) { s_logCallback = handler; }
		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			var cb = s_logCallback;
			if (cb == null || s_inCallback) return;
			s_inCallback = true;
			try { cb(condition, stackTrace, type); }
			finally { s_inCallback = false; }
		}
	}
}
