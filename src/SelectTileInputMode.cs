/*
 * Lets the player pick grid cells by left click and passes each picked cell to a callback, with a
 * highlight prefab on the cell under the mouse. The highlight is rebuilt only when the mouse moves
 * into a different cell, and it is destroyed on deactivation. With singleSelect the mode
 * deactivates itself after the first pick. The map is read once, at construction, from the
 * displayed map.
 */
namespace RalsaNo
{
    using System;
    using System.Collections.Generic;
    using Infrastructure;
    using UnityEngine;
    using Object = UnityEngine.Object;

    public class SelectTileInputMode : InputModeSystem
    {
        public string defaultCursor;

        protected MapInstance map;
        protected Action<GridPosition> onSelect;
        protected bool singleSelect;
        protected string previewPrefabName;
        
        protected GridPosition lastMouseGrid;
        protected GameObject preview;
        protected string hintsText;
        
        public override string DefaultCursor => defaultCursor;
        protected override string ContextHintsText => hintsText;
        
        public SelectTileInputMode(Action<GridPosition> onSelect, bool singleSelect, string hintsText = null, string previewPrefabName = "TileHighlightPrefab") : base(SystemsManager.Instance.InputManager)
        {
            map = SystemsManager.Instance.MapManager.DisplayedMap;
            this.hintsText = hintsText;
            this.onSelect = onSelect;
            this.singleSelect = singleSelect;
            this.previewPrefabName = previewPrefabName;
            // Starts with the base class cursor; the public field can be changed afterwards.
            defaultCursor = base.DefaultCursor;
        }

        public override void DeactivateMode()
        {
            DestroyPreview();
            base.DeactivateMode();
        }

        protected override void Register()
        {
            inputManager.RegisterMouseClick(InputManager.LeftMouseButton, MouseClicked);
            base.Register();
        }

        protected override void Unregister()
        {
            inputManager.UnregisterMouseClick(InputManager.LeftMouseButton, MouseClicked);
            base.Unregister();
        }

        protected virtual void MouseClicked(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position)
        {
            onSelect(position.ToGridPosition());
            if (singleSelect)
            {
                DeactivateMode();
            }
        }

        protected override void MouseMovedNoDrag(WorldPosition newMousePosition)
        {
            base.MouseMovedNoDrag(newMousePosition);
            var newMouseGrid = newMousePosition.ToGridPosition();
            // Skips rebuilding the highlight while the mouse stays inside the same cell.
            if (newMouseGrid == lastMouseGrid)
            {
                return;
            }

            lastMouseGrid = newMouseGrid;
            ShowSinglePreview(newMouseGrid);
        }

        protected virtual void ShowSinglePreview(GridPosition position)
        {
            // Only one preview exists at a time: the old one is destroyed before the new one is
            // created.
            DestroyPreview();
            preview = CreateHighlight(position);
        }

        protected virtual void DestroyPreview()
        {
            if (preview != null)
            {
                Object.Destroy(preview);
            }
        }

        protected virtual GameObject CreateHighlight(GridPosition pos)
        {
            // A null or empty prefab name turns the preview off, and callers then receive null.
            if (string.IsNullOrEmpty(previewPrefabName))
            {
                return null;
            }
            var height = map.FloorHeightManager.GetHeight(pos);
            var prefab = ResourceLoader<GameObject>.GetResource("Prefabs/Markers", previewPrefabName);
            // The highlight is placed at the cell center, 0.01 above the floor height of that
            // cell, and keeps the prefab's own rotation.
            return Object.Instantiate(prefab, pos.ToWorldCenter().ToVector3(height + 0.01f), prefab.transform.rotation);
        }
    }
}
