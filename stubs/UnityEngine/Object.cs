// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System;
using System.Threading;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		HideInHierarchy = 1,
		DontSaveInEditor = 4,
		NotEditable = 8,
		HideAndDontSave = 61
	}

	// Base of every engine object. A destroyed object compares equal to null and is false as a
	// bool, although the C# reference stays set.
	public class Object
	{
		static int lastId;

		int m_id;
		string m_objectName = string.Empty;
		internal bool m_destroyed;

		public Object()
		{
			m_id = Interlocked.Increment(ref lastId);
		}

		// A component shares the name of its GameObject.
		public string name
		{
			get
			{
				GameObject go = this as GameObject;
				Component c = this as Component;
				if (!ReferenceEquals(c, null))
					go = c.m_gameObject;
				return ReferenceEquals(go, null) ? m_objectName : go.m_name;
			}
			set
			{
				GameObject go = this as GameObject;
				Component c = this as Component;
				if (!ReferenceEquals(c, null))
					go = c.m_gameObject;
				if (ReferenceEquals(go, null))
					m_objectName = value;
				else
					go.m_name = value;
			}
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_id;
		}

		static bool Alive(Object o)
		{
			return !ReferenceEquals(o, null) && !o.m_destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return Alive(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			return ReferenceEquals(a, b) || (!Alive(a) && !Alive(b));
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (ReferenceEquals(o, null) && other != null)
				return false;
			return this == o;
		}

		public override int GetHashCode()
		{
			return m_id;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// Takes effect at the end of the current frame (EngineLoop.Step).
		public static void Destroy(Object obj)
		{
			World.ScheduleDestroy(obj, 0f);
		}

		public static void DestroyImmediate(Object obj)
		{
			World.DestroyNow(obj);
		}

		// Clones a GameObject with its children and components; cloning a component clones its
		// GameObject and returns the matching component.
		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)World.Instantiate(original);
		}

		public static void DontDestroyOnLoad(Object target)
		{
		}

		// Copy for Instantiate of a plain asset object; the other engine classes may override.
		internal virtual Object CloneAsset()
		{
			Object o = (Object)MemberwiseClone();
			o.m_id = Interlocked.Increment(ref lastId);
			o.m_destroyed = false;
			return o;
		}
	}
}
