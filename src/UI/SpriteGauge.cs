/*
 * Draws a horizontal gauge bar as a Unity mesh of eight vertices forming three quads: a left cap,
 * a stretched middle and a right cap, whose right edge follows the current gauge value. Each
 * LateUpdate prepares components once and moves cur_gauge toward target_gauge. It then rebuilds
 * the base ranges when rebuild_sprite is set and clips when a clipper is present and the transform
 * has moved. Last, it regenerates vertices and material only if update_mesh was raised. Public
 * setters mostly change fields and raise update_mesh, so their effect appears on the next
 * LateUpdate, while the alpha fading methods swap the renderer's shared material for a
 * per-instance copy and back.
 */
using UnityEngine;

namespace TelteLor.UI
{
/// <summary>
/// スプライトをトリック付きで描画するコンポーネント
/// </summary>
	[ExecuteInEditMode]
	[RequireComponent (typeof(MeshFilter))]
	[RequireComponent (typeof(MeshRenderer))]
	public class SpriteGauge : RenderBase
	{
		/// <summary>
		/// Index list for three quads. Vertex pairs (0,1), (2,3), (4,5) and (6,7) are the top and
		/// bottom points of four columns, and each neighbouring pair of columns forms two
		/// triangles, so stacking columns on one x hides quads without changing this list.
		/// </summary>
		private static int[] tris =new int[]{3, 1, 0, 2, 3, 0, 5, 3, 2, 4, 5, 2, 7, 5, 4, 6, 7, 4};
		/// <summary>
		/// Fraction of the unaligned 0..1 gauge width taken by each end cap; the middle quad spans
		/// margin to 1-margin.
		/// </summary>
		public float margin;
		/// <summary>
		/// Fraction of the texture width used by each cap, so the caps keep their texture detail
		/// while only the middle is stretched.
		/// </summary>
		public float margin_uv;

		/// <summary>
		/// グラフィック用のシェーダー
		/// </summary>
		public Shader shader;
		/// <summary>
		/// 画像
		/// </summary>
		public Texture texture;
		/// <summary>
		/// レンダリング設定
		/// </summary>
		public QueueTag render_queue = QueueTag.Transparent;

		/// <summary>
		/// Added to the integer value of render_queue whenever a material is requested.
		/// </summary>
		public int render_queue_offset;

		/// <summary>
		/// ゲージの変動速度
		/// </summary>
		public float speed = 10f;

		/// <summary>
		/// Chooses between eased movement (Default) and constant-rate movement (Fixed) in
		/// UpdateGauge.
		/// </summary>
		public UpdateType update_type;

		public float target_gauge = 1f;	///ゲージの目標値(0～1)
		public float cur_gauge = 1f;	///ゲージの現在値(0～1)
		public Color32 color = new Color32(255,255,255,255);

	    public Clipper clipper=null;								///クリッパー
		public Clipper clipper_parent=null;						///親のクリッパー(キャッシュしない)

		/// <summary>
		/// Lower bound on the distance used for easing in Default mode, so the step never shrinks
		/// toward zero and the gauge actually reaches its target.
		/// </summary>
		public float min_abs_value=0.001f;


		/// <summary>
		/// Dirty flag that UpdateMesh reads and clears; the setters that change what is drawn raise
		/// it.
		/// </summary>
		private bool update_mesh=true;					///メッシュを更新する
		/// <summary>
		/// Result of the previous ClipSprite call, compared with the new result to skip redundant
		/// mesh updates.
		/// </summary>
		[HideInInspector]
		public ClipState last_clip_state=ClipState.Invisible;

		/// <summary>
		/// 補助用変数
		/// </summary>
		private bool prepared=false;

		/// <summary>
		/// Cached in PrepareComponents and null before the first LateUpdate, which the alpha fading
		/// methods check.
		/// </summary>
		private MeshFilter mf;
		private MeshRenderer mr;

		/// <summary>
		/// Working arrays of length eight, allocated once and reused for every mesh upload.
		/// </summary>
		private Vector3[] verts;
		private Vector2[] uvs;
		private Color32[] colors;
		private Vector3[] normals;	
		private Mesh mesh;


		public enum AlignH
		{
			Left,
			Right,
			Center,
		}

