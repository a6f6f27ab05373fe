/*
 * Save-game list that uses the getPrefabForItem delegate when one is assigned, and otherwise the
 * inspector prefab.
 */
using UnityEngine;

namespace RalsaNo
{
    public class SaveGameAutolistScript : DelegateAutoListScript<SaveGameMetadata, SaveGameSlabScript>
    {
        [SerializeField] protected SaveGameSlabScript slabPrefab;
        
        protected override SaveGameSlabScript GetPrefabForItem(SaveGameMetadata item)
        {
            if (getPrefabForItem != null) return getPrefabForItem(item);
            
            return slabPrefab;
        }
    }
}
