/*
 * Holds the object flat on the ground. Each LateUpdate it sits at the parent's offset point with
 * its height forced to static_y, and it keeps only the yaw of its rotation. A parent is required.
 */
using UnityEngine;

namespace TelteLor.Scene
{
	[ExecuteInEditMode]
	public class FlatShadow : MonoBehaviour 
	{
		Transform		tr;
		public Vector3	offset	= Vector3.zero;
		public float	static_y	= 0.001f;

		// Use this for initialization
		void Start () 
		{
			tr			=	transform;
		}
		
		// Update is called once per frame
		void Update () 
		{
		}

		void LateUpdate()
		{
			if (tr == null)
			{
				tr	=	transform;
			}

			tr.localPosition	=	Vector3.zero;

			Vector3	p	= tr.parent.TransformPoint(offset);
					p.y	=	static_y;

			tr.position	=	p;
			tr.rotation	=	Quaternion.Euler(0f,
				tr.rotation.eulerAngles.y, 0f);
		}
	}
}
