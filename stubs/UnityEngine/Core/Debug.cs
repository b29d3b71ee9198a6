// Stand-in for the game engine (UnityEngine): Debug, logging to the console
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public sealed partial class Debug
	{
		public static bool isDebugBuild = true;

		public static void Log(object message) { Write(LogType.Log, message, null); }
		/// <summary>
		/// The context object is ignored here; Unity uses it only to link the console entry to that
		/// object in the editor.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message, null); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, null); }
		public static void LogError(object message) { Write(LogType.Error, message, null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message, null); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		/// <summary>
		/// The draw calls do nothing here; Unity draws these lines only in the editor's Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

		static readonly object s_lock = new object();
		static void Write(LogType type, object message, string stack)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (s_lock)
			{
				var w = type == LogType.Log ? Console.Out : Console.Error;
				w.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
				if (stack != null) w.WriteLine(stack);
			}
			Application.RaiseLog(text, stack ?? "", type);
		}
	}
}
