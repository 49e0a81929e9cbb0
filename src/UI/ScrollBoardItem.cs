/*
 * A row of a vertical scroll board that animates its height toward target_height and tells its
 * owner to rearrange while it does. It also answers clip tests for its RenderBase children, which
 * receive it as their clip-state cache.
 */
using UnityEngine;
using TelteLor.Scene;

namespace TelteLor.UI
{
[RequireComponent( typeof(ChildAttachData) )]
public class ScrollBoardItem : ClipStateCache
{
	public ScrollBoardControl owner;
	public Collider col;

	public bool unuse_clip_state_cach = false;
	private Transform clip_state_tr = null;

	public float height = 1;
	public float target_height = 1;


	 public virtual void Start()
	{

	}

    public virtual void Update()
	{
		if ( target_height != height ) {
			// The step is ten times the remaining gap per second, but at least 0.01 per frame. For
			// example, a gap of 1 at 60 fps gives a first step of about 0.167.
			float ts = Mathf.Abs( target_height - height ) * Time.deltaTime * 10;
			if ( ts < 0.01f ) ts = 0.01f;
		
			height = Mathf.MoveTowards( height, target_height, ts );

			owner.MarkRearrange();
		}
	}


	public virtual void OnSelected()
	{

	}

	public virtual void OnDeselected()
	{

	}


	public virtual void OnDrawGizmos()
	{
		Vector3 begin = new Vector3( -0.2f, 0, 0 );
		Vector3 end = new Vector3( 2.5f, 0, 0 );
		Vector3 target_end = new Vector3( -0.2f, -height, 0 );
		Vector3 target_begin = new Vector3( 2.5f, -height, 0 );
		Gizmos.color = Color.blue;
		Gizmos.DrawLine( transform.TransformPoint( begin ), transform.TransformPoint( end ) );
		Gizmos.color = Color.red;
		Gizmos.DrawLine( transform.TransformPoint( target_end ), transform.TransformPoint( target_begin ) );
	}


	/// <summary>
	/// The row spans from its pivot down to -target_height in local Y. Both ends inside give Entire
	/// and one end inside gives Partial. With neither end inside, the result is Invisible unless
	/// the row is at least a page tall, since such a row can cover the whole view with both ends
	/// outside it. A missing clipper or owner counts as Entire.
	/// </summary>
	public override ClipState TestClip( Clipper clipper )
	{
		if ( clip_state_tr == null ) clip_state_tr = this.transform;
		
		if ( clipper == null || owner == null ) return ClipState.Entire;
		

		bool check_begin = clipper.IsPositionInside_YOnly( clip_state_tr.position );
		bool check_end = clipper.IsPositionInside_YOnly( clip_state_tr.TransformPoint( new Vector3( 0, -target_height, 0 ) ) );

		if ( check_begin && check_end ) return ClipState.Entire;

		if ( !check_begin && !check_end ) {
			if ( target_height >= owner.GetScrollPageSize() ) {
				return ClipState.Partial;
			}
			return ClipState.Invisible;
		}

		return ClipState.Partial;
	}








	public void OnTransformChildrenChanged()
	{
		// With the flag set, children keep whatever cache they already had.
		if ( unuse_clip_state_cach ) return;

		// Inactive children are included, so they carry this cache once they are shown.
		RenderBase[] rb_list = GetComponentsInChildren< RenderBase >( true );
		for ( int i=0; i<rb_list.Length; i++ ) rb_list[i].SetClipStateCache( this );
	}
}

}
