/*
 * Lays out three SpriteGauge segments side by side so their widths split one shared total in
 * proportion to three values, then fills them as one bar. Setup computes each share, resizes the
 * segments and calls Init, which places them end to end and shows a gap marker before each later
 * segment that has a share. SetGaugeNow and SetGauge spread a 0 to 1 fill across the segments
 * using those shares.
 */
using UnityEngine;

namespace TelteLor
{
	namespace UI
	{
		public class ThreeColorGauge : MonoBehaviour
		{
			public enum AlignH
			{
				Left,		// 0
				Right,		// 1
				Center,		// 2
			}
			
			public	SpriteGauge[]	gauges;
			public	Texture[]		tex_gauge;
			public	Transform[]		line_gap;
			
			int		total_value;
			
			byte[]		gauge_type;
			Vector3[]	scale_value = new Vector3[3];
			float[]		gauges_ratio = new float[3];
			float		full_w_scale_value = 0.0f;
			
			void	Start()
			{
			
			}
			
			void	Update()
			{
			
			}
			
			public	void	UpdateDataNow()
			{
				this.Init();
			}
			
			public	void	Init()
			{
				Vector3	tmp_vec = new Vector3(0,0,0);
				float	pos_offset = 0.0f;

				this.gauges[0].gameObject.transform.localPosition = Vector3.zero;
				// Each segment starts two local units per unit of the earlier segments' x scales;
				// for example, x scales 1.5, 0.75 and 0.75 put them at 0, 3 and 4.5.
				pos_offset += this.gauges[0].transform.localScale.x * 2;
				tmp_vec.Set( pos_offset, 0,0 );
				
				if ( this.line_gap.Length > 0	)
				{
					if ( this.line_gap[0] != null )
					{
						if ( this.gauges_ratio[1] > 0.0f )
						{
							this.line_gap[0].gameObject.SetActive(true);
							this.line_gap[0].gameObject.transform.localPosition = tmp_vec;
						}
						else
						{
							this.line_gap[0].gameObject.SetActive(false);
						}
					}
				}

				this.gauges[1].gameObject.transform.localPosition = tmp_vec;
				pos_offset += this.gauges[1].transform.localScale.x * 2;
				tmp_vec.Set( pos_offset, 0,0 );
				
				if ( this.line_gap.Length > 1	)
				{
					if ( this.line_gap[1] != null )
					{
						if ( this.gauges_ratio[2] > 0.0f )
						{
							this.line_gap[1].gameObject.SetActive(true);
							this.line_gap[1].gameObject.transform.localPosition = tmp_vec;
						}
						else
						{
							this.line_gap[1].gameObject.SetActive(false);
						}
					}
				}

				this.gauges[2].gameObject.transform.localPosition = tmp_vec;
				
			}
			
			public	void	Setup( byte[]g_type, int value1, int value2, int value3 )
			{
				this.total_value = value1 + value2 + value3;
				
				if ( g_type != null )
				{
					this.SetGaugeType( g_type );
					
					// When all three types match, the whole total goes to the first segment, so
					// the bar shows as one piece.
					if ( g_type[0]==g_type[1] && g_type[1]==g_type[2] )
					{
						value1 = this.total_value;
						value2 = 0;
						value3 = 0;
					}
				}
				
				
				// For example, values 2, 1 and 1 give a total of 4 and shares of 0.5, 0.25 and
				// 0.25; with a summed width of 3, the x scales become 1.5, 0.75 and 0.75.
				this.gauges_ratio[0] = value1 > 0 ? (float)value1 / (float)this.total_value : 0.0f;
				this.gauges_ratio[1] = value2 > 0 ? (float)value2 / (float)this.total_value : 0.0f;
				this.gauges_ratio[2] = value3 > 0 ? (float)value3 / (float)this.total_value : 0.0f;
				
				
				// The summed widths are split by the shares. The sum is kept from the first Setup
				// that has widths, so a Setup with all values zero does not lose it.
				if ( this.full_w_scale_value <= 0.0f )
					this.full_w_scale_value = this.gauges[0].transform.localScale.x + this.gauges[1].transform.localScale.x + this.gauges[2].transform.localScale.x;
				
				this.scale_value[0].Set( full_w_scale_value * this.gauges_ratio[0], this.gauges[0].transform.localScale.y, this.gauges[0].transform.localScale.z );
				this.scale_value[1].Set( full_w_scale_value * this.gauges_ratio[1], this.gauges[1].transform.localScale.y, this.gauges[1].transform.localScale.z );
				this.scale_value[2].Set( full_w_scale_value * this.gauges_ratio[2], this.gauges[2].transform.localScale.y, this.gauges[2].transform.localScale.z );
				
				this.gauges[0].transform.localScale = this.scale_value[0];
				this.gauges[1].transform.localScale = this.scale_value[1];
				this.gauges[2].transform.localScale = this.scale_value[2];
				
				
				this.Init();
				
			}
			
