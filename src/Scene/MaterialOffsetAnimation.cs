/*
 * Scrolls the main texture offset of the assigned material by speed per second, wrapping each axis
 * back into the 0 to 1 range.
 */
using UnityEngine;

namespace TelteLor.Scene
{
	public class MaterialOffsetAnimation : MonoBehaviour 
	{
		public	Material	mat;
		public	Vector2		speed;

		// Use this for initialization
		void Start () 
		{
		}
		
		void Update()
		{
			if (mat == null)
			{
				return;
			}

			Vector2	off		=	mat.mainTextureOffset;
			Vector2	dt_off	=	speed*Time.deltaTime;

			off				+=	dt_off;
			mat.mainTextureOffset	+=	speed*Time.deltaTime;

			// Each axis wraps by one unit, so 0.95 plus 0.1 becomes 0.05.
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
