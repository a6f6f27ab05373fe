// Stands in for UnityEngine.UI.Slider: keeps a value clamped to its range (rounded for whole numbers) and fires onValueChanged when it changes; leaves out dragging and the handle.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		float current;

		public float minValue { get; set; }

		public float maxValue { get; set; } = 1f;

		public bool wholeNumbers { get; set; }

		public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

		public float value
		{
			get => current;
			set => Set(value, true);
		}

		public void SetValueWithoutNotify(float input) => Set(input, false);

		void Set(float input, bool notify)
		{
			float v = Math.Clamp(input, Math.Min(minValue, maxValue), Math.Max(minValue, maxValue));
			v = wholeNumbers ? MathF.Round(v) : v;
			if (v == current)
			{
				return;
			}
			current = v;
			if (notify)
			{
				onValueChanged.Invoke(v);
			}
		}
	}
}