		public AlignH alignH=AlignH.Center;

		/// <summary>
		/// Copies of inspector values, compared only while the editor is not playing, to detect
		/// edits and raise update_mesh.
		/// </summary>
		private float	last_margin;
		private float	last_margin_uv;
		private Shader last_shader;
		private Texture last_texture;
		private QueueTag last_render_queue;
		private int last_render_queue_offset;
		private Color last_color;
		/// <summary>
		/// スプライトを再生成する
		/// </summary>
		[HideInInspector]
		public bool rebuild_sprite=true;	///スプライトを再生成する
		/// <summary>
		/// Position at the last clip; clipping reruns only when the transform has moved away from
		/// it.
		/// </summary>
		private Vector3 last_pos;

		private Transform tr;
		
		/// <summary>
		/// Unclipped rectangle set by MakeSprite: x and y from -1 to 1, uv from 0 to 1.
		/// </summary>
		private Vector2 v_begin;		///頂点座標範囲
		private Vector2 v_end;		///頂点座標範囲
		private Vector2 uv_begin;		///uv座標範囲
		private Vector2 uv_end;		///uv座標範囲

		//クリップ済みの座標
		private Vector2 v_begin_clipped;		///頂点座標範囲
		/// <summary>
		/// Copies of the ranges above, narrowed by the clipper in ClipSprite and read by
		/// UpdateMesh_Clipped.
		/// </summary>
		private Vector2 v_end_clipped;			///頂点座標範囲
		private Vector2 uv_begin_clipped;		///uv座標範囲
		private Vector2 uv_end_clipped;			///uv座標範囲

		/// <summary>
		/// ゲージを強制的に更新
		/// </summary>
		private bool refresh_gauge=false;

		/// <summary>
		/// While true, UpdateMesh reapplies the fade material after every material renewal.
		/// </summary>
		private bool alpha_fading=false;
		private Color alpha_fading_color=Color.white;
		/// <summary>
		/// Forces both the first sprite rebuild and the first mesh upload.
		/// </summary>
		void Start()
		{
			update_mesh=true;
			rebuild_sprite=true;
		}


		void Update()
		{
			
		}



		/// <summary>
		/// Order matters. Components must exist before the gauge or mesh are touched, and
		/// MakeSprite must set the ranges and reset last_pos before clipping. UpdateMesh runs last
		/// so it sees every flag raised above.
		/// </summary>
		void LateUpdate()
		{
			PrepareComponents();

			UpdateGauge();

			CheckEditModeUpdate();
			if(rebuild_sprite)
				MakeSprite();


			///クリッパーがあれば、クリッピング処理
			if(clipper!=null)
			{
				// Clipping depends only on this object's movement; nothing else here triggers a
				// re-clip.
				if(last_pos!=tr.position)
				{
					ClipSprite();
					last_pos=tr.position;
				}
			}
	

			UpdateMesh();
			
		}


		/// <summary>
		/// Runs only in edit mode, where inspector edits bypass the setters; during play, changes
		/// to these fields are noticed only through a setter or another flag.
		/// </summary>
		private void CheckEditModeUpdate()
		{
			if(!Application.isPlaying)
			{
				if(last_margin!=margin)
				{
					last_margin=margin;
					update_mesh=true;
				}

				if(last_margin_uv!=margin_uv)
				{
					last_margin_uv=margin_uv;
					update_mesh=true;
				}

				if(last_render_queue!=render_queue)
				{
					last_render_queue=render_queue;
					update_mesh=true;
				}
				
				if(last_render_queue_offset!=render_queue_offset)
				{
					last_render_queue_offset=render_queue_offset;
					update_mesh=true;
				}

				if(last_color!=color)
				{
					last_color=color;
					update_mesh=true;
				}

				if(last_shader!=shader)
				{
					last_shader=shader;
					update_mesh=true;
				}

				if(last_texture!=texture)
				{
					last_texture=texture;
					update_mesh=true;
				}

			}
		}

