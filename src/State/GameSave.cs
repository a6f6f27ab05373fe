/*
 * Serializable save-game data: GameState gathers the state of the game-wide managers and systems
 * plus run-wide values, MapState does the same for one map, and the entity states carry ids, world
 * positions, type ids and component lists. Constructors allocate empty sub-states so a new game or
 * map starts with those sections set. Serialization callbacks fill temporary fields just before
 * writing and clear them afterward, while deserialization callbacks replace sections a loaded save
 * lacks with fresh empty states. MapEntityManagerState does not write its entity dictionary
 * directly; it converts it to arrays for writing and rebuilds it from them on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Infrastructure;

namespace RalsaNo.State
{
    /// <summary>
    /// Root object of a save; manager sections come first, then values for the whole run.
    /// </summary>
    [Serializable]
    public class GameState
    {
		//managers
		public Infrastructure.TypeIdsManagerState typeIdsManagerState;
		public Infrastructure.ObjectIdsManagerState objectIdsManagerState;
        /// <summary>
        /// A separate instance of the same state type as objectIdsManagerState, created in the
        /// constructor next to it.
        /// </summary>
        public Infrastructure.ObjectIdsManagerState unitIdsManagerState;
        public TimeManagerState timeManagerState;
		public MapManagerState mapManagerState;
		public GlobalStorageSystem.State globalStorageSystemState;
		public ResearchManager.State researchManagerState;
		public ArcheologyManager.State archeologyManagerState;
		public PassiveIncomeSystem.State passiveIncomeState;
		public BuildManagerState buildManagerState;
		public MissionSystem.State missionSystemState;
		public ActiveAbilitiesManager.State activeAbilitiesManagerState;
		public PlayerCharacter.State playerCharacterState;
		public StatusEffectsSystem.State statusEffectsState;
		public GamepediaWindowScript.SeenState gamepediaSeenState;
		public ModifiersManager.State modifiersManagerState;
		public PermanentModifiersManager.State permanentModifiersState;
		public CouncilManager.State councilManagerState;
		/// <summary>
		/// OnDeserializedMethod reads gameStats.completedExpeditions without checking gameStats
		/// itself, so a loaded save must contain gameStats.
		/// </summary>
		public GameStatistics gameStats;
		public ScoreManager.State scoreManagerState;
		public CraftingManager.State craftingManagerState;
		public DifficultyManager.State difficultyManagerState;
		public HudItemCountScript.State itemCountState;
		public AchievementsManager.State achievements;
		/// <summary>
		/// Free-form values under string keys; the load callback replaces a missing dictionary with
		/// an empty one.
		/// </summary>
		public Dictionary<string, object> customVals;

		//state
		public string tribeKey;
		public bool tutorialFinished;
        public int seed;
		public int playerKills;
		/// <summary>
		/// The load callback also replaces a null set with an empty one.
		/// </summary>
		public HashSet<uint> ruinsInteractions = new HashSet<uint>();
		public bool gameWon;
		public bool needShowLanding;
		public bool incompatibleModFlag;
		public bool incompatibleSaveFlag;
		/// <summary>
		/// New games start with this set to true; a loaded save keeps the value it stored.
		/// </summary>
		public bool increasingDifficulty;
		public bool tutorialsDisabled;
		public string cityName;
		public string ironmanSaveName;
		/// <summary>
		/// Holds bytes only around a save or after a load: OnSerializingMethod fills it from the
		/// camera, ClearSerializationData clears it after writing, and OnDeserializedMethod hands
		/// it to CameraFogRender.
		/// </summary>
		public byte[] seenTexture;
		public string[] gameModes;

		/// <summary>
		/// Builds a fresh game with every manager section and gameStats allocated; strings such as
		/// tribeKey and cityName stay null until set, and mapManagerState.cityMap starts null.
		/// </summary>
		public GameState()
        {
			//init managers
			typeIdsManagerState = new Infrastructure.TypeIdsManagerState();
			objectIdsManagerState = new Infrastructure.ObjectIdsManagerState();
			unitIdsManagerState = new Infrastructure.ObjectIdsManagerState();
            timeManagerState = new TimeManagerState();
			mapManagerState = new MapManagerState();
			globalStorageSystemState = new GlobalStorageSystem.State();
			researchManagerState = new ResearchManager.State();
			archeologyManagerState = new ArcheologyManager.State();
			passiveIncomeState = new PassiveIncomeSystem.State();
			buildManagerState = new BuildManagerState();
			missionSystemState = new MissionSystem.State();
			activeAbilitiesManagerState = new ActiveAbilitiesManager.State();
			playerCharacterState = new PlayerCharacter.State();
			statusEffectsState = new StatusEffectsSystem.State();
			gamepediaSeenState = new GamepediaWindowScript.SeenState();
			modifiersManagerState = new ModifiersManager.State();
			permanentModifiersState = new PermanentModifiersManager.State();
			councilManagerState = new CouncilManager.State();
			scoreManagerState = new ScoreManager.State();
			craftingManagerState = new CraftingManager.State();
			difficultyManagerState = new DifficultyManager.State();
			itemCountState = new HudItemCountScript.State();
			customVals = new Dictionary<string, object>();
			achievements = new AchievementsManager.State();

			//init vars
			gameStats = new GameStatistics();
            tutorialsDisabled = false;
			tutorialFinished = false;
			// Only this flag differs from its field default; the two false assignments above match
			// the defaults.
			increasingDifficulty = true;
		}

		/// <summary>
		/// Runs just before the object is written and captures the camera's seen texture, or null
		/// when there is no SystemsManager instance or no camera script, so it is written with the
		/// rest of the state.
		/// </summary>
		[OnSerializing]
		private void OnSerializingMethod(StreamingContext ctx)
		{
			seenTexture = SystemsManager.Instance?.CameraScript?.GetSeenTexture();
		}

		/// <summary>
		/// Runs after writing and drops the texture bytes so the game state no longer holds the
		/// array.
		/// </summary>
		[OnSerialized]
		private void ClearSerializationData(StreamingContext ctx)
		{
			seenTexture = null;
		}

		/// <summary>
		/// After loading, passes the texture bytes to CameraFogRender's static field, then fills in
		/// defaults for values a save may lack. seenTexture itself is not cleared here, so it keeps
		/// the loaded bytes until the next save's OnSerialized.
		/// </summary>
		[OnDeserialized]
		private void OnDeserializedMethod(StreamingContext context)
		{
			CameraFogRender.loadedSeenTexBytes = seenTexture;
			
			// A null or empty tribe key falls back to "scavengers".
			if (string.IsNullOrEmpty(tribeKey))
            {
				tribeKey = "scavengers";
            }
			//add later for old saves:
			if (itemCountState == null)
			{
				itemCountState = new HudItemCountScript.State();
			}
			if (modifiersManagerState == null)
			{
				//fix between games where there's no modifiers manager in a save
				modifiersManagerState = new ModifiersManager.State();
			}
			// Only the dictionary inside gameStats is checked here; gameStats is dereferenced as
			// it stands.
			if (gameStats.completedExpeditions == null)
			{
				gameStats.completedExpeditions = new Dictionary<string, int>();
			}
			if (missionSystemState == null)
			{
				missionSystemState = new MissionSystem.State();
			}
			if (councilManagerState == null)
			{
				councilManagerState = new CouncilManager.State();
			}

			if (archeologyManagerState == null)
			{
				archeologyManagerState = new ArcheologyManager.State();
			}

			if (passiveIncomeState == null)
			{
				passiveIncomeState = new PassiveIncomeSystem.State();
			}

			if (customVals == null)
			{
				customVals = new Dictionary<string, object>();
			}
			//backward compatibility check
			if (ruinsInteractions == null)
			{
				ruinsInteractions = new HashSet<uint>();
			}

			if (achievements == null)
			{
				achievements = new AchievementsManager.State();
			}
			
		}
	}

	/// <summary>
	/// Counters for the run; completedExpeditions maps a string key to an int and is restored by
	/// GameState's load callback when missing.
	/// </summary>
	[Serializable]
	public class GameStatistics
    {
		public int hitSignsDestroyed;
		public int skillsAssigned;
		public int buildingsUpgraded;
		public Dictionary<string, int> completedExpeditions = new Dictionary<string, int>();
	}

	/// <summary>
	/// Item amounts as a dictionary of ItemInstanceState; in the form built from a dictionary, each
	/// key is the item type's Id and the value repeats that Id with the amount.
	/// </summary>
	[Serializable]
	public class InventoryState
	{
		public Dictionary<int, ItemInstanceState> items;
		public bool ignoreGlobals;

		public InventoryState()
        {
			items = new Dictionary<int, ItemInstanceState>();
        }

		/// <summary>
		/// Converts a type-to-amount map, e.g. an item type with Id 3 and amount 10 becomes key 3
		/// with (typeId 3, amount 10). ToDictionary throws if two item types share an Id, and
		/// ignoreGlobals stays false.
		/// </summary>
		public InventoryState(Dictionary<ItemType, int> dict)
        {
			items = dict.ToDictionary(x => x.Key.Id, x => new ItemInstanceState(x.Key.Id, x.Value));
        }

		/// <summary>
		/// Same as the parameterless constructor, then sets ignoreGlobals.
		/// </summary>
		public InventoryState(bool ignoreGlobals):this()
        {
			this.ignoreGlobals = ignoreGlobals;
        }
	}
	[Serializable]
	public class ItemInstanceState
	{
		public int typeId;
		public int amount;

		public ItemInstanceState(int typeId, int amount)
        {
			this.typeId = typeId;
			this.amount = amount;
        }
	}
    /// <summary>
    /// Holds entity states by uint id. The dictionary is not written itself: OnSerializingMethod
    /// builds the _ids and _entities arrays from it through ToArrays, and OnDeserializedMethod
    /// rebuilds the dictionary from those arrays through ArraysToDict.
    /// </summary>
    [Serializable]
    public class MapEntityManagerState
    {
        /// <summary>
        /// Marked NonSerialized, so a loaded object gets this dictionary only from
        /// OnDeserializedMethod, not from the constructor.
        /// </summary>
        [NonSerialized]
        public Dictionary<uint, Infrastructure.GameEntityState> objectStates;
		Infrastructure.GameEntityState[] _entities;
		uint[] _ids;

		public MapEntityManagerState()
		{
			objectStates = new Dictionary<uint, Infrastructure.GameEntityState>();
		}


		[OnSerializing]
		void OnSerializingMethod(StreamingContext ctx)
		{
			// Only entries whose ShouldSave is true reach the arrays, so an entity such as a
			// MapObjectState created with shouldSave false is left out of the save and absent
			// after load.
			objectStates?.Where(x => x.Value.ShouldSave).ToDictionary(x => x.Key, x => x.Value).ToArrays(out _ids, out _entities);
		}

		/// <summary>
		/// Drops the temporary arrays after writing so only the dictionary holds the entities.
		/// </summary>
		[OnSerialized]
		private void ClearSerializationData(StreamingContext ctx)
		{
			_entities = null;
			_ids = null;
		}

		[OnDeserialized]
		private void OnDeserializedMethod(StreamingContext context)
        {
			objectStates = _ids.ArraysToDict(_entities);
			// Clears the arrays right after rebuilding so they are not kept alongside the
			// dictionary.
			ClearSerializationData(context);
		}
	}

    /// <summary>
    /// An entity state with a world position; the components list may be null and is passed on to
    /// the base constructor.
    /// </summary>
    [Serializable]
    public class MapEntityState:Infrastructure.GameEntityState
    {
        public MapEntityState(uint id, Infrastructure.WorldPosition worldPosition, List<Infrastructure.GameComponentState> components = null) : base(id, components)
        {
            this.worldPosition = worldPosition;
        }

        public Infrastructure.WorldPosition worldPosition;

	}

    /// <summary>
    /// cityMap starts null and worldDifficulty starts at 1 in a newly created object.
    /// </summary>
    [Serializable]
    public class MapManagerState
	{
		public MapState cityMap = null;
		public int mapNumber;

		public float timeInDifficulty;

		public int worldDifficulty = 1;
	}

    /// <summary>
    /// A typed map entity state with a rotation made non-negative in the constructor and a flag for
    /// each instance that decides whether MapEntityManagerState writes it.
    /// </summary>
    [Serializable]
    public class MapObjectState : TypedMapEntityState
    {
        public int rotation;
        /// <summary>
        /// Returns the flag given to the constructor, which defaults to true.
        /// </summary>
        public override bool ShouldSave => shouldSave;
        protected bool shouldSave = true;
		
        public MapObjectState(uint id, int typeId, Infrastructure.WorldPosition centerPosition, int rotation, List<Infrastructure.GameComponentState> components, bool shouldSave = true) : base(id, typeId, centerPosition, components)
        {
            this.shouldSave = shouldSave;
            // Adds 4 until rotation is non-negative, e.g. -1 becomes 3 and -6 becomes -2 then 2;
            // values of 4 or more are kept as given, so 5 stays 5.
            while(rotation < 0)
            {
                rotation += 4;
            }
            this.rotation = rotation;
        }
    }

    /// <summary>
    /// Per-map save: size, terrain id grid, seed and the state of each map-level system. The
    /// constructor allocates all system sections except islandsMapState and genParams, which stay
    /// null until set.
    /// </summary>
    [Serializable]
    public class MapState
    {
		public Infrastructure.GridPosition size;
		public ObjectsManagerState objectsManager;
		public UnitsManagerState unitsManager;
		public NewTransportSystem.State transportState;
		public RaidAiSystemState raidAiSystem;
		public FlowFieldMoveSystemState flowFieldMoveSystem;

		public ProductionSystemState productionSystem;
		public VariationsDistributionManager.State sewerPositoins;
		public RandomDisplaySelectionsManager.State randomDisplayManager;
		public SharedStorageManager.State sharedStorage;
		public EnemyRaidSystem.State spawnSystem;
		public Infrastructure.IslandsMap.State islandsMapState;
		public MapGenParams.CreationState genParams;

		public int mapSeed;
		/// <summary>
		/// The caller's array is stored as is, so later changes to that array show here.
		/// </summary>
		public int[,] terrainIds;
		public UpgradesManager.State upgradesManagerState;
        public BuildingModulesManager.State modulesManagerState;
        public CityManager.State cityManager;
        public LootPickupSystem.State lootPickupSystem;
		public WeatherEffectsManager.State weatherState;
		public ExpeditionManager.State expeditionManager;

		public ShieldWinSystem.State shieldWinSystem;

		public MapState(Infrastructure.GridPosition size, int[,] terrainIds)
        {
            this.size = size;
            this.terrainIds = terrainIds;
			objectsManager = new ObjectsManagerState();
            unitsManager = new UnitsManagerState();
			transportState = new NewTransportSystem.State();
			raidAiSystem = new RaidAiSystemState();
            flowFieldMoveSystem = new FlowFieldMoveSystemState();
            productionSystem = new ProductionSystemState();
			randomDisplayManager = new RandomDisplaySelectionsManager.State();
            sharedStorage = new SharedStorageManager.State();
			sewerPositoins = new VariationsDistributionManager.State();
			cityManager = new CityManager.State();
			spawnSystem = new EnemyRaidSystem.State();
			upgradesManagerState = new UpgradesManager.State();
			modulesManagerState = new BuildingModulesManager.State();
            lootPickupSystem = new LootPickupSystem.State();
            weatherState = new WeatherEffectsManager.State();
            expeditionManager = new ExpeditionManager.State();
            shieldWinSystem = new ShieldWinSystem.State();
		}

		/// <summary>
		/// Restores five sections absent from older saves with empty states; the other sections are
		/// taken as saved.
		/// </summary>
		[OnDeserialized]
		void OnDeserializedMethod(StreamingContext context)
        {
            //for backward compatibility
            if (lootPickupSystem == null)
            {
                lootPickupSystem = new LootPickupSystem.State();
            }

			if (weatherState == null)
			{
				weatherState = new WeatherEffectsManager.State();
			}

			if (expeditionManager == null)
			{
				expeditionManager = new ExpeditionManager.State();
			}

			if (modulesManagerState == null)
            {
				modulesManagerState = new BuildingModulesManager.State();
			}

			if (shieldWinSystem == null)
            {
				shieldWinSystem = new ShieldWinSystem.State();
            }
		}
    }

    /// <summary>
    /// A MapEntityManagerState subtype with no members of its own; MapState holds one as
    /// objectsManager.
    /// </summary>
    [Serializable]
    public class ObjectsManagerState: MapEntityManagerState
    {
        public ObjectsManagerState()
        {
        }
    }

    /// <summary>
    /// Maps a uint id to component reference states under string keys.
    /// </summary>
    [Serializable]
    public class ProductionChoicesManagerState
    {
        public Dictionary<uint, Dictionary<string, MapEntityComponentRefState>> selectedProductions;
        public ProductionChoicesManagerState()
        {
            selectedProductions = new Dictionary<uint, Dictionary<string, MapEntityComponentRefState>>();
        }
    }

    [Serializable]
    public class ProductionSystemState
    {
        public ProductionChoicesManagerState choicesState;

        public ProductionSystemState()
        {
            choicesState = new ProductionChoicesManagerState();
        }
    }

    /// <summary>
    /// Has no fields; MapState still allocates one for each new map.
    /// </summary>
    [Serializable]
    public class RaidAiSystemState
    {
        public RaidAiSystemState()
        {
        }
    }

	/// <summary>
	/// Base for identifiable state objects whose key is produced lazily: the first read of Key
	/// while the id is empty calls SetId, and later reads return the stored value.
	/// </summary>
	[Serializable]
	public abstract class StateObjectBase: Infrastructure.IIdentifiable
	{
		private string id;
		public virtual string Key
		{
			get
			{
				// If SetId leaves the id null or empty, the getter returns that empty value and
				// the next read calls SetId again.
				if (string.IsNullOrEmpty(id))
				{
					SetId();
				}
				return id;
			}
			protected set { id = value; }
		}

		protected abstract void SetId();
	}

	/// <summary>
	/// Four float time values, all zeroed in the constructor.
	/// </summary>
	[Serializable]
    public class TimeManagerState
    {
		public float gameTime;
        public float threatTime;
        public float timeInMap;
        public float realTimeInGame;
        public TimeManagerState()
        {
            gameTime = 0;
            threatTime = 0;
            timeInMap = 0;
            realTimeInGame = 0;
        }
	}

    /// <summary>
    /// A cart's saved state. The constructor passes null components to the base, records the start
    /// world position and its grid cell as currentSourcePosition, and marks the cart as both moving
    /// and pending.
    /// </summary>
    [Serializable]
    public class TransportSystemCartState: MapEntityState
    {
        public InventoryState contents;
        public Infrastructure.GridPosition currentSourcePosition;
        public Infrastructure.WorldPosition moveStartWorldPosition;
        /// <summary>
        /// The queue passed in is stored, not copied, so dequeuing through either reference changes
        /// both.
        /// </summary>
        public Queue<Infrastructure.GridPosition> path; 
        public MapObjectComponentRefState sourceComponent;
        public MapObjectComponentRefState targetComponent;
        public bool moving;
        public bool pending;

        public TransportSystemCartState(uint id, InventoryState contents, Infrastructure.WorldPosition worldPosition, Queue<Infrastructure.GridPosition> path, MapObjectComponentRefState sourceComponent, MapObjectComponentRefState targetComponent) : base(id, worldPosition, null)
        {
            this.contents = contents;
            moveStartWorldPosition = worldPosition;
            currentSourcePosition = worldPosition.ToGridPosition();
            this.path = path;
            this.sourceComponent = sourceComponent;
            this.targetComponent = targetComponent;
            moving = true;
            this.pending = true;
        }
    }

    [Serializable]
    public class TransportSystemState
    {
        public HashSet<TransportSystemCartState> carts;
        public float timeSinceTick;
        public uint nextCartId;

        public TransportSystemState()
        {
            carts = new HashSet<TransportSystemCartState>();
            timeSinceTick = 0f;
            nextCartId = 1; //0 is null
        }
    }
    /// <summary>
    /// A map entity state that adds an int type id; MapObjectState and UnitState build on it.
    /// </summary>
    [Serializable]
    public class TypedMapEntityState : MapEntityState
    {
        public int typeId;

        public TypedMapEntityState(uint id, int typeId, Infrastructure.WorldPosition centerPosition, List<Infrastructure.GameComponentState> components) : base(id, centerPosition, components)
        {
            this.typeId = typeId;
        }
    }
    /// <summary>
    /// Adds nothing beyond a typed map entity state.
    /// </summary>
    [Serializable]
    public class UnitState : TypedMapEntityState
    {
        public UnitState(uint id, int typeId, Infrastructure.WorldPosition centerPosition, List<Infrastructure.GameComponentState> components) : base(id, typeId, centerPosition, components)
        {
        }
    }
    /// <summary>
    /// A MapEntityManagerState subtype with no members of its own; MapState holds one as
    /// unitsManager.
    /// </summary>
    [Serializable]
    public class UnitsManagerState: MapEntityManagerState
    {
        public UnitsManagerState()
        {
        }
    }

}
