/*
 * Base for closable windows. A right click on the window closes it when both rightClickClose and
 * the subclass's CanClose allow it. Initialize wires the frame's close button and writes the title
 * into whichever title texts exist.
 */
using Infrastructure;

using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo
{
    public abstract class WindowPanelBaseScript : PanelBaseScript, IPointerClickHandler
    {
        [SerializeField] protected WindowBaseRefScript windowBase;

        public bool rightClickClose = true;

        /// <summary>
        /// False both when windowBase is unset and when its close button is unset.
        /// </summary>
        public bool HasCloseButton => windowBase?.closeButton != null;
        public RectTransform WindowTransform => transform as RectTransform;

        // -------------------- IPointerClickHandler

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (rightClickClose && CanClose && eventData.button == PointerEventData.InputButton.Right)
            {
                Close();
            }
        }

        // -------------------- API

        protected void Initialize(string title)
        {
            // Initialize needs windowBase assigned, but each frame element is optional.
            if (windowBase.closeButton != null)
            {
                windowBase.closeButton.SetOnClick(CloseButtonClicked);
            }
            if (windowBase.titleText != null)
            {
                windowBase.titleText.text = title;
            }
            if (windowBase.tmTitle != null)
            {
                windowBase.tmTitle.text = title;
            }
        }

        protected virtual void CloseButtonClicked()
        {
            Close();
        }
    }
}
