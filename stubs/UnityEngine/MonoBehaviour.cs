// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System.Collections;

namespace UnityEngine
{
	// Base of the scripts. EngineLoop calls their Awake, OnEnable, Start, Update, LateUpdate,
	// OnDisable and OnDestroy methods by name, whatever their access.
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awake;
		internal bool m_onEnabled;
		internal bool m_started;

		// Runs the routine at once up to its first yield; the rest runs from EngineLoop.Step.
		// Returns null, with an error, when the GameObject is inactive.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return World.StartCoroutine(this, routine);
		}
	}
}