		/// <summary>
		/// refresh_gauge lets Refresh_N_Set force one pass even when target and current values
		/// already match.
		/// </summary>
		void UpdateGauge()
		{
			if(target_gauge!=cur_gauge || refresh_gauge)
			{
				// Only the target is clamped; a cur_gauge set directly by SetGaugeNow is not
				// clamped here.
				target_gauge=Mathf.Clamp(target_gauge,0,1);
				
				if(!Application.isPlaying)
				{
					// In the editor the gauge snaps to the target so inspector edits show at once.
					cur_gauge=target_gauge;
				}
				
				else
				{
					// Default mode moves a share of the remaining distance. With cur 0, target 1,
					// speed 10 and deltaTime 0.016 the step is 0.16, then 0.84*0.16 = 0.134,
					// slowing until the min_abs_value floor takes over; MoveTowards never passes
					// the target.
					float delta=Mathf.Abs(target_gauge-cur_gauge);
					if(delta<min_abs_value)
					{
						delta=min_abs_value;
					}
					
					
					if(update_type==UpdateType.Default)
						cur_gauge = Mathf.MoveTowards (cur_gauge, target_gauge, delta * speed * Time.deltaTime);
					else
					{
						// Fixed mode moves 0.1*speed per second, so with speed 10 the full 0..1
						// range takes one second; the clamp stops at the target instead of
						// overshooting.
						if(cur_gauge<target_gauge)
						{
							cur_gauge+=0.1f*speed*Time.deltaTime;
							cur_gauge=Mathf.Clamp(cur_gauge,0,target_gauge);
						}
						else if(cur_gauge>target_gauge)
						{
							cur_gauge-=0.1f*speed*Time.deltaTime;
							cur_gauge=Mathf.Clamp(cur_gauge,target_gauge,1);
						}
					}
					
				}
				update_mesh=true;
				refresh_gauge=false;
			}
		}

