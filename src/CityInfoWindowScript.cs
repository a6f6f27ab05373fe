/*
 * Updates the city overview window every frame: landing image, threat level, world difficulty
 * skulls, city-size level slabs, population, owned sections, infrastructure level, cart speed,
 * next-size bonuses and summed global bonuses. It caches the map generation parameters and the
 * current size config, so the random landing image is picked, and the level slabs are rebuilt,
 * only when those change. The other two tabs open the building management and council windows
 * through the panel manager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class CityInfoWindowScript : WindowPanelBaseScript
    {
        [SerializeField]
        protected DestinationSelectionSlabScript landingSlab;

        [SerializeField]
        protected TextMeshProUGUI threatLevelText;

        [SerializeField]
        protected TextMeshProUGUI currentDifficultyText;
        [SerializeField]
        private GameObject[] skullsList;
        [SerializeField]
        private GameObject largeSkull;
        [SerializeField]
        private TextMeshProUGUI largeSkullText;
        [SerializeField]
        private TextMeshProUGUI currentLevelText;
        [SerializeField]
        private TextMeshProUGUI populationText;
        [SerializeField]
        private TextMeshProUGUI sectionsCountText;
        [SerializeField]
        private TextMeshProUGUI infraLevelText;
        [SerializeField]
        private TextMeshProUGUI cartSpeedText;
        [SerializeField]
        private TextMeshProUGUI nextLevelBonusesTitle;
        [SerializeField]
        private TextMeshProUGUI nextLevelBonusesText;
        [SerializeField]
        private Transform cityLevelSlabsParent;
        [SerializeField]
        private TextMeshProUGUI globalBonusesText;
        [SerializeField]
        protected TabsManagerScript tabsManager;

        private MapGenParams genParams;
        /// <summary>
        /// Index into the biome's sprite list, chosen at random once per set of generation
        /// parameters.
        /// </summary>
        private int imgIndex = -1;
        private List<CityLevelSlabScript> cityLevelSlabs = new List<CityLevelSlabScript>();
        private CitySizeConfig currentSize;

        protected void Update() {
            RefreshDisplay();
        }
        public void Initialize() {
            Initialize( TextUtils.GetText( "windows.city-info.title" ) );
            currentDifficultyText.text = TextUtils.GetText( "windows.destinationselect.worlddifficulty" );
            tabsManager.Initialize( new TabsManagerScript.TabData[] {
                new TabsManagerScript.TabData() { title = TextUtils.GetText( "windows.city-info.title" ) },
                new TabsManagerScript.TabData() { title = TextUtils.GetText( "windows.building-management.title" ), onSelect = () => SystemsManager.Instance.PanelManager.OpenBuildingManagementWindow(true) },
                new TabsManagerScript.TabData() { title = TextUtils.GetText( "windows.council-window.title" ), onSelect = () => SystemsManager.Instance.PanelManager.OpenCouncilWindow(true) }
            }, 0 );
            // The clicked tab is not marked selected here; tabs other than the first open a
            // different window through their onSelect action.
            tabsManager.markSelectedWhenClickingTab = false;
        }

        protected override void RefreshDisplay() {
            base.RefreshDisplay();

            MapInstance city = MapInstance.CurrentMap;
            // A reference comparison: while the same map is shown the image stays fixed instead of
            // being re-rolled every frame, and a new map's parameters trigger a new pick.
            if ( genParams != city.GenParams ) {
                genParams = city.GenParams;
                imgIndex = UnityEngine.Random.Range( 0, genParams.biome.Sprites.Length );
                landingSlab.Initialize( genParams, null, imgIndex );
            }

            // Each link can be missing; without a raid system the threat text is left as it was.
            EnemyRaidSystem raidSystem = SystemsManager.Instance?.MapManager?.CityMap?.EnemyRaidSystem;
            if ( raidSystem != null ) {
                threatLevelText.text = TextUtils.GetText( "hud.enemy-meter.threat-level", raidSystem.CurrentThreatLevel );
            }
            if ( DebugSettings.Instance.enableDebugTools ) {
                threatLevelText.text += "\nmap seed: " + MapInstance.CurrentMap?.Seed;
            }

            //Update difficulty
            int difficulty = SystemsManager.Instance.MapManager.WorldDifficulty;
            // With N skull objects and difficulty d, if d ≤ N the first d skulls are lit; if d > N
            // all of them are hidden and the large skull shows the number. For example, N=5 and
            // d=3 lights skulls 0–2, while d=7 shows only the large skull with "7".
            int numSkulls = skullsList.Length;
            largeSkullText.text = difficulty.ToString();
            for ( int i = 0; i < numSkulls; i++ ) {
                skullsList[i].SetActive( difficulty <= numSkulls && difficulty > i );
            }
            largeSkull.SetActive( difficulty > numSkulls );

            CitySizeManager cityManager = SystemsManager.Instance.CitySizeManager;
            // currentSize starts null, so the first refresh with a size config builds the slabs.
            // Later frames only rebuild on a size change and otherwise pass the current population
            // to the existing slabs.
            if ( cityManager.CurrentSizeConfig != currentSize ) {
                currentSize = cityManager.CurrentSizeConfig;
                ResetLevels();
            } else {
                int currentPop = cityManager.GetCurrentPopulation();
                foreach ( CityLevelSlabScript slab in cityLevelSlabs ) {
                    slab.Refresh( currentPop );
                }
            }

            currentLevelText.text = TextUtils.GetText( "windows.city-info.current-level", currentSize?.Name );

            int pop = cityManager.GetCurrentPopulation();
            int capacity = cityManager.GetCurrentCapacity();
            populationText.text = TextUtils.GetText( "windows.city-info.current-pop", pop, capacity );

            int ownedSections = city.QuadManager.OwnedQuadsCount;
            sectionsCountText.text = TextUtils.GetText( "windows.city-info.section-count", ownedSections );

            int infraLevel = PlayerCharacter.Instance.SkillsManager.Level;
            infraLevelText.text = TextUtils.GetText( "windows.skills.level", infraLevel );

            // Gives trips per cycle, i.e. the cycle length divided by the transport tick time. For
            // example, a 60 s cycle and a 40 s tick give 1.5, shown as "1.5"; a 15 s tick gives 4,
            // shown as "4" by the "0.#" format.
            float cartSpeed = GameConfig.CycleTimeInSeconds / city.TransportSystem.GetTickTime();
            cartSpeedText.text = TextUtils.GetText( "modifiers.format", TextUtils.GetText("modifiers.stats.cart-speed"), TextUtils.GetText( "general.per-cycle", cartSpeed.ToString("0.#") ) );

            CitySizeConfig nextSize = cityManager.NextSizeConfig;
            // A null next size means the city is already at the largest size, so the maximum-size
            // text replaces the bonuses.
            if ( nextSize == null ) {
                nextLevelBonusesTitle.text = TextUtils.GetText( "hud.citysize.next-size", null, "" );
                nextLevelBonusesText.text = TextUtils.GetText( "hud.citysize.maxsize" );
            } else {
                nextLevelBonusesTitle.text = TextUtils.GetText( "hud.citysize.next-size", null, nextSize.Name );
                nextLevelBonusesText.text = nextSize.Modifiers?.DescWithUnlocks;
            }

            RefreshGlobalBonuses();
        }

        /// <summary>
        /// Creates a slab for each size config after the first, in order, and stops after the one
        /// equal to NextSizeConfig. This lists reached levels plus the next goal; when there is no
        /// next size, every config after the first is listed.
        /// </summary>
        private void ResetLevels() {
            cityLevelSlabsParent.DestroyChildren();
            cityLevelSlabs.Clear();
            CitySizeManager manager = SystemsManager.Instance.CitySizeManager;
            CitySizeConfig next = manager.NextSizeConfig;

            CityLevelSlabScript cityLevelSlabPrefab = ResourceLoader<CityLevelSlabScript>.GetResource( "Prefabs/UI/Slabs", "CityLevelSlabPrefab" );

            bool skipFirst = true;
            foreach ( CitySizeConfig size in manager.AllSizeConfigs) {
                if ( skipFirst ) {
                    skipFirst = false;
                    continue;
                }
                CityLevelSlabScript slab = cityLevelSlabPrefab.InstantiateChild( cityLevelSlabsParent );
                slab.Initialize( size );
                cityLevelSlabs.Add( slab );
                if ( size == next ) {
                    break; 
                }
            }
        }

        /// <summary>
        /// Groups modifiers by stat and then by specifier, with a null specifier grouped under "".
        /// Each group starts at the stat's neutral number and folds values in with the stat's
        /// Aggregate. Only modifiers whose stat is shown in game and that have text are counted.
        /// </summary>
        private void RefreshGlobalBonuses() {
            Dictionary<StatModifierType, Dictionary<string, float>> bonuses = new Dictionary<StatModifierType, Dictionary<string, float>>();
            foreach ( StatModifierInstance mod in StatModifiersManager.Instance.GetAllGlobalAndMechModifiers(PlayerCharacter.Instance.PlayerUnit)) {
                if ( mod.stat.ShowInGame && !string.IsNullOrEmpty(mod.text) ) {
                    Dictionary<string, float> statMods = bonuses.GetOrAddNew( mod.stat );
                    string specifier = mod.specifier ?? "";
                    if ( !statMods.ContainsKey(specifier) ) {
                        statMods[specifier] = mod.stat.NeutralNumber;
                    }
                    statMods[specifier] = mod.stat.Aggregate( statMods[specifier], mod.value );
                }
            }
            MyStringBuilder builder = new MyStringBuilder();
            foreach ( KeyValuePair<StatModifierType, Dictionary<string, float>> bonus in bonuses) {
                StatModifierType stat = bonus.Key;
                foreach ( KeyValuePair<string,float> specifierPair in bonus.Value ) {
                    string specifier = specifierPair.Key;
                    float value = specifierPair.Value;
                    // Groups that sum back to neutral are left out. For example, if Aggregate
                    // adds, +5 and −5 on the same stat and specifier produce no line.
                    if ( !value.FloatEqual( stat.NeutralNumber ) ) {
                        builder.AddTextNextLine( stat.GetSummedStatText( specifier, value ) );
                    }
                }
            }
            globalBonusesText.text = builder.ToString();
        }
    }
}
