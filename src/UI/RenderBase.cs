using UnityEngine;

namespace TelteLor.UI
{
	/// <summary>
	/// Base of the UI renderers (TextLabel, MeshSprite, SpriteGauge). It declares what Clipper,
	/// ScrollBoardItem and AlphaFader ask of every renderer; each renderer keeps its own clipper,
	/// material and mesh state and overrides these. It has no Awake, Start or OnDestroy of its own,
	/// because the renderers declare theirs.
	/// </summary>
	public class RenderBase : MonoBehaviour
	{
		// Mesh rebuilds marked since the last collection, and how many make a collection worth it.
		private static int garbage_mark_count = 0;
		private const int garbage_collect_mark_limit = 1024;

		/// <summary>
		/// Called each time a renderer drops its old vertex arrays for new ones. After enough of
		/// them the managed heap is collected, so the dropped arrays are freed in one go instead
		/// of piling up.
		/// </summary>
		public static void MarkGarbageCollect()
		{
			garbage_mark_count++;
			if (garbage_mark_count >= garbage_collect_mark_limit)
			{
				garbage_mark_count = 0;
				System.GC.Collect();
			}
		}

		/// <summary>
		/// The clipper whose box cuts this renderer.
		/// </summary>
		public virtual void SetClipper(Clipper c)
		{
		}

		/// <summary>
		/// The clipper of the list that holds this renderer's own clipped list.
		/// </summary>
		public virtual void SetParentClipper(Clipper c)
		{
		}

		/// <summary>
		/// A row that tests the clip once for all its renderers. A renderer that does not use a
		/// shared row result ignores it and keeps testing on its own.
		/// </summary>
		public virtual void SetClipStateCache(ClipStateCache clip_state_cache)
		{
		}

		/// <summary>
		/// Puts a per-renderer copy of the material on the renderer so its colour can be faded;
		/// null when there is nothing to fade.
		/// </summary>
		public virtual Material CreateAlphaFadingMaterial()
		{
			return null;
		}

		public virtual void StartAlphaFading(Color start_color)
		{
		}

		public virtual void SetAlphaFading(Color c)
		{
		}

		public virtual void EndAlphaFading()
		{
		}

		/// <summary>
		/// Moves the renderer's render queue by delta (on top of its QueueTag).
		/// </summary>
		public virtual void MoveRenderQueueOffset(int delta)
		{
		}
	}
}
