/*
 * Tracks every map object and unit that has an upkeep component. On each simulation step it
 * charges their consumed costs and checks their assigned costs against a per-step copy of the
 * global inventory. Assigned costs are cached per entity and rebuilt after modifier, production or
 * assignment events mark the entity dirty. For production-based upkeeps, the cache also includes
 * each production's assigned costs, scaled by the player's chosen reduction. If those costs are
 * only partly met, the met fraction becomes a production speed modifier instead of disabling the
 * object. Results drive disable states and missing-item warnings, and balance totals are rebuilt
 * at most once between Simulate calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class UpkeepSystem : BalanceAffector
    {
        /// <summary>
        /// Keyed by the owning MapObject, so registering a second upkeep component for the same
        /// object replaces the first entry.
        /// </summary>
        protected Dictionary<MapObject, MapObjectComponentUpkeep> allUpkeeps = new Dictionary<MapObject, MapObjectComponentUpkeep>();
        /// <summary>
        /// Upkeeps whose last check failed; the ignore-upkeep debug path uses this set to restore
        /// them as met.
        /// </summary>
        protected HashSet<MapObjectComponentUpkeep> unmetUpkeeps = new HashSet<MapObjectComponentUpkeep>();
        /// <summary>
        /// Objects disabled by this system because their upkeep was not met, kept apart from player
        /// deactivation in manualDisabledComponents.
        /// </summary>
        protected DisablingComponentHolder disabledComponents = new DisablingComponentHolder();
        protected DisablingComponentHolder manualDisabledComponents = new DisablingComponentHolder();
        protected DisabledObjectsSystem disableSystem;
        private StatModifierType assignedModifier;
        protected Inventory assignedInventory;
        /// <summary>
        /// NaN makes the holder read its delay from config; the manual-disable holder below passes
        /// 0 so its warning appears at once.
        /// </summary>
        protected WarningComponentHolder<ItemType> warningComponents = new WarningComponentHolder<ItemType>(float.NaN);
        protected WarningComponentHolder<MapObjectComponentUpkeep> manualDisableWarnings = new WarningComponentHolder<MapObjectComponentUpkeep>(0f);
        private string missingUpkeepHoverText;

        /// <summary>
        /// Cached assigned costs per entity; an entry is dropped and rebuilt when the entity
        /// appears in dirtyAssigned.
        /// </summary>
        private Dictionary<MapEntity, Inventory> assignedPerEntity = new Dictionary<MapEntity, Inventory>();
        private HashSet<MapEntity> dirtyAssigned = new HashSet<MapEntity>();
        /// <summary>
        /// Objects whose upkeep production element must be rebuilt before its next use.
        /// </summary>
        private HashSet<MapEntity> productionChanged = new HashSet<MapEntity>();
        /// <summary>
        /// Fraction of assigned costs met this step for production-based upkeeps; cleared at the
        /// start of each Simulate, and a missing key is read as 1.
        /// </summary>
        private Dictionary<MapObject, float> partialAssigned = new Dictionary<MapObject, float>();
        /// <summary>
        /// Objects that ran with partial assignment, so their speed modifiers are refreshed once
        /// they are fully met again.
        /// </summary>
        private HashSet<MapObject> hasPartialAssignedModifiers = new HashSet<MapObject>();
        /// <summary>
        /// Efficiency currently applied as a speed modifier per production, paired with the
        /// modifier set stored in the next dictionary for later removal.
        /// </summary>
        private Dictionary<MapObjectComponentProduction, float> currentPartialAssignedModifiers = new Dictionary<MapObjectComponentProduction, float>();
        private Dictionary<MapObjectComponentProduction, ModifierSet> assignedReductionModifiers = new Dictionary<MapObjectComponentProduction, ModifierSet>();

        /// <summary>
        /// Set by UpdateBalance and reset at the end of Simulate, limiting balance rebuilds to one
        /// per step.
        /// </summary>
        protected bool updatedBalance;

        public UpkeepSystem(MapInstance map)
        {
            disableSystem = map.DisableSystem;

            missingUpkeepHoverText = TextUtils.GetText("hud.warnings.missing-upkeep.hover");
            // The same handlers are registered for buildings and units, so allUpkeeps mixes both.
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentUpkeep>(AddUpkeepComponent, RemoveUpkeepComponent);
            map.UnitsManager.RegisterComponentHandler<MapObjectComponentUpkeep>(AddUpkeepComponent, RemoveUpkeepComponent);
            assignedModifier = TypesManager.GetByKeyWithNull<StatModifierType>("upkeep-assigned");
            StatModifiersManager.Instance.onModifierChanged += ModifierChanged;
            PubsubManager.Instance.onProductionChanged += OnProductionChanged;
            PubsubManager.Instance.onAssignedChanged += OnAssignedChanged;
        }

        public void AddUpkeepComponent(MapObjectComponentUpkeep component)
        {
            allUpkeeps[component.MapObject] = component;
        }

        public void RemoveUpkeepComponent(MapObjectComponentUpkeep component)
        {
            // Clears this system's own disable entry for the object before the component is
            // forgotten, since PerformUpkeep will no longer run to clear it.
            if (!disableSystem.IsObjectEnabled(component.MapObject))
                disabledComponents.RemoveDisabled(component.MapObject);

            allUpkeeps.Remove(component.MapObject);
            // Dropping the dirty flag and cache together keeps stale assigned costs from being
            // reused if the object key is seen again.
            dirtyAssigned.Remove(component.MapObject);
            assignedPerEntity.Remove(component.MapObject);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // While the city is airborne, nothing runs: warning delays do not advance and no costs
            // are charged.
            if (TakeoffManager.IsCityInAir)
                return;

            warningComponents.Simulate(deltaTime, unscaledTime);
            manualDisableWarnings.Simulate(deltaTime, unscaledTime);
            if (DebugSettings.Instance.ignoreUpkeep)
            {
                // Debug path: every unmet upkeep is marked met and the player deactivation state
                // is synced, without charging anything.
                foreach (var upkeep in allUpkeeps.Values)
                {
                    if (unmetUpkeeps.Contains(upkeep))
                        SetUpkeepState(upkeep, true, null);

                    SetPlayerDeactiveState(upkeep, !upkeep.IsPlayerDeactivated);
                }
                return;
            }

            // A fresh copy serves as a shared pool for this step, so each upkeep's assigned costs
            // are subtracted from it rather than from the real global inventory.
            assignedInventory = SystemsManager.Instance.GlobalStorageSystem.GlobalInventory.MakeCopy();

            partialAssigned.Clear();

            // Sort key 0 puts upkeeps not assigned from production first, so their fixed assigned
            // costs claim the pool before production-based ones. The production-based ones can
            // still run with a partial share.
            foreach (var upkeep in allUpkeeps.Values.OrderBy(x => x.IsAssignedFromProduction ? 1 : 0))
                PerformUpkeep(upkeep, assignedInventory, deltaTime, unscaledTime);

            // Lets the next UpdateBalance call rebuild totals from this step's state.
            updatedBalance = false;
        }

        public bool IsManuallyDisabled(MapObject obj)
        {
            return manualDisabledComponents.ContainsKey(obj);
        }

        /// <summary>
        /// Returns cached assigned costs, rebuilding them when the entity is dirty or has no entry.
        /// Example: 4 workers with a modifier multiplier of 1.5 become 6, plus each production's
        /// scaled share.
        /// </summary>
        public Inventory GetAssignedCosts(MapObjectComponentUpkeep upkeep)
        {
            var entity = upkeep.MapEntity;
            if (dirtyAssigned.Contains(entity))
                assignedPerEntity.Remove(entity);

            if (!assignedPerEntity.TryGetValue(entity, out var assigned))
            {
                assigned = assignedPerEntity[entity] = upkeep.AssignedCosts.MakeCopy();

                // Applying modifiers to a base of 1 yields a pure multiplier for the entity's
                // assigned amounts.
                var mult = StatModifiersManager.Instance.ApplyModifiers(1, upkeep.MapEntity, assignedModifier, upkeep.MapEntity.MapEntityType.ModifierSpecifiers);
                assigned.Multiply(mult);

                if (upkeep.IsAssignedFromProduction)
                {
                    var productions = entity.GetComponentsOfType<MapObjectComponentProduction>();
                    foreach (var prod in productions)
                    {
                        // Refreshed before the share is added, so speed modifiers follow the
                        // current efficiency.
                        RefreshAssignedToProductionModifiers(prod);
                        assigned.AddInventory(GetAssignedToProduction(prod, mult));
                    }
                }
            }

            // The dirty flag is cleared only after the rebuild. This lets GetMaxAssignedForProd,
            // which checks the same set, recompute its cached maximum during the loop above.
            dirtyAssigned.Remove(entity);
            return assigned;
        }

        public void ChangeAssignedAmount(MapObjectComponentProduction prod, int delta)
        {
            var maxAssigned = GetMaxAssignedForProd(prod);
            var lastAssigned = GetWantedAssignedForProd(prod);
            // Keeps at least one assigned unit. Example: max 5, wanted 3, delta +4 clamps 7 down
            // to 5. A request that changes nothing, such as −1 at 1, plays an error sound.
            var newAssigned = Mathf.Clamp(lastAssigned + delta, 1, maxAssigned);
            if (newAssigned == lastAssigned)
                GameUtils.ShowErrorMessageWithSound();

            // The reduction from the maximum is stored, not the count, so the same reduction still
            // applies if modifiers later change the maximum.
            prod.AssignedReduction = maxAssigned - newAssigned;

            // Forces the next GetAssignedCosts and GetMaxAssignedForProd calls to recompute for
            // this object.
            dirtyAssigned.Add(prod.MapObject);
        }

        public int GetMaxAssignedForProd(MapObjectComponentProduction prod)
        {
            if (prod.AssignedCosts.IsEmpty)
                return 0;

            // A negative cached value means the maximum was never computed. Example:
            // UnscaledMaxAssign 4 with multiplier 1.25 rounds to 5.
            if (prod._currentMaxAssign < 0 || dirtyAssigned.Contains(prod.MapObject))
            {
                var multiplier = StatModifiersManager.Instance.ApplyModifiers(1, prod.MapObject, assignedModifier, prod.MapObject.MapEntityType.ModifierSpecifiers);
                prod._currentMaxAssign = Mathf.RoundToInt(prod.UnscaledMaxAssign * multiplier);
            }
            return prod._currentMaxAssign;
        }

        public int GetWantedAssignedForProd(MapObjectComponentProduction prod)
        {
            var max = GetMaxAssignedForProd(prod);
            // Example: max 5 and reduction 2 give 3; the clamp keeps the result within 0 to max.
            return Mathf.Clamp(max - prod.AssignedReduction, 0, max);
        }

        public int GetActualAssignedMetForProd(MapObjectComponentProduction prod)
        {
            if (IsManuallyDisabled(prod.MapObject))
                return 0;
            
            // Scales the wanted count by this step's met fraction, with a default of 1. Example:
            // fraction 0.6 of wanted 3 is 1.8, which rounds to 2.
            return Mathf.RoundToInt(partialAssigned.GetOrDefault(prod.MapObject, 1) * GetWantedAssignedForProd(prod));
        }

        public float GetProductionAssignedEfficiency(MapObjectComponentProduction prod)
        {
            var max = GetMaxAssignedForProd(prod);
            if (max == 0)
                return 1;

            // Example: 2 met out of max 5 gives 0.4. A production with no assigned slots reports
            // full efficiency so that no modifier is applied.
            return (float)GetActualAssignedMetForProd(prod) / max;
        }

        public ProductionElement GetUpkeepProductionElement(MapObjectComponentUpkeep upkeep)
        {
            // Rebuilt when the production changed or no element exists yet; SetProductionElement
            // is told which of the two cases it is.
            if (productionChanged.Contains(upkeep.MapObject) || upkeep._ProductionElement == null)
            {
                var costs = CalculateUpkeepCosts(upkeep);
                upkeep.SetProductionElement(costs, productionChanged.Contains(upkeep.MapObject));
                productionChanged.Remove(upkeep.MapObject);
            }

            return upkeep._ProductionElement;
        }

        protected AccurateInventory CalculateUpkeepCosts(MapObjectComponentUpkeep upkeep)
        {
            // Production-based upkeeps add each production's upkeep costs to a MakeCopy of
            // RawCosts rather than to RawCosts itself.
            var costs = upkeep.RawCosts;
            if (upkeep.IsAssignedFromProduction)
            {
                costs = costs.MakeCopy();
                foreach (var prod in upkeep.MapObject.GetComponentsOfType<MapObjectComponentProduction>())
                    costs.Add(prod.GetProductionUpkeepCosts());
            }

            return costs;
        }

        protected override void UpdateBalance()
        {
            if (updatedBalance)
                return;

            updatedBalance = true;
            ClearBalance();

            // With upkeep ignored, the balance stays cleared.
            if (DebugSettings.Instance.ignoreUpkeep)
                return;

            foreach (var upkeep in allUpkeeps.Values)
            {
                // Player-deactivated upkeeps contribute neither costs nor assigned amounts to the
                // balance.
                if (upkeep.IsPlayerDeactivated)
                    continue;

                balanceCosts.Add(GetUpkeepProductionElement(upkeep).CostValues.UnitsPerCycle);
                balanceAssigned.AddInventory(GetAssignedCosts(upkeep));
            }
        }

        /// <summary>
        /// Runs one upkeep for a step. It first syncs player deactivation, then consumes pending
        /// costs from the upkeep's own store, then claims assigned costs from the shared pool. Only
        /// then does it simulate the production element. Returns true when the element was
        /// simulated.
        /// </summary>
        protected bool PerformUpkeep(MapObjectComponentUpkeep upkeep, Inventory assignedInventory, float deltaTime, float unscaledTime)
        {
            var obj = upkeep.MapObject;

            SetPlayerDeactiveState(upkeep, !upkeep.IsPlayerDeactivated);
            if (!disableSystem.IsObjectEnabled(obj))
            {
                var upkeepDisabler = disabledComponents.GetDisablingComponent(obj);
                // Counts disabling components other than this system's own. If any remain, the
                // upkeep is marked met so that it raises no warnings, and nothing is charged.
                var otherDisableReasons = disableSystem.GetDisablingComponents(obj)
                    .Count(x => x != upkeepDisabler);
                if (otherDisableReasons > 0)
                {
                    SetUpkeepState(upkeep, true, null);
                    return false;
                }
            }

            var production = GetUpkeepProductionElement(upkeep);
            if (!production.NeedConsume.IsEmpty)
            {
                // Iterating an array snapshot keeps the loop valid even if CostsConsumed changes
                // NeedConsume.
                foreach (var costs in production.NeedConsume.ToArray())
                {
                    if (upkeep.RemoveCosts(costs.ItemType, costs.Amount))
                        production.CostsConsumed(costs.ItemType, costs.Amount);
                }
            }

            if (!DebugSettings.Instance.ignoreAssignments)
            {
                var assigned = GetAssignedCosts(upkeep);
                if (!assignedInventory.HasInventory(assigned))
                {
                    var missing = assigned.MakeCopy();
                    // What the pool cannot cover: the assigned costs minus what is left in the
                    // pool.
                    missing.RemoveInventory(assignedInventory);

                    if (missing.GetItemCount("worker") > 0)
                        GameUtils.ActivateTutorial("missing-workers");

                    var assignedMetFraction = 0f;
                    if (upkeep.IsAssignedFromProduction)
                    {
                        assignedMetFraction = 1;
                        foreach (var item in missing)
                            assignedMetFraction = Mathf.Min(assignedMetFraction, 1 - (float)item.Amount / assigned.GetItemCount(item.ItemType));

                        hasPartialAssignedModifiers.Add(upkeep.MapObject);
                    }

                    if (upkeep.IsAssignedFromProduction && assignedMetFraction > 0)
                    {
                        // Keeps the lowest fraction recorded for this object in the step.
                        partialAssigned[upkeep.MapObject] = Mathf.Min(partialAssigned.GetOrDefault(upkeep.MapObject, 1), assignedMetFraction);
                        assignedInventory.RemoveInventory(assigned);

                        foreach (var prod in upkeep.MapObject.GetComponentsOfType<MapObjectComponentProduction>())
                            RefreshAssignedToProductionModifiers(prod);

                        if (!production.NeedConsume.IsEmpty)
                        {
                            SetUpkeepState(upkeep, false, production.NeedConsume);
                            return false;
                        }
                        production.Simulate(deltaTime, unscaledTime);
                        // Partially met: the production still runs, but the state is set with
                        // avoidDisabling, so the object stays enabled while missing-item warnings
                        // are shown.
                        SetUpkeepState(upkeep, false, missing, true);
                        return true;
                    }

                    if (upkeep.IsAssignedFromProduction)
                        partialAssigned[upkeep.MapObject] = 0;

                    SetUpkeepState(upkeep, false, missing);
                    return false;
                }
                else
                {
                    // Fully met after an earlier partial step: partialAssigned no longer holds a
                    // fraction, so refreshing restores efficiency to wanted over max.
                    if (hasPartialAssignedModifiers.Contains(upkeep.MapObject))
                    {
                        hasPartialAssignedModifiers.Remove(upkeep.MapObject);
                        foreach (var prod in upkeep.MapObject.GetComponentsOfType<MapObjectComponentProduction>())
                            RefreshAssignedToProductionModifiers(prod);
                    }

                    assignedInventory.RemoveInventory(assigned);
                }
            }

            // Consumed costs still pending after the store was drawn on block the production even
            // when assigned costs were met.
            if (!production.NeedConsume.IsEmpty)
            {
                SetUpkeepState(upkeep, false, production.NeedConsume);
                return false;
            }

            production.Simulate(deltaTime, unscaledTime);
            SetUpkeepState(upkeep, true, null);
            return true;
        }

        /// <summary>
        /// Status true clears this system's disable entry, its warnings and the unmet mark. False
        /// adds warnings for missingCosts and disables the object, unless avoidDisabling asks for
        /// it to be re-enabled instead.
        /// </summary>
        protected void SetUpkeepState(MapObjectComponentUpkeep upkeep, bool status, Inventory missingCosts, bool avoidDisabling = false)
        {
            if (status)
            {
                disabledComponents.RemoveDisabled(upkeep.MapObject);
                warningComponents.RemoveAllWarnings(upkeep.MapObject);
                unmetUpkeeps.Remove(upkeep);
            }
            else
            {
                if (!avoidDisabling)
                    disabledComponents.AddDisabled(upkeep.MapObject);
                else
                    disabledComponents.RemoveDisabled(upkeep.MapObject);

                GameUtils.AddMissingItemsWarnings(missingCosts, warningComponents, upkeep.MapObject, missingUpkeepHoverText);
                if (!unmetUpkeeps.Contains(upkeep))
                    unmetUpkeeps.Add(upkeep);
            }
        }

        /// <summary>
        /// Status true means active. Both branches check the holder first, so repeated calls with
        /// the same status change nothing.
        /// </summary>
        protected void SetPlayerDeactiveState(MapObjectComponentUpkeep comp, bool status)
        {
            var obj = comp.MapObject;

            if (status)
            {
                if (manualDisabledComponents.ContainsKey(obj))
                {
                    manualDisabledComponents.RemoveDisabled(obj);
                    manualDisableWarnings.RemoveWarning(obj, comp);
                }
            }
            else
            {
                if (!manualDisabledComponents.ContainsKey(obj))
                {
                    manualDisabledComponents.AddDisabled(obj);
                    if (!manualDisableWarnings.HasWarning(obj, comp))
                        manualDisableWarnings.AddWarning(obj, comp,
                            new MapObjectWarningData("disabled", "warningicon_disabled",
                                () => TextUtils.GetText("hud.warnings.building-disabled.hover")));
                }
            }
        }

        protected void ModifierChanged(StatModifierType stat, MapEntity entity)
        {
            // A specific entity is marked dirty alone; a null entity marks every upkeep object
            // dirty.
            if (stat == assignedModifier && entity != null)
                dirtyAssigned.Add(entity);
            else if (stat == assignedModifier)
                dirtyAssigned.UnionWith(allUpkeeps.Keys);

            // Only production elements that already exist are told about the change; unbuilt ones
            // pick it up when they are first built.
            if (IsUpkeepModifier(stat))
            {
                if (entity == null)
                {
                    foreach (var upkeep in allUpkeeps.Values)
                        upkeep._ProductionElement?.ModifierChanged(stat);
                }
                else
                    entity.GetComponentOfType<MapObjectComponentUpkeep>()?._ProductionElement?.ModifierChanged(stat);
            }
        }

        protected void OnProductionChanged(MapObject obj, MapObjectComponentProduction prod)
        {
            // A production change affects both the upkeep cost element and the assigned costs, so
            // both are marked.
            productionChanged.Add(obj);
            dirtyAssigned.Add(obj);
        }

        protected void OnAssignedChanged(MapObject obj, MapObjectComponentProduction prod)
        {
            dirtyAssigned.Add(obj);
        }

        protected void RefreshAssignedToProductionModifiers(MapObjectComponentProduction prod)
        {
            var efficiency = GetProductionAssignedEfficiency(prod);
            // The −1 default can never equal an efficiency, which is at least 0, so the first call
            // for a production always proceeds.
            if (Utils.FloatEqual(currentPartialAssignedModifiers.GetOrDefault(prod, -1f), efficiency))
                return;

            if (assignedReductionModifiers.ContainsKey(prod))
            {
                ModifiersManager.Instance.RemoveModifiers(prod.MapObject, assignedReductionModifiers[prod], true);
                assignedReductionModifiers.Remove(prod);
                currentPartialAssignedModifiers.Remove(prod);
            }

            // At 0 or 1 the old modifier is removed and none is added.
            if (Utils.FloatEqual(efficiency, 0) || Utils.FloatEqual(efficiency, 1))
                return;

            SetAssignedAmountModifiers(prod, efficiency);
        }

        private void SetAssignedAmountModifiers(MapObjectComponentProduction prod, float efficiency)
        {
            // Example: efficiency 0.4 gives a prod-speed change of −0.6, scoped to the current
            // recipe's key.
            assignedReductionModifiers[prod] =
                ModifierSet.CreateStatModifier("prod-speed", efficiency - 1,
                    "prodrecipe-" + prod.CurrentProduction.Key, "assigned-" + prod.CurrentProduction.Key);
            currentPartialAssignedModifiers[prod] = efficiency;
            ModifiersManager.Instance.SetModifiers(prod.MapObject, assignedReductionModifiers[prod], true);
        }

        protected Inventory GetAssignedToProduction(MapObjectComponentProduction prod, float multiplier)
        {
            if (prod.AssignedCosts == null || prod.AssignedCosts.IsEmpty)
                return Inventory.EmptyInventory;

            var inv = prod.AssignedCosts.MakeCopy();
            inv.Multiply(multiplier);

            if (prod.AssignedReduction == 0)
                return inv;

            var max = GetMaxAssignedForProd(prod);
            var wanted = GetWantedAssignedForProd(prod);
            if (wanted == 0)
                return Inventory.EmptyInventory;

            // Example: 4 workers × 1.25 = 5, then with max 5 and wanted 3 it is scaled by 0.6 to
            // 3.
            inv.Multiply((float)wanted / max);
            return inv;
        }

        protected bool IsUpkeepModifier(StatModifierType stat)
        {
            // Only this stat key counts as an upkeep modifier for production elements.
            return stat.Key == "upkeep-inputamount";
        }
    }
}
