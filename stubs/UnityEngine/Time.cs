// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System.Diagnostics;

namespace UnityEngine
{
	// Game time moves only in EngineLoop.Step; realtimeSinceStartup follows the real clock.
	public static class Time
	{
		internal static double s_time;
		static readonly Stopwatch clock = Stopwatch.StartNew();

		// Seconds at the start of the current frame.
		public static float time { get { return (float)s_time; } }

		// The step of the current frame; 1/60 before the first one.
		public static float deltaTime { get; internal set; } = 1f / 60f;

		// Frames completed so far.
		public static int frameCount { get; internal set; }

		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

		// Multiplies the step given to EngineLoop.Step for deltaTime and time.
		public static float timeScale { get; set; } = 1f;

		internal static void ResetState()
		{
			s_time = 0.0;
			deltaTime = 1f / 60f;
			frameCount = 0;
			timeScale = 1f;
			clock.Restart();
		}
	}
}
