/*
 * Loot set that hands off to one child set, chosen by the current map's difficulty from ranges
 * defined under the levels child.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class LootSetByMapDifficulty : LootSetBase
    {
        public RangeDefintions<LootSetBase> SetsPerLevel { get; private set; }

        protected string path;

        public LootSetByMapDifficulty(ConfigEntity config)
        {
            path = config.ConfigPath;
            // Each range entry is either a nested config, built through Create, or a plain value
            // parsed as a LootSetType whose loot set is reused.
            SetsPerLevel = new RangeDefintions<LootSetBase>(config.GetChild("levels"), (x, key) => {
                if (x is ConfigEntity cx)
                {
                    return Create(cx);
                }
                else
                {
                    return x.ParseConfigValue<LootSetType>().LootSet;
                }
            });
        }

        public override Inventory GenerateLoot(ILootSetGenParams genParams)
        {
            // Reads MapInstance.CurrentMap without a null check, so a current map with gen params
            // is needed when loot is generated.
            int difficulty = MapInstance.CurrentMap.GenParams.mapDifficulty;
            
            LootSetBase set = SetsPerLevel.GetValue(difficulty);

            return set.GenerateLoot(genParams);
        }
    }
}
