using System;

namespace Infrastructure
{
	/// <summary>
	/// A seeded source of random numbers. Instance is the shared one that Utils.SetRandomSeed
	/// reseeds; new generators draw their seed from it, so a seeded run repeats. Int ranges exclude
	/// the max, float ranges include it.
	/// </summary>
	public class RandomGenerator
	{
		public static RandomGenerator Instance { get; private set; } = new RandomGenerator(Environment.TickCount);

		private Random random;

		public RandomGenerator() : this(Instance.random.Next())
		{
		}

		public RandomGenerator(int seed)
		{
			random = new Random(seed);
		}

		/// <summary>Replaces the shared generator by one seeded with seed.</summary>
		public static void SetSeed(int seed)
		{
			Instance = new RandomGenerator(seed);
		}

		public int RangeInt(int min, int max) => max <= min ? min : random.Next(min, max);

		public float RangeFloat(float min, float max) => min + (float)random.NextDouble() * (max - min);

		/// <summary>A value from 0 to 1.</summary>
		public float GetRandomValue() => (float)random.NextDouble();

		public static int StaticInt(int min, int max) => Instance.RangeInt(min, max);

		public static float StaticFloat(float min, float max) => Instance.RangeFloat(min, max);

		public static float StaticRandomValue() => Instance.GetRandomValue();
	}
}
