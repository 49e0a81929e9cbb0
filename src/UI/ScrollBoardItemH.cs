/*
 * A column of a horizontal scroll board that animates its width toward target_width and tells its
 * ScrollBoardControlH owner to rearrange while it does. When fold_item is set and the width has
 * arrived, it reactivates the transforms in list_active_child and sends OnItemFold to the owner.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.Scene;

namespace TelteLor.UI
{
[RequireComponent( typeof(ChildAttachData) )]
public class ScrollBoardItemH : MonoBehaviour
{
	public ScrollBoardControlH owner;
	public Collider col;

	public float width = 1;
	public float target_width = 1;
	public float height = 1;

	List< Transform > list_active_child = new List< Transform >();
	bool fold_item = false;

	public virtual void Start()
	{
	}


    public virtual void Update()
	{
		if ( target_width != width ) {
			// Same easing as the vertical rows: ten times the remaining gap per second, at least
			// 0.01 per frame.
			float ts = Mathf.Abs( target_width - width ) * Time.deltaTime * 10;
			if ( ts < 0.01f ) ts = 0.01f;
		
			width = Mathf.MoveTowards( width, target_width, ts );
			owner.MarkRearrange();
		}

		// fold_item is cleared after sending, so OnItemFold is sent once for each fold.
		if ( fold_item && target_width == width ) {
			foreach ( Transform t in list_active_child ) {
				t.gameObject.SetActive( true );
			}
			owner.SendMessage( "OnItemFold", this );
			fold_item = false;
		}
	}


	public virtual void OnSelected()
	{
		Debug.Log( "Selected!!" );
    }


	public virtual void OnDeselected()
	{
    }

	public virtual void OnDrawGizmos()
	{
		// Gizmos are drawn only outside play mode. They show two 5-unit vertical lines in parent
		// space, one at the item's position and one at its width.
		if ( Application.isPlaying ) return;
			
		Gizmos.color = Color.blue;
		Gizmos.DrawLine( transform.parent.TransformPoint(transform.localPosition + new Vector3( 0, -2.5f, 0 )), transform.parent.TransformPoint(transform.localPosition + new Vector3( 0, 2.5f, 0 )) );
		Gizmos.color = Color.red;
		Gizmos.DrawLine( transform.parent.TransformPoint(transform.localPosition + new Vector3( width, -2.5f, 0 )), transform.parent.TransformPoint(transform.localPosition + new Vector3( width, 2.5f, 0 )) );
	}
}

}
