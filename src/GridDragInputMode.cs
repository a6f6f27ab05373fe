/*
 * Base class for tools where the player drags a rectangle of tiles. When no drag is in progress,
 * it keeps a single highlight under the hovered cell. While dragging, it rebuilds one highlight
 * per cell between the drag start cell and the current cell. On release, it passes the start cell
 * and the last cell to PerformAction, then falls back to the single highlight.
 * InputModeSystem.Simulate drives these callbacks each frame. The displayMapChanged subscription
 * keeps the map reference pointing at the displayed map.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// Base class for handling grid shaped drags.
    /// </summary>
    public abstract class GridDragInputMode : InputModeSystem
    {
        /// <summary>
        /// Read from the displayed map at activation and replaced whenever displayMapChanged fires.
        /// </summary>
        protected MapInstance map = null;
        /// <summary>
        /// The cell the pointer was last on. The preview update methods compare against it before
        /// it is overwritten, so highlights are rebuilt only when the cell changes.
        /// </summary>
        protected GridPosition lastMouseGrid;

        /// <summary>
        /// Keyed by cell. All entries are destroyed before each preview rebuild.
        /// </summary>
        protected Dictionary<GridPosition, GameObject> highlights = new Dictionary<GridPosition, GameObject>();

        /// <summary>
        /// Receives the cells in the order they were dragged: the start cell first, then the
        /// release cell. They are not sorted.
        /// </summary>
        protected abstract void PerformAction(GridPosition startPos, GridPosition endPos);

        protected GridDragInputMode(InputManager inputManager) :
            base(inputManager)
        {
        }

        public override void ActivateMode(Action onModeDeactivated)
        {
            map = SystemsManager.Instance?.MapManager?.DisplayedMap;

            if (SystemsManager.Instance?.PubsubManager != null)
            {
                SystemsManager.Instance.PubsubManager.displayMapChanged += DisplayMapChanged;
            }

            base.ActivateMode(onModeDeactivated);

            // The mouse is read after base.ActivateMode, because that call clears
            // lastMousePosition.
            lastMousePosition = inputManager.GetMapMousePosition();
            lastMouseGrid = lastMousePosition.ToGridPosition();
            dragStartWorldPosition = null;
            highlights.Clear();
            ShowSinglePreview(lastMouseGrid);
        }

        public override void DeactivateMode()
        {
            DestroyPreviews();

            if (SystemsManager.Instance?.PubsubManager != null)
            {
                SystemsManager.Instance.PubsubManager.displayMapChanged -= DisplayMapChanged;
            }

            base.DeactivateMode();
        }

        protected void DisplayMapChanged(MapInstance map)
        {
            this.map = map;
        }

        protected override void DragMoved(WorldPosition newMousePosition)
        {
            base.DragMoved(newMousePosition);
            GridPosition newGrid = newMousePosition.ToGridPosition();
            UpdateDragPreview(newGrid);
            lastMouseGrid = newGrid;
        }

        protected override void DragEnded()
        {
            // Must run before base.DragEnded, because that call nulls dragStartWorldPosition.
            PerformAction(dragStartWorldPosition.ToGridPosition(), lastMouseGrid);
            base.DragEnded();
            // After the action, the preview shrinks back to the single cell under the pointer.
            ShowSinglePreview(lastMouseGrid);
        }

        protected override void MouseMovedNoDrag(WorldPosition newMousePosition)
        {
            base.MouseMovedNoDrag(newMousePosition);
            GridPosition newGrid = newMousePosition.ToGridPosition();
            UpdatePreviewPosition(newGrid);
            lastMouseGrid = newGrid;
        }

        protected virtual void ShowSinglePreview(GridPosition position)
        {
            DestroyPreviews();
            GameObject preview = CreateHighlight(position);
            highlights[position] = preview;
        }

        protected virtual void DestroyPreviews()
        {
            foreach (GameObject highlight in highlights.Values)
            {
                UnityEngine.Object.Destroy(highlight);
            }
            highlights.Clear();
        }

        protected virtual void UpdatePreviewPosition(GridPosition position)
        {
            if (lastMouseGrid == position)
            {
                return;
            }

            DestroyPreviews();
            ShowSinglePreview(position);
        }

        protected virtual void UpdateDragPreview(GridPosition pos)
        {
            if (lastMouseGrid == pos)
            {
                return;
            }

            DestroyPreviews();
            // Creates one highlight for each cell IterateSquareGrid reports between the drag start
            // cell and the current cell.
            MapUtils.IterateSquareGrid(map, dragStartWorldPosition.ToGridPosition(), pos, (x, y) =>
            {
                GridPosition position = new GridPosition(x, y);
                GameObject highlight = CreateHighlight(position);
                highlights[position] = highlight;
            });
        }

        protected virtual GameObject CreateHighlight(GridPosition pos)
        {
            var prefabHighlight = ResourceLoader<GameObject>.GetResource("Prefabs/Markers", "TileHighlightPrefab", false);
            // The highlight floats 0.01 above the floor height of the cell.
            return UnityEngine.Object.Instantiate(prefabHighlight, pos.ToWorldCenter().ToVector3(0.01f + map.FloorHeightManager.GetHeight(pos)), prefabHighlight.transform.rotation);
        }
    }
}
