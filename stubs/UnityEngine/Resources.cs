// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
namespace UnityEngine
{
	public static class Resources
	{
		// Nothing is held, so there is nothing to free; the operation is done at once.
		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}
	}
}
