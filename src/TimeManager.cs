/*
 * Advances the game clock, real play time and threat time once per frame from Unity's delta times,
 * and exposes them to other systems through instance fields and static accessors. Game time and
 * time in map move only while the game is not paused. Threat time moves at a rate scaled by the
 * threat-interval modifiers and stops while paused or disabled. Pause state is delegated to a
 * GameSpeedManager, which Simulate also drives from input for speed-up and pause toggling.
 * Persistent times are read and written in the shared state object.
 */
using UnityEngine;


namespace RalsaNo
{
    public class TimeManager
    {
        public bool IsSystemPaused { get { return speedManager.IsSystemPaused; } }
        public bool IsPlayerPaused { get { return speedManager.IsPlayerPaused; } }
        public bool IsPaused { get { return speedManager.IsPaused; } }
        public GameSpeedManager GameSpeedManager { get { return speedManager; } }

        public float simulationFrameTime;
        public float unscaledFrameTime;
        public float cycleTime;
        public bool cyclePassed;

        public float GameTime { get { return state.gameTime; } }
        public float ThreatTime { get { return state.threatTime; } }
        public float ThreatDeltaTime { get; protected set; }
        public float TimeInMap { get { return state.timeInMap; } }
        /// <summary>
        /// Cycles are counted from game time: with cycleTime 60, gameTime 150 gives cycle 2, 30
        /// seconds into it.
        /// </summary>
        public int CycleNumber { get { return Mathf.FloorToInt(state.gameTime / cycleTime); } }
        public float TimeInCycle { get { return state.gameTime % cycleTime; } }
        public float RealTimeInGame { get { return state.realTimeInGame; } }

        public string RealTimeInGameStr
        {
            get
            {
                // Example: 3725 seconds gives 1 hour, 2 minutes and 5 seconds, shown as "1:02:05";
                // hours are not padded.
                int seconds = Mathf.FloorToInt(state.realTimeInGame);
                float secs = seconds % 60;
                float mins = (seconds / 60) % 60;
                float hours = (seconds / 60) / 60;

                return string.Format("{0}:{1}:{2}", hours, mins.ToString("00"), secs.ToString("00"));
            }
        }
        public bool NoThreat
        {
            // True if threat was disabled by the difficulty modifier read in the constructor, or
            // is paused by debug settings or the systems manager.
            get { return noThreat || DebugSettings.Instance.pauseThreatTime || (SystemsManager.Instance?.PauseThreatAndRaidTime ?? false); }
        }
        /// <summary>
        /// Falls back to Unity's own unscaled delta when no TimeManager is registered on the
        /// systems manager.
        /// </summary>
        public static float UnscaledDeltaTime
        { get { return SystemsManager.Instance?.TimeManager != null ? SystemsManager.Instance.TimeManager.unscaledFrameTime : Time.unscaledDeltaTime; } }
        public static float UnscaledDeltaTimeEvenPaused
        { get { return Time.unscaledDeltaTime; } }
        public static float SimulationFrameTime
        {
            get { return SystemsManager.Instance?.TimeManager != null ? SystemsManager.Instance.TimeManager.simulationFrameTime : Time.deltaTime; }
        }

        private State.TimeManagerState state;
        private StatModifierType threatIntervalModifier;
        private StatModifierType difficultyThreatModifier;
        private bool noThreat;
        public float extraThreatDeltaTime;

        private GameSpeedManager speedManager;

        public TimeManager(State.TimeManagerState state)
        {
            this.state = state;
            cycleTime = GameConfig.CycleTimeInSeconds;
            threatIntervalModifier = Infrastructure.TypesManager.Instance.GetByKey<StatModifierType>("threat-interval");
            difficultyThreatModifier = Infrastructure.TypesManager.Instance.GetByKey<StatModifierType>("df-threat-time");
            // The disable modifier is evaluated once here from a base of 0, so a positive result
            // turns threat off for this manager's lifetime.
            noThreat = StatModifiersManager.Instance.ApplyModifiers(0, null, "df-threat-disable") > 0;

            speedManager = new GameSpeedManager();
        }

