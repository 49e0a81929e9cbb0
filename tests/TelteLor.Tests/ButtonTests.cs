/*
 * Tests ButtonControl touch handling: press scaling, down/click/up callbacks sent by method name
 * to ButtonCalls, and the click sound through SoundEffectModule. It also checks how enable state,
 * input layers, drags and clipping block a click. Touches are set in screen space with Touch and
 * ScreenOf, and the engine is stepped with Frames. InputModule.layer is static, so it is reset
 * both before and after each test.
 */
using System.Collections.Generic;
using UnityEngine;
using TelteLor.Audio;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	public class ButtonCalls : MonoBehaviour
	{
		public List<string> calls = new List<string>();
		void OnDown(ButtonControl b) { calls.Add("down"); }
		void OnClick(ButtonControl b) { calls.Add("click"); }
		void OnUp(ButtonControl b) { calls.Add("up"); }
	}

	public class ButtonTests : EngineTest
	{
		ButtonCalls rec;
		SoundEffectModule sfx;
		AudioClip clip;

		public ButtonTests()
		{
			// This value is static and shared by all tests, which is why Dispose resets it too.
			InputModule.layer = 0;
			clip = AudioClip.Create("click", 100, 1, 44100, false);
			rec = new GameObject("receiver").AddComponent<ButtonCalls>();
			sfx = Make<SoundEffectModule>("sfx", s => s.default_button_touch = AudioClip.Create("default", 100, 1, 44100, false));
		}

		public override void Dispose()
		{
			InputModule.layer = 0;
			base.Dispose();
		}

		ButtonControl Button(Vector3 size, System.Action<ButtonControl> setup = null)
		{
			return Make<ButtonControl>("button", b =>
			{
				BoxCollider col = b.gameObject.AddComponent<BoxCollider>();
				col.size = size;
				b.col = col;
				// The button's own transform is scaled on press, so tests read its localScale to
				// see the pressed state.
				b.scale_pivot = b.transform;
				b.button_sound = clip;
				b.SetCallback(rec.gameObject, "OnClick");
				b.SetDownCallback(rec.gameObject, "OnDown");
				b.SetUpCallback(rec.gameObject, "OnUp");
				if (setup != null)
					setup(b);
			});
		}

		/// <summary>
		/// Input.SetTouches with no arguments leaves no touch, and one more frame passes with none
		/// before the caller asserts.
		/// </summary>
		void Tap(Vector2 down, Vector2 up)
		{
			Touch(down, TouchPhase.Began);
			Frames();
			Touch(up, TouchPhase.Ended);
			Frames();
			Input.SetTouches();
			Frames();
		}

		int Played()
		{
			AudioSource s = sfx.GetComponent<AudioSource>();
			// Reports 0 when no AudioSource has been added yet, since nothing has played.
			return s == null ? 0 : s.play_count;
		}

		[Fact]
		public void TapSendsDownClickUpAndPlaysTheSound()
		{
			ButtonControl b = Button(new Vector3(2f, 1f, 0.1f));
			Frames();
			Touch(ScreenOf(Vector3.zero), TouchPhase.Began);
			Frames();
			Assert.Equal(new[] { "down" }, rec.calls);
			// The pressed button shrinks to 0.95 of its scale.
			Assert.Equal(0.95f, b.transform.localScale.x, 3);
			Touch(ScreenOf(Vector3.zero), TouchPhase.Ended);
			Frames();
			// A release inside sends click before up and restores the scale.
			Assert.Equal(new[] { "down", "click", "up" }, rec.calls);
			Assert.Equal(1f, b.transform.localScale.x, 3);
			Assert.Equal(1, Played());
			Assert.Same(clip, sfx.GetComponent<AudioSource>().last_played_clip);
		}

		[Fact]
		public void ButtonWithoutSoundPlaysTheDefaultTouch()
		{
			Button(new Vector3(2f, 1f, 0.1f), b => b.button_sound = null);
			Frames();
			Tap(ScreenOf(Vector3.zero), ScreenOf(Vector3.zero));
			Assert.Contains("click", rec.calls);
			Assert.Same(sfx.default_button_touch, sfx.GetComponent<AudioSource>().last_played_clip);
		}

		[Fact]
		public void ReleaseOutsideTheColliderIsNoClick()
		{
			ButtonControl b = Button(new Vector3(2f, 1f, 0.1f));
			Frames();
			// x = 3 is outside the box, whose half-width is 1.
			Tap(ScreenOf(Vector3.zero), ScreenOf(new Vector3(3f, 0f, 0f)));
			Assert.Equal(new[] { "down", "up" }, rec.calls);
			Assert.Equal(1f, b.transform.localScale.x, 3);
			Assert.Equal(0, Played());
		}

		[Theory]
		[InlineData(false, 0, 0, false)]
		[InlineData(true, 1, 0, false)]
		[InlineData(true, -1, 2, true)]
		public void DisabledOrOtherLayerButtonsIgnoreTheTouch(bool enabled, int input_layer, int layer, bool clicks)
		{
			// Cases: a disabled button; a button on input layer 1 while the module is at 0; and
			// input_layer -1 with the module at 2, which the test expects to accept the touch.
			Button(new Vector3(2f, 1f, 0.1f), b => { b.btn_enable = enabled; b.input_layer = input_layer; });
			InputModule.layer = layer;
			Frames();
			Tap(ScreenOf(Vector3.zero), ScreenOf(Vector3.zero));
			Assert.Equal(clicks ? new[] { "down", "click", "up" } : new string[0], rec.calls);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void PressIsReleasedWhenDisabledOrLayerChanges(bool by_layer)
		{
			ButtonControl b = Button(new Vector3(2f, 1f, 0.1f));
			Frames();
			Touch(ScreenOf(Vector3.zero), TouchPhase.Began);
			Frames();
			// Losing the press mid-touch sends up without click and restores the scale.
			if (by_layer)
				InputModule.LayerUp();
			else
				b.EnableControl(false);
			Input.SetTouches();
			Frames();
			Assert.Equal(new[] { "down", "up" }, rec.calls);
			Assert.False(b.IsDown);
			Assert.Equal(1f, b.transform.localScale.x, 3);
			// The button stays disabled or the layer stays raised, so a later tap adds nothing.
			Tap(ScreenOf(Vector3.zero), ScreenOf(Vector3.zero));
			Assert.Equal(2, rec.calls.Count);
		}

		[Fact]
		public void DownClickFiresOnTheTouchDownOnly()
		{
			Button(new Vector3(2f, 1f, 0.1f), b => b.down_click = true);
			Frames();
			Touch(ScreenOf(Vector3.zero), TouchPhase.Began);
			Frames();
			// With down_click the click comes with the press, the release only adds up, and no
			// sound is played.
			Assert.Equal(new[] { "down", "click" }, rec.calls);
			Touch(ScreenOf(Vector3.zero), TouchPhase.Ended);
			Frames();
			Assert.Equal(new[] { "down", "click", "up" }, rec.calls);
			Assert.Equal(0, Played());
		}

		// A button that moves under the finger (in a scrolled list) clicks only for a drag
		// shorter than a sixth of the screen height.
		[Theory]
		[InlineData(60f, true)]
		[InlineData(150f, false)]
		public void MovedButtonClicksOnlyForAShortDrag(float pixels, bool clicks)
		{
			// The wide collider keeps the release inside the box, so only the drag length decides.
			ButtonControl b = Button(new Vector3(20f, 1f, 0.1f));
			Frames();
			Vector2 at = ScreenOf(Vector3.zero);
			Touch(at, TouchPhase.Began);
			Frames();
			// Moving the button after the press is what marks it as moved under the finger.
			b.transform.position = new Vector3(0.5f, 0f, 0f);
			Touch(at + new Vector2(pixels, 0f), TouchPhase.Ended);
			Frames();
			Assert.Equal(clicks, rec.calls.Contains("click"));
			Assert.Contains("up", rec.calls);
		}

		[Fact]
		public void TouchOnAClippedOutPartIsIgnored()
		{
			BoxCollider clip_box = Make<Clipper>("clipper", c => c.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.1f)).collider;
			GameObject root = new GameObject("list");
			ButtonControl b = Button(new Vector3(2f, 6f, 0.1f));
			b.transform.SetParent(root.transform, false);
			Clipper.Setup_R(root, clip_box.GetComponent<Clipper>());
			Frames();
			// y = 2 is inside the 6-high button but outside the 2-high clip box, so the touch is
			// dropped.
			Tap(ScreenOf(new Vector3(0f, 2f, 0f)), ScreenOf(new Vector3(0f, 2f, 0f)));
			Assert.Empty(rec.calls);
			Tap(ScreenOf(Vector3.zero), ScreenOf(Vector3.zero));
			Assert.Contains("click", rec.calls);
		}
	}
}
