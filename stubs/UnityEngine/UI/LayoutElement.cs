// Stands in for UnityEngine.UI.LayoutElement: keeps the preferred size (-1 for none) that LayoutUtility reads; leaves out min and flexible sizes.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		public float preferredWidth { get; set; } = -1f;

		public float preferredHeight { get; set; } = -1f;
	}
}
