/*
 * Applies and removes ModifierSets against the game systems. Stat changes go to a
 * StatModifiersManager, capacity goes to the global storage system, unlocks go to an
 * UnlocksManager, and passive income goes straight to the passive income system. SetModifiers and
 * RemoveModifiers only accumulate upgrade points, free constructions and building limits as
 * balances. DoUpgradePointsAdding, DoFreeConstructions and DoMaxAmountBuildings later apply each
 * net balance and record it in State. The constructor starts every balance at minus the amount
 * already recorded, so re-applying the same modifiers nets to zero. Capacity changes made before
 * global storage exists are queued until Simulate flushes them.
 */
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;
using System.Linq;

namespace RalsaNo
{
    public class ModifiersManager
    {
        [System.Serializable]
        public class State
        {
            /// <summary>
            /// Totals already applied to the game; the construction maps are keyed by construction
            /// type id. The constructor subtracts these totals from the new balances.
            /// </summary>
            public int extraUpgradePoints;
            public Dictionary<int, int> addedFreeConstructions = new Dictionary<int, int>();
            public Dictionary<int, int> addedMaxAmountBuildings = new Dictionary<int, int>();
        }

        protected State state;
        protected StatModifiersManager statsManager;
        protected UnlocksManager unlocksManager;

        protected Dictionary<MapEntity, Inventory> globalCapacityPerEntity;
        protected Dictionary<ConstructionType, int> freeConstructionsBalance;
        protected Dictionary<ConstructionType, int> maxAmountBuildingsBalance;

        public static ModifiersManager Instance { get; protected set; }
        public int UpgradePointsToAdd { get; protected set; }

        // since global storage may not exist yet (because it's created by skills, which are initialized after modifiers)
        protected List<Inventory> globalCapacityAddPending = new List<Inventory>();
        protected List<Inventory> globalCapacityRemovePending = new List<Inventory>();

        public ModifiersManager(State state)
        {
            this.state = state;
            // A state without this map gets an empty one, so the conversion below has something to
            // enumerate.
            if (state.addedMaxAmountBuildings == null)
                state.addedMaxAmountBuildings = new Dictionary<int, int>();
            statsManager = new StatModifiersManager();
            unlocksManager = new UnlocksManager();
            globalCapacityPerEntity = new Dictionary<MapEntity, Inventory>();
            // The most recently constructed manager becomes Instance.
            Instance = this;
            // Example: 2 points were added before, and the re-applied modifiers add 3.
            // UpgradePointsToAdd then becomes 1, and only one point is given.
            UpgradePointsToAdd = -state.extraUpgradePoints;
            // Ids are resolved back to types through TypesManager, so TypesManager.Instance must
            // exist before this constructor runs.
            freeConstructionsBalance = state.addedFreeConstructions.ToDictionary(x => TypesManager.Instance.GetById<ConstructionType>(x.Key), x => -x.Value);
            maxAmountBuildingsBalance = state.addedMaxAmountBuildings.ToDictionary(x => TypesManager.Instance.GetById<ConstructionType>(x.Key), x => -x.Value);
        }

        public void DoUpgradePointsAdding(SkillsManager skillsManager)
        {
            // Points are given or taken one call at a time. The applied amount is then added to
            // the saved total and the balance is reset, so another call does nothing until
            // modifiers change.
            if (UpgradePointsToAdd != 0)
            {
                UnityEngine.Debug.LogFormat("Adding upgrade points from modifiers: " + UpgradePointsToAdd);
                if (UpgradePointsToAdd > 0)
                {
                    for (int i = 0; i < UpgradePointsToAdd; i++)
                        skillsManager.GiveUpgradePoint(false);
                }
                else
                {
                    for (int i = 0; i > UpgradePointsToAdd; i--)
                        skillsManager.RemoveUpgradePoint();
                }
                state.extraUpgradePoints += UpgradePointsToAdd;
                UpgradePointsToAdd = 0;
            }
        }

        public void DoFreeConstructions(GlobalStorageSystem globalStorage)
        {
            // Iterates over a copy, because entries are removed from the dictionary inside the
            // loop.
            foreach (var entry in freeConstructionsBalance.ToArray())
            {
                // Only non-negative balances are applied. A negative balance takes nothing back;
                // it stays pending until later additions raise it.
                if (entry.Value >= 0)
                {
                    globalStorage.AddFreeBuilding(entry.Key, entry.Value);
                    freeConstructionsBalance.Remove(entry.Key);
                    // The recorded total grows by the applied amount, keyed by type id.
                    state.addedFreeConstructions[entry.Key.Id] = state.addedFreeConstructions.GetOrDefault(entry.Key.Id) + entry.Value;
                    GameUtils.ActivateTutorial(entry.Key.MissionsOnUnlock);
                }
            }
        }

        public void DoMaxAmountBuildings(GlobalStorageSystem globalStorage)
        {
            // Unlike free constructions, every balance is applied here, negative ones included,
            // and then the whole map is cleared.
            foreach (var entry in maxAmountBuildingsBalance)
            {
                globalStorage.UpdateMaxBuildingModifiers(entry.Key, entry.Value);
                state.addedMaxAmountBuildings[entry.Key.Id] = state.addedMaxAmountBuildings.GetOrDefault(entry.Key.Id) + entry.Value;
            }
            maxAmountBuildingsBalance.Clear();
        }

