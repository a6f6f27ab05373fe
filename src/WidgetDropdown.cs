/*
 * Button that shows the selected option text and calls a selection callback when clicked while
 * active. SetSelected updates the shown text and the hover, adding a HoverFromKey component on
 * first use. SetDropdownActive controls whether clicks are forwarded and fades the widget by
 * default.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Infrastructure;

namespace RalsaNo
{
	public class WidgetDropdown : MonoBehaviour, IPointerDownHandler
	{
		public bool IsDropdownActive { get; protected set; }

		public string DisplayedValue { get; protected set; }

		#region fields

		private HoverFromKey hoverWidget;
		
		[SerializeField]
		protected Button button;
		[SerializeField]
		protected TextMeshProUGUI selectedText;
		[SerializeField]
		protected GameObject buttonIcon;

		private UnityAction onSelectClicked;

		#endregion fields

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			AudioManager.ClickSound();
		}

		public void Initialize(string selectedOptionText, string hover, UnityAction onSelectClicked)
		{
			this.onSelectClicked = onSelectClicked;

			button.SetOnClick(ButtonClicked);

			SetDropdownActive(true);
			SetSelected(selectedOptionText, hover);
		}

		public void SetDropdownActive(bool val, bool makeFaded = true)
		{
			// Alpha drops to half only when the widget is deactivated with makeFaded set, so an
			// inactive widget can stay fully opaque.
			gameObject.SetAlpha(val || !makeFaded ? 1f : 0.5f);
			IsDropdownActive = val;
		}

		public void SetSelected(string newText, string hover)
		{
			DisplayedValue = newText;
			selectedText.text = newText;


			if (!string.IsNullOrEmpty(hover))
			{
				if (hoverWidget == null)
				{
					hoverWidget = gameObject.AddComponent<HoverFromKey>();
				}
				hoverWidget.textBody = hover;
			}
			else
			{
				// An existing hover component is kept, but its texts are cleared.
				if (hoverWidget != null)
				{
					hoverWidget.textBody = hoverWidget.textTitle = null;
				}
			}
		}

		public void SetButtonIconVisible(bool val)
		{
			buttonIcon.SetActive(val);
		}

		private void ButtonClicked()
		{
			if (IsDropdownActive)
			{
				onSelectClicked?.Invoke();
			}
		}
	}
}
