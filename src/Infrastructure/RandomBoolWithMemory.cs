using System;

namespace Infrastructure
{
	/// <summary>
	/// Random bools that keep to their chance over time: the difference between the expected and
	/// the given trues is added to the next chance, which breaks long lucky or unlucky streaks.
	/// </summary>
	[Serializable]
	public class RandomBoolWithMemory
	{
		private float balance;

		public bool GetBool(float chance)
		{
			float p = Math.Clamp(chance + balance, 0f, 1f);
			bool result = RandomGenerator.StaticRandomValue() < p;
			balance += chance - (result ? 1f : 0f);
			return result;
		}
	}
}
