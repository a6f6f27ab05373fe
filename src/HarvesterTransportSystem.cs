/*
 * Sends harvested items that have no direct output slot to importer structures, by spawning
 * transporter units that follow per-item flow fields. Each Simulate step applies harvester and
 * transporter registration changes and rebuilds the flow field for every item marked dirty by
 * importer, enable-state or blocker-map changes. It then pops due harvesters from a min-heap to
 * spawn transporters, and delivers any transporter standing on an importer. Items with identical
 * target sets share one flow field, reference-counted through usesPerMetadata, and
 * importersPerItem must stay in step with each importer's allowed items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class HarvesterTransportSystem
    {
        /// <summary>
        /// Heap entry pairing a harvester with the game time at which it is next due to send; the
        /// same value is its heap priority.
        /// </summary>
        public class HarvesterQueueEntry
        {
            public ITransporterSendComponent harvester;
            public float nextSendTime;
        }
        private MapInstance map;

        /// <summary>
        /// Live harvesters; the queue may still hold entries for removed ones, which are dropped
        /// when they come due.
        /// </summary>
        private HashSet<ITransporterSendComponent> harvesters;
        private MinHeap<HarvesterQueueEntry, float> harvesterQueue;

        private HashSet<UnitComponentTransporter> transporters;

        //importer here is any structure that requests no-cart resources to be brought 
        private HashSet<MapObjectComponentImporter> importers;
        private DelayedAddRegister<ITransporterSendComponent> harvestersRegister;
        private DelayedAddRegister<UnitComponentTransporter> transporterRegister;

        /// <summary>
        /// Items whose importer target tiles must be recomputed at the next Simulate; filled by
        /// importer add and remove, enable changes, allowed-item changes and blocker map changes.
        /// </summary>
        private HashSet<ItemType> dirtyImporters;
        /// <summary>
        /// Index from item to the importers that currently allow it, kept in sync by AddImporter,
        /// RemoveImporter and OnAllowedItemChanged.
        /// </summary>
        private Dictionary<ItemType, HashSet<MapObjectComponentImporter>> importersPerItem;

        /// <summary>
        /// Blocker map for the transporter entity filter, created on the first Simulate, so it is
        /// null before then.
        /// </summary>
        private BlockedTilesInstance blockedTilesInstance;
        /// <summary>
        /// Counts which items use each flow field metadata; when an entry's item set empties, its
        /// flow field is removed from the manager.
        /// </summary>
        private Dictionary<FlowFieldMetadata, HashSet<ItemType>> usesPerMetadata;
        private Dictionary<ItemType, FlowFieldMetadata> flowFieldMetadataPerItem;

        private EntityFilterType entityFilter;

        private WarningComponentHolder<MapObjectComponentImporter> importerWarnings;

        /// <summary>
        /// Recomputed on every access, not cached.
        /// </summary>
        public HashSet<ItemType> PossibleItems => CalcImporterPossibleItems();
        private string noAccessWarningMessage;

        private RangeValue maxHarvesterCheckTime;
        private float harvesterCheckTimePerHarvester;

        public HarvesterTransportSystem(MapInstance map)
        {
            this.map = map;
            harvesters = new HashSet<ITransporterSendComponent>();
            harvesterQueue = new MinHeap<HarvesterQueueEntry, float>(200);
            transporters = new HashSet<UnitComponentTransporter>();
            importers = new HashSet<MapObjectComponentImporter>();
            dirtyImporters = new HashSet<ItemType>();
            importersPerItem = new Dictionary<ItemType, HashSet<MapObjectComponentImporter>>();
            usesPerMetadata = new Dictionary<FlowFieldMetadata, HashSet<ItemType>>();
            flowFieldMetadataPerItem = new Dictionary<ItemType, FlowFieldMetadata>();
            importerWarnings = new WarningComponentHolder<MapObjectComponentImporter>(0f);

            noAccessWarningMessage = TextUtils.GetText("objwarnings.importer-no-access");

            maxHarvesterCheckTime = GameConfig.Config.GetValue<RangeValue>("config.economy.max-harvester-cart-interval");
            harvesterCheckTimePerHarvester = GameConfig.Config.GetValue<float>("config.economy.interval-per-harvester");

            // Harvester and transporter events are routed through registers built with the add and
            // remove handlers and flushed by CallHandlers in Simulate; importer events reach
            // AddImporter and RemoveImporter directly.
            harvestersRegister = new DelayedAddRegister<ITransporterSendComponent>(AddHarvester, RemoveHarvester);
            transporterRegister = new DelayedAddRegister<UnitComponentTransporter>(AddTransporter, RemoveTransporter);

            map.ObjectsManager.RegisterComponentHandler<ITransporterSendComponent>(harvestersRegister.ObjectAdded, harvestersRegister.ObjectRemoved);
            map.UnitsManager.RegisterComponentHandler<UnitComponentTransporter>(transporterRegister.ObjectAdded, transporterRegister.ObjectRemoved);
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentImporter>(AddImporter, RemoveImporter);

            map.DisableSystem.onObjectEnabled += EnabledStatusChanged;
            map.DisableSystem.onObjectDisabled += EnabledStatusChanged;

            entityFilter = TypesManager.Instance.GetByKey<EntityFilterType>("block-transporter");
            // Only a change to this system's own blocker map matters; it marks every item with
            // importers dirty, since any input tile may have become blocked or free. Before the
            // first Simulate the map is null and changes are ignored.
            PubsubManager.Instance.onBlockerMapChanged += (blockMapId) =>
            {
                if (blockedTilesInstance != null && blockedTilesInstance.id == blockMapId)
                    foreach (var item in importersPerItem.Keys)
                        dirtyImporters.Add(item);
            };
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            if (TakeoffManager.IsCityInAir) return; //same as input management and maybe others. For performance and also because positions and paths are calculated normally, and simply not visible in render

            if (blockedTilesInstance == null)
                blockedTilesInstance = map.BlockedTilesManager.GetOrCreateBlockerMap(entityFilter);

            // Registration changes are applied before recalculating positions, so transporters
            // added since the last step also get their move tasks replaced.
            harvestersRegister.CallHandlers();
            transporterRegister.CallHandlers();

            // Each dirty item's flow field is rebuilt once per step, however many events marked
            // it.
            foreach (var item in dirtyImporters)
                CalculateImporterPositions(item);
            dirtyImporters.Clear();

            SimulateHarvesterTransport();
            CheckTransportersArrival();

            importerWarnings.Simulate(deltaTime, unscaledTime);
        }

        protected void AddHarvester(ITransporterSendComponent obj)
        {
            harvesters.Add(obj);
            AddHarvesterToQueue(obj);
        }

        /// <summary>
        /// The harvester's queue entry is left in place and discarded by SimulateHarvesterTransport
        /// once due. Stored resources go back to the resource object only for resource harvesters
        /// and only while the objects manager isn't moving objects.
        /// </summary>
        protected void RemoveHarvester(ITransporterSendComponent obj)
        {
            harvesters.Remove(obj);
            if (obj is MapObjectComponentResourceHarvester harvester && !harvester.Map.ObjectsManager.IsMoving)
                harvester.ReturnResourcesToResourceObj();
        }

        /// <summary>
        /// A linear scan of the heap keys keeps at most one entry per harvester; a harvester
        /// removed and re-added before its old entry is due keeps that old entry instead of getting
        /// a new one.
        /// </summary>
        protected void AddHarvesterToQueue(ITransporterSendComponent harvester)
        {
            foreach (var k in harvesterQueue.Keys)
            {
                if (k.harvester == harvester)
                {
                    Debug.Log("Harvester already in queue, skipping: " + harvester.MapObject.DebugName);
                    return;
                }
            }

            var entry = new HarvesterQueueEntry { harvester = harvester, nextSendTime = SystemsManager.Instance.TimeManager.GameTime + GetHarvesterCheckTime() };
            harvesterQueue.Insert(entry, entry.nextSendTime);
        }

        /// <summary>
        /// The interval grows with the harvester count, capped by a fresh random draw from the
        /// configured range; for example 0.5 per harvester with 10 harvesters gives 5, and a draw
        /// of 3 caps it at 3.
        /// </summary>
        protected float GetHarvesterCheckTime()
        {
            return Mathf.Min(harvesterCheckTimePerHarvester * harvesters.Count, maxHarvesterCheckTime.GetRandomFloat());
        }

        protected void AddTransporter(UnitComponentTransporter obj)
        {
            transporters.Add(obj);
        }

        protected void RemoveTransporter(UnitComponentTransporter transporter)
        {
            transporters.Remove(transporter);
        }

        /// <summary>
        /// Subscribes to allowed-item changes, indexes the importer under each allowed item and
        /// marks those items dirty so their flow fields are rebuilt next step.
        /// </summary>
        protected void AddImporter(MapObjectComponentImporter importer)
        {
            importers.Add(importer);
            importer.onAllowedItemChanged += OnAllowedItemChanged;
            foreach (var item in importer.AllowedItems)
            {
                dirtyImporters.Add(item);
                importersPerItem.GetOrAddNew(item).Add(importer);
            }
        }

        /// <summary>
        /// Mirror of AddImporter: unsubscribes, unindexes each allowed item and marks it dirty so
        /// the importer's tiles leave the targets.
        /// </summary>
        protected void RemoveImporter(MapObjectComponentImporter importer)
        {
            importers.Remove(importer);
            importer.onAllowedItemChanged -= OnAllowedItemChanged;
            foreach (var item in importer.AllowedItems)
            {
                dirtyImporters.Add(item);
                importersPerItem.RemoveAndDeleteIfLast(item, importer);
            }
        }

        /// <summary>
        /// Rebuilds the flow field target metadata for one item from the free input tiles of
        /// enabled importers. Positions are sorted so the same set always yields equal metadata and
        /// can share a flow field. When the metadata changes, the old one loses this item as a
        /// user, and its flow field is dropped once no item uses it.
        /// </summary>
        protected void CalculateImporterPositions(ItemType item)
        {
            var inputs = GetInputsForItem(item);
            var metadata = new FlowFieldMetadata(new FlowFieldMetadataState(entityFilter.Id, inputs.OrderBy(x => x).ToList(), false));

            var oldMetadata = flowFieldMetadataPerItem.GetOrDefault(item);
            if (!metadata.Equals(oldMetadata))
            {
                if (oldMetadata != null)
                {
                    usesPerMetadata[oldMetadata].Remove(item);
                    if (usesPerMetadata[oldMetadata].Count == 0)
                    {
                        usesPerMetadata.Remove(oldMetadata);
                        map.FlowFieldsManager.RemoveFlowField(oldMetadata);
                    }
                }

                flowFieldMetadataPerItem[item] = metadata;
                usesPerMetadata.GetOrAddNew(metadata).Add(item);
            }

            // Every transporter carrying the item loses its current move task, even when the
            // metadata is unchanged, and gets one toward the new targets only if any input tile
            // remains; with none it is left without a move task.
            foreach (var transporter in transporters) //clear out the old positions
            {
                if (transporter.TotalInventory.GetItemCount(item) == 0) continue;
                var unit = transporter.Unit;

                var task = unit.GetComponentOfType<UnitComponentFlowFieldMoveTask>();
                if (task != null)
                    unit.RemoveComponent(task);

                if (inputs.Count > 0)
                    unit.AddComponent(new UnitComponentFlowFieldMoveTaskState(metadata.GetState()));
            }
        }

        /// <summary>
        /// A transporter closer than distance 1 (squared distance below 1) to an importer that
        /// allows an item it carries passes its whole inventory to InputItemsArrived and is
        /// removed. The empty-set fallback covers an item with no importer set.
        /// </summary>
        protected void CheckTransportersArrival()
        {
            foreach (var item in importersPerItem.Keys)
                foreach (MapObjectComponentImporter importer in (importersPerItem.GetOrDefault(item) ?? new HashSet<MapObjectComponentImporter>()))
                    foreach (var transporter in transporters)
                        if (importer.MapObject.GetDistanceSquared(transporter.MapEntity.CenterPosition) < 1 &&
                            transporter.TotalInventory.GetItemCount(item) > 0)
                        {
                            importer.InputItemsArrived(transporter.TotalInventory);
                            map.UnitsManager.RemoveObject(transporter.Unit);
                        }
        }

        protected void SimulateHarvesterTransport()
        {
            // While pauseTransport is set nothing is popped, so queue entries wait until it
            // clears.
            if (SystemsManager.Instance.pauseTransport) return;

            var gameTime = SystemsManager.Instance.TimeManager.GameTime;
            // Handles every entry due by now; each live harvester is rescheduled before sending,
            // so a failed send just waits for its next turn.
            while (harvesterQueue.Count > 0 && harvesterQueue.Peek().Key.nextSendTime <= gameTime)
            {
                var harvester = harvesterQueue.ExtractMin().Key.harvester;
                if (!harvesters.Contains(harvester))
                {
                    Debug.Log("Harvester removed. Removing from queue. " + harvester.MapObject.DebugName);
                    continue;
                }

                AddHarvesterToQueue(harvester);

                // Items are tried largest stack first, over an array snapshot so that removing
                // items doesn't disturb the enumeration.
                foreach (IReadOnlyItemInstance source in harvester.InventoryToSend.Items.OrderByDescending(x => x.Amount).ToArray())
                {
                    //no cart transport
                    bool hasDirectOutput = false;
                    // An item the harvester can hand to an output slot, whether typed for that
                    // item or untyped, is skipped here.
                    foreach (var graphNode in map.TransportSystem.InputOutputManager.GetObjSlots(harvester.MapObject))
                    {
                        if (graphNode.IsOutput && (graphNode.ItemType == null || graphNode.ItemType == source.ItemType))
                        {
                            hasDirectOutput = true;
                            break;
                        }
                    }

                    if (hasDirectOutput) continue;

                    int amount = source.Amount;
                    var item = source.ItemType;
                    // Sending needs importers for the item, recorded metadata and at least one
                    // target tile.
                    if (!importersPerItem.ContainsKey(item)) continue;
                    if (!flowFieldMetadataPerItem.ContainsKey(item)) { Utils.LogException("No flow field metadata for item " + item.Key); continue; }
                    if (flowFieldMetadataPerItem[item].Targets.IsEmpty()) continue;
                    var unitType = TypesManager.Instance.GetByKey<UnitType>("unit-transporter");

                    var flow = map.FlowFieldsManager.GetOrCreateFlowField(flowFieldMetadataPerItem[item], out int _);
                    // Picks the output tile with the smallest positive flow distance; tiles at
                    // distance 0 or less are ignored, and with none left the item is skipped.
                    var outputPos = harvester.GetOutputPositions()
                                         .Where(x => flow.GetDistance(x.x, x.y) > 0)
                                         .OrderBy(x => flow.GetDistance(x.x, x.y))
                                         .FirstOrDefault();
                    if (outputPos == null) continue;

                    // RemoveForTransport returns how many were actually taken, and the new unit
                    // carries that count.
                    int toSend = amount;
                    toSend = harvester.RemoveForTransport(item, toSend);
                    var unitState = unitType.CreateUnitState(outputPos.ToWorldCenter());
                    unitState.AddComponentState(new UnitComponentFlowFieldMoveTaskState(flowFieldMetadataPerItem[item].GetState()));
                    var transporterState = new InventoryState();
                    new Inventory(transporterState).AddItem(item, toSend);
                    unitState.AddComponentState(new UnitComponentTransporterState(transporterState));
                    var createdUnit = map.UnitsManager.AddObject(unitState);

                    // Once the whole stack has gone the item loop ends, so the harvester's other
                    // item types wait for its next turn; a partial send moves on to the next item.
                    if (createdUnit != null)
                    {
                        createdUnit.SetFacing(flow.GetDirection(outputPos.x, outputPos.y), 180);

                        amount -= toSend;
                        if (amount == 0)
                            break;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// False when any possible blocker in the tile carries a tag listed in the unit type's
        /// BlockedByTags.
        /// </summary>
        protected bool CanSpawnUnit(GridPosition pos, MapInstance map, UnitType unitType)
        {
            foreach (var blocker in map.GetPossibleBlockersInTile(pos, true))
                foreach (var tag in unitType.BlockedByTags)
                    if (blocker.HasTag(tag))
                        return false;

            return true;
        }

        /// <summary>
        /// Enabling or disabling an importer object marks all its allowed items dirty, since only
        /// enabled importers contribute target tiles.
        /// </summary>
        protected void EnabledStatusChanged(MapObject obj)
        {
            var imporater = obj.GetComponentOfType<MapObjectComponentImporter>();
            if (imporater == null) return;

            SetImporterDirty(imporater);
        }

        private void SetImporterDirty(MapObjectComponentImporter importer)
        {
            foreach (var importerItem in importer.AllowedItems)
                dirtyImporters.Add(importerItem);
        }

        /// <summary>
        /// Collects free input tiles of all importers allowing the item; only enabled importers add
        /// tiles, but every allowing importer gets the no-access warning when none of its input
        /// tiles is free and loses it otherwise.
        /// </summary>
        private HashSet<GridPosition> GetInputsForItem(ItemType item)
        {
            var set = new HashSet<GridPosition>();

            foreach (MapObjectComponentImporter importer in importers)
            {
                if (!importer.IsAllowItem(item)) continue;

                var isImporterOn = map.DisableSystem.IsObjectEnabled(importer.MapObject);
                bool hasInputPos = false;

                foreach (GridPosition position in importer.GetInputPositions())
                    if (!blockedTilesInstance.blockedTiles[position.x, position.y])
                    {
                        hasInputPos = true;
                        if (isImporterOn) set.Add(position);
                    }

                if (!hasInputPos)
                    importerWarnings.AddWarning(importer.MapObject, importer,
                                                new MapObjectWarningData("noaccess", "warningicon_warning", () => noAccessWarningMessage));
                else
                    importerWarnings.RemoveWarning(importer.MapObject, importer);
            }

            return set;
        }

        /// <summary>
        /// With all-import enabled this returns every cartable item; otherwise it returns every
        /// item that any harvester production type of any map object type can produce.
        /// </summary>
        private HashSet<ItemType> CalcImporterPossibleItems()
        {
            if (GameUtils.ShouldEnableAllImport) return TypesManager.Instance.GetAllEntities<ItemType>().Where(x => x.CanCart).ToHashSet();

            var items = new HashSet<ItemType>();

            foreach (var objectType in TypesManager.Instance.GetAllEntities<MapObjectType>())
            {
                var harvesterComponent = objectType.GetComponentConfigOfType<MapObjectComponentResourceHarvester>() as MapObjectComponentResourceHarvester.ComponentConfigData;
                if (harvesterComponent != null)
                    foreach (var production in harvesterComponent.productionTypes)
                        foreach (var generatedItem in production.ProducedItems.values.Keys)
                            items.Add(generatedItem);
            }

            return items;
        }

        /// <summary>
        /// Only an enabled importer marks the item dirty; the index is updated either way, and val
        /// true means the item became allowed.
        /// </summary>
        private void OnAllowedItemChanged(MapObjectComponentImporter importer, ItemType item, bool val)
        {
            if (map.DisableSystem.IsObjectEnabled(importer.MapObject)) dirtyImporters.Add(item);

            if (val)
                importersPerItem.GetOrAddNew(item).Add(importer);
            else
                importersPerItem.RemoveAndDeleteIfLast(item, importer);
        }
    }
}
