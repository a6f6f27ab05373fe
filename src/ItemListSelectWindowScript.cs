/*
 * A window for picking a set of items. Initialize sets the title and optional body text, wires the
 * done button to close the window, and hands the current selection, the candidate-item getter and
 * the add/remove callback to the embedded add/remove widget.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	public class ItemListSelectWindowScript : WindowPanelBaseScript
	{
		public void Initialize(string title, string text, IEnumerable<ItemType> selectedItems, Func<IEnumerable<ItemType>> getPossibleItems, Action<ItemType, bool> itemAddedOrRemoved)
		{
			base.Initialize(title);
			this.text.text = text;
			// The body text object is hidden when the text is null or empty.
			this.text.gameObject.SetActive(!string.IsNullOrEmpty(text));
			this.doneButton.SetOnClick(new UnityEngine.Events.UnityAction(this.OkClicked));
			this.selectedItemList.Initialize(selectedItems, getPossibleItems, itemAddedOrRemoved);
			// Makes the widget's add-item window open above the others.
			this.selectedItemList.SetAddItemWindowOnTop(true);
		}

		/// <summary>
		/// Passes straight through to the widget's closeAfterSelectingAnItem flag.
		/// </summary>
		public void SetCloseAfterEachItem(bool val)
		{
			this.selectedItemList.closeAfterSelectingAnItem = val;
		}

		protected void OkClicked()
		{
			this.Close();
		}

		[SerializeField]
		private TextMeshProUGUI text;

		[SerializeField]
		private Button doneButton;

		[SerializeField]
		private WidgetItemAddRemove selectedItemList;
	}
}
