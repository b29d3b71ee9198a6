// Stand-in for the game engine (UnityEngine): Random, the engine's shared random number source.
namespace UnityEngine
{
	public static partial class Random
	{
		static readonly System.Random s_Rng = new System.Random();

		// 0..1, both ends included
		public static float value { get { return (float)(s_Rng.Next(0, 16777217) / 16777216.0); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }
		// max is excluded (min excluded instead when max < min)
		public static int Range(int min, int max)
		{
			if (min < max) return s_Rng.Next(min, max);
			if (min > max) return min - s_Rng.Next(0, min - max);
			return min;
		}
	}
}
