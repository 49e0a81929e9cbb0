/*
 * Draws one textured quad whose extent around the transform origin is set by a horizontal and a
 * vertical alignment, and can be cut to a Clipper rectangle and to an outer parent Clipper.
 * Setters and the texture paths only raise dirty flags. LateUpdate then handles them in a fixed
 * order: fetch component references, rebuild the alignment and UV rectangle, clip, rebuild or
 * share the mesh and renew the material, and finally start any pending texture load. Textures
 * requested by path go through static per-asset-type dictionaries shared by every instance, and a
 * cache miss is queued on MeshSprite_Loader, which answers through OnDeferredLoadComplete. In play
 * mode, white whole-texture sprites that are not partially clipped share nine static meshes, one
 * per alignment, instead of each owning one.
 */
using UnityEngine;
using System.Collections.Generic;

using TelteLor.Scene;

namespace TelteLor.UI
{
    /// <summary>
    /// 2D Mesh Sprite
    /// </summary>
    [RequireComponent(typeof(MeshRenderer))]
    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshFilter))]
    public class MeshSprite : RenderBase
    {
        /// <summary>
        /// Pairs a horizontal and a vertical alignment; align_types lists all nine pairs so
        /// MakeCachedMeshs can build one shared mesh for each.
        /// </summary>
        public class AlignType
        {
            public MeshAlign h_align;
            public MeshAlignV v_align;

            public AlignType(MeshAlign h, MeshAlignV v)
            {
                h_align = h;
                v_align = v;
            }
        }

        /// <summary>
        /// The int values of MeshAlign (Left 0, Right 1, Middle 2) and MeshAlignV (Top 0, Bottom 1,
        /// Middle 2) feed AlignIndex, so reordering members changes which cached mesh a sprite
        /// picks.
        /// </summary>
        public enum MeshAlign
        {
            Left,
            Right,
            Middle,
        }
        public enum MeshAlignV
        {
            Top,
            Bottom,
            Middle
        }

        /// <summary>
        /// Tells UpdateMesh whether the quad may use a shared cached mesh (Solid) or must be built
        /// from the clipped rectangle (Clipped); set by MakeSprite, ClipSprite and
        /// ClipParentSprite.
        /// </summary>
        private enum UpdateMeshHint
        {
            Solid,
            Clipped
        }

        public Shader shader;
        public Texture texture;
        public Vector2 uv_pos = Vector2.zero;
        /// <summary>
        /// (-1, -1) in both components means the whole texture; MakeSprite treats any other value
        /// as a sub-rectangle in UV units measured from the top-left.
        /// </summary>
        public Vector2 uv_size = new Vector2(-1f, -1f);
        public Color32 color = new Color32(255, 255, 255, 255);
        public Clipper clipper;
        public Clipper clipper_parent; // for vscrollcontent
        public MeshAlign align = MeshAlign.Middle;
        public MeshAlignV align_v = MeshAlignV.Middle;
        public QueueTag render_queue = QueueTag.Transparent;
        public int render_queue_offset;
        /// <summary>
        /// When set, ClipSprite asks it for the precise clip test instead of calling the clipper
        /// directly.
        /// </summary>
        public ClipCache clip_cache;

        /// <summary>
        /// Dirty flags consumed in LateUpdate: rebuild_sprite reruns MakeSprite, update_mesh reruns
        /// UpdateMesh.
        /// </summary>
        [HideInInspector]
        public bool rebuild_sprite = true;
        [HideInInspector]
        public bool update_mesh = true;

        /// <summary>
        /// Static, so shared by every MeshSprite; while true, LateUpdate holds back starting any
        /// deferred texture load.
        /// </summary>
        public static bool _loading_texture = false;
        public static int _last_loading_frame = 0;
        public static Color white_color = Color.white;

        private static bool is_playing = false;
        /// <summary>
        /// Nine shared quads indexed by AlignIndex, built lazily by MakeCachedMeshs on first use in
        /// play mode.
        /// </summary>
        private static Mesh[] cached_meshes;
        /// <summary>
        /// One path-to-texture cache per AssetType, indexed by the enum's int value, so that value
        /// must be below 12 or indexing throws; entries are added by OnDeferredLoadComplete and
        /// removed by DiscardTexture.
        /// </summary>
        private static Dictionary<string, Texture>[] cached_dic = new Dictionary<string, Texture>[]
        {
            new Dictionary<string, Texture>(),
            new Dictionary<string, Texture>(),
            new Dictionary<string, Texture>(),
            new Dictionary<string, Texture>(),
            new Dictionary<string, Texture>(),
            new Dictionary<string, Texture>(),
            new Dictionary<string, Texture>(),
            new Dictionary<string, Texture>(),
            new Dictionary<string, Texture>(),
            new Dictionary<string, Texture>(),
            new Dictionary<string, Texture>(),
            new Dictionary<string, Texture>(),
        };
        private static AlignType[] align_types = new AlignType[]
        {
            new AlignType(MeshAlign.Left, MeshAlignV.Top),
            new AlignType(MeshAlign.Right, MeshAlignV.Top),
            new AlignType(MeshAlign.Middle, MeshAlignV.Top),
            new AlignType(MeshAlign.Left, MeshAlignV.Bottom),
            new AlignType(MeshAlign.Right, MeshAlignV.Bottom),
            new AlignType(MeshAlign.Middle, MeshAlignV.Bottom),
            new AlignType(MeshAlign.Left, MeshAlignV.Middle),
            new AlignType(MeshAlign.Right, MeshAlignV.Middle),
            new AlignType(MeshAlign.Middle, MeshAlignV.Middle),
        };

        /// <summary>
        /// Scale captured once in Awake and used by SetRepeatCount as the width of a single repeat.
        /// </summary>
        Vector3 ori_scale = Vector3.zero;
        /// <summary>
        /// The last_* fields snapshot the inputs MakeSprite last used, so CheckRebuildSprite can
        /// detect edits made directly to the public fields.
        /// </summary>
        private Vector2 last_uv_pos;
        private Vector2 last_uv_size;
        private Shader last_shader;
        private Texture last_texture;
        /// <summary>
        /// Position at the last clip; LateUpdate re-clips only when the transform has moved away
        /// from it, and several methods offset it by one unit to force a re-clip.
        /// </summary>
        private Vector3 last_pos;
        private Color last_color;
        private MeshAlign last_align;
        private MeshAlignV last_align_v;
        private QueueTag last_render_queue;
        private int last_render_queue_offset;
        private ClipState last_clip_state = ClipState.None;
        private ClipState last_clip_state_parent = ClipState.None;
        private Transform tr;
        private MeshFilter mf;
        private MeshRenderer mr;
        /// <summary>
        /// Unclipped quad corners in local units and their UV corners, from MakeSprite; the
        /// *_clipped copies are what UpdateMesh writes into the mesh.
        /// </summary>
        private Vector2 v_begin;
        private Vector2 v_end;
        private Vector2 uv_begin;
        private Vector2 uv_end;
        private Vector2 v_begin_clipped;
        private Vector2 v_end_clipped;
        private Vector2 uv_begin_clipped;
        private Vector2 uv_end_clipped;
        /// <summary>
        /// Clip rectangle reported by the last TestClip, passed to Clipper.ClipRect when the sprite
        /// is partially clipped.
        /// </summary>
        private Vector3 clip_begin;
        private Vector3 clip_end;
        private Material cached_mat;
        private bool prepared;
        private bool repeat_mode;
        private ClipStateCache clip_state_cache;
        private UpdateMeshHint update_mesh_hint;
        /// <summary>
        /// deferred_load means a path waits to be requested, deferred_loading means a loader job is
        /// in flight; while either is set, clipping and mesh updates do not re-enable the renderer.
        /// </summary>
        private bool deferred_load;
        private string deferred_load_texture_path;
        private AssetType deferred_load_texture_asset_type;
        private bool deferred_loading;
        /// <summary>
        /// True while mf holds a shared cached mesh, which OnDestroy must not destroy.
        /// </summary>
        private bool use_cached;
        /// <summary>
        /// Set whenever shader, texture, colour or queue may have changed, so UpdateMesh asks
        /// MatManager for a matching material.
        /// </summary>
        private bool renew_material;
        private bool alpha_fading;
        private Material alpha_fade_material;
        private Color alpha_fading_color = Color.white;

        /// <summary>
        /// Result of the own clipper's last test; None after a rebuild or a colour, shader or
        /// texture change until the next clip.
        /// </summary>
        public ClipState GetLastClipState()
        {
            return last_clip_state;
        }
        void Start()
        {
            
        }

        // Use this for initialization
        void Awake()
        {
            // Forces a full rebuild, mesh update and material renewal on the first LateUpdate.
            rebuild_sprite = true;
            update_mesh = true;
            renew_material = true;
            // A non-zero ori_scale is kept, so the scale is captured only once.
            if (ori_scale == Vector3.zero)
            {
                ori_scale = transform.localScale;
            }
            

            // Static, overwritten by each instance's Awake.
            is_playing = Application.isPlaying;

            last_clip_state = ClipState.None;
            last_clip_state_parent = ClipState.None;
        }

        /// <summary>
        /// Lets ClipSprite read a shared, precomputed state per clipper before paying for its own
        /// TestClip.
        /// </summary>
        public override void SetClipStateCache(ClipStateCache clip_state_cache)
        {
            this.clip_state_cache = clip_state_cache;
        }

        /// <summary>
        /// Also sets deferred_load, so a path given through SetTexture(string) is requested again
        /// on the next LateUpdate.
        /// </summary>
        public void Invalidate()
        {
            rebuild_sprite = true;
            deferred_load = true;
        }

        void LateUpdate()
        {

            // tr, mf and mr must be fetched before MakeSprite, ClipSprite and UpdateMesh use them.
            if (!prepared) PrepareComponents();

            if (rebuild_sprite) MakeSprite();

            // With its own clipper the sprite re-clips after any mesh change or move; with only a
            // parent clipper it re-clips only on movement. Clearing tr.hasChanged means another
            // move is needed before the next re-clip.
            if (clipper != null)
            {
                if (update_mesh || (tr.hasChanged && last_pos != tr.position))
                {
                    ClipSprite();  // we need this for ClipCache update...
                    last_pos = tr.position;
                    tr.hasChanged = false;
                }
            }
            else if (clipper_parent != null)
            {
                if (tr.hasChanged && last_pos != tr.position)
                {
                    ClipSprite();
                    last_pos = tr.position;
                    tr.hasChanged = false;
                }
            }
            
            // Runs after clipping so the mesh uses the latest clip state and clip rectangle.
            if (update_mesh) UpdateMesh();


            // Starts one pending load, held back while the shared _loading_texture flag is set and
            // while the own clipper reports Invisible, so hidden sprites wait until they are
            // clipped into view.
            if (deferred_load && !_loading_texture)
            {
                if ( clipper == null || clipper != null && last_clip_state != ClipState.Invisible )
                {
                    deferred_load = false;
                    if (!string.IsNullOrEmpty(deferred_load_texture_path))
                    {
                        Start_DeferredLoad(deferred_load_texture_path, deferred_load_texture_asset_type);
                    }
                }
            }
        }

        /// <summary>
        /// Ignored until both shader and texture are set; the new offset takes effect in the next
        /// LateUpdate's MakeSprite.
        /// </summary>
        public void SetUV(float offset_x, float offset_y)
        {
            if (shader == null || texture == null) return;
            uv_pos.x = offset_x;
            uv_pos.y = offset_y;
            rebuild_sprite = true;
        }

        /// <summary>
        /// Passing -1 for both sizes returns to showing the whole texture; ignored while shader or
        /// texture is null.
        /// </summary>
        public void SetUVSize(float size_x, float size_y)
        {
            if (shader == null || texture == null) return;
            uv_size.x = size_x;
            uv_size.y = size_y;
            rebuild_sprite = true;
        }

        /// <summary>
        /// Resetting last_clip_state to None keeps ClipSprite from skipping on an unchanged Entire
        /// state, so the mesh and material are rebuilt with the new colour.
        /// </summary>
        public void SetColor(Color c)
        {
            if ( color == c) return;
            color = c;
            update_mesh = true;
            rebuild_sprite = true;
            renew_material = true;
            last_clip_state = ClipState.None;
        }

        /// <summary>
        /// Same invalidation as SetColor: the sprite, the mesh and the material are all marked
        /// dirty.
        /// </summary>
        public void SetShader(Shader s)
        {
            if ( shader == s) return;
            shader = s;
            update_mesh = true;
            rebuild_sprite = true;
            renew_material = true;
            last_clip_state = ClipState.None;
        }

        /// <summary>
        /// Clearing the pending path means a later OnDeferredLoadComplete for an earlier path
        /// caches its texture without applying it.
        /// </summary>
        public void SetTexture(Texture t)
        {
            deferred_load_texture_path = null;

            PrepareComponents();
            ApplyTexture(t);
        }

        /// <summary>
        /// In play mode, with a renderer that already has a material, it renews the material at
        /// once and shows the renderer; otherwise only flags are set and UpdateMesh does the work
        /// in the next frame.
        /// </summary>
        void ApplyTexture(Texture t)
        {
            texture = t;
            deferred_load = false;
            deferred_loading = false;
            if (Application.isPlaying)
            {
                if (mf != null)
                {
                    if (mr != null)
                    {
                        if (mr.sharedMaterial != null)
                        {
                            // The queue passed is (int)render_queue + render_queue_offset, the
                            // same sum UpdateMesh and EndAlphaFading use.
                            MatManager.RenewMaterial(mr, shader, texture, (int)render_queue + render_queue_offset);
                            mr.sharedMaterial.color = color;
                            // Reassigns the fade material on top of whatever material
                            // RenewMaterial left on the renderer.
                            if (alpha_fading)
                            {
                                CreateAlphaFadingMaterial();
                            }
                            mr.enabled = true;
                            if (tr != null)
                            {
                                tr.hasChanged = true;
                                // Offsetting last_pos by one unit guarantees last_pos !=
                                // tr.position, so the next LateUpdate re-clips with the new
                                // texture.
                                last_pos = tr.position + Vector3.one;
                            }
                            update_mesh = true;
                            renew_material = true;
                            // None can never equal Entire, so ClipSprite will not take its
                            // unchanged-state early return.
                            last_clip_state = ClipState.None;
                            return;
                        }
                    }
                }
            }
            if (tr != null)
            {
                tr.hasChanged = true;
                last_pos = tr.position + Vector3.one;
            }
            update_mesh = true;
            renew_material = true;
            last_clip_state = ClipState.None;
        }

        /// <summary>
        /// Play mode only. Drops the path's entry from the shared cache so the next request for it
        /// loads again; other sprites keep the texture they already hold.
        /// </summary>
        public virtual void DiscardTexture()
        {
            if (Application.isPlaying)
            {
                last_texture = texture = null;
                deferred_load = false;
                if (mr != null)
                {
                    mr.sharedMaterial = null;
                }
                if (!string.IsNullOrEmpty(deferred_load_texture_path))
                {
                    if (cached_dic[(int)deferred_load_texture_asset_type].ContainsKey(deferred_load_texture_path))
                    {
                        cached_dic[(int)deferred_load_texture_asset_type].Remove(deferred_load_texture_path);
                    }
                    deferred_load_texture_path = null;
                }
            }
        }

        /// <summary>
        /// Destroys only a mesh this sprite owns. Shared cached meshes are skipped through
        /// use_cached and their hideFlags, since only meshes built in UpdateMesh get
        /// HideAndDontSave.
        /// </summary>
        public virtual void OnDestroy()
        {
            DiscardTexture();

            if (!use_cached)
            {
                MeshFilter m = GetComponent<MeshFilter>();
                if (m.sharedMesh != null)
                {
                    if (m.sharedMesh.hideFlags == HideFlags.HideAndDontSave)
                    {
                        Mesh t_mesh = m.sharedMesh;
                        m.sharedMesh = null;
                        DestroyImmediate(t_mesh);
                    }
                }
            }
            // The fade material is a private copy made by CreateAlphaFadingMaterial, so it is
            // destroyed with the sprite.
            if (alpha_fade_material != null)
            {
                DestroyImmediate(alpha_fade_material);
            }
           
        }

        /// <summary>
        /// An empty path is ignored. A cache hit applies at once; a miss hides the renderer and
        /// sets deferred_load, and LateUpdate later calls Start_DeferredLoad. Path and type are
        /// stored first so OnDeferredLoadComplete can recognise the matching result.
        /// </summary>
        public void SetTexture(string path, AssetType asset_type)
        {
            if (string.IsNullOrEmpty(path)) return;
            deferred_load_texture_path = path;
            deferred_load_texture_asset_type = asset_type;
            PrepareComponents();
            Texture t;
            if (cached_dic[(int)asset_type].TryGetValue(path, out t))
            {
                ApplyTexture(t);
            }
            else
            {
                deferred_load = true;
                mr.enabled = false;
                if (tr != null)
                {
                    tr.hasChanged = true;
                    last_pos = tr.position + Vector3.one;
                }
            }
        }

        /// <summary>
        /// Checks the cache again, since another sprite may have loaded the same path in the
        /// meantime. Otherwise it queues a loader job for the stored path and type and sets
        /// deferred_loading until ApplyTexture clears it.
        /// </summary>
        public void Start_DeferredLoad(string image_path, AssetType asset_type)
        {
            Texture t;
            if (cached_dic[(int)asset_type].TryGetValue(image_path, out t))
            {
                ApplyTexture(t);
            }
            else
            {
                deferred_loading = true;
                MeshSprite_Loader.instance.AppendJob(this.gameObject, this, deferred_load_texture_path, deferred_load_texture_asset_type);
            }
        }

        /// <summary>
        /// Every loaded texture is cached under its path and type, even if this sprite has since
        /// asked for another path; it is applied only when the result still matches the current
        /// request.
        /// </summary>
        public void OnDeferredLoadComplete(string image_path, AssetType asset_type, Texture t)
        {
            if (!cached_dic[(int)asset_type].ContainsKey(image_path))
            {
                cached_dic[(int)asset_type].Add(image_path, t);
            }
            if (deferred_load_texture_path != image_path || deferred_load_texture_asset_type != asset_type)
            {
            }
            else
            {
                ApplyTexture(t);
                // With its own clipper, forces a rebuild, a material renewal and a re-clip on the
                // next LateUpdate.
                if (clipper != null)
                {
                    // ApplyTexture가 quad 자체에 의한 normal_size texture를 적용하기 때문에 clipping 결과가 망가진다.
                    rebuild_sprite = true;
                    renew_material = true;
                    tr.hasChanged = true;
                    last_pos = tr.position + Vector3.one;
                }
            }
        }

        /// <summary>
        /// Runs once per instance; the prepared flag makes repeated calls from LateUpdate and
        /// SetTexture cheap.
        /// </summary>
        protected void PrepareComponents()
        {
            if (prepared) return;
            prepared = true;
            if (tr == null) tr = transform;
            if (mf == null) mf = GetComponent<MeshFilter>();
            if (mr == null) mr = GetComponent<MeshRenderer>();
        }

        /// <summary>
        /// Flags a rebuild when any public input differs from the snapshot MakeSprite took, or,
        /// with a clipper, when the sprite has moved since the last clip.
        /// </summary>
        protected void CheckRebuildSprite()
        {
            if (last_uv_pos != uv_pos
             || last_uv_size != uv_size
             || last_shader != shader
             || last_texture != texture
             || last_align != align
             || last_align_v != align_v
             || last_color != color
             || last_render_queue != render_queue
             || last_render_queue_offset != render_queue_offset
             )
            {
                rebuild_sprite = true;
                renew_material = true;
            }
            else if (clipper != null)
            {
                if (last_pos != tr.position)
                {
                    rebuild_sprite = true;
                    renew_material = true;
                }
            }
        }

        /// <summary>
        /// Turns the alignment into quad extents in local units around the pivot, and
        /// uv_pos/uv_size into UV corners. It then resets the clip state and the Solid hint so the
        /// next clip and UpdateMesh start fresh. Example: Left/Top gives v_begin (0,0) to v_end
        /// (1,1); Middle/Middle gives (-1,-1) to (1,1), twice as wide.
        /// </summary>
        protected void MakeSprite()
        {
            rebuild_sprite = false;
            last_uv_pos = uv_pos;
            last_uv_size = uv_size;
            last_shader = shader;
            last_texture = texture;
            last_align = align;
            last_align_v = align_v;
            last_color = color;
            last_render_queue = render_queue;
            last_render_queue_offset = render_queue_offset;
            v_begin = new Vector2(0f, 0f);
            v_end = new Vector2(0f, 0f);

            // horizontal align
            switch (align)
            {
                case MeshAlign.Left: v_begin.x = 0f; v_end.x = 1f; break;
                case MeshAlign.Middle: v_begin.x = -1f; v_end.x = 1f; break;
                case MeshAlign.Right: v_begin.x = -1f; v_end.x = 0f; break;
            }

            // vertical align
            switch (align_v)
            {
                case MeshAlignV.Top: v_begin.y = 0f; v_end.y = 1f; break;
                case MeshAlignV.Middle: v_begin.y = -1f; v_end.y = 1f; break;
                case MeshAlignV.Bottom: v_begin.y = -1f; v_end.y = 0f; break;
            }

            // calc uv's
            if (uv_size.x == -1f && uv_size.y == -1f)
            {
                // The whole texture is used only when both sizes are -1; a single -1 next to a
                // real value is treated as a size.
                uv_begin = new Vector2(0f, 0f);
                uv_end = new Vector2(1f, 1f);
            }
            else
            {
                // UV y is flipped so uv_pos counts from the top: uv_pos (0.25, 0) with uv_size
                // (0.5, 0.5) gives uv_begin (0.25, 0.5) and uv_end (0.75, 1).
                uv_begin = new Vector2(uv_pos.x, 1f - (uv_pos.y + uv_size.y));
                uv_end = new Vector2(uv_pos.x + uv_size.x, 1f - uv_pos.y);
            }
            
            // The clipped copies start equal to the full rectangle; UpdateMesh recomputes them
            // before building the mesh.
            v_begin_clipped = v_begin;
            v_end_clipped = v_end;
            uv_begin_clipped = uv_begin;
            uv_end_clipped = uv_end;
            last_pos = new Vector2(-1.111f, -1.12313f);

            last_clip_state = ClipState.None;
            update_mesh_hint = UpdateMeshHint.Solid;
            update_mesh = true;
        }

        /// <summary>
        /// The state comes from the shared ClipStateCache when present, and only a Partial result
        /// there triggers a precise TestClip (through clip_cache if set). TestClip takes
        /// v_begin/v_end by ref and fills clip_begin/clip_end. Without a clipper the state defaults
        /// to Entire.
        /// </summary>
        protected void ClipSprite()
        {
            ClipState state = ClipState.Entire;
            if (clipper != null)
            {
                if (clip_state_cache != null)
                {
                    state = clip_state_cache.GetState(clipper);
                    if (state == ClipState.Partial)
                    {
                        if (clip_cache != null)
                        {
                            state = clip_cache.TestClip(clipper, tr, ref v_begin, ref v_end, out clip_begin, out clip_end);
                        }
                        else
                        {
                            state = clipper.TestClip(tr, ref v_begin, ref v_end, out clip_begin, out clip_end);
                        }
                    }
                }
                else if( clip_cache != null )
                {
                    state = clip_cache.TestClip(clipper, tr, ref v_begin, ref v_end, out clip_begin, out clip_end);
                }
                else
                {
                    state = clipper.TestClip(tr, ref v_begin, ref v_end, out clip_begin, out clip_end);
                }

            }
            // Becoming Invisible hides the renderer once and leaves the mesh unchanged.
            if (state == ClipState.Invisible)
            {
                if (last_clip_state != state)
                {
                    mr.enabled = false;
                }
                last_clip_state = state;
                return;
            }
            else if (!deferred_load && !deferred_loading && last_clip_state != state)
            {
                // Shows the renderer again on a state change, unless a texture load is pending or
                // in flight.
                mr.enabled = true;
            }
            // Entire twice in a row needs no mesh update, but the parent clipper can still cut the
            // sprite, so it is still tested.
            if (state == ClipState.Entire && last_clip_state == ClipState.Entire)
            {
                if (clipper_parent != null)
                {
                    ClipParentSprite();
                }
                return;
            }
            if (state == ClipState.Invisible && last_clip_state == ClipState.Invisible)
            {
                return;
            }
            last_clip_state = state;
            // Partial needs a mesh cut to the clip rectangle; if the parent clipper hides the
            // sprite, update_mesh is left unset.
            if (state == ClipState.Partial)
            {
                update_mesh_hint = UpdateMeshHint.Clipped;
                if (clipper_parent != null)
                {
                    ClipParentSprite();
                    if (last_clip_state_parent == ClipState.Invisible)
                    {
                        return;
                    }
                }
            }
            else
            {
                update_mesh_hint = UpdateMeshHint.Solid;
            }
            update_mesh = true;
        }

        /// <summary>
        /// Same pattern as ClipSprite, tested against clipper_parent and tracked in
        /// last_clip_state_parent. A Partial parent switches to the Clipped hint; an Entire parent
        /// returns to Solid only when the own clipper is not Partial, so the inner clip is kept.
        /// </summary>
        public void ClipParentSprite()
        {
            if (clipper_parent != null)
            {
                ClipState state = clipper_parent.TestClip(tr, ref v_begin, ref v_end, out clip_begin, out clip_end);
                if (state == ClipState.Invisible)
                {
                    mr.enabled = false;
                    last_clip_state_parent = state;
                    return;
                }
                else if (!deferred_load && !deferred_loading)
                {
                    mr.enabled = true;
                }
                if (state == ClipState.Entire && last_clip_state_parent == ClipState.Entire)
                {
                    return;
                }
                last_clip_state_parent = state;

                if (state == ClipState.Partial)
                {
                    update_mesh_hint = UpdateMeshHint.Clipped;
                }
                else if (last_clip_state != ClipState.Partial)
                {
                    update_mesh_hint = UpdateMeshHint.Solid;
                }
                update_mesh = true;
            }
        }

        /// <summary>
        /// Row-major index into cached_meshes, v * 3 + h: Middle/Middle is 2*3+2 = 8 and Left/Top
        /// is 0, so the nine pairs fill indices 0 to 8.
        /// </summary>
        int AlignIndex(MeshAlign h, MeshAlignV v)
        {
            return ((int)v) * 3 + ((int)h);
        }

        /// <summary>
        /// Builds one white, whole-texture quad per alignment pair, with the same corner layout and
        /// triangles as UpdateMesh, and marks each DontDestroyOnLoad. In play mode it hands the
        /// array to an inactive MeshSprite_CacheHolder object. These meshes keep their default
        /// hideFlags, which is how UpdateMesh and OnDestroy tell them apart from per-sprite meshes.
        /// </summary>
        protected void MakeCachedMeshs()
        {
            cached_meshes = new Mesh[9];

            Vector2[] uvs = new Vector2[4];
            Color32[] colors = new Color32[4];

            uvs[0] = new Vector2(0f, 1f);
            uvs[1] = new Vector2(0f, 0f);
            uvs[2] = new Vector2(1f, 1f);
            uvs[3] = new Vector2(1f, 0f);
            colors[0] = Color.white;
            colors[1] = Color.white;
            colors[2] = Color.white;
            colors[3] = Color.white;

            // Both index lists split the quad along the diagonal from vertex 0 to vertex 3, with
            // opposite winding; Left-aligned quads get the first, as in UpdateMesh.
            int[] ccw = new int[] { 3, 2, 0, 1, 3, 0 };
            int[] cw = new int[] { 0, 2, 3, 0, 3, 1 };

            // horizontal align
            foreach (AlignType type in align_types)
            {
                Vector3 v_begin = Vector3.zero;
                Vector3 v_end = Vector3.zero;
                switch (type.h_align)
                {
                    case MeshAlign.Left: v_begin.x = 0f; v_end.x = 1f; break;
                    case MeshAlign.Middle: v_begin.x = -1f; v_end.x = 1f; break;
                    case MeshAlign.Right: v_begin.x = -1f; v_end.x = 0f; break;
                }

                // vertical align
                switch (type.v_align)
                {
                    case MeshAlignV.Top: v_begin.y = 0f; v_end.y = 1f; break;
                    case MeshAlignV.Middle: v_begin.y = -1f; v_end.y = 1f; break;
                    case MeshAlignV.Bottom: v_begin.y = -1f; v_end.y = 0f; break;
                }

                Vector3[] vertices = new Vector3[4];

                // Corner order is 0 top-left, 1 bottom-left, 2 top-right, 3 bottom-right, matching
                // the UV list above.
                vertices[0] = new Vector3(v_begin.x, v_end.y, 0f);
                vertices[1] = new Vector3(v_begin.x, v_begin.y, 0f);
                vertices[2] = new Vector3(v_end.x, v_end.y, 0f);
                vertices[3] = new Vector3(v_end.x, v_begin.y, 0f);

                // create Mesh
                Mesh m = new Mesh();
                m.vertices = vertices;
                m.uv = uvs;
                m.colors32 = colors;

                // face
                if (type.h_align == MeshAlign.Left)
                {
                    m.triangles = ccw;
                }
                else
                {
                    m.triangles = cw;
                }

                m.name = string.Format("meshsprite_cached:({0},{1})", (int)type.h_align, (int)type.v_align);

                DontDestroyOnLoad(m);
                cached_meshes[AlignIndex(type.h_align, type.v_align)] = m;
            }

            if (Application.isPlaying)
            {
                GameObject holder = new GameObject("MeshSprite_CacheHolder");
                holder.SetActive(false);
                MeshSprite_CacheHolder holder_script = holder.AddComponent<MeshSprite_CacheHolder>();
                holder_script.Setup(cached_meshes);
            }
        }

        /// <summary>
        /// update_mesh is cleared before the shader/texture check, so a sprite missing either gets
        /// no mesh until something sets update_mesh again, as ApplyTexture and SetShader do.
        /// </summary>
        protected void UpdateMesh()
        {

            update_mesh = false;
            if (shader == null || texture == null) return;
            if (update_mesh_hint == UpdateMeshHint.Solid)
            {
                // try cache!!
                if (Application.isPlaying && !repeat_mode)
                {
                    // Shared cached meshes carry white vertex colors and the whole texture's UVs.
                    // Only a white sprite that shows the whole texture can use them, because any
                    // tint or UV rect has to be baked into its own mesh.
                    if (color == white_color && uv_size.x == -1f && uv_size.y == -1f)
                    {
                        // this sprite has no color effect, it can be share mesh, use currently cached mesh!
                        if (cached_meshes == null) MakeCachedMeshs();
                        // A per-sprite mesh, recognised by HideAndDontSave, is destroyed before
                        // being replaced; the shared mesh itself is never modified.
                        Mesh m = cached_meshes[AlignIndex(align, align_v)];
                        // synck cached mesh
                        if (m != mf.sharedMesh)
                        {
                            if (mf.sharedMesh != null)
                            {
                                if (mf.sharedMesh.hideFlags == HideFlags.HideAndDontSave)
                                {
                                    Mesh t_mesh = mf.sharedMesh;
                                    mf.sharedMesh = null;
                                    DestroyImmediate(t_mesh);
                                }
                            }
                            mf.sharedMesh = m;
                        }
                        use_cached = true;
                        // Skips building a mesh but still runs the material renewal and the
                        // renderer enabling below.
                        goto RenewMaterial;
                    }
                }
            }
            v_begin_clipped = v_begin;
            v_end_clipped = v_end;
            uv_begin_clipped = uv_begin;
            uv_end_clipped = uv_end;
            // Only the own clipper's Partial state cuts the rectangle; ClipRect narrows the vertex
            // and UV corners in place.
            if (clipper != null && last_clip_state == ClipState.Partial)
            {
                clipper.ClipRect(clip_begin, clip_end, ref v_begin_clipped, ref v_end_clipped, ref uv_begin_clipped, ref uv_end_clipped);
            }

            Vector3[] vertices = new Vector3[4];
            Vector2[] uvs = new Vector2[4];
            Color32[] colors = new Color32[4];
            int[] triangles = new int[6];

            vertices[0] = new Vector3(v_begin_clipped.x, v_end_clipped.y, 0f);
            vertices[1] = new Vector3(v_begin_clipped.x, v_begin_clipped.y, 0f);
            vertices[2] = new Vector3(v_end_clipped.x, v_end_clipped.y, 0f);
            vertices[3] = new Vector3(v_end_clipped.x, v_begin_clipped.y, 0f);
            colors[0] = color;
            colors[1] = color;
            colors[2] = color;
            colors[3] = color;

            uvs[0] = new Vector2(uv_begin_clipped.x, uv_end_clipped.y);
            uvs[1] = new Vector2(uv_begin_clipped.x, uv_begin_clipped.y);
            uvs[2] = new Vector2(uv_end_clipped.x, uv_end_clipped.y);
            uvs[3] = new Vector2(uv_end_clipped.x, uv_begin_clipped.y);

            // face
            if (align == MeshAlign.Left)
            {
                // Left-aligned quads use the opposite winding, the same as the cached meshes.
                triangles[0] = 3;
                triangles[1] = 2;
                triangles[2] = 0;
                triangles[3] = 1;
                triangles[4] = 3;
                triangles[5] = 0;
            }
            else
            {
                triangles[0] = 0;
                triangles[1] = 2;
                triangles[2] = 3;
                triangles[3] = 0;
                triangles[4] = 3;
                triangles[5] = 1;
            }


            Mesh mesh;
            // In play mode an owned mesh is reused and rewritten; otherwise, including when a
            // shared cached mesh was assigned, a new mesh is made. In edit mode a new mesh is
            // always made and the old owned one destroyed.
            if (Application.isPlaying)
            {
                if (mf.sharedMesh != null && mf.sharedMesh.hideFlags == HideFlags.HideAndDontSave)
                {
                    mesh = mf.sharedMesh;
                }
                else
                {
                    mesh = new Mesh();
                    mf.sharedMesh = mesh;
                }
            }
            else
            {
                mesh = new Mesh();
                if (mf.sharedMesh != null)
                {
                    if (mf.sharedMesh.hideFlags == HideFlags.HideAndDontSave)
                    {
                        DestroyImmediate(mf.sharedMesh);
                        mf.sharedMesh = null;
                    }
                }
                mf.sharedMesh = mesh;
            }
            mesh.MarkDynamic();
            mesh.Clear();
            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.colors32 = colors;
            mesh.triangles = triangles;
            // HideAndDontSave marks the mesh as owned by this sprite; UpdateMesh and OnDestroy
            // destroy only meshes that carry this flag.
            mesh.hideFlags = HideFlags.HideAndDontSave;


            // 참조가 새로 할당되었으니...
            MarkGarbageCollect();

            use_cached = false;

            // Reached by both paths. mr.sharedMaterial is used right after, so the renderer needs
            // a material by this point.
            RenewMaterial:
            if (renew_material)
            {
                MatManager.RenewMaterial(mr, shader, texture, 
                        (int)render_queue + render_queue_offset );
                renew_material = false;
            }
            mr.sharedMaterial.color = color;

            if (alpha_fading)
            {
                CreateAlphaFadingMaterial();
            }

            // The renderer stays hidden while a texture load is pending or in flight, and while
            // the own clipper reports Invisible.
            if (!deferred_load && !deferred_loading)
            {
                if (clipper != null)
                {
                    if (last_clip_state != ClipState.Invisible)
                        mr.enabled = true;
                }
                else
                {
                    mr.enabled = true;
                }
            }
        }

        public override void SetClipper(Clipper c)
        {
            clipper = c;
        }

        public override void SetParentClipper(Clipper c)
        {
            clipper_parent = c;
        }
        // additional
        public override Material CreateAlphaFadingMaterial()
        {
            // Copies the renderer's current material into alpha_fade_material once. On each call
            // it picks the material-colour shader (the grayscale variant when the sprite uses the
            // grayscale shader), syncs texture, render queue and fading colour, and makes it the
            // shared material. Returns null while no renderer or material exists.
            if (mr != null)
            {
                if (mr.sharedMaterial != null)
                {
                    if (alpha_fade_material == null)
                    {
                        alpha_fade_material = new Material(mr.sharedMaterial);
                    }
                    if (shader == Shader.Find("DSCommon/UI/Grayscale"))
                    {
                        alpha_fade_material.shader = Shader.Find("DSCommon/UI/Grayscale-MColor");
                    }
                    else
                    {
                        alpha_fade_material.shader = Shader.Find("DSCommon/UI/MaterialColor");
                    }
                    if( alpha_fade_material.mainTexture != texture)
                        alpha_fade_material.mainTexture = texture;
                    if (alpha_fade_material.renderQueue != mr.sharedMaterial.renderQueue)
                        alpha_fade_material.renderQueue = mr.sharedMaterial.renderQueue;
                    if (alpha_fade_material.color != alpha_fading_color)
                        alpha_fade_material.color = alpha_fading_color;
                    alpha_fade_material.hideFlags = HideFlags.HideAndDontSave;
                    mr.sharedMaterial = alpha_fade_material;
                    return alpha_fade_material;
                }
            }
            return null;
        }
        /// <summary>
        /// Setting alpha_fading makes later material renewals in UpdateMesh and ApplyTexture
        /// re-apply the fade material.
        /// </summary>
        public override void StartAlphaFading(Color start_color)
        {
            alpha_fading = true;
            alpha_fading_color = start_color;
            CreateAlphaFadingMaterial();
        }
        /// <summary>
        /// Replaces the fade material with the normal one from MatManager for the current shader,
        /// texture and queue. The fade material is kept and reused by the next StartAlphaFading
        /// until OnDestroy frees it.
        /// </summary>
        public override void EndAlphaFading()
        {
            alpha_fading = false;
            if (mr != null)
            {
                mr.sharedMaterial = null;
            }
            if (mr != null && shader != null)
            {
                mr.sharedMaterial = MatManager.Find_n_Create( shader, texture, (int)render_queue + render_queue_offset);
            }
        }
        /// <summary>
        /// Changes the colour of whatever material the renderer shares, which while fading is
        /// alpha_fade_material; the colour is also stored so CreateAlphaFadingMaterial keeps it.
        /// </summary>
        public override void SetAlphaFading(Color c)
        {
            if (mr != null)
            {
                if (mr.sharedMaterial != null)
                {
                    mr.sharedMaterial.color = c;
                    alpha_fading_color = c;
                }
            }
        }
        /// <summary>
        /// Takes effect through the material renewal in the next MakeSprite and UpdateMesh cycle.
        /// </summary>
        public override void MoveRenderQueueOffset(int delta)
        {
            render_queue_offset += delta;
            rebuild_sprite = true;
            renew_material = true;
        }

        /// <summary>
        /// Widens the UV rectangle to count texture widths and scales x by the same factor from
        /// ori_scale, so each repeat keeps the single-sprite width. Example: count 3 with uv_pos
        /// (0,0) gives UV x from 0 to 3 and a scale x of 3 × ori_scale.x. repeat_mode keeps
        /// UpdateMesh from using a shared mesh.
        /// </summary>
        public void SetRepeatCount(int count)
        {
            // SetUVSize does nothing while shader or texture is null, but the scale below still
            // changes.
            SetUVSize(count, 1f);

            Vector3 scale = new Vector3(ori_scale.x * count, transform.localScale.y, transform.localScale.z);
            this.gameObject.transform.localScale = scale;

            // Rebuilds at once instead of waiting for the next LateUpdate.
            MakeSprite();
            repeat_mode = true;


        }
    }
}
