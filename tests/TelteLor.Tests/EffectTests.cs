/*
 * Tests screen fades, shared effect materials, texture scrolling, the Tool_Point gizmo box, and
 * the trail and lightning line effects, each by building components with Make and stepping frames.
 * The timing checks rely on a frame lasting 1/60 s, so 15 frames are 0.25 s and 60 frames one
 * second. MatManager keeps a static material cache, which the constructor and Dispose both clear
 * so materials from one test never satisfy another test's identity checks.
 */
using System.Collections.Generic;
using UnityEngine;
using TelteLor.Scene;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	public class EffectTests : EngineTest
	{
		public EffectTests()
		{
			MatManager.CleanUp();
		}

		public override void Dispose()
		{
			MatManager.CleanUp();
			base.Dispose();
		}

		static void Near(Vector3 expected, Vector3 actual, float tol = 1e-3f)
		{
			Assert.True((expected - actual).magnitude < tol, "expected " + expected + " got " + actual);
		}

		[Fact]
		public void StartEffectFadesInSignalsThenFadesBackAndDeactivates()
		{
			SceneCalls rec = new GameObject("rec").AddComponent<SceneCalls>();
			FadeScreenEffect f = Make<FadeScreenEffect>("fade", c =>
			{
				c.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("fade"));
				c.fade_duration = 0.5f;
				c.reverse_delay_time = 0.25f;
				c.callback_object = rec.gameObject;
			});
			Renderer r = f.GetComponent<Renderer>();
			Frames();
			Assert.False(r.enabled);
			f.StartEffect(true);
			// 15 frames are half of the 0.5 s fade, so alpha is near 0.5 and the callback has not
			// fired yet.
			Frames(15);
			Assert.True(r.enabled);
			Assert.InRange(r.sharedMaterial.color.a, 0.45f, 0.55f);
			Assert.Empty(rec.got);
			Frames(16);
			Assert.Equal(new[] { "fade" }, rec.got);
			// 41 frames in, inside the 0.25 s reverse delay, the colour is full white.
			Frames(10);
			Assert.Equal(Color.white, r.sharedMaterial.color);
			// After the delay, a second 0.5 s fade runs, so by 91 frames (about 1.5 s) the object
			// is inactive and fully transparent, with no second callback.
			Frames(50);
			Assert.False(f.gameObject.activeSelf);
			Assert.Equal(new Color(0f, 0f, 0f, 0f), r.sharedMaterial.color);
			Assert.Single(rec.got);
		}

		[Fact]
		public void ZeroDurationFadesAtTenPerSecondAfterTheStartDelay()
		{
			FadeScreenEffect f = Make<FadeScreenEffect>("fade", c =>
			{
				c.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("fade"));
				c.start_delay_time = 0.1f;
			});
			Renderer r = f.GetComponent<Renderer>();
			f.StartEffect(false);
			// Six frames are exactly the 0.1 s start delay, and the renderer is still off.
			Frames(6);
			Assert.False(r.enabled);
			// Three more frames put the fade 0.05 s in; at ten per second for a zero duration,
			// that gives alpha about 0.5.
			Frames(3);
			Assert.True(r.enabled);
			Assert.InRange(r.sharedMaterial.color.a, 0.4f, 0.6f);
			Frames(4);
			Assert.False(f.gameObject.activeSelf);
			Assert.Equal(Color.white, r.sharedMaterial.color);
		}

		[Fact]
		public void ModifiersShareOneCachedMaterialAndOffsetsScroll()
		{
			Shader s = Shader.Find("DSCommon/Effect");
			Texture tex = new Texture2D(4, 4);
			Material plain = new Material(Shader.Find("Diffuse"));
			Renderer[] rs = new Renderer[2];
			for (int i = 0; i < 2; ++i)
			{
				rs[i] = Make<MaterialModifier>("m" + i, c =>
				{
					c.gameObject.AddComponent<MeshRenderer>().sharedMaterial = plain;
					c.shader = s;
					c.texture = tex;
					c.render_queue = QueueTag.Transparent;
					c.render_queue_offset = 2;
				}).GetComponent<Renderer>();
			}
			// Both modifiers ask for the same shader, texture and queue, so both get one cached
			// material in place of plain.
			Material m = rs[0].sharedMaterial;
			Assert.Same(m, rs[1].sharedMaterial);
			Assert.Same(s, m.shader);
			Assert.Same(tex, m.mainTexture);
			// Transparent plus an offset of 2 gives queue 3002.
			Assert.Equal(3002, m.renderQueue);

			// plain is no longer on either renderer but still scrolls through mat; the second
			// animation goes through rs[1] and so moves the shared material m.
			Make<MaterialOffsetAnimation>("scroll", c => { c.mat = plain; c.speed = new Vector2(1.5f, 0f); });
			Make<MaterialOffsetAnimation2>("scroll2", c => { c.renderer = rs[1]; c.speed = new Vector2(0f, -0.3f); });
			Frames(60);
			// After one second, 1.5 has wrapped to 0.5 and -0.3 to 0.7, so the offsets wrap into
			// the unit range.
			Near(new Vector3(0.5f, 0f), plain.mainTextureOffset);
			Near(new Vector3(0f, 0.7f), m.mainTextureOffset);
		}

		[Fact]
		public void MatManagerKeysOnShaderTextureAndQueue()
		{
			Shader s = Shader.Find("DSCommon/Effect");
			Texture t = new Texture2D(4, 4);
			Material a = MatManager.Find_n_Create(s, t, 3000);
			Assert.Same(a, MatManager.Find_n_Create(s, t, 3000));
			// A change in queue, texture or shader gives a different material, and a null shader
			// gives none.
			Assert.NotSame(a, MatManager.Find_n_Create(s, t, 3001));
			Assert.NotSame(a, MatManager.Find_n_Create(s, null, 3000));
			Assert.NotSame(a, MatManager.Find_n_Create(Shader.Find("Other"), t, 3000));
			Assert.Null(MatManager.Find_n_Create(null, t, 3000));

			MeshRenderer r = new GameObject("r").AddComponent<MeshRenderer>();
			r.sharedMaterial = a;
			// RenewMaterial returns false when the renderer already holds the matching material,
			// and true when it swapped in another.
			Assert.False(MatManager.RenewMaterial(r, s, t, 3000));
			Assert.True(MatManager.RenewMaterial(r, s, t, 3001));
			Assert.Equal(3001, r.sharedMaterial.renderQueue);

			// Discarding drops a from the cache, so the same key builds a new material.
			MatManager.DiscardMaterial(a);
			Assert.NotSame(a, MatManager.Find_n_Create(s, t, 3000));
			// Outside play mode nothing is cached, and every call builds a fresh material.
			Application.isPlaying = false;
			Assert.NotSame(MatManager.Find_n_Create(s, t, 3000), MatManager.Find_n_Create(s, t, 3000));
		}

		[Fact]
		public void AMatchingMaterialIsKeptAndRecreateReachesInactiveChildrenWithTheirTint()
		{
			Shader s = Shader.Find("DSCommon/Effect");
			Material own = new Material(s) { renderQueue = 3000 };
			MaterialModifier mod = Make<MaterialModifier>("m", c =>
			{
				c.gameObject.AddComponent<MeshRenderer>().sharedMaterial = own;
				c.shader = s;
				c.render_queue = QueueTag.Transparent;
			});
			// own already has the requested shader and queue, and no texture is asked for, so the
			// modifier keeps it rather than taking a cached one.
			Assert.Same(own, mod.GetComponent<Renderer>().sharedMaterial);

			GameObject child = new GameObject("child");
			child.transform.SetParent(mod.transform);
			child.SetActive(false);
			MeshRenderer cr = child.AddComponent<MeshRenderer>();
			cr.sharedMaterial = new Material(Shader.Find("Tinted"));
			cr.sharedMaterial.SetColor("_TintColor", Color.red);
			MeshRenderer blue = new GameObject("blue").AddComponent<MeshRenderer>();
			blue.transform.SetParent(mod.transform);
			blue.sharedMaterial = new Material(Shader.Find("Tinted"));
			blue.sharedMaterial.SetColor("_TintColor", Color.blue);
			// Overlay plus 1 gives 4001; the call reaches the inactive child, and the red and blue
			// tints stay with their own renderers.
			MaterialModifier.RecreateMaterial_RenderQueue(mod.transform, QueueTag.Overlay, 1);
			Assert.Equal(4001, mod.GetComponent<Renderer>().sharedMaterial.renderQueue);
			Assert.Equal(4001, cr.sharedMaterial.renderQueue);
			Assert.Equal(Color.red, cr.sharedMaterial.GetColor("_TintColor"));
			Assert.Equal(Color.blue, blue.sharedMaterial.GetColor("_TintColor"));
		}

		[Fact]
		public void ToolPointClampsAndPicksInsideItsBoxAndDrawsIt()
		{
			Tool_Point to = Make<Tool_Point>("to");
			to.transform.position = new Vector3(0f, 0f, 5f);
			// The box is centred at position plus center, (1, 3, 3), with half sizes extent, so it
			// spans x 0..2, y 2.5..3.5 and z 1..5.
			Tool_Point p = Make<Tool_Point>("p", c => { c.extent = new Vector3(1f, 0.5f, 2f); c.center = new Vector3(0f, 1f, 0f); c.path_to = to; });
			p.transform.position = new Vector3(1f, 2f, 3f);
			Frames();
			// (9, 0, 3) is pulled to the x and y bounds; (0.5, 3, -4) is pulled only to the near z
			// face at 1.
			Near(new Vector3(2f, 2.5f, 3f), p.Clamp(new Vector3(9f, 0f, 3f)));
			Near(new Vector3(0.5f, 3f, 1f), p.Clamp(new Vector3(0.5f, 3f, -4f)));
			for (int i = 0; i < 200; ++i)
			{
				Vector3 v = p.GetRandomPos();
				Assert.InRange(v.x, 0f, 2f);
				Assert.InRange(v.y, 2.5f, 3.5f);
				Assert.InRange(v.z, 1f, 5f);
			}
			// The shapes drawn are the green wire cube (centre (1, 3, 3), full size 2 x 1 x 4), a
			// red segment ending half a unit along +z from that centre, and a blue line to path_to
			// at (0, 0, 5).
			p.SendMessage("OnDrawGizmos");
			List<Gizmos.Drawn> d = Gizmos.drawn;
			Assert.Equal(3, d.Count);
			Assert.Equal(Gizmos.Kind.WireCube, d[0].kind);
			Near(new Vector3(1f, 3f, 3f), d[0].a);
			Near(new Vector3(2f, 1f, 4f), d[0].b);
			Assert.Equal(Color.green, d[0].color);
			Near(new Vector3(1f, 3f, 3.5f), d[1].b);
			Assert.Equal(Color.red, d[1].color);
			Near(new Vector3(0f, 0f, 5f), d[2].b);
			Assert.Equal(Color.blue, d[2].color);
		}

		[Fact]
		public void MarginShrinksTheClampBoxAndNoPathDrawsNoPathLine()
		{
			Tool_Point p = Make<Tool_Point>("p");
			Frames();
			// The expected point fits a ±0.5 box around the origin shrunk by the margin: x 0.5 -
			// 0.2 = 0.3, z -0.5 + 0.1 = -0.4, y unchanged at 0.5.
			Near(new Vector3(0.3f, 0.5f, -0.4f), p.Clamp(new Vector3(5f, 5f, -5f), new Vector3(0.2f, 0f, 0.1f)));
			p.SendMessage("OnDrawGizmosSelected");
			Assert.Equal(2, Gizmos.drawn.Count);
		}

		[Fact]
		public void TrailsFollowTheLastPositionsAndLightningJitters()
		{
			TrailEffect t = Make<TrailEffect>("trail", c =>
			{
				c.segment_count = 3;
				c.color_begin = Color.red;
				c.width_end = 0.1f;
			});
			TrailLightningEffect l = Make<TrailLightningEffect>("bolt", c => { c.min_distance = 0.5f; c.jitter = 0.2f; c.max_pos_count = 4; });
			for (int i = 0; i < 5; ++i)
			{
				t.transform.position = l.transform.position = new Vector3(i, 0f, 0f);
				Frames();
			}
			LineRenderer tl = t.GetComponent<LineRenderer>();
			// With three segments only the last three positions, x = 2, 3 and 4, remain, oldest
			// first.
			Assert.Equal(3, tl.positionCount);
			for (int i = 0; i < 3; ++i)
				Near(new Vector3(i + 2, 0f, 0f), tl.GetPosition(i));
			Assert.Equal(Color.red, tl.startColor);
			Assert.Equal(0.1f, tl.endWidth);

			LineRenderer ll = l.GetComponent<LineRenderer>();
			// The bolt holds max_pos_count points, here x = 0 to 3, and its two end points carry
			// no jitter.
			Assert.Equal(4, ll.positionCount);
			Near(Vector3.zero, ll.GetPosition(0));
			Near(new Vector3(3f, 0f, 0f), ll.GetPosition(3));
			Vector3 before = ll.GetPosition(1);
			for (int i = 1; i < 3; ++i)
			{
				Vector3 off = ll.GetPosition(i) - new Vector3(i, 0f, 0f);
				// Each inner point is moved by a non-zero offset of at most jitter on every axis.
				Assert.True(off.magnitude > 0f && Mathf.Abs(off.x) <= 0.2f && Mathf.Abs(off.y) <= 0.2f && Mathf.Abs(off.z) <= 0.2f, off.ToString());
			}
			Frames();
			// With no jitter_interval set, point 1 has moved one frame later although the bolt did
			// not.
			Assert.True(before != ll.GetPosition(1));
		}

		[Fact]
		public void TrailFoldsUnusedPointsOntoTheNewest()
		{
			TrailEffect t = Make<TrailEffect>("trail", c => c.segment_count = 4);
			Frames();
			t.transform.position = new Vector3(1f, 0f, 0f);
			Frames();
			LineRenderer lr = t.GetComponent<LineRenderer>();
			// Index 0 is the oldest point, and the three slots not yet filled repeat the newest
			// position.
			Near(Vector3.zero, lr.GetPosition(0));
			for (int i = 1; i < 4; ++i)
				Near(new Vector3(1f, 0f, 0f), lr.GetPosition(i));
		}

		[Fact]
		public void LightningIgnoresSmallMovesAndItsStartFollowsTheOrigin()
		{
			Transform origin = new GameObject("origin").transform;
			TrailLightningEffect l = Make<TrailLightningEffect>("bolt", c => { c.min_distance = 0.5f; c.origin = origin; });
			Frames();
			l.transform.position = new Vector3(0.3f, 0f, 0f);
			origin.position = new Vector3(0f, 5f, 0f);
			Frames();
			LineRenderer lr = l.GetComponent<LineRenderer>();
			// A 0.3 move is under min_distance, so no point is added, and the single start point
			// sits on origin rather than on the effect.
			Assert.Equal(1, lr.positionCount);
			Near(new Vector3(0f, 5f, 0f), lr.GetPosition(0));
		}

		[Fact]
		public void TimedJitterGlidesAtJitterSpeed()
		{
			TrailLightningEffect l = Make<TrailLightningEffect>("bolt", c => { c.min_distance = 0.5f; c.jitter = 0.5f; c.jitter_interval = 0.2f; c.jitter_speed = 1f; });
			for (int i = 0; i < 3; ++i)
			{
				l.transform.position = new Vector3(i, 0f, 0f);
				Frames();
			}
			LineRenderer lr = l.GetComponent<LineRenderer>();
			Vector3 last = lr.GetPosition(1);
			float moved = 0f;
			for (int i = 0; i < 40; ++i)
			{
				Frames();
				float step = (lr.GetPosition(1) - last).magnitude;
				// jitter_speed 1 at 1/60 s per frame caps each step at 1/60.
				Assert.True(step <= 1f / 60f + 1e-4f, step.ToString());
				moved += step;
				last = lr.GetPosition(1);
				// The point stays inside the ±0.5 jitter cube around (1, 0, 0), whose corners are
				// 0.5·√3 away.
				Assert.True((last - new Vector3(1f, 0f, 0f)).magnitude <= 0.5f * Mathf.Sqrt(3f) + 1e-4f);
			}
			Assert.True(moved > 0.1f);
		}
	}
}
