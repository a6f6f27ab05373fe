/*
 * Runs the title screen. On wake it resets time, the frame limit, input and the cursor. Start
 * wires the menu buttons, instantiates each sub-window from its resource prefab under
 * windowsParent and closes it at once, so it stays hidden until a button opens it. A coroutine
 * shows the opening message windows one at a time, once per process, and then starts the looping
 * theme music. Mod and language changes end in RestartScene, which resets config and input and
 * reloads the title scene, so Awake and Start run again.
 */
using Infrastructure;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using RalsaNo.State;
using RalsaNo;

namespace RalsaNo
{
    public class TitleScreenMenuScript : WindowPanelBaseScript
    {
        /// <summary>
        /// Overwritten in Awake by a newly created instance, which Update then ticks every frame.
        /// </summary>
        [SerializeField]
        protected InputManager InputManager;
		[SerializeField]
		protected TextButtonSlabScript newGameButton;
		[SerializeField]
		protected TextButtonSlabScript loadButton;
		[SerializeField]
		protected TextButtonSlabScript settingsButton;
		[SerializeField]
		protected TextButtonSlabScript creditsButton;
		[SerializeField]
		protected TextButtonSlabScript modsButton;
		[SerializeField]
		protected TextButtonSlabScript quitButton;
		[SerializeField]
        protected TextMeshProUGUI versionText;
        [SerializeField]
        protected Transform windowsParent;
        [SerializeField]
        protected TextButtonWindowScript[] messageWindows;
        [SerializeField]
        protected TextButtonWindowScript newBuildMessageWindow;
        [SerializeField]
        protected YesNoWindowScript eaRewardWindow;
        [SerializeField]
        protected TextButtonWindowScript roadmapWindow;
        [SerializeField]
        protected RawImage roadmapImage;
        [SerializeField]
        protected Button roadmapButton;
        [SerializeField]
        protected TextButtonSlabScript sendFeedbackButton;
        [SerializeField]
        protected TextButtonSlabScript discordButton;
        [SerializeField]
        protected TextButtonSlabScript langButton;
        [SerializeField]
        protected Image langIcon;
        [SerializeField]
        protected Button patchNotesButton;
        [SerializeField]
        protected CreditsWindowScript credits;
        [SerializeField]
        protected GameObject menuParentObj;
        [SerializeField]
        protected LangModToolsWindowScript langModsWindow;
        [SerializeField]
        protected GameObject judgmentArea;
        [SerializeField]
        protected Button hideJudgmentButton;
        [SerializeField]
        protected Button showJudgmentButton;

        protected SaveLoadWindowScript saveLoadWindow;
        protected ModsWindowScript modsWidnow;
        protected TribeSelectWindowScript tribeWindow;
        protected NewGameWindowScript newGameWindow;
        protected SettingsWindowScript settingsWindow;
        protected LanguageSelectWindowScript langWindow;

        /// <summary>
        /// Static, so it survives RestartScene reloads: the opening messages appear only the first
        /// time the title screen loads in a process.
        /// </summary>
        protected static bool shownOpenMessages;
        /// <summary>
        /// Handle of the running PlayMusic loop, or null when none runs.
        /// </summary>
        protected Coroutine musicCoroutine = null;

        public override bool CanClose => false;

        protected override void Awake()
        {
            base.Awake();

            // Time scale is reset to 1 because the WaitForSeconds waits in PlayMusic and the
            // deltaTime check in Update run on scaled time.
            Time.timeScale = 1;
            SystemsManager.SetFpsLimit();
            this.InputManager = RalsaNo.InputManager.CreateInstance();

            CursorManager.ResetCursorStatic();
        }

