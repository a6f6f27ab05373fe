using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Time-weighted average of counted values over a sliding window: time is gathered in buckets
	/// of bucketTime seconds and the last bucketCount full buckets are kept with the open one.
	/// </summary>
	public class MovingAverageCounter
	{
		private readonly float bucketTime;
		private readonly int bucketCount;
		private readonly Queue<KeyValuePair<float, float>> buckets = new Queue<KeyValuePair<float, float>>();
		private float bucketsSum;
		private float bucketsDuration;
		private float currentSum;
		private float currentDuration;

		public MovingAverageCounter(float bucketTime, int bucketCount)
		{
			this.bucketTime = bucketTime;
			this.bucketCount = bucketCount;
		}

		/// <summary>The average value per second of the window; NaN before any time was counted.</summary>
		public float Average
		{
			get
			{
				float duration = bucketsDuration + currentDuration;
				return duration > 0 ? (bucketsSum + currentSum) / duration : float.NaN;
			}
		}

		/// <summary>Counts value as held for deltaTime seconds.</summary>
		public void Count(float value, float deltaTime)
		{
			currentSum += value * deltaTime;
			currentDuration += deltaTime;
			if (currentDuration < bucketTime)
			{
				return;
			}
			buckets.Enqueue(new KeyValuePair<float, float>(currentSum, currentDuration));
			bucketsSum += currentSum;
			bucketsDuration += currentDuration;
			currentSum = currentDuration = 0;
			while (buckets.Count > bucketCount)
			{
				var old = buckets.Dequeue();
				bucketsSum -= old.Key;
				bucketsDuration -= old.Value;
			}
		}
	}
}
