/*
 * Caches one clip test per frame. The first call in a frame runs clipper.TestClip and stores the
 * state and bounds, and later calls in that frame return the stored values.
 */
using UnityEngine;

namespace TelteLor.UI
{
public class ClipCache : MonoBehaviour
{
	int frame_count;

	Clipper clipper;
	ClipState clip_state;
	Vector3 clip_begin;
	Vector3 clip_end;

	public ClipState TestClip( Clipper clipper, Transform tr, ref Vector2 v_begin, ref Vector2 v_end, out Vector3 clip_begin, out Vector3 clip_end )
	{
		// Later calls in the same frame get the first call's result even if they pass another
		// clipper or transform, and their v_begin and v_end are left unchanged.
		if ( frame_count == Time.frameCount ) {
			clip_begin = this.clip_begin;
			clip_end = this.clip_end;
			return clip_state;
		}

		frame_count = Time.frameCount;
		this.clipper = clipper;
		clip_state = clipper.TestClip( tr, ref v_begin, ref v_end, out this.clip_begin, out this.clip_end );
		clip_begin = this.clip_begin;
		clip_end = this.clip_end;

		return clip_state;
	}
}

}
