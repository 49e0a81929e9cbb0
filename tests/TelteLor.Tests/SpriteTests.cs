/*
 * Tests MeshSprite quad building, UV and render-queue handling, material sharing, loading a
 * texture by path through the asset bundle cache, and freeing the fade material. AssetManager and
 * AssetBundleCache keep static state, so every writable static field of both types is captured
 * when the test instance is made and written back in Dispose; a test that rebuilds the singletons
 * therefore leaves nothing behind for the next one. The constructor also clears
 * MeshSprite._loading_texture and hooks Debug.onLog, so that failed-load messages can be asserted.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using UnityEngine;
using TelteLor.MiniJSON;
using TelteLor.Scene;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	public class SpriteTests : EngineTest
	{
		/// <summary>
		/// Literal and readonly statics are left out; only fields that SetValue can write back are
		/// captured.
		/// </summary>
		static readonly FieldInfo[] asset_statics = new[] { typeof(AssetManager), typeof(AssetBundleCache) }
			.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			.Where(f => !f.IsLiteral && !f.IsInitOnly).ToArray();
		/// <summary>
		/// Field initialisers run before the constructor body, so this snapshot is taken before the
		/// test touches any singleton.
		/// </summary>
		readonly object[] saved = asset_statics.Select(f => f.GetValue(null)).ToArray();
		readonly List<string> logs = new List<string>();
		readonly Texture2D tex = new Texture2D(64, 32);

		public SpriteTests()
		{
			// The flag is static and shared, so a load left in progress by an earlier test would
			// otherwise leak into this one.
			MeshSprite._loading_texture = false;
			Debug.onLog += OnLog;
		}

		public override void Dispose()
		{
			// Debug.onLog is static; unhooking it stops later logging from growing this instance's
			// list.
			Debug.onLog -= OnLog;
			base.Dispose();
			// Restores the values in the same order they were captured, since saved is indexed in
			// parallel with asset_statics.
			for (int i = 0; i < asset_statics.Length; i++)
				asset_statics[i].SetValue(null, saved[i]);
			MeshSprite._loading_texture = false;
		}

		void OnLog(LogType t, string m)
		{
			logs.Add(m);
		}

		MeshSprite Sprite(System.Action<MeshSprite> setup = null)
		{
			// Every sprite gets the shared 64x32 texture unless setup replaces it, which keeps
			// their materials shareable.
			return Make<MeshSprite>("sprite", s => { s.shader = Shader.Find("DSCommon/UI/Basic"); s.texture = tex; if (setup != null) setup(s); });
		}

		static Mesh MeshOf(Component c)
		{
			return c.GetComponent<MeshFilter>().sharedMesh;
		}

		// The UV rect of uv_pos (0.25,0.5) and uv_size 0.5: u 0.25..0.75, v 0..0.5.
		static void AssertQuarterRect(Mesh m)
		{
			Vector2[] uv = m.uv;
			Assert.Equal(0.25f, uv.Min(p => p.x));
			Assert.Equal(0.75f, uv.Max(p => p.x));
			Assert.Equal(0f, uv.Min(p => p.y));
			Assert.Equal(0.5f, uv.Max(p => p.y));
		}

		static MeshRenderer Renderer(Component c)
		{
			return c.GetComponent<MeshRenderer>();
		}

		[Fact]
		public void QuadIsAlignedColouredAndSharesItsMaterial()
		{
			// Left/Top puts the quad at x 0..1 with its lowest y at 0, while the default alignment
			// of b reaches down to -1.
			MeshSprite a = Sprite(s => { s.align = MeshSprite.MeshAlign.Left; s.align_v = MeshSprite.MeshAlignV.Top; });
			MeshSprite b = Sprite();
			MeshSprite c = Sprite(s => s.color = new Color32(255, 0, 0, 255));
			Frames();
			Vector3[] v = MeshOf(a).vertices;
			Assert.Equal(4, v.Length);
			Assert.Equal(0f, v.Min(p => p.x));
			Assert.Equal(1f, v.Max(p => p.x));
			Assert.Equal(0f, v.Min(p => p.y));
			Assert.Equal(-1f, MeshOf(b).vertices.Min(p => p.y));
			Material mat = Renderer(b).sharedMaterial;
			Assert.Same(tex, mat.mainTexture);
			Assert.Equal(3000, mat.renderQueue);
			// Sprites with the same shader and texture share one material object; c's colour goes
			// into vertex colours, not into the material.
			Assert.Same(mat, Renderer(a).sharedMaterial);
			Assert.Equal(new Color32(255, 0, 0, 255), MeshOf(c).colors32[0]);
			// A repeat count of 3 stretches the x scale to 3 and the u range to 0..3, so the
			// texture tiles three times.
			c.SetRepeatCount(3);
			Frames();
			Assert.Equal(3f, c.transform.localScale.x);
			Assert.Equal(3f, MeshOf(c).uv.Max(p => p.x));
		}

		[Fact]
		public void UvOffsetAndQueueOffsetReachMeshAndMaterial()
		{
			// A different texture gives this sprite a material of its own, so the queue offset
			// can't disturb the others.
			MeshSprite s = Sprite(x => { x.color = new Color32(0, 255, 0, 255); x.texture = new Texture2D(256, 128); });
			Frames();
			s.SetUVSize(0.5f, 0.5f);
			s.SetUV(0.25f, 0.5f);
			// The queue comes out as the default 3000 plus 5.
			s.MoveRenderQueueOffset(5);
			Frames();
			AssertQuarterRect(MeshOf(s));
			Assert.Equal(3005, Renderer(s).sharedMaterial.renderQueue);
		}

		[Fact]
		public void WhiteSpriteWithUvRectKeepsItsUvsAndWholeTextureSharesTheCachedQuad()
		{
			MeshSprite whole = Sprite();
			MeshSprite part = Sprite(x => { x.uv_pos = new Vector2(0.25f, 0.5f); x.uv_size = new Vector2(0.5f, 0.5f); });
			Frames();
			AssertQuarterRect(MeshOf(part));
			// A sprite covering the whole texture uses the cached quad, while one with a UV rect
			// builds its own mesh.
			Assert.StartsWith("meshsprite_cached", MeshOf(whole).name);
		}

		[Fact]
		public void TextureByPathLoadsFromTheCachedBundleWhileHidden()
		{
			const string key = "sprite-test-key";
			// A unique folder per run; persistentDataPath is set to its parent, so the cache
			// lookup ends up inside this folder.
			string cache = Path.Combine(Path.GetTempPath(), "telte_sprite_tests", System.Guid.NewGuid().ToString("N"), "res_caches");
			Directory.CreateDirectory(cache);
			Application.persistentDataPath = Path.GetDirectoryName(cache);
			JsonDic ver = new JsonDic();
			ver.Add("etc", 1.0);
			// The version file is named by the MD5 hash of its name and written with key; its etc
			// entry matches AssetType.etc.
			ver.WriteToFile(Path.Combine(cache, KYUtil.GetMD5HashFromString("ab_ver.json")), key);
			// The bundle is a zip named by a hash as well, holding a single image entry under ui/.
			using (ZipArchive zip = ZipFile.Open(Path.Combine(cache, KYUtil.GetMD5HashFromString("etc_android.dlu_0")), ZipArchiveMode.Create))
			using (Stream e = zip.CreateEntry("ui/sprite_test_icon.png").Open())
			{
				byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 8, 0, 0, 0, 4, 8, 6, 0, 0, 0 };
				e.Write(png, 0, png.Length);
			}
			// Clearing both singletons makes PrepareSingleton build fresh ones against the
			// temporary cache path; Dispose puts the old ones back.
			typeof(AssetManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			typeof(AssetBundleCache).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			AssetManager.PrepareSingleton(key);
			Frames(2);

			MeshSprite s = Sprite();
			Frames();
			// While the texture loads, the renderer stays disabled, and setting a colour in the
			// middle of the load must not re-enable it.
			s.SetTexture("icons/sprite_test_icon", AssetType.etc);
			Assert.False(Renderer(s).enabled);
			Frames();
			s.SetColor(new Color32(255, 0, 0, 255));
			Frames();
			Assert.False(Renderer(s).enabled);
			Frames(10);
			// Once the load finishes, the sprite shows, and the loaded texture is both its texture
			// and its material's main texture.
			Assert.True(Renderer(s).enabled);
			Assert.Equal(8, s.texture.width);
			Assert.Equal(4, s.texture.height);
			Assert.Same(s.texture, Renderer(s).sharedMaterial.mainTexture);

			MeshSprite again = Sprite();
			again.SetTexture("icons/sprite_test_icon", AssetType.etc);
			// A second request for the same path returns the same Texture2D at once, with no
			// frames needed.
			Assert.Same(s.texture, again.texture);
			Directory.Delete(Path.GetDirectoryName(cache), true);
		}

		[Fact]
		public void FailedLoadLeavesTheSpriteHidden()
		{
			MeshSprite s = Sprite();
			Frames();
			// For a missing path, the sprite stays hidden, keeps tex, logs the path and clears the
			// shared loading flag.
			s.SetTexture("icons/sprite_test_missing", AssetType.etc);
			Frames();
			s.SetColor(new Color32(255, 0, 0, 255));
			Frames(3);
			Assert.False(Renderer(s).enabled);
			Assert.Same(tex, s.texture);
			Assert.Contains(logs, m => m.Contains("cannot load texture icons/sprite_test_missing"));
			Assert.False(MeshSprite._loading_texture);
		}

		[Fact]
		public void FadingGrayscaleSpriteStaysGrayscaleAndFreesItsFadeMaterial()
		{
			MeshSprite s = Sprite(x => x.shader = Shader.Find("DSCommon/UI/Grayscale"));
			Frames();
			// The fade, applied by Invalidate, gives the sprite a material of its own using the
			// -MColor variant of its grayscale shader.
			s.StartAlphaFading(new Color(1f, 1f, 1f, 0.5f));
			s.Invalidate();
			Frames();
			Material fade = Renderer(s).sharedMaterial;
			Assert.Equal("DSCommon/UI/Grayscale-MColor", fade.shader.name);
			Object.Destroy(s.gameObject);
			Frames();
			// The comparison is Unity's overloaded ==, which reports a destroyed object as null,
			// so this shows the fade material died with the sprite.
			Assert.True(fade == null);
		}
	}
}
