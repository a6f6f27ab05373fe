// Stands in for UnityEngine.UI.Text, the legacy text element: keeps its text; leaves out fonts and drawing.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		public virtual string text { get; set; } = "";
	}
}
