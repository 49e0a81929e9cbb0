/*
 * Tests the billboard components that turn an object to face the main camera, and the follower
 * object used under a mirrored parent. A billboard under a parent with negative x scale is moved
 * to a BillboardGameObjectFollower that tracks the parent, unless SetDoNotDetach keeps it where it
 * is. Results are compared with Unity's approximate vector equality after stepping frames.
 */
using System;
using UnityEngine;
using TelteLor.Scene;
using Xunit;

namespace TelteLor.Tests
{
	public class BillboardTests : EngineTest
	{
		/// <summary>
		/// The parent is at x = 3 with x scale -1 and the child at local x = 1, so the child's
		/// world x is 3 + (-1 × 1) = 2.
		/// </summary>
		static Transform FlippedParent(out GameObject child, Type billboard = null)
		{
			Transform parent = new GameObject("parent").transform;
			parent.position = new Vector3(3f, 0f, 0f);
			parent.localScale = new Vector3(-1f, 1f, 1f);
			child = new GameObject("billboard");
			child.transform.SetParent(parent, false);
			child.transform.localPosition = new Vector3(1f, 0f, 0f);
			child.AddComponent(billboard ?? typeof(BillboardRotation));
			return parent;
		}

		[Fact]
		public void BillboardsFaceTheMainCameraAndYLockStaysLevel()
		{
			BillboardRotation b = Make<BillboardRotation>("b");
			b.transform.position = new Vector3(2f, 1f, 0f);
			BillboardRotation_YLock y = Make<BillboardRotation_YLock>("y");
			foreach (Vector3 euler in new[] { new Vector3(30f, 40f, 0f), new Vector3(-20f, -60f, 0f) })
			{
				cam.transform.rotation = Quaternion.Euler(euler);
				Frames();
				// A billboard's forward points away from the camera; YLock drops the y part and
				// renormalizes.
				Vector3 back = -cam.transform.forward;
				Assert.True(back == b.transform.forward);
				Assert.True(new Vector3(back.x, 0f, back.z).normalized == y.transform.forward);
			}
		}

		[Fact]
		public void YLockTurnsToACameraWithIdentityRotation()
		{
			BillboardRotation_YLock y = Make<BillboardRotation_YLock>("y");
			Frames();
			// With identity rotation the camera looks down +z, so the level facing is -z.
			Assert.True(new Vector3(0f, 0f, -1f) == y.transform.forward);
		}

		[Theory]
		[InlineData(typeof(BillboardRotation))]
		[InlineData(typeof(BillboardRotation_YLock))]
		public void UnderAFlippedParentItMovesToAFollowerAndTracksTheParent(Type type)
		{
			GameObject b;
			Transform parent = FlippedParent(out b, type);
			cam.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
			Frames();
			Assert.NotNull(b.transform.parent.GetComponent<BillboardGameObjectFollower>());
			// Detaching keeps the world position of 2 and resets the scale to one.
			Assert.True(new Vector3(2f, 0f, 0f) == b.transform.position);
			Assert.True(Vector3.one == b.transform.localScale);
			Assert.True(-cam.transform.forward == b.transform.forward);
			parent.position = new Vector3(6f, 0f, 0f);
			Frames();
			// Moving the parent to 6 puts the billboard at 6 - 1 = 5, so the follower keeps the
			// mirrored offset.
			Assert.True(new Vector3(5f, 0f, 0f) == b.transform.position);
		}

		[Theory]
		[InlineData(typeof(BillboardRotation))]
		[InlineData(typeof(BillboardRotation_YLock))]
		public void WithoutAParentANegativeScaleStillFacesTheCamera(Type type)
		{
			GameObject b = new GameObject("billboard");
			b.transform.localScale = new Vector3(-1f, 1f, 1f);
			b.AddComponent(type);
			cam.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
			Frames(2);
			Assert.Null(b.transform.parent);
			// With no parent to flip, the billboard is not moved and still faces the camera
			// despite its own negative scale.
			Assert.True(-cam.transform.forward == b.transform.forward);
		}

		[Fact]
		public void FollowerMirrorsTheTargetsActiveStateAndGoesWithIt()
		{
			GameObject b;
			Transform parent = FlippedParent(out b);
			Frames();
			GameObject follower = b.transform.parent.gameObject;
			// The follower copies the target's active state onto the billboard.
			parent.gameObject.SetActive(false);
			Frames();
			Assert.False(b.activeSelf);
			parent.gameObject.SetActive(true);
			Frames();
			Assert.True(b.activeSelf);
			UnityEngine.Object.Destroy(parent.gameObject);
			// A follower with no target destroys itself, and destroying the target takes the
			// follower and billboard with it.
			GameObject unset = new GameObject("unset");
			unset.AddComponent<BillboardGameObjectFollower>();
			Frames(2);
			Assert.True(follower == null);
			Assert.True(b == null);
			Assert.True(unset == null);
		}

		[Fact]
		public void DoNotDetachStaysUnderTheFlippedParentWithTheLookMirrored()
		{
			GameObject b;
			Transform parent = FlippedParent(out b);
			b.GetComponent<BillboardRotation>().SetDoNotDetach(true);
			cam.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
			Frames();
			Assert.Same(parent, b.transform.parent);
			Vector3 look = -cam.transform.forward;
			// Under the x-mirrored parent, the world forward comes out with its x negated.
			Assert.True(new Vector3(-look.x, look.y, look.z) == b.transform.forward);
		}
	}
}