        protected void Start()
        {
            versionText.text = TextUtils.GetText("windows.titlemenu.buildnumber", GameConfig.VersionNumber);

			newGameButton.Initialize(TextSlabContent.CreateFromKey("windows.newgame.title"), new UnityActions { onClick = StartGameClicked });
			loadButton.Initialize(TextSlabContent.CreateFromKey("windows.gamemenu.load"), new UnityActions { onClick = ShowLoad });
			settingsButton.Initialize(TextSlabContent.CreateFromKey("windows.settings.title"), new UnityActions { onClick = ShowSettings });
			creditsButton.Initialize(TextSlabContent.CreateFromKey("windows.titlemenu.credits"), new UnityActions { onClick = ShowCredits });
			modsButton.Initialize(TextSlabContent.CreateFromKey("windows.mods.title"), new UnityActions { onClick = ShowMods });
			quitButton.Initialize(TextSlabContent.CreateFromKey("windows.titlemenu.quit"), new UnityActions { onClick = Quit });

            this.patchNotesButton.SetOnClick(ShowPatchNotes);

            PanelManagerScript.CreateHoverPanel();

            var saveLoadPrefab = ResourceLoader<SaveLoadWindowScript>.GetResource("Prefabs/UI/Panels/SaveGamePanelPrefab");
            saveLoadWindow = saveLoadPrefab.InstantiateChild<SaveLoadWindowScript>(windowsParent);
            // Each sub-window is instantiated once here and closed straight away; the menu
            // handlers only re-initialize and open these instances.
            saveLoadWindow.Close();

            var modsPrefab = ResourceLoader<ModsWindowScript>.GetResource("Prefabs/UI/Panels/ModsWindowPrefab");
            modsWidnow = modsPrefab.InstantiateChild<ModsWindowScript>(windowsParent);
            modsWidnow.Close();

            var tribePrefab = ResourceLoader<TribeSelectWindowScript>.GetResource("Prefabs/UI/Panels/TribeSelectWindowPrefab");
            tribeWindow = tribePrefab.InstantiateChild<TribeSelectWindowScript>(windowsParent);
            tribeWindow.Close();

            var newGameWindowPrefab = ResourceLoader<NewGameWindowScript>.GetResource("Prefabs/UI/Panels/NewGameWindowPrefab");
            newGameWindow = newGameWindowPrefab.InstantiateChild<NewGameWindowScript>(windowsParent);
            newGameWindow.Close();

            var settingsPrefab = ResourceLoader<SettingsWindowScript>.GetResource("Prefabs/UI/Panels/SettingsWindowPrefab");
            settingsWindow = settingsPrefab.InstantiateChild<SettingsWindowScript>(windowsParent);
            // The settings and language windows are initialized once here. The save, mods, tribe
            // and new game windows are initialized by their handlers each time before they open.
            settingsWindow.Initiaze();

            settingsWindow.Close();

            var langPrefab = ResourceLoader<LanguageSelectWindowScript>.GetResource("Prefabs/UI/Panels/LangSelectWindowPrefab");
            langWindow = langPrefab.InstantiateChild<LanguageSelectWindowScript>(windowsParent);
            langWindow.Initialize(LangChanged);
            langWindow.Close();

            // Started on CoroutineRunner.Instance rather than on this component. The music loop it
            // starts at the end runs on this component instead.
            CoroutineRunner.Instance.StartCoroutine(DoOpeningWindows());

            // The feedback, Discord and language buttons are optional in the scene and are wired
            // only when assigned.
            if (sendFeedbackButton != null)
            {
				sendFeedbackButton.Initialize(TextSlabContent.CreateFromKey("windows.gamemenu.feedback"), new UnityActions { onClick = () => Application.OpenURL(GameConfig.FeedbackUrl) });
            }

            if (discordButton != null)
            {
				discordButton.Initialize(TextSlabContent.CreateFromKey("windows.gamemenu.discord"), new UnityActions { onClick = () => Application.OpenURL("https://www.discord.gg/cydetra") });
            }

            if (langButton != null)
            {
                // The label is the display name of the current localization key.
                langButton.Initialize(new TextSlabContent(LanguageSelectWindowScript.GetLanguageText(GameConfig.GetLocalizationKey()) , "", "lc"), new UnityActions { onClick = LcClicked });
            }

			AudioManager.PlayClipAtCamera("start-for-hiccup");
			AudioManager.Instance.MusicManager.DisableDefaultPlayer();

			// Applies the stored preference on load; the two buttons then flip it and save it.
			SetJudgmentArea(ShowJudgmentSetting);
			showJudgmentButton.SetOnClick(() => SetJudgmentArea(true));
            hideJudgmentButton.SetOnClick(() => SetJudgmentArea(false));

			Resources.UnloadUnusedAssets();
		}

        /// <summary>
        /// showJudgmentButton is active only while the area is hidden, and each change is written
        /// to PlayerPrefs through ShowJudgmentSetting.
        /// </summary>
        private void SetJudgmentArea(bool visible)
        {
			ShowJudgmentSetting = visible;
			judgmentArea.SetActive(visible);
			showJudgmentButton.gameObject.SetActive(!visible);
        }

        private bool ShowJudgmentSetting
        {
			// Stored as an int. A missing key defaults to 1, so the area shows on first run, and
			// any value above 0 counts as shown.
			get => PlayerPrefs.GetInt("~SHOW_JUDGMENT", 1) > 0;
			set => PlayerPrefs.SetInt("~SHOW_JUDGMENT", value ? 1 : 0);
        }

