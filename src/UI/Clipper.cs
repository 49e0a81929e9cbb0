using UnityEngine;
using System.Collections.Generic;

namespace TelteLor.UI
{
	/// <summary>
	/// Clip box of a scrolled list. The box is the BoxCollider on this GameObject (its center and
	/// size, through this transform). Only x and y count: the UI lies in the clipper's xy plane.
	///
	/// A renderer is clipped in its own local space. TestClip turns the box into the renderer's
	/// local space (clip_begin = lowest corner, clip_end = highest corner) and tells where the
	/// renderer's rect stands; ClipRect then cuts a rect of that local space to the box and moves
	/// its UVs in proportion.
	/// </summary>
	[RequireComponent(typeof(BoxCollider))]
	public class Clipper : MonoBehaviour
	{
		// Every root given to Setup_R, with the clipper it was given. It tells which list a
		// transform belongs to (static IsTouchInside) and which lists are nested in which.
		private static Dictionary<Transform, Clipper> clipped_roots = new Dictionary<Transform, Clipper>();
		private static List<Transform> dead_roots = new List<Transform>();

		private Transform tr;
		private BoxCollider box;

		/// <summary>
		/// The BoxCollider that is the clip box.
		/// </summary>
		public BoxCollider collider
		{
			get
			{
				if (box == null)
				{
					box = GetComponent<BoxCollider>();
				}
				return box;
			}
		}

		/// <summary>
		/// Extent of the clip box in the clipper's local space, from its begin corner to its end
		/// corner (the BoxCollider's size). Times the clipper's localScale it is the page size of
		/// the list in the parent's space.
		/// </summary>
		public Vector3 end
		{
			get
			{
				BoxCollider b = collider;
				if (b == null)
				{
					return Vector3.zero;
				}
				return b.size;
			}
		}

		/// <summary>
		/// Where the rect v_begin..v_end of tr's local space stands against the box. The box in
		/// tr's local space comes out in clip_begin/clip_end, for ClipRect. The rect is not
		/// changed.
		/// </summary>
		public ClipState TestClip(Transform tr, ref Vector2 v_begin, ref Vector2 v_end, out Vector3 clip_begin, out Vector3 clip_end)
		{
			GetClipBox(tr, out clip_begin, out clip_end);
			return TestRect(clip_begin, clip_end, v_begin, v_end);
		}

		/// <summary>
		/// Cuts the rect pos1..pos2 to the box clip_begin..clip_end (both in the rect's space, as
		/// TestClip gives them) and moves uv1/uv2 in proportion. uv1 goes with pos1 on x; on y it
		/// goes with pos1 when the rect runs upward (pos1.y &lt;= pos2.y, as sprites give it) and
		/// with pos2 when it runs downward (pos1 at the top, as font glyphs and gauges give it, their
		/// UVs still running upward). Returns Entire when nothing was cut, InsertedAndChanged when
		/// the rect was cut to the part inside the box, and Invisible when no part is inside (the
		/// rect is then squeezed onto the box edge, so it has no area).
		/// </summary>
		public ClipState ClipRect(Vector3 clip_begin, Vector3 clip_end, ref Vector2 pos1, ref Vector2 pos2, ref Vector2 uv1, ref Vector2 uv2)
		{
			ClipState state = TestRect(clip_begin, clip_end, pos1, pos2);
			if (state == ClipState.Entire)
			{
				return state;
			}
			ClipAxis(Mathf.Min(clip_begin.x, clip_end.x), Mathf.Max(clip_begin.x, clip_end.x), ref pos1.x, ref pos2.x, ref uv1.x, ref uv2.x);
			ClipAxis(Mathf.Min(clip_begin.y, clip_end.y), Mathf.Max(clip_begin.y, clip_end.y), ref pos1.y, ref pos2.y, ref uv1.y, ref uv2.y);
			if (state == ClipState.Invisible)
			{
				return state;
			}
			return ClipState.InsertedAndChanged;
		}

