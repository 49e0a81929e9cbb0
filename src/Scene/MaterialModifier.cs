/*
 * Replaces the renderer's shared material with one that has the shader, texture and render queue
 * set here, keeping the current material's values for anything left unset. This runs on Awake and,
 * in edit mode, again whenever apply_now is ticked. The static helper gives every renderer under a
 * transform its own new material with a chosen queue.
 */
using UnityEngine;

using TelteLor.UI;

namespace TelteLor.Scene
{
	[ExecuteInEditMode]
	public class MaterialModifier : MonoBehaviour 
	{
		public Shader		shader;
		public Texture		texture;
		public QueueTag		render_queue	= QueueTag.None;
		public int			render_queue_offset;

		public bool			apply_now;

		// Use this for initialization
		void Awake () 
		{
			ModifyMaterial();
		}
		
		void Start()
		{
		}

		// Update is called once per frame
		void Update () 
		{
			if (Application.isPlaying)
				return;

			// 변화가 있을 때마다 새로운 재질을 만든다.
			if (apply_now)
			{
				ModifyMaterial();
				apply_now	=	false;
			}
		}

		void ModifyMaterial()
		{
			Material	material		=	renderer.sharedMaterial;

			Shader		tar_shader		=	null;
			Texture		tar_texture		=	null;
			int			tar_render_q	=	0;

			// With no current material, the unset fields stay null or zero.
			if (material != null)
			{
				tar_shader		=	material.shader;
				tar_texture		=	material.mainTexture;
				tar_render_q	=	material.renderQueue;
			}
			bool	changed		=	false;


			if (shader != null)
			{
				if (tar_shader != shader)
				{
					tar_shader	=	shader;
					changed		=	true;
				}
			}
			if (texture != null)
			{
				if (tar_texture != texture)
				{
					tar_texture	=	texture;
					changed		=	true;
				}
			}
			// QueueTag.None leaves the queue alone; otherwise the target queue is the tag's
			// integer value plus render_queue_offset.
			if (render_queue != QueueTag.None
				&& tar_render_q != ((int)render_queue + render_queue_offset))

			{
				tar_render_q	=	((int)render_queue + render_queue_offset);
				changed			=	true;
			}

			// A material is fetched only when something differs, so repeated calls with the same
			// settings leave the renderer untouched.
			if (changed)
			{
				Material	mat	=	MatManager.Find_n_Create(	tar_shader, tar_texture, tar_render_q);
				renderer.sharedMaterial	=	mat;
			}
		}

		public static void RecreateMaterial_RenderQueue(Transform t, QueueTag render_queue, int render_queue_offset)
		{
			// Includes inactive children; renderers without a material are skipped.
			Renderer[]	ar	= t.GetComponentsInChildren<Renderer>(true);
			foreach (Renderer e_r in ar)
			{
				if (e_r.sharedMaterial == null)
					continue;

				Material	material		=	e_r.sharedMaterial;

				Shader		tar_shader		=	null;
				Texture		tar_texture		=	null;
				int			tar_render_q	=	0;
			
				tar_shader		=	material.shader;
				tar_texture		=	material.mainTexture;
				tar_render_q	=	((int)render_queue + render_queue_offset);
			

				Material	mat	=	MatManager.MakeNewMaterial(	tar_shader, tar_texture, tar_render_q);
				// A material of its own, not the cached one shared by shader, texture and queue, so
				// the tint colour copied across stays with this renderer.
				mat.SetColor("_TintColor", material.GetColor("_TintColor") );
				e_r.sharedMaterial	=	mat;
			}
		}
	}
}
