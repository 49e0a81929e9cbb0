/*
 * Defines a serializable camera setting and AniModule, a component that plays clips on a legacy
 * Animation component and fires timed per-animation events. Awake builds a name-to-AniData map
 * from the inspector list. CrossFadeQueued starts a clip and schedules its EventKeys relative to
 * the current time. Update sends at most one due event per frame to the callback object as the
 * OnDSAni_Event message. The schedule is shared across calls, so events from several started
 * animations interleave by time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace TelteLor.Scene
{
    [System.Serializable]
    public class ActionCameraParam
    {
        public string camera_pos;
        public string camera_target;
        public UnityEngine.Object effect_action_camera = null;

        public ActionCameraParam()
        {
            
        }
    }
    
	public class AniModule : MonoBehaviour 
	{
		[System.Serializable]
		public class EventKey
		{
			public int frame_time = 0;
			public string name;
			public string u_str;
			public Quaternion u_rot;
			public Vector3 u_vec;
			public AudioClip u_audio = null;
		}

		[System.Serializable]
		public class AniData
		{
			public string name;
			public EventKey[] events;
			[HideInInspector]
			public AnimationClip clip = null;
		}

		/// <summary>
		/// Inspector-configured animations; a name missing from the Animation component is logged
		/// and skipped.
		/// </summary>
		public AniData[] anis;
		
		[HideInInspector]
		public Animation ani = null;

		private Dictionary<string, AniData> aniMap = null;
		/// <summary>
		/// Pending events kept sorted by time; Update only looks at the first one.
		/// </summary>
		private List<EventInstance> event_list = null;
		
        /// <summary>
        /// Receiver of event messages: this object unless SetCallback replaces it.
        /// </summary>
        private GameObject go = null;
        private bool init = false;

        void Start() 
		{
		}
		
		void Awake() 
		{
			Init();
		}

		void Init()
		{
			// Init can run from Awake or from CrossFadeQueued, whichever comes first, so the flag
			// limits it to one run.
			if(init)
				return;
			init = true;

			this.ani = animation;
			this.go = gameObject;

			aniMap = new Dictionary<string, AniData>();
			event_list = new List<EventInstance>();
			foreach(AniData d in anis)
			{
				if(ani[d.name] != null)
				{
					// Only entries found in the Animation get a clip and enter the map, so
					// PrepareEvents can rely on clip being set.
					d.clip = ani[d.name].clip;
					if(aniMap.ContainsKey(d.name))
					{
						Debug.LogError("already ani added : " + d.name);
					}
					else
					{
						aniMap.Add(d.name, d);
					}
				}
				else
				{
					Debug.LogError("can't find ani : " + d.name);
				}
			}
		}
		
		// Update is called once per frame
		void Update () 
		{
			if(this.event_list == null)
				return;

			if(this.event_list.Count == 0)
				return;

			var it = event_list.GetEnumerator();
			it.MoveNext();

            EventInstance inst = it.Current;
			// At most one event fires per frame, so several events due together are spread over
			// consecutive frames.
			if(Time.time >= inst.time)
			{
                go.SendMessage("OnDSAni_Event", inst, SendMessageOptions.DontRequireReceiver);

                event_list.RemoveAt(0);
			}
		}

		public float CrossFadeQueued(string name, float fade_length, UnityEngine.Object event_param)
		{
			// Returns the clip length in seconds, or 0.1 when the name isn't in the Animation.
			Init();

			if(this.aniMap == null)
				return 0.1f;
			
			AniData d;
			if(aniMap.TryGetValue(name, out d))
			{
				PrepareEvents(d, event_param);
			}

			if(ani[name] != null)
			{
				// PlayNow starts the cross-fade immediately rather than after the current clip
				// ends.
				ani.CrossFadeQueued(name, fade_length, QueueMode.PlayNow);
				return ani[name].length;
			}
			else
			{
				Debug.LogWarning("can't find ani : " + name);
			}
			return 0.1f;
		}

		private static int CompareEventInstance(EventInstance a, EventInstance b)
		{
			if(a.time < b.time)
				return -1;
			if(a.time > b.time)
				return 1;
			return 0;
		}

		private void PrepareEvents(AniData data, UnityEngine.Object event_param)
		{
			foreach(EventKey ek in data.events)
			{
				EventInstance i = new EventInstance();
				// Converts the key's frame to seconds from now; e.g. frame 15 of a 30 fps clip
				// fires 0.5 s after the call. Dividing the int by the float frameRate gives float
				// division.
				i.time = Time.time + ek.frame_time / data.clip.frameRate;
				i.ani_data = data;
				i.key = ek;
				i.param = event_param;
				event_list.Add(i);
			}
			// List.Sort is not stable, so events with equal times may fire in either order.
			event_list.Sort(CompareEventInstance);
		}

		public EventKey FindEventKey(string name, string key_name)
		{
			AniData ani_data;
			if(!aniMap.TryGetValue(name, out ani_data))
				return null;
			
			foreach(EventKey e in ani_data.events)
			{
				if(e.name == key_name)
					return e;
			}

			return null;
		}

		public int GetEventKeyCount(string name, string key_name)
		{
			int count = 0;
			AniData ani_data;
			if(!aniMap.TryGetValue(name, out ani_data))
				return count;
			
			foreach(EventKey e in ani_data.events)
			{
				if(e.name == key_name)
					count++;
			}
			
			return count;
		}

		public class EventInstance
		{
			public float time = 0f;
			public AniData ani_data = null;
			public EventKey key = null;
			public UnityEngine.Object param = null;
		}


		public void SetCallback(GameObject g)
		{
			this.go = g;
		}
	}
}
