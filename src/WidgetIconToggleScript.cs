/*
 * Wraps a Toggle with an icon whose sprite and color follow the on state. Initialize picks the
 * sprites and, on its first call, records the icon's original color as the off color. It then sets
 * the start value without firing events and subscribes to changes. User changes call the callback
 * and refresh the icon.
 */
using System;
using Infrastructure;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalsaNo
{
	[ExecuteAlways]
	public class WidgetIconToggleScript : MonoBehaviour
	{
		public bool IsOn { get { return toggle.isOn; } }

		[SerializeField]
		public Toggle toggle;
		[SerializeField]
		public Image iconImage;
		[SerializeField]
		public Color onImageColor = Color.white;

		protected HoverFromKey hoverComponent;

		protected Sprite iconSprite;
		protected Sprite onIconSprite;
		protected Color offImageColor;

		protected bool initialized;

		protected Action<bool> onValueChanged;

		public void Initialize(Sprite iconSprite, Sprite onIconSprite, bool startValue, Action<bool> onValueChanged)
		{
			this.iconSprite = iconSprite ?? iconImage.sprite;
			// With no on sprite, both states share the off sprite, so only the color changes.
			this.onIconSprite = onIconSprite ?? this.iconSprite;
			this.onValueChanged = onValueChanged;

			if (!initialized)
			{
				initialized = true;
				offImageColor = iconImage.color;
			}
			toggle.SetIsOnWithoutNotify(startValue);
			RefreshDisplay();

			toggle.SetOnValueChanged(ValueChanged);
		}

		public void SetOffImage(Sprite sprite)
		{
			// The new sprite appears only at the next refresh.
			iconSprite = sprite;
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
			RefreshDisplay();
		}

		protected void RefreshDisplay()
		{
			// Before Initialize, the off color and sprites are unset, so nothing is applied.
			if (!initialized)
			{
				return;
			}

			// sprite

			iconImage.sprite = toggle.isOn ? onIconSprite : iconSprite;
			iconImage.color = toggle.isOn ? onImageColor : offImageColor;
		}

		protected void ValueChanged(bool val)
		{
			onValueChanged?.Invoke(val);
			RefreshDisplay();
		}
	}
}