		/// <summary>
		/// ClipRect for a glyph stored rotated in the font texture (CharacterInfo.flipped): the x of
		/// the rect runs along the UVs' y, and its y along the UVs' x.
		/// </summary>
		public ClipState ClipRect_UVFlipped(Vector3 clip_begin, Vector3 clip_end, ref Vector2 pos1, ref Vector2 pos2, ref Vector2 uv1, ref Vector2 uv2)
		{
			Vector2 flipped_uv1 = new Vector2(uv1.y, uv1.x);
			Vector2 flipped_uv2 = new Vector2(uv2.y, uv2.x);
			ClipState state = ClipRect(clip_begin, clip_end, ref pos1, ref pos2, ref flipped_uv1, ref flipped_uv2);
			uv1 = new Vector2(flipped_uv1.y, flipped_uv1.x);
			uv2 = new Vector2(flipped_uv2.y, flipped_uv2.x);
			return state;
		}

		/// <summary>
		/// TestClip and ClipRect in one step, for a rect of tr's local space.
		/// </summary>
		public ClipState ClipRect(Transform tr, ref Vector2 v_begin, ref Vector2 v_end, ref Vector2 uv_begin, ref Vector2 uv_end)
		{
			Vector3 clip_begin;
			Vector3 clip_end;
			GetClipBox(tr, out clip_begin, out clip_end);
			return ClipRect(clip_begin, clip_end, ref v_begin, ref v_end, ref uv_begin, ref uv_end);
		}

		/// <summary>
		/// True when the world position lies inside the box on x and y.
		/// </summary>
		public bool IsPositionInside(Vector3 position)
		{
			Vector3 lo;
			Vector3 hi;
			if (!GetLocalBox(out lo, out hi))
			{
				return true;
			}
			Vector3 p = CachedTransform().InverseTransformPoint(position);
			return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y;
		}

		/// <summary>
		/// True when the world position lies between the box's bottom and top edges, wherever it is
		/// on x.
		/// </summary>
		public bool IsPositionInside_YOnly(Vector3 position)
		{
			Vector3 lo;
			Vector3 hi;
			if (!GetLocalBox(out lo, out hi))
			{
				return true;
			}
			Vector3 p = CachedTransform().InverseTransformPoint(position);
			return p.y >= lo.y && p.y <= hi.y;
		}

		/// <summary>
		/// True when the touch (screen position, top-left origin, as TouchData keeps it) points at
		/// the box: the ray from Camera.main through it meets the box's plane inside the box. The
		/// collider itself is not ray cast, so a disabled or input-filtered clip collider still
		/// answers.
		/// </summary>
		public bool IsTouchInside(TouchData touch)
		{
			Vector3 lo;
			Vector3 hi;
			if (!GetLocalBox(out lo, out hi))
			{
				return true;
			}
			Camera cam = Camera.main;
			if (cam == null || touch == null)
			{
				return false;
			}
			Ray ray = cam.ScreenPointToRay(new Vector3(touch.pos.x, Screen.height - touch.pos.y, 0f));
			Transform t = CachedTransform();
			Vector3 o = t.InverseTransformPoint(ray.origin);
			Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
			float plane_z = collider.center.z;
			if (Mathf.Abs(d.z) < 1e-6f)
			{
				// The ray runs along the box's plane.
				return false;
			}
			float dist = (plane_z - o.z) / d.z;
			if (dist < 0f)
			{
				return false;
			}
			Vector3 p = o + d * dist;
			return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y;
		}

		/// <summary>
		/// IsTouchInside of the clipper of the list that tr is in (the nearest root above tr that was
		/// given to Setup_R). A transform in no clipped list is never clipped, so the touch counts.
		/// </summary>
		public static bool IsTouchInside(Transform tr, TouchData touch)
		{
			Clipper c = FindClipper(tr);
			if (c == null)
			{
				return true;
			}
			return c.IsTouchInside(touch);
		}

