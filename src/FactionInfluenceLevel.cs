/*
 * Holds one influence level of a council faction, built from its own config node. The config path
 * serves as Key, so the modifier set id is "faction-<path>".
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class FactionInfluenceLevel : ICreateFromConfig
    {
        public ModifierSet Modifiers { get; protected set; }
        public string BonusesText { get; protected set; }
        public string Key { get; protected set; }
        public Color BgColor { get; protected set; }
        public bool IsLowest { get; protected set; }
        public bool IsHighest { get; protected set; }

        public FactionInfluenceLevel(ConfigEntity config)
        {
            Key = config.ConfigPath;
            Modifiers = ModifierSet.CreateFromParentConfig(config, "faction-" + Key);
            // With no modifier set, BonusesText is an empty string rather than null.
            BonusesText = Modifiers?.DescWithUnlocks ?? "";
            BgColor = config.GetValue<Color>("color");
            // Both the lowest and highest markers default to false.
            IsLowest = config.GetValueOrDefault("lowest", false);
            IsHighest = config.GetValueOrDefault("highest", false);
        }
    }
}
