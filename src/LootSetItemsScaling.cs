/*
 * Loot set that picks a number of item types by weighted chance and rolls an amount for each. It
 * can then scale the whole result by a multiplier chosen from the current map's difficulty.
 * Weights come from item-chances, and each type listed only in item-amounts is added with weight
 * 1. Picks are drawn from a copy of the weights, and a picked type is removed unless multiples are
 * allowed. Running out of options, or getting a null pick, stops early with a warning.
 */
using Infrastructure;
using UnityEngine;
using System.Collections.Generic;

namespace RalsaNo
{
    public class LootSetItemsScaling : LootSetBase
    {
        public Dictionary<ItemType, float> ItemChances { get; protected set; }
        public Dictionary<int, float> ItemTypeAmountChances { get; protected set; }
        /// If not specified defaults to 1 - 1
        public Dictionary<ItemType, RangeValue> PerItemAmounts { get; protected set; }
        public bool AllowMultiples { get; protected set; }
        public RangeDefintions<float> MapLevelMultipliers { get; protected set; }

        protected string path;

        public LootSetItemsScaling(ConfigEntity config)
        {
            path = config.ConfigPath;
            ItemChances = config.ParseDictionarySpecificKey<ItemType, float>("item-chances");
            ItemTypeAmountChances = config.ParseDictionarySpecificKey<int, float>("count-chances");
            PerItemAmounts = config.ParseDictionarySpecificKey<ItemType, RangeValue>("item-amounts");
            AllowMultiples = config.GetValueOrDefault("multiples", false);
            // Falls back to an empty table when item-chances parsed to null.
            ItemChances = ItemChances ?? new Dictionary<ItemType, float>();

            foreach (KeyValuePair<ItemType, RangeValue> kv in PerItemAmounts)
            {
                if (!ItemChances.ContainsKey(kv.Key))
                {
                    ItemChances[kv.Key] = 1f;
                }
            }

            // Scaling by difficulty is optional; without level-mul, the multiplier step in
            // GenerateLoot is skipped.
            MapLevelMultipliers = config.HasChild("level-mul") ? 
                new RangeDefintions<float>(config.GetChild("level-mul")) : 
                null;
        }

        /// <summary>
        /// Always makes exactly one pick, of the given item with an amount rolled from the range,
        /// and no level scaling, since MapLevelMultipliers stays null.
        /// </summary>
        public LootSetItemsScaling(ItemType item, RangeValue amount)
        {
            path = "not-created-from-config";
            ItemChances = new Dictionary<ItemType, float> { { item, 1f } };
            ItemTypeAmountChances = new();
            PerItemAmounts = new() { { item, amount } };
            AllowMultiples = false;
        }
        
        public override Inventory GenerateLoot(ILootSetGenParams genParams)
        {
            if (ItemChances.Count == 0)
            {
                return new Inventory();
            }
            
            // An empty count table means a single pick.
            int numItems = ItemTypeAmountChances.Count == 0 ? 1 : Utils.GetRandomByChances(ItemTypeAmountChances);

            Inventory inventory = new Inventory();
            // Works on a copy so that removals during one roll leave ItemChances intact for later
            // calls.
            Dictionary<ItemType, float> remainingPot = new (ItemChances);

            for (; numItems > 0; numItems--)
            {
                if (remainingPot.Count == 0)
                {
                    Debug.LogWarning($"Loot set {path} didn't have enough options. Selected: {inventory.TypesCount}, missing {numItems}");
                    return inventory;
                }
                
                ItemType selected = Utils.GetRandomByChances(remainingPot);

                if (selected == null)
                {
                    Debug.LogWarning($"Loot set {path} random returned null. Selected: {inventory.TypesCount}, missing {numItems}");
                    return inventory;
                }

                // Types with no entry in item-amounts use a RangeValue built from 1f; the float
                // rolled from the range is turned into a count with RoundToRandomInt.
                int amount = PerItemAmounts.GetOrDefaultFunc(selected, () => new RangeValue(1f)).GetRandomFloat().RoundToRandomInt();
                // With multiples allowed, picking a type again adds to its existing count.
                inventory.AddItem(selected, amount);

                if (!AllowMultiples)
                {
                    remainingPot.Remove(selected);
                }
            }

            if (MapLevelMultipliers != null && !inventory.IsEmpty)
            {
                // When there is no current map or no gen params, this step is skipped without a
                // warning and the amounts stay unscaled.
                if (MapInstance.CurrentMap?.GenParams != null)
                {
                    int difficulty = MapInstance.CurrentMap.GenParams.mapDifficulty;
                    float levelMul = MapLevelMultipliers.GetValue(difficulty);
                    // Multiply edits the new inventory in place; amounts that round to zero drop
                    // their type, so the result can hold fewer types than were picked.
                    inventory.Multiply(levelMul, Utils.RoundToRandomInt);
                }
            }

            return inventory;
        }
    }
}