		/// <summary>
		/// Uses the same three-case layout as UpdateMesh_NoneClipped but is bounded by the clipped
		/// ranges, and it writes x directly in the -1..1 space through (value-0.5)*2. When the
		/// clipped left edge lies past a cap, that cap's columns are stacked on the left edge.
		/// </summary>
		void UpdateMesh_Clipped()
		{
			if(cur_gauge<=margin)
			{
				// The clipped start already lies beyond the filled length, so nothing is visible
				// and the renderer is switched off.
				if(uv_begin_clipped.x>=cur_gauge)
				{
					mr.enabled=false;
					return;
				}

				///１
				verts[0]=new Vector3 (v_begin_clipped.x,v_begin_clipped.y,0);
				verts[1]=new Vector3 (v_begin_clipped.x,v_end_clipped.y,0);
				verts[4]=verts[2]=verts[6]=new Vector3 (((cur_gauge-0.5f)*2),v_begin_clipped.y,0);
				verts[5]=verts[3]=verts[7]=new Vector3 (((cur_gauge-0.5f)*2),v_end_clipped.y,0);

				uvs[0]=new Vector2 (uv_begin_clipped.x,uv_end_clipped.y);
				uvs[1]=new Vector2 (uv_begin_clipped.x,uv_begin_clipped.y);
				uvs[4]=uvs[2]=uvs[6]=new Vector2 (margin_uv*cur_gauge/margin,uv_end_clipped.y);
				uvs[5]=uvs[3]=uvs[7]=new Vector2 (margin_uv*cur_gauge/margin,uv_begin_clipped.y);
			}

			else if(cur_gauge<=1-margin)
			{
				///２
				if(uv_begin_clipped.x>=margin)
				{
					verts[0]=verts[2]=new Vector3 (v_begin_clipped.x,v_begin_clipped.y,0);
					verts[1]=verts[3]=new Vector3 (v_begin_clipped.x,v_end_clipped.y,0);
					verts[4]=verts[6]=new Vector3 (((cur_gauge-0.5f)*2),v_begin_clipped.y,0);
					verts[5]=verts[7]=new Vector3 (((cur_gauge-0.5f)*2),v_end_clipped.y,0);
					

					uvs[0]=uvs[2]=new Vector2 (margin_uv,uv_end_clipped.y);
					uvs[1]=uvs[3]=new Vector2 (margin_uv,uv_begin_clipped.y);
					uvs[4]=uvs[6]=new Vector2 (margin_uv+(cur_gauge-margin)*((1-margin_uv*2)/(1-margin*2)),uv_end_clipped.y);
					uvs[5]=uvs[7]=new Vector2 (margin_uv+(cur_gauge-margin)*((1-margin_uv*2)/(1-margin*2)),uv_begin_clipped.y);
				}

				else
				{
					///１
					verts[0]=new Vector3 (v_begin_clipped.x,v_begin_clipped.y,0);
					verts[1]=new Vector3 (v_begin_clipped.x,v_end_clipped.y,0);
					uvs[0]=new Vector2 (uv_begin_clipped.x,uv_end_clipped.y);
					uvs[1]=new Vector2 (uv_begin_clipped.x,uv_begin_clipped.y);

					///２
					verts[2]=new Vector3 (((margin-0.5f)*2),v_begin_clipped.y,0);
					verts[3]=new Vector3 (((margin-0.5f)*2),v_end_clipped.y,0);



					verts[4]=verts[6]=new Vector3 (((cur_gauge-0.5f)*2),v_begin_clipped.y,0);
					verts[5]=verts[7]=new Vector3 (((cur_gauge-0.5f)*2),v_end_clipped.y,0);
					
					uvs[2]=new Vector2 (margin_uv,uv_end_clipped.y);
					uvs[3]=new Vector2 (margin_uv,uv_begin_clipped.y);


					uvs[4]=uvs[6]=new Vector2 (margin_uv+(cur_gauge-margin)*((1-margin_uv*2)/(1-margin*2)),uv_end_clipped.y);
					uvs[5]=uvs[7]=new Vector2 (margin_uv+(cur_gauge-margin)*((1-margin_uv*2)/(1-margin*2)),uv_begin_clipped.y);
				}
			}

			else
			{
				if(uv_begin_clipped.x>=(1-margin))
				{
					verts[0]=verts[2]=verts[4]=new Vector3 (v_begin_clipped.x,v_begin_clipped.y,0);
					verts[1]=verts[3]=verts[5]=new Vector3 (v_begin_clipped.x,v_end_clipped.y,0);
					uvs[0]=uvs[2]=uvs[4]=new Vector2 (uv_begin_clipped.x,uv_end_clipped.y);
					uvs[1]=uvs[3]=uvs[5]=new Vector2 (uv_begin_clipped.x,uv_begin_clipped.y);

					verts[6]=new Vector3 (((cur_gauge-0.5f)*2),v_begin_clipped.y,0);
					verts[7]=new Vector3 (((cur_gauge-0.5f)*2),v_end_clipped.y,0);
					

					uvs[6]=new Vector2 (1-margin_uv+((cur_gauge-(1-margin))*(margin_uv/margin)),uv_end_clipped.y);
					uvs[7]=new Vector2 (1-margin_uv+((cur_gauge-(1-margin))*(margin_uv/margin)),uv_begin_clipped.y);
				}

				else if(uv_begin_clipped.x>=margin)
				{
					///１
					verts[0]=verts[2]=new Vector3 (v_begin_clipped.x,v_begin_clipped.y,0);
					verts[1]=verts[3]=new Vector3 (v_begin_clipped.x,v_end_clipped.y,0);
				
					
					verts[4]=new Vector3 (((1-margin-0.5f)*2),v_begin_clipped.y,0);
					verts[4]=new Vector3 (((1-margin-0.5f)*2),v_end_clipped.y,0);
					

					verts[6]=new Vector3 (((cur_gauge-0.5f)*2),v_begin_clipped.y,0);
					verts[7]=new Vector3 (((cur_gauge-0.5f)*2),v_end_clipped.y,0);
					
					uvs[0]=uvs[2]=new Vector2 (margin_uv,uv_begin_clipped.y);
					uvs[1]=uvs[3]=new Vector2 (margin_uv,uv_end_clipped.y);
					
					
					uvs[4]=new Vector2 (1-margin_uv,uv_end_clipped.y);
					uvs[5]=new Vector2 (1-margin_uv,uv_begin_clipped.y);
					

					uvs[6]=new Vector2 (1-margin_uv+((cur_gauge-(1-margin))*(margin_uv/margin)),uv_end_clipped.y);
					uvs[7]=new Vector2 (1-margin_uv+((cur_gauge-(1-margin))*(margin_uv/margin)),uv_begin_clipped.y);
				}

				else
				{		
					///１
					verts[0]=new Vector3 (v_begin_clipped.x,v_begin_clipped.y,0);
					verts[1]=new Vector3 (v_begin_clipped.x,v_end_clipped.y,0);
					///２
					verts[2]=new Vector3 (((margin-0.5f)*2),v_begin_clipped.y,0);
					verts[3]=new Vector3 (((margin-0.5f)*2),v_end_clipped.y,0);
					///３
					verts[4]=new Vector3 (((1-margin-0.5f)*2),v_begin_clipped.y,0);
					verts[5]=new Vector3 (((1-margin-0.5f)*2),v_end_clipped.y,0);
					///４
					verts[6]=new Vector3 (((cur_gauge-0.5f)*2),v_begin_clipped.y,0);
					verts[7]=new Vector3 (((cur_gauge-0.5f)*2),v_end_clipped.y,0);
					
					uvs[0]=new Vector2 (uv_begin_clipped.x,uv_end_clipped.y);
					uvs[1]=new Vector2 (uv_begin_clipped.x,uv_begin_clipped.y);
					uvs[2]=new Vector2 (margin_uv,uv_end_clipped.y);
					uvs[3]=new Vector2 (margin_uv,uv_begin_clipped.y);
					uvs[4]=new Vector2 (1-margin_uv,uv_end_clipped.y);
					uvs[5]=new Vector2 (1-margin_uv,uv_begin_clipped.y);
					uvs[6]=new Vector2 (1-margin_uv+((cur_gauge-(1-margin))*(margin_uv/margin)),uv_end_clipped.y);
					uvs[7]=new Vector2 (1-margin_uv+((cur_gauge-(1-margin))*(margin_uv/margin)),uv_begin_clipped.y);
				}

			}

			// Colors are filled here because this path has no alignment loop.
			for(int i=0 ;i<8;i++)
				colors[i]=color;
			
			mesh.vertices=verts;
			mesh.uv=uvs;
			mesh.colors32=colors;
			mesh.normals=normals;
			mesh.triangles = tris;

			MarkGarbageCollect ();


		}

