/*
 * Collects hint texts, each with a priority, and shows only the highest-priority one. The window
 * closes when the last text is removed or on Clear. PriorityInputMode outranks
 * PriorityMechInteraction, so input-mode hints hide mech interaction hints while both are present.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Infrastructure;
using TMPro;

namespace RalsaNo
{
    public class ContextHintsWindowScript : WindowPanelBaseScript
    {
        public const int PriorityInputMode = 100;
        public const int PriorityMechInteraction = 1;

        [SerializeField]
        protected TextMeshProUGUI textBody;

        protected Dictionary<string, int> textsToPriorities = new Dictionary<string, int>();

        /// <summary>
        /// Adding a text that is already present is ignored and keeps its first priority, even if
        /// the new priority differs.
        /// </summary>
        public void Initialize( string text, int priority ) {
            showOpenAnimation = false;
            if ( textsToPriorities.ContainsKey(text) ) {
                return;
            }
            base.Initialize( "" );
            textsToPriorities[text] = priority;
            RefreshText();
        }

        public void RemoveText(string text) {
            textsToPriorities.Remove( text );
            if ( textsToPriorities.Count == 0 ) {
                Close();
            } else {
                RefreshText();
            }
        }

        public void Clear() {
            textsToPriorities.Clear();
            RefreshText();
            Close();
        }

        /// <summary>
        /// Scans for the strictly highest priority, so among equal priorities the first one the
        /// dictionary enumerates wins. With no texts the body is set to null.
        /// </summary>
        protected void RefreshText() {
            string text = null;
            int priority = int.MinValue;
            foreach ( KeyValuePair<string,int> pair in textsToPriorities ) {
                if ( pair.Value > priority ) {
                    text = pair.Key;
                    priority = pair.Value;
                }
            }
            textBody.text = text;
        }
    }
}
