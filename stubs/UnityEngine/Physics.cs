// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System;

namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_origin;
		Vector3 m_direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			m_origin = origin;
			m_direction = direction.normalized;
		}

		public Vector3 origin { get { return m_origin; } set { m_origin = value; } }
		public Vector3 direction { get { return m_direction; } set { m_direction = value.normalized; } }
	}

	public struct RaycastHit
	{
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
	}

	public static class Physics
	{
		// Every layer but 2 ("Ignore Raycast").
		const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		// The nearest hit among the enabled colliders of active GameObjects whose layer is in
		// layerMask. A ray that starts inside a box does not hit that box.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (GameObject go in World.objects.ToArray())
			{
				if (go.m_destroyed || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
					continue;
				foreach (Component c in go.m_components.ToArray())
				{
					Collider col = c as Collider;
					if (ReferenceEquals(col, null))
						continue;
					RaycastHit h;
					if (col.Raycast(ray, out h, maxDistance) && (!found || h.distance < hitInfo.distance))
					{
						hitInfo = h;
						found = true;
					}
				}
			}
			return found;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		// World-space axis-aligned box around the collider.
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		// Tests this collider only, whatever its layer; a disabled or inactive one never hits.
		public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	// A box in the collider's local space (center, size), placed by its transform.
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;

		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Transform t = transform;
				Vector3 h = size * 0.5f;
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
				Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
				for (int i = 0; i < 8; ++i)
				{
					Vector3 corner = center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z);
					Vector3 w = t.TransformPoint(corner);
					min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
					max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
				}
				Bounds b = new Bounds();
				b.SetMinMax(min, max);
				return b;
			}
		}

		// The ray is taken into local space as two points, so its parameter stays the world
		// distance; then a slab test against the box.
		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!enabled || m_destroyed || !gameObject.activeInHierarchy)
				return false;
			Transform t = transform;
			Vector3 o = t.InverseTransformPoint(ray.origin);
			Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
			Vector3 h = size * 0.5f;
			Vector3 lo = center - new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z));
			Vector3 hi = center + new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z));
			float tmin = float.NegativeInfinity;
			float tmax = float.PositiveInfinity;
			if (!Slab(o.x, d.x, lo.x, hi.x, ref tmin, ref tmax) || !Slab(o.y, d.y, lo.y, hi.y, ref tmin, ref tmax) || !Slab(o.z, d.z, lo.z, hi.z, ref tmin, ref tmax))
				return false;
			if (tmin < 0f || tmin > maxDistance || tmin > tmax)
				return false;
			hitInfo.distance = tmin;
			hitInfo.collider = this;
			return true;
		}

		static bool Slab(float o, float d, float lo, float hi, ref float tmin, ref float tmax)
		{
			if (Math.Abs(d) < 1e-12f)
				return o >= lo && o <= hi;
			float t1 = (lo - o) / d;
			float t2 = (hi - o) / d;
			if (t1 > t2)
			{
				float s = t1;
				t1 = t2;
				t2 = s;
			}
			if (t1 > tmin)
				tmin = t1;
			if (t2 < tmax)
				tmax = t2;
			return tmin <= tmax;
		}
	}
}
