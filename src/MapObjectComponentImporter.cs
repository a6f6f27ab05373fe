/*
 * Storage component that keeps its own inventory and takes items in and hands them out through the
 * output, storage and item-receiving interfaces it implements. All of these share one Inventory
 * built from the saved state. The allowed item types are rebuilt from the state's dictionary at
 * construction. SetAllowItem keeps that set in step with the dictionary and raises
 * onAllowedItemChanged, which a passive-income component on the same object listens to.
 * ReduceCostsPartial pays construction costs out of the stored items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine.UI;
using System.Linq;
using TMPro;

namespace RalsaNo
{
    public class MapObjectComponentImporter : MapObjectComponentWithWindow, IOutputInventory, IStorageComponent,
        ISelectedWidget, IItemReceivingElement
    {

        /// <summary>
        /// Raised by SetAllowItem only after both the saved dictionary and the in-memory set have
        /// been updated; the bool carries the new allow value.
        /// </summary>
        public event Action<MapObjectComponentImporter, ItemType, bool> onAllowedItemChanged;

        protected ComponentConfigData configData;
        private Inventory storageInventory;

        public IReadOnlyInventory OutputInventory => storageInventory;
        public int OutputPriority => -5;

        public bool IsStorage => true;
        public HashSet<ItemType> AllowedItems { get; protected set; }

        public IReadOnlyInventory TotalInventory => storageInventory;
        public bool IsConstructionStorage => true;
        public float OrderValue => 3f;

        private State.MapObjectComponentImporterState State => (State.MapObjectComponentImporterState) state;

        public MapObjectComponentImporter(State.MapObjectComponentImporterState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
            storageInventory = new Inventory(this.State.inventory);
            // Only entries whose stored value is true become allowed, so a false entry counts the
            // same as a missing one.
            this.AllowedItems = State.allowedItems.Where(x => x.Value).Select(x => TypesManager.GetByIdWithNull<ItemType>(x.Key)).ToHashSet();
        }

        public void InputItemsArrived(IReadOnlyInventory inventory)
        {
            storageInventory.AddInventory(inventory);
        }

        public void InputItemsArrived(ItemType item, int amount)
        {
            storageInventory.AddItem(item, amount);
        }

        public void AddItemToStorage(ItemType item, int amount)
        {
            InputItemsArrived(item, amount);
        }

        public int SendFromOutput(ItemType item, int amount)
        {
            return storageInventory.RemoveItem(item, amount);
        }

        public bool IsAllowItem(ItemType item)
        {
            return AllowedItems.Contains(item);
        }

        public void SetAllowItem(ItemType item, bool allow)
        {
            if (!allow)
            {
                // Disallowing deletes the key rather than storing false, so this method only ever
                // writes true entries into the saved dictionary.
                State.allowedItems.Remove( item.Id);
                AllowedItems.Remove(item);
            }
            else
            {
                State.allowedItems[item.Id] = true;
                AllowedItems.Add(item);
            }
            UnityEngine.Debug.Log("Set allowed item " + item.Key + " to: " + allow);
            onAllowedItemChanged?.Invoke(this, item, allow);
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetStorageScript.Create(this);
        }

        public int TryRecieveItem(ItemType item, int amount)
        {
            // Acceptance depends only on the harvester transport system's possible items, not on
            // AllowedItems. When accepted, the whole amount is stored and returned. Otherwise
            // nothing is stored and 0 is returned.
            if (Map.HarvesterTransportSystem.PossibleItems.Contains(item))
            {
                InputItemsArrived(item, amount);
                return amount;
            }

            return 0;
        }

        public int TrySendItem(ItemType item, int amount)
        {
            return SendFromOutput(item, amount);
        }

        public void RemoveItems(Inventory items)
        {
            storageInventory.RemoveInventory(items);
        }

        public void ReduceCostsPartial(Inventory remainingCosts)
        {
            // The copy is taken before remainingCosts is reduced in place on the next line, so
            // RemoveCosts below works from the costs as they stood when the call began.
            var removedInventory = remainingCosts.MakeCopy();
            remainingCosts.RemoveInventory(this.storageInventory);
            GameUtils.RemoveCosts(this.storageInventory, removedInventory, true);
        }

        #region ComponentConfigData

        public class ComponentConfigData : ComponentConfigDataBase, IHasEffectIcons
        {
            public IEnumerable<IIconTextSlabData> EffectIcons { get; protected set; }

            public ComponentConfigData(ConfigEntity config)
            {
            }
        }

        #endregion
    }
}
