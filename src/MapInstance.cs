/*
 * Owns one loaded map. It wraps the saved MapState, builds every per-map manager and system
 * against it, and exposes them to the rest of the game. CreateMapInstance builds the systems in
 * dependency order, runs an optional hook, then caches objects, units and carts and marks caching
 * finished. Each tick, Simulate steps the systems in a fixed order, flushes entity removals queued
 * during the tick, and ends the game when no command center remains. Terrain is held twice, as
 * TerrainType objects here and as ids in the state, and both are updated together before a change
 * event fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo;
using RalsaNo.State;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RalsaNo
{
    public class MapInstance : IMapInstance
    {
        /// <summary>
        /// Bundles the global systems a map needs, all read from one SystemsManager; the map
        /// constructor takes the economy manager, the time manager and the systems manager itself
        /// from it.
        /// </summary>
        public struct SystemReferences
        {
            public EconomyManager economyManager;
            public GlobalStorageSystem globalStorageSystem;
            public PubsubManager pubsub;
            public TimeManager timeManager;
            public SystemsManager systemsManager;
            public MessageSystem messageSystem;

            public SystemReferences(SystemsManager systemsManager)
            {
                economyManager = systemsManager.EconomyManager;
                globalStorageSystem = systemsManager.globalStorageSystem;
                pubsub = systemsManager.PubsubManager;
                timeManager = systemsManager.TimeManager;
                this.systemsManager = systemsManager;
                messageSystem = systemsManager.MessageSystem;
            }
        }

        /// <summary>
        /// Null when SystemsManager has no instance or no MapManager, so callers outside a loaded
        /// game must check the result.
        /// </summary>
        public static MapInstance CurrentMap => SystemsManager.Instance?.MapManager?.CityMap;

        /// <summary>
        /// Serialized map data; most managers receive their part of it, and the setters here write
        /// back into it so the saved game stays in step with the live objects.
        /// </summary>
        protected MapState state;
        public CityManager CityManager { get; protected set; }
        public CityQuadManager QuadManager => CityManager.CityQuadManager;
        public CityAreaManager CityAreaManager => CityManager.CityAreaManager;
        public CityLightsManager CityLightsManager => CityManager.CityLightsManager;
        public TakeoffManager TakeoffManager => CityManager.TakeoffManager;

        public ObjectsManager ObjectsManager { get; protected set; }
        public UnitsManager UnitsManager { get; protected set; }

        public ConstructionStorageSystem ConstructionStorage { get; protected set; }
        public SharedStorageManager SharedStorageManager { get; protected set; }
        public ConstructionSystem ConstructionSystem { get; protected set; }

        public ItemDistributionSystem DistributionSystem { get; protected set; }
        public NewTransportGraphManager TransportGraphManager { get; protected set; }
        public WallsConnectionManager WallsConnectionManager { get; protected set; }
        public NewTransportSystem TransportSystem { get; protected set; }
        public HarvesterTransportSystem HarvesterTransportSystem { get; protected set; }
        public ComponentWithSimulateSystem ComponentWithSimulateSystem { get; protected set; }

        public IEnumerable<MapObject> MapObjects => ObjectsManager.MapObjects;

        public DisabledObjectsSystem DisableSystem { get; protected set; }
        public MapObjectWarningManager WarningManager { get; protected set; }

        public PowerSystem PowerSystem { get; protected set; }
        public HealthRestoreSystem HealthRestoreSystem { get; protected set; }
        public UpkeepSystem UpkeepSystem { get; protected set; }

        public ProductionSystem ProductionSystem { get; protected set; }
        public ResearchSystem ResearchSystem { get; protected set; }

        public ResourcesSystem ResourcesSystem { get; protected set; }

        public UpgradesManager UpgradesManager { get; protected set; }
        public BuildingModulesManager BuildingModulesManager { get; protected set; }

        public ShieldWinSystem ShieldWinSystem { get; protected set; }
        public LootPickupSystem LootPickupSystem { get; protected set; }
        public TrapSystem TrapSystem { get; protected set; }
        public WeatherEffectsManager WeatherEffectsManager { get; protected set; }
        public ExpeditionManager ExpeditionManager { get; protected set; }

        public RaidAiSystem RaidAiSystem { get; protected set; }
        public EnemyDefensiveAiSystem EnemyDefensiveAiSystem { get; protected set; }
        public PlayerCharacterAiSystem PlayerAiSystem { get; protected set; }
        public GroupMoveSystemForce GroupMoveSystem { get; protected set; }
        public BlockedTilesManager BlockedTilesManager { get; protected set; }
        public FlowFieldsManager FlowFieldsManager { get; protected set; }
        public JumpPointSearchManager JumpPointSearchManager { get; protected set; }

        public EnemyRaidSystem EnemyRaidSystem { get; protected set; }

        public FloorHeightManager FloorHeightManager { get; protected set; }
        public HiddenDisplayObjectsManager HideDisplayByTagsManager { get; protected set; }
        public VariationsDistributionManager SewerPositionsManager { get; protected set; }
        public BuildOnObjectManager BuildOnObjectManager { get; protected set; }
        public RandomDisplaySelectionsManager RandomDisplaySelectionsManager { get; protected set; }

        public CitizenDisplayManager CitizenDisplayManager { get; protected set; }
        public AttackSystem AttackSystem { get; protected set; }
        public TurretAiSystem AiSystem { get; protected set; }

        public GridPosition Size => state.size;
        /// <summary>
        /// Set true only by InitAfterCaching, after objects, units and both raid flow field systems
        /// have been initialized.
        /// </summary>
        public bool IsFinishedCaching { get; protected set; }
        public IslandsMap IslandsMap { get; protected set; }
        public MapGenParams GenParams { get; protected set; }

        public int Seed => state.mapSeed;

        public void SetSeed(int seed)
        {
            state.mapSeed = seed;
        }

        /// <summary>
        /// One preallocated GridPosition per tile, indexed [x, y] and built once in the
        /// constructor; for example, a 100x80 map holds 8000 entries.
        /// </summary>
        public GridPosition[,] AllGridPositions { get; protected set; }

        /// <summary>
        /// Entities queued by RemoveMapEntityDelayed; emptied by DoRemoveDelayed at the end of each
        /// Simulate and before saving. Duplicates are not filtered.
        /// </summary>
        protected List<MapEntity> delayedRemoves = new List<MapEntity>();

        /// <summary>
        /// Resolved terrain types indexed [x, y], mirroring state.terrainIds; both SetTerrains
        /// overloads write the two arrays together.
        /// </summary>
        protected TerrainType[,] terrains;

        /// <summary>
        /// Guards ApplyTraitModifiers so that map trait modifiers are applied at most once per
        /// instance.
        /// </summary>
        public bool traitModifiersApplied;


        /// <summary>
        /// The constructor creates all systems first. onBeforeCache, when given, then sees the
        /// fully wired map before any object is cached and while IsFinishedCaching is still false.
        /// CacheObjects runs last.
        /// </summary>
        public static MapInstance CreateMapInstance(MapState state, MapGenParams genParams, SystemReferences systemReferences, Action<MapInstance> onBeforeCache)
        {
            MapInstance result = new MapInstance(state, genParams, systemReferences);
            if (onBeforeCache != null){ onBeforeCache(result);}

            result.CacheObjects();
            return result;
        }
        private MapInstance(MapState state, MapGenParams genParams, SystemReferences systemReferences)
        {
            this.state = state;
            // Size reads state.size, so the state has to be assigned before this grid is built.
            AllGridPositions = new GridPosition[Size.x, Size.y];
            for (int x = 0; x < Size.x; x++)
            {
                for (int y = 0; y < Size.y; y++)
                {
                    AllGridPositions[x, y] = new GridPosition(x,y);
                }
            }

            // A passed genParams takes precedence and is recorded into the state with the existing
            // seed. Otherwise the parameters are rebuilt from the saved creation state. With
            // neither, GenParams stays null.
            if (genParams != null)
            {
                SetGenParams(genParams, state.mapSeed);
            }
            else if (state.genParams != null)
            {
                GenParams = MapGenParams.GenerateParams(state.genParams);
            }

            if (state.islandsMapState != null)
            {
                IslandsMap = new IslandsMap(state.islandsMapState);
            }

            ObjectsManager = new ObjectsManager(state.objectsManager, this);
            UnitsManager = new UnitsManager(state.unitsManager, this);
            FloorHeightManager = new FloorHeightManager(this);
            CityManager = new CityManager(state.cityManager, this);
            HideDisplayByTagsManager = new HiddenDisplayObjectsManager(this);
            SewerPositionsManager = new VariationsDistributionManager(
                this,
                state.sewerPositoins,
                GameConfig.Config.GetChild("display.sewers.distribution", false));
            RandomDisplaySelectionsManager = new RandomDisplaySelectionsManager(this, state.randomDisplayManager);
            CitizenDisplayManager = new CitizenDisplayManager(this);

            DisableSystem = new DisabledObjectsSystem(this);
            WarningManager = new MapObjectWarningManager(this);
            PowerSystem = new PowerSystem(this);
            UpkeepSystem = new UpkeepSystem(this);

            ResourcesSystem = new ResourcesSystem(this);

            UpgradesManager = new UpgradesManager(this, state.upgradesManagerState);
            BuildingModulesManager = new BuildingModulesManager(this, state.modulesManagerState);
            ProductionSystem = new ProductionSystem(state.productionSystem, this, systemReferences.economyManager);
            ResearchSystem = new ResearchSystem(systemReferences.systemsManager.ResearchManager, this);
            ShieldWinSystem = new ShieldWinSystem(state.shieldWinSystem, this);
            SharedStorageManager = new SharedStorageManager(state.sharedStorage, this);
            
            ConstructionStorage = new ConstructionStorageSystem(this);

            // Note that the order is important as these will fire events so it has to have all the other things created already
            ConstructionSystem = new ConstructionSystem(this, ConstructionStorage);
            DistributionSystem = new ItemDistributionSystem(this, systemReferences.timeManager);
            
            // The graph manager is created before TransportSystem, which receives it as a
            // constructor argument.
            TransportGraphManager = new NewTransportGraphManager(this);
            WallsConnectionManager = new WallsConnectionManager(this);
            TransportSystem = new NewTransportSystem(state.transportState, this, TransportGraphManager);
            HarvesterTransportSystem = new HarvesterTransportSystem(this);
            BuildOnObjectManager = new BuildOnObjectManager(this);
            HealthRestoreSystem = new HealthRestoreSystem(this);
            LootPickupSystem = new LootPickupSystem(state.lootPickupSystem, this);
            TrapSystem = new TrapSystem(this);
            WeatherEffectsManager = new WeatherEffectsManager(state.weatherState);
            ExpeditionManager = new ExpeditionManager(this, state.expeditionManager);
            ComponentWithSimulateSystem = new ComponentWithSimulateSystem(this);

            // BlockedTilesManager has to exist before the raid, flow field, jump point search,
            // group move and player AI systems, because each of them takes it as a constructor
            // argument.
            BlockedTilesManager = new BlockedTilesManager(this);
            EnemyRaidSystem = new EnemyRaidSystem(state.spawnSystem, this, systemReferences.timeManager, BlockedTilesManager);

            AiSystem = new TurretAiSystem(this);
            AttackSystem = new AttackSystem(this);
            FlowFieldsManager = new FlowFieldsManager(this, BlockedTilesManager);
            JumpPointSearchManager = new JumpPointSearchManager(this, BlockedTilesManager);
            GroupMoveSystem = new GroupMoveSystemForce(this, BlockedTilesManager);
            // Raid AI gets a single target tile at the map center using integer halves; for
            // example, a 101x80 map targets (50, 40).
            RaidAiSystem = new RaidAiSystem(state.raidAiSystem, this, new List<GridPosition>{new GridPosition(Size.x /2 ,Size.y /2)});
            EnemyDefensiveAiSystem = new EnemyDefensiveAiSystem(this, TypesManager.Instance);
            PlayerAiSystem = new PlayerCharacterAiSystem(this, BlockedTilesManager, TypesManager.Instance);

            // The terrain array is sized from the saved id array rather than from Size, and each
            // id is resolved through TypesManager.GetById.
            terrains = new TerrainType[state.terrainIds.GetLength(0), state.terrainIds.GetLength(1)];
            for (int x = 0; x < state.terrainIds.GetLength(0); x++) {
                for (int y = 0; y < state.terrainIds.GetLength(1); y++) {
                    terrains[x,y] = TypesManager.Instance.GetById<TerrainType>(state.terrainIds[x,y]);
                }
            }
        }

        /// <summary>
        /// Caches objects, then units, then carts, preloads two type tables, applies a save cleanup
        /// and runs InitAfterCaching. The upgrade and module managers are notified only after
        /// IsFinishedCaching is set.
        /// </summary>
        private void CacheObjects()
        {
            ObjectsManager.CacheObjects();
            UnitsManager.CacheObjects();
            TransportSystem.CacheCarts();

            // Preload these so errors are throw when intended
            TypesManager.Instance.GetAllEntities<StatModifierType>();
            TypesManager.Instance.GetAllEntities<EntityFilterType>();

            // Applies only to saves last loaded with build numbers 490 through 495 inclusive, such
            // as 492; every enemy blocker object is then removed.
            if (SaveGameSystem.LastLoadedBuildNumber >= 490 && SaveGameSystem.LastLoadedBuildNumber <= 495)
            {
                // There was a bug that caused enemy blockers to be spawned in the base, just remove them
                MapObjectType blockerType = TypesManager.GetByKeyWithNull<MapObjectType>(ConfigConstants.ObjectEnemyBlocker);
                // ToArray snapshots the matching objects, so the removals do not alter the
                // sequence being iterated.
                foreach (MapObject obj in ObjectsManager.GetObjectsOfType(blockerType).ToArray())
                {
                    RemoveMapObject(obj);
                }
            }

            InitAfterCaching();
            
            UpgradesManager.ObjectsCached();
            BuildingModulesManager.ObjectsCached();
        }

        /// <summary>
        /// Initializes objects, then units, then the aggro and normal raid flow field systems, and
        /// raises IsFinishedCaching only after all of them.
        /// </summary>
        public void InitAfterCaching()
        {
            ObjectsManager.InitAfterCaching();
            UnitsManager.InitAfterCaching();
            
            RaidAiSystem.AggroRaidFlowFieldSystem.InitAfterCaching();
            RaidAiSystem.NormalRaidFlowFieldSystem.InitAfterCaching();
            
            IsFinishedCaching = true;
        }

        /// <summary>
        /// Queues the entity instead of removing it; the entity leaves the map when DoRemoveDelayed
        /// runs at the end of Simulate or in BeforeSavingGame.
        /// </summary>
        public void RemoveMapEntityDelayed(MapEntity entity)
        {
            delayedRemoves.Add(entity);
        }

        /// <summary>
        /// Dispatches by runtime type: units go to UnitsManager and map objects to ObjectsManager.
        /// Any other MapEntity is logged as an exception and left in place.
        /// </summary>
        public void RemoveMapEntity(MapEntity entity)
        {
            if (entity is Unit)
            {
                RemoveUnit(entity as Unit);
            }
            else if (entity is MapObject)
            {
                RemoveMapObject(entity as MapObject);
            }
            else
            {
                Debug.LogException(new LoggedException("Trying to remove map entity that is not supported of type: " + entity.GetType()));
            }
        }

        public MapObject AddMapObject(MapObjectState objState)
        {
            return ObjectsManager.AddObject(objState);
        }

        public void RemoveMapObject(MapObject obj)
        {
            ObjectsManager.RemoveObject(obj);
        }

        public Unit AddUnit(UnitState unitState)
        {
            return UnitsManager.AddObject(unitState);
        }

        public void RemoveUnit(Unit unit)
        {
            UnitsManager.RemoveObject(unit);
        }

        /// <summary>
        /// No bounds check is made, so tileX and tileY must lie inside the terrain array or the
        /// indexing throws.
        /// </summary>
        public TerrainType GetTerrainIntile(int tileX, int tileY) {
            return terrains[tileX, tileY];
        }


        /// <summary>
        /// Steps every map system once per tick in a fixed sequence. Queued removals are flushed
        /// only after all systems have run, so an entity queued during this tick is still present
        /// for the systems that follow in the same tick.
        /// </summary>
        public void Simulate(float deltaTime, float unscaledTime)
        {
            PowerSystem.Simulate(deltaTime, unscaledTime);
            HealthRestoreSystem.Simulate(deltaTime, unscaledTime);
            TransportGraphManager.Simulate(deltaTime);
            WallsConnectionManager.Simulate(deltaTime);
            TransportSystem.Simulate(deltaTime);
            HarvesterTransportSystem.Simulate(deltaTime, unscaledTime);
            LootPickupSystem.Simulate(deltaTime, unscaledTime);
            WeatherEffectsManager.Simulate(deltaTime, unscaledTime);
            ExpeditionManager.Simulate(deltaTime, unscaledTime);
            UpkeepSystem.Simulate(deltaTime, unscaledTime);

            ProductionSystem.Simulate(deltaTime, unscaledTime);

            ResearchSystem.Simulate(deltaTime, unscaledTime);
            ShieldWinSystem.Simulate(deltaTime, unscaledTime);
            ResourcesSystem.Simulate(deltaTime, unscaledTime);
            
            ConstructionSystem.Simulate(deltaTime, this);
            BlockedTilesManager.Simulate(deltaTime, unscaledTime);
            CityManager.Simulate(deltaTime, unscaledTime);

            AiSystem.Simulate(deltaTime);
            AttackSystem.Simulate(deltaTime);
            EnemyRaidSystem.Simulate(deltaTime, unscaledTime);

            RaidAiSystem.Simulate(deltaTime);
            EnemyDefensiveAiSystem.Simulate(deltaTime);
            PlayerAiSystem.Simulate(deltaTime, unscaledTime);
            GroupMoveSystem.Simulate(deltaTime);

            ComponentWithSimulateSystem.Simulate(deltaTime, unscaledTime);

            CitizenDisplayManager.Simulate(deltaTime, unscaledTime);

            DoRemoveDelayed();

            // The game-over check runs after the removals, so a command center queued this tick
            // already counts as gone. With none left, the game ends, and the stranded achievement
            // is set first if the fuel on hand is below the takeoff cost.
            MapObjectType commandCenter = TypesManager.GetByKeyWithNull<MapObjectType>(ConfigConstants.ObjectCommandCenter);
            if (ObjectsManager.GetObjectsOfType(commandCenter).IsEmpty())
            {
                if (TakeoffManager.GetFuelHave() < TakeoffManager.TakeoffCosts)
                {
                    SystemsManager.Instance.AchievementsManager.SetAchievement("stranded");
                }

                SystemsManager.Instance.SetGameOver();
            }
        }

        public bool IsInBounds(GridPosition pos)
        {
            return IsInBounds(pos.x, pos.y);
        }

        public bool IsInBounds(int x, int y)
        {
            // Checks against state.size, which gives the same dimensions as Size.
            return MapUtils.IsInBounds(x, y, state.size.x, state.size.y);
        }

        /// <summary>
        /// Returns null for a null reference or an unknown entity class; otherwise the lookup goes
        /// to the manager for that class.
        /// </summary>
        public T GetComponentFromRef<T>(MapEntityComponentRefState reference) where T:class, IMapEntityComponent
        {
            if (reference == null)
                return null;

            switch (reference.entityType)
            {
                case MapEntityClassEnum.MapObject:
                    return ObjectsManager.GetComponentFromRef<T>(reference);
                case MapEntityClassEnum.Unit:
                    return UnitsManager.GetComponentFromRef<T>(reference);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Casting through MapEntity lets a MapObject or Unit result convert to the generic T. A
        /// null lookup stays null, but an entity whose type is not T makes the cast throw.
        /// </summary>
        public T GetObjectFromRef<T>(MapEntityComponentRefState reference) where T : MapEntity
        {
            if (reference == null)
                return null;

            switch (reference.entityType)
            {
                case MapEntityClassEnum.MapObject:
                    return (T)(MapEntity)ObjectsManager.GetObjectById(reference.objectId);
                case MapEntityClassEnum.Unit:
                    return (T)(MapEntity)UnitsManager.GetObjectById(reference.objectId);
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Chooses the manager by pattern match on the entity's class, mirroring RemoveMapEntity;
        /// unsupported classes log an exception and return null.
        /// </summary>
        public IMapEntityManager GetEntityManager(MapEntity entity)
        {
            switch (entity)
            {
                case MapObject mapObject:
                    return ObjectsManager;
                case Unit unit:
                    return UnitsManager;
                default:
                    Debug.LogException(new LoggedException("Trying to get manager for entity that is not supported of type: " + entity.GetType()));
                    return null;
            }
        }

        /// <summary>
        /// Returns the objects in the tile whose type carries a BlockAround component, materialized
        /// into a list.
        /// </summary>
        public IEnumerable<MapObject> GetPossibleBlockersInTileObj(GridPosition pos)
        {
            return ObjectsManager.GetObjectsInTile(pos).Where(x => x.Type.TypeComponents.GetComponentOfType<MapObjTypeComponentBlockAround>() != null).ToList();
        }

        /// <summary>
        /// Unlike GetPossibleBlockersInTileObj, this returns the BlockAround type components
        /// themselves as tag holders rather than the objects. It also appends the tile's terrain
        /// unless includeTerrain is false, and in that case pos must be in bounds.
        /// </summary>
        public IEnumerable<IHasTags> GetPossibleBlockersInTile(GridPosition pos, bool includeTerrain = true)
        {
            List<IHasTags> blockers = ObjectsManager.GetObjectsInTile(pos)
                .Select(x => x.Type.TypeComponents.GetComponentOfType<MapObjTypeComponentBlockAround>()).Where(x => x != null)
                .Cast<IHasTags>().ToList();

            if (includeTerrain) {blockers.Add(terrains[pos.x,pos.y]);}

            return blockers;
        }

        /// <summary>
        /// Raised with the affected positions after either SetTerrains overload has written both
        /// terrain arrays.
        /// </summary>
        public event Action<IEnumerable<GridPosition>> onTerrainsChanged;

        /// <summary>
        /// Writes each entry to the resolved array and to the saved ids, then reports every key,
        /// whether or not its terrain actually differed.
        /// </summary>
        public void SetTerrains(Dictionary<GridPosition, TerrainType> changedTerrains)
        {
            foreach (KeyValuePair<GridPosition, TerrainType> kvp in changedTerrains)
            {
                GridPosition pos = kvp.Key;
                terrains[pos.x, pos.y] = kvp.Value;
                state.terrainIds[pos.x, pos.y] = kvp.Value.Id;
            }
            DispatchTerrainChanged(changedTerrains.Keys);
        }

        /// <summary>
        /// Overwrites the whole map but reports only tiles whose id changed, so the comparison must
        /// run before the overwrite. For example, if only (3, 4) goes from id 1 to id 2, the event
        /// receives just (3, 4). The loops use Size, so terrainIds must be at least that large.
        /// </summary>
        public void SetTerrains(int[,] terrainIds)
        {
            HashSet<GridPosition> changedTerrains = new HashSet<GridPosition>();
            for (int x = 0; x < Size.x; x++)
            {
                for (int y = 0; y < Size.y; y++)
                {
                    if (terrains[x, y].Id != terrainIds[x, y])
                    {
                        changedTerrains.Add(new GridPosition(x, y));
                    }
                    terrains[x, y] = TypesManager.GetByIdWithNull<TerrainType>(terrainIds[x, y]);
                    state.terrainIds[x, y] = terrainIds[x, y];
                }
            }
            DispatchTerrainChanged(changedTerrains);
        }

        protected void DispatchTerrainChanged(IEnumerable<GridPosition> changedTerrains)
        {
            if (onTerrainsChanged != null) {onTerrainsChanged(changedTerrains);}
        }

        /// <summary>
        /// Flushes queued removals so that entities marked for removal are not written into the
        /// save.
        /// </summary>
        public void BeforeSavingGame()
        {
            DoRemoveDelayed();
        }

        /// <summary>
        /// The list is cleared after the loop rather than during it, because changing a List while
        /// enumerating it throws.
        /// </summary>
        protected void DoRemoveDelayed()
        {
            foreach (MapEntity entityToRemove in delayedRemoves)
            {
                RemoveMapEntity(entityToRemove);
            }
            delayedRemoves.Clear();
        }
        
        /// <summary>
        /// Updates the saved state and rebuilds IslandsMap from it, so the two stay in step.
        /// </summary>
        public void SetIslandsMap(IslandsMap.State islandsMapState)
        {
            state.islandsMapState = islandsMapState;
            IslandsMap = new IslandsMap(islandsMapState);
        }

        public void SetRaidPlan(MapGenParams genParams)
        {
            EnemyRaidSystem.InitNewMap(genParams);
        }

        /// <summary>
        /// Stores a serializable creation state of the params and the seed in the map state, and
        /// keeps the live object in GenParams.
        /// </summary>
        public void SetGenParams(MapGenParams genParams, int seed)
        {
            state.genParams = new MapGenParams.CreationState(genParams);
            state.mapSeed = seed;
            GenParams = genParams;
        }

        /// <summary>
        /// The old manager gets BeforeDestroy before it is replaced. The new random state is stored
        /// in the map state first, so the replacement is built on the same object that will be
        /// saved.
        /// </summary>
        public void ResetExpeditionOptions(MapGenParams genParams)
        {
            ExpeditionManager?.BeforeDestroy();
            
            state.expeditionManager = ExpeditionManager.State.GenerateNewStateRandom(genParams);
            ExpeditionManager = new ExpeditionManager(this, state.expeditionManager);
        }

        /// <summary>
        /// Notifies loot pickup, weather and achievements that a new map has begun.
        /// </summary>
        public void MapSwitched()
        {
            LootPickupSystem.NewMapGenerated();
            WeatherEffectsManager.NewMapGenerated();
            SystemsManager.Instance.AchievementsManager.NewMapStarted(this);
        }

        /// <summary>
        /// Applies each trait's modifiers to the player unit and skips traits without modifiers.
        /// Repeat calls only log and return because of traitModifiersApplied.
        /// </summary>
        public void ApplyTraitModifiers()
        {
            if (traitModifiersApplied)
            {
                Debug.Log("Not applying trait modifiers - already applied");
                return;
            }
            traitModifiersApplied = true;
            Debug.Log("Applying map traits: " + GenParams.mapTraits.Select(x=>x.Key).JoinString(", "));
            foreach (MapTraitType mapTraitType in GenParams.mapTraits)
            {
                if (mapTraitType.Modifiers != null)
                {
                    ModifiersManager.Instance.SetModifiers(PlayerCharacter.Instance.PlayerUnit, mapTraitType.Modifiers, true, true);
                }
            }
        }

        /// <summary>
        /// Stops the raid AI, group movement and enemy defensive AI, skipping any that are null.
        /// </summary>
        public void Stop()
        {
            Debug.Log("Stopping map threads");
            RaidAiSystem?.Stop();
            GroupMoveSystem?.Stop();
            EnemyDefensiveAiSystem?.Stop();
        }
    }
}
