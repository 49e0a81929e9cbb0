/*
 * Tests AlphaFader: fading every renderer under a panel and reporting the end, and the static
 * back-button registry that ApplyBackButton walks. Buttons made by Back are recorded, so Dispose
 * can pop them from that registry and restore the input layer, keeping static state from reaching
 * the next test.
 */
using System.Collections.Generic;
using UnityEngine;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	public class FadeReceiver : MonoBehaviour
	{
		public List<string> calls = new List<string>();
		void OnFadeEnd(bool fade_out) { calls.Add(fade_out ? "out" : "in"); }
		void OnBack(ButtonControl b) { calls.Add(b.name); }
	}

	public class FadeTests : EngineTest
	{
		/// <summary>
		/// Field initialisers run before the constructor, so this captures the layer in force when
		/// the test began.
		/// </summary>
		readonly int saved_layer = InputModule.layer;
		readonly List<ButtonControl> buttons = new List<ButtonControl>();
		readonly FadeReceiver rec;

		public FadeTests()
		{
			rec = new GameObject("receiver").AddComponent<FadeReceiver>();
		}

		public override void Dispose()
		{
			foreach (ButtonControl b in buttons)
				AlphaFader.PopLocalBackButtonDepth(b);
			InputModule.layer = saved_layer;
			base.Dispose();
		}

		static float Alpha(Component c)
		{
			return c.GetComponent<MeshRenderer>().sharedMaterial.color.a;
		}

		[Fact]
		public void FadeInTintsEveryRendererAndEndsWithOnFadeEnd()
		{
			AlphaFader f = Make<AlphaFader>("panel", x => x.fade_duration = 0.5f);
			FadeReceiver own = f.gameObject.AddComponent<FadeReceiver>();
			f.SetCallback(rec.gameObject);
			MeshSprite s = Make<MeshSprite>("sprite", x => { x.shader = Shader.Find("DSCommon/UI/Basic"); x.texture = new Texture2D(8, 8); }, f.transform);
			TextLabel l = Make<TextLabel>("label", x => { x.font = new Font("Arial"); x.text = "Hi"; }, f.transform);
			Frames();
			Material shared = s.GetComponent<MeshRenderer>().sharedMaterial;
			f.FadeIn();
			Frames(15);
			// 15 frames are 0.25 s of the 0.5 s fade, so both the sprite and the label are at half
			// alpha.
			Assert.Equal(0.5f, Alpha(s), 3);
			Assert.Equal(0.5f, Alpha(l), 3);
			// During the fade the sprite draws with a separate colour material, while its original
			// shared material keeps alpha 1.
			Assert.Equal("DSCommon/UI/MaterialColor", s.GetComponent<MeshRenderer>().sharedMaterial.shader.name);
			Assert.Equal(1f, shared.color.a);
			Assert.True(f.IsFadingIn());
			Frames(16);
			// OnFadeEnd(false) reaches both the panel's own receiver and the callback object, and
			// the original material is back in place.
			Assert.Equal(new[] { "in" }, own.calls);
			Assert.Equal(new[] { "in" }, rec.calls);
			Assert.Same(shared, s.GetComponent<MeshRenderer>().sharedMaterial);
			f.FadeOut();
			Frames(31);
			Assert.Equal(new[] { "in", "out" }, rec.calls);
		}

		[Fact]
		public void ZeroDurationFadesInATenthOfASecond()
		{
			AlphaFader f = Make<AlphaFader>("panel", x => x.fade_duration = 0f);
			MeshSprite s = Make<MeshSprite>("sprite", x => { x.shader = Shader.Find("DSCommon/UI/Basic"); x.texture = new Texture2D(8, 8); }, f.transform);
			Frames();
			f.FadeIn();
			Frames(3);
			// Three frames (0.05 s) give half alpha, so a zero duration fades over 0.1 s.
			Assert.Equal(0.5f, Alpha(s), 3);
		}

		ButtonControl Back(string name, int layer)
		{
			ButtonControl b = Make<ButtonControl>(name, x =>
			{
				x.scale_pivot = x.transform;
				x.col = x.gameObject.AddComponent<BoxCollider>();
				x.input_layer = layer;
				x.SetCallback(rec.gameObject, "OnBack");
			});
			buttons.Add(b);
			return b;
		}

		static AlphaFader Panel(ButtonControl b)
		{
			return Make<AlphaFader>("panel", x => x.synced_back_button = b);
		}

		[Fact]
		public void BackButtonClicksTheTopOpenPanel()
		{
			InputModule.layer = 0;
			AlphaFader p1 = Panel(Back("b1", 0));
			AlphaFader p2 = Panel(Back("b2", 0));
			// Nothing is faded in, so there is no panel to close.
			Assert.False(AlphaFader.ApplyBackButton());
			p1.FadeIn();
			p2.FadeIn();
			// The panel faded in last is on top, so b2 is clicked.
			Assert.True(AlphaFader.ApplyBackButton());
			Assert.Equal(new[] { "b2" }, rec.calls);
			Touch(new Vector2(10f, 10f), TouchPhase.Moved);
			// While a touch is moving, the call still returns true but clicks nothing.
			Assert.True(AlphaFader.ApplyBackButton());
			Assert.Single(rec.calls);
			Input.SetTouches();
			p2.FadeOut();
			AlphaFader.ApplyBackButton();
			Assert.Equal(new[] { "b2", "b1" }, rec.calls);
			p1.FadeOut();
			Assert.False(AlphaFader.ApplyBackButton());
		}

		[Fact]
		public void BackButtonClosesPopupsAboveTheInputLayerFirst()
		{
			InputModule.layer = 0;
			Panel(Back("base", 0)).FadeIn();
			Panel(Back("popup", 1)).FadeIn();
			// The popup's button is on layer 1, above the current layer 0; one call clicks it
			// first and then the base button.
			Assert.True(AlphaFader.ApplyBackButton());
			Assert.Equal(new[] { "popup", "base" }, rec.calls);
		}
	}
}
