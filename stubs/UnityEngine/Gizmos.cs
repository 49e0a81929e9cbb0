// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System.Collections.Generic;

namespace UnityEngine
{
	// Nothing is drawn: every call is added to Gizmos.drawn for tests to read back and clear
	// (EngineLoop.Reset clears it).
	public static class Gizmos
	{
		public enum Kind
		{
			Line,
			Sphere,
			WireCube,
		}

		// Line: a = from, b = to. Sphere: a = center. WireCube: a = center, b = size.
		public struct Drawn
		{
			public Kind kind;
			public Vector3 a;
			public Vector3 b;
			public Color color;
		}

		public static readonly List<Drawn> drawn = new List<Drawn>();

		public static Color color = Color.white;

		// Called by EngineLoop.Reset.
		static void ResetState()
		{
			drawn.Clear();
			color = Color.white;
		}

		public static void DrawLine(Vector3 from, Vector3 to)
		{
			drawn.Add(new Drawn { kind = Kind.Line, a = from, b = to, color = color });
		}

		public static void DrawSphere(Vector3 center, float radius)
		{
			drawn.Add(new Drawn { kind = Kind.Sphere, a = center, color = color });
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
			drawn.Add(new Drawn { kind = Kind.WireCube, a = center, b = size, color = color });
		}
	}
}
