/*
 * Defines the serializable state objects behind map-object and unit components, each holding the
 * fields a component needs saved and restored. Every concrete component state overrides
 * CreateComponent: it type-tests the entity it is attached to (MapObject for map-object states,
 * Unit for unit states), builds the matching runtime component from itself and that entity, and
 * otherwise logs an exception and returns null. Most states take an InstanceComponentData whose
 * sub-components, config path and key flow up through MapObjectComponentState or
 * UnitComponentState into TypedMapEntityComponentState. That base class swaps the two strings for
 * integer ids from StringCacher while serializing and back after deserializing. A few plain
 * holders (component references, flow-field metadata) carry data without building components.
 */
using System.Collections.Generic;
using Infrastructure;
using Debug = UnityEngine.Debug;

namespace RalsaNo.State
{
    /// <summary>
    /// State for the expedition component; it adds no fields, so everything it persists comes from
    /// the base classes.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentExpeditionState : MapObjectComponentState
    {
        public MapObjectComponentExpeditionState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            // The pattern test both checks and casts. Callers must pass a non-null entity: a null
            // obj also fails the test, and then obj.GetType() throws a NullReferenceException
            // before anything is logged.
            if (!(obj is MapObject mapObject))
            {
                // The mismatch is logged, not thrown, so execution continues and the caller
                // receives null instead of a component and must cope with that.
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentExpedition(this, mapObject);
        }
    }

    /// <summary>
    /// State for the exporter component, persisting one inventory.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentExporterState : MapObjectComponentState
    {
        public InventoryState inventory;

        public MapObjectComponentExporterState(InstanceComponentData data) : base(data)
        {
            // The inventory is created empty here, so a freshly built exporter state never starts
            // with a null inventory.
            inventory = new InventoryState();
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentExporter(this, mapObject);
        }
    }

