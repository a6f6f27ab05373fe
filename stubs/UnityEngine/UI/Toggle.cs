// Stands in for UnityEngine.UI.Toggle: keeps isOn, fires onValueChanged when it changes and flips on a left click; leaves out toggle groups.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		bool on;

		public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();

		public bool isOn
		{
			get => on;
			set
			{
				if (on != value)
				{
					on = value;
					onValueChanged.Invoke(value);
				}
			}
		}

		public void SetIsOnWithoutNotify(bool value) => on = value;

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (CanClick(eventData))
			{
				isOn = !isOn;
			}
		}
	}
}
