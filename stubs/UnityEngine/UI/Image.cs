// Stands in for UnityEngine.UI.Image: keeps its sprite and color; leaves out fill, slicing and drawing.
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}
}
