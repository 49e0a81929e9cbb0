using UnityEngine;
using System.Collections.Generic;

namespace TelteLor.Audio
{
	/// <summary>
	/// Plays the short UI sound effects. Effects go out on channels: channel 0 plays them over one
	/// another on one shared AudioSource; any other channel has its own AudioSource and a new
	/// effect there cuts the one still playing on it. The module is the one placed in a scene (where
	/// the default button sound is set), or one made on first use.
	/// </summary>
	public class SoundEffectModule : MonoBehaviour
	{
		/// <summary>
		/// Played by PlayDefaultButtonTouch for buttons that have no sound of their own.
		/// </summary>
		public AudioClip default_button_touch;

		/// <summary>
		/// Volume of every effect, 0 to 1.
		/// </summary>
		public float volume = 1f;

		private static SoundEffectModule _instance;

		private AudioSource shared_source;
		private Dictionary<int, AudioSource> channel_sources = new Dictionary<int, AudioSource>();

		private static SoundEffectModule instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject go = new GameObject("SoundEffectModule");
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<SoundEffectModule>();
				}
				return _instance;
			}
		}

		void Awake()
		{
			_instance = this;
		}

		void OnDestroy()
		{
			if (ReferenceEquals(_instance, this))
			{
				_instance = null;
			}
		}

		/// <summary>
		/// Plays clip on channel and returns the volume it plays at (0 when nothing is played).
		/// </summary>
		public static float Play(AudioClip clip, int channel)
		{
			if (clip == null)
			{
				return 0f;
			}
			return instance.PlayOnChannel(clip, channel);
		}

		/// <summary>
		/// The click of a button without a sound of its own.
		/// </summary>
		public static void PlayDefaultButtonTouch()
		{
			SoundEffectModule m = instance;
			if (m.default_button_touch == null)
			{
				return;
			}
			m.PlayOnChannel(m.default_button_touch, 0);
		}

		float PlayOnChannel(AudioClip clip, int channel)
		{
			float v = Mathf.Clamp(volume, 0f, 1f);
			if (v <= 0f)
			{
				return 0f;
			}
			if (channel == 0)
			{
				if (shared_source == null)
				{
					shared_source = gameObject.AddComponent<AudioSource>();
				}
				shared_source.PlayOneShot(clip, v);
				return v;
			}

			AudioSource source;
			if (!channel_sources.TryGetValue(channel, out source) || source == null)
			{
				source = gameObject.AddComponent<AudioSource>();
				channel_sources[channel] = source;
			}
			source.Stop();
			source.clip = clip;
			source.volume = v;
			source.loop = false;
			source.Play();
			return v;
		}
	}
}
