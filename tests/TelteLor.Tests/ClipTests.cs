/*
 * Tests how Clipper boxes cut and hide text labels, sprites and gauges set up beneath them with
 * Clipper.Setup_R. States are read as Entire, Partial or Invisible, and mesh vertices, UVs and
 * colors show how a partial item is cut. Nested lists, scroll board rows and ClipCache share clip
 * results across several renderers.
 */
using System.Linq;
using UnityEngine;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	public class ClipTests : EngineTest
	{
		readonly Texture2D tex = new Texture2D(8, 8);

		/// <summary>
		/// The collider size sets the box, centered on x; a width of 4 covers x from x - 2 to x +
		/// 2.
		/// </summary>
		static Clipper Box(float x, float w, float h, Transform parent = null)
		{
			Clipper c = Make<Clipper>("clipper", null, parent);
			c.transform.position = new Vector3(x, 0f, 0f);
			c.collider.size = new Vector3(w, h, 1f);
			return c;
		}

		static TextLabel Label(string text, float x, Transform parent = null)
		{
			TextLabel l = Make<TextLabel>("label", t => { t.font = new Font("Arial"); t.outline = false; t.text = text; }, parent);
			l.transform.position = new Vector3(x, 0f, 0f);
			return l;
		}

		MeshSprite Sprite(float x, Transform parent = null, ClipCache cache = null)
		{
			MeshSprite s = Make<MeshSprite>("sprite", m => { m.shader = Shader.Find("DSCommon/UI/Basic"); m.texture = tex; m.clip_cache = cache; }, parent);
			s.transform.position = new Vector3(x, 0f, 0f);
			return s;
		}

		static Mesh MeshOf(Component c)
		{
			return c.GetComponent<MeshFilter>().sharedMesh;
		}

		/// <summary>
		/// Visibility is read from the MeshRenderer's enabled flag.
		/// </summary>
		static bool Shown(Component c)
		{
			return c.GetComponent<MeshRenderer>().enabled;
		}

		[Fact]
		public void ClipperCutsLettersAndQuadsAndHidesWhatIsOutside()
		{
			Clipper clip = Box(0f, 4f, 2f);
			Transform list = new GameObject("list").transform;
			TextLabel label = Label("Hello", 0f, list);
			MeshSprite sprite = Sprite(0f, list);
			SpriteGauge gauge = Make<SpriteGauge>("gauge", g => { g.shader = Shader.Find("DSCommon/UI/Basic"); g.texture = tex; }, list);
			Clipper.Setup_R(list.gameObject, clip);
			Frames();
			Assert.Equal(ClipState.Entire, label.GetClipState());
			Assert.Equal(ClipState.Entire, sprite.GetLastClipState());
			Assert.True(Shown(label) && Shown(sprite) && Shown(gauge));

			// Moved by 2.5, the box's right edge at x = 2 lies 0.5 left of the items' local
			// origin, so their meshes end at local x = -0.5.
			list.position = new Vector3(2.5f, 0f, 0f);
			Frames();
			Assert.Equal(ClipState.Partial, label.GetClipState());
			Assert.Equal(-0.5f, MeshOf(label).vertices.Max(v => v.x), 4);
			// Letters outside the box are hidden with alpha 0 rather than removed.
			Assert.Contains(MeshOf(label).colors32, c => c.a == 0);
			Assert.Equal(ClipState.Partial, sprite.GetLastClipState());
			Assert.Equal(-0.5f, MeshOf(sprite).vertices.Max(v => v.x), 4);
			// The sprite's UVs are cut along with it and end at 0.25.
			Assert.Equal(0.25f, MeshOf(sprite).uv.Max(v => v.x), 4);
			Assert.True(Shown(label) && Shown(sprite) && Shown(gauge));

			// At x = 10 everything is outside the box and every renderer, the gauge's included, is
			// turned off.
			list.position = new Vector3(10f, 0f, 0f);
			Frames();
			Assert.Equal(ClipState.Invisible, label.GetClipState());
			Assert.Equal(ClipState.Invisible, sprite.GetLastClipState());
			Assert.False(Shown(label) || Shown(sprite) || Shown(gauge));
		}

		[Fact]
		public void NestedListsClipByTheOverlapOfBothBoxes()
		{
			Clipper outer = Box(0f, 4f, 2f);
			Transform outer_root = new GameObject("outer").transform;
			Transform inner_root = new GameObject("inner").transform;
			inner_root.SetParent(outer_root, false);
			// The inner box covers x 1 to 5 and the outer box -2 to 2, so only 1 to 2 lies in
			// both.
			Clipper inner = Box(3f, 4f, 2f);
			// At 1.5 this label is inside the overlap; the one at 4 is inside the inner box but
			// outside the outer one, so it is invisible.
			TextLabel inside = Label("ab", 1.5f, inner_root);
			TextLabel outside = Label("ab", 4f, inner_root);
			Clipper.Setup_R(outer_root.gameObject, outer);
			Clipper.Setup_R(inner_root.gameObject, inner);
			Frames();
			Assert.Same(inner, outside.clipper);
			Assert.Same(outer, outside.clipper_parent);
			Assert.Equal(ClipState.Entire, inside.GetClipState());
			Assert.True(Shown(inside));
			Assert.Equal(ClipState.Invisible, outside.GetClipState());
			Assert.False(Shown(outside));
		}

		[Fact]
		public void RowClipStateIsTestedOncePerFrameForAllItsRenderers()
		{
			Clipper clip = Box(0f, 4f, 2f);
			ScrollBoardControl board = Make<ScrollBoardControl>("board", b => b.scroll_root = b.transform);
			// The row is 0.5 high at y = 0.75, inside the box's y range of -1 to 1.
			ScrollBoardItem row = Make<ScrollBoardItem>("row", r => { r.owner = board; r.target_height = 0.5f; });
			row.transform.position = new Vector3(0f, 0.75f, 0f);
			TextLabel label = Label("Hello World", 0f);
			label.transform.SetParent(row.transform, false);
			Clipper.Setup_R(row.gameObject, clip);
			Frames();
			Assert.Equal(ClipState.Entire, label.GetClipState());
			// The label is 5.5 wide, more than the box's 4, yet it is not cut, because the row's
			// state applies to all its renderers.
			Assert.Equal(5.5f, MeshOf(label).vertices.Max(v => v.x) - MeshOf(label).vertices.Min(v => v.x), 4);

			row.transform.position = new Vector3(0f, 10f, 0f);
			Frames();
			Assert.Equal(ClipState.Invisible, label.GetClipState());
			Assert.False(Shown(label));

			// Asked again without a frame, the row keeps answering Partial for the clipper even
			// after moving back; without a clipper it reports Entire.
			Assert.Equal(ClipState.Partial, row.GetState(clip));
			row.transform.position = new Vector3(0f, 0.75f, 0f);
			Assert.Equal(ClipState.Partial, row.GetState(clip));
			Assert.Equal(ClipState.Entire, row.GetState(null));
		}

		[Fact]
		public void SpritesSharingAClipCacheTakeTheFirstTestOfTheFrame()
		{
			Frames();
			Clipper clip = Box(0f, 4f, 2f);
			ClipCache cache = new GameObject("cache").AddComponent<ClipCache>();
			Transform list = new GameObject("list").transform;
			MeshSprite first = Sprite(0f, list, cache);
			// The second sprite sits at x = 10, outside the box, but shares the cache with the
			// first.
			MeshSprite second = Sprite(10f, list, cache);
			Clipper.Setup_R(list.gameObject, clip);
			Frames();
			Assert.Equal(ClipState.Entire, first.GetLastClipState());
			// The cached Entire from the first sprite's test is used for the second sprite, which
			// stays shown.
			Assert.Equal(ClipState.Entire, second.GetLastClipState());
			Assert.True(Shown(second));
		}
	}
}
