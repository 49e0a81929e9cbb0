/*
 * Shrinks a TextLabel's transform so its text fits a width of max_line_width times the font size,
 * and never grows it past org_local_scale. Awake either records the scale and disables the
 * component when no width is set, or restores the saved scale. Update waits until the label is
 * built, turns the limit into a world vector once through BuildWorldLen, and then refits the scale
 * every frame in ResizeLabelFont.
 */
using UnityEngine;	// OnDrawGizmos()

namespace TelteLor
{
	namespace UI
	{
		[RequireComponent(typeof(TextLabel))]
		[ExecuteInEditMode]
		public class TextLabel_ResizeByWidth : MonoBehaviour
		{
			public	bool	update_local;
			public	float	max_line_width;
		
			TextLabel	label;
			bool		need_update;
		
			float		local_len;
			
			public	Vector3		org_local_scale = Vector3.zero;
			
			Vector3		world_len_v = Vector3.zero;
			float		scale_factor = 1.0f;
			
			int			label_rev = -1;
			
			/// <summary>
			/// Width limit in the label's text units; for example, max_line_width 2 with font_size
			/// 10 gives 20.
			/// </summary>
			float	max_limited_width
			{
				get	{ return this.max_line_width * this.label.font_size; }
			}
			
			
			/// <summary>
			/// Places the limit span at the transform's local x according to alignment, with Right
			/// extending toward negative x. It scales the span by 0.001 into local mesh units and
			/// stores it as a world vector, which later changes of the object's own scale leave
			/// unchanged.
			/// </summary>
			void	BuildWorldLen()
			{
				float fx0 = 0.0f, fx1 = 0.0f;
				switch ( this.label.halign )
				{
				  case TextLabel.HAlign.Right:
					fx0 = this.transform.localPosition.x;
					fx1 = this.transform.localPosition.x - this.max_limited_width;
					break;
					
				  case TextLabel.HAlign.Center:
					fx0 = this.transform.localPosition.x - this.max_limited_width * 0.5f;
					fx1 = this.transform.localPosition.x + this.max_limited_width * 0.5f;
					break;
					
				  case TextLabel.HAlign.Left:
					fx0 = this.transform.localPosition.x;
					fx1 = this.transform.localPosition.x + this.max_limited_width;
					break;
				}
				
				const	float	line_y = 0.0f;
				Vector3	lpos0 = new Vector3( fx0 * 0.001f, line_y, 0.0f );
				Vector3	lpos1 = new Vector3( fx1 * 0.001f, line_y, 0.0f );
				Vector3 wpos0 = this.transform.TransformPoint(lpos0);
				Vector3 wpos1 = this.transform.TransformPoint(lpos1);
				
				this.world_len_v = wpos1 - wpos0;
				
				this.need_update = true;
			}
			
			
			void	Awake()
			{
				this.label = this.GetComponent<TextLabel>();
				
				if ( this.max_line_width == 0 )
				{
					this.org_local_scale = this.transform.localScale;
					base.enabled = false;
					return;
				}
				
				// Starts from the saved original scale, because ResizeLabelFont multiplies the
				// current scale and would otherwise build on whatever scale the object had.
				this.transform.localScale = this.org_local_scale;
			}
			
			public	void	OnDrawGizmos()
			{
				if ( !this.label.draw_gizmo) return;
				
				
				// Ratio of original to current x scale; multiplying the points by it cancels the
				// current shrink, so the line shows the limit at unscaled size.
				float	multi = this.org_local_scale.x / this.transform.localScale.x;
				
				//  横線を描く
				
				float fx0 = 0.0f, fx1 = 0.0f;

				float	world_width = this.max_limited_width;
				
				switch ( this.label.halign )
				{
				  case TextLabel.HAlign.Right:
					fx0 = this.transform.localPosition.x;
					fx1 = this.transform.localPosition.x - world_width;
					break;
					
				  case TextLabel.HAlign.Center:
					fx0 = this.transform.localPosition.x - world_width * 0.5f;
					fx1 = this.transform.localPosition.x + world_width * 0.5f;
					break;
					
				  case TextLabel.HAlign.Left:
					fx0 = this.transform.localPosition.x;
					fx1 = this.transform.localPosition.x + world_width;
					break;
				}

				const	float	line_y = 0.2f;

				Vector3 lpos0 = new Vector3( fx0 * 0.001f, line_y, 0.0f ) * multi;
				Vector3 lpos1 = new Vector3( fx1 * 0.001f, line_y, 0.0f ) * multi;

				Vector3 wpos0 = this.transform.TransformPoint(lpos0);
				Vector3 wpos1 = this.transform.TransformPoint(lpos1);

				Gizmos.color = Color.red;

				Gizmos.DrawLine(wpos0,wpos1);
			}
			
			
			
			void	Update()
			{
				if ( this.label.GetRevisionID() < 0 )	return;	// まだビルドされていない
				
				if ( this.world_len_v == Vector3.zero )
				{
					this.BuildWorldLen();
				}

				// Editor-only one-shot: takes the current scale as the new original and rebuilds
				// the span.
				if ( Application.isEditor && this.update_local )
				{
					this.UpdateLocalTransform();
					this.update_local = false;
				}
				

				this.ResizeLabelFont();

			}
			
			void	UpdateLocalTransform()
			{
				this.org_local_scale = this.transform.localScale;
				
				this.BuildWorldLen();
			}
			
			void	ResizeLabelFont()
			{
				
				if ( this.label.rebuild_letters )
				{
					// 再度頂点を作り直す
					this.label.MakeLetters();
				}
				
				this.label_rev = this.label.GetRevisionID();
				
				Vector3 p0 = this.label.GetTotalEnd();
				Vector3 p1 = this.label.GetTotalBegin();
				
				float	len = p0.x - p1.x;

				// ワールド座標系の横幅を
				Vector3 lvec =  this.transform.InverseTransformVector(this.world_len_v);
				
				// Allowed width in current local units over text width; for example, 4 over 8
				// gives 0.5. Since lvec already divides by the current scale, multiplying that
				// scale back cancels it, so the fit does not depend on the previous size.
				this.scale_factor = Mathf.Abs(lvec.x / len);
				
				Vector3	sc = this.transform.localScale * this.scale_factor;

				// 拡大させない
				if ( sc.x > this.org_local_scale.x )
				{
					// Only x is compared; a fit wider than the original puts all three axes back
					// to the original and resets the factor to 1.
					sc = this.org_local_scale;
					this.scale_factor = 1.0f;
				}
				
				this.transform.localScale = sc;
				
				this.need_update = false;
			}
			
		}
	}
}
