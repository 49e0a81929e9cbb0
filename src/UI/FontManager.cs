using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace TelteLor.UI
{
	/// <summary>
	/// Keeps, for each dynamic font, which characters the labels need at which size, so they can be
	/// asked of the font's texture before the glyphs are read.
	/// </summary>
	public static class FontManager
	{
		/// <summary>
		/// The characters needed of one font, by font size.
		/// </summary>
		public class FontData
		{
			public Font font;

			private Dictionary<int, HashSet<char>> chars_by_size = new Dictionary<int, HashSet<char>>();
			private Dictionary<int, string> request_by_size = new Dictionary<int, string>();
			private StringBuilder sb = new StringBuilder();

			public FontData(Font font)
			{
				this.font = font;
			}

			/// <summary>
			/// Adds the characters of text to those needed at size. Returns true when some of them
			/// were new for that size, which means BuildTexture has to run before their glyphs are
			/// read.
			/// </summary>
			public bool AppendChars(int size, string text)
			{
				if (string.IsNullOrEmpty(text))
				{
					return false;
				}
				HashSet<char> chars;
				if (!chars_by_size.TryGetValue(size, out chars))
				{
					chars = new HashSet<char>();
					chars_by_size.Add(size, chars);
				}
				bool added = false;
				for (int i = 0; i < text.Length; i++)
				{
					char c = text[i];
					// Line breaks and other control characters have no glyph.
					if (char.IsControl(c))
					{
						continue;
					}
					if (chars.Add(c))
					{
						added = true;
					}
				}
				if (added)
				{
					request_by_size.Remove(size);
				}
				return added;
			}

			/// <summary>
			/// Asks the font for every character needed at size now. All of them are asked again,
			/// not only the new ones, because a rebuild of the font texture may have dropped glyphs
			/// asked earlier.
			/// </summary>
			public void BuildTexture(int size)
			{
				if (font == null)
				{
					return;
				}
				HashSet<char> chars;
				if (!chars_by_size.TryGetValue(size, out chars) || chars.Count == 0)
				{
					return;
				}
				string request;
				if (!request_by_size.TryGetValue(size, out request))
				{
					sb.Length = 0;
					foreach (char c in chars)
					{
						sb.Append(c);
					}
					request = sb.ToString();
					request_by_size.Add(size, request);
				}
				font.RequestCharactersInTexture(request, size);
			}
		}

		private static Dictionary<Font, FontData> font_datas = new Dictionary<Font, FontData>();

		/// <summary>
		/// The FontData of font, made on first use.
		/// </summary>
		public static FontData GetFontData(Font font)
		{
			if (ReferenceEquals(font, null))
			{
				// Nothing to ask of; the data only counts characters.
				return new FontData(null);
			}
			FontData data;
			if (!font_datas.TryGetValue(font, out data))
			{
				data = new FontData(font);
				font_datas.Add(font, data);
			}
			return data;
		}
	}
}
