/*
 * Describes a council faction from "council-factions". It holds range definitions of
 * FactionInfluenceLevel read from the "influence-levels" child, and an icon named by the sprite
 * property or "faction_<Key>", with "faction_missing" as the fallback.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class CouncilFactionType : TypeBase
    {
        public RangeDefintions<FactionInfluenceLevel> InfluenceLevels { get; private set; }
        public Sprite Icon { get; private set; }

        protected override string TypeConfigKey => "council-factions";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            InfluenceLevels = new RangeDefintions<FactionInfluenceLevel>(configEntity.GetChild("influence-levels", false));
            Icon = Utils.GetSpriteWithFallback("Sprites/Councilmen", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, $"faction_{Key}"), "faction_missing");
        }
    }
}
