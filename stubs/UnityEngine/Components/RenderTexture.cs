// Stand-in for the engine's RenderTexture: a size, the active target and pixels that Blit and GL.Clear write; nothing renders into it.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		/// <summary>The blank placeholder that Resources.Load gives where no asset exists.</summary>
		private RenderTexture() : this(2, 2, 0)
		{
		}

		public RenderTexture(int width, int height, int depth)
		{
			Resize(width, height);
			this.depth = depth;
		}

		public static RenderTexture active { get; set; }

		public int depth { get; set; }
	}
}
