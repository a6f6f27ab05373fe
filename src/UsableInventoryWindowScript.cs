/*
 * Lists items from combined inventories in a tabbed window. Initialize builds two
 * MultiInventorySystem sets, and both hold the global inventory. One adds the city's construction
 * inventory and the other adds its storage inventory. The All and Storage tabs point the list at
 * one set or the other. The city map must exist when Initialize runs.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class UsableInventoryWindowScript : WindowPanelBaseScript
    {
        public bool Initialized { get; private set; } = false;

        [SerializeField] protected IconTextAutoListScript itemsList = null;
        [SerializeField] protected TabsManagerScript tabs = null;
        protected MultiInventorySystem sumInventory;
        protected MultiInventorySystem storageInventory;

        public override void Open()
        {
            base.Open();
        }

        protected override void RefreshDisplay()
        {
            // Clears the list before the base refresh.
            itemsList.ResetDisplay();

            base.RefreshDisplay();
        }

        public void Initialize()
        {
            if (windowBase != null)
            {
                // Base initialization runs only when windowBase is set.
                Initialize(null);
            }

            tabs.Initialize(new TabsManagerScript.TabData[] { 
                new TabsManagerScript.TabData{
                    title = TextUtils.GetText("windows.usable-storage.tabs.all"),
                    onSelect = SetAll
                },
                new TabsManagerScript.TabData{
                    title = TextUtils.GetText("windows.usable-storage.tabs.storage"),
                    onSelect = SetStorage
                }
            });

            sumInventory = new MultiInventorySystem();
            storageInventory = new MultiInventorySystem();

            sumInventory.AddInventory(SystemsManager.Instance.GlobalStorageSystem.GlobalInventory);
            storageInventory.AddInventory(SystemsManager.Instance.GlobalStorageSystem.GlobalInventory);

            sumInventory.AddInventory(SystemsManager.Instance.MapManager.CityMap.ConstructionStorage.ConstructionInventory);
            storageInventory.AddInventory(SystemsManager.Instance.MapManager.CityMap.ConstructionStorage.StorageInventory);

            // Shows the All tab's data first.
            SetAll();

            Initialized = true;
        }

        private void SetAll()
        {
            itemsList.Initialize(sumInventory.SumOfInventories);
            itemsList.ResetDisplay();
        }

        private void SetStorage()
        {
            itemsList.Initialize(storageInventory.SumOfInventories);
            itemsList.ResetDisplay();
        }
    }
}
