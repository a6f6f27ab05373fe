/*
 * Switches the game between its management view and normal play. While management is on, it
 * highlights the object under the mouse and handles clicks on buildings. Simulate, driven each
 * frame, toggles the mode on a key press or forces it off when switching is disabled, then runs
 * hover highlighting while active. Activating and deactivating open and close HUD parts, the
 * camera mode, grid, strategic display and layer buttons, and may pause time; pausedByMode ties
 * the unpause to that pause. Highlighting swaps each renderer's material for a white copy, and
 * RemoveHighlight restores the originals and destroys the copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;


namespace RalsaNo
{
    public class ManagementModeSystem
    {

        /// <summary>
        /// The original shared materials of the highlighted object's renderers, kept so
        /// RemoveHighlight can put them back. Null when nothing is highlighted.
        /// </summary>
        public Dictionary<Renderer, Material> highlightedOrigMaterials;
        /// <summary>
        /// The white copies made for the highlight, destroyed in RemoveHighlight.
        /// </summary>
        public List<Material> highlightMaterials;
        public MapObject highlightedObj;


        private bool isActive;
        /// <summary>
        /// Set only when ActivateMode paused time itself.
        /// </summary>
        private bool pausedByMode;

        private ButtonsPanelScript managementLayersButtons;
        /// <summary>
        /// Button data by layer name, filled by GetLayerButtons and read by SetActiveLayer and
        /// IsUpgradeLayerOn.
        /// </summary>
        private Dictionary<string, HudButtonData> layerButtonDatas;

        private MapInstance map;

        public static ManagementModeSystem Instance => SystemsManager.Instance?.ManagementModeSystem;

        /// <summary>
        /// Reads through Instance, so SystemsManager and its ManagementModeSystem need to exist
        /// when this is read.
        /// </summary>
        public static bool IsActive => Instance.isActive;

        /// <summary>
        /// While set, hover highlighting is cleared and mouse clicks are ignored.
        /// </summary>
        public bool IsSpecificInputMode { get; protected set; }

        /// <summary>
        /// When true, management mode is disabled and may not be turned on.
        /// </summary>
        public bool DeactivateManagementSwitching { get; set; }
        /// <summary>
        /// Raised with the new active state after each activation or deactivation.
        /// </summary>
        public event Action<bool> onManagementModeSwitched;

        /// <summary>
        /// The null checks cover the time before ActivateMode first sets up the layer buttons.
        /// </summary>
        public bool IsUpgradeLayerOn => managementLayersButtons != null && 
                                        layerButtonDatas != null && 
                                        managementLayersButtons.CurrentSelected == layerButtonDatas["layer-upgrade"];

        public ManagementModeSystem()
        {
            // The map may not exist yet. CityMapSet supplies it later, and Simulate does nothing
            // until then.
            if (MapInstance.CurrentMap != null)
            {
                map = MapInstance.CurrentMap;
            }

            PubsubManager.Instance.cityMapSet += CityMapSet;
            InputManager.Instance.RegisterMouseClick(InputManager.LeftMouseButton, MouseClicked);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {

            if (map == null)
            {
                return;
            }

            if (DeactivateManagementSwitching)
            {
                if (isActive)
                {
                    // Forces the mode off, then returns, so the toggle key is ignored while
                    // switching is disabled.
                    ToggleStrategicMode();
                }

                return;
            }

            if (InputManager.Instance.IsKeyDown(KeyId.StrategicView))
            {
                ToggleStrategicMode();
            }

            // This is checked after the toggle, so hover handling already runs on the frame the
            // mode turns on.
            if (isActive)
            {
                SimulateMode(deltaTime, unscaledTime);
            }
        }


        public void ToggleStrategicMode()
        {
            if (!isActive)
            {
                AudioManager.PlayClipAtCamera("switch_mode_build");
                ActivateMode();
            }
            else
            {
                AudioManager.PlayClipAtCamera("switch_mode_combat");
                DeactivateMode();
            }
        }

        public void ActivateMode()
        {
            if (SettingsWindowScript.IsAutoManagementCam)
            {
                CameraScript.Instance.SetStrategicMode();
            }
            
            // Reset to off first, so the IsDefaultFreeCamera check below starts from a known state
            // and turns free camera on only when that setting asks for it.
            CameraScript.Instance.FreeCameraInManagement = false;
            CameraScript.Instance.CurrentlyFreeCamera = GameUtils.AllowOverseerMode &&
                                                        CameraScript.Instance.FreeCameraInManagement;

            if (SettingsWindowScript.IsManagementGrid)
            {
                GameObjRefManager.Instance.GetRef("mgmg-grid").SetActive(true);
            }

            HudManagementToolbarScript.Instance.Open();
            HudConstructionMenusScript.Instance.Open();
            HudBottomCenterScript.Instance.Close();
            SystemsManager.Instance.ResumeDefaultInputMode();
            isActive = true;
            onManagementModeSwitched?.Invoke(isActive);

            // The layer buttons are set up once, on the first activation. clearSelectedOnClose is
            // false so the chosen layer survives closing, and layer-cancel is the starting layer.
            if (managementLayersButtons == null)
            {
                managementLayersButtons = SystemsManager.Instance.Hud.ManagementLayersPanel;
                managementLayersButtons.Initialize(GetLayerButtons());
                managementLayersButtons.clearSelectedOnClose = false;
                SetActiveLayer("layer-cancel");
            }
            managementLayersButtons.Open();

            MapScript.DisplayedMapInstance.StrategicModeDisplayManager.CreateDisplayAll();

            if (SettingsWindowScript.IsDefaultFreeCamera && !CameraScript.Instance.FreeCameraInManagement)
            {
                HudManagementToolbarScript.Instance.ToggleFreeCamera();
            }

            // Pauses only when the player has not already paused, and records that in pausedByMode
            // so DeactivateMode can tell the two pauses apart.
            if (SettingsWindowScript.IsAutoPauseInManagement &&
                !SystemsManager.Instance.TimeManager.IsPlayerPaused &&
                GameUtils.AllowOverseerMode)
            {
                SystemsManager.Instance.TimeManager.PlayerPause();
                pausedByMode = true;
            }
        }

        public void DeactivateMode()
        {
            if (SettingsWindowScript.IsAutoManagementCam)
            {
                CameraScript.Instance.ExitStrategicMode();
            }

            CameraScript.Instance.CurrentlyFreeCamera = DebugSettings.Instance.freeCamera;
            // The grid is turned off whether or not the grid setting turned it on.
            GameObjRefManager.Instance.GetRef("mgmg-grid").SetActive(false);
            MapScript.DisplayedMapInstance.StrategicModeDisplayManager.RemoveDisplayAll();
            SystemsManager.Instance.BuildManager.CloseBuildMode();
            HudManagementToolbarScript.Instance.Close();
            HudConstructionMenusScript.Instance.Close();
            HudBottomCenterScript.Instance.Open();
            SystemsManager.Instance.ResumeDefaultInputMode();
            // Restores the highlighted materials and clears the toolbar text before the mode is
            // marked inactive.
            RemoveHighlight();
            isActive = false;
            onManagementModeSwitched?.Invoke(isActive);
            if (managementLayersButtons != null)
            {
                managementLayersButtons.Close();
            }

            // This unpauses only a pause that ActivateMode set, leaving one the player set
            // themselves.
            if (pausedByMode &&
                SystemsManager.Instance.TimeManager.IsPlayerPaused &&
                GameUtils.AllowOverseerMode)
            {
                SystemsManager.Instance.TimeManager.PlayerUnpause();
            }
            // Cleared in every case, so a later activation starts fresh.
            pausedByMode = false;
        }

        public void EnterSpecificInputMode()
        {
            IsSpecificInputMode = true;
            // FadeOut here is undone by Restore in ExitSpecificInputMode.
            MapScript.DisplayedMapInstance.StrategicModeDisplayManager.FadeOut();
        }

        public void ExitSpecificInputMode()
        {
            IsSpecificInputMode = false;
            MapScript.DisplayedMapInstance.StrategicModeDisplayManager.Restore();
        }




        public void BuildingClicked(MapObject obj)
        {
            if (obj.Type.IsInteractOnly)
            {
                float interactRange = GameConfig.Config.GetValue<float>("config.close-building-window-distance");
                // Squared to match GetDistanceSquared. A configured 4 becomes 16, so a player 5
                // away (25) is too far and gets the error message.
                interactRange *= interactRange;

                if (PlayerCharacter.Instance == null ||
                    obj.GetDistanceSquared(PlayerCharacter.Instance.PlayerUnit) >
                    interactRange)
                {
                    GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.interact-only"));
                    return;
                }
            }

            // Buildings that are not interact-only open their window from any distance.
            SystemsManager.Instance.PanelManager.OpenSelectedObjectWindow(obj);
        }

        private void CityMapSet(MapInstance map)
        {
            this.map = map;
        }


        private void SimulateMode(float deltaTime, float unscaledTime)
        {
            if (InputManager.IsPointerOverBlockingUi() || IsSpecificInputMode)
            {
                RemoveHighlight();
            }
            else
            {
                var pos = InputManager.Instance.GetMapMousePosition();
                var objects = map.ObjectsManager.GetObjectsInTile(pos.ToGridPosition());
                // Keeps the current highlight while its object is still in the hovered tile, so
                // materials are not rebuilt each frame.
                if (highlightedObj != null && objects.Contains(highlightedObj))
                {
                    return;
                }

                RemoveHighlight();
                // Of the hoverable objects in the tile, the last one listed is picked.
                var obj = objects
                    .Where(x => x.Type.IsHoverInManagementMode)
                    .LastOrDefault();

                if (obj != null)
                {
                    HighlightObject(obj);
                }
            }
        }

        private void HighlightObject(MapObject obj)
        {
            RemoveHighlight();
            highlightedObj = obj;
            var mapScript = GameUtils.GetMapEntityScript(obj);
            // Null when the object has no entity script or MonoBehaviour. In that case nothing is
            // highlighted.
            var renderers = mapScript?.MonoBehaviour?.GetComponentsInChildren<Renderer>();
            if (renderers == null)
            {
                highlightedObj = null;
                return;
            }

            highlightedOrigMaterials = new Dictionary<Renderer, Material>();
            highlightMaterials = new List<Material>();
            foreach (var renderer in renderers)
            {
                // sharedMaterial is saved before the copy is assigned, so the original can be
                // restored.
                highlightedOrigMaterials[renderer] = renderer.sharedMaterial;
                var mat = new Material(renderer.sharedMaterial);
                mat.color = Color.white;
                // Assigning renderer.material gives the renderer its own white copy rather than
                // changing the shared material.
                renderer.material = mat;
                highlightMaterials.Add(mat);
            }

            obj.GetBuildingLevel(out int level, out var buildingType);
            // Example: a level 2 building with 12.3 of 50 health shows its name, the level text
            // and [13 / 50]. Level 0 adds no level text.
            string buildingText = obj.Name + (level > 0 ? " " + TextUtils.GetText("widgets.upgrades.level", level) : "");
            if (obj.HealthComponent != null)
            {
                buildingText += " [" + Mathf.CeilToInt(obj.HealthComponent.Health) + " / " +
                                Mathf.CeilToInt(obj.HealthComponent.MaxHealth) + "]";
            }

            HudManagementToolbarScript.Instance.SetHighlightObjText(buildingText);

            MapScript.DisplayedMapInstance.RangeDisplayManager.DisplayRange(obj);
        }

        private void RemoveHighlight()
        {
            if (highlightedObj != null)
            {
                // The range is hidden first, even when no materials were swapped.
                MapScript.DisplayedMapInstance.RangeDisplayManager.HideRange(highlightedObj);
            }

            if (highlightedOrigMaterials == null)
            {
                return;
            }

            foreach (var pair in highlightedOrigMaterials)
            {
                // Unity reports destroyed renderers as null, so those are skipped.
                if (pair.Key != null)
                {
                    pair.Key.material = pair.Value;
                }
            }

            foreach (var material in highlightMaterials)
            {
                UnityEngine.Object.Destroy(material);
            }

            highlightedOrigMaterials = null;
            highlightMaterials = null;
            highlightedObj = null;

            HudManagementToolbarScript.Instance.SetHighlightObjText("");
        }

        private void MouseClicked(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position)
        {
            if (!isActive || IsSpecificInputMode)
            {
                return;
            }

            var playerUnit = clickableObjects.Select(x => x.MapEntity).Where(x=> x is Unit && !((Unit) x).GetComponentsOfType<UnitComponentPlayerControlled>().IsEmpty()).Cast<Unit>().FirstOrDefault();
            var building = clickableObjects.Select(x => x.MapEntity).Where(x=> x is MapObject).Cast<MapObject>().FirstOrDefault();
            if (building != null)
            {
                // An output slot at the clicked grid cell takes precedence over the building's own
                // window.
                var outSlot = map.TransportSystem.InputOutputManager.GetSlotsAtGrid(position.ToGridPosition())
                    .Where(x => x.IsOutput).FirstOrDefault();

                if (outSlot != null)
                {
                    OutputSelectionUtils.OpenOutputSelectWindow(outSlot.MapObject, outSlot.position,
                        MapInstance.CurrentMap);
                    return;
                }

                BuildingClicked(building);
            }
        }

        

        private List<HudButtonData> GetLayerButtons()
        {
            var res = new List<HudButtonData>();
            layerButtonDatas = new Dictionary<string, HudButtonData>();


            {
                // Each block has its own name variable, so each onClick lambda captures its own
                // layer name. The sprite and hover text are looked up by that same name.
                var name = "layer-cancel";
                var data = new HudButtonData
                {
                    sprite = Utils.GetSprite("Sprites/Buttons", name),
                    hoverText = TextUtils.GetText("hud.buttons." + name),
                    onClick = () => SetActiveLayer(name),
                };

                layerButtonDatas[name] = data;
                res.Add(data);
            }

            {
                var name = "layer-upgrade";
                var data = new HudButtonData
                {
                    sprite = Utils.GetSprite("Sprites/Buttons", name),
                    hoverText = TextUtils.GetText("hud.buttons." + name),
                    onClick = () => SetActiveLayer(name),
                };

                layerButtonDatas[name] = data;
                res.Add(data);
            }

            {
                var name = "layer-prod";
                var data = new HudButtonData
                {
                    sprite = Utils.GetSprite("Sprites/Buttons", name),
                    hoverText = TextUtils.GetText("hud.buttons." + name),
                    onClick = () => SetActiveLayer(name),
                };

                layerButtonDatas[name] = data;
                res.Add(data);
            }
            return res;
        }

        /// <summary>
        /// Called by the layer buttons and by ActivateMode to set the starting layer; the name must
        /// be one of the keys GetLayerButtons added.
        /// </summary>
        private void SetActiveLayer(string name)
        {
            HudButtonData data = layerButtonDatas[name];
            managementLayersButtons.MarkSelected(data);
            MapScript.DisplayedMapInstance.StrategicModeDisplayManager.SetLayer(name);
        }
    }
}
