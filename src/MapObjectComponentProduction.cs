/*
 * Runs one selected production recipe for a map object and tracks the items flowing into and out
 * of it. Inputs are kept in three inventories: demand (what may still be requested), input (what
 * has arrived), and overflow (arrivals beyond demand). Arrivals move counts out of demand, while
 * consumption or sending moves them back into demand after first cancelling overflow. Outputs of
 * non-global items are capped by maxOutput, which is derived from the storage config and the base
 * and modified production per cycle. Changing the recipe refunds both inventories to the player
 * and rebuilds the ProductionElement and demand from scratch.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentProduction : MapObjectComponentWithWindow, IOutputInventory, IInputInventory, ITotalInventory, IItemReceivingElement, ISelectedWidget, IProductionOwner
    {
        protected ComponentConfigData configData;

        protected Inventory outputInventory;
        protected Inventory inputInventory; //stored request completed items that are waiting to enter the production process
        protected Inventory inputOverflow; //overflown items flown back towards the building
        protected Inventory demandInventory; //places where items are requested
        /// <summary>
        /// Counts the output of non-global items against maxOutput; it is rebuilt from the output
        /// inventory in InitializeProduction, raised by AddProducedItems and lowered by whatever
        /// SendFromOutput removes.
        /// </summary>
        protected int totalOutputUsed;
        /// <summary>
        /// Sum of the recipe's unmodified per-cycle output of non-global items, each rounded up;
        /// set in InitializeProduction and used by SetMaxOutput.
        /// </summary>
        protected int totalProductionBase;
        protected int maxOutput;

        public IReadOnlyInventory OutputInventory { get { return outputInventory; } }
        public int OutputPriority { get { return -1; } }
        public bool IsStorage { get { return false; } }
        public IDemandInventory InputDemand { get { return demandInventory; } }
        public IReadOnlyInventory InputInventory { get { return inputInventory; } }

        public int InputPriority { get { return 1; } }
        
        public IReadOnlyInventory TotalInventory
        {
            // A fresh inventory is built on every read by merging output and input, so the
            // overflow and demand inventories are not included.
            get
            {
                var inv = new Inventory(new InventoryState());
                inv.AddInventory(outputInventory);
                inv.AddInventory(inputInventory);
                return inv;
            }
        }

        public ProductionElement ProductionElement { get; protected set; }

        public HashSet<ProductionType> ProductionTypes
        {
            get { return configData.productionTypes; }
        }

        public IEnumerable<ProductionType> AvailableProductionTypes
        {
            // A recipe is offered only if it is unlocked and every upgrade it requires is owned
            // for this object.
            get { return ProductionTypes.Where(x => x.IsUnlocked && HasRecipeUpgrade(x)); }
        }

        public ProductionType CurrentProduction { get; protected set; }
        public bool IsProducing { get; set; }
        public Sprite Icon { get { return CurrentProduction?.Icon; } }
        public Inventory AssignedCosts { get; protected set; }
        public int AssignedReduction
        {
            get { return State.assignedReduction; }
            set { State.assignedReduction = value; }
        }

        public int UnscaledMaxAssign { get; protected set; }
        public int _currentMaxAssign = -1;

        protected new MapObjectComponentProductionState State
        {
            get { return (MapObjectComponentProductionState)state; }
        }

        public float OrderValue { get { return 1; } }

        public MapObjectComponentProduction(MapObjectComponentProductionState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
            // A negative id means no recipe has been chosen yet, so the first available one is
            // taken; First throws InvalidOperationException if none are available.
            if (state.selectedTypeId < 0)
            {
                state.selectedTypeId = AvailableProductionTypes.First().Id;
                state.assignedReduction = 0;
            }
            CurrentProduction = TypesManager.GetByIdWithNull<ProductionType>(state.selectedTypeId);
            // Both inventories must exist before InitializeProduction, because
            // RefreshDemandInventory copies and subtracts inputInventory.
            outputInventory = new Inventory(State.outputInventory);
            inputInventory = new Inventory(State.inputInventory);
            IsProducing = false;
            InitializeProduction();
        }
        
        /// <summary>
        /// RemoveItem's return value is treated as the amount actually taken from demand, and the
        /// rest counts as overflow, while the whole amount always enters input. For example, with 3
        /// demanded and 5 arriving, if 3 are removed then 2 go to overflow and input gains 5.
        /// </summary>
        public void InputItemsArrived(ItemType item, int amount)
        {
            var removed = demandInventory.RemoveItem(item, amount);
            if (removed < amount)
            {
                inputOverflow.AddItem(item, amount - removed);
            }
            inputInventory.AddItem(item, amount);
        }
        
        public int SendFromInput(ItemType item, int amount)
        {
            // The amount sent is worked out from the item's current count in input through
            // GameUtils.GetTransferAmount, and the sent items are then booked back the same way
            // RemoveCosts does.
            amount = GameUtils.GetTransferAmount(InputInventory.GetItemCount(item));
            var removed = inputInventory.RemoveItem(item, amount);
            var overflown = inputOverflow.RemoveItem(item, removed);
            if (removed > overflown)
            {
                demandInventory.AddItem(item, removed - overflown);
            }
            return removed;
        }
        
        public int SendFromOutput(ItemType item, int amount)
        {
            var removed = outputInventory.RemoveItem(item, amount);
            totalOutputUsed -= removed;
            return removed;
        }

        public virtual int RemoveCosts(ItemType item, int amount)
        {
            // Taken items first cancel recorded overflow, and only the remainder is demanded
            // again. For example, if 4 are removed while overflow holds 1, overflow drops by 1 and
            // demand rises by 3.
            var removed = GameUtils.RemoveCostsPartial(inputInventory, item, amount);
            var overflown = inputOverflow.RemoveItem(item, removed);
            if (removed > overflown)
            {
                demandInventory.AddItem(item, removed - overflown);
            }
            return removed;
        }

        public virtual int AddProducedItems(ItemType item, int amount)
        {
            // Global items bypass the output cap entirely and are not counted in totalOutputUsed.
            var insideMapItem = !item.IsGlobal;
            if (insideMapItem && totalOutputUsed >= maxOutput) return 0;

            if (insideMapItem)
            {
                // Clamps to the space left. For example, with maxOutput 20 and 18 used, a request
                // for 5 gives at most 2.
                amount = Mathf.Min(amount, maxOutput - totalOutputUsed);
            }
            var result = GameUtils.GiveItems(outputInventory, item, amount);
            if (insideMapItem)
            {
                totalOutputUsed += result;
            }

            // Achievement progress uses the amount actually given, not the amount requested.
            if (CurrentProduction.HasAchievementOnProduce)
                SystemsManager.Instance.AchievementsManager.AddAchievementProgress(CurrentProduction.AchievementOnProduce, result, true);
            
            return result;
        }

        public virtual bool DoesHaveResources()
        {
            return true;
        }

        public void SetSelectedProduction(ProductionType newType)
        {
            // Reselecting the current recipe does nothing, so the inventories are not refunded.
            if (State.selectedTypeId == newType.Id) return;
            State.selectedTypeId = newType.Id;
            CurrentProduction = newType;
            // The production state and reduction are reset before InitializeProduction, because
            // the new ProductionElement is built from State.currentProductionState.
            State.currentProductionState = new ProductionElement.State();
            State.assignedReduction = 0;
            // Held inputs and outputs are handed to the player before clearing, so a recipe switch
            // loses no items.
            GameUtils.GivePlayerItems(inputInventory, true);
            inputInventory.Clear();
            GameUtils.GivePlayerItems(outputInventory, true);
            outputInventory.Clear();
            InitializeProduction();
            PubsubManager.Instance.DispatchProductionChanged(MapObject, this);
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetProductionScript.Create(this);
        }
        
        public int TryRecieveItem(ItemType item, int amount)
        {
            // An item counts as an input if any of it is still demanded or already held. The whole
            // amount is then reported as accepted, even past demand, and the excess is recorded as
            // overflow.
            if (demandInventory.GetItemCount(item) > 0 || inputInventory.GetItemCount(item) > 0)
            {
                InputItemsArrived(item, amount);
                return amount;
            }

            // Otherwise only the recipe's produced items are accepted, limited by the output cap;
            // anything else is refused with 0.
            if (ProductionElement.ProducedValues.UnitsPerCycle.values.Keys.Contains(item))
            {
                return AddProducedItems(item, amount);
            }

            return 0;
        }
        
        public void RefreshDemandInventory()
        {
            if (CurrentProduction == null) return;
            if (ProductionElement == null) return;
            demandInventory = new Inventory(new InventoryState(true));
            inputOverflow = new Inventory(new InventoryState(true));
            foreach (var demandedItem in ProductionElement.CostValues.UnitsPerCycle.values)
            {
                // Each cost item of the modified recipe is demanded up to
                // GameUtils.GetMaxInputAmount of its per-cycle amount.
                demandInventory.AddItem(demandedItem.Key, GameUtils.GetMaxInputAmount(demandedItem.Value));
            }

            // Overflow is computed against the full demand before demand is reduced by the held
            // input, so the order of these lines matters. For example, with a cap of 10 and 12
            // held, overflow is 2 and demand is reduced by the 12 held.
            inputOverflow = inputInventory.MakeCopy();
            inputOverflow.RemoveInventory(demandInventory);
            demandInventory.RemoveInventory(inputInventory);
        }

        public void RemoveNonFlying(Inventory items)
        {
            // Each entry is booked through RemoveCosts, so overflow and demand are adjusted for
            // every item.
            foreach (var item in items)
            {
                RemoveCosts(item.ItemType, item.Amount);
            }
        }
        
        public AccurateInventory GetProductionUpkeepCosts()
        {
            return CurrentProduction.UpkeepCosts;
        }

        public void ModifierChanged(StatModifierType stat)
        {
            if (ProductionElement == null)
                return;
            ProductionElement.ModifierChanged(stat);
            // Modifiers change the modified per-cycle output, so the output cap must be
            // recomputed.
            SetMaxOutput();
        }

        protected void InitializeProduction()
        {
            // With no recipe there is no ProductionElement, which RefreshDemandInventory and
            // ModifierChanged check for.
            if (CurrentProduction == null)
            {
                ProductionElement = null;
                return;
            }
            var statNames = new ProductionElement.ProductionStatNames("prod-speed", "prod-inputamount", "prod-outputamount");
            ProductionElement = new ProductionElement(State.currentProductionState, this, CurrentProduction.Costs, CurrentProduction.ProducedItems, statNames,
                new ProductionModifierParams(MapObject, CurrentProduction.ModifierSpecifiers.Concat(MapObject.Type.ModifierSpecifiers)));
            // SetMaxOutput runs only after ProductionElement and totalProductionBase are set,
            // since it reads both.
            RefreshDemandInventory();
            totalOutputUsed = outputInventory.CountAllItems();
            totalProductionBase = CurrentProduction.ProducedItems.values.Where(x => !x.Key.IsGlobal).Select(x => Mathf.CeilToInt(x.Value)).Sum();
            SetMaxOutput();
            AssignedCosts = CurrentProduction.AssignedCosts;
            // Takes the amount of the first assigned-cost entry, or 0 when there are none.
            UnscaledMaxAssign = AssignedCosts.IsEmpty ? 0 : AssignedCosts.First().Amount;
        }

        protected bool HasRecipeUpgrade(ProductionType recipe)
        {
            foreach (var upg in recipe.RequiredUpgrades)
            {
                if (!Map.UpgradesManager.IsUpgradeOwned(upg, MapObject))
                {
                    return false;
                }
            }

            return true;
        }

        private void SetMaxOutput()
        {
            var totalProduction = ProductionElement.ProducedValues.UnitsPerCycle.values.Where(x => !x.Key.IsGlobal).Select(x => Mathf.CeilToInt(x.Value)).Sum();
            // Integer division makes the modified production add one unit per full 10. For
            // example, with storage 2, base 3 and modified output 25, the result is 2 × (3 + 2) =
            // 10.
            maxOutput = ComponentConfig.GetValue<int>(ConfigConstants.PropertyStorage) * (totalProductionBase + totalProduction / 10);
            if (totalProduction == 0)
            {
                // A recipe whose modified output has no non-global items gets an unlimited cap.
                maxOutput = int.MaxValue;
            }
        }
        
        uint IMapEntityComponent.EntityId => EntityId;

        public class ComponentConfigData : ComponentConfigDataBase, IHasEffectIcons
        {
            public HashSet<ProductionType> productionTypes;
            public int inputStorageBatches;
            public IEnumerable<IIconTextSlabData> EffectIcons { get; protected set; }

            public ComponentConfigData(ConfigEntity config)
            {
                // Without a child entry the recipes property is read as a single key; otherwise it
                // is parsed as a set of keys.
                if (!config.HasConfigEntityChild(ConfigConstants.PropertyProductionRecipes))
                {
                    productionTypes = new HashSet<ProductionType> { TypesManager.Instance.GetByKey<ProductionType>(config.GetValue<string>(ConfigConstants.PropertyProductionRecipes)) };
                }
                else
                {
                    var ids = config.ParseSet(ConfigConstants.PropertyProductionRecipes);
                    productionTypes = new HashSet<ProductionType>(ids.Select(x => TypesManager.Instance.GetByKey<ProductionType>(x)));
                } 
                // Reads the same storage property that SetMaxOutput multiplies by.
                inputStorageBatches = config.GetValue<int>(ConfigConstants.PropertyStorage);
            }
        }
    }
}
