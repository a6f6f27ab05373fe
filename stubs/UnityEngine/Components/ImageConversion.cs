// Stand-in for the engine's ImageConversion: textures encode to PNG (also when JPG is asked) and 8-bit non-interlaced PNGs load; leaves out JPG and EXR.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public static class ImageConversion
	{
		private static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		private static uint[] crcTable;

		/// <summary>Encodes as PNG: the stand-in has no JPG encoder, and LoadImage reads the result back.</summary>
		public static byte[] EncodeToJPG(this Texture2D tex, int quality) => EncodeToPNG(tex);

		public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToPNG(tex);

		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			int w = tex.width, h = tex.height;
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
			{
				var row = new byte[w * 4 + 1];
				for (int y = h - 1; y >= 0; y--)
				{
					for (int x = 0; x < w; x++)
					{
						Color c = tex.Pixels[y * w + x];
						row[1 + x * 4] = ToByte(c.r);
						row[2 + x * 4] = ToByte(c.g);
						row[3 + x * 4] = ToByte(c.b);
						row[4 + x * 4] = ToByte(c.a);
					}
					z.Write(row, 0, row.Length);
				}
			}
			var png = new MemoryStream();
			png.Write(signature, 0, signature.Length);
			var header = new byte[13];
			WriteInt(header, 0, w);
			WriteInt(header, 4, h);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", raw.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		/// <summary>Replaces the texture's size and pixels with the PNG's; false (texture unchanged) for data it cannot read.</summary>
		public static bool LoadImage(this Texture2D tex, byte[] data)
		{
			if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(signature))
			{
				return false;
			}
			int w = 0, h = 0, channels = 0, pos = 8;
			var idat = new MemoryStream();
			while (pos + 8 <= data.Length)
			{
				int len = ReadInt(data, pos);
				string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
				if (type == "IHDR")
				{
					w = ReadInt(data, pos + 8);
					h = ReadInt(data, pos + 12);
					// Indexed-colour PNGs (colour type 3) map to 0 channels here, so LoadImage
					// returns false for them, while Unity decodes them.
					channels = data[pos + 17] switch { 0 => 1, 2 => 3, 4 => 2, 6 => 4, _ => 0 };
					if (data[pos + 16] != 8 || data[pos + 20] != 0)
					{
						return false;
					}
				}
				else if (type == "IDAT")
				{
					idat.Write(data, pos + 8, len);
				}
				pos += len + 12;
			}
			if (w <= 0 || h <= 0 || channels == 0)
			{
				return false;
			}
			int stride = w * channels;
			var bytes = new byte[(stride + 1) * h];
			idat.Position = 0;
			using (var z = new ZLibStream(idat, CompressionMode.Decompress))
			{
				// Compressed data that holds fewer bytes than the header's size makes ReadExactly
				// throw here, rather than returning false as Unity's LoadImage does for data it
				// cannot read.
				z.ReadExactly(bytes);
			}
			var colors = new Color[w * h];
			var prev = new byte[stride];
			var cur = new byte[stride];
			for (int row = 0; row < h; row++)
			{
				int filter = bytes[row * (stride + 1)];
				for (int i = 0; i < stride; i++)
				{
					int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
					int pred = filter switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 };
					cur[i] = (byte)(bytes[row * (stride + 1) + 1 + i] + pred);
				}
				for (int x = 0; x < w; x++)
				{
					int p = x * channels;
					float g = cur[p] / 255f;
					colors[(h - 1 - row) * w + x] = channels switch
					{
						1 => new Color(g, g, g, 1f),
						2 => new Color(g, g, g, cur[p + 1] / 255f),
						3 => new Color(g, cur[p + 1] / 255f, cur[p + 2] / 255f, 1f),
						_ => new Color(g, cur[p + 1] / 255f, cur[p + 2] / 255f, cur[p + 3] / 255f)
					};
				}
				(prev, cur) = (cur, prev);
			}
			tex.Load(w, h, colors);
			return true;
		}

		private static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}

		private static byte ToByte(float v) => (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);

		private static int ReadInt(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];

		private static void WriteInt(byte[] d, int i, int v)
		{
			d[i] = (byte)(v >> 24);
			d[i + 1] = (byte)(v >> 16);
			d[i + 2] = (byte)(v >> 8);
			d[i + 3] = (byte)v;
		}

		private static void WriteChunk(Stream s, string type, byte[] body)
		{
			var buf = new byte[body.Length + 12];
			WriteInt(buf, 0, body.Length);
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
			body.CopyTo(buf, 8);
			WriteInt(buf, body.Length + 8, (int)Crc(buf, 4, body.Length + 4));
			s.Write(buf, 0, buf.Length);
		}

		private static uint Crc(byte[] d, int start, int count)
		{
			if (crcTable == null)
			{
				crcTable = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					}
					crcTable[n] = c;
				}
			}
			uint crc = 0xFFFFFFFFu;
			for (int i = start; i < start + count; i++)
			{
				crc = crcTable[(crc ^ d[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFFu;
		}
	}
}
