// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal string m_name;
		bool m_activeSelf = true;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			m_name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			World.Register(this);
		}

		// Called by the device-plugin stand-in's UnitySendMessage (stubs/Plugins).
		public static GameObject Find(string name)
		{
			foreach (GameObject go in World.objects.ToArray())
			{
				if (go.activeInHierarchy && go.name == name)
					return go;
			}
			return null;
		}

		public Transform transform { get { return m_transform; } }

		public GameObject gameObject { get { return this; } }

		public string tag { get; set; } = "Untagged";

		public int layer { get; set; }

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed || !m_activeSelf)
					return false;
				Transform p = m_transform.m_parent;
				return ReferenceEquals(p, null) || p.m_gameObject.activeInHierarchy;
			}
		}

		// Sends OnEnable/OnDisable (and a first Awake) down the hierarchy whose state changes.
		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
				return;
			m_activeSelf = value;
			World.SyncTree(m_transform);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		// Components named by [RequireComponent] are added first when missing. Awake and
		// OnEnable run at once if the GameObject is active.
		public Component AddComponent(Type componentType)
		{
			return World.AddComponent(this, componentType);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
			{
				if (c is T && !c.m_destroyed)
					return (T)(object)c;
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c) && !c.m_destroyed)
					return c;
			}
			return null;
		}

		// This object first, then each child depth first. Objects that are not active in the
		// hierarchy are left out unless includeInactive is set.
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectInChildren(m_transform, includeInactive, list);
			return list.ToArray();
		}

		static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> list)
		{
			GameObject go = t.m_gameObject;
			if (go.m_destroyed)
				return;
			if (includeInactive || go.activeInHierarchy)
			{
				foreach (Component c in go.m_components)
				{
					if (c is T && !c.m_destroyed)
						list.Add((T)(object)c);
				}
			}
			foreach (Transform child in t.m_children)
				CollectInChildren(child, includeInactive, list);
		}

		// Calls the named method, of any access, with zero or one parameter on every script of
		// this GameObject. Nothing is sent to an inactive GameObject.
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool got = World.Deliver(this, methodName, value);
			if (!got && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// Legacy shortcuts: the first component of that kind, or null.
		public Animation animation { get { return GetComponent<Animation>(); } }
	}
}
