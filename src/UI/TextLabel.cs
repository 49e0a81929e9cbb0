/*
 * Draws a text string, or a list of coloured text blocks, as a mesh with one quad per glyph taken
 * from a dynamic font. LateUpdate drives the work. When rebuild_letters is set, by a setter, by
 * Awake or by a font texture rebuild, MakeLetters lays the glyphs out into lines through
 * BuildTextBlock or BuildElipsedTextBlock, aligns them and stores a LetterMesh array. When the
 * transform has changed, ClipLetters cuts those letters against the clipper. UpdateMesh then
 * writes the vertex, UV, colour and triangle buffers, doubling every quad when outline is on. A
 * static revision counter, bumped by the font rebuild callback, makes each label rebuild because
 * the glyph UVs may have moved.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace TelteLor.UI
{
	/// <summary>
	/// Runs in edit mode as well, so LateUpdate builds and replaces the mesh in the editor too; the
	/// mesh-handling branches in UpdateMesh depend on Application.isPlaying.
	/// </summary>
	[RequireComponent (typeof(MeshFilter))]
	[RequireComponent (typeof(MeshRenderer))]
	[ExecuteInEditMode]
	public class TextLabel : RenderBase
	{	
		/// <summary>
		/// Per-language font overrides, used instead of MultiLangTable's usual font swap when
		/// dont_renew_font is set.
		/// </summary>
		[System.Serializable]
		public class DontRewnewOptionSet
		{
			public DontRewnewOption[] options;
			
			/// <summary>
			/// Filled from font in Awake, so each lookup starts from the inspector font rather than
			/// from a font already swapped for an earlier language.
			/// </summary>
			[HideInInspector]
			public Font org_font;
			
			/// <summary>
			/// The first option whose language_index matches wins; a null renew_font in that option
			/// falls back to MultiLangTable.RenewFont(org_font), and no match returns org_font
			/// unchanged. Example: one option {2, null} with lang 2 gives
			/// MultiLangTable.RenewFont(org_font), and lang 3 gives org_font.
			/// </summary>
			public Font RenewFont(int lang)
			{
				Font f = org_font;
				foreach( DontRewnewOption o in options ){
					if( o.language_index == lang ){
						f = (o.renew_font == null) ? MultiLangTable.RenewFont(org_font) : o.renew_font;
						break;
					}
				}
				return f;
			}
		}
		
		[System.Serializable]
		public class DontRewnewOption
		{
			public int				language_index;
			public Font				renew_font;
		}
		

		/// <summary>
		/// One laid-out glyph. pos/uv hold the unclipped layout from MakeLetters; the clipped_*
		/// copies are rewritten by clipping and are what UpdateMesh reads. index is the glyph's
		/// slot in the mesh buffers, and line_index selects its entry in line_size_list.
		/// </summary>
		public class LetterMesh
		{
			public int					char_value;
			public CharacterInfo		char_info;
			public int					index;
			public int					line_index;
			
			public Vector2		pos1;
			public Vector2		pos2;
			public Vector2		uv1;
			public Vector2		uv2;
			
			public Vector2		clipped_pos1;
			public Vector2		clipped_pos2;
			public Vector2		clipped_uv1;
			public Vector2		clipped_uv2;
			
			public Color32 		color;
			public Color32 		color_outline;
			
			public ClipState	clip_state;
		}
		
		public enum HAlign{
			Left, Center, Right,
		}

		public enum VAlign{
			Top, Center, Bottom,
		}

		/// <summary>
		/// Shared by all labels and incremented by FontTextureRebuildCallback; each label compares
		/// it with its own last_font_revision_id to know that its glyph UVs may be stale.
		/// </summary>
		protected static int	font_revision_id = 0;
		protected static int	font_revision_change_frame	= 0;
		
		public string			text			= "TextLabel";
		public Color32			color			= Color.white;
		public int				font_size		= 32;
		public HAlign			halign			= HAlign.Center;
		public VAlign			valign			= VAlign.Center;
		public Font				font;
		public QueueTag			render_queue	= QueueTag.Transparent;
		public Clipper			clipper;
		public Clipper			clipper_parent;
		public int				render_queue_offset = 0;
		public bool				outline			= true;
		/// <summary>
		/// Added after positions are divided by font_size, so the offset is in font-size units, not
		/// pixels.
		/// </summary>
		public Vector2			outline_offset	= new Vector2( 0.02f, -0.02f );
		public Color32			outline_color	= Color.black;
		/// <summary>
		/// Extra gap between lines as a fraction of font_size; the line step is font_size * (1 +
		/// value). CheckEditModeUpdate clamps negative values to 0.
		/// </summary>
		public float			additional_line_height	= 0f;
		public int				max_length		= -1;
		public bool				dont_renew_font = false;
		public DontRewnewOptionSet		dont_renew_option;

		public enum MultilineType
		{
			None,
			Dot,
			Length,
		};
		public MultilineType auto_multi_line = MultilineType.None;
		/// <summary>
		/// Wrap or ellipsis width in font pixels at font_size, summed from CharacterInfo.width. A
		/// value of 0 or less turns wrapping off in BuildTextBlock and turns ellipsis mode off in
		/// MakeLetters.
		/// </summary>
		public float	max_line_width = -1f;
		
		/// <summary>
		/// Bounding box of the letters in local units, with the origin included. These are passed
		/// by ref to the clipper tests.
		/// </summary>
		protected Vector2		total_begin		= Vector2.zero;
		protected Vector2		total_end		= Vector2.zero;
		
		/// <summary>
		/// With a clipper set, LateUpdate delays a pending rebuild until the label's position is
		/// inside the clipper, and tests at most once every 0.1 s.
		/// </summary>
		protected bool check_clipper_at_build_letter = false;
		public void SetCheckClipperAtBuildLetter( bool b ){ check_clipper_at_build_letter = b; }
		
		protected Transform		tr;
		protected MeshFilter	mf;
		protected MeshRenderer	mr;
		[HideInInspector]
		public bool				rebuild_letters;
		[HideInInspector]
		public bool				update_mesh;
		/// <summary>
		/// Starts as None; ClipLetters returns early while the state stays None, because the
		/// clipped values then still equal the layout.
		/// </summary>
		protected ClipState		last_clip_state	= ClipState.None;
		protected ClipState		last_clip_state_parent	= ClipState.None;
		
		protected LetterMesh[]	letters;

		/// <summary>
		/// A run of text drawn in one colour; MakeTextBlocks builds these from '^' colour markers.
		/// </summary>
		public class TextBlock
		{
			public TextBlock( Color c, string t ){
				color	= c;
				text	= t;
			}
			public TextBlock(){
				text	= string.Empty;
				color	= Color.white;
			}
			public Color32 color;
			public string text;
		}
		protected TextBlock[]	text_blocks;
		
		/// <summary>
		/// Starts at -1 while the static counter starts at 0, so the first LateUpdate always
		/// rebuilds.
		/// </summary>
		protected int			last_font_revision_id = -1;
		
		/// <summary>
		/// Snapshots of the inspector fields, compared by CheckEditModeUpdate to detect edits.
		/// </summary>
		protected string		last_string;
		protected Color			last_color;
		protected int			last_font_size;
		protected HAlign		last_halign;
		protected VAlign		last_valign;
		protected QueueTag		last_render_queue;
		protected int			last_render_queue_offset;
		protected bool			last_outline;
		protected Vector2		last_outline_offset;
		protected Color			last_outline_color;
		protected float			last_addtional_line_height;
		
		/// <summary>
		/// Width of the widest line in font pixels from the last MakeLetters; SetText and
		/// SetTextBlocks reset it to 0 until the next rebuild.
		/// </summary>
		protected float			max_character_line_size;
		
		/// <summary>
		/// One width in font pixels per laid-out line; a letter's line_index is its position in
		/// this list.
		/// </summary>
		protected List<float>	line_size_list = new List<float>(); 

		protected ClipStateCache	clip_state_cache;
	
		/// <summary>
		/// Finds the font shader if this instance has none yet, requests a first layout and records
		/// the inspector font as the base for per-language overrides.
		/// </summary>
		public virtual void Awake()
		{
			if( default_font_shader == null ){
				default_font_shader = Shader.Find( "DraleZa/UI/Font" );
			}
			rebuild_letters = true;
			
			if( dont_renew_option != null ){
				dont_renew_option.org_font = font;
			}
		}
		
		public override void SetClipStateCache( ClipStateCache clip_state_cache ){
			this.clip_state_cache = clip_state_cache;
		}
		
		public static int GetFontRevisinID(){ return font_revision_id; }

		public Vector3 GetTotalEnd()			{ return total_end; }
		public Vector3 GetTotalBegin()			{ return total_begin; }
		
		public Vector3		v_forward	= Vector3.forward;
		public Vector3		v_zero		= Vector3.zero;
		
		public Vector3 GetTotalBegin_World()	{ if( tr == null ) return Vector3.zero; return tr.TransformPoint( total_begin ); }
		public Vector3 GetTotalEnd_World()		{ if( tr == null ) return Vector3.zero; if( tr == null ) return Vector3.zero; return tr.TransformPoint( total_end ); }
		
		public ClipState	GetClipState(){ return last_clip_state; }
			
		public virtual void	Start()
		{
		}
		
		private void Update()
		{
		}
	
		/// <summary>
		/// In edit mode, copies each changed inspector field into its snapshot and requests a
		/// rebuild. In play mode only a font revision change counts. mr must already be cached.
		/// </summary>
		private void CheckEditModeUpdate()
		{
			if( ! Application.isPlaying ){
				if( last_string != text )
				{
					last_string	= text;
					rebuild_letters = true;
				}
				if( last_color != color )
				{
					last_color	= color;
					rebuild_letters = true;
				}
				if( last_font_size != font_size )
				{
					last_font_size	= font_size;
					rebuild_letters = true;
				}
				if( last_halign != halign )
				{
					last_halign	= halign;
					rebuild_letters = true;
				}
				if( last_valign != valign )
				{
					last_valign	= valign;
					rebuild_letters = true;
				}
				if( last_render_queue != render_queue )
				{
					last_render_queue	= render_queue;
					rebuild_letters = true;
				}
				
				if( last_render_queue_offset != render_queue_offset )
				{
					last_render_queue_offset	= render_queue_offset;
					rebuild_letters = true;
				}
				
				if( last_outline != outline )
				{
					last_outline	= outline;
					rebuild_letters = true;
				}
				if( last_outline_offset != outline_offset )
				{
					last_outline_offset	= outline_offset;
					rebuild_letters = true;
				}
				if( last_outline_color != outline_color )
				{
					last_outline_color	= outline_color;
					rebuild_letters = true;
				}
				if( last_addtional_line_height != additional_line_height )
				{
					if( additional_line_height < 0f ) {
						additional_line_height = 0f;
					}
					last_addtional_line_height = additional_line_height;
					rebuild_letters = true;
				}
				// Hides the renderer until the rebuild, since the old UVs may point at a rebuilt
				// atlas.
				if( last_font_revision_id != font_revision_id ){
					mr.enabled = false;
					rebuild_letters = true;
				}
			} else {
				if( last_font_revision_id != font_revision_id  ){
					mr.enabled = false;
					rebuild_letters = true;
				}		
			}
		}
		
		/// <summary>
		/// Per-frame order: cache components, check the font revision, rebuild if needed, reclip if
		/// the transform changed, then upload. MakeLetters sets tr.hasChanged, so a rebuild is
		/// clipped in the same frame, and clipping may set update_mesh for the upload that follows.
		/// </summary>
		void LateUpdate()
		{
			if( tr == null ){
				CacheComponents();
			}
			
			if( last_font_revision_id != font_revision_id ){
				rebuild_letters = true;
				mr.enabled = false;
			}
			
			if( rebuild_letters ){
				if( check_clipper_at_build_letter ){
					if( clipper != null ){
						// A check time of 0 means no test has run yet; setting it to now makes the
						// first test run at once.
						if( check_clipper_time == 0f ){
							check_clipper_time = Time.time;
						}

						// Example: a test at Time 5.00 schedules the next one for 5.10. Frames
						// before then, and frames where the position is outside, return here and
						// skip the clipping and mesh steps too.
						if( Time.time >= check_clipper_time ){
							check_clipper_time = Time.time + 0.1f;
							if( ! clipper.IsPositionInside( tr.position ) ){
								return;
							}
						} else {
							return;
						}
					}
				}
				MakeLetters();
			}
			if( tr.hasChanged ){
				// ReferenceEquals compares the C# references and does not use Unity's overloaded
				// equality for Objects.
				if( !ReferenceEquals( clipper, null ) || !ReferenceEquals( clipper_parent, null ) ){
					ClipLetters();
				}
				// Cleared so clipping runs again only after the next move or rebuild.
				tr.hasChanged	= false;
			}
			
			if( update_mesh ){
				UpdateMesh();
			}
		}
		
		/// <summary>
		/// Picks the font for the current language. The option-set path needs dont_renew_option to
		/// be non-null.
		/// </summary>
		private void RenewFont()
		{
			if( dont_renew_font ){
				font = dont_renew_option.RenewFont( (int)MultiLangTable.instance.cur_language );
			} else {
				font	= MultiLangTable.RenewFont( font );
			}
		}
		
		/// <summary>
		/// Returns the next line of text starting at process_offset and moves process_offset past
		/// it; the last piece sets it to -1, which ends a caller's loop. Example with 10-pixel
		/// glyphs and limit 35: "ab cd" gives "ab" (offset 3), then "cd" (offset -1).
		/// </summary>
		public string BuildLineString( ref int process_offset, string text )
		{
			
			// Underscores are measured as spaces, but only a real ' ' is a break point here, so
			// '_' acts as a non-breaking space.
			string		sample_chars	= text.Replace("_", " " );
			
			FontManager.FontData	font_data	= FontManager.GetFontData( font );
			font_data.AppendChars( font_size, sample_chars );
			font_data.BuildTexture( font_size );
			
			float	limit_line_size		= max_line_width;
			float	remain_line_size	= 0f;
			int		last_separator_index	= -1;
			CharacterInfo	ci;
			for( int i = process_offset ; i < text.Length ; i++ ){
				char	src_c	= text[i];
				char	c		= src_c;
				if( c == '_' ){
					c = ' ';
				}
				if( src_c == '\n' ){
					string out_s = text.Substring( process_offset, i - process_offset );
					process_offset = i + 1;
					return out_s;
				}
				
				// Characters the font cannot supply are skipped and add no width.
				if( ! font.GetCharacterInfo(c, out ci, font_size ) ){
					continue;
				}
				
				// The space's own width counts toward the limit, but the space is dropped when the
				// line breaks there.
				if( src_c == ' ' ){
					remain_line_size	+= ci.width;
					if( limit_line_size - remain_line_size <= 0f ){
						string out_s;
						if( last_separator_index == -1 ){
							out_s = text.Substring( process_offset, i - process_offset );
							process_offset = i + 1;
						} else {
							out_s = text.Substring( process_offset, last_separator_index - process_offset );
							process_offset = last_separator_index + 1;
						}
						return out_s;
					}
					last_separator_index = i;

					continue;
				}
				
				remain_line_size	+= ci.width;
				if( limit_line_size - remain_line_size <= 0f ){
					string out_s;
					// With no space seen the word is cut before the current character. If that
					// character is the first on the line it is taken anyway, so each call consumes
					// at least one character.
					if( last_separator_index == -1 ){
						if( i == process_offset )
							i++;
						out_s = text.Substring( process_offset, i - process_offset );
						process_offset = i;
					} else {
						out_s = text.Substring( process_offset, last_separator_index - process_offset );
						process_offset = last_separator_index + 1;
					}
					return out_s;
				}
			}
			{
				string out_s = text.Substring( process_offset );
				process_offset = -1;
				return out_s;
			}
		}
		
		/// <summary>
		/// Colour table indexed by the character after '^' minus '0' in MakeTextBlocks. Characters
		/// after '9' in code order, such as ':' for 10, reach the later entries.
		/// </summary>
		static public Color[]	palettes = new Color[] {
			Color.white,
			new Color( 0x9e/255.0f, 0x95/255.0f, 0x95/255.0f ),
			new Color( 0x47/255.0f, 0x63/255.0f, 0xbe/255.0f ),
			new Color( 0xff/255.0f, 0x00/255.0f, 0x00/255.0f ),
			new Color( 0.3f, 0f, 0f ),
			new Color( 0x3d/255.0f, 0x54/255.0f, 0xa0/255.0f ),
			new Color( 0xff/255.0f, 0xff/255.0f, 0x00/255.0f ),
			new Color( 0x00/255.0f, 0xff/255.0f, 0x00/255.0f ),
			new Color( 0x00/255.0f, 0x00/255.0f, 0xff/255.0f ),
			new Color( 0xff/255.0f, 0x00/255.0f, 0xff/255.0f ),
			new Color( 0x36/255.0f, 0xfb/255.0f, 0xfe/255.0f ),
			new Color( 0xfc/255.0f, 0xfc/255.0f, 0x49/255.0f ),
			new Color( 0x63/255.0f, 0x6c/255.0f, 0x95/255.0f ),
			new Color( 0x55/255.0f, 0x3c/255.0f, 0x3f/255.0f ),
			new Color( 0.6f, 0.13f, 0.79f ),
			new Color( 0x88/255.0f, 0xc3/255.0f, 0x1b/255.0f ),
			new Color( 0.11f, 0.92f, 0.97f ),
			new Color( 0xff/255.0f, 0xff/255.0f, 0x00/255.0f ),
			new Color( 0.54f, 0.44f, 0.27f ),
			new Color( 0xff/255.0f, 0x80/255.0f, 0x00/255.0f ),
			new Color( 0xbf/255.0f, 0x94/255.0f, 0x65/255.0f ),
			new Color( 0x38/255.0f, 0x3f/255.0f, 0x3b/255.0f ),
			new Color( 0x4c/255.0f, 0xa1/255.0f, 0x00/255.0f ),
			new Color( 0xb0/255.0f, 0xab/255.0f, 0xab/255.0f ),
			new Color( 0x56/255.0f, 0x3f/255.0f, 0x3b/255.0f ),
			new Color( 0x82/255.0f, 0xd1/255.0f, 0x0a/255.0f ),
			new Color( 0xdf/255.0f, 0x9d/255.0f, 0x00/255.0f ),
		};
		
		/// <summary>
		/// Lays all blocks out on one line. When the next glyph would pass the limit, that glyph is
		/// dropped and "..." glyphs are appended, with no width check for the dots; the line width
		/// is recorded and false is returned. Otherwise it returns true, and the caller closes the
		/// line with remain_line_size.
		/// </summary>
		private static bool BuildElipsedTextBlock(
				Font 					font, int fontsize, float limit_line_size, TextBlock[] blks, 
				Color					outline_clr, 
				ref int					acc_character_index,
				ref float				remain_line_size,
				ref List<LetterMesh>	letter_list,
				ref List<float>			lst_lines
			)
		{
			CharacterInfo	ci;
			int				block_line_index	= 0;
			
			foreach( TextBlock block in blks ){
				string	sample_chars	= block.text.Replace("_", " " );
				
				FontManager.FontData	font_data	= FontManager.GetFontData( font );
				font_data.AppendChars( fontsize, sample_chars );
				font_data.BuildTexture( fontsize );

				for (int i = 0; i < block.text.Length; i++) {
					LetterMesh		lm = null;
					char src_char = block.text[i];
					char	c = src_char;
					if( c == '_' ){
						c = ' ';
					}
					if( font.GetCharacterInfo(c, out ci, fontsize) ){
						lm = new LetterMesh();
						lm.char_value	= src_char;
						lm.char_info	= ci;
						lm.index		= acc_character_index;
						lm.line_index	= block_line_index;
						lm.color		= block.color;
						lm.color_outline= outline_clr;
						acc_character_index++;
					} else {
						continue;
					}


					// Example: limit 50 and width 45 so far; a 10-pixel glyph gives 55 > 50, so
					// this glyph is replaced by the dots.
					if( remain_line_size + ci.width > limit_line_size ){
						string append_str = "...";
						
						font_data.AppendChars( fontsize, append_str );
						font_data.BuildTexture( fontsize );

						// The dropped glyph already took an index. Stepping back keeps indices
						// dense from 0, which UpdateMesh needs because it places quads by index in
						// buffers sized by the letter count.
						acc_character_index--;
						for( int j = 0 ; j < append_str.Length ; j++ ){
							char dot = append_str[j];
						
							if( font.GetCharacterInfo(dot, out ci, fontsize) ){
								lm = new LetterMesh();
								lm.char_value = src_char;
								lm.char_info = ci;
								lm.index = acc_character_index;
								lm.line_index	= block_line_index;
								lm.color		= block.color;
								lm.color_outline= outline_clr;
								
								letter_list.Add( lm );
								
								remain_line_size += ci.width;
								acc_character_index++;
							}
						}
						
						lst_lines.Add( remain_line_size );
						remain_line_size = 0f;
						
						return false;

					} else {
						letter_list.Add( lm );
						remain_line_size += ci.width;
					}
				}
			}
			return true;
		}
		
		/// <summary>
		/// Pool of letter lists shared by the static layout helpers. Each list taken from it is
		/// cleared again after Pop, so it starts empty whatever the pool does.
		/// </summary>
		private static ObjCache<List<LetterMesh>>	letter_mesh_cache = new ObjCache<List<LetterMesh>>( 
			delegate( List<LetterMesh> l ) { l.Clear(); }, null );
		
		/// <summary>
		/// Word-wrapping layout for one run of text. Glyphs go to letter_list, and finished line
		/// widths go to lst_lines. remain_line_size carries the open line's width across calls, so
		/// the next block continues the same line. The current word waits in temp_letter_list, with
		/// width remain_temp_line_size, until a space, newline or the end decides its line.
		/// </summary>
		private static void BuildTextBlock(
				Font 					font, int fontsize, float limit_line_size, string text, 
				Color					color, Color outline_clr, 
				ref int					acc_character_index,
				ref float				remain_line_size,
				ref List<LetterMesh>	letter_list,
				ref List<float>			lst_lines
			)
		{
			string		sample_chars	= text.Replace("_", " " );

			FontManager.FontData	font_data	= FontManager.GetFontData( font );
			font_data.AppendChars( fontsize, sample_chars );
			font_data.BuildTexture( fontsize );
			
			
			List<LetterMesh>	temp_letter_list	= letter_mesh_cache.Pop();
			temp_letter_list.Clear();

			float		remain_temp_line_size	= 0f;

			// Line numbering continues from the lines already closed, which keeps line_index equal
			// to a position in lst_lines.
			int		line_index	= lst_lines.Count;
			
			CharacterInfo	ci;
			int		last_separator_index	= -1;
			
			for( int i = 0 ; i < text.Length ; i++ ){
				char	c	= text[i];
				// A newline places the pending word, moving it down if it does not fit, then
				// closes the line. The '\n' itself gets no glyph.
				if( c == '\n' ){
					// apply chars
					if( temp_letter_list.Count > 0 ){
						if( remain_line_size + remain_temp_line_size > limit_line_size ){
							lst_lines.Add( remain_line_size );
							line_index++;
							foreach( LetterMesh lm1 in temp_letter_list ){
								lm1.line_index = line_index;
							}
							letter_list.AddRange( temp_letter_list );
							remain_line_size = remain_temp_line_size;
							temp_letter_list.Clear();
							remain_temp_line_size = 0f;

						} else {
							remain_line_size += remain_temp_line_size;
							letter_list.AddRange( temp_letter_list );
							temp_letter_list.Clear();
							remain_temp_line_size = 0f;
						}
					}
					// next line
					
					lst_lines.Add( remain_line_size );
					line_index++;
					remain_line_size = 0f;
					last_separator_index = -1;
					
					continue;
				}
				
				LetterMesh		lm = null;
				char src_char	= c;
				if( c == '_' ){
					c = ' ';
				}
				if( font.GetCharacterInfo(c, out ci, fontsize) ){
					lm = new LetterMesh();
					lm.char_value	= src_char;
					lm.char_info	= ci;
					lm.index		= acc_character_index;
					lm.line_index	= line_index;
					lm.color		= color;
					lm.color_outline= outline_clr;
					acc_character_index++;
				} else {
					continue;
				}
				
				// A limit of 0 or less appends every glyph to the open line without wrapping.
				if( limit_line_size > 0f ){
					// Spaces, including underscores turned into spaces above, end a word, and the
					// space stays with the word. Example with 10-pixel glyphs and limit 45: "ab cd
					// x" gives lines of 30 ("ab ") and 40 ("cd x"), since 30 + 30 > 45 at the
					// second space.
					if( c == ' ' ){
						temp_letter_list.Add( lm );
						remain_temp_line_size	+= ci.width;
						last_separator_index	= i;
						if( remain_line_size + remain_temp_line_size > limit_line_size ) {
							lst_lines.Add( remain_line_size );
							line_index++;
							remain_line_size		= 0f;
							foreach( LetterMesh lm1 in temp_letter_list ){
								lm1.line_index = line_index;
							}
							
							letter_list.AddRange( temp_letter_list );
							temp_letter_list.Clear();
							
							remain_line_size	= remain_temp_line_size;
							remain_temp_line_size = 0f;

						} else {
							remain_line_size	+= remain_temp_line_size;
							letter_list.AddRange( temp_letter_list );
							temp_letter_list.Clear();
							remain_temp_line_size = 0f;
						}
						continue;
					}
					
					// Only the pending word is compared, so a word is split here only when it
					// alone exceeds the limit. Example with limit 25 and "abcd": "ab" becomes a
					// line of 20, and "cd" starts the next line.
					if( remain_temp_line_size + ci.width > limit_line_size ){
						if( last_separator_index > 0 || remain_line_size > 0f ){
							lst_lines.Add( remain_line_size );
							line_index++;
							foreach( LetterMesh lm1 in temp_letter_list ){
								lm1.line_index = line_index;
							}
							remain_line_size = 0f;
							last_separator_index = -1;
						}
						letter_list.AddRange( temp_letter_list );
						temp_letter_list.Clear();
						
						lst_lines.Add( remain_temp_line_size ); 
						line_index++;
						lm.line_index = line_index;
						temp_letter_list.Add( lm );
						remain_line_size		= 0f;
						remain_temp_line_size	= ci.width;
						
						continue;
					} else {
						remain_temp_line_size += ci.width;
						temp_letter_list.Add( lm );
					}

				} else {
					letter_list.Add( lm );
					remain_line_size += ci.width;
				}
			}
			
			// Places the last pending word but leaves its line open. MakeLetters adds the final
			// width after all blocks.
			if( temp_letter_list.Count > 0 ){
				if( remain_line_size + remain_temp_line_size > limit_line_size ){
					lst_lines.Add( remain_line_size );
					line_index++;
					foreach( LetterMesh lm in temp_letter_list ){
						lm.line_index = line_index;
					}
					letter_list.AddRange( temp_letter_list );
					temp_letter_list.Clear();
					remain_line_size = remain_temp_line_size;
					remain_temp_line_size = 0f;
					
				} else {
					remain_line_size += remain_temp_line_size;
					letter_list.AddRange( temp_letter_list );
					temp_letter_list.Clear();
					remain_temp_line_size = 0f;
				}
			}
			
			letter_mesh_cache.Push( temp_letter_list );
		}
		
		/// <summary>
		/// Set in Awake and returned by GetShader.
		/// </summary>
		private Shader default_font_shader;
		
		/// <summary>
		/// Rebuilds the layout. It clears the rebuild request, clamps font_size to 8..128, swaps
		/// the font for the current language while playing, makes sure the glyphs are in the atlas,
		/// and lays out the lines. It then aligns each line horizontally, stacks the lines, scales
		/// to font-size units, aligns the block vertically, publishes letters and requests a mesh
		/// upload.
		/// </summary>
		public virtual void MakeLetters(){
			rebuild_letters = false;
			last_font_revision_id = font_revision_id;
			// Makes LateUpdate reclip the new letters in the same frame.
			tr.hasChanged = true;
			
			// The flag and revision are already recorded, so a missing font or text leaves the
			// previous letters in place without retrying each frame.
			if( text == null && text_blocks == null ) return;
			if( font == null ) return;
			
			if( font_size < 8 ) font_size = 8;
			if( font_size > 128 ) font_size = 128;
			
			string			source_string	= text;
			TextBlock[]		source_blocks	= text_blocks;
			
			if( Application.isPlaying ){
				RenewFont();
			}
			
			List<LetterMesh>	process_letters	= letter_mesh_cache.Pop();
			process_letters.Clear();
			
			line_size_list.Clear();
			
			Vector2	ext_size = new Vector2( 0f, 1f );
			
			FontManager.FontData	font_data	= FontManager.GetFontData( font );
			// The reference glyph is added, and the texture rebuilt, only when AppendChars reports
			// true.
			if( font_data.AppendChars( font_size, source_string ) ){
				font_data.AppendChars( font_size, "하" );
				font_data.BuildTexture( font_size );
			}
			
			CharacterInfo ci;
			// The reference glyph's vertical extent is used after layout to give the bounds a full
			// glyph height.
			font.GetCharacterInfo('하', out ci, font_size);
			
			int acc_character_idnex = 0;
			float	remain_line_size	= 0f;
			
			if( source_blocks != null ){
				if( reserve_set_text_ellipsis && max_line_width > 0f ){
					BuildElipsedTextBlock( font, font_size, 
							max_line_width, source_blocks, 
							outline_color, 
							ref acc_character_idnex, ref remain_line_size, 
							ref process_letters, ref line_size_list );
				} else {
					foreach( TextBlock block in source_blocks ){
						BuildTextBlock( font, font_size, 
								max_line_width, block.text, 
								block.color, outline_color, 
								ref acc_character_idnex, ref remain_line_size, 
								ref process_letters, ref line_size_list );
					}
				}
			} else {
				if( reserve_set_text_ellipsis && max_line_width > 0f ){
					BuildElipsedTextBlock( font, font_size, 
							max_line_width, new TextBlock[] { new TextBlock(color, source_string ) },
							outline_color, 
							ref acc_character_idnex, ref remain_line_size, 
							ref process_letters, ref line_size_list );
				} else {
					BuildTextBlock( font, font_size, 
							max_line_width, source_string, 
							color, outline_color, 
							ref acc_character_idnex, ref remain_line_size, 
							ref process_letters, ref line_size_list );
				}
			}
			// Closes the last open line, so line_size_list.Count equals the number of lines.
			line_size_list.Add( remain_line_size );

			max_character_line_size = 0f;
			foreach( float ll in line_size_list ){
				if( max_character_line_size < ll ){
					max_character_line_size = ll;
				}
			}
			
			ext_size.y = line_size_list.Count * additional_line_height;
			ext_size.x = max_character_line_size;
			
			Vector2	pos = new Vector2();
			pos = Vector2.zero;

			// set pos xy
			total_begin = new Vector2( pos.x / font_size, pos.y / font_size );
			total_end	= new Vector2( pos.x / font_size, pos.y / font_size );
			
			int	last_line_index	= -1;
			foreach( LetterMesh lm in process_letters ){
				// The start x is worked out once per line from that line's width. Example: a
				// 120-pixel line starts at -120 for Right, at -60 for Center (so it spans -60..60)
				// and at 0 for Left.
				if( last_line_index != lm.line_index ){
					if( lm.line_index < line_size_list.Count ){
						remain_line_size = line_size_list[ lm.line_index ];
					} else {
						Debug.LogWarning( string.Format( "invalid line index : {0} / {1}", lm.line_index, line_size_list.Count ) );
					}
					
					switch( halign ){
					case HAlign.Right:
						pos.x = -remain_line_size;
						break;
					case HAlign.Center:
						pos.x = remain_line_size * -0.5f;
						break;
					case HAlign.Left:
						pos.x = 0f;
						break;
					}
					last_line_index = lm.line_index;
				}
				lm.pos1		= new Vector2( pos.x + lm.char_info.vert.xMin, pos.y + lm.char_info.vert.yMin );
				lm.pos2		= new Vector2( pos.x + lm.char_info.vert.xMax, pos.y + lm.char_info.vert.yMax );
				
				lm.uv1		= new Vector2( lm.char_info.uv.xMin, lm.char_info.uv.yMin );
				lm.uv2		= new Vector2( lm.char_info.uv.xMax, lm.char_info.uv.yMax );
				
				pos.x		+= lm.char_info.width;
				lm.pos1.y	+= -lm.line_index * font_size * (1f + additional_line_height);
				lm.pos2.y	+= -lm.line_index * font_size * (1f + additional_line_height);
				
				// Dividing by font_size puts glyphs in font-size units, so the drawn size stays
				// roughly the same when font_size changes and only the raster resolution changes.
				lm.pos1.x	/= font_size;
				lm.pos1.y	/= font_size;
				lm.pos2.x	/= font_size;
				lm.pos2.y	/= font_size;
				
				// The bounds start at the origin, so the box always contains the pivot.
				total_begin.x = Mathf.Min( total_begin.x, lm.pos1.x );
				total_end.x	  = Mathf.Max( total_end.x, lm.pos2.x );

				total_begin.y = Mathf.Min( total_begin.y, lm.pos2.y );
				total_end.y	  = Mathf.Max( total_end.y, lm.pos1.y );

				
				// Each rebuild resets the clipped copies to the full glyph; ClipLetters rewrites
				// them.
				lm.clipped_pos1		= new Vector2( lm.pos1.x, lm.pos1.y );
				lm.clipped_pos2		= new Vector2( lm.pos2.x, lm.pos2.y );
				
				lm.clipped_uv1		= new Vector2( lm.uv1.x, lm.uv1.y );
				lm.clipped_uv2		= new Vector2( lm.uv2.x, lm.uv2.y );
			}
			
			// [2014/10/25 add]
			total_begin.y = Mathf.Min( total_begin.y, ci.vert.yMax / font_size );
			// The reference glyph's extent widens the vertical bounds, so the box is at least one
			// glyph tall even for low glyphs or empty text.
			total_end.y   = Mathf.Max( total_end.y, ci.vert.yMin / font_size );
			
			// Moves the chosen edge to y = 0. Example: bounds -1.5..0.2 with Center shift by 0.65
			// to -0.85..0.85.
			switch( valign ){
			case VAlign.Top:
				pos.y = -total_end.y;
				break;
			case VAlign.Bottom:
				pos.y = -total_begin.y;
				break;
			case VAlign.Center:
				pos.y = -(total_end.y+total_begin.y) / 2.0f;
				break;
			}
			if( pos.y != 0f ){
				foreach( LetterMesh lm in process_letters ){
					lm.pos1.y		+= pos.y;
					lm.pos2.y		+= pos.y;
					
					lm.clipped_pos1.y	+= pos.y;
					lm.clipped_pos2.y	+= pos.y;
				}
				total_begin.y		+= pos.y;
				total_end.y			+= pos.y;
			}
			
			// Copied to an array so the pooled list can go back to the pool.
			letters		= process_letters.ToArray();
			letter_mesh_cache.Push( process_letters );
			
			update_mesh	= true;
			// The font holds this one static callback, which bumps the shared revision whenever
			// the atlas is rebuilt.
			font.textureRebuildCallback = FontTextureRebuildCallback;
		}

		/// <summary>
		/// Once set, every later MakeLetters with a positive max_line_width uses the single-line
		/// ellipsis layout.
		/// </summary>
		private bool reserve_set_text_ellipsis			= false;
		
		public void Reserve_SetTextEllipsis()
		{
			reserve_set_text_ellipsis	= true;
		}
		
		/// <summary>
		/// Turns on ellipsis mode and rebuilds at once. With no blocks, SetTextBlocks(null) makes
		/// the layout use text.
		/// </summary>
		public void SetTextEllipsis()
		{
			reserve_set_text_ellipsis	= true;
			SetTextBlocks( text_blocks );
			MakeLetters();
		}
		
		/// <summary>
		/// Widest line width in font pixels, worked out from the current line list; 0 before any
		/// layout.
		/// </summary>
		public float GetCurLineWidth()
		{
			if( line_size_list.Count > 0 ){
				float	max = 0f;
				foreach( float f in line_size_list ){
					if( max < f )
						max = f;
				}
				return	max;
			}
			return 0f;
		}
		
		Color	alpha_fading_color	= Color.white;
		
		/// <summary>
		/// Writes 4 vertices and 6 triangle indices per letter. With outline on there are two
		/// passes: pass 0 writes offset quads in the outline colour into the first half of the
		/// buffers, and pass 1 writes the glyphs into the second half. It then uploads to the mesh
		/// and refreshes the material. An empty result hides the renderer.
		/// </summary>
		public virtual void UpdateMesh(){
			update_mesh	= false;

			int			operate_count   = 1;
			Vector3[]	temp_vertices;
			Vector3[]	temp_normals;
			Vector2[]	temp_uvs;
			Color32[]	temp_colors;
			int[]		temp_triangles;
			
			if( outline ){
				temp_vertices	= new Vector3[ letters.Length * 4 * 2 ];
				temp_normals	= new Vector3[ letters.Length * 4 * 2 ];
				temp_uvs		= new Vector2[ letters.Length * 4 * 2 ];
				temp_colors		= new Color32[ letters.Length * 4 * 2 ];
				temp_triangles	= new int[ letters.Length * 6 * 2 ];
				operate_count	= 2;
			} else {
				temp_vertices	= new Vector3[ letters.Length * 4 ];
				temp_normals	= new Vector3[ letters.Length * 4 ];
				temp_uvs		= new Vector2[ letters.Length * 4 ];
				temp_colors		= new Color32[ letters.Length * 4 ];
				temp_triangles	= new int[ letters.Length * 6 ];
				operate_count	= 1;
			}
			
			for( int i = 0 ; i < operate_count ; i++ ){
				foreach( LetterMesh lm in letters )
				{
					// Example: with 10 letters, letter 3 in pass 1 uses vertex slot (3 + 10) * 4 =
					// 52 and triangle slot 78.
					int ind	= (lm.index + i * letters.Length) * 4;
					int triangle_ind	= (lm.index + i * letters.Length) * 6;
					
					// Corner order is 0 = (x1,y1), 1 = (x2,y1), 2 = (x1,y2), 3 = (x2,y2), matched
					// by the triangles (0,1,2) and (1,3,2) below.
					temp_vertices[ind] = new Vector3( lm.clipped_pos1.x, lm.clipped_pos1.y );
					temp_vertices[ind+1] = new Vector3( lm.clipped_pos2.x, lm.clipped_pos1.y );
					temp_vertices[ind+2] = new Vector3( lm.clipped_pos1.x, lm.clipped_pos2.y );
					temp_vertices[ind+3] = new Vector3( lm.clipped_pos2.x, lm.clipped_pos2.y );
					
					temp_normals[ind] = v_forward;
					temp_normals[ind+1] = v_forward;
					temp_normals[ind+2] = v_forward;
					temp_normals[ind+3] = v_forward;
					
					if( outline && i == 0 ){
						temp_vertices[ind].x += outline_offset.x;
						temp_vertices[ind].y += outline_offset.y;
						temp_vertices[ind+1].x += outline_offset.x;
						temp_vertices[ind+1].y += outline_offset.y;
						temp_vertices[ind+2].x += outline_offset.x;
						temp_vertices[ind+2].y += outline_offset.y;
						temp_vertices[ind+3].x += outline_offset.x;
						temp_vertices[ind+3].y += outline_offset.y;
					}
					
					// Invisible letters keep their quad but get zero UVs and a transparent colour,
					// so the buffer layout stays fixed.
					if( lm.clip_state == ClipState.Invisible ){
						temp_uvs[ind]		= v_zero;
						temp_uvs[ind+1]		= v_zero;
						temp_uvs[ind+2]		= v_zero;
						temp_uvs[ind+3]		= v_zero;
						
						temp_colors[ind]	= _invisibleColor;
						temp_colors[ind+1]	= _invisibleColor;
						temp_colors[ind+2]	= _invisibleColor;
						temp_colors[ind+3]	= _invisibleColor;
					} else {
						// Flipped glyphs are stored rotated in the font atlas, so the UV corners
						// are assigned in rotated order.
						if( lm.char_info.flipped ){
							temp_uvs[ind] = new Vector2( lm.clipped_uv2.x, lm.clipped_uv1.y );
							temp_uvs[ind+1] = new Vector2( lm.clipped_uv2.x, lm.clipped_uv2.y );
							temp_uvs[ind+2] = new Vector2( lm.clipped_uv1.x, lm.clipped_uv1.y );
							temp_uvs[ind+3] = new Vector2( lm.clipped_uv1.x, lm.clipped_uv2.y );
						} else {
							temp_uvs[ind] = new Vector2( lm.clipped_uv1.x, lm.clipped_uv2.y );
							temp_uvs[ind+1] = new Vector2( lm.clipped_uv2.x, lm.clipped_uv2.y );
							temp_uvs[ind+2] = new Vector2( lm.clipped_uv1.x, lm.clipped_uv1.y );
							temp_uvs[ind+3] = new Vector2( lm.clipped_uv2.x, lm.clipped_uv1.y );
						}
						
						if( outline && i == 0 ) {
							temp_colors[ind]	= lm.color_outline;
							temp_colors[ind+1]	= lm.color_outline;
							temp_colors[ind+2]	= lm.color_outline;
							temp_colors[ind+3]	= lm.color_outline;
						} else {
							temp_colors[ind]	= lm.color;
							temp_colors[ind+1]	= lm.color;
							temp_colors[ind+2]	= lm.color;
							temp_colors[ind+3]	= lm.color;
						}
					}
					
					temp_triangles[ triangle_ind ]		= ind;
					temp_triangles[ triangle_ind + 1 ]	= ind + 1;
					temp_triangles[ triangle_ind + 2 ]	= ind + 2;
					temp_triangles[ triangle_ind + 3 ]	= ind + 1;
					temp_triangles[ triangle_ind + 4 ]	= ind + 3;
					temp_triangles[ triangle_ind + 5 ]	= ind + 2;
				}
			}
			
			Mesh mesh;
			// Play mode reuses the renderer's own mesh instance. In edit mode a fresh mesh goes to
			// sharedMesh each time, after the previous generated one is destroyed.
			if( Application.isPlaying ){
				if( mf.mesh == null ){
					mesh = new Mesh();
					mf.mesh	= mesh;
				} else {
					mesh = mf.mesh;
				}
			} else {
				if( mf.sharedMesh != null ){
					if( mf.sharedMesh.hideFlags == HideFlags.HideAndDontSave ){
						DestroyImmediate( mf.sharedMesh );
						mf.sharedMesh = null;
					}
				}
				mesh = new Mesh();
				mf.sharedMesh	= mesh;
			}
			
			if( temp_vertices.Length > 0 ){
				mesh.Clear(true);
				mesh.vertices	= temp_vertices;
				mesh.normals	= temp_normals;
				mesh.uv			= temp_uvs;
				
				mesh.colors32	= temp_colors;
				mesh.triangles	= temp_triangles;
				
				// Generated meshes are not saved with the scene, which is why they are destroyed
				// explicitly in this method's edit branch and in OnDestroy.
				mesh.hideFlags	= HideFlags.HideAndDontSave;
				
				// The material is keyed by shader, font atlas texture and render queue.
				MatManager.RenewMaterial( mr, GetShader(), font.material.mainTexture, (int)render_queue + render_queue_offset );
				mr.enabled = true;
				
				// Fading is applied again because RenewMaterial has just set the renderer's
				// material.
				if( alpha_fading ){
					CreateAlphaFadingMaterial();
				}
				
				RenderBase.MarkGarbageCollect();
			} else {
				// No vertices while text is present requests another layout on the next
				// LateUpdate.
				if( text.Length > 0 || text_blocks != null ){
					rebuild_letters = true;
				}
				mr.enabled = false;
			}
			
			// Goes up on every call, so the first upload gives 0.
			revision_id ++;
		}
		private int	revision_id = -1;
		public int GetRevisionID(){ return revision_id; }
		
		public virtual Shader	GetShader(){
			return default_font_shader;
		}
		
		/// <summary>
		/// Marks total_begin in red and total_end in yellow, in world space.
		/// </summary>
		public virtual void OnDrawGizmosSelected(){
			Gizmos.color	= Color.red;
			Gizmos.DrawSphere( this.transform.TransformPoint( new Vector3( total_begin.x, total_begin.y, 0f ) ), 0.005f );
			Gizmos.color	= Color.yellow;
			Gizmos.DrawSphere( this.transform.TransformPoint( new Vector3( total_end.x, total_end.y, 0f ) ), 0.005f );
		}
		public bool draw_gizmo = false;
		
		/// <summary>
		/// When draw_gizmo is set, draws the configured wrap width in yellow and the widest
		/// laid-out line in green below it, both placed from halign.
		/// </summary>
		public void OnDrawGizmos(){
			if( draw_gizmo == false ){
				return;
			}
			
			float x = 0f;
			float x2 = 0f;
			
			switch( halign ){
			case HAlign.Right:
				x = transform.localPosition.x;
				x2 = transform.localPosition.x - (max_line_width * font_size);
				break;
			case HAlign.Center:
				x = transform.localPosition.x - (max_line_width * font_size * 0.5f);
				x2 = transform.localPosition.x + (max_line_width * font_size * 0.5f);
				break;
			case HAlign.Left:
				x = transform.localPosition.x;
				x2 = transform.localPosition.x + (max_line_width * font_size );
				break;
			}
			
			Vector3	line_v = new Vector3( x, 0f, 0f );
			Vector3	line_v2 = new Vector3( x2, 0f, 0f );
			line_v.x *= 0.001f;
			line_v2.x *= 0.001f;
			
			Gizmos.color	= Color.yellow;
			Gizmos.DrawLine( transform.TransformPoint( line_v ), transform.TransformPoint( line_v2 ) );
			
			float max = 0f;
			foreach( float f in line_size_list ){
				if( max < f ){
					max = f;
				}
			}
			
			switch( halign ){
			case HAlign.Right:
				x = transform.localPosition.x;
				x2 = transform.localPosition.x - (max * font_size);
				break;
			case HAlign.Center:
				x = transform.localPosition.x - (max * font_size * 0.5f);
				x2 = transform.localPosition.x + (max * font_size * 0.5f);
				break;
			case HAlign.Left:
				x = transform.localPosition.x;
				x2 = transform.localPosition.x + (max * font_size );
				break;
			}
			
			line_v = new Vector3( x, -0.2f, 0f );
			line_v2 = new Vector3( x2, -0.2f, 0f );
			line_v.x *= 0.001f;
			line_v2.x *= 0.001f;
			
			Gizmos.color	= Color.green;
			Gizmos.DrawLine( transform.TransformPoint( line_v ), transform.TransformPoint( line_v2 ) );
		}
		
		/// <summary>
		/// Written by the clipper tests and passed to the per-letter clipping.
		/// </summary>
		private Vector3	clip_begin	= Vector3.one;
		private Vector3	clip_end	= Vector3.one;

		/// <summary>
		/// Gets a clip state from the cache, where only Partial triggers an exact test, from the
		/// combined test with the parent clipper, or from the own clipper alone. It skips work when
		/// the state stays None, hides the label when it is invisible, and otherwise clips each
		/// letter when the state is Partial.
		/// </summary>
		void ClipLetters(){
			if( letters == null ){
				last_clip_state = ClipState.Invisible;
				return;
			}
			// Enabled first; the invisible branches below turn it off again.
			mr.enabled	= true;
			ClipState	clip_state;
			
			if( clip_state_cache != null ){
				clip_state = clip_state_cache.GetState( clipper );
				if( clip_state == ClipState.Partial ){
					clip_state = clipper.TestClip( tr, ref total_begin, ref total_end, out clip_begin, out clip_end );
				}
			} else if( clipper_parent != null ){
				clip_state = Clipper.ClosseTestClip( clipper, clipper_parent, tr, ref total_begin, ref total_end, out clip_begin, out clip_end );
			} else {
				clip_state	= clipper.TestClip( tr, ref total_begin, ref total_end, out clip_begin, out clip_end );
			}
			
			if( clip_state == last_clip_state && last_clip_state == ClipState.None )
				return;
			
			// Staying invisible needs no new mesh, so the upload is cancelled.
			if( clip_state == ClipState.Invisible && last_clip_state == ClipState.Invisible ){
				mr.enabled	= false;
				update_mesh	= false;
				return;
			}
			
			last_clip_state = clip_state;
			
			
			if( clip_state == ClipState.Invisible ){
				mr.enabled	= false;
				update_mesh	= false;
			} else {
				// Starting from the unclipped layout each time keeps repeated clips from
				// compounding.
				foreach( LetterMesh lm in letters ){
					lm.clipped_pos1		= new Vector2( lm.pos1.x, lm.pos1.y );
					lm.clipped_pos2		= new Vector2( lm.pos2.x, lm.pos2.y );
					
					lm.clipped_uv1		= new Vector2( lm.uv1.x, lm.uv1.y );
					lm.clipped_uv2		= new Vector2( lm.uv2.x, lm.uv2.y );
					
					if( clip_state == ClipState.Partial ){
						if( lm.char_info.flipped ){
							lm.clip_state = clipper.ClipRect_UVFlipped(
	                            clip_begin, 
	                            clip_end, 
	                            ref lm.clipped_pos1, 
	                            ref lm.clipped_pos2, 
	                            ref lm.clipped_uv1, 
	                            ref lm.clipped_uv2
	                        );
						} else {
							lm.clip_state = clipper.ClipRect(
	                            clip_begin, 
	                            clip_end, 
	                            ref lm.clipped_pos1, 
	                            ref lm.clipped_pos2, 
	                            ref lm.clipped_uv1, 
	                            ref lm.clipped_uv2
	                        );
						}
					} else {
						lm.clip_state	= clip_state;
					}

					
				}
				
				update_mesh	= true;
			}
		}
		
		/// <summary>
		/// Tests against the parent clipper only, tracking its state separately. Letters are
		/// clipped only when the own clipper's BoxCollider sticks out left or right of the
		/// parent's. It expects clipper and both BoxColliders to exist.
		/// </summary>
		public void ClipParentLetters(){
			if( clipper_parent != null ){
				ClipState	result_clip_state;
				Vector3		result_clip_begin;
				Vector3		result_clip_end;
				
				result_clip_state	= clipper_parent.TestClip( tr, ref total_begin, ref total_end, out result_clip_begin, out result_clip_end );
				
				if( result_clip_state == last_clip_state_parent && last_clip_state_parent == ClipState.None )
					return;
				
				if( result_clip_state == ClipState.Invisible ){
					if( last_clip_state_parent == ClipState.Invisible ) {
						mr.enabled	= false;
						last_clip_state_parent = result_clip_state;
						return;
					}
				}
	
				last_clip_state_parent = result_clip_state;
				
				if( result_clip_state == ClipState.Invisible ){
					mr.enabled	= false;
					update_mesh	= false;
					return;
				} else {
					BoxCollider box_col = clipper.GetComponent<BoxCollider>();
					BoxCollider box_parent_col = clipper_parent.GetComponent<BoxCollider>();
					
					// World-space bounds are compared on x only; a purely vertical overhang leaves
					// the letters as they are.
					if( box_col.bounds.max.x > box_parent_col.bounds.max.x || box_col.bounds.min.x < box_parent_col.bounds.min.x ){
						foreach( LetterMesh lm in letters ){
							lm.clipped_pos1		= new Vector2( lm.pos1.x, lm.pos1.y );
							lm.clipped_pos2		= new Vector2( lm.pos2.x, lm.pos2.y );
							
							lm.clipped_uv1		= new Vector2( lm.uv1.x, lm.uv1.y );
							lm.clipped_uv2		= new Vector2( lm.uv2.x, lm.uv2.y );
							
							if( lm.char_info.flipped ){
								lm.clip_state = clipper_parent.ClipRect_UVFlipped(
		                            result_clip_begin, 
		                            result_clip_end, 
		                            ref lm.clipped_pos1, 
		                            ref lm.clipped_pos2, 
		                            ref lm.clipped_uv1, 
		                            ref lm.clipped_uv2
		                        );
							} else {
								lm.clip_state = clipper_parent.ClipRect(
		                            result_clip_begin, 
		                            result_clip_end, 
		                            ref lm.clipped_pos1, 
		                            ref lm.clipped_pos2, 
		                            ref lm.clipped_uv1, 
		                            ref lm.clipped_uv2
		                        );
							}
	
						}
						
						update_mesh	= true;
					}
				}
				
			
			}
		}
		
		/// <summary>
		/// Fetched lazily, so the setters work even before the first LateUpdate.
		/// </summary>
		void CacheComponents()
		{
			if( tr == null ){
				tr	= transform;
			}
			if( mf == null ){
				mf	= GetComponent<MeshFilter>();
			}
			if( mr == null ){
				mr	= GetComponent<MeshRenderer>();
			}
		}
		
		/// <summary>
		/// Fully transparent, so invisible quads draw nothing.
		/// </summary>
		static protected Color32	_invisibleColor	= new Color32( 0, 0, 0, 0 );
		
		/// <summary>
		/// Bumping the shared revision makes every label rebuild on its next LateUpdate.
		/// </summary>
		static public void FontTextureRebuildCallback() {
			font_revision_id ++;
			font_revision_change_frame	= Time.frameCount;
		}
		
		/// <summary>
		/// Does nothing for the same text when no blocks are set. Null or empty input becomes a
		/// single space, so text is never null or empty after this call.
		/// </summary>
		public void SetText( string t )
		{
			CacheComponents();
			max_character_line_size = 0f;
			if( text != t || text_blocks != null ){
				rebuild_letters	= true;
				mr.enabled		= false;
			} else {
				return;
			}
			text	= t;
			if( string.IsNullOrEmpty( text ) ){
				text	= " ";
			}
			
			// Dot mode splits at each '.', trims the parts and rejoins them with ".\n". Example:
			// "Hi. Go." becomes "Hi.\nGo.\n", ending in an empty last line. Other modes leave the
			// text unchanged here.
			switch(auto_multi_line )
			{
				case MultilineType.Dot:
					string[] texts = text.Split(new char[] { '.' });
					text = string.Empty;
					for (int i = 0; i < texts.Length; ++i)
					{
						if( i == texts.Length - 1 )
						{
							text += texts[i].Trim();
						}
						else
						{
							text += texts[i].Trim();
							text += ".\n";
						}
					}
					break;
			}
			
			// Clearing the blocks makes MakeLetters lay out text.
			text_blocks	= null;
		}
		
		/// <summary>
		/// Always requests a rebuild and hides the renderer until the new mesh is uploaded. The
		/// array is kept by reference.
		/// </summary>
		public void SetTextBlocks( TextBlock[] blocks )
		{
			CacheComponents();
			max_character_line_size = 0f;
			text_blocks	= blocks;
			rebuild_letters	= true;
			mr.enabled		= false;
		}
		
		/// <summary>
		/// Affects only the plain-text path, since blocks carry their own colours. mr may not be
		/// cached yet, hence the null check.
		/// </summary>
		public void SetColor( Color nc )
		{
			if( color == nc )
				return;
			color	= nc;
			rebuild_letters	= true;
			if( mr != null )
				mr.enabled		= false;
		}
		
		/// <summary>
		/// Static buffers reused by every MakeTextBlocks call.
		/// </summary>
		static private ObjCache<List<TextBlock>> text_block_list_cache = new ObjCache<List<TextBlock>>( 
			delegate( List<TextBlock> l ) { l.Clear(); }, null );
		static private StringBuilder	text_block_sb = new StringBuilder( 256 );

		/// <summary>
		/// Splits text at '^' markers: the character after each marker picks a palette colour for
		/// the following text, and the text before it becomes a block in the previous colour.
		/// Example: "AB^3CD" gives white "AB" and palettes[3] "CD". A marker at the start yields an
		/// empty white block. With color_lock, '^' is kept as a literal character.
		/// </summary>
		static public TextBlock[]	MakeTextBlocks( string text, bool color_lock = false )
		{
			List<TextBlock>	result = text_block_list_cache.Pop();
			
			TextBlock	curr	= new TextBlock();
			curr.color			= Color.white;
			
			text_block_sb.Length	= 0;
			for( int i = 0 ; i < text.Length ; i++ ){
				if( !color_lock )
				{
					if( text[i] == '^' ){
						i++;
						if( i < text.Length ){
							curr.text	= text_block_sb.ToString();
							result.Add( curr );
							
							int index = text[i] - '0';
							// An index out of range is logged and falls back to white, entry 0.
							if( index < 0 || index >= palettes.Length ){
								Debug.Log("color_index : " + index + "/" + (int)text[i] );
								index	= 0;
							}
							curr		= new TextBlock();
							curr.color	= palettes[ index ];
							
							text_block_sb.Length	= 0;
						} else {
							// A '^' at the very end closes the current block and no block follows.
							curr.text	= text_block_sb.ToString();
							result.Add( curr );
							curr		= null;
						}
						// check palette
						continue;
					}
				}
				text_block_sb.Append( text[i] );
			}
			if( curr != null ){
				curr.text	= text_block_sb.ToString();
				result.Add( curr );
			}
			
			// Copied out before the pooled list is returned.
			TextBlock[]	rarr	= result.ToArray();
			
			text_block_list_cache.Push( result );
			
			return rarr;
		}

		/// <summary>
		/// Returns a new array with one extra block on the end; the input array is left unchanged,
		/// and its blocks are shared.
		/// </summary>
		static public TextBlock[]	AddTail( TextBlock[] blocks, string text, Color c )
		{
			List<TextBlock>	result = new List<TextBlock>();
			for( int i = 0 ; i < blocks.Length ; i++ ){
				result.Add( blocks[i] );
			}
			
			{
				TextBlock	curr		= new TextBlock();
				curr.color				= c;
				curr.text				= text;
				
				result.Add( curr );
			}
			return result.ToArray();
		}

		/// <summary>
		/// Counts '\n' plus one across all blocks, ignoring wrapping. Example: "a\nb" gives 2.
		/// </summary>
		static public int	CalcTextBlockLineCounts( TextBlock[] ts )
		{
			var result = 1;
			foreach( TextBlock tb in ts )
			{
				foreach( char c in tb.text )
				{
					if( c == '\n' )
						result++;
				}
			}
			return result;
		}

		/// <summary>
		/// Blocks are joined first, so a line spanning a block boundary counts as one line.
		/// </summary>
		static public int	CalcTextBlockMaxLength( TextBlock[] ts )
		{
			string s = string.Empty;
			foreach( TextBlock tb in ts )
			{
				s += tb.text;
			}
			return CalcTextMaxLength(s);
		}
		
		static public int	CalcTextLineCounts( string s )
		{
			var result = 1;
			
			foreach( char c in s )
			{
				if( c == '\n' )
					result++;
			}

			return result;
		}
		
		/// <summary>
		/// Length in characters of the longest '\n'-separated segment, and at least 1 even for an
		/// empty string. Example: "abc\nde" gives 3.
		/// </summary>
		static public int	CalcTextMaxLength( string s )
		{
			var result	= 1;

			var	arr = s.Split( '\n' );
			
			foreach( string str in arr )
			{
				if( result < str.Length )
					result = str.Length;
			}
			
			return result;
		}

		/// <summary>
		/// Earliest time LateUpdate may test the clipper again; 0 means no test has started.
		/// </summary>
		float	check_clipper_time	= 0f;
		/// <summary>
		/// Runs a pending rebuild now so the count is current, wrapped lines included, and moves
		/// the next clipper test 0.1 s out.
		/// </summary>
		public int GetTextBlockLineCounts()
		{
			if( rebuild_letters ){
				if( check_clipper_at_build_letter ){
					if( clipper != null ){
						check_clipper_time = Time.time + 0.1f;
					}
				}
				MakeLetters();
			}
			return line_size_list.Count;
		}
		
		/// <summary>
		/// Widest line in font pixels from the last layout.
		/// </summary>
		public float	GetMaxLineSize(){ return max_character_line_size; }
			
		
		public override void SetClipper( Clipper c )
		{
			clipper = c;
		}
		public override void SetParentClipper( Clipper c )
		{
			clipper_parent = c;
		}

        /// <summary>
        /// Destroys the generated mesh and the fade material, which are not saved with the scene.
        /// </summary>
        public void OnDestroy()
        {
            var mf = GetComponent<MeshFilter>();
            if( mf.sharedMesh != null )
            {
                if( mf.sharedMesh.hideFlags == HideFlags.HideAndDontSave )
				{
                    var m = mf.sharedMesh;
                    mf.sharedMesh   = null;
					DestroyImmediate( m );
				}
            }
			if( alpha_fade_material != null ){
				DestroyImmediate( alpha_fade_material );
			}
        }
		
		Material	alpha_fade_material;
		
		/// <summary>
		/// Clones the renderer's material once and reuses that clone afterwards, copying the render
		/// queue and applying the fade colour each time. Returns null when there is no renderer or
		/// material.
		/// </summary>
		public override Material CreateAlphaFadingMaterial()
		{
			if( mr != null ){
				if( mr.sharedMaterial != null ){
					if( alpha_fade_material == null ){
						alpha_fade_material	= new Material( mr.sharedMaterial );
					}
					alpha_fade_material.renderQueue	= mr.sharedMaterial.renderQueue;
					alpha_fade_material.color	= alpha_fading_color;
					alpha_fade_material.hideFlags	= HideFlags.HideAndDontSave;
					mr.sharedMaterial	= alpha_fade_material;
					return alpha_fade_material;
				}
			}
			return null;
		}
		
		bool	alpha_fading	= false;
		
		/// <summary>
		/// The fade stays on through later mesh uploads, because UpdateMesh reapplies the fade
		/// material.
		/// </summary>
		public override void StartAlphaFading( Color start_color )
		{
			alpha_fading		= true;
			alpha_fading_color	= start_color;
			CreateAlphaFadingMaterial();
		}
		
		/// <summary>
		/// Restores the shared material for this shader, texture and queue; the clone is kept for
		/// reuse.
		/// </summary>
		public override void EndAlphaFading()
		{
			alpha_fading		= false;
			if( mr != null ){
				mr.sharedMaterial	= MatManager.Find_n_Create( GetShader(), font.material.mainTexture, (int)render_queue + render_queue_offset );
			}
		}
		
		/// <summary>
		/// Starts fading on first use, then sets the colour on whichever material is current.
		/// </summary>
		public override void SetAlphaFading( Color c )
		{
			if( mr != null ){
				if( mr.sharedMaterial != null ){
					if( ! alpha_fading ){
						StartAlphaFading( c );
					}
					mr.sharedMaterial.color	= c;
					alpha_fading_color	= c;
				}
			}
		}
		
		/// <summary>
		/// The new queue takes effect at the next UpdateMesh, which refreshes the material.
		/// </summary>
		public override void MoveRenderQueueOffset( int delta )
		{
			render_queue_offset += delta;
			update_mesh	= true;
		}
	}

}
