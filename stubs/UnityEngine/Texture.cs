// Stand-in for the Unity engine's image assets (Texture2D, Sprite, TextAsset): a texture holds its size and pixels, a text asset its text; images are not decoded to pixels.
namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		// Takes the size from the PNG or JPEG header; the pixels are not decoded.
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ReadSize(data, out w, out h)) return false;
			width = w;
			height = h;
			pixels = null;
			return true;
		}

		public Color[] GetPixels() { return (Color[])(pixels ?? (pixels = new Color[width * height])).Clone(); }

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != width * height) throw new UnityException("SetPixels: array size does not match the texture");
			pixels = (Color[])colors.Clone();
		}

		// Uploading to the graphics card: there is none here.
		public void Apply() { }

		static bool ReadSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24) return false;
			if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
				h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
				return w > 0 && h > 0;
			}
			if (d[0] != 0xFF || d[1] != 0xD8) return false;
			for (int i = 2; i + 8 < d.Length;)
			{
				if (d[i] != 0xFF) return false;
				int m = d[i + 1];
				if (m == 0xFF) { i++; continue; }
				if (m == 0x01 || (m >= 0xD0 && m <= 0xD9)) { i += 2; continue; }
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
				{
					h = d[i + 5] << 8 | d[i + 6];
					w = d[i + 7] << 8 | d[i + 8];
					return w > 0 && h > 0;
				}
				i += 2 + (d[i + 2] << 8 | d[i + 3]);
			}
			return false;
		}
	}

	public class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite(); }
	}

	public class TextAsset : Object
	{
		public string text { get; private set; }
		public TextAsset(string text) { this.text = text; }
	}
}
