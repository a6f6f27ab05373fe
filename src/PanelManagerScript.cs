/*
 * Builds and tracks the game's UI windows. Initialize makes each permanent window from its prefab
 * under the windows parent and closes it. Static helpers create temporary dialogs that destroy
 * themselves on close, and instance methods open, toggle or hide the permanent windows. OpenPanel
 * is the central path: when setActivePanel is set it closes the one tracked panel before making
 * another current, and when asked to pause it records the panel so that PanelClosed unpauses time
 * only after the last pausing panel is gone. Initialize must run before the instance methods, and
 * CreateHoverPanel before any ShowHover call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace RalsaNo
{
    public class PanelManagerScript : MonoBehaviour
    {
        public bool IsPanelOpen => openPanel != null;
        /// <summary>
        /// True when no panel is tracked; otherwise the tracked panel's own CanClose decides.
        /// </summary>
        public bool CanClosePanel => !openPanel || openPanel.CanClose;
        /// <summary>
        /// Static so that static helpers such as ShowHover can reach it without an instance; it
        /// stays null until CreateHoverPanel runs.
        /// </summary>
        public static HoverPanelScript HoverPanel => hoverPanel;
        public TextButtonListPanelScript TextButtonListPanel => textButtonListPanel;
        public PanelBaseScript CurrentOpenPanel => openPanel;
        public CharacterPanelScript CharacterPanel => characterPanel;
        public SaveLoadWindowScript SaveLoadWindow => saveLoadWindow;
        public TutorialWindowScript TutorialWindow => tutorialWindow;
        public DialogueWindowScript DialogueWindow => dialogueWindow;
        public SkillsWindowScript SkillsWindow => skillsWindow;
        public ResearchWindowScript ResearchWindow => researchWindow;
        public SelectedObjectPanelScript SelectedObjectPanel => selectedObjectPanel;
        /// <summary>
        /// Reads gameMenuWindow directly, so it is only usable after Initialize has created that
        /// window.
        /// </summary>
        public bool IsGameMenuOpen => gameMenuWindow.IsOpen;
        /// <summary>
        /// Set once in Initialize from GameUtils.AllowOverseerMode. The toggles and select windows
        /// pass it as their pause flag, so those menus stop time only when it is true.
        /// </summary>
        public bool PauseInMenus { get; private set; }


        public RectTransform SelectionBox => selectionBox;


        /// <summary>
        /// The single panel treated as current. OpenPanel with setActivePanel closes it before
        /// replacing it, and PanelHidden clears it without closing it.
        /// </summary>
        private PanelBaseScript openPanel;
        /// <summary>
        /// Shared by every instance and by the static helpers; CreateHoverPanel destroys any
        /// previous one before replacing it.
        /// </summary>
        private static HoverPanelScript hoverPanel;
        private TextButtonListPanelScript textButtonListPanel;
        /// <summary>
        /// Reusable list window driven by ShowItemListMiniWindow, separate from the temporary
        /// instances made by OpenItemListMiniWindowOnTop.
        /// </summary>
        private ItemListWindowScript itemListMiniWindow;
        private ResearchWindowScript researchWindow;
        private SkillsWindowScript skillsWindow;
        private JournalWindowScript journalWindow;
        private CraftingWindowScript craftingWindow;
        private ProductionSelectWindowScript productionSelectWindow;
        private ExpeditionSelectWindowScript expeditionSelectWindow;
        private ArcheologySelectWindowScript archeologySelectWindow;
        private CharacterPanelScript characterPanel;
        private SelectedObjectPanelScript selectedObjectPanel;
        private HudStorageAreaScript playerInventory;
        private UsableInventoryWindowScript usableInventoryWindow;
        private CityInfoWindowScript cityInfoWindow;
        private GamepediaWindowScript gamepediaWindow;
        private BuildingManagementWindowScript buildingManagementWindow;
        private CouncilWindowScript councilWindow;
        private ContextHintsWindowScript contextHintsWindow;
        private InteractionProgressWindowScript interactionProgressWindow;
        private TutorialWindowScript tutorialWindow;
        private DialogueWindowScript dialogueWindow;
        private SaveLoadWindowScript saveLoadWindow;
        private SettingsWindowScript settingsWindow;
        private DestinationSelectWindowScript destinationSelectWindow;
        private GameMenuWindowScript gameMenuWindow;
        private TipsWindowScript gameMenuTipsWindow;
        private RectTransform selectionBox;
        /// <summary>
        /// Host for the player inventory, selected object panel and character panel, which are
        /// created as its children; ToggleInventoryTwoPanel chooses which of them are active.
        /// </summary>
        private TwoWindowsContainerScript twoWindowsContainer;
        /// <summary>
        /// Holds 0, 1 or 2 for city info, building management or council, as set by the remember
        /// flags; any other value falls through to city info.
        /// </summary>
        private int lastCityInfoTab;
        /// <summary>
        /// Panels opened with pause that have not yet been reported closed. Because it is a set,
        /// opening the same panel twice counts once, and time is unpaused only when it becomes
        /// empty.
        /// </summary>
        private HashSet<object> pausingOpenPanels = new HashSet<object>();
        /// <summary>
        /// Pause state captured when the first pausing panel opened. Example: the player pauses,
        /// opens settings and closes it; this holds true, so emptying the set leaves the game
        /// paused.
        /// </summary>
        private bool wasPausedWhenOpening;



        /// <summary>
        /// Looks up the parent transform by its registered id, instantiates the prefab under it and
        /// runs initFunc. The window is neither opened nor destroyed on close here, which is what
        /// separates it from CreateAndOpenTempWindow.
        /// </summary>
        public static T CreatePermanentWindow<T>(string prefabName, Action<T> initFunc, string parentId = "windows-parent", bool copyTransform = false) where T : PanelBaseScript
        {
            Transform windowsParent = GameObjRefManager.Instance.GetRef<Transform>(parentId);
            // A missing parent is logged and yields null instead of throwing, so callers receive
            // null.
            if (!windowsParent)
            {
                Utils.LogException("No windows parent found: " + parentId);
                return null;
            }
            T prefab = ResourceLoader<T>.GetResource(prefabName);
            T window = Utils.InstantiateChild(prefab, windowsParent);
            // Copies the prefab's anchors, size and offsets onto the instance for windows whose
            // layout must match the prefab exactly.
            if (copyTransform)
            {
                CopyTransform(prefab, window);
            }
            // Runs before the method returns and before any open call, so initialization happens
            // while the window is still in its instantiated state.
            initFunc(window);
            return window;
        }


        /// <summary>
        /// Wraps CreatePermanentWindow, adds self-destruction on close and opens the window. Every
        /// dialog helper below goes through here with its own prefab path and Initialize call.
        /// </summary>
        public static T CreateAndOpenTempWindow<T>(string prefabName, Action<T> initFunc, string parentId = "windows-parent", bool copyTransform = false, bool setActive = false, bool pauseIfActive = false) where T : PanelBaseScript
        {
            T window = CreatePermanentWindow(prefabName, initFunc, parentId, copyTransform);
            // Each close destroys the instance, so the returned reference must not be reopened
            // after it has been closed.
            window.onClose += () => { UnityEngine.Object.Destroy(window.gameObject); };
            // With setActive, and only when a PanelManager exists, the window becomes the tracked
            // panel, closing whatever was open, and may pause. Otherwise it opens on top without
            // affecting openPanel and is only registered with OpenWindowsManager.
            if (setActive && SystemsManager.Instance?.PanelManager != null)
            {
                SystemsManager.Instance.PanelManager.OpenPanel(window, pauseIfActive, true);
            }
            else
            {
                window.Open();
                OpenWindowsManager.Instance.WindowOpened(window);
            }
            return window;
        }


        public static TextSelectWindowScript OpenTextDropdown(string title, string[] options, string[] hovers, Action<int, string> action)
        {
            return CreateAndOpenTempWindow<TextSelectWindowScript>("Prefabs/UI/Panels/TextSelectWindowPrefab", (TextSelectWindowScript window) =>
            {
                window.Initialize(title, options, hovers, action);
            });
        }


        /// <summary>
        /// Builds both text keys from windowKey; for example "overwrite-save" gives
        /// "windows.yesno.overwrite-save.title" and "windows.yesno.overwrite-save.text".
        /// </summary>
        public static YesNoWindowScript OpenYesNoWindow(string windowKey, Action<bool> action)
        {
            return OpenYesNoWindow(TextUtils.GetText("windows.yesno." + windowKey + ".title"), TextUtils.GetText("windows.yesno." + windowKey + ".text"), null, action);
        }


        public static YesNoWindowScript OpenYesNoWindow(string windowKey, Action<bool> action, string dontShowAgainKey)
        {
            return OpenYesNoWindow(TextUtils.GetText("windows.yesno." + windowKey + ".title"), TextUtils.GetText("windows.yesno." + windowKey + ".text"), dontShowAgainKey, action);
        }


        public static YesNoWindowScript OpenYesNoWindow(string title, string text, string dontShowAgainKey, Action<bool> action)
        {
            return CreateAndOpenTempWindow<YesNoWindowScript>("Prefabs/UI/Panels/YesNoWindowPrefab", (YesNoWindowScript window) =>
            {
                window.Initialize(title, text, dontShowAgainKey, action);
            });
        }


        public static StringInputWindowScript OpenStringInput(string title, string text, string placeholderText, Action<string> action)
        {
            return CreateAndOpenTempWindow<StringInputWindowScript>("Prefabs/UI/Panels/StringInputWindowPrefab", (StringInputWindowScript window) =>
            {
                window.Initialize(title, text, placeholderText, action);
            });
        }


        /// <summary>
        /// Unlike the other dialogs, this one is afterwards routed through OpenPanel too. That
        /// makes it the tracked panel, closes the previous one, and pauses when PauseInMenus is
        /// set.
        /// </summary>
        public static ItemListSelectWindowScript OpenItemAddRemove(string title, string text, IEnumerable<ItemType> selectedItems, Func<IEnumerable<ItemType>> getPossibleItems, Action<ItemType, bool> itemAddedOrRemoved)
        {
            var window = CreateAndOpenTempWindow<ItemListSelectWindowScript>("Prefabs/UI/Panels/ItemListSelectWindowPrefab",
            (ItemListSelectWindowScript window) =>
            {
                window.Initialize(title, text, selectedItems, getPossibleItems, itemAddedOrRemoved);
            });
            // The window is already open from CreateAndOpenTempWindow; this call adds the tracking
            // and pause bookkeeping on top of that.
            SystemsManager.Instance.PanelManager.OpenPanel(window, SystemsManager.Instance.PanelManager.PauseInMenus, false);
            return window;
        }


        public static KeyPromptWindowScript OpenKeyPrompt(string title, string text, Action action)
        {
            return CreateAndOpenTempWindow<KeyPromptWindowScript>("Prefabs/UI/Panels/KeyPromptWindowPrefab", (KeyPromptWindowScript window) =>
            {
                window.Initialize(title, text, action);
            });
        }


        public static KeyBindWindowScript OpenKeyBindWindow()
        {
            return CreateAndOpenTempWindow<KeyBindWindowScript>("Prefabs/UI/Panels/KeyBindingWindowPrefab", (KeyBindWindowScript window) =>
            {
                window.Initialize();
            });
        }


        /// <summary>
        /// Reuses the tutorial prefab as a temporary message box, passing null in Initialize's last
        /// argument.
        /// </summary>
        public static TutorialWindowScript OpenMessageWindow(string title, string text, Texture tx = null)
        {
            return CreateAndOpenTempWindow<TutorialWindowScript>("Prefabs/UI/Panels/TutorialWindowPrefab", (TutorialWindowScript window) =>
            {
                window.Initialize(title, text, tx, null);
            });
        }


        /// <summary>
        /// Creates a fresh temporary instance each call, whereas ShowItemListMiniWindow reuses the
        /// permanent one.
        /// </summary>
        public static ItemListWindowScript OpenItemListMiniWindowOnTop(string title, IEnumerable<ItemListWindowScript.Element> elements, Func<IIconTextSlabData, UnityActions> actionGetter)
        {
            return CreateAndOpenTempWindow<ItemListWindowScript>("Prefabs/UI/Panels/ItemListMiniWindowPrefab", (ItemListWindowScript window) =>
            {
                window.Initialize(title, elements, actionGetter);
            });
        }


        public static ModEditWindowScript OpenModEditWindow(MyModInfo modInfo)
        {
            return CreateAndOpenTempWindow<ModEditWindowScript>("Prefabs/UI/Panels/ModEditWindowPrefab", (ModEditWindowScript window) =>
            {
                window.Initialize(modInfo);
            });
        }


        public static ExpeditionWindowScript OpenExpeditionWindow(ExpeditionMinigameManager expeditionManager)
        {
            return CreateAndOpenTempWindow<ExpeditionWindowScript>("Prefabs/UI/Panels/ExpeditionWindowPrefab", (ExpeditionWindowScript window) =>
            {
                // copyTransform is set so the expedition window takes the prefab's anchors and
                // size.
                window.Initialize(expeditionManager);
            }, copyTransform: true);
        }


        public static ExpeditionRewardSelectWindowScript OpenExpeditionRewardsWindow(List<ExpeditionRewardLevelData> rewardData,
            List<List<ItemInstance>> allRewardOptions, ExpeditionManager manager)
        {
            ExpeditionRewardSelectWindowScript window = CreateAndOpenTempWindow<ExpeditionRewardSelectWindowScript>("Prefabs/UI/Panels/ExpeditionRewardSelectWindowPrefab",
            (ExpeditionRewardSelectWindowScript window) =>
            {
                window.Initialize(rewardData, allRewardOptions, manager);
            }, copyTransform: true);
            // Runs after Initialize has stored the reward data, so the first reward level can be
            // shown immediately.
            window.ActivateNextReward();
            return window;
        }


        /// <summary>
        /// This overload differs from the list-based one by going through OpenPanel with pause,
        /// when a PanelManager exists.
        /// </summary>
        public static ExpeditionRewardSelectWindowScript OpenExpeditionRewardsWindow(string title, ExpeditionRewardLevelData rewardData, List<ItemInstance> rewardOptions)
        {
            ExpeditionRewardSelectWindowScript window = CreateAndOpenTempWindow<ExpeditionRewardSelectWindowScript>("Prefabs/UI/Panels/ExpeditionRewardSelectWindowPrefab",
            (ExpeditionRewardSelectWindowScript window) =>
            {
                window.Initialize(title, rewardData, rewardOptions);
            }, copyTransform: true, setActive: true, pauseIfActive: true);

            window.ActivateNextReward();
            return window;
        }


        /// <summary>
        /// Replaces the shared hover panel. It is parented under "hover-parent" rather than the
        /// windows parent and is closed in its init callback, so it starts hidden until ShowHover
        /// opens it.
        /// </summary>
        public static HoverPanelScript CreateHoverPanel()
        {
            if (hoverPanel != null)
            {
                Destroy(hoverPanel.gameObject);
            }

            hoverPanel = CreatePermanentWindow("Prefabs/UI/Panels/HoverPanelPrefab", (HoverPanelScript window) =>
            {
                window.Close();
            }, "hover-parent");

            return hoverPanel;
        }


        /// <summary>
        /// Creates every permanent window once. Each is instantiated under windowsParent, or inside
        /// twoWindowsContainer, and then closed, so all start hidden. Which layout values are
        /// copied from the prefab varies per window.
        /// </summary>
        public void Initialize(PlayerCharacter playerCharacter, Transform windowsParent)
        {
            // Read once here; later changes to overseer mode do not update PauseInMenus.
            PauseInMenus = GameUtils.AllowOverseerMode;
            Debug.Log("Pause in menus: " + PauseInMenus);

            CreateHoverPanel();

            ContextHintsWindowScript contextHintsPrefab = ResourceLoader<ContextHintsWindowScript>.GetResource(
                "Prefabs/UI/Panels/ContextHintsWindowPrefab");
            contextHintsWindow = Utils.InstantiateChild(contextHintsPrefab, windowsParent);
            // The instance's anchoredPosition is set from the prefab's value; the interaction
            // progress window gets the same treatment below.
            contextHintsWindow.GetComponent<RectTransform>().anchoredPosition = contextHintsPrefab.GetComponent<RectTransform>().anchoredPosition;
            contextHintsWindow.Close();

            // Assumes the container is the first child of windowsParent; GetChild throws if
            // windowsParent has no children. It has to be fetched before the CreateChild calls for
            // inventory, selected object and character panels.
            twoWindowsContainer = windowsParent.GetChild(0).GetComponent<TwoWindowsContainerScript>();
            //Need this to be in front of other windows otherwise the hover panel is behind the inventory
            twoWindowsContainer.transform.SetSiblingIndex(1);
            twoWindowsContainer.Close();

            selectionBox = ResourceLoader<RectTransform>.GetResource("Prefabs/UI/SelectionBoxPrefab");
            // The field first holds the prefab and is then overwritten with the instance, which is
            // hidden by deactivating its GameObject rather than through a panel Close.
            selectionBox = Utils.InstantiateChild(selectionBox, windowsParent);
            selectionBox.gameObject.SetActive(false);

            HudStorageAreaScript playerInventoryPrefab = ResourceLoader<HudStorageAreaScript>.GetResource(
                "Prefabs/UI/Panels/PlayerInventoryPrefab");
            playerInventory = twoWindowsContainer.CreateChild(playerInventoryPrefab);
            playerInventory.Initialize(playerCharacter.Inventory);
            // Clicks on inventory slots are routed to ItemClicked and ItemRightClicked through
            // GetItemActions.
            playerInventory.SetActions(GetItemActions);
            playerInventory.Close();



            InteractionProgressWindowScript interactionProgressWindowPrefab = ResourceLoader<InteractionProgressWindowScript>.GetResource(
                "Prefabs/UI/Panels/InteractionProgressWindowPrefab");
            interactionProgressWindow = Utils.InstantiateChild(interactionProgressWindowPrefab, windowsParent);
            interactionProgressWindow.GetComponent<RectTransform>().anchoredPosition = interactionProgressWindowPrefab.GetComponent<RectTransform>().anchoredPosition;
            interactionProgressWindow.Close();

            TextButtonListPanelScript textButtonListPanelPrefab = ResourceLoader<TextButtonListPanelScript>.GetResource(
                "Prefabs/UI/Panels/TextButtonListPanelPrefab");
            textButtonListPanel = Utils.InstantiateChild(textButtonListPanelPrefab, windowsParent);
            textButtonListPanel.Close();

            ItemListWindowScript itemListMiniWindowPrefab = ResourceLoader<ItemListWindowScript>.GetResource("Prefabs/UI/Panels/ItemListMiniWindowPrefab");
            itemListMiniWindow = Utils.InstantiateChild(itemListMiniWindowPrefab, windowsParent);
            itemListMiniWindow.Close();

            ResearchWindowScript researchWindowPrefab = ResourceLoader<ResearchWindowScript>.GetResource("Prefabs/UI/Panels/ResearchWindowPrefab");
            // The research window gets the prefab's anchors, size and offsets through
            // CreateWindowAndCopyTransform.
            researchWindow = CreateWindowAndCopyTransform(researchWindowPrefab, windowsParent);
            researchWindow.Initialize(SystemsManager.Instance.ResearchManager);
            researchWindow.Close();

            CityInfoWindowScript cityInfoWindowPrefab = ResourceLoader<CityInfoWindowScript>.GetResource("Prefabs/UI/Panels/CityInfoWindowPrefab");
            cityInfoWindow = Utils.InstantiateChild(cityInfoWindowPrefab, windowsParent);
            cityInfoWindow.Initialize();
            cityInfoWindow.Close();

            BuildingManagementWindowScript buildingManagementWindowPrefab = ResourceLoader<BuildingManagementWindowScript>.GetResource("Prefabs/UI/Panels/BuildingManagementWindowPrefab");
            buildingManagementWindow = Utils.InstantiateChild(buildingManagementWindowPrefab, windowsParent);
            buildingManagementWindow.Close();

            CouncilWindowScript councilWindowPrefab = ResourceLoader<CouncilWindowScript>.GetResource("Prefabs/UI/Panels/CouncilWindowPrefab");
            councilWindow = Utils.InstantiateChild(councilWindowPrefab, windowsParent);
            // The council window is hidden with ForceClose instead of Close.
            councilWindow.ForceClose();

            SkillsWindowScript skillsWindowPrefab = ResourceLoader<SkillsWindowScript>.GetResource("Prefabs/UI/Panels/NewSkillsWindowPrefab");
            skillsWindow = Utils.InstantiateChild(skillsWindowPrefab, windowsParent);
            skillsWindow.Initialize(PlayerCharacter.Instance.SkillsManager);
            skillsWindow.Close();

            JournalWindowScript journalWindowPrefab = ResourceLoader<JournalWindowScript>.GetResource("Prefabs/UI/Panels/JournalWindowPrefab");
            journalWindow = Utils.InstantiateChild(journalWindowPrefab, windowsParent);
            journalWindow.Initialize(SystemsManager.Instance.MissionSystem);
            journalWindow.Close();

            CraftingWindowScript craftingWindowPrefab = ResourceLoader<CraftingWindowScript>.GetResource("Prefabs/UI/Panels/CraftingWindowPrefab");
            craftingWindow = Utils.InstantiateChild(craftingWindowPrefab, windowsParent);
            craftingWindow.transform.localPosition = craftingWindowPrefab.transform.localPosition;
            craftingWindow.Initialize(SystemsManager.Instance.CraftingManager);
            craftingWindow.Close();

            ProductionSelectWindowScript productionSelectWindowPrefab = ResourceLoader<ProductionSelectWindowScript>.GetResource("Prefabs/UI/Panels/ProductionSelectWindowPrefab");
            productionSelectWindow = Utils.InstantiateChild(productionSelectWindowPrefab, windowsParent);
            productionSelectWindow.Close();

            ExpeditionSelectWindowScript expeditionSelectWindowPrefab = ResourceLoader<ExpeditionSelectWindowScript>.GetResource("Prefabs/UI/Panels/ExpeditionSelectWindowPrefab");
            expeditionSelectWindow = Utils.InstantiateChild(expeditionSelectWindowPrefab, windowsParent);
            expeditionSelectWindow.Close();

            ArcheologySelectWindowScript archeologySelectWindowPrefab = ResourceLoader<ArcheologySelectWindowScript>.GetResource("Prefabs/UI/Panels/ArcheologySelectWindowPrefab");
            archeologySelectWindow = Utils.InstantiateChild(archeologySelectWindowPrefab, windowsParent);
            archeologySelectWindow.Close();

            SelectedObjectPanelScript selectedObjectPanelPrefab = ResourceLoader<SelectedObjectPanelScript>.GetResource(
                "Prefabs/UI/Panels/SelectedObjectPanelPrefab");
            selectedObjectPanel = twoWindowsContainer.CreateChild(selectedObjectPanelPrefab);
            selectedObjectPanel.Close();

            CharacterPanelScript characterPanelPrefab = ResourceLoader<CharacterPanelScript>.GetResource("Prefabs/UI/Panels/CharacterPanelPrefab");
            characterPanel = twoWindowsContainer.CreateChild(characterPanelPrefab);
            characterPanel.Initialize(playerCharacter);
            characterPanel.Close();

            SaveLoadWindowScript saveLoadWindowPrefab = ResourceLoader<SaveLoadWindowScript>.GetResource("Prefabs/UI/Panels/SaveGamePanelPrefab");
            saveLoadWindow = Utils.InstantiateChild(saveLoadWindowPrefab, windowsParent);
            saveLoadWindow.Close();

            SettingsWindowScript settingsWindowPrefab = ResourceLoader<SettingsWindowScript>.GetResource("Prefabs/UI/Panels/SettingsWindowPrefab");
            settingsWindow = Utils.InstantiateChild(settingsWindowPrefab, windowsParent);
            settingsWindow.Initiaze();
            settingsWindow.Close();

            DestinationSelectWindowScript destinationSelectWindowPrefab = ResourceLoader<DestinationSelectWindowScript>.GetResource("Prefabs/UI/Panels/DestinationSelectWindowPrefab");
            destinationSelectWindow = Utils.InstantiateChild(destinationSelectWindowPrefab, windowsParent);
            destinationSelectWindow.Close();

            UsableInventoryWindowScript usableInventoryWindowPrefab = ResourceLoader<UsableInventoryWindowScript>.GetResource("Prefabs/UI/Panels/UsableInventoryWindowPrefab");
            usableInventoryWindow = Utils.InstantiateChild(usableInventoryWindowPrefab, windowsParent);
            usableInventoryWindow.Close();

            GamepediaWindowScript gamepediaWindowPrefab = ResourceLoader<GamepediaWindowScript>.GetResource("Prefabs/UI/Panels/GamepediaWindowPrefab");
            gamepediaWindow = Utils.InstantiateChild(gamepediaWindowPrefab, windowsParent);
            gamepediaWindow.Initialize(SystemsManager.Instance.GameState.gamepediaSeenState);
            gamepediaWindow.Close();

            // The tips window is built before the game menu because the menu receives it in
            // Initilaze.
            TipsWindowScript tipsWindowPrefab = ResourceLoader<TipsWindowScript>.GetResource("Prefabs/UI/Panels/TipsWindowPrefab");
            gameMenuTipsWindow = Utils.InstantiateChild(tipsWindowPrefab, windowsParent);
            gameMenuTipsWindow.Initialize();
            var gameMenuTransform = tipsWindowPrefab.transform as RectTransform;
            var thatTransform = gameMenuTipsWindow.transform as RectTransform;
            Utils.SetRectTransformToPrefab(thatTransform, gameMenuTransform);
            gameMenuTipsWindow.Close();

            GameMenuWindowScript gameMenuWindowPrefab = ResourceLoader<GameMenuWindowScript>.GetResource("Prefabs/UI/Panels/GameMenuWindowPrefab");
            gameMenuWindow = Utils.InstantiateChild(gameMenuWindowPrefab, windowsParent);
            gameMenuWindow.transform.localPosition = gameMenuWindowPrefab.transform.localPosition;
            // The game menu takes both the prefab's localPosition and its rect settings.
            Utils.SetRectTransformToPrefab(gameMenuWindow.gameObject, gameMenuWindowPrefab.gameObject);
            gameMenuWindow.Initilaze(gameMenuTipsWindow);
            gameMenuWindow.Close();

            // Moves the tips window after the game menu among its siblings, so it draws above the
            // menu. The tutorial and dialogue windows instantiated afterwards still come after it.
            thatTransform.SetAsLastSibling();

            TutorialWindowScript tutorialWindowPrefab = ResourceLoader<TutorialWindowScript>.GetResource(
                "Prefabs/UI/Panels/TutorialWindowPrefab");
            tutorialWindow = Utils.InstantiateChild(tutorialWindowPrefab, windowsParent);
            tutorialWindow.Close();

            DialogueWindowScript dialogueWindowPrefab = ResourceLoader<DialogueWindowScript>.GetResource(
                "Prefabs/UI/Panels/DialogueWindowPrefab");
            dialogueWindow = Utils.InstantiateChild(dialogueWindowPrefab, windowsParent);
            dialogueWindow.Close();
        }


        /// <summary>
        /// Forgets the panel as current without closing it or touching pausingOpenPanels, so a
        /// hidden pausing panel keeps time paused.
        /// </summary>
        public void PanelHidden(PanelBaseScript panel)
        {
            if (openPanel == panel)
            {
                openPanel = null;
            }
        }


        /// <summary>
        /// The only place that removes entries from pausingOpenPanels. Example: settings and
        /// journal both opened with pause and the game unpaused before; closing settings leaves one
        /// entry, and closing the journal empties the set and unpauses. A panel never opened with
        /// pause is ignored.
        /// </summary>
        public void PanelClosed(PanelBaseScript panel)
        {
            if (pausingOpenPanels.Contains(panel))
            {
                pausingOpenPanels.Remove(panel);
                if (pausingOpenPanels.Count == 0 && !wasPausedWhenOpening)
                {
                    SystemsManager.Instance.TimeManager.SystemUnpause();
                }
            }
        }


        /// <summary>
        /// Closes only the tracked panel; panels opened with setActivePanel false, and temporary
        /// dialogs, stay open.
        /// </summary>
        public void ClosePanel()
        {
            if (openPanel != null)
            {
                openPanel.Close();
            }
        }


        /// <summary>
        /// Closes only when the given panel is the tracked one, so closing a panel that is not
        /// current does nothing.
        /// </summary>
        public void ClosePanel(PanelBaseScript panel)
        {
            if (openPanel == panel)
            {
                ClosePanel();
            }
        }


        /// <summary>
        /// Hides rather than closes the tracked panel. The select windows use this so the panel can
        /// be reopened after them.
        /// </summary>
        public void HidePanel()
        {
            if (openPanel != null)
            {
                openPanel.Hide();
            }
        }


        /// <summary>
        /// When the panel is open this closes the tracked panel, through ClosePanel, rather than
        /// the argument. Otherwise it opens the panel as current with the given pause.
        /// </summary>
        public void TogglePanel(PanelBaseScript panel, bool pause = false)
        {
            if (panel.IsOpen)
            {
                ClosePanel();
                return;
            }
            OpenPanel(panel, pause);
        }


        /// <summary>
        /// The open check uses the inventory when panel is null. A null panel shows the inventory
        /// alone; otherwise the inventory appears next to panel. The container itself is what
        /// becomes the tracked panel.
        /// </summary>
        public void ToggleInventoryTwoPanel(PanelBaseScript panel, bool pause = false)
        {
            if ((panel??playerInventory).IsOpen)
            {
                ClosePanel();
            }
            else
            {
                if (panel == null)
                {
                    twoWindowsContainer.SetActiveChildren(playerInventory);
                }
                else
                {
                    twoWindowsContainer.SetActiveChildren(playerInventory, panel);
                }
                OpenPanel(twoWindowsContainer, pause);
            }
        }


        /// <summary>
        /// Wraps plain text into a one-item widget list.
        /// </summary>
        public static void ShowHover(string hoverText)
        {
            var dataList = new List<DisplayBuilderWidgetData>();
            dataList.AddText(hoverText);
            ShowHover(dataList);
        }


        /// <summary>
        /// Uses the updating-text widget with the getter as its init data, so the shown text can
        /// change while the hover stays open.
        /// </summary>
        public static void ShowHover(Func<string> textGetter)
        {
            var data = new DisplayBuilderWidgetData()
            {
                widgetPrefabName = "HoverWidgetUpdatingTextPrefab",
                initData = textGetter
            };
            ShowHover(Utils.MakeArray(data));
        }


        /// <summary>
        /// Assumes CreateHoverPanel has already run; hoverPanel is not null-checked here, unlike in
        /// CloseHover.
        /// </summary>
        public static void ShowHover(IEnumerable<DisplayBuilderWidgetData> hoverData)
        {
            hoverPanel.Initialize(hoverData);
            hoverPanel.Open();
        }


        /// <summary>
        /// Safe to call before the hover panel exists or when it is already closed.
        /// </summary>
        public static void CloseHover()
        {
            if (hoverPanel == null)
            {
                return;
            }

            if (hoverPanel.IsOpen)
            {
                hoverPanel.Close();
            }
        }


        /// <summary>
        /// Reuses the single permanent list window and does not make it the tracked panel, so an
        /// open panel stays current.
        /// </summary>
        public ItemListWindowScript ShowItemListMiniWindow(string title, IEnumerable<ItemListWindowScript.Element> elements, Func<IIconTextSlabData, UnityActions> actionGetter)
        {
            itemListMiniWindow.Initialize(title, elements, actionGetter);
            itemListMiniWindow.Open();
            OpenWindowsManager.Instance.WindowOpened(itemListMiniWindow);
            // Positions the window once immediately and once more after one frame has passed.
            CoroutineRunner.Instance.StartCoroutine(SetListWindowPositionNextFrame());
            return itemListMiniWindow;
        }


        /// <summary>
        /// Makes the list panel current, closing the previous panel, without pausing.
        /// </summary>
        public TextButtonListPanelScript ShowTextButtonListPanel(string title, IContainer<ITextSlabContent> contents, Func<ITextSlabContent, UnityActions> actionsGetter)
        {
            textButtonListPanel.Initialize(title, contents, actionsGetter);
            OpenPanel(textButtonListPanel, false, true);
            return textButtonListPanel;
        }


        /// <summary>
        /// Brought to the front and paused, but opened with setActivePanel false, so the tracked
        /// panel stays current and remains open underneath.
        /// </summary>
        public TutorialWindowScript ShowTutorial(string title, TextWithVideoOrImage msg, Inventory rewards)
        {
            tutorialWindow.Initialize(title, msg, rewards);
            tutorialWindow.transform.SetAsLastSibling();
            OpenPanel(tutorialWindow, true, false);
            return tutorialWindow;
        }


        /// <summary>
        /// Like ShowTutorial it pauses without replacing the tracked panel. An already open
        /// dialogue only shows the new text, so it is not reopened or paused a second time.
        /// </summary>
        public DialogueWindowScript OpenDialogueWindow(string title, string text, Sprite characterIcon, bool shouldCloseWhenFinished)
        {
            dialogueWindow.Initialize(title, text, characterIcon, shouldCloseWhenFinished);
            dialogueWindow.transform.SetAsLastSibling();
            if (dialogueWindow.IsOpen)
            {
                dialogueWindow.ShowText();
            }
            else
            {
                OpenPanel(dialogueWindow, true, false);
            }
            return dialogueWindow;
        }


        /// <summary>
        /// Clears all queued hints before adding this one with the fixed priority 999, whereas
        /// ShowContextHintsWindow adds its text alongside any existing hints.
        /// </summary>
        public ContextHintsWindowScript ShowContextHintOverride(string text)
        {
            contextHintsWindow.Clear();
            contextHintsWindow.Initialize(text, 999);
            if (!contextHintsWindow.IsOpen)
            {
                contextHintsWindow.Open();
            }
            return contextHintsWindow;
        }


        public ContextHintsWindowScript ShowContextHintsWindow(string text, int priority = 0)
        {
            contextHintsWindow.Initialize(text, priority);
            if (!contextHintsWindow.IsOpen)
            {
                contextHintsWindow.Open();
            }
            return contextHintsWindow;
        }


        /// <summary>
        /// Removes one text; the window itself is not closed here.
        /// </summary>
        public void HideContextHintsWindow(string text)
        {
            contextHintsWindow.RemoveText(text);
        }


        public void HideContextHintsWindow()
        {
            contextHintsWindow.Clear();
        }


        /// <summary>
        /// Lists existing saves only. Picking one closes the window before loading the chosen file.
        /// </summary>
        public SaveLoadWindowScript OpenLoadWindow()
        {
            saveLoadWindow.Initialize(TextUtils.GetText("windows.saveload.loadtitle"),
                SaveGameSystem.GetAllMetadatas(),
                false,
                (SaveGameMetadata x) =>
                {
                    saveLoadWindow.Close();
                    SaveGameSystem.LoadGame(x.fileName);
                });
            // Pauses while the list is shown; the close on selection goes through the normal close
            // path.
            OpenPanel(saveLoadWindow, true);

            return saveLoadWindow;
        }


        public SettingsWindowScript OpenSettingsWindow()
        {
            OpenPanel(settingsWindow, true);
            return settingsWindow;
        }


        /// <summary>
        /// Returns null with an error sound when saving is not allowed, so callers must handle a
        /// null window.
        /// </summary>
        public SaveLoadWindowScript OpenSaveWindow()
        {
            if (!SystemsManager.Instance.SaveSystem.CanSave)
            {
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.cantsave"), "error");
                return null;
            }

            // The list is copied so an entry for a new save can be inserted at index 0. That entry
            // has an empty fileName, which the selection callback uses to tell it apart from
            // existing saves.
            List<SaveGameMetadata> metadatas = SaveGameSystem.GetAllMetadatas().ToList();
            SaveGameMetadata newMetadata = SaveGameSystem.GetCurrentMetadata(string.Empty, TextUtils.GetText("windows.saveload.savename.new-save"));
            metadatas.Insert(0, newMetadata);
            saveLoadWindow.Initialize(TextUtils.GetText("windows.saveload.savetitle"),
                metadatas,
                true,
                (SaveGameMetadata saveMetadata) =>
                {
                    // A new save asks for a name first; an existing save asks only for overwrite
                    // confirmation.
                    if (string.IsNullOrEmpty(saveMetadata.fileName))
                    {
                        // Whole cycles elapsed, used in the default name. Example: GameTime 250
                        // and CycleTimeInSeconds 100 give 2. A missing TimeManager counts as 0.
                        int daysSurvived = Mathf.FloorToInt((SystemsManager.Instance?.TimeManager?.GameTime ?? 0) / GameConfig.CycleTimeInSeconds);
                        // The input is prefilled with a default name built from the city name and
                        // daysSurvived.
                        OpenStringInput(TextUtils.GetText("windows.saveload.savename.title"),
                            TextUtils.GetText("windows.saveload.savename.text"),
                            TextUtils.GetText("windows.saveload.savename.placeholder"),
                        (string saveName) =>
                        {
                            // An empty name aborts quietly and leaves the save window open.
                            if (string.IsNullOrEmpty(saveName))
                            {
                                return;
                            }
                            saveMetadata.name = saveName;
                            saveMetadata.fileName = SaveGameSystem.GetFileNameFromSaveName(saveName);
                            // A name whose file already exists still needs confirmation, so a new
                            // save cannot silently replace an old one; declining leaves the save
                            // window open.
                            if (SaveGameSystem.CheckSaveExists(saveMetadata.fileName))
                            {
                                OpenYesNoWindow("overwrite-save", cntnue =>
                                {
                                    if (cntnue)
                                    {
                                        SystemsManager.Instance.SaveSystem.SaveGame(saveMetadata);
                                        saveLoadWindow.Close();
                                    }
                                });
                            }
                            else
                            {
                                SystemsManager.Instance.SaveSystem.SaveGame(saveMetadata);
                                saveLoadWindow.Close();
                            }
                        }).SetInputText(TextUtils.GetText("windows.saveload.default-name", GameUtils.CityName, daysSurvived));
                    }
                    else
                    {
                        // Builds the same text keys that OpenYesNoWindow("overwrite-save", ...)
                        // would build.
                        OpenYesNoWindow(TextUtils.GetText("windows.yesno.overwrite-save.title"), TextUtils.GetText("windows.yesno.overwrite-save.text"),null, val =>
                        {
                            if (val)
                            {
                                // Refreshes the chosen entry's metadata before saving over it.
                                SaveGameSystem.UpdateMetadata(saveMetadata);
                                SystemsManager.Instance.SaveSystem.SaveGame(saveMetadata);
                                saveLoadWindow.Close();
                            }
                        });
                    }
                });
            OpenPanel(saveLoadWindow, true);
            return saveLoadWindow;
        }


        /// <summary>
        /// The window takes input keys while open. releaseKeys is declared before it is assigned so
        /// it can unsubscribe itself, which makes it run once per open.
        /// </summary>
        public DestinationSelectWindowScript OpenDestinationSelectWindow(List<MapGenParams> genOptions, int worldDifficulty, int limitOption, int startFreeRerolls)
        {
            destinationSelectWindow.freeRefreshes = startFreeRerolls;
            destinationSelectWindow.Initialize(genOptions, worldDifficulty, limitOption);
            SystemsManager.Instance.InputManager.InterceptKeys(destinationSelectWindow);
            Action releaseKeys = null;
            releaseKeys = () =>
            {
                SystemsManager.Instance.InputManager.ReleaseKeys(destinationSelectWindow);
                destinationSelectWindow.onClose -= releaseKeys;
            };
            destinationSelectWindow.onClose += releaseKeys;
            // The destination window opens with setActivePanel false and so never closes the
            // tracked panel itself; this explicit close clears whatever was open first.
            ClosePanel();
            OpenPanel(destinationSelectWindow, true, false);
            return destinationSelectWindow;
        }


        /// <summary>
        /// Always pauses, regardless of PauseInMenus.
        /// </summary>
        public GameMenuWindowScript OpenGameMenu()
        {
            OpenPanel(gameMenuWindow, true);
            return gameMenuWindow;
        }


        public ResearchWindowScript ToggleResearchWindow()
        {
            TogglePanel(researchWindow, PauseInMenus);
            return researchWindow;
        }


        public GamepediaWindowScript ToggleGamepediaWindow()
        {
            TogglePanel(gamepediaWindow, PauseInMenus);
            return gamepediaWindow;
        }


        /// <summary>
        /// Reopens whichever of the three city windows was last remembered. Example: after
        /// OpenCouncilWindow(true), lastCityInfoTab is 2 and the council window opens.
        /// </summary>
        public WindowPanelBaseScript OpenCityInfoOrBuildingManagement()
        {
            switch (lastCityInfoTab)
            {
                case 1:
                    return OpenBuildingManagementWindow();
                case 2:
                    return OpenCouncilWindow();
                default: 
                    return OpenCityInfoWindow();
            }
        }


        public CityInfoWindowScript OpenCityInfoWindow(bool remember = false)
        {
            if (remember)
            {
                lastCityInfoTab = 0;
            }
            // Returning early avoids OpenPanel, which would close the tracked panel, this same
            // window, before opening it again.
            if (cityInfoWindow.IsOpen)
            {
                return cityInfoWindow;
            }
            OpenPanel(cityInfoWindow, PauseInMenus);
            return cityInfoWindow;
        }


        public BuildingManagementWindowScript OpenBuildingManagementWindow(bool remember = false)
        {
            if (remember)
            {
                lastCityInfoTab = 1;
            }
            if (buildingManagementWindow.IsOpen)
            {
                return buildingManagementWindow;
            }
            // Initialized with the current map on each actual open, but not when it is already
            // open.
            buildingManagementWindow.Initialize(MapInstance.CurrentMap);
            OpenPanel(buildingManagementWindow, PauseInMenus);
            return buildingManagementWindow;
        }


        public CouncilWindowScript OpenCouncilWindow(bool remember = false, bool forcePause = false)
        {
            if (remember)
            {
                lastCityInfoTab = 2;
            }
            if (councilWindow.IsOpen)
            {
                return councilWindow;
            }
            councilWindow.Initialize(SystemsManager.Instance.CouncilManager);
            // forcePause lets a caller pause even when PauseInMenus is false.
            OpenPanel(councilWindow, forcePause || PauseInMenus);
            return councilWindow;
        }


        public SkillsWindowScript ToggleSkillsWindow()
        {
            TogglePanel(skillsWindow, PauseInMenus);
            return skillsWindow;
        }


        public JournalWindowScript ToggleJournalWindow()
        {
            TogglePanel(journalWindow, PauseInMenus);
            return journalWindow;
        }


        /// <summary>
        /// Opens without pause, then asks the journal to show the given tutorial.
        /// </summary>
        public JournalWindowScript OpenTutorialInJournal(string tutorialId)
        {
            OpenPanel(journalWindow);
            journalWindow.OpenTutorial(tutorialId);
            return journalWindow;
        }


        /// <summary>
        /// Passes no categories, recipes or charges, replacing whatever OpenCraftingWindowSpecific
        /// set before the toggle.
        /// </summary>
        public CraftingWindowScript ToggleCraftingWindow()
        {
            craftingWindow.SetContents(null, null, null, false, true);
            TogglePanel(craftingWindow, PauseInMenus);
            return craftingWindow;
        }


        /// <summary>
        /// Opens as current with the given restrictions instead of toggling, so calling it while
        /// the window is open reopens it with the new contents.
        /// </summary>
        public CraftingWindowScript OpenCraftingWindowSpecific(HashSet<CraftingCategoryType> categories, HashSet<CraftingType> recipes, IChargesManager charges, bool allowLocked)
        {
            craftingWindow.SetContents(categories, recipes, charges, allowLocked, false);
            OpenPanel(craftingWindow, PauseInMenus);
            return craftingWindow;
        }
        

        /// <summary>
        /// A previously tracked panel is hidden and reopened when this window closes. The handler
        /// removes itself on first run, and the previous panel comes back through OpenPanel without
        /// pause.
        /// </summary>
        public ProductionSelectWindowScript OpenProductionSelect(MapObjectComponentProduction prodComp, Action<ProductionType> onSelect)
        {
            var panel = productionSelectWindow;
            productionSelectWindow.Initialize(prodComp, onSelect);
            var prevPanel = CurrentOpenPanel;
            if (prevPanel != null)
            {
                HidePanel();
                Action reopenPrevious = null;
                reopenPrevious = () =>
                {
                    panel.onClose -= reopenPrevious;
                    OpenPanel(prevPanel);
                };
                panel.onClose += reopenPrevious;
            }
            OpenPanel(panel, PauseInMenus);
            return productionSelectWindow;
        }

        /// <summary>
        /// Same hide-and-reopen pattern as OpenProductionSelect; showOnly is passed straight to the
        /// window.
        /// </summary>
        public ExpeditionSelectWindowScript OpenExpeditionSelect(Action<ExpeditionOption> onSelect, ExpeditionOption showOnly = null)
        {
            var panel = expeditionSelectWindow;
            expeditionSelectWindow.Initialize(onSelect, showOnly);
            var prevPanel = CurrentOpenPanel;
            if (prevPanel != null)
            {
                HidePanel();
                Action reopenPrevious = null;
                reopenPrevious = () =>
                {
                    panel.onClose -= reopenPrevious;
                    OpenPanel(prevPanel);
                };
                panel.onClose += reopenPrevious;
            }
            OpenPanel(panel, PauseInMenus);
            return expeditionSelectWindow;
        }


        /// <summary>
        /// Same hide-and-reopen pattern as OpenProductionSelect.
        /// </summary>
        public ArcheologySelectWindowScript OpenArcheologySelect(Action<ArcheologyType> onSelect)
        {
            var panel = archeologySelectWindow;
            archeologySelectWindow.Initialize(onSelect);
            var prevPanel = CurrentOpenPanel;
            if (prevPanel != null)
            {
                HidePanel();
                Action reopenPrevious = null;
                reopenPrevious = () =>
                {
                    panel.onClose -= reopenPrevious;
                    OpenPanel(prevPanel);
                };
                panel.onClose += reopenPrevious;
            }
            OpenPanel(panel, PauseInMenus);
            return archeologySelectWindow;
        }


        public CharacterPanelScript ToggleCharacterWindow()
        {
            ToggleInventoryTwoPanel(characterPanel, PauseInMenus);
            // Runs on both opening and closing toggles.
            playerInventory.EnableScrapButton();
            return characterPanel;
        }


        /// <summary>
        /// Initialized on first use only; it toggles without pausing.
        /// </summary>
        public UsableInventoryWindowScript ToggleConstructionInventory()
        {
            if (!usableInventoryWindow.Initialized)
            {
                usableInventoryWindow.Initialize();
            }
            TogglePanel(usableInventoryWindow);
            return usableInventoryWindow;
        }


        /// <summary>
        /// The tracked panel is closed first, so the toggle below always opens. A selected object
        /// whose panel has no widgets shows nothing.
        /// </summary>
        public SelectedObjectPanelScript OpenSelectedObjectWindow(MapObject obj)
        {
            ClosePanel();
            selectedObjectPanel.Initialize(obj);
            if (selectedObjectPanel.HasWidgets)
            {
                ToggleInventoryTwoPanel(selectedObjectPanel);
            }

            // Ruin tracking runs whether or not the panel opened. Each ruins selection adds its id
            // to the game state, and once ten are recorded the nomad tribe unlock is called on
            // this and every later ruins selection.
            if (obj.Tags.Contains("ruins"))
            {
                SystemsManager.Instance.GameState.ruinsInteractions.Add(obj.EntityId);
                // simple trigger of nomad tribe being discovered by finding many ruins
                if (SystemsManager.Instance.GameState.ruinsInteractions.Count >= 10)
                {
                    TypesManager.GetByKeyWithNull<TribeType>("nomads").UnlockTribe();
                }
            }
            return selectedObjectPanel;
        }


        /// <summary>
        /// Opened directly, without becoming the tracked panel or pausing.
        /// </summary>
        public InteractionProgressWindowScript OpenInteractionProgressWindow(string text)
        {
            interactionProgressWindow.Initialize(text);
            interactionProgressWindow.Open();
            return interactionProgressWindow;
        }


        /// <summary>
        /// Instantiates and then applies the prefab's rect layout; both prefab and instance must
        /// carry a RectTransform.
        /// </summary>
        private static T CreateWindowAndCopyTransform<T>(T prefab, Transform windowsParent) where T : Component
        {
            T instance = Utils.InstantiateChild(prefab, windowsParent);
            CopyTransform(prefab, instance);
            return instance;
        }


        /// <summary>
        /// Both objects must have a RectTransform, since a plain Transform cast gives null and the
        /// assignments then throw. Offsets are set last, so they decide the final rect edges.
        /// </summary>
        private static void CopyTransform<T>(T prefab, T instance) where T : Component
        {
            RectTransform rtr = instance.transform as RectTransform;
            RectTransform ptr = prefab.transform as RectTransform;
            rtr.anchorMin = ptr.anchorMin;
            rtr.anchorMax = ptr.anchorMax;
            rtr.sizeDelta = ptr.sizeDelta;
            rtr.offsetMin = ptr.offsetMin;
            rtr.offsetMax = ptr.offsetMax;
        }


        /// <summary>
        /// Central open path. setActivePanel false opens the panel beside the tracked one without
        /// tracking it; pause registers the panel in pausingOpenPanels and pauses time.
        /// </summary>
        private void OpenPanel(PanelBaseScript panel, bool pause = false, bool setActivePanel = true)
        {
            if (setActivePanel)
            {
                // The previous tracked panel is closed before this one is stored, so at most one
                // panel is tracked at a time.
                ClosePanel();
                openPanel = panel;
            }
            panel.Open();
            if (pause)
            {
                // Pause state is captured only for the first pausing panel, so later ones cannot
                // overwrite what PanelClosed must restore.
                if (pausingOpenPanels.Count == 0)
                {
                    wasPausedWhenOpening = SystemsManager.Instance.TimeManager.IsSystemPaused;
                }
                pausingOpenPanels.Add(panel);
                SystemsManager.Instance.TimeManager.SystemPause();
            }
        }


        /// <summary>
        /// Each slab is cast to ItemInstance, so every slab passed to the inventory must be one.
        /// </summary>
        private UnityActions GetItemActions(IIconTextSlabData slabData)
        {
            return new UnityActions() { onClick = () => ItemClicked((ItemInstance)slabData), onRightClick = () => ItemRightClicked((ItemInstance)slabData) };
        }


        /// <summary>
        /// Positions the window, yields one frame, then positions it again.
        /// </summary>
        private IEnumerator<object> SetListWindowPositionNextFrame() 
        {
            Utils.SetHoverPosition(itemListMiniWindow.transform as RectTransform);
            yield return null;
            Utils.SetHoverPosition(itemListMiniWindow.transform as RectTransform);
        }


        /// <summary>
        /// Moves items from the player inventory into the selected object. It does nothing unless
        /// the selected object panel is open, the player is within range and the panel has
        /// receivers.
        /// </summary>
        private void ItemClicked(ItemInstance item)
        {
            if (!selectedObjectPanel.IsOpen)
            {
                return;
            }
            List<IItemReceivingElement> receivers = selectedObjectPanel.GetItemReceivers();
            PlayerCharacter playerCharacter = PlayerCharacter.Instance;
            float maxTransferDist = GameConfig.Config.GetValue<float>("config.max-item-transfer-distance");
            // Compares squared distances to avoid a square root. Example: with a maximum of 5, any
            // squared distance above 25 is refused with an error.
            if (selectedObjectPanel.SelectedObject.GetDistanceSquared(playerCharacter.PlayerUnit.WorldPosition) > maxTransferDist * maxTransferDist)
            {
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.interact-only"), "error");
                return;
            }
            if (receivers.Count == 0)
            {
                return;
            }
            // How much to send is decided by GameUtils from the stack size.
            int amountToTransfer = GameUtils.GetTransferAmount(item.Amount);
            int totalTransferred = 0;
            foreach (IItemReceivingElement receiver in receivers)
            {
                // Each receiver is asked only for what is still missing. Example: 10 wanted, the
                // first takes 6, the second is asked for 4 and takes 4, and the loop stops at 10.
                totalTransferred += receiver.TryRecieveItem(item.ItemType, amountToTransfer - totalTransferred);
                if (totalTransferred >= amountToTransfer)
                {
                    break;
                }
            }

            // Removes only what the receivers accepted, so nothing is removed when they took 0.
            playerCharacter.Inventory.RemoveItem(item.ItemType, totalTransferred);
        }


        /// <summary>
        /// Acts only on consumables marked for right-click. An ability use and a permanent modifier
        /// can both fire for the same item.
        /// </summary>
        public void ItemRightClicked(ItemInstance item)
        {
            PlayerCharacter playerCharacter = PlayerCharacter.Instance;
            ItemComponentConsumable consumableComponent = item.ItemType.TypeComponents.GetComponentOfType<ItemComponentConsumable>();
            if (consumableComponent != null && consumableComponent.IsRightClick)
            {
                // The ability is used through a transient quickbar entry built from the item's id.
                if (consumableComponent.Ability != null)
                {
                    playerCharacter.Quickbar.UseQuickbar(new QuickbarEntry(new QuickbarEntry.State()
                    {
                        consumableItemId = consumableComponent.ItemType.Id
                    }), playerCharacter);
                }

                if (consumableComponent.PermanentModifier != null)
                {
                    // The modifier is applied only after one item is actually removed; when no
                    // item was removed there is an error sound and no modifier.
                    if (consumableComponent != null && PlayerCharacter.Instance.Inventory.RemoveItem(consumableComponent.ItemType, 1) == 0)
                    {
                        GameUtils.ShowErrorMessageWithSound(null, "error");
                        return;
                    }
                    SystemsManager.Instance.PermanentModifiersManager.AddPermanentModifier(consumableComponent.PermanentModifier);
                    AudioManager.PlayClipAtCamera("warning-upgrade");
                }
            }
        }
    }
}
