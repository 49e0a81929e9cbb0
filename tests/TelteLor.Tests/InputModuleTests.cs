/*
 * Exercises the static InputModule against injected touches, mouse state, colliders and
 * accelerometer readings, and uses a ButtonControl to show input layers gating clicks. InputModule
 * keeps its layer, collider filters and collision switch in static fields shared by every test.
 * Those fields are therefore reset both when a test starts and when it is disposed.
 */
using UnityEngine;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	public class InputModuleTests : EngineTest
	{
		public InputModuleTests()
		{
			Restore();
		}

		public override void Dispose()
		{
			Restore();
			base.Dispose();
		}

		static void Restore()
		{
			InputModule.layer = 0;
			InputModule.col_filters = null;
			InputModule.enable_collision = true;
		}

		/// <summary>
		/// A strip along the top of the screen in InputModule coordinates, where y runs down from
		/// the top: a touch at screen y 600 reads as 640 − 600 = 40, inside this rect.
		/// </summary>
		static Rect Top = new Rect(0f, 0f, 480f, 100f);

		[Fact]
		public void TouchesAreFoundByRectAndPhase()
		{
			Touch(new Vector2(100f, 600f), TouchPhase.Began);
			TouchData t = InputModule.TouchDown(Top);
			Assert.Equal(new Vector2(100f, 40f), t.pos);
			Assert.NotNull(InputModule.TouchNow(Top));
			// A rect covering the right part of the screen does not contain x 100, so nothing is
			// found there.
			Assert.Null(InputModule.TouchDown(new Rect(480f, 0f, 480f, 640f)));
			Assert.Null(InputModule.TouchUp(Top));
			Assert.Null(InputModule.TouchNow_FingerID(0));
			// A moved touch no longer counts as down, but it is still found by its finger id, 3.
			Touch(new Vector2(100f, 600f), TouchPhase.Moved, 3);
			Assert.Null(InputModule.TouchDown(Top));
			Assert.Equal(3, InputModule.TouchNow_FingerID(3).fingerId);
			Assert.Null(InputModule.TouchNow_FingerID(0));
			// Ending the touch makes it a touch-up and removes it from TouchNow.
			Touch(new Vector2(100f, 600f), TouchPhase.Ended);
			Assert.NotNull(InputModule.TouchUp(Top));
			Assert.Null(InputModule.TouchNow(Top));
		}

		[Fact]
		public void MouseIsReadOnDesktopOnlyWithDownAndUpForOneFrame()
		{
			// On this desktop platform the mouse stands in for a touch, reported as down only on
			// the frame it is pressed.
			Application.platform = RuntimePlatform.OSXEditor;
			Input.SetMouse(new Vector3(100f, 600f, 0f), true);
			Assert.Equal(new Vector2(100f, 40f), InputModule.TouchDown(Top).pos);
			Assert.Single(InputModule.MultiTouchDown());
			Frames();
			Assert.Null(InputModule.TouchDown(Top));
			Assert.NotNull(InputModule.TouchNow(Top));
			Input.SetMouse(new Vector3(100f, 600f, 0f), false);
			Assert.NotNull(InputModule.TouchUp(Top));
			// With this platform value, neither the pressed mouse nor an injected began touch is
			// reported.
			Application.platform = (RuntimePlatform)13;
			Assert.Null(InputModule.TouchUp(Top));
			Input.SetMouse(new Vector3(100f, 600f, 0f), true);
			Touch(new Vector2(100f, 600f), TouchPhase.Began);
			Assert.Null(InputModule.TouchNow(Top));
		}

		[Fact]
		public void SingleTouchFollowsTheFirstFingersPhase()
		{
			TouchData t = new TouchData();
			// With no input at all, the multi-touch query gives null; later, when a touch exists
			// in another phase, it gives an empty list.
			Assert.Null(InputModule.SingleTouchDown());
			Assert.Null(InputModule.MultiTouchDown());
			Touch(new Vector2(10f, 600f), TouchPhase.Began, 2);
			// The ref overloads copy the matching first finger into t and report whether there was
			// a match.
			Assert.True(InputModule.SingleTouchDown(ref t));
			Assert.Equal(2, t.fingerId);
			Assert.Equal(new Vector2(10f, 40f), t.pos);
			Assert.False(InputModule.SingleTouchMove(ref t));
			// A stationary finger counts as moving, not as down or up.
			Touch(new Vector2(10f, 500f), TouchPhase.Stationary);
			Assert.NotNull(InputModule.SingleTouchMove());
			Assert.Null(InputModule.SingleTouchUp());
			Assert.Empty(InputModule.MultiTouchDown());
			Assert.Empty(InputModule.MultiTouchMove());
			// A cancelled finger counts as up, and t takes its last position, 640 − 500 = 140.
			Touch(new Vector2(10f, 500f), TouchPhase.Canceled);
			Assert.True(InputModule.SingleTouchUp(ref t));
			Assert.Equal(new Vector2(10f, 140f), t.pos);
		}

		[Fact]
		public void RaycastsHitTheNearestUnfilteredCollider()
		{
			BoxCollider front = new GameObject("front").AddComponent<BoxCollider>();
			BoxCollider back = new GameObject("back").AddComponent<BoxCollider>();
			// The back box lies 2 units further along z, behind front from the camera.
			back.transform.position = new Vector3(0f, 0f, 2f);
			Vector2 pos = InputModule.InputToScreen(ScreenOf(Vector3.zero));
			Vector2 miss = InputModule.InputToScreen(ScreenOf(new Vector3(3f, 0f, 0f)));
			Assert.Same(front, InputModule.HitCollider(pos));
			Assert.Same(front, InputModule.HitCollider2(pos).collider);
			Assert.Null(InputModule.HitCollider(miss));
			// The per-collider query tests only the given collider, so back is hit even though
			// front covers it.
			Assert.True(InputModule.HitCollider(back, pos));
			Assert.False(InputModule.HitCollider(back, miss));

			// With a filter list, colliders outside it are never reported; because the nearest hit
			// is front, the general query gives null rather than the box behind it.
			InputModule.col_filters = new Collider[] { back };
			Assert.Null(InputModule.HitCollider(pos));
			Assert.Null(InputModule.HitCollider2(pos).collider);
			Assert.False(InputModule.HitCollider(front, pos));
			Assert.True(InputModule.HitCollider(back, pos));
			InputModule.col_filters = null;
			// Turning collision off makes every query miss.
			InputModule.enable_collision = false;
			Assert.Null(InputModule.HitCollider(pos));
			Assert.False(InputModule.HitCollider(front, pos));
			InputModule.enable_collision = true;
			// Once front is on layer 5, the mask query finds it, while HitCollider2 passes over it
			// and reports back.
			front.gameObject.layer = 5;
			Assert.Same(front, InputModule.HitColliderMask(pos, 1 << 5));
			Assert.Same(back, InputModule.HitCollider2(pos).collider);
		}

		[Fact]
		public void LayersGateASubtreeOfControls()
		{
			GameObject panel = new GameObject("panel");
			ButtonCalls rec = new GameObject("receiver").AddComponent<ButtonCalls>();
			ButtonControl b = Make<ButtonControl>("button", c =>
			{
				c.col = c.gameObject.AddComponent<BoxCollider>();
				c.scale_pivot = c.transform;
				c.SetCallback(rec.gameObject, "OnClick");
			}, panel.transform);
			b.gameObject.SetActive(false);
			// The layer is set while the button is inactive and must still hold once the button is
			// activated.
			BaseControl.SetInputLayer(panel.transform, 1);
			b.gameObject.SetActive(true);
			Vector2 at = ScreenOf(Vector3.zero);
			// A tap presses, releases and clears the touches, one frame each, and returns how many
			// clicks the receiver has seen.
			System.Func<int> tap = () =>
			{
				Touch(at, TouchPhase.Began); Frames();
				Touch(at, TouchPhase.Ended); Frames();
				Input.SetTouches(); Frames();
				return rec.calls.Count;
			};
			// The panel is on layer 1 while InputModule is at 0, so taps are ignored until
			// LayerUp.
			Assert.Equal(0, tap());
			InputModule.LayerUp();
			Assert.Equal(1, tap());
			// Disabling the panel blocks the click even on the matching layer.
			BaseControl.EnableControl(panel.transform, false);
			Assert.Equal(1, tap());
			InputModule.LayerDown();
			// The second LayerDown leaves the layer at 0, so the layer does not go below zero.
			InputModule.LayerDown();
			Assert.Equal(0, InputModule.layer);
		}

		[Fact]
		public void ShakeIsASuddenChangeFromTheFilteredReading()
		{
			Input.SetAcceleration(new Vector3(0f, 0f, -1f));
			InputModule.ResetCheckShakeEvent();
			Assert.False(InputModule.CheckShakeEvent());
			Input.SetAcceleration(new Vector3(1.5f, 0f, -1f));
			// A jump of 1.5 in x from rest stays under the shake threshold, while the reading of
			// 2.5 on the next call passes it.
			Assert.False(InputModule.CheckShakeEvent());
			Input.SetAcceleration(new Vector3(2.5f, 0f, -1f));
			Assert.True(InputModule.CheckShakeEvent());

			// With no acceleration events the precise reading is zero, whatever the plain
			// acceleration is.
			Assert.Equal(Vector3.zero, InputModule.PreciseAcceleration());
			Input.SetAccelerationEvents(new AccelerationEvent(new Vector3(1f, 0f, 0f), 0.01f), new AccelerationEvent(new Vector3(0f, 2f, 0f), 0.03f));
			// Events are weighted by their time spans: x = 1 × 0.01 / 0.04 = 0.25 and y = 2 × 0.03
			// / 0.04 = 1.5.
			Vector3 a = InputModule.PreciseAcceleration();
			Assert.Equal(0.25f, a.x, 4);
			Assert.Equal(1.5f, a.y, 4);
		}
	}
}
