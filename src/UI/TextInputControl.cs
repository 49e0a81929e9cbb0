/*
 * Overlays an IMGUI text field on a world-space TextLabel and copies what is typed into the label.
 * CalcRange builds the input box in local space from input_size and the label's alignment.
 * CalcScreenRect projects that box through Camera.main into GUI coordinates, and OnGUI draws the
 * field there unless the label's clipper reports it invisible. A focus request from SetFocus is
 * applied on the next OnGUI pass.
 */
using UnityEngine;


namespace TelteLor.UI
{
[RequireComponent( typeof(TextLabel) )]
public class TextInputControl : MonoBehaviour
{
	public Vector3 input_size = new Vector3( 1, 1, 0.0f );
	public int max_length = 255;
	public GUIStyle input_style;
	public string control_name;
	bool need_focus = false;
	bool focused = false;

	public bool IsFocus {
		// Reports focus as soon as it is requested, before OnGUI has applied it.
		get { return (focused)? true : need_focus; }
	}

	public void SetFocus()
	{
		need_focus = true;
		focused = true;
	}

	public int LabelRevision {
		get { if ( tl == null ) return 0; else return tl.GetRevisionID(); }
	}


	TextLabel tl;
	string text;
	Transform tr;

	void Awake()
	{
		tl = GetComponent< TextLabel >();
		tr = transform;
	}


	void Start()
	{
		// Text set through SetText before Start is kept; otherwise the field starts with the
		// label's text.
		if ( text == null ) text = tl.text;
	}


	void OnDrawGizmos()
	{
		tl = GetComponent< TextLabel >();

		Vector3 begin = Vector3.zero;
		Vector3 end = input_size;

		CalcRange( out begin, out end );


		Gizmos.color = Color.blue;
		Gizmos.DrawLine( transform.TransformPoint( new Vector3( begin.x, begin.y, 0 ) ), transform.TransformPoint( new Vector3( end.x, begin.y, 0 ) ) );
		Gizmos.DrawLine( transform.TransformPoint( new Vector3( begin.x, end.y, 0 ) ), transform.TransformPoint( new Vector3( end.x, end.y, 0 ) ) );
		Gizmos.DrawLine( transform.TransformPoint( new Vector3( begin.x, begin.y, 0 ) ), transform.TransformPoint( new Vector3( begin.x, end.y, 0 ) ) );
		Gizmos.DrawLine( transform.TransformPoint( new Vector3( end.x, begin.y, 0 ) ), transform.TransformPoint( new Vector3( end.x, end.y, 0 ) ) );
	}

	/// <summary>
	/// The box starts at the origin and extends by input_size. Top shifts it down a full height,
	/// Center half, and Bottom not at all; Left leaves X, Center shifts half left, Right a full
	/// width. For example, size (4,1) with Center and Center gives (-2,-0.5) to (2,0.5).
	/// </summary>
	void CalcRange( out Vector3 begin, out Vector3 end )
	{
		begin = Vector3.zero;
		end = input_size;

		switch ( tl.valign ) {
		case TextLabel.VAlign.Top :
			begin.y -= input_size.y;
			end.y -= input_size.y;
			break;

		case TextLabel.VAlign.Center :
			begin.y -= input_size.y * 0.5f;
			end.y -= input_size.y * 0.5f;
			break;

		case TextLabel.VAlign.Bottom :
			break;
		}

		switch ( tl.halign ) {
		case TextLabel.HAlign.Left :
			break;
		
		case TextLabel.HAlign.Center :
			begin.x -= input_size.x * 0.5f;
			end.x -= input_size.x * 0.5f;
			break;

		case TextLabel.HAlign.Right :
			begin.x -= input_size.x;
			end.x -= input_size.x;
			break;
		}
	}

	public Rect CalcScreenRect()
	{
		Vector3 begin,end;
		CalcRange( out begin, out end );

		Vector3 screen_begin = tr.TransformPoint( begin );
		Vector3 screen_end = tr.TransformPoint( end );

		Vector3 t_begin = Camera.main.WorldToScreenPoint( screen_begin );
		Vector3 t_end = Camera.main.WorldToScreenPoint( screen_end );

		// GUI Y grows downward, so the top edge is Screen.height minus the higher screen Y. For
		// example, screen Y 100 and 140 on a 600-pixel screen give y = 600 - 100 - 40 = 460 and
		// height 40.
		return new Rect( t_begin.x, Screen.height - t_begin.y - ( t_end.y - t_begin.y ), t_end.x - t_begin.x, t_end.y - t_begin.y );
	}



	void Update()
	{

	}



	void OnGUI()
	{
		if ( tl.clipper != null ) {
			if ( tl.GetClipState() == ClipState.Invisible ) {
				return;
			}
		}

		GUI.SetNextControlName( control_name );
		text = GUI.TextField( CalcScreenRect(), text, input_style );

		if ( need_focus ) {
			GUI.FocusControl( control_name );
			need_focus = false;
		}

		// Focus is re-read every pass, so a click elsewhere clears it.
		focused = GUI.GetNameOfFocusedControl() == control_name;

		// The comparison ignores leading and trailing spaces. Truncation to max_length happens
		// only when the text is passed to the label.
		if ( text.Trim() != tl.text.Trim() ) {
			if ( text.Length > max_length ) text = text.Substring( 0, max_length );
			tl.SetText( text );
		}
	}

	/// <summary>
	/// Only the field text changes; the label follows on the next OnGUI pass.
	/// </summary>
	public void SetText( string t )
	{
		text = t;
	}


	/// <summary>
	/// These use the standard Parse methods, which throw on text that is not a number.
	/// </summary>
	public long GetLong()
	{
		return long.Parse( text );
	}

	public int GetInt()
	{
		return int.Parse( text );
	}

	public double GetDouble()
	{
		return double.Parse( text );
	}


	public string GetText()
	{
		return text;
	}
}


}
