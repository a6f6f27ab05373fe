using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Infrastructure
{
	/// <summary>
	/// A text of a display (text, title, subtitle), with its icon where it has one; a text getter
	/// is read again every frame.
	/// </summary>
	public class DisplayBuilderWidgetText : DisplayBuilderWidgetBase
	{
		[SerializeField]
		private TextMeshProUGUI text;
		[SerializeField]
		private Image icon;

		private Func<string> textGetter;

		public override void Initialize(object initData)
		{
			textGetter = null;
			switch (initData)
			{
				case DisplayBuilderExtentions.TextData data:
					Show(data.text, data.icon);
					break;
				case DisplayBuilderExtentions.IconAndDescData data:
					Show(data.description, data.icon);
					break;
				case Func<string> getter:
					textGetter = getter;
					Show(getter(), null);
					break;
				default:
					Utils.LogException("{0} got wrong initializer of type {1}", GetType().Name, initData?.GetType().Name);
					gameObject.SetActive(false);
					break;
			}
		}

		private void Update()
		{
			if (textGetter != null)
			{
				text.text = textGetter();
			}
		}

		private void Show(string shown, Sprite sprite)
		{
			text.text = shown;
			icon.sprite = sprite;
			icon.gameObject.SetActive(sprite != null);
		}
	}
}
