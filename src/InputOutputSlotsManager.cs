/*
 * Tracks input and output slots: grid positions next to a map object where items may enter or
 * leave, optionally limited to one item type and, for outputs, to a minimum stock. Slot states are
 * kept in a serializable set. InputOutputSlotsManager wraps them as InputOutputSlot objects in a
 * per-object cache, either rebuilt through CacheStateSlots or filled as slots are added, and it
 * raises events when slots are cached or removed. ObjSlots indexes one object's slots by position,
 * with inputs and outputs kept apart, and answers the queries behind CanOutputToPosition and
 * CanInputFromPosition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class InputOutputSlot
    {
        [Serializable]
        public class State
        {
            public bool isOutput;
            public uint objId;
            public GridPosition position;
            /// <summary>
            /// −1 means the slot accepts any item type.
            /// </summary>
            public int itemTypeId = -1;
            public int minItems = -1;
        }

        protected MapObject _mapObject;
        protected State state;
        protected MapInstance map;

        public bool IsOutput => state.isOutput;
        /// <summary>
        /// Resolved from objId on first access and cached after that, so the object must exist in
        /// the map by then.
        /// </summary>
        public MapObject MapObject => _mapObject ?? (_mapObject = map.ObjectsManager.GetObjectById(state.objId));

        public GridPosition position => state.position;
        public ItemType ItemType { get; protected set; }
        public int MinItems => state.minItems;

        public InputOutputSlot(State state, MapInstance map)
        {
            this.state = state;
            this.map = map;
            // A negative id gives a null ItemType, which the queries treat as matching any item.
            this.ItemType = state.itemTypeId >= 0 ? TypesManager.Instance.GetById<ItemType>(state.itemTypeId) : null;
        }

        public State GetState()
        {
            return state;
        }
    }

    public class InputOutputSlotsManager
    {
        [Serializable]
        public class State
        {
            /// <summary>
            /// State declares no equality override, so entries are matched by reference.
            /// </summary>
            public HashSet<InputOutputSlot.State> slots = new HashSet<InputOutputSlot.State>();
        }

        public class ObjSlots
        {

            /// <summary>
            /// Keyed by slot position; one position can hold several slots.
            /// </summary>
            private Dictionary<GridPosition, HashSet<InputOutputSlot>> inputs =
                new Dictionary<GridPosition, HashSet<InputOutputSlot>>();

            private Dictionary<GridPosition, HashSet<InputOutputSlot>> outputs =
                new Dictionary<GridPosition, HashSet<InputOutputSlot>>();

            public void Add(InputOutputSlot slot)
            {
                var dict = slot.IsOutput ? outputs : inputs;
                dict.GetOrAddNew(slot.position).Add(slot);
            }

            /// <summary>
            /// Returns true when the object has no slots left, which tells the manager to drop this
            /// ObjSlots entry.
            /// </summary>
            public bool Remove(InputOutputSlot slot)
            {
                var dict = slot.IsOutput ? outputs : inputs;
                dict.RemoveAndDeleteIfLast(slot.position, slot);
                return (inputs.Count == 0 && outputs.Count == 0);
            }

            /// <summary>
            /// A null item type on either side acts as a wildcard. With no inputs at pos, the ?.
            /// chain yields null, and null == false is false.
            /// </summary>
            public bool HasInput(GridPosition pos, ItemType itemType)
            {
                return inputs.GetOrDefault(pos)
                    ?.Where(x => itemType == null || x.ItemType == null || x.ItemType == itemType)
                    .IsEmpty() == false;
            }

            /// <summary>
            /// Returns the MinItems of the first matching output, or −1 when none match. A null
            /// itemType matches only slots that have no type of their own.
            /// </summary>
            public int GetOutputMin(GridPosition pos, ItemType itemType)
            {
                var slot = outputs.GetOrDefault(pos)?.Where(x => x.ItemType == null || x.ItemType == itemType)
                    .FirstOrDefault();
                if (slot != null)
                    return slot.MinItems;
                return -1;
            }

            /// <summary>
            /// Returns a new set on each call, so the result does not change when slots are added
            /// or removed later.
            /// </summary>
            public IEnumerable<InputOutputSlot> Slots
            {
                get
                {
                    var hashSet = new HashSet<InputOutputSlot>();
                    foreach (var set in inputs.Values.Concat(outputs.Values))
                    {
                        foreach (var slot in set)
                        {
                            hashSet.Add(slot);
                        }
                    }

                    return hashSet;
                }
            }

            public List<InputOutputSlot> GetSlotsForPosition(GridPosition pos)
            {
                var retVal = new List<InputOutputSlot>();
                if (inputs.ContainsKey(pos))
                    retVal.AddRange(inputs[pos]);
                if (outputs.ContainsKey(pos))
                    retVal.AddRange(outputs[pos]);

                return retVal;
            }
        }

        public event Action<InputOutputSlot> onSlotCached;
        public event Action<InputOutputSlot> onSlotRemoved;

        protected State state;
        protected MapInstance map;

        protected Dictionary<MapObject, ObjSlots> slotsPerObj = new Dictionary<MapObject, ObjSlots>();

        /// <summary>
        /// Flattens every object's Slots into one sequence.
        /// </summary>
        public IEnumerable<InputOutputSlot> AllSlots => slotsPerObj.Values.Select(x => x.Slots).CombineSublists();

        public InputOutputSlotsManager(State state, MapInstance map)
        {
            this.state = state;
            this.map = map;

            map.ObjectsManager.onObjectRemoved += RemoveObject;
        }

        /// <summary>
        /// Clears the cache and rebuilds it from the saved states, raising onSlotCached for each
        /// one.
        /// </summary>
        public void CacheStateSlots()
        {
            slotsPerObj.Clear();
            foreach (var slotState in state.slots)
            {
                CacheSlot(slotState);
            }
        }

        /// <summary>
        /// Overwrites objId with the object's id. Any slot already at that position on this object,
        /// input or output, is removed first, so the position ends up with only the new slot.
        /// GetSlotsForPosition returns a new list, so RemoveSlot can run during the loop.
        /// </summary>
        public void AddSlot(MapObject obj, InputOutputSlot.State slotState)
        {
            slotState.objId = obj.EntityId;
            if (slotsPerObj.ContainsKey(obj))
            {
                foreach (var overlappingSlot in slotsPerObj[obj].GetSlotsForPosition(slotState.position))
                {
                    RemoveSlot(overlappingSlot);
                }
            }

            state.slots.Add(slotState);
            CacheSlot(slotState);
        }

        /// <summary>
        /// With the default minRequired of 0, CanOutputToPosition allows output without checking
        /// stock.
        /// </summary>
        public void AddSlot(MapObject obj, GridPosition pos, ItemType itemType = null, bool isOutput = false, int minRequired = 0)
        {
            if (slotsPerObj.ContainsKey(obj))
            {
                foreach (var overlappingSlot in slotsPerObj[obj].GetSlotsForPosition(pos))
                {
                    RemoveSlot(overlappingSlot);
                }
            }

            var slotState = new InputOutputSlot.State()
            {
                isOutput = isOutput,
                objId = obj.EntityId,
                position = pos,
                itemTypeId = itemType?.Id ?? -1,
                minItems = minRequired,
            };
            state.slots.Add(slotState);
            CacheSlot(slotState);
        }

        /// <summary>
        /// Looks at the four neighbours of pos. For each one it takes the first object with an
        /// input or output inventory component that does not cover pos, and keeps that object's
        /// slots lying exactly on pos.
        /// </summary>
        public HashSet<InputOutputSlot> GetSlotsAtGrid(GridPosition pos)
        {
            var retVal = new HashSet<InputOutputSlot>();
            for (int i = 0; i < 4; i++)
            {
                var inputObj = GetInputOutputObj<IInputInventory>(pos, i);
                if (inputObj != null)
                {
                    foreach (var slot in GetObjSlots(inputObj))
                    {
                        if (slot.position == pos)
                            retVal.Add(slot);
                    }
                }

                var outputObj = GetInputOutputObj<IOutputInventory>(pos, i);
                if (outputObj != null)
                {
                    foreach (var slot in GetObjSlots(outputObj))
                    {
                        if (slot.position == pos)
                            retVal.Add(slot);
                    }
                }
            }

            return retVal;
        }

        public void RemoveSlotsAtGrid(GridPosition pos)
        {
            var slots = GetSlotsAtGrid(pos);
            foreach (var slot in slots)
            {
                RemoveSlot(slot);
            }
        }

        protected MapObject GetInputOutputObj<T>(GridPosition pos, int rotation) where T : IMapObjectComponent
        {
            // The direction for rotation i is added to pos to give the neighbouring tile. Objects
            // that cover pos are rejected, because slots sit outside their owner.
            var dirTile = MapUtils.RotationToDirection(rotation) + pos;
            var obj = map.ObjectsManager.GetObjectsInTile(dirTile)
                .FirstOrDefault(x => !x.GetComponentsOfType<T>().IsEmpty());
            if (obj == null || obj.Positions.Contains(pos))
                return null;

            return obj;
        }

        /// <summary>
        /// The slot must be cached, since the owner's ObjSlots is used without a null check. An
        /// owner left with no slots is dropped from the cache.
        /// </summary>
        public void RemoveSlot(InputOutputSlot slot)
        {
            if (slotsPerObj.GetOrDefault(slot.MapObject).Remove(slot))
            {
                slotsPerObj.Remove(slot.MapObject);
            }

            state.slots.Remove(slot.GetState());
            onSlotRemoved?.Invoke(slot);
        }

        /// <summary>
        /// The slot list is copied before the cache entry is removed. The saved states are filtered
        /// by objId, and onSlotRemoved fires once for each cached slot.
        /// </summary>
        public void RemoveObject(MapObject obj)
        {
            var slots = slotsPerObj.GetOrDefault(obj)?.Slots?.ToList() ?? new List<InputOutputSlot>();
            slotsPerObj.Remove(obj);
            state.slots.RemoveWhere(x => x.objId == obj.EntityId);
            foreach (var slot in slots)
            {
                onSlotRemoved?.Invoke(slot);
            }
        }

        /// <summary>
        /// A min below 0 means no matching output slot, so the result is false. A min of 0 allows
        /// output. Otherwise an object without a storage component is allowed, and one with storage
        /// needs strictly more than min: with min 5, a stock of 6 passes and 5 does not.
        /// </summary>
        public bool CanOutputToPosition(MapObject obj, GridPosition dest, ItemType itemType)
        {
            var min = slotsPerObj.GetOrDefault(obj)?.GetOutputMin(dest, itemType) ?? -1;
            if (min < 0)
                return false;

            if (min == 0)
                return true;

            var storageComponent = obj.GetComponentOfType<IStorageComponent>();
            if (storageComponent == null)
                return true;

            return storageComponent.TotalInventory.GetItemCount(itemType) > min;
        }

        /// <summary>
        /// True if any item type in inv may be output. An empty inventory gives false.
        /// </summary>
        public bool CanOutputToPosition(MapObject obj, GridPosition dest, IReadOnlyInventory inv)
        {
            foreach (var item in inv.Items)
            {
                if (CanOutputToPosition(obj, dest, item.ItemType))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks for any input slot at src, whatever its item type.
        /// </summary>
        public bool CanInputFromPosition(MapObject obj, GridPosition src)
        {
            return slotsPerObj.GetOrDefault(obj)?.HasInput(src, null) ?? false;
        }

        public IEnumerable<InputOutputSlot> GetObjSlots(MapObject obj)
        {
            return slotsPerObj.GetOrDefault(obj)?.Slots ?? new InputOutputSlot[0];
        }

        /// <summary>
        /// Creating the slot and reading MapObject resolves the owner from objId, which is needed
        /// to key the cache.
        /// </summary>
        protected InputOutputSlot CacheSlot(InputOutputSlot.State slotState)
        {
            var slot = new InputOutputSlot(slotState, map);
            slotsPerObj.GetOrAddNew(slot.MapObject).Add(slot);
            onSlotCached?.Invoke(slot);
            return slot;
        }
    }
}
