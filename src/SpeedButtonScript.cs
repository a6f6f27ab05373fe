/*
 * Drives one pause, play or speedup HUD button from a GameSpeedManager. Initialize must run first;
 * it registers the click handler and an optional keyboard shortcut. Simulate highlights the button
 * from the manager's state and, for speedup, passes on whether the pointer is held, so speedup
 * lasts only while the button is pressed.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo
{
    public class SpeedButtonScript : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private SpeedButtonType buttonType;
        [SerializeField]
        private HudButtonScript hudButton;
        [SerializeField]
        private string shortcut = null;

        private GameSpeedManager speedManager = null;
        private bool buttonHeld = false;

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            buttonHeld = false;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            buttonHeld = true;
        }

        public void OnDisable()
        {
            // Releases speedup when the button is disabled, since no later pointer-up or Simulate
            // would clear it.
            if (speedManager != null && buttonType == SpeedButtonType.Speedup)
                speedManager.SetSpeedupButton(false);
        }

        public void Initialize(GameSpeedManager speedManager)
        {
            this.speedManager = speedManager;
            HudButtonData data = new HudButtonData();
            data.onClick = ButtonClicked;
            if (!string.IsNullOrEmpty(shortcut))
            {
                // The shortcut string must be a KeyId member name, or Enum.Parse throws.
                data.shortcutKey = (KeyId)Enum.Parse(typeof(KeyId), shortcut);
                data.shortcutTextOnly = true;
            }
            hudButton.Initialize(data);
        }

        public void Simulate(float deltaTime, float unscaeldTime)
        {
            if (buttonType == SpeedButtonType.Pause)
            {
                hudButton.MarkSelected(speedManager.IsPlayerPaused);
            }
            else if (buttonType == SpeedButtonType.Play)
            {
                hudButton.MarkSelected(!speedManager.IsPlayerPaused);
            }
            else
            {
                // Speedup shows as selected only while the game is not paused.
                hudButton.MarkSelected(!speedManager.IsPaused && speedManager.IsSpeedup);
                speedManager.SetSpeedupButton(buttonHeld);
            }
        }

        /// <summary>
        /// Speedup buttons do nothing on click and act only through the held state.
        /// </summary>
        private void ButtonClicked()
        {
            if (buttonType == SpeedButtonType.Pause)
            {
                speedManager.PlayerPause();
            }
            else if (buttonType == SpeedButtonType.Play)
            {
                speedManager.PlayerUnpause();
            }
        }
    }
}
