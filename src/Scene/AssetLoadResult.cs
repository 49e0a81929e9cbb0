/*
 * Carries one Unity Object back as the result of a load.
 */
using UnityEngine;

namespace TelteLor.Scene
{
	public class AssetLoadResult
	{
		public Object obj_result = null;
	}
} // end of namespace
