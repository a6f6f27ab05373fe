// Stands in for UnityEngine.UI.RawImage: keeps its texture and UV rect; draws nothing.
namespace UnityEngine.UI
{
	public class RawImage : Graphic
	{
		public Texture texture { get; set; }

		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		static Texture blank;

		/// <summary>The texture, or the engine's blank one when none is set.</summary>
		public Texture mainTexture => texture ?? (blank ??= new Texture2D(4, 4));
	}
}
