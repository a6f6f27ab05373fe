// Stands in for UnityEngine.UI.CanvasScaler: keeps the width/height match; scales nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class CanvasScaler : UIBehaviour
	{
		public float matchWidthOrHeight { get; set; }
	}
}
