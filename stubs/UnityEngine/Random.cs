// Stand-in for the game engine's Random: one shared generator; the int Range excludes max.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_random = new System.Random();

		public static int Range(int min, int max) { return max <= min ? min : s_random.Next(min, max); }

		public static float Range(float min, float max) { return min + (float)s_random.NextDouble() * (max - min); }
	}
}
