/*
 * Copies the target's world position, world rotation and local scale onto this object each
 * LateUpdate, each one only when its flag is set; with no target it does nothing.
 */
using UnityEngine;

namespace TelteLor.Scene
{
	public class FollowTarget : MonoBehaviour 
	{
		public Transform		target;
		public bool				follow_position;
		public bool				follow_rotation;
		public bool				follow_scale;

		Transform		tr;

		void Awake()
		{
			tr	=	transform;
		}

		// Use this for initialization
		void Start () 
		{
		}
		
		void LateUpdate()
		{
			if (target == null)	return;

			if (follow_position)
			{
				tr.position	=	target.position;
			}
			if (follow_rotation)
			{
				tr.rotation	=	target.rotation;
			}
			if (follow_scale)
			{
				tr.localScale	=	target.localScale;
			}
		}
	}
}
