/*
 * A scroll board whose content is one TextLabel. Setting Text rebuilds the label's letters and
 * marks a rearrangement. RearrangeNow then works out the scroll range from the text's height.
 */
using UnityEngine;

namespace TelteLor.UI
{
public class TextLabelBoard : ScrollBoardControl
{
	public TextLabel textlabel;
	public int limit_line_count = 0;

	string _text = string.Empty;

	public string Text {
		get { return _text; }
		set {
			_text = value;
			textlabel.SetText( _text );
			textlabel.MakeLetters();
			MarkRearrange();
		}
	}


	protected override void RearrangeNow()
	{
		// The root's first Y is recorded once and used as scroll_start on every later
		// rearrangement.
		if ( !init_scroll_pos_set ) {
			init_scroll_pos = scroll_root.localPosition.y;
			init_scroll_pos_set = true;
		}
		scroll_start = init_scroll_pos;
		scroll_col = clipper.collider;
		// The page is 95% of the clipper's scaled height.
		scroll_page_size = clipper.end.y * clipper.transform.localScale.y * 0.95f;

		Vector3 text_begin_pos = textlabel.GetTotalBegin_World();
		Vector3 text_end_pos = textlabel.GetTotalEnd_World();
		Vector3 text_diff = text_end_pos - text_begin_pos;
		text_diff.x = 0;
		text_diff.z = 0;
		// Only the Y extent is kept, converted into the scroll root's local space.
		Vector3 text_diff_len = scroll_root.InverseTransformVector( text_diff );

		float scroll_length = text_diff_len.y;

		scroll_start_bounce = scroll_start;
		// For example, text 10 tall with a page of 4 gives scroll_end = scroll_start + 6.
		// Scrolling is enabled only when the text is longer than a page.
		scroll_end_bounce = scroll_end = scroll_start + scroll_length - scroll_page_size;

		smooth_scroll = true;
		// The current target is clamped into the new range, so shorter text pulls the view back
		// inside it.
		smooth_scroll_target = Mathf.Clamp( smooth_scroll_target, scroll_start, scroll_end );

		scroll_enable = scroll_length > scroll_page_size;
		this.scroll_length = scroll_length - scroll_page_size;
		scroll_depth = Camera.main.WorldToScreenPoint( scroll_root.position ).z;
	}
}

}
