/*
 * Tests TextInputControl, where text typed into the GUI field named by control_name ends up in its
 * TextLabel, is cut to max_length and is parsed by GetDouble, GetInt and GetLong. Field makes the
 * control with an empty label and the name "field" that GUI.TypeText targets. It then runs a frame
 * so the control is ready before anything is typed.
 */
using System;
using UnityEngine;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	public class TextInputTests : EngineTest
	{
		static TextInputControl Field(int max_length, Action<TextLabel> setup = null)
		{
			TextInputControl c = Make<TextInputControl>("input", t =>
			{
				TextLabel l = t.GetComponent<TextLabel>();
				l.font = new Font("Arial");
				l.text = "";
				if (setup != null)
					setup(l);
				t.control_name = "field";
				t.max_length = max_length;
			});
			Frames();
			return c;
		}

		[Fact]
		public void TypedTextGoesIntoTheLabelAndReadsAsNumbers()
		{
			TextInputControl c = Field(10);
			TextLabel l = c.GetComponent<TextLabel>();
			GUI.TypeText("field", "1.5");
			Frames();
			Assert.Equal("1.5", l.text);
			Assert.Equal(1.5, c.GetDouble());
			Assert.True(c.IsFocus);
			// Each \b deletes one character, so the three remove "1.5" before "-42" is typed.
			GUI.TypeText("field", "\b\b\b-42");
			Frames();
			Assert.Equal("-42", l.text);
			Assert.Equal(-42, c.GetInt());
			Assert.Equal(-42L, c.GetLong());
		}

		[Fact]
		public void LongTextIsCutToMaxLength()
		{
			TextInputControl c = Field(12);
			GUI.TypeText("field", "12345678901234");
			Frames();
			// 14 typed characters are cut to 12; the result fits a long but is out of int range,
			// so GetInt throws OverflowException.
			Assert.Equal("123456789012", c.GetComponent<TextLabel>().text);
			Assert.Equal(123456789012L, c.GetLong());
			Assert.Throws<OverflowException>(() => c.GetInt());
		}

		[Fact]
		public void OnlySpacesAddedDoNotReachTheLabel()
		{
			TextInputControl c = Field(10);
			GUI.TypeText("field", "ab");
			Frames();
			GUI.TypeText("field", "  ");
			Frames();
			// Spaces alone are kept in GetText but never pushed to the label, and "ab  " isn't a
			// number.
			Assert.Equal("ab", c.GetComponent<TextLabel>().text);
			Assert.Equal("ab  ", c.GetText());
			Assert.Throws<FormatException>(() => c.GetInt());
		}

		[Fact]
		public void ClippedOutLabelTakesNoTyping()
		{
			Clipper far = Make<Clipper>("clipper", k => k.collider.size = new Vector3(1f, 1f, 0.1f));
			// Moving the 1x1 clipper 50 units away leaves the label Invisible, and a clipped label
			// ignores typing.
			far.transform.position = new Vector3(50f, 0f, 0f);
			TextInputControl c = Field(10, l => { l.text = "x"; l.clipper = far; });
			Frames();
			Assert.Equal(ClipState.Invisible, c.GetComponent<TextLabel>().GetClipState());
			GUI.TypeText("field", "7");
			Frames();
			Assert.Equal("x", c.GetComponent<TextLabel>().text);
		}
	}
}
