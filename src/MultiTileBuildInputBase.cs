/*
 * Base class for placement modes that build either one object or a line or area of them. Without a
 * drag, a single preview follows the mouse. During a drag, previews are rebuilt for every cell of
 * the rectangle when fill is set, or else for a path from RoadBuilder, optionally turned to face
 * along the path. On release, BuildObjects places an object at each cell in buildGrids, or at the
 * release cell when there was no drag. Simulate refreshes the BuildAvailabilityDisplayer each
 * frame. The rotate keys change the rotation and redraw the previews.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MultiTileBuildInputBase : InputModeSystem
    {
        protected MapInstance map;
        protected MapScript mapDisplayScript;
        protected ConstructionType constructionType;

        protected BuildManager buildManager;

        // In normal mode only contains the dragEndPos, in drag mode all the possible buildables
        protected List<GridPosition> buildGrids = null;

        /// <summary>
        /// Changed one step at a time by Rotate, which wraps it with % 4.
        /// </summary>
        protected int rotation = 0;

        protected bool fill = false; // Useful for buildable grids
        /// <summary>
        /// False unless a subclass sets it. It is honoured only when fill is false.
        /// </summary>
        protected bool rotationAccordingToDragDirection = false;
        /// <summary>
        /// Passed by ref to RoadBuilder so the order it picks persists across drag updates.
        /// </summary>
        protected bool firstX = true; // If the way to building the path should be x->y or y->x

        protected BuildAvailabilityDisplayer availabilityDisplay;
        /// <summary>
        /// Keyed by the placeholder each preview was built from. UpdatePreviewPosition moves a
        /// preview through its placeholder key.
        /// </summary>
        protected Dictionary<MapObjectPlaceholder, IPrefabDisplayInstance> previewDisplayInstances = new Dictionary<MapObjectPlaceholder, IPrefabDisplayInstance>();

        public MultiTileBuildInputBase(InputManager inputManager, BuildManager buildManager, ConstructionType construction, MapInstance map, MapScript mapDisplayScript, ConstructionComponentBuildMode component) :
            base(inputManager)
        {
            this.buildManager = buildManager;
            constructionType = construction;
            this.map = map;
            this.mapDisplayScript = mapDisplayScript;
            availabilityDisplay = new BuildAvailabilityDisplayer(buildManager, construction, map);
            // Read from the component config and false by default.
            this.fill = component.ComponentConfig.GetValueOrDefault("fill", false);
        }

        public override void ActivateMode(Action onModeDeactivated)
        {
            base.ActivateMode(onModeDeactivated);
            // Read after base.ActivateMode, which clears lastMousePosition, so the first preview
            // appears under the cursor.
            lastMousePosition = inputManager.GetMapMousePosition();
            dragStartWorldPosition = null;
            ShowSinglePreview();
            // A null list means a release without a drag builds at one cell only.
            buildGrids = null;
            UpdateAvailabilityIfNeeded(lastMousePosition);
        }

        public override void DeactivateMode()
        {
            base.DeactivateMode();
            DestroyPreviews();
            availabilityDisplay.RemoveDisplay();
        }

        public override void Simulate(float deltaTime, float unscaledTime)
        {
            base.Simulate(deltaTime, unscaledTime);

            if (!active)
            {
                return;
            }
            // CreateOrUpdateDisplay runs every frame the mode is active, even when the pointer has
            // not moved.
            UpdateAvailabilityIfNeeded(lastMousePosition);
        }

        protected override void Register()
        {
            inputManager.RegisterKeyPressed(KeyId.RotateLeft, RotateLeft);
            inputManager.RegisterKeyPressed(KeyId.RotateRight, RotateRight);
            base.Register();
        }

        protected override void Unregister()
        {
            inputManager.UnregisterKeyPressed(KeyId.RotateLeft, RotateLeft);
            inputManager.UnregisterKeyPressed(KeyId.RotateRight, RotateRight);
            base.Unregister();
        }

        protected virtual string GetDisplayPrefab(MapObjectPlaceholder placeholder)
        {
            return placeholder.PrefabName;
        }

        // Drag management
        protected override void DragMoved(WorldPosition newMousePosition)
        {
            base.DragMoved(newMousePosition);
            UpdateDragPreview(lastMousePosition, newMousePosition);
            UpdateAvailabilityIfNeeded(newMousePosition);
        }

        protected override void DragEnded()
        {
            // Called before base.DragEnded nulls dragStartWorldPosition. It uses the last position
            // Simulate stored.
            BuildObjects(lastMousePosition);
            base.DragEnded();
            if (IsActive) // The display might be turned off if the last object requested placement & the build speed is infinite.
            {
                ShowSinglePreview();
            }
            // Cleared so the next click without a drag builds only at its own cell.
            buildGrids = null;
        }

        protected override void MouseMovedNoDrag(WorldPosition newMousePosition)
        {
            base.MouseMovedNoDrag(newMousePosition);
            UpdatePreviewPosition(newMousePosition);
            UpdateAvailabilityIfNeeded(newMousePosition);
        }

        // Preview related
        protected virtual void ShowSinglePreview()
        {
            DestroyPreviews();

            ShowPreviewAtPosition(lastMousePosition, rotation);
        }

        protected virtual void ShowPreviewAtPosition(WorldPosition worldPosition, int rotation)
        {
            MapObjectPlaceholder previewObj = new MapObjectPlaceholder(constructionType.ConstructedObject, worldPosition, rotation, true);

            // Position and angles are passed as getters, so the display follows later SetPosition
            // calls on the placeholder.
            previewDisplayInstances[previewObj] =
                new MovablePrefabDisplayContainer(GetDisplayPrefab(previewObj), () => previewObj.GetPrefabPosition(map.FloorHeightManager), () => previewObj.EulerAngles, "BuildPreview", previewObj);

            mapDisplayScript.PrefabDisplayManager.AddDisplay(previewDisplayInstances[previewObj]);
        }

        protected virtual void DestroyPreviews()
        {
            foreach (IPrefabDisplayInstance instance in previewDisplayInstances.Values)
            {
                mapDisplayScript.PrefabDisplayManager.RemoveDisplay(instance);
            }
            previewDisplayInstances.Clear();
        }

        protected virtual void UpdatePreviewPosition(WorldPosition pos)
        {
            // Moves the first preview, which is the only one when no drag is in progress.
            previewDisplayInstances.Keys.First().SetPosition(pos, rotation);
        }

        protected virtual void UpdateDragPreview(WorldPosition lastPosition, WorldPosition currentPosition)
        {
            DestroyPreviews();

            // With fill, every cell of the dragged rectangle is built. Without it, only the
            // RoadBuilder path cells are built.
            if (fill)
            {
                buildGrids = new List<GridPosition>();
                MapUtils.IterateSquareGrid(map, dragStartWorldPosition.ToGridPosition(), currentPosition.ToGridPosition(), (x, y) =>
                {
                    buildGrids.Add(new GridPosition(x, y));
                });
            }
            else
            {
                buildGrids = RoadBuilder.GetRailPositionsToBuild(dragStartWorldPosition.ToGridPosition(), currentPosition.ToGridPosition(), ref firstX);
            }

            // Each cell faces toward the next cell, and the last cell repeats the previous
            // rotation. For example, the path (0,0),(0,1),(1,1) gets rotations 0, 1, 1.
            if (!fill && rotationAccordingToDragDirection)
            {
                int lastRotation = 0;

                for (int i = 0; i < buildGrids.Count; i++)
                {
                    GridPosition gridPosition = buildGrids[i];
                    int newRotation;

                    if (i < buildGrids.Count - 1)
                    {
                        newRotation = GetRotation(buildGrids[i], buildGrids[i + 1]);
                    }
                    else
                    {
                        newRotation = lastRotation;
                    }

                    lastRotation = newRotation;
                    ShowPreviewAtPosition(gridPosition.ToWorldCenter(), newRotation);
                }
            }
            else
            {
                foreach (var gridPosition in buildGrids)
                {
                    ShowPreviewAtPosition(gridPosition.ToWorldCenter(), rotation);
                }
            }
        }

        // Rotation
        protected virtual void RotateLeft()
        {
            Rotate(-1);
        }

        protected virtual void RotateRight()
        {
            Rotate(1);
        }

        protected virtual void Rotate(int direction)
        {
            rotation = (rotation + direction) % 4;

            if (dragStartWorldPosition != null)
            {
                // During a drag, a rotation change redraws the whole drag preview at the last
                // mouse position.
                UpdateDragPreview(lastMousePosition, lastMousePosition);
                return;
            }

            UpdatePreviewPosition(inputManager.GetMapMousePosition());
        }

        protected virtual int GetRotation(GridPosition start, GridPosition end)
        {
            // The y tests come first, so a diagonal step with rising y returns 0. Identical cells
            // also return 0.
            if (end.y > start.y)
            {
                return 0;
            }
            else if (end.x > start.x)
            {
                return 1;
            }
            else if (end.y < start.y)
            {
                return 2;
            }
            else if (end.x < start.x)
            {
                return 3;
            }
            else
            {
                return 0;
            }
        }

        // Object building
        protected virtual int BuildObjects(WorldPosition endPos)
        {
            bool first = true;
            int builds = 0;
            if (buildGrids == null)
            {
                // Without a drag, only the release cell is built.
                buildGrids = new List<GridPosition> { endPos.ToGridPosition() };
            }

            // After the first failed build, false is passed for every remaining cell. firstBuilt
            // stays true only until the first success.
            bool affordable = true;
            foreach(var grid in buildGrids)
            {
                if(buildManager.BuildObject(constructionType, map, grid.ToWorldCenter(), rotation, affordable, firstBuilt: first) != null)
                {
                    builds++;
                    first = false;
                }
                else
                {
                    affordable = false;
                }
            }

            // The achievement check and the dirty mark run once per batch, even when nothing was
            // built.
            constructionType.ConstructedObject.DoCheckAchievement();
            availabilityDisplay.SetDirty();

            // Counts only the calls that returned a non-null result.
            return builds;
        }

        protected void UpdateAvailabilityIfNeeded(WorldPosition worldPos, bool force = false)
        {
            if (InputManager.IsPointerOverBlockingUi())
            {
                // The availability display is hidden while the pointer is over blocking UI.
                availabilityDisplay.RemoveDisplay();
            }
            else
            {
                availabilityDisplay.CreateOrUpdateDisplay(worldPos.ToGridPosition(), force);
            }
        }
    }
}
