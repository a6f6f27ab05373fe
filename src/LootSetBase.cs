/*
 * Base for loot generators. Create builds the concrete subclass named by the config's class
 * property, passing that config to its constructor.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public abstract class LootSetBase
    {
        public abstract Inventory GenerateLoot(ILootSetGenParams genParams = null);

        public static LootSetBase Create(ConfigEntity config)
        {
            return Utils.InstantiateByClass<LootSetBase>(config.GetValue<string>(InfraConfigConstants.PropertyClass),
                typeof(LootSetBase), new[] { config });
        }
    }
}
