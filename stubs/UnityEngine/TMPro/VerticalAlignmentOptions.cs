// Stands in for TMPro.VerticalAlignmentOptions, the vertical placement of a text; leaves out the baseline, geometry and capline modes.
namespace TMPro
{
	public enum VerticalAlignmentOptions
	{
		Top,
		Middle,
		Bottom
	}
}
