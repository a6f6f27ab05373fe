using System;
using System.Globalization;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// A closed range of numbers, read from config as one number ("3") or as "min-max" ("2-5",
	/// "-1.5-2"); a single number gives min == max.
	/// </summary>
	[Serializable]
	public class RangeValue
	{
		public float min;
		public float max;

		public RangeValue(float value) : this(value, value)
		{
		}

		public RangeValue(float min, float max)
		{
			this.min = min;
			this.max = max;
		}

		public RangeValue(string text)
		{
			text = text.Trim().Trim('[', ']', '(', ')');
			int split = text.IndexOfAny(new[] { ',', '~' });
			if (split < 0)
			{
				// The dash of "min-max" is the first one that is neither a leading sign nor an exponent's.
				for (int i = 1; i < text.Length && split < 0; i++)
				{
					string head = text.Substring(0, i).TrimEnd();
					if (text[i] == '-' && head.Length > 0 && (char.IsDigit(head[^1]) || head[^1] == '.'))
					{
						split = i;
					}
				}
			}
			min = Parse(split < 0 ? text : text.Substring(0, split));
			max = split < 0 ? min : Parse(text.Substring(split + 1));
		}

		private static float Parse(string s) => float.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);

		/// <summary>A number from min to max, drawn from random (the shared generator when null).</summary>
		public float GetRandomFloat(RandomGenerator random = null) => (random ?? RandomGenerator.Instance).RangeFloat(min, max);

		/// <summary>A whole number from the rounded min to the rounded max, both included.</summary>
		public int GetRandomInt(RandomGenerator random = null) => (random ?? RandomGenerator.Instance).RangeInt(Mathf.RoundToInt(min), Mathf.RoundToInt(max) + 1);

		public float Lerp(float t) => Mathf.Lerp(min, max, t);

		public float InverseLerp(float value) => Mathf.InverseLerp(min, max, value);

		public bool IsInRange(float value) => value >= min && value <= max;

		public override string ToString() => min.FloatEqual(max) ? min.ToString(CultureInfo.InvariantCulture) : min.ToString(CultureInfo.InvariantCulture) + "-" + max.ToString(CultureInfo.InvariantCulture);
	}
}
