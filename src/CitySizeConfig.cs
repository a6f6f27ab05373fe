/*
 * Reads one city-size milestone from its config entry: the population threshold, the modifiers, a
 * text-table name and optional elections and achievement flags.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class CitySizeConfig : ICreateFromConfig, IIdentifiable {
        public string Key { get; protected set; }
        public int MinPopulation { get; protected set; }
        public ModifierSet Modifiers { get; protected set; }
        public string Name { get; protected set; }
        public string Achievement { get; protected set; }
        public bool ActivateElections { get; protected set; }

        public CitySizeConfig(ConfigEntity config) {
            this.Key = config.Key;
            this.MinPopulation = config.GetValue<int>("min-pop");
            this.ActivateElections = config.GetValueOrDefault("activate-elections", false);
            // Modifiers are looked up under "city-size-" plus the entry key, so the key "town"
            // gives "city-size-town".
            this.Modifiers = ModifierSet.CreateFromParentConfig(config, "city-size" + "-" + config.Key, true);
            this.Name = TextUtils.GetText("hud.citysize." + this.Key);
            // Null when the entry has no achievement, which CitySizeManager treats as no
            // achievement to set.
            this.Achievement = config.GetValueOrDefault<string>("achievement", null);
        }
    }
}
