/*
 * Describes an unlock with no data beyond the base type except its icon. The icon comes from
 * Sprites/Unlocks, named by the sprite property or "unlock_<Key>", with "unlock_missingimage" as
 * the fallback.
 */
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public class GenericUnlockType : UnlockRequiringType
    {
        protected override string TypeConfigKey => "generic-unlocks";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            Icon = Utils.GetSpriteWithFallback("Sprites/Unlocks", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, $"unlock_{Key}"), "unlock_missingimage");
        }
    }
}
