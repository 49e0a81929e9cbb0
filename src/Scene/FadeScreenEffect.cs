/*
 * Fades the renderer's material colour from start_color to target_color after an optional delay.
 * Without reverse it then deactivates the object. With reverse it waits, sends OnFadeScreenEffect
 * to callback_object, and fades back to start_color before deactivating. Nothing runs until
 * StartEffect is called; Update does the stepping.
 */
using UnityEngine;

namespace TelteLor.Scene
{
	[ExecuteInEditMode]
	public class FadeScreenEffect : MonoBehaviour 
	{
		public Color		target_color	= new Color(1.0f,1.0f,1.0f,1.0f);
		public Color		start_color		= new Color(0.0f,0.0f,0.0f,0.0f);
		public float		reverse_delay_time;
		public float		start_delay_time;
		public float		fade_duration;

		Color				cur_color		= new Color(0.0f, 0.0f, 0.0f, 0.0f);
		Color				cur_target_color	= new Color(0.0f, 0.0f, 0.0f, 0.0f);

		public GameObject		callback_object;
		string					callback_method;

		bool					bRun;

		float					fade_speed;
		bool					bReverse;			// 도착하면 다시 되돌아간다.

		float					next_time;			// 되돌아 갈 때 기다려줄 시간.

		void Awake()
		{
			bRun			=	false;
		}

		// Use this for initialization
		void Start () 
		{
			if (fade_duration > 0)
			{
				// fade_speed is the per-second step passed to Util.MoveTowards, so a 2 second
				// duration gives 0.5; a zero or negative duration uses 10.
				fade_speed = 1f / fade_duration;
			}
			else
			{
				fade_speed = 10f;
			}

			renderer.material.color	=	start_color;
		}
		
		// Update is called once per frame
		void Update () 
		{
			if (bRun)
			{
				// next_time holds both the start delay and the pause before reversing.
				if (Time.time >= next_time)
				{
					// 만약에 목표 칼라와 현재 칼라가 다르면 효과를 주어야 합니다
					if (cur_target_color != cur_color)
					{
						// 켭니다.
						renderer.enabled	=	true;

						cur_color	=	Util.MoveTowards(cur_color, cur_target_color,
							fade_speed*Time.deltaTime);

						renderer.material.color		=	cur_color;


                        if (cur_target_color == cur_color)
                        {
                            // 리버싱 가능 상태면 리버스 합니다.
                            if (bReverse)
                            {
                                // 잠시 기다립니다.
                                next_time = Time.time + reverse_delay_time;

                                callback_object.SendMessage("OnFadeScreenEffect");


                                cur_target_color = start_color;
                                bReverse = false;
                            }
                            else
                            {
                                // After the reverse leg bReverse is false, so the second arrival
                                // ends the effect here.
                                bRun = false;
                                // 비활성화
                                gameObject.SetActive(false);
                            }
                        }
						
					}
				}
			}
			else
			{
				// While the effect is not running, the renderer is hidden every frame.
				renderer.enabled	=	false;
			}
		}

		public void StartEffect(bool b)
		{
			gameObject.SetActive(true);

			renderer.material.color	=	start_color;
			renderer.enabled		=	false;

			cur_color		=	start_color;
			cur_target_color=	target_color;
			next_time		=	Time.time + start_delay_time;

			bRun			=	true;
			bReverse		=	b;
		}

	}
}
