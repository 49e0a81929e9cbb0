/*
 * Resizes the sibling FrameBoard so it encloses a set of text labels, and re-measures only when
 * the array length or any label's revision number differs from what was last recorded. LateUpdate
 * checks for a change, records the new revisions, then asks GetSize_World for a content size
 * measured in the board's local space. In include-area mode the labels' boxes are merged into one
 * union, and each entry's collider is refitted so all of them share the union's right edge.
 * Otherwise the width is the widest active label and the height is the sum of their heights. The
 * reserved line, the minimums and margins on both sides are then applied before
 * FrameBoard.SetSize.
 */
using UnityEngine;

namespace TelteLor {
namespace UI {
[RequireComponent( typeof(FrameBoard) )]
[ExecuteInEditMode]
public class FrameBoard_ResizeByMultipleTextLabel : MonoBehaviour {
	/// <summary>
	/// One entry per label: the label, the revision seen at the last UpdateRev, its item
	/// description, and an optional collider that is fitted to the label's box.
	/// </summary>
	[System.Serializable]
	public class TargetLabelInfo {
		public TextLabel target_label;
		int revision_id;
		public ComboControl.ItemDesc desc;
		public Collider item_col;
		public int Rev { get { return revision_id; } set { revision_id = value; } }

		/// <summary>
		/// Text is replaced only when the description opts into multiple languages; otherwise the
		/// label keeps its current text.
		/// </summary>
		public void UpdateMultiLanguage() {
			if (desc.use_multilanguage) {
				target_label.SetText( desc.GetTitle() );
			}
		}
		/// <summary>
		/// A missing label never counts as changed, so a null entry alone cannot trigger a resize.
		/// </summary>
		public bool CheckChanged() {
			return target_label != null ? (target_label.GetRevisionID() != revision_id ) : false;
		}
		public void UpdateRev() {
			if (target_label != null) {
				revision_id = target_label.GetRevisionID();
			}
		}
		Vector3 _bboxBegin;
		Vector3 _bboxEnd;
		public Vector3 BBoxBegin { get { return _bboxBegin; } set { _bboxBegin = value; } }
		public Vector3 BBoxEnd { get { return _bboxEnd; } set { _bboxEnd = value; } }
		
		/// <summary>
		/// The shared right edge is stored first, even when the method returns early. The
		/// collider's center is then offset from the label's alignment anchor, and its size is
		/// padded by the margins.
		/// </summary>
		public void RefreshBBox( float end_max_x, float margin_x, float margin_y ) {
			_bboxEnd.x = end_max_x;
			if (item_col == null || target_label == null) {
				return;
			}
			item_col.bounds.SetMinMax( _bboxBegin, _bboxEnd );
			BoxCollider box = item_col as BoxCollider;
			// The box extent. With Left alignment the center sits at +half of that, e.g.
			// width 3 gives size.x 3 and center x 1.5.
			Vector3 size = _bboxEnd-_bboxBegin;
			// Center alignment keeps offset 0 on that axis.
			float x = 0f;
			float y = 0f;
			switch (target_label.halign) {
				case TextLabel.HAlign.Left:
					x = size.x / 2;
					break;
				case TextLabel.HAlign.Right:
					x = -size.x / 2;
					break;
			}
			switch (target_label.valign) {
				case TextLabel.VAlign.Top:
					// A top anchor puts the box below the pivot, e.g. height 2 gives center y -1.
					y = -size.y / 2;
					break;
				case TextLabel.VAlign.Bottom:
					y = size.y / 2;
					break;
			}
			box.center = new Vector3( x, y, 0f );
			// Padding is added after the center is fixed, so the box grows equally on both sides
			// of that center.
			size.x += margin_x;
			size.y += margin_y;
			box.size = size;
		}

		int _index = 0;
		public int index { get { return _index; } set { _index = value; } }
	}

	public TargetLabelInfo[] target_labels;
	public bool calc_include_area=false;
	/// <summary>
	/// Array length at the last recorded pass, so adding or removing entries forces a re-measure.
	/// </summary>
	int label_count;

	/// <summary>
	/// Added to the measured height before the minimum clamp.
	/// </summary>
	public float reserved_line_size = 0f;

	public float min_x = 0f;
	public float min_y = 0f;

	/// <summary>
	/// Each margin is added on both sides of the final size; in include-area mode the same values
	/// also pad the colliders.
	/// </summary>
	public float margin_x = 0.1f;
	public float margin_y = 0.1f;

	FrameBoard fb;

