/*
 * Loads one named enemy spawn set from the game config, reading the allocation section under
 * difficulty.enemy-spawn-sets.<key> into a map from UnitType to RangeValue.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class EnemyTypeSetDef : ICreateFromString
    {
        public Dictionary<UnitType, RangeValue> enemies;

        public EnemyTypeSetDef(string key)
        {
            ConfigEntity config = GameConfig.Config.GetValue<ConfigEntity>("difficulty." + "enemy-spawn-sets." + key);
            enemies = ConfigUtils.ParseDictionarySpecificKey<UnitType, RangeValue>(config, "allocation");
        }
    }
}
