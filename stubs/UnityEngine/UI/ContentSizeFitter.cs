// Stands in for UnityEngine.UI.ContentSizeFitter: keeps its fit modes; resizes nothing (layout is plain).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode
		{
			Unconstrained,
			MinSize,
			PreferredSize
		}

		public FitMode horizontalFit { get; set; }

		public FitMode verticalFit { get; set; }
	}
}
