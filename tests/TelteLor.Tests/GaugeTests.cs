/*
 * Drives SpriteGauge and ThreeColorGauge through the engine loop and checks the resulting mesh
 * vertices, UVs, transforms and fill values. Gauge builds a textured gauge with optional extra
 * setup and parent, and Three nests three such gauges under one ThreeColorGauge. Every assertion
 * reads state that appears only after the listed calls and the frames that follow them.
 */
using UnityEngine;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	public class GaugeTests : EngineTest
	{
		/// <summary>
		/// Three distinct textures; the three-colour tests hand the whole array to tex_gauge, so
		/// each segment can be checked against one of them by reference.
		/// </summary>
		readonly Texture2D[] texs = { new Texture2D(8, 8), new Texture2D(8, 8), new Texture2D(8, 8) };

		SpriteGauge Gauge(System.Action<SpriteGauge> setup = null, Transform parent = null)
		{
			// The caller's setup runs after the shader and texture are set, so it can override
			// either of them.
			return Make<SpriteGauge>("gauge", g => { g.shader = Shader.Find("DSCommon/UI/Basic"); g.texture = texs[0]; if (setup != null) setup(g); }, parent);
		}

		static Mesh MeshOf(Component c)
		{
			return c.GetComponent<MeshFilter>().sharedMesh;
		}

		[Fact]
		public void GaugeEasesToTheValueAndJumpsWithSetGaugeNow()
		{
			SpriteGauge g = Gauge();
			g.SetGaugeNow(0.2f);
			Frames();
			Assert.Equal(8, MeshOf(g).vertices.Length);
			// Vertex 6 is the fill edge; both of this test's checks fit x = -1 + 2 × value, so 0.2
			// gives -0.6 and 0.8 gives 0.6.
			Assert.Equal(-0.6f, MeshOf(g).vertices[6].x, 4);
			Assert.Same(texs[0], g.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
			g.SetGauge(0.8f);
			Frames();
			// SetGauge eases toward the value: one frame covers only 0.1 of the 0.6 gap, and 120
			// frames settle exactly on 0.8.
			Assert.Equal(0.3f, g.cur_gauge, 3);
			Frames(120);
			Assert.Equal(0.8f, g.cur_gauge);
			Assert.Equal(0.6f, MeshOf(g).vertices[6].x, 4);
		}

		[Theory]
		[InlineData(SpriteGauge.AlignH.Center, 0.05f, -0.9f, 0.025f)]
		[InlineData(SpriteGauge.AlignH.Left, 0.5f, 1f, 0.5f)]
		[InlineData(SpriteGauge.AlignH.Right, 0.95f, -1.9f, 0.975f)]
		public void FillEdgeFollowsAlignAndTheThreeSlices(SpriteGauge.AlignH align, float value, float edge_x, float edge_u)
		{
			// Each row pairs an alignment and a fill value with the expected x and u of the fill
			// edge, with margins set in both position and UV.
			SpriteGauge g = Gauge(x => { x.alignH = align; x.margin = 0.1f; x.margin_uv = 0.05f; });
			g.SetGaugeNow(value);
			Frames();
			Assert.Equal(edge_x, MeshOf(g).vertices[6].x, 4);
			Assert.Equal(edge_u, MeshOf(g).uv[6].x, 4);
		}

		[Fact]
		public void FixedModeMovesAtConstantSpeedToAClampedTarget()
		{
			// Fixed mode steps at a constant rate instead of easing: SetGauge(1.5) is clamped to a
			// target of 1, and 30 frames from 0 cover half the bar.
			SpriteGauge g = Gauge(x => x.update_type = SpriteGauge.UpdateType.Fixed);
			g.SetGaugeNow(0f);
			g.SetGauge(1.5f);
			Frames(30);
			Assert.Equal(1f, g.target_gauge);
			Assert.Equal(0.5f, g.cur_gauge, 3);
		}

		ThreeColorGauge Three()
		{
			return Make<ThreeColorGauge>("three", t =>
			{
				t.gauges = new SpriteGauge[3];
				t.line_gap = new Transform[2];
				// The child gauges are made under the ThreeColorGauge's transform, while the gap
				// transforms are left unparented.
				for (int i = 0; i < 3; i++)
					t.gauges[i] = Gauge(null, t.transform);
				for (int i = 0; i < 2; i++)
					t.line_gap[i] = new GameObject("gap").transform;
				t.tex_gauge = texs;
			});
		}

		[Fact]
		public void ThreeColorGaugeSpreadsTheFillOverItsSegments()
		{
			ThreeColorGauge t = Three();
			// The values 50, 30 and 20 share a bar of scale 3, giving scales 1.5, 0.9 and 0.6.
			// Each scale unit spans 2 in x, so segment 1 starts at 1.5 × 2 = 3, and segment 2 and
			// the second gap start at 3 + 0.9 × 2 = 4.8.
			t.Setup(new byte[] { 1, 2, 3 }, 50, 30, 20);
			Assert.Equal(1.5f, t.gauges[0].transform.localScale.x, 4);
			Assert.Equal(0.9f, t.gauges[1].transform.localScale.x, 4);
			Assert.Equal(3f, t.gauges[1].transform.localPosition.x, 4);
			Assert.Equal(4.8f, t.gauges[2].transform.localPosition.x, 4);
			Assert.Equal(4.8f, t.line_gap[1].localPosition.x, 4);
			Assert.True(t.line_gap[0].gameObject.activeSelf);
			Assert.Same(texs[2], t.gauges[2].texture);
			// 0.6 of the total 100 is 60: the first 50 fill segment 0, and the next 10 are a third
			// of segment 1's 30, so the current type becomes 2.
			t.SetGaugeNow(0.6f);
			Assert.Equal(1f, t.gauges[0].cur_gauge);
			Assert.Equal(1f / 3f, t.gauges[1].cur_gauge, 4);
			Assert.Equal(0f, t.gauges[2].cur_gauge);
			Assert.Equal(2, t.GetCurrentGuageType());
			// 90 leaves 10 for segment 2's 20, so that segment eases up to 0.5 and the current
			// type becomes 3.
			t.SetGauge(0.9f);
			Frames();
			Assert.InRange(t.gauges[2].cur_gauge, 0.01f, 0.49f);
			Frames(120);
			Assert.Equal(0.5f, t.gauges[2].cur_gauge, 4);
			Assert.Equal(3, t.GetCurrentGuageType());
		}

		[Fact]
		public void SameTypesDrawAsOneBar()
		{
			ThreeColorGauge t = Three();
			// Equal types merge into the first gauge at the full scale of 3, with the other gauges
			// at scale 0 and both gaps hidden.
			t.Setup(new byte[] { 2, 2, 2 }, 50, 30, 20);
			Assert.Equal(3f, t.gauges[0].transform.localScale.x, 4);
			Assert.Equal(0f, t.gauges[1].transform.localScale.x);
			Assert.False(t.line_gap[0].gameObject.activeSelf);
			Assert.False(t.line_gap[1].gameObject.activeSelf);
			t.SetGaugeNow(0.5f);
			Assert.Equal(0.5f, t.gauges[0].cur_gauge, 4);
		}

		[Fact]
		public void ThreeColorGaugeShowsAgainAfterASetupWithAllValuesZero()
		{
			ThreeColorGauge t = Three();
			// An all-zero setup collapses the bar; the setup that follows must lay the segments
			// out again from scratch.
			t.Setup(new byte[] { 1, 2, 3 }, 0, 0, 0);
			Assert.Equal(0f, t.gauges[0].transform.localScale.x);
			t.Setup(new byte[] { 1, 2, 3 }, 50, 30, 20);
			Assert.Equal(1.5f, t.gauges[0].transform.localScale.x, 4);
			Assert.Equal(4.8f, t.gauges[2].transform.localPosition.x, 4);
		}

		[Fact]
		public void DestroyedGaugeFreesItsFadeMaterial()
		{
			SpriteGauge g = Gauge();
			Frames();
			// Fading swaps in a material of the gauge's own, which is captured here before the
			// object is destroyed.
			g.StartAlphaFading(new Color(1f, 1f, 1f, 0.5f));
			Material fade = g.GetComponent<MeshRenderer>().sharedMaterial;
			Object.Destroy(g.gameObject);
			Frames();
			// Unity's equality reports a destroyed object as null, so this shows the fade material
			// was destroyed along with the gauge.
			Assert.True(fade == null);
		}
	}
}
