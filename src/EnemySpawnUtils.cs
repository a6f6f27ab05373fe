/*
 * Builds and places enemy groups. The strength-based methods read a points config and a biome's
 * enemy sets for a difficulty tier, then wrap the generated unit counts in an
 * EnemySpawnSetInstance. SpawnSet places those units on a map at positions supplied by the caller,
 * and GenerateUnitDict turns a point budget into counts per unit type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Utils = Infrastructure.Utils;

namespace RalsaNo
{
	public static class EnemySpawnUtils
	{
		/// <summary>
		/// The result is clamped at 0. With ThreatLevelsPerDifficultyTier set to 5, difficulty 1
		/// gives max(0, -1) = 0 and difficulty 3 gives 2 * 5 - 1 = 9.
		/// </summary>
		public static int GetStartingThreat(int mapDifficulty)
		{
			return Mathf.Max(0, (mapDifficulty - 1) * GameConfig.ThreatLevelsPerDifficultyTier - 1);
		}

		public static EnemySpawnSetInstance GetIslandSpawn(MapEnemyChooser.Params p)
		{
			MapEnemyChooser mapEnemyChooser = new MapEnemyChooser();
			return new EnemySpawnSetInstance(EnemySpawnSetInstance.GenerateSetFromDict(mapEnemyChooser.GetRandomUnitDict(p)));
		}

		public static EnemySpawnSetInstance GetSpawnerSpawnFromStrength(int difficultyTier, int distance, BiomeType biome, float extraPointsMul = 1)
		{
			var difficultyConfig = GameConfig.Config.GetValue<EnemyValueFromDifficultyConfig>("difficulty.landing-difficulty.spawner-enemies");
			var options = biome.EnemySetsPerDifficulty.GetValue(difficultyTier);
			return new EnemySpawnSetInstance(difficultyConfig.GenerateSet(options, difficultyTier, distance, extraPointsMul));
		}

		public static EnemySpawnSetInstance GetWaveSpawnFromStrength(int threatLevel, BiomeType biome, float extraPointsMul = 1)
		{
			var difficultyConfig = GameConfig.Config.GetValue<EnemyValueFromDifficultyConfig>("difficulty.landing-difficulty.raid-enemies");
			int threatLevelsPerTier = GameConfig.ThreatLevelsPerDifficultyTier;
			// Splits threat into a 1-based tier and the progress within that tier. With 5 levels
			// per tier, threat 12 gives tier 3 and tierPercent 2 / 5 = 0.4.
			int difficultyTier = (threatLevel / threatLevelsPerTier) + 1;
			var tierPercent = (float)(threatLevel % threatLevelsPerTier) / threatLevelsPerTier;
			var options = biome.EnemySetsPerDifficultyRaid.GetValue(difficultyTier);
			return new EnemySpawnSetInstance(difficultyConfig.GenerateSetLerp(options, difficultyTier, tierPercent, extraPointsMul));
		}

		public static void SpawnSet(EnemySpawnSetInstance enemies, MapInstance map, Func<GridPosition> positionGetter, Action<Unit, GridPosition> spawnCallback)
		{
			// Adapts a position getter that ignores unit type to the per-type overload.
			SpawnSet(enemies, map, x => positionGetter.Invoke(), spawnCallback);
		}

		public static void SpawnSet(EnemySpawnSetInstance enemies, MapInstance map, Func<UnitType,GridPosition> positionGetter, Action<Unit, GridPosition> spawnCallback = null)
		{
			if (DebugSettings.Instance.noEnemySpawn)
			{
				return;
			}
			foreach (var x in enemies.Entries.Values)
			{
				var unitType = x.Enemy;
				for (int i = 0, amount = x.Amount; i < amount; i++)
				{
					var pos = positionGetter.Invoke(unitType);
					// A null position stops spawning the rest of this entry, and the outer loop
					// moves on to the next entry.
					if (pos == null)
					{
						break;
					}
					// Picks a random point inside the returned grid cell, between its world corner
					// and its top-right corner.
					var worldPos = new WorldPosition(UnityEngine.Random.Range(pos.ToWorldPosition().x, pos.ToWorldTopRight().x), UnityEngine.Random.Range(pos.ToWorldPosition().y, pos.ToWorldTopRight().y));
					var unit = map.AddUnit(unitType.CreateUnitState(worldPos));
					spawnCallback?.Invoke(unit, pos);
				}
			}
		}

		public static Dictionary<UnitType, int> GenerateUnitDict(Dictionary<EnemyTypeSetDef, RangeValue> enemySetOptions, float points)
		{
			if (EnemyValueFromDifficultyConfig.debugScore)
			{
				UnityEngine.Debug.Log("Final Points: " + points);
			}

			// Rolls one weight per enemy set from its range and picks a single set by those
			// chances. All points are then spent on that set.
			return GenerateUnitDict(enemySetOptions.ToDictionary(x => x.Key, x => x.Value.GetRandomFloat()).GetRandomByChances(), points);
		}

		public static Dictionary<UnitType, int> GenerateUnitDict(EnemyTypeSetDef typesSet, float points)
		{
			Dictionary<UnitType, int> dict = new Dictionary<UnitType, int>();
			Dictionary<UnitType, float> options =
				typesSet.enemies.ToDictionary(x => x.Key, x => x.Value.GetRandomFloat());
			// Each type's rolled weight becomes its share of the budget. For example, weights 1
			// and 3 with 8 points give shares 2 and 6.
			var sum = options.Values.Sum();
			foreach (var kv in options.ToArray())
			{
				options[kv.Key] = kv.Value / sum * points;
			}

			while (options.Count > 0)
			{
				var done = false;
				foreach (var kv in options.ToArray())
				{
					// Key.Value is treated as the per-unit point cost, so types costing more than
					// the remaining points are dropped.
					if (kv.Key.Value > points)
					{
						options.Remove(kv.Key);
					}
					else if(kv.Value > 0) done = true;
				}

				if (options.Count == 0)
				{
					break;
				}
				// When one type is left, or none has a positive share, the remaining points go to
				// the first type as whole units. For example, 7 points at cost 2 adds 3 units.
				if (options.Count == 1 || !done)
				{
					var x = options.First().Key;
					var amount = Mathf.FloorToInt(points / x.Value);
					dict[x] = dict.GetOrDefault(x, 0) + amount;
					break;
				}

				var chosen = options.GetRandomByChances();
				try {
					dict[chosen] = dict.GetOrDefault(chosen, 0) + 1;
				}
				catch (Exception e)
				{
					UnityEngine.Debug.Log("Exception");
					dict[chosen] = dict.GetOrDefault(chosen, 0) + 1;
				}
				// Charging the cost to both the type's share and the budget lowers that type's
				// later chances and the budget checked at the top of the loop.
				options[chosen] -= chosen.Value;
				points -= chosen.Value;
			}
			return dict;
		}
	}
}
