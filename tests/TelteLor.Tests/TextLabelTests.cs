using UnityEngine;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	public class TextLabelTests : EngineTest
	{
		static TextLabel Label(string text, int size = 32)
		{
			return Make<TextLabel>("label", l => { l.font = new Font("Arial"); l.font_size = size; l.outline = false; l.text = text; });
		}

		[Fact]
		public void TextIsBuiltAsFourVerticesALetter()
		{
			TextLabel l = Label("Hello");
			Frames();
			Mesh m = l.GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal(20, m.vertices.Length);
			Assert.Equal(20, m.colors32.Length);
			Assert.True(l.GetTotalEnd().x > l.GetTotalBegin().x);
		}
	}
}
