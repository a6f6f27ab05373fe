/*
 * Base for modes that act on a rectangle dragged in screen space. Drag start stores the raw screen
 * mouse position. Each drag move resizes a UI rectangle between that point and the current mouse.
 * Drag end hands both screen points to PerformAction and then hides the rectangle. Subclasses
 * supply highlightObj and the action.
 */
namespace RalsaNo
{
    using Infrastructure;
    using UnityEngine;
    
    public abstract class ScreenDragInputMode : InputModeSystem
    {
        protected Vector3 dragStart;
        
        protected RectTransform highlightObj;

        protected ScreenDragInputMode(InputManager inputManager) : base(inputManager)
        {
        }

        public override void DeactivateMode()
        {
            DestroyPreviews();
            base.DeactivateMode();
        }

        protected override void DragStarted(WorldPosition newMousePosition)
        {
            base.DragStarted(newMousePosition);
            dragStart = Input.mousePosition;
        }

        protected override void DragMoved(WorldPosition newMousePosition)
        {
            base.DragMoved(newMousePosition);
            UpdateDragPreview(Input.mousePosition);
        }

        protected override void DragEnded()
        {
            // PerformAction runs before the base drag end, and the end point is read from Input at
            // that moment.
            PerformAction(dragStart, Input.mousePosition);
            base.DragEnded();
            DestroyPreviews();
        }
        
        protected abstract void PerformAction(Vector3 dragStart, Vector3 dragEnd);

        protected virtual void DestroyPreviews()
        {
            highlightObj.gameObject.SetActive(false);
        }
        

        protected virtual void UpdateDragPreview(Vector3 dragEnd)
        {
            // Min and max make the rectangle right for a drag in any direction: from (100,50) to
            // (40,80) gives start (40,50), size (60,30) and center (70,65).
            Vector3 start = Vector3.Min(dragStart, dragEnd);
            Vector3 end = Vector3.Max(dragStart, dragEnd);
            
            Vector3 size = end - start;
            Vector3 halfSize = size / 2;
            Vector3 center = end - halfSize;
            
            highlightObj.anchoredPosition = center;
            highlightObj.sizeDelta = size;
            highlightObj.gameObject.SetActive(true);
        }
    }
}
