/*
 * Builds and runs the management HUD's main button bar and the tools submenu beneath it.
 * Initialize creates a button per global action and stores each button's data by id, so later
 * selection, toggle and badge updates can find it. It then wires keyboard shortcuts and ends with
 * everything closed. Most actions first call CloseAll, which resets the submenu, the selection and
 * the highlight text but leaves the bar open or closed as it was, and then open a window or tool.
 * Simulate keeps the free-camera toggle and the skills badge in step with state changed elsewhere.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo {
    public class HudManagementToolbarScript : MonoBehaviour {
        /// <summary>
        /// Set in Awake. A second toolbar logs an exception but still replaces the first as
        /// Instance.
        /// </summary>
        public static HudManagementToolbarScript Instance { get; protected set; }
        
        [SerializeField] protected ButtonsPanelScript globalHudButtons;
        [SerializeField] protected ButtonsPanelScript subMenuButtons;
        [SerializeField] protected TextMeshProUGUI highlightObjText;
        
        protected SystemsManager systemsManager;
        protected HudToolsSubmenu demolishSubmenu;
        public HudToolsSubmenu DemolishSubmenu => demolishSubmenu;


        /// <summary>
        /// Filled by CreateGlobalButtonData and read by id. Lookups of "free-camera" are guarded
        /// because that button exists only when overseer mode is allowed.
        /// </summary>
        protected Dictionary<string, HudButtonData> buttonDatas;
        
        public bool IsOpen => globalHudButtons.gameObject.activeInHierarchy;
        
        protected void Awake() {
            if (Instance != null) {
                Debug.LogException(new LoggedException("Double HUD bottom left script"));
            }
            Instance = this;
        }

        public void Initialize(SystemsManager systemsManager) {
            this.systemsManager = systemsManager;

            List<HudButtonData> globalButtons = new List<HudButtonData>();
            buttonDatas = new Dictionary<string, HudButtonData>();
            
            // Example: with overseer mode off the bar has seven buttons; with it on there are
            // eight, with free camera first.
            if (GameUtils.AllowOverseerMode) {
                globalButtons.Add(CreateGlobalButtonData("free-camera", ToggleFreeCamera, KeyId.FreeCamera));
            }
            globalButtons.Add(CreateGlobalButtonData("bulldoze", ActivateDemolish, KeyId.Bulldoze));
            globalButtons.Add(CreateGlobalButtonData("repair", ActivateRepair, KeyId.Repair));
            globalButtons.Add(CreateGlobalButtonData("toolstoolbar", ToggleToolsToolbar));
            globalButtons.Add(CreateGlobalButtonData("usable-storage", ToggleConstructionInventory, KeyId.UsableStorage));
            globalButtons.Add(CreateGlobalButtonData("crafting", ToggleCrafting, KeyId.Crafting));
            globalButtons.Add(CreateGlobalButtonData("journal", ToggleJournal, KeyId.Journal));
            globalButtons.Add(CreateGlobalButtonData("skills", ToggleSkills, KeyId.Skills));
            
            globalHudButtons.Initialize(globalButtons);
            
            if (GameUtils.AllowOverseerMode) {
                globalHudButtons.MarkToggled(buttonDatas["free-camera"], CameraScript.Instance.FreeCameraInManagement);
            }

            // The submenu is created before CloseAll and before any Simulate, because both use it.
            demolishSubmenu = new HudToolsSubmenu(
                systemsManager,
                subMenuButtons,
                onOpened: OnToolsOpened,
                onClosed: OnToolsClosed
            );

            // Bulldoze and repair are registered directly but do nothing while the bar is closed.
            // The other shortcuts go through Utils.GetActionIfNotControl. Research and gamepedia
            // have shortcuts but no button.
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Bulldoze, ActivateDemolish);
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Repair, ActivateRepair);
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Research, Utils.GetActionIfNotControl(ToggleResearch));
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Journal, Utils.GetActionIfNotControl(ToggleJournal));
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Crafting, Utils.GetActionIfNotControl(ToggleCrafting));
            systemsManager.InputManager.RegisterKeyPressed(KeyId.UsableStorage, Utils.GetActionIfNotControl(ToggleConstructionInventory));
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Skills, Utils.GetActionIfNotControl(ToggleSkills));
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Gamepedia, Utils.GetActionIfNotControl(ToggleGamepedia));
            systemsManager.InputManager.RegisterKeyPressed(KeyId.FreeCamera, Utils.GetActionIfNotControl(ToggleFreeCamera));
            
            CloseAll();
        }

        public void Simulate(float deltaTime, float unscaledTime) {
            demolishSubmenu.Simulate(deltaTime, unscaledTime);
            // Re-marked every frame because the camera's free mode can change outside this
            // toolbar.
            if (GameUtils.AllowOverseerMode && buttonDatas.ContainsKey("free-camera")) {
                globalHudButtons.MarkToggled(buttonDatas["free-camera"], CameraScript.Instance.FreeCameraInManagement);
            }
            if (IsOpen) {
                if (PlayerCharacter.Instance?.SkillsManager != null) {
                    // Example: 3 upgrade points show a badge of "3". Zero passes null to the badge
                    // update.
                    string badgeText = (PlayerCharacter.Instance.SkillsManager.UpgradePoints > 0
                        ? PlayerCharacter.Instance.SkillsManager.UpgradePoints.ToString()
                        : null);
                    globalHudButtons.UpdateButtonBadge(buttonDatas["skills"], badgeText);
                }
            }
        }

        public void SetHighlightObjText(string text) {
            highlightObjText.text = text;
        }
        
        public void Close() {
            globalHudButtons.Close();
            // The bar is closed before CloseAll, so CloseAll's reopen step leaves it closed.
            CloseAll();
        }

        public void Open() {
            // CloseAll runs while the bar is still closed, so it resets without reopening; the bar
            // is opened afterwards.
            CloseAll();
            globalHudButtons.Open();
        }

        /// <summary>
        /// The id forms the sprite name ("main_button_" plus id), the hover text key and the
        /// highlight id, and it keys the stored data.
        /// </summary>
        protected HudButtonData CreateGlobalButtonData(string id, Action action, KeyId shortcutKey = KeyId.NA) {
            var data = new HudButtonData {
                onClick = action,
                sprite = Utils.GetSprite("Sprites/Buttons", $"main_button_{id}"),
                hoverText = TextUtils.GetTextFromKeyAndId("hud.buttons.{0}", id),
                shortcutKey = shortcutKey,
                shortcutTextOnly = true,
                highlightId = "main_" + id
            };
            buttonDatas[id] = data;
            return data;
        }
        
        public void CloseAll() {
            demolishSubmenu.CloseAll();
            subMenuButtons.Close();

            // Recorded before the close so the bar can be reopened after its selection is cleared,
            // leaving its visibility unchanged.
            bool wasOpen = IsOpen;
            
            globalHudButtons.Close();
            globalHudButtons.MarkSelected(null);
            if (wasOpen) {
                globalHudButtons.Open();
            }

            SetHighlightObjText("");
        }
        
        protected void ToggleToolsToolbar() {
            // Read before CloseAll, which closes the submenu. Opening only when it was closed
            // makes the button act as a toggle.
            bool wasActive = demolishSubmenu.IsActive;
            CloseAll();
            if (!wasActive) {
                demolishSubmenu.OpenToolsSubmenu();
            }
        }
        
        protected void ActivateDemolish() {
            if (!IsOpen) {
                return;
            }
            CloseAll();
            DemolishSubmenu.ActivateDemolish();
            // Marked after CloseAll because CloseAll clears the selection.
            globalHudButtons.MarkSelected(buttonDatas["bulldoze"]);
        }

        protected void ActivateRepair() {
            if (!IsOpen) {
                return;
            }
            CloseAll();
            DemolishSubmenu.ActivateRepair();
            globalHudButtons.MarkSelected(buttonDatas["repair"]);
        }

        protected void ToggleResearch() {
            // Resets the bar and tools before the window toggles, as every window action here
            // does.
            CloseAll();
            SystemsManager.Instance.PanelManager.ToggleResearchWindow();
        }

        protected void ToggleCrafting() {
            CloseAll();
            SystemsManager.Instance.PanelManager.ToggleCraftingWindow();
        }

        protected void ToggleConstructionInventory() {
            CloseAll();
            SystemsManager.Instance.PanelManager.ToggleConstructionInventory();
        }

        protected void ToggleJournal() {
            CloseAll();
            SystemsManager.Instance.PanelManager.ToggleJournalWindow();
        }

        protected void ToggleSkills() {
            CloseAll();
            SystemsManager.Instance.PanelManager.ToggleSkillsWindow();
        }

        protected void ToggleGamepedia() {
            CloseAll();
            SystemsManager.Instance.PanelManager.ToggleGamepediaWindow();
        }

        public void ToggleFreeCamera() {
            if (!GameUtils.AllowOverseerMode) {
                return;
            }
            // Management mode is requested first, so the free camera can take effect in this call.
            if (!ManagementModeSystem.IsActive) {
                ManagementModeSystem.Instance.ToggleStrategicMode();
            }
            // The new setting is the opposite of the camera's current free state, not of the
            // stored preference. It is applied to the camera only if management mode is active
            // after the toggle above.
            CameraScript.Instance.FreeCameraInManagement = !CameraScript.Instance.CurrentlyFreeCamera;
            globalHudButtons.MarkToggled(buttonDatas["free-camera"], CameraScript.Instance.FreeCameraInManagement);
            if (ManagementModeSystem.IsActive) {
                CameraScript.Instance.CurrentlyFreeCamera = CameraScript.Instance.FreeCameraInManagement;
            }
        }
        
        protected bool IsGlobalSelected(string id) {
            // Compares button data by reference. An id missing from buttonDatas throws.
            return globalHudButtons.CurrentSelected == buttonDatas[id];
        }

        protected void OnToolsOpened() {
            globalHudButtons.MarkSelected(buttonDatas["toolstoolbar"]);
        }

        protected void OnToolsClosed() {
            // Clears the selection only if the tools button holds it, so a selection made by
            // another button survives the submenu closing.
            if (globalHudButtons.CurrentSelected == buttonDatas["toolstoolbar"]) {
                globalHudButtons.MarkSelected(null);
            }
        }
    }
}
