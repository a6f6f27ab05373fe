/*
 * Loot set that hands out the city map's relics one at a time in list order. It advances a counter
 * kept in the map's gen params, so each call gives the next relic, and once the list is used up it
 * returns an empty inventory.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class LootSetRelics : LootSetBase
    {
        protected string path;

        public LootSetRelics()
        {
        }

        public override Inventory GenerateLoot(ILootSetGenParams genParams)
        {
            MapGenParams mapGenParams = SystemsManager.Instance.MapManager.CityMap.GenParams;
            Inventory inventory = new Inventory();
            if (mapGenParams.lastGivenRelic >= mapGenParams.relics.Count)
            {
                return inventory;
            }

            ItemType selection = mapGenParams.relics[mapGenParams.lastGivenRelic];
            mapGenParams.lastGivenRelic++;

            inventory.AddItem(selection, 1);

            return inventory;
        }
    }
}