		/// <summary>
		/// Tests against two clippers at once: the box is where the two boxes overlap. Either
		/// clipper may be null, and then the other one alone is tested; with neither, nothing is
		/// clipped (None).
		/// </summary>
		public static ClipState ClosseTestClip(Clipper clipper, Clipper clipper_parent, Transform tr, ref Vector2 v_begin, ref Vector2 v_end, out Vector3 clip_begin, out Vector3 clip_end)
		{
			bool has_clipper = clipper != null;
			bool has_parent = clipper_parent != null;
			if (!has_clipper && !has_parent)
			{
				clip_begin = new Vector3(float.MinValue, float.MinValue, float.MinValue);
				clip_end = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
				return ClipState.None;
			}
			if (!has_parent)
			{
				return clipper.TestClip(tr, ref v_begin, ref v_end, out clip_begin, out clip_end);
			}
			if (!has_clipper)
			{
				return clipper_parent.TestClip(tr, ref v_begin, ref v_end, out clip_begin, out clip_end);
			}

			Vector3 begin1;
			Vector3 end1;
			Vector3 begin2;
			Vector3 end2;
			clipper.GetClipBox(tr, out begin1, out end1);
			clipper_parent.GetClipBox(tr, out begin2, out end2);
			clip_begin = new Vector3(Mathf.Max(begin1.x, begin2.x), Mathf.Max(begin1.y, begin2.y), Mathf.Max(begin1.z, begin2.z));
			clip_end = new Vector3(Mathf.Min(end1.x, end2.x), Mathf.Min(end1.y, end2.y), Mathf.Min(end1.z, end2.z));
			if (clip_begin.x > clip_end.x || clip_begin.y > clip_end.y)
			{
				// The boxes do not overlap, so nothing can show.
				clip_end = clip_begin;
				return ClipState.Invisible;
			}
			return TestRect(clip_begin, clip_end, v_begin, v_end);
		}

		/// <summary>
		/// Hands the clipper to every RenderBase below root (inactive ones too) and remembers root
		/// as a list clipped by it. A renderer inside a nested list (below another root given to
		/// Setup_R with another clipper) keeps its own list's clipper and gets this one as its
		/// parent clipper; a renderer of this list gets the clipper of the list around root, if
		/// any, as its parent clipper. With a null clipper the list is clipped by the list around
		/// it, or not at all.
		/// </summary>
		public static void Setup_R(GameObject root, Clipper clipper)
		{
			if (root == null)
			{
				return;
			}
			PruneRoots();

			Transform root_tr = root.transform;
			if (clipper != null)
			{
				clipped_roots[root_tr] = clipper;
			}
			else
			{
				clipped_roots.Remove(root_tr);
			}

			Clipper outer = FindClipper(root_tr.parent);
			Clipper own = clipper != null ? clipper : outer;

			RenderBase[] list = root.GetComponentsInChildren<RenderBase>(true);
			for (int i = 0; i < list.Length; i++)
			{
				RenderBase rb = list[i];
				Clipper inner = FindClipperBelow(rb.transform, root_tr);
				if (inner != null && inner != own)
				{
					rb.SetParentClipper(own);
				}
				else
				{
					rb.SetClipper(own);
					if (clipper != null && outer != null && outer != clipper)
					{
						rb.SetParentClipper(outer);
					}
				}
			}
		}

		private Transform CachedTransform()
		{
			if (tr == null)
			{
				tr = transform;
			}
			return tr;
		}

		/// <summary>
		/// Lowest and highest corner of the box in the clipper's local space; false without a
		/// BoxCollider (then nothing is clipped).
		/// </summary>
		private bool GetLocalBox(out Vector3 lo, out Vector3 hi)
		{
			BoxCollider b = collider;
			if (b == null)
			{
				lo = Vector3.zero;
				hi = Vector3.zero;
				return false;
			}
			Vector3 c = b.center;
			Vector3 h = b.size * 0.5f;
			lo = new Vector3(c.x - Mathf.Abs(h.x), c.y - Mathf.Abs(h.y), c.z - Mathf.Abs(h.z));
			hi = new Vector3(c.x + Mathf.Abs(h.x), c.y + Mathf.Abs(h.y), c.z + Mathf.Abs(h.z));
			return true;
		}

