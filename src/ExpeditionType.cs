/*
 * Describes an expedition from "expeditions". It has an icon, with "expedition_missingimage" as
 * the fallback, and per-level generation settings built from the "levels" child. GetGenSettings
 * returns the settings for a given level.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ExpeditionType : TypeBase
    {
        private RangeDefintions<ExpeditionGenSettings> genSettings;

        public Sprite Icon { get; private set; }

        protected override string TypeConfigKey => "expeditions";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            Icon = Utils.GetSpriteWithFallback("Sprites/Expeditions", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, $"expedition_{Key}"), "expedition_missingimage");
            genSettings = new RangeDefintions<ExpeditionGenSettings>(configEntity.GetChild("levels", false), (object configObj, string levelKey) =>
            {
                // The child key is parsed with int.Parse as the level, so a non-numeric key throws
                // FormatException.
                return new ExpeditionGenSettings(configObj as ConfigEntity, int.Parse(levelKey));
            });
        }

        public ExpeditionGenSettings GetGenSettings(int level)
        {
            return genSettings.GetValue(level);
        }
    }
}
