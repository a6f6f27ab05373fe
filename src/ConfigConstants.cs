/*
 * Holds the string keys, dotted config paths, format pattern and identifier values the game looks
 * up in its configuration, as named fields with no logic or mutable state.
 */
namespace RalsaNo
{
	/// <summary>
	/// Every field is either static readonly or const, so none can be reassigned after type
	/// initialization.
	/// </summary>
	public static class ConfigConstants
	{
		/// <summary>
		/// The Property fields and the two Projectile fields are single keys within an entry, none
		/// containing a dot, unlike the dotted Path fields further down.
		/// </summary>
		public static readonly string PropertyDefault = "default";
		public static readonly string PropertyName = "name";
		public static readonly string PropertySprite = "sprite";
		public static readonly string PropertyPosition = "position";
		public static readonly string PropertyTag = "tag";
		public static readonly string PropertyTags = "tags";
		public static readonly string PropertyMapObject = "object";
		public static readonly string PropertyMapResource = "resource";
		/// <summary>
		/// AttackEffectBase.CreateFromConfig reads its class key through
		/// InfraConfigConstants.PropertyClass, not through this field.
		/// </summary>
		public static readonly string PropertyClass = "class";
		public static readonly string PropertyPrefab = "prefab";
		public static readonly string PropertyPrefabs = "prefabs";
		public static readonly string PropertyTexture = "texture";
		public static readonly string PropertyNormal = "normal";
		public static readonly string PropertyPrefabPosition = "prefabposition";
		public static readonly string PropertyTime = "time";
		public static readonly string PropertyTimeDelta = "time-delta";
		public static readonly string PropertyProducedItems = "produced";
		public static readonly string PropertyCosts = "costs";
		public static readonly string PropertyAssigned = "assigned";
		public static readonly string PropertyProductionRecipes = "recipes";
		public static readonly string PropertyProductionReference = "production";
		public static readonly string PropertySize = "size";
		public static readonly string PropertyDistance = "distance";
		/// <summary>
		/// AttackEffectAoe reads its "range" key as a literal string rather than through this
		/// field.
		/// </summary>
		public static readonly string PropertyRange = "range";
		public static readonly string PropertyDeaggroRange = "deaggro-range";
		public static readonly string PropertyVisionRange = "visionrange";
		public static readonly string PropertyIsStartPoint = "startpoint";
		public static readonly string PropertyBaseLimit = "baselimit";
		public static readonly string PropertyStorage = "storage";
		public static readonly string PropertySpeed = "speed";
		public static readonly string PropertyUnit = "unit";
		public static readonly string PropertyAuto = "auto";
		public static readonly string PropertyBlockedBy = "blockedby";
		public static readonly string PropertyHealth = "health";
		public static readonly string PropertyCooldown = "cooldown";
		public static readonly string PropertyDamage = "damage";
		public static readonly string PropertyOverflowPerishTime = "perishtime";
		public static readonly string PropertyMultiple = "multi";
		public static readonly string PropertyComponents = "components";
		public static readonly string PropertyBuildMode = "buildmode";
		public static readonly string PropertyHeight = "height";
		public static readonly string PropertyHidesFloor = "hidesfloor";
		public static readonly string PropertyPriority = "priority";
		public static readonly string PropertyMinimum = "min";
		public static readonly string PropertyMaximum = "max";
		public static readonly string PropertyAllow = "allow";
		public static readonly string PropertyExclude = "exclude";
		public static readonly string PropertySnapToGrid = "snap";
		public static readonly string PropertyRandomRotation = "random-rotation";
		public static readonly string ProjectilePosition = "projectile-pos";
		public static readonly string ProjectilePrefab = "projectile-prefab";
		public static readonly string PropertyText = "text";
		public static readonly string PropertyIsCity = "iscity";
		public static readonly string PropertyOrder = "order";
		public static readonly string PropertCategory = "category";
		public static readonly string PropertyReceiverTags = "receiver-tags";
		public static readonly string PropertyResearchRequired = "research";
		public static readonly string PropertyDescription = "desc";
		public static readonly string PropertyAmount = "amount";
		public static readonly string PropertyItems = "items";
		public static readonly string PropertyExperienceValue = "exp";

		/// <summary>
		/// The MapGen keys are likewise single names without dots.
		/// </summary>
		public static readonly string MapGenTerrain = "terrain";
		public static readonly string MapGenEdgeTerrain = "edgeterrain";
		public static readonly string MapGenRemainderTerrain = "remainderterrain";
		public static readonly string MapGenMinEdgeDistance = "minedgedistance";
		public static readonly string MapGenTerrainsFromCenterList = "terrainsfromcenter";
		/// <summary>
		/// Has the same value as PropertyAmount; the two are separate fields, so editing one leaves
		/// the other unchanged.
		/// </summary>
		public static readonly string MapGenTerrainsFromCenterListAmount = "amount";	
		
		/// <summary>
		/// These three are full dotted paths from the config root; GameConfig reads the first two
		/// as floats and the third as an int, each cached under its own index so they are read only
		/// once per config instance.
		/// </summary>
		public static readonly string PathDisplayHoverAppearTime = "display.hover.appeartime";
		public static readonly string PathDisplayPanelFadeTime = "display.panels.fadeintime";
		public static readonly string PathMinCompatibleVersion = "config.minversion";

		/// <summary>
		/// A string.Format pattern with two placeholders; formatting it with 2 and 3 yields
		/// "construction2x3".
		/// </summary>
		public static readonly string ConstructionPlaceholderIdFormat = "construction{0}x{1}";

		/// <summary>
		/// The const groups (difficulty, tribe, item, blocker and unit ids) are constants, so
		/// unlike the static readonly fields they can appear in switch case labels and attribute
		/// arguments.
		/// </summary>
		public const string DifficultyIronman = "ironman";
		public const string DifficultyGlobalInfestation = "global-difficulty-time";
		public const string TribeDefault = "scavengers";

		/// <summary>
		/// The object ids are static readonly like the property keys, so they cannot serve as case
		/// labels, unlike the const groups around them.
		/// </summary>
		public static readonly string ObjectCommandCenter = "commandcenter";
		public static readonly string ObjectCityTile = "citytile";
		public static readonly string ObjectEnemyBlocker = "enemyblocker";
		public static readonly string ObjectCrossing = "railcrossing";
		public static readonly string ObjectRails = "roadtile";
		public static readonly string ObjectExpeditionCenter = "expeditioncenter";

		public const string ItemWorker = "worker";
		public const string ItemUpgradeParts = "upgradeparts";
		public const string ItemFunds = "funds";
		public const string ItemPower = "power";
		public const string ItemResearchPoints = "research-points";
		public const string ItemFuel = "fuel";

		public const string BlockerObj = "block-obj";
		public const string BlockerRails = "block-rails";

		public const string UnitPlayerCharacter = "player-character";

	}
}
