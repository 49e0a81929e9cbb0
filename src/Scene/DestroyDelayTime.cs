/*
 * Destroys its game object once Time.time reaches the time armed by Setup; the static Setup adds
 * the component and arms it in one step.
 */
using UnityEngine;

namespace TelteLor.Scene
{
	public class DestroyDelayTime : MonoBehaviour 
	{
		float		destroy_time;

		// Use this for initialization
		void Start () 
		{
		}
		
		// Update is called once per frame
		void Update () 
		{
			// Until Setup runs, destroy_time is zero, so the first Update destroys the object.
			if (Time.time >= destroy_time)
			{
				Object.Destroy(this.gameObject);
			}
		}

		public void Setup(float delay_time)
		{
			destroy_time	=	Time.time + delay_time;
		}

		public static void Setup(GameObject new_o, float delay_time)
		{
			DestroyDelayTime	ddt		=	new_o.AddComponent<DestroyDelayTime>();
			ddt.Setup(delay_time);
		}
	}
}
