/*
 * Every LateUpdate, also in the editor, places this object on an edge or the centre of the target
 * label's text bounds, plus offsets. The point is computed in the label's local space and moved to
 * world space.
 */
using UnityEngine;

namespace TelteLor.UI
{
[ExecuteInEditMode]
public class TextLabel_Anchor : MonoBehaviour
{
	public TextLabel target;
	Transform target_tr;
	Transform tr;

	public enum VAlign { Top, Center, Bottom }
	public VAlign align_v = VAlign.Bottom;
	public enum HAlign { Left, Right, Center }
	public HAlign align_h = HAlign.Left;

	public float offset_h;
	public float offset_v;


	void Start()
	{

	}

	void Update()
	{

	}


	void Reset()
	{
		target_tr = null;
	}


	void LateUpdate()
	{
		if ( target == null ) return;
		target_tr = target.transform;
		if ( tr == null ) tr = transform;

		Vector3 vec = Vector3.zero;

		// The Right and Top edges subtract their offset and the Left and Bottom edges add it, so a
		// positive offset moves the anchor inward from any edge.
		if ( align_h == HAlign.Right ) vec.x = target.GetTotalEnd().x - offset_h;
		else if ( align_h == HAlign.Center ) vec.x = ( target.GetTotalEnd().x + target.GetTotalBegin().x ) * 0.5f + offset_h;
		else vec.x = target.GetTotalBegin().x + offset_h;

		if ( align_v == VAlign.Bottom ) vec.y = target.GetTotalBegin().y + offset_v;
		else if ( align_v == VAlign.Center ) vec.y = ( target.GetTotalEnd().y + target.GetTotalBegin().y ) * 0.5f + offset_v;
		else vec.y = target.GetTotalEnd().y - offset_v;

		// The bounds are in the label's local space, so its transform converts the point to the
		// world position.
		Vector3 result = target_tr.TransformPoint( vec );

		tr.position = result;
	}

}

}
