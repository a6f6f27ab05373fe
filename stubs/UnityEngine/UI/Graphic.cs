// Stands in for UnityEngine.UI.Graphic, the base of the drawn UI elements: keeps the color and gives the RectTransform; draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;

		/// <summary>The object's RectTransform; a plain Transform is swapped for one, as the engine does for UI objects.</summary>
		public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
	}
}
