// Stand-in for the engine's Texture: a size and the pixels kept in memory (blank until written); leaves out sampling settings and GPU state.
namespace UnityEngine
{
	public class Texture : Object
	{
		private Color[] pixels;

		public int width { get; protected set; }
		public int height { get; protected set; }

		internal Color[] Pixels => pixels ??= new Color[width * height];

		internal void Resize(int newWidth, int newHeight)
		{
			width = newWidth;
			height = newHeight;
			pixels = null;
		}

		/// <summary>Copies the pixels of source, stretched to this texture's size by nearest sampling.</summary>
		internal void CopyFrom(Texture source)
		{
			if (source == null || source.pixels == null || source.width == 0 || source.height == 0)
			{
				pixels = null;
				return;
			}
			Color[] dst = Pixels;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					dst[y * width + x] = source.pixels[(y * source.height / height) * source.width + x * source.width / width];
				}
			}
		}
	}
}
