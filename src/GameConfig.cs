/*
 * Lazily built singleton that owns the game's configuration: the first static access creates the
 * instance, registers it with GameSpecificConnector, and on demand builds a ConfigManager from the
 * fixed file list, localized text files and search directories plus active mod folders. Static
 * accessors read single settings once and memoize them in cachedValues under a fixed integer
 * index. ResetConfig and SetGameModes drop the instance so the next access rebuilds everything.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class GameConfig : IGameConfig
	{
		/// <summary>
		/// Search directories for the next ConfigManager; null means "Data" alone. Being static, it
		/// survives ResetConfig, which replaces it only when given non-null paths.
		/// </summary>
		private static IEnumerable<string> configPaths;
		private static GameConfig _instance;
		private ModUtils _modUtils;
		private ConfigManager _configManager;
		private TextsManager _textsManager;
		private static string _versionNumber;

		public Dictionary<string, int> _itemSortingOrder;

		private static GameConfig Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GameConfig();
					GameSpecificConnector._gameConfig = _instance;
					Debug.Log("Generated config instance");
				}
				return _instance;
			}
		}

		public static ModUtils ModUtilsInstance
		{
			get
			{
				return Instance.ModUtils;
			}
		}

		public ModUtils ModUtils
		{
			get
			{
				if (_modUtils == null)
				{
					_modUtils = new ModUtils();
				}
				return _modUtils;
			}
		}

		public static ConfigEntity GetConfigFromFile(string file)
		{
			var paths = new string[] { "Data" };
			// Loads one file, searching only "Data", independent of the singleton and its mod
			// folders.
			return Infrastructure.ConfigManager.LoadConfig(new string[] { file }.MakeArray(), paths, null);
		}

		public static ConfigEntity GetModConfigs(IEnumerable<string> modPaths)
		{
			// Uses _instance rather than Instance, so the config must already exist; this call
			// does not create one.
			return _instance.ConfigManager.GetModConfigs(modPaths);
		}

		public ConfigManager ConfigManager
		{
			get
			{
				if (_configManager == null)
				{
					// Directories are the configured paths, or "Data" by default, followed by each
					// active mod's folder in that order.
					var textConfig = GetLocalizedTextFiles();
					var configDirectories = new List<string>();

					if (configPaths != null)
					{
						configDirectories.AddRange(configPaths);
					}
					else
					{
						configDirectories.Add("Data");
					}

					foreach (var modInfo in ModUtils.ActiveMods)
					{
						configDirectories.Add(modInfo.modFolder);
					}

					_configManager = new ConfigManager(configFiles, textConfig, configDirectories.ToArray());
				}
				return _configManager;
			}
		}

		string[] GetLocalizedTextFiles()
		{
			var langKey = GetLocalizationKey();
			// English or an empty key uses the base text files; any other language loads every
			// base file and then a suffixed variant, e.g. "de" gives Texts, TutorialTexts,
			// NamePools, Texts-de, TutorialTexts-de, NamePools-de.
			if (string.IsNullOrEmpty(langKey) || langKey == "en")
			{
				return textConfigFiles;
			}
			else
			{
				var result = new List<string> { };
				foreach (string t in textConfigFiles)
				{
					result.Add(t);
				}
				foreach (string t in textConfigFiles)
				{
					result.Add(t + "-" + langKey);
				}
				return result.ToArray();
			}
		}

		public static bool IsLcSelected()
		{
			return PlayerPrefs.HasKey("~LC~SELECTION~");
		}

		public static string GetLocalizationKey()
		{
			return PlayerPrefs.GetString("~LC~SELECTION~", "en");
		}

		public static void SetLocalizationKey(string lcKey)
		{
			PlayerPrefs.SetString("~LC~SELECTION~", lcKey);
		}

		public TextsManager TextsManager
		{
			get
			{
				if (_textsManager == null)
				{
					_textsManager = new TextsManager(ConfigManager.texts);
				}
				return _textsManager;
			}
		}

		public static void ResetConfig(IEnumerable<string> paths = null)
		{
			if (paths != null)
			{
				configPaths = paths;
			}
			// Dropping the instance discards its ConfigManager, TextsManager, item order and
			// cached values; the next static access rebuilds them, and UnloadUnusedAssets frees
			// Unity assets no longer referenced.
			_instance = null;
			GameSpecificConnector._gameConfig = _instance;
			Resources.UnloadUnusedAssets();
		}

		public static void SetGameModes(IEnumerable<string> modes)
		{
			if (modes == null)
			{
				// With null modes only "Data" is searched; otherwise each mode becomes a subfolder
				// after Data itself, e.g. modes ["hard"] give "Data" then "Data" + separator +
				// "hard".
				ResetConfig(new string[] { "Data" }.MakeArray());
			}
			else
			{
				ResetConfig((new string[] { "Data" }).MakeArray().Concat(modes.Select(x => "Data" + Path.DirectorySeparatorChar + x)));
			}
		}

		public static ConfigEntity Config
		{
			get
			{
				return Instance.ConfigManager.config;
			}
		}

		public static TextsManager Texts
		{
			get
			{
				return Instance.TextsManager;
			}
		}

		public int VersionBuildNumberInstance
		{
			get
			{
				return VersionBuildNumber;
			}
		}

		public static int VersionBuildNumber
		{
			get
			{
				// Takes the last dot-separated part of the version string, e.g. "1.4.217" gives
				// 217.
				var parts = VersionNumber.Split('.');
				return Utils.ParseInt(parts[parts.Length - 1]);
			}
		}

		public static string VersionNumber
		{
			get
			{
				return _versionNumber ?? (_versionNumber = GetBuildVersionNumber());
			}
		}

		public static float HoverAppearTime
		{
			get
			{
				// Each setting owns a fixed index into cachedValues; two settings sharing an index
				// would return each other's value.
				return Instance.GetConfigCachedValue<float>(1, Config, ConfigConstants.PathDisplayHoverAppearTime);
			}
		}

		public static float PanelFadeTime
		{
			get
			{
				return Instance.GetConfigCachedValue<float>(2, Config, ConfigConstants.PathDisplayPanelFadeTime);
			}
		}

		public static float MinSavegameVersion
		{
			get
			{
				return Instance.GetConfigCachedValue<int>(3, Config, ConfigConstants.PathMinCompatibleVersion);
			}
		}

		public static int MinSettlementDistance
		{
			get
			{
				return Instance.GetConfigCachedValue<int>(12, Config, "config.procgen.minsettlementdistance");
			}
		}

		public static float CycleTimeInSeconds
		{
			get
			{
				return Instance.GetConfigCachedValue<float>(15, Config, "config.economy.economyticktime");
			}
		}

		public static GridPosition MinimapScoutDistance
		{
			get
			{
				return Instance.GetConfigCachedValue<GridPosition>(16, Config, "config.minimap.scoutdistance");
			}
		}

		public static float ProductionInputCapacity
		{
			get
			{
				return Instance.GetConfigCachedValue<float>(18, Config, "config.economy.productioninputcapacity");
			}
		}

		public static bool ProductionInputAbsolute
		{
			get
			{
				// Caches the converted bool, not the raw string: true only when the configured
				// method is exactly "absolute".
				return Instance.GetConfigCachedValue<bool, string>(23, Config, "config.economy.productioninputmethod", (x) =>
				{
					return x == "absolute";
				});
			}
		}

		public static float DamageNumberHeight
		{
			get
			{
				return Instance.GetConfigCachedValue<float>(25, Config, "display.damage-display.start-height");
			}
		}

		public static float DamageNumberSpeedX
		{
			get
			{
				return Instance.GetConfigCachedValue<float>(26, Config, "display.damage-display.speed-x");
			}
		}

		public static float DamageNumberStartSpeedY
		{
			get
			{
				return Instance.GetConfigCachedValue<float>(27, Config, "display.damage-display.start-speed-y");
			}
		}

		public static float DamageNumberGravity
		{
			get
			{
				return Instance.GetConfigCachedValue<float>(28, Config, "display.damage-display.gravity");
			}
		}

		public static float OverheatClearTime
		{
			get
			{
				return Instance.GetConfigCachedValue<float>(29, Config, "config.mech.overheating.overheat-clear-time");
			}
		}

		public static float HeatNoUseBeforeDrop
		{
			get
			{
				return Instance.GetConfigCachedValue<float>(30, Config, "config.mech.overheating.no-use-timeout");
			}
		}

		public static float EnemyProjectileExtraRange
		{
			get
			{
				return Instance.GetConfigCachedValue<float>(31, Config, "config.combat.enemy-projectile-extra-range");
			}
		}

		public static int ThreatLevelsPerDifficultyTier
		{
			get
			{
				return Instance.GetConfigCachedValue<int>(32, Config, "difficulty.threat-per-difficulty");
			}
		}

		public static List<string> StaticMaps
		{
			get
			{
				return Instance.GetConfigCachedValue<List<string>>(33, () =>
				{
					// If the lookup yields null, the ?. chain returns null and that null is
					// cached, so the key is not looked up again.
					var confVal = GameConfig.Config.GetValueOrDefault<List<object>>("config.static-maps", default);

					return confVal?.Select(x => (string)x)?.ToList();
				});
			}
		}

		public static HashSet<string> FlipSpecs
		{
			get
			{
				return Instance.GetConfigCachedValue<HashSet<string>>(34, () =>
				{
					return ConfigUtils.ParseSet(GameConfig.Config, "display.flip-specs");
				});
			}
		}

		public static string FeedbackUrl
		{
			get
			{
				// Not cached: the configured URL is a format pattern whose first placeholder is
				// filled with the build number on every read.
				return string.Format(GameConfig.Config.GetValue<string>("config.feedbackurl"), GameConfig.VersionBuildNumber);
			}
		}

		public Dictionary<string, int> ItemSortingOrder
		{
			get
			{
				if (_itemSortingOrder == null)
				{
					_itemSortingOrder = new Dictionary<string, int>();
					// Each item's position in TypesManager's enumeration becomes its sort value; a
					// repeated key keeps the later index.
					var items = TypesManager.Instance.GetAllEntities<ItemType>().ToArray();
					for (var i = 0; i < items.Length; i++)
					{
						_itemSortingOrder[(string)(TypeBase)items[i]] = i;
					}
				}
				return _itemSortingOrder;
			}
		}

		public static int GetItemSortingValue(ItemType item)
		{
			return Instance.ItemSortingOrder[item.Key];
		}

		public static double GetAutoListItemSorting(IIconTextSlabData val)
		{
			return Instance.ItemSortingOrder.GetOrDefault(val.Key, -1);
		}

		public static string GetBuildVersionNumber()
		{
			var asset = Resources.Load<TextAsset>("Data/BuildNumber");
			// If the BuildNumber asset is missing, Load returns null and ToString throws;
			// otherwise the text is trimmed.
			return asset.ToString().Trim();
		}

		private T GetConfigCachedValue<T>(int valueIndex, ConfigEntity config, string valuePath)
		{
			// The first call for an index parses and stores the value; later calls return the
			// stored object without reading config again, even if another path is passed.
			if (!cachedValues.ContainsKey(valueIndex))
			{
				var configValue = config.GetValue<object>(valuePath);
				cachedValues[valueIndex] = configValue.ParseConfigValue<T>();
			}

			// A stored value of the wrong type, for instance the same index reached with a
			// different T, is logged with its path and yields default(T) instead of throwing.
			try
			{
				return (T)cachedValues[valueIndex];
			}
			catch (System.Exception e)
			{
				Debug.LogError("Error getting config cached value " + valuePath);
				Debug.LogException(e);
				return default(T);
			}
		}

		private T GetConfigCachedValue<T, O>(int valueIndex, ConfigEntity config, string valuePath, System.Func<O, T> convertToVal)
		{
			if (!cachedValues.ContainsKey(valueIndex))
			{
				var configValue = config.GetValue<object>(valuePath);
				cachedValues[valueIndex] = convertToVal(configValue.ParseConfigValue<O>());
			}

			try
			{
				return (T)cachedValues[valueIndex];
			}
			catch (System.Exception e)
			{
				Debug.LogError("Error getting config cached value " + valuePath);
				Debug.LogException(e);
				return default(T);
			}
		}

		private T GetConfigCachedValue<T>(int valueIndex, System.Func<T> getter)
		{
			if (!cachedValues.ContainsKey(valueIndex))
			{
				cachedValues[valueIndex] = getter();
			}

			try
			{
				return (T)cachedValues[valueIndex];
			}
			catch (System.Exception e)
			{
				Debug.LogError("Error getting config cached value index " + valueIndex);
				Debug.LogException(e);
				return default(T);
			}
		}

		string[] configFiles = new string[]
		{
			"Config",
			"Display",
			"Audio",
			"KeyBinding",
			"MapObjects",
			"BuildingStats",
			"Resources",
			"MapSpawns",
			"MapTraits",
			"Councilmen",
			"CouncilFactions",
			"DecoObjects",
			"Constructions",
			"ConstructionBase",
			"Items",
			"Weapons",
			"Armor",
			"BuildingModules",
			"LootSets",
			"Productions",
			"Terrains",
			"MapGen",
			"Units",
			"EntityFilters",
			"ScriptPlayer",
			"Research",
			"ResearchGraph",
			"Biomes",
			"Tribes",
			"BiomeResources",
			"Tutorials",
			"Missions",
			"CraftingCategories",
			"Crafting",
			"PermanentModifiers",
			"Difficulty",
			"Upgrades",
			"UpgradesBase",
			"City",
			"StatModifiers",
			"PlayerStats",
			"PlayerPerks",
			"Abilities",
			"StatusEffects",
			"RuinsStore",
			"RuinsStoreCrafting",
			"ExpeditionRewards",
			"Expeditions",
			"Archeology",
			"GenericUnlocks",
			"TribeOverride",
			"Languages",
		};

		string[] textConfigFiles = new string[]
		{
			"Texts",
			"TutorialTexts",
			"NamePools",
		};

		Dictionary<int, object> cachedValues = new Dictionary<int, object>();
		public static float QuitAutosaveCooldown = 10;
		/// <summary>
		/// These initializers read Config during type initialization, which builds the singleton
		/// then; they keep those values and are not refreshed by ResetConfig.
		/// </summary>
		public static int WorkerThreadCount = Config.GetValue<int>("config.worker-thread-count");
		public static int MaxWorkthreadTime = Config.GetValue<int>("config.max-workthread-time");
	}
}
