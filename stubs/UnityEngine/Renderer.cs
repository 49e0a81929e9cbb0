// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
namespace UnityEngine
{
	// Renderers only keep their settings; nothing is drawn.
	public class Renderer : Component
	{
		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		public bool useLightProbes;
		public Transform lightProbeAnchor;

		public Material sharedMaterial { get; set; }

		// Like Unity, the first read copies the shared material into one owned by this renderer.
		public Material material
		{
			get
			{
				if (sharedMaterial == null)
				{
					return null;
				}
				if (!ReferenceEquals(sharedMaterial.instance_owner, this))
				{
					Material copy = new Material(sharedMaterial);
					copy.name = sharedMaterial.name + " (Instance)";
					copy.instance_owner = this;
					sharedMaterial = copy;
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				if (value != null)
				{
					value.instance_owner = this;
				}
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Transform[] bones;
		public Bounds localBounds;
	}

	// Keeps what it is given so a test can read back the points, start colour and end width.
	public class LineRenderer : Renderer
	{
		Vector3[] points = new Vector3[0];

		public bool useWorldSpace = true;
		public Color startColor = Color.white;
		public float endWidth = 1f;

		public int positionCount
		{
			get { return points.Length; }
			set
			{
				Vector3[] p = new Vector3[System.Math.Max(0, value)];
				System.Array.Copy(points, p, System.Math.Min(points.Length, p.Length));
				points = p;
			}
		}

		public void SetVertexCount(int count)
		{
			positionCount = count;
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= points.Length)
			{
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			points[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			return points[index];
		}

		public void SetColors(Color start, Color end)
		{
			startColor = start;
		}

		public void SetWidth(float start, float end)
		{
			endWidth = end;
		}
	}
}
