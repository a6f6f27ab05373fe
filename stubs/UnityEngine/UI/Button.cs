// Stands in for UnityEngine.UI.Button: keeps its onClick listeners and runs them on a left click (or onClick.Invoke); leaves out submit by keyboard.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (CanClick(eventData))
			{
				onClick.Invoke();
			}
		}
	}
}
