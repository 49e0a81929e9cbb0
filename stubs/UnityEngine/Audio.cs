// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
namespace UnityEngine
{
	// Sound data is not kept: a clip is its name.
	public sealed class AudioClip : Object
	{
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip c = new AudioClip();
			c.name = name;
			return c;
		}
	}

	// Nothing is heard. Play and PlayOneShot count in play_count and set last_played_clip.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;

		public int play_count;
		public AudioClip last_played_clip;

		public void Play()
		{
			Played(clip);
		}

		public void Stop()
		{
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			Played(clip);
		}

		void Played(AudioClip c)
		{
			play_count++;
			last_played_clip = c;
		}
	}
}
