/*
 * Settings row with an on/off toggle, saved in PlayerPrefs as 1 or 0 under the shared setting key.
 * Initialize can delete the stored value first so the default applies again. Each change is saved,
 * reported to the caller, and then redrawn from PlayerPrefs.
 */
using UnityEngine;
using TMPro;
using Infrastructure;

namespace RalsaNo
{
    public class SettingsToggleScript : SettingsControlBaseScript
    {
        [SerializeField]
        WidgetToggleScript toggle = null;

        System.Action<bool> onToggleChanged;
        string prefId;
        bool defaultValue;

        public const string PlayerPrefFormat = "~SETTING~{0}~";

        public static SettingsToggleScript Create(System.Action<bool> onToggleChanged, string settingId, bool defaultValue, Transform parent, bool forceDefault=false, string prefabName = "SettingsTogglePrefab")
        {
            var o = Utils.InstantiateChild<SettingsToggleScript>(ResourceLoader<SettingsToggleScript>.GetResource("Prefabs/UI/Controls", prefabName), parent);
            o.Initialize(onToggleChanged, settingId, defaultValue, forceDefault);
            return o;
        }

        public static bool GetValueStatic(string settingId, bool defaultValue)
        {
            // Any stored integer above zero reads as true, and a missing key returns the default.
            return PlayerPrefs.GetInt(string.Format(PlayerPrefFormat, settingId), defaultValue ? 1 : 0) > 0;
        }

        public void Initialize(System.Action<bool> onToggleChanged, string settingId, bool defaultValue, bool forceDefault = false)
        {
            Initialize(settingId);
            this.onToggleChanged = onToggleChanged;
            this.defaultValue = defaultValue;
            prefId = string.Format(PlayerPrefFormat, settingId);
            if (forceDefault)
            {
                // Deleting the key makes GetValueStatic fall back to defaultValue until the user
                // toggles again.
                PlayerPrefs.DeleteKey(prefId);
            }
            // The toggle starts at the default, but the RefreshDisplay call just below replaces
            // that with the stored value.
            toggle.Initialize("", defaultValue, ToggleChanged);

            RefreshDisplay();
        }

        public override void RefreshDisplay()
        { 
            // The display comes from PlayerPrefs rather than the toggle, so a value written
            // elsewhere under the same key shows on the next refresh.
            var curVal = GetValueStatic(settingId, defaultValue);
            toggle.SetIsOn(curVal);
        }

        void ToggleChanged(bool val)
        {
            PlayerPrefs.SetInt(prefId, val ? 1 : 0);
            onToggleChanged?.Invoke(val);
            RefreshDisplay();
        }
    }
}
