// Stand-in for the Unity engine (not Unity): the host API that tests and the example drive.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	// Not part of Unity. Runs frames by hand and clears the engine between tests.
	public static class EngineLoop
	{
		// One frame: pending Awake, Start, Update, coroutines, LateUpdate, OnGUI, end-of-frame
		// coroutines, due Destroy calls; then Time.time grows by deltaTime and frameCount by one.
		public static void Step(float deltaTime = 1f / 60f)
		{
			Time.deltaTime = deltaTime * Time.timeScale;
			World.Frame();
			Time.s_time += Time.deltaTime;
			Time.frameCount += 1;
			Input.EndFrame();
		}

		// Destroys every object and puts the engine classes back to their start values: each
		// class's static ResetState() (or Reset()) is called; a class with neither has its public
		// static readonly lists and dictionaries cleared. Debug.onLog is kept.
		public static void Reset()
		{
			World.Clear();
			const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (Type t in typeof(EngineLoop).Assembly.GetTypes())
			{
				if (t == typeof(EngineLoop) || t.ContainsGenericParameters)
					continue;
				MethodInfo m = t.GetMethod("ResetState", Statics, null, Type.EmptyTypes, null)
					?? t.GetMethod("Reset", Statics, null, Type.EmptyTypes, null);
				if (m != null)
				{
					m.Invoke(null, null);
					continue;
				}
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public))
				{
					if (!f.IsInitOnly)
						continue;
					IList list = f.GetValue(null) as IList;
					IDictionary dict = f.GetValue(null) as IDictionary;
					if (list != null && !list.IsFixedSize)
						list.Clear();
					else if (dict != null)
						dict.Clear();
				}
			}
		}
	}
}
