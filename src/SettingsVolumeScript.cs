/*
 * Volume row that pairs an on/off toggle with a slider for one exposed AudioMixer parameter. Each
 * control only writes its own PlayerPrefs key and calls RefreshDisplay. RefreshDisplay reads both
 * keys back, syncs the controls and the label, and pushes the resulting level to the mixer, so the
 * mixer is updated on every change and during Initialize.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Audio;
using Infrastructure;

namespace RalsaNo
{
    public class SettingsVolumeScript : SettingsControlBaseScript
    {
        [SerializeField]
        Slider slider = null;

        [SerializeField]
        WidgetToggleScript toggle = null;
        [SerializeField]
        protected TextMeshProUGUI valueText = null;

        AudioMixer audioMixer;
        string volumePrefId;
        string onPrefId;
        string mixerId;
        RangeValue minMaxMixerSettings;

        /// <summary>
        /// {0} is the setting id and {1} is "ON" or "VOL", giving two separate keys per setting.
        /// </summary>
        public const string PlayerPrefFormat = "~VOL~{0}~{1}";

        public static SettingsVolumeScript Create(AudioMixer audioMixer, string mixerId, string settingId, Transform parent, string prefabName = "SettingsVolumePrefab")
        {
            var o = Utils.InstantiateChild<SettingsVolumeScript>(ResourceLoader<SettingsVolumeScript>.GetResource("Prefabs/UI/Controls", prefabName), parent);
            o.Initialize(audioMixer, mixerId, settingId);
            return o;
        }

        public void Initialize(AudioMixer audioMixer, string mixerId, string settingId)
        {
            Initialize(settingId);
            this.audioMixer = audioMixer;
            this.mixerId = mixerId;
            onPrefId = string.Format(PlayerPrefFormat, settingId, "ON");
            volumePrefId = string.Format(PlayerPrefFormat, settingId, "VOL");

            // The configured range turns the 0..1 slider volume into the value sent to the mixer
            // parameter.
            minMaxMixerSettings = GameConfig.Config.GetValue<RangeValue>("audio.settings.mixer-vol-range");

            slider.SetOnValueChanged(SetVolume);
            toggle.Initialize("", true, SetOn);

            RefreshDisplay();
        }

        public override void RefreshDisplay()
        {
            base.RefreshDisplay();

            // Defaults are on and a volume of 0.7. When the toggle is off, the slider shows 0 and
            // is locked, but the stored volume is kept for when it is turned back on.
            var on = PlayerPrefs.GetInt(onPrefId, 1) > 0;
            var volume = on ? PlayerPrefs.GetFloat(volumePrefId, 0.7f) : 0;
            toggle.SetIsOn(on);
            slider.SetValueWithoutNotify(volume);
            slider.interactable = on;
            var percent = Mathf.RoundToInt(volume * 100);
            valueText.text = "" + percent + "%";
            // A volume that rounds to 0% sends -99 instead of using the range. Otherwise the
            // volume is mapped into the configured range, so 0.5 gives its midpoint.
            if (percent == 0)
            {
                audioMixer.SetFloat(mixerId, -99);
            }
            else
            {
                audioMixer.SetFloat(mixerId, minMaxMixerSettings.Lerp(volume));
            }
        }

        public void SetVolume(float val)
        {
            PlayerPrefs.SetFloat(volumePrefId, val);
            RefreshDisplay();
        }

        public void SetOn(bool isOn)
        {
            PlayerPrefs.SetInt(onPrefId, isOn ? 1 : 0);
            RefreshDisplay();
        }
    }
}
