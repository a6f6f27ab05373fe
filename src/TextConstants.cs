/*
 * Collects the string constants shared across the game: entity filter tags, localisation key
 * patterns, resource folder paths, prefab and icon names, sound and animation names, colour codes,
 * mission keys and a player-prefs key. Entries containing "{0}" or "{1}" are composite format
 * patterns whose placeholders are filled with keys. The four read-only properties differ from the
 * rest: they look up localised text through TextUtils.GetText on every read instead of holding a
 * fixed value. All other members are const, so their values are built into calling code at compile
 * time and changing one needs those callers rebuilt.
 */
using Infrastructure;

namespace RalsaNo
{
	public static class TextConstants
	{
		/// <summary>
		/// Attack tags on the player and enemy sides. The values are lowercase words.
		/// </summary>
		public const string TempPlayerAttackTag = "player";
		public const string TempEnemyAttackTag = "enemy";

		/// <summary>
		/// Filter tags are lowercase and hyphenated. Code comparing them by string must use the
		/// exact values, not the constant names; the first one, for example, is "block-unit".
		/// </summary>
		public const string TempBlockPlayerUnit = "block-unit";
		public const string TempEntityFilterBlockEnemy = "block-enemy";
		public const string TempEntityFilterBlockEnemyMovement = "block-enemy-movement";
		public const string TempEntityFilterBlockEnemySpawn = "block-enemy-spawn";
		public const string TempEntityFilterBlockPlayer = "block-player";
		public const string TempEntityFilterBlockTransporter = "block-transporter";

		/// <summary>
		/// A two-placeholder pattern: formatting it with "items" and "wood" gives "items.wood".
		/// </summary>
		public const string KeyMapEntity = "{0}.{1}";
		public const string KeyName = "{0}.name";
		public const string KeyDesc = "{0}.desc";
		/// <summary>
		/// With "mapobjects" and "lamppost" this gives "mapobjects.lamppost.name", the same shape
		/// KeyConstructionName builds from one key.
		/// </summary>
		public const string KeyMapEntityName = "{0}.{1}.name";
		public const string KeyConstructionName = "mapobjects.{0}.name";
		public const string KeyConstructionCategoryName = "objcategory.{0}.name";
		public const string KeyResourceName = "resources.{0}.name";
		public const string KeyItemName = "items.{0}.name";
		public const string KeyCrafting = "crafting.{0}";
		/// <summary>
		/// Same pattern as KeyItemName, so production names resolve in the "items" key space.
		/// </summary>
		public const string KeyProductionName = "items.{0}.name";
		public const string KeyResearchName = "research.{0}.name";

        /// <summary>
        /// The full and short key texts differ only in the "keys" versus "keys-short" segment.
        /// </summary>
        public const string KeyKeyCode = "keymapping.keys.{0}";
		public const string KeyKeyCodeShort = "keymapping.keys-short.{0}";

		/// <summary>
		/// The warning text and hover patterns take the same id, so one warning key yields both
		/// entries.
		/// </summary>
		public const string KeyMainButtonHover = "hud.buttons.{0}";
		public const string KeyWarningText= "hud.warnings.{0}.text";
		public const string KeyWarningHover= "hud.warnings.{0}.hover";

		/// <summary>
		/// Properties rather than const because each read calls TextUtils.GetText and returns the
		/// text for the current language.
		/// </summary>
		public static string Costs => TextUtils.GetText("general.costs");
		public static string Upkeep => TextUtils.GetText("widgets.upkeep.hover-title");
		public static string Production => TextUtils.GetText("general.production");
		public static string GlobalStorage => TextUtils.GetText("general.globalstorage");

		/// <summary>
		/// Tag strings, again matched by their hyphenated values.
		/// </summary>
		public const string TagBlockLight = "moves-light";
		public const string TagCancelEdge = "cancel-edge";

		/// <summary>
		/// Folder paths are relative, use forward slashes and have no trailing separator.
		/// </summary>
		public const string DirCursorResource = "Textures/Cursors";
		public const string DirPrefabs = "Prefabs";
		public const string DirMarkerPrefabs = "Markers";
		/// <summary>
		/// Holds DirPrefabs and DirMarkerPrefabs joined by "/". It has to be edited by hand
		/// whenever either of those changes.
		/// </summary>
		public const string DirMarkerPrefabsFull = "Prefabs/Markers";
		public const string DirMapObjectPrefabs = "Prefabs/MapObjects";
		public const string DirMinimapPrefabs = "Prefabs/Minimap";
		public const string DirWallPrefabs = "Prefabs/MapObjects/Walls";
		public const string DirUnitPrefabs = "Prefabs/Units";
		public const string DirOtherPrefabs = "Prefabs/Other";
		public const string DirEffectsPrefabs = "Prefabs/Effects";
		public const string DirProjectilePrefabs = "Prefabs/Projectiles";
		public const string DirMechPrefabs = "Prefabs/Mech";
		/// <summary>
		/// Has the same value as DirPrefabs.
		/// </summary>
		public const string DirGraphicEffects = "Prefabs";
		public const string DirTerrainTextures = "Textures/Terrains";
		public const string DirMapEntityTextures = "Textures/MapEntities";
		public const string DirItemCartPrefabs = "Prefabs/CartItems";
		public const string DirTutorialImages = "Textures/Tutorial";