		/// <summary>
		/// Builds the quads in a 0..1 x space with y from -1 to 1, then maps x by alignment. There
		/// are three cases, depending on whether cur_gauge falls in the left cap, the middle or the
		/// right cap; unused columns are stacked on cur_gauge so their quads have zero width.
		/// </summary>
		void UpdateMesh_NoneClipped()
		{		
			if(cur_gauge<0)
			{
				cur_gauge=0;
			}

			// Left cap case: u grows in proportion, so margin 0.1, margin_uv 0.2 and cur_gauge
			// 0.05 give u = 0.2*0.05/0.1 = 0.1.
			if(cur_gauge<=margin)
			{
				///１
				verts[0]=new Vector3 (0,1f,0);
				verts[1]=new Vector3 (0,-1f,0);

				verts[4]=verts[2]=verts[6]=new Vector3 (cur_gauge,1f,0);
				verts[5]=verts[3]=verts[7]=new Vector3 (cur_gauge,-1f,0);
				
				uvs[0]=new Vector2 (0,1f);
				uvs[1]=new Vector2 (0,0);
				uvs[4]=uvs[2]=uvs[6]=new Vector2 (margin_uv*cur_gauge/margin,1f);
				uvs[5]=uvs[3]=uvs[7]=new Vector2 (margin_uv*cur_gauge/margin,0);
			}
			
			else if(cur_gauge<=1-margin)
			{
				///１
				verts[0]=new Vector3 (0,1f,0);
				verts[1]=new Vector3 (0,-1f,0);
				///２
				verts[2]=new Vector3 (margin,1f,0);
				verts[3]=new Vector3 (margin,-1f,0);
				
				verts[4]=verts[6]=new Vector3 (cur_gauge,1f,0);
				verts[5]=verts[7]=new Vector3 (cur_gauge,-1f,0);
				
				uvs[0]=new Vector2 (0,1f);
				uvs[1]=new Vector2 (0,0);
				uvs[2]=new Vector2 (margin_uv,1f);
				uvs[3]=new Vector2 (margin_uv,0);
				
				// Maps margin..1-margin onto margin_uv..1-margin_uv. With margin 0.1, margin_uv
				// 0.2 and cur_gauge 0.5, u = 0.2 + 0.4*(0.6/0.8) = 0.5.
				uvs[4]=uvs[6]=new Vector2 (margin_uv+(cur_gauge-margin)*((1-margin_uv*2)/(1-margin*2)),1f);
				uvs[5]=uvs[7]=new Vector2 (margin_uv+(cur_gauge-margin)*((1-margin_uv*2)/(1-margin*2)),0);
				
			}
			
			else
			{
				///１
				verts[0]=new Vector3 (0,1f,0);
				verts[1]=new Vector3 (0,-1f,0);
				///２
				verts[2]=new Vector3 (margin,1f,0);
				verts[3]=new Vector3 (margin,-1f,0);
				///３
				verts[4]=new Vector3 (1-margin,1f,0);
				verts[5]=new Vector3 (1-margin,-1f,0);
				///４
				verts[6]=new Vector3 (cur_gauge,1f,0);
				verts[7]=new Vector3 (cur_gauge,-1f,0);
				
				
				uvs[0]=new Vector2 (0,1f);
				uvs[1]=new Vector2 (0,0);
				uvs[2]=new Vector2 (margin_uv,1f);
				uvs[3]=new Vector2 (margin_uv,0);
				uvs[4]=new Vector2 (1-margin_uv,1f);
				uvs[5]=new Vector2 (1-margin_uv,0);
				// The right cap scales by margin_uv/margin. cur_gauge 1 with margin 0.1 and
				// margin_uv 0.2 gives u = 0.8 + 0.1*2 = 1.0, the right edge of the texture.
				uvs[6]=new Vector2 (1-margin_uv+((cur_gauge-(1-margin))*(margin_uv/margin)),1f);
				uvs[7]=new Vector2 (1-margin_uv+((cur_gauge-(1-margin))*(margin_uv/margin)),0);
				
			}

			// Center maps 0..1 to -1..1, Left maps it to 0..2 and Right to 0..-2, so a
			// right-aligned gauge grows leftward from the pivot; the same loop refreshes the
			// colors.
			if(alignH==AlignH.Center)
			{
				for(int i=0 ;i<8;i++)
				{
					verts[i].x-=0.5f;
					verts[i].x*=2;
					colors[i]=color;
				}
			}
			else if(alignH==AlignH.Left)
			{
				for(int i=0 ;i<8;i++)
				{
					verts[i].x*=2;
					colors[i]=color;
				}
			}
			else if(alignH==AlignH.Right)
			{
				for(int i=0 ;i<8;i++)
				{
					verts[i].x*=-2;
					colors[i]=color;
				}

			}

			
			mesh.vertices=verts;
			mesh.uv=uvs;
			mesh.colors32=colors;
			mesh.normals=normals;
			mesh.triangles = tris;
			MarkGarbageCollect ();
		}

