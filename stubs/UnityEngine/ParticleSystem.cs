// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
namespace UnityEngine
{
	// No particles are simulated; only whether it plays is kept.
	public class ParticleSystem : Component
	{
		public bool loop = true;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}
}
