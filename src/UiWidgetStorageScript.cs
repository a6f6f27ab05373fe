/*
 * Widget that shows a storage component's total inventory as a sorted icon list with per-item send
 * actions. Initialize unregisters, replaces the adapter over the inventory (destroying the
 * previous one), resets the list and registers again. For an importer it also shows a list of
 * allowed items, where adding or removing an item changes the importer and rebuilds that list.
 * OnDestroy releases the adapter.
 */
using Infrastructure;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class UiWidgetStorageScript : UiWidgetBase
    {
        [SerializeField]
        protected IconTextAutoListScript itemsList = null;
        [SerializeField]
        protected GameObject allowedItemsTitle = null;
        [SerializeField]
        protected WidgetItemAddRemove allowedItemsList = null;

        protected IStorageComponent storage;
        protected ContainerAdapter<IReadOnlyItemInstance, IIconTextSlabData> containerAdapter = null;
        private MyContainer<IIconTextSlabData> allowedContainer;

        public static UiWidgetStorageScript Create(IStorageComponent storage)
        {
            var widget = Instantiate(ResourceLoader<UiWidgetStorageScript>.GetResource("Prefabs/UiWidgets", "SelectedWidgetStorage"));
            widget.Initialize(storage);
            return widget;
        }

        protected void OnDestroy()
        {
            DestroyContainer();
        }

        public void Initialize(IStorageComponent storage)
        {
            // Unregister runs while the previous storage is still set, and Register runs only
            // after the new storage and lists are wired up.
            Unregister();

            this.storage = storage;

            // Destroying the old adapter first means reinitialising does not leave the previous
            // adapter alive alongside the new one.
            DestroyContainer();
            containerAdapter = new ContainerAdapter<IReadOnlyItemInstance, IIconTextSlabData>(storage.TotalInventory);

            itemsList.Initialize(containerAdapter);
            itemsList.getActions = (x) => GetItemSendActions(x, storage.TrySendItem);
            itemsList.Sort = GameConfig.GetAutoListItemSorting;

            itemsList.ResetDisplay();

            // Only importers get the allowed-items section; for other storage kinds it is hidden,
            // so a reused widget does not show a stale list.
            if (storage is MapObjectComponentImporter importer)
            {
                allowedItemsList.gameObject.SetActive(true);
                allowedItemsTitle.SetActive(true);
                SetupImporter(importer);
            }
            else
            {
                allowedItemsList.gameObject.SetActive(false);
                allowedItemsTitle.SetActive(false);
            }

            GameUtils.ActivateTutorial("grab-items");

            Register();
        }

        protected void DestroyContainer()
        {
            containerAdapter?.Destroy();
            containerAdapter = null;
        }

        /// <summary>
        /// Caps the amount that can be sent at the full count of that item type in the total
        /// inventory.
        /// </summary>
        protected override int GetMaxSendAmount(ItemType itemType)
        {
            return storage.TotalInventory.GetItemCount(itemType);
        }

        protected void SetupImporter(MapObjectComponentImporter importer)
        {
            allowedItemsList.Initialize(importer.AllowedItems, () => {
                // The offered items are the transport system's possible items minus those already
                // allowed, and they are worked out again each time the add list is opened.
                return (importer.Map.HarvesterTransportSystem.PossibleItems.Where(x => !importer.IsAllowItem(x)));
            }, (item, allow) => {
                importer.SetAllowItem(item, allow);
                // Running setup again rebuilds the allowed list from importer.AllowedItems after
                // each change.
                SetupImporter(importer); // Refresh
            });
            allowedItemsList.SetAddButtonHover(TextUtils.GetText("widgets.storage.add-import-hover"));
            allowedItemsList.closeAfterSelectingAnItem = false;
            // Closing the add window reopens the selected-object window for the importer's map
            // object.
            allowedItemsList.SetOnAddWindowClosed(() => SystemsManager.Instance.PanelManager.OpenSelectedObjectWindow(importer.MapObject));
        }
    }
}
