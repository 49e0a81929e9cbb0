/*
 * Tests TextLabel mesh building, glyph requests, alignment, wrapping, colour markup and ellipsis,
 * along with the helpers built on it: ResizeByWidth, Anchor and NumberTextLabel. Label turns
 * outline off, so each letter is one quad of four vertices, and the vertex counts below follow
 * from that: 5 letters give 20 vertices, and outline doubles them. The font reports glyphs only
 * for characters requested at a given size, which lets a test see what the label asked it for.
 */
using UnityEngine;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	public class TextLabelTests : EngineTest
	{
		static TextLabel Label(string text, int size = 32, System.Action<TextLabel> setup = null)
		{
			return Make<TextLabel>("label", l => { l.font = new Font("Arial"); l.font_size = size; l.outline = false; l.text = text; if (setup != null) setup(l); });
		}

		static Mesh MeshOf(Component c)
		{
			return c.GetComponent<MeshFilter>().sharedMesh;
		}

		[Fact]
		public void TextIsBuiltAsFourVerticesALetter()
		{
			TextLabel l = Label("Hello");
			Frames();
			Mesh m = l.GetComponent<MeshFilter>().sharedMesh;
			// 5 letters times 4 vertices, with one colour per vertex.
			Assert.Equal(20, m.vertices.Length);
			Assert.Equal(20, m.colors32.Length);
			Assert.True(l.GetTotalEnd().x > l.GetTotalBegin().x);
		}

		[Fact]
		public void TheFontIsAskedForTheLettersAtTheLabelsSize()
		{
			TextLabel l = Label("ab");
			Frames();
			CharacterInfo ci;
			Assert.True(l.font.GetCharacterInfo('b', out ci, 32));
			// This glyph is not in the text but is requested at size 32 anyway; c was never asked
			// for, and a was asked for at 32 only.
			Assert.True(l.font.GetCharacterInfo('하', out ci, 32));
			Assert.False(l.font.GetCharacterInfo('c', out ci, 32));
			Assert.False(l.font.GetCharacterInfo('a', out ci, 20));
		}

		[Fact]
		public void OutlineDoublesTheQuadsAndTheMaterialIsSharedPerShader()
		{
			TextLabel a = Label("ab", 32, l => { l.outline = true; l.render_queue_offset = 2; });
			TextLabel b = Label("ab", 32, l => { l.outline = true; l.render_queue_offset = 2; l.font = a.font; });
			TextLabel_CustomShader c = Make<TextLabel_CustomShader>("custom", l => { l.font = a.font; l.text = "ab"; l.shader = Shader.Find("Custom/Glow"); });
			Frames();
			Color32[] colors = MeshOf(a).colors32;
			// 2 letters times 4 vertices, doubled by the outline, gives 16; outline quads come
			// first (black at 0) and the white text follows at 8.
			Assert.Equal(16, colors.Length);
			Assert.Equal(new Color32(0, 0, 0, 255), colors[0]);
			Assert.Equal(new Color32(255, 255, 255, 255), colors[8]);
			Material mat = a.GetComponent<MeshRenderer>().sharedMaterial;
			Assert.Equal("DraleZa/UI/Font", mat.shader.name);
			Assert.Same(a.font.material.mainTexture, mat.mainTexture);
			// The default queue of 3000 plus render_queue_offset 2.
			Assert.Equal(3002, mat.renderQueue);
			// Labels with the same shader and font share one material; the custom-shader subclass
			// gets its own shader.
			Assert.Same(mat, b.GetComponent<MeshRenderer>().sharedMaterial);
			Assert.Equal("Custom/Glow", c.GetComponent<MeshRenderer>().sharedMaterial.shader.name);
		}

		[Theory]
		[InlineData(TextLabel.HAlign.Left, TextLabel.VAlign.Top, 0f, 0f)]
		[InlineData(TextLabel.HAlign.Center, TextLabel.VAlign.Center, -1.25f, 0.5f)]
		[InlineData(TextLabel.HAlign.Right, TextLabel.VAlign.Bottom, -2.5f, 1f)]
		public void AlignmentPlacesTheTextBox(TextLabel.HAlign h, TextLabel.VAlign v, float begin_x, float end_y)
		{
			TextLabel l = Label("Hello", 32, x => { x.halign = h; x.valign = v; });
			Frames();
			Assert.Equal(begin_x, l.GetTotalBegin().x, 4);
			Assert.Equal(begin_x + 2.5f, l.GetTotalEnd().x, 4);
			Assert.Equal(end_y, l.GetTotalEnd().y, 4);
			Assert.Equal(end_y - 1f, l.GetTotalBegin().y, 4);
		}

		[Theory]
		[InlineData("aaaa bbbb", 100f, 2)]
		[InlineData("abcdefghij", 100f, 2)]
		[InlineData("a\nb\nc", -1f, 3)]
		[InlineData("aaaa bbbb", -1f, 1)]
		[InlineData("", 100f, 1)]
		public void LongTextWrapsAtMaxLineWidth(string text, float width, int lines)
		{
			TextLabel l = Label("x", 32, x => x.max_line_width = width);
			Frames();
			l.SetText(text);
			// The count is read straight after SetText with no frame in between.
			Assert.Equal(lines, l.GetTextBlockLineCounts());
		}

		[Fact]
		public void EmptyTextKeepsTheLineBoxOfTheTallGlyph()
		{
			TextLabel l = Label("x");
			Frames();
			l.SetText("");
			Frames();
			// Empty text still yields one quad, and the box keeps its height of 1, from -0.5 to
			// 0.5.
			Assert.Equal(4, MeshOf(l).vertices.Length);
			Assert.Equal(-0.5f, l.GetTotalBegin().y, 4);
			Assert.Equal(0.5f, l.GetTotalEnd().y, 4);
		}

		[Fact]
		public void ColourMarkupColoursTheLettersAfterIt()
		{
			TextLabel l = Label("x");
			l.SetTextBlocks(TextLabel.MakeTextBlocks("ab^3cd"));
			Frames();
			Color32[] colors = MeshOf(l).colors32;
			// 4 letters give 16 colours: a and b (0..7) stay white, while c and d (8..15) take
			// palette 3.
			Assert.Equal(16, colors.Length);
			Assert.Equal((Color32)Color.white, colors[4]);
			Assert.Equal((Color32)TextLabel.palettes[3], colors[8]);
			Assert.Equal((Color32)TextLabel.palettes[3], colors[15]);
		}

		[Theory]
		[InlineData("ab^3cd", false, "ab|cd")]
		[InlineData("x^", false, "x")]
		[InlineData("^z", false, "|")]
		[InlineData("a^3b", true, "a^3b")]
		public void MakeTextBlocksSplitsAtCaretDigit(string text, bool color_lock, string blocks)
		{
			TextLabel.TextBlock[] r = TextLabel.MakeTextBlocks(text, color_lock);
			Assert.Equal(blocks, string.Join("|", System.Array.ConvertAll(r, b => b.text)));
		}

		[Fact]
		public void EllipsisCutsTheTextThatOverflows()
		{
			TextLabel l = Label("Hello World", 32, x => { x.max_line_width = 80f; x.halign = TextLabel.HAlign.Left; });
			l.SetTextEllipsis();
			Frames();
			// 32 vertices is 8 quads, and the line ends at x 4; "Hi" fits in 80, so it keeps its 2
			// quads and gets no ellipsis.
			Assert.Equal(32, MeshOf(l).vertices.Length);
			Assert.Equal(4f, l.GetTotalEnd().x, 4);
			TextLabel fits = Label("Hi", 32, x => x.max_line_width = 80f);
			fits.SetTextEllipsis();
			Frames();
			Assert.Equal(8, MeshOf(fits).vertices.Length);
		}

		[Theory]
		[InlineData("abcdef", 50f, "abc|def")]
		[InlineData("ab cd", 50f, "ab|cd")]
		[InlineData("하a", 20f, "하|a")]
		public void BuildLineStringKeepsTheLetterThatOverflows(string text, float width, string pieces)
		{
			TextLabel l = Label("x", 32, x => x.max_line_width = width);
			var got = new System.Collections.Generic.List<string>();
			int offset = 0;
			// BuildLineString returns one line from offset, advances it, and sets it to -1 after
			// the last line; the cap of 10 stops a loop that never ends.
			while (offset != -1 && got.Count < 10)
				got.Add(l.BuildLineString(ref offset, text));
			Assert.Equal(pieces, string.Join("|", got));
		}

		[Theory]
		[InlineData(10f, 0.00128f)]
		[InlineData(1000f, 0.01f)]
		[InlineData(0f, 0.01f)]
		public void ResizeByWidthShrinksButNeverEnlarges(float max_width, float scale_x)
		{
			Vector3 org = new Vector3(0.01f, 0.01f, 1f);
			TextLabel_ResizeByWidth r = Make<TextLabel_ResizeByWidth>("label", x =>
			{
				TextLabel l = x.GetComponent<TextLabel>();
				l.font = new Font("Arial");
				l.outline = false;
				l.text = "Hello";
				x.transform.localScale = org;
				x.org_local_scale = org;
				x.max_line_width = max_width;
			});
			Frames(3);
			Assert.Equal(scale_x, r.transform.localScale.x, 6);
			Assert.Equal(scale_x, r.transform.localScale.y, 6);
		}

		[Theory]
		[InlineData(TextLabel_Anchor.HAlign.Left, TextLabel_Anchor.VAlign.Bottom, -0.15f, 1.7f)]
		[InlineData(TextLabel_Anchor.HAlign.Right, TextLabel_Anchor.VAlign.Top, 2.15f, 2.3f)]
		[InlineData(TextLabel_Anchor.HAlign.Center, TextLabel_Anchor.VAlign.Center, 1.1f, 2.2f)]
		public void AnchorSitsOnTheTextBounds(TextLabel_Anchor.HAlign h, TextLabel_Anchor.VAlign v, float x, float y)
		{
			TextLabel l = Label("Hello");
			l.transform.position = new Vector3(1f, 2f, 0f);
			TextLabel_Anchor a = Make<TextLabel_Anchor>("anchor", an => { an.target = l; an.align_h = h; an.align_v = v; an.offset_h = 0.1f; an.offset_v = 0.2f; });
			Frames(2);
			Assert.Equal(x, a.transform.position.x, 4);
			Assert.Equal(y, a.transform.position.y, 4);
		}

		[Fact]
		public void NumberLabelCountsToTheValue()
		{
			NumberTextLabel n = Make<NumberTextLabel>("number", x =>
			{
				TextLabel l = x.GetComponent<TextLabel>();
				l.font = new Font("Arial");
				l.outline = false;
			});
			TextLabel label = n.GetComponent<TextLabel>();
			// SetValueNow sets the text at once, using N0 grouping.
			n.SetValueNow(1000);
			Assert.Equal(1000L.ToString("N0"), label.text);
			n.SetValue(1300);
			Frames();
			// One frame covers 15 of the 300 gap; a locked label then stays at 1015.
			Assert.Equal(1015L.ToString("N0"), label.text);
			n.Lock();
			Frames(5);
			Assert.Equal(1015, n.GetCurValue());
			n.Unlock();
			Frames(30);
			Assert.True(n.IsAniEnd());
			Assert.Equal(1300L.ToString("N0"), label.text);
			n.SetValue(1290);
			Frames();
			// Going down by 10 moves one unit in a frame, to 1299.
			Assert.Equal(1299, n.GetCurValue());
		}

		[Fact]
		public void DestroyedLabelFreesItsFadeMaterial()
		{
			TextLabel l = Label("Hi");
			Frames();
			l.StartAlphaFading(new Color(1f, 1f, 1f, 0.5f));
			// StartAlphaFading gives the label a fade material of its own, which must be destroyed
			// with the label.
			Material fade = l.GetComponent<MeshRenderer>().sharedMaterial;
			Object.Destroy(l.gameObject);
			Frames();
			Assert.True(fade == null);
		}
	}
}
