// Stands in for TMPro.TMP_InputField: keeps its text and settings, fires onValueChanged when the text changes, and is focused while selected; leaves out typing, caret and onEndEdit.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		public enum LineType
		{
			SingleLine,
			MultiLineSubmit,
			MultiLineNewline
		}

		string current = "";

		public UnityEvent<string> onValueChanged { get; set; } = new UnityEvent<string>();

		/// <summary>Fired when the text is submitted (Enter in a single-line field).</summary>
		public UnityEvent<string> onSubmit { get; set; } = new UnityEvent<string>();

		public LineType lineType { get; set; }

		public bool onFocusSelectAll { get; set; } = true;

		public Graphic placeholder { get; set; }

		public TMP_Text textComponent { get; set; }

		public bool isFocused => IsSelected;

		public string text
		{
			get => current;
			set
			{
				if (current != (value ?? ""))
				{
					current = value ?? "";
					onValueChanged.Invoke(current);
				}
			}
		}

		public void SetTextWithoutNotify(string input) => current = input ?? "";

		/// <summary>Focuses the field by making it the event system's selection.</summary>
		public void ActivateInputField() => EventSystem.current?.SetSelectedGameObject(gameObject);
	}
}
