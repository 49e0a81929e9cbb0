// Stand-in for the Unity engine (not Unity): only the members that src/ calls.

namespace UnityEngine
{
	public static class Random
	{
		static readonly object gate = new object();
		static System.Random rng = new System.Random();

		// Float ranges include both ends.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// Uniform in [0, 1], both ends included.
		public static float value
		{
			get
			{
				lock (gate)
					return rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);
			}
		}
	}
}
