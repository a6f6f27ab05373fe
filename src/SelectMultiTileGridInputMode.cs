/*
 * Grid drag mode that reports the start and end cells of each drag to a callback and can end
 * itself after the first one. The cursor and the context hints come from fields supplied from
 * outside.
 */
namespace RalsaNo
{
    using System;
    using Infrastructure;
    using UnityEngine;
    
    public class SelectMultiTileGridInputMode : GridDragInputMode
    {
        /// <summary>
        /// Returned as DefaultCursor; it stays null unless it is set from outside.
        /// </summary>
        public string defaultCursor;

        protected Action<GridPosition, GridPosition> onSelect;
        protected bool singleSelect;
        protected string hintsText;
        
        public override string DefaultCursor => defaultCursor;
        protected override string ContextHintsText => hintsText;

        public SelectMultiTileGridInputMode(Action<GridPosition, GridPosition> onSelect, bool singleSelect = false, string hintsText = null) : base(SystemsManager.Instance.InputManager)
        {
            this.hintsText = hintsText;
            this.onSelect = onSelect;
            this.singleSelect = singleSelect;
        }

        protected override void PerformAction(GridPosition startPos, GridPosition endPos)
        {
            onSelect(startPos, endPos);
            if (singleSelect)
            {
                // In single-select mode the mode turns itself off once the callback has run.
                DeactivateMode();
            }
        }
    }
}
