/*
 * Holds the settings for a moving effect and handles its end. The hit effect under hit_effect_root
 * is hidden on Awake. DeleteNow destroys this object, moves the hit effect to gravity_target, and
 * restarts the hit effect's animations and particles.
 */
using UnityEngine;

namespace TelteLor.Scene
{
	public class GravityEffect : MonoBehaviour 
	{
		public float		init_speed			= 5f;
		public float		gravity_speed		= 10f;
		public float		delay_time;

		public float		gravity_delay_time;

		public Transform	gravity_target;
		public float		destroy_distance	= 0.1f;


		// 여기에서 갈 곳에 도달하면 객체를 멈추고, 이 객체를 활성화 시킨다.
		public Transform	hit_effect_root;

		// 히트 이펙트가 존재 할 때, 곧바로 제거되지 않게끔 옵션을 주는 플래그.
		public bool				do_not_hide_in_delay_time;

		[System.NonSerialized]
		protected Vector3			cur_speed;
		[System.NonSerialized]
		protected float				remain_delay_time			= 0;

		protected Vector3			cur_pos;

		protected Transform			tr;

		[System.NonSerialized]
		protected float				remain_gravity_delay_time	= 0;

		void Awake()
		{
			if (hit_effect_root != null)
			{
				hit_effect_root.gameObject.SetActive(false);
			}
		}
		
		#region Editor 그리기
		void OnDrawGizmos()
		{
			Gizmos.color	=	Color.red;
			Gizmos.DrawLine(transform.position,
				transform.position + transform.right * 2f);
		}
		#endregion

		public virtual void DeleteNow()
		{
			// Destroy takes effect at the end of the frame, so the rest of this method still runs.
			GameObject.Destroy(gameObject);

            if (hit_effect_root != null)
			{
				hit_effect_root.gameObject.SetActive(true);
				
				// 히트 이펙트는 목표 지점에 있다 !!
				hit_effect_root.transform.position	=	gravity_target.transform.position;

				Restart_Particle_n_Anis(hit_effect_root);
			}
		}

		/// <summary>
		/// Searches inactive children too. Animations without a clip and looping particle systems
		/// are skipped, and every other one is stopped first so that Play starts it from the
		/// beginning.
		/// </summary>
		public static void Restart_Particle_n_Anis(Transform tr_root)
		{
			Animation[] a_anis = tr_root.GetComponentsInChildren<Animation>(true);
			foreach (Animation e_a in a_anis)
			{
				if (e_a.clip == null)	continue;

				e_a.Stop();
				e_a.Play();
			}

			ParticleSystem[]	a_pss	=	tr_root.GetComponentsInChildren<ParticleSystem>(true);
	
			foreach (ParticleSystem e_ps in a_pss)
			{
				if (e_ps.loop)	continue;

				e_ps.Stop();
				e_ps.Play();
			}
		}
	}
}
