// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
namespace UnityEngine
{
	// Sound data is not kept: a clip is its name and sizes.
	public sealed class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }

		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip c = new AudioClip();
			c.name = name;
			c.samples = lengthSamples;
			c.channels = channels;
			c.frequency = frequency;
			return c;
		}
	}

	// Nothing is heard. Play and PlayOneShot count in play_count and set last_played_clip and
	// last_played_volume; Play keeps isPlaying true until Stop since time does not run.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;

		public int play_count;
		public AudioClip last_played_clip;
		public float last_played_volume;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
			Played(clip, volume);
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			Played(clip, volume * volumeScale);
		}

		void Played(AudioClip c, float v)
		{
			play_count++;
			last_played_clip = c;
			last_played_volume = v;
		}
	}
}