		/// <summary>
		/// The box in target's local space: the smallest axis-aligned box holding its four corners
		/// (on the box's middle plane) as target sees them. Without a BoxCollider the box has no
		/// bounds.
		/// </summary>
		private void GetClipBox(Transform target, out Vector3 clip_begin, out Vector3 clip_end)
		{
			Vector3 lo;
			Vector3 hi;
			if (!GetLocalBox(out lo, out hi) || target == null)
			{
				clip_begin = new Vector3(float.MinValue, float.MinValue, float.MinValue);
				clip_end = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
				return;
			}
			Transform t = CachedTransform();
			float z = (lo.z + hi.z) * 0.5f;
			clip_begin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			clip_end = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			for (int i = 0; i < 4; i++)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, z);
				Vector3 p = target.InverseTransformPoint(t.TransformPoint(corner));
				clip_begin = new Vector3(Mathf.Min(clip_begin.x, p.x), Mathf.Min(clip_begin.y, p.y), Mathf.Min(clip_begin.z, p.z));
				clip_end = new Vector3(Mathf.Max(clip_end.x, p.x), Mathf.Max(clip_end.y, p.y), Mathf.Max(clip_end.z, p.z));
			}
		}

		/// <summary>
		/// Where the rect a..b (corners in any order) stands against the box clip_begin..clip_end,
		/// on x and y. A rect that only touches the box edge is Invisible.
		/// </summary>
		private static ClipState TestRect(Vector3 clip_begin, Vector3 clip_end, Vector2 a, Vector2 b)
		{
			float box_min_x = Mathf.Min(clip_begin.x, clip_end.x);
			float box_max_x = Mathf.Max(clip_begin.x, clip_end.x);
			float box_min_y = Mathf.Min(clip_begin.y, clip_end.y);
			float box_max_y = Mathf.Max(clip_begin.y, clip_end.y);
			float min_x = Mathf.Min(a.x, b.x);
			float max_x = Mathf.Max(a.x, b.x);
			float min_y = Mathf.Min(a.y, b.y);
			float max_y = Mathf.Max(a.y, b.y);

			if (max_x <= box_min_x || min_x >= box_max_x || max_y <= box_min_y || min_y >= box_max_y)
			{
				// A rect of no width or height inside the box is not outside it.
				bool degenerate_inside = min_x >= box_min_x && max_x <= box_max_x && min_y >= box_min_y && max_y <= box_max_y;
				if (!degenerate_inside)
				{
					return ClipState.Invisible;
				}
			}
			if (min_x >= box_min_x && max_x <= box_max_x && min_y >= box_min_y && max_y <= box_max_y)
			{
				return ClipState.Entire;
			}
			return ClipState.Partial;
		}

		/// <summary>
		/// Cuts one axis of a rect, p1..p2, to lo..hi and moves the UV coordinate of that axis in
		/// proportion. uv_begin goes with p1 when p1 &lt;= p2 and with p2 otherwise (a rect given
		/// top-down keeps its UVs bottom-up).
		/// </summary>
		private static void ClipAxis(float lo, float hi, ref float p1, ref float p2, ref float uv_begin, ref float uv_end)
		{
			bool downward = p1 > p2;
			float uv1 = downward ? uv_end : uv_begin;
			float uv2 = downward ? uv_begin : uv_end;

			float new_p1 = Mathf.Clamp(p1, lo, hi);
			float new_p2 = Mathf.Clamp(p2, lo, hi);
			float len = p2 - p1;
			float new_uv1 = uv1;
			float new_uv2 = uv2;
			if (len != 0f)
			{
				new_uv1 = uv1 + (uv2 - uv1) * ((new_p1 - p1) / len);
				new_uv2 = uv1 + (uv2 - uv1) * ((new_p2 - p1) / len);
			}
			p1 = new_p1;
			p2 = new_p2;
			if (downward)
			{
				uv_end = new_uv1;
				uv_begin = new_uv2;
			}
			else
			{
				uv_begin = new_uv1;
				uv_end = new_uv2;
			}
		}

		/// <summary>
		/// Clipper of the nearest root at or above t that was given to Setup_R.
		/// </summary>
		private static Clipper FindClipper(Transform t)
		{
			while (t != null)
			{
				Clipper c;
				if (clipped_roots.TryGetValue(t, out c) && c != null)
				{
					return c;
				}
				t = t.parent;
			}
			return null;
		}

		/// <summary>
		/// Clipper of the nearest root at or above t, but below root, that was given to Setup_R:
		/// the clipper of a list nested in root's list.
		/// </summary>
		private static Clipper FindClipperBelow(Transform t, Transform root)
		{
			while (t != null && t != root)
			{
				Clipper c;
				if (clipped_roots.TryGetValue(t, out c) && c != null)
				{
					return c;
				}
				t = t.parent;
			}
			return null;
		}

		private static void PruneRoots()
		{
			dead_roots.Clear();
			foreach (KeyValuePair<Transform, Clipper> pair in clipped_roots)
			{
				if (pair.Key == null || pair.Value == null)
				{
					dead_roots.Add(pair.Key);
				}
			}
			for (int i = 0; i < dead_roots.Count; i++)
			{
				clipped_roots.Remove(dead_roots[i]);
			}
			dead_roots.Clear();
		}
	}
}
