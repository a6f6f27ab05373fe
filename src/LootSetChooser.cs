/*
 * Loot set that merges the loot of several child sets picked at random by weight. The constructor
 * builds each child under child-sets and gives it the weight from child-chances, or 1 when absent.
 * GenerateLoot draws how many children to use, picks them with or without repeats, and adds each
 * chosen child's loot into one new inventory.
 */
using Infrastructure;
using UnityEngine;
using System.Collections.Generic;

namespace RalsaNo
{
    public class LootSetChooser : LootSetBase
    {
        public Dictionary<LootSetBase, float> SetChances { get; protected set; }
        public RangeValue ChooseAmount { get; protected set; }
        /// If empty then use ChooseAmount
        public Dictionary<int, float> ChooseAmountChances { get; protected set; }
        public bool Repeating { get; protected set; }

        protected string path;

        public LootSetChooser(ConfigEntity config)
        {
            path = config.ConfigPath;
            // Defaults to exactly one choice when choices-amount is absent.
            ChooseAmount = config.GetValueOrDefault("choices-amount", new RangeValue(1f));
            ChooseAmountChances = config.ParseDictionarySpecificKey<int, float>("choices-amount-chances");
            Repeating = config.GetValueOrDefault("allow-repeat", false);
            SetChances = new Dictionary<LootSetBase, float>();

            ConfigEntity childChances = config.GetValueOrDefault<ConfigEntity>("child-chances", null);

            MyStringBuilder log = new MyStringBuilder();
            
            ConfigEntity childrenParent = config.GetChild("child-sets");
            foreach (string key in childrenParent.ChildNames)
            {
                object rawValue = childrenParent.GetValue<object>(key);
                LootSetBase set;
                if (rawValue is ConfigEntity cx)
                {
                    set = Create(cx);
                }
                else
                {
                    set = rawValue.ParseConfigValue<LootSetType>().LootSet;
                }
                float chance = childChances == null ? 1f : childChances.GetValueOrDefault(key, 1f);
                // Keyed by the set object, so two entries that resolve to the same set object
                // share one slot, keeping the later weight.
                SetChances[set] = chance;
                log.AddTextNextLine($"{key}: {chance}");
            }
        }

        public override Inventory GenerateLoot(ILootSetGenParams genParams)
        {
            // A non-empty choices-amount-chances table takes priority over the ChooseAmount range.
            int numChoices = ChooseAmountChances.Count == 0 ? ChooseAmount.GetRandomInt() : Utils.GetRandomByChances(ChooseAmountChances);
            Inventory inventory = new Inventory();
            // Repeating selects GetMultiByChancesRecurring, and otherwise
            // GetMultiNonRecurringByChances. A child drawn more than once generates fresh loot on
            // each draw, because GenerateLoot is called per draw.
            IEnumerator<LootSetBase> choices = (Repeating ? 
                Utils.GetMultiByChancesRecurring(SetChances, numChoices) : 
                Utils.GetMultiNonRecurringByChances(SetChances, numChoices)).GetEnumerator();
            
            while (choices.MoveNext())
            {
                // AddInventory sums counts per item type, so items from overlapping children
                // stack.
                inventory.AddInventory(choices.Current.GenerateLoot(genParams));
            }

            return inventory;
        }
    }
}
