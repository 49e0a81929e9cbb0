using UnityEngine;

namespace TelteLor.UI
{
	/// <summary>
	/// Tests a whole group of renderers (a scroll row) against a clipper once per frame. The
	/// renderers ask GetState first: Entire and Invisible are taken as the answer for all of them,
	/// and only Partial makes each renderer test itself.
	/// </summary>
	public class ClipStateCache : MonoBehaviour
	{
		private int cached_frame = -1;
		private Clipper cached_clipper;
		private ClipState cached_state = ClipState.None;

		/// <summary>
		/// The group's state against the clipper. Without a clipper nothing is clipped. This base
		/// knows nothing of the group's extent, so it answers Partial and lets every renderer test
		/// itself; rows that know their extent override it.
		/// </summary>
		public virtual ClipState TestClip(Clipper clipper)
		{
			if (clipper == null)
			{
				return ClipState.None;
			}
			return ClipState.Partial;
		}

		/// <summary>
		/// TestClip computed once per frame and clipper; later calls in the same frame get the
		/// stored result.
		/// </summary>
		public ClipState GetState(Clipper clipper)
		{
			int frame = Time.frameCount;
			if (cached_frame == frame && ReferenceEquals(cached_clipper, clipper))
			{
				return cached_state;
			}
			cached_frame = frame;
			cached_clipper = clipper;
			cached_state = TestClip(clipper);
			return cached_state;
		}
	}
}
