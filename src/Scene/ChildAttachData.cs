/*
 * Stores a local position, rotation and scale captured in the editor and reapplies them when the
 * object is attached under a parent at run time. Ticking update_local copies the current local
 * transform and the camera's field of view. The static helpers reparent and apply the stored
 * values only when the target has this component.
 */
using UnityEngine;

namespace TelteLor.Scene
{
	[ExecuteInEditMode]
	public class ChildAttachData : MonoBehaviour 
	{
		public bool		update_local;

		public Vector3	local_position;
		public Vector3	local_scale;
		public Quaternion	local_rot;

		public float	width;
		public float	height;

		// base clamera의 fov
		public float	camera_fov	= 30.5f;

		// Use this for initialization
		void Start () 
		{
		}
		
		// Update is called once per frame
		public void Update ()
		{
			if (Application.isPlaying)
			{
				// In play mode the component disables itself on its first Update, so the stored
				// values only change in edit mode.
				this.enabled	=	false;
				return;
			}

			if (update_local)
			{
				UpdateLocalTransform();

				update_local = false;
			}
		}

		public virtual void UpdateLocalTransform()
		{
			local_position	=	transform.localPosition;
			local_scale		=	transform.localScale;
			local_rot		=	transform.localRotation;

			camera_fov		=	Camera.main.fieldOfView;
		}
		public void ApplyLocalTransform()
		{
			transform.localPosition	=	local_position;
			transform.localRotation	=	local_rot;
			transform.localScale	=	local_scale;
		}

		public static void ApplyLocalTransform(Component target)
		{
			ChildAttachData data = target.GetComponent<ChildAttachData>();
			if (data != null)
			{
				data.ApplyLocalTransform();
			}
		}
		public static void AttachToParent(Transform parent, GameObject target)
		{
            ChildAttachData data = target.GetComponent<ChildAttachData>();
			if (data != null)
			{
				// Reparenting keeps the world pose, so the stored local values are applied
				// afterwards to replace it.
				target.transform.parent = parent;
				data.ApplyLocalTransform();
			}
		}
		public static void AttachToParent(Transform parent, Component target)
		{
			ChildAttachData data = target.GetComponent<ChildAttachData>();
			if (data != null)
			{
				target.transform.parent = parent;
				data.ApplyLocalTransform();
			}
		}

    

	}
}
