using System;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
	/// <summary>
	/// Picks keys by chance, remembering past picks so that the picks follow the chances more
	/// evenly than independent draws: each pick takes memory times the total chance from the
	/// picked key and hands it back to all keys in proportion to their chances. With memory 1 and
	/// equal chances a key is not picked again until the others had their turn.
	/// </summary>
	[Serializable]
	public class RandomSelectionWithMemory<T>
	{
		private readonly Dictionary<T, float> chances;
		private readonly Dictionary<T, float> weights;
		private readonly float memory;
		private readonly float totalChance;

		public RandomSelectionWithMemory(Dictionary<T, float> chances, float memory = 1f)
		{
			this.chances = new Dictionary<T, float>(chances);
			weights = new Dictionary<T, float>(chances);
			this.memory = memory;
			totalChance = chances.Values.Sum();
		}

		public T GetRandomKey() => GetRandomKey(null);

		/// <summary>Picks among the keys that valid accepts (all when null); default when none is.</summary>
		public T GetRandomKey(Func<T, bool> valid)
		{
			var candidates = weights.Where(x => valid == null || valid(x.Key)).ToList();
			if (candidates.Count == 0)
			{
				return default;
			}
			var positive = candidates.Where(x => x.Value > 0).ToDictionary(x => x.Key, x => x.Value);
			var pool = positive.Count > 0 ? positive : candidates.ToDictionary(x => x.Key, x => Math.Max(chances[x.Key], 0.0001f));
			T key = Utils.GetRandomByChances(pool);
			Chosen(key, 1);
			return key;
		}

		/// <summary>Counts past picks, key picked count times, as if made by this selector.</summary>
		public void SimulateChoices(Dictionary<T, int> picks)
		{
			foreach (var pick in picks)
			{
				if (weights.ContainsKey(pick.Key))
				{
					Chosen(pick.Key, pick.Value);
				}
			}
		}

		private void Chosen(T key, int count)
		{
			if (totalChance <= 0)
			{
				return;
			}
			weights[key] -= memory * totalChance * count;
			foreach (var k in chances.Keys)
			{
				weights[k] += memory * chances[k] * count;
			}
		}
	}
}
