/*
 * Mod list that uses the getPrefabForItem delegate when one is assigned, and otherwise the
 * inspector prefab.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ModsAutoListScript : DelegateAutoListScript<MyModInfo, ModSlabScript>
    {
        [SerializeField] protected ModSlabScript slabPrefab;
        
        protected override ModSlabScript GetPrefabForItem(MyModInfo item)
        {
            if (getPrefabForItem != null) return getPrefabForItem(item);
            
            return slabPrefab;
        }
    }
}
