// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);
}
