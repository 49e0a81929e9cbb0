/*
 * Resizes the sibling FrameBoard to fit one text label, and recomputes only when the label's
 * revision differs from the stored one. Refresh resets the stored value to -1 to force a recompute
 * on the next Update.
 */
using UnityEngine;

namespace TelteLor {
namespace UI {
[ExecuteInEditMode]
[RequireComponent( typeof(FrameBoard) )]
public class FrameBoard_ResizeByTextLabel : MonoBehaviour {
	public TextLabel target_label;
	public float reserved_line_size = 0f;
	public float min_x = 0f;
	public float min_y = 0f;

	public float margin_x = 0.1f;
	public float margin_y = 0.1f;

	int revision_id = -1;

	FrameBoard fb;

	public void Refresh() {
		revision_id = -1;
	}

	void Awake() {
		fb = GetComponent<FrameBoard>();
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// A label reporting a negative revision is skipped entirely.
		if (target_label == null || target_label.GetRevisionID() < 0)
			return;

		if (revision_id == target_label.GetRevisionID())
			return;
		
		revision_id = target_label.GetRevisionID();
		
		Vector3 bbox_begin = target_label.GetTotalBegin_World();
		Vector3 bbox_end   = target_label.GetTotalEnd_World();
		
		bbox_begin = fb.transform.InverseTransformPoint( bbox_begin );
		bbox_end = fb.transform.InverseTransformPoint( bbox_end );
		
		float x  = Mathf.Abs(bbox_end.x - bbox_begin.x);
		// For example, a 3 x 1 label with reserved 0.5, no minimums and margins 0.1 gives 3.2 x
		// 1.7.
		float y  = Mathf.Abs(bbox_end.y - bbox_begin.y) + reserved_line_size;

		if (x < min_x) 
			x = min_x;
		if (y < min_y)
			y = min_y;

		x += margin_x * 2f;
		y += margin_y * 2f;
		
		fb.SetSize( new Vector2( x, y ) );
	}
}

}
}
