// Stands in for UnityEngine.UI.GridLayoutGroup: keeps its constraint; arranges nothing (layout is plain).
namespace UnityEngine.UI
{
	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint
		{
			Flexible,
			FixedColumnCount,
			FixedRowCount
		}

		public Constraint constraint { get; set; }
	}
}
