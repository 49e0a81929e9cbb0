/*
 * A horizontal spread item that animates its width and marks its owner for rearrangement. After
 * Start, it polls watch_target about once a second with OnGetAlramInfo. A reply through
 * OnGetAlramInfo(int) shows a positive count on the label and hides it otherwise. Awake hides the
 * label.
 */
using UnityEngine;

namespace TelteLor.UI
{
public class SpreadCtrlItemH : MonoBehaviour
{
	public SpreadControl owner;
	public Collider col;
	int count = 0;

	public TextLabel notify_count;

	bool watch_mode = false;
	float next_watch_time = 0;
	public GameObject watch_target;

	public float width = 1;
	public float target_width = 1;
	public float height = 1;


	public void Awake()
	{
		ShowNotifyCount( false );
	}

	public virtual void Start()
	{
		watch_mode = true;
		next_watch_time = 0;
	}


	public virtual void Update()
	{
		if ( target_width != width ) {
			// Ten times the remaining gap per second, at least 0.01 per frame.
			float ts = Mathf.Abs( target_width - width ) * Time.deltaTime * 10;
			if ( ts < 0.01f ) ts = 0.01f;
		
			width = Mathf.MoveTowards( width, target_width, ts );
			owner.MarkRearrange();
		}

		if ( watch_target != null && watch_mode ) {
			if ( Time.time > next_watch_time ) {
				// The target is activated just for the message and then set back to its earlier
				// active state.
				bool b = watch_target.activeSelf;
				watch_target.SetActive( true );
				watch_target.SendMessage( "OnGetAlramInfo" );
				watch_target.SetActive( b );

				// The next poll is due one second later; Start's 0 makes the first poll run on the
				// first Update.
				next_watch_time = Time.time + 1.0f;
			}
		}
	}


	public virtual void OnSelected()
	{
		Debug.Log( "Selected!!" );
    }


	public virtual void OnDeselected()
	{
    }

	public void ShowNotifyCount( bool b )
	{
		if ( notify_count != null ) {
			notify_count.gameObject.SetActive( b );
		}
	}

	/// <summary>
	/// A count of zero or below hides the label.
	/// </summary>
	public void OnGetAlramInfo( int cnt )
	{
		count = cnt;

		if ( count > 0 ) {
			notify_count.SetText( count.ToString() );
			notify_count.gameObject.SetActive( true );
		} else {
			notify_count.gameObject.SetActive( false );
		}
	}

	public int GetAlramCount()
	{
		return count;
	}
}

}
