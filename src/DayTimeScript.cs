/*
 * Drives the HUD's day display: a bar for progress through the current cycle, the day-number text,
 * the current threat level and a row of game-speed buttons. Initialize stores the time manager,
 * hooks the city info button and initializes every speed button with the game speed manager. It
 * shows the speed row only when overseer mode is allowed. Simulate runs per frame, updates those
 * parts and passes its times on to each speed button.
 */
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class DayTimeScript : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI timeText;
        [SerializeField] private WidgetProgressBar currentCycleProgress;

        [SerializeField] private TextMeshProUGUI threatLevelText;
        [SerializeField] private UnityEngine.UI.Button cityInfoButton;

        [SerializeField] private SpeedButtonScript[] speedButtons;
        [SerializeField] private GameObject speedButtonsContainer;


        private TimeManager timeManager;

        protected float endBlinkTime;

        private void OnDestroy()
        {
        }

        public void Initialize(TimeManager timeManager)
        {
            this.timeManager = timeManager;

            endBlinkTime = GameConfig.Config.GetValue<float>("display.attack-meter.end-blink-time");

            cityInfoButton.SetOnClick(() =>
            {
                SystemsManager.Instance.PanelManager.OpenCityInfoWindow();
            });

            foreach (var speedButton in speedButtons)
            {
                speedButton.Initialize(timeManager.GameSpeedManager);
            }

            speedButtonsContainer.gameObject.SetActive(GameUtils.AllowOverseerMode);
        }

        public void Simulate(float deltaTime, float unscaeldTime)
        {
            var cycleProgress = timeManager.TimeInCycle;
            var day = timeManager.CycleNumber;

            // Fraction of the cycle elapsed, e.g. a time in cycle of 90 with a cycleTime of 360
            // gives 0.25.
            currentCycleProgress.Value = cycleProgress / timeManager.cycleTime;

            timeText.text = TextUtils.GetText("hud.daytime", day);

            ShowThreatLevel();

            // Overseer mode can change during play, so the row's visibility is re-synced here,
            // calling SetActive only when it differs.
            if (speedButtonsContainer.activeSelf != GameUtils.AllowOverseerMode)
            {
                speedButtonsContainer.gameObject.SetActive(GameUtils.AllowOverseerMode);
            }

            foreach (var speedButton in speedButtons)
            {
                speedButton.Simulate(deltaTime, unscaeldTime);
            }
        }

        protected void ShowThreatLevel()
        {
            // Any missing link in this chain leaves the previous threat text in place.
            var raidSystem = SystemsManager.Instance?.MapManager?.CityMap?.EnemyRaidSystem;
            if (raidSystem != null)
            {
                var threatLevel = raidSystem.CurrentThreatLevel;
                threatLevelText.text = TextUtils.GetText("hud.enemy-meter.threat-level", threatLevel);
            }
        }
    }
}
