/*
 * Dropdown for picking one option from parallel arrays of keys, labels and hovers. Clicking the
 * wrapped WidgetDropdown opens a text list window through PanelManagerScript. The chosen index
 * updates the shown label and the stored key and index, and is then reported together with its
 * key.
 */
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;
using System;

namespace RalsaNo
{
	public class WidgetDropdownTextSelect : MonoBehaviour
	{
		public bool IsDropdownActive { get { return dropDown.IsDropdownActive; } }
		public string DisplayedValue { get { return dropDown.DisplayedValue; } }
		public string SelectedKey { get; protected set; }
		public int SelectedIndex { get; protected set; }
		public IEnumerable<string> OptionKeys { get { return optionKeys; } }

		[SerializeField]
		protected WidgetDropdown dropDown;

		private string windowTitle;
		private string[] optionLabels;
		private string[] optionKeys;
		private string[] optionHovers;
		private Action<int, string> onSelected;

		public void Initialize(string windowTitle, string[] optionKeys, string[] optionLabels, string[] optionHovers, Action<int, string> onSelected, int startIndex)
		{
			// Missing hovers become an array of nulls as long as the labels, so every index stays
			// valid. Keys must be at least as long as labels, and startIndex must lie inside them.
			if (optionHovers == null)
			{
				optionHovers = new string[optionLabels.Length];
				for (var i = 0; i < optionLabels.Length; ++i)
				{
					optionHovers[i] = null;
				}
			}

			this.windowTitle = windowTitle;
			this.optionLabels = optionLabels;
			this.optionKeys = optionKeys;
			this.optionHovers = optionHovers;
			this.onSelected = onSelected;

			dropDown.Initialize(optionLabels[startIndex], optionHovers[startIndex], DropDownClicked);

			SetSelected(startIndex);
		}

		public void SetDropdownActive(bool val)
		{
			dropDown.SetDropdownActive(val, true);
		}

		public void SetSelected(int index)
		{
			dropDown.SetSelected(optionLabels[index], optionHovers[index]);
			SelectedIndex = index;
			SelectedKey = optionKeys[index];
		}

		public void SetSelectedText(string text, string hover)
		{
			dropDown.SetSelected(text, hover);
		}

		private void DropDownClicked()
		{
			PanelManagerScript.OpenTextDropdown(windowTitle, optionLabels, optionHovers, OptionSelected);
		}

		private void OptionSelected(int index, string option)
		{
			SetSelected(index);
			// Reports the key at that index, not the label text passed in by the list window.
			onSelected?.Invoke(index, optionKeys[index]);
		}
	}
}