    /// <summary>
    /// State for the floor component; it has no fields beyond the base data.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentFloorState : MapObjectComponentState
    {
        public MapObjectComponentFloorState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentFloor(this, mapObject);
        }
    }

    /// <summary>
    /// State for the global storage component; it has no fields of its own.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentGlobalStorageState : MapObjectComponentState
    {
        public MapObjectComponentGlobalStorageState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentGlobalStorage(this, mapObject);
        }
    }

    /// <summary>
    /// State for the hides-tags component; it adds no fields.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentHidesTagsState : MapObjectComponentState
    {
        public MapObjectComponentHidesTagsState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentHidesTags(this, mapObject);
        }
    }

    /// <summary>
    /// State for the importer component: an int-keyed table of bool flags plus an inventory, both
    /// persisted.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentImporterState : MapObjectComponentState
    {
        public Dictionary<int, bool> allowedItems;
        public InventoryState inventory;

        public MapObjectComponentImporterState(InstanceComponentData data) : base(data)
        {
            // Both collections start empty rather than null, so readers can look up or add entries
            // right after construction without a null check.
            allowedItems = new Dictionary<int, bool>();
            inventory = new InventoryState();
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentImporter(this, mapObject);
        }
    }

    /// <summary>
    /// State for the item distributor component; it has no fields of its own.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentItemDistributorState : MapObjectComponentState
    {
        public MapObjectComponentItemDistributorState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentItemDistributor(this, mapObject);
        }
    }

    /// <summary>
    /// State for the item receiver component; it has no fields of its own.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentItemReceiverState : MapObjectComponentState
    {
        public MapObjectComponentItemReceiverState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentItemReceiver(this, mapObject);
        }
    }

    /// <summary>
    /// State for the launcher component; it adds no fields.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentLauncherState : MapObjectComponentState
    {
        public MapObjectComponentLauncherState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentLauncher(this, mapObject);
        }
    }

    /// <summary>
    /// State for the needs-power component; it adds no fields.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentNeedsPowerState : MapObjectComponentState
    {
        public MapObjectComponentNeedsPowerState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentNeedsPower(this, mapObject);
        }
    }

    /// <summary>
    /// State for the passive income component, persisting a float per int key.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentPassiveIncomeState : MapObjectComponentState
    {
        /// <summary>
        /// Initialised at the declaration, so the table exists and is empty before the base
        /// constructor runs and is never null on a new instance.
        /// </summary>
        public Dictionary<int, float> itemProgress = new Dictionary<int, float>();

        public MapObjectComponentPassiveIncomeState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentPassiveIncome(this, mapObject);
        }
    }

    /// <summary>
    /// State for the player debris component. Unlike most map-object states it is built from a
    /// construction type and lists rather than from instance data.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentPlayerDebrisState : MapObjectComponentState
    {
        /// <summary>
        /// Only the construction's Id is stored, not the ConstructionType itself.
        /// </summary>
        public int constructionId;
        public List<int> upgradeIds;
        public List<InputOutputSlot.State> inputOutputs;
        /// <summary>
        /// Starts at -1 and is not set by the constructor, so it stays -1 until assigned elsewhere.
        /// </summary>
        public int productionRecipeId = -1;

        /// <summary>
        /// construction must be non-null because its Id is read straight away. Both lists are
        /// stored by reference, so later changes the caller makes to them show up in this state.
        /// </summary>
        public MapObjectComponentPlayerDebrisState(ConstructionType construction, List<int> upgradeIds,
            List<InputOutputSlot.State> inputOutputs) : base(default(InstanceComponentData))
        {
            constructionId = construction.Id;
            this.upgradeIds = upgradeIds;
            this.inputOutputs = inputOutputs;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentPlayerDebris(this, mapObject);
        }
    }

    [System.Serializable]
    public class MapObjectComponentPowerDistState : MapObjectComponentState
    {
        public MapObjectComponentPowerDistState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentPowerDist(this, mapObject);
        }
    }

    /// <summary>
    /// State for the production component: the current production element state, separate input and
    /// output inventories, an int counter and a selected type id.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentProductionState : MapObjectComponentState
    {
        public ProductionElement.State currentProductionState;
        public InventoryState outputInventory;
        public InventoryState inputInventory;
        public int assignedReduction;
        /// <summary>
        /// Starts at -1 and is not touched by the constructor, so it remains -1 until something
        /// assigns a type.
        /// </summary>
        public int selectedTypeId = -1;

        public MapObjectComponentProductionState(InstanceComponentData data) : base(data)
        {
            // All three objects are created fresh, so none of them is null on a new production
            // state and no two production states share them.
            currentProductionState = new ProductionElement.State();
            outputInventory = new InventoryState();
            inputInventory = new InventoryState();
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentProduction(this, mapObject);
        }
    }

    /// <summary>
    /// State for the rail crossing component; it has no fields of its own.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentRailCrossingState : MapObjectComponentState
    {
        public MapObjectComponentRailCrossingState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentRailCrossing(this, mapObject);
        }
    }

    /// <summary>
    /// State for the rail splitter component. itemDirections maps an int key to a set of int
    /// directions; catchAllDirections is a separate set of directions.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentRailSplitterState : MapObjectComponentState
    {
        public Dictionary<int, HashSet<int>> itemDirections;
        public HashSet<int> catchAllDirections;

        public MapObjectComponentRailSplitterState(InstanceComponentData data) : base(data)
        {
            itemDirections = new Dictionary<int, HashSet<int>>();
            catchAllDirections = new HashSet<int>();
            // A new splitter starts with direction 0 as its single catch-all entry instead of an
            // empty set, while itemDirections starts empty.
            catchAllDirections.Add(0);
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentRailSplitter(this, mapObject);
        }
    }

    /// <summary>
    /// Plain serializable pair of a component id and an object id, used by other states to refer to
    /// a component on a map object. It has no CreateComponent and is not a component state itself.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentRefState
    {
        public uint componentId;
        public uint objectId;

        public MapObjectComponentRefState(uint componentId, uint objectId)
        {
            this.componentId = componentId;
            this.objectId = objectId;
        }
    }

    /// <summary>
    /// State for the requires-activation component. Besides the fields set at their declarations,
    /// it keeps an activation status, an upkeep table and two activation times.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentRequiresActivationState : MapObjectComponentState
    {
        /// <summary>
        /// Set at the declaration, so a new state starts with an empty upfront-cost inventory.
        /// </summary>
        public InventoryState upfrontCosts = new InventoryState();
        public MapObjectComponentRequiresActivation.ActivationStatus activationStatus;
        /// <summary>
        /// Defaults of 5 and true apply to every new instance because the constructor does not
        /// override them.
        /// </summary>
        public int workers = 5;
        public bool requiresPower = true;
        /// <summary>
        /// Not initialised anywhere here, so it is null until assigned; code reading it on a new
        /// state must handle null.
        /// </summary>
        public Dictionary<string, float> upkeep;
        public float timeToActivate;
        public float origTimeToActivate;

        public MapObjectComponentRequiresActivationState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentRequiresActivation(this, mapObject);
        }
    }

    /// <summary>
    /// Harvester state reuses every production field by deriving from
    /// MapObjectComponentProductionState and adds a serialized reference to an importer component.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentResourceHarvesterState : MapObjectComponentProductionState
    {
        /// <summary>
        /// Left null by the constructor. Unlike importerRef on the transporter state, this one is
        /// serialized.
        /// </summary>
        public MapObjectComponentRefState importerRef;

        public MapObjectComponentResourceHarvesterState(InstanceComponentData data) : base(data)
        {
        }

        /// <summary>
        /// Overrides the production state's factory, so a harvester state builds a harvester
        /// component rather than a plain production component.
        /// </summary>
        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentResourceHarvester(this, mapObject);
        }
    }

    /// <summary>
    /// State for the resource component, holding a current count and a start amount.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentResourceState : MapObjectComponentState
    {
        public int count;
        public int startAmount;

        public MapObjectComponentResourceState(InstanceComponentData data) : base(data)
        {
            // Both values start at -1 rather than 0, so code reading a new state sees -1 for each
            // until real values are written.
            count = -1;
            startAmount = -1;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentResource(this, mapObject);
        }
    }

    /// <summary>
    /// State for the ruin store component: lists of ints and charge counts, both keyed by string,
    /// plus a spent-charge total.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentRuinStoreState : MapObjectComponentState
    {
        public Dictionary<string, List<int>> entriesPerSet;
        public Dictionary<string, int> chargesPerSet;
        public int spentCharges;

        public MapObjectComponentRuinStoreState(InstanceComponentData data) : base(data)
        {
            // entriesPerSet starts null while chargesPerSet starts as an empty dictionary, so only
            // the charge table can be used without a null check on a new state.
            entriesPerSet = null;
            chargesPerSet = new Dictionary<string, int>();
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentRuinStore(this, mapObject);
        }
    }

    /// <summary>
    /// Common abstract base for every map-object component state. It only forwards the instance
    /// data to TypedMapEntityComponentState.
    /// </summary>
    [System.Serializable]
    public abstract class MapObjectComponentState : TypedMapEntityComponentState
    {
        protected MapObjectComponentState(InstanceComponentData data) : base(data)
        {
        }
    }

    /// <summary>
    /// State for the storage component, persisting one inventory.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentStorageState : MapObjectComponentState
    {
        public InventoryState inventory;

        public MapObjectComponentStorageState(InstanceComponentData data) : base(data)
        {
            // Created empty so a new storage state always has an inventory to read.
            inventory = new InventoryState();
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentStorage(this, mapObject);
        }
    }

    /// <summary>
    /// State for the transport component, persisting a list of grid destinations.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentTransportState : MapObjectComponentState
    {
        public List<GridPosition> destinations;

        public MapObjectComponentTransportState(InstanceComponentData data) : base(data)
        {
            // Explicitly null, not an empty list, until the destinations are assigned.
            destinations = null;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentTransport(this, mapObject);
        }
    }

    /// <summary>
    /// State for the trap component; it has no fields of its own.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentTrapState : MapObjectComponentState
    {

        public MapObjectComponentTrapState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentTrap(this, mapObject);
        }
    }
    
    /// <summary>
    /// State for the under-construction component. It takes the component states to hold and the
    /// construction type, instead of ready-made instance data.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentUnderConstructionState : MapObjectComponentState
    {
        public int constructionTypeId;
        public float progress;
        public bool started;
        public InventoryState inputInventory;

        /// <summary>
        /// The given states become the sub-components of a new InstanceComponentData that is passed
        /// up the base chain. No config path or key is set on that data.
        /// </summary>
        public MapObjectComponentUnderConstructionState(List<GameComponentState> components, ConstructionType construction)
            : base(new InstanceComponentData()
            {
                subComponents = components
            })
        {
            // construction must be non-null; only its Id is kept. A new state starts at progress
            // 0, not started, with an empty input inventory.
            constructionTypeId = construction.Id;
            progress = 0;
            started = false;
            inputInventory = new InventoryState();
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentUnderConstruction(this, mapObject);
        }
    }

    /// <summary>
    /// State for the upkeep component: an input inventory, production element state and two flags.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentUpkeepState : MapObjectComponentState
    {
        public InventoryState inputInventory;
        public ProductionElement.State currentProductionState;
        public bool assignedMet;
        public bool isPlayerDeactivated;

        public MapObjectComponentUpkeepState(InstanceComponentData data) : base(data)
        {
            // The constructor reuses Reset, so a new state and a reset state begin from the same
            // values.
            Reset();
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentUpkeep(this, mapObject);
        }

        /// <summary>
        /// Replaces the inventory and production state with new objects instead of clearing them.
        /// Any outside reference to the old objects keeps pointing at the discarded data, not at
        /// this state's new contents.
        /// </summary>
        public void Reset()
        {
            inputInventory = new InventoryState();
            currentProductionState = new ProductionElement.State();
            isPlayerDeactivated = false;
            assignedMet = false;
        }
    }

    /// <summary>
    /// State for the wall component; it has no fields of its own.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentWallState : MapObjectComponentState
    {
        public MapObjectComponentWallState(InstanceComponentData data) : base(data) { }
        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentWall(this, mapObject);
        }
    }

    /// <summary>
    /// State for the win shield component, holding a float progress value that starts at 0.
    /// </summary>
    [System.Serializable]
    public class MapObjectComponentWinShieldState : MapObjectComponentState
    {
        public float progress;

        public MapObjectComponentWinShieldState(InstanceComponentData data) : base(data)
        {
            progress = 0f;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is MapObject mapObject))
            {
                Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new MapObjectComponentWinShield(this, mapObject);
        }
    }
    
    /// <summary>
    /// Abstract base that stores the config path and key from the instance data. It persists them
    /// as integer ids looked up through StringCacher, not as strings.
    /// </summary>
    [System.Serializable]
    public abstract class TypedMapEntityComponentState : MapEntityComponentState
    {
        /// <summary>
        /// Marked NonSerialized, so the strings themselves are never written; they survive a save
        /// and load only through configId and keyId.
        /// </summary>
        [System.NonSerialized] public string configPath;
        [System.NonSerialized] public string key;
        /// <summary>
        /// Private ints that serializers honouring NonSerialized write in place of the two strings;
        /// they are filled only by the serializing callback.
        /// </summary>
        private int configId;
        private int keyId;

        /// <summary>
        /// Only the sub-components go to MapEntityComponentState; the config path and key are kept
        /// at this level.
        /// </summary>
        protected TypedMapEntityComponentState(InstanceComponentData data) : base(data.subComponents)
        {
            this.configPath = data.configPath;
            this.key = data.key;
        }

        /// <summary>
        /// Runs just before the object's fields are written, so the ids are refreshed from the
        /// current strings every time the state is saved.
        /// </summary>
        [System.Runtime.Serialization.OnSerializing]
        private void OnSerializingMethod(System.Runtime.Serialization.StreamingContext ctx)
        {
            configId = StringCacher.instance.GetIdForString(configPath);
            keyId = StringCacher.instance.GetIdForString(key);
        }

        /// <summary>
        /// Runs after the fields have been read back and restores both strings from the saved ids.
        /// Without this step configPath and key would stay null after loading, because they are not
        /// serialized.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            configPath = StringCacher.instance.GetStringFromId(configId);
            key = StringCacher.instance.GetStringFromId(keyId);
        }
    }

    /// <summary>
    /// Shared abstract base for AI-style unit states, persisting references to an attack task and a
    /// move task component.
    /// </summary>
    [System.Serializable]
    public abstract class UnitComponentAiBaseState : UnitComponentState
    {
        public MapEntityComponentRefState attackTask;
        public MapEntityComponentRefState moveTask;

        protected UnitComponentAiBaseState(InstanceComponentData data) : base(data)
        {
        }
    }

    /// <summary>
    /// State for a chase task: a reference to the target component and a float range. It is built
    /// from these two values, not from instance data.
    /// </summary>
    [System.Serializable]
    public class UnitComponentChaseTaskState : UnitComponentState
    {
        public MapEntityComponentRefState targetRef;
        public float range;

        public UnitComponentChaseTaskState(MapEntityComponentRefState targetRef, float range) : base(default(InstanceComponentData))
        {
            this.targetRef = targetRef;
            this.range = range;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            // Unit states repeat the map-object check but test for Unit; any other entity is
            // logged and gets null back.
            if (!(obj is Unit unit))
            {
                Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new UnitComponentChaseTask(this, unit);
        }
    }


    /// <summary>
    /// State for the defensive AI, adding a home position to the shared task references.
    /// </summary>
    [System.Serializable]
    public class UnitComponentDefensiveAiState : UnitComponentAiBaseState
    {
        public WorldPosition homePosition;

        public UnitComponentDefensiveAiState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is Unit unit))
            {
                Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new UnitComponentDefensiveAi(this, unit);
        }
    }

    /// <summary>
    /// State for a flow-field move task, holding the flow-field metadata and a speed limit.
    /// </summary>
    [System.Serializable]
    public class UnitComponentFlowFieldMoveTaskState : UnitComponentState
    {
        public FlowFieldMetadataState flowFieldMetadata;
        public float maxSpeed;

        /// <summary>
        /// maxSpeed defaults to -1.0f when the caller omits it, and that value is stored unchanged.
        /// </summary>
        public UnitComponentFlowFieldMoveTaskState(FlowFieldMetadataState flowFieldMetadata, float maxSpeed = -1.0f) : base(
            default(InstanceComponentData))
        {
            this.flowFieldMetadata = flowFieldMetadata;
            this.maxSpeed = maxSpeed;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is Unit unit))
            {
                Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new UnitComponentFlowFieldMoveTask(this, unit);
        }
    }

    /// <summary>
    /// State for a plain move task, holding only a destination.
    /// </summary>
    [System.Serializable]
    public class UnitComponentMoveTaskState : UnitComponentState
    {
        public WorldPosition dest;

        public UnitComponentMoveTaskState(WorldPosition dest) : base(default(InstanceComponentData))
        {
            this.dest = dest;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is Unit unit))
            {
                Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new UnitComponentMoveTask(this, unit);
        }
    }

    /// <summary>
    /// State for the player character controller: a commanded move destination, a commanded attack
    /// target and a move-attack flag on top of the AI base fields.
    /// </summary>
    [System.Serializable]
    public class UnitComponentPlayerCharacterControllerState : UnitComponentAiBaseState
    {
        public WorldPosition commandMoveDest;
        public MapEntityComponentRefState commandAttackTarget;
        public bool moveAttack;

        public UnitComponentPlayerCharacterControllerState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is Unit unit))
            {
                Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new UnitComponentPlayerCharacterController(this, unit);
        }
    }

    /// <summary>
    /// Has the same fields as the player character controller state, but it is a separate type and
    /// builds a different component.
    /// </summary>
    [System.Serializable]
    public class UnitComponentPlayerControlledState : UnitComponentAiBaseState
    {
        public WorldPosition commandMoveDest;
        public MapEntityComponentRefState commandAttackTarget;
        public bool moveAttack;

        public UnitComponentPlayerControlledState(InstanceComponentData data) : base(data)
        {
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is Unit unit))
            {
                Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new UnitComponentPlayerControlled(this, unit);
        }
    }

    /// <summary>
    /// State for the raid AI, holding a group id that defaults to 0 when none is given.
    /// </summary>
    [System.Serializable]
    public class UnitComponentRaidAiState : UnitComponentAiBaseState
    {
        public uint groupId;

        public UnitComponentRaidAiState(uint groupId = 0) : base(default(InstanceComponentData))
        {
            this.groupId = groupId;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is Unit unit))
            {
                Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new UnitComponentRaidAi(this, unit);
        }
    }

    /// <summary>
    /// State for a raid move task, holding only a speed limit that defaults to -1.0f.
    /// </summary>
    [System.Serializable]
    public class UnitComponentRaidMoveTaskState : UnitComponentState
    {
        public float maxSpeed;

        public UnitComponentRaidMoveTaskState(float maxSpeed = -1.0f) : base(default(InstanceComponentData))
        {
            this.maxSpeed = maxSpeed;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is Unit unit))
            {
                Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new UnitComponentRaidMoveTask(this, unit);
        }
    }

    /// <summary>
    /// Common abstract base for every unit component state. It only forwards instance data to
    /// TypedMapEntityComponentState.
    /// </summary>
    [System.Serializable]
    public abstract class UnitComponentState : TypedMapEntityComponentState
    {
        protected UnitComponentState(InstanceComponentData data) : base(data)
        {
        }
    }

    /// <summary>
    /// State for the transporter unit component: a serialized storage inventory and an importer
    /// reference kept only in memory.
    /// </summary>
    [System.Serializable]
    public class UnitComponentTransporterState : UnitComponentState
    {
        public InventoryState storageInventory;
        /// <summary>
        /// NonSerialized, so after loading this is null until assigned again; only storageInventory
        /// is saved.
        /// </summary>
        [System.NonSerialized] public MapObjectComponentRefState importerRef;

        public UnitComponentTransporterState(InventoryState inventory) : base(default(InstanceComponentData))
        {
            // The given inventory is stored by reference, so the caller and this state share the
            // same InventoryState object.
            storageInventory = inventory;
        }

        public override GameComponent CreateComponent(GameEntity obj)
        {
            if (!(obj is Unit unit))
            {
                Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}",
                    obj.GetType().Name));
                return null;
            }

            return new UnitComponentTransporter(this, unit);
        }
    }

    /// <summary>
    /// Plain serializable holder for flow-field inputs: an int entity filter id, a list of grid
    /// targets and a raid flag. The list is stored by reference, not copied.
    /// </summary>
    [System.Serializable]
    public class FlowFieldMetadataState
    {
        public int entityFilterId;
        public List<GridPosition> sortedTargets;
        public bool isRaid;

        public FlowFieldMetadataState(int entityFilterId, List<GridPosition> sortedTargets, bool isRaid)
        {
            this.entityFilterId = entityFilterId;
            this.sortedTargets = sortedTargets;
            this.isRaid = isRaid;
        }
    }

    /// <summary>
    /// Serializable state with no fields; its constructor does nothing, so instances carry no data.
    /// </summary>
    [System.Serializable]
    public class FlowFieldMoveSystemState
    {
        public FlowFieldMoveSystemState()
        {
        }
    }
}