        public void SetModifiers(MapEntity entity, ModifierSet modifiers, bool handleGlobal = true, bool handleNonGlobal = true)
        {
            // A null set is ignored, which covers the null that CreateFromParentConfig returns.
            if (modifiers == null)
                return;

            if (modifiers.StatModifiers != null)
            {
                // Both flags are passed on to the stats manager. Everything below runs only when
                // handleGlobal is true.
                statsManager.SetModifiers(entity, modifiers.StatModifiers, handleGlobal, handleNonGlobal);
            }

            if (handleGlobal)
            {
                if (modifiers.GlobalCapacityChange != null)
                {
                    // If global storage does not exist yet, the change is queued for Simulate.
                    if (SystemsManager.Instance.globalStorageSystem != null)
                        SystemsManager.Instance.globalStorageSystem.AddGlobalCapacity(modifiers.GlobalCapacityChange);
                    else
                        globalCapacityAddPending.Add(modifiers.GlobalCapacityChange);

                    // A non-null entity also gets a record of the capacity it contributed,
                    // readable through GetGlobalCapacityForEntity.
                    if (entity != null)
                        globalCapacityPerEntity.GetOrAddNew(entity).AddInventory(modifiers.GlobalCapacityChange);
                }

                if (modifiers.Unlocks != null)
                {
                    unlocksManager.AddUnlock(modifiers.Unlocks);
                }

                // Points, free constructions and building limits are only added to balances here;
                // the Do methods apply them later.
                UpgradePointsToAdd += modifiers.AddedSkillPoints;
                if (modifiers.FreeConstructions != null)
                {
                    foreach (var entry in modifiers.FreeConstructions)
                    {
                        freeConstructionsBalance[entry.Key] = freeConstructionsBalance.GetOrDefault(entry.Key, 0) + entry.Value;
                    }
                }

                if (modifiers.MaxAmountBuildings != null)
                {
                    foreach (var entry in modifiers.MaxAmountBuildings)
                    {
                        maxAmountBuildingsBalance[entry.Key] = maxAmountBuildingsBalance.GetOrDefault(entry.Key, 0) + entry.Value;
                    }
                }

                if (modifiers.PassiveIncome != null)
                {
                    foreach (var item in modifiers.PassiveIncome.values)
                    {
                        // Passive income takes effect immediately and has no balance.
                        SystemsManager.Instance.PassiveIncomeSystem.AddPassiveIncome(item.Key, item.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors SetModifiers: each balance drops by the same amounts, and passive income is
        /// added with the opposite sign.
        /// </summary>
        public void RemoveModifiers(MapEntity entity, ModifierSet modifiers, bool handleGlobal = true, bool handleNonGlobal = true)
        {
            if (modifiers == null)
                return;

            if (modifiers.StatModifiers != null)
            {
                statsManager.RemoveModifiers(entity, modifiers.StatModifiers, handleGlobal, handleNonGlobal);
            }

            if (handleGlobal)
            {
                if (modifiers.GlobalCapacityChange != null)
                {
                    if (SystemsManager.Instance.globalStorageSystem != null)
                        SystemsManager.Instance.globalStorageSystem.RemoveGlobalCapacity(modifiers.GlobalCapacityChange);
                    else
                        globalCapacityRemovePending.Add(modifiers.GlobalCapacityChange);

                    if (entity != null)
                    {
                        var inv = globalCapacityPerEntity.GetOrDefault(entity);
                        inv?.RemoveInventory(modifiers.GlobalCapacityChange);
                        // An entity's record is dropped once its capacity is emptied, so the map
                        // holds only entities that still have capacity.
                        if (inv != null && inv.IsEmpty)
                            globalCapacityPerEntity.Remove(entity);
                    }
                }

                if (modifiers.Unlocks != null)
                {
                    unlocksManager.RemoveUnlock(modifiers.Unlocks);
                }

                UpgradePointsToAdd -= modifiers.AddedSkillPoints;
                if (modifiers.FreeConstructions != null)
                {
                    foreach (var entry in modifiers.FreeConstructions)
                    {
                        freeConstructionsBalance[entry.Key] = freeConstructionsBalance.GetOrDefault(entry.Key, 0) - entry.Value;
                    }
                }

                if (modifiers.MaxAmountBuildings != null)
                {
                    foreach (var entry in modifiers.MaxAmountBuildings)
                    {
                        maxAmountBuildingsBalance[entry.Key] = maxAmountBuildingsBalance.GetOrDefault(entry.Key, 0) - entry.Value;
                    }
                }

                if (modifiers.PassiveIncome != null)
                {
                    foreach (var item in modifiers.PassiveIncome.values)
                    {
                        SystemsManager.Instance.PassiveIncomeSystem.AddPassiveIncome(item.Key, -item.Value);
                    }
                }
            }
        }

        public void ReplaceEntity(MapEntity src, MapEntity dst)
        {
            // Only the stats manager is told that the entity was replaced.
            statsManager.ReplaceEntity(src, dst);
        }

        public Inventory GetGlobalCapacityForEntity(MapEntity entity)
        {
            return globalCapacityPerEntity.GetOrDefault(entity);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Queues are flushed only once global storage exists, and additions are applied before
            // removals.
            if (SystemsManager.Instance.globalStorageSystem != null)
            {
                if (globalCapacityAddPending.Count > 0)
                {
                    foreach (var entry in globalCapacityAddPending)
                    {
                        SystemsManager.Instance.globalStorageSystem.AddGlobalCapacity(entry);
                    }
                    globalCapacityAddPending.Clear();
                }
                if (globalCapacityRemovePending.Count > 0)
                {
                    foreach (var entry in globalCapacityRemovePending)
                    {
                        SystemsManager.Instance.globalStorageSystem.RemoveGlobalCapacity(entry);
                    }
                    globalCapacityRemovePending.Clear();
                }
            }
        }
    }
}
