using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelteLor.Tests
{
	// Each test starts on an empty stand-in scene with a main camera at z = -10 looking down +z.
	public abstract class EngineTest : IDisposable
	{
		protected Camera cam;

		protected EngineTest()
		{
			EngineLoop.Reset();
			GameObject go = new GameObject("Main Camera");
			go.tag = "MainCamera";
			go.transform.position = new Vector3(0f, 0f, -10f);
			cam = go.AddComponent<Camera>();
		}

		public virtual void Dispose()
		{
			EngineLoop.Reset();
		}

		// Adds T to a new GameObject while it is inactive, so setup runs before Awake, as the
		// inspector's values would.
		protected static T Make<T>(string name, Action<T> setup = null, Transform parent = null) where T : Component
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			if (parent != null)
				go.transform.SetParent(parent, false);
			T c = go.AddComponent<T>();
			if (setup != null)
				setup(c);
			go.SetActive(true);
			return c;
		}

		protected static void Frames(int n = 1)
		{
			for (int i = 0; i < n; i++)
				EngineLoop.Step();
		}

		// Runs frames of 0.05 s until done answers true or the seconds have passed.
		protected static bool Until(Func<bool> done, double seconds = 10)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (!done() && sw.Elapsed.TotalSeconds < seconds)
			{
				EngineLoop.Step(0.05f);
				Thread.Sleep(1);
			}
			return done();
		}

		// A finger at a screen point, in the phase given, through the stand-in touch screen.
		protected static void Touch(Vector2 screen, TouchPhase phase, int finger = 0)
		{
			UnityEngine.Touch t = new UnityEngine.Touch();
			t.fingerId = finger;
			t.position = screen;
			t.phase = phase;
			t.tapCount = 1;
			Input.SetTouches(t);
		}

		protected Vector2 ScreenOf(Vector3 world)
		{
			return cam.WorldToScreenPoint(world);
		}
	}
}
