/*
 * Turns config entries into randomized expedition options. ChancesAmountGenSettings reads weights,
 * per-pick amount ranges and per-item minimum and maximum pick counts, then draws weighted picks
 * until a total is used up. ExpeditionGenSettings holds two of these generators, one for upfront
 * costs and one for rewards, plus ranges for times, workers and preparation costs. It rolls all of
 * these into an ExpeditionOption.State. A static method builds the same State from fixed config
 * values with no randomness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// Weighted picker that yields a map from item to summed amount. The "total" range sets how
    /// many picks are made. Each pick of an item adds one roll of that item's amount range.
    /// </summary>
    public class ChancesAmountGenSettings<T>
    {
        private RangeValue chooseAmount;
        private Dictionary<T, float> itemChances;
        private Dictionary<T, RangeValue> itemAmounts;
        private Dictionary<T, int> minValues;
        private Dictionary<T, int> maxValues;
        public ChancesAmountGenSettings(Infrastructure.ConfigEntity config)
        {
            // A missing "total" falls back to a range of 1, so exactly one pick is made.
            chooseAmount = config.GetValueOrDefault<RangeValue>("total", null);
            if (chooseAmount == null)
                chooseAmount = new RangeValue(1);

            itemChances = config.ParseDictionarySpecificKey<T, float>("chances");
            itemAmounts = config.ParseDictionarySpecificKey<T, RangeValue>("amounts");

            minValues = config.ParseDictionarySpecificKey<T, int>("min");
            maxValues = config.ParseDictionarySpecificKey<T, int>("max");

            // An item listed only under "amounts" gets weight 1, so it can still be drawn.
            foreach (T key in itemAmounts.Keys)
            {
                if (!itemChances.ContainsKey(key))
                    itemChances[key] = 1f;
            }

            // An item listed only under "chances" gets an amount range of 1, so every pick of it
            // adds a single unit.
            foreach (T key in itemChances.Keys)
            {
                if (!itemAmounts.ContainsKey(key))
                    itemAmounts[key] = new RangeValue(1);
            }
        }

        public Dictionary<T, int> GetRandomAmountsNonRecurring(Func<T, bool> filter = null)
        {
            int total = chooseAmount.GetRandomInt();
            return GetRandomAmounts(filter, total, false);
        }

        public Dictionary<T, int> GetRandomAmountsNonRecurring(int total, Func<T, bool> filter = null)
        {
            return GetRandomAmounts(filter, total, false);
        }

        public Dictionary<T, int> GetRandomAmountsRecurring(Func<T, bool> filter = null)
        {
            int total = chooseAmount.GetRandomInt();
            return GetRandomAmounts(filter, total, true);
        }

        public Dictionary<T, int> GetRandomAmountsRecurring(int total, Func<T, bool> filter = null)
        {
            return GetRandomAmounts(filter, total, true);
        }

        /// <summary>
        /// Items with no amount range count as 1 per pick.
        /// </summary>
        public int GetRandomAmountForItem(T item)
        {
            var amount = itemAmounts.GetOrDefault(item, null);
            if (amount != null)
                return amount.GetRandomInt();

            return 1;
        }

        /// <summary>
        /// Minimum picks are made first and count against the total. Weighted draws then continue
        /// until the total reaches zero, nothing is left to draw, or the draw returns null.
        /// Example: total 3, min {A:1}, non-recurring: A is added and the total drops to 2. A is
        /// then removed from the pool, and two different other items are drawn.
        /// </summary>
        private Dictionary<T, int> GetRandomAmounts(Func<T, bool> filter, int total, bool recurring)
        {
            var result = new Dictionary<T, int>();
            var selectedTimes = new Dictionary<T, int>();
            void AddSelected(T item)
            {
                var amountForItem = GetRandomAmountForItem(item);
                result[item] = amountForItem + result.GetOrDefault(item, 0);
                selectedTimes[item] = selectedTimes.GetOrDefault(item, 0) + 1;
            }
            var chances = itemChances.ToDictionary();

            // The filter is not applied here, and these picks may push the total to zero or below,
            // which skips the random phase entirely.
            foreach (var item in minValues)
            {
                for (int i = 0; i < item.Value; i++)
                {
                    AddSelected(item.Key);
                    total--;
                }
            }

            // Filtered-out items are removed from the local copy of the weights, so the configured
            // chances stay intact for later calls.
            if (filter != null)
            {
                foreach (var item in itemChances.Keys)
                {
                    if (!filter(item))
                        chances.Remove(item);
                }
            }

            while (total > 0)
            {
                // Non-recurring mode drops every item picked so far, including minimum picks.
                // Recurring mode drops an item once its pick count, not its summed amount, reaches
                // its "max".
                foreach (var item in selectedTimes)
                {
                    if (!recurring || maxValues.GetOrDefault(item.Key, int.MaxValue) <= item.Value)
                        chances.Remove(item.Key);
                }
                if (chances.Count == 0)
                    break;

                var selectedKey = Utils.GetRandomByChances(chances);
                if (selectedKey == null)
                    break;

                AddSelected(selectedKey);
                total--;
            }

            return result;
        }
    }

    /// <summary>
    /// Per-level expedition generator; the level passed to the constructor is only stored.
    /// </summary>
    public class ExpeditionGenSettings
    {
        private ChancesAmountGenSettings<ItemType> upfronCosts;
        private ChancesAmountGenSettings<ExpeditionRewardType> rewards;
        private Dictionary<ItemType, RangeValue> prepCosts;
        private RangeValue prepTime;
        private RangeValue expeditionTime;
        private RangeValue workers;
        private int level;

        public ExpeditionGenSettings(Infrastructure.ConfigEntity config, int level)
        {
            upfronCosts = new ChancesAmountGenSettings<ItemType>(config.GetChild("upfront-costs"));
            rewards = new ChancesAmountGenSettings<ExpeditionRewardType>(config.GetChild("rewards"));

            prepCosts = config.ParseDictionarySpecificKey<ItemType, RangeValue>("prep-costs");

            prepTime = config.GetValue<RangeValue>("prep-time");
            expeditionTime = config.GetValue<RangeValue>("expedition-time");

            workers = config.GetValue<RangeValue>("workers");
            this.level = level;
        }

        /// <summary>
        /// Every reward pick becomes one (reward type key, rewardLevel) entry, so an amount of 3
        /// yields three separate reward slots at the same level. Upfront costs use non-recurring
        /// draws, so each item type appears at most once from the random phase.
        /// </summary>
        public ExpeditionOption.State GenerateExpeditionOption(ExpeditionType type, string name, int optionNum, int rewardLevel)
        {
            var rewards = new List<Pair<string, int>>();
            foreach (var reward in this.rewards.GetRandomAmountsRecurring())
            {
                for (int i = 0; i < reward.Value; i++)
                    rewards.Add(new Pair<string, int>(reward.Key.Key, rewardLevel));
            }
            // Both times are truncated down to a multiple of 10 by integer division, e.g. a roll
            // of 57 becomes 50. Each preparation cost rolls its range once.
            return new ExpeditionOption.State
            {
                expeditionType = type.Key,
                num = optionNum,
                name = name,
                preparationTime = (prepTime.GetRandomInt() / 10) * 10,
                expeditionTime = (expeditionTime.GetRandomInt() / 10) * 10,
                workerCosts = workers.GetRandomInt(),
                upfrontCosts = new State.InventoryState(upfronCosts.GetRandomAmountsNonRecurring()),
                rewards = rewards,
                preparationOngoingCosts = prepCosts.ToDictionary(x => x.Key.Key, x => (float)(x.Value.GetRandomInt())),
                level = rewardLevel,
            };
        }

        /// <summary>
        /// Builds a fixed option straight from config values; reward amounts become the level of
        /// each reward entry.
        /// </summary>
        public static ExpeditionOption.State GenerateExpeditionOptionManual(int optionNum, string name, Infrastructure.ConfigEntity config)
        {
            return new ExpeditionOption.State
            {
                expeditionType = config.GetValue<string>("expedition-type"),
                num = optionNum,
                name = name,
                preparationTime = config.GetValue<int>("prep-time"),
                expeditionTime = config.GetValue<int>("expedition-time"),
                workerCosts = config.GetValue<int>("workers"),
                upfrontCosts = GameUtils.ParseInventory(config, "upfront-costs").GetState(),
                rewards = config.ParseDictionary<int>("rewards").Select(x => new Pair<string, int> (x.Key, x.Value)).ToList(),
                preparationOngoingCosts = config.ParseDictionary<float>("prep-costs"),
                level = config.GetValue<int>("level")
            };
        }
    }
}
