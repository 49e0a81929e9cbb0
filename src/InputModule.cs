/*
 * Static helpers that read Unity input and return it as TouchData, collider hits or accelerometer
 * values. Desktop and editor platforms read the left mouse button, iPhone and Android read
 * touches, and any other platform gets null from the platform-checked methods. Positions are
 * flipped to a top-left origin for bounds tests. Raycasts start from Camera.main, reach 100 units
 * and pass hits through IsFiltered, which depends on col_filters and enable_collision.
 * ResetCheckShakeEvent and CheckShakeEvent share a low-pass filter state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;

namespace TelteLor {

	public class InputModule
	{
		/// <summary>
		/// Counter raised by LayerUp and lowered by LayerDown; LayerDown never lets it go below
		/// zero.
		/// </summary>
		public static int layer = 0;
		/// <summary>
		/// Whitelist checked by IsFiltered: null lets every collider through, otherwise only the
		/// listed colliders pass.
		/// </summary>
		public static Collider[] col_filters =null;
		/// <summary>
		/// When false, IsFiltered rejects every collider, so every filtered hit test reports no
		/// hit.
		/// </summary>
		public static bool enable_collision = true;
		/// <summary>
		/// Scratch result written by HitCollider(Collider, Vector2) and overwritten on each of its
		/// calls.
		/// </summary>
		static RaycastHit hit = new RaycastHit();

		
		public static void LayerUp()
		{
			layer ++;
		}
		
		public static void LayerDown()
		{
			layer --;
			if(layer<0)
			{
				layer = 0;
			}
		}
		/// <summary>
		/// Returns true when a collider must be ignored. Example: with col_filters holding only
		/// collider A, A gives false and any other collider gives true; with col_filters null every
		/// collider gives false unless enable_collision is off.
		/// </summary>
		public static bool IsFiltered(Collider col)
		{
			if(!enable_collision)
			{
				return true;
			}
			if(col_filters ==null)
			{
				return false;
			}
			foreach(Collider c in col_filters)
			{
				if(c == col)
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Flips y between Unity's bottom-left input origin and the top-left origin the bounds
		/// rects use; with Screen.height 600, y 100 becomes 500. Applying it twice gives back the
		/// original point.
		/// </summary>
		public static Vector2 InputToScreen(Vector2 i)
		{
			return new Vector2(i.x, Screen.height  - i.y );
		}
		
		
		
		/// <summary>
		/// Returns the first pressed pointer inside bounds, or null. Desktop and editor use the
		/// held left mouse button; iPhone and Android take the first touch in the Began, Stationary
		/// or Moved phase. The TouchData keeps the raw bottom-left position, and only the bounds
		/// test uses the flipped one.
		/// </summary>
		public static TouchData TouchNow(Rect bounds)
		{
			if( (Application.platform == RuntimePlatform.WindowsEditor ||
			     Application.platform == RuntimePlatform.OSXPlayer) || 
			    Application.platform == RuntimePlatform.OSXEditor)
			{
				if(Input.GetMouseButton(0))
				{
					if(bounds.Contains(InputToScreen(Input.mousePosition))) 
					{
						return new TouchData(Input.mousePosition);
					}
				}
			}
			else if( Application.platform == RuntimePlatform.IPhonePlayer ||  Application.platform == RuntimePlatform.Android )
			{
				if(Input.touchCount>0)
				{
					foreach(Touch t in Input.touches)
					{
						if(t.phase == TouchPhase.Began || 
						   t.phase == TouchPhase.Stationary || 
						   t.phase == TouchPhase.Moved )
						{
							if(bounds.Contains(InputToScreen(t.position))) 
							{
								return new TouchData(t);
							}
						}
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Same scheme as TouchNow, but matches only the frame the mouse button is released, or a
		/// touch that Ended or was Canceled.
		/// </summary>
		public static TouchData TouchUp(Rect bounds)
		{
			if( (Application.platform == RuntimePlatform.WindowsEditor ||
			     Application.platform == RuntimePlatform.OSXPlayer) || 
			    Application.platform == RuntimePlatform.OSXEditor)
			{
				if(Input.GetMouseButtonUp(0) )
				{
					if(bounds.Contains(InputToScreen(Input.mousePosition))) 
					{
						return new TouchData(Input.mousePosition);
					}
				}
			}
			else if( Application.platform == RuntimePlatform.IPhonePlayer ||  Application.platform == RuntimePlatform.Android )
			{
				foreach(Touch t in Input.touches)
				{
					if(t.phase == TouchPhase.Ended || 
					   t.phase == TouchPhase.Canceled )
					{
						if(bounds.Contains(InputToScreen(t.position))) 
						{
							return new TouchData(t);
						}
					}
				}
			}
			return null;
		}
		
		
		/// <summary>
		/// Matches only the frame the mouse button goes down, or a touch in the Began phase.
		/// </summary>
		public static TouchData TouchDown(Rect bounds)
		{
			if( (Application.platform == RuntimePlatform.WindowsEditor ||
			     Application.platform == RuntimePlatform.OSXPlayer) || 
			    Application.platform == RuntimePlatform.OSXEditor)
			{
				if(Input.GetMouseButtonDown(0)  )
				{
					if(bounds.Contains(InputToScreen(Input.mousePosition))) 
					{
						return new TouchData(Input.mousePosition);
					}
				}
			}
			else if( Application.platform == RuntimePlatform.IPhonePlayer ||  Application.platform == RuntimePlatform.Android )
			{
				foreach(Touch t in Input.touches)
				{
					if(t.phase == TouchPhase.Began)
					{
						if(bounds.Contains(InputToScreen(t.position))) 
						{
							return new TouchData(t);
						}
					}
				}
			}
			return null;
		}
		
		
		/// <summary>
		/// On desktop fingerId is ignored and a held mouse button counts. A touch in Began is
		/// skipped, so the finger is not found on the frame it lands, and no bounds check is made.
		/// </summary>
		public static TouchData TouchNow_FingerID(int fingerId)
		{
			if( (Application.platform == RuntimePlatform.WindowsEditor ||
			     Application.platform == RuntimePlatform.OSXPlayer) || 
			    Application.platform == RuntimePlatform.OSXEditor)
			{
				if(Input.GetMouseButton(0))
				{
					return new TouchData(Input.mousePosition);
				}
			}
			else if( Application.platform == RuntimePlatform.IPhonePlayer ||  Application.platform == RuntimePlatform.Android )
			{
				foreach(Touch t in Input.touches)
				{
					if(t.phase == TouchPhase.Stationary || 
					   t.phase == TouchPhase.Moved )
					{
						if(t.fingerId == fingerId)
						{
							return new TouchData(t);
						}
					}
				}
			}
			return null;
		}
		
		
		/// <summary>
		/// Looks only at touch index 0 and has no mouse path. It fills the caller's existing
		/// TouchData through Set instead of allocating, so t must already be non-null.
		/// </summary>
		public static bool SingleTouchDown(ref TouchData t)
		{
			if(Input.touchCount>0)
			{
				if(Input.GetTouch(0).phase == TouchPhase.Began)
				{
					t.Set(Input.GetTouch(0));
					return true;
				}
			}
			return false;
		}
		
		public static bool SingleTouchMove(ref TouchData t)
		{
			if(Input.touchCount>0)
			{
				if(Input.GetTouch(0).phase == TouchPhase.Stationary || 
				   Input.GetTouch(0).phase == TouchPhase.Moved )
				{
					t.Set(Input.GetTouch(0));
					return true;
				}
			}
			return false;
		}
		
		public static bool SingleTouchUp(ref TouchData t)
		{
			if(Input.touchCount>0)
			{
				if(Input.GetTouch(0).phase == TouchPhase.Ended || 
				   Input.GetTouch(0).phase == TouchPhase.Canceled )
				{
					t.Set(Input.GetTouch(0));
					return true;
				}
			}
			return false;
		}
		
		
		
		
		
		/// <summary>
		/// Allocating variant of the ref overloads above: it returns a new TouchData for touch 0 in
		/// the matching phase, else null.
		/// </summary>
		public static TouchData SingleTouchDown()
		{
			if(Input.touchCount>0)
			{
				if(Input.GetTouch(0).phase == TouchPhase.Began)
				{
					return new TouchData(Input.GetTouch(0));
				}
			}
			return null;
		}
		
		public static TouchData SingleTouchMove()
		{
			if(Input.touchCount>0)
			{
				if(Input.GetTouch(0).phase == TouchPhase.Stationary || 
				   Input.GetTouch(0).phase == TouchPhase.Moved )
				{
					return new TouchData( Input.GetTouch(0));
				}
			}
			return null;
		}
		
		public static TouchData SingleTouchUp()
		{
			if(Input.touchCount>0)
			{
				if(Input.GetTouch(0).phase == TouchPhase.Ended || 
				   Input.GetTouch(0).phase == TouchPhase.Canceled )
				{
					return new TouchData( Input.GetTouch(0));
				}
			}
			return null;
		}
		
		
		
		/// <summary>
		/// pos is in top-left coordinates, so y is flipped back before the ray is built. Only the
		/// nearest hit is checked, so a filtered collider in front hides any allowed one behind it
		/// and the result is null.
		/// </summary>
		public static Collider HitCollider(Vector2 pos)
		{
			
			RaycastHit hit = new RaycastHit();
			if(!Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(pos.x, Screen.height - pos.y, 0)), out hit, 100))  
			{
			}
			else
			{
				if(hit.collider!=null)
				{
					if(IsFiltered(hit.collider))
					{
						
					}
					else
					{
						return hit.collider;
					}
				}
				
			}
			return null;
		}
		
		/// <summary>
		/// Same as HitCollider, with the raycast limited to the layers set in mask.
		/// </summary>
		public static Collider HitColliderMask(Vector2 pos, int mask)
		{
			
			RaycastHit hit = new RaycastHit();
			if(!Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(pos.x, Screen.height - pos.y, 0)), out hit, 100,mask))  
			{
				
			}
			else
			{
				if(hit.collider!=null)
				{
					if(IsFiltered(hit.collider))
					{
						
					}
					else
					{

						return hit.collider;
					}
				}
				
			}
			return null;
		}

		/// <summary>
		/// Returns a default RaycastHit, whose collider is null, on a miss or a filtered hit, so
		/// callers test hit.collider.
		/// </summary>
		public static RaycastHit HitCollider2(Vector2 pos)
		{
			
			// Only bit 0 is set, so only colliders on layer 0 can be hit.
			int layerMask = 1;
			RaycastHit hit = new RaycastHit();
			if(!Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(pos.x, Screen.height - pos.y, 0)), out hit, 100,layerMask))  
			{
			}
			else
			{
				if(hit.collider!=null)
				{
					if(IsFiltered(hit.collider))
					{
						hit = new RaycastHit();
					
					}
					else
					{
						return hit;
						
					}
				}
				
			}
			return hit;
		}
		
		/// <summary>
		/// Tests the ray against collider c alone, ignoring anything in front of it; the hit
		/// details go to the static hit field and are dropped.
		/// </summary>
		public static bool HitCollider(Collider c, Vector2 pos )
		{
			if(IsFiltered(c))
			{
				return false;
			}
			if(!c.Raycast(Camera.main.ScreenPointToRay(new Vector3(pos.x, Screen.height - pos.y, 0)), out hit, 100))  
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// As above, but the hit details are written to the caller's hit.
		/// </summary>
		public static bool HitCollider(Collider c, Vector2 pos ,ref RaycastHit hit)
		{
			if(IsFiltered(c))
			{
				return false;
			}
			if(!c.Raycast(Camera.main.ScreenPointToRay(new Vector3(pos.x, Screen.height - pos.y, 0)), out hit, 100))  
			{
				return false;
			}
			return true;
		}
		
		
		/// <summary>
		/// Time-weighted mean of this frame's accelerometer events. Example: events of 1 over 0.01
		/// s and 3 over 0.03 s give (0.01 + 0.09) / 0.04 = 2.5. With no events, period stays 0 and
		/// a zero vector is returned.
		/// </summary>
		public static Vector3 PreciseAcceleration()
		{
			
			float period = 0f;
			
			    // Sum of all accelerations in discrete AccelerationEvents
			    Vector3 accelerations = Vector3.zero;
			foreach( AccelerationEvent evnt in Input.accelerationEvents)
			{
				accelerations += evnt.acceleration * evnt.deltaTime;
				period += evnt.deltaTime;
			}
			
			if( period > 0)
				accelerations *= 1.0f/period;
			
			return accelerations;
		}
		
		/// <summary>
		/// Mouse platforms get an empty array when nothing was pressed, but mobile returns null
		/// when there are no touches and other platforms get null, so callers must handle both.
		/// </summary>
		public static TouchData[] MultiTouchDown()
		{
			if( (Application.platform == RuntimePlatform.WindowsEditor ||
			     Application.platform == RuntimePlatform.OSXPlayer) || 
			    Application.platform == RuntimePlatform.OSXEditor)
			{

				List<TouchData> o = new List<TouchData>();
				if (Input.GetMouseButtonDown(0))
				{
					o.Add(new TouchData(Input.mousePosition));
				}
				return o.ToArray();
			}
			else if( Application.platform == RuntimePlatform.IPhonePlayer ||  Application.platform == RuntimePlatform.Android )
			{
				
				if(Input.touches.Length==0)
				{
					return null;
				}
				
				List<TouchData> o = new List<TouchData>();
				foreach(Touch t in Input.touches)
				{
					if( t.phase == TouchPhase.Began)
					{
						o.Add(new TouchData(t));
					}

				}
				
				return o.ToArray();
			}
			return null;
		}
		
		/// <summary>
		/// Unlike MultiTouchDown it never returns null, and no match yields an empty array. Touches
		/// in Began are included along with Moved, but Stationary ones are not.
		/// </summary>
		public static TouchData[] MultiTouchMove()
		{
			ArrayList o = new ArrayList();
			if( (Application.platform == RuntimePlatform.WindowsEditor ||
			     Application.platform == RuntimePlatform.OSXPlayer) || 
			    Application.platform == RuntimePlatform.OSXEditor)
			{
				
				if (Input.GetMouseButton(0))
				{
					o.Add(new TouchData(Input.mousePosition));
				}
				
				
			}
			else if( Application.platform == RuntimePlatform.IPhonePlayer ||  Application.platform == RuntimePlatform.Android )
			{
				foreach(Touch t in Input.touches)
				{
					if( t.phase == TouchPhase.Moved|| t.phase == TouchPhase.Began)
					{
						o.Add(new TouchData(t));
					}
					
				}
			}
			return (TouchData[]) o.ToArray(typeof(TouchData));
		}
		
		/// <summary>
		/// Rebases the filter on the current reading, so the next CheckShakeEvent measures against
		/// it instead of a stale or zero value.
		/// </summary>
		public static void ResetCheckShakeEvent()
		{
			lowPassValue = Input.acceleration;
		}
		
		/// <summary>
		/// Meant to be called once per frame. The low-pass value moves about 3.3% toward each new
		/// sample, so a sudden change stands out in deltaAcceleration. The test uses squared
		/// magnitude, so threshold 4 means a deviation of length 2 or more.
		/// </summary>
		public static bool CheckShakeEvent()
		{
			acceleration = Input.acceleration;
			lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);
			deltaAcceleration = acceleration - lowPassValue;
			if(deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold)
			{
				return true;
				
			}
			return false;
		}
		
		static float accelerometerUpdateInterval = 1.0f / 30.0f;
		// The greater the value of LowPassKernelWidthInSeconds, the slower the
		// filtered value will converge towards current input sample (and vice versa).
		static float lowPassKernelWidthInSeconds = 1.0f;
		static float shakeDetectionThreshold = 4f;
		/// <summary>
		/// 1/30 divided by 1 gives about 0.0333. Static initializers run in text order, so the two
		/// fields it reads must stay declared above it.
		/// </summary>
		static float lowPassFilterFactor = InputModule.accelerometerUpdateInterval / InputModule.lowPassKernelWidthInSeconds;
		static Vector3 lowPassValue = Vector3.zero;
		static Vector3 acceleration;
		static Vector3 deltaAcceleration;
		
	}

}
