/*
 * Tracks one category of equipment slots as two parallel arrays: the serializable State keeps item
 * ids, with -1 for an empty slot, and equippedItems keeps the resolved ItemType objects. Every
 * mutator writes both arrays, so their lengths and contents stay matched, and Count reads the
 * resolved array.
 */
using System.Linq;
using Infrastructure;

namespace RalsaNo {
    public class EquipmentSlotCategory {

        [System.Serializable]
        public class State {
            public int[] equippedItemIds;
            
            public State(int slotCount) {
                equippedItemIds = new int[slotCount];
                for (int i = 0; i < slotCount; i++) {
                    equippedItemIds[i] = -1;
                }
            }
        }

        public string slotType;
        public int Count { get { return equippedItems.Length; } }
        public ItemType[] equippedItems; // this has to be available for the SaveGameSystem

        public EquipmentSlotCategory.State state;

        /// <summary>
        /// Each stored id is resolved through TypesManager once, here. The State object is kept by
        /// reference, so later slot edits land directly in the saved data.
        /// </summary>
        public EquipmentSlotCategory(EquipmentSlotCategory.State state, string slotType) {
            this.state = state;
            this.slotType = slotType;
            this.equippedItems = state.equippedItemIds.Select(x => TypesManager.GetByIdWithNull<ItemType>(x)).ToArray();
        }

        public ItemType GetItemInSlot(int slotIndex) {
            return equippedItems[slotIndex];
        }
        public void SetItemInSlot(ItemType item, int slotIndex) {
            equippedItems[slotIndex] = item;
            state.equippedItemIds[slotIndex] = item == null ? -1 : item.Id;
        }
        public void AddEmptySlots(int count) {
            // Array.Resize keeps the existing entries and appends new ones at the end. The loop
            // then writes -1 into the last count positions; growing from 3 to 5 marks indices 4
            // and 3 as empty.
            System.Array.Resize(ref state.equippedItemIds, state.equippedItemIds.Length + count);
            for (int i = 0; i < count; i++) {
                state.equippedItemIds[state.equippedItemIds.Length - 1 - i] = -1;
            }
            System.Array.Resize(ref equippedItems, equippedItems.Length + count);
            for (int i = 0; i < count; i++) {
                equippedItems[equippedItems.Length - 1 - i] = null;
            }
        }
        public void RemoveSlots(int count) {
            // Shrinking drops slots from the end of both arrays and discards whatever items they
            // held.
            System.Array.Resize(ref state.equippedItemIds, state.equippedItemIds.Length - count);
            System.Array.Resize(ref equippedItems, equippedItems.Length - count);
        }
    }
}