        public void Simulate()
        {
            // Caps a frame at a tenth of a second of scaled time. A 0.5 s hitch at time scale 1
            // advances only 0.1 s; at time scale 3 the cap is 0.3 s.
            simulationFrameTime = Mathf.Min(Time.deltaTime, .1f * Time.timeScale);
            // With the debug option set and the game not paused, real play time follows scaled
            // time instead.
            unscaledFrameTime = simulationFrameTime > 0 && DebugSettings.Instance.unscaledTimeIsScaled
                ? Time.deltaTime
                : Time.unscaledDeltaTime;
            state.realTimeInGame += unscaledFrameTime;


            // In this branch threat time is not advanced, but ThreatDeltaTime still reports any
            // amount queued by AdvanceThreatTime.
            if (IsPaused || DebugSettings.Instance.pauseThreatTime || SystemsManager.Instance.PauseThreatAndRaidTime || noThreat)
                ThreatDeltaTime = extraThreatDeltaTime;
            else
            {
                // Both modifiers scale a base interval of 1, and the frame time is divided by the
                // result. An interval of 2 makes a 0.1 s frame add 0.05 threat time.
                float realThreatInterval = StatModifiersManager.Instance.ApplyModifiers(1, null, threatIntervalModifier);
                realThreatInterval = StatModifiersManager.Instance.ApplyModifiers(realThreatInterval, null, difficultyThreatModifier);

                ThreatDeltaTime = simulationFrameTime / realThreatInterval + extraThreatDeltaTime;
                state.threatTime += ThreatDeltaTime;
            }

            // The extra amount is used for one frame only.
            extraThreatDeltaTime = 0;

            if (!IsPaused)
            {
                // cyclePassed is true only on the frame where the cycle number rises.
                int prevCycleNumber = CycleNumber;
                SetTime(state.gameTime + simulationFrameTime);
                state.timeInMap += simulationFrameTime;
                int cycleNumber = CycleNumber;
                cyclePassed = cycleNumber > prevCycleNumber;
            }
            if (GameUtils.AllowOverseerMode)
            {
                speedManager.SetAllowSpeedup(CanSpeedBeHigherThanOne());
                speedManager.SetSpeedup(InputManager.Instance.IsKeyHeld(KeyId.IncreaseGameSpeed));
            }

            // Pause toggling is open in overseer mode or during the tutorial, and otherwise only
            // while the player has paused, so the player can always unpause.
            if (GameUtils.AllowOverseerMode || !SystemsManager.Instance.GameState.tutorialFinished || IsPlayerPaused)
            {
                if (InputManager.Instance.IsKeyDown(KeyId.Pause))
                    speedManager.PlayerTogglePause();
            }
        }

        public void SystemPause() { speedManager.SystemPause(); }
        public void PlayerPause() { speedManager.PlayerPause(); }
        public void SystemUnpause() { speedManager.SystemUnpause(); }
        public void FullUnpause() { speedManager.FullUnpause(); }
        public void PlayerUnpause() { speedManager.PlayerUnpause(); }

        public void SetTime(float time) { state.gameTime = time; }
        public void ResetTimeInMap() { state.threatTime = 0; state.timeInMap = 0; }
        /// <summary>
        /// Assigns rather than adds, so only the last call before the next Simulate counts.
        /// </summary>
        public void AdvanceThreatTime(float amount) { extraThreatDeltaTime = amount; }

        private bool CanSpeedBeHigherThanOne()
        {
            // Speed above 1 is refused during a raid or while any enemy is aggroed, unless debug
            // tools are enabled.
            return DebugSettings.Instance.enableDebugTools
                || (!GameUtils.IsRaidActive && !MapInstance.CurrentMap.EnemyDefensiveAiSystem.HasAggroedEnemy);
        }
    }
}
