/*
 * Plays the object's Animation component delay_time seconds after it starts or is re-enabled.
 */
using UnityEngine;

namespace TelteLor.Scene
{
	public class DelayStartAnimation : MonoBehaviour 
	{
		public float		delay_time;
		float				start_time;

		void Start()
		{
			start_time	=	Time.time + delay_time;
		}
		void OnEnable()
		{
			start_time	=	Time.time + delay_time;
		}

		void Update()
		{
			// Zero marks that the animation has already been played.
			if (start_time != 0)
			{
				if (Time.time >= start_time)
				{
					if (animation != null)
					{
						animation.Play();
					}

					start_time	=	0;
				}
			}
		}
	}
}
