// Stand-in for the engine's Graphics: Blit copies the source pixels into the destination; shaders are not run and the screen is not drawn.
namespace UnityEngine
{
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest)
		{
			dest?.CopyFrom(source);
		}

		/// <summary>Copies like the plain Blit: the material's shader is not run.</summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			dest?.CopyFrom(source);
		}
	}
}
