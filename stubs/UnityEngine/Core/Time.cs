// Stand-in for the game engine (UnityEngine): Time (game time advanced by the player's frame loop)
using System.Diagnostics;

namespace UnityEngine
{
	public sealed partial class Time
	{
		internal static float s_time, s_fixedTime, s_deltaTime, s_levelLoadTime, s_smooth;
		internal static bool s_inFixed;
		static int s_frameCount;
		static readonly Stopwatch s_clock = Stopwatch.StartNew();

		public static float time { get { return s_inFixed ? s_fixedTime : s_time; } }
		public static float deltaTime { get { return s_inFixed ? fixedDeltaTime : s_deltaTime; } }
		public static float fixedTime { get { return s_fixedTime; } }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static float maximumDeltaTime = 1f / 3f;
		public static float smoothDeltaTime { get { return s_smooth; } }
		public static float unscaledDeltaTime { get { return StandIn.Player.FrameTime; } }
		public static float timeSinceLevelLoad { get { return time - s_levelLoadTime; } }
		public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
		public static int frameCount { get { return s_frameCount; } }
		public static int renderedFrameCount { get { return s_frameCount; } }

		internal static void BeginFrame(float frameTime)
		{
			s_frameCount++;
			s_deltaTime = frameTime * timeScale;
			s_time += s_deltaTime;
			s_smooth = s_frameCount == 1 ? s_deltaTime : s_smooth + (s_deltaTime - s_smooth) * 0.2f;
		}
	}
}
