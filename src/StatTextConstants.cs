/*
 * Gathers the lowercase text keys for stats and modifiers as compile-time string constants, so
 * code can use one member for each key instead of repeating the literal. Every value in the class
 * is distinct. A handful end in a hyphen and are marked by name as prefixes, and the last group is
 * marked modifier-only.
 */
using UnityEngine;

namespace RalsaNo
{
    // Constants that don't depend on Unity.
    public static class StatTextConstants
    {
        /// <summary>
        /// Because these are const, each value is copied into any assembly that uses it at compile
        /// time, so changing one needs those assemblies rebuilt.
        /// </summary>
        public const string StatDamage = "dmg";
        public const string StatAttackSpeed = "attackrate";
        public const string StatAttackRange = "attackrange";
        public const string StatChargeSpeed = "charge-speed";
        public const string StatCooldown = "cdn";
        public const string StatDamageReceived = "receive-dmg";
        /// <summary>
        /// "dmg" is also the start of "dmg-to", so only an exact comparison tells StatDamage apart
        /// from StatDamageTo.
        /// </summary>
        public const string StatDamageTo = "dmg-to";
        public const string StatMaxHealth = "max-health";
        public const string StatRepairKitHealing = "repairkit-heal";
        public const string StatSelfRepair = "self-repair";
        public const string StatFreeDestRerolls = "dest-reroll";
        public const string StatModuleSlots = "module-slots";
        public const string StatVisionRange = "vision-range";
        public const string StatExpeditionSpeed = "expedition-speed";
        public const string StatExpeditionOptions = "expedition-options";
        public const string StatExpeditionCosts = "expedition-costs";

        public const string Speed = "speed";
        /// <summary>
        /// Likewise "speed" begins "speed-percent".
        /// </summary>
        public const string SpeedPercent = "speed-percent";

        public const string ProductionSpeed = "prod-speed";
        public const string ProductionOutputAmount = "prod-outputamount";
        public const string ProductionInputAmount = "prod-inputamount";
        public const string UpkeepInputAmount = "upkeep-inputamount";
        public const string UpkeepAssigned = "upkeep-assigned";
        /// <summary>
        /// gatheramount, lootdrop and resourceamount drop the hyphen that most multi-word keys use,
        /// so keys cannot be rebuilt from words by a single rule.
        /// </summary>
        public const string ManualGatheringAmount = "gatheramount";

        public const string LootDropAmount = "lootdrop";
        public const string ResourceAmount = "resourceamount";

        public const string StatCartSpeed = "cart-speed";
        public const string StatBuildingWeight = "building-weight";
        public const string StatCarryWeight = "carry-weight";
        public const string StatLaunchCosts = "launch-costs";
        public const string StatBuildCosts = "build-costs";
        public const string StatUpgradeCosts = "upgrade-costs";
        public const string StatRefundAmount = "demolish-refund";
        public const string StatMapEnemyDifficulty = "map-enemy-difficulty";
        public const string StatRaidEnemyNumber = "raid-enemy-numbers";

        /// <summary>
        /// These five values end with a hyphen, which no full key above does.
        /// </summary>
        public const string PrefixProductionRecipeSpecifier = "prodrecipe-";
        public const string PrefixProductionTypeSpecifier = "prodgroup-";

        public const string PrefixObjectTypeSpecifier = "objtype-";
        public const string PrefixObjectGroupSpecifier = "objgroup-";

        public const string PrefixLootTagSpecifier = "lootset-";

        // modifier-only
        public const string AddGlobalStorageModifier = "global-capacity";
        public const string AddSkillPointsModifier = "skill-points";
        public const string FreeBuildingsModifier = "free-construction";
        public const string MaxBuildingModifier = "max-building";
    }
}
