// Stand-in for the game engine's Time: stepped by EngineLoop.Step, one frame at a time.
namespace UnityEngine
{
	public static class Time
	{
		static float s_timeScale = 1f;

		/// Scaled seconds since the start, at the beginning of this frame.
		public static float time { get; private set; }
		/// Scaled seconds that the last frame took.
		public static float deltaTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)EngineLoop.RealTime; } }
		public static float timeScale { get { return s_timeScale; } set { s_timeScale = value < 0f ? 0f : value; } }

		internal static void Advance(float seconds)
		{
			frameCount++;
			deltaTime = seconds * s_timeScale;
			time += deltaTime;
		}
	}
}
