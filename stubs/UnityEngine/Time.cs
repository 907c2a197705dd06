// Stand-in for UnityEngine.Time: the engine loop advances it by a fixed step each frame; deltaTime is scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_time, s_realtime, s_levelLoadTime;
		static float s_timeScale = 1f;

		public static float deltaTime { get; private set; } = 1f / 60f;
		public static float smoothDeltaTime { get; private set; } = 1f / 60f;
		// FixedUpdate runs once a frame, over the same scaled time.
		public static float fixedDeltaTime { get; private set; } = 1f / 60f;
		public static int frameCount { get; private set; }
		public static float time { get { return (float)s_time; } }
		public static float timeSinceLevelLoad { get { return (float)(s_time - s_levelLoadTime); } }
		// Unscaled time of the frames run so far.
		public static float realtimeSinceStartup { get { return (float)s_realtime; } }

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		internal static void Advance(float frameTime)
		{
			frameCount++;
			deltaTime = smoothDeltaTime = fixedDeltaTime = frameTime * s_timeScale;
			s_time += deltaTime;
			s_realtime += frameTime;
		}

		internal static void LevelLoaded() { s_levelLoadTime = s_time; }

		internal static void Reset(float frameTime)
		{
			s_time = s_realtime = s_levelLoadTime = 0.0;
			s_timeScale = 1f;
			frameCount = 0;
			deltaTime = smoothDeltaTime = fixedDeltaTime = frameTime;
		}
	}
}