		public const string DirButtonSprites = "Sprites/Buttons";
		public const string DirConstructionSprites = "Sprites/Construction";
		public const string DirUnlockSprites = "Sprites/Unlocks";
		public const string DirItemSprites = "Sprites/Items";
        public const string DirExpeditionSprites = "Sprites/Expeditions";
        public const string DirCouncilSprites = "Sprites/Councilmen";
        public const string DirAbilitySprites = "Sprites/Abilities";
		/// <summary>
		/// Shares the folder of DirAbilitySprites, so status effect and ability sprites live
		/// together.
		/// </summary>
		public const string DirStatusEffectSprites = "Sprites/Abilities";
		public const string DirUnitSprites = "Sprites/Units";
		public const string DirSkillSprites = "Sprites/Perks";
		public const string DirMapTraitSprites = "Sprites/MapTraits";
		public const string DirTribeSprites = "Sprites/Tribes";
		public const string DirResearchSprites = "Sprites/Research";
        public const string DirArcheologySprites = "Sprites/Archeology";
		public const string DirBuildingEffectSprites = "Sprites/Effects";
		public const string DirMinimapIcons = "Sprites/Minimap";
		public const string DirBiomeSprites = "Sprites/Biomes";

		public const string DirPostProcessProfiles = "PostProcessing";
		public const string DirMaterials = "Materials";

		public const string DirUiWidgets = "Prefabs/UiWidgets";
		public const string DirUiPrefabs = "Prefabs/UI";
        public const string DirSlabPrefabs = "Prefabs/UI/Slabs";
        public const string DirHoverWidgets = "Prefabs/UI/HoverWidgets";
        public const string DirUiSprites = "Sprites/UI";
		/// <summary>
		/// Shares the folder of DirUiSprites.
		/// </summary>
		public const string DirWarningSprites = "Sprites/UI";
		public const string DirSettingWidgetPrefabs = "Prefabs/UI/Controls";

		/// <summary>
		/// Prefab asset names, given without folder. They are combined with one of the folder
		/// constants above.
		/// </summary>
		public const string PrefabDisabledMarker = "DisabledIconPrefab";
		public const string PrefabMapObjWarnings = "MapObjWarningsPrefab";
		public const string PrefabBullet = "BulletPrefab";
		public const string PrefabHealthBar = "HealthBarPrefab";
		public const string PrefabDamageNumber = "DamageNumberPrefab";

		public const string TeslaRayPrefab = "TeslaElectricityPrefab";

		public const string PrefabRoadDirectionMarker = "RoadDirectionMarkerPrefab";
		public const string PrefabSelectedUnitMarker = "SelectedUnitMarkerPrefab";
		public const string PrefabTileHighlight = "TileHighlightPrefab";
		public const string PrefabTileHighlightAvailable = "TileHighlightAvailablePrefab";
		public const string PrefabTileHighlightBlocked = "TileHighlightBlockedPrefab";
		public const string VisionPrefab = "VisionPrefab";
		public const string PrefabInputSlot = "InputSlotPrefab";
		public const string PrefabOutputSlot = "OutputSlotPrefab";
		/// <summary>
		/// The selected-object widget prefab names mostly share the "SelectedWidget" prefix. Some
		/// also end in "Prefab", so each value has to match its asset name exactly.
		/// </summary>
		public const string PrefabUpkeepComponent = "SelectedWidgetUpkeep";
		public const string PrefabStorageComponent = "SelectedWidgetStorage";
		public const string PrefabSplitterComponent = "SelectedWidgetSplitter";
		public const string PrefabProductionComponent = "SelectedWidgetProduction";
		public const string PrefabResourceComponent = "SelectedWidgetResource";
		public const string PrefabRequiresActivationComponent = "SelectedWidgetRequiresActivation";
		public const string PrefabRuinsStoreComponent = "SelectedWidgetRuinsStore";
		public const string PrefabInOutComponent = "SelectedWidgetInOut";
		public const string PrefabResearchComponent = "SelectedWidgetResearch";
		public const string PrefabShieldWinComponent = "SelectedWidgetShieldWin";
		public const string PrefabLaunchComponent = "SelectedWidgetLaunchCity";
		public const string PrefabPlayerDebrisComponent = "SelectedWidgetPlayerDebrisPrefab";
		public const string PrefabExpeditionComponent = "SelectedWidgetExpedition";
		public const string PrefabArcheologistComponent = "SelectedWidgetArcheologist";
		public const string PrefabPassiveIncomeComponent = "SelectedWidgetPassiveIncome";
		public const string PrefabStatsComponent = "SelectedWidgetStats";
		public const string PrefabUpgradesComponent = "SelectedWidgetBuildingUpgradesPrefab";
		public const string PrefabModulesComponent = "SelectedWidgetBuildinModulesPrefab";

