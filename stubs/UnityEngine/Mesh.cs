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

		// Indices past the vertex array are refused with an error.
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
			}
		}

		public void MarkDynamic()
		{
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
		}

		public void RecalculateBounds()
		{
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
