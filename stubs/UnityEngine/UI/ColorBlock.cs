// Stands in for UnityEngine.UI.ColorBlock, the tints of a control's states; leaves out highlighted, pressed and selected tints and fading.
namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		public Color normalColor { get; set; }

		public Color disabledColor { get; set; }

		public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };
	}
}
