/*
 * Shared base for settings rows. Initialize builds localisation keys from a prefix and the setting
 * id, sets the title text, and adds or clears a hover tooltip on the title depending on whether a
 * hover key exists. Subclasses override RefreshDisplay to redraw their value.
 */
using UnityEngine;
using TMPro;
using Infrastructure;

namespace RalsaNo
{
    public class SettingsControlBaseScript : MonoBehaviour
    {
        [SerializeField]
        protected TextMeshProUGUI titleText;

        protected string settingId;
        protected HoverFromKey hoverWidget;

        protected void Initialize(string settingId, string textPrefix = "windows.settings")
        {
            this.settingId = settingId;
            // For example, prefix "windows.settings" and id "music" give
            // "windows.settings.music.title" and "windows.settings.music.hover".
            var titleK = textPrefix+"." + settingId + ".title";
            var hoverK = textPrefix+"." + settingId + ".hover";

            titleText.text = TextUtils.GetText(titleK);

            if (TextUtils.HasKey(hoverK))
            {
                // The tooltip component is added only once and then reused if Initialize runs
                // again.
                if (hoverWidget == null)
                {
                    hoverWidget = titleText.gameObject.AddComponent<HoverFromKey>();
                }
                hoverWidget.textBody = TextUtils.GetText(hoverK);
            } else
            {
                if (hoverWidget != null)
                {
                    hoverWidget.textBody = null;
                }
            }
        }

        public virtual void RefreshDisplay()
        {

        }
    }
}