	//check changed by last update_changed
	bool check_changed_label() {
		// Length is compared first, so a resized array counts as changed even when every remaining
		// revision matches.
		if (label_count != target_labels.Length )
			return true;
		
		foreach (var l in target_labels) {
			if ( l.CheckChanged() ) {
				return true;	
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Stores the current length and each label's revision, which the next check_changed_label
	/// compares against.
	/// </summary>
	void update_changed_rev() {
		label_count = target_labels.Length;
		if (target_labels == null || target_labels.Length == 0)
			return;
		
		foreach (var l in target_labels) {
			l.UpdateRev();
		}
	}

	
	/// <summary>
	/// Points are converted into the FrameBoard's local space so the board's own transform does not
	/// distort the size. Returns zero when the array is empty or entry 0 has no label.
	/// </summary>
	Vector2 GetSize_World() {
		Vector2 size = Vector2.zero;
		
		if (target_labels.Length > 0) {
			if (target_labels[0].target_label == null)
				return size;

			// Union mode starts from entry 0's box and grows with each later non-null entry.
			// Unlike the other mode, inactive labels are included here.
			if (calc_include_area) {
				Vector3 bbox_begin = target_labels[0].target_label.GetTotalBegin_World();
				Vector3 bbox_end   = target_labels[0].target_label.GetTotalEnd_World();
				bbox_begin = fb.transform.InverseTransformPoint( bbox_begin );
				bbox_end = fb.transform.InverseTransformPoint( bbox_end );
				target_labels[0].BBoxBegin = bbox_begin;
				target_labels[0].BBoxEnd = bbox_end;
				
				for (int i = 1; i < target_labels.Length ; i++) {
					TargetLabelInfo t = target_labels[i];
					if (t == null || t.target_label == null)
						continue;
					
					t.BBoxBegin = t.target_label.GetTotalBegin_World();
					t.BBoxEnd = t.target_label.GetTotalEnd_World();
					t.BBoxBegin = fb.transform.InverseTransformPoint( t.BBoxBegin );
					t.BBoxEnd = fb.transform.InverseTransformPoint( t.BBoxEnd );

					bbox_begin.x = Mathf.Min( bbox_begin.x, t.BBoxBegin.x );
					bbox_begin.y = Mathf.Min( bbox_begin.y, t.BBoxBegin.y );

					bbox_end.x = Mathf.Max( bbox_end.x, t.BBoxEnd.x );
					bbox_end.y = Mathf.Max( bbox_end.y, t.BBoxEnd.y );
				}

				// The size comes from the union before the right edge is clamped, so the clamp
				// affects only the colliders.
				size.x = Mathf.Abs(bbox_end.x - bbox_begin.x);
				size.y = Mathf.Abs(bbox_end.y - bbox_begin.y);

				// For example, min_x 2, margin_x 0.1 and a right edge at 1.5 push the edge to 2.1.
				if (bbox_end.x < min_x + margin_x) {
					bbox_end.x = min_x+margin_x;
				}
				
				// refresh BBox
				foreach (TargetLabelInfo l in target_labels) {
					l.RefreshBBox( bbox_end.x, margin_x, margin_y );
				}
				
			} else {
				// Inactive or missing labels are skipped; labels of 3 x 1 and 2 x 0.5 give a size
				// of 3 x 1.5.
				foreach (TargetLabelInfo l in target_labels) {
					if (l.target_label == null || !l.target_label.gameObject.activeSelf ) continue;

					Vector3 bbox_begin = l.target_label.GetTotalBegin_World();
					Vector3 bbox_end   = l.target_label.GetTotalEnd_World();
					
					bbox_begin = fb.transform.InverseTransformPoint( bbox_begin );
					bbox_end = fb.transform.InverseTransformPoint( bbox_end );
					
					float x  = Mathf.Abs(bbox_end.x - bbox_begin.x);
					float y  = Mathf.Abs(bbox_end.y - bbox_begin.y);
					if (size.x < x)
						size.x = x;
					
					size.y += y;
				}
			}
		}
		return size;
	}


	void Awake() {
		fb = GetComponent<FrameBoard>();
	}

	// Use this for initialization
	void Start () {
	}

	/// <summary>
	/// Runs after the frame's Update calls. Revisions are recorded before measuring, so the same
	/// change is not processed twice.
	/// </summary>
	void LateUpdate () {
		if (!check_changed_label())
			return;
		
		update_changed_rev();

		Vector2 size = GetSize_World();
		size.y += reserved_line_size;

		// For example, measured 1.2 x 0.4 with min 2 x 0 and margins 0.1 becomes 2.2 x 0.6.
		if (size.x < min_x) 
			size.x = min_x;
		if (size.y < min_y)
			size.y = min_y;

		size.x += margin_x * 2f;
		size.y += margin_y * 2f;
		fb.SetSize( size );
	}
	
}

}
}