		/// <summary>
		/// メッシュをアップデート
		/// </summary>
		void UpdateMesh()
		{
			// Without a shader nothing is built and update_mesh stays raised, so the update
			// happens once a shader exists.
			if(shader==null)
				return;
			
			if(!update_mesh)
				return;
			// From here the mesh is always built by the unclipped path, even when a clipper is
			// set.
			update_mesh=false;
			
			UpdateMesh_NoneClipped ();

			// The material is renewed on every mesh update, so changes to the render queue, shader
			// and texture take effect through update_mesh.
			MatManager.RenewMaterial(mr,shader,texture,(int)render_queue+render_queue_offset);

			// CreateAlphaFadingMaterial assigns the fade copy to the renderer, so fading survives
			// the renewal above.
			if(alpha_fading)
				CreateAlphaFadingMaterial ();
		}



		private Material alpha_fade_material;


		/// <summary>
		/// 部品情報の準備
		/// </summary>
		void PrepareComponents()
		{
			// Runs once. It allocates the eight-vertex arrays and a dynamic mesh that is hidden
			// and not saved, then assigns that mesh to the filter, and OnDestroy later recognises
			// it by those flags.
			if(prepared)
				return;
			prepared=true;
			if(tr==null)
				tr=transform;
			mf = GetComponent<MeshFilter>();
			mr = GetComponent<MeshRenderer>();
			

			verts=new Vector3[8];
			uvs=new Vector2[8];
			normals=new Vector3[8];
			colors=new Color32[8];

			for(int i=0;i<8;i++)
			{
				verts[i]=new Vector3 (0f,0f,0);
				uvs[i]=new Vector2 (0,0);
				normals[i]=new Vector3 (0,1f,0f);
				colors[i]=color;
			}

			mesh = new Mesh ();
			// Marked dynamic because vertices are rewritten whenever the gauge moves.
			mesh.MarkDynamic ();
			mesh.vertices=verts;
			mesh.uv=uvs;
			mesh.colors32=colors;
			mesh.normals=normals;
			mesh.triangles = tris;


			mesh.hideFlags=HideFlags.HideAndDontSave;
			mf.sharedMesh = mesh;
			
		}


