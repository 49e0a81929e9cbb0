using UnityEngine;

namespace TelteLor.UI
{
	/// <summary>
	/// A board (the background of a popup or a list) drawn as one quad of the MeshRenderer's
	/// material, centred on this transform and size wide and high in its local space. Resizers set
	/// the size; anchors read its corners.
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public class FrameBoard : MonoBehaviour
	{
		public Vector2 size = new Vector2(1f, 1f);

		private Vector2 built_size;
		private bool built;
		private MeshFilter mf;
		private Mesh mesh;

		void LateUpdate()
		{
			if (!built || built_size != size)
			{
				BuildMesh();
			}
		}

		/// <summary>
		/// Lower left corner of the board in its local space.
		/// </summary>
		public Vector3 GetTotalBegin()
		{
			return new Vector3(-size.x * 0.5f, -size.y * 0.5f, 0f);
		}

		/// <summary>
		/// Upper right corner of the board in its local space.
		/// </summary>
		public Vector3 GetTotalEnd()
		{
			return new Vector3(size.x * 0.5f, size.y * 0.5f, 0f);
		}

		/// <summary>
		/// Resizes the board (width, height in its local space) and rebuilds the quad at once.
		/// </summary>
		public void SetSize(Vector2 new_size)
		{
			size = new_size;
			if (!built || built_size != size)
			{
				BuildMesh();
			}
		}

		void BuildMesh()
		{
			if (mf == null)
			{
				mf = GetComponent<MeshFilter>();
			}
			if (mf == null)
			{
				return;
			}
			if (mesh == null)
			{
				mesh = new Mesh();
				mesh.name = "frame_board";
				// Marks the mesh as this board's own, so OnDestroy frees it.
				mesh.hideFlags = HideFlags.HideAndDontSave;
			}

			Vector3 begin = GetTotalBegin();
			Vector3 end = GetTotalEnd();

			Vector3[] vertices = new Vector3[4];
			Vector3[] normals = new Vector3[4];
			Vector2[] uvs = new Vector2[4];
			Color32[] colors = new Color32[4];

			vertices[0] = new Vector3(begin.x, end.y, 0f);
			vertices[1] = new Vector3(begin.x, begin.y, 0f);
			vertices[2] = new Vector3(end.x, end.y, 0f);
			vertices[3] = new Vector3(end.x, begin.y, 0f);

			uvs[0] = new Vector2(0f, 1f);
			uvs[1] = new Vector2(0f, 0f);
			uvs[2] = new Vector2(1f, 1f);
			uvs[3] = new Vector2(1f, 0f);

			for (int i = 0; i < 4; i++)
			{
				normals[i] = new Vector3(0f, 0f, -1f);
				colors[i] = new Color32(255, 255, 255, 255);
			}

			mesh.Clear();
			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.uv = uvs;
			mesh.colors32 = colors;
			// Same winding as MeshSprite's quads.
			mesh.triangles = new int[] { 0, 2, 3, 0, 3, 1 };
			mesh.RecalculateBounds();
			mf.sharedMesh = mesh;

			built_size = size;
			built = true;
		}

		void OnDestroy()
		{
			if (mesh != null)
			{
				if (mf != null && mf.sharedMesh == mesh)
				{
					mf.sharedMesh = null;
				}
				DestroyImmediate(mesh);
				mesh = null;
			}
		}
	}
}
