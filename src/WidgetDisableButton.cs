/*
 * Two-state button that flips a stored bool on each click, shows the matching on or off image, and
 * reports the new value to the callback. Initialize must run before any click, because it wires
 * the button and sets the starting images.
 */
using System;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	[ExecuteAlways]
	public class WidgetDisableButton : MonoBehaviour
	{
		#region fields
		#pragma warning disable 0649
		[SerializeField]
		protected Button button;

		[SerializeField]
		protected Image onImage;

		[SerializeField]
		protected Image offImage;
		#pragma warning restore 0649

		protected Action<bool> onValueChanged;

		public bool Value { get; protected set; }

		#endregion

		public void Initialize(Action<bool> onValueChanged, bool startValue)
		{
			Value = startValue;
			this.onValueChanged = onValueChanged;
			
			button.SetOnClick(Toggle);
			UpdateImage();
		}

		protected void UpdateImage()
		{
			onImage.gameObject.SetActive(Value);
			offImage.gameObject.SetActive(!Value);
		}

		protected void Toggle()
		{
			Value = !Value;
			UpdateImage();
			onValueChanged?.Invoke(Value);
		}
	}
}
