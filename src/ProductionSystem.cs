/*
 * Runs every production component each tick. It consumes inputs, moves finished outputs out, keeps
 * warnings for missing inputs, depleted resources and full output, and advances production only
 * when inputs are met and output has room. A moving-average efficiency per component, counted only
 * while inputs are met, scales the produced amounts reported through UpdateBalance. Upgrade,
 * module and stat-modifier events refresh demand, and they switch a component to its first
 * available recipe if an upgrade the current recipe requires is no longer owned. Nothing runs
 * while TakeoffManager.IsCityInAir is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public class ProductionSystem : BalanceAffector
    {
        protected DisabledObjectsSystem disableSystem;

        /// <summary>
        /// Warnings for missing inputs, keyed by item type, so one object can show a separate
        /// warning per missing item.
        /// </summary>
        protected WarningComponentHolder<ItemType> warningComponents = new WarningComponentHolder<ItemType>(float.NaN);
        protected WarningComponentHolder<ItemType> depletedComponents = new WarningComponentHolder<ItemType>(float.NaN);
        protected WarningComponentHolder<MapObjectComponentProduction> outputFullWarnings = new WarningComponentHolder<MapObjectComponentProduction>(float.NaN);

        protected HashSet<MapObjectComponentProduction> countedProductions;
        protected HashSet<MapObjectComponentProduction> allProductions;

        /// <summary>
        /// Holds the efficiency history per component. An entry is created lazily on its first
        /// active tick and dropped when the recipe changes.
        /// </summary>
        protected Dictionary<MapObjectComponentProduction, MovingAverageCounter> averageCounters = new Dictionary<MapObjectComponentProduction, MovingAverageCounter>();

        public bool HasResearch { get; protected set; }

        protected EconomyManager economyManager;
        protected State.ProductionSystemState state;
        /// <summary>
        /// Reset at the start of each Simulate, so UpdateBalance rebuilds the balance at most once
        /// per tick however often it is called.
        /// </summary>
        protected bool updatedBalance;

        bool firstSimulation = true;

        private string missingRawMaterialsText;

        public ProductionSystem(State.ProductionSystemState state, MapInstance map, EconomyManager economyManager)
        {
            this.state = state;
            this.disableSystem = map.DisableSystem;
            countedProductions = new HashSet<MapObjectComponentProduction>();
            allProductions = new HashSet<MapObjectComponentProduction>();
            this.economyManager = economyManager;

            // The hover text is fetched once and reused for every missing-input warning.
            missingRawMaterialsText = TextUtils.GetText("hud.warnings.prod-missing-raw.hover");

            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentProduction>(AddProductionComponent, RemoveProductionComponent);

            PubsubManager.Instance.onBuildingUpgradeChanged += OnBuildingUpgradeChanged;
            PubsubManager.Instance.onBuildingModuleChanged += OnBuildingModuleChanged;
            StatModifiersManager.Instance.onModifierChanged += ModifierChanged;
        }

        public void AddProductionComponent(MapObjectComponentProduction component)
        {
            allProductions.Add(component);
        }

        public void RemoveProductionComponent(MapObjectComponentProduction component)
        {
            allProductions.Remove(component);
            
            // Clears all three warning kinds so a removed component leaves none behind.
            RemoveAllWarnings(component);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            if (TakeoffManager.IsCityInAir)
            {
                return;
            }
            // duct tape: demand can sometimes be in state where continueconsumption has been reached, but hasn't been truncated. simulating beforehand fixes this
            if (firstSimulation)
            {
                foreach (var prod in allProductions)
                {
                    prod.RefreshDemandInventory();
                }
                firstSimulation = false;
            }
            updatedBalance = false;
            // Reset every tick and set again by any research production, so it reflects only the
            // current tick.
            HasResearch = false;
            foreach (var prod in allProductions)
            {
                SimulateProduction(prod, deltaTime, unscaledTime);
            }
            warningComponents.Simulate(deltaTime, unscaledTime);
            depletedComponents.Simulate(deltaTime, unscaledTime);
            outputFullWarnings.Simulate(deltaTime, unscaledTime);
        }

        public void SetNewProduction(MapObjectComponentProduction prod, ProductionType recipe)
        {
            prod.SetSelectedProduction(recipe);
            // Dropping the counter restarts efficiency from nothing for the new recipe, which
            // reads as 0 until the first active tick.
            averageCounters.Remove(prod);
            PubsubManager.Instance.DispatchBalanceDirty();

            // Counts only non-global cost items; more than one activates the "rail-crossing"
            // tutorial.
            if (recipe.Costs.values.Where(x => !x.Key.IsGlobal).Count() > 1)
            {
                GameUtils.ActivateTutorial("rail-crossing");
            }
        }

        public static bool IsRecipeAvailable(MapObjectComponentProduction prodComp, ProductionType prod, out BuildingUpgradeType missingUpgrade)
        {
            missingUpgrade = null;
            // Checks RequiredUpgrades in order and reports the first one not owned; missingUpgrade
            // stays null when the recipe is available.
            foreach (var upgrade in prod.RequiredUpgrades)
            {
                if (!prodComp.Map.UpgradesManager.IsUpgradeOwned(upgrade, prodComp.MapObject))
                {
                    missingUpgrade = upgrade;
                    return false;
                }
            }
            return true;
        }

        protected override void UpdateBalance()
        {
            if (updatedBalance)
            {
                return;
            }
            updatedBalance = true;
            ClearBalance();
            foreach (var prod in allProductions)
            {
                // Manually disabled components, and those without a recipe, add nothing to costs
                // or production.
                if (!prod.Map.UpkeepSystem.IsManuallyDisabled(prod.MapObject) && prod.CurrentProduction != null)
                {
                    // need to remove harvester own resource from the costs
                    if (prod is MapObjectComponentResourceHarvester harv)
                    {
                        // Works on a copy so that removing the harvester's own resource doesn't
                        // alter the shared per-cycle costs; the harvested resource is then not
                        // counted as consumed.
                        var copy = prod.ProductionElement.CostValues.UnitsPerCycle.MakeCopy();
                        if (harv.Resource != null)
                        {
                            copy.values.Remove(harv.Resource);
                        }
                        balanceCosts.Add(copy);
                    }
                    else
                    {
                        balanceCosts.Add(prod.ProductionElement.CostValues.UnitsPerCycle);
                    }
                    // Output is scaled by average efficiency on a copy. For example, 4 units per
                    // cycle at efficiency 0.5 adds 2.
                    balanceProduced.Add(prod.ProductionElement.ProducedValues.UnitsPerCycle.MakeCopy().Mul(GetEfficiency(prod)));
                }
            }
        }

        protected float GetEfficiency(MapObjectComponentProduction prod)
        {
            var counter = averageCounters.GetOrDefault(prod);
            // A component that was never active has no counter, and NaN from an empty average is
            // also reported as 0.
            if (counter == null) { return 0; }
            float efficiency = counter.Average;
            return float.IsNaN(efficiency) ? 0f : efficiency;
        }

        protected void SimulateProduction(MapObjectComponentProduction prod, float deltaTime, float unscaledTime)
        {
            // Cleared first so that every early return below leaves the component marked as not
            // producing.
            prod.IsProducing = false;
            if (prod.CurrentProduction == null)
            {
                return;
            }
            MapObject mapObject = prod.MapObject;

            if (prod.CurrentProduction.IsResearch)
            {
                HasResearch = true;
                if (SystemsManager.Instance.ResearchManager.CurrentResearch == null)
                {
                    // if systempriorities disabled the building entirely then we don't set the warning
                    if (disableSystem.IsObjectEnabled(mapObject))
                    {
                        SystemsManager.Instance.warningsSystem.SetMissingResearch();
                    }
                    return;
                }
            }
            if (prod is MapObjectComponentResourceHarvester harv)
            {
                // Depletion adds a warning but doesn't stop this tick's processing.
                if (harv.CheckIfDepleted())
                {
                    AddDepletedWarning(harv);
                }
            }
            
            if (!disableSystem.IsObjectEnabled(mapObject))
            {
                RemoveAllWarnings(prod);
                // A building disabled by other causes records 0 efficiency, but a manually
                // disabled one leaves its average frozen.
                if (!prod.Map.UpkeepSystem.IsManuallyDisabled(prod.MapObject))
                {
                    UpdateEfficiency(prod, false, deltaTime);
                }
                return;
            }

            var productionElement = prod.ProductionElement;

            bool canProduce = true;

            if (!productionElement.NeedConsume.IsEmpty)
            {
                // ToArray takes a snapshot because CostsConsumed changes NeedConsume during the
                // loop. Each RemoveCosts returns how much it actually took, which may be less than
                // asked.
                foreach (var item in productionElement.NeedConsume.ToArray())
                {
                    int consumed = prod.RemoveCosts(item.ItemType, item.Amount);
                    productionElement.CostsConsumed(item.ItemType, consumed);
                }
            }

            // Anything still needed after taking from stock means inputs are missing, which blocks
            // production this tick.
            if (!productionElement.NeedConsume.IsEmpty)
            {
                AddMissingResourcesWarning(prod);
                canProduce = false;
            }
            else
            {
                RemoveResourceWarnings(prod);
            }

            if (!productionElement.ProducedReady.IsEmpty)
            {
                // Ready output is moved out before the full-output check, so freed space can
                // unblock production in the same tick.
                foreach (var item in productionElement.ProducedReady.ToArray())
                {
                    int added = prod.AddProducedItems(item.ItemType, item.Amount);
                    productionElement.ProductionRemoved(item.ItemType, added);
                }
            }

            if (productionElement.IsOutputFull)
            {
                AddOutputFullWarning(prod);
                canProduce = false;
            }
            else
            {
                RemoveOutputFullWarning(prod);
            }

            // Must be set before simulate, so building priorities see right information
            prod.IsProducing = canProduce;

            // Balance activity depends only on inputs, so a building blocked just by full output
            // still counts as efficient.
            bool isActiveForBalance = productionElement.NeedConsume.IsEmpty;

            UpdateEfficiency(prod, isActiveForBalance, deltaTime);

            if (canProduce)
            {
                productionElement.Simulate(deltaTime, unscaledTime);
            }
        }

        protected void AddMissingResourcesWarning(MapObjectComponentProduction prod)
        {
            GameUtils.AddMissingItemsWarnings(prod.ProductionElement.NeedConsume, warningComponents, prod.MapObject, missingRawMaterialsText);
        }

        protected void AddDepletedWarning(MapObjectComponentResourceHarvester harvester)
        {
            MapObject mapObject = harvester.MapObject;
            // Keyed by the resource with id "depleted-" plus the resource id; the text lambda
            // reads DepletedText each time it is shown.
            depletedComponents.AddWarning(mapObject, harvester.Resource, new MapObjectWarningData("depleted-" + harvester.Resource.Id, harvester.Resource.Icon, () => harvester.DepletedText));
        }

        protected void AddOutputFullWarning(MapObjectComponentProduction prod)
        {
            // Recipes flagged to suppress the warning never show it, although production still
            // stops while output is full.
            if (prod.CurrentProduction.IsSuppressOutputFullWarning)
            {
                return;
            }
            if (!outputFullWarnings.HasWarning(prod.MapObject, prod))
            {
                outputFullWarnings.AddWarning(prod.MapObject, prod, new MapObjectWarningData("outfull", "warningicon_warning", delegate { return TextUtils.GetText("hud.warnings.output-full.hover"); }));
            }
        }

        protected void RemoveResourceWarnings(MapObjectComponentProduction prod)
        {
            // Clears every missing-item warning on the object, not only those for one item.
            warningComponents.RemoveAllWarnings(prod.MapObject);
        }

        protected void RemoveOutputFullWarning(MapObjectComponentProduction prod)
        {
            outputFullWarnings.RemoveWarning(prod.MapObject, prod);
        }

        protected void RemoveAllWarnings(MapObjectComponentProduction prod)
        {
            RemoveResourceWarnings(prod);
            RemoveOutputFullWarning(prod);
            depletedComponents.RemoveAllWarnings(prod.MapObject);
        }

        protected void UpdateEfficiency(MapObjectComponentProduction prod, bool isActiveForBalance, float deltaTime)
        {
            MovingAverageCounter counter = averageCounters.GetOrDefault(prod);
            if (isActiveForBalance)
            {
                if (counter == null)
                {
                    // Created only on an active tick; a component that is never active keeps no
                    // counter and reports 0 efficiency.
                    counter = averageCounters[prod] = new MovingAverageCounter(1, 20);
                }
                counter.Count(1, deltaTime);
            }
            else if (counter != null)
            {
                // Inactive ticks lower an existing average by counting 0 for deltaTime.
                counter.Count(0, deltaTime);
            }
        }

        protected void OnBuildingUpgradeChanged(MapObject obj, BuildingUpgradeType upgrade, bool added)
        {
            OnbuildingStatsChanged(obj);
        }

        protected void OnBuildingModuleChanged(MapObject obj, ItemComponentBuildingModule module)
        {
            OnbuildingStatsChanged(obj);
        }

        protected void OnbuildingStatsChanged(MapObject obj)
        {
            foreach (MapObjectComponentProduction compProd in obj.GetComponentsOfType<MapObjectComponentProduction>())
            {
                compProd.RefreshDemandInventory();
                if (compProd.CurrentProduction != null && !IsRecipeAvailable(compProd, compProd.CurrentProduction, out var unusedUpgrade))
                {
                    // Falls back to the first available production type, which requires that at
                    // least one exists.
                    SetNewProduction(compProd, compProd.AvailableProductionTypes.First());
                }
            }
        }

        private void ModifierChanged(StatModifierType stat, MapEntity entity)
        {
            if (IsProductionModifier(stat))
            {
                // A null entity means the modifier applies everywhere, so every production is
                // told; otherwise only that entity's production component is told, if it has one.
                if (entity == null)
                {
                    foreach (var prod in allProductions)
                    {
                        prod.ModifierChanged(stat);
                    }
                }
                else
                {
                    entity.GetComponentOfType<MapObjectComponentProduction>()?.ModifierChanged(stat);
                }
            }
        }

        private bool IsProductionModifier(StatModifierType stat)
        {
            // Only these three stat keys affect production; every other key is ignored.
            switch (stat.Key)
            {
                case "prod-speed":
                case "prod-outputamount":
                case "prod-inputamount":
                    return true;
            }
            return false;
        }
    }
}
