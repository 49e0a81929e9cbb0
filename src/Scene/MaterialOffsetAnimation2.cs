/*
 * Scrolls the main texture offset of the chosen renderer's shared material by speed per second,
 * wrapping it into the 0 to 1 range. Because the material is shared, every renderer that uses it
 * scrolls too.
 */
using UnityEngine;

namespace TelteLor.Scene
{
	public class MaterialOffsetAnimation2 : MonoBehaviour 
	{
		public	Renderer	renderer;
		public	Vector2		speed;

		// Use this for initialization
		void Start () 
		{
		}
		
		void Update()
		{
			if (renderer == null)
			{
				return;
			}

			Material	mat	=	renderer.sharedMaterial;
			if (mat == null)
			{
				return;
			}

			Vector2	off		=	mat.mainTextureOffset;
			Vector2	dt_off	=	speed*Time.deltaTime;

			off				+=	dt_off;
			mat.mainTextureOffset	+=	speed*Time.deltaTime;

			// Wrapping removes one whole unit only, so it holds while each frame's step is smaller
			// than one.
			if (off.x > 1.0f)
			{
				off.x	-=	1.0f;
			}
			if (off.y > 1.0f)
			{
				off.y	-=	1.0f;
			}

			if (off.x < 0.0f)
			{
				off.x	+=	1.0f;
			}
			if (off.y < 0.0f)
			{
				off.y	+=	1.0f;
			}

			mat.mainTextureOffset	=	off;
		}
	}
}