		/// <summary>
		/// 画像を設定する、メッシュのアップデートが発生する
		/// </summary>
		/// <param name="tex">Tex.</param>
		public void SetTexture(Texture tex)
		{
			texture=tex;
			update_mesh=true;
		}

		/// <summary>
		/// ゲージの表示値を設定(すぐ反映する)
		/// </summary>
		/// <param name="gauge">Gauge.</param>
		public void SetGaugeNow(float gauge)
		{
			// Skips both the easing and the target clamp.
			target_gauge=gauge;
			cur_gauge=gauge;
			update_mesh=true;
		}


		/// <summary>
		/// ゲージの目標値を設定
		/// </summary>
		/// <param name="gauge">Gauge.</param>
		public void SetGauge(float gauge)
		{
			// Only the target changes; LateUpdate animates cur_gauge toward it.
			target_gauge=gauge;
		}

		/// <summary>
		/// 強制的にRefreshしてから目標設定
		/// </summary>
		/// <param name="gauge"></param>
		public void Refresh_N_Set(float gauge)
		{
			// Resets the gauge to zero and forces an immediate LateUpdate so the empty gauge is
			// drawn at once. It then sets the target so the bar grows from zero to gauge.
			target_gauge=0;
			cur_gauge=0;
			refresh_gauge=true;

			LateUpdate();
			target_gauge=gauge;
		}


		/// <summary>
		/// クリッパの設定
		/// </summary>
		/// <param name="c">クリッパー</param>
		public override void SetClipper(Clipper c)
		{
			clipper=c;
		}

		/// <summary>
		/// 親のクリッパの設定(キャッシュしない)
		/// </summary>
		/// <param name="c">クリッパー</param>
		public override void SetParentClipper(Clipper c)
		{
			clipper_parent=c;
		}

		/// <summary>
		/// Copies the current material on first use and reuses that copy afterwards. It returns
		/// null and leaves the material alone when the renderer is not prepared yet or has no
		/// material.
		/// </summary>
		public override Material CreateAlphaFadingMaterial ()
		{
			if(mr!=null)
			{
				if(mr.sharedMaterial!=null)
				{
					if(alpha_fade_material==null)
						alpha_fade_material =new Material (mr.sharedMaterial);

					alpha_fade_material.shader=Shader.Find ("DSCommon/UI/MaterialColor");
					alpha_fade_material.renderQueue=mr.sharedMaterial.renderQueue;
					alpha_fade_material.color = alpha_fading_color;
					alpha_fade_material.hideFlags=HideFlags.HideAndDontSave;
					mr.sharedMaterial=alpha_fade_material;
					return alpha_fade_material;
				}

			}
			return null;
		}

		/// <summary>
		/// If the renderer is not ready yet, alpha_fading still makes UpdateMesh apply the fade
		/// material later.
		/// </summary>
		public override void StartAlphaFading (Color start_color)
		{
			alpha_fading = true;
			alpha_fading_color = start_color;
			CreateAlphaFadingMaterial ();

		}

