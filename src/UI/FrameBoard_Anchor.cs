/*
 * Moves this object to an aligned point on a target FrameBoard's total bounds every LateUpdate, in
 * edit mode too. The point is built in the target's local space from GetTotalBegin/GetTotalEnd
 * plus offsets, then converted to world space.
 */
using UnityEngine;

namespace TelteLor.UI
{
	//다른 FrameBoard에 위치를 맞추는 앵커.
	[ExecuteInEditMode]
	public class FrameBoard_Anchor : MonoBehaviour
	{
		public enum HAlign
		{
			Left,
			Right,
			Center,
		}

		public enum VAlign
		{
			Top,
			Bottom,
			Center,
		}

		public FrameBoard target;
		/// <summary>
		/// Transform caches, filled lazily on the first LateUpdate after a target is set.
		/// </summary>
		Transform target_tr;
		Transform tr;
		public HAlign align_h;
		public VAlign align_v = VAlign.Bottom;
		public float offset_h;
		public float offset_v;
		// Use this for initialization
		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{

		}

		public void SetTarget(FrameBoard fb)
		{
			target = fb;
			// Clearing both caches makes the next LateUpdate fetch them from the new target.
			tr = null;
			target_tr = null;
		}

		public void UpdateNow()
		{
			// Lets callers snap into place right away instead of waiting for the frame's
			// LateUpdate.
			LateUpdate();
		}

		void LateUpdate()
		{
			if (target == null) return;

			if (target_tr == null)
			{
				target_tr = target.transform;
			}

			if (tr == null)
			{
				tr = transform;
			}

			// z stays 0, so the object lands on the target's local z=0 plane.
			Vector3 pt = new Vector3();

			// Right and Top subtract the offset from End, Left and Bottom add it to Begin, and
			// Center adds it. With Begin.x=0, End.x=100 and offset_h=10, Right gives 90, Left
			// gives 10 and Center gives 60.
			if (align_h == HAlign.Right)
			{
				pt.x = target.GetTotalEnd().x - offset_h;
			}
			else if (align_h == HAlign.Left)
			{
				pt.x = target.GetTotalBegin().x + offset_h;
			}
			else if (align_h == HAlign.Center)
			{
				pt.x = (target.GetTotalBegin().x + target.GetTotalEnd().x) * 0.5f + offset_h;
			}


			if (align_v == VAlign.Bottom)
			{
				pt.y = target.GetTotalBegin().y + offset_v;
			}
			else if (align_v == VAlign.Top)
			{
				pt.y = target.GetTotalEnd().y - offset_v;
			}
			else if (align_v == VAlign.Center)
			{
				pt.y = ((target.GetTotalEnd().y + target.GetTotalBegin().y) * 0.5f) + offset_v;
			}

			// TransformPoint applies the target's position, rotation and scale.
			Vector3 p = target_tr.TransformPoint(pt);
			tr.position = p;
		}

	}
}
