/*
 * Initializes the game on launch. It sets up the analytics services, stores the command-line
 * arguments in a static set, and optionally clears player prefs. It then either loads the title
 * scene through a logo video transition or, when no localization has been chosen, opens language
 * selection first. Choosing a language sets the key and continues to the same title load.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RalsaNo
{
    public class LaunchSceneScript : MonoBehaviour
    {
        public GoogleAnalyticsV4 googleAnalytics;
        [SerializeField] protected LanguageSelectWindowScript langSelect;
        static HashSet<string> _commandLineArguments;
        /// <summary>
        /// Creates an empty set on first read, so callers before Start get an empty set rather than
        /// null; Start replaces it.
        /// </summary>
        public static HashSet<string> CommandLineArguments => _commandLineArguments ?? (_commandLineArguments = new HashSet<string>());

        protected void Start()
        {
            var webMessage = TitleWebMessageScript.Instance; // force it to read web messages
            GameAnalytics.SetBuildAllPlatforms(GameConfig.VersionNumber);
            GameAnalytics.Initialize();
            googleAnalytics.InitInsteadOfAwake(GameConfig.VersionNumber);
            AnalyticsManager.Initialize();

            var args = System.Environment.GetCommandLineArgs();
            // Flags are matched as exact whole strings, and the set also contains the program name
            // that GetCommandLineArgs returns first.
            _commandLineArguments = new HashSet<string>(args);
            Debug.Log("Command line arguments: " + string.Join(",", args));
            Debug.Log("Game launching. Build: " + GameConfig.VersionNumber);

            if (_commandLineArguments.Contains("-clear-player-prefs")) {
                Debug.Log("Clearing all player prefs");
                PlayerPrefs.DeleteAll();
            }

            if (GameConfig.IsLcSelected()) {
                LoadTitle();
            } else {
                langSelect.Initialize(SelectLc);
                langSelect.Open();
            }
        }

        void LoadTitle()
        {
            // The config is reset each time just before the title loads, which includes right
            // after a language is chosen.
            GameConfig.ResetConfig();
            VideoSceneScript.CreateTransition("mimevik-logo", () => SceneManager.LoadScene("TitleScene"));
        }

        void SelectLc(string lc)
        {
            GameConfig.SetLocalizationKey(lc);
            LoadTitle();
        }
    }
}
