// Stands in for UnityEngine.UI.LayoutGroup, the base of the layout groups; arranges nothing (layout is plain).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
	}
}
