// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System;

namespace UnityEngine
{
	// A perspective camera looking along its transform's forward over the whole Screen.
	// Screen points are in pixels from the bottom left; z is the distance along forward.
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;

		internal float nearClip = 0.3f;

		// The first enabled camera on an active GameObject tagged "MainCamera", or null.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in World.objects)
				{
					if (go.m_destroyed || go.tag != "MainCamera" || !go.activeInHierarchy)
						continue;
					foreach (Component c in go.m_components)
					{
						Camera cam = c as Camera;
						if (!ReferenceEquals(cam, null) && !cam.m_destroyed && cam.enabled)
							return cam;
					}
				}
				return null;
			}
		}

		float TanHalf { get { return (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0); } }

		static float Aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 v = Quaternion.Inverse(t.rotation) * (position - t.position);
			float th = TanHalf;
			float z = v.z == 0f ? 1e-6f : v.z;
			float nx = v.x / (z * th * Aspect);
			float ny = v.y / (z * th);
			return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float th = TanHalf;
			float nx = 2f * position.x / Screen.width - 1f;
			float ny = 2f * position.y / Screen.height - 1f;
			Vector3 v = new Vector3(nx * th * Aspect * position.z, ny * th * position.z, position.z);
			Transform t = transform;
			return t.position + t.rotation * v;
		}

		// Starts on the near clip plane and points away from the camera through the pixel.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClip));
			return new Ray(origin, origin - transform.position);
		}
	}
}
