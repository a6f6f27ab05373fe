// Stand-in for the engine's Texture2D: pixels kept in memory, read and written for real; leaves out mipmaps, compression and upload.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		/// <summary>The blank placeholder that Resources.Load gives where no asset exists.</summary>
		private Texture2D() : this(2, 2)
		{
		}

		public Texture2D(int width, int height)
		{
			Resize(width, height);
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
		{
		}

		public Color GetPixel(int x, int y) => Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
			{
				Pixels[y * width + x] = color;
			}
		}

		/// <summary>Samples at normalized coordinates, blending the four nearest pixels (clamped at the edges).</summary>
		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * width - 0.5f, fy = v * height - 0.5f;
			int x = Mathf.FloorToInt(fx), y = Mathf.FloorToInt(fy);
			float tx = fx - x, ty = fy - y;
			Color bottom = Color.Lerp(GetPixel(x, y), GetPixel(x + 1, y), tx);
			Color top = Color.Lerp(GetPixel(x, y + 1), GetPixel(x + 1, y + 1), tx);
			return Color.Lerp(bottom, top, ty);
		}

		/// <summary>Copies a block of RenderTexture.active into this texture at (destX, destY).</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture from = RenderTexture.active;
			if (from == null)
			{
				return;
			}
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int sx = (int)source.x + x, sy = (int)source.y + y;
					if (sx >= 0 && sy >= 0 && sx < from.width && sy < from.height)
					{
						SetPixel(destX + x, destY + y, from.Pixels[sy * from.width + sx]);
					}
				}
			}
		}

		/// <summary>Nothing to upload: the pixels live in memory only.</summary>
		public void Apply()
		{
		}

		internal void Load(int newWidth, int newHeight, Color[] colors)
		{
			Resize(newWidth, newHeight);
			colors.CopyTo(Pixels, 0);
		}
	}
}
