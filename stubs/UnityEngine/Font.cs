// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FontStyle
	{
		Normal = 0,
	}

	public struct CharacterInfo
	{
		public Rect uv;
		public Rect vert;
		public float width;
		public bool flipped;
	}

	// A dynamic font with made-up, fixed metrics. A character exists at a size and style only
	// once it was requested. With s the size (0 means 16):
	// width (advance) = s for wide characters (Hangul, CJK, fullwidth), s/2 for the rest;
	// vert = Rect(0, 0.75*s, width, -s): left bearing 0, top 0.75*s above the baseline, s tall;
	// a space has its advance but vert and uv of zero size; control characters never exist.
	// Each new glyph takes the next cell of a 32x32 grid over the font texture:
	// uv = Rect(col/32, row/32, 1/32, 1/32), cell n at col n%32, row (n/32)%32.
	public sealed class Font : Object
	{
		public delegate void FontTextureRebuildCallback();

		public const int DefaultSize = 16;
		const int Grid = 32;

		readonly Dictionary<long, int> cells = new Dictionary<long, int>();
		Material _material;

		// Called whenever a request added characters to the font texture.
		public FontTextureRebuildCallback textureRebuildCallback;

		public Font(string name)
		{
			this.name = name;
		}

		public Material material
		{
			get
			{
				if (_material == null)
				{
					_material = new Material(Shader.Find("UI/Default Font"));
					Texture2D tex = new Texture2D(1024, 1024, TextureFormat.Alpha8, false);
					tex.name = "Font Texture";
					_material.mainTexture = tex;
				}
				return _material;
			}
			set { _material = value; }
		}

		static long Key(char ch, int size, FontStyle style)
		{
			return ((long)size << 24) | ((long)style << 16) | ch;
		}

		public static bool IsWide(char c)
		{
			return (c >= 0x1100 && c <= 0x115F) || (c >= 0x2E80 && c <= 0xD7A3) || (c >= 0xF900 && c <= 0xFAFF)
				|| (c >= 0xFF00 && c <= 0xFF60) || (c >= 0xFFE0 && c <= 0xFFE6);
		}

		public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
		{
			if (characters == null)
			{
				return;
			}
			if (size <= 0)
			{
				size = DefaultSize;
			}
			bool added = false;
			foreach (char c in characters)
			{
				long key = Key(c, size, style);
				if (c < 0x20 || cells.ContainsKey(key))
				{
					continue;
				}
				cells.Add(key, cells.Count);
				added = true;
			}
			if (added && textureRebuildCallback != null)
			{
				textureRebuildCallback();
			}
		}

		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
		{
			info = new CharacterInfo();
			if (size <= 0)
			{
				size = DefaultSize;
			}
			int cell;
			if (!cells.TryGetValue(Key(ch, size, style), out cell))
			{
				return false;
			}
			float advance = IsWide(ch) ? size : size * 0.5f;
			info.flipped = false;
			info.width = advance;
			float u = (cell % Grid) / (float)Grid;
			float v = ((cell / Grid) % Grid) / (float)Grid;
			if (char.IsWhiteSpace(ch))
			{
				info.uv = new Rect(u, v, 0f, 0f);
				info.vert = new Rect(0f, 0f, 0f, 0f);
			}
			else
			{
				info.uv = new Rect(u, v, 1f / Grid, 1f / Grid);
				info.vert = new Rect(0f, size * 0.75f, advance, -size);
			}
			return true;
		}
	}
}
