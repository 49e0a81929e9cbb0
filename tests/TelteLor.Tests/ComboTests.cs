/*
 * Drives a ComboControl through simulated touches and checks what it shows and reports. The
 * constructor builds one combo with a drop button three units up, a resizing drop board and an
 * item label template. It wires the combo's selection callback to a ComboCalls recorder and saves
 * the language and text revision, which Dispose puts back. Each test fills the list with SetItems,
 * opens it by tapping the button, then taps a row or empty space and inspects IsOpen,
 * InputModule.layer, the recorder and the labels under drop_board_pivot.
 */
using System.Collections.Generic;
using UnityEngine;
using TelteLor.Scene;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	public class ComboCalls : MonoBehaviour
	{
		/// <summary>
		/// Receives the combo's selection callback; the tests show the value passed is the item's
		/// index field, not its position in the list.
		/// </summary>
		public List<int> picked = new List<int>();
		void OnComboSelChange(int index) { picked.Add(index); }
	}

	public class ComboTests : EngineTest
	{
		ComboControl combo;
		ComboCalls rec;
		MultiLangType language;
		int revision;

		public ComboTests()
		{
			// An open list raises InputModule.layer to 1, so every test starts from layer 0, and
			// Dispose resets it even when a test ends with the list open.
			InputModule.layer = 0;
			language = MultiLangTable.GetCurLanguage();
			revision = MultiLangTable.revision_id;
			rec = new GameObject("receiver").AddComponent<ComboCalls>();
			Font font = new Font("Arial");
			// The combo is added before its drop button, so it updates first: in the other order it
			// sees the release that opened the list and closes it in the same frame.
			combo = Make<ComboControl>("combo", c =>
			{
				c.btn_drop = Make<ButtonControl>("drop", b =>
				{
					b.col = b.gameObject.AddComponent<BoxCollider>();
					((BoxCollider)b.col).size = new Vector3(2f, 0.5f, 0.1f);
					b.scale_pivot = b.transform;
				}, c.transform);
				c.btn_drop.transform.localPosition = new Vector3(0f, 3f, 0f);
				c.dropboard = Make<FrameBoard_ResizeByMultipleTextLabel>("board", null, c.transform);
				c.drop_board_pivot = c.dropboard.transform;
				c.labelItemTemplate = Make<TextLabel>("item", l =>
				{
					l.font = font;
					l.outline = false;
					l.halign = TextLabel.HAlign.Left;
					l.valign = TextLabel.VAlign.Top;
					// The 4 x 0.5 box matches item_height, and the half-unit sideways shift used
					// when tapping a row still lands inside it.
					l.gameObject.AddComponent<BoxCollider>().size = new Vector3(4f, 0.5f, 0.1f);
					ChildAttachData d = l.gameObject.AddComponent<ChildAttachData>();
					d.local_scale = Vector3.one;
					d.local_rot = Quaternion.identity;
				});
				c.label_cur_selected = Make<TextLabel>("selected", l => { l.font = font; l.outline = false; }, c.transform);
				c.item_height = 0.5f;
				c.SetCallBack(rec.gameObject);
			});
			Frames();
		}

		public override void Dispose()
		{
			// Language and revision are static table state; restoring them keeps the
			// Korean/English switch in the language test from reaching later tests.
			MultiLangTable.instance.cur_language = language;
			MultiLangTable.revision_id = revision;
			InputModule.layer = 0;
			base.Dispose();
		}

		static ComboControl.ItemDesc Item(int index, string title, bool multilang = false)
		{
			return new ComboControl.ItemDesc { index = index, title = title, use_multilanguage = multilang };
		}

		void Tap(Vector3 world)
		{
			// A full tap is a began touch and an ended touch, each given a frame, then a frame
			// with no touches so the next tap starts clean.
			Touch(ScreenOf(world), TouchPhase.Began);
			Frames();
			Touch(ScreenOf(world), TouchPhase.Ended);
			Frames();
			Input.SetTouches();
			Frames();
		}

		TextLabel[] Labels()
		{
			// Inactive labels are included, so the rows can be read while the board is closed.
			return combo.drop_board_pivot.GetComponentsInChildren<TextLabel>(true);
		}

		[Fact]
		public void TappingAnItemClosesTheListAndReportsItsIndex()
		{
			combo.SetItems(new[] { Item(10, "one"), Item(20, "two"), Item(30, "three") });
			Assert.Equal(new[] { "one", "two", "three" }, System.Array.ConvertAll(Labels(), l => l.text));
			Frames();
			Tap(combo.btn_drop.transform.position);
			Assert.True(combo.IsOpen);
			Assert.Equal(1, InputModule.layer);
			// Row 1 carries index 20.
			Tap(Labels()[1].transform.position + new Vector3(0.5f, 0f, 0f));
			Assert.False(combo.IsOpen);
			Assert.False(combo.drop_board_pivot.gameObject.activeSelf);
			Assert.Equal(0, InputModule.layer);
			Assert.Equal(new[] { 20 }, rec.picked);
			Assert.Equal(20, combo.CurrentSelectedIndex);
			Assert.Equal("two", combo.label_cur_selected.text);
		}

		[Fact]
		public void ReleaseOffTheItemsOrOnTheSelectedOneSendsNothing()
		{
			combo.SetItems(new[] { Item(10, "one"), Item(20, "two") });
			combo.SetSel(10);
			Frames();
			Tap(combo.btn_drop.transform.position);
			// (0, -4, 0) is below every row, so this release closes the list without choosing
			// anything.
			Tap(new Vector3(0f, -4f, 0f));
			Assert.False(combo.IsOpen);
			Tap(combo.btn_drop.transform.position);
			// Row 0 is item 10, already chosen by SetSel, so choosing it again only closes the
			// list.
			Tap(Labels()[0].transform.position);
			Assert.False(combo.IsOpen);
			Assert.Equal(0, InputModule.layer);
			Assert.Empty(rec.picked);
			// SeletRevision is still -1 after SetSel and both closes, so no change of selection
			// was counted.
			Assert.Equal(-1, combo.SeletRevision);
		}

		[Fact]
		public void NewItemsReplaceTheOldLabelsThroughThePool()
		{
			combo.SetItems(new[] { Item(10, "one"), Item(20, "two"), Item(30, "three") });
			TextLabel[] old = Labels();
			combo.SetItems(new[] { Item(40, "four") });
			TextLabel[] now = Labels();
			Assert.Single(now);
			Assert.Equal("four", now[0].text);
			// Labels() also finds inactive labels, so a single result means the two unused labels
			// left the board, and the remaining one is reused from the old set.
			Assert.Contains(now[0], old);
		}

		[Fact]
		public void ItemsSetAgainFromThePoolStackLikeTheFirstOnes()
		{
			combo.SetItems(new[] { Item(10, "one"), Item(20, "two"), Item(30, "three") });
			Frames();
			Tap(combo.btn_drop.transform.position);
			Vector3[] first = System.Array.ConvertAll(Labels(), l => l.transform.position);
			Tap(new Vector3(0f, -4f, 0f));
			combo.SetItems(new[] { Item(40, "four"), Item(50, "five"), Item(60, "six") });
			Tap(combo.btn_drop.transform.position);
			// Reused labels are laid out exactly where the first three were.
			Assert.Equal(first, System.Array.ConvertAll(Labels(), l => l.transform.position));
		}

		[Fact]
		public void LanguageChangeRelabelsItemsAndTheSelection()
		{
			MultiLangTable.instance.cur_language = MultiLangType.Korean;
			const string id = "CDN_ERROR_LOAD_VERSION_TABLE_FAIL";
			combo.SetItems(new[] { Item(1, id, true), Item(2, "plain") });
			combo.SetSel(1);
			Assert.Equal(MultiLangTable.GetString(id), combo.label_cur_selected.text);
			MultiLangTable.instance.cur_language = MultiLangType.English;
			// One frame is enough for the multilanguage item to take the English text; the plain
			// item keeps its own.
			Frames();
			Assert.StartsWith("Could not load the version table", Labels()[0].text);
			Assert.Equal("plain", Labels()[1].text);
			Assert.Equal(Labels()[0].text, combo.label_cur_selected.text);
		}

		[Fact]
		public void DisablingAnOpenComboClosesItAndTheButtonIgnoresTaps()
		{
			combo.SetItems(new[] { Item(10, "one") });
			Frames();
			Tap(combo.btn_drop.transform.position);
			combo.EnableControl(false);
			Assert.False(combo.IsOpen);
			Assert.Equal(0, InputModule.layer);
			// The disabled button ignores this tap, so the board stays hidden and the layer stays
			// 0.
			Tap(combo.btn_drop.transform.position);
			Assert.False(combo.drop_board_pivot.gameObject.activeSelf);
			Assert.Equal(0, InputModule.layer);
		}
	}
}
