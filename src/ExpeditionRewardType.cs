/*
 * Describes an expedition reward from "expedition-rewards". Per-level reward data is kept in range
 * definitions keyed by level, and GetRewardData returns the entry for a given level. The type also
 * carries an icon with a fallback sprite, an optional fallback reward type looked up by key, and a
 * mission name to start on acquire.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ExpeditionRewardType : TypeBase
    {
        private RangeDefintions<ExpeditionRewardLevelData> rewardDefinitions;

        public Sprite Icon { get; private set; }
        public ExpeditionRewardType FallbackReward { get; private set; }
        public string MissionOnAcquire { get; private set; }

        protected override string TypeConfigKey => "expedition-rewards";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            // Each child key under "levels" is parsed with int.Parse as the level number, so a
            // non-numeric key throws FormatException.
            rewardDefinitions = new RangeDefintions<ExpeditionRewardLevelData>(configEntity.GetChild("levels", false), (object configObj, string key) =>
            {
                return new ExpeditionRewardLevelData(configObj as ConfigEntity, this, int.Parse(key));
            });
            Icon = Utils.GetSpriteWithFallback("Sprites/Items", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, $"reward_{Key}"), "item_missingimage");
            FallbackReward = TypesManager.GetByKeyWithNull<ExpeditionRewardType>(configEntity.GetValueOrDefault<string>("fallback"));
            MissionOnAcquire = configEntity.GetValueOrDefault<string>("mission-on-acquire");
        }

        /// <summary>
        /// How a level with no exact key is resolved is decided by RangeDefintions.GetValue.
        /// </summary>
        public ExpeditionRewardLevelData GetRewardData(int level)
        {
            return rewardDefinitions.GetValue(level);
        }
    }
}
