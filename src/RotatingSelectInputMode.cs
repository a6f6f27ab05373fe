/*
 * Tile selection mode that adds a quarter-turn rotation, set with the rotate keys, to the selected
 * cell and to the preview highlight. The base class is built with a null callback. The constructor
 * then replaces it with a wrapper that passes along the rotation current at click time.
 */
namespace RalsaNo
{
    using System;
    using Infrastructure;
    using UnityEngine;

    public class RotatingSelectInputMode : SelectTileInputMode
    {
        private int rotation;
        
        public RotatingSelectInputMode(Action<GridPosition, int> rotatingOnSelect, bool singleSelect, string hintsText, string previewPrefabName) : base(null, singleSelect, hintsText, previewPrefabName)
        {
            // The lambda reads the field when it is called, so a selection made after rotating
            // gets the new value, not the value from construction.
            onSelect = x => rotatingOnSelect(x, rotation);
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

        protected override GameObject CreateHighlight(GridPosition pos)
        {
            var highlight = base.CreateHighlight(pos);
            if (highlight != null)
            {
                // Each new highlight gets the current rotation. The base's null return, when no
                // prefab name is set, is passed on unchanged.
                highlight.transform.localEulerAngles = MapUtils.RotationToEuler(rotation);
            }
            return highlight;
        }
        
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
            // Wraps negative values back into 0..3; for example, 0 turned left becomes 3.
            rotation = (rotation + direction) % 4;
            if (rotation < 0)
            {
                rotation += 4;
            }

            // Redraws the preview at the last mouse cell at once, because otherwise it is only
            // rebuilt when the mouse enters a new cell.
            ShowSinglePreview(lastMousePosition.ToGridPosition());
        }
    }
}
