// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
namespace UnityEngine
{
	// Mesh data is only kept, nothing is drawn. Array getters return copies, like Unity.
	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		Vector3[] _normals = new Vector3[0];
		Vector2[] _uv = new Vector2[0];
		Color32[] _colors32 = new Color32[0];
		int[] _triangles = new int[0];

		public bool isDynamic { get; private set; }
		public Bounds bounds { get; set; }
		public int vertexCount { get { return _vertices.Length; } }

		public Vector3[] vertices
		{
			get { return (Vector3[])_vertices.Clone(); }
			set { _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])_normals.Clone(); }
			set { _normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])_uv.Clone(); }
			set { _uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		public Color32[] colors32
		{
			get { return (Color32[])_colors32.Clone(); }
			set { _colors32 = value == null ? new Color32[0] : (Color32[])value.Clone(); }
		}

		// Indices past the vertex array are refused with an error; a good array also refits the bounds.
		public int[] triangles
		{
			get { return (int[])_triangles.Clone(); }
			set
			{
				int[] t = value == null ? new int[0] : value;
				foreach (int i in t)
				{
					if (i < 0 || i >= _vertices.Length)
					{
						Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
						return;
					}
				}
				_triangles = (int[])t.Clone();
				RecalculateBounds();
			}
		}

		public void MarkDynamic()
		{
			isDynamic = true;
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool keepVertexLayout)
		{
			_vertices = new Vector3[0];
			_normals = new Vector3[0];
			_uv = new Vector2[0];
			_colors32 = new Color32[0];
			_triangles = new int[0];
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Vector3 min = _vertices[0];
			Vector3 max = _vertices[0];
			foreach (Vector3 v in _vertices)
			{
				min = new Vector3(System.Math.Min(min.x, v.x), System.Math.Min(min.y, v.y), System.Math.Min(min.z, v.z));
				max = new Vector3(System.Math.Max(max.x, v.x), System.Math.Max(max.y, v.y), System.Math.Max(max.z, v.z));
			}
			bounds = new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, (min.z + max.z) * 0.5f),
				new Vector3(max.x - min.x, max.y - min.y, max.z - min.z));
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		// Like Unity, reading mesh when none is set makes and assigns a new one.
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null)
				{
					sharedMesh = new Mesh();
				}
				return sharedMesh;
			}
			set { sharedMesh = value; }
		}
	}
}
