/*
 * Fills a simple one-button window: Initialize sets the title, the body text and the stored
 * callback, and a button click goes through ButtonClicked.
 */
using Infrastructure;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    /// <summary>
    /// Basic window with a title, a text and a single clickable button
    /// </summary>
    public class TextButtonWindowScript : WindowPanelBaseScript
    {
        [SerializeField]
        private TextMeshProUGUI text;
        [SerializeField]
        private Button button;
        protected Action action;

        public void Initialize(string title, string text, Action action)
        {
            Initialize(title);
            this.action = action;
            this.text.text = text;
            SetAction(action);
        }

        public void SetAction(Action action)
        {
            this.button.SetOnClick(ButtonClicked);
        }

        /// <summary>
        /// The window is closed first and the stored action runs after it; a null action only
        /// closes the window.
        /// </summary>
        protected void ButtonClicked()
        {
            Close();
            action?.Invoke();
        }
    }
}
