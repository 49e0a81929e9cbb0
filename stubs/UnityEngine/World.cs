// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// The scene and the script callbacks behind GameObject, MonoBehaviour and EngineLoop.
	internal static class World
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> pendingDestroy = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<(Type, string), MethodInfo> callbackCache = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<Type, bool> editModeCache = new Dictionary<Type, bool>();
		internal static bool inEndOfFrame;
		// Counts Steps begun; code run between Steps belongs to the last one.
		static int frameSerial;
		static int suspend;

		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		// ---- callbacks ----

		// Scripts only get callbacks in play mode, or always with [ExecuteInEditMode].
		static bool Allowed(MonoBehaviour mb)
		{
			if (Application.isPlaying)
				return true;
			Type t = mb.GetType();
			bool b;
			if (!editModeCache.TryGetValue(t, out b))
			{
				b = t.IsDefined(typeof(ExecuteInEditMode), true);
				editModeCache[t] = b;
			}
			return b;
		}

		static MethodInfo FindCallback(Type type, string name)
		{
			(Type, string) key = (type, name);
			MethodInfo found;
			if (callbackCache.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				found = t.GetMethod(name, AnyInstance, null, Type.EmptyTypes, null);
				if (found != null)
					break;
			}
			callbackCache[key] = found;
			return found;
		}

		// Exceptions from scripts are logged and the loop goes on, as in the engine.
		internal static object Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindCallback(mb.GetType(), name);
			if (m == null)
				return null;
			return Invoke(m, mb, null);
		}

		static object Invoke(MethodInfo m, object target, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return null;
		}

		// Brings one script in line with its state: Awake the first time its GameObject is
		// active, then OnEnable/OnDisable when "enabled and active" changes.
		internal static void Sync(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (ReferenceEquals(mb, null) || mb.m_destroyed || suspend > 0)
				return;
			GameObject go = mb.m_gameObject;
			bool active = go.activeInHierarchy;
			if (!mb.m_awake)
			{
				if (!active || !Allowed(mb))
					return;
				mb.m_awake = true;
				Call(mb, "Awake");
				if (mb.m_destroyed)
					return;
				active = go.activeInHierarchy;
			}
			bool on = active && mb.m_enabled;
			if (on && !mb.m_onEnabled)
			{
				if (!Allowed(mb))
					return;
				mb.m_onEnabled = true;
				Call(mb, "OnEnable");
			}
			else if (!on && mb.m_onEnabled)
			{
				mb.m_onEnabled = false;
				Call(mb, "OnDisable");
			}
			if (!active)
				StopCoroutines(mb);
		}

		internal static void SyncTree(Transform t)
		{
			if (suspend > 0)
				return;
			foreach (Component c in t.m_gameObject.m_components.ToArray())
				Sync(c);
			foreach (Transform child in t.m_children.ToArray())
				SyncTree(child);
		}

		internal static void ChildrenChanged(Transform parent)
		{
			GameObject go = parent.m_gameObject;
			if (go.m_destroyed || !go.activeInHierarchy)
				return;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (!ReferenceEquals(mb, null) && mb.m_awake && !mb.m_destroyed && Allowed(mb))
					Call(mb, "OnTransformChildrenChanged");
			}
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			// On a destroyed GameObject this logs an error and returns null, whereas Unity throws
			// a MissingReferenceException.
			if (go.m_destroyed)
			{
				Debug.LogError("AddComponent on a destroyed GameObject");
				return null;
			}
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent: " + type + " is not a component type that can be added");
				return null;
			}
			if (type == typeof(Transform))
				return go.m_transform;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type need in rc.m_types)
				{
					if (need != null && go.GetComponent(need) == null)
						AddComponent(go, need);
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(go, c);
			Sync(c);
			return c;
		}

		static void Attach(GameObject go, Component c)
		{
			c.m_gameObject = go;
			go.m_components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (!ReferenceEquals(mb, null))
				scripts.Add(mb);
		}

		// ---- SendMessage ----

		static MethodInfo FindReceiver(Type type, string name, object value)
		{
			MethodInfo noArg = null;
			MethodInfo oneArg = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(AnyInstance))
				{
					if (m.Name != name)
						continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && noArg == null)
						noArg = m;
					else if (ps.Length == 1 && oneArg == null
						&& (value == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null
							: ps[0].ParameterType.IsInstanceOfType(value)))
						oneArg = m;
				}
			}
			return oneArg ?? noArg;
		}

		// Calls the method on every script of an active GameObject; true if any had it.
		internal static bool Deliver(GameObject go, string name, object value)
		{
			if (go.m_destroyed || !go.activeInHierarchy)
				return false;
			bool got = false;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (ReferenceEquals(mb, null) || mb.m_destroyed)
					continue;
				MethodInfo m = FindReceiver(mb.GetType(), name, value);
				if (m == null)
					continue;
				got = true;
				Invoke(m, mb, m.GetParameters().Length == 0 ? null : new object[] { value });
			}
			return got;
		}

		internal static void CollectTree(Transform t, List<GameObject> list)
		{
			list.Add(t.m_gameObject);
			foreach (Transform c in t.m_children)
				CollectTree(c, list);
		}

		// ---- Destroy ----

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (ReferenceEquals(obj, null))
				return;
			pendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_time + delay));
		}

		// Destroys what is due by the end of this frame, including what those destructions
		// schedule for now.
		internal static void ApplyDestroys(double frameEnd)
		{
			for (int guard = 0; guard < 100; ++guard)
			{
				List<Object> due = new List<Object>();
				for (int i = pendingDestroy.Count - 1; i >= 0; --i)
				{
					if (pendingDestroy[i].Value <= frameEnd + 1e-5)
					{
						due.Insert(0, pendingDestroy[i].Key);
						pendingDestroy.RemoveAt(i);
					}
				}
				if (due.Count == 0)
					return;
				foreach (Object o in due)
					DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.m_destroyed)
				return;
			GameObject go = obj as GameObject;
			if (!ReferenceEquals(go, null))
			{
				DestroyGameObject(go);
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			Component c = obj as Component;
			if (!ReferenceEquals(c, null))
			{
				DestroyComponent(c);
				return;
			}
			obj.m_destroyed = true;
		}

		static void TurnOff(MonoBehaviour mb)
		{
			if (mb.m_onEnabled)
			{
				mb.m_onEnabled = false;
				Call(mb, "OnDisable");
			}
			StopCoroutines(mb);
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (!ReferenceEquals(mb, null))
			{
				TurnOff(mb);
				if (mb.m_awake)
					Call(mb, "OnDestroy");
			}
			c.m_destroyed = true;
			if (!ReferenceEquals(c.m_gameObject, null))
				c.m_gameObject.m_components.Remove(c);
		}

		// OnDisable for the whole hierarchy, then OnDestroy, then it leaves its parent.
		static void DestroyGameObject(GameObject root)
		{
			List<GameObject> tree = new List<GameObject>();
			CollectTree(root.m_transform, tree);
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (!ReferenceEquals(mb, null) && !mb.m_destroyed)
						TurnOff(mb);
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (!ReferenceEquals(mb, null) && !mb.m_destroyed && mb.m_awake)
						Call(mb, "OnDestroy");
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_components)
				{
					c.m_destroyed = true;
					MonoBehaviour mb = c as MonoBehaviour;
					if (!ReferenceEquals(mb, null))
						StopCoroutines(mb);
				}
				g.m_destroyed = true;
				objects.Remove(g);
			}
			Transform parent = root.m_transform.m_parent;
			if (!ReferenceEquals(parent, null))
			{
				parent.m_children.Remove(root.m_transform);
				root.m_transform.m_parent = null;
				ChildrenChanged(parent);
			}
		}

		// ---- Instantiate ----

		internal static Object Instantiate(Object original)
		{
			if (ReferenceEquals(original, null))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (ReferenceEquals(go, null) && ReferenceEquals(comp, null))
				return original.CloneAsset();
			GameObject source = ReferenceEquals(go, null) ? comp.m_gameObject : go;

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone;
			++suspend;
			try
			{
				clone = CloneObject(source, null, map);
				clone.m_name = source.m_name + "(Clone)";
				clone.m_transform.m_localPosition = source.m_transform.position;
				clone.m_transform.m_localRotation = source.m_transform.rotation;
				foreach (KeyValuePair<Object, Object> pair in map)
				{
					Component from = pair.Key as Component;
					if (!ReferenceEquals(from, null) && !(from is Transform))
						CopyFields(from, (Component)pair.Value, map);
				}
			}
			finally
			{
				--suspend;
			}
			SyncTree(clone.m_transform);
			return ReferenceEquals(comp, null) ? clone : map[comp];
		}

		static GameObject CloneObject(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject dst = new GameObject(src.m_name);
			map[src] = dst;
			map[src.m_transform] = dst.m_transform;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.hideFlags = src.hideFlags;
			if (!src.activeSelf)
				dst.SetActive(false);
			Transform t = dst.m_transform;
			t.m_localPosition = src.m_transform.m_localPosition;
			t.m_localRotation = src.m_transform.m_localRotation;
			t.m_localScale = src.m_transform.m_localScale;
			if (!ReferenceEquals(parent, null))
			{
				t.m_parent = parent;
				parent.m_children.Add(t);
			}
			foreach (Component c in src.m_components)
			{
				if (c is Transform || c.m_destroyed)
					continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				Attach(dst, n);
				map[c] = n;
			}
			foreach (Transform child in src.m_transform.m_children)
				CloneObject(child.m_gameObject, t, map);
			return dst;
		}

		static readonly Type[] engineBases = { typeof(MonoBehaviour), typeof(Behaviour), typeof(Component), typeof(Object) };

		/// <summary>
		/// Copies every non-constant instance field, including private and non-serialized ones, and
		/// shares any reference that CopyValue does not copy. Unity's Instantiate copies only
		/// serialized fields, so in Unity the other fields keep whatever the clone's constructor
		/// and field initializers gave them.
		/// </summary>
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			Behaviour b = from as Behaviour;
			if (!ReferenceEquals(b, null))
				((Behaviour)to).m_enabled = b.m_enabled;
			for (Type t = from.GetType(); t != null && Array.IndexOf(engineBases, t) < 0; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(AnyInstance))
				{
					if (f.IsLiteral)
						continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
				}
			}
		}

		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		// References into the cloned hierarchy point to the clones; arrays, lists and
		// [Serializable] classes of the project are copied, everything else is shared.
		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null)
				return null;
			Object o = v as Object;
			if (!ReferenceEquals(o, null))
			{
				Object m;
				return map.TryGetValue(o, out m) ? m : o;
			}
			Type type = v.GetType();
			if (type.IsValueType || v is string || depth > 8)
				return v;
			Array a = v as Array;
			if (a != null)
			{
				Array copy = (Array)a.Clone();
				if (!a.GetType().GetElementType().IsValueType && a.Rank == 1)
				{
					for (int i = 0; i < copy.Length; ++i)
						copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v;
				IList dst = (IList)Activator.CreateInstance(type);
				foreach (object e in src)
					dst.Add(CopyValue(e, map, depth + 1));
				return dst;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
				&& type.Assembly != typeof(object).Assembly && (type.Namespace == null || !type.Namespace.StartsWith("System")))
			{
				object copy = memberwiseClone.Invoke(v, null);
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(AnyInstance))
					{
						if (!f.IsLiteral)
							f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
					}
				}
				return copy;
			}
			return v;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (owner.m_destroyed || !owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_owner = owner;
			c.m_routine = routine;
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		// Runs the routine to its next wait.
		static void Advance(Coroutine c)
		{
			while (!c.m_done)
			{
				bool more;
				try
				{
					more = c.m_routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
				}
				if (!more)
				{
					Finish(c, true);
					return;
				}
				if (c.m_done)
					return;
				object y = c.m_routine.Current;
				c.m_waitFrame = frameSerial;
				c.m_custom = null;
				if (y is WaitForSeconds)
				{
					c.m_wait = Coroutine.Wait.Seconds;
					c.m_resumeAt = Time.s_time + ((WaitForSeconds)y).m_seconds;
					return;
				}
				if (y is WaitForEndOfFrame)
				{
					c.m_wait = Coroutine.Wait.EndOfFrame;
					c.m_waitFrame = inEndOfFrame ? frameSerial + 1 : frameSerial;
					return;
				}
				Coroutine inner = y as Coroutine;
				if (inner == null && y is IEnumerator)
				{
					inner = StartCoroutine(c.m_owner, (IEnumerator)y);
					if (inner == null)
						continue;
				}
				if (inner != null)
				{
					if (inner.m_done)
						continue;
					c.m_wait = Coroutine.Wait.Routine;
					inner.m_waiters.Add(c);
					return;
				}
				if (y is IYieldWait)
				{
					c.m_wait = Coroutine.Wait.Custom;
					c.m_custom = (IYieldWait)y;
					return;
				}
				c.m_wait = Coroutine.Wait.NextFrame;
				return;
			}
		}

		// A routine that ran out resumes its waiters at once; a stopped one lets them go on
		// next frame.
		static void Finish(Coroutine c, bool ranOut)
		{
			if (c.m_done)
				return;
			c.m_done = true;
			coroutines.Remove(c);
			Coroutine[] waiters = c.m_waiters.ToArray();
			c.m_waiters.Clear();
			foreach (Coroutine w in waiters)
			{
				if (w.m_done)
					continue;
				if (ranOut)
				{
					Advance(w);
				}
				else
				{
					w.m_wait = Coroutine.Wait.NextFrame;
					w.m_waitFrame = frameSerial;
				}
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (ReferenceEquals(c.m_owner, owner))
					Finish(c, false);
			}
		}

		// Resumes the coroutines whose wait is over: a later frame, seconds that run out by the
		// end of this frame, custom waits, or the end of this frame.
		internal static void ResumeCoroutines(bool endOfFrame)
		{
			double frameEnd = Time.s_time + Time.deltaTime + 1e-5;
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.m_done)
					continue;
				bool go;
				switch (c.m_wait)
				{
					case Coroutine.Wait.EndOfFrame:
						go = endOfFrame && frameSerial >= c.m_waitFrame;
						break;
					case Coroutine.Wait.NextFrame:
						go = !endOfFrame && frameSerial > c.m_waitFrame;
						break;
					case Coroutine.Wait.Seconds:
						go = !endOfFrame && frameSerial > c.m_waitFrame && frameEnd >= c.m_resumeAt;
						break;
					case Coroutine.Wait.Custom:
						go = !endOfFrame && frameSerial > c.m_waitFrame && !c.m_custom.keepWaiting;
						break;
					default:
						go = false;
						break;
				}
				if (go)
					Advance(c);
			}
		}

		// ---- frame ----

		internal static void Frame()
		{
			// Unlike Unity's player loop, a frame here runs no FixedUpdate, physics or rendering.
			// It goes straight from Awake and Start calls to Update, coroutines, LateUpdate, OnGUI
			// and end-of-frame work.
			++frameSerial;
			MonoBehaviour[] all = scripts.ToArray();
			foreach (MonoBehaviour mb in all)
			{
				if (!mb.m_awake)
					Sync(mb);
			}
			all = scripts.ToArray();
			foreach (MonoBehaviour mb in all)
			{
				if (!mb.m_destroyed && mb.m_onEnabled && !mb.m_started && Allowed(mb))
				{
					mb.m_started = true;
					IEnumerator r = Call(mb, "Start") as IEnumerator;
					if (r != null)
						StartCoroutine(mb, r);
				}
			}
			RunPhase(all, "Update");
			ResumeCoroutines(false);
			RunPhase(all, "LateUpdate");
			// OnGUI is called once per frame here; Unity calls it several times per frame, once
			// for each GUI event such as layout and repaint.
			RunPhase(all, "OnGUI");
			inEndOfFrame = true;
			try
			{
				ResumeCoroutines(true);
			}
			finally
			{
				inEndOfFrame = false;
			}
			ApplyDestroys(Time.s_time + Time.deltaTime);
			scripts.RemoveAll(s => s.m_destroyed);
		}

		static void RunPhase(MonoBehaviour[] all, string name)
		{
			foreach (MonoBehaviour mb in all)
			{
				// When not playing, [ExecuteInEditMode] scripts get Update on every frame here,
				// whereas Unity calls their Update only when something in the scene changes.
				if (!mb.m_destroyed && mb.m_onEnabled && mb.m_started && Allowed(mb))
					Call(mb, name);
			}
		}

		// Destroys every object (with their OnDisable/OnDestroy) and forgets all of them.
		internal static void Clear()
		{
			GameObject[] all = objects.ToArray();
			foreach (GameObject go in all)
			{
				if (!go.m_destroyed && ReferenceEquals(go.m_transform.m_parent, null))
					DestroyNow(go);
			}
			foreach (GameObject go in objects.ToArray())
				DestroyNow(go);
			objects.Clear();
			scripts.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			inEndOfFrame = false;
			frameSerial = 0;
			suspend = 0;
		}
	}
}
