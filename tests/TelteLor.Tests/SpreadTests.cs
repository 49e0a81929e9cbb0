/*
 * Checks how a spread control lays out a horizontal and a vertical list of items, slides the
 * vertical root open and closed, eases item widths and shows an alarm badge. Build wires the
 * roots, clippers and items through Make's setup callback and then runs a frame, so layout is done
 * before any assertion. AlarmSource answers the OnGetAlramInfo message by passing its count to the
 * item it points at.
 */
using UnityEngine;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	public class AlarmSource : MonoBehaviour
	{
		public SpreadCtrlItemH item;
		public int count;
		/// <summary>
		/// Nothing here calls this; the badge test depends on it being reached by this exact name
		/// on the item's watch_target.
		/// </summary>
		void OnGetAlramInfo() { item.OnGetAlramInfo(count); }
	}

	public class SpreadTests : EngineTest
	{
		SpreadControl spread;
		SpreadCtrlItemH[] h;
		SpreadCtrlItemV[] v;

		static Transform Child(string name, Transform parent)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent, false);
			return go.transform;
		}

		// Two items 2 wide across, two items 1 high down, under a vertical clip 3 high.
		void Build(bool first_h_active = true, bool no_v = false)
		{
			spread = Make<SpreadControl>("spread", s =>
			{
				s.scroll_root_H = Child("rootH", s.transform);
				s.scroll_root_V = Child("rootV", s.transform);
				// The horizontal clip is 5 wide, so both 2-wide items fit inside it.
				s.clipper_H = Make<Clipper>("clipH", c => c.collider.size = new Vector3(5f, 1f, 0.1f), s.transform);
				s.clipper_V = Make<Clipper>("clipV", c => c.collider.size = new Vector3(1f, 3f, 0.1f), s.transform);
				h = new SpreadCtrlItemH[2];
				v = new SpreadCtrlItemV[2];
				for (int i = 0; i < 2; i++)
				{
					h[i] = Make<SpreadCtrlItemH>("h" + i, it => { it.owner = s; it.width = it.target_width = 2f; }, s.scroll_root_H);
					v[i] = Make<SpreadCtrlItemV>("v" + i, it => it.owner = s, s.scroll_root_V);
				}
				// Hiding h[0] before the lists are assigned lets a test check that an inactive
				// item takes no space.
				h[0].gameObject.SetActive(first_h_active);
				s.itemsH = h;
				// An empty array, not null, is what the empty-list test exercises.
				s.itemsV = no_v ? new SpreadCtrlItemV[0] : v;
			});
			Frames();
		}

		[Fact]
		public void ItemsLineUpAndSetSpreadOpensAndCloses()
		{
			Build();
			// Each x is the running sum of widths up to and including that item: 2, then 2+2=4.
			Assert.Equal(new[] { 2f, 4f }, new[] { h[0].transform.localPosition.x, h[1].transform.localPosition.x });
			Assert.Equal(new[] { 1f, 2f }, new[] { v[0].transform.localPosition.y, v[1].transform.localPosition.y });
			// Closed, the vertical root sits at -4. Opening it moves it to 0.5 once the slide has
			// had 120 frames to finish.
			Assert.Equal(-4f, spread.scroll_root_V.localPosition.y, 3);
			spread.SetSpread(true);
			spread.MarkRearrange();
			Frames(120);
			Assert.True(spread.IsSpread());
			Assert.Equal(0.5f, spread.scroll_root_V.localPosition.y, 3);
			spread.SetSpread(false);
			spread.MarkRearrange();
			Frames(120);
			Assert.Equal(-4f, spread.scroll_root_V.localPosition.y, 3);
		}

		[Fact]
		public void AnEmptyVerticalListPutsItsRootAtTheStart()
		{
			Build(true, true);
			// With no vertical items, the root rests at 3, the clip's height.
			Assert.Equal(3f, spread.scroll_root_V.localPosition.y, 3);
		}

		[Fact]
		public void AGrowingItemPushesTheNextOne()
		{
			Build();
			// width eases toward target_width over frames; at 3, h[0] sits at x 3 and h[1] at
			// 3+2=5.
			h[0].target_width = 3f;
			Frames(120);
			Assert.Equal(3f, h[0].width);
			Assert.Equal(3f, h[0].transform.localPosition.x);
			Assert.Equal(5f, h[1].transform.localPosition.x);
		}

		[Fact]
		public void InactiveItemsLeaveNoGap()
		{
			Build(false);
			// With h[0] inactive, h[1] takes the first slot at x 2 rather than 4.
			Assert.Equal(2f, h[1].transform.localPosition.x);
		}

		[Fact]
		public void BadgeShowsTheCountPolledEachSecondAndHidesAtZero()
		{
			TextLabel badge = null;
			AlarmSource src = null;
			SpreadCtrlItemH item = Make<SpreadCtrlItemH>("item", it =>
			{
				badge = Make<TextLabel>("badge", l => l.font = new Font("Arial"), it.transform);
				it.notify_count = badge;
				src = Make<AlarmSource>("alarms", a => { a.item = it; a.count = 3; });
				// The source starts inactive, and the check that follows the first poll shows that
				// polling leaves it inactive.
				src.gameObject.SetActive(false);
				it.watch_target = src.gameObject;
			});
			Assert.False(badge.gameObject.activeSelf);
			Frames(2);
			Assert.True(badge.gameObject.activeSelf);
			Assert.Equal("3", badge.text);
			Assert.False(src.gameObject.activeSelf);
			src.count = 0;
			// 30 frames is short of the next poll, so the badge still shows 3; after 40 more the
			// poll reads 0 and hides it.
			Frames(30);
			Assert.True(badge.gameObject.activeSelf);
			Frames(40);
			Assert.False(badge.gameObject.activeSelf);
			Assert.Equal(0, item.GetAlramCount());
		}
	}
}
