// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System.Collections.Generic;

namespace UnityEngine
{
	// Position, rotation and scale relative to the parent. World values go through the parent
	// chain as translate * rotate * scale, so a negative parent scale mirrors points correctly.
	public class Transform : Component
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = new Vector3(1f, 1f, 1f);
		bool m_hasChanged = true;

		internal Transform()
		{
		}

		// Set by every change to this transform or to a parent; only the caller clears it.
		public bool hasChanged
		{
			get { return m_hasChanged; }
			set { m_hasChanged = value; }
		}

		void Changed()
		{
			m_hasChanged = true;
			foreach (Transform c in m_children)
				c.Changed();
		}

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; Changed(); }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value.Normalized(); Changed(); }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; Changed(); }
		}

		public Vector3 position
		{
			get { return ReferenceEquals(m_parent, null) ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { localPosition = ReferenceEquals(m_parent, null) ? value : m_parent.InverseTransformPoint(value); }
		}

		// World rotation is the product of the rotations only; scale signs are not folded in.
		public Quaternion rotation
		{
			get { return ReferenceEquals(m_parent, null) ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { localRotation = ReferenceEquals(m_parent, null) ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		// Scale along this transform's own axes in world space, keeping the sign of mirrored axes.
		public Vector3 lossyScale
		{
			get
			{
				Quaternion r = rotation;
				return new Vector3(
					Vector3.Dot(r * new Vector3(1f, 0f, 0f), TransformVector(new Vector3(1f, 0f, 0f))),
					Vector3.Dot(r * new Vector3(0f, 1f, 0f), TransformVector(new Vector3(0f, 1f, 0f))),
					Vector3.Dot(r * new Vector3(0f, 0f, 1f), TransformVector(new Vector3(0f, 0f, 1f))));
			}
		}

		public Vector3 forward { get { return rotation * new Vector3(0f, 0f, 1f); } }
		public Vector3 right { get { return rotation * new Vector3(1f, 0f, 0f); } }

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = m_localPosition + m_localRotation * Vector3.Mul(m_localScale, position);
			return ReferenceEquals(m_parent, null) ? p : m_parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = ReferenceEquals(m_parent, null) ? position : m_parent.InverseTransformPoint(position);
			return Unscale(Quaternion.Inverse(m_localRotation) * (p - m_localPosition));
		}

		// Rotation and scale without translation.
		public Vector3 TransformVector(Vector3 vector)
		{
			Vector3 v = m_localRotation * Vector3.Mul(m_localScale, vector);
			return ReferenceEquals(m_parent, null) ? v : m_parent.TransformVector(v);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 v = ReferenceEquals(m_parent, null) ? vector : m_parent.InverseTransformVector(vector);
			return Unscale(Quaternion.Inverse(m_localRotation) * v);
		}

		Vector3 Unscale(Vector3 v)
		{
			return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
		}

		static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		// Same as SetParent(value, true): the world position, rotation and scale are kept.
		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		// Sends OnTransformChildrenChanged to the scripts of the old and the new parent.
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, m_parent))
				return;
			for (Transform t = parent; !ReferenceEquals(t, null); t = t.m_parent)
			{
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("Cannot make a transform a child of itself or of one of its children.");
					return;
				}
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;

			Transform old = m_parent;
			if (!ReferenceEquals(old, null))
				old.m_children.Remove(this);
			m_parent = parent;
			if (!ReferenceEquals(parent, null))
				parent.m_children.Add(this);

			if (worldPositionStays)
			{
				Vector3 ps = ReferenceEquals(parent, null) ? new Vector3(1f, 1f, 1f) : parent.lossyScale;
				m_localScale = new Vector3(Keep(scale.x, ps.x, m_localScale.x), Keep(scale.y, ps.y, m_localScale.y), Keep(scale.z, ps.z, m_localScale.z));
				m_localRotation = ReferenceEquals(parent, null) ? rot : (Quaternion.Inverse(parent.rotation) * rot).Normalized();
				m_localPosition = ReferenceEquals(parent, null) ? pos : parent.InverseTransformPoint(pos);
			}
			Changed();

			World.SyncTree(this);
			if (!ReferenceEquals(old, null))
				World.ChildrenChanged(old);
			if (!ReferenceEquals(parent, null))
				World.ChildrenChanged(parent);
		}

		static float Keep(float world, float parentScale, float fallback)
		{
			return parentScale == 0f ? fallback : world / parentScale;
		}
	}
}
