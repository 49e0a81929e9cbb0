/*
 * Tests the FrameBoard sizing components, which fit a board to one or more TextLabels plus a
 * margin, and FrameBoard_Anchor, which places an object on a board edge. The expected sizes show
 * the test font drawing each character 0.5 wide on a 1-unit line, with 0.2 added to each dimension
 * for the margin.
 */
using System.Linq;
using UnityEngine;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	public class FrameBoardTests : EngineTest
	{
		static TextLabel Label(string text, Transform parent = null, float y = 0f)
		{
			TextLabel l = Make<TextLabel>("label", t => { t.font = new Font("Arial"); t.outline = false; t.text = text; t.halign = TextLabel.HAlign.Left; }, parent);
			l.transform.localPosition = new Vector3(0f, y, 0f);
			return l;
		}

		[Fact]
		public void BoardFitsItsLabelPlusMargins()
		{
			TextLabel l = Label("Hello");
			FrameBoard fb = Make<FrameBoard_ResizeByTextLabel>("board", x => x.target_label = l).GetComponent<FrameBoard>();
			Frames(2);
			// "Hello" is 5 × 0.5 = 2.5 wide and one line tall, so the board is 2.7 by 1.2.
			Assert.Equal(2.7f, fb.size.x, 4);
			Assert.Equal(1.2f, fb.size.y, 4);
			Vector3[] v = fb.GetComponent<MeshFilter>().sharedMesh.vertices;
			// The mesh is centred on the board, so its extremes are half the size.
			Assert.Equal(1.35f, v.Max(p => p.x), 4);
			Assert.Equal(-0.6f, v.Min(p => p.y), 4);
			l.SetText("Hello World");
			Frames(2);
			// Eleven characters give 5.5 + 0.2.
			Assert.Equal(5.7f, fb.size.x, 4);
		}

		[Fact]
		public void MinimumsAndReservedLineGrowTheBoard()
		{
			TextLabel l = Label("a");
			FrameBoard fb = Make<FrameBoard_ResizeByTextLabel>("board", x => { x.target_label = l; x.min_x = 3f; x.reserved_line_size = 1f; }).GetComponent<FrameBoard>();
			Frames(2);
			// min_x raises the content width from 0.5 to 3 before the margin is added, and the
			// reserved line adds a second 1-unit line.
			Assert.Equal(3.2f, fb.size.x, 4);
			Assert.Equal(2.2f, fb.size.y, 4);
		}

		[Fact]
		public void BoardStacksSeveralLabelsAndSkipsInactiveOnes()
		{
			FrameBoard_ResizeByMultipleTextLabel r = Make<FrameBoard_ResizeByMultipleTextLabel>("board");
			TextLabel hidden = Label("a much longer hidden line", r.transform);
			hidden.gameObject.SetActive(false);
			r.target_labels = new[] { Label("Hello", r.transform), Label("Hi there", r.transform, -1f), hidden }
				.Select(l => new FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo { target_label = l }).ToArray();
			Frames(2);
			FrameBoard fb = r.GetComponent<FrameBoard>();
			// The width comes from "Hi there", 8 × 0.5 = 4, and two active lines give 2.2; the
			// longer inactive label counts for nothing.
			Assert.Equal(4.2f, fb.size.x, 4);
			Assert.Equal(2.2f, fb.size.y, 4);
		}

		[Fact]
		public void IncludeAreaGivesEveryRowAColliderToTheSameRightEdge()
		{
			FrameBoard_ResizeByMultipleTextLabel r = Make<FrameBoard_ResizeByMultipleTextLabel>("board", x => x.calc_include_area = true);
			TextLabel[] labels = { Label("Hello", r.transform), Label("Hi there", r.transform, -1f) };
			r.target_labels = labels.Select(l => new FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo { target_label = l, item_col = l.gameObject.AddComponent<BoxCollider>() }).ToArray();
			Frames(2);
			FrameBoard fb = r.GetComponent<FrameBoard>();
			Assert.Equal(4.2f, fb.size.x, 4);
			Assert.Equal(2.2f, fb.size.y, 4);
			BoxCollider a = (BoxCollider)r.target_labels[0].item_col;
			BoxCollider b = (BoxCollider)r.target_labels[1].item_col;
			// Both colliders take the width of the widest line, not their own.
			Assert.Equal(a.size, b.size);
			Assert.Equal(a.center, b.center);
			Assert.True(a.size.x >= 4f);
		}

		[Fact]
		public void IncludeAreaCollidersFitTheirLineAndAnEntryWithoutLabelIsSkipped()
		{
			FrameBoard_ResizeByMultipleTextLabel r = Make<FrameBoard_ResizeByMultipleTextLabel>("board", x => x.calc_include_area = true);
			TextLabel[] labels = { Label("Hello", r.transform), Label("Hi there", r.transform, -1f) };
			r.target_labels = labels.Select(l => new FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo { target_label = l, item_col = l.gameObject.AddComponent<BoxCollider>() })
				.Append(new FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo { item_col = new GameObject("spare").AddComponent<BoxCollider>() }).ToArray();
			Frames(2);
			FrameBoard fb = r.GetComponent<FrameBoard>();
			// The entry with no label leaves the sizes unchanged.
			Assert.Equal(4.2f, fb.size.x, 4);
			Assert.Equal(2.2f, fb.size.y, 4);
			// Each line's box is its 4 x 1 area plus the margin, centred on the left-aligned line.
			BoxCollider a = (BoxCollider)r.target_labels[0].item_col;
			Assert.Equal(4.1f, a.size.x, 4);
			Assert.Equal(1.1f, a.size.y, 4);
			Assert.Equal(2f, a.center.x, 4);
			Assert.Equal(-0.55f, a.bounds.min.y, 4);
		}

		[Theory]
		[InlineData(FrameBoard_Anchor.HAlign.Left, FrameBoard_Anchor.VAlign.Bottom, -0.9f, 1.2f)]
		[InlineData(FrameBoard_Anchor.HAlign.Right, FrameBoard_Anchor.VAlign.Top, 2.9f, 2.8f)]
		[InlineData(FrameBoard_Anchor.HAlign.Center, FrameBoard_Anchor.VAlign.Center, 1.1f, 2.2f)]
		public void AnchorSitsOnTheBoardEdges(FrameBoard_Anchor.HAlign h, FrameBoard_Anchor.VAlign v, float x, float y)
		{
			FrameBoard first = Make<FrameBoard>("first");
			FrameBoard board = Make<FrameBoard>("board", b => b.size = new Vector2(4f, 2f));
			board.transform.position = new Vector3(1f, 2f, 0f);
			FrameBoard_Anchor a = Make<FrameBoard_Anchor>("anchor", an => { an.target = first; an.align_h = h; an.align_v = v; an.offset_h = 0.1f; an.offset_v = 0.2f; });
			Frames();
			// SetTarget switches from first to the sized board, and the next frame places the
			// anchor on it.
			a.SetTarget(board);
			Frames();
			// The 4 × 2 board at (1, 2) has edges at x -1 and 3 and y 1 and 3. Offsets move inward
			// from the chosen edge, for example Left -1 + 0.1 = -0.9 and Top 3 - 0.2 = 2.8, and at
			// Center they are simply added.
			Assert.Equal(x, a.transform.position.x, 4);
			Assert.Equal(y, a.transform.position.y, 4);
		}
	}
}
