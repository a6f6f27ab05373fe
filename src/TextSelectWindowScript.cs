/*
 * Shows a list of text options and reports the clicked one as its index and text. Initialize wraps
 * each option in a private content item that carries its position, gives the auto list a click
 * factory, and fills and redraws the list. A click calls the callback and then closes the window.
 */
using Infrastructure;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class TextSelectWindowScript : WindowPanelBaseScript
    {
		[SerializeField]
		private TextButtonAutoListScript autoList;
		[SerializeField]
		private TextButtonSlabScript slabPrefab;
		protected new Action<int, string> action;

		private class TextSelectSlabContent : ITextSlabContent, IIdentifiable
		{
			public string TextSlabText { get; set; }
			public string TextSlabHover { get; set; }
			/// <summary>
			/// Position in the options array. It is also used as Key, so option 3 has key "3".
			/// </summary>
			public int Index { get; set; }

			public string Key => Index.ToString();
		}

		public void Initialize(string title, string[] options, string[] hovers, Action<int, string> action)
		{
			if (string.IsNullOrEmpty(title))
			{
				title = TextUtils.GetText("general.select-option-title");
			}

			Initialize(title);
			this.action = action;

			var items = new MyContainer<TextSelectSlabContent>(); 
			// When hovers is not null, it must have at least as many entries as options, because
			// hovers[i] is read for every option.
			for (int i = 0; i < options.Length; i++)
			{
				items.Add(new TextSelectSlabContent
				{
					Index = i,
					TextSlabText = options[i],
					TextSlabHover = hovers == null ? null : hovers[i]
				});
			}

			if (slabPrefab != null)
			{
				autoList.getPrefabForItem = (ITextSlabContent item) => slabPrefab;
			}

			autoList.getActions = GetActions;

			autoList.Initialize(items);
			autoList.ResetDisplay();
		}

		private UnityActions GetActions(ITextSlabContent item)
		{
			return new UnityActions
			{
				onClick = () => PerformAction(item)
			};
		}

		private void PerformAction(ITextSlabContent item)
		{
			var casted = item as TextSelectSlabContent;
			// For options {"Yes", "No"}, clicking the second calls action(1, "No") before the
			// window closes.
			action(casted.Index, casted.TextSlabText);
			Close();
		}
	}
}
