/*
 * Drives ScrollBoardControl, TextLabelBoard and the horizontal ScrollBoardControlH with touches
 * injected at world points. The tests check the scroll position while dragging, after release and
 * past either end, and which item a tap selects. The helpers build boards whose layout and page
 * size are known, so each expected position is the row or column extent minus the page.
 */
using UnityEngine;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	/// <summary>
	/// Exposes the control's PostAddRow and force_scroll_to_bottom to the tests.
	/// </summary>
	public class ScrollBoard : ScrollBoardControl
	{
		public void Add(ScrollBoardItem row) { PostAddRow(row); }
		public void KeepAtBottom() { force_scroll_to_bottom = true; }
	}

	public class ScrollRow : ScrollBoardItem
	{
		/// <summary>
		/// Incremented on selection and decremented on deselection, so 1 means currently selected
		/// and 0 means never selected or no longer selected.
		/// </summary>
		public int selected;
		public override void OnSelected() { selected++; }
		public override void OnDeselected() { selected--; }
	}

	public class ScrollRowH : ScrollBoardItemH
	{
		/// <summary>
		/// The same count as in ScrollRow, for the horizontal items.
		/// </summary>
		public int selected;
		public override void OnSelected() { selected++; }
		public override void OnDeselected() { selected--; }
	}

	public class ScrollTests : EngineTest
	{
		public ScrollTests()
		{
			// Boards use input layer 0 unless told otherwise, so InputModule's shared layer is
			// reset around each test.
			InputModule.layer = 0;
		}

		public override void Dispose()
		{
			InputModule.layer = 0;
			base.Dispose();
		}

		static Clipper Clip(Transform parent, Vector3 center, Vector3 size)
		{
			return Make<Clipper>("clipper", c => { c.collider.center = center; c.collider.size = size; }, parent);
		}

		static Transform Root(Transform parent)
		{
			GameObject go = new GameObject("scroll_root");
			go.transform.SetParent(parent, false);
			return go.transform;
		}

		// Rows of height 1 under a clip box 4 x 5 reaching down from y 0: the page is 4.75.
		static ScrollRow[] Board(int count, out ScrollBoardControl board, int layer = 0)
		{
			ScrollBoard b = Make<ScrollBoard>("board", s =>
			{
				s.scroll_root = Root(s.transform);
				// The clip box spans y 0 to -5 and x -2 to 2.
				s.clipper = Clip(s.transform, new Vector3(0f, -2.5f, 0.1f), new Vector3(4f, 5f, 0.1f));
				s.input_layer = layer;
			});
			ScrollRow[] rows = new ScrollRow[count];
			for (int i = 0; i < count; i++)
			{
				rows[i] = Make<ScrollRow>("row" + i, r =>
				{
					BoxCollider col = r.gameObject.AddComponent<BoxCollider>();
					// Each row's collider covers y -0.05 to -0.95 below the row's origin, so taps
					// aim 0.5 below a row's position.
					col.center = new Vector3(0f, -0.5f, 0f);
					col.size = new Vector3(4f, 0.9f, 0.1f);
					r.col = col;
					r.owner = b;
				}, b.scroll_root);
				b.Add(rows[i]);
			}
			board = b;
			// A frame lets the board lay out the rows before the test uses them.
			Frames();
			return rows;
		}

		/// <summary>
		/// Presses at from, moves by each offset in turn, releases at the last point with one frame
		/// per event, and then clears the touches.
		/// </summary>
		static void Drag(Vector3 from, params Vector3[] moves)
		{
			At(from, TouchPhase.Began);
			Vector3 at = from;
			foreach (Vector3 m in moves)
			{
				at += m;
				At(at, TouchPhase.Moved);
			}
			At(at, TouchPhase.Ended);
			Input.SetTouches();
		}

		static void At(Vector3 world, TouchPhase phase)
		{
			Touch(Camera.main.WorldToScreenPoint(world), phase);
			Frames();
		}

		static void Tap(Vector3 world)
		{
			Drag(world);
			Frames();
		}

		[Fact]
		public void DragScrollsReleaseFlingsToTheEndAndTapsSelect()
		{
			ScrollBoardControl board;
			ScrollRow[] rows = Board(10, out board);
			At(new Vector3(0f, -0.5f, 0f), TouchPhase.Began);
			At(new Vector3(0f, 0.5f, 0f), TouchPhase.Moved);
			At(new Vector3(0f, 1.5f, 0f), TouchPhase.Moved);
			// Dragging up 2 units moves the content up by the same 2 units.
			Assert.Equal(2f, board.scroll_root.localPosition.y, 2);
			At(new Vector3(0f, 1.5f, 0f), TouchPhase.Ended);
			Input.SetTouches();
			Frames(120);
			// The release flings to the end: 10 rows minus the 4.75 page gives 5.25.
			Assert.Equal(10f - 4.75f, board.scroll_root.localPosition.y, 2);

			Tap(rows[6].transform.position + new Vector3(0f, -0.5f, 0f));
			Tap(rows[8].transform.position + new Vector3(0f, -0.5f, 0f));
			// Selecting row 8 deselects row 6, so only one row is selected at a time.
			Assert.Equal(0, rows[6].selected);
			Assert.Equal(1, rows[8].selected);
			Assert.Same(rows[8], board.GetSelectedItem());
		}

		[Fact]
		public void ARowAddedWhileKeptAtTheBottomIsScrolledIntoView()
		{
			ScrollBoardControl board;
			Board(10, out board);
			ScrollBoard b = (ScrollBoard)board;
			b.KeepAtBottom();
			// Adding an eleventh row while kept at the bottom scrolls the board to 11 − 4.75 =
			// 6.25.
			b.Add(Make<ScrollRow>("row10", r => r.owner = b, b.scroll_root));
			Frames(120);
			Assert.Equal(11f - 4.75f, board.scroll_root.localPosition.y, 2);
		}

		[Fact]
		public void DragPastTheTopBouncesBack()
		{
			ScrollBoardControl board;
			Board(10, out board);
			At(new Vector3(0f, -0.5f, 0f), TouchPhase.Began);
			At(new Vector3(0f, -2.5f, 0f), TouchPhase.Moved);
			At(new Vector3(0f, -8.5f, 0f), TouchPhase.Moved);
			// The 8-unit pull past the top stops at -4.75, one page, and the release brings it
			// back to 0.
			Assert.Equal(-4.75f, board.scroll_root.localPosition.y, 2);
			At(new Vector3(0f, -8.5f, 0f), TouchPhase.Ended);
			Input.SetTouches();
			Frames(120);
			Assert.Equal(0f, board.scroll_root.localPosition.y, 2);
		}

		// The tap threshold is a tenth of the screen height (64 pixels of 640).
		[Theory]
		[InlineData(20f, true)]
		[InlineData(80f, false)]
		public void OnlyAMoveShorterThanTheTapThresholdSelects(float pixels, bool selects)
		{
			ScrollBoardControl board;
			ScrollRow[] rows = Board(10, out board);
			// Row 1 spans y -1 to -2, and the press lands in its middle.
			Vector2 at = ScreenOf(new Vector3(0f, -1.5f, 0f));
			Touch(at, TouchPhase.Began);
			Frames();
			Touch(at + new Vector2(0f, pixels), TouchPhase.Moved);
			Frames();
			Touch(at + new Vector2(0f, pixels), TouchPhase.Ended);
			Frames();
			Input.SetTouches();
			float dropped = board.scroll_root.localPosition.y;
			Frames(60);
			Assert.Equal(selects ? 1 : 0, rows[1].selected);
			// A short move selects the row, and the board stays where it was after release; a long
			// move selects nothing, and the board keeps moving.
			Assert.Equal(selects, board.scroll_root.localPosition.y == dropped);
		}

		[Fact]
		public void TapOnAClippedRowOrReleasedOnAnotherRowSelectsNothing()
		{
			ScrollBoardControl board;
			ScrollRow[] rows = Board(10, out board);
			// Row 7 lies below the clip box, so tapping it selects nothing.
			Tap(new Vector3(0f, -7.5f, 0f));
			Touch(ScreenOf(new Vector3(0f, -1.5f, 0f)), TouchPhase.Began);
			Frames();
			// Pressing on row 1 and releasing on row 2 selects neither row.
			Touch(ScreenOf(new Vector3(0f, -2.5f, 0f)), TouchPhase.Ended);
			Frames();
			Assert.Null(board.GetSelectedItem());
			Assert.All(rows, r => Assert.Equal(0, r.selected));
		}

		[Theory]
		[InlineData(3, 0)]
		[InlineData(10, 1)]
		public void ShortListOrOtherLayerDoesNotScroll(int count, int layer)
		{
			ScrollBoardControl board;
			// Three rows fit inside the page, and a board on layer 1 ignores input while
			// InputModule is at 0; either way the drag leaves the position at 0.
			Board(count, out board, layer);
			At(new Vector3(0f, -0.5f, 0f), TouchPhase.Began);
			At(new Vector3(0f, 1.5f, 0f), TouchPhase.Moved);
			Assert.Equal(0f, board.scroll_root.localPosition.y);
		}

		[Fact]
		public void TextLabelBoardScrollsALongTextToItsEnd()
		{
			TextLabelBoard board = Make<TextLabelBoard>("board", s =>
			{
				s.scroll_root = Root(s.transform);
				s.clipper = Clip(s.transform, new Vector3(2f, -2.5f, 0.1f), new Vector3(4f, 5f, 0.1f));
				s.textlabel = Make<TextLabel>("text", l =>
				{
					l.font = new Font("Arial");
					l.outline = false;
					l.halign = TextLabel.HAlign.Left;
					l.valign = TextLabel.VAlign.Top;
				}, s.scroll_root);
			});
			// Twelve lines of text; the measured length is checked to lie in a range that needs
			// scrolling.
			board.Text = string.Join("\n", System.Linq.Enumerable.Repeat("line", 12));
			Frames();
			float length = board.textlabel.GetTotalEnd_World().y - board.textlabel.GetTotalBegin_World().y;
			Assert.True(length > 7f && length < 14.75f);
			At(new Vector3(1f, -4.5f, 0f), TouchPhase.Began);
			At(new Vector3(1f, 0f, 0f), TouchPhase.Moved);
			// The 9-unit upward drag leaves the content at the end of the text, its length minus
			// the 4.75 page, while the finger is still down.
			At(new Vector3(1f, 4.5f, 0f), TouchPhase.Moved);
			Assert.Equal(length - 4.75f, board.scroll_root.localPosition.y, 3);
			// Dragging back down to the start returns the content to 0.
			At(new Vector3(1f, -4.5f, 0f), TouchPhase.Moved);
			Assert.Equal(0f, board.scroll_root.localPosition.y, 3);
			At(new Vector3(1f, -4.5f, 0f), TouchPhase.Ended);
		}

		// Items of 2 x 1 in columns of item_row 2 under a clip box 6 wide: the page is 6.
		static ScrollRowH[] BoardH(int count, out ScrollBoardControlH board, int layer = 0)
		{
			ScrollBoardControlH b = Make<ScrollBoardControlH>("boardH", s =>
			{
				s.scroll_root = Root(s.transform);
				// The clip box spans x 0 to 6 and y 0 to -2, two items high.
				s.clipper = Clip(s.transform, new Vector3(3f, -1f, 0.1f), new Vector3(6f, 2f, 0.1f));
				s.item_row = 2;
				s.input_layer = layer;
			});
			ScrollRowH[] items = new ScrollRowH[count];
			for (int i = 0; i < count; i++)
			{
				items[i] = Make<ScrollRowH>("item" + i, r =>
				{
					BoxCollider col = r.gameObject.AddComponent<BoxCollider>();
					col.center = new Vector3(1f, -0.5f, 0f);
					col.size = new Vector3(1.8f, 0.9f, 0.1f);
					r.col = col;
					r.owner = b;
					// Items are placed by their width, so each column advances 2 in x.
					r.width = r.target_width = 2f;
				}, b.scroll_root);
			}
			b.items = items;
			board = b;
			Frames();
			return items;
		}

		[Fact]
		public void GridScrollsLeftFlingsToTheStartAndTapsSelect()
		{
			ScrollBoardControlH board;
			ScrollRowH[] items = BoardH(12, out board);
			// Item i sits at x = 2 × (i / 2) and y = −(i % 2): item 1 at (0, -1), item 2 at (2, 0)
			// and item 11 at (10, -1).
			Assert.Equal(new Vector3(0f, -1f, 0f), items[1].transform.localPosition);
			Assert.Equal(new Vector3(2f, 0f, 0f), items[2].transform.localPosition);
			Assert.Equal(new Vector3(10f, -1f, 0f), items[11].transform.localPosition);
			Drag(new Vector3(5f, -0.5f, 0f), new Vector3(-1f, 0f, 0f), new Vector3(-1f, 0f, 0f));
			Frames(120);
			// Twelve items make 6 columns, 12 units wide, so the end is at -(12 − 6) = -6.
			Assert.Equal(-6f, board.scroll_root.localPosition.x, 2);
			// Aims at the middle of item 9's collider, 1 to the right of and 0.5 below its origin.
			Tap(items[9].transform.position + new Vector3(1f, -0.5f, 0f));
			Assert.Equal(1, items[9].selected);
		}

		[Fact]
		public void AfterHidingAnItemColumnsStartAtTheTopAndAPartLastColumnCanBeScrolledTo()
		{
			ScrollBoardControlH board;
			ScrollRowH[] items = BoardH(8, out board);
			// Hiding item 1 and marking a rearrange packs the remaining items again from the first
			// slot.
			board.HideItem(items[1].transform);
			board.MarkRearrange();
			Frames();
			Assert.Equal(new Vector3(0f, -1f, 0f), items[2].transform.localPosition);
			Assert.Equal(new Vector3(2f, 0f, 0f), items[3].transform.localPosition);
			Assert.Equal(new Vector3(6f, 0f, 0f), items[7].transform.localPosition);
			Drag(new Vector3(5f, -0.5f, 0f), new Vector3(-1f, 0f, 0f), new Vector3(-1f, 0f, 0f));
			Frames(120);
			// Seven visible items make 4 columns, the last holding only one item, so the content
			// is 8 wide and the end is at -2.
			Assert.Equal(-2f, board.scroll_root.localPosition.x, 2);
		}

		[Fact]
		public void ReleaseMovesTheGridOnInTheDragsDirection()
		{
			ScrollBoardControlH board;
			BoardH(12, out board);
			At(new Vector3(5f, -0.5f, 0f), TouchPhase.Began);
			At(new Vector3(4.8f, -0.5f, 0f), TouchPhase.Moved);
			float x0 = board.scroll_root.localPosition.x;
			Assert.Equal(-0.2f, x0, 2);
			// The ended touch still carries its 1.5-unit move, and the release carries the grid
			// beyond that point.
			At(new Vector3(3.3f, -0.5f, 0f), TouchPhase.Ended);
			Assert.True(board.scroll_root.localPosition.x < x0 - 1.5f);
		}

		[Fact]
		public void GridDraggedPastItsEndBouncesBack()
		{
			ScrollBoardControlH board;
			BoardH(12, out board);
			Drag(new Vector3(1f, -0.5f, 0f), new Vector3(1f, 0f, 0f), new Vector3(1f, 0f, 0f));
			Frames(120);
			// Dragging right from the start bounces back to 0.
			Assert.Equal(0f, board.scroll_root.localPosition.x, 2);
		}

		// The grid's tap threshold is a fixed 10 pixels.
		[Theory]
		[InlineData(5f, true)]
		[InlineData(30f, false)]
		public void GridSelectsOnlyForAMoveShorterThanTenPixels(float pixels, bool selects)
		{
			ScrollBoardControlH board;
			ScrollRowH[] items = BoardH(12, out board);
			// Item 2 spans x 2 to 4 in the top cell, and the press lands in its middle.
			Vector2 at = ScreenOf(new Vector3(3f, -0.5f, 0f));
			Touch(at, TouchPhase.Began);
			Frames();
			Touch(at - new Vector2(pixels, 0f), TouchPhase.Moved);
			Frames();
			Touch(at - new Vector2(pixels, 0f), TouchPhase.Ended);
			Frames();
			Assert.Equal(selects ? 1 : 0, items[2].selected);
		}

		[Theory]
		[InlineData(4, 0)]
		[InlineData(12, 1)]
		public void ShortGridOrOtherLayerDoesNotScroll(int count, int layer)
		{
			ScrollBoardControlH board;
			// Four items make 2 columns, 4 units wide, which fit inside the 6-wide page.
			BoardH(count, out board, layer);
			At(new Vector3(1f, -0.5f, 0f), TouchPhase.Began);
			At(new Vector3(-1f, -0.5f, 0f), TouchPhase.Moved);
			Assert.Equal(0f, board.scroll_root.localPosition.x);
		}
	}
}
