// Stand-in for the game engine (UnityEngine): Time (game time advanced by the player's frame loop)
namespace UnityEngine
{
	public sealed partial class Time
	{
		internal static float s_time, s_fixedTime, s_deltaTime;
		internal static bool s_inFixed;
		static int s_frameCount;

		public static float time { get { return s_inFixed ? s_fixedTime : s_time; } }
		public static float deltaTime { get { return s_inFixed ? fixedDeltaTime : s_deltaTime; } }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static int frameCount { get { return s_frameCount; } }

		internal static void BeginFrame(float frameTime)
		{
			s_frameCount++;
			s_deltaTime = frameTime * timeScale;
			s_time += s_deltaTime;
		}
	}
}
