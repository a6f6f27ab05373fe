/*
 * Asks a yes or no question and reports the answer to a callback given in Initialize. With a
 * don't-show-again key, a yes answer with the toggle ticked stores a flag under DontShowAgain_
 * plus the key. Later Opens with that key then answer yes straight away and close without waiting
 * for input. Enter counts as yes.
 */
using Infrastructure;

using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class YesNoWindowScript : WindowPanelBaseScript
    {
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private TextLinkHandlerScript linkHandler;
        [SerializeField] private Button yesButton;
        [SerializeField] private Button noButton;
        [SerializeField] private WidgetToggleScript dontShowAgain;

        protected Action<bool> action;
        protected string dontShowAgainKey;

        // -------------------- Unity messages
        protected override void Awake()
        {
            base.Awake();
        }

        private void Update()
        {
            //Enter
            if (InputManager.Instance != null)
            {
                if (InputManager.Instance.IsUnityKeyDown(KeyCode.Return, true) || InputManager.Instance.IsUnityKeyDown(KeyCode.KeypadEnter, true))
                {
                    ButtonClicked(true);
                }
            }

            if (TMP_TextUtilities.IsIntersectingRectTransform(text.rectTransform, Input.mousePosition, null))
            {
                TMP_TextUtilities.FindIntersectingLink(text, Input.mousePosition, null);
            }
        }

        // -------------------- public API
        public void Initialize(string title, string text, string dontShowAgainKey, Action<bool> action)
        {
            Initialize(title);
            this.action = action;
            this.text.text = text;
            this.dontShowAgainKey = dontShowAgainKey;
            if (dontShowAgain != null)
            {
                dontShowAgain.Initialize(null);
                // The toggle is offered only when a key exists to store its choice under.
                dontShowAgain.gameObject.SetActive(string.IsNullOrEmpty(dontShowAgainKey) == false);
            }
            yesButton.SetOnClick(() => ButtonClicked(true));
            noButton.SetOnClick(() => ButtonClicked(false));
        }

        public override void Open()
        {
            base.Open();
            if (string.IsNullOrEmpty(dontShowAgainKey) == false)
            {
                // Reads the flag that ButtonClicked writes. The callback still runs, so the caller
                // proceeds as if yes had been clicked.
                bool skip = GameUtils.GetStateVal($"DontShowAgain_{dontShowAgainKey}", false);
                if (skip)
                {
                    action(true);
                    Close();
                }
            }
        }

        public void SetLinkHandling(System.Collections.Generic.Dictionary<string, Action> actions)
        {
            if (linkHandler != null)
            {
                linkHandler.Initialize(actions);
            }
        }

        // -------------------- Misc
        protected void ButtonClicked(bool val)
        {
            // Only a yes answer is remembered, so a no with the toggle ticked stores nothing.
            if (dontShowAgain != null && val == true && dontShowAgain.IsOn)
            {
                GameUtils.SetStateVal($"DontShowAgain_{dontShowAgainKey}", true);
            }
            // The callback runs before Close, so it sees the window still open.
            action(val);
            Close();
        }
    }
}
