/*
 * Each LateUpdate, if origin is set, places this object rigidly relative to origin. Its rotation
 * is origin's rotation turned by the Euler angles local_rot, and its position is origin's position
 * plus local_pos expressed in that combined rotation.
 */
using UnityEngine;

namespace TelteLor.Scene
{
	[ExecuteInEditMode]
	public class CameraFollowup : MonoBehaviour 
	{
		public Transform	origin;

		Transform			tr;

		public Vector3		local_rot	= Vector3.zero;
		public Vector3		local_pos	= Vector3.zero;

		void Awake()
		{
			tr	=	transform;
		}

		// Use this for initialization
		void Start () 
		{
		}
		
		// Update is called once per frame
		void Update () 
		{
		}

		void LateUpdate()
		{
			if (origin)
			{
                tr.rotation = origin.rotation *
                    Quaternion.Euler(local_rot);
                tr.position = origin.position +
                    (tr.rotation * local_pos);
			}
		}
	}
}
