using UnityEngine;

namespace TelteLor.Scene
{
	/// <summary>
	/// Same as BillboardRotation, but the facing is held level (no pitch), and the negative-scale
	/// check runs only on the first LateUpdate.
	/// </summary>
	public class BillboardRotation_YLock : MonoBehaviour 
	{
		Transform	tr;

		bool		follow_parent = false;		// 다른 오브젝트의 child로 붙였는지.

		Vector3		local_position;
		Vector3		local_scale;

		Transform	follow_target;
		GameObject	follow_target_go;

		// 연결된 오브젝트가 음의 배율을 가지더라도 연결을 끊지 않는 옵션.
		bool		do_not_detach	= false;

		// 카메라의 회전이 바뀌었을 때 회전을 재계산할 필요가 있다.
		Transform	cam_tr;
		Quaternion	last_rotation	= new Quaternion(0f, 0f, 0f, 0f);

		// 연산량을 줄이기위한 대책.
		// follower를 만드는 상황은 딱 한 번 무조건 체크하고, 나머지는 뭐 체크 안해도 되니 줄이지.
		bool		check_prepare_follower	= true;

		void Awake()
		{
			tr	=	transform;
		}

		public void SetDoNotDetach(bool b)
		{
			do_not_detach	=	b;
		}

		void PrepareFollower()
		{
			follow_parent		=	true;

			follow_target		=	tr.parent;
			follow_target_go	=	follow_target.gameObject;


			local_position		=	tr.localPosition;

			// 기존의 parent에 Follower에 참조를 넣는다.
			GameObject	new_f	=	new GameObject(string.Empty);

			BillboardGameObjectFollower f
				=	new_f.AddComponent<BillboardGameObjectFollower>();

			f.Setup(follow_target_go, this.gameObject);

			// 나를 Follower의 child로 옮긴다.
			tr.parent			=	new_f.transform;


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

		// Use this for initialization
		void Start () 
		{
			tr	=	transform;
		}
		
		/// <summary>
		/// Local back vector; rotated by the camera it points from the camera back toward the
		/// viewer.
		/// </summary>
		static Vector3 f_unit = new Vector3(0.0f, 0.0f, -1.0f);

		// Update is called once per frame
		void Update () 
		{
		}

		/// <summary>
		/// Assumes a parent exists, normally the follower made by PrepareFollower; destroying it
		/// also destroys this object.
		/// </summary>
		public void Clear()
		{
			Object.Destroy(transform.parent.gameObject);
		}

		Quaternion cur_rotation		= Quaternion.identity;

		void LateUpdate()
		{
			if (do_not_detach == false)
			{
				if (check_prepare_follower)
				{
					// Cleared before the test so the check runs once, even if scale only turns
					// negative later.
					check_prepare_follower = false;

					// 배율이 음수 인지 검사한다. 만약 배율이 음수가 있다면, 내 parent에 Following을 해서 회전값 계산.
					if (tr.parent != null && (tr.lossyScale.x < 0 || tr.lossyScale.y < 0 || tr.lossyScale.z < 0))
					{
						PrepareFollower();
					}
				}
			}

			if (follow_parent)
			{
				if (follow_target_go == null && !object.ReferenceEquals(follow_target_go, null))
				{
					return;
				}

				tr.position	=	follow_target.TransformPoint(local_position);

				Vector3	look	=	-Camera.main.transform.forward;
						// Dropping y keeps the billboard upright; if the camera looks straight
						// down, the vector becomes zero, so the camera's down vector is used.
						look.y	=	0.0f;
						if (look == Vector3.zero)
						{
							look	=	Camera.main.transform.rotation * -Vector3.up;
							look.y	=	0.0f;
						}
						look.Normalize();

				tr.rotation		=	Quaternion.LookRotation(look);
				return;
			}

			// 정방향/역방향 일때는 그냥 빌보드 처리.
			if (do_not_detach)
			{
				if (tr.lossyScale.x < 0 || tr.lossyScale.y < 0 || tr.lossyScale.z < 0)
				{
					Vector3		org_forward	=	-Camera.main.transform.forward;

					org_forward.x	/=	tr.lossyScale.x;
					org_forward.z	/=	tr.lossyScale.z;
					// y is not divided because it is zeroed right after.
					org_forward.y	=	0.0f;

					org_forward.Normalize();

					tr.rotation		=	Quaternion.LookRotation(org_forward);
					return;
				}
			}

			// 회전된 결과가 카메라의 회전이 다르다면 다시 계산해야 합니다.
			if (cam_tr == null)
			{
				cam_tr = Camera.main.transform;
			}

			// Recompute only when the camera turns; cur_rotation is cached between frames.
			if (cam_tr.rotation != last_rotation)
			{
				last_rotation = cam_tr.rotation;
				Vector3 old_look = last_rotation * f_unit;
				old_look.y = 0f;
				if (old_look == Vector3.zero)
				{
					old_look = last_rotation * -Vector3.up;
					old_look.y = 0f;
				}
				
				cur_rotation = Quaternion.LookRotation(old_look);
			}

			// 변화가 있을 때에만 갱신
			if (tr.rotation != cur_rotation)
			{
				tr.rotation = cur_rotation;
			}
		}
	}
}
