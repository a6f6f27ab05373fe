/*
 * A takeoff destination picker. StartFlightProcedure ends the current map's logging, may mark the
 * game won, switches the music, and opens this window with options from GetRandomDestOptions. That
 * method builds up to six map generation parameter sets around the world difficulty, biased away
 * from repeated biomes and toward a pending landing objective. It can also replace one option with
 * a fixed static map, which then becomes the only enabled choice. Initialize splits the options
 * into a row of three and a row for the rest, and sets up the difficulty skulls, the paid or free
 * refresh button, and the shortcut buttons. Choosing an option goes through LoadNewMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.UI;

namespace RalsaNo
{
    public class DestinationSelectWindowScript : WindowPanelBaseScript
    {
        [SerializeField] protected DestinationSelectionAutoListScript options;
        [SerializeField] protected DestinationSelectionAutoListScript options2;
        [SerializeField] protected TextMeshProUGUI currentDifficultyText;
        [SerializeField] private GameObject[] skullsList;
        [SerializeField] private GameObject largeSkull;
        [SerializeField] private TextMeshProUGUI largeSkullText;
        [SerializeField] private Button refreshButton;
        [SerializeField] private TextMeshProUGUI fuelCostsText;
        [SerializeField] private TextMeshProUGUI freeRefreshText;
        [SerializeField] private GameObject fuelCostsObj;
        [SerializeField] private HudButtonScript inventoryButton;
        [SerializeField] private HudButtonScript gamepediaButton;

        private int worldDifficulty;
        private MapGenParams limitParams;
        /// <summary>
        /// Each refresh uses up one free refresh before any fuel is charged.
        /// </summary>
        public int freeRefreshes;

        /// <summary>
        /// The window can only be closed when debug tools are enabled, so normally the player must
        /// pick a destination.
        /// </summary>
        public override bool CanClose => DebugSettings.Instance.enableDebugTools;

        /// <summary>
        /// Lets the inventory and gamepedia shortcut keys toggle those panels while this window is
        /// open.
        /// </summary>
        private void Update()
        {
            if (InputManager.Instance.IsKeyDown(KeyId.UsableStorage))
            {
                SystemsManager.Instance.PanelManager.ToggleConstructionInventory();
            }
            if (InputManager.Instance.IsKeyDown(KeyId.Gamepedia))
            {
                SystemsManager.Instance.PanelManager.ToggleGamepediaWindow();
            }
        }

        public static void StartFlightProcedure()
        {
            if (SystemsManager.Instance?.MapManager?.CityMap?.GenParams != null)
            {
                AnalyticsManager.LogMapEnded(SystemsManager.Instance.MapManager.CityMap.GenParams);
            }

            // The game is marked won when static maps exist for map number 0 but not for the
            // current map number.
            if (GameUtils.HasStaticMaps(0)
                && !GameUtils.HasStaticMaps(SystemsManager.Instance.MapManager.MapNumber))
            {
                SystemsManager.Instance.SetGameWon();
            }

            AudioManager.Instance.MusicManager.PlayOnce("end-map-music");
            AudioManager.Instance.MusicManager.DisableDefaultPlayer();
            AudioManager.Instance.FadeoutAudioSource("liftoff", 3);

            // The stat modifiers are applied to a base of 0 under the "dest-reroll" key, and the
            // result is rounded. For example, 1.6 becomes 2.
            var rerollBonus = Mathf.RoundToInt(StatModifiersManager.Instance.ApplyModifiers(0, null, "dest-reroll"));

            SystemsManager.Instance.PanelManager.OpenDestinationSelectWindow(
                GetRandomDestOptions(out var limit),
                SystemsManager.Instance.MapManager.WorldDifficulty,
                limit,
                rerollBonus);
        }

        /// <summary>
        /// Returns the options list and sets limitOption to the index of the static map option, or
        /// -1 when there is none.
        /// </summary>
        public static List<MapGenParams> GetRandomDestOptions(out int limitOption) {
            var genOptions = new List<MapGenParams>();
            var maxDifficulty = GameConfig.Config.GetValue<int>("difficulty.world-difficulty.max-difficulty");
            var maxLocked = GameConfig.Config.GetValue<int>("config.max-locked-biomes");
            
            // The seed is logged after being handed to Utils.SetRandomSeed, so a run's options can
            // be traced to its seed.
            var seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

            Utils.SetRandomSeed(seed);
            Debug.LogFormat("GetRandomDestOptions seed: {0}", seed);
            
            var biomes = TypesManager.Instance.GetAllEntities<BiomeType>().Where(x => x.IsValidDestination).ToList();
            // Counts how many options already use each biome. GenerateParams weights a biome by
            // 0.5 raised to that count: 1, then 0.5, then 0.25, halving its chance with each pick.
            var selectedBiomes = biomes.ToDictionary(x => x, x => 0);
            
            var missionSystem = MissionSystem.Instance;
            // Takes the first incomplete landing objective across the active missions. Its
            // required biome is null and its required difficulty is 0 when there is no such
            // objective.
            var requireLanding = missionSystem.ActiveMissions.SelectMany(x => x.Objectives.Where(y => !missionSystem.IsObjectiveComplete(x, y.Key))).Where(x => x is MissionObjectiveCheckLanding).FirstOrDefault();
            var requiredBiome = ((MissionObjectiveCheckLanding) requireLanding)?.RequiredBiome;
            var requiredDifficulty = ((MissionObjectiveCheckLanding) requireLanding)?.RequiredDifficulty ?? 0;

            // Creates one option each for the world difficulty minus 1, equal, and plus 1, clamped
            // to the range 1 to max. For example, world 1 with max 10 gives 1, 1 and 2.
            for (var i = -1; i <= 1; i++)
            {
                // Locked biomes leave the pool once maxLocked is zero or below. GenerateParams
                // decrements maxLocked for each locked biome it picks.
                if (maxLocked <= 0)
                {
                    biomes.RemoveAll(x => !x.IsUnlocked());
                }
                
                var difficulty = Mathf.Clamp(SystemsManager.Instance.MapManager.WorldDifficulty + i, 1,
                    maxDifficulty);
                
                // A required biome is forced only at the current difficulty or the one above, only
                // when that difficulty meets the required difficulty and lies in the biome's
                // range. Clearing requiredBiome means only one option is forced. For example, with
                // world 3 and a required difficulty of 4, i=0 gives difficulty 3 and is skipped,
                // while i=1 gives difficulty 4 and is forced if it is in range.
                var forceBiome = requiredBiome != null && i >= 0 && requiredDifficulty <= difficulty && requiredBiome.DifficultyRange.IsInRange(difficulty) ? requiredBiome : null;
                if (forceBiome != null)
                    requiredBiome = null;

                GenerateParams(difficulty, forceBiome);
            }

            // Fills up to six options. Random.Range(-1, 2) returns -1, 0 or 1, and Max with 0
            // turns that into 0, 0 or 1. Each extra option therefore sits at the world difficulty
            // with 2/3 chance and one step above it with 1/3 chance.
            for (var i = genOptions.Count; i < 6; i++)
            {
                if (maxLocked <= 0)
                {
                    biomes.RemoveAll(x => !x.IsUnlocked());
                }
                
                var chanceRange = Mathf.Max(0, Random.Range(-1, 2));
                var difficulty = Mathf.Clamp(
                    SystemsManager.Instance.MapManager.WorldDifficulty + chanceRange,
                    1, maxDifficulty);

                if (GenerateParams(difficulty, null))
                    continue;

                // When one option cannot be generated, filling stops, so fewer than six options
                // are returned.
                Debug.LogWarning("Couldn't generate enough landing options");
                break;
            }

            // Shuffling spreads the difficulty-ordered and forced options across random positions.
            genOptions.RandomizeOrder();

            limitOption = -1;
            var lockedMapNumber = SystemsManager.Instance.MapManager.MapNumber;
            // When a static map exists for the current map number, its parameters are generated
            // for the next map number. They replace a randomly chosen option, and that index is
            // reported through limitOption.
            var lockedMapData = GameUtils.GetStaticMapData(lockedMapNumber);
            if (lockedMapData != null)
            {
                lockedMapData.genParamsState.mapNum = lockedMapNumber + 1;
                var lockedOption = MapGenParams.GenerateParams(lockedMapData.genParamsState);
                var randomIndex = Random.Range(0, genOptions.Count);
                genOptions.RemoveAt(randomIndex);
                genOptions.Insert(randomIndex, lockedOption);

                limitOption = randomIndex;
            }

            return genOptions;

            bool GenerateParams(int difficulty, BiomeType forceBiome)
            {
                // The pool is limited to biomes whose difficulty range includes this difficulty,
                // each weighted by how often it has already been chosen.
                var availableBiomes = biomes
                    .Where(x => x.DifficultyRange.IsInRange(difficulty))
                    .ToDictionary(x => x, x => Mathf.Pow(0.5f, selectedBiomes[x]));
                
                if (availableBiomes.Count == 0)
                {
                    Utils.LogException("No available biomes for difficulty: " + difficulty);
                    return false;
                }
                
                // For the first 200 attempts, parameters similar to an existing option are
                // rejected. From attempt 200 onward the check is dropped, so once any biome is
                // available an option is always added.
                for (var i = 0; i < 250; i++)
                {
                    var biome = forceBiome == null
                        ? Utils.GetRandomByChances(availableBiomes)
                        : forceBiome;
                    
                    var newParams = MapGenParams.GenerateParams(SystemsManager.Instance.MapManager.MapNumber + 1, difficulty, biome);
                    if (genOptions.Where(x => IsSimilarParams(x, newParams)).IsEmpty() || i >= 200)
                    {
                        genOptions.Add(newParams);
                        // A forced biome is counted and charged against maxLocked like a randomly
                        // picked one.
                        selectedBiomes[biome] += 1;
                        
                        if (!biome.IsUnlocked())
                        {
                            maxLocked--;
                        }
                        return true;
                    }
                }
                
                return false;
            }
        }

        /// <summary>
        /// Two options count as similar when their difficulty, biome and resource level
        /// dictionaries all match. Other fields are not compared.
        /// </summary>
        public static bool IsSimilarParams(MapGenParams a, MapGenParams b) {
            if (a.mapDifficulty != b.mapDifficulty)
                return false;
            
            if (a.biome != b.biome)
                return false;

            return Utils.AreDictEqual(a.resourceSpawnInstance.resourceLevels, b.resourceSpawnInstance.resourceLevels);
        }

        /// <summary>
        /// A locked biome shows its locked message and loads nothing. A pick above the world
        /// difficulty, when confirmation is requested, first opens a yes/no window. Declining does
        /// nothing, and approving runs the same three steps as the direct path below.
        /// </summary>
        public static void LoadNewMap(MapGenParams genParams, bool askDifficultyIncrease)
        {
            if (!genParams.biome.IsUnlocked())
            {
                GameUtils.ShowErrorMessageWithSound(genParams.biome.LockedMessage, "error");
                return;
            }

            if (genParams.mapDifficulty > SystemsManager.Instance.MapManager.WorldDifficulty && askDifficultyIncrease)
            {
                PanelManagerScript.OpenYesNoWindow(
                    TextUtils.GetText("windows.yesno.chosen-higher-difficulty.title"),
                    TextUtils.GetText("windows.yesno.chosen-higher-difficulty.text"),
                    null,
                    approved =>
                    {
                        if (approved)
                        {
                            SystemsManager.Instance.MapManager.IncreaseMapNumber();
                            SystemsManager.Instance.CraftingManager.ClearPowerCostsMul();
                            GameStarterScript.LoadNewMap(SystemsManager.Instance.GameState, genParams);
                        }
                    });
                return;
            }

            // The map number is raised and the power cost multiplier cleared before the new map is
            // loaded.
            SystemsManager.Instance.MapManager.IncreaseMapNumber();

            SystemsManager.Instance.CraftingManager.ClearPowerCostsMul();
            GameStarterScript.LoadNewMap(SystemsManager.Instance.GameState, genParams);
        }

        /// <summary>
        /// genOptions must hold at least three entries. The first three fill options and the rest
        /// fill options2. A limitOption of 0 or more selects limitParams, which ShouldEnable then
        /// uses to restrict the choices.
        /// </summary>
        public void Initialize(List<MapGenParams> genOptions, int worldDifficulty, int limitOption) {
            Initialize(TextUtils.GetText("windows.destinationselect.title"));
            this.worldDifficulty = worldDifficulty;
            limitParams = null;

            if (limitOption >= 0)
            {
                limitParams = genOptions[limitOption];
            }

            var arr = new MyContainer<MapGenParams>();
            int i;

            for (i = 0; i < 3; i++) {
                arr.Add(genOptions[i]);
            }

            // Shared by both rows. The first option with a given biome gets a random sprite index,
            // and each later option with that biome gets the next index. For example, a random 2
            // gives 2 and then 3, so repeated biomes show different images.
            var biomeImgIndex = new Dictionary<BiomeType, int>();

            this.options.Initialize(arr);
            this.options.getActions = this.GetActions;
            this.options.shouldEnable = this.ShouldEnable;
            this.options.getProperties = (genParams) => {
                var imgIndex = biomeImgIndex.GetOrDefaultFunc(genParams.biome,
                    () => Random.Range(0, genParams.biome.Sprites.Length));
                var result = new object[] {imgIndex};
                biomeImgIndex[genParams.biome] = imgIndex + 1;
                return result;
            };
            this.options.ResetDisplay();

            arr = new MyContainer<MapGenParams>();
            for (; i < genOptions.Count; i++) {
                arr.Add(genOptions[i]);
            }
            this.options2.Initialize(arr);
            this.options2.getActions = this.GetActions;
            this.options2.shouldEnable = this.ShouldEnable;
            this.options2.getProperties = (genParams) => {
                var imgIndex = biomeImgIndex.GetOrDefaultFunc(genParams.biome,
                    () => Random.Range(0, genParams.biome.Sprites.Length));
                var result = new object[] {imgIndex};
                biomeImgIndex[genParams.biome] = imgIndex + 1;
                return result;
            };
            this.options2.ResetDisplay();

            this.currentDifficultyText.text = TextUtils.GetText("windows.destinationselect.worlddifficulty");

            // With 5 skull objects, difficulty 3 shows the first three skulls. Difficulty 7 hides
            // all small skulls and shows the large skull with "7".
            var size = this.skullsList.Length;
            this.largeSkullText.text = worldDifficulty.ToString();
            for (int j = 0; j < size; j++) {
                this.skullsList[j].SetActive(worldDifficulty <= size && worldDifficulty > j);
            }

            this.largeSkull.SetActive(worldDifficulty > size);

            this.refreshButton.SetOnClick(this.RefreshDestinations);

            // The refresh cost is the takeoff cost times the configured factor, rounded. For
            // example, 40 × 0.25 gives 10. RefreshDestinations recomputes the same value when it
            // charges fuel.
            int refreshCost = Mathf.RoundToInt(SystemsManager.Instance.MapManager.CityMap.TakeoffManager.TakeoffCosts *
                                           GameConfig.Config.GetValue<float>("city.flight.refresh-dest-cost"));
            this.fuelCostsText.text = GameUtils.GetHaveNeedTextWithColor(TakeoffManager.GetFuelHave(), refreshCost);
            if (freeRefreshes > 0)
            {
                freeRefreshText.text = TextUtils.GetText("general.free", freeRefreshes);
            }

            freeRefreshText.gameObject.SetActive(freeRefreshes > 0);
            fuelCostsObj.gameObject.SetActive(freeRefreshes <= 0);
            // The button works when a free refresh remains or the fuel on hand covers the cost.
            refreshButton.interactable = freeRefreshes > 0 || refreshCost <= TakeoffManager.GetFuelHave();

            {
                // Separate blocks let each shortcut button reuse the names buttonName and hb.
                var buttonName = "usable-storage";
                
                var hb = new HudButtonData()
                {
                    onClick = () => SystemsManager.Instance.PanelManager.ToggleConstructionInventory(),
                    sprite = Utils.GetSprite("Sprites/Buttons", "main_button_" + buttonName),
                    hoverText = TextUtils.GetTextFromKeyAndId("hud.buttons.{0}", buttonName),
                    shortcutKey = KeyId.UsableStorage,
                    shortcutTextOnly = true
                };

                this.inventoryButton.Initialize(hb);
            }

            {
                var buttonName = "gamepedia";
                var hb = new HudButtonData()
                {
                    onClick = () => SystemsManager.Instance.PanelManager.ToggleGamepediaWindow(),
                    sprite = Utils.GetSprite("Sprites/Buttons", "main_button_" + buttonName),
                    hoverText = TextUtils.GetTextFromKeyAndId("hud.buttons.{0}", buttonName),
                    shortcutKey = KeyId.Gamepedia,
                    shortcutTextOnly = true
                };

                this.gamepediaButton.Initialize(hb);
            }
        }

        public override void Open() {
            base.Open();
            
            GameUtils.ActivateTutorial("destination-select");
        }

        /// <summary>
        /// A free refresh is used first. Otherwise fuel is consumed, and if ConsumeFuel returns
        /// false nothing changes. Re-running Initialize rebuilds both rows, keeps the world
        /// difficulty, and updates the free refresh display.
        /// </summary>
        protected void RefreshDestinations() {
            if (freeRefreshes > 0)
            {
                freeRefreshes--;
            }
            else if (!TakeoffManager.ConsumeFuel(Mathf.RoundToInt(SystemsManager.Instance.MapManager.CityMap.TakeoffManager
                .TakeoffCosts *
                                                                  GameConfig.Config.GetValue<float>(
                                                                      "city.flight.refresh-dest-cost"))))
            {
                return;
            }

            Initialize(GetRandomDestOptions(out var limit), this.worldDifficulty, limit);
        }

        /// <summary>
        /// Confirmation for a higher difficulty is requested only when there is no static map
        /// option.
        /// </summary>
        protected UnityActions GetActions(MapGenParams item) {
            return new UnityActions() {
                onClick = () => { LoadNewMap(item, limitParams == null); }
            };
        }

        /// <summary>
        /// When a static map option exists, only that exact object (compared by reference) is
        /// enabled. Otherwise every option is enabled.
        /// </summary>
        protected bool ShouldEnable(MapGenParams p) {
            return limitParams == null || limitParams == p;
        }
    }
}
