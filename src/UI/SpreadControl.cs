/*
 * Lays out horizontal SpreadCtrlItemH and vertical SpreadCtrlItemV items by summing their sizes,
 * works out a scroll range, and eases scroll_root_V's Y toward a target. RearrangeH and RearrangeV
 * write the same scroll_start, scroll_end, scroll_page_size and smooth_scroll fields. RearrangeNow
 * runs H and then V, so the vertical values are the ones ProcessInput uses. Awake lays out with
 * spread off and snaps the vertical root to that target. Start records the root's Y and registers
 * the vertical clipper on it. Items call MarkRearrange while resizing, and Update rearranges once
 * per frame after the scroll step.
 */
using UnityEngine;

namespace TelteLor.UI
{
public class SpreadControl : MonoBehaviour
{
	public Transform scroll_root_H;
	public Transform scroll_root_V;
	public Clipper clipper_H;
	public Clipper clipper_V;
	public int input_layer;
	public SpreadCtrlItemH[] itemsH;
	public SpreadCtrlItemV[] itemsV;
	protected bool rearrange = false;

    protected float init_scroll_pos_x;
    protected float init_scroll_pos_y;
	protected Collider scroll_col;
	protected float scroll_page_size;

	protected float scroll_start;
	protected float scroll_end;
	protected float scroll_start_bounce;
	protected float scroll_end_bounce;

	public float scroll_start_interval_x;
	public float scroll_start_interval_y;
	public float scroll_end_interval;

	protected float last_diff = 0;
	protected float scroll_depth;
	protected float scroll_length;

	protected bool smooth_scroll = false;
	protected float smooth_scroll_target_x = 0;
	protected float smooth_scroll_target_y = 0;
	protected float smooth_scroll_speed = 0;

	protected Collider col_start;


	protected bool spread = false;
	protected bool scroll_to_end = false;

	public virtual void Awake()
	{
		spread = false;
		RearrangeH();
		RearrangeV();
		scroll_root_V.localPosition = new Vector3( scroll_root_V.localPosition.x, smooth_scroll_target_y, scroll_root_V.localPosition.z );
	}


	public virtual void Start()
	{
		init_scroll_pos_y = scroll_root_V.localPosition.y;
		PostBuildItemList();
    }



    public virtual void Update()
	{
		ProcessInput();

		if ( rearrange ) {
			RearrangeNow();
			rearrange = false;
		}
	}


	public void MarkRearrange()
	{
		rearrange = true;
	}




	private void RearrangeH()
	{
		if ( itemsH == null ) return;

		float item_pos = 0;

		// The page size is the clipper's end X scaled by its local X scale.
		scroll_page_size = clipper_H.end.x * clipper_H.transform.localScale.x;
		scroll_col = clipper_H.collider;

		int temp_count = 0;

		// Each active item is placed at the running sum of widths including its own, so widths 1
		// and 2 give x = 1 and x = 3. The last width is added a second time only when every item
		// is active.
		foreach ( SpreadCtrlItemH i in itemsH ) {
			if ( !i.gameObject.activeSelf ) continue;

			Vector3 pos = i.transform.localPosition;
			item_pos += i.width;
			pos.x = item_pos;
			i.transform.localPosition = pos;

			temp_count++;

			if ( temp_count == itemsH.Length ) {
				item_pos += i.width;
			}
		}


		// scroll range
		float offset_h = 0;
		if ( temp_count > 0 ) offset_h = itemsH[ 0 ].width * 0.5f;

		// For example, clipper x 0, total 4, page 3 and half of the first width 0.5 give
		// scroll_start = 0 - 4 + 3 + 0.5 = -0.5. The bounce limits extend one page beyond each
		// end.
		scroll_start = clipper_H.transform.localPosition.x - item_pos + scroll_page_size + offset_h;
		scroll_end = clipper_H.transform.localPosition.x + offset_h + scroll_end_interval;

		scroll_length = scroll_end - scroll_start;

		scroll_start_bounce = scroll_start - scroll_page_size;
		scroll_end_bounce = scroll_end + scroll_page_size;

		smooth_scroll = false;


		// Both branches turn smooth scrolling on, and only the closed state sets the speed to two
		// pages.
		if ( !spread ) {
			smooth_scroll = true;
			smooth_scroll_speed = scroll_page_size * 2;
		} else {
			smooth_scroll = true;
		}
	}





	private void RearrangeV()
	{
		if ( itemsV == null ) return;

		float item_pos = 0;

		scroll_page_size = clipper_V.end.y * clipper_V.transform.localScale.y;
		scroll_col = clipper_V.collider;

		int temp_count = 0;

		foreach ( SpreadCtrlItemV i in itemsV ) {
			if ( !i.gameObject.activeSelf ) continue;

			Vector3 pos = i.transform.localPosition;
			item_pos += i.height;

			// Vertical items are lined up on the scroll root's X.
			pos.x = scroll_root_V.localPosition.x;
			pos.y = item_pos;
			i.transform.localPosition = pos;

			temp_count++;

			if ( temp_count == itemsV.Length ) {
				item_pos += i.height;
			}
		}


		float offset_v = 0;
		if ( temp_count > 0 ) offset_v = itemsV[ 0 ].height * 0.5f;

		scroll_start = clipper_V.transform.localPosition.y - item_pos + scroll_page_size + offset_v;
		scroll_end = clipper_V.transform.localPosition.y + offset_v + scroll_end_interval;

		scroll_length = scroll_end - scroll_start;

		scroll_start_bounce = scroll_start - scroll_page_size;
		scroll_end_bounce = scroll_end + scroll_page_size;

		// The root's screen depth is kept in scroll_depth.
		scroll_depth = Camera.main.WorldToScreenPoint( scroll_root_V.position ).z;
		smooth_scroll = false;


		if ( !spread ) {
			// strange code.. ㅡㅡ;;
			smooth_scroll_target_y = scroll_start - item_pos - ( itemsV.Length > 0 ? item_pos / itemsV.Length : 0 ) + scroll_start_interval_y;

			smooth_scroll = true;
			smooth_scroll_speed = scroll_page_size * 2;
		} else {
			// When spread, the target is the start of the scroll range.
			smooth_scroll_target_y = scroll_start;
			smooth_scroll = true;
		}
	}







	void RearrangeNow()
	{
		RearrangeH();
		RearrangeV();
	}

	protected void PostBuildItemList()
	{
		RearrangeNow();
		
		Clipper.Setup_R( scroll_root_V.gameObject, clipper_V );
	}





	/// <summary>
	/// Moves the root's Y toward the target at ten times the remaining distance per second. That
	/// distance is raised to scroll_start_bounce when smaller. Scrolling stops once the position
	/// equals the target exactly.
	/// </summary>
	void ProcessInput()
	{
		if ( smooth_scroll ) {
			float target_dist = Mathf.Abs( smooth_scroll_target_y - scroll_root_V.localPosition.y );
			if ( target_dist < scroll_start_bounce ) target_dist = scroll_start_bounce;
			float new_pos = Mathf.MoveTowards( scroll_root_V.localPosition.y, smooth_scroll_target_y, target_dist * 10 * Time.deltaTime );
			scroll_root_V.localPosition = new Vector3( scroll_root_V.localPosition.x, new_pos, scroll_root_V.localPosition.z );

			if ( smooth_scroll_target_y == new_pos ) smooth_scroll = false;
		}
	}



	/// <summary>
	/// Only stores the flag; the layout and scroll target change at the next rearrangement.
	/// </summary>
	public void SetSpread( bool b )
	{
		spread = b;
	}

	public bool IsSpread()
	{
		return spread;
	}
}

}
