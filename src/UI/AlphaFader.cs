/*
 * Fades every RenderBase under this object toward full or zero alpha, and keeps a shared stack of
 * back buttons that the back key clicks for the user. FadeIn or FadeOut sets the target colour and
 * calls StartFade, which collects the child renderers and starts their fading. Update then steps
 * cur_color toward the target each frame and, on arrival, calls EndFade and sends OnFadeEnd to
 * this object and to any callback object. When synced_back_button is set, fading in pushes it onto
 * the static stack and fading out pops it, so the stack follows the open faded panels.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TelteLor.UI
{
	public class AlphaFader : MonoBehaviour
	{
		public float fade_duration = 0.1f;
		protected bool fading;
		protected bool is_fade_out;

		protected Color target_color = new Color( 1, 1, 1, 0 );
		protected Color cur_color = new Color( 1, 1, 1, 0 );

		protected RenderBase[] faders;
		protected Material[] fader_mats;
		protected float fade_speed;

		protected static bool FaderFadingBackButtonLock = false;
		public static bool SceneChangeBackButtonLock = false;
		protected static Stack< ButtonControl > synced_backbuttons = new Stack< ButtonControl >();



		/// <summary>
		/// First, an active single-touch move, the fade lock or the scene-change lock makes this
		/// report the key as consumed without clicking anything, and an empty stack returns false.
		/// Then buttons on input layers above the current one are clicked and popped until the top
		/// is at or below that layer. The top button is clicked only when its layer equals the
		/// current one or is -1. Every path past the empty-stack check returns true, even when
		/// nothing was clicked.
		/// </summary>
		public static bool ApplyBackButton()
		{
			if ( InputModule.SingleTouchMove() != null ) return true;

			if ( FaderFadingBackButtonLock || SceneChangeBackButtonLock ) return true;

			if ( synced_backbuttons.Count == 0 ) return false;


			ButtonControl b = null;
			while ( synced_backbuttons.Count != 0 ) {
				b = synced_backbuttons.Peek();
				if ( b.input_layer > InputModule.layer ) {
					if ( b != null ) {
						b.ForceClick();
					}

					PopLocalBackButtonDepth( b );
				} else {
					break;
				}
			}


			if ( b.input_layer == InputModule.layer || b.input_layer == -1 ) {
				if ( b != null ) {
					b.ForceClick();
				} else {
					synced_backbuttons.Pop();
					return ApplyBackButton();
				}
			}

			return true;
		}


		/// <summary>
		/// A button already in the stack is not pushed again, so repeated fade-ins leave one entry,
		/// and btn_enable is set only on that first push.
		/// </summary>
		public static void PushLocalBackButtonDepth( ButtonControl btn )
		{
			if ( !synced_backbuttons.Contains( btn ) ) {
                synced_backbuttons.Push( btn );
				btn.btn_enable = true;
			}
		}

		/// <summary>
		/// Removes btn and everything above it; a button not in the stack leaves it unchanged. For
		/// example, with A, B, C (C on top), popping B removes C and then B, leaving A.
		/// </summary>
		public static void PopLocalBackButtonDepth( ButtonControl btn )
		{
			if ( synced_backbuttons.Count == 0 ) return;

			if ( synced_backbuttons.Contains( btn ) ) {
				while ( btn != synced_backbuttons.Peek() ) {
					synced_backbuttons.Pop();
				}

				synced_backbuttons.Pop();
            }
		}






		public virtual void Awake()
		{
		}
		
		
		public virtual void Start()
		{
			// fade_speed is alpha change per second: 0.1 s gives 10, so a full 0 to 1 fade takes
			// 0.1 s. A zero or negative duration also uses 10.
			if ( fade_duration > 0 ) fade_speed = 1 / fade_duration;
			else fade_speed = 10;
		}
		
		
	    public virtual void Update()
		{
			if ( target_color != cur_color || fading ) {
				cur_color = Util.MoveTowards( cur_color, target_color, fade_speed * Time.deltaTime );

				for ( int i=0; i<faders.Length; i++ ) {
					if ( faders[i] != null ) faders[i].SetAlphaFading( cur_color );
				}
				
				// EndFade runs before OnFadeEnd is sent, so receivers already see IsFading as
				// false.
				if ( target_color == cur_color ) {
					EndFade();
					SendMessage( "OnFadeEnd", is_fade_out, SendMessageOptions.DontRequireReceiver );
					if ( callback_object != null ) {
						callback_object.SendMessage( "OnFadeEnd", is_fade_out, SendMessageOptions.DontRequireReceiver );
					}
				}
			}
		}

		

		public virtual void FadeIn()
		{
			// The lock is cleared again by SyncBackButtonApply inside StartFade, after the stack
			// has been updated.
			if ( synced_back_button != null ) FaderFadingBackButtonLock = true;

			target_color = Color.white;
			is_fade_out = false;
			
			StartFade();
		}
		
		
		public virtual void FadeOut()
		{
			if ( synced_back_button != null ) FaderFadingBackButtonLock = true;

			target_color = new Color( 1, 1, 1, 0 );
			is_fade_out = true;
			
			StartFade();
		}
		
		
		public virtual void StartFade()
		{
			fading = true;

			SyncBackButtonApply();
			
			// Renderers are collected again on each fade, including inactive children. Each starts
			// from cur_color, so a fade reversed halfway continues from the current alpha.
			faders = GetComponentsInChildren< RenderBase >( true );
			for ( int i=0; i<faders.Length; i++ ) {
				faders[i].StartAlphaFading( cur_color );
			}
		}


		public void SyncBackButtonApply()
		{
			if ( synced_back_button != null ) {
				if ( is_fade_out ) {
					PopLocalBackButtonDepth( synced_back_button );
				} else {					
					PushLocalBackButtonDepth( synced_back_button );
				}

				FaderFadingBackButtonLock = false;
			}
		}
		
		
		public virtual void EndFade()
		{
			fading = false;

			if ( faders != null ) {
				for ( int i=0; i<faders.Length; i++ ) {
					if ( faders[i] != null ) faders[i].EndAlphaFading();
				}
			}

			// Dropping the array makes the next StartFade or ResetupFading collect the renderers
			// again.
			faders = null;
		}
		
		
		public virtual void SetFadeOut()
		{
			// Sets both colours to the same value, so Update does nothing unless fading is still
			// true; the renderers are not touched here.
			target_color = cur_color = new Color( 1, 1, 1, 0 );
		}
		
		
		public virtual void SetFadeIn()
		{
			target_color = cur_color = Color.white;
		}

		/// <summary>
		/// Re-collects renderers during a running fade, so children added after StartFade pick up
		/// the current alpha.
		/// </summary>
		public virtual void ResetupFading()
		{
			if ( fading ) {
				faders = GetComponentsInChildren< RenderBase >( true );
				for ( int i=0; i<faders.Length; i++ ) {
					faders[i].StartAlphaFading( cur_color );
				}
			}
		}

		public bool IsFading {
			get { return fading; }
		}

		public bool IsFadingIn()
		{
			return fading && !is_fade_out;
		}

		public bool IsFadingOut()
		{
			return fading && is_fade_out == true;
		}

		public void SetCallback( GameObject co )
		{
			callback_object = co;
		}

	
		protected GameObject callback_object;
		public ButtonControl synced_back_button;
	}
}
