// Stand-in for the engine's Sprite: a texture region and pivot; leaves out packing and geometry.
namespace UnityEngine
{
	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite
		{
			texture = texture,
			rect = rect,
			pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height)
		};
	}
}