		/// <summary>
		/// Replaces the fade material with one from MatManager for the current shader, texture and
		/// queue; the fade copy is kept for reuse.
		/// </summary>
		public override void EndAlphaFading ()
		{
			alpha_fading = false;
			if(mr!=null)
			{
				if(shader!=null)
				{
					mr.sharedMaterial=MatManager.Find_n_Create(shader,texture,(int)render_queue+render_queue_offset);
				}
			}
		}

		/// <summary>
		/// Writes the color on whichever material is current and stores it, so a later rebuild of
		/// the fade material keeps it.
		/// </summary>
		public override void SetAlphaFading (Color c)
		{
			if(mr!=null)
			{
				if(mr.sharedMaterial!=null)
				{
					mr.sharedMaterial.color = c;
					alpha_fading_color = c;
				}
			}
		}

		public override void MoveRenderQueueOffset (int delta)
		{
			// Raising update_mesh makes UpdateMesh request a material with the new queue.
			render_queue_offset += delta;
			update_mesh=true;
		}

		/// <summary>
		/// Starts from the unclipped ranges each time, so narrowing never accumulates across calls.
		/// </summary>
		protected void ClipSprite()
		{
			if(clipper!=null)
			{
				///補正後の値を計算してセット
				v_begin_clipped=v_begin;
				v_end_clipped=v_end;
				uv_begin_clipped=uv_begin;
				uv_end_clipped=uv_end;

				ClipState cs=clipper.ClipRect (tr,ref v_begin_clipped,ref v_end_clipped,ref uv_begin_clipped,ref uv_end_clipped);

				//非表示なら、表示をオフ
				if(cs==ClipState.Invisible)
					{
						// Hides the renderer and returns without raising update_mesh.
						mr.enabled=false;
						last_clip_state=cs;
						return;
					}
				else
					mr.enabled=true;


				//変更がなければ何もしない
				if(cs==ClipState.InsertedAndChanged && last_clip_state==ClipState.InsertedAndChanged)
				{
					return;
				}

				if(cs==ClipState.Invisible &&last_clip_state==ClipState.Invisible)
				{
					return;
				}
				last_clip_state=cs;
				update_mesh=true;
			}
		}

		/// <summary>
		/// The flag is cleared before the null checks, so a missing shader or texture skips the
		/// rebuild until rebuild_sprite is set again.
		/// </summary>
		protected void MakeSprite()
		{
			rebuild_sprite=false;
			if(shader==null)
				return;
			if(texture==null)
				return;
			// Caching these values keeps CheckEditModeUpdate from reporting them as changed.
			last_shader=shader;	
			last_texture=texture;
			last_color=color;


			v_begin=new Vector2(0,1);
			v_end=new Vector2 (1,-1);
			// (x-0.5)*2 turns the 0..1 x range into -1..1.
			v_begin.x=(v_begin.x-0.5f)*2;
			v_end.x=(v_end.x-0.5f)*2;


			uv_begin=new Vector2 (0,0);
			uv_end=new Vector2 (1,1);

			//クリップ済みの座標
			v_begin_clipped=v_begin;
			v_end_clipped=v_end;
			uv_begin_clipped=uv_begin;
			uv_end_clipped=uv_end;
			
			// Reset to a fixed position the transform is unlikely to hold, so the next LateUpdate
			// with a clipper sees a move and clips against the new ranges.
			last_pos=new Vector2(-1.111f,-1.12313f);
			
			update_mesh=true;

		}


		public virtual void OnDestroy()
		{
			// Reads the filter again rather than relying on mf, which stays null if
			// PrepareComponents never ran.
			MeshFilter mf=GetComponent<MeshFilter>();
			// Destroys only a mesh flagged HideAndDontSave, as PrepareComponents creates, and
			// detaches it from the filter first.
			if(mf.sharedMesh!=null)
			if(mf.sharedMesh.hideFlags==HideFlags.HideAndDontSave)
			{
				Mesh m=mf.sharedMesh;
				mf.sharedMesh=null;
				Object.DestroyImmediate(m);
			}
			if(alpha_fade_material!=null)
				Object.DestroyImmediate(alpha_fade_material);
		}
		
		/// <summary>
		/// Default eases by the remaining distance; Fixed moves at a constant rate.
		/// </summary>
		public enum UpdateType
		{
			Default,
			Fixed
		}

	}
}
