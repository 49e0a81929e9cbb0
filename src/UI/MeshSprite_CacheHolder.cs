using UnityEngine;

namespace TelteLor.UI
{
	/// <summary>
	/// Sits on an inactive GameObject that lives across scene loads and holds the quads that all
	/// white MeshSprites share, so they stay referenced for as long as the game runs.
	/// </summary>
	public class MeshSprite_CacheHolder : MonoBehaviour
	{
		public Mesh[] cached_meshes;

		public void Setup(Mesh[] meshes)
		{
			cached_meshes = meshes;
			// The holder is made inactive, so it gets no Awake; it is kept across scenes here.
			DontDestroyOnLoad(gameObject);
		}
	}
}
