/*
 * Settings row with a slider whose position is mapped onto a range given by the caller. Initialize
 * places the start value without firing the callback, then hooks up ValueChanged. ValueChanged
 * stores the raw slider position in PlayerPrefs, passes the range-mapped value to the caller and
 * redraws the label.
 */
using UnityEngine;
using TMPro;
using Infrastructure;
using UnityEngine.UI;

namespace RalsaNo
{
    public class SettingsSliderScript : SettingsControlBaseScript
    {
        [SerializeField]
        protected Slider slider = null;

        [SerializeField]
        protected TextMeshProUGUI valueText = null;

        public bool displayPercent = true;

        RangeValue minMaxValues;

        System.Action<float> onValueChanged;

        public const string PlayerPrefFormat = "~SETTING~{0}~";

        public static SettingsSliderScript Create(RangeValue minMaxValues, string settingId, float startVal, System.Action<float> onValueChanged, Transform parent, string prefabName = "SettingsSliderPrefab", bool displayPercent = true)
        {
            var o = Utils.InstantiateChild<SettingsSliderScript>(ResourceLoader<SettingsSliderScript>.GetResource("Prefabs/UI/Controls", prefabName), parent);
            o.Initialize(minMaxValues, settingId, startVal, onValueChanged, displayPercent);
            return o;
        }

        /// <summary>
        /// Returns what ValueChanged stored, which is the slider position rather than the
        /// range-mapped value, so a caller wanting the range value must map it through the same
        /// range.
        /// </summary>
        public static float GetValueStatic(string settingId, float defaultValue)
        {
            return PlayerPrefs.GetFloat(string.Format(PlayerPrefFormat, settingId), defaultValue);
        }

        public static void SetValueStatic(string settingId, float val)
        {
            PlayerPrefs.SetFloat(string.Format(PlayerPrefFormat, settingId), val);
        }

        public void Initialize(RangeValue minMaxValues, string settingId, float startVal, System.Action<float> onValueChanged, bool displayPercent = true)
        {
            Initialize(settingId);
            this.minMaxValues = minMaxValues;
            this.onValueChanged = onValueChanged;
            this.displayPercent = displayPercent;

            // Setting the value without notifying keeps the start value out of PlayerPrefs and out
            // of the callback until the user moves the slider.
            slider.SetValueWithoutNotify(minMaxValues.InverseLerp(startVal));
            slider.SetOnValueChanged(ValueChanged);

            RefreshDisplay();
        }

        public override void RefreshDisplay()
        {
            base.RefreshDisplay();
            var curVal = minMaxValues.Lerp(slider.value);
            // Percent mode multiplies the mapped value by 100 and rounds it, so 0.456 shows "46%".
            // Otherwise at most one decimal is shown, so 3.0 shows "3" and 2.5 shows "2.5".
            valueText.text = displayPercent ? (Mathf.RoundToInt(curVal * 100) + "%") : curVal.ToString("0.#");
        }

        public void ValueChanged(float val)
        {
            // The setting key comes from the base class's settingId, so it matches GetValueStatic
            // for the same id.
            PlayerPrefs.SetFloat(string.Format(PlayerPrefFormat, settingId), val);
            onValueChanged?.Invoke(minMaxValues.Lerp(val));
            RefreshDisplay();
        }
    }
}
