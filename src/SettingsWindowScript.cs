/*
 * Builds the settings window's tabs and exposes every stored game setting through static getters
 * that pass a key and a fallback to the toggle, dropdown and slider control scripts. Selecting a
 * tab destroys the controls under controlsParent, clears settingsScripts, and creates that tab's
 * controls, so the dictionary only ever holds what is on screen. Most display controls call
 * InitGameSettings when changed, which reapplies shadows, post-processing, citizen density and
 * texture limit by reading the values back through the getters. Frame limit and vsync skip the
 * control scripts' keys and use PlayerPrefs directly, and the two dropdowns update each other.
 * Resolution and fullscreen act on Unity's Screen as soon as they change.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Infrastructure;
using UnityEngine.Rendering.PostProcessing;
using TMPro;

namespace RalsaNo
{
    /// <summary>
    /// Contains the code for the settings window.
    /// </summary>
    public class SettingsWindowScript : WindowPanelBaseScript
    {
        /// <summary>
        /// The display name of the music volume setting.
        /// </summary>
        public const string MusicSetting = "MusicVolume";
        /// <summary>
        /// The display name of the sfx volume setting.
        /// </summary>
        public const string SfxSetting = "SfxVolume";
        /// <summary>
        /// The display name of the ambiance volume setting.
        /// </summary>
        public const string AmbianceSetting = "AmbianceVolume";

        /// <summary>
        /// Gets the confine mouse setting.
        /// </summary>
        public static bool IsMouseConfined
        {
            get { return SettingsToggleScript.GetValueStatic("mouse-confine", true); }
        }

        /// <summary>
        /// Gets the pause when losing focus setting.
        /// </summary>
        public static bool IsPauseOnLoseFocus
        {
            get { return SettingsToggleScript.GetValueStatic("pause-on-lose-focus", true); }
        }

        /// <summary>
        /// Gets the takeoff-view setting.
        /// </summary>
        public static bool IsTakeoffView
        {
            get { return SettingsToggleScript.GetValueStatic("takeoff-view", true); }
        }

        /// <summary>
        /// Gets the management-cam setting.
        /// </summary>
        public static bool IsAutoManagementCam
        {
            get { return SettingsToggleScript.GetValueStatic("management-cam", true); }
        }

        /// <summary>
        /// Gets the default-free-cam setting.
        /// </summary>
        public static bool IsDefaultFreeCamera
        {
            get { return SettingsToggleScript.GetValueStatic("default-free-cam", false); }
        }

        /// <summary>
        /// Gets the auto-pause-mgmt setting.
        /// </summary>
        public static bool IsAutoPauseInManagement
        {
            get { return SettingsToggleScript.GetValueStatic("auto-pause-mgmt", false); }
        }

        /// <summary>
        /// Gets the management-grid setting.
        /// </summary>
        public static bool IsManagementGrid
        {
            get { return SettingsToggleScript.GetValueStatic("management-grid", true); }
        }

        /// <summary>
        /// Gets the target-marker setting.
        /// </summary>
        public static bool IsAimingMarker
        {
            get { return SettingsToggleScript.GetValueStatic("target-marker", false); }
        }

        /// <summary>
        /// Gets the multi-demolish-confirm setting.
        /// </summary>
        public static bool IsMultiDemolishConfirm
        {
            get { return SettingsToggleScript.GetValueStatic("multi-demolish-confirm", true); }
        }

        /// <summary>
        /// Gets the disconnected-rail-warnings setting.
        /// </summary>
        public static bool IsDisconnectedRailWarnings
        {
            get { return SettingsToggleScript.GetValueStatic("disconnected-rail-warnings", true); }
        }

        /// <summary>
        /// Gets the wall-attack-warning setting.
        /// </summary>
        public static bool IsWallAttackedWarning
        {
            get { return SettingsToggleScript.GetValueStatic("wall-attack-warning", false); }
        }

        /// <summary>
        /// Gets the shadows-enabled setting.
        /// </summary>
        public static bool IsShadowsOn
        {
            get { return SettingsToggleScript.GetValueStatic("shadows-enabled", true); }
        }

        /// <summary>
        /// Gets the bloom-enabled setting.
        /// </summary>
        public static bool IsBloomOn
        {
            get { return SettingsToggleScript.GetValueStatic("bloom-enabled", true); }
        }

        /// <summary>
        /// Gets the ambient occlusion level setting.
        /// </summary>
        public static string AmbientOcclusionLevel
        {
            // "Medium" is index 2 of the ambient occlusion options in ShowDisplaySettings, the
            // same index used there when the stored value is not found.
            get { return SettingsDropdownScript.GetValueStatic("ambient-occlusion-level", "Medium"); }
        }

        /// <summary>
        /// Gets the vignette setting.
        /// </summary>
        public static bool IsVignette
        {
            get { return SettingsToggleScript.GetValueStatic("vignette", true); }
        }

        /// <summary>
        /// Gets the anti-aliasing setting.
        /// </summary>
        public static bool IsAntiAliasing
        {
            get { return SettingsToggleScript.GetValueStatic("anti-aliasing", true); }
        }

        /// <summary>
        /// Gets the weather setting.
        /// </summary>
        public static bool IsWeatherEffects
        {
            get { return SettingsToggleScript.GetValueStatic("weather", true); }
        }

        /// <summary>
        /// Gets the citizens-amount setting.
        /// </summary>
        public static string CitizensAmount
        {
            // The string is parsed and divided by 100 in InitGraphicsSettings, so "100" gives a
            // citizen multiplier of 1 and "25" gives 0.25.
            get { return SettingsDropdownScript.GetValueStatic("citizens-amount", "100"); }
        }

        /// <summary>
        /// Gets the texture-quality setting.
        /// </summary>
        public static string TextureQuality
        {
            // Parsed as an int into QualitySettings.masterTextureLimit, so the fallback "0" means
            // no mip levels are dropped, which is full texture resolution.
            get { return SettingsDropdownScript.GetValueStatic("texture-quality", "0"); }
        }

        /// <summary>
        /// Gets the brightness setting.
        /// </summary>
        public static float BrightnessValue
        {
            // Slider values run from 0 to 1, as set by the RangeValue in ShowDisplaySettings, so
            // the 0.5 fallback is the middle of the slider.
            get { return SettingsSliderScript.GetValueStatic("brightness", 0.5f); }
        }

        /// <summary>
        /// Gets the dynamic-minimap setting.
        /// </summary>
        public static bool IsDynamicMinimap
        {
            get { return SettingsToggleScript.GetValueStatic("dynamic-minimap", true); }
        }

        /// <summary>
        /// Gets the pause-frame setting.
        /// </summary>
        public static bool IsPauseFrame
        {
            get { return SettingsToggleScript.GetValueStatic("pause-frame", true); }
        }

        [SerializeField]
        protected AudioMixer audioMixer = null;
        [SerializeField]
        protected Transform controlsParent = null;
        [SerializeField]
        protected TabsManagerScript tabsManager = null;

        /// <summary>
        /// Holds only the controls of the tab currently shown, keyed by setting key; every Show
        /// method clears it before rebuilding, so RefreshDisplay never reaches destroyed controls.
        /// </summary>
        private Dictionary<string, SettingsControlBaseScript> settingsScripts = new Dictionary<string, SettingsControlBaseScript>();

        /// <summary>
        /// Sets up the game settings.
        /// </summary>
        /// <param name="val">Value to respond to button click</param>
        public static void InitGameSettings(bool val)
        {
            // This overload lets InitGameSettings be passed directly as a toggle's bool callback,
            // as the display tab does; the bool is ignored.
            InitGameSettings();
        }

        /// <summary>
        /// Sets up the game settings.
        /// </summary>
        public static void InitGameSettings()
        {
            // Any stored brightness within 0.006 of the middle is saved back as exactly 0.5; for
            // example 0.497 or 0.505 both become 0.5, while 0.49 is left alone.
            if(BrightnessValue > 0.494 && BrightnessValue < 0.506)
            {
                //Fix for being unable to set value exactly to 0.5
                SettingsSliderScript.SetValueStatic("brightness", 0.5f);
            }
            
            // Graphics are applied before the cursor state, and both only read stored values, so
            // this can be called again after any single setting changes.
            InitGraphicsSettings();
            SetMouseConfinement();
        }

        /// <summary>
        /// Sets up the graphics settings from the various control scripts.
        /// </summary>
        public static void InitGraphicsSettings()
        {
            // Enabled shadows always mean hard shadows only; soft shadows are never chosen here.
            QualitySettings.shadows = IsShadowsOn ? ShadowQuality.HardOnly : ShadowQuality.Disable;

            // The camera and the current map may not exist yet, so the post-processing and citizen
            // steps are skipped when they are null, while the quality settings are still applied.
            if (CameraScript.Instance != null)
            {
                CameraScript.Instance.InitPostProcessingSettings();
            }

            if (MapInstance.CurrentMap?.CitizenDisplayManager != null)
            {
                // CitizensAmount holds one of "0", "25", "50" or "100", so the multiplier is 0,
                // 0.25, 0.5 or 1.
                MapInstance.CurrentMap?.CitizenDisplayManager.SetCitizenMultiplier(Utils.ParseFloat(CitizensAmount) / 100f);
            }

            // The texture dropdown only offers "0" to "3", so the limit drops between 0 and 3 mip
            // levels, each step halving texture resolution.
            QualitySettings.masterTextureLimit = int.Parse(TextureQuality);
        }

        /// <summary>
        /// Initializes the window script.
        /// </summary>
        public void Initiaze()
        {
            Initialize(TextUtils.GetText("windows.settings.title"));

            // The tab order here sets the indices that ShowDisplaySettings, ShowAudioSettings and
            // ShowGameplaySettings pass to MarkTabSelected: 0, 1 and 2.
            tabsManager.Initialize(new TabsManagerScript.TabData[] {
                new TabsManagerScript.TabData() {
                    title = TextUtils.GetText("windows.settings.tabs.display"),
                    onSelect = ShowDisplaySettings
                },
                new TabsManagerScript.TabData() {
                    title = TextUtils.GetText("windows.settings.tabs.audio"),
                    onSelect = ShowAudioSettings
                },
                new TabsManagerScript.TabData() {
                    title = TextUtils.GetText("windows.settings.tabs.gameplay"),
                    onSelect = ShowGameplaySettings
                },
                new TabsManagerScript.TabData() {
                    title = TextUtils.GetText("windows.keybind.title"),
                    onSelect = ShowKeyMapping
                }
            }, 0);

            // Turned off so a tab is marked only by the MarkTabSelected calls in the Show methods;
            // the key mapping tab opens another window and never marks itself, so the tab that was
            // already shown stays marked.
            tabsManager.markSelectedWhenClickingTab = false;

            // Each Show call replaces the controls the previous one made, so after these three
            // calls the display tab's controls are on screen and tab 0 is marked, matching the
            // initial index given to tabsManager.
            ShowAudioSettings();
            ShowGameplaySettings();
            ShowDisplaySettings();
        }

        /// <summary>
        /// Sets the mouse confinement from settings.
        /// </summary>
        public static void SetMouseConfinement()
        {
            // The locked and hidden cursor is set only for the third person camera;
            // SetMouseConfinement with the stored setting runs in every case.
            if (CameraScript.Instance != null && CameraScript.Instance.IsThird)
            {
                //In the third person view mouse should not be shown
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }

            SetMouseConfinement(IsMouseConfined);
        }

        /// <summary>
        /// Sets the mouse confinement.
        /// </summary>
        /// <param name="confine">If set to <c>true</c> mouse is confined.</param>
        public static void SetMouseConfinement(bool confine)
        {
            // Confined keeps the cursor inside the game window, None lets it leave; the gameplay
            // tab's mouse-confine toggle uses this method as its callback, so the change applies
            // as soon as the box is toggled.
            Cursor.lockState = confine ? CursorLockMode.Confined : CursorLockMode.None;
        }

        private void ShowDisplaySettings()
        {
            // Removes the previous tab's controls and their dictionary entries before building
            // this tab.
            controlsParent.DestroyChildren();
            settingsScripts.Clear();

            SetupResolutionControls();
            SetupFpsAndVsyncDropdowns();

            AddSeparator();

            // Options run from "3" to "0", so the list goes from the most reduced textures to full
            // resolution; an unknown stored value falls back to index 3, which is "0", the
            // getter's default.
            string[] options = new string[] { "3", "2", "1", "0" };
            string[] display = options.Select(x => TextUtils.GetText("windows.settings.texture-quality.values." + x)).ToArray();
            int initIndex = options.IndexOf(TextureQuality);
            if(initIndex < 0)
            {
                initIndex = 3;
            }
            // The callback ignores the chosen index and key and reapplies all settings, because
            // InitGameSettings reads every value back through the static getters.
            settingsScripts["texture-quality"] = SettingsDropdownScript.Create(options, display, null, (int x, string y) => {
                InitGameSettings();
            }, "texture-quality", initIndex, controlsParent, "windows.settings");

            settingsScripts["shadows-enabled"] = SettingsToggleScript.Create(InitGameSettings, "shadows-enabled", IsShadowsOn, controlsParent);

            settingsScripts["anti-aliasing"] = SettingsToggleScript.Create(InitGameSettings, "anti-aliasing", IsAntiAliasing, controlsParent);

            // An unknown stored value falls back to index 2, "Medium", the same fallback
            // AmbientOcclusionLevel uses.
            options = new string[] { "Lowest", "Low", "Medium", "High", "Ultra" };
            display = options.Select(x => TextUtils.GetText("windows.settings.ambient-occlusion-level.values." + x)).ToArray();
            initIndex = options.IndexOf(AmbientOcclusionLevel);
            if (initIndex < 0)
            {
                initIndex = 2;
            }
            settingsScripts["ambient-occlusion-level"] = SettingsDropdownScript.Create(options, display, null, (int x, string y) => {
                InitGameSettings();
            }, "ambient-occlusion-level", initIndex, controlsParent, "windows.settings");

            settingsScripts["brightness"] = SettingsSliderScript.Create(new RangeValue(0f, 1f), "brightness", BrightnessValue, val => {
                InitGameSettings();
            }, controlsParent);

            AddSeparator();

            // The bloom toggle is only built when the game config enables it; without the control,
            // IsBloomOn still returns its stored value or its default of true.
            if (GameConfig.Config != null && GameConfig.Config.GetValueOrDefault("display.show-bloom-setting", false))
            {
                settingsScripts["bloom-enabled"] = SettingsToggleScript.Create(InitGameSettings, "bloom-enabled", IsBloomOn, controlsParent);
            }

            settingsScripts["vignette"] = SettingsToggleScript.Create(InitGameSettings, "vignette", IsVignette, controlsParent);

            settingsScripts["weather"] = SettingsToggleScript.Create(InitGameSettings, "weather", IsWeatherEffects, controlsParent);

            options = new string[] { "0", "25", "50", "100" };
            display = options.Select(x => TextUtils.GetText("windows.settings.citizens-amount.values." + x)).ToArray();
            initIndex = options.IndexOf(CitizensAmount);
            if (initIndex < 0)
            {
                // Index 3 is "100", so an unknown stored value shows the full citizen amount, the
                // same as the stored default.
                initIndex = 3;
            }
            settingsScripts["citizens-amount"] = SettingsDropdownScript.Create(options, display, null, (int x, string y) => {
                InitGameSettings();
            }, "citizens-amount", initIndex, controlsParent, "windows.settings");

            // Marks tab 0 here rather than relying on the tabs manager, because clicking a tab
            // does not mark it.
            tabsManager.MarkTabSelected(0);
        }

        private void ShowAudioSettings()
        {
            controlsParent.DestroyChildren();
            settingsScripts.Clear();

            // Each volume control is given the mixer and the name of one of its exposed
            // parameters; the master volume uses a literal name because there is no constant for
            // it.
            settingsScripts["master-volume"] = SettingsVolumeScript.Create(audioMixer, "MasterVolume", "master-volume", controlsParent);

            settingsScripts["music-volume"] = SettingsVolumeScript.Create(audioMixer, MusicSetting, "music-volume", controlsParent);

            settingsScripts["ambiance-volume"] = SettingsVolumeScript.Create(audioMixer, AmbianceSetting, "ambiance-volume", controlsParent);

            settingsScripts["sfx-volume"] = SettingsVolumeScript.Create(audioMixer, SfxSetting, "sfx-volume", controlsParent);

            tabsManager.MarkTabSelected(1);
        }

        private void ShowGameplaySettings()
        {
            controlsParent.DestroyChildren();
            settingsScripts.Clear();

            // Only mouse-confine has a callback, so it takes effect at once; the other gameplay
            // toggles are only read through the static getters when needed. Each literal passed
            // here equals the fallback in the matching getter above.
            settingsScripts["mouse-confine"] = SettingsToggleScript.Create(SetMouseConfinement, "mouse-confine", true, controlsParent);

            settingsScripts["pause-on-lose-focus"] = SettingsToggleScript.Create(null, "pause-on-lose-focus", true, controlsParent);

            AddSeparator();

            settingsScripts["management-grid"] = SettingsToggleScript.Create(null, "management-grid", true, controlsParent);

            settingsScripts["management-cam"] = SettingsToggleScript.Create(null, "management-cam", true, controlsParent);

            settingsScripts["default-free-cam"] = SettingsToggleScript.Create(null, "default-free-cam", false, controlsParent);

            settingsScripts["auto-pause-mgmt"] = SettingsToggleScript.Create(null, "auto-pause-mgmt", false, controlsParent);

            AddSeparator();

            settingsScripts["takeoff-view"] = SettingsToggleScript.Create(null, "takeoff-view", true, controlsParent);

            settingsScripts["target-marker"] = SettingsToggleScript.Create(null, "target-marker", false, controlsParent);

            settingsScripts["dynamic-minimap"] = SettingsToggleScript.Create(null, "dynamic-minimap", true, controlsParent);

            settingsScripts["multi-demolish-confirm"] = SettingsToggleScript.Create(null, "multi-demolish-confirm", true, controlsParent);

            settingsScripts["disconnected-rail-warnings"] = SettingsToggleScript.Create(null, "disconnected-rail-warnings", true, controlsParent);

            settingsScripts["wall-attack-warning"] = SettingsToggleScript.Create(null, "wall-attack-warning", false, controlsParent);

            tabsManager.MarkTabSelected(2);
        }

        private void ShowKeyMapping()
        {
            // Opens the key binding window without touching controlsParent or calling
            // MarkTabSelected, so the tab that was shown stays on screen and stays marked.
            PanelManagerScript.OpenKeyBindWindow();
        }

        protected override void RefreshDisplay()
        {
            // Refreshes only the current tab's controls, since settingsScripts is cleared on every
            // tab change.
            foreach (KeyValuePair<string, SettingsControlBaseScript> pair in settingsScripts)
            {
                pair.Value.RefreshDisplay();
            }
        }

        private void SetupFpsAndVsyncDropdowns()
        {
            string[] options = new string[] { "30", "60", "120", "240" };
            // The frame limit is kept in PlayerPrefs under its own key rather than through the
            // control's key, and an unknown stored value falls back to index 0, "30", the same as
            // the PlayerPrefs default.
            int fpsIndex = options.IndexOf(PlayerPrefs.GetString("~PREF~fps-limit", "30"));
            if (fpsIndex < 0)
            {
                // Could be -1 after updating
                fpsIndex = 0;
            }

            SetupVsync();

            // Option keys double as display text, so the selected key is the frame rate string
            // itself, for example "120", and it is written straight to PlayerPrefs.
            settingsScripts["fps-limit"] = SettingsDropdownScript.Create(options, options, null, (int index, string key) => {
                PlayerPrefs.SetString("~PREF~fps-limit", key);
                SystemsManager.SetFpsLimit();
            }, "fps-limit", fpsIndex, controlsParent, "windows.settings", "SettingsDropdownPrefab", false);

            // Applies the stored frame limit when the display tab is built, then brings the frame
            // dropdown in line with the current vsync count.
            SystemsManager.SetFpsLimit();

            UpdateFpsWithVsync();
        }

        private void SetupVsync()
        {
            string[] options = new string[] { "0", "1", "2", "3", "4" };
            string[] display = new string[] { TextUtils.GetText("general.disabled"), "1", "2", "3", "4" };
            // The stored int is used directly as the dropdown index; because the option keys are
            // "0" to "4", index and vsync count are the same number, and index 0 is shown as
            // disabled. The fallback is 1.
            int initIndex = PlayerPrefs.GetInt("~PREF~vsync", 1);

            settingsScripts["vsync"] = SettingsDropdownScript.Create(options, display, null, (int index, string key) => {
                // Stores the index, which equals the vsync count, then calls SetFpsLimit;
                // UpdateFpsWithVsync comes last because it reads QualitySettings.vSyncCount rather
                // than the stored preference.
                PlayerPrefs.SetInt("~PREF~vsync", index);
                SystemsManager.SetFpsLimit();
                UpdateFpsWithVsync();
            }, "vsync", initIndex, controlsParent, "windows.settings", "SettingsDropdownPrefab", false);
        }

        private void UpdateFpsWithVsync()
        {
            // Throws if called before the frame dropdown has been added to settingsScripts, which
            // is why SetupFpsAndVsyncDropdowns calls this only after creating it.
            SettingsDropdownScript fpsScript = (SettingsDropdownScript)settingsScripts["fps-limit"];

            // If vsync count is at least 1, disable FPS limit
            bool activeVsync = QualitySettings.vSyncCount > 0;

            // While vsync is active the frame limit dropdown is locked and shows the vsync title
            // instead of a number; once vsync is off, the stored frame rate is selected again.
            fpsScript.SetInteractive(!activeVsync);

            if (activeVsync)
            {
                fpsScript.SetSelectedOption(TextUtils.GetText("windows.settings.vsync.title"));
            }
            else
            {
                // An unknown stored frame rate falls back to index 0, "30", in the same way as in
                // SetupFpsAndVsyncDropdowns.
                int fpsIndex = fpsScript.OptionKeys.IndexOf(PlayerPrefs.GetString("~PREF~fps-limit", "30"));
                if (fpsIndex < 0)
                {
                    // Could be -1 after updating
                    fpsIndex = 0;
                }
                fpsScript.SetSelectedIndex(fpsIndex);
            }
        }

        private void SetupResolutionControls()
        {
            // Keeps only resolutions wider than 1.3:1; for example 1280 x 1024 (1.25) is dropped,
            // while 1024 x 768 (1.33) and 1920 x 1080 (1.78) are kept.
            Resolution[] options = Screen.resolutions.Where(x => (float)x.width / (float)x.height > 1.3f).ToArray();
            // Screen.resolutions can list one size several times at different refresh rates;
            // converting to width and height and passing through a HashSet removes entries that
            // compare equal.
            GridPosition[] resolutions = options.Select(x => ResolutionToGridPosition(x)).ToHashSet().ToArray();
            string[] display = resolutions.Select(x => ResolutionDisplay(x)).ToArray();
            // In FullScreenWindow the monitor's resolution is used; otherwise the window size is
            // used. Both are formatted like ResolutionDisplay so the loop below can match on the
            // string, and if nothing matches, index 0 is selected.
            string current = Screen.fullScreenMode == FullScreenMode.FullScreenWindow ? ResolutionDisplay(GetCurrentResolution()) : string.Format("{0} x {1}", Screen.width, Screen.height);
            int resolutionIndex = 0;
            for(int i = 0; i < display.Length; i++)
            {
                if(display[i] == current)
                {
                    resolutionIndex = i;
                    break;
                }
            }

            //We do this ugly assignment here since we need the resolution script to set it's value without setting the resolution (that would kinda defeat the purpose)
            SettingsDropdownScript resolutionControl = null;
            settingsScripts["fullscreen"] = SettingsToggleScript.Create((val) => {
                GridPosition res = GetCurrentResolution();
                // On: borderless FullScreenWindow; off: ExclusiveFullScreen. Both use the
                // monitor's current resolution, and the dropdown text is set to that resolution
                // without firing the resolution callback.
                Screen.SetResolution(res.x, res.y, val ? FullScreenMode.FullScreenWindow : FullScreenMode.ExclusiveFullScreen);
                resolutionControl.SetSelectedOption(ResolutionDisplay(res));
            }, "fullscreen", Screen.fullScreenMode == FullScreenMode.FullScreenWindow, controlsParent, true);

            System.Action<int, string> onResolutionSelected = (index, s) => {
                // The index selects from resolutions, which is parallel to display, and the
                // current fullscreen mode is kept, so only the size changes.
                GridPosition res = resolutions[index];
                Screen.SetResolution(res.x, res.y, Screen.fullScreenMode);
            };
            resolutionControl = SettingsDropdownScript.Create(display, display, null, onResolutionSelected, "resolution", resolutionIndex, controlsParent, "windows.settings", "SettingsDropdownPrefab", false);
            //We need to set the same instance here or it won't appear in the settingsScripts dictionary
            settingsScripts["resolution"] = resolutionControl;
            resolutionControl.Initialize(display, display, onResolutionSelected, "resolution", resolutionIndex, "windows.settings");
        }

        private GridPosition GetCurrentResolution()
        {
            return ResolutionToGridPosition(Screen.currentResolution);
        }

        private GridPosition ResolutionToGridPosition(Resolution res)
        {
            return new GridPosition(res.width, res.height);
        }

        private void AddSeparator()
        {
            // The separator prefab is loaded and instantiated under controlsParent each time, so
            // it is removed with the other controls on the next tab change.
            GameObject separatorPrefab = ResourceLoader<GameObject>.GetResource("Prefabs/UI/Controls", "SettingsSeparatorPrefab", false);
            Utils.InstantiateChild(separatorPrefab, controlsParent);
        }

        /// <summary>
        /// Produces strings such as "1920 x 1080"; the dropdown matching in SetupResolutionControls
        /// depends on this format being the same as the string.Format used for windowed mode.
        /// </summary>
        internal static string ResolutionDisplay(GridPosition res)
        {
            return string.Format("{0} x {1}", res.x, res.y);
        }
    }
}
