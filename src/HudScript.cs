/*
 * Wires the HUD's child widgets to the game systems and then drives them every frame. Initialize
 * must run first: it hands each widget its system from the SystemsManager, builds the game menu
 * button and sets which optional panels start hidden. Simulate then passes both scaled delta and
 * unscaled time to the widgets in a fixed order, toggles the pause and fast-forward indicators,
 * and keeps the attack meter in step with the debug setting. CheckAspectRatio is called from both
 * and caches the last ratio, so the placeholder is toggled only when the screen shape changes.
 */
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class HudScript : MonoBehaviour
    {
        [SerializeField]
        private DayTimeScript dayTime;
        [SerializeField]
        private HudBottomCenterScript bottomCenterScript;
        [SerializeField]
        private HudWeaponsArea weaponsArea;
        [SerializeField]
        private HudItemCountScript itemCounter;
        [SerializeField]
        private WarningsPanelScript warningPanel;
        [SerializeField]
        private AttackMeterScript attackMeterScript;
        [SerializeField]
        private MinimapPanelScript minimapScript;
        [SerializeField]
        private CurrentResearchScript currentResearchScript;
        [SerializeField]
        private HudCitySizeScript citySize;
        [SerializeField]
        private HudLaunchCityScript launchUi;
        [SerializeField]
        private SplashMessageSystem splashSystem;
        [SerializeField]
        private HudCollectedItemsScript collectedItems;
        [SerializeField]
        private GameObject pausedArea;
        [SerializeField]
        private GameObject fastForwardArea;
        [SerializeField]
        private DebugToolsWindowScript debugTools;
        [SerializeField]
        private HudButtonScript gameMenuButton;
        [SerializeField]
        private HudExpeditionStatusScript expeditionStatus;
        [SerializeField]
        private HudArcheologyStatusScript archeologyStatus;
        [SerializeField]
        private HudWinShieldChargeStatusScript winShieldStatus;
        [SerializeField]
        private HudMissionManager missionManager;
        [SerializeField]
        private HudManagementToolbarScript bottomLeftScript;
        [SerializeField]
        private HudConstructionMenusScript constructionHud;
        [SerializeField]
        private ButtonsPanelScript managementLayersPanel;
        [SerializeField]
        private TextMeshProUGUI switchModePromptText;
        [SerializeField]
        private GameObject aspectRatioPlaceholder;
        
        private HudButtonHighlightSystem buttonHighlightSystem;
        public AttackMeterScript AttackMeter { get { return attackMeterScript; } }
        public ButtonsPanelScript ManagementLayersPanel { get { return managementLayersPanel; } }

        public void Initialize(SystemsManager systemsManager)
        {
            buttonHighlightSystem = new HudButtonHighlightSystem();
            dayTime.Initialize(systemsManager.TimeManager);
            itemCounter.Initialize(systemsManager.GameState.itemCountState, systemsManager);
            bottomLeftScript.Initialize(systemsManager);
            constructionHud.Initialize(systemsManager);
            warningPanel.Initialize(systemsManager.warningsSystem);
            // Starts hidden; Simulate shows it whenever the showAttackBar debug setting is on.
            attackMeterScript.gameObject.SetActive(false);
            minimapScript.Initialize(systemsManager.MapManager, systemsManager.PubsubManager, systemsManager.CameraScript);
            bottomCenterScript.Initialize(systemsManager);
            currentResearchScript.Initialize(systemsManager.ResearchManager);
            citySize.Initialize(systemsManager.CitySizeManager);
            launchUi.Initialize(systemsManager.MapManager, systemsManager.PubsubManager);
            splashSystem.Initialize();
            collectedItems.Initialize();
            missionManager.Initialize(systemsManager.MissionSystem);
            debugTools.Initiaze();
            weaponsArea.Initialize(PlayerCharacter.Instance);
            // Expedition and archeology statuses start hidden, but Simulate still calls them every
            // frame while hidden.
            expeditionStatus.gameObject.SetActive(false);
            archeologyStatus.gameObject.SetActive(false);

            gameMenuButton.Initialize(new HudButtonData()
            {
                onClick = (() => systemsManager.PanelManager.OpenGameMenu())
            });
            // Starts with an empty button list and closed; other code reaches it through the
            // ManagementLayersPanel property.
            managementLayersPanel.Initialize(new HudButtonData[] {  }, false, false);
            managementLayersPanel.Close();
            pausedArea.gameObject.SetActive(false);
            fastForwardArea.gameObject.SetActive(false);

            // The prompt is built once from the key binding at this moment; Simulate can only hide
            // it, never rebuild it.
            switchModePromptText.text = $"{KeyBindingUtils.GetKeyDisplayStr(KeyId.StrategicView)}: {TextUtils.GetText("keymapping.action.StrategicView")}";
            // Run here so the placeholder is right before the first Simulate; because
            // lastAspectRatio starts at -1, this first check always applies.
            CheckAspectRatio();
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            CheckAspectRatio();
            dayTime.Simulate(deltaTime, unscaledTime);
            bottomLeftScript.Simulate(deltaTime, unscaledTime);
            constructionHud.Simulate(deltaTime, unscaledTime);
            bottomCenterScript.Simulate(deltaTime, unscaledTime);
            currentResearchScript.Simulate(deltaTime, unscaledTime);
            citySize.Simulate(deltaTime, unscaledTime);
            splashSystem.Simulate(deltaTime, unscaledTime);
            collectedItems.Simulate(deltaTime, unscaledTime);
            launchUi.Simulate(deltaTime, unscaledTime);
            weaponsArea.Simulate(deltaTime, unscaledTime);
            expeditionStatus.Simulate(deltaTime, unscaledTime);
            archeologyStatus.Simulate(deltaTime, unscaledTime);
            winShieldStatus.Simulate(deltaTime, unscaledTime);
            missionManager.Simulate(deltaTime, unscaledTime);

            // Only a deltaTime of exactly zero counts as paused; any nonzero value, however small,
            // hides the indicator.
            pausedArea.gameObject.SetActive(deltaTime == 0);
            // Reads the global Time.timeScale, not the passed deltaTime: a scale of 1.0 keeps the
            // indicator hidden, while 2.0 shows it.
            fastForwardArea.gameObject.SetActive(Time.timeScale > 1.1f);

            // Comparing first means SetActive is called only when the debug flag and the meter's
            // state disagree.
            if (attackMeterScript.gameObject.activeSelf != DebugSettings.Instance.showAttackBar)
            {
                attackMeterScript.gameObject.SetActive(DebugSettings.Instance.showAttackBar);
            }

            // Once management mode is active the prompt is hidden; nothing here shows it again
            // afterwards.
            if (ManagementModeSystem.IsActive)
            {
                switchModePromptText.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// -1 never equals a real width/height ratio, so the first CheckAspectRatio call always
        /// runs its body.
        /// </summary>
        private float lastAspectRatio = -1f;

        private void CheckAspectRatio() 
        {
            // Width is cast to float to avoid integer division; e.g. 1920x1080 gives about 1.778,
            // above the threshold, so the placeholder is hidden, while 1280x1024 gives 1.25 and
            // shows it.
            var currentAspectRatio = ((float)Screen.width) / Screen.height;
            if (lastAspectRatio != currentAspectRatio)
            {
                aspectRatioPlaceholder.gameObject.SetActive(currentAspectRatio < 1.7582417f);
                lastAspectRatio = currentAspectRatio;
            }
        }
    }
}
