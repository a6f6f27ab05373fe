/*
 * Integer picker that keeps a slider and a text field in sync within Min and Max. The value is
 * held only in the slider as a 0 to 1 fraction. Every read converts it back with Lerp and
 * rounding, and every write clamps and converts with InverseLerp without firing slider events.
 * User changes in either control update both and pass the integer to onChange.
 */
using System;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Widget do wyboru int ze slidera, który dodatkowo ma pole tekstowe. 
	/// </summary>
	public class WidgetIntSliderScript : MonoBehaviour
	{
		public int Min
        {
            get => _min;
            set => ChangeMinMaxInternal(value, _max);
        }

        public int Max
        {
            get => _max;
            set => ChangeMinMaxInternal(_min, value);
        }

		#region fields
		#pragma warning disable 0649
		[SerializeField]
		protected WidgetProgressBar progressBar;

		[SerializeField]
		protected TMP_InputField valueText;
		#pragma warning restore 0649

		private int _min;
		private int _max;
		private Action<int> onChange;

		#endregion fields

		public void Initialize(int min, int max, int startVal, Action<int> onChange)
		{
			this.onChange = onChange;
			ChangeMinMaxInternal(min, max);
			SetActualValue(startVal);

			progressBar.Slider.SetOnValueChanged(OnValueChanged);
            valueText.SetOnValueChanged(OnTextValueChanged);
		}

        private void ChangeMinMaxInternal(int min, int max)
        {
        	// The current fraction is mapped onto the new range, so the slider keeps its relative
        	// position. Example: a fraction of 0.5 with a new range of 0 to 20 gives 10.
        	var old = Mathf.RoundToInt(Mathf.Lerp(min, max, progressBar.Value));
            _min = min;
            _max = max;
            SetActualValue(old);
        }

        private void OnValueChanged(float val)
        {
            var value = Mathf.RoundToInt(Mathf.Lerp(_min, _max, val));
            SetActualValue(value);
            DispatchChange();
        }

        private void SetActualValue(int value)
        {
            // Example: with a range of 0 to 10, an entry of 15 is clamped to 10 and the slider is
            // set to 1.
            value = Mathf.Clamp(value, _min, _max);
            valueText.text = value.ToString();
            float val = Mathf.InverseLerp(_min, _max, value);
            progressBar.SetValueWithoutNotify(val);
        }

        private void RefreshActualValue()
        {
        	SetActualValue(Mathf.RoundToInt(Mathf.Lerp(_min, _max, progressBar.Value)));
        }

        private void OnTextValueChanged(string valStr)
        {
            int val;
        	if (!int.TryParse(valStr, out val))
            {
                // Text that cannot be parsed is replaced with the slider's current value, and no
                // change is reported.
                RefreshActualValue();
                return;
            }
            SetActualValue(val);
            DispatchChange();
        }

        private void DispatchChange()
        {
            onChange(Mathf.RoundToInt(Mathf.Lerp(_min, _max, progressBar.Value)));
        }
	}
}
