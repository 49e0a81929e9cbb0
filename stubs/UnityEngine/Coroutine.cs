// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	// A yielded object that implements this holds its coroutine until keepWaiting turns false
	// (checked once per frame, after Update). WWW implements it.
	internal interface IYieldWait
	{
		bool keepWaiting { get; }
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float seconds)
		{
			m_seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// Returned by engine calls that finish at once (Resources.UnloadUnusedAssets); yielding it
	// waits one frame.
	public class AsyncOperation : YieldInstruction
	{
	}

	// A running coroutine. Yielding it from another coroutine waits until it has finished.
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait
		{
			NextFrame,
			Seconds,
			EndOfFrame,
			Routine,
			Custom
		}

		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal bool m_done;
		internal Wait m_wait;
		internal int m_waitFrame;
		internal double m_resumeAt;
		internal IYieldWait m_custom;
		internal readonly List<Coroutine> m_waiters = new List<Coroutine>();

		internal Coroutine()
		{
		}
	}
}
