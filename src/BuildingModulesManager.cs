/*
 * Stores, per object id, the item ids of installed modules in a serializable State, and turns each
 * module into modifiers on ModifiersManager, split into global and non-global groups. Global
 * modifiers are applied only while the object is enabled in the disable system; disabledObjects
 * marks objects whose globals are currently withheld. ObjectsCached must run once the map's
 * objects exist: it applies stored modules and then subscribes to object add, remove, enable and
 * disable events. Choosing a module goes from LaunchModuleSelect to ModuleSelected, which swaps a
 * slot, gives back the old item and charges the new one.
 */
namespace RalsaNo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Infrastructure;

    /*
        A lot of objects in the game have configurable "modules". These are timeless upgrades
        The mechanics are similar for all of them:
            - List of modules is stored per object
            - List of modules affects the object's characteristics
            - Same effects are used for cacheing and recalcuating the modules when the object loads

        This class is responsible for managing all of the modules for a given world (aka map)
        It also holds the modules state
    */
    public class BuildingModulesManager
    {
        /// <summary>
        /// Object entity id to the item type ids of its installed modules, in slot order; the list
        /// may hold the same id more than once.
        /// </summary>
        [Serializable]
        public class State
        {
            // Maps object int id to a list of module types types
            // Modules have additive effect for vast majority objects, although some used modules are unique
            public Dictionary<uint, List<int>> buildingModules;

            public State()
            {
                buildingModules = new Dictionary<uint, List<int>>();
            }
        }

        protected State state;
        protected MapInstance map;

        protected DisabledObjectsSystem disabledSystem;
        /// <summary>
        /// Objects whose global modifiers are currently withheld while their non-global ones stay
        /// applied; the enable and disable handlers read it to decide whether globals still need
        /// adding or removing.
        /// </summary>
        protected HashSet<MapObject> disabledObjects = new HashSet<MapObject>();

        public BuildingModulesManager(MapInstance map, State state)
        {
            this.state = state;
            this.map = map;
            this.disabledSystem = map.DisableSystem;
        }

        /// <summary>
        /// Applies each stored entry's modules, with globals only for enabled objects, and marks
        /// disabled ones; only after that loop are the event handlers subscribed.
        /// </summary>
        public void ObjectsCached()
        {
            foreach (var pair in state.buildingModules)
            {
                var obj = map.ObjectsManager.GetObjectById(pair.Key);
                if (obj == null)
                {
                    // The entry stays in state; only its modifiers are skipped.
                    Utils.LogException("Couldn't find object with Id " + pair.Key + " that had an entry in upgrades manager");
                    continue;
                }
                var isEnabled = disabledSystem.IsObjectEnabled(obj);
                HandleObjCacheAndDisableStatus(obj, true, isEnabled, true, !isEnabled);
            }
            Register();
        }

        public bool IsModuleOwned(ItemComponentBuildingModule module, MapObject obj)
        {
            return state.buildingModules.GetOrDefault(obj.EntityId)?.Contains(module.ItemType.Id) ?? false;
        }

        public void AddModule(ItemComponentBuildingModule module, MapObject obj)
        {
            var enabled = disabledSystem.IsObjectEnabled(obj);
            if (!state.buildingModules.ContainsKey(obj.EntityId))
            {
                state.buildingModules[obj.EntityId] = new List<int>();
                // It's our first module; We add it to the disabled objects even if we cache the object
                // The reason is that we want to make sure we enable objects' slots
                if (!enabled)
                    disabledObjects.Add(obj);
            }
            // Duplicates are not refused here; the IsSingle rule is applied only by the filter in
            // LaunchModuleSelect. Non-global modifiers always apply below, global ones only if the
            // object is enabled.
            state.buildingModules[obj.EntityId].Add(module.ItemType.Id);

            CacheModule(module, obj, enabled, true);

            AudioManager.PlayClipAtCamera("building_upgrade");
            PubsubManager.Instance.DispatchBuildingModuleChanged(obj, module);
        }

        /// <summary>
        /// Requires an existing entry for the object, as the indexer is used directly; List.Remove
        /// drops the first matching id. Global modifiers are removed only when the object is not
        /// marked, matching how they were applied.
        /// </summary>
        public void RemoveModule(ItemComponentBuildingModule module, MapObject obj)
        {
            state.buildingModules[obj.EntityId].Remove(module.ItemType.Id);

            UncacheModule(module, obj, !IsObjMarkedDisabled(obj), true);
            if (state.buildingModules[obj.EntityId].Count == 0)
            {
                state.buildingModules.Remove(obj.EntityId);
                disabledObjects.Remove(obj);
            }
            PubsubManager.Instance.DispatchBuildingModuleChanged(obj, module);
        }

        /// <summary>
        /// Unknown ids, or items without a module component, yield null elements; an object with no
        /// entry yields an empty sequence.
        /// </summary>
        public IEnumerable<ItemComponentBuildingModule> GetOwnedModules(MapObject obj)
        {
            return state.buildingModules.GetOrDefault(obj.EntityId)?.
                Select(x => TypesManager.GetByIdWithNull<ItemType>(x)?.BuildingModule) ?? new ItemComponentBuildingModule[0];
        }

        public void LaunchModuleSelect(MapObject obj, int slotIndex, bool allowRemove)
        {
            var modulesComp = obj.Type.TypeComponents.GetComponentOfType<MapObjTypeComponentHasModules>();
            var existing = state.buildingModules.GetOrDefault(obj.EntityId)?.ToHashSet();
            GameUtils.LaunchItemSelect(
                item =>
                {
                    if (item.BuildingModule == null)
                        return false;
                    if (item.BuildingModule.IsSingle && existing != null && existing.Contains(item.Id))
                        return false;
                    // An item fits if its equip slot names this object type directly, as
                    // "objtype-" plus the type key, or is one of the slot types listed by the
                    // type's modules component.
                    return item.EquipSlot == "objtype-" + obj.Type.Key || modulesComp.SlotTypes.Contains(item.EquipSlot);
                },
                x => ModuleSelected(obj, x?.ItemType, slotIndex),
                allowRemove);
        }

        public void RemoveNotInCity(HashSet<MapObject> cityObjects)
        {
            if (state.buildingModules == null)
                return;
            // ToArray copies the pairs because ModuleSelected changes the dictionary. Slots are
            // cleared from the last index down, so [A,B] clears slot 1 and then slot 0. Objects
            // not found by id are left untouched.
            foreach (var info in state.buildingModules.ToArray())
            {
                var obj = map.ObjectsManager.GetObjectById(info.Key);
                if (obj != null)
                {
                    if (cityObjects.Contains(obj))
                        continue;
                    for (var i = info.Value.Count - 1; i >= 0; i--)
                        ModuleSelected(obj, null, i);
                }
            }
        }

        /// <summary>
        /// An existing module at slotIndex is removed and its item given back; a null item stops
        /// there, otherwise the item is charged and appended. So [A,B] with C chosen for slot 0
        /// becomes [B,C], not [C,B]. An index past the end only adds.
        /// </summary>
        protected void ModuleSelected(MapObject obj, ItemType item, int slotIndex)
        {
            void RefreshPanel()
            {
                if (SystemsManager.Instance.PanelManager.SelectedObjectPanel.IsOpen)
                    SystemsManager.Instance.PanelManager.SelectedObjectPanel.Refresh();
            }

            var modules = state.buildingModules.GetOrDefault(obj.EntityId, new List<int>());
            if (slotIndex < modules.Count)
            {
                var oldItem = TypesManager.GetByIdWithNull<ItemType>(modules[slotIndex]);
                var oldModule = oldItem.BuildingModule;
                if (oldModule == null)
                    Utils.LogException("Removed Item doesn't have a module component: " + oldItem.Key);
                else
                {
                    RemoveModule(oldModule, obj);
                    GameUtils.GivePlayerItems(oldItem, 1);
                }
            }
            if (item == null)
            {
                RefreshPanel();
                return;
            }
            if (!GameUtils.RemovePlayerCosts(item, 1))
            {
                Utils.LogException("Selected item: " + item.Key + " but player doesn't have it.");
                return;
            }
            var module = item.BuildingModule;
            if (module == null)
            {
                Utils.LogException("Item doesn't have a module component: " + item.Key);
                return;
            }
            AddModule(module, obj);
            RefreshPanel();
        }

        protected void Register()
        {
            map.ObjectsManager.onObjectRemoved += OnObjectRemoved;
            map.ObjectsManager.onObjectAdded += OnObjectAdded;
            map.DisableSystem.onObjectEnabled += OnObjectEnabled;
            map.DisableSystem.onObjectDisabled += OnObjectDisabled;
        }

        /// <summary>
        /// Modifier keys get the object's entity id as a prefix, and UncacheModule builds them with
        /// the same prefix, so removal targets the modifiers that were set.
        /// </summary>
        protected void CacheModule(ItemComponentBuildingModule module, MapObject obj, bool handleGlobal, bool handleNonGlobal)
        {
            if (module.Modifiers != null)
                ModifiersManager.Instance.SetModifiers(obj, module.GetModifiersWithAddedPrefix(obj.EntityId.ToString()), handleGlobal, handleNonGlobal);
        }

        protected void UncacheModule(ItemComponentBuildingModule module, MapObject obj, bool handleGlobal, bool handleNonGlobal)
        {
            if (module.Modifiers != null)
                ModifiersManager.Instance.RemoveModifiers(obj, module.GetModifiersWithAddedPrefix(obj.EntityId.ToString()), handleGlobal, handleNonGlobal);
        }

        /// <summary>
        /// Removes the object's modifiers, with globals only if not already withheld, and clears
        /// its mark. Outside a move it gives each module item back and deletes the entry; while
        /// ObjectsManager.IsMoving is set, the entry is kept.
        /// </summary>
        protected void OnObjectRemoved(MapObject obj)
        {
            HandleObjCacheAndDisableStatus(obj, false, !IsObjMarkedDisabled(obj), true, false);

            // If we're moving we don't give resources back
            if (map.ObjectsManager.IsMoving)
                return;
            foreach (var item in state.buildingModules.GetOrDefault(obj.EntityId, new List<int>()).Select(x => TypesManager.GetByIdWithNull<ItemType>(x)))
            {
                if (item != null)
                    GameUtils.GivePlayerItems(item, 1);
            }
            state.buildingModules.Remove(obj.EntityId);
        }

        /// <summary>
        /// Objects with a stored entry get their modules applied again, with globals withheld and
        /// the object marked if it is disabled.
        /// </summary>
        protected void OnObjectAdded(MapObject obj)
        {
            if (!DoesObjHaveModules(obj))
                return;
            var enabled = disabledSystem.IsObjectEnabled(obj);
            HandleObjCacheAndDisableStatus(obj, true, enabled, true, !enabled);
        }

        /// <summary>
        /// Applies only the global modifiers, and only if they were withheld, then clears the mark.
        /// </summary>
        protected void OnObjectEnabled(MapObject obj)
        {
            HandleObjCacheAndDisableStatus(obj, true, IsObjMarkedDisabled(obj), false, false);
        }

        /// <summary>
        /// Removes only the global modifiers unless they are already withheld, then marks the
        /// object; this runs for any disabled object, including ones without modules.
        /// </summary>
        protected void OnObjectDisabled(MapObject obj)
        {
            HandleObjCacheAndDisableStatus(obj, false, !IsObjMarkedDisabled(obj), false, true);
        }

        protected bool DoesObjHaveModules(MapObject obj)
        {
            return state.buildingModules.ContainsKey(obj.EntityId);
        }
        
        protected bool IsObjMarkedDisabled(MapObject obj)
        {
            return disabledObjects.Contains(obj);
        }

        /// <summary>
        /// isCache picks apply or remove for every module of the object, and handleGlobal and
        /// handleNonGlobal choose which modifier groups are touched. The last flag sets or clears
        /// the mark whether or not the object has modules.
        /// </summary>
        protected void HandleObjCacheAndDisableStatus(MapObject obj, bool isCache, bool handleGlobal, bool handleNonGlobal, bool shouldBeInDisabledList)
        {
            if (DoesObjHaveModules(obj))
            {
                var modules = state.buildingModules[obj.EntityId].Select(x => TypesManager.GetByIdWithNull<ItemType>(x).BuildingModule);
                foreach (var module in modules)
                {
                    if (isCache)
                        CacheModule(module, obj, handleGlobal, handleNonGlobal);
                    else
                        UncacheModule(module, obj, handleGlobal, handleNonGlobal);
                }
            }
            if (shouldBeInDisabledList)
                disabledObjects.Add(obj);
            else
                disabledObjects.Remove(obj);
        }
    }
}
