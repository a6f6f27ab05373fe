/*
 * Settings row that wraps a text dropdown. Create instantiates the prefab under a parent and calls
 * Initialize, which sets the title through the base class and passes OptionSelected to the
 * dropdown as its callback. When autoSetValue is true, each selection is stored in PlayerPrefs
 * under the formatted setting key before the caller's callback runs. GetValueStatic reads that
 * same key without needing an instance.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using Infrastructure;

namespace RalsaNo
{
    public class SettingsDropdownScript : SettingsControlBaseScript
    {
        [SerializeField]
        WidgetDropdownTextSelect dropDown = null;

        public string SelectedKey
        {
            get
            {
                return dropDown.SelectedKey;
            }
        }

        public System.Collections.Generic.IEnumerable<string> OptionKeys
        {
            get
            {
                return dropDown.OptionKeys;
            }
        }

        protected System.Action<int, string> onSelected;
        protected bool autoSetValue;

        /// <summary>
        /// {0} is the setting id, so "volume" becomes "~SETTING~volume~". The slider and toggle
        /// rows use the same format, so the same id used by different control kinds shares one
        /// PlayerPrefs key.
        /// </summary>
        public const string PlayerPrefFormat = "~SETTING~{0}~";

        public static SettingsDropdownScript Create(string[] keys, string[] options, string[] optionHovers, System.Action<int, string> onSelected, string settingId, int startIndex, Transform parent, string textPrefix = "windows.settings", string prefabName = "SettingsDropdownPrefab", bool autoSetValue = false)
        {
            var o = Utils.InstantiateChild<SettingsDropdownScript>(ResourceLoader<SettingsDropdownScript>.GetResource("Prefabs/UI/Controls", prefabName), parent);
            o.Initialize(keys, options, optionHovers, onSelected, settingId, startIndex, textPrefix, autoSetValue);
            return o;
        }

        public static string GetValueStatic(string settingId, string defaultValue)
        {
            return PlayerPrefs.GetString(string.Format(PlayerPrefFormat, settingId), defaultValue);
        }

        public void Initialize(string[] keys, string[] options, string[] optionHovers, System.Action<int, string> onSelected, string settingId, int startIndex, string textPrefix = "windows.settings", bool autoSetValue = false)
        {
            Initialize(settingId, textPrefix);
            this.onSelected = onSelected;
            this.autoSetValue = autoSetValue;
            // The dropdown receives the already localised title text, which is why the base
            // Initialize has to run first.
            dropDown.Initialize(titleText.text, keys, options, optionHovers, OptionSelected, startIndex);
        }

        public void Initialize(string[] keys, string[] options, System.Action<int, string> onSelected, string settingId, int startIndex, string textPrefix = "windows.settings")
        {
            // Supplies one null hover entry per option and leaves autoSetValue off, so this
            // overload never writes to PlayerPrefs.
            Initialize(keys, options, new string[options.Length], onSelected, settingId, startIndex, textPrefix, false);
        }

        public void SetSelectedIndex(int index)
        {
            dropDown.SetSelected(index);
        }

        public void SetSelectedOption(string selectedOption, string hover = null)
        {
            dropDown.SetSelectedText(selectedOption, hover);
        }

        public void SetInteractive(bool val)
        {
            dropDown.SetDropdownActive(val);
        }

        void OptionSelected(int index, string val)
        {
            if (autoSetValue)
            {
                // Stores the option's string value, not its index, so GetValueStatic returns that
                // string.
                PlayerPrefs.SetString(string.Format(PlayerPrefFormat, settingId), val);
            }
            onSelected?.Invoke(index, val);
        }
    }
}
