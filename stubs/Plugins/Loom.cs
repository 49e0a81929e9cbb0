// Stand-in for Loom (the Unity thread-dispatch helper script): only RunAsync, which src calls.
using System;
using System.Threading;

public class Loom
{
	// Runs the action on a thread-pool thread and returns at once.
	// An exception escaping the action is logged, not rethrown (it would end the process).
	public static void RunAsync(Action a)
	{
		ThreadPool.QueueUserWorkItem(_ =>
		{
			try
			{
				a();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
		});
	}
}
