/*
 * Implements the in-game pause menu. Initilaze wires each button to a panel-manager action, greys
 * out save and load in ironman mode, and binds the help key. Open fills the info text with play
 * time and build number and opens a random tip beside the menu, and Close shuts the tip window
 * with it. The save, load and settings windows get OnCloseSubWindow on their onClose, so closing
 * one reopens this menu. BackToTitleScreen decides whether to save before loading the title scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Infrastructure;
using UnityEngine.Events;

namespace RalsaNo
{
    public class GameMenuWindowScript : WindowPanelBaseScript
    {
        [SerializeField] protected Button feedbackButton;
        [SerializeField] protected Button saveButton;
        [SerializeField] protected Button loadButton;
        [SerializeField] protected Button settingsButton;
        [SerializeField] protected Button dreamArchivesButton;
        [SerializeField] protected Button helpButton;
        [SerializeField] protected Button quitButton;
        [SerializeField] protected TextMeshProUGUI quitText;
        [SerializeField] protected TMP_InputField infoText;


        private TipsWindowScript tipsWindow;

        /// <summary>
        /// Must run before Open, because Open and Close use the stored tips window. In ironman mode
        /// the save and load buttons are made non-interactable, dimmed to half alpha and given a
        /// hover text saying why. The quit label switches to the save-and-quit text, because
        /// BackToTitleScreen then runs an ironman save.
        /// </summary>
        public void Initilaze(TipsWindowScript tipsWindow)
        {
            base.Initialize(TextUtils.GetText("windows.gamemenu.title"));
            this.tipsWindow = tipsWindow;
            var ironman = GameUtils.IsIronmanMode;

            saveButton.SetOnClick(OpenSaveWindow);
            loadButton.SetOnClick(() =>
            {
                SystemsManager.Instance.PanelManager.OpenLoadWindow().onClose += OnCloseSubWindow;
            });
            settingsButton.SetOnClick(() =>
            {
                SystemsManager.Instance.PanelManager.OpenSettingsWindow().onClose += OnCloseSubWindow;
            });
            quitButton.SetOnClick(BackToTitleScreen);
            if (ironman)
            {
                loadButton.interactable = false;
                loadButton.gameObject.SetHover(null, TextUtils.GetText("general.not-available-ironman"));
                loadButton.gameObject.SetAlpha(0.5f);

                saveButton.interactable = false;
                saveButton.gameObject.SetHover(null, TextUtils.GetText("general.not-available-ironman"));
                saveButton.gameObject.SetAlpha(0.5f);
                quitText.GetComponent<TextFromKey>().SetText(TextUtils.GetText("windows.gamemenu.savequit"));
            }

            feedbackButton.SetOnClick(() =>
            {
                Application.OpenURL(GameConfig.FeedbackUrl);
            });

            dreamArchivesButton.SetOnClick(() =>
            {
                SystemsManager.Instance.PanelManager.ToggleGamepediaWindow();
            });

            helpButton.SetOnClick(ShowHelp);

            infoText.text = "";

            // The help key toggles the journal, the same as the help button does.
            SystemsManager.Instance.InputManager.RegisterKeyPressed(KeyId.Help, ShowHelp, false);
        }


        public static void ShowHelp()
        {
            SystemsManager.Instance.PanelManager.ToggleJournalWindow();
        }


        public static void BackToTitleScreenNoSave()
        {
            Debug.Log("Back to title screen");
            SceneManager.LoadScene("TitleScene");
        }

        /// <summary>
        /// Skips saving entirely when the save system reports it cannot save. Ironman always saves.
        /// Normal mode autosaves only once QuitAutosaveCooldown seconds of real time have passed
        /// since lastGameTimeOnSave. For example, with a cooldown of 60 and a last save at 100,
        /// quitting at 130 loads the title at once, while quitting at 170 autosaves first. When
        /// saving, the scene load is handed to the save call as its callback instead of running
        /// here.
        /// </summary>
        public static void BackToTitleScreen()
        {
            if (!SystemsManager.Instance.SaveSystem.CanSave)
            {
                BackToTitleScreenNoSave();
                return;
            }

            if (GameUtils.IsIronmanMode)
            {
                SystemsManager.Instance.SaveSystem.IronmanSave(BackToTitleScreenNoSave);
            }
            else
            {
                if (SystemsManager.Instance != null && Time.realtimeSinceStartup >= SystemsManager.Instance.lastGameTimeOnSave + GameConfig.QuitAutosaveCooldown)
                {
                    SystemsManager.Instance.SaveSystem.AutoSave(true, BackToTitleScreenNoSave);
                }
                else
                {
                    BackToTitleScreenNoSave();
                }
            }
        }

        public override void Open()
        {
            infoText.text = TextUtils.GetText("windows.gamemenu.info",
                SystemsManager.Instance.TimeManager.RealTimeInGameStr,
                TextUtils.GetText("windows.titlemenu.buildnumber", GameConfig.VersionNumber));
            tipsWindow.Randomizetip();
            tipsWindow.Open();

            base.Open();
        }

        public override void Close()
        {
            tipsWindow.Close();

            base.Close();
        }

        /// <summary>
        /// OpenSaveWindow can return null, so the close handler is attached only to a real window.
        /// </summary>
        protected void OpenSaveWindow()
        {
            var window = SystemsManager.Instance.PanelManager.OpenSaveWindow();
            if (window != null)
            {
                window.onClose += OnCloseSubWindow;
            }

        }

        /// <summary>
        /// Removes this handler from PanelManager.SaveLoadWindow's onClose, then reopens the game
        /// menu.
        /// </summary>
        protected void OnCloseSubWindow()
        {
            SystemsManager.Instance.PanelManager.SaveLoadWindow.onClose -= OnCloseSubWindow;
            SystemsManager.Instance.PanelManager.OpenGameMenu();
        }
    }
}
