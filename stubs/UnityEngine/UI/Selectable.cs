// Stands in for UnityEngine.UI.Selectable, the base of the controls: interactable (with the parents' canvas groups) and state colors; leaves out transitions and navigation.
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

		/// <summary>True for a left click on an active control that it and every canvas group above it let through.</summary>
		protected bool CanClick(PointerEventData eventData) => eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && interactable && GroupsAllow(transform);

		static bool GroupsAllow(Transform t) => t is null || t.GetComponents<CanvasGroup>().All(g => !g.enabled || g.interactable) && GroupsAllow(t.parent);

		/// <summary>True while the event system has this control selected.</summary>
		protected bool IsSelected => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
	}
}
