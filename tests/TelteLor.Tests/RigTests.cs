/*
 * Checks RigManager attaching RigData parts to a small body. Each part is parented to its target
 * bone and placed by its local transform, and its skinned bones and light probe anchor are found
 * by name. The part also takes over its slots by hiding each slot's default part. Missing pieces
 * are reported through the log and the rest of the attach still goes ahead; a hook added in the
 * constructor and removed on Dispose captures those messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TelteLor.DataFile;
using TelteLor.Scene;
using Xunit;

namespace TelteLor.Tests
{
	public class RigTests : EngineTest
	{
		readonly List<string> logs = new List<string>();
		/// <summary>
		/// The hook is kept in a field so that the same delegate can be unsubscribed.
		/// </summary>
		readonly Action<LogType, string> hook;

		public RigTests()
		{
			hook = (t, s) => logs.Add(s);
			Debug.onLog += hook;
		}

		public override void Dispose()
		{
			Debug.onLog -= hook;
			base.Dispose();
		}

		// body / spine / { hand_R / default_weapon, bone_a, bone_b }; slots "weapon" (default part) and "shield" (none).
		static RigManager Body()
		{
			return Make<RigManager>("body", r =>
			{
				// Makes a named node under p, keeping local coordinates.
				Transform Node(string n, Transform p) { Transform t = new GameObject(n).transform; t.SetParent(p, false); return t; }
				Transform spine = Node("spine", r.transform);
				Transform hand = Node("hand_R", spine);
				Node("bone_a", spine);
				Node("bone_b", spine);
				r.PartSlots = new[]
				{
					new RigManager.PartSlot { name = "weapon", def = Node("default_weapon", hand).gameObject.AddComponent<RigData>() },
					new RigManager.PartSlot { name = "shield" },
				};
			});
		}

		[Fact]
		public void AttachPutsThePartOnItsBoneAndDetachRestoresTheDefault()
		{
			RigManager rig = Body();
			RigData part = new GameObject("sword").AddComponent<RigData>();
			part.slots = new[] { "weapon" };
			part.target = "hand_R";
			part.bones = new[] { "bone_b", "bone_a" };
			part.lightProbeAnchor = "spine";
			part.local_position = new Vector3(0f, 1f, 0f);
			part.local_rot = Quaternion.Euler(0f, 90f, 0f);
			part.local_scale = new Vector3(2f, 2f, 2f);
			SkinnedMeshRenderer sr = part.gameObject.AddComponent<SkinnedMeshRenderer>();
			sr.useLightProbes = true;
			// A world position that the attach must discard in favour of local_position.
			part.transform.position = new Vector3(7f, 7f, 7f);
			Frames();
			rig.Attach(part);
			Assert.Same(rig.FindChild("hand_R"), part.transform.parent);
			Assert.True(part.transform.localPosition == new Vector3(0f, 1f, 0f));
			Assert.True(part.transform.localRotation == Quaternion.Euler(0f, 90f, 0f));
			Assert.True(part.transform.localScale == new Vector3(2f, 2f, 2f));
			// Bones are resolved by name and kept in the part's order, not in hierarchy order.
			Assert.Equal(new[] { "bone_b", "bone_a" }, sr.bones.Select(t => t.name));
			Assert.Same(rig.FindChild("spine"), sr.lightProbeAnchor);
			GameObject def = rig.PartSlots[0].def.gameObject;
			Assert.False(def.activeSelf);
			// Detaching destroys the part, which Unity reports as null after a frame, and shows
			// the default again.
			rig.Detach("weapon");
			Frames();
			Assert.True(part == null);
			Assert.True(def.activeSelf);
		}

		[Fact]
		public void MissingSlotsBonesTargetsAndBoneDataAreLoggedAndTheRestIsDone()
		{
			RigManager rig = Body();
			RigData part = new GameObject("wings").AddComponent<RigData>();
			// The slot wings does not exist, so it is logged, and the part still takes weapon.
			part.slots = new[] { "wings", "weapon" };
			part.target = "hand_R";
			part.bones = new[] { "bone_a", "tail" };
			SkinnedMeshRenderer sr = part.gameObject.AddComponent<SkinnedMeshRenderer>();
			rig.Attach(part);
			Assert.Contains("can't find slot : wings", logs);
			Assert.Contains("can't find bone : tail", logs);
			Assert.Same(rig.FindChild("bone_a"), sr.bones[0]);
			// An unknown bone leaves a null entry at its index.
			Assert.Null(sr.bones[1]);
			Assert.False(rig.PartSlots[0].def.gameObject.activeSelf);

			RigData stray = new GameObject("stray").AddComponent<RigData>();
			stray.slots = new string[0];
			// An unknown target is logged, and the part stays unparented.
			stray.target = "nowhere";
			rig.Attach(stray);
			Assert.Contains(logs, s => s.StartsWith("can't find target"));
			Assert.Null(stray.transform.parent);

			RigData boneless = new GameObject("boneless").AddComponent<RigData>();
			boneless.slots = new string[0];
			boneless.target = "spine";
			boneless.local_position = new Vector3(0f, 3f, 0f);
			// A skinned renderer with no bone list is logged. The part is still parented to spine,
			// but local_position is not applied and its local position stays zero.
			boneless.gameObject.AddComponent<SkinnedMeshRenderer>();
			rig.Attach(boneless);
			Assert.Contains("skinned mesh renderer need bone data !!", logs);
			Assert.Same(rig.FindChild("spine"), boneless.transform.parent);
			Assert.True(boneless.transform.localPosition == Vector3.zero);
		}

		[Fact]
		public void ANewPartReplacesTheAttachedOneAndReenablingKeepsTheDefaultHidden()
		{
			RigManager rig = Body();
			RigData a = new GameObject("a").AddComponent<RigData>();
			a.slots = new[] { "weapon" };
			a.target = "hand_R";
			RigData b = new GameObject("b").AddComponent<RigData>();
			b.slots = new[] { "weapon", "shield" };
			b.target = "hand_R";
			rig.Attach(a);
			// b takes weapon from a, which is destroyed, and also takes the empty shield slot.
			rig.Attach(b);
			Frames();
			Assert.True(a == null);
			GameObject def = rig.PartSlots[0].def.gameObject;
			rig.gameObject.SetActive(false);
			// The default is turned on while the rig is inactive; reactivating the rig must hide
			// it again, because b still holds the slot.
			def.SetActive(true);
			rig.gameObject.SetActive(true);
			Frames();
			Assert.False(def.activeSelf);
			// Detaching by the part frees every slot it held: weapon shows its default again, and
			// shield, which has no default, is left with no current part.
			rig.Detach(b);
			Frames();
			Assert.True(b == null);
			Assert.True(def.activeSelf);
			Assert.Null(rig.PartSlots[1].cur);
		}
	}
}