			public	void	SetGaugeType( byte[] g_type )
			{
				this.gauge_type = g_type;
				for ( int i = 0; i < g_type.Length; i++ )
				{
					// Types 1 to 3 pick tex_gauge 0 to 2, and any other type keeps the segment's
					// texture; gauges needs at least as many entries as g_type.
					switch ( g_type[i] )
					{
					  case 1:	this.gauges[i].SetTexture( this.tex_gauge[0] ); break;
					  case 2:	this.gauges[i].SetTexture( this.tex_gauge[1] ); break;
					  case 3:	this.gauges[i].SetTexture( this.tex_gauge[2] ); break;
					}
				}
			}
			
			// ゲージメモリは 0 to 1.0f
			// 小数点はないので、カウントは自力で取る
			public	void	SetGaugeNow( float gauge )
			{
				// Walks the running sum of shares: a segment whose end the fill passes is full,
				// the one it stops in gets its local fraction, and later ones are empty. For
				// example, 0.6 over shares 0.5, 0.25 and 0.25 gives 1, 0.4 and 0.
				float	accum = 0.0f;
				for ( int i = 0; i < 3; i++ )
				{
					accum += this.gauges_ratio[i];
					
					if ( gauge >= accum )
					{
						this.gauges[i].SetGaugeNow( 1.0f );
						continue;
					}
					
					float	g = gauge - (accum - this.gauges_ratio[i]);
					
					if ( g > 0 )
					{
						this.gauges[i].SetGaugeNow( g / this.gauges_ratio[i] );
						continue;
					}
					
					this.gauges[i].SetGaugeNow( 0.0f );
				}
			}
			
			public	byte	GetCurrentGuageType()
			{
				// Scans from the last segment back and returns the type of the furthest one that
				// still holds fill, or 0 when none does or no types were set.
				for ( int i = 2; i >= 0; i-- )
				{
					if ( gauge_type == null	)	break;
					if ( gauge_type.Length > i && gauges[i].cur_gauge > 0 ) return gauge_type[i];
				}
				
				return 0;
			}
			// ゲージメモリは 0 to 1.0f
			public	void	SetGauge( float gauge )
			{
				// Same split as SetGaugeNow, except the partly filled segment goes through
				// SpriteGauge.SetGauge; full and empty segments still use SetGaugeNow.
				float	accum = 0.0f;
				for ( int i = 0; i < 3; i++ )
				{
					accum += this.gauges_ratio[i];
					
					if ( gauge >= accum )
					{
						this.gauges[i].SetGaugeNow( 1.0f );
						continue;
					}
					
					float	g = gauge - (accum - this.gauges_ratio[i]);
					
					if ( g > 0 )
					{
						this.gauges[i].SetGauge( g / this.gauges_ratio[i] );
						continue;
					}
					
					this.gauges[i].SetGaugeNow( 0.0f );
				}
			}
		}
	}
}
