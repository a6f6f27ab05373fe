using UnityEngine;
using Infrastructure;

namespace RalsaNo {
    /// <summary>
    /// Sets Unity's Time.timeScale from pause, speedup and debug-speed settings. Each setter
    /// changes a flag and calls SpeedChanged, which works out the scale again from all the flags.
    /// IsPaused reads Time.timeScale directly, so it also reflects changes made outside this class.
    /// </summary>
    public class GameSpeedManager {
        /// <summary>
        /// True only at a scale of exactly zero, so a very small debug speed does not count as
        /// paused.
        /// </summary>
        public bool IsPaused => Time.timeScale == 0f;
        public bool IsSystemPaused => this.systemPaused;
        public bool IsPlayerPaused => this.playerPaused;
        /// <summary>
        /// Either source of speedup is enough; both must be off for it to stop.
        /// </summary>
        public bool IsSpeedup => this.speedup || this.speedupButton;
        public float GameSpeed => Time.timeScale;
        public float DebugSpeed { get; set; }

        private bool playerPaused;
        private bool systemPaused;
        private bool speedup;
        private bool speedupButton;
        private bool allowSpeedup = true;
        public GameSpeedManager() {
            this.DebugSpeed = 1f;
        }

        public void SystemPause() {
            this.systemPaused = true;
            this.SpeedChanged();
        }

        public void PlayerPause() {
            this.playerPaused = true;
            this.SpeedChanged();
        }

        public void SystemUnpause() {
            this.systemPaused = false;
            this.SpeedChanged();
        }

        public void PlayerUnpause() {
            this.playerPaused = false;
            this.SpeedChanged();
        }

        public void FullUnpause() {
            this.playerPaused = false;
            this.systemPaused = false;
            this.SpeedChanged();
        }

        public void PlayerTogglePause() {
            if (this.playerPaused) {
                this.PlayerUnpause();
            } else {
                this.PlayerPause();
            }
        }

        public void SetSpeedup(bool speedup) {
            // Returns early when nothing changes, so repeated per-frame calls do not work out the
            // scale again.
            if (this.speedup == speedup) return;
            this.speedup = speedup;
            this.SpeedChanged();
        }

        public void SetSpeedupButton(bool speedupButton) {
            if (this.speedupButton == speedupButton) return;
            this.speedupButton = speedupButton;
            this.SpeedChanged();
        }

        public void SetAllowSpeedup(bool allowSpeedup) {
            if (allowSpeedup == this.allowSpeedup) return;
            this.allowSpeedup = allowSpeedup;
            this.SpeedChanged();
        }

        /// <summary>
        /// Works in three steps, each able to override the last. A pause forces 0, and leaving a
        /// pause restores 1. Speedup sets 3 unless the system is paused or speedup is disallowed;
        /// otherwise any scale above 1 drops back to 1. A debug speed other than 1 replaces the
        /// result while neither pause is set. For example, with debug speed 4 and speedup on, the
        /// scale goes to 3 and then to 4.
        /// </summary>
        public void SpeedChanged() {
            if (Time.timeScale > 0f) {
                if (playerPaused || systemPaused) {
                    Time.timeScale = 0f;
                }
            } else {
                if (!playerPaused && !systemPaused) {
                    Time.timeScale = 1f;
                }
            }
            if (!systemPaused && allowSpeedup && this.IsSpeedup) {
                Time.timeScale = 3f;
            } else {
                // Also clears a leftover debug scale above 1 before the debug step applies it
                // again or leaves it at 1.
                if (Time.timeScale > 1f) {
                    Time.timeScale = 1f;
                }
            }
            if (!Utils.FloatEqual(DebugSpeed, 1f) && !systemPaused && !playerPaused) {
                Time.timeScale = DebugSpeed;
            }
        }

        public void IncreaseDebugSpeed() {
            // Doubles up to a cap of 64, so starting from 1 takes six calls: 2, 4, 8, 16, 32, 64.
            DebugSpeed = Mathf.Min(DebugSpeed*2f, 64f);
            Debug.Log("Debug speed: " + DebugSpeed);
            this.SpeedChanged();
        }
        
        public void DecreaseDebugSpeed() {
            // Halves down to a floor of 0.25, so starting from 1 takes two calls: 0.5, then 0.25.
            DebugSpeed = Mathf.Max(DebugSpeed/2f, 1f/4f);
            Debug.Log("Debug speed: " + DebugSpeed);
            this.SpeedChanged();
        }
    }
}
