/*
 * Labelled toggle that sets its start state without firing events and then hands the callback to
 * the toggle's value-changed event. SetIsOn changes the state silently, and SetHover adds a
 * HoverFromKey component on first use and updates its texts.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RalsaNo
{
	[ExecuteAlways]
	public class WidgetToggleScript : MonoBehaviour
	{
		public bool IsOn { get { return toggle.isOn; } }

		[SerializeField]
		public Toggle toggle;
		[SerializeField]
		public TextMeshProUGUI label;

		protected UnityAction<bool> onValueChanged;
		protected HoverFromKey hoverComponent;

		public void Initialize(string labelText, bool startValue = false, UnityAction<bool> onValueChanged = null)
		{
			label.text = labelText;
			toggle.SetIsOnWithoutNotify(startValue);

			toggle.SetOnValueChanged(onValueChanged);
		}

		public void SetHover(string hoverTitle, string hoverBody)
		{
			if (hoverComponent == null)
			{
				hoverComponent = gameObject.AddComponent<HoverFromKey>();
			}
			hoverComponent.SetTexts(hoverTitle, hoverBody);
		}

		public void SetIsOn(bool isOn)
		{
			toggle.SetIsOnWithoutNotify(isOn);
		}
	}
}
