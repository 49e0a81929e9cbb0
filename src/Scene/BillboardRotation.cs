using UnityEngine;

namespace TelteLor.Scene
{
	/// <summary>
	/// Turns the object to face the camera. If any world scale axis is negative, it moves itself
	/// under a new follower object so the flipped parent no longer skews its rotation.
	/// </summary>
	public class BillboardRotation : MonoBehaviour 
	{
		Transform	tr;

		bool		follow_parent = false;		// 다른 오브젝트의 child로 붙였는지.

		Vector3		local_position;
		Vector3		local_scale;

		Transform	follow_target;
		GameObject	follow_target_go;

		// 연결된 오브젝트가 음의 배율을 가지더라도 연결을 끊지 않는 옵션.
		bool		do_not_detach	= false;

		void Awake()
		{
			tr	=	transform;
		}

		// Use this for initialization
		void Start () 
		{
			tr	=	transform;
		}
		
		// Update is called once per frame
		void Update () 
		{
		}

		public void SetDoNotDetach(bool b)
		{
			do_not_detach	=	b;
		}

		void PrepareFollower()
		{
			// From here on LateUpdate takes its position from the old parent and ignores its
			// transform hierarchy.
			follow_parent		=	true;

			// Requires a parent; with no parent, reading gameObject throws.
			follow_target		=	tr.parent;
			follow_target_go	=	follow_target.gameObject;


			// Read while still under the old parent, so TransformPoint of it later gives the same
			// world spot.
			local_position		=	tr.localPosition;

			// 기존의 parent에 Follower에 참조를 넣는다.
			GameObject	new_f	=	new GameObject(string.Empty);

			BillboardGameObjectFollower f
				=	new_f.AddComponent<BillboardGameObjectFollower>();

			f.Setup(follow_target_go, this.gameObject);

			// 나를 Follower의 child로 옮긴다.
			tr.parent			=	new_f.transform;


			// Taken after reparenting so the scale is relative to the unscaled follower; flipping
			// each negative axis keeps the sprite from showing mirrored.
			local_scale			=	tr.localScale;

			// 양의 배율을 주입시킨다.
			if (local_scale.x < 0)
			{
				local_scale.x	=	-local_scale.x;
			}

			if (local_scale.y < 0)
			{
				local_scale.y	=	-local_scale.y;
			}

			if (local_scale.z < 0)
			{
				local_scale.z	=	-local_scale.z;
			}

			tr.localScale		=	local_scale;
		}
		
		void LateUpdate()
		{
			if (do_not_detach == false)
			{
				// 배율이 음수 인지 검사한다. 만약 배율이 음수가 있다면, 내 parent에 Following을 해서 회전값 계산.
				if (tr.parent != null && (tr.lossyScale.x < 0 || tr.lossyScale.y < 0 || tr.lossyScale.z < 0))
				{
					// After this runs the billboard sits under an unflipped parent, so the check
					// fails on later frames and the follower is built only once.
					PrepareFollower();
				}
			}

			if (follow_parent)
			{
				// True only for a destroyed Unity object; skip the frame and leave cleanup to the
				// follower.
				if (follow_target_go == null && !object.ReferenceEquals(follow_target_go, null))
				{
					return;
				}

				tr.position	=	follow_target.TransformPoint(local_position);
				tr.rotation	=	Quaternion.LookRotation(-Camera.main.transform.forward);
				return;
			}

			// 정방향/역방향 일때는 그냥 빌보드 처리.
			if (do_not_detach)
			{
				// Dividing by the signed scale counters the mirrored axes, e.g. a scale of
				// (-1,1,1) flips the x of the look vector.
				if (tr.lossyScale.x < 0 || tr.lossyScale.y < 0 || tr.lossyScale.z < 0)
				{
					Vector3		org_forward	=	-Camera.main.transform.forward;

					org_forward.x	/=	tr.lossyScale.x;
					org_forward.y	/=	tr.lossyScale.y;
					org_forward.z	/=	tr.lossyScale.z;

					org_forward.Normalize();

					tr.rotation		=	Quaternion.LookRotation(org_forward);
					return;
				}
			}


			tr.rotation	=	Quaternion.LookRotation(-Camera.main.transform.forward);
		}
	}
}