		public const string MaterialRangeDisplay = "RangeDisplayMaterial";

		/// <summary>
		/// Object keys as lowercase strings, some of them hyphenated.
		/// </summary>
		public const string ObjectCityLight = "lamppost";
		public const string ObjectCityTile = "citytile";
		public const string ObjectRaidSpawner = "raid-spawner";

		/// <summary>
		/// The effect icons pair with KeyEffect and TextKey entries below; the unit-production trio
		/// uses "barracks".
		/// </summary>
		public const string IconEffectImporter = "effect_importer";
		public const string IconEffectProduction = "effect_production";
		public const string IconEffectResearch = "effect_research";
		public const string IconEffectUnitProduction = "effect_barracks";
        public const string IconNewConstruction = "new_construction";
		public const string IconNewConstructionCategory = "new_construction_category";
		/// <summary>
		/// Has the same value as IconNewConstruction.
		/// </summary>
		public const string IconNewConstructionGlobal = "new_construction";

		/// <summary>
		/// These keys match the middle segment of the hover text keys further down, e.g.
		/// "production" and "effects.production.hover".
		/// </summary>
		public const string KeyEffectImporter = "importer";
		public const string KeyEffectProduction = "production";
		public const string KeyEffectResearch = "research";
		public const string KeyEffectUnitProduction = "barracks";

		/// <summary>
		/// Sound effect names, mixing underscores and hyphens as stored.
		/// </summary>
		public const string SoundEffectBuild = "place_building";
		public const string SoundEffectError = "error";
		public const string SoundEffectBuildingDestroyed = "destroy";
		public const string SoundEffectTargetHit = "melee_hit";
		public const string SoundEffectObjectiveComplete = "objective-complete";

		/// <summary>
		/// Animation parameter names are case-sensitive strings. The values are what matter, e.g.
		/// the constant for performing an attack holds "AttackTrigger".
		/// </summary>
		public const string AnimationParamAttacking = "Attacking";
		public const string AnimationParamPerformAttack = "AttackTrigger";
		public const string AnimationParamFlying = "Flying";

		public const string TextKeyImporterEffectHover = "effects.importer.hover";
		public const string TextKeyProductionEffectHover = "effects.production.hover";
		public const string TextKeyResearchEffectHover = "effects.research.hover";
		public const string TextKeyUnitProductionEffectHover = "effects.barracks.hover";

		/// <summary>
		/// Six-digit hex colours with a leading "#". White uses lowercase digits, the others
		/// uppercase.
		/// </summary>
		public const string ColorCodeTextRed = "#E27D7F";
        public const string ColorCodeTextGreen = "#7DE286";
        public const string ColorCodeTextWhite = "#ffffff";
        public const string ColorCodeOrange = "#FFD57E";
        public const string ColorCodeCyan = "#99EEFF";

        /// <summary>
        /// Mission keys are lowercase and hyphenated. Some values differ from their constant names:
        /// MissionSkillsWindow holds "infrastructure-window" and MissionCityInfo holds
        /// "sit-city-info".
        /// </summary>
        public const string MissionResearchScreen = "research-screen";
		public const string MissionAttackWarning = "attack-warning";
		public const string MissionTakingOff = "taking-off";
		public const string MissionRailCrossing = "rail-crossing";
		public const string MissionLowHealth = "low-health";
		public const string MissionGrabItems = "grab-items";
		public const string MissionSkillsWindow = "infrastructure-window";
		public const string MissiongDestinationSelect = "destination-select";
		public const string MissionAssigningQuickbar = "quickbar";
		public const string MissionMultipleProductions = "multiple-productions";
		public const string MissionCarryCapacity = "carrycapacity";
		public const string MissionOverweightTakeoff = "overweight-takeoff";
		public const string MissionLowWorkers = "missing-workers";
		public const string MissionLowAmmo = "running-out-of-ammo";
		public const string MissionUpgradeLayer = "upgrade-layer";
		public const string MissionOnOffTool = "onoff-tool";
		public const string MissionRebuildDebris = "rebuild-debris";
		public const string MissionExpeditionsWindow = "expeditions";
		public const string MissionArcheologyWindow = "archeology";
        public const string MissionCouncilWindow = "council";
        public const string MissionMiniRaids = "mini-raids";
        public const string MissionArmoredEnemies = "armored-enemies";
		public const string MissionCityInfo = "sit-city-info";

		/// <summary>
		/// A target type tag and a slot type share the same word.
		/// </summary>
		public const string TargetTypeTagArmored = "armored";
        public const string SlotTypeArmor = "armor";

        /// <summary>
        /// The key used for a player preference. The value is wrapped and separated by tildes.
        /// </summary>
        public const string PlayerPrefLastPlay = "~LAST~PLAY~";
    }
}
