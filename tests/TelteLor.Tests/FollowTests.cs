/*
 * Tests components that place one object from another. CameraAlignAnchor holds a spot on screen;
 * CameraFollowup, FollowTarget, TargetCamera and FlatShadow track a target transform;
 * ChildAttachData reparents an object with a stored local pose. Several tests switch
 * Application.isPlaying off to run the edit-mode paths, which record a pose, then switch it back
 * on to check how play mode uses that pose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelteLor.Scene;
using Xunit;

namespace TelteLor.Tests
{
	public class FollowTests : EngineTest
	{
		static void Near(Vector3 expected, Vector3 actual, float tol = 1e-3f)
		{
			Assert.True((expected - actual).magnitude < tol, "expected " + expected + " got " + actual);
		}

		[Theory]
		[InlineData(CameraAlignAnchor.AlignType.Left)]
		[InlineData(CameraAlignAnchor.AlignType.Right)]
		public void AnchorKeepsItsParentAtTheScreenSpotRecordedInEditMode(CameraAlignAnchor.AlignType align)
		{
			Screen.width = 800;
			Screen.height = 600;
			Transform panel = new GameObject("panel").transform;
			// In edit mode, update_now records where the anchor sits on screen; after the parent
			// moves in play mode, the anchor returns to (2, 1, 0).
			Application.isPlaying = false;
			CameraAlignAnchor a = Make<CameraAlignAnchor>("anchor", c => c.align = align, panel);
			a.transform.position = new Vector3(2f, 1f, 0f);
			a.update_now = true;
			Frames();
			Application.isPlaying = true;
			panel.position = new Vector3(-3f, 5f, 0f);
			Frames();
			Near(new Vector3(2f, 1f, 0f), a.transform.position);
		}

		[Theory]
		[InlineData(CameraAlignAnchor.AlignType.Left, 60f, 256f, 10f)]
		[InlineData(CameraAlignAnchor.AlignType.Right, 60f, 704f, 10f)]
		[InlineData(CameraAlignAnchor.AlignType.Center, 30f, 480f, 4.6410f)]
		public void AnchorCorrectsForAspectRatioAlignAndFieldOfView(CameraAlignAnchor.AlignType align, float fov, float x, float z)
		{
			CameraAlignAnchor a = Make<CameraAlignAnchor>("anchor", c =>
			{
				c.align = align;
				c.camera_fov = fov;
				c.screen_pos = new Vector3(0.3f, 0.6f, 10f);
			}, new GameObject("panel").transform);
			Frames();
			// Every row lands at screen y 384, and Left and Right mirror each other about x 480.
			// With fov 30 the depth 4.6410 is 10·tan 15° / tan 30°.
			Near(new Vector3(x, 384f, z), cam.WorldToScreenPoint(a.transform.position), 0.01f);
		}

		[Fact]
		public void AnchorPlacesOnceUnlessInitOrRealtime()
		{
			Transform panel = new GameObject("panel").transform;
			CameraAlignAnchor a = Make<CameraAlignAnchor>("anchor", c => { c.camera_fov = 60f; c.screen_pos = new Vector3(0.5f, 0.5f, 10f); }, panel);
			Frames();
			Vector3 placed = a.transform.position;
			panel.position += new Vector3(1f, 0f, 0f);
			Frames();
			// Once placed, the anchor is simply carried along by its parent.
			Near(placed + new Vector3(1f, 0f, 0f), a.transform.position);
			// Init makes the next frame place it again at the same spot.
			a.Init();
			Frames();
			Near(placed, a.transform.position);
			a.realtime_update = true;
			panel.position += new Vector3(1f, 0f, 0f);
			// realtime_update places it every frame, undoing the parent's move.
			Frames();
			Near(placed, a.transform.position);
		}

		[Fact]
		public void FollowersTrackTheirTargets()
		{
			Transform target = new GameObject("target").transform;
			Transform eye = new GameObject("eye").transform;
			eye.position = new Vector3(0f, 4f, 0f);
			CameraFollowup cf = Make<CameraFollowup>("cf", c => { c.origin = target; c.local_pos = new Vector3(0f, 0f, -5f); c.local_rot = new Vector3(0f, 90f, 0f); });
			FollowTarget ft = Make<FollowTarget>("ft", c => { c.target = target; c.follow_position = true; c.follow_scale = true; });
			TargetCamera tc = Make<TargetCamera>("tc", c => { c.camera_pos = eye; c.camera_target = target; });
			FlatShadow fs = Make<FlatShadow>("shadow", c => { c.offset = new Vector3(1f, 0f, 0f); c.static_y = 0.01f; }, target);
			fs.transform.localRotation = Quaternion.Euler(30f, 0f, 0f);
			// The expected poses below come from a target at (3, 4, 5), yawed 90° and scaled 2.
			target.position = new Vector3(3f, 4f, 5f);
			target.rotation = Quaternion.Euler(0f, 90f, 0f);
			target.localScale = new Vector3(2f, 2f, 2f);
			Frames();
			// local_pos is turned by the target's yaw plus local_rot, 180° in all, so (0, 0, -5)
			// becomes (0, 0, 5); the scale of 2 is not applied.
			Near(new Vector3(3f, 4f, 10f), cf.transform.position);
			Near(new Vector3(0f, 0f, -1f), cf.transform.forward);
			Near(target.position, ft.transform.position);
			Near(target.localScale, ft.transform.localScale);
			// FollowTarget copies position and scale, but its forward stays +z although the target
			// is yawed, as only those two are asked for.
			Near(new Vector3(0f, 0f, 1f), ft.transform.forward);
			Near(eye.position, tc.transform.position);
			// TargetCamera sits on eye and looks at the target along (3, 4, 5) - (0, 4, 0) = (3,
			// 0, 5).
			Near(new Vector3(3f, 0f, 5f).normalized, tc.transform.forward);
			// offset (1, 0, 0) in the target's turned and doubled frame lands at (0, 0, -2) from
			// (3, 4, 5). The height is then replaced by static_y, and the 30° tilt is dropped,
			// leaving forward on the target's +x.
			Near(new Vector3(3f, 0.01f, 3f), fs.transform.position);
			Near(new Vector3(1f, 0f, 0f), fs.transform.forward);
		}

		[Fact]
		public void WithNothingToFollowTheyStayPutWithoutErrors()
		{
			List<string> logs = new List<string>();
			Action<LogType, string> hook = (t, s) => logs.Add(s);
			Debug.onLog += hook;
			Component[] cs =
			{
				Make<CameraFollowup>("cf"),
				Make<FollowTarget>("ft", c => c.follow_position = true),
				Make<TargetCamera>("tc", c => c.camera_pos = new GameObject("eye").transform),
			};
			foreach (Component c in cs)
				c.transform.position = new Vector3(1f, 2f, 3f);
			Frames();
			// The hook is removed before asserting, so a failure does not leave it attached.
			Debug.onLog -= hook;
			Assert.Empty(logs);
			foreach (Component c in cs)
				Near(new Vector3(1f, 2f, 3f), c.transform.position);
		}

		[Fact]
		public void AttachToParentReparentsAndRestoresTheStoredLocalPose()
		{
			Transform parent = new GameObject("parent").transform;
			parent.position = new Vector3(5f, 0f, 0f);
			parent.rotation = Quaternion.Euler(0f, 90f, 0f);
			ChildAttachData d = Make<ChildAttachData>("child", c =>
			{
				c.local_position = new Vector3(0f, 1f, 0f);
				c.local_rot = Quaternion.Euler(10f, 0f, 0f);
				c.local_scale = new Vector3(2f, 2f, 2f);
			});
			// This world position is discarded: AttachToParent applies the stored local pose under
			// the new parent.
			d.transform.position = new Vector3(9f, 9f, 9f);
			ChildAttachData.AttachToParent(parent, d.gameObject);
			Assert.Same(parent, d.transform.parent);
			Near(new Vector3(0f, 1f, 0f), d.transform.localPosition);
			Assert.True(d.transform.localRotation == Quaternion.Euler(10f, 0f, 0f));
			Near(new Vector3(2f, 2f, 2f), d.transform.localScale);
		}

		[Fact]
		public void EditModeRecordsThePoseAndATargetWithoutDataStaysPut()
		{
			Application.isPlaying = false;
			ChildAttachData d = Make<ChildAttachData>("child", c => c.update_local = true);
			d.transform.localPosition = new Vector3(1f, 2f, 3f);
			d.transform.localScale = new Vector3(3f, 3f, 3f);
			Frames();
			Application.isPlaying = true;
			// The edit-mode frame copies the current local pose into the data and clears
			// update_local.
			Assert.False(d.update_local);
			Near(new Vector3(1f, 2f, 3f), d.local_position);
			Near(new Vector3(3f, 3f, 3f), d.local_scale);

			Transform plain = new GameObject("plain").transform;
			ChildAttachData.AttachToParent(new GameObject("parent").transform, plain);
			// A transform without ChildAttachData is not reparented.
			Assert.Null(plain.parent);
		}
	}
}
