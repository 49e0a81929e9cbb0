// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 2,
	}

	// Plain data: tests set length and frameRate directly.
	public class AnimationClip : Object
	{
		public float length;
		public float frameRate = 60f;
	}

	[System.Serializable]
	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public bool enabled;

		public float length { get { return clip != null ? clip.length : 0f; } }
	}

	// Legacy Animation. Playing only marks states as playing; time does not move on its own,
	// so a clip plays until Stop or until another clip is played in its place.
	public class Animation : Behaviour
	{
		readonly List<AnimationState> states = new List<AnimationState>();

		public AnimationClip clip;

		public AnimationState this[string name]
		{
			get { return states.Find(s => s.name == name); }
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState { name = newName, clip = clip });
		}

		public bool isPlaying
		{
			get { return states.Exists(s => s.enabled); }
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.enabled;
		}

		// Plays the default clip, adding its state under the clip's name when missing.
		public bool Play()
		{
			if (clip == null)
			{
				return false;
			}
			if (this[clip.name] == null)
			{
				AddClip(clip, clip.name);
			}
			return Play(clip.name);
		}

		public bool Play(string animation)
		{
			AnimationState target = this[animation];
			if (target == null)
			{
				return false;
			}
			foreach (AnimationState s in states)
			{
				if (s != target)
				{
					s.enabled = false;
				}
			}
			target.enabled = true;
			return true;
		}

		// PlayNow, or nothing playing, starts the clip at once; otherwise the request is dropped
		// since time never runs out for the playing clip. Returns the state, null when missing.
		public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers)
		{
			AnimationState s = this[animation];
			if (s != null && (queue == QueueMode.PlayNow || !isPlaying))
			{
				Play(animation);
			}
			return s;
		}

		public void Stop()
		{
			foreach (AnimationState s in states)
			{
				s.enabled = false;
			}
		}
	}
}
