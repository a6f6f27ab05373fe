/*
 * Icon-text list that uses the getPrefabForItem delegate when one is assigned, and otherwise the
 * inspector prefab.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class IconTextAutoListScript : DelegateAutoListScript<IIconTextSlabData,IconTextSlabBase>
    {
        [SerializeField] protected IconTextSlabBase slabPrefab;
        
        protected override IconTextSlabBase GetPrefabForItem(IIconTextSlabData item)
        {
            if (getPrefabForItem != null)
                return getPrefabForItem(item);
            return slabPrefab;
        }
    }

}