        private void ShowRoadmap()
        {
            // Title and text are left empty; the content is a roadmap texture chosen by language,
            // named roadmap- followed by the localization key.
            roadmapWindow.Initialize("", "", null);

            roadmapImage.texture = Utils.GetTexture("Textures/Roadmap", "roadmap-" + GameConfig.GetLocalizationKey(), false);

            roadmapWindow.Open();
        }

        private IEnumerator DoOpeningWindows()
        {
            if (!shownOpenMessages)
            {
                var messageWindowsLst = messageWindows.ToList();
                // The current build number is stored before any message is shown.
                PlayerPrefs.SetInt("_LAST_BUILD_", GameConfig.VersionBuildNumber);
                for (int i = 0; i < messageWindowsLst.Count; i++)
                {
                    var item = messageWindowsLst[i];
                    var windowClosed = false;
                    item.Open();

                    foreach (var txt in item.GetComponentsInChildren<TextMeshProUGUI>())
                    {
                        var txtString = txt.text;
                        // Each text inside the window is passed through FormatHighlight with a
                        // fixed colour every time the window opens.
                        txt.text = txtString.FormatHighlight("#85E29B");
                    }

                    // The flag is set from the window's onClose, and the loop below yields one
                    // frame at a time until then, so the next message opens only after this one is
                    // closed.
                    item.onClose += () => windowClosed = true;
                    item.SetAction(item.Close);

                    while (!windowClosed)
                    {
                        yield return null;
                    }
                }
                shownOpenMessages = true;
			}

			TitleWebMessageScript.Instance.DoShow();

            if (musicCoroutine == null)
			{
                // Started on this component, so Unity stops the loop when the component is
                // disabled.
                musicCoroutine = StartCoroutine(PlayMusic());
			}
		}

		private void Update()
		{
            // Input and audio are advanced by hand every frame, with audio getting both the scaled
            // and the unscaled delta.
            this.InputManager.Simulate();
            AudioManager.Instance.Simulate(Time.deltaTime, Time.unscaledDeltaTime);

			// Throttles to about 60 frames per second by sleeping the main thread. At a deltaTime
			// of 0.010 it sleeps round((1/60 - 0.010) * 1000) = 7 ms, and frames of 0.015 s or
			// longer are not slowed.
			if (Time.deltaTime < 0.015f)
			{
				System.Threading.Thread.Sleep(Mathf.RoundToInt(((1 / 60f) - Time.deltaTime) * 1000));
			}
		}

		protected override void OnDisable()
		{
            // Unity stops this component's coroutines when it is disabled, so the handle is
            // cleared to let DoOpeningWindows start the music again.
            musicCoroutine = null;
			base.OnDisable();
		}

		public static void CreateWallpapers(Action onDone)
        {
            // Copies the bundled .jpg wallpapers from StreamingAssets into a folder on the user's
            // desktop and then shows a message window. The claimed flag is stored only if the copy
            // finishes without throwing. Any exception is logged and the error text is shown
            // instead, and onDone runs when that message window closes.
            var eaWallPaperFolder = Application.streamingAssetsPath + Path.DirectorySeparatorChar + "EAWallpapers";
            var targetFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + Path.DirectorySeparatorChar + "CydeTra Exclusive EA Wallpapers";

            var message = TextUtils.GetText("title-messages.ea-reward-given-text");

            try
            {
                DirectoryCopy(eaWallPaperFolder, targetFolder, true, "*.jpg");
				PlayerPrefs.SetInt("_EA_REWARD_CLAIMED", 1);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                message = TextUtils.GetText("title-messages.ea-reward-error-text");
            }

            var messageWindow = PanelManagerScript.OpenMessageWindow(null, message);
            if (onDone != null)
            {
                messageWindow.onClose += onDone;
            }
        }

        protected void ShowLoad()
        {
            // The list holds every save's metadata, and choosing an entry loads that save by its
            // file name.
            saveLoadWindow.Initialize(TextUtils.GetText("windows.saveload.loadtitle"), SaveGameSystem.GetAllMetadatas(), false, (SaveGameMetadata x) => SaveGameSystem.LoadGame(x.fileName));
            saveLoadWindow.Open();
        }

