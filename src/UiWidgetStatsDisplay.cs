/*
 * Shows a title and a block of text produced by a callback: Initialize writes both once, and when
 * updating is true, Update calls the callback again every frame.
 */
using Infrastructure;
using System;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class UiWidgetStatsDisplay : UiWidgetBase
    {
        [SerializeField]
        protected TextMeshProUGUI titleText;
        [SerializeField]
        protected TextMeshProUGUI statsText;


        private Func<string> getStats;


        public static UiWidgetStatsDisplay Create(string title, string hover, Func<string> getStats, bool updating = false)
        {
            var obj = UnityEngine.Object.Instantiate(ResourceLoader<UiWidgetStatsDisplay>.GetResource("Prefabs/UiWidgets", "SelectedWidgetStats"));
            obj.Initialize(title, hover, getStats, updating);
            return obj;
        }


        public void Update()
        {
            if (this.getStats != null)
                this.statsText.text = this.getStats();
        }

        public void Initialize(string title, string hover, Func<string> getStats, bool updating)
        {
            this.titleText.text = title;
            // The callback runs here even when updating is false, so it must not be null.
            this.statsText.text = getStats();

            if (!string.IsNullOrEmpty(hover))
                this.titleText.gameObject.AddComponent<HoverFromKey>().SetTexts(hover);

            // Storing null when not updating turns Update into a no-op, which keeps the text at
            // its first result.
            this.getStats = updating ? getStats : null;
        }
    }
}
