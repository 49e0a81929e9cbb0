/*
 * Keeps an object at a fixed place relative to the left edge, the right edge or the horizontal
 * centre of the main camera's view, and gets it there by moving its parent. In edit mode, ticking
 * update_now records the object's screen position as fractions of the screen, its depth, and the
 * camera's field of view. In play mode, UpdateAnchor turns that record back into a world point and
 * shifts the parent by the difference.
 */
using UnityEngine;

namespace TelteLor.Scene
{
	[ExecuteInEditMode]
	public class CameraAlignAnchor : MonoBehaviour 
	{
		public enum AlignType
		{
			Left,
			Right,
			Center
		}

		public AlignType		align;
		public bool				realtime_update;

		public bool				update_now	= false;
		public Vector3			or_pos;
		public Vector3			screen_pos;

		Transform				tr;

		// base clamera의 fov
		public float			camera_fov	= 30.5f;

		public Vector3			target_pos;

		// Use this for initialization
		void Start () 
		{
		}
		
		void Awake()
		{
			tr		=	transform;
			init	=	false;
		}

		bool	init	= false;

		#region Editor 그리기
		void OnDrawGizmosSelected()
		{
			Gizmos.color	=	Color.red;
			Gizmos.DrawSphere(transform.position, 0.01f);
		}
		#endregion

		void LateUpdate()
		{
			if (Application.isPlaying)
			{
				// Inside the editor the anchor is updated every frame; in a build it is updated
				// once after Awake or Init, or every frame when realtime_update is set.
				if (Application.isEditor)
				{
					UpdateAnchor();
					return;
				}

				if (init == false ||
					realtime_update)
				{
					UpdateAnchor();
					init	=	true;
				}

				return;
			}

			#region Edit 모드에선 항상 각 상황의 수치를 갱신해요.
			{
				if (update_now)
				{
					update_now		=	false;
					or_pos			=	transform.position;
					screen_pos		=	Camera.main.WorldToScreenPoint(transform.position);

					// For Right, x is stored as the distance from the right edge, and UpdateAnchor
					// mirrors it back against the current width.
					if (align == AlignType.Right)
					{
						screen_pos.x	=	Screen.width - screen_pos.x;
					}

					screen_pos.x	/=	Screen.width;
					screen_pos.y	/=	Screen.height;


					camera_fov		=	Camera.main.fieldOfView;

				}
			}
			#endregion
		}

		void UpdateAnchor()
		{
			Vector3	v	=	new Vector3();

			float	camera_aspect_ratio		=	4f/3f;
			float	real_aspect_ratio		=	(float)Screen.width/(float)Screen.height;

			float	bonus_z		=	0.0f;

			// 카메라의 fov가 바뀌었다면 bonus_z를 조정해준다.
			if (Camera.main.fieldOfView != camera_fov)
			{
				// 현재값 / target_fov
				float	bonus_dist	=	(screen_pos.z * Mathf.Tan(camera_fov * 0.5f * Mathf.Deg2Rad)) / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);

				// Example: a recorded fov of 30.5, a depth of 10 and a current fov of 61 give 10 ×
				// tan 15.25° / tan 30.5° ≈ 4.63, so bonus_z ≈ -5.37 and the view height at the new
				// depth matches the recorded one.
				bonus_z		=	bonus_dist - screen_pos.z;
			}

			v.z		=	screen_pos.z + bonus_z;

			// 화면비율에 따라 우/좌 는 다르게 붙여야 한다.
			v.x		=	(screen_pos.x * camera_aspect_ratio) / real_aspect_ratio;

			// 중앙 정렬일 때
			if (align == AlignType.Center)
			{
				v.x	=	0.5f;
			}

			v.y		=	screen_pos.y;

			// Example: a recorded x of 0.1 on a 16:9 screen becomes 0.1 × 1.333 / 1.778 = 0.075,
			// which keeps the distance from the edge the same when measured in screen heights.
			v.x		*=	Screen.width;
			v.y		*=	Screen.height;

			if (align == AlignType.Right)
			{
				v.x	=	Screen.width - v.x;
			}

			target_pos	=	Camera.main.ScreenToWorldPoint(v);

			if ( target_pos != tr.position )
			{
				Vector3 delta = target_pos - transform.position;
				// Moving the parent instead of this transform carries the parent's other children
				// along, so a parent is required.
				transform.parent.position += delta; 
			}
		}

		public void Init()
		{
			init	=	false;
		}
	}
}
