/*
 * Thin wrapper over a Slider that exposes its value as a property and offers a setter that changes
 * it without invoking the slider's value-changed listeners.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	[ExecuteAlways]
	public class WidgetProgressBar : MonoBehaviour
	{
		public float Value { get { return slider.value; } set { slider.value = value; } }
		public Slider Slider { get { return slider; } }

		#region fields
		#pragma warning disable 0649
		[SerializeField]
		protected Slider slider;
		#pragma warning restore 0649

		#endregion fields

		public void SetValueWithoutNotify(float val)
		{
			slider.SetValueWithoutNotify(val);
		}
	}
}