        protected void ShowMods()
        {
            modsWidnow.Initialize(GameConfig.ModUtilsInstance.ModList.ToList(), langModsWindow);
            // Each time the mods window closes, the title scene is reloaded through RestartScene,
            // which also resets config.
            modsWidnow.onClose += () =>
            {
                if (AchievementsManager.DoesPlatformSupportAchievements())
                {
                    var incompatibleMods = AchievementsManager.GetAchievmeentDisablingMods(GameConfig.ModUtilsInstance.ModList.Where(x => x.IsModEnabled()));
	                // If the platform supports achievements and any enabled mod disables them, the
	                // warning lists those mod titles one per line and the restart waits until the
	                // warning is closed. The return skips the immediate restart below.
	                if (incompatibleMods.Count > 0)
	                {
						PanelManagerScript.OpenMessageWindow(
							TextUtils.GetText("windows.mods.achievements-disabled-title"),
							TextUtils.GetText("windows.mods.achievements-disabled-warning", incompatibleMods.Select(x => x.title).JoinString("\n")),
							null
						).onClose += () => {
							Resources.UnloadUnusedAssets();
							RestartScene();
						};
						return;
	                }
				}
				Resources.UnloadUnusedAssets();
                RestartScene();
			};
            modsWidnow.Open();
        }

        protected void StartGameClicked()
        {
            // Two steps: the tribe chosen in tribeWindow is passed into the new game window, whose
            // confirmation calls DoStartGame.
            tribeWindow.Initialize(tribe =>
            {
                newGameWindow.Initialize(DoStartGame, tribe);
                newGameWindow.Open();
            });
            tribeWindow.Open();
        }

        protected void ShowSettings()
        {
            settingsWindow.Open();
        }

        protected void ShowCredits()
        {
            // The menu is hidden through alpha while the credits play, and the callback restores
            // it.
            menuParentObj.SetAlpha(0);
            credits.Show(() => menuParentObj.SetAlpha(1));
        }

        protected void DoStartGame(NewGameWindowScript.NewGameSettingsData newGameData)
        {
            NewGameWindowScript.CurrentNewGameData = newGameData;
            // LoadScene completes on the next frame, so the analytics call below still runs in
            // this one.
            SceneManager.LoadScene("StoryScene");
            // The second argument is the inverse of difficultyOverTime.
            AnalyticsManager.LogNewGame(newGameData.tutorial, !newGameData.difficultyOverTime);
        }

        protected void Quit()
        {
            Application.Quit();
        }

        protected void ShowPatchNotes()
        {
            Application.OpenURL("http://www.cydetra.com/patchnotes/");
        }

        protected IEnumerator PlayMusic()
		{
            while (true)
			{
				// Delay and cooldown are read from config again on every cycle. The loop waits the
				// delay, plays the theme once, waits frame by frame for its end callback, waits
				// the cooldown and repeats until the coroutine is stopped.
				var delay = GameConfig.Config.GetValue<float>("audio.settings.main-theme-delay");
                yield return new WaitForSeconds(delay);
                var musicDone = false;
				AudioManager.Instance.MusicManager.PlayOnce("main-theme", ended => musicDone = true);

                while (!musicDone)
				{
                    yield return null;
				}

				yield return new WaitForSeconds(GameConfig.Config.GetValue<float>("audio.settings.main-theme-cooldown"));
            }
		}

        protected void LcClicked()
		{
			langWindow.rightClickClose = true;
            langWindow.Open();
		}

		public static void RestartScene()
        {
            Debug.Log("Restarting title scene");
            // Config and the input instance are cleared before the load, and Awake creates a new
            // input instance when the scene starts again.
            GameConfig.ResetConfig(null);
            RalsaNo.InputManager.ClearInstance();
			SceneManager.LoadScene("TitleScene");
        }

		protected void LangChanged(string lang)
		{
			// The new key is stored before the restart, so Start builds every label in the new
			// language.
			GameConfig.SetLocalizationKey(lang);
			RestartScene();
		}

        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, string fileSearchPattern)
        {
            // Get the subdirectories for the specified directory.
            var dir = new DirectoryInfo(sourceDirName);

            // A missing source throws, and CreateWallpapers catches this and reports it.
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            var dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            Directory.CreateDirectory(destDirName);

            // Get the files in the directory and copy them to the new location.
            var files = dir.GetFiles(fileSearchPattern);
            // Files that already exist at the destination are skipped, so running the copy again
            // neither overwrites them nor throws for them.
            foreach (var file in files)
            {
                var temppath = System.IO.Path.Combine(destDirName, file.Name);
                if (!File.Exists(temppath))
                {
                    file.CopyTo(temppath, false);
                }
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
				foreach (var subdir in dirs)
				{
					var temppath = System.IO.Path.Combine(destDirName, subdir.Name);
					// Recurses with the same pattern, so only matching files are copied at every
					// depth, while each subfolder is still created.
					DirectoryCopy(subdir.FullName, temppath, copySubDirs, fileSearchPattern);
				}
			}

            Debug.Log("Successfully copied files from \"" + sourceDirName + "\" to \"" + destDirName + "\"");
		}
    }
}
