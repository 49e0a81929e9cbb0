using UnityEngine;
using System.Collections.Generic;

namespace TelteLor.Scene
{
	/// <summary>
	/// Reuses copies of prefabs: Spawn hands out a despawned copy of the prefab when there is one
	/// and instantiates a new copy otherwise; Despawn puts a copy back, inactive, under the pool's
	/// own GameObject.
	/// </summary>
	public static class Pool
	{
		// Despawned copies, by the prefab they were made from.
		private static Dictionary<Transform, Stack<Transform>> free_copies = new Dictionary<Transform, Stack<Transform>>();
		// Every copy the pool made, with its prefab.
		private static Dictionary<Transform, Transform> prefab_of = new Dictionary<Transform, Transform>();
		private static HashSet<Transform> despawned = new HashSet<Transform>();
		private static Transform holder;

		/// <summary>
		/// A copy of prefab, at the scene root like a new instance, active as the prefab is.
		/// </summary>
		public static Transform Spawn(Transform prefab)
		{
			if (prefab == null)
			{
				return null;
			}
			Stack<Transform> free;
			if (free_copies.TryGetValue(prefab, out free))
			{
				while (free.Count > 0)
				{
					Transform t = free.Pop();
					despawned.Remove(t);
					if (t == null)
					{
						// Destroyed while it waited, with its scene or by hand.
						prefab_of.Remove(t);
						continue;
					}
					t.parent = null;
					t.gameObject.SetActive(prefab.gameObject.activeSelf);
					return t;
				}
			}

			Transform copy = Object.Instantiate(prefab);
			prefab_of[copy] = prefab;
			return copy;
		}

		/// <summary>
		/// Puts a copy back for a later Spawn. A transform the pool did not make is destroyed.
		/// </summary>
		public static void Despawn(Transform t)
		{
			if (t == null)
			{
				return;
			}
			Transform prefab;
			if (!prefab_of.TryGetValue(t, out prefab) || prefab == null)
			{
				prefab_of.Remove(t);
				Object.Destroy(t.gameObject);
				return;
			}
			if (despawned.Contains(t))
			{
				return;
			}

			t.gameObject.SetActive(false);
			t.parent = Holder();
			despawned.Add(t);

			Stack<Transform> free;
			if (!free_copies.TryGetValue(prefab, out free))
			{
				free = new Stack<Transform>();
				free_copies.Add(prefab, free);
			}
			free.Push(t);
		}

		private static Transform Holder()
		{
			if (holder == null)
			{
				GameObject go = new GameObject("Pool");
				// Kept across scene loads with the copies under it.
				Object.DontDestroyOnLoad(go);
				holder = go.transform;
			}
			return holder;
		}
	}
}
