/*
 * Bundles every effect that one modifier source can have into a single object: stat changes,
 * global capacity, unlocks, skill points, free and capped constructions, and passive income. A set
 * is read from a "modifiers" config child, built around a single stat, or copied with a longer
 * identifier prefix or scaled by a multiplier. Both description strings are built at the end of
 * every constructor from the fields already set, so each constructor must fill its fields before
 * calling GetDesc. ModifiersManager reads these properties when it applies or removes a set.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class ModifierSet
    {
        public List<StatModifierInstance> StatModifiers { get; protected set; }

        public Inventory GlobalCapacityChange { get; protected set; }
        public UnlocksDef Unlocks { get; protected set; }
        public string Desc { get; protected set; }
        public string DescWithUnlocks { get; protected set; }

        public int AddedSkillPoints { get; protected set; }

        public Dictionary<ConstructionType, int> FreeConstructions { get; protected set; }
        public Dictionary<ConstructionType, int> MaxAmountBuildings { get; protected set; }
        public AccurateInventory PassiveIncome { get; protected set; }

        // if allowNull is false, error will be shown when result is null!
        public static ModifierSet CreateFromParentConfig(ConfigEntity parentConfig, string identifierPrefix, bool allowNull = true)
        {
            // Returns null, not an empty set, when the parent has no "modifiers" child, so callers
            // must handle null.
            var retVal = parentConfig.HasChild("modifiers") ? new ModifierSet(parentConfig.GetChild("modifiers"), identifierPrefix) : null;
            // With allowNull false, a missing set is only logged; null is still returned.
            if (!allowNull && retVal == null)
                Utils.LogException("Modifiers set null where it's not allowed: " + parentConfig.Key + " - " + identifierPrefix);
            return retVal;
        }

        public static ModifierSet CreateStatModifier(string stat, float value, string specifier, string identifier, bool isGlobal = false)
        {
            var instance = StatModifierInstance.CreateManual(stat, value, specifier, identifier, isGlobal);
            // The manual set has empty containers and zero skill points, and it leaves Unlocks
            // null.
            return new ModifierSet(instance.MakeArray());
        }

        public static ModifierSet CopyWithAddedPrefix(ModifierSet old, string addedPrefix)
        {
            if (old == null)
                return null;
            return new ModifierSet(old, addedPrefix);
        }

        public static ModifierSet CopyWithStatMultiplier(ModifierSet old, float statMultiplier)
        {
            if (old == null)
                return null;
            return new ModifierSet(old, statMultiplier);
        }

        /// <summary>
        /// Every collection starts empty, so GetDesc and ModifiersManager find non-null containers
        /// for a manual set.
        /// </summary>
        protected ModifierSet(IEnumerable<StatModifierInstance> statModifiers)
        {
            StatModifiers = new List<StatModifierInstance>(statModifiers);
            GlobalCapacityChange = new Inventory();
            AddedSkillPoints = 0;
            FreeConstructions = new Dictionary<ConstructionType, int>();
            MaxAmountBuildings = new Dictionary<ConstructionType, int>();
            PassiveIncome = new AccurateInventory();
            Desc = GetDesc();
            DescWithUnlocks = GetDesc(true);
        }

        protected ModifierSet(ConfigEntity configEntity, string identifierPrefix)
        {
            // StatModifiers and GlobalCapacityChange stay null when their config child is absent;
            // GetDesc and ModifiersManager skip null parts.
            StatModifiers = configEntity.HasChild("stats") ? StatModifierInstance.CreateStatsSetFromConfig(configEntity.GetChild("stats"), identifierPrefix) : null;
            if (configEntity.HasChild("global-capacity"))
                GlobalCapacityChange = GameUtils.ParseInventory(configEntity, "global-capacity");
            Unlocks = UnlocksDef.CreateFromModifiersConfig(configEntity);
            AddedSkillPoints = configEntity.GetValueOrDefault<int>("skill-points");
            FreeConstructions = configEntity.ParseDictionarySpecificKey<ConstructionType, int>("free-construction");
            MaxAmountBuildings = configEntity.ParseDictionarySpecificKey<ConstructionType, int>("max-building");
            PassiveIncome = AccurateInventory.FromDict(configEntity.ParseDictionary<float>("passive-income"));

            Desc = GetDesc();
            DescWithUnlocks = GetDesc(true);
        }

        protected ModifierSet(ModifierSet old, string addedPrefix)
        {
            // Only the stat modifiers are rebuilt with the new identifier prefix. Every other part
            // is the same instance as in old, so changing it through one set changes both.
            StatModifiers = StatModifierInstance.CopyWithAddedPrefix(old.StatModifiers, addedPrefix);
            GlobalCapacityChange = old.GlobalCapacityChange;
            AddedSkillPoints = old.AddedSkillPoints;
            FreeConstructions = old.FreeConstructions;
            MaxAmountBuildings = old.MaxAmountBuildings;
            PassiveIncome = old.PassiveIncome;
            Unlocks = old.Unlocks;
            Desc = GetDesc();
            DescWithUnlocks = GetDesc(true);
        }

        protected ModifierSet(ModifierSet old, float statMultiplier)
        {
            // Stats are scaled inside new instances that keep their identifiers.
            StatModifiers = StatModifierInstance.CopyWithMultiplier(old.StatModifiers, statMultiplier);
            // Capacity is copied before it is multiplied, so old's inventory keeps its amounts.
            GlobalCapacityChange = old.GlobalCapacityChange?.MakeCopy();
            GlobalCapacityChange?.Multiply(statMultiplier);
            // Integer amounts are floored after scaling. 3 skill points times 1.5 is 4.5, giving
            // 4; a free construction of 1 times 0.5 gives 0; and -3 times 1.5 gives -5, since
            // flooring goes toward negative infinity.
            AddedSkillPoints = Mathf.FloorToInt(old.AddedSkillPoints * statMultiplier);
            FreeConstructions = old.FreeConstructions.ToDictionary(x => x.Key, x => Mathf.FloorToInt(x.Value * statMultiplier));
            MaxAmountBuildings = old.MaxAmountBuildings.ToDictionary(x => x.Key, x => Mathf.FloorToInt(x.Value * statMultiplier));
            PassiveIncome = old.PassiveIncome.MakeCopy().Mul(statMultiplier);
            // Unlocks are not scaled and remain shared with old.
            Unlocks = old.Unlocks;
            Desc = GetDesc();
            DescWithUnlocks = GetDesc(true);
        }

        /// <summary>
        /// Lines come out in a fixed order: stats, capacity, skill points, free constructions,
        /// building limits, passive income, then unlocks.
        /// </summary>
        public string GetDesc(bool addUnlocks = false, bool addTinyToNonGlobals = false)
        {
            var str = new MyStringBuilder();
            if (StatModifiers != null)
            {
                foreach (var modifier in StatModifiers)
                {
                    // When asked, non-global stats get the "tiny" specifier text placed in front
                    // of their own text.
                    if (addTinyToNonGlobals && !modifier.IsGlobal)
                    {
                        var tinyText = TextUtils.GetText("modifiers.specifier-format", TextUtils.GetText("modifiers.tiny"));
                        str.AddTextNextLine(tinyText + modifier.text);
                    }
                    else
                    {
                        str.AddTextNextLine(modifier.text);
                    }
                }
            }

            if (GlobalCapacityChange != null)
            {
                foreach (var item in GlobalCapacityChange)
                {
                    str.AddTextNextLine(GetCapacityText(item.ItemType, item.Amount));
                }
            }
            // Zero skill points add no line; GetPlusMinusText supplies the sign for other amounts.
            if (AddedSkillPoints != 0)
                str.AddTextNextLine(TextUtils.GetText("modifiers.skill-points", GameUtils.GetPlusMinusText(AddedSkillPoints, false)));

            if (FreeConstructions != null && FreeConstructions.Count > 0)
            {
                foreach (var free in FreeConstructions)
                {
                    str.AddTextNextLine($"{free.Key.Name}: {GameUtils.GetPlusMinusText(free.Value)}");
                }
            }

            if (MaxAmountBuildings != null && MaxAmountBuildings.Count > 0)
            {
                foreach (var maxAmount in MaxAmountBuildings)
                {
                    str.AddTextNextLine(TextUtils.GetText("modifiers.max-building", maxAmount.Key.Name, GameUtils.GetPlusMinusText(maxAmount.Value)));
                }
            }

            if (PassiveIncome != null && PassiveIncome.values.Count > 0)
            {
                foreach (var income in PassiveIncome.values)
                {
                    // Passive income shows at most one decimal, through the "0.#" format.
                    str.AddTextNextLine(TextUtils.GetText("modifiers.passive-income", income.Key.Name, GameUtils.GetPlusMinusText(income.Value, true, "0.#")));
                }
            }

            // The paragraph break is added whenever unlocks are requested, even if Unlocks is
            // null.
            if (addUnlocks)
            {
                str.AddTextNextParagraph();
                if (Unlocks != null)
                    str.AddTextNextLine(Unlocks.Desc);
            }

            return str.ToString();
        }

        protected string GetCapacityText(ItemType item, int amount)
        {
            return TextUtils.GetText("modifiers.capacity-format", item.Name, GameUtils.GetPlusMinusText(amount));
        }
    }
}
