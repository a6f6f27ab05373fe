/*
 * Holds the items a map object uses up as upkeep. The configured costs set how much of each item
 * the object demands. Arriving items move from the demand inventory into the input inventory, and
 * paying costs moves the paid amount back into demand. InputItemsArrived, TrySendItem and both
 * RemoveCosts overloads each change both inventories by the same amount. SetNewCosts swaps in new
 * costs, resets the saved state, rebuilds both inventories and clears the ProductionElement, which
 * SetProductionElement then builds again. The nested ComponentConfigData parses the costs and
 * flags and supplies the info panel entries.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentUpkeep : MapObjectComponentWithWindow, IInputInventory, IProductionOwner
    {
        /// <summary>
        /// Parsed once in the constructor from ComponentConfig. Its cost objects become the initial
        /// AssignedCosts and RawCosts.
        /// </summary>
        protected ComponentConfigData configData;

        /// <summary>
        /// Wraps the inventory kept in the saved state, so the held items persist with State.
        /// </summary>
        protected Inventory inputInventory;
        /// <summary>
        /// How much more of each item the component still accepts. SetupComponent rebuilds it from
        /// RawCosts minus what inputInventory already holds.
        /// </summary>
        protected Inventory demandInventory;

        public AccurateInventory RawCosts { get; private set; }

        public IDemandInventory InputDemand => demandInventory;

        public IReadOnlyInventory InputInventory => inputInventory;

        public int InputPriority => 2;

        public IReadOnlyInventory TotalInventory => inputInventory;

        public Inventory AssignedCosts { get; private set; }

        public bool IsAssignedFromProduction => configData.isAssignedFromProduction;

        protected MapObjectComponentUpkeepState State
        {
            get { return (MapObjectComponentUpkeepState)state; }
        }

        public ProductionElement _ProductionElement { get; protected set; }

        public bool IsPlayerDeactivated => State.isPlayerDeactivated;

        public bool CanPlayerDeactivate => MapObject.Type.CanPlayerDeactivate;

        public float OrderValue => 999f;

        private bool IsExpedition => configData.isExpeditionUpkeep;

        public MapObjectComponentUpkeep(MapObjectComponentUpkeepState state, MapObject obj) : base(state, obj)
        {
            // The config has to be parsed before SetupComponent, which reads RawCosts and
            // AssignedCosts.
            configData = new ComponentConfigData(ComponentConfig);
            AssignedCosts = configData.assignedCosts;
            RawCosts = configData.upkeepCosts;

            SetupComponent();
        }

        private void SetupComponent()
        {
            AssignedCosts.VerifyOnlyGlobals();

            // Rebuilt from State each time, so after SetNewCosts it reflects the state that was
            // just reset.
            inputInventory = new Inventory(State.inputInventory);
            // The demand inventory gets its own fresh state rather than one from State, because it
            // is recomputed from the costs on every setup.
            demandInventory = new Inventory(new InventoryState(true));

            foreach (KeyValuePair<ItemType, float> pair in RawCosts.values)
            {
                // Each float cost is turned into an integer amount by GameUtils.GetMaxInputAmount,
                // and that amount is added as demand.
                demandInventory.AddItem(pair.Key, GameUtils.GetMaxInputAmount(pair.Value));
            }

            // Subtracting the items already held leaves only the shortfall. For example, a maximum
            // input of 4 with 3 already held gives a demand of 1.
            demandInventory.RemoveInventory(inputInventory);
        }

        public void SetNewCosts(AccurateInventory upkeepCosts, Inventory assignedCosts)
        {
            // The reset runs before SetupComponent because the setup rebuilds inputInventory from
            // State.
            State.Reset();

            AssignedCosts = assignedCosts;
            RawCosts = upkeepCosts;

            SetupComponent();

            // The old element was built for the old costs, so it is dropped together with its
            // saved production state. Listeners are then told that production changed.
            _ProductionElement = null;
            State.currentProductionState = null;
            PubsubManager.Instance.DispatchProductionChanged(MapObject);
        }

        public void InputItemsArrived(ItemType item, int amount)
        {
            demandInventory.RemoveItem(item, amount);
            inputInventory.AddItem(item, amount);
        }

        /// <summary>
        /// If GameUtils.RemoveCosts fails, false is returned and demand is left untouched. On
        /// success, the paid amount becomes demand again so it can be refilled.
        /// </summary>
        public virtual bool RemoveCosts(ItemType item, int amount)
        {
            if (GameUtils.RemoveCosts(inputInventory, item, amount)) {
                demandInventory.AddItem(item, amount);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the single-item overload, but for a whole set of costs in one step.
        /// </summary>
        public virtual bool RemoveCosts(IReadOnlyInventory costs)
        {
            if (GameUtils.RemoveCosts(inputInventory, costs)) {
                demandInventory.AddInventory(costs);
                return true;
            }
            return false;
        }

        public void SetPlayerDisabled(bool val)
        {
            State.isPlayerDeactivated = val;
            if (val)
            {
                // Only setting the flag to true updates SystemsManager. Re-enabling leaves
                // WasPlayerDisabled as it is.
                SystemsManager.Instance.WasPlayerDisabled = true;
            }
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetUpkeepScript.Create(this);
        }

        /// <summary>
        /// Explicit interface implementation that forwards the inherited EntityId.
        /// </summary>
        uint IMapEntityComponent.EntityId => EntityId;
        
        public int TryRecieveItem(ItemType item, int amount)
        {
            // Accepts at most the outstanding demand. For example, 5 offered against a demand of 2
            // takes 2 and returns 2, so the caller keeps 3. Zero demand accepts nothing.
            var amountRecieved = UnityEngine.Mathf.Min(amount, demandInventory.GetItemCount(item));
            InputItemsArrived(item, amountRecieved);
            return amountRecieved;
        }

        public int TrySendItem(ItemType item, int amount)
        {
            // remove as much of item as possible. But only that, because upkeeps can only hold the accurate amount of item they need. Not more.
            int removable = inputInventory.RemoveItem(item, amount);
            // Uses the count RemoveItem reports, which can be less than requested. That same
            // amount goes back into demand.
            demandInventory.AddItem(item, removable);
            return removable;
        }
        
        public void SetProductionElement(AccurateInventory upkeepCosts, bool reset)
        {
            // When reset is false, the existing State.currentProductionState is reused. After
            // SetNewCosts that value is null.
            if (reset)
            {
                State.currentProductionState = new ProductionElement.State();
            }
            var statNames = new ProductionElement.ProductionStatNames(null, "upkeep-inputamount");
            // The element consumes upkeepCosts, produces an empty inventory and takes its
            // modifiers from the map object's type.
            _ProductionElement = new ProductionElement(
                State.currentProductionState,
                this,
                upkeepCosts,
                new AccurateInventory(),
                statNames,
                new ProductionModifierParams(this.MapObject, this.MapObject.Type.ModifierSpecifiers));
        }

        /// <summary>
        /// Reads the float upkeep costs, the integer assigned costs and two boolean flags. Missing
        /// flags default to false.
        /// </summary>
        public class ComponentConfigData : ComponentConfigDataBase
        {
            public AccurateInventory upkeepCosts;
            public Inventory assignedCosts;
            public bool isAssignedFromProduction;
            public bool isExpeditionUpkeep;

            /// <summary>
            /// Static, so it applies to every instance. When true, AddDisplayBuilderData adds
            /// nothing.
            /// </summary>
            public static bool dontShowInfo = false;

            public ComponentConfigData(Infrastructure.ConfigEntity config)
            {
                this.upkeepCosts = AccurateInventory.FromDict(Infrastructure.ConfigUtils.ParseDictionary<float>(config, ConfigConstants.PropertyCosts));
                this.assignedCosts = GameUtils.ParseInventory(Infrastructure.ConfigUtils.ParseDictionary<int>(config, ConfigConstants.PropertyAssigned));
                this.isAssignedFromProduction = config.GetValueOrDefault<bool>("assigned-from-production");
                this.isExpeditionUpkeep = config.GetValueOrDefault<bool>("is-expedition");
            }

            public override void AddDisplayBuilderData(List<Infrastructure.DisplayBuilderWidgetData> displayData)
            {
                if (dontShowInfo)
                {
                    return;
                }
                // The assigned costs are merged into the MakeCopy result, giving one list of the
                // total upkeep to display.
                AccurateInventory totalUpkeeps = upkeepCosts.MakeCopy();
                foreach (IReadOnlyItemInstance assigned in assignedCosts)
                {
                    totalUpkeeps.Add(assigned.ItemType, assigned.Amount);
                }

                // The subtitle and the production area are added only when at least one item is
                // listed.
                if(totalUpkeeps != null && totalUpkeeps.values.Count > 0)
                {
                    displayData.AddSubtitle(TextConstants.Upkeep, false);
                    displayData.AddProductionArea(totalUpkeeps);
                }
            }
        }
    }
}
