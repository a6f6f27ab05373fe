using System;

namespace Infrastructure
{
	/// <summary>
	/// Gradient (Perlin) noise maps. Each map gets its own random gradients from the shared
	/// generator, so a seeded run repeats them; frequency is the number of noise cells across the
	/// map's longer side.
	/// </summary>
	public static class PerlinGenerator
	{
		public static float[,] GeneratePerlinMap(int sizeX, int sizeY, float frequency)
		{
			var perm = new int[512];
			for (int i = 0; i < 256; i++)
			{
				perm[i] = i;
			}
			for (int i = 255; i > 0; i--)
			{
				int j = RandomGenerator.StaticInt(0, i + 1);
				(perm[i], perm[j]) = (perm[j], perm[i]);
			}
			Array.Copy(perm, 0, perm, 256, 256);
			float scale = frequency / Math.Max(1, Math.Max(sizeX, sizeY));
			var map = new float[sizeX, sizeY];
			for (int x = 0; x < sizeX; x++)
			{
				for (int y = 0; y < sizeY; y++)
				{
					map[x, y] = Noise((x + 0.5f) * scale, (y + 0.5f) * scale, perm);
				}
			}
			return map;
		}

		/// <summary>The map scaled to run from 0 (its lowest value) to 1 (its highest).</summary>
		public static float[,] NormalizeMap(int sizeX, int sizeY, float[,] map)
		{
			float min = float.MaxValue, max = float.MinValue;
			foreach (float v in map)
			{
				min = Math.Min(min, v);
				max = Math.Max(max, v);
			}
			var result = new float[sizeX, sizeY];
			for (int x = 0; x < sizeX; x++)
			{
				for (int y = 0; y < sizeY; y++)
				{
					result[x, y] = max > min ? (map[x, y] - min) / (max - min) : 0f;
				}
			}
			return result;
		}

		private static float Noise(float x, float y, int[] perm)
		{
			int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y);
			float xf = x - xi, yf = y - yi;
			xi &= 255;
			yi &= 255;
			float u = Fade(xf), v = Fade(yf);
			float bottom = Lerp(Grad(perm[perm[xi] + yi], xf, yf), Grad(perm[perm[xi + 1] + yi], xf - 1, yf), u);
			float top = Lerp(Grad(perm[perm[xi] + yi + 1], xf, yf - 1), Grad(perm[perm[xi + 1] + yi + 1], xf - 1, yf - 1), u);
			return Lerp(bottom, top, v);
		}

		private static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);

		private static float Lerp(float a, float b, float t) => a + (b - a) * t;

		/// <summary>Dot product of (x, y) with one of eight gradient directions picked by hash.</summary>
		private static float Grad(int hash, float x, float y)
		{
			switch (hash & 7)
			{
				case 0: return x + y;
				case 1: return x - y;
				case 2: return -x + y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}
	}
}
