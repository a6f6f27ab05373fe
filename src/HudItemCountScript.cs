/*
 * Shows one slab per tracked item and refreshes each slab every frame with the item's count in the
 * total inventory and with the economy balance system. Initialize must run first. It clears the
 * container, loads item definitions from the HUD config and fills the tracked set, either from
 * saved ids or, when the saved set is null, from every configured item. The edit button shows only
 * while hovered. It opens an add/remove panel whose callback keeps the saved id set, the sorted
 * runtime set and the slab objects in step.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo {
    public class HudItemCountScript : MonoBehaviour, IHoverIgnoreBlocking {
        [System.Serializable]
        public class State {
            public HashSet<int> trackedItems;
        }
        [SerializeField] private Transform slabsParent;
        [SerializeField] private ItemCountSlabScript slabPrefab;
        [SerializeField] private Button editButton;
        
        protected State state;
        protected TotalInventorySystem totalInventory;
        protected EconomyBalanceSystem balanceSystem;
        protected HashSet<ItemType> possibleItems;
        protected Dictionary<ItemType, ItemCountSlabScript> slabs = new Dictionary<ItemType, ItemCountSlabScript>();
        protected HashSet<ItemType> trackedItems = new HashSet<ItemType>();
        /// <summary>
        /// Keyed by item key. An entry's "type" value overrides the Global/Normal slab kind that
        /// CreateSlab would otherwise choose.
        /// </summary>
        protected Dictionary<string, ConfigEntity> itemDefs;

        protected void Update() {
            RefreshSlabs();
        }

        public void Initialize(State state, SystemsManager systemsManager) {
            this.state = state;
            this.totalInventory = systemsManager.TotalInventory;
            this.balanceSystem = systemsManager.EconomyBalanceSystem;
            
            slabsParent.DestroyChildren();
            
            itemDefs = GameConfig.Config.GetChild("config.hud").ParseDictionary<ConfigEntity>("itemcount");
            trackedItems = new HashSet<ItemType>();
            if (state.trackedItems == null) {
                state.trackedItems = new HashSet<int>();
                foreach (ConfigEntity ent in itemDefs.Values) {
                    ItemType type = TypesManager.Instance.GetByKey<ItemType>(ent.Key);
                    AddTrackedItem(type);
                }
            } else {
                // Saved ids that no longer resolve to an item type are skipped. CacheTrackedItem
                // is used because these ids are already in the saved set.
                foreach(ItemType item in state.trackedItems.Select(x => TypesManager.GetByIdWithNull<ItemType>(x)).Where(x => x != null)) {
                    CacheTrackedItem(item);
                }
            }
            SortTrackedItems();

            possibleItems = TypesManager.Instance.GetAllEntities<ItemType>().Where(x => x.CanTrack).ToHashSet();

            editButton.SetOnClick(EditList);
            editButton.gameObject.SetActive(false);
            RefreshSlabs();
        }

        public void OnHoverEnter() {
            editButton.gameObject.SetActive(true);
        }

        public void OnHoverExit() {
            editButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Unlike CacheTrackedItem, this also writes the id to the saved state, so the item stays
        /// tracked after a reload.
        /// </summary>
        protected void AddTrackedItem(ItemType item) {
            state.trackedItems.Add(item.Id);
            CacheTrackedItem(item);
        }

        /// <summary>
        /// Clears the set and refills it from the sorted array. Enumerating trackedItems, as
        /// CreateSlab does when restacking, then follows GameConfig.GetItemSortingValue order.
        /// </summary>
        private void SortTrackedItems() {
            ItemType[] trackedArray = trackedItems.OrderBy(GameConfig.GetItemSortingValue).ToArray();
            trackedItems.Clear();
            foreach (ItemType type in trackedArray) {
                trackedItems.Add(type);
            }
        }

        protected void CacheTrackedItem(ItemType item) {
            trackedItems.Add(item);
            // Sorting happens before CreateSlab, so the new slab is placed in order when the slabs
            // are restacked.
            SortTrackedItems();
            if (!slabs.ContainsKey(item)) {
                CreateSlab(item);
            }
        }

        protected void RemoveTrackedItem(ItemType item) {
            state.trackedItems.Remove(item.Id);
            UncacheTrackedItem(item);
        }
        
        protected void UncacheTrackedItem(ItemType item) {
            trackedItems.Remove(item);
            RemoveSlab(item);
        }
        
        protected void CreateSlab(ItemType item) {
            if (slabs.ContainsKey(item)) {
                return;
            }
            
            ConfigEntity ent = itemDefs.GetOrDefault(item.Key);
            // Example: an item with no config entry and IsGlobal true gets "Global". An item with
            // an entry uses its "type" value whatever IsGlobal is.
            string itemType = ent == null ? (item.IsGlobal ? "Global" : "Normal") : ent.GetValue<string>("type");
            
            ItemCountSlabScript slab = slabPrefab.InstantiateChild(slabsParent);
            slabs[item] = slab;
            slab.Initialize(item, itemType);

            // Moving each tracked item's slab to the end, in sorted order, leaves the container's
            // children in that order, including the slab just created.
            foreach (ItemType type in trackedItems) {
                ItemCountSlabScript s = slabs.GetOrDefault(type);
                if (s != null) {
                    s.transform.SetAsLastSibling();
                }
            }
        }
        
        protected void RemoveSlab(ItemType item) {
            if (slabs.ContainsKey(item)) {
                Destroy(slabs[item].gameObject);
                // The key is removed at once, so RefreshSlabs stops updating this slab even though
                // Unity destroys the object only at the end of the frame.
                slabs.Remove(item);
            }
        }
        
        protected void RefreshSlabs() {
            foreach (KeyValuePair<ItemType, ItemCountSlabScript> pair in slabs) {
                int currentInStorage = totalInventory.TotalInventory.GetItemCount(pair.Key);
                pair.Value.SetNumbers(balanceSystem, currentInStorage);
            }
        }
        
        protected void EditList() {
            // Each time the panel calls the available-items delegate, possibleItems is filtered
            // against the current trackedItems, so the list reflects edits made while the panel
            // stays open. SetCloseAfterEachItem(false) keeps the panel open across several edits.
            PanelManagerScript.OpenItemAddRemove(
                TextUtils.GetText("hud.resource-counter.edit-title"),
                null,
                trackedItems,
                () => possibleItems.Where(x => !trackedItems.Contains(x)),
                ItemAddedOrRemoved
            ).SetCloseAfterEachItem(false);
        }

        protected void ItemAddedOrRemoved(ItemType item, bool added) {
            if (added) {
                AddTrackedItem(item);
            }
            else {
                RemoveTrackedItem(item);
            }
        }
    }
}
