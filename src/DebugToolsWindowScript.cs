/*
 * Builds the in-game debug panel. Initiaze registers the static Instance, wires the open/close
 * button, clears the toggle and button areas, and fills them with toggles for debug settings and
 * buttons for debug actions. It then opens the panel only when debug tools are enabled in
 * DebugSettings. Each toggle starts from the current value and writes back through its callback,
 * and each button calls its action directly. Update refreshes the map-time label every frame while
 * a TimeManager exists. Close hides only the inner debug window when tools are enabled, and closes
 * the whole panel otherwise.
 */
using Infrastructure;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RalsaNo
{
    public class DebugToolsWindowScript : WindowPanelBaseScript
    {
        [SerializeField] protected TextMeshProUGUI timeInMapText;
        /// <summary>
        /// Inner window shown and hidden by openCloseButton, separate from the panel's own open
        /// state.
        /// </summary>
        [SerializeField] protected GameObject debugWindow;

        [SerializeField] protected Transform togglesArea;
        [SerializeField] protected Transform buttonsArea;

        [SerializeField] protected Button openCloseButton;

        /// <summary>
        /// Assigned in Initiaze, so it stays null until that has run.
        /// </summary>
        public static DebugToolsWindowScript Instance { get; protected set; }
        
        [SerializeField] protected WidgetToggleScript togglePrefab;
        [SerializeField] protected TextButtonSlabScript buttonPrefab;

        private void Update()
        {
            // Skipped while no TimeManager exists, leaving the label's last text. The "0" format
            // rounds to a whole number, for example 83.6 becomes "84".
            if(SystemsManager.Instance.TimeManager != null)
            {
                timeInMapText.text = "Threat Time: " + SystemsManager.Instance.TimeManager.ThreatTime.ToString("0");
                timeInMapText.text = "Time in map: " + SystemsManager.Instance.TimeManager.TimeInMap.ToString("0");
            }
        }

        /// <summary>
        /// Can be run again to rebuild the controls, because both areas are cleared before they are
        /// filled.
        /// </summary>
        public void Initiaze()
        {
            Initialize("");
            Instance = this;

            openCloseButton.SetOnClick(() => ToggleOpenClose());
            // The inner window starts hidden whether or not tools are enabled.
            debugWindow.SetActive(false);

            togglesArea.DestroyChildren();
            buttonsArea.DestroyChildren();

            // Each toggle's starting value is read once here. Later changes made to DebugSettings
            // elsewhere do not update the toggle.
            AddToggle("Unlock All", DebugSettings.Instance.unlockAllBuildings, (bool val) => DebugSettings.Instance.unlockAllBuildings = val);
            AddToggle("Free Build", DebugSettings.Instance.freeBuildings, (bool val) => DebugSettings.Instance.freeBuildings = val);
            AddToggle("No Upkeep", DebugSettings.Instance.ignoreUpkeep, (bool val) => DebugSettings.Instance.ignoreUpkeep = val);
            AddToggle("Infinite Resources", DebugSettings.Instance.infiniteResources, (bool val) => DebugSettings.Instance.infiniteResources = val);
            AddToggle("No Cooldown", DebugSettings.Instance.noAbilityCooldown, (bool val) => DebugSettings.Instance.noAbilityCooldown = val);
            AddToggle("Pause Attacks", DebugSettings.Instance.pauseThreatTime, (bool val) => DebugSettings.Instance.pauseThreatTime = val);
            AddToggle("No Enemy Spawns", DebugSettings.Instance.noEnemySpawn, (bool val) => DebugSettings.Instance.noEnemySpawn = val);
            AddToggle("Fast Expeditions", DebugSettings.Instance.fastExpeditions, (bool val) => DebugSettings.Instance.fastExpeditions = val);
            AddToggle("Fast Archeology", DebugSettings.Instance.fastArcheology, (bool val) => DebugSettings.Instance.fastArcheology = val);
            AddToggle("Show Attack Bar", DebugSettings.Instance.showAttackBar, (bool val) => DebugSettings.Instance.showAttackBar = val);
            AddToggle("Recording Mode", DebugSettings.Instance.unscaledTimeIsScaled, (bool val) => DebugSettings.Instance.unscaledTimeIsScaled = val);
            AddToggle("Disable Autosave", DebugSettings.Instance.disableAutosave, (bool val) => DebugSettings.Instance.disableAutosave = val);
            AddToggle("Reveal Map", DebugSettings.Instance.revealMap, (bool val) => DebugSettings.Instance.revealMap = val);
            // Fog and free camera go through debugTools methods instead of direct field writes.
            // Their starting value still comes from DebugSettings.
            AddToggle("Fog Off", DebugSettings.Instance.removeFogOfWar, (bool val) => SystemsManager.Instance.debugTools.SetRemoveFogOfWar(val));
            AddToggle("Free Camera", DebugSettings.Instance.freeCamera, (bool val) => SystemsManager.Instance.debugTools.SetFreeCamera(val));
            // This toggle reads from and writes to AchievementsManager rather than DebugSettings.
            AddToggle("Allow Achievements",SystemsManager.Instance.AchievementsManager.AchievementsAllowed, (bool val) => SystemsManager.Instance.AchievementsManager.DebugSetAchievementsAllowed(val));
            // For method-group buttons, the target object is looked up now, so debugTools,
            // CityMap.TakeoffManager and CityLightsManager must be non-null when Initiaze runs.
            // Lambda buttons look SystemsManager.Instance up at click time.
            AddButton("Give All Items", SystemsManager.Instance.debugTools.GiveAllItems);
            AddButton("Remove All Items", SystemsManager.Instance.debugTools.RemoveAllItems);
            AddButton("Give Specific Item", SystemsManager.Instance.debugTools.GiveSpecificItem);
            AddButton("Debug Equpiment", SystemsManager.Instance.debugTools.DebugEquipment);
            AddButton("Add Object", SystemsManager.Instance.debugTools.AddObject);
            AddButton("Add Unit", SystemsManager.Instance.debugTools.AddUnit);
            AddButton("Spawn Raid", SystemsManager.Instance.debugTools.SpawnRaid);
            AddButton("Spawn Raid Warning", SystemsManager.Instance.debugTools.SpawnRaidWarning);
            AddButton("Spawn Mini-raid", SystemsManager.Instance.debugTools.SpawnMiniRaid);
            AddButton("Remove From Map", SystemsManager.Instance.debugTools.ForceDelete);
            AddButton("Take-off", SystemsManager.Instance.MapManager.CityMap.TakeoffManager.ForceImmediateLaunch);
            AddButton("Switch Map", DestinationSelectWindowScript.StartFlightProcedure);
            AddButton("Test Expedition", ExpeditionMinigameManager.LaunchTestExpedition);
            // Regenerates from the current map's GenParams, read at click time inside the lambda.
            AddButton("Regenerate Map", () => DestinationSelectWindowScript.LoadNewMap(MapInstance.CurrentMap.GenParams, false));
            AddButton("Reset City Lights", SystemsManager.Instance.MapManager.CityMap.CityLightsManager.ResetLights);
            AddButton("Remove all enemies", ()=> SystemsManager.Instance.debugTools.RemoveAllEnemies());
            AddButton("Delete All Prefs", ()=>SystemsManager.Instance.debugTools.DeleteAllPlayerPrefs());
            AddButton("Reset Don't Show Again", ()=>SystemsManager.Instance.debugTools.ResetDontShowAgain());
            AddButton("Lock all Tribes", () => SystemsManager.Instance.debugTools.LockAllTribes());
            AddButton("Unlock all Tribes", () => SystemsManager.Instance.debugTools.UnlockAllTribes());
            AddButton("Win Game", () => SystemsManager.Instance.SetGameWon());
            // Passes the item type keyed "fuel" and an amount of 20 to
            // GameUtils.RemoveSharedCosts.
            AddButton("ReduceFuel", () => GameUtils.RemoveSharedCosts(TypesManager.GetByKeyWithNull<ItemType>("fuel"), 20, false));
            AddButton("Toggle Weather Effect", () => MapInstance.CurrentMap.WeatherEffectsManager.ToggleEffectNow());
            AddButton("Activate Tutorial", () => SystemsManager.Instance.debugTools.ActivateTutorialMission());
            AddButton("Reset Situational Tutorials", () => SystemsManager.Instance.debugTools.ResetTutorialsSituational());
            AddButton("Reset All Tutorials", () => SystemsManager.Instance.debugTools.ResetTutorialsAll());
            AddButton("Activate Tutorial", () => SystemsManager.Instance.debugTools.ActivateTutorialMission());
            AddButton("Check Difficulty", () =>
            {
                // Logs one line for each child name under the difficulty.presets config, with the
                // result of CheckDifficulty for that name.
                foreach (var key in GameConfig.Config.GetChild("difficulty.presets", false).ChildNames)
                    Debug.Log($"Difficulty {key} reqs met: {SystemsManager.Instance.DifficultyManager.CheckDifficulty(key)}");
            });
            
            // With tools disabled, Close falls through to base.Close, and the method returns
            // before Open.
            if (!DebugSettings.Instance.enableDebugTools)
            {
                Close();
                return;
            }
            
            Open();

        }

        /// <summary>
        /// Flips only the inner window, not the panel.
        /// </summary>
        public void ToggleOpenClose()
        {
            debugWindow.SetActive(!debugWindow.activeSelf);
        }

        /// <summary>
        /// With tools enabled, the panel itself stays open and only the inner window is hidden.
        /// </summary>
        public override void Close()
        {
            if (!DebugSettings.Instance.enableDebugTools)
            {
                base.Close();
                return;
            }

            debugWindow.SetActive(false);
        }

        protected void AddToggle(string text,bool startVal, UnityAction<bool> changeVal)
        {
            var newToggle = Utils.InstantiateChild<WidgetToggleScript>(togglePrefab, togglesArea.transform);
            newToggle.Initialize(text, startVal, changeVal);
        }

        protected void AddButton(string text, UnityAction action)
        {
            var newButton = Utils.InstantiateChild<TextButtonSlabScript>(buttonPrefab, buttonsArea);
            // Only onClick is set, so the button has no hover or unhover actions.
            newButton.Initialize(new TextSlabContent(text), new UnityActions() { onClick = action });
        }
    }
}
