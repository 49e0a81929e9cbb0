using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TelteLor.Scene;

namespace TelteLor.UI
{
	/// <summary>
	/// Loads the textures that MeshSprites ask for by path, one at a time, through
	/// AssetManager.Load. MeshSprite._loading_texture is true while a load runs, so other sprites
	/// hold their requests back meanwhile; each finished texture goes to the sprite's
	/// OnDeferredLoadComplete.
	/// </summary>
	public class MeshSprite_Loader : MonoBehaviour
	{
		private class Job
		{
			public GameObject owner;
			public MeshSprite sprite;
			public string path;
			public AssetType asset_type;
		}

		private static MeshSprite_Loader _instance;

		/// <summary>
		/// The loader, made on first use on its own GameObject that lives across scene loads.
		/// </summary>
		public static MeshSprite_Loader instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject go = new GameObject("MeshSprite_Loader");
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<MeshSprite_Loader>();
				}
				return _instance;
			}
		}

		private Queue<Job> jobs = new Queue<Job>();
		private bool running;

		/// <summary>
		/// Queues the load of the texture at path for sprite (on owner). The jobs run in order.
		/// </summary>
		public void AppendJob(GameObject owner, MeshSprite sprite, string path, AssetType asset_type)
		{
			if (sprite == null || string.IsNullOrEmpty(path))
			{
				return;
			}
			Job job = new Job();
			job.owner = owner;
			job.sprite = sprite;
			job.path = path;
			job.asset_type = asset_type;
			jobs.Enqueue(job);

			if (!running)
			{
				running = true;
				// The loading flag is up from the moment a job waits, so no other sprite starts a
				// load in the same frame.
				MeshSprite._loading_texture = true;
				StartCoroutine(Process_Jobs());
			}
		}

		IEnumerator Process_Jobs()
		{
			while (jobs.Count > 0)
			{
				Job job = jobs.Dequeue();
				// A sprite destroyed while it waited no longer needs its texture.
				if (job.sprite == null || (!ReferenceEquals(job.owner, null) && job.owner == null))
				{
					continue;
				}

				MeshSprite._loading_texture = true;
				MeshSprite._last_loading_frame = Time.frameCount;

				Texture t = null;
				if (AssetManager.GetInstance() != null)
				{
					AssetLoadResult r = new AssetLoadResult();
					yield return AssetManager.Load(job.path, typeof(Texture), job.asset_type, r);
					t = r.obj_result as Texture;
				}
				else
				{
					Debug.LogWarning("MeshSprite_Loader: no AssetManager to load " + job.path);
				}

				MeshSprite._last_loading_frame = Time.frameCount;

				if (t == null)
				{
					// A failed load is not handed over, so no empty texture is cached for the path
					// and a later request tries again.
					Debug.LogWarning("MeshSprite_Loader: cannot load texture " + job.path + " (" + job.asset_type + ")");
					continue;
				}
				if (job.sprite != null)
				{
					job.sprite.OnDeferredLoadComplete(job.path, job.asset_type, t);
				}
			}
			MeshSprite._loading_texture = false;
			running = false;
		}
	}
}
