// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	// Images are not decoded: LoadImage only reads the size from a PNG or JPEG header.
	// Pixels are a plain Color32 array that starts out clear.
	public class Texture2D : Texture
	{
		Color32[] pixels;

		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
		}

		public bool LoadImage(byte[] data)
		{
			int w, h;
			TextureFormat f;
			if (!ReadImageSize(data, out w, out h, out f))
			{
				return false;
			}
			width = w;
			height = h;
			format = f;
			pixels = null;
			return true;
		}

		public Color32[] GetPixels32(int miplevel)
		{
			if (pixels == null)
			{
				pixels = new Color32[width * height];
			}
			return (Color32[])pixels.Clone();
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length != width * height)
			{
				Debug.LogError("Texture2D.SetPixels32: size of data to be filled was larger than the texture");
				return;
			}
			pixels = (Color32[])colors.Clone();
		}

		public void Apply()
		{
		}

		static int BigEndian(byte[] d, int at, int count)
		{
			int v = 0;
			for (int i = 0; i < count; i++)
			{
				v = (v << 8) | d[at + i];
			}
			return v;
		}

		static bool ReadImageSize(byte[] d, out int w, out int h, out TextureFormat f)
		{
			w = h = 0;
			f = TextureFormat.RGBA32;
			if (d == null)
			{
				return false;
			}
			// PNG: signature, then the IHDR chunk holding width and height.
			byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
			if (d.Length >= 24 && System.Linq.Enumerable.SequenceEqual(System.Linq.Enumerable.Take(d, 8), png)
				&& d[12] == 'I' && d[13] == 'H' && d[14] == 'D' && d[15] == 'R')
			{
				w = BigEndian(d, 16, 4);
				h = BigEndian(d, 20, 4);
				f = TextureFormat.ARGB32;
				return w > 0 && h > 0;
			}
			// JPEG: walk the segments up to a start-of-frame marker.
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int at = 2;
				while (at + 4 <= d.Length)
				{
					if (d[at] != 0xFF)
					{
						return false;
					}
					int marker = d[at + 1];
					if (marker == 0xFF)
					{
						at++;
						continue;
					}
					int length = BigEndian(d, at + 2, 2);
					bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
					if (sof && at + 9 <= d.Length)
					{
						h = BigEndian(d, at + 5, 2);
						w = BigEndian(d, at + 7, 2);
						f = TextureFormat.RGB24;
						return w > 0 && h > 0;
					}
					at += 2 + length;
				}
			}
			return false;
		}
	}
}
